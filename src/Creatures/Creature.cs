/*
 * Models a combat creature: turn timing, attacks, damage taken, healing, and timed enchantments
 * that change its stats. An attack starts in AttackCreature, waits for a lunge or projectile
 * animation, then EvaluateAttackResult passes the stored target to AttackManager. On the receiving
 * side, TakeHit applies armor and resistances and DecreaseHitpoints starts the dying chain; an
 * enchantment carried by the hit is held in enchantmentToAdd_ until an effect animation's callback
 * applies it. Several steps check whether the tile is on screen and, when it isn't, call the next
 * callback directly instead of animating. RecalculateStatsFromBase rebuilds Attributes from
 * BaseAttributes, enchantments and equipped items while keeping current HP, and ProcessTimeTick
 * grants turns by comparing the game time with NextActionTimePoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battlepaths.Items;
using Battlepaths.Sound;
using Battlepaths.Util;
using Microsoft.Xna.Framework;

namespace Battlepaths.Creatures
{
    public class Creature : CreatureBase
    {
        /// <summary>
        /// Set by ResetAutoHealingDelay to the time point plus Constants.AutohealDelay; any attack,
        /// received hit or poison tick pushes it forward.
        /// </summary>
        protected int nextAutohealTimePoint_;
        protected List<EnchantmentRecipe> attackEffects_ = new List<EnchantmentRecipe>();
        /// <summary>
        /// True from SpawnProjectile until ProjectileArrived has evaluated the hit; while it is
        /// set, AttackCreature ignores further ranged attacks.
        /// </summary>
        private bool projectileFlying_;
        /// <summary>
        /// Remembered by AttackCreature so the animation callback EvaluateAttackResult, which
        /// receives only the Animatable, knows whom to hit.
        /// </summary>
        protected Creature targetCreature_;
        /// <summary>
        /// An enchantment received but not yet applied, waiting for its effect animation to finish;
        /// HasEnchantment counts it as already present.
        /// </summary>
        private Enchantment enchantmentToAdd_;
        /// <summary>
        /// Time point of the current turn, set by TakeTurn; EndTurn schedules the next action from
        /// it and attack bookkeeping uses it as "now".
        /// </summary>
        protected int lastActionTimePoint_;
        protected bool hasTurn_;
        /// <summary>
        /// Set by WakeUp so the next ProcessTimeTick grants a turn at once, even if
        /// NextActionTimePoint has not been reached.
        /// </summary>
        private bool wokeUp_;

        public List<EnchantmentRecipe> AttackEffects { get { return attackEffects_; } }

        public int AttackSpeed { get; set; }
        public bool HasFixedAttackSpeed { get; set; }
        public bool IsDead { get; set; }
        public bool IsDying { get; set; }
        public bool IsLowOnHealth { get; set; }
        public Creature LastAttacker { get; set; }
        public Creature Master { get; set; }

        protected override bool Move(string direction, out Tile t)
        {
            return base.Move(direction, out t);
        }

        public int ProjectileIndex { get; set; }
        public Enchantment PendingEnchantment { get; set; }

        #region Functions

        /// <summary>
        /// Shared by the public non-copy constructor; rejects negative ids and starts with empty
        /// Attributes, which stay in place if no base attributes are given.
        /// </summary>
        private Creature(int id, int spriteId, Sizes size, string name, string team)
        {
            if (id < 0)
                throw new Exception("CreatureId must be 0 or greater");

            CreatureId = id;
            SpriteId = spriteId;
            Size = size;
            SetupAnimationSprite();
            CreatureName = name;
            Team = team;
            Attributes = new Attributes();
        }

        /// <summary>
        /// When base attributes are given, the derived stats are computed first so HPMax is known,
        /// HP is filled to it, and Attributes is built from BaseAttributes, so a new creature
        /// starts at full health.
        /// </summary>
        public Creature(int id, int spriteId, Sizes size, string name, string team, Attributes baseAtts)
            : this(id, spriteId, size, name, team)
        {
            if (baseAtts != null)
            {
                BaseAttributes = baseAtts;
                BaseAttributes.calculateResultingStats();
                BaseAttributes.Stats.HP = BaseAttributes.Stats.HPMax;
                Attributes = new Attributes(BaseAttributes);
            }
        }

        /// <summary>
        /// This constructor does not chain to the private one, so the id check is skipped. Only the
        /// listed members are carried over; IsDead, Master, NextActionTimePoint, Sleeping, pending
        /// enchantments and turn state start at their defaults. The effect and enchantment lists
        /// are new lists holding the same element objects as the source's lists.
        /// </summary>
        public Creature(Creature toCopy)
        {
            AttackSpeed = toCopy.AttackSpeed;
            if (toCopy.AttackEffects != null)
                attackEffects_ = new List<EnchantmentRecipe>(toCopy.AttackEffects);
            BaseAttributes = new Attributes(toCopy.BaseAttributes);
            // Stats gets its own copy as well, so HP changes on the copy's base stats do not reach
            // the source creature's base stats.
            BaseAttributes.Stats = new Stats(toCopy.BaseAttributes.Stats);
            Attributes = new Attributes(toCopy.Attributes);
            if (toCopy.Enchantments != null)
                Enchantments = new List<Enchantment>(toCopy.Enchantments);
            CreatureName = toCopy.CreatureName;
            Team = toCopy.Team;
            CreatureId = toCopy.CreatureId;
            SpriteId = toCopy.SpriteId;
            Size = toCopy.Size;
            SetupAnimationSprite();
            ProjectileIndex = toCopy.ProjectileIndex;
            AttackSound = toCopy.AttackSound;
            HitSound = toCopy.HitSound;
            HasFixedAttackSpeed = toCopy.HasFixedAttackSpeed;
        }

        /// <summary>
        /// The Owner is set on the recipe object that was just added, and
        /// RemoveEnchantmentsFromSource and RemoveEnchantmentRecipesFromSource later filter by it.
        /// </summary>
        public void AddAttackEffect(EnchantmentRecipe attackEffect, Object owner)
        {
            attackEffects_.Add(attackEffect);
            attackEffects_.Last().Owner = owner;
        }

        /// <summary>
        /// Null is ignored. A non-stacking enchantment is dropped when one with the same name is
        /// already present, so a second Sleep or a repeated non-stacking buff does nothing. Sleep
        /// also stops the creature from taking turns. A new Enchantment built from the argument is
        /// stored, not the argument itself, and the stats are rebuilt with current HP kept.
        /// </summary>
        public void AddEnchantment(Enchantment enchantment)
        {
            if (enchantment == null)
                return;

            if (enchantments_ == null)
                enchantments_ = new List<Enchantment>();

            if (!enchantment.IsStacking)
            {
                foreach (Enchantment e in enchantments_)
                {
                    if (e.Name == enchantment.Name)
                    {
                        return;
                    }
                }
            }

            if (enchantment.Name == "Sleep")
            {
                Sleeping = true;
                CanTakeTurn = false;
            }

            if (enchantment.SlotGraphicId > 0)
            {
                enchantment.SlotAnimation = new Animatable(0, 0, 1, enchantment.SlotGraphicId, "Spritesheets/enchantments", false);
            }

            enchantments_.Add(new Enchantment(enchantment));           

            // Passing true keeps the damage already taken instead of resetting HP to the new
            // maximum.
            RecalculateStatsFromBase(true);
        }

        /// <summary>
        /// Uses lastActionTimePoint_ from TakeTurn as the current time, so it is meant to be called
        /// during this creature's turn.
        /// </summary>
        public virtual void AttackCreature(Creature target)
        {
            targetCreature_ = target;

            // Tile offset from attacker to target, for example (2, -1) for a target two tiles
            // right and one up; it sets the projectile's path or the lunge direction.
            var dir = new IntTupel(target.Position.X - Position.X, target.Position.Y - Position.Y);
            var spritesheet = "Spritesheets/creatures";
            if (Size == Sizes.XL)
                spritesheet = "Spritesheets/creaturesXL";
            if (Attributes.Stats.Range > 1) // if ranged attack ... spawn a projectile
            {
                // A second ranged attack while a projectile is still in flight returns here,
                // before the sound, the neighborhood notice and the target's ReceiveAttack, so it
                // has no effect at all.
                if (projectileFlying_)
                    return;
                Animation.Change(AttackSpeed, AttackSpeed / 3, 3, SpriteId, spritesheet, true, SpawnProjectile);
                // Set after Change so that SpawnProjectile can read the direction from the
                // Animatable when the attack animation finishes.
                Animation.CallbackInformation = dir;
            }
            else // melee ... move a little bit
            {
                if (target.Tile.IsTileOnScreen())
                {
                    // The tile offset is scaled to a pixel lunge; an adjacent target at (1, 0)
                    // gives a float vector of (30, 0).
                    dir = dir * 30;
                    Animation.Change(AttackSpeed, AttackSpeed / 3, 3, SpriteId, spritesheet, true, EvaluateAttackResult);
                    Animation.FloatVector = dir;
                    Animation.FloatAcceleration = 3;
                    Animation.FloatRotated = false;
                }
                else
                {
                    // Off screen there is no lunge to wait for, so the hit is resolved
                    // immediately.
                    EvaluateAttackResult(null);
                }
            }
            SfxMaster.PlaySound(AttackSound);
            NotifyNeighborhood();
            ResetAutoHealingDelay(lastActionTimePoint_);
            // Runs straight away, before any animation callback resolves the hit, so the target's
            // auto-heal delay is reset even when the attack later misses.
            target.ReceiveAttack(this, lastActionTimePoint_);
        }

        /// <summary>
        /// Called when the melee lunge or the projectile finishes, or directly when the creature is
        /// off screen. AttackManager decides the outcome against targetCreature_, the damage it
        /// reports counts toward a Player's dealt-damage total, and the sprite goes back to its
        /// single still frame.
        /// </summary>
        public void EvaluateAttackResult(Animatable a)
        {
            var mgr = new AttackManager(this, targetCreature_);
            int damageDone = mgr.Execute();

            if (this is Player)
                (this as Player).AccumulateDealtDamage(damageDone);
          
            if (Size == Sizes.XL)
            {
                Animation.Change(0, 0, 1, SpriteId, "Spritesheets/creaturesXL", false);
            }
            else
            {
                Animation.Change(0, 0, 1, SpriteId, "Spritesheets/creatures", false);
            }
        }

        /// <summary>
        /// Rolls a fresh hit from the current stats: physical, magical and piercing damage each
        /// drawn from their min–max range, and a critical when a roll of 1..100 is at or below
        /// ChanceCritical. Each attack-effect recipe rolls on its own against its Chance. When
        /// several succeed, the last one in list order overwrites the earlier ones, so a hit
        /// carries at most one enchantment.
        /// </summary>
        public AttackHit GetAttackHit()
        {
            AttackHit newHit = new AttackHit();

            newHit.DamagePhysical = BpRandom.GetRandomInteger(Attributes.Stats.DmgMin, Attributes.Stats.DmgMax);
            bool critical = (BpRandom.GetRandomInteger(1, 100) <= Attributes.Stats.ChanceCritical);
            if (critical)
                newHit.IsCritical = true;
            newHit.DamageMagical = BpRandom.GetRandomInteger(Attributes.Stats.MagicDmgMin, Attributes.Stats.MagicDmgMax);
            newHit.DamagePiercing = BpRandom.GetRandomInteger(Attributes.Stats.PiercingDmgMin, Attributes.Stats.PiercingDmgMax);
            newHit.EffectSprite = 1;

            if ((AttackEffects != null) && (AttackEffects.Count > 0))
            {
                foreach (EnchantmentRecipe er in AttackEffects)
                {
                    if (BpRandom.GetRandomInteger(0, 100) < er.Chance)
                    {
                        newHit.Enchantment = er.CreateEnchantment();
                        newHit.Enchantment.Source = this;
                        newHit.EnchantmentChance = er.Chance;
                        newHit.EnchantmentTarget = er.Target;
                    }
                }
            }
            else
            {
                newHit.Enchantment = null;
            }

            // An AR of zero marks the hit as unavoidable.
            if (Attributes.Stats.AR == 0)
            {
                newHit.IsUnavoidable = true;
            }
            else
            {
                newHit.IsUnavoidable = false;
            }
            return newHit;
        }

        /// <summary>
        /// Returns true when the enchantment is resisted. Poison is checked against PoisonRes and
        /// every other name against CurseRes; the roll counts as resisted only when it is strictly
        /// below the resistance value.
        /// </summary>
        protected bool CheckEnchantmentResistance(Enchantment e)
        {
            int r = Util.BpRandom.GetRandomInteger(1, 100);
            int target = Attributes.Stats.CurseRes;
            if (e.Name == "Poison")
                target = Attributes.Stats.PoisonRes;
            if (r < target)
                return true;
            return false;
        }

        protected virtual void BeginDying()
        {
            IsDying = true;
        }

        /// <summary>
        /// Turns off the callbacks of the body and effect animations first, so a pending callback
        /// cannot run game logic on a creature that has just been removed from the CreatureManager.
        /// </summary>
        public virtual void Die(Animatable a)
        {
            Animation.DisableCallback();
            foreach (Animatable anim in EffectAnimations)
                anim.DisableCallback();
            IsDead = true;
            Playfield.CreatureManager.RemoveCreature(this);
        }

        /// <summary>
        /// Heals by the missing amount; for example HP 30 of 80 heals 50.
        /// </summary>
        public void Heal(bool showAnimation)
        {
            Heal((Attributes.Stats.HPMax + Attributes.Stats.HP * -1), showAnimation);
        }

        /// <summary>
        /// The percentage is a fraction of HPMax, truncated: 0.25 of HPMax 90 heals 22.
        /// </summary>
        public void Heal(float percentage, bool showAnimation)
        {
            int amount = (int)(Attributes.Stats.HPMax * percentage);
            Heal(amount, showAnimation);
        }

        /// <summary>
        /// Both the amount and the cap are fractions of HPMax, so 0.1 up to 0.5 of HPMax 100 heals
        /// 10, but stops at 50 HP.
        /// </summary>
        public void Heal(float percentage, float maxPercentage, bool showAnimation)
        {
            int amount = (int)(Attributes.Stats.HPMax * percentage);
            Heal(amount, (int)(Attributes.Stats.HPMax * maxPercentage), showAnimation);
        }

        public void Heal(int amount, bool showAnimation)
        {
            Heal(amount, Attributes.Stats.HPMax, showAnimation);
        }

        /// <summary>
        /// Does nothing when HP is already above the cap or when the creature is at or below zero
        /// HP, so dead or dying creatures cannot be healed. Overshoot is clipped: HP 40, amount 20,
        /// maximum 50 gives HP 50 and an effective heal of 10, and only that effective amount is
        /// shown in the floating text.
        /// </summary>
        public void Heal(int amount, int maximum, bool showAnimation)
        {
            if (Attributes.Stats.HP > maximum)
                return;
            if (Attributes.Stats.HP <= 0)
                return;
            int effective;
            if (Attributes.Stats.HP + amount > maximum)
            {
                effective = (maximum - Attributes.Stats.HP);
                Attributes.Stats.HP = maximum;
            }
            else
            {
                effective = amount;
                Attributes.Stats.HP = Attributes.Stats.HP + amount;
            }
            if (effective > 0)
            {
                if (showAnimation)
                {
                    AddEffectAnimation(new Animatable(1000, 0, 1, 1, "%l+" + effective.ToString(), false, false, null, false, new IntTupel(0, 30), 1, false));
                }
            }

            // Clears the low-health flag only above the upper threshold, so DecreaseHitpoints can
            // play the warning again once health falls back below the lower threshold.
            float perc = (float)Attributes.Stats.HP / (float)Attributes.Stats.HPMax;
            if (perc > Constants.HealthWarningUpperThreshold)
                IsLowOnHealth = false;
        }

        /// <summary>
        /// The attacker's callback once its hit has landed on a creature that survived it; it
        /// applies the attacker's own PendingEnchantment to the attacker and clears it.
        /// </summary>
        public virtual void HitDelivered(Animatable a)
        {
            if (PendingEnchantment != null)   // Hit was successful -> deliver enchantment now.
            {
                ReceiveEnchantment(PendingEnchantment, null);
                PendingEnchantment = null;
            }
        }

        /// <summary>
        /// Kills are passed up through the chain of Master links, so a creature with a master
        /// reports each of its kills to that master as well.
        /// </summary>
        public virtual void KilledCreature(Creature c)
        {
            if (Master != null)
            {
                Master.KilledCreature(c);
            }
        }

        /// <summary>
        /// Called every tick. Enchantment timers advance first, so Sleep expiring in this tick is
        /// seen below. A sleeping creature whose time has come loses the turn and its next action
        /// moves on by MC instead; after waking, wokeUp_ grants a turn at once.
        /// </summary>
        public virtual void ProcessTimeTick(int t, int timePassed)
        {
            if (IsDead)
                return;

            if (Enchantments != null)
            {
                UpdateEnchantments(timePassed);
            }
            if ((t >= NextActionTimePoint) || (wokeUp_))
            {
                if (!Sleeping)
                {
                    CanTakeTurn = true;
                    wokeUp_ = false;
                }
                else
                {
                    NextActionTimePoint += Attributes.Stats.MC;
                }
            }
            else
            {
                CanTakeTurn = false;
            }
        }

        /// <summary>
        /// Undoes the counting done in SpawnProjectile and resolves the hit; projectileFlying_ is
        /// cleared only after evaluation, so no new ranged attack starts in between.
        /// </summary>
        private void ProjectileArrived(Animatable a)
        {
            GameState.FlyingProjectiles--;
            EvaluateAttackResult(a);
            projectileFlying_ = false;
        }

        public virtual void ReceiveAttack(Creature c, int timePoint)
        {
            ResetAutoHealingDelay(timePoint);
        }

        /// <summary>
        /// An enchantment for this creature. It is held in enchantmentToAdd_ and, when it has an
        /// initial animation and the tile is on screen, applied by EnchantmentAnimationFinished
        /// when that animation ends; otherwise it is applied at once. A previousAnimatable passed
        /// in from an effect callback is reused instead of adding a second effect animation.
        /// </summary>
        public void ReceiveEnchantment(Enchantment e, Animatable previousAnimatable)
        {
            if (e == null)
                return;
            // Sleep is not reapplied to a creature that is already sleeping, nor left pending.
            if ((e.Name == "Sleep") && Sleeping)
            {
                if (enchantmentToAdd_ == e)
                    enchantmentToAdd_ = null;
                return;
            }
            enchantmentToAdd_ = e;
            if (enchantmentToAdd_.SoundEffect != null)
                SfxMaster.PlaySound(enchantmentToAdd_.SoundEffect);

            if (e.InitialAnimationId > 0 && Tile.IsTileOnScreen())
            {
                if (previousAnimatable != null)
                {
                    previousAnimatable.Change(500, 50, 10, e.InitialAnimationId, "Spritesheets/effects", true, EnchantmentAnimationFinished);
                }
                else
                {
                    AddEffectAnimation(new Animatable(500, 50, 10, e.InitialAnimationId, "Spritesheets/effects", true, false, EnchantmentAnimationFinished));
                }
            }
            else 
            {
                AddEnchantment(enchantmentToAdd_);
                enchantmentToAdd_ = null;
            }
        }

        /// <summary>
        /// Drops both the enchantments whose Source is the given object and the attack-effect
        /// recipes it owns, comparing by reference, then rebuilds the stats once. New lists replace
        /// the old ones instead of removing in place.
        /// </summary>
        public void RemoveEnchantmentsFromSource(Object source)
        {
            if ((source == null) || (Enchantments == null))
                return;
            List<Enchantment> newEnchantmentList = new List<Enchantment>();

            foreach (Enchantment e in Enchantments)
            {
                if (e.Source != source)
                {
                    newEnchantmentList.Add(e);
                }
            }
            Enchantments = newEnchantmentList;
            List<EnchantmentRecipe> newAttackEffects = new List<EnchantmentRecipe>();

            foreach (EnchantmentRecipe or in AttackEffects)
            {
                if (or.Owner != source)
                {
                    newAttackEffects.Add(or);
                }
            }
            attackEffects_ = newAttackEffects;
            RecalculateStatsFromBase(true);
        }

        /// <summary>
        /// Same as the recipe half of RemoveEnchantmentsFromSource; enchantments already on the
        /// creature stay.
        /// </summary>
        public void RemoveEnchantmentRecipesFromSource(Object owner)
        {
            if ((owner == null) || (AttackEffects == null))
                return;
            List<EnchantmentRecipe> newAttackEffects = new List<EnchantmentRecipe>();

            foreach (EnchantmentRecipe or in AttackEffects)
            {
                if (or.Owner != owner)
                {
                    newAttackEffects.Add(or);
                }
            }
            attackEffects_ = newAttackEffects;
            RecalculateStatsFromBase(true);
        }

        public void ResetAutoHealingDelay(int timePoint)
        {
            nextAutohealTimePoint_ = timePoint + Constants.AutohealDelay;
        }

        /// <summary>
        /// Marks the turn as begun and records its time point; a creature stays in turn until
        /// EndTurn is called.
        /// </summary>
        public virtual void TakeTurn(int timePoint)
        {
            hasTurn_ = true;
            CanTakeTurn = false;
            lastActionTimePoint_ = timePoint;
        }

        /// <summary>
        /// Armor AD is first reduced by the hit's piercing, then subtracted from physical damage,
        /// then PhysicalRes and MagicRes remove a truncated percentage, and a critical multiplies
        /// the physical part last. Example: AD 10, piercing 4, physical 20, PhysicalRes 50 gives
        /// (20-6)=14, then 14-7=7; a critical makes 28, or 14 for a MonsterHero. Magical 10 with
        /// MagicRes 25 gives 10-2=8.
        /// </summary>
        public virtual int TakeHit(AttackHit hit, Creature attacker)
        {
            // Set before anything else, because StartBadEnchantmentAnimation later calls
            // HitDelivered on LastAttacker.
            LastAttacker = attacker;
            int ad = Math.Max(0, (Attributes.Stats.AD - hit.DamagePiercing));
            int damagePhysical = Math.Max(0, hit.DamagePhysical - ad);
            damagePhysical = (damagePhysical - ((int)((float)damagePhysical * ((float)Attributes.Stats.PhysicalRes / 100f))));
            int damageMagical = hit.DamageMagical - ((int)((float)hit.DamageMagical * (float)Attributes.Stats.MagicRes / 100f));
            if (hit.IsCritical)
            {
                if (this is MonsterHero)
                    damagePhysical = damagePhysical * 2;
                else
                    damagePhysical = damagePhysical * 4;
            }
            int totalDamage = damagePhysical + damageMagical;
            SfxMaster.PlaySound(attacker.HitSound);
            int damageDone = DecreaseHitpoints(totalDamage, attacker);
            // Enchantments and the attacker's HitDelivered are handled only while the creature is
            // still alive, so killing blows carry no enchantment.
            if (Attributes.Stats.HP > 0) // was the creature not blown to pieces alrady?
            {
                if (hit.Enchantment != null)
                {
                    bool resisted = CheckEnchantmentResistance(hit.Enchantment);
                    if (resisted)
                    {
                        AddEffectAnimation(new Animatable(2000, 0, 1, 1, "%cResisted", false, false, null, false, new IntTupel(0, 30), 1, false));
                    }
                    else
                    {
                        // Held here because the callback StartBadEnchantmentAnimation receives
                        // only the Animatable and reads the enchantment from this field.
                        enchantmentToAdd_ = hit.Enchantment;
                        if (Tile.IsTileOnScreen())
                        {
                            AddEffectAnimation(new Animatable(300, 0, 1, hit.EffectSprite, "Spritesheets/Effects", true, false, StartBadEnchantmentAnimation));
                        }
                        else
                        {
                            StartBadEnchantmentAnimation(null);
                        }
                    }
                }
                else
                {
                    if (Tile.IsTileOnScreen())
                    {
                        AddEffectAnimation(new Animatable(200, 0, 1, hit.EffectSprite, "Spritesheets/Effects", true, false, attacker.HitDelivered));
                    }
                    else
                    {
                       attacker.HitDelivered(null); 
                    }
                }
            }
            // Only damage that gets through shows a number and wakes a sleeper; a hit fully
            // absorbed by armor and resistances leaves a Sleep enchantment in place.
            if (damagePhysical > 0)
            {
                AddEffectAnimation(new Animatable(1000, 0, 1, 1, "%r-" + damagePhysical.ToString(), false, false, null, false, new IntTupel(0, 30), 1, false));
                if (Sleeping)
                    WakeUp();
                if (hit.IsCritical)
                {
                    AddEffectAnimation(new Animatable(800, 0, 1, 1, "%vCritical", false, false, null, false, new IntTupel(0, 10), 1, false));
                }
            }
            if (damageMagical > 0)
            {
                AddEffectAnimation(new Animatable(600, 0, 1, 1, "%b-" + damageMagical.ToString(), false, false, null, false, new IntTupel(0, 35), 1, false));
                if (Sleeping)
                    WakeUp();
            }
            return damageDone;
        }

        /// <summary>
        /// PoisonRes removes a truncated percentage: 10 damage at 25 resistance gives 10-2=8.
        /// Poison damage does not wake a sleeping creature, unlike TakeHit.
        /// </summary>
        public void TakePoisonDamage(int amount, Creature attacker)
        {
            LastAttacker = attacker;
            int poisonDamage = amount - (int)(amount * (Attributes.Stats.PoisonRes / 100.0f));
            AddEffectAnimation(new Animatable(1000, 0, 1, 1, "%p-" + poisonDamage.ToString(), false, false, null, false, new IntTupel(0, 30), 1, false));
            DecreaseHitpoints(poisonDamage, attacker);
            ResetAutoHealingDelay(lastActionTimePoint_);
        }

        /// <summary>
        /// HP may go below zero, but the damage reported is at most the HP left: 15 damage on 6 HP
        /// reports 6. IsDying stops a second death chain and a second kill report when more hits
        /// land during the dying animation.
        /// </summary>
        private int DecreaseHitpoints(int amount, Creature attacker)
        {
            int damageDone = Math.Min(Attributes.Stats.HP, amount);
            Attributes.Stats.HP = Attributes.Stats.HP - amount;

            if ((Attributes.Stats.HP <= 0) && (!IsDying))
            {
                BeginDying();

                if (Tile.IsTileOnScreen())
                {
                    AddEffectAnimation(new Animatable(200, 0, 1, 1, "Spritesheets/Effects", true, false, StartDyingAnimation));
                }
                else
                {
                    StartDyingAnimation(null);
                }
                attacker.KilledCreature(this);
            }

            float perc = (float)Attributes.Stats.HP / (float)Attributes.Stats.HPMax;
            // The warning fires once when the HP fraction falls below the lower threshold; Heal
            // resets the flag only above the upper threshold, so small changes around one value do
            // not repeat the sound.
            if ((perc < Constants.HealthWarningLowerThreshold) && (Attributes.Stats.HP > 0) && (!IsLowOnHealth))
            {
                if (this is Player)
                {
                    SfxMaster.PlaySound("LowHealth");
                }
                IsLowOnHealth = true;
            }
            return damageDone;
        }

        /// <summary>
        /// Applies the staged enchantment once its initial animation has finished; AddEnchantment
        /// returns early on null.
        /// </summary>
        public void EnchantmentAnimationFinished(Animatable a)
        {
            AddEnchantment(enchantmentToAdd_);
            enchantmentToAdd_ = null;
        }

        /// <summary>
        /// Callback at the end of the ranged attack animation. Travel time is 25 ms per unit of
        /// tile distance, and the projectile's target offset is the tile vector times
        /// Constants.TileSize in pixels. FlyingProjectiles counts the projectile until
        /// ProjectileArrived decrements it.
        /// </summary>
        public void SpawnProjectile(Animatable a)
        {
            projectileFlying_ = true;
            IntTupel v = (IntTupel)a.CallbackInformation;
            int travelTime = (int)(v.GetDistance() * 25.0);
            IntTupel target = v * Constants.TileSize;
            GameState.FlyingProjectiles++;
            AddEffectAnimation(new Animatable(travelTime, 0, 1, ProjectileIndex, "Spritesheets/projectiles", false, false, ProjectileArrived, false, target, 1, true));
            if (Size == Sizes.XL)
            {
                Animation.Change(0, 0, 1, SpriteId, "Spritesheets/creaturesXL", false);
            }
            else
            {
                Animation.Change(0, 0, 1, SpriteId, "Spritesheets/creatures", false);
            }
        }

        /// <summary>
        /// Plays the death effect and calls Die when it finishes, or calls Die at once when off
        /// screen.
        /// </summary>
        public void StartDyingAnimation(Animatable a)
        {
            SfxMaster.PlaySound("dying");
            if (Tile.IsTileOnScreen())
            {
                AddEffectAnimation(new Animatable(500, 0, 1, 2, "Spritesheets/Effects", true, false, Die));
            }
            else
            {
                Die(null);
            }
        }

        /// <summary>
        /// Callback after the hit effect when an enchantment got through. It passes its own
        /// Animatable on, so the enchantment's animation replaces the hit effect, and then tells
        /// the attacker the hit landed.
        /// </summary>
        protected void StartBadEnchantmentAnimation(Animatable a)
        {
            SfxMaster.PlaySound("bad_enchantment");
            ReceiveEnchantment(enchantmentToAdd_, a);
            LastAttacker.HitDelivered(a);
        }

        public string AttackSound { get; set; }
        public Attributes Attributes { get; set; }
        public Attributes BaseAttributes { get; set; }
        public bool CanTakeTurn { get; set; }
        public List<Enchantment> Enchantments { get { return enchantments_; } set { enchantments_ = value; } }
        private List<Enchantment> enchantments_ = new List<Enchantment>();
        public int LastDodgeChance { get; set; }
        public int LastHitChance { get; set; }
        public bool HasTurn { get { return hasTurn_; } }
        public string HitSound { get; set; }
        public bool IsSwimming { get; set; }
        public int NextActionTimePoint { get; set; }
        public bool Sleeping { get; set; }
        public EquipableItem[] EquippedItems
        {
            get
            {
                return equippedItems_;
            }
        }
        /// <summary>
        /// Five equipment slots; the stat rebuild reads indices 0 to 4 and the requirement flags
        /// array below, index for index.
        /// </summary>
        protected EquipableItem[] equippedItems_ = new EquipableItem[5];
        protected bool[] meetsEquippedItemsRequirement_ = new bool[5];

        public void SetInitialActionTimePoint(int tp)
        {
            NextActionTimePoint = tp;
        }

        /// <summary>
        /// The next action is scheduled from the start of this turn, not from now: a turn begun at
        /// 1000 with MC 300 allows the next action at 1300.
        /// </summary>
        protected virtual void EndTurn()
        {
            NextActionTimePoint = lastActionTimePoint_ + Attributes.Stats.MC;
            hasTurn_ = false;
        }

        /// <summary>
        /// A pending enchantment still waiting for its animation counts as present, so checks made
        /// during that animation already see it.
        /// </summary>
        public bool HasEnchantment(string name)
        {
            if ((enchantmentToAdd_ != null) && (enchantmentToAdd_.Name == name))
            {
                return true;
            }
            foreach (Enchantment e in Enchantments)
            {
                if (e.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Advances every timed enchantment by timePassed. Poison, Healing and Regenerate
        /// enchantments catch up on all intervals that elapsed: interval 1000, TimeToEffect 200 and
        /// 1500 ms passed give two triggers, HP twice the enchantment's Stats.HP, Duration reduced
        /// by 2000 and TimeToEffect left at 700. Expired enchantments are gathered first and
        /// removed after the loop, since removing from the list while the foreach runs would throw.
        /// </summary>
        private void UpdateEnchantments(int timePassed)
        {
            bool recalculate = false;
            List<Enchantment> enchantmentsToDelete = null;
            foreach (Enchantment e in Enchantments)
            {
                if (e.Duration > 0)
                {
                    if (e.EffectInterval > 0)
                    {
                        e.TimeToEffect -= timePassed;
                        if (((e.Name == "Poison") || (e.Name == "Healing") || e.Name.Contains("Regenerate")))
                        {
                            int regenHp = 0;
                            while ((e.TimeToEffect <= 0) && (e.Duration > 0))
                            {
                                regenHp += e.Stats.HP;
                                e.TimeToEffect += e.EffectInterval;
                                e.Duration -= e.EffectInterval;
                            }
                            if (regenHp > 0)
                            {
                                if (e.Name == "Poison")
                                {
                                    TakePoisonDamage(regenHp, (Creature)e.Source);
                                }
                                else if ((e.Name == "Healing") || (e.Name.Contains("Regenerate")))
                                {
                                    Heal(regenHp, true);
                                }
                            }
                        }
                        else
                        {
                            // The rebuild runs while TimeToEffect is still at or below zero, which
                            // is the condition RecalculateStatsFromBase uses to include this
                            // enchantment's Stats; resetting the timer first would leave them out.
                            if (e.TimeToEffect <= 0)
                            {
                                RecalculateStatsFromBase(true);
                            }
                            e.TimeToEffect = e.EffectInterval;
                            e.Duration -= timePassed;
                        }
                    }
                    else
                    {
                        e.Duration -= timePassed;
                    }
                    if (e.Duration <= 0)
                    {
                        if (enchantmentsToDelete == null) 
                            enchantmentsToDelete = new List<Enchantment>();
                        enchantmentsToDelete.Add(e);
                        recalculate = true;
                    }
                }
            }

            if (recalculate)
            {
                foreach (Enchantment e in enchantmentsToDelete)
                {
                    // WakeUp already removes every Sleep entry from the list and marks the
                    // creature to act on its next tick; the Remove that follows then finds nothing
                    // to remove.
                    if (e.Name == "Sleep")
                    {
                        WakeUp();
                    }
                    Enchantments.Remove(e);
                }
                RecalculateStatsFromBase(true);
            }
        }

        /// <summary>
        /// Builds the stats again from BaseAttributes in two passes: attributes from flat and
        /// percent enchantments and equipped items, then capped and turned into derived stats, then
        /// stats from equipped items and enchantments. A percent enchantment is added onto a -100
        /// base and summed into a 100 base, and the % operator applies the total after the flat
        /// values. Equipment whose requirement is unmet counts in neither pass.
        /// </summary>
        public virtual void RecalculateStatsFromBase(bool rememberDamage)
        {
            // Read before Attributes is replaced, because the rebuild starts from base values and
            // would otherwise lose the damage taken.
            int oldhp = Attributes.Stats.HP;
            Attributes = new Attributes(BaseAttributes);

            if (Enchantments != null)
            {
                Attributes percentAttributes = new Attributes(100);
                foreach (Enchantment e in Enchantments)
                {
                    if (e.ValuesInPercent)
                    {
                        Attributes temp = new Attributes(-100);
                        temp = temp + (Attributes) e;
                        percentAttributes = percentAttributes + temp;            
                    }
                    else
                    {
                        Attributes = Attributes + (Attributes) e;
                    }
                }
                Attributes = Attributes % percentAttributes;
            }
            for (int i = 0; i <= 4; i++)
            {
                if ((equippedItems_[i] != null) && (meetsEquippedItemsRequirement_[i] == true))
                {
                    Attributes += equippedItems_[i].Attributes;
                }
            }

            // A player with no base damage gets 1–5, before capping and the derived-stat
            // calculation use it.
            if (Attributes.DmgBaseMin == 0 && this is Player)
                Attributes.DmgBaseMin = 1;
            if (Attributes.DmgBaseMax == 0 && this is Player)
                Attributes.DmgBaseMax = 5;
            CapAttributes();
            Attributes.calculateResultingStats();
            if (rememberDamage)
            {
                Attributes.Stats.HP = oldhp;
            }

            for (int i = 0; i <= 4; i++)
            {
                if ((equippedItems_[i] != null) && (meetsEquippedItemsRequirement_[i] == true))
                {
                    Attributes.Stats += equippedItems_[i].Attributes.Stats;
                }
            }
            if (Enchantments != null)
            {
                Stats percentStats = new Stats(100);
                foreach (Enchantment e in Enchantments)
                {
                    // Only enchantments whose interval timer has run out add their Stats; for
                    // those with no interval this is decided by the TimeToEffect value they carry.
                    if (e.TimeToEffect <= 0)
                    {
                        if (e.ValuesInPercent)
                        {
                            Stats temp = new Stats(-100);
                            temp = temp + e.Stats;
                            percentStats = percentStats + temp;
                        }
                        else
                        {
                            Attributes.Stats += e.Stats;
                        }
                    }
                }
                Attributes.Stats = Attributes.Stats % percentStats;
            }
            // HP never drops below the value before the rebuild unless the new HPMax is lower: HP
            // 60 with HPMax falling from 80 to 50 leaves 50.
            Attributes.Stats.HP = Math.Max(Attributes.Stats.HP, oldhp);
            Attributes.Stats.HP = Math.Min(Attributes.Stats.HP, Attributes.Stats.HPMax);
            if (!HasFixedAttackSpeed)
            {
                // Attack duration grows with MC as Constants.AttackDurationBase plus (MC × factor)
                // raised to the exponent; a creature with HasFixedAttackSpeed keeps its own value.
                // A result below the base throws.
                AttackSpeed = (int)(Constants.AttackDurationBase + Math.Pow((Attributes.Stats.MC * Constants.AttackDurationMCFactor), Constants.AttackDurationExponent));
                if (AttackSpeed < Constants.AttackDurationBase)
                    throw new Exception("Attack Speed of " + CreatureName + " too low...");
            }
        }

        /// <summary>
        /// Clamps the five primary attributes into the Min and Max attribute constants; it runs
        /// before calculateResultingStats, so derived stats use the clamped values.
        /// </summary>
        private void CapAttributes()
        {
            if (Attributes.Strength < Constants.MinAttributeValue)
            {
                Attributes.Strength = Constants.MinAttributeValue;
            }
            else if (Attributes.Strength > Constants.MaxAttributeValue)
            {
                Attributes.Strength = Constants.MaxAttributeValue;
            }
            if (Attributes.Endurance < Constants.MinAttributeValue)
            {
                Attributes.Endurance = Constants.MinAttributeValue;
            }
            else if (Attributes.Endurance > Constants.MaxAttributeValue)
            {
                Attributes.Endurance = Constants.MaxAttributeValue;
            }
            if (Attributes.Dexterity < Constants.MinAttributeValue)
            {
                Attributes.Dexterity = Constants.MinAttributeValue;
            }
            else if (Attributes.Dexterity > Constants.MaxAttributeValue)
            {
                Attributes.Dexterity = Constants.MaxAttributeValue;
            }
            if (Attributes.Speed < Constants.MinAttributeValue)
            {
                Attributes.Speed = Constants.MinAttributeValue;
            }
            else if (Attributes.Speed > Constants.MaxAttributeValue)
            {
                Attributes.Speed = Constants.MaxAttributeValue;
            }
            if (Attributes.Willpower < Constants.MinAttributeValue)
            {
                Attributes.Willpower = Constants.MinAttributeValue;
            }
            else if (Attributes.Willpower > Constants.MaxAttributeValue)
            {
                Attributes.Willpower = Constants.MaxAttributeValue;
            }
        }

        /// <summary>
        /// Removes every Sleep enchantment and sets wokeUp_; the stats are not rebuilt here.
        /// </summary>
        private void WakeUp()
        {
            if (Sleeping)
            {
                List<Enchantment> newEnchantments = new List<Enchantment>();
                foreach (Enchantment e in enchantments_)
                {
                    if (e.Name != "Sleep")
                        newEnchantments.Add(e);
                }
                enchantments_ = newEnchantments;
                Sleeping = false;
                wokeUp_ = true;
            }
        }

        #endregion

        # region Effects

        /// <summary>
        /// Besides the base update, advances each enchantment's slot icon animation with the total
        /// game time in milliseconds.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (enchantments_ != null)
            {
                TimeSpan t = GameState.GameEngine.GameTime.TotalGameTime;
                int currentTimePoint = (int)t.TotalMilliseconds;
                foreach (Enchantment e in enchantments_)
                {
                    if (e.SlotAnimation != null)
                        e.SlotAnimation.Update(currentTimePoint);
                }
            }
        }
        #endregion
    }
}

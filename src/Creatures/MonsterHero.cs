/*
 * Boss-style monster AI that replaces the plain attack-or-follow turn with a decision step. Each
 * turn it cleans up its target, then Think picks one Action into nextAction_ and DoSomething
 * carries it out. The options are bombs, skills, potions, summons, fleeing or a normal engage.
 * Skill-based actions draw on SpecialCharge, which ranges up to 100 and is refilled by attacking
 * creatures other than its own summons. HP thresholds, a heavy-hit flag set in TakeHit and the
 * escaping_ flag decide when it flees and when it heals.
 */
using System;
using Battlepaths.Items;
using Battlepaths.Specials;
using Battlepaths.Sound;
using Battlepaths.Util;

namespace Battlepaths.Creatures
{
	class MonsterHero : Monster
	{
        enum Action
        {
            EngageTarget,
            ActivateHealthBoost,
            ActivateHaste,
            ThrowBomb,
            UseHealingPotion,
            SummonAntiEfreet,
            RunAway,
            Wait,
        }
		// Fields
		private Action nextAction_;
		/// <summary>
		/// Limits ThrowBomb to one use for the lifetime of this hero.
		/// </summary>
		private bool bombThrown_;
        private IntTupel escapeDirection_;
        private bool heavyDamageWarning_ = false; // when a hero gets one really hard blow, he will instantly try to run away

		/// <summary>
		/// Grows by one per summon; Think compares it with the number of targets to decide whether
		/// another summon is needed.
		/// </summary>
		private int teamSize_ = 1;
		private bool escaping_ = false;
		
        // Properties
        public float SpecialCharge { get; set; }

		// Constructors
        public MonsterHero(int id, int spriteId, Sizes size, string name, string team, Attributes baseAtts, DropStats dropStats) :
            base(id, spriteId, size, name, team, baseAtts, dropStats)
		{
			// Every constructor starts the hero fully charged, so a skill can be used on the first
			// low-health turn.
			SpecialCharge = 100;
		}

        public MonsterHero(MonsterHero toCopy) : base(toCopy)
        {
			SpecialCharge = 100;
        }
		
		public MonsterHero(Monster toCopy) : base(toCopy)
		{
			SpecialCharge = 100;
		}
		
		// Methods
		public override void TakeTurn(int timePoint)
        {
            // Sets up the turn directly instead of calling Monster.TakeTurn, so the base target
            // handling is replaced by SelectTarget and Think.
            hasTurn_ = true;
            CanTakeTurn = false;

            lastActionTimePoint_ = timePoint;

            SelectTarget();

            // When SelectTarget has just dropped a dead or dying target, the hero does nothing
            // this turn apart from EndTurn.
            if (currentTarget_ != null)
            {
                // heroic monster AI: not just pin sieg and hit
                Think();
                DoSomething();

                // is basically the same as Monster's routine...
                if (!CanPursueTarget(currentTarget_))
                {
                    RemoveCreatureFromTargetList(currentTarget_);
                    currentTarget_ = null;
                }
            }
            EndTurn();
        }

		/// <summary>
		/// Rules are tried in priority order and the first match wins. First, a coin flip that
		/// succeeds once throws the single bomb. Next, below 650 HP the hero uses the health boost
		/// if charged and otherwise flees. If there are more targets than teamSize_, it summons.
		/// Below 1250 HP it heals, engages or flees. Otherwise it may haste when charged and the
		/// target is within 2 tiles, or it engages.
		/// </summary>
		private void Think()
		{
			if (!bombThrown_ && BpRandom.FlipCoin())
			{
				nextAction_ = Action.ThrowBomb;
				bombThrown_ = true;
				return;
			}

			bool healthIsLow = this.Attributes.Stats.HP < 650;
			bool healthChanceToRecover = this.Attributes.Stats.HP < 1250;
			bool boostIsCharged = SpecialCharge == 100f;
            bool teamLarge = targets_.Count > teamSize_;
            bool isTargetClose = false;

			// Escaping ends once HP reaches 1250, so a recovered hero stops fleeing and fights
			// again.
			if (escaping_ && !healthChanceToRecover)
			{
				escaping_ = false;
			}
			if (currentTarget_ != null)
			{
				int distance = (currentTarget_.Position - this.Position).GetTileDistance();
				if (distance <= 2)
				{
					isTargetClose = true;
				}
			}
			
            if (healthIsLow)
            {
                if (boostIsCharged)
                {
                    nextAction_ = Action.ActivateHealthBoost;
					return;
                }
            }

			// Health low
            if (healthIsLow)
            {
				// h***, I have bad feelings...
				TryToRunAway();
                return;
            }

            // sieg?
            if (teamLarge)
            {
                nextAction_ = Action.SummonAntiEfreet;
                return;
            }

			// Health still critical
			if (healthChanceToRecover)
			{
				HealEngageOrRun();
				return;
			}
			
			// Full health
			if (boostIsCharged)
			{
				if (isTargetClose && !HasteActive() && BpRandom.FlipCoin())
				{
					nextAction_ = Action.ActivateHaste;
					return;
				}
				else
				{
					nextAction_ = Action.EngageTarget;
					return;
				}
			}
			else
			{
				nextAction_ = Action.EngageTarget;
				return;
			}
		}
		
		/// <summary>
		/// Executes the choice made by Think. Skill actions go through UseSpecialSkill, which
		/// starts the special and deducts its cost from SpecialCharge.
		/// </summary>
		private void DoSomething()
		{
			switch (nextAction_)
			{
                case Action.EngageTarget:
					EngageCurrentTarget();
					break;
                case Action.ActivateHealthBoost:
                    UseSpecialSkill(7, Tile);
					break;
                case Action.ActivateHaste:
                    UseSpecialSkill(4, Tile);
					break;
                case Action.ThrowBomb:
					ThrowBomb();
					break;
                case Action.UseHealingPotion:
                    UseHealingPotion();
					break;
                case Action.SummonAntiEfreet:
                    // The summon goes next to the current target; if no free tile is found there,
                    // the hero attacks or chases instead of wasting the turn.
                    Tile tile = FindFreeTile(currentTarget_.Tile);
                    if (tile != null)
                    {
                        SummonAntiEfreet(tile);
                    }
                    else
                    {
                        EngageCurrentTarget();
                    }
					break;
                case Action.RunAway:
                    // Moves one step along the unit vector chosen by TryToRunAway, using the
                    // normal pathfinding.
                    MoveTo(Position + escapeDirection_);
                    break;
                case Action.Wait:
                    // EndTurn() isn't overridden by MonsterHero, so everything's already done
                    break;
            }
        }

        /// <summary>
        /// Only offsets -1 and 0 on each axis are looped, with (0,0) skipped. The checked tiles
        /// are, in order, (-1,-1), (-1,0) and (0,-1) from the given tile. The first passable one
        /// with no creature on it is returned, or null.
        /// </summary>
        private Tile FindFreeTile(Tile tile)
        {
            for (int i = -1; i < 1; i++)
            {
                for (int j = -1; j < 1; j++)
                {
                    if (i != j || i != 0)
                    {
                        int x = tile.Position.X + i;
                        int y = tile.Position.Y + j;
                        if (Playfield.Map.Tiles[y][x].IsPassable)
                        {
                            CreatureBase c = Playfield.CreatureManager.GetCreatureOnPosition(new IntTupel(x, y));
                            if (c == null)
                            {
                                return Playfield.Map.Tiles[y][x];
                            }
                        }
                    }
                }
            }
            return null;
        }
	
        /// <summary>
        /// Either picks a target when there is none, or drops a dead or dying one. Both never
        /// happen in the same call, so the replacement is picked on the following turn.
        /// </summary>
        private void SelectTarget()
        {
            if (currentTarget_ == null)
            {
                if (!PickTarget()) // no more targets -> go to sleep
                {
                    Manager.SetInactive(this);
                }
            }
            else if (currentTarget_.IsDead || currentTarget_.IsDying) // dont remove dying creatures yet
            {
                RemoveCreatureFromTargetList(currentTarget_);
                currentTarget_ = null;
            }
        }

        public override void AttackCreature(Creature target)
        {
            base.AttackCreature(target);
            // Recharge is skipped when full and when hitting the hero's own summon. Gain =
            // SpecialRechargeBaseFactor × MC × Willpower / SpecialRechargeDivident × (1 +
            // SRBonus/100); for example SRBonus 20 multiplies the gain by 1.2. The result is
            // capped at 100.
            if (SpecialCharge < 100f && target.Master != this)
            {
                float diff = Constants.SpecialRechargeBaseFactor * Attributes.Stats.MC;
                float magic = ((float)Attributes.Willpower) / Constants.SpecialRechargeDivident;
                float mod = 1.0f + Attributes.Stats.SRBonus / 100f;
                SpecialCharge += diff * magic * mod;
                if (SpecialCharge >= 100f)
                {
                    SpecialCharge = 100f;
                }
            }
        }
		
		/// <summary>
		/// Used between 650 and 1250 HP. A recent heavy hit or an ongoing escape means flee.
		/// Otherwise the hero drinks a potion unless a Healing enchantment is already running, in
		/// which case it fights.
		/// </summary>
		private void HealEngageOrRun()
		{
			if (heavyDamageWarning_ || escaping_)
			{
				TryToRunAway();
				return;
			}

			if (!HasEnchantment("Healing")) // not that nice, but as there are only two kinds of healing items...
			{
				nextAction_ = Action.UseHealingPotion;
			}
			else
			{
				nextAction_ = Action.EngageTarget;
			}
		}
		
		private int GetTargetDistance()
		{
			return (this.Position - currentTarget_.Position).GetTileDistance();
		}
		
		/// <summary>
		/// Computes a one-tile step away from the target and sets nextAction_ to RunAway. When
		/// every candidate step is blocked, it falls back to waiting or fighting. The healing
		/// potion is tried first in every case.
		/// </summary>
		void TryToRunAway()
		{
			UseHealingPotion();
			// Example: hero at (4,6) and target at (7,2) give (-3,4), which is clamped to (-1,1).
			escapeDirection_ = this.Position - currentTarget_.Position;
            // give back only unit steps
            escapeDirection_.X = Math.Max(-1, Math.Min(1, escapeDirection_.X));
            escapeDirection_.Y = Math.Max(-1, Math.Min(1, escapeDirection_.Y));
			// For a diagonal escape, the horizontal step alone is tried first, then the vertical
			// step alone. If both are blocked, the vector ends as (0,0).
			if (escapeDirection_.X != 0 && escapeDirection_.Y != 0)
			{
                // try to switch axis
                int tempY = escapeDirection_.Y;
                escapeDirection_.Y = 0;
                if (!Playfield.CanMoveOnTile(this.Position + escapeDirection_))
                {
                    escapeDirection_.Y = tempY;
                    escapeDirection_.X = 0;
                    if (!Playfield.CanMoveOnTile(this.Position + escapeDirection_))
                    {
                        escapeDirection_.Y = 0;
                    }
                }
			}
            else // escape dir.X == 0 or .Y == 0
            {
                // For a straight escape that is blocked, the two perpendicular steps are tried, +1
                // before -1.
                if (!Playfield.CanMoveOnTile(this.Position + escapeDirection_))
                {
                    if (escapeDirection_.X != 0) // means the other two values must be 0
                    {
                        escapeDirection_.X = 0;
                        escapeDirection_.Y = 1;
                        if (!Playfield.CanMoveOnTile(this.Position + escapeDirection_))
                        {
                            escapeDirection_.Y = -1;
                            if (!Playfield.CanMoveOnTile(this.Position + escapeDirection_))
                            {
                                escapeDirection_.Y = 0;
                            }
                        }
                    }
                    else
                    {
                        escapeDirection_.Y = 0;
                        escapeDirection_.X = 1;
                        if (!Playfield.CanMoveOnTile(this.Position + escapeDirection_))
                        {
                            escapeDirection_.X = -1;
                            if (!Playfield.CanMoveOnTile(this.Position + escapeDirection_))
                            {
                                escapeDirection_.X = 0;
                            }
                        }
                    }
                }
            }
            bool success = escapeDirection_.X != 0 || escapeDirection_.Y != 0;
            if (success)
            {
                escaping_ = true;
                nextAction_ = Action.RunAway;
            }
            else
            {
                escaping_ = false;
                // Cornered with the target more than one tile away, the hero tries to heal and
                // waits. Adjacent to the target, it fights back.
                if (GetTargetDistance() > 1)
                {
                    UseHealingPotion();
                    nextAction_ = Action.Wait;
                }
                else
                {
                    nextAction_ = Action.EngageTarget;
                }
            }
		}
		
		/// <summary>
		/// A coin flip chooses between two specials. EndTurn is passed as the completion callback,
		/// so it runs again when the special finishes.
		/// </summary>
		private void ThrowBomb()
		{
			Special special = null;
			if (BpRandom.FlipCoin())
			{
				special = SpecialsManager.GetSpecialByName("Thunder");
			}
			else
			{
				special = SpecialsManager.GetSpecialByName("Firebomb");
			}
			special.Source = this;
			special.Start(this, currentTarget_.Tile, (Special s) => EndTurn());
		}

        /// <summary>
        /// Returns false and does nothing while a Healing enchantment is active, so repeated calls
        /// in one turn cannot stack heals. Otherwise the first enchantment of a generated Elixir of
        /// Life is applied and a message is queued.
        /// </summary>
        private bool UseHealingPotion()
        {
            if (HasEnchantment("Healing")) // maxstack Healing potion removed, but still not use it when Healing starts
            {
                return false;
            }
			string toUse = "Elixir of Life";
			SingleUseItem heal = (SingleUseItem)ItemGenerator.GetItemByName(toUse);
			ReceiveEnchantment(heal.Enchantments[0], null);
			GameState.QueueGameMessage(CreatureName + " used a " + toUse);
            return true;
        }

		/// <summary>
		/// Matches by substring, so any enchantment whose name contains "Haste" counts.
		/// </summary>
		private bool HasteActive()
		{
			foreach (Enchantment e in Enchantments)
			{
				if (e.Name.Contains("Haste"))
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// The special's strength comes from the skill's power level for the hero's Attributes. Its
        /// cost is subtracted from SpecialCharge as soon as the special starts.
        /// </summary>
        private void UseSpecialSkill(int id, Tile tile)
        {
            Skill skill = SkillManager.GetSkillById(id);
            Special special = skill.GetSpecial(Attributes);
            special.Source = this;
            special.Start(this, tile, (Special s) => EndTurn());
            SpecialCharge -= skill.Cost;
			GameState.QueueGameMessage(CreatureName + " activated " + skill.Name + " Level " + skill.GetPowerLevel(Attributes));
        }

        private void SummonAntiEfreet(Tile tile)
        {
            if (tile == null)
            {
                return;
            }
            Special special = SpecialsManager.GetSpecialByName("Anti Efreet");
            special.Source = this;
            // No completion callback is given, unlike the other specials. teamSize_ is then
            // raised, so with teamSize_ 1 two targets trigger a summon, and after it three are
            // needed.
            special.Start(this, tile, null);
            teamSize_++;
        }

        public override int TakeHit(AttackHit hit, Creature attacker)
        {
            int rv = base.TakeHit(hit, attacker);

            // Hits above 600 physical damage set the warning and hits below 500 clear it; hits
            // from 500 to 600 leave it unchanged. Example: 700 sets it, a following 550 keeps it,
            // a later 300 clears it.
            if (hit.DamagePhysical > 600)
            {
                heavyDamageWarning_ = true;
            }
            if (heavyDamageWarning_ && hit.DamagePhysical < 500)
            {
                heavyDamageWarning_ = false;
            }

            return rv;
        }
	}
}

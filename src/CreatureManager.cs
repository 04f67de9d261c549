/*
 * Keeps the creatures of one playfield and drives its turn order by time units (TU). AddCreature
 * and CreateMonster register creatures, give each a fresh identifier and add monster HP and EXP to
 * running totals, which RemoveCreature subtracts again. Monsters join a separate active list
 * through SetActive, and only those monsters receive time ticks and compete for turns. ManageTurns
 * advances the TU counter until the player or an active monster can act and then lets it act.
 * Playfield must be set before any creature is added, and Free empties both lists for good.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Battlepaths.Util;
using Battlepaths.Creatures;
using Battlepaths.Items;

namespace Battlepaths
{
    /// <summary>
    /// Manages all creatures of a given play field
    /// </summary>
    public class CreatureManager
    {
        /// <summary>
        /// Only monsters in this list are ticked by ProcessTimeTick and considered by
        /// GetMonsterOnTurn. It is a subset of creatures_, kept up by SetActive, SetInactive and
        /// RemoveCreature.
        /// </summary>
        List<Monster> activeMonsters_ = new List<Monster>();
        /// <summary>
        /// Null means nobody is due yet, and ManageTurns keeps advancing time while it is null.
        /// </summary>
        Creature creatureOnTurn_ = null;

        List<CreatureBase> creatures_ = new List<CreatureBase>();
        /// <summary>
        /// Current time in TU, moved forward by ManageTurns and overwritten by ProcessTimeTick.
        /// </summary>
        int currentTU_ = 0;
        /// <summary>
        /// Starts at 1 and rises with every AddCreature call, including repeat calls for the same
        /// creature.
        /// </summary>
        int idCounter_ = 1;
        /// <summary>
        /// Extra EXP per strength step of a strengthened monster: strength 2 adds 2 × 0.25, which
        /// is half the base EXP, on top.
        /// </summary>
        const float EXP_BONUS_FACTOR_PER_STAR = 0.25f;

        public CreatureManager()
        {
            this.TotalHP = 0;
            this.TotalXP = 0;
        }

        public int ActiveMonsterCount()
        {
            // After Free the list is null, so this reports 0 instead of throwing.
            if (this.activeMonsters_ == null)
                return 0;

            return this.activeMonsters_.Count();
        }

        public List<Monster> ActiveMonsters
        {
            get { return activeMonsters_; }
        }

        /// <summary>
        /// Requires Playfield and ignores a null creature. Adding the same creature again gives it
        /// a new identifier and reassigns its manager and playfield, but it is not listed twice and
        /// its HP and EXP are not counted again.
        /// </summary>
        public void AddCreature(CreatureBase creature)
        {
            if(this.Playfield == null)
                throw new Exception("No Playfield set");

            if (creature != null)
            {
                creature.Manager = this;
                creature.Playfield = this.Playfield;
                creature.UniqueIdentifier = idCounter_++;

                if (!this.creatures_.Contains(creature))
                {
                    this.creatures_.Add(creature);

                    Monster m = creature as Monster;

                    if (m != null)
                    {
                        // Monster HPMax goes into both the game-wide GameState total and this
                        // manager's own total.
                        GameState.TotalHP += m.Attributes.Stats.HPMax;
                        this.TotalHP += m.Attributes.Stats.HPMax;
                        this.TotalXP += m.Attributes.Stats.EXP;
                    }
                }
            }
        }

        private void CheckMonsters()
        {
            foreach (Monster monster in this.CreaturesOnMap)
            {
                string name = monster.CreatureName;
                List<Enchantment> enchantments = monster.Enchantments;
            }
        }

        public List<CreatureBase> CreaturesOnMap
        {
            get { return creatures_; }
        }

        public Creature CreatureOnTurn
        {
            get { return creatureOnTurn_; }
            set { creatureOnTurn_ = value; }
        }

        public int CurrentTU
        {
            get { return this.currentTU_; }
        }

        /// <summary>
        /// The ones digit of flag sets the spawn chance in tens of percent, and the tens digit sets
        /// the strength. For flag 23 the chance is 30 and the strength 2, so a roll of 1 to 30
        /// spawns a "Very Strong" monster. A ones digit of 0 always spawns. Returns null when the
        /// roll fails or when anything in the creation throws.
        /// </summary>
        public Monster CreateMonster(int id, int flag)
        {
            int chance = (flag % 10) * 10;
            int randomNumber = BpRandom.GetRandomInteger(1, 100);
            // A roll from 1 to 100 must not exceed the chance. With a chance of 30 that is 30 of
            // the 100 outcomes.
            if (randomNumber <= chance || chance == 0)
            {
                try
                {
                    Monster m;

                    // The pool entry acts as a template, and a hero template is copied into a
                    // MonsterHero so the subtype is kept.
                    if (MonsterLoader.MonsterPool[id] is MonsterHero)
                    {
                        m = new MonsterHero(MonsterLoader.MonsterPool[id]);
                    }
                    else
                    {
                        m = new Monster(MonsterLoader.MonsterPool[id]);
                    }

                    if (flag >= 10)
                    {
                        int strength = flag / 10;

                        // Only strengths 1 and 2 change the name; higher strengths still get the
                        // enchantment below.
                        if (strength == 1)
                            m.CreatureName = "Strong " + m.CreatureName;

                        if (strength == 2)
                            m.CreatureName = "Very Strong " + m.CreatureName;

                        // A flat, non-percent bonus of strength points on every attribute and on
                        // level. The sprite frame is picked by 4 + strength.
                        Enchantment enc = new Enchantment();
                        enc.ValuesInPercent = false;
                        enc.Strength = strength;
                        enc.Endurance = strength;
                        enc.Dexterity = strength;
                        enc.Speed = strength;
                        enc.Willpower = strength;
                        enc.Level = strength;
                        enc.SlotAnimation = new Animatable(0, 0, 1, 4 + strength, "Spritesheets/enchantments", false);
                        enc.InitialAnimationId = 0;

                        // With base EXP 40 and strength 2 this adds 40 × 0.5 = 20 EXP.
                        enc.Stats.EXP = (int)(m.Attributes.Stats.EXP * (strength * EXP_BONUS_FACTOR_PER_STAR));

                        m.ReceiveEnchantment(enc, null);
                        m.Heal(false);

                    }

                    // Throws if no Playfield is set, and that exception is caught below like any
                    // other.
                    this.AddCreature(m);

                    return m;
                }
                catch
                {
                    // Every exception from the try block ends here. After logging, the method
                    // falls through to return null.
                    string s = "CreatureManager: No creature with Id " + id.ToString() + " (Map: " + this.Playfield.MapInfo.Name + ")";
                    System.Console.WriteLine(s);

                }
            }

            return null;
        }

        /// <summary>
        /// Counts only monsters with the given GroupId; other creature kinds are skipped.
        /// </summary>
        public int GetGroupSize(int groupId)
        {
            int count = 0;

            foreach (CreatureBase cb in this.CreaturesOnMap)
            {
                Monster m = cb as Monster;

                if (m != null)
                {
                    if (m.GroupId == groupId)
                        count++;
                }
            }

            return count;
        }


        /// <summary>
        /// Gets all creatures in a specified rectangle
        /// </summary>
        /// <param name="upperLeft">Upper left corner of the rectangle</param>
        /// <param name="lowerRight">Lower right corner of the rectangle</param>
        /// <returns></returns>
        public List<CreatureBase> GetCreatures(IntTupel upperLeft, IntTupel lowerRight)
        {
            // Builds a new list, so callers may change it without touching the manager's list.
            List<CreatureBase> creaturesInThisPart = new List<CreatureBase>();

            foreach (CreatureBase c in creatures_)
            {
                if (c.Position.IsInOrOnRectangle(upperLeft, lowerRight))
                    creaturesInThisPart.Add(c);
            }

            return creaturesInThisPart;
        }

        public CreatureBase GetCreatureOnPosition(IntTupel position)
        {
            // Returns the first creature found at the position, or null if none.
            foreach (CreatureBase c in creatures_)
            {
                if (c.Position == position)
                    return c;
            }

            return null;
        }

        public Monster GetMonsterOnTurn(int t)
        {
            // The first monster in list order that can act wins, so activation order breaks ties.
            foreach (Monster m in activeMonsters_)
            {
                if (m.CanTakeTurn)
                    return m;
            }

            return null;
        }

        /// <summary>
        /// Figures out whose turn it is.
        /// </summary>
        /// <returns>The creature that is due to make its move.</returns>
        private Creature GetNextCreatureOnTurn()
        {
            // The player is checked before any monster, so on a tie the player acts first.
            if (PlayerState.Player.CanTakeTurn)
            {
                PlayerState.PlayerIsOnTurn = true;
                return PlayerState.Player;
            }

            // Goes through the active playfield's manager rather than this instance.
            return PlayfieldManager.ActivePlayfield.CreatureManager.GetMonsterOnTurn(currentTU_);
        }

        public void HealAllMonsters(float percentage)
        {
            foreach (CreatureBase c in creatures_)
            {
                Monster m = c as Monster;

                if (m != null)
                {
                    // Only monsters are healed, each by the given percentage.
                    m.Heal(percentage, false);
                }
            }
        }


        /// <summary>
        /// Manages the turns of living creatures on the playfield.
        /// </summary>
        public void ManageTurns()
        {
            // Each pass moves time forward and ticks the monsters and the player until someone can
            // act.
            while (creatureOnTurn_ == null)
            {
                int delta = 1;

                // With no active monsters there is nothing to wait for. Time therefore jumps by
                // the player's MC in one step, and the player is made due at that point: from TU
                // 100 with MC 50 the counter goes straight to 150.
                if (PlayfieldManager.ActivePlayfield.CreatureManager.ActiveMonsterCount() == 0)
                {
                    delta = PlayerState.Player.Attributes.Stats.MC;
                    PlayerState.Player.SetInitialActionTimePoint(currentTU_ + delta);
                }

                currentTU_ += delta;

                PlayfieldManager.ActivePlayfield.CreatureManager.ProcessTimeTick(currentTU_, delta);

                PlayerState.Player.ProcessTimeTick(currentTU_, delta);

                creatureOnTurn_ = this.GetNextCreatureOnTurn();
            }

            // A due creature that is dying or dead is skipped by choosing the next one. A creature
            // that can no longer start a turn keeps it while HasTurn is true, so its running turn
            // is not cut off.
            if (creatureOnTurn_.CanTakeTurn)
            {
                if (creatureOnTurn_.IsDying == false && creatureOnTurn_.IsDead == false)
                {
                    creatureOnTurn_.TakeTurn(this.currentTU_);
                }
                else
                {
                    // The result may be null, in which case the next call advances time again.
                    creatureOnTurn_ = this.GetNextCreatureOnTurn();
                }
            }
            else
            {
                if (!creatureOnTurn_.HasTurn)
                {
                    creatureOnTurn_ = this.GetNextCreatureOnTurn();
                }
            }
        }

        /// <summary>
        /// Removes a character from the Playfield. 
        /// </summary>
        /// <param name="creature">creature</param>
        public void RemoveCreature(CreatureBase creature)
        {
            // Monsters leave both lists, and their HP and EXP leave this manager's totals.
            CreaturesOnMap.Remove(creature);

            Monster m = creature as Monster;

            if (m != null)
            {
                ActiveMonsters.Remove(m);
                TotalHP -= m.Attributes.Stats.HPMax;
                TotalXP -= m.Attributes.Stats.EXP;
            }

            // Remaining active monsters drop the removed creature as a target.
            foreach (Monster monster in activeMonsters_)
            {
                Creature c = creature as Creature;
                monster.RemoveTarget(c);
            }
        }

        public void ProcessTimeTick(int t, int timePassed)
        {
            this.currentTU_ = t;

            if (this.ActiveMonsters != null)
            {
                // Ticks run on a copy, so the loop stays valid if a tick adds or removes active
                // monsters.
                List<Monster> monsterCopy = new List<Monster>();

                foreach (Monster m in this.ActiveMonsters)
                    monsterCopy.Add(m);

                foreach (Monster m in monsterCopy)
                {
                    m.ProcessTimeTick(t, timePassed);
                }
            }
        }

        public int TotalHP { get; set; }
        public int TotalXP { get; set; }

        /// <summary>
        /// Only a newly activated monster gets its first action at now plus MC and is added to
        /// the list, so it appears there once.
        /// </summary>
        public void SetActive(Monster m)
        {
            if (m != null)
            {
                if (!this.activeMonsters_.Contains(m))
                {
                    m.SetInitialActionTimePoint(this.currentTU_ + m.Attributes.Stats.MC);
                }

                m.IsActive = true;

                // Fires the tutor hint only when the first monster joins an empty active list.
                if(this.activeMonsters_.Count == 0)
                {
                    Tutor.MonstersApproaching();
                }

                if (!this.activeMonsters_.Contains(m))
                    this.activeMonsters_.Add(m);
            }
        }

        public void SetGroupIdOnPosition(int x, int y, int value)
        {
            foreach (CreatureBase cb in this.CreaturesOnMap)
            {
                Monster m = cb as Monster;

                if (m != null)
                {
                    if (m.Position.X == x && m.Position.Y == y)
                        m.GroupId = value;
                }
            }
        }

        /// <summary>
        /// Clears the flag and drops the monster from ticking and turn selection; it stays in
        /// CreaturesOnMap.
        /// </summary>
        public void SetInactive(Monster m)
        {
            m.IsActive = false;
            this.activeMonsters_.Remove(m);
        }

        public void SetPlayfield(Playfield p)
        {
            this.Playfield = p;

            // Existing creatures are moved to the new playfield too, matching the ones AddCreature
            // adds later.
            foreach (CreatureBase c in this.creatures_)
            {
                c.Playfield = p;
            }
        }

        /// <summary>
        /// Playfield of creatures.
        /// </summary>
        public Playfield Playfield { get; set; }

        public void UpdateAnimations()
        {
            // Updates run on a copy, so an update may add or remove creatures. Player instances
            // are skipped here.
            List<CreatureBase> creaturesCopy = new List<CreatureBase>();

            foreach (CreatureBase creature in creatures_)
            {
                creaturesCopy.Add(creature);
            }

            foreach (CreatureBase creature in creaturesCopy)
            {
                if (!(creature is Player))
                    creature.Update();
            }
        }

        //to be called when a monster or the player dies on the current playfield. 
        public void ForceCreatureTakeTurn(Creature c)
        {
            // Bypasses ManageTurns: the given creature becomes current and acts at the current TU.
            this.creatureOnTurn_ = c;
            c.TakeTurn(this.currentTU_);
        }

        public void Free()
        {
            activeMonsters_.Clear();
            // After Free the lists are null. Only ActiveMonsterCount guards against that, so the
            // other members that use the lists must not be called afterwards.
            activeMonsters_ = null;

            creatures_.Clear();
            creatures_ = null;

        }
    }
}

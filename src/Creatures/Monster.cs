/*
 * Hostile creature AI that keeps a list of enemy creatures it has seen, each with a last known
 * position, and fights or chases the nearest one. Sightings arrive through ReceiveNotification or
 * ScanNeighborhood and go to EvaluateThreat. EvaluateThreat adds or refreshes a list entry,
 * re-picks the target and wakes the monster through Manager. Each TakeTurn drops a dead or dying
 * target, picks another or puts the monster to sleep, then attacks or moves. A target that can no
 * longer be pursued is forgotten before EndTurn. MoveTo follows a pathfinder step when one exists
 * and otherwise steps straight at the goal, and DropLoot spawns the monster's drops on its tile.
 */
using System;
using System.Collections.Generic;

using Battlepaths.Util;
using Battlepaths.Items;

namespace Battlepaths.Creatures
{
    public class Monster : Creature
    {
        /// <summary>
        /// Set by PickTarget to the nearest entry in targets_; null while the monster has nothing
        /// to chase.
        /// </summary>
        public Creature CurrentTarget { get { return currentTarget_; } }
        public DropStats DropStats { get; set; }
        public int GroupId { get; set; }
        public bool IsActive { get; set; }

		protected Creature currentTarget_;
		// first targetinfo item is always the current target
		protected List<TargetInfo> targets_ = new List<TargetInfo>();

		/// <summary>
		/// Unlike the base constructor, drop stats are mandatory because DropLoot reads them
		/// without a null check.
		/// </summary>
		public Monster(int id, int spriteId, Sizes size, string name, string team, Attributes baseAtts, DropStats dropStats)
            : base(id, spriteId, size, name, team, baseAtts)
        {
            if (dropStats == null)
            {
                throw new Exception("Drop stats may not be null.");
            }
            DropStats = dropStats;
        }

		public Monster(Monster toCopy) : base(toCopy)
		{
			DropStats = toCopy.DropStats;
		}

        /// <summary>
        /// Besides the base death handling, the monster is unregistered from Manager and the
        /// player's pending move command and next action are cleared.
        /// </summary>
        public override void Die(Util.Animatable a)
        {
            base.Die(a);

            Manager.RemoveCreature(this);
            PlayerState.MoveCommand = MoveCommand.None;
            PlayerState.ClearNextPlayerAction();
        }

        public override void ReceiveNotification(CreatureBase creature)
        {
            EvaluateThreat(creature);
        }

        /// <summary>
        /// Rebuilds the list without every entry for c. It then re-picks immediately if c was the
        /// current target, so the monster moves on to the next nearest enemy instead of being left
        /// with a stale target.
        /// </summary>
        public void RemoveTarget(Creature c)
        {
            List<TargetInfo> temp = new List<TargetInfo>();
            foreach (TargetInfo t in targets_)
            {
                if (t.Creature != c)
                {
                    temp.Add(t);
                }
            }
            targets_ = temp;
            if (currentTarget_ == c)
            {
                PickTarget();
            }
        }

        /// <summary>
        /// Scans a square of side 2 × Notification_Radius + 1 centred on the monster. Every
        /// Creature found is passed to EvaluateThreat, which ignores teammates and anything out of
        /// line of sight.
        /// </summary>
        public void ScanNeighborhood()
        {
            int range = Notification_Radius;
            IntTupel pos1 = new IntTupel(Position.X - range, Position.Y - range);
            IntTupel pos2 = new IntTupel(Position.X + range, Position.Y + range);
            List<CreatureBase> creatures = Playfield.CreatureManager.GetCreatures(pos1, pos2);
            Creature c;
			// don't want to use linq as it may consume loads of memory
            foreach (CreatureBase creatureBase in creatures)
            {
                c = creatureBase as Creature;
                if (c != null)
                {
                    EvaluateThreat(c);
                }
            }
        }

        public override void TakeTurn(int timePoint)
        {
            base.TakeTurn(timePoint);
            // Dead or dying targets are dropped before picking, so PickTarget never chooses them
            // again.
            if (currentTarget_ != null)
            {
                if (currentTarget_.IsDead || currentTarget_.IsDying) // dont remove dying creatures yet
                {
                    RemoveCreatureFromTargetList(currentTarget_);
                    currentTarget_ = null;
                }
            }
            if (currentTarget_ == null)
            { 
                // PickTarget returns false only when targets_ is empty; the monster is then
                // deactivated until EvaluateThreat wakes it.
                if (!PickTarget()) // no more targets -> go to sleep
                {
                    Manager.SetInactive(this);
                }
            }
            else
            {
                EngageCurrentTarget();
            }
            // Checked after acting, so a target that fled out of sight or out of range during this
            // turn is forgotten before the next one.
            if (currentTarget_ != null && !CanPursueTarget(currentTarget_))
            {
                RemoveCreatureFromTargetList(currentTarget_);
                currentTarget_ = null;
            }
            EndTurn();
        }
		
		private void AddCreatureToTargetList(Creature c)
		{
			TargetInfo ti = new TargetInfo();
			ti.Creature = c;
			// The position is copied into a new IntTupel, so later moves of the creature do not
			// change the remembered spot.
			ti.LastKnownPosition = new IntTupel(c.Position);
			targets_.Add(ti);
		}
		
		/// <summary>
		/// A target stays pursuable if it is within MonsterMaxPuersueDistance and either visible or
		/// still has a remembered spot that the monster has not reached yet.
		/// </summary>
		protected bool CanPursueTarget(Creature c)
		{
			if (c == null)
            {
                return false;
            }
			IntTupel distanceToTarget = Position - c.Position;
			// arbitrary distance: don't follow someone far away
			if (distanceToTarget.GetDistance() > Constants.MonsterMaxPuersueDistance)
			{
				return false;
			}
			// in range but no los
			bool los = Playfield.CheckLineOfSight(Position, c.Position);
			if (los)
			{
				return true;
			}
			// maybe last known position?
			foreach (TargetInfo ti in targets_)
			{
				// Example: the monster stands on (5,5) and the entry remembers (5,5); the spot has
				// been reached without seeing the target, so the check falls through and the
				// method returns false.
				if (ti.Creature == c && ti.LastKnownPosition != Position) // position tracking is done after move so if we are at last known position, the target is already lost
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Drop count, types and qualities come from DropStats. The monster's MF stat scales what
        /// ItemManager spawns on its tile; for example MF 50 gives a modifier of 1.5.
        /// </summary>
        public void DropLoot(int magicFindModifier, float goldModifier, int heroLevel)
        {
            List<DropType> dropTypes;
            List<ItemQuality> dropQualities;

            // create dropcount, drop type and quality for each drop
            DropStats.CreateDropTypes(magicFindModifier, out dropTypes, out dropQualities);

            Tile tile = Tile;
            float monsterFindModifier = 1.0f + Attributes.Stats.MF / 100f;
            tile.Playfield.ItemManager.SpawnDrops(tile.Position, dropTypes, dropQualities, DropStats.DropLevel, 
			                                      monsterFindModifier, goldModifier, heroLevel);

        }

        
		/// <summary>
		/// Needs currentTarget_ to be non-null and present in targets_. Orientation is 1 when the
		/// target is to the right (dir.X &lt; 0) and -1 when it is to the left. Orientation is
		/// unchanged when both share a column.
		/// </summary>
		protected void EngageCurrentTarget()
		{
			// update rotation
			IntTupel dir = Position - currentTarget_.Position;
			if (dir.X < 0)
			{
				orientation_ = 1;
			}
			else if (dir.X > 0)
			{
				orientation_ = -1;
			}

			// attack or follow
			double dist = dir.GetDistance();
			bool los = Playfield.CheckLineOfSight(Position, currentTarget_.Position);
			// When the target is at or beyond MonsterSightingDistance, neither branch runs and the
			// monster does not act this turn apart from the position update.
			if (los && dist < Constants.MonsterSightingDistance) // target in los and in range
			{
                // Melee attacks only at distance exactly 1. A ranged monster attacks anywhere
                // within its Range; for example with Range 3, a target at distance 2 is attacked,
                // while with Range 1 the monster moves toward it.
                if (dist == 1 || (Attributes.Stats.Range > 1 && dist <= Attributes.Stats.Range))
				{
					AttackCreature(currentTarget_);
				}
				else
				{
					MoveTo(currentTarget_.Position);
				}
			}
			else if (!los && dist < Constants.MonsterSightingDistance) // target not in los -> move to last known pos
			{
				// Out of sight, the monster heads for where it last saw the target. A missing
				// entry breaks the rule that the current target is always on the list, hence the
				// exception.
				TargetInfo ti = GetTargetInfo(currentTarget_);
				if (ti != null)
				{
					MoveTo(ti.LastKnownPosition);
				}
				else
				{
					throw new Exception("Current target not in targets_ list.");
				}
			}
			// update position
			if (currentTarget_ != null) // just in case current target died during attack
			{
				UpdateTargetPosition(currentTarget_);
			}
		}
			
		/// <summary>
		/// The only way enemies enter targets_. Teammates, non-Creatures and creatures out of line
		/// of sight are ignored entirely.
		/// </summary>
		private void EvaluateThreat(CreatureBase creature)
		{
			if (creature.Team != Team && creature is Creature && Playfield.CheckLineOfSight(Position, creature.Position)) 
			{
				// first, decide what to do
				Creature c = creature as Creature;
				if (c != null && !IsCreatureOnTargetList(c))
				{
					AddCreatureToTargetList(c);
				}
				else
				{
					UpdateTargetPosition(c);
				}
				// second, call PickTarget
				PickTarget();
				// third, activate monster (if awake)
				if (!IsActive)
				{
					Manager.SetActive(this);
				}
			}
		}
		
		private TargetInfo GetTargetInfo(Creature c)
		{
			foreach (TargetInfo ti in targets_)
			{
				if (ti.Creature == c)
				{
					return ti;
				}
			}
			return null;
		}
		
		private bool IsCreatureOnTargetList(Creature c)
		{
			foreach (TargetInfo ti in targets_)
			{
				if (ti.Creature == c)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A killed creature is removed at once; if it was the current target, currentTarget_
		/// becomes null and the next turn picks again.
		/// </summary>
		public override void KilledCreature(Creature c) 
		{
			base.KilledCreature (c);
			RemoveCreatureFromTargetList(c);
		}
		
		/// <summary>
		/// The pathfinder is told whether the monster is ranged. When it returns a next tile, up to
		/// one horizontal and one vertical Move are issued toward it.
		/// </summary>
		protected void MoveTo(IntTupel targetPosition)
		{
			IntTupel distance = Position - targetPosition;
			bool moved = false;
			
			// Compute A* path
            Pathfinder pf = new Pathfinder(Tile.Playfield.Map, targetPosition, Constants.MonsterPathfindingRadius, (Attributes.Stats.Range > 1));
			Tile nextTile = pf.GetNextTileTowardsDestination(Tile.Position);
			if (nextTile != null)
			{
                if (nextTile.Position.X > Position.X)
                {
                    Tile tile;
                    Move("moveRight", out tile);
                }
                if (nextTile.Position.X < Position.X)
                {
                    Tile tile;
                    Move("moveLeft", out tile);
                }
                if (nextTile.Position.Y > Position.Y)
                {
                    Tile tile;
                    Move("moveDown", out tile);
                }
                if (nextTile.Position.Y < Position.Y)
                {
                    Tile tile;
                    Move("moveUp", out tile);
                }
			} else {
				Tile tempTile;
				// no path found -> try direct
				if (Math.Abs(distance.X) > Math.Abs(distance.Y))
				{
					if (distance.X < 0)
					{
						moved = Move("moveRight", out tempTile);
					}
					else
					{
						moved = Move("moveLeft", out tempTile);
					}
					if (!moved)
					{
						if (distance.Y < 0)
						{
							moved = Move("moveDown", out tempTile);
						}
						else
						{
							moved = Move("moveUp", out tempTile);
						}
					}
				}
				else
				{
					if (distance.Y < 0)
					{
						moved = Move("moveDown", out tempTile);
					}
					else
					{
						moved = Move("moveUp", out tempTile);
					}
					if (!moved)
					{
						if (distance.X < 0)
						{
							moved = Move("moveRight", out tempTile);
						}
						else
						{
							moved = Move("moveLeft", out tempTile);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Chooses the nearest creature in targets_ by GetDistance. The comparison is strict, so on
		/// a tie the earlier entry wins. An empty list clears currentTarget_ and returns false.
		/// </summary>
		protected bool PickTarget()
		{
			if (targets_.Count > 0)
			{
				currentTarget_ = targets_[0].Creature;
                IntTupel distance = currentTarget_.Position - Position;
                double curDist = distance.GetDistance();

                double distToCheck = 0;
                foreach (TargetInfo ti in targets_)
                {
                    distance = ti.Creature.Position - Position;
                    distToCheck = distance.GetDistance();
                    if (distToCheck < curDist)
                    {
                        currentTarget_ = ti.Creature;
                        curDist = distToCheck;
                    }
                }
				return true;
			}
			else
			{
				currentTarget_ = null;
				return false;
			}
		}
		
		/// <summary>
		/// Clears currentTarget_ first when it matches, so callers are left with no target rather
		/// than a reference to a removed entry.
		/// </summary>
		protected void RemoveCreatureFromTargetList(Creature c)
		{
			if (c == currentTarget_)
			{
				currentTarget_ = null;
			}
			List<TargetInfo> temp = new List<TargetInfo>();
			foreach (TargetInfo t in targets_)
			{
				if (t.Creature != c)
				{
					temp.Add(t);
				}
			}
			targets_ = temp;
		}
		
		/// <summary>
		/// The remembered position is refreshed only while c is in line of sight; otherwise the old
		/// value stays for CanPursueTarget and EngageCurrentTarget to use.
		/// </summary>
		private void UpdateTargetPosition(Creature c)
		{
			foreach (TargetInfo ti in targets_)
			{
				if (ti.Creature == c && Playfield.CheckLineOfSight(Position, c.Position))
				{
					ti.LastKnownPosition = c.Position;
				}
			}
		}
		
		
		
		
		/// <summary>
		/// A class rather than a struct, so UpdateTargetPosition can change entries in place while
		/// looping over the list.
		/// </summary>
		protected class TargetInfo
		{
			public Creature Creature;
			public IntTupel LastKnownPosition;
		}
    }
}

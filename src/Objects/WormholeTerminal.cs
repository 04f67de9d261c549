using System;
using System.Linq;

using BpEngine;

using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Util;

namespace Battlepaths.Objects
{
	/// <summary>
	/// Action: Opens a context menu on the GUI screen that asks the player if he wants to travel to
	/// the city realm.
	/// If the player accepts, the GUI level will be changed to city realm and the player will
	/// be placed at the wormhole terminal in the city realm.
	/// </summary>
	public class WormholeTerminal : ObjectBase
	{
		private bool isActivated_;

		/// <summary>
		/// flag also identifies this terminal in the player's list of activated teleporters.
		/// </summary>
		public WormholeTerminal(int flag, Playfield playfield, IntTupel position)
			: base(flag, playfield, position)
		{
			this.Type = ObjectType.WormholeTerminal;
		}

		public void Activate()
		{
			// Each activation takes a random value between 100 and 150 for the animation, so
			// several terminals do not animate in step.
			int delay = BpRandom.GetRandomInteger(100, 150);

			if (this.Animation == null)
				this.Animation = new Animatable(0, delay, 3, 137, objectSpriteSheet, false);
			else
				this.Animation.Change(0, delay, 3, 137, objectSpriteSheet, false);

			this.isActivated_ = true;
		}

		public void Deactivate()
		{
			this.Animation = null;
			this.isActivated_ = false;
		}

		/// <summary>
		/// Only a player standing below the terminal in the same column can use it; other positions
		/// and creatures only get the base interaction.
		/// </summary>
		public override void Interact(Creature c)
		{
			base.Interact(c);

			// creature in front of the terminal.
			if (c.Position.X == this.Position.X && c.Position.Y > this.Position.Y && c is Player)
			{
				if (this.isActivated_)
				{
					Player p = (Player)c;
					// Checking first keeps the list free of duplicates when the same terminal is
					// used again.
					if (!p.ActivatedTeleporters.Contains(Flag))
						p.ActivatedTeleporters.Add(Flag);

					// set next level to player realm and tell GUI to where to set so.
					GameState.LevelChangeInfo =
						new LevelChangeInfo(
						this.Playfield.Realm.Name, PlayerState.WormholeMapId,
						0,
						null, true);

					// Deactivating after the level change has been queued makes each activation
					// usable once; the terminal must be activated again before the next trip.
					this.Deactivate();
					this.interactingCreature_.NotifyNeighborhood();
				}
				else if (!isPoked_)
				{
					GameState.QueueGameMessage("There is no wormhole connected to this terminal");
				}
			}
		}
	}
}

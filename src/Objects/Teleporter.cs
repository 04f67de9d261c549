/*
 * Moves creatures between teleporter pads: once activated and with its guard group gone, an
 * interaction records the pad for a player, beams the creature onto the pad and starts a departure
 * animation whose completion callback moves it on. A flag below 50 sends it to a destination found
 * by the object manager; otherwise a level change back to an earlier level is queued. Deactivate
 * clears the animation and the active state so the pad refuses use.
 */
using Battlepaths.Creatures;
using BpEngine;

namespace Battlepaths.Objects
{
    /// <summary>
    /// Can be used to teleport creatures up or down a level
    /// </summary>
    public class Teleporter : ObjectBase
    {
        public bool isVillageTeleporter { get; set; }

        /// <summary>
        /// Group id of creatures that must be gone before use; 0 means there is no guard.
        /// </summary>
        public int GroupGuard { get; set; }

        public Teleporter(bool villageTeleporter, int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = ObjectType.Teleporter;
            isVillageTeleporter = villageTeleporter;
        }

        private bool isActivated_ = false;

        public void Activate()
        {
            // Picks a random per-frame delay for the idle loop; an existing Animation is changed
            // in place rather than replaced.
            int delay = Util.BpRandom.GetRandomInteger(100, 150);

            if (Animation == null)
            {
                Animation = new Util.Animatable(0, delay, 3, 17, objectSpriteSheet, false);
            }
            else
            {
                Animation.Change(0, delay, 3, 17, objectSpriteSheet, false);
            }
            Animation.ExpandY = -1;

            isActivated_ = true;
        }

        public void Deactivate()
        {
            Animation = null;
            isActivated_ = false;
        }

        public override void Interact(Creature c)
        {
            base.Interact(c);

            // test for group guard and removal of it's group member
            bool guardIsDead = (this.GroupGuard == 0 || this.Playfield.CreatureManager.GetGroupSize(this.GroupGuard) == 0);

            if (isActivated_ && guardIsDead)
            {
                if (c is Player)
                {
                    Player player = (Player)c;
                    // The check keeps each flag listed once per player.
                    if (!player.ActivatedTeleporters.Contains(this.Flag))
                    {
                        player.ActivatedTeleporters.Add(this.Flag);
                    }
                }
                c.Playfield.BeamToTile(c, new IntTupel(Position.X, Position.Y));

                // The callback fires when this 1000 ms animation ends, so the onward move happens
                // only after it has played.
                Animation.Change(1000, 200, 5, 20, objectSpriteSheet, false, TeleporterAnimationFinished);
                Sound.SfxMaster.PlaySound("teleport");

                c.AddEffectAnimation(new Util.Animatable(1250, 200, 5, 111, "Spritesheets/effects", true));
            }
            else
            {
                if (!isPoked_)
                {
                    GameState.QueueGameMessage("You cannot use this teleporter yet");
                }
            }
        }

        public void TeleporterAnimationFinished(Util.Animatable a)
        {
            Playfield.Map.GetTile(Position);
            if (Flag < 50)
            {
                ObjectBase teleporterDestination = Playfield.ObjectManager.GetTeleporterDestination(this);
                interactingCreature_.Playfield.BeamToTile(interactingCreature_,
                    new IntTupel(teleporterDestination.Position.X, teleporterDestination.Position.Y));
                // Reactivating restores the idle loop that the departure animation replaced.
                Activate();
            }
            else
            { // Drop to earlier level
                GameState.LevelChangeInfo = new LevelChangeInfo(Playfield.Realm.Name, Playfield.MapInfo.MapId, 0, this, false);
                Activate();
            }
            interactingCreature_.NotifyNeighborhood();
        }
    }
}

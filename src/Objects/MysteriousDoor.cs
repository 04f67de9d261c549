/*
 * A door object that blocks its tile until a Player who carries an inventory item named
 * "Mysterious Key" interacts with it. The interaction starts a one-time opening animation whose
 * completion callback, DoorOpened, unblocks the object and makes its map tile passable and
 * transparent. The used_ and opening_ flags keep the door from starting a second time and hide the
 * hint message while it opens.
 */
using System;

using Battlepaths.Util;
using Battlepaths.Objects;
using Battlepaths.Creatures;

namespace Battlepaths.Objects
{
    public class MysteriousDoor : ObjectBase
    {
        public MysteriousDoor(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = ObjectType.Door;
            spriteId_ = 145;
            animationsFrames_ = 6;

            Animation = new Animatable(0, 0, 1, spriteId_, objectSpriteSheet, false);
        }

        public override void Interact(Creature c)
        {
            base.Interact(c);

            Player p = c as Player;
            // p is null for any creature that is not a Player, and the is-check rejects null
            // before the inventory lookup.
            if (!used_ && p is Player && p.Inventory.GetItemByName("Mysterious Key") != null)
            {
                Animation = new Animatable(animationsFrames_ * 125, 125,
                    animationsFrames_, spriteId_, objectSpriteSheet, false, false, DoorOpened);
                used_ = true;
                GameState.QueueGameMessage("Unlocked door with Mysterious Key...");
                opening_ = true;
            }
            else if (!isPoked_ && !opening_)
            {
                GameState.QueueGameMessage("You need a specific key to open this door...");
            }
        }

        /// <summary>
        /// Runs when the opening animation ends; the map is indexed row first, as [Y][X].
        /// </summary>
        public void DoorOpened(Animatable a)
        {
            Animation = null;
            IsBlocking = false;
            Playfield.Map.Tiles[Position.Y][Position.X].IsPassable = true;
            Playfield.Map.Tiles[Position.Y][Position.X].IsTransparent = true;
            opening_ = false;
        }

        private int spriteId_;
        private int animationsFrames_;
        private bool opening_;
    }
}

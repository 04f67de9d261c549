/*
 * Implements a map object that blocks its tile until it is opened. Opening plays an animation, and
 * when that animation finishes the door stops blocking and its tile becomes passable and
 * transparent. The flag chooses the sprite and frame count. A door with a nonzero flag opens only
 * when Interact receives a null creature; a creature touching it gets a message instead.
 */
using System;
using Battlepaths.Util;
using Microsoft.Xna.Framework.Graphics;
using Battlepaths.Screens;

namespace Battlepaths.Objects
{
    public class Door : ObjectBase
    {
        private int spriteId_;
        private int animationsFrames_;

        public Door(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = ObjectType.Door;

            if (Flag != 0)
            {
                spriteId_ = 1;
                animationsFrames_ = 6;
            }
            else
            {
                spriteId_ = 140;
                animationsFrames_ = 4;                
            }

            Animation = new Animatable(0, 0, 1, spriteId_, objectSpriteSheet, false);
        }

        public override void Interact(Creatures.Creature c)
        {
            base.Interact(c);
            if (!used_)
            {
                // An unflagged door opens for anyone. A flagged door opens only when the
                // interaction carries no creature.
                if (Flag == 0 || c == null)
                {
                    Animation = new Animatable(animationsFrames_ * 125, 125, animationsFrames_, spriteId_, objectSpriteSheet, false, false, DoorAnimationFinished);
                    // used_ is set as soon as the animation starts, so repeated interactions while
                    // it plays neither restart it nor repeat the message.
                    used_ = true;
                }
                else
                {
                    if(!this.isPoked_)
                        GameState.QueueGameMessage("This door is opened elsewhere...");
                }
            }
        }

        public void DoorAnimationFinished(Animatable a)
        {
            // Clearing Animation and unblocking the map tile only after the final frame keeps the
            // tile closed while the door is still shown opening.
            Animation = null;
            IsBlocking = false;
            Playfield.Map.Tiles[Position.Y][Position.X].IsPassable = true;
            Playfield.Map.Tiles[Position.Y][Position.X].IsTransparent = true;
        }
    }
}

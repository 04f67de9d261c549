/*
 * An animated torch that a creature can put out once, and only while standing in the same column.
 * Putting it out plays a sound, swaps the looping animation for a single static frame, and marks
 * the torch used.
 */
using System;
using Battlepaths.Util;
using Microsoft.Xna.Framework.Graphics;
using Battlepaths.Screens;
using BpEngine;
using Microsoft.Xna.Framework;
using Battlepaths.Sound;

namespace Battlepaths.Objects
{
    public class Torch : ObjectBase
    {
        public Torch(int flag, Playfield playfield, IntTupel position) : base(flag, playfield, position)
        {
            Type = ObjectType.Torch;
            Animation = new Animatable(0, 200, 3, 66, objectSpriteSheet, false, true);
        }

        public override void Interact(Creatures.Creature c)
        {
            base.Interact(c);

            if (!used_ && c.Position.X == Position.X)
            {
                SfxMaster.PlaySound("torchout");
                Animation.Change(0, 0, 1, 65, objectSpriteSheet, false);
                used_ = true;
            }
        }
    }
}

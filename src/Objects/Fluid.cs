/*
 * Places a fluid tile on a playfield and picks its animation from the fluid type. When a creature
 * interacts with it, adventurer players swim in water or swamp by being moved onto the tile with a
 * swim animation; all other creatures get a message for those two types.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Objects
{
    public class Fluid : ObjectBase
    {
        FluidType fluidType_;

        public Fluid(int flag, Playfield playfield, IntTupel position, FluidType type) : base(flag, playfield, position)
        {
            fluidType_=type;
            Type=ObjectType.Fluid;
            // Each water and swamp variant shares an animation with its unpassable form; types
            // other than the listed ones get no animation here.
            if(type==FluidType.Water || type==FluidType.UnpassableWater)
            {
                Animation=new Animatable(0,80,16,89,objectSpriteSheet,false);
            }
            else if(type==FluidType.Lava)
            {
                Animation=new Animatable(0,80,16,105,objectSpriteSheet,false);
            }
            else if(type==FluidType.SwampyWater || type==FluidType.UnpassableSwamp)
            {
                Animation=new Animatable(0,80,16,121,objectSpriteSheet,false);
            }
        }

        public override void Interact(Battlepaths.Creatures.Creature c)
        {
            base.Interact(c);

            Battlepaths.Creatures.Player player=c as Battlepaths.Creatures.Player;
            // Only Water and SwampyWater are swimmable; Lava and the unpassable types do nothing
            // here beyond the base interaction.
            bool swimmable = fluidType_==FluidType.Water || fluidType_==FluidType.SwampyWater;

            if(player!=null && player.IsAdventurer)
            {
                if(swimmable)
                {
                    c.Playfield.BeamToTile(c,new IntTupel(Position.X,Position.Y));
                    // The swim animation uses a sprite id offset from the creature's own on the
                    // creature sheet.
                    c.Animation=new Animatable(0,500,2,c.SpriteId + 3, "spritesheets/creatures",false);
                    c.IsSwimming=true;
                }
            }
            else
            {
                if(fluidType_==FluidType.Water || fluidType_==FluidType.SwampyWater)
                {
                    // isPoked_ comes from the base class and suppresses the message when it is
                    // set.
                    if(!isPoked_)
                    {
                        GameState.QueueGameMessage("You cannot swim");
                    }
                }
            }
        }
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Battlepaths.Objects;

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// Draws the standing objects (doors, chests, teleporters, obelisks, torches, signs, ...) of one
    /// map row into the render target. Fluids lie on the ground and are drawn by
    /// GroundObjectDrawer; objects without an animation, such as an opened door, are not drawn.
    /// </summary>
    public class ObjectDrawer : AnimationDrawerBase
    {
        public void DrawObjects(Playfield playfield, int row)
        {
            IntTupel topLeft = playfield.ScreenUpperLeft;
            IntTupel upperLeft = new IntTupel(topLeft.X, row);
            IntTupel lowerRight = new IntTupel(playfield.ScreenLowerRight.X, row);

            SpriteBatch.Begin();

            foreach (ObjectLocation objLocation in playfield.ObjectManager.GetObjectLocations(upperLeft, lowerRight))
            {
                ObjectBase obj = objLocation.Object;

                if (obj.Animation == null || obj is Fluid)
                    continue;

                IntTupel objScreenPosition = objLocation.Position - topLeft;

                // As in GroundObjectDrawer: a positive ExpandY grows the sprite upward (obelisks),
                // a negative one downward (teleporters).
                int expandHeightPx = 0;
                if (obj.Animation.ExpandY > 0)
                {
                    expandHeightPx = Constants.TileSize * obj.Animation.ExpandY;
                }

                Rectangle destRect = new Rectangle(objScreenPosition.X * Constants.TileSize, objScreenPosition.Y * Constants.TileSize - expandHeightPx,
                                                   Constants.TileSize, Constants.TileSize * (1 + Math.Abs(obj.Animation.ExpandY)));
                DrawAnimationSprite(obj.Animation, destRect, SpriteEffects.None, Color.White);
            }

            SpriteBatch.End();
        }
    }
}

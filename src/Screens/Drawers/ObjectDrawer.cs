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
                Rectangle destRect = GetObjectRectangle(objScreenPosition, obj.Animation);
                DrawAnimationSprite(obj.Animation, destRect, SpriteEffects.None, Color.White);
            }

            SpriteBatch.End();
        }
    }
}

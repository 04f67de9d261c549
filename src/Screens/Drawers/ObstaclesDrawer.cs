/*
 * Draws the raised layers of a row of map tiles: walls, wall-ending corners and obstacles, each
 * from its own sprite sheet loaded in Load. DrawRow places every tile at its render-target tile
 * position scaled by the tile size. It draws each tile's layers in that order, so obstacles end up
 * over corners and corners over walls.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Battlepaths.Screens.Drawers
{
    public class ObstaclesDrawer : BpEngine.Component
    {
        #region Fields

        public Texture2D obstacleSprites_;
        Texture2D wallCornerSprites_;
        Texture2D wallSprites_;

        #endregion

        #region Properties
        public List<List<Tile>> TilesToDraw { get; set; }
        #endregion
        
        #region Methods
        protected override void Load()
        {
            base.Load();
            obstacleSprites_ = Parent.Engine.Content.Load<Texture2D>("Spritesheets/obstacles");
            wallCornerSprites_ = Parent.Engine.Content.Load<Texture2D>("Spritesheets/wallendingcorners");
            wallSprites_ = Parent.Engine.Content.Load<Texture2D>("Spritesheets/walls");
        }

        /// <summary>
        /// Opens and closes its own sprite batch, so it must be called outside any other Begin/End
        /// pair on the same SpriteBatch, which XNA does not allow to nest.
        /// </summary>
        public void DrawRow(List<Tile> tileList)
        {
            SpriteBatch.Begin();
            Rectangle rectangle;

            foreach (Tile t in tileList)
            {
                IntTupel pos = t.GetTilePositionOnRenderTarget();
                // Example: with a tile size of 32, render-target position (3,2) maps to a 32 by 32
                // square at (96,64).
                Rectangle dst = new Rectangle(pos.X * Constants.TileSize, pos.Y * Constants.TileSize, Constants.TileSize, Constants.TileSize);

                // Wall layers are drawn in list order, so later ids cover earlier ones; a null
                // list means no walls.
                if (t.WallLayers != null)
                    foreach (int spriteId in t.WallLayers)
                    {
                        rectangle = GetRectangleInSpritesheet(wallSprites_, spriteId);
                        SpriteBatch.Draw(wallSprites_, dst, rectangle, Color.White);
                    }

                // A zero id means no corner, and in the same way no obstacle below.
                if (t.WallEndingCorner != 0)
                {
                    rectangle = GetRectangleInSpritesheet(wallCornerSprites_, t.WallEndingCorner);
                    SpriteBatch.Draw(wallCornerSprites_, dst, rectangle, Color.White);
                }

                if (t.ObstacleLayer != 0)
                {
                    rectangle = GetRectangleInSpritesheet(obstacleSprites_, t.ObstacleLayer);
                    SpriteBatch.Draw(obstacleSprites_, dst, rectangle, Color.White);
                }
            }
            SpriteBatch.End();
        }

        public ObstaclesDrawer()
        {
        }

        #endregion

    }
}

/*
 * Draws the ground layer of a grid of tiles, one sprite per tile. Each sprite is picked from the
 * ground spritesheet by the tile's ground layer index and placed at the tile's render-target cell
 * scaled by the tile size.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// Draws the ground in a playfield tile by tile.
    /// </summary>
    public class GroundDrawer : Component
    {
        public Texture2D GroundSprites;
        public List<List<Tile>> TilesToDraw { get; set; }

        protected override void Load()
        {
            base.Load();
            GroundSprites = Parent.Engine.Content.Load<Texture2D>("Spritesheets/ground");
        }

        public override void Draw()
        {
            // Without tiles nothing is drawn and the sprite batch is never begun.
            if (TilesToDraw == null)
            {
                return;
            }

            SpriteBatch.Begin();

            foreach (var row in TilesToDraw)
            {
                foreach (var tile in row)
                {
                    IntTupel pos = tile.GetTilePositionOnRenderTarget();

                    // A ground layer of 0 or less leaves the cell undrawn. Cell (3, 2) lands at (3
                    // × TileSize, 2 × TileSize).
                    if (tile.GroundLayer > 0)
                    {
                        var tileSprite = GetRectangleInSpritesheet(GroundSprites, tile.GroundLayer);
                        var targetRect = new Rectangle(pos.X * Constants.TileSize, pos.Y * Constants.TileSize, Constants.TileSize, Constants.TileSize);
                        SpriteBatch.Draw(GroundSprites, targetRect, tileSprite, Color.White);
                    }

                }
            }

            SpriteBatch.End();
        }
    }
}

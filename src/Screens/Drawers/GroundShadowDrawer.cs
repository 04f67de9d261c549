/*
 * Draws the shadow layer for a set of tile lists inside one sprite batch. Load fetches the shadow
 * spritesheet. Draw walks TilesToDraw, returns at once if it is null, skips tiles whose
 * ShadowLayer is zero, and places each remaining shadow sprite in its tile's grid cell.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BpEngine;

namespace Battlepaths.Screens.Drawers
{
  public class GroundShadowDrawer : Component
  {
    // Sprites.
    public Texture2D ShadowSprites;

    // ---------------
    // Non-Static methods.
    protected override void Load()
    {
      base.Load();

      this.ShadowSprites = Parent.Engine.Content.Load<Texture2D>("Spritesheets/shadows");
    }
    
    public List<List<Tile>> TilesToDraw
    {
      get;
      set;
    }

    public override void Draw()
    {
      if (this.TilesToDraw == null) return;

      base.SpriteBatch.Begin();

      // Draw shadows.
      foreach (List<Tile> tiles in this.TilesToDraw)
      {
        // Draw tile by tile.
        foreach (Tile t in tiles)
        {
          // Zero means no shadow, so the screen position is only computed for tiles that have one.
          if (t.ShadowLayer != 0)
          {
            Rectangle sourceArea = GetRectangleInSpritesheet(this.ShadowSprites, t.ShadowLayer);

            // Compute absolute position.
            IntTupel absPosOnScreen = t.GetTilePositionOnRenderTarget();

            // The render-target cell times GridSize gives the pixel rectangle; cell (2,3) starts
            // at (2*GridSize, 3*GridSize).
            Rectangle destinationArea = new Rectangle(
              absPosOnScreen.X * GameParameters.GridSize,
              absPosOnScreen.Y * GameParameters.GridSize,
              GameParameters.GridSize,
              GameParameters.GridSize
            );

            SpriteBatch.Draw(ShadowSprites, destinationArea, sourceArea, Color.White);
          }
        }
      }

      SpriteBatch.End();
    }

  }
}

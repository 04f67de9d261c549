/*
 * Draws tile overlay layers one list at a time. The caller passes each list to DrawRow, which
 * opens and closes its own sprite batch, so other drawing can run between rows.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BpEngine;
using Battlepaths;

namespace Battlepaths.Screens.Drawers
{
  /// <summary>
  /// Drawer helper class that draws the overlay layers on screen.
  /// </summary>
  public class OverlayDrawer : Component
  {
    // Sprites.
    public Texture2D OverlaySprites;

    public List<List<Tile>> TilesToDraw
    {
      get;
      set;
    }

    // ---------------
    // Non-Static methods.
    protected override void Load()
    {
      base.Load();

      this.OverlaySprites = this.Parent.Engine.Content.Load<Texture2D>("Spritesheets/overlay");
    }

    // Draws the overlay layers of one row of tiles.
    public void DrawRow(List<Tile> tileList)
    {
      // Each call is a separate Begin/End pair, so DrawRow must not be called while another Begin
      // on this SpriteBatch is still open.
      base.SpriteBatch.Begin();

      foreach (Tile t in tileList)
      {
        // Order is important!
        foreach (int layer in t.OverlayLayers)
        {
          // Layers are drawn in list order, so a later id is drawn on top of an earlier one in the
          // same cell.
          Rectangle sourceArea = this.GetRectangleInSpritesheet(this.OverlaySprites, layer);

          IntTupel absPosOnScreen = t.GetTilePositionOnRenderTarget();
          Rectangle destinationArea = new Rectangle(
            absPosOnScreen.X * GameParameters.GridSize,
            absPosOnScreen.Y * GameParameters.GridSize,
            GameParameters.GridSize,
            GameParameters.GridSize
          );

          SpriteBatch.Draw(OverlaySprites, destinationArea, sourceArea, Color.White);

        }
      }

      SpriteBatch.End();

    }

  }
}

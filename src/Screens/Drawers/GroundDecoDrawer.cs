/*
 * Draws the floor-level layers for a set of tile lists. For each tile it draws, in this order, the
 * overgrow sprite, each ground decoration layer, a gold pile sized by the deposit, and the items
 * lying there. Load fetches the spritesheets from the engine's content manager, so Draw relies on
 * Load having run first. Whoever owns the drawer fills TilesToDraw, and Draw does nothing while it
 * is null. Each tile's pixel cell is its render-target position multiplied by the grid size.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using BpEngine;
using Battlepaths.Items;

namespace Battlepaths.Screens.Drawers
{
  /// <summary>
  /// Drawer helper class that draws overgrow, ground decoration, gold and items on screen.
  /// </summary>
  public class GroundDecoDrawer : Component
  {
    // Sprites.
    public Texture2D GroundDecoSprites;
    public Texture2D GroundSprites;
    public Texture2D ItemSprites;
    public Texture2D ObstacleSprites;
    private Texture2D overgrowSprites_;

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

      this.GroundDecoSprites = this.Parent.Engine.Content.Load<Texture2D>("Spritesheets/ground-deco");
      this.GroundSprites = this.Parent.Engine.Content.Load<Texture2D>("Spritesheets/ground");
      this.ItemSprites = this.Parent.Engine.Content.Load<Texture2D>("Spritesheets/items");
      this.ObstacleSprites = this.Parent.Engine.Content.Load<Texture2D>("Spritesheets/obstacles");
      this.overgrowSprites_ = this.Parent.Engine.Content.Load<Texture2D>("Spritesheets/overgrow");
    }
    
    public override void Draw()
    {
      if (this.TilesToDraw == null) return;

      // One Begin/End pair wraps every tile, and the default sort mode keeps call order, so later
      // layers cover earlier ones in the same cell.
      base.SpriteBatch.Begin();

      // Lists and the tiles inside them are drawn in stored order.
      foreach (List<Tile> tiles in this.TilesToDraw)
      {
        // Draw tile by tile.
        foreach (Tile t in tiles)
        {
          // Compute absolute position.
          IntTupel absPosOnScreen = t.GetTilePositionOnRenderTarget();

          // Draw overgrow.
          if (t.Overgrow > 0)
          {
            // An overgrow value of 0 means none; any other value picks that cell of the overgrow
            // sheet through the inherited GetRectangleInSpritesheet.
            Rectangle destinationArea = new Rectangle(
              absPosOnScreen.X * GameParameters.GridSize,
              absPosOnScreen.Y * GameParameters.GridSize,
              GameParameters.GridSize,
              GameParameters.GridSize
            );
            Rectangle sourceArea = this.GetRectangleInSpritesheet(this.overgrowSprites_, t.Overgrow);
            SpriteBatch.Draw(overgrowSprites_, destinationArea, sourceArea, Color.White);            
          }

          // Draw deco.
          if (t.GroundDecoLayers != null)
          {
            // Decoration ids are drawn in list order, each over the previous one in the same cell.
            foreach (int layer in t.GroundDecoLayers)
            {
              Rectangle sourceArea = this.GetRectangleInSpritesheet(this.GroundDecoSprites, layer);

              Rectangle destinationArea = new Rectangle(
                absPosOnScreen.X * GameParameters.GridSize,
                absPosOnScreen.Y * GameParameters.GridSize,
                GameParameters.GridSize,
                GameParameters.GridSize
              );

              SpriteBatch.Draw(GroundDecoSprites, destinationArea, sourceArea, Color.White);
            }
          }

          // Draw Gold?
          int gold = t.Playfield.ItemManager.GetGoldDeposit(t.Position);
          // A gold deposit of 0 or less draws nothing.
          if (gold > 0)
          {
            // The sprite index grows with the amount, and each later check overrides the earlier
            // one: 5 gold uses 152, 30 uses 153, and 51 or more uses 154.
            int index = 152;
            if (gold > 10)
              index = 153;
            if (gold > 50)
              index = 154;

            Rectangle sourceArea = this.GetRectangleInSpritesheet(this.ItemSprites, index);

            Rectangle destinationArea = new Rectangle(
              absPosOnScreen.X * GameParameters.GridSize,
              absPosOnScreen.Y * GameParameters.GridSize,
              GameParameters.GridSize,
              GameParameters.GridSize
            );

            SpriteBatch.Draw(ItemSprites, destinationArea, sourceArea, Color.White);

          }

          // Draw Items.
          List<Item> items = t.Playfield.ItemManager.GetItems(t.Position);
          // Every item on the position uses the same rectangle, so later items in the list are
          // drawn over earlier ones.
          foreach (Item i in items)
          {            
            Rectangle sourceArea = i.GetSpriteSheetPosition();

            // Items are 40 pixels square and offset 20 pixels right and down from the cell's top
            // left corner, instead of filling the whole grid cell.
            Rectangle destinationArea = new Rectangle(
              absPosOnScreen.X * GameParameters.GridSize + 20,
              absPosOnScreen.Y * GameParameters.GridSize + 20,
              40,
              40
            );

            SpriteBatch.Draw(ItemSprites, destinationArea, sourceArea, Color.White);

          }
          
        } // foreach tile

      } // foreach list

      this.SpriteBatch.End();
    }

  }
}

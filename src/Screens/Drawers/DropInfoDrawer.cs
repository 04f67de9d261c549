/*
 * Draws text labels over map tiles listing what lies there: items on the tile, a gold deposit, and
 * the contents of a chest standing on it. Draw renders only while GameState.AnnotateDrops is set.
 * DrawAll walks the nested TilesToDraw lists, gathers each tile's label texts and colours, and
 * hands them to DrawAnnotations, which stacks one label per entry from the tile's top-left pixel.
 */
using System.Collections.Generic;
using Battlepaths.Items;
using Battlepaths.Creatures;
using Battlepaths.Objects;
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Battlepaths.Screens.Drawers
{
    public class DropInfoDrawer:BpEngine.Component
    {
        /// <summary>
        /// Assigned from outside; while null DrawAll draws nothing, otherwise every tile of every
        /// inner list gets labelled.
        /// </summary>
        public List<List<Tile>> TilesToDraw;

        Texture2D backgroundPanel;
        Texture2D selectionPanel;
        SpriteFont font;

        protected override void Load()
        {
            font = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontSmall");

            // Both panels are 500 by 20 pixels; DrawAnnotations crops the background to each
            // label's measured text size.
            backgroundPanel = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 500,20);
            selectionPanel = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 500,20,new Color(0.2f,0.2f,0.2f,0.8f));
        }

        public override void Draw()
        {
            if (GameState.AnnotateDrops)
                DrawAll();
        }

        private void DrawAll()
        {
            if (TilesToDraw == null)
                return;
            IntTupel pos;
            List<string> annotations;
            List<Color> colors;
            foreach (List<Tile> list in TilesToDraw)
            {
                foreach (Tile tile in list)
                {
                    // Position is in tiles and is multiplied by TileSize (80) below, so tile (2,3)
                    // gets labels starting at pixel (160,240).
                    pos = tile.GetTilePositionOnRenderTarget();
                    annotations = new List<string>();
                    colors = new List<Color>();

                    List<Item> items = tile.Playfield.ItemManager.GetItems(tile.Position);
                    foreach (Item item in items)
                    {
                        annotations.Add(item.Name);
                        // annotations and colors stay index-aligned because every Add to one is
                        // paired with an Add to the other; DrawAnnotations reads colors[i] for
                        // annotations[i].
                        colors.Add(item.GetColor());
                    }
                    int gold = tile.Playfield.ItemManager.GetGoldDeposit(tile.Position);
                    if (gold > 0)
                    {
                        annotations.Add(gold.ToString() + " Gold");
                        colors.Add(Color.White);
                    }
                    ObjectBase ob = tile.Playfield.ObjectManager.GetObjectOnPosition(tile.Position);
                    if (ob != null && ob is Chest)
                    {
                        Chest c = (Chest)ob;

                        if (c.Items != null && c.Items.Count > 0)
                        {
                            foreach (Item item in c.Items)
                            {
                                annotations.Add(item.Name);
                                colors.Add(item.GetColor());
                            }
                        }
                    }
                    DrawAnnotations(annotations, colors, 0, new Vector2(pos.X * Constants.TileSize, pos.Y * Constants.TileSize));
                }
            }
        }

        private void DrawAnnotations(List<string> annotations, List<Color> colors, int selected, Vector2 topLeft)
        {

            Vector2 size = new Vector2();
            Vector2 offset = new Vector2(2, 0);

            // Each tile opens and closes its own sprite batch, even when it has no labels.
            SpriteBatch.Begin();

            for (int i = 0; i < annotations.Count; i++)
            {
                Vector2 textlen = font.MeasureString(annotations[i]);
                // Each label moves the cursor 12 pixels right and one text height down, so labels
                // step diagonally; with 20-pixel-high text the second label starts at (12,20) from
                // the first.
                size = new Vector2(12, (int)textlen.Y);

                Rectangle sourceRect = new Rectangle(0, 0, (int)textlen.X + 4, (int)textlen.Y);

                SpriteBatch.Draw(backgroundPanel, topLeft, sourceRect, Color.White);
                SpriteBatch.DrawString(font, annotations[i], topLeft + offset, colors[i]);

                topLeft += size;
            }

            SpriteBatch.End();
        }
    }
}

/*
 * Draws the shop screen: a background with a title and button prompts, under the item grid
 * inherited from InventoryDrawerBase. It also handles buying the highlighted item for the player.
 * Load must run before Draw because it loads the textures and fonts and computes screenTopLeft_. A
 * purchase checks gold and free space, adds the item to the player, deducts its price and removes
 * it from the shop's stock unless it is one of the potions that stay for sale.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Battlepaths.Items;

namespace Battlepaths.Screens.Drawers
{
    // the basic drawer for the shop
    public class ShopDrawer : InventoryDrawerBase
    {
        private Texture2D background;
        private Texture2D buttonA;
        private Texture2D buttonB;
        private Texture2D buttonY;
        private SpriteFont smallFont;
        private SpriteFont font;
        private SpriteFont bigfont;
        private SpriteFont hugefont;
        private Color captionColor_ = Color.Khaki;

        // the shop will auto-add bought items to a given player
        private Creatures.Player player_;

        // the title of the shop
        private string shopName_;

        // upper left of the screen
        private Vector2 screenTopLeft_;

        /// <summary>
        /// Not read anywhere in this class; the grid position comes from firstBoxPosition_.
        /// </summary>
        private Vector2 inventoryScreenPosition_ = new Vector2(80, 60);


        public ShopDrawer(Creatures.Player p, Inventory i, int rows, int columns, Vector2 firstBoxPosition, string name)
            : base(i, rows, columns, firstBoxPosition, false)
        {
            player_ = p;
            shopName_ = name;
            // A two-row shop moves its grid down by 45 pixels.
            if (rows == 2)
            {
                firstBoxPosition_.Y += 45f;
            }
        }

        /// <summary>
        /// Positions are fixed pixel coordinates. The three buttons sit at x 242, 458 and 717, each
        /// with its label 40 pixels to the right. The Buy prompt appears only while a shop box with
        /// an item is highlighted.
        /// </summary>
        private void DrawBackground()
        {
            SpriteBatch.Draw(background, screenTopLeft_, Color.White);

            DrawCenteredText(hugefont, shopName_, 520, 173, captionColor_);

            int posY = 534;
            int textOffsetY = 538;

            int posX = 242;
            Item highlightedItem = GetHighlightedItem(false);
            if (highlightedItem != null)
            {
                SpriteBatch.Draw(buttonA, new Rectangle(posX, posY, 30, 30), Color.White);
                SpriteBatch.DrawString(font, "Buy Item", new Vector2(posX + 40, textOffsetY), Color.White);
            }

            SpriteBatch.Draw(buttonY, new Rectangle(posX + 216, posY, 30, 30), Color.White);
            SpriteBatch.DrawString(font, "Sell Items", new Vector2(posX + 256, textOffsetY), Color.White);

            SpriteBatch.Draw(buttonB, new Rectangle(posX + 475, posY, 30, 30), Color.White);
            SpriteBatch.DrawString(font, "Back", new Vector2(posX + 515, textOffsetY), Color.White);
        }

        protected override void Load()
        {
            base.Load();
            background = Parent.Engine.Content.Load<Texture2D>("Screens/smithBackground");
            // Centres the background in the viewport; for example, a background 200 pixels
            // narrower than the viewport starts 100 pixels in from the left.
            screenTopLeft_ = new Vector2((Constants.ViewportWidth - background.Width) / 2, (Constants.ViewportHeight - background.Height) / 2);
            buttonA = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonA");
            buttonB = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonB");
            buttonY = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonY");

            smallFont = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontSmall");
            font = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontNormal");
            bigfont = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontLarge");
            hugefont = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");

        }

        /// <summary>
        /// Checks run in order: empty box, then insufficient gold, then a full inventory. Each
        /// failure queues a message and buys nothing.
        /// </summary>
        protected override void SelectItem()
        {
            Item i = GetHighlightedItem(false);
            if (i == null)
            {
                // box was empty
                return;
            }

            // check gold
            if (player_.Gold < i.Price)
            {
                GameState.QueueGameMessage("You cannot afford that");
                return;
            }

            if (!player_.Inventory.CanCollect(i))
            {
                GameState.QueueGameMessage("Your inventory is full");
                return;
            }

            if (player_.Inventory.CanCollect(i))
            {
                Sound.SfxMaster.PlaySound("putput");
                player_.Inventory.AddItem(i);
                // don't remove any gold item from inventory as it was placed there by the trader class on init
                player_.ReceiveGold(-1 * i.Price, true, true);
                GameState.QueueGameMessage("Bought " + i.Name + " for " + i.Price + " Gold");
                // Healing potions, Elixir of Life and Wormhole Potion stay in the shop's inventory
                // after a sale; any other item is removed once bought.
                if (!i.Name.Contains("Healing") && i.Name != "Elixir of Life" && i.Name != "Wormhole Potion")
                {
                    // healing and teleport potions are displayed forever
                    inventory_.RemoveItem(i);
                }
            }
        }

        /// <summary>
        /// The background is drawn before base.Draw so the item grid appears on top. Both use the
        /// resolution transform set in this Begin.
        /// </summary>
        public override void Draw()
        {
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, BpEngine.Resolution.GetTransformationMatrix());
            DrawBackground();
            base.Draw();
            SpriteBatch.End();
        }
    }
}

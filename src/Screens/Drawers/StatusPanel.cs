using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Items;

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// The panel right of the 1040 px playfield view: the level's picture, and the monitored
    /// player's level, health, experience, special charge, gold, treasure keys and active
    /// enchantments.
    /// </summary>
    public class StatusPanel : AnimationDrawerBase
    {
        private const int PanelLeft = Constants.ViewportWidth;
        private const int PanelWidth = 240;
        private const int ContentLeft = PanelLeft + 20;
        private const int ContentWidth = 200;
        private const int BarHeight = 20;
        private const int EnchantmentIconSize = 40;

        private Texture2D panel_;
        private Texture2D barBorder_;
        private Texture2D white_;
        private SpriteFont font_;
        private SpriteFont captionFont_;

        /// <summary>
        /// Picks the picture "Pictures/level" + id.
        /// </summary>
        public int LevelImageId { get; set; }

        public Player MonitoredPlayer { get; set; }

        protected override void Load()
        {
            base.Load();

            font_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontNormal");
            captionFont_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontLarge");

            panel_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 2, 2);
            barBorder_ = BpGraphics.CreateBorderTexture(Parent.Engine.GraphicsDevice, ContentWidth, BarHeight, Color.GhostWhite);
            white_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 1, 1, Color.White);
        }

        public override void Draw()
        {
            Player p = MonitoredPlayer;

            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

            SpriteBatch.Draw(panel_, new Rectangle(PanelLeft, 0, PanelWidth, Constants.ViewportHeight), Color.White);

            // The picture is set after the panel is added, so it is looked up here; the content
            // manager keeps it after the first load.
            Texture2D picture = Parent.Engine.Content.Load<Texture2D>("Pictures/level" + LevelImageId);
            SpriteBatch.Draw(picture, new Rectangle(ContentLeft, 20, ContentWidth, 150), Color.White);

            DrawCenteredText(captionFont_, "Level " + p.Attributes.Level, PanelLeft + PanelWidth / 2, 185, Color.Khaki, true);

            DrawBar("Health", p.Attributes.Stats.HP + " / " + p.Attributes.Stats.HPMax,
                    (float)p.Attributes.Stats.HP / p.Attributes.Stats.HPMax, Color.Firebrick, 225);

            // The bar fills from the limit of the current level to that of the next. XpLimits[n]
            // is the experience needed for level n + 1, so level 3 runs from 250 to 500. At the
            // last level the bar stays full.
            int level = p.Attributes.Level;
            string expText = p.EXP.ToString();
            float expFill = 1f;
            if (level < Constants.XpLimits.Count)
            {
                long from = Constants.XpLimits[level - 1];
                long to = Constants.XpLimits[level];
                expText = p.EXP + " / " + to;
                expFill = (float)(p.EXP - from) / (to - from);
            }
            DrawBar("Experience", expText, expFill, Color.Goldenrod, 285);

            DrawBar("Special", (int)p.SpecialCharge + " %", p.SpecialCharge / 100f, Color.SteelBlue, 345);

            SpriteBatch.DrawString(font_, "Gold", new Vector2(ContentLeft, 405), Color.Khaki);
            DrawRightAlignedText(p.Gold.ToString(), 405);
            SpriteBatch.DrawString(font_, "Treasure Keys", new Vector2(ContentLeft, 430), Color.Khaki);
            DrawRightAlignedText(p.TreasureKeys.ToString(), 430);

            DrawEnchantments(p, 470);

            SpriteBatch.End();
        }

        /// <summary>
        /// A caption, and under it a framed bar filled by the given fraction (0 to 1) with the value
        /// written on it.
        /// </summary>
        private void DrawBar(string caption, string value, float fill, Color color, int top)
        {
            fill = MathHelper.Clamp(fill, 0f, 1f);

            SpriteBatch.DrawString(font_, caption, new Vector2(ContentLeft, top), Color.Khaki);

            int barTop = top + 25;
            SpriteBatch.Draw(white_, new Rectangle(ContentLeft, barTop, ContentWidth, BarHeight), new Color(0, 0, 0, 160));
            SpriteBatch.Draw(white_, new Rectangle(ContentLeft, barTop, (int)(ContentWidth * fill), BarHeight), color);
            SpriteBatch.Draw(barBorder_, new Vector2(ContentLeft, barTop), Color.White);

            DrawCenteredText(font_, value, ContentLeft + ContentWidth / 2, barTop + BarHeight / 2, Color.White);
        }

        private void DrawRightAlignedText(string text, int top)
        {
            Vector2 size = font_.MeasureString(text);
            SpriteBatch.DrawString(font_, text, new Vector2(ContentLeft + ContentWidth - size.X, top), Color.White);
        }

        /// <summary>
        /// The slot icons of the active enchantments, five to a row. Enchantments without a slot
        /// graphic have no icon.
        /// </summary>
        private void DrawEnchantments(Player p, int top)
        {
            SpriteBatch.DrawString(font_, "Enchantments", new Vector2(ContentLeft, top), Color.Khaki);

            int perRow = ContentWidth / EnchantmentIconSize;
            int n = 0;
            foreach (Enchantment e in p.Enchantments)
            {
                if (e.SlotAnimation == null)
                    continue;

                Rectangle destRect = new Rectangle(ContentLeft + (n % perRow) * EnchantmentIconSize,
                                                   top + 25 + (n / perRow) * EnchantmentIconSize,
                                                   EnchantmentIconSize, EnchantmentIconSize);
                DrawAnimationSprite(e.SlotAnimation, destRect, SpriteEffects.None, Color.White);
                n++;
            }
        }
    }
}

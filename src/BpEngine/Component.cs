using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BpEngine
{
    /// <summary>
    /// A part of a game screen that is updated and drawn with it. The drawing helpers draw into the
    /// sprite batch the caller has begun.
    /// </summary>
    public class Component
    {
        private bool loaded_;

        public Component()
        {
            AutoDraw = true;
        }

        public GameScreen Parent { get; set; }

        public Engine Engine
        {
            get { return Parent.Engine; }
        }

        public SpriteBatch SpriteBatch
        {
            get { return Parent.Engine.SpriteBatch; }
        }

        public string Name { get; set; }

        /// <summary>
        /// Components with a lower DrawOrder are drawn first.
        /// </summary>
        public int DrawOrder { get; set; }

        /// <summary>
        /// When false the screen does not draw the component; its owner draws it.
        /// </summary>
        public bool AutoDraw { get; set; }

        protected virtual void Load()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void Draw()
        {
        }

        public virtual void OnParentAdd()
        {
        }

        public virtual void OnParentPush()
        {
        }

        public virtual void OnParentExit()
        {
        }

        public virtual void OnRemove()
        {
        }

        internal void LoadOnce()
        {
            if (!loaded_)
            {
                loaded_ = true;
                Load();
            }
        }

        /// <summary>
        /// Draws the text centred on (x, y).
        /// </summary>
        protected void DrawCenteredText(SpriteFont font, string text, int x, int y, Color color)
        {
            DrawCenteredText(font, text, x, y, color, false);
        }

        /// <summary>
        /// Draws the text centred on x; with horizontalOnly, y is the top of the text, else its
        /// vertical centre.
        /// </summary>
        protected void DrawCenteredText(SpriteFont font, string text, int x, int y, Color color, bool horizontalOnly)
        {
            SpriteBatch.DrawString(font, text, GetCenteredTextPosition(font, text, x, y, horizontalOnly), color);
        }

        /// <summary>
        /// Draws the text centred on (x, y) with a one-pixel outline.
        /// </summary>
        protected void DrawCenteredText(SpriteFont font, string text, int x, int y, Color color, Color outline)
        {
            DrawCenteredText(font, text, x, y, color, outline, false);
        }

        protected void DrawCenteredText(SpriteFont font, string text, int x, int y, Color color, Color outline, bool horizontalOnly)
        {
            DrawOutlinedText(font, text, GetCenteredTextPosition(font, text, x, y, horizontalOnly), color, outline);
        }

        protected void DrawCenteredText(SpriteFont font, string text, Vector2 position, Color color)
        {
            DrawCenteredText(font, text, (int)position.X, (int)position.Y, color);
        }

        protected void DrawOutlinedCenteredText(SpriteFont font, string text, Vector2 center, Color color, Color outline)
        {
            DrawCenteredText(font, text, (int)center.X, (int)center.Y, color, outline);
        }

        /// <summary>
        /// Draws the text with its top left at pos, over four copies in the outline colour moved
        /// one pixel diagonally.
        /// </summary>
        protected void DrawOutlinedText(SpriteFont font, string text, Vector2 pos, Color color, Color outline)
        {
            SpriteBatch.DrawString(font, text, pos + new Vector2(-1, -1), outline);
            SpriteBatch.DrawString(font, text, pos + new Vector2(1, -1), outline);
            SpriteBatch.DrawString(font, text, pos + new Vector2(-1, 1), outline);
            SpriteBatch.DrawString(font, text, pos + new Vector2(1, 1), outline);

            SpriteBatch.DrawString(font, text, pos, color);
        }

        /// <summary>
        /// Draws the lines one under the other, each centred on x, spacing pixels apart; the block
        /// as a whole is centred on y.
        /// </summary>
        protected void DrawCenteredTextLines(SpriteFont font, string[] lines, int spacing, int x, int y, Color color)
        {
            int lineHeight = font.LineSpacing;
            int blockHeight = lines.Length * lineHeight + (lines.Length - 1) * spacing;
            int top = y - blockHeight / 2;

            for (int i = 0; i < lines.Length; i++)
            {
                DrawCenteredText(font, lines[i], x, top + i * (lineHeight + spacing), color, true);
            }
        }

        /// <summary>
        /// Source rectangle of cell index (1-based, row by row) in a sheet of GridSize square
        /// cells.
        /// </summary>
        protected Rectangle GetRectangleInSpritesheet(Texture2D sheet, int index)
        {
            return GetRectangleInSpritesheet(sheet, index, 1);
        }

        /// <summary>
        /// As above, for a sprite heightInTiles cells high that starts in cell index. Example: a
        /// sheet 800 wide has 10 columns, so index 23 is at (160, 160).
        /// </summary>
        protected Rectangle GetRectangleInSpritesheet(Texture2D sheet, int index, int heightInTiles)
        {
            int size = GameParameters.GridSize;
            int columns = sheet.Width / size;

            return new Rectangle(((index - 1) % columns) * size, ((index - 1) / columns) * size,
                                 size, size * heightInTiles);
        }

        private static Vector2 GetCenteredTextPosition(SpriteFont font, string text, int x, int y, bool horizontalOnly)
        {
            Vector2 size = font.MeasureString(text);

            if (horizontalOnly)
            {
                return new Vector2((int)(x - size.X / 2), y);
            }

            return new Vector2((int)(x - size.X / 2), (int)(y - size.Y / 2));
        }
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// Draws the monsters and NPCs of the visible part of the playfield into the render target, one
    /// map row at a time, and their effect animations and floating texts after all rows.
    /// </summary>
    public class CreatureDrawer : AnimationDrawerBase
    {
        /// <summary>
        /// XL creatures are cut from cells of this size in their own sheet and cover 3x2 tiles.
        /// </summary>
        private const int XLWidth = 240;
        private const int XLHeight = 160;

        /// <summary>
        /// Draws every creature except the player that stands on the given map row inside the
        /// rendered area.
        /// </summary>
        public void DrawCreatures(Playfield playfield, int row)
        {
            IntTupel upperLeft = new IntTupel(playfield.ScreenUpperLeft.X, row);
            IntTupel lowerRight = new IntTupel(playfield.ScreenLowerRight.X, row);

            SpriteBatch.Begin();

            foreach (CreatureBase c in playfield.CreatureManager.GetCreatures(upperLeft, lowerRight))
            {
                // The player is drawn by PlayerDrawer.
                if (c is Player || c.Animation == null)
                    continue;

                DrawCreatureSprite(c, GetRectangleOnRenderTarget(c.Tile, c.Size));
            }

            SpriteBatch.End();
        }

        public void DrawCreaturesEffectAnimations(Playfield playfield)
        {
            SpriteBatch.Begin();

            foreach (CreatureBase c in playfield.CreatureManager.GetCreatures(playfield.ScreenUpperLeft, playfield.ScreenLowerRight))
            {
                if (!(c is Player))
                {
                    DrawEffectAnimations(c, GetRectangleOnRenderTarget(c.Tile), GetRectangleOnRenderTarget(c.Tile, c.Size));
                }
            }

            SpriteBatch.End();
        }

        /// <summary>
        /// Draws the creature's current frame, mirrored while it faces left. The attack lunge is
        /// the animation's float offset.
        /// </summary>
        protected void DrawCreatureSprite(CreatureBase c, Rectangle destRect)
        {
            SpriteEffects se = c.Orientation < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

            if (c.Size != Sizes.XL)
            {
                DrawAnimationSprite(c.Animation, destRect, se, Color.White);
                return;
            }

            Animatable a = c.Animation;
            int spriteIndex = GetSpriteIndex(a);
            if (spriteIndex == -1)
                return;

            // XL cells are numbered from 1, row by row, like the 80 px sheets.
            Texture2D sheet = Parent.Engine.Content.Load<Texture2D>(a.SpriteSheet);
            int columns = sheet.Width / XLWidth;
            Rectangle sourceRect = new Rectangle(((spriteIndex - 1) % columns) * XLWidth,
                                                 ((spriteIndex - 1) / columns) * XLHeight, XLWidth, XLHeight);

            if (a.FloatVector != null)
                destRect.Offset(a.Offset.X, a.Offset.Y);

            SpriteBatch.Draw(sheet, destRect, sourceRect, Color.White, 0, Vector2.Zero, se, 0);
        }

        /// <summary>
        /// Sprite effects (hits, enchantments, projectiles) cover the creature's tile; texts such as
        /// damage, speech and gold start centred above the sprite's top edge and rise.
        /// </summary>
        protected void DrawEffectAnimations(CreatureBase c, Rectangle tileRect, Rectangle spriteRect)
        {
            foreach (Animatable a in c.EffectAnimations)
            {
                // Sheet names that start with % carry a colour code and a text.
                if (a.SpriteSheet.StartsWith("%"))
                {
                    DrawStringAnimation(a, new Vector2(spriteRect.X + spriteRect.Width / 2, spriteRect.Y));
                }
                else
                {
                    DrawAnimationSprite(a, tileRect, SpriteEffects.None, Color.White);
                }
            }
        }
    }
}

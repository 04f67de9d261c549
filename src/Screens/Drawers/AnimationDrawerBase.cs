/*
 * Draws animated sprites and floating text for map objects, and computes the screen and
 * render-target rectangles they cover. Both drawing paths go through GetSpriteIndex, which starts
 * an animation against game time the first time it is drawn and then asks it for its current
 * frame. ExpandY stretches a sprite to 1 + |ExpandY| tiles, both in the sheet and on screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Screens.Drawers
{
    public class AnimationDrawerBase : Component
    {
        /// <summary>
        /// Returns the frame index it drew. On -1 it returns before building a source rectangle, so
        /// nothing is drawn. The source rectangle is 1 + |ExpandY| frames tall so that it matches
        /// GetObjectRectangle's height.
        /// </summary>
        protected int DrawAnimationSprite(Animatable a, Rectangle destRect, SpriteEffects se, Color color)
        {
            Texture2D spritesheet;

            spritesheet = Parent.Engine.Content.Load<Texture2D>(a.SpriteSheet);

            int spriteIndex = GetSpriteIndex(a);

            if (spriteIndex == -1)
                return spriteIndex;

            Rectangle sourceRect =
                GetRectangleInSpritesheet(spritesheet, spriteIndex, 1 + Math.Abs(a.ExpandY));

            // Animations without a FloatVector are drawn unrotated at destRect. Floating ones are
            // first shifted by their Offset.
            if (a.FloatVector == null)
            {
                SpriteBatch.Draw(spritesheet,
                                destRect,
                                sourceRect,
                                color,
                                0,
                                new Vector2(0),
                                se,
                                0); 
            }
            else
            {
                // Floating and floatRotated sprites
                Rectangle destRectFloat = new Rectangle(destRect.X + a.Offset.X, destRect.Y + a.Offset.Y, destRect.Width, destRect.Height);

                if (a.FloatRotated)
                {
                    // The rotation origin (40, 40), in source pixels, pulls the sprite up and
                    // left. Adding 40 to X and Y puts it back, at least when source and
                    // destination are the same size, so it turns about that point instead of its
                    // corner.
                    destRectFloat.X += 40;
                    destRectFloat.Y += 40;

                    SpriteBatch.Draw(spritesheet,
                                    destRectFloat,
                                    sourceRect,
                                    color,
                                    a.FloatAngle,
                                    new Vector2(40),
                                    se,
                                    0); 
                }
                else
                {
                    

                    SpriteBatch.Draw(spritesheet,
                                     destRectFloat,
                                     sourceRect,
                                     color,
                                     0,
                                     new Vector2(0),
                                     se,
                                     0);
                }
            
            }


            return spriteIndex;
        }

        /// <summary>
        /// The screen rectangle of an object's sprite on the given tile of the view.
        /// </summary>
        protected Rectangle GetObjectRectangle(IntTupel objScreenPosition, Animatable a)
        {
            // Only a positive ExpandY raises the top edge; a negative one grows the sprite
            // downward. Example: position (3, 5) with ExpandY 1 gives Y = 4·TileSize and height
            // 2·TileSize, so the sprite reaches one tile above its own.
            int expandHeightPx = 0;
            if (a.ExpandY > 0)
            {
                expandHeightPx = Constants.TileSize * a.ExpandY;
            }

            return new Rectangle(objScreenPosition.X * Constants.TileSize, objScreenPosition.Y * Constants.TileSize - expandHeightPx,
                                 Constants.TileSize, Constants.TileSize * (1 + Math.Abs(a.ExpandY)));
        }

        /// <summary>
        /// Starts lazily, using total game time truncated to int milliseconds. The frame returned
        /// may be -1.
        /// </summary>
        protected int GetSpriteIndex(Animatable a)
        {
            // Started already?
            if (!a.Started)
            {
                TimeSpan ts = Parent.Engine.GameTime.TotalGameTime;
                int totalMilliseconds = (int)ts.TotalMilliseconds;

                a.Start(totalMilliseconds);
            }

            return a.GetSprite();
        }

        /// <summary>
        /// SpriteSheet holds encoded text here. Character 1 is the color code and the rest from
        /// index 2 is the text, so the string needs at least two characters. Unknown codes keep
        /// white.
        /// </summary>
        protected int DrawStringAnimation(Animatable a, Vector2 position)
        {
            Color black = Color.Black;
            Color color = Color.White;

            string colorCode = a.SpriteSheet.Substring(1, 1);

            switch (colorCode)
            {
                case "b":  // blue
                    color = Color.Cyan;
                    break;

                case "c":  // chartreuse
                    color = Color.Chartreuse;
                    break;

                case "p":  // pink
                    color = Color.Fuchsia;
                    break;

                case "g":  // gold
                    color = new Color(255, 215, 0);
                    break;

                case "l":  // limegreen
                    color = Color.Lime;
                    break;

                case "r":  // red
                    color = Color.Red;
                    break;

                case "x":	// text
                    color = Color.GhostWhite;
                    break;

                case "v":   // vision
                    color = Color.Ivory;
                    break;

                case "m":   // miss
                    color = Color.Gray;
                    break;
            }

            string text = a.SpriteSheet.Substring(2);

            // Rises by Progress × FloatVector.Y pixels, truncated, so FloatVector must be set.
            int moveY = (int)(a.Progress * a.FloatVector.Y);

            position.Y -= moveY;

            bool isText = false;

            int value;

            if (!int.TryParse(text, out value))
                isText = true;

            SpriteFont font = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontLarge");

            if (isText)
                font =
                Parent.Engine.Content.Load<SpriteFont>("Fonts/FontLarge");
       
            // Past halfway, every channel of both colors, alpha included, is scaled by 1.4 −
            // Progress. Example: at Progress 0.75 the factor is 0.65, so 255 becomes 165.
            if (a.Progress > 0.5f)
            {
                float factor = 1.4f - a.Progress;

                color.A = (byte)(color.A * factor);
                color.B = (byte)(color.B * factor);
                color.G = (byte)(color.G * factor);
                color.R = (byte)(color.R * factor);

                black.A = (byte)(black.A * factor);
                black.B = (byte)(black.B * factor);
                black.G = (byte)(black.G * factor);
                black.R = (byte)(black.R * factor);
            }

            DrawCenteredText(font, text, (int)position.X, (int)position.Y, color, black, false);

            // The text is drawn before the frame is read, so it shows even when the frame is -1.
            return GetSpriteIndex(a);
        }

        protected Rectangle GetRectangleOnRenderTarget(Tile tile)
        {
            IntTupel t = tile.GetTilePositionOnRenderTarget();

            return new Rectangle(t.X * Constants.TileSize, t.Y * Constants.TileSize, Constants.TileSize, Constants.TileSize);
        }

        /// <summary>
        /// XL starts one tile up and left of the tile's position, with a fixed 240×160 size. Other
        /// sizes get one tile.
        /// </summary>
        protected Rectangle GetRectangleOnRenderTarget(Tile tile, Sizes size)
        {
            if (size == Sizes.XL)
            {
                IntTupel t = tile.GetTilePositionOnRenderTarget();

                return new Rectangle((t.X - 1) * Constants.TileSize, (t.Y - 1) * Constants.TileSize, 240, 160);
            }

            return GetRectangleOnRenderTarget(tile);
        }
    }
}

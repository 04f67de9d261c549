/*
 * Draws a centered, possibly multi-line message that appears after a delay, fades in over one
 * second, holds, and, if given a nonzero duration, fades out over its last second. Update derives
 * the time since the delay ended from the game clock and sets the opacity. At the end of the
 * duration it runs the optional callback and removes the component. Draw only renders once the
 * delay has passed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;

namespace Battlepaths.Util
{
    public class ScreenMessageDrawer : Component
    {
        public delegate void dCallbackFunction(ScreenMessageDrawer a);

        private dCallbackFunction callbackFunction_ { get; set; }
        private long delay_ { get; set; }
        private long duration_ { get; set; }
        private SpriteFont font_ { get; set; }
        private string text_ { get; set; }

        /// <summary>
        /// Opacity from 0 to 1. All four color channels are set to it, which under premultiplied
        /// alpha blending gives white text at that opacity.
        /// </summary>
        float alpha_ = 0;

        long timePassed_ = 0;
        long timeStarted_ = 0;

        protected override void Load()
        {
            font_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXXL");
        }

        public ScreenMessageDrawer(string text, int delay, int duration)
        {
            // Elapsed game time in milliseconds.
            timeStarted_ = (long)GameState.GameTime.TotalGameTime.TotalMilliseconds;
            
            text_ = text;
            delay_ = delay;
            duration_ = duration;
        }

        public override void Draw()
        {
            // timePassed_ is only updated in Update, so nothing is drawn before the first Update
            // or during the delay.
            if (timePassed_ <= delay_)
            {
                return;
            }

            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

            Color c = new Color(alpha_, alpha_, alpha_, alpha_);
            // Each '\n' starts a new centered line.
            string[] texts = text_.Split('\n');
            DrawCenteredTextLines(font_, texts, 0, 520, 200, c);
            
            SpriteBatch.End();
        }
        
        public override void Update()
        {
            long now = (long)GameState.GameTime.TotalGameTime.TotalMilliseconds;
            timePassed_ = now - timeStarted_;
            // Time counted from the end of the delay. It is clamped to 0 so the fade-in starts
            // from fully transparent.
            long afterDelay = Math.Max(0, timePassed_ - delay_);

            // Fade in
            if (afterDelay < 1000)
            {
                // For example, with a delay of 500 and 1250 ms passed, afterDelay is 750 and alpha
                // is 0.75.
                alpha_ = (float)Math.Min(1, afterDelay / (double) 1000);
            }

            // Fade out; a duration of 0 never fades out.
            else if (duration_ != 0 && afterDelay > duration_ - 1000)
            {
                // For example, with a duration of 3000 and an afterDelay of 2500, alpha is (3000 -
                // 2500) / 1000 = 0.5. The duration counts from the end of the delay.
                alpha_ = (float)Math.Min(1, (duration_ - afterDelay) / (double) 1000);
            }

            else if (afterDelay > 1000 && (duration_ == 0 || afterDelay < duration_))
            {
                alpha_ = 1;
            }

            // Only nonzero durations end. The callback runs once, just before the component
            // removes itself.
            if (duration_ != 0 && afterDelay > duration_)
            {
                if (callbackFunction_ != null)
                {
                    callbackFunction_(this);
                }

                Parent.RemoveComponent(this);
            }
        }
    }
}

/*
 * Draws up to five game messages near the top-left corner and fades them in and out over time. The
 * message list and the time of the last message are static, so every instance shares them.
 * QueueGameMessage stamps that time and UpdateTimer reads it. Draw calls UpdateTimer each frame to
 * set alpha_ and, once the display time plus a fade second has passed, to clear the list. Draw
 * then paints each line with an outline at that alpha.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Collections.Generic;
using BpEngine;
using System.Linq;
using Battlepaths.Creatures;

namespace Battlepaths.Screens.Drawers
{
    public class MessageDrawer : Component
    {
        bool drawMessages_ = false;
        bool fadingOut_ = false;
        float alpha_ = 1.0f;

        SpriteFont font_;
        SpriteFont largeFont_;


        /// <summary>
        /// Display time in seconds, as read by UpdateTimer. Each queue call overwrites it, so the
        /// most recent message's duration applies to the whole list.
        /// </summary>
        int messageDuration_;

        public static TimeSpan GameTimeOnLastMessage;
        /// <summary>
        /// Static and shared by every instance, which lets RemoveAllGameMessages and
        /// RemoveLastGameMessage work without one.
        /// </summary>
        static List<string> messages_ = new List<string>();

        public MessageDrawer()
        {
        }

        public override void Draw()
        {
            UpdateTimer();

            SpriteFont f = font_;
            if (GameState.LargeMessageFont)
                f = largeFont_;

            if (drawMessages_)
            {
                int yOffSet = 25;
                // The colors are multiplied by alpha_ as well as carrying it, which matches the
                // premultiplied blending that BlendState.AlphaBlend expects.
                float darkColor = 0.1f * alpha_;
                float brightColor = 1.0f * alpha_;
                Color guiColor = new Color(darkColor, darkColor, darkColor, alpha_);
                Color guiColor2 = new Color(brightColor, brightColor, brightColor, alpha_);

                if (drawMessages_)
                {
                    SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());
                    for (int i = 0; i < messages_.Count; i++)
                    {
                        // Four dark copies shifted one pixel diagonally, with the bright copy
                        // drawn over them, give each line an outline; lines are 25 pixels apart
                        // starting at y 55.
                        SpriteBatch.DrawString(f, messages_[i], new Vector2(94,    54 + yOffSet * i), guiColor);
                        SpriteBatch.DrawString(f, messages_[i], new Vector2(94,    56 + yOffSet * i), guiColor);
                        SpriteBatch.DrawString(f, messages_[i], new Vector2(96,    54 + yOffSet * i), guiColor);
                        SpriteBatch.DrawString(f, messages_[i], new Vector2(96,    56 + yOffSet * i), guiColor);
                        SpriteBatch.DrawString(f, messages_[i], new Vector2(95,    55 + yOffSet * i), guiColor2);
                    }
                    SpriteBatch.End();
                }
            }
        }

        public void QueueGameMessage(string message)
        {
            QueueGameMessage(message, Constants.MessageDuration);
        }

        public void QueueGameMessage(string message, int duration)
        {
            messageDuration_ = duration;
            // Without game time no message is stored, but the duration has already been replaced
            // above.
            if (Parent.Engine.GameTime == null)
                return;

            messages_.Add(message);
            // At most five lines are kept, so a sixth message drops the oldest one.
            if (messages_.Count > 5)
                messages_.RemoveAt(0);

            GameTimeOnLastMessage = Parent.Engine.GameTime.TotalGameTime;
            // Kept to whole milliseconds. A total of 65.7 s is stored as 00:01:05.700.
            GameTimeOnLastMessage =  new TimeSpan(GameTimeOnLastMessage.Days, GameTimeOnLastMessage.Hours,
                Parent.Engine.GameTime.TotalGameTime.Minutes,
                Parent.Engine.GameTime.TotalGameTime.Seconds,
                Parent.Engine.GameTime.TotalGameTime.Milliseconds);
                
        }

        public static void RemoveAllGameMessages()
        {
            messages_.Clear();
        }

        public static void RemoveLastGameMessage()
        {
            // Needs at least one message; on an empty list RemoveAt(-1) throws
            // ArgumentOutOfRangeException.
            messages_.RemoveAt(messages_.Count - 1);
        }

        protected override void Load()
        {
            font_ = Parent.Engine.Content.Load<SpriteFont>(Pathes.Fonts +  "FontLarge");
            largeFont_ = Parent.Engine.Content.Load<SpriteFont>(Pathes.Fonts + "Font14");
        }

        private void UpdateTimer()
        {
            if (messages_.Count > 0)
                drawMessages_ = true;

            if (drawMessages_)
            {
                TimeSpan curTime = GameState.GameTime.TotalGameTime - GameTimeOnLastMessage;
                // Timing with a duration of 3: during second 0 a lone message fades in (alpha = ms
                // / 1000); seconds 1 and 2 show at full alpha; second 3 matches no branch and
                // keeps the last alpha; second 4 fades from 1 to 0; from second 5 on everything is
                // cleared. These tests read the Seconds component of curTime.
                if (curTime.Seconds < 1 && messages_.Count == 1)
                {
                    alpha_ = (float)curTime.Milliseconds / 1000.0f;
                }
                else if (curTime.Seconds < messageDuration_)
                {
                    // A message queued during a fade-out restarts the timer and lands here. Only
                    // the newest message is then kept and requeued, which stamps the time again so
                    // that it fades in alone.
                    if (fadingOut_)
                    {
                        string lastMessage = messages_.Last();
                        RemoveAllGameMessages();
                        this.QueueGameMessage(lastMessage);
                        fadingOut_ = false;
                    }
                    alpha_ = 1.0f;
                }
                else if (curTime.Seconds > messageDuration_)
                {
                    alpha_ = 1.0f - ((float)curTime.Milliseconds / 1000.0f);
                    fadingOut_ = true;
                }
                if (curTime.Seconds > messageDuration_ + 1)
                {
                    drawMessages_ = false;
                    fadingOut_ = false;
                    RemoveAllGameMessages();
                }
            }
        }
    }
}

/*
 * Shows a credits screen: a splash image, a version line and a translucent panel centred on the
 * point 640, 360 of the transformed layout, with captions in a left column and credited entries in
 * a right column drawn over it. Load must run before Draw, since Draw reads the panel size and the
 * fonts. The screen closes through the callback supplied by its owner, fired from Update by the
 * gamepad B button or Escape, or by a left or right mouse press through a handler attached in
 * OnPush and removed in Exit.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using BpEngine;

namespace Battlepaths.Screens
{
    public class CreditsScreen : GameScreen
    {
        /// <summary>
        /// Supplied by the owner to dismiss this screen; it takes no arguments and may be invoked
        /// more than once.
        /// </summary>
        public delegate void HideCreditsCallback();

        private Texture2D backgroundPanel_;
        private Texture2D splashImage_;

        private SpriteFont bigCaptionFont_;
        private SpriteFont captionFont_;
        private SpriteFont textFont_;
        private SpriteFont tinyFont_;
        private SpriteFont versionFont_;

        /// <summary>
        /// Invoked without a null check, so the constructor must receive a non-null callback.
        /// </summary>
        private HideCreditsCallback hideCreditsCallback_;

        public CreditsScreen(HideCreditsCallback hideCreditsCallback)
            : base()
        {
            hideCreditsCallback_ = hideCreditsCallback;
        }

        public override void Draw()
        {
            // Immediate sorting draws in call order, so the splash goes first and the panel and
            // text layer on top; the resolution matrix maps the fixed layout to the output.
            Engine.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null,
                null, null, Resolution.GetTransformationMatrix());
            Engine.SpriteBatch.Draw(splashImage_, new Vector2(0f, 0f), Color.White);

            Engine.SpriteBatch.DrawString(versionFont_, "Battlepaths Version 1.5",
                new Vector2(50, 670), Color.White);
            // Subtracting half the panel size centres it on 640, 360; the 820 by 520 panel from
            // Load starts at 230, 100.
            Engine.SpriteBatch.Draw(backgroundPanel_, new Vector2(640 - backgroundPanel_.Width / 2,
                360 - backgroundPanel_.Height / 2), Color.White);
            DrawCredits();

            Engine.SpriteBatch.End();
        }

        /// <summary>
        /// Positions are absolute in the layout space set up by Draw, so this must run between the
        /// Begin and End calls there.
        /// </summary>
        public void DrawCredits()
        {
            // Captions start 80 below the title, at 200, and step 30 per row, with one empty row
            // before the thanks heading.
            int startY = 120;
            int contentY = startY;
            int rowDeltaY = 80;
            int rowDeltaYSmall = 30;
            int columnOneX = 275;
            int columnTwoX = 625;

            Engine.SpriteBatch.DrawString(bigCaptionFont_, "Credits",
                new Vector2(592, contentY), Color.White);

            contentY += rowDeltaY;

            Engine.SpriteBatch.DrawString(captionFont_, "Game Design and Coding",
                new Vector2(columnOneX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(captionFont_, "Graphics",
                new Vector2(columnOneX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(captionFont_, "Content Creation",
                new Vector2(columnOneX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(captionFont_, "Music / SFX",
                new Vector2(columnOneX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(captionFont_, "Playtesting",
                new Vector2(columnOneX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(captionFont_, "Trailer",
                new Vector2(columnOneX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            contentY += rowDeltaYSmall;


            Engine.SpriteBatch.DrawString(captionFont_, "Special Thanks To", new Vector2(columnOneX, contentY), Color.White);


            // The right column restarts at 205, 5 below the first caption at 200, and the first
            // six entries line up with the six captions.
            contentY = startY + rowDeltaY + 5;

            Engine.SpriteBatch.DrawString(textFont_, "Alex Morgan",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(textFont_, "Sam Carter",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(textFont_, "Alex Morgan, Sam Carter",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(textFont_, "Alex Morgan, Jamie Lee",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(textFont_, "D. Ortiz, K. Novak, J. Lee",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(textFont_, "Taylor Reed - trailers.example / videos.example",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(textFont_, "Casey Hart - pixelart.example",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall;

            Engine.SpriteBatch.DrawString(textFont_, "Robin - watertexture.example",
                new Vector2(columnTwoX, contentY), Color.White);
            // Steps vary from here on: 20 to put the note just under its line, then 35, then 25
            // per line.
            contentY += rowDeltaYSmall - 10;

            Engine.SpriteBatch.DrawString(textFont_, "(for the animated water texture)",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall + 5;

            Engine.SpriteBatch.DrawString(textFont_, "'freesound.org' and their community members",
                new Vector2(columnTwoX, contentY), Color.White);
            contentY += rowDeltaYSmall - 5;

            Engine.SpriteBatch.DrawString(textFont_, "windrecorder - ",
                new Vector2(columnTwoX, contentY), Color.White);
            // The tiny-font file label is shifted 90 right of the name and 5 down.
            Engine.SpriteBatch.DrawString(tinyFont_, "('33196__windrecorder__20070325-windy-forest-stereo-02')",
                new Vector2(columnTwoX + 90, contentY + 5), Color.White);
            contentY += rowDeltaYSmall - 5;

            Engine.SpriteBatch.DrawString(textFont_, "sparkmaker - ",
                new Vector2(columnTwoX, contentY), Color.White);
            Engine.SpriteBatch.DrawString(tinyFont_, "('52597__sparkmaker__spark-01')",
                new Vector2(columnTwoX + 90, contentY + 5), Color.White);

            // The link line sits 30 above the panel bottom and 10 inside its left edge; with the
            // 820 by 520 panel that is 240, 590.
            int linkPanelY = 360 + backgroundPanel_.Height / 2 - 30;
            int linkPanelX = 640 - backgroundPanel_.Width / 2 + 10;
            Engine.SpriteBatch.DrawString(textFont_, "visit studio.example - social.example/game - microblog.example/game",
                new Vector2(linkPanelX, linkPanelY), Color.White);
        }

        protected override void Load()
        {
            // A dark, half-transparent 820 by 520 texture built in code rather than loaded from
            // content.
            backgroundPanel_ = BpGraphics.CreatePanelTexture(Engine.GraphicsDevice,
                820, 520, new Color(0.1f, 0.1f, 0.1f, 0.5f));

            splashImage_ = Engine.Content.Load<Texture2D>("screens/credits");

            bigCaptionFont_ = Engine.Content.Load<SpriteFont>("Fonts/BoldFontXXL");
            captionFont_ = Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");
            textFont_ = Engine.Content.Load<SpriteFont>("Fonts/FontLarge");
            versionFont_ = Engine.Content.Load<SpriteFont>("Fonts/FontNormal");
            tinyFont_ = Engine.Content.Load<SpriteFont>("Fonts/TinyFont");
        }

        public override void OnPush()
        {
            base.OnPush();
            // This handler is removed when the screen exits, however it was closed.
            GameState.Mouse.ButtonPressed += new InputEventHandler<MouseButtons, MouseState>(MouseButtonPressDetected);
        }

        public override void Exit()
        {
            base.Exit();
            GameState.Mouse.ButtonPressed -= new InputEventHandler<MouseButtons, MouseState>(MouseButtonPressDetected);
        }

        public override void Update()
        {
            // Input is polled every update, so the callback can fire on several frames while the
            // button or key is held, but only once in one update.
            if (GamePad.GetState(GameState.PlayerIndex).IsButtonDown(Buttons.B))
            {
                hideCreditsCallback_();
            }
            else if (Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                hideCreditsCallback_();
            }
        }

        public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
        {
            if (e.State.LeftButton == ButtonState.Pressed || e.State.RightButton == ButtonState.Pressed)
            {
                // Removes itself before hiding so later presses do not fire the callback again;
                // the removal in Exit then finds nothing, and removing an absent handler from an
                // event does nothing.
                GameState.Mouse.ButtonPressed -= new InputEventHandler<MouseButtons, MouseState>(MouseButtonPressDetected);
                hideCreditsCallback_();
            }
        }
    }
}

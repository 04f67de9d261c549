/*
 * Title screen that shows a splash image, a blinking start prompt and a version line, and waits
 * for the player to start. While it is the top screen, each Update polls gamepads One to Four for
 * Start or A, then the keyboard for S or Enter, then the mouse for either button. The first press
 * found calls the callback passed to the constructor and records in GameState whether a gamepad is
 * used. When another screen is on top, the prompt is hidden and input is ignored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Battlepaths.Screens.Drawers;

using GamePadState = Microsoft.Xna.Framework.Input.GamePadState;
using GamePad = Microsoft.Xna.Framework.Input.GamePad;
using GamePadButtons = Microsoft.Xna.Framework.Input.Buttons;
using PlayerIndex = Microsoft.Xna.Framework.PlayerIndex;

using KeyboardState = Microsoft.Xna.Framework.Input.KeyboardState;
using Keyboard = Microsoft.Xna.Framework.Input.Keyboard;
using Keys = Microsoft.Xna.Framework.Input.Keys;

using MouseState = Microsoft.Xna.Framework.Input.MouseState;
using Mouse = Microsoft.Xna.Framework.Input.Mouse;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace Battlepaths.Screens
{
    public class SplashScreen : BpEngine.GameScreen
    {
        /// <summary>
        /// Receives the index of the gamepad that started the game, or PlayerIndex.One for keyboard
        /// and mouse.
        /// </summary>
        public delegate void StartPressDetectedCallback(PlayerIndex playerIndex);

        #region Properties
        /// <summary>
        /// True while this screen is on top; the start prompt is then drawn when blink_ is set.
        /// </summary>
        bool showPressStart_ { get; set; }
        bool blink_;
        bool waitForStartButton_;
        Texture2D splashImage_;

        SpriteFont startFont_;
        StartPressDetectedCallback startPressDetectedCallback_;
        SpriteFont versionFont_;

        SafeAreaIndicator safeAreaIndicator_;
        #endregion

        #region Constructors

        public SplashScreen(StartPressDetectedCallback startPressDetectedCallback)
        {
            startPressDetectedCallback_ = startPressDetectedCallback;
        }

        #endregion
        #region Methods
        #region Public

        public override void Draw()
        {
            base.Draw();
            // Positions drawn below are in the space of the resolution transformation passed to
            // Begin.
            Engine.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null,
                null, BpEngine.Resolution.GetTransformationMatrix());

            // The image is drawn first, so the prompt and version text land on top of it.
            Engine.SpriteBatch.Draw(splashImage_, new Vector2(0, 0), Color.White);
            if (showPressStart_ && blink_)
                Engine.SpriteBatch.DrawString(startFont_, "Press Start or 'Enter'", new Vector2(522, 640), Color.White);

            Engine.SpriteBatch.DrawString(versionFont_, "Battlepaths Version 1.5", new Vector2(50, 670), Color.White);
            Engine.SpriteBatch.End();
        }

        protected override void Load()
        {
            // load splashscreen
            splashImage_ = Engine.Content.Load<Texture2D>("screens/splash");
            startFont_ = Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");
            versionFont_ = Engine.Content.Load<SpriteFont>("Fonts/FontNormal");
        }

        /// <summary>
        /// Set up the drawer for safe area.
        /// </summary>
        public override void OnPush()
        {
            base.OnPush();
            // Created on push rather than in the constructor, and added as a component with
            // DrawOrder 1000.
            safeAreaIndicator_ = new SafeAreaIndicator();
            safeAreaIndicator_.DrawOrder = 1000;
            AddComponent(safeAreaIndicator_);
        }

        public override void Update()
        {
            base.Update();

            // If the splashscreen is currently active
            if (Engine.IsGameScreenOnTop(this))
            {
                showPressStart_ = true;
                // Set back to true on every Update while the screen is on top, so a press still
                // held on the next Update is detected again.
                waitForStartButton_ = true;
                // Uses the millisecond part of total game time, 0 to 999: the prompt shows from 0
                // to 500 and hides for the rest, so it blinks once per second.
                if (Engine.GameTime.TotalGameTime.Milliseconds > 500)
                    blink_ = false;
                else
                    blink_ = true;
            }
            else
            {
                showPressStart_ = false;
                waitForStartButton_ = false;
            }

            if (waitForStartButton_)
            {
                #region Start button from gamepad
                // Pads are checked in order from One to Four and the loop stops at the first one
                // pressing Start or A, so when two pads are pressed the lower index is passed on.
                for (PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                {
                    GamePadState gpState = GamePad.GetState(i);
                    if (gpState.IsButtonDown(GamePadButtons.Start) || gpState.IsButtonDown(GamePadButtons.A))
                    {
                        startPressDetectedCallback_(i);
                        waitForStartButton_ = false;

                        // Change player input setting
                        GameState.PlayerUsesGamepad = true;

                        // Immediately break and jump out of the scope without processing further pressed buttons.
                        break;
                    }
                }
                #endregion

                #region Start button from keyboard
                // The keyboard and mouse count only while nothing has started the game in this
                // Update, so the callback fires once and the device that fired it sets
                // PlayerUsesGamepad.
                KeyboardState kbState = Keyboard.GetState();
                if (waitForStartButton_ && (kbState.IsKeyDown(Keys.S) || kbState.IsKeyDown(Keys.Enter)))
                {
                    startPressDetectedCallback_(PlayerIndex.One);
                    waitForStartButton_ = false;

                    // Change player input setting
                    GameState.PlayerUsesGamepad = false;
                }
                #endregion

                #region Mouse click
                MouseState mouseState = Mouse.GetState();
                // Either mouse button starts the game, reported as PlayerIndex.One.
                if (waitForStartButton_ && ((mouseState.LeftButton == ButtonState.Pressed) || (mouseState.RightButton == ButtonState.Pressed)))
                {
                    startPressDetectedCallback_(PlayerIndex.One);
                    waitForStartButton_ = false;

                    // Change player input setting
                    GameState.PlayerUsesGamepad = false;
                }
                #endregion
            }
        }
        #endregion
        #endregion
    }
}

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace BpEngine
{
    /// <summary>
    /// Holds the content manager, sprite batch and device shared by all screens, and the stack of
    /// game screens. Every screen in the stack is updated and drawn, bottom to top; a screen that
    /// has exited stays in the stack, neither updated nor drawn, until it is on top, and is then
    /// taken off.
    /// </summary>
    public class Engine
    {
        private List<GameScreen> gameScreens_ = new List<GameScreen>();

        public Engine(GraphicsDeviceManager graphics)
        {
            Services = new GameServiceContainer();
            Services.AddService(typeof(IGraphicsDeviceService), graphics);

            Content = new ContentManager(Services, "Content");
            GraphicsDevice = graphics.GraphicsDevice;
            SpriteBatch = new SpriteBatch(GraphicsDevice);

            // Screens pushed before the first Update read the time of an empty GameTime.
            GameTime = new GameTime();
        }

        public ContentManager Content { get; set; }

        public GameTime GameTime { get; set; }

        public GraphicsDevice GraphicsDevice { get; set; }

        public GameServiceContainer Services { get; set; }

        public SpriteBatch SpriteBatch { get; set; }

        /// <summary>
        /// The screen stack, bottom first.
        /// </summary>
        public List<GameScreen> GameScreens
        {
            get { return gameScreens_; }
        }

        /// <summary>
        /// The width the screens over the playfield are centred in: the playfield view, left of the
        /// status panel.
        /// </summary>
        public int VirtualWidth
        {
            get { return Battlepaths.Constants.ViewportWidth; }
        }

        public int VirtualHeight
        {
            get { return Resolution.VirtualHeight; }
        }

        public bool IsGameScreenOnTop(GameScreen screen)
        {
            return gameScreens_.Count > 0 && gameScreens_[gameScreens_.Count - 1] == screen;
        }

        /// <summary>
        /// Loads the screen on its first push only, then puts it on top and calls OnPush.
        /// TimePointLive is the game time of this push.
        /// </summary>
        public void PushGameScreen(GameScreen screen)
        {
            screen.Engine = this;
            screen.Exited = false;

            if (!screen.Loaded)
            {
                screen.LoadScreen();
            }
            screen.LoadComponents();

            screen.TimePointLive = GameTime.TotalGameTime;
            gameScreens_.Add(screen);

            screen.OnPush();
            screen.Pushed = true;
        }

        /// <summary>
        /// Takes the top screen off the stack. A screen that has not exited yet is exited here, so
        /// every screen that leaves the stack has been exited once. Popping an empty stack does
        /// nothing.
        /// </summary>
        public void PopGameScreen()
        {
            if (gameScreens_.Count == 0)
            {
                return;
            }

            GameScreen screen = gameScreens_[gameScreens_.Count - 1];
            gameScreens_.RemoveAt(gameScreens_.Count - 1);

            if (!screen.Exited)
            {
                screen.Exit();
            }
        }

        public void Update(GameTime gameTime)
        {
            GameTime = gameTime;

            RemoveExitedScreens();

            // Screens may push, pop or exit screens while they update, so a copy is walked.
            foreach (GameScreen screen in gameScreens_.ToArray())
            {
                if (!screen.Exited && gameScreens_.Contains(screen))
                {
                    screen.Update();
                }
            }

            RemoveExitedScreens();
        }

        public void Draw(GameTime gameTime)
        {
            GameTime = gameTime;

            foreach (GameScreen screen in gameScreens_.ToArray())
            {
                if (!screen.Exited)
                {
                    screen.Draw();
                }
            }
        }

        /// <summary>
        /// Exited screens leave the stack only from the top, so one that has a live screen above
        /// it is kept until that one is popped (the credits pop themselves and the exited menu
        /// beneath them).
        /// </summary>
        private void RemoveExitedScreens()
        {
            while (gameScreens_.Count > 0 && gameScreens_[gameScreens_.Count - 1].Exited)
            {
                gameScreens_.RemoveAt(gameScreens_.Count - 1);
            }
        }
    }
}

/*
 * Shows a realm map texture scaled to a fixed 900-pixel width and centred on screen. A title bar
 * carries the map name, and a blinking "you are here" marker sits at a given map position. Load
 * has to run before Draw, because SetupPositions needs the texture size to work out the scale and
 * move the marker into screen coordinates. The constructor subscribes to input events and OnRemove
 * unsubscribes them. Releasing input (M on the keyboard, the right trigger on a gamepad) removes
 * the component from its parent.
 */
using BpEngine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Battlepaths.Screens.Drawers
{
    class RealmMapDrawer : Component
    {
        public RealmMapDrawer(string filename, string mapName, Vector2 position)
        {
            fileName_ = filename;
            mapName_ = mapName;
            markerPosition_ = position;

            // These handlers are attached as soon as the object is built, before Load. OnRemove
            // detaches the same five handlers, so a removed map stops reacting to input.
            GameState.Keyboard.KeyPressed += KeyPressDetected;
            GameState.Keyboard.KeyReleased += KeyReleaseDetected;
            GameState.Gamepad.ButtonPressed += ButtonPressDetected;
            GameState.Gamepad.ButtonReleased += ButtonReleaseDetected;
            GameState.Mouse.ButtonPressed += MouseButtonPressDetected;
        }

        #region component setup & teardown

        protected override void Load()
        {
            map_ = Parent.Engine.Content.Load<Texture2D>("screens/" + fileName_);
            indicator_ = Parent.Engine.Content.Load<Texture2D>("screens/you_are_here");
            titleBar_ = Parent.Engine.Content.Load<Texture2D>("screens/RealmMapTitleBar");
            font_ = Parent.Engine.Content.Load<SpriteFont>("fonts/NightShadeBig");

            SetupPositions();
        }

        private void SetupPositions()
        {
            // For example, an 1800-pixel-wide map gives a scale of 0.5. Both the map and the
            // marker are drawn with this factor.
            scale_ = displayedMapWidth_ / map_.Width;
            int mapWidth = (int)(map_.Width * scale_);
            int mapHeight = (int)(map_.Height * scale_);

            // The marker starts out in texture pixels and is rescaled in place. For this reason
            // SetupPositions must run only once, or the marker would be scaled twice. Worked
            // example: an 1800x1200 map at scale 0.5 is shown as 900x600, so topLeft_ is (520-450,
            // 370-300) = (70, 70). A marker at (400, 200) becomes (200, 100) and then (270, 170).
            markerPosition_.X = markerPosition_.X * scale_;
            markerPosition_.Y = markerPosition_.Y * scale_;

            topLeft_ = new Vector2(mapCenter_.X - mapWidth / 2, mapCenter_.Y - mapHeight / 2);
            markerPosition_ += topLeft_;

            // Moves the title text 3 pixels left of and 3 pixels below the centre of the title
            // bar.
            titleCenter_ = new Vector2(titleBarCenter_.X - 3, titleBarCenter_.Y + 3);

        }

        private void Quit()
        {
            Parent.RemoveComponent(this);
        }

        public override void OnRemove()
        {
            GameState.Keyboard.KeyPressed -= KeyPressDetected;
            GameState.Keyboard.KeyReleased -= KeyReleaseDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
            GameState.Gamepad.ButtonReleased -= ButtonReleaseDetected;
            GameState.Mouse.ButtonPressed -= MouseButtonPressDetected;
        }

        #endregion


        public override void Update()
        {
            // Multiplying the seconds by four and checking for even values flips the flag every
            // quarter second. At 1.3 s the value is 5 and the arrow is hidden; at 1.6 s it is 6
            // and the arrow is shown.
            showArrow_ = ((int)(Parent.Engine.GameTime.TotalGameTime.TotalSeconds * 4) % 2 == 0);
        }

        public override void Draw()
        {
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

            // alpha_ goes into all four channels. At 1 this is an untinted, opaque white.
            Color color = new Color(alpha_, alpha_, alpha_, alpha_);

            // The origin is the texture's centre, so the scaled map is centred on mapCenter_. That
            // matches the topLeft_ computed in SetupPositions.
            SpriteBatch.Draw(map_, mapCenter_, null, color, 0, new Vector2(map_.Width / 2, map_.Height / 2), scale_, 0, 0);

            SpriteBatch.Draw(titleBar_, titleBarCenter_, null, color, 0, new Vector2(titleBar_.Width / 2, titleBar_.Height / 2), 1f, 0, 0);
            DrawOutlinedCenteredText(font_, mapName_, titleCenter_, Color.GhostWhite, Color.Black);

            if (showArrow_)
            {
                // arrowHeadOffset_ is the origin in unscaled indicator pixels. It puts that point
                // of the arrow image on markerPosition_, and the arrow shrinks with the map.
                SpriteBatch.Draw(indicator_, markerPosition_, null, color, 0, arrowHeadOffset_, scale_, 0, 0);
            }

            SpriteBatch.End();
        }

        #region interactivity

        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
        }

        public void ButtonReleaseDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            // The check reads the trigger's current state, not which button was released. So
            // releasing any button while the right trigger is up closes the map.
            if (e.State.IsButtonUp(Buttons.RightTrigger))
                Quit();
        }

        public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
        {
        }

        public void KeyReleaseDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
        {
            // In the same way, releasing any key while M is up closes the map.
            if (e.State.IsKeyUp(Keys.M))
                Quit();
        }

        public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
        {
        }

        #endregion

        private SpriteFont font_;

        private Texture2D map_;
        private Texture2D indicator_;
        private Texture2D titleBar_;

        private string fileName_;
        private string mapName_;

        private bool showArrow_;
        private Vector2 markerPosition_;
        // scale_ is used to resize all coordinates to the size of the currently used map
        // all coordinates used (markerPosition_ etc) implicitly refer to the map's 900 pixels width
        private float scale_;

        private float alpha_ = 1;

        private Vector2 arrowHeadOffset_ = new Vector2(1, 86);
        /// <summary>
        /// This is the on-screen width the map texture is scaled to, whatever its real size.
        /// </summary>
        private float displayedMapWidth_ = 900;

        /// <summary>
        /// mapCenter_ and titleBarCenter_ share x = 520, so the map and its title are aligned
        /// horizontally.
        /// </summary>
        private Vector2 mapCenter_ = new Vector2(520, 370);
        private Vector2 titleBarCenter_ = new Vector2(520, 85);

        private Vector2 titleCenter_;
        private Vector2 topLeft_;
    }
}

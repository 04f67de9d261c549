/*
 * Plays a sprite-sheet animation as an engine component, anchored either to a fixed screen point
 * or to the centre of a map tile. The start time is taken at construction in milliseconds of game
 * time; each Update measures elapsed time, and once a nonzero duration is exceeded it calls the
 * optional callback, drops the animation from the blocking list and removes itself from its
 * parent. Draw maps elapsed time to a frame index and that index to a cell of the sheet.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Battlepaths.Util
{
    public class Animation : BpEngine.Component
    {
        private dCallbackFunction callbackFunction_ { get; set; }

        private IntTupel center_;
        private Tile correspondingTile_ { get; set; }
        private int duration_ { get; set; } // duration in ms, 0 means unlimited duration

        private int frameCount_;
        private int frameDuration_; // duration for one frame in ms
        private int frameOffset_ { get; set; }
        private IntTupel frameSize_;
        private IntTupel offset_;
        private Texture2D spriteSheet_;
        private string spriteSheetFilename_;
        private long timePassed_;
        private long timeStarted_;

        /// <summary>
        /// Screen-anchored form: no tile and no offset, so drawing centres on the given point.
        /// </summary>
        public Animation(String spriteSheet, IntTupel frameSize, IntTupel screenPosition, int firstFrame,
           int duration, int frameDuration, int frameCount, bool blocking, dCallbackFunction callback)
            : this(spriteSheet, frameSize, screenPosition, null, null, firstFrame, duration, frameDuration,
            frameCount, blocking, callback)
        { }

        /// <summary>
        /// Tile-anchored form: the screen position stays null and drawing follows the tile.
        /// </summary>
        public Animation(String spriteSheet, IntTupel frameSize, Tile correspondingTile, IntTupel offset, int firstFrame,
           int duration, int frameDuration, int frameCount, bool blocking, dCallbackFunction callback)
            : this(spriteSheet, frameSize, null, correspondingTile, offset, firstFrame, duration, frameDuration,
            frameCount, blocking, callback)
        { }

        public Animation(String spriteSheet, IntTupel frameSize, IntTupel screenPosition, Tile correspondingTile,
            IntTupel offset, int firstFrame, int duration, int frameDuration, int frameCount, bool blocking,
            dCallbackFunction callback)
        {
            callbackFunction_ = callback;
            center_ = screenPosition;
            duration_ = duration;
            // Game time flattened into milliseconds; for example 0:01:02.500 gives 62000 + 500 =
            // 62500.
            timeStarted_ = (GameState.GameTime.TotalGameTime.Hours * 3600000)
                + (GameState.GameTime.TotalGameTime.Minutes * 60000) + (GameState.GameTime.TotalGameTime.Seconds * 1000)
                + (GameState.GameTime.TotalGameTime.Milliseconds);
            frameCount_ = frameCount;
            frameDuration_ = frameDuration;
            frameOffset_ = firstFrame;
            frameSize_ = frameSize;
            spriteSheetFilename_ = spriteSheet;

            if (offset == null)
            {
                offset_ = new IntTupel(0, 0);
            }
            else
            {
                offset_ = offset;
            }
            correspondingTile_ = correspondingTile;

            // Blocking animations are registered here and unregistered in Update when their
            // duration ends, so one with duration 0 stays registered.
            if (blocking == true)
            {
                GameState.AddBlockingAnimation(this);
            }
        }


        private Rectangle GetFrameRectangleInTexture(int frameNumber, IntTupel frameSize, Texture2D texture)
        {
            // Frames are laid out row by row: with a 256-pixel-wide sheet and 32 by 32 frames
            // there are 8 per row, so frame 12 is row 1, column 4, at 128, 32.
            int spritesPerLine = texture.Width / frameSize_.X;
            int frameY = (frameNumber / spritesPerLine) * frameSize_.Y;
            int frameX = (frameNumber % spritesPerLine) * frameSize_.X;

            return new Rectangle(frameX, frameY, frameSize_.X, frameSize_.Y);
        }

        protected override void Load()
        {
            // The sheet is loaded through the parent engine, so Draw can only run after this
            // component has been loaded.
            spriteSheet_ = Parent.Engine.Content.Load<Texture2D>(spriteSheetFilename_);
        }

        public override void Draw()
        {
            // The index cycles through frameCount_ frames of frameDuration_ ms each, then shifts
            // by the first frame given. Example: 250 ms, 100 ms frames, 3 frames and first frame 10
            // give (2 % 3) + 10 = 12. Both values must be nonzero.
            int frame = (int)(timePassed_ / frameDuration_) % frameCount_;
            frame += frameOffset_;
            Rectangle frameRect = GetFrameRectangleInTexture(frame, frameSize_, spriteSheet_);
            Rectangle drawRect = new Rectangle();

            if (correspondingTile_ == null)
            {
                drawRect = new Rectangle(center_.X - frameSize_.X / 2 + offset_.X,
                center_.Y - frameSize_.Y / 2 + offset_.Y, frameSize_.X, frameSize_.Y);
            }
            else
            {
                IntTupel tilePosition = correspondingTile_.GetTilePositionOnRenderTarget();

                // Converts the tile's render-target grid position to the pixel centre of that tile
                // before centring the frame on it.
                tilePosition.X = tilePosition.X * Constants.TileSize + Constants.TileSize / 2;
                tilePosition.Y = tilePosition.Y * Constants.TileSize + Constants.TileSize / 2;

                drawRect = new Rectangle(tilePosition.X - frameSize_.X / 2 + offset_.X,
                    tilePosition.Y - frameSize_.Y / 2 + offset_.Y, frameSize_.X, frameSize_.Y);
            }
            SpriteBatch.Begin();
            SpriteBatch.Draw(spriteSheet_, drawRect, frameRect, Color.White);
            SpriteBatch.End();
        }

        public override void Update()
        {
            timePassed_ = ((long)GameState.GameTime.TotalGameTime.Hours * 3600000)
                + ((long)GameState.GameTime.TotalGameTime.Minutes * 60000)
                + ((long)GameState.GameTime.TotalGameTime.Seconds * 1000)
                + ((long)GameState.GameTime.TotalGameTime.Milliseconds) - timeStarted_;

            // The callback runs before removal, so it can still read this animation's state.
            if (duration_ != 0 && timePassed_ > duration_)
            {
                if (callbackFunction_ != null)
                {
                    callbackFunction_(this);
                }
                GameState.RemoveBlockingAnimation(this);
                Parent.RemoveComponent(this);
            }
        }

        /// <summary>
        /// Receives the animation that has just finished.
        /// </summary>
        public delegate void dCallbackFunction(Animation a);
    }
}

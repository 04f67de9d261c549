using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BpEngine
{
    /// <summary>
    /// Everything is laid out on a virtual surface (1280x720 in this game) that is scaled, keeping
    /// its aspect ratio, into the middle of the real back buffer; the rest is black bars.
    /// </summary>
    public static class Resolution
    {
        private static GraphicsDeviceManager graphics_;

        internal static int VirtualWidth = 1280;
        internal static int VirtualHeight = 720;

        public static void Init(ref GraphicsDeviceManager graphics)
        {
            graphics_ = graphics;
        }

        public static void SetVirtualResolution(int width, int height)
        {
            VirtualWidth = width;
            VirtualHeight = height;
        }

        /// <summary>
        /// Sets the size of the real back buffer and fullscreen mode and applies them at once.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullScreen)
        {
            graphics_.PreferredBackBufferWidth = width;
            graphics_.PreferredBackBufferHeight = height;
            graphics_.IsFullScreen = fullScreen;
            graphics_.ApplyChanges();
        }

        /// <summary>
        /// Clears the whole back buffer to black and sets the viewport to the scaled virtual
        /// surface.
        /// </summary>
        public static void BeginDraw()
        {
            GraphicsDevice device = graphics_.GraphicsDevice;

            device.Viewport = new Viewport(0, 0, device.PresentationParameters.BackBufferWidth,
                                           device.PresentationParameters.BackBufferHeight);
            device.Clear(Color.Black);

            ResetViewport();
        }

        /// <summary>
        /// Sets the viewport back to the scaled virtual surface, for example after drawing into a
        /// render target.
        /// </summary>
        public static void ResetViewport()
        {
            graphics_.GraphicsDevice.Viewport = GetVirtualViewport();
        }

        /// <summary>
        /// Scales virtual coordinates to the viewport set by ResetViewport.
        /// </summary>
        public static Matrix GetTransformationMatrix()
        {
            float scale = GetScale();
            return Matrix.CreateScale(scale, scale, 1f);
        }

        /// <summary>
        /// Turns a position in the window (the mouse) into virtual coordinates.
        /// </summary>
        public static Vector2 Unproject(Vector2 screen)
        {
            Viewport viewport = GetVirtualViewport();
            float scale = GetScale();

            return new Vector2((screen.X - viewport.X) / scale, (screen.Y - viewport.Y) / scale);
        }

        /// <summary>
        /// The largest area of the back buffer with the virtual aspect ratio, centred.
        /// </summary>
        private static Viewport GetVirtualViewport()
        {
            PresentationParameters pp = graphics_.GraphicsDevice.PresentationParameters;
            float scale = GetScale();
            int width = (int)(VirtualWidth * scale + 0.5f);
            int height = (int)(VirtualHeight * scale + 0.5f);

            return new Viewport((pp.BackBufferWidth - width) / 2, (pp.BackBufferHeight - height) / 2, width, height);
        }

        private static float GetScale()
        {
            PresentationParameters pp = graphics_.GraphicsDevice.PresentationParameters;

            return System.Math.Min((float)pp.BackBufferWidth / VirtualWidth,
                                   (float)pp.BackBufferHeight / VirtualHeight);
        }
    }
}

// Stand-in for System.Windows.Forms.SystemInformation, because Windows Forms is not part of .NET
// on Linux. It holds only the two values the game reads at start-up.
using Microsoft.Xna.Framework.Graphics;

namespace System.Windows.Forms
{
    public static class SystemInformation
    {
        /// <summary>
        /// The desktop gives no such setting here: the buttons are never swapped.
        /// </summary>
        public static bool MouseButtonsSwapped
        {
            get { return false; }
        }

        /// <summary>
        /// The size of the display the game runs on.
        /// </summary>
        public static Microsoft.Xna.Framework.Rectangle VirtualScreen
        {
            get
            {
                DisplayMode mode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                return new Microsoft.Xna.Framework.Rectangle(0, 0, mode.Width, mode.Height);
            }
        }
    }
}

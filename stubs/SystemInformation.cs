// Stand-in for System.Windows.Forms.SystemInformation, because Windows Forms is not part of .NET
// on Linux. It holds only the value the game reads at start-up.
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
    }
}

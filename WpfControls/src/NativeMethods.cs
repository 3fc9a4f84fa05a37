using System.Runtime.InteropServices;

namespace Ixvatro.Windows.Controls
{
    /// <summary>
    /// Win32 functions used by the behaviours.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The double-click time of the mouse, in milliseconds.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern uint GetDoubleClickTime();
    }
}

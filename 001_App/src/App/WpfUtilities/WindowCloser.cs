using System;
using System.Runtime.InteropServices;

namespace App.WpfUtilities
{
    /// <summary>
    /// user32 calls on the owner window of the progress and result windows.
    /// </summary>
    public static class WindowCloser
    {
        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Called as a progress window closes: hands the foreground back to its owner (the host's
        /// main window); a zero handle does nothing.
        /// </summary>
        public static bool CloseWindow(IntPtr hWnd) => SetForegroundWindow(hWnd);
    }
}

using System;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace App.Security
{
    /// <summary>
    /// Shared UI helpers: the font of the licence and about windows and a window handle check.
    /// </summary>
    public static class UiHelpers
    {
        [DllImport("user32.dll")]
        private static extern bool IsWindow(IntPtr hWnd);

        public static FontFamily GetFontFamily() => new FontFamily("Segoe UI");

        /// <summary>
        /// True when the handle names an existing window; zero gives false.
        /// </summary>
        public static bool IsWindowHandle(IntPtr handle) => IsWindow(handle);
    }
}

/*
 * Binds three user32 calls for direct window handling: sending a raw message, setting a window's
 * text, and raising a window to the foreground.
 */
using System;
using System.Runtime.InteropServices;

namespace ValleTia.GUISupport
{
    /// <summary>
    /// Window functions of user32.
    /// </summary>
    public static class Win32
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Unicode marshalling passes the text as UTF-16 and binds the wide SetWindowTextW export.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool SetWindowText(IntPtr hWnd, string text);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}

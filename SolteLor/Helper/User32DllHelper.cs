/*
 * Greys out or re-enables the Close item in a WPF window's system menu through user32 calls, which
 * also greys or re-enables the close button in the title bar.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SolteLor.Helper
{
    public class User32DllHelper
    {
        const uint MF_GRAYED = 0x00000001;
        const uint MF_ENABLED = 0x00000000;
        const uint SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        public static void EnableWindowCloseButton(Window window, bool enable)
        {
            // in the C# WPF window types can be converted to the “old” winapi
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // The handle is zero until the window's native source exists, so this only has an
            // effect once the window has been shown. Passing false returns the window's current
            // menu copy so that it can be modified.
            IntPtr hMenu = GetSystemMenu(hwnd, false);
            // MF_GRAYED both disables the item and draws it grey; MF_ENABLED restores it.
            uint mFlags = (enable ? MF_ENABLED : MF_GRAYED);
            EnableMenuItem(hMenu, SC_CLOSE, mFlags);
        }
        // https://stackoverflow.com/questions/743906/how-to-hide-close-button-in-wpf-window
    }
}

/*
 * Declares the user32 calls for a window's extended style; Cfunction ORs WS_EX_TRANSPARENT into
 * the value GetWindowLong reads and writes it back with SetWindowLong.
 */
using System;
using System.Runtime.InteropServices;

namespace OmApSvcBroker.CS
{
    internal static class NativeMethods
    {
        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TRANSPARENT = 0x00000020;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}

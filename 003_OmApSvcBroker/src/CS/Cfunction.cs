using System;
using System.Windows;
using System.Windows.Media;

namespace OmApSvcBroker.CS
{
    public class Cfunction
    {
        /// <summary>
        /// Lets mouse clicks pass through the window to whatever lies below it.
        /// </summary>
        public static void SetWindowExTransparent(IntPtr hwnd)
        {
            int extendedStyle = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, extendedStyle | NativeMethods.WS_EX_TRANSPARENT);
        }

        /// <summary>
        /// Light text on a dark theme, dark text on a light one. The ListBox and its items take
        /// their text color from this resource key.
        /// </summary>
        public static void ChangeUI_Color(bool IsDark, Window wnd)
        {
            wnd.Resources[SystemColors.ControlTextBrushKey] = IsDark ? Brushes.White : Brushes.Black;
        }
    }
}

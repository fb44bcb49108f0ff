/*
 * Holds Win32 window-message numbers and power-broadcast event codes as public static fields; the
 * close-window id is registered by name when the class initializes.
 */
namespace OmApSvcBroker.CS
{
    public class Constants
    {
        // user ui window message
        public static uint __WM_SENDER_CloseWindow__ = NativeMethods.RegisterWindowMessage("CloseWindow");
        /// <summary>
        /// 536 is hex 0x218, the Win32 power-broadcast message; the PBT codes below arrive in its
        /// wParam.
        /// </summary>
        public static uint __WM_POWERBROADCAST__ = 536;
        public static int PBT_APMSUSPEND = 0x0004;
        public static int PBT_APMRESUMEAUTOMATIC = 18;
        public static int PBT_APMRESUMESUSPEND = 0x0007;

        public static int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
    }

}

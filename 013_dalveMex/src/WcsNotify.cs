using System;
using weldaVo.Utilities;

namespace dalveMex
{
    /// <summary>
    /// Messages to the filing service's notification window (class NP_EMM_Notify_Class, title
    /// NP_EMM_Notification_Window). A message to a service that is not running is dropped.
    /// </summary>
    public static class WcsNotify
    {
        public const string WindowClass = "NP_EMM_Notify_Class";
        public const string WindowTitle = "NP_EMM_Notification_Window";

        /// <summary>WM_USER + 9: the entry IDs of filed messages changed.</summary>
        public const uint WM_RESET_ENTRYID = 1033;

        /// <summary>WM_USER + 10: a message was not found by its search key; rebuild the search-key index.</summary>
        public const uint WM_REQUEST_SEARCHKEY_INDEX = 1034;

        /// <summary>Asks the filing service to rebuild the search-key index; false when it is not running.</summary>
        public static bool RequestSearchKeyIndex()
        {
            IntPtr hWnd = NativeMethodsWrapper.FindWindow(WindowClass, WindowTitle);
            if (hWnd == IntPtr.Zero)
            {
                Log.Debug("RequestSearchKeyIndex: the filing service's notification window is not there");
                return false;
            }
            return NativeMethodsWrapper.PostMessage(hWnd, WM_REQUEST_SEARCHKEY_INDEX, IntPtr.Zero, IntPtr.Zero) != IntPtr.Zero;
        }
    }
}

/*
 * Returns the bounds of the whole virtual desktop across all monitors, read from the four Win32
 * virtual-screen metrics; left and top can be negative when a monitor sits left of or above the
 * primary one.
 */
using weldaVo.iwFilePicker.Common;
using System.Windows;

namespace weldaVo.iwFilePicker.Common.Helpers
{
    internal class ScreenHelper
    {
        internal static Rect GetVirtualScreenBounds()
        {
            int left = NativeMethods.GetSystemMetrics(NativeMethods.SM_XVIRTUALSCREEN);
            int top = NativeMethods.GetSystemMetrics(NativeMethods.SM_YVIRTUALSCREEN);
            int width = NativeMethods.GetSystemMetrics(NativeMethods.SM_CXVIRTUALSCREEN);
            int height = NativeMethods.GetSystemMetrics(NativeMethods.SM_CYVIRTUALSCREEN);
            return new Rect(left, top, width, height);
        }
    }
}

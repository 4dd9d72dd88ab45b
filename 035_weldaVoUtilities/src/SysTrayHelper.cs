/*
 * Finds the toolbar windows that hold notification icons and sends each one a grid of mouse-move
 * messages. The visible toolbar is reached through the taskbar's window chain, and the overflow
 * toolbar through its own top-level window. Sweep returns at once for a zero handle or for one
 * whose client rectangle cannot be read.
 */
using System;
using System.Runtime.InteropServices;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Clears icons of ended programs from the Windows notification area: moving the mouse over
    /// each tray toolbar makes Explorer drop them. Where there is no such tray it does nothing.
    /// </summary>
    public static class SysTrayHelper
    {
        private const uint WM_MOUSEMOVE = 0x0200;

        public static void RefreshTrayArea()
        {
            try
            {
                // Each FindWindowEx searches the children of the handle before it: taskbar, then
                // notification area, then pager.
                IntPtr tray = FindWindowEx(FindWindow("Shell_TrayWnd", null), IntPtr.Zero, "TrayNotifyWnd", null);
                IntPtr pager = FindWindowEx(tray, IntPtr.Zero, "SysPager", null);
                Sweep(FindWindowEx(pager, IntPtr.Zero, "ToolbarWindow32", null));
                IntPtr overflow = FindWindow("NotifyIconOverflowWindow", null);
                Sweep(FindWindowEx(overflow, IntPtr.Zero, "ToolbarWindow32", null));
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No Windows shell here.
            }
        }

        private static void Sweep(IntPtr toolbar)
        {
            if (toolbar == IntPtr.Zero || !GetClientRect(toolbar, out RECT rect))
            {
                return;
            }
            // Points are 5 pixels apart across the client area. A 200 by 40 toolbar takes 40
            // columns times 8 rows, or 320 messages, each sent synchronously.
            for (int x = 0; x < rect.Right; x += 5)
            {
                for (int y = 0; y < rect.Bottom; y += 5)
                {
                    // WM_MOUSEMOVE packs y into the high word and x into the low word: x 10 and y
                    // 5 give (5 << 16) + 10 = 327690.
                    SendMessage(toolbar, WM_MOUSEMOVE, IntPtr.Zero, (IntPtr)((y << 16) + x));
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}

using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace dalveMex
{
    /// <summary>
    /// Window calls the progress dialogs use to place themselves. Where user32 cannot be had
    /// (Mono on Linux) a window's rectangle is that of the form of the handle, else (no window)
    /// the primary screen's working area.
    /// </summary>
    public static class UnManagedMethods
    {
        [DllImport("user32.dll", EntryPoint = "GetWindowRect", SetLastError = true)]
        private static extern bool User32GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        public static bool GetWindowRect(IntPtr hWnd, ref RECT lpRect)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return User32GetWindowRect(hWnd, ref lpRect);
            }
            Control control = hWnd == IntPtr.Zero ? null : Control.FromHandle(hWnd);
            Rectangle bounds = control?.RectangleToScreen(control.ClientRectangle) ?? Screen.PrimaryScreen.WorkingArea;
            lpRect = new RECT { Left = bounds.Left, Top = bounds.Top, Right = bounds.Right, Bottom = bounds.Bottom };
            return control != null;
        }
    }
}

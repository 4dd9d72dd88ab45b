using System;
using System.Runtime.InteropServices;
using System.Text;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// While set, the keys typed in the add-in's task panes reach them: Excel, PowerPoint, Project
    /// and Visio would otherwise take them for their own shortcuts (Word binds its keys instead).
    /// A keyboard hook of user32 on the host's thread hands each key to the focused window when
    /// that is a Windows Forms control; where user32 is missing (Mono on Linux) no hook is set.
    /// </summary>
    public static class KeyboardHooking
    {
        private const int WH_KEYBOARD = 2;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;

        private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        private static readonly HookProc _proc = KeyboardProc;
        private static IntPtr _hook = IntPtr.Zero;

        /// <summary>Whether the hook is set.</summary>
        public static bool IsHooked => _hook != IntPtr.Zero;

        public static void SetHook()
        {
            if (_hook != IntPtr.Zero)
            {
                return;
            }
            try
            {
                _hook = SetWindowsHookEx(WH_KEYBOARD, _proc, IntPtr.Zero, GetCurrentThreadId());
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                _hook = IntPtr.Zero;
            }
        }

        public static void ReleaseHook()
        {
            if (_hook == IntPtr.Zero)
            {
                return;
            }
            UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }

        private static IntPtr KeyboardProc(int code, IntPtr wParam, IntPtr lParam)
        {
            IntPtr focus = GetFocus();
            if (code >= 0 && focus != IntPtr.Zero)
            {
                var className = new StringBuilder(256);
                GetClassName(focus, className, className.Capacity);
                if (className.ToString().StartsWith("WindowsForms", StringComparison.Ordinal))
                {
                    // Bit 31 of lParam is set when the key is released.
                    bool released = ((long)lParam & 0x80000000) != 0;
                    PostMessage(focus, released ? WM_KEYUP : WM_KEYDOWN, wParam, lParam);
                    return (IntPtr)1;
                }
            }
            return CallNextHookEx(_hook, code, wParam, lParam);
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr GetFocus();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();
    }
}

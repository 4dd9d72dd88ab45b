/*
 * Declares P/Invoke signatures for kernel32, user32 and shell32, so managed code can call Windows
 * directly. The calls cover installing and removing window hooks, finding and enumerating windows,
 * reading window text and class names, sending messages, reparenting windows, and asking the shell
 * for a file type's icon. The enum and struct below carry the flags and the result of SHGFI calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The Windows calls of the add-in core: window hooks and lookup (through the settable
    /// delegates of StaticMethods) and the shell's file-type icons; the hosts (004-008) compile
    /// this file too, for the foreground window, window text and messages, and the Visio panes'
    /// parent windows.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Its value fits the threadId parameter of SetWindowsHookEx, which limits a hook to that
        /// one thread.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        /// <summary>
        /// The caller must keep the HookProc delegate referenced until UnhookWindowsHookEx;
        /// otherwise the garbage collector may free it while Windows still calls it. With
        /// SetLastError set, a zero handle's cause can be read from Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, uint threadId);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnhookWindowsHookEx(IntPtr idHook);

        /// <summary>
        /// A hook procedure calls this to pass the event to the next hook in the chain.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int CallNextHookEx(IntPtr idHook, int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// nMaxCount counts the terminating null, so the buffer needs GetWindowTextLength + 1
        /// characters to hold the whole text.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, int hWndNewParent);

        /// <summary>
        /// cbfileInfo is the marshalled size of SHFILEINFO. When the Icon flag is given, the
        /// returned hIcon belongs to the caller and is released with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, int dwFileAttributes, out SHFILEINFO psfi, uint cbfileInfo, SHGFI uFlags);

        /// <summary>
        /// Flags combine with OR. UseFileAttributes makes the shell answer from the name's
        /// extension, so the file need not exist.
        /// </summary>
        [Flags]
        public enum SHGFI : uint
        {
            Icon = 0x000000100,
            SmallIcon = 0x000000001,
            ShellIconize = 0x000000004,
            UseFileAttributes = 0x000000010
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// The fixed lengths match the character arrays of the Windows SHFILEINFOW structure;
            /// other lengths would misalign the marshalled fields.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }
    }
}

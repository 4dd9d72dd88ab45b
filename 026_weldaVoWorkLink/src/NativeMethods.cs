/*
 * Wraps a few user32 and kernel32 calls so that a missing library or entry point returns a fixed
 * fallback value instead of throwing. Each public method sends its native call through Call, which
 * catches only DllNotFoundException and EntryPointNotFoundException, so other exceptions still
 * propagate. GetWindowThreadProcessId repeats the same catch inline, because a ref parameter can't
 * be captured by the lambda that Call takes.
 */
using System;
using System.Runtime.InteropServices;

namespace weldaVo.Work.Link
{
    /// <summary>
    /// The window and atom calls of Windows used to tell the desktop windows about a link's
    /// document. Where user32/kernel32 are missing (Mono on Linux) no window is found and no atom
    /// is made, so nothing is sent.
    /// </summary>
    internal static class NativeMethods
    {
        public static IntPtr FindWindow(string lpClassName, string lpWindowName) =>
            Call(() => NativeFindWindow(lpClassName, lpWindowName), IntPtr.Zero);

        public static IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpClassName, string lpWindowName) =>
            Call(() => NativeFindWindowEx(hwndParent, hwndChildAfter, lpClassName, lpWindowName), IntPtr.Zero);

        /// <summary>
        /// The fallback is 0 because GlobalAddAtom itself returns 0 on failure, so callers check a
        /// single failure value.
        /// </summary>
        public static short GlobalAddAtom(string atomName) => Call(() => NativeGlobalAddAtom(atomName), (short)0);

        /// <summary>
        /// The fallback is the atom passed in. GlobalDeleteAtom returns 0 on success and the same
        /// atom on failure, so a missing library reads as a failed delete.
        /// </summary>
        public static short GlobalDeleteAtom(short atom) => Call(() => NativeGlobalDeleteAtom(atom), atom);

        public static bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam) =>
            Call(() => NativePostMessage(hWnd, msg, wParam, lParam), false);

        /// <summary>
        /// The native bool becomes 1 or 0, and 0 is also the fallback.
        /// </summary>
        public static int SetForegroundWindow(IntPtr hwnd) => Call(() => NativeSetForegroundWindow(hwnd) ? 1 : 0, 0);

        public static uint GetWindowThreadProcessId(IntPtr hwnd, ref uint lpdwProcessId)
        {
            try
            {
                // If the library is missing, the native call never writes lpdwProcessId, so it
                // keeps the caller's value and 0 is returned.
                return NativeGetWindowThreadProcessId(hwnd, out lpdwProcessId);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Generic, so each wrapper supplies a fallback of its own return type. The fallback value
        /// is computed before the call is attempted.
        /// </summary>
        private static T Call<T>(Func<T> call, T missing)
        {
            try
            {
                return call();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return missing;
            }
        }

        /// <summary>
        /// The W entry points with CharSet.Unicode marshal the strings as UTF-16.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeFindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "FindWindowExW", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeFindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("kernel32.dll", EntryPoint = "GlobalAddAtomW", CharSet = CharSet.Unicode)]
        private static extern short NativeGlobalAddAtom(string lpString);

        [DllImport("kernel32.dll", EntryPoint = "GlobalDeleteAtom")]
        private static extern short NativeGlobalDeleteAtom(short nAtom);

        /// <summary>
        /// MarshalAs Bool reads the native 4-byte BOOL result as a .NET bool.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessageW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativePostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeSetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint NativeGetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
    }
}

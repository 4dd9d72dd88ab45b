using System;
using System.Runtime.InteropServices;

namespace WeldaVo.Server.Rest.Service
{
    /// <summary>
    /// Window calls used to tell the desktop client windows that a document changed. Where
    /// there is no Windows window system (as under Mono), no window is found and nothing is sent.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "FindWindowW", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowW(string lpClassName, string lpWindowName);

        /// <summary>The top window of the class (and name, unless null), or zero.</summary>
        public static IntPtr FindWindow(string lpClassName, string lpWindowName)
        {
            try
            {
                return FindWindowW(lpClassName, lpWindowName);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return IntPtr.Zero;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern short GlobalAddAtom(string lpString);

        [DllImport("kernel32.dll")]
        public static extern short GlobalDeleteAtom(short nAtom);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    }
}

using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace dalveMex
{
    /// <summary>
    /// FindWindow and PostMessage, the window messages the filing parts send each other (e.g.
    /// to the WCS notification window). On Windows they are user32's. Where user32 cannot be
    /// had (Mono on Linux) the windows are the ones this process registered with
    /// RegisterLocalWindow, and a posted message is handed to the window's handler on a pool
    /// thread, as a posted message arrives later on the window's own thread.
    /// </summary>
    public static class NativeMethods
    {
        private static readonly ConcurrentDictionary<IntPtr, LocalWindow> s_localWindows = new ConcurrentDictionary<IntPtr, LocalWindow>();
        private static long s_nLastHandle;

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr User32FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr User32PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private static bool UseUser32 => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>The window of this class and title; IntPtr.Zero when there is none.</summary>
        public static IntPtr FindWindow(string lpClassName, string lpWindowName)
        {
            if (UseUser32)
            {
                return User32FindWindow(lpClassName, lpWindowName);
            }
            foreach (var window in s_localWindows)
            {
                if ((lpClassName == null || window.Value.ClassName == lpClassName) && (lpWindowName == null || window.Value.Title == lpWindowName))
                {
                    return window.Key;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>Queues the message for the window; non-zero when it was queued.</summary>
        public static IntPtr PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
        {
            if (UseUser32)
            {
                return User32PostMessage(hWnd, Msg, wParam, lParam);
            }
            if (!s_localWindows.TryGetValue(hWnd, out LocalWindow window))
            {
                return IntPtr.Zero;
            }
            Task.Run(() => window.Handler(Msg, wParam, lParam));
            return new IntPtr(1);
        }

        /// <summary>
        /// Registers a window of this process that FindWindow finds and PostMessage reaches where
        /// user32 cannot be had; gives its handle.
        /// </summary>
        public static IntPtr RegisterLocalWindow(string sClassName, string sTitle, Action<uint, IntPtr, IntPtr> handler)
        {
            var hWnd = new IntPtr(Interlocked.Increment(ref s_nLastHandle));
            s_localWindows[hWnd] = new LocalWindow { ClassName = sClassName, Title = sTitle, Handler = handler };
            return hWnd;
        }

        public static void UnregisterLocalWindow(IntPtr hWnd)
        {
            s_localWindows.TryRemove(hWnd, out LocalWindow _);
        }

        private class LocalWindow
        {
            public string ClassName;
            public string Title;
            public Action<uint, IntPtr, IntPtr> Handler;
        }
    }
}

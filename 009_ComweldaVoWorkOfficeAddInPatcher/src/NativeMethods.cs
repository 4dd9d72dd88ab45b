using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// The Windows calls of the patchers. Where there is no user32/shlwapi (Mono on Linux),
    /// there is no foreground window, and a path is a network path when it is a UNC path.
    /// </summary>
    internal static class NativeMethods
    {
        public static bool PathIsNetworkPath(string path)
        {
            try
            {
                return NativePathIsNetworkPath(path);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal));
            }
        }

        /// <summary>The caption and process of the foreground window; empty and 0 when there is none.</summary>
        public static string GetForegroundWindowCaption(out int processId)
        {
            processId = 0;
            try
            {
                IntPtr hWnd = GetForegroundWindow();
                if (hWnd == IntPtr.Zero)
                    return string.Empty;
                GetWindowThreadProcessId(hWnd, out uint pid);
                processId = (int)pid;
                var text = new StringBuilder(512);
                GetWindowText(hWnd, text, text.Capacity);
                return text.ToString();
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return string.Empty;
            }
        }

        [DllImport("shlwapi.dll", EntryPoint = "PathIsNetworkPathW", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativePathIsNetworkPath(string pszPath);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);
    }
}

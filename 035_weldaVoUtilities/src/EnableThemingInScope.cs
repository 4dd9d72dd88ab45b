using System;
using System.IO;
using System.Runtime.InteropServices;

namespace weldaVo.Utilities
{
    /// <summary>
    /// While in scope, dialogs shown from an Office add-in use the themed common controls: an
    /// activation context with the shell's common-controls manifest is active. Where there is no
    /// such API (Mono on Linux) the scope does nothing.
    /// </summary>
    public class EnableThemingInScope : IDisposable
    {
        /// <summary>
        /// This tells Windows lpAssemblyDirectory is filled in.
        /// </summary>
        private const int ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID = 0x004;
        /// <summary>
        /// This tells Windows lpResourceName is filled in.
        /// </summary>
        private const int ACTCTX_FLAG_RESOURCE_NAME_VALID = 0x008;
        /// <summary>
        /// Zero means nothing to deactivate; it is left at zero when activation fails.
        /// </summary>
        private IntPtr _cookie;
        /// <summary>
        /// -1 means no context to release; CreateActCtx returns it on failure.
        /// </summary>
        private IntPtr _context = new IntPtr(-1);

        public EnableThemingInScope(bool enable = true)
        {
            // Activation contexts exist only on Windows, so elsewhere both fields keep their
            // "nothing held" values and Dispose does nothing.
            if (!enable || Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            try
            {
                var actCtx = new ACTCTX
                {
                    cbSize = Marshal.SizeOf(typeof(ACTCTX)),
                    lpSource = Path.Combine(Environment.SystemDirectory, "shell32.dll"),
                    lpAssemblyDirectory = Environment.SystemDirectory,
                    lpResourceName = (IntPtr)124,
                    dwFlags = ACTCTX_FLAG_ASSEMBLY_DIRECTORY_VALID | ACTCTX_FLAG_RESOURCE_NAME_VALID
                };
                _context = CreateActCtx(ref actCtx);
                // When the context is made but cannot be activated, it is still released in
                // Dispose.
                if (_context != new IntPtr(-1) && !ActivateActCtx(_context, out _cookie))
                {
                    _cookie = IntPtr.Zero;
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                _context = new IntPtr(-1);
            }
        }

        /// <summary>
        /// Deactivation comes before release, the reverse of setup. Both fields are reset, so a
        /// second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_cookie != IntPtr.Zero)
            {
                DeactivateActCtx(0, _cookie);
                _cookie = IntPtr.Zero;
            }
            if (_context != new IntPtr(-1))
            {
                ReleaseActCtx(_context);
                _context = new IntPtr(-1);
            }
        }

        /// <summary>
        /// The field order and types must match the native ACTCTX, and cbSize tells Windows which
        /// layout it gets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ACTCTX
        {
            public int cbSize;
            public int dwFlags;
            public string lpSource;
            public ushort wProcessorArchitecture;
            public ushort wLangId;
            public string lpAssemblyDirectory;
            public IntPtr lpResourceName;
            public string lpApplicationName;
            public IntPtr hModule;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateActCtx(ref ACTCTX actctx);

        [DllImport("kernel32.dll")]
        private static extern bool ActivateActCtx(IntPtr hActCtx, out IntPtr lpCookie);

        [DllImport("kernel32.dll")]
        private static extern bool DeactivateActCtx(int dwFlags, IntPtr lpCookie);

        [DllImport("kernel32.dll")]
        private static extern void ReleaseActCtx(IntPtr hActCtx);
    }
}

using System;
using System.Runtime.InteropServices;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// Structured-storage calls. StgOpenStorage opens compound files through OpenMcdf (managed
    /// code), so the same path runs on Windows and under Mono.
    /// </summary>
    internal static class NativeMethods
    {
        [Flags]
        internal enum STGM : uint
        {
            READ = 0x0,
            READWRITE = 0x2,
            SHARE_EXCLUSIVE = 0x10,
            SHARE_DENY_NONE = 0x40,
            TRANSACTED = 0x10000
        }

        /// <summary>Opens a compound file; returns 0, or the failure's HRESULT with a null storage.</summary>
        internal static int StgOpenStorage(string name, IStorage priority, STGM mode, IntPtr snbExclude, uint reserved, out IStorage storage)
        {
            storage = null;
            try
            {
                storage = new WCompoundStorage(name, mode);
                return 0;
            }
            catch (Exception ex)
            {
                return Marshal.GetHRForException(ex);
            }
        }
    }
}

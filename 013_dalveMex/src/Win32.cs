/*
 * Declares shell32's SHGetFileInfo with the flag constants used to ask it for an icon.
 */
using System;
using System.Runtime.InteropServices;

namespace dalveMex
{
    public static class Win32
    {
        public const UInt32 SHGFI_ICON = 0x000000100;     // get icon

        /// <summary>
        /// SHGFI_LARGEICON is 0, so large is the default. SHGFI_ICON | SHGFI_SMALLICON (0x101) asks
        /// for the small icon.
        /// </summary>
        public const UInt32 SHGFI_LARGEICON = 0x000000000;     // get large icon

        public const UInt32 SHGFI_SMALLICON = 0x000000001;     // get small icon

        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath,
                                                    uint dwFileAttributes,
                                                    ref SHFILEINFO psfi,
                                                    uint cbSizeFileInfo,
                                                    uint uFlags);
    }
}

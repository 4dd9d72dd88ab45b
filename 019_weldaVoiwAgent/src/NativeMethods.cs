/*
 * Declares Win32 imports from shell32 and user32 along with their flag, struct and rectangle
 * types, plus a class of replaceable static delegates. Each delegate property defaults to a call
 * into a library method and has a public setter, so other code can swap in a different delegate at
 * run time. The file-lock delegate wraps each locking process it finds in a process wrapper and
 * returns an empty array when none are found.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;

namespace weldaVo.iwAgent
{
    #region InterOp Definitions
    [ExcludeFromCodeCoverage]
    internal sealed class NativeMethods
    {
        /// <summary>
        /// Fills psfi with the icon, name and type data selected by uFlags, and cbfileInfo is the
        /// marshaled size of SHFILEINFO. When an icon is requested, the returned hIcon must later
        /// be released with DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo([MarshalAs(UnmanagedType.LPWStr)] string pszPath, int dwFileAttributes, out SHFILEINFO psfi, uint cbfileInfo, SHGFI uFlags);

        /// <summary>
        /// Values combine with bitwise or. LargeIcon is zero, so a large icon is returned whenever
        /// SmallIcon is not set.
        /// </summary>
        [Flags]
        public enum SHGFI : uint
        {
            /// <summary>get icon</summary>
            Icon = 0x000000100,
            /// <summary>get display name</summary> 
            DisplayName = 0x000000200,
            /// <summary>get type name</summary>
            TypeName = 0x000000400,
            /// <summary>get attributes</summary>
            Attributes = 0x000000800,
            /// <summary>get icon location</summary>
            IconLocatin = 0x000001000,
            /// <summary>return exe type</summary>
            ExeType = 0x000002000,
            /// <summary>get system icon index</summary>
            SysIconIndex = 0x000004000,
            /// <summary>put a link overlay on icon</summary>
            LinkOverlay = 0x000008000,
            /// <summary>show icon in selected state</summary>
            Selected = 0x000010000,
            /// <summary>get only specified attributes</summary>
            Attr_Specified = 0x000020000,
            /// <summary>get large icon</summary>
            LargeIcon = 0x000000000,
            /// <summary>get small icon</summary>
            SmallIcon = 0x000000001,
            /// <summary>get open icon</summary>
            OpenIcon = 0x000000002,
            /// <summary>get shell size icon</summary>
            ShellIconize = 0x000000004,
            /// <summary>pszPath 必須是 ITEMIDLIS (不是文件名稱)</summary>
            PIDL = 0x000000008,
            /// <summary>使用檔案屬性</summary>
            UseFileAttributes = 0x000000010,
            /// <summary>apply the appropriate overlays</summary>
            AddOverlays = 0x000000020,
            /// <summary>Get the index of the overlay in the upper 8 bits of the iIcon</summary>
            OverlayIndex = 0x000000040
        }

        /// <summary>
        /// Field order and the fixed string lengths of 260 and 80 characters must match the native
        /// structure for marshaling to fill it correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true, ExactSpelling = true)]
        public static extern int DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// Four ints in sequence, matching the Win32 RECT. GetClientRect returns a client rectangle
        /// with left and top at 0, so right and bottom give the width and height.
        /// </summary>
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);
    }
    #endregion

    [ExcludeFromCodeCoverage]
    internal sealed class StaticMethods
    {
        /// <summary>
        /// By default resolves a document object from a file path through the document manager, and
        /// the setter lets callers replace that lookup.
        /// </summary>
        public static Func<string, IWDocument> WDocumentManager_GetWObjectFromPath { get; set; } = (fileName) =>
        {
            return Com.weldaVo.iwCommandUtilities.WDocumentManager.GetWObjectFromPath(fileName);
        };

        public static Func<IWOptions, string, string, string, string> WOptionsManager_GetOptionValue { get; set; } = (wOptions, optionName, optionKey, defaultValue) =>
        {
            return WOptionsManager.GetOptionValue(wOptions, optionName, optionKey, defaultValue);
        };

        /// <summary>
        /// A null result from WhoIsLocking yields an empty array, so callers never get null.
        /// </summary>
        public static Func<string, IfVelveMexProcess[]> FileUtil_WhoIsLocking { get; set; } = filePath =>
        {
            var machines = new System.Collections.Generic.List<IfVelveMexProcess>();
            var somethings = FileUtil.WhoIsLocking(filePath);
            if (somethings != null)
            {
                foreach (var something in somethings)
                {
                    machines.Add(VelveMexProcess.CreateInstance(something));
                }
            }
            return machines.ToArray();
        };

        /// <summary>
        /// Private constructor: the class is used only through its static members.
        /// </summary>
        private StaticMethods() { }
    }
}

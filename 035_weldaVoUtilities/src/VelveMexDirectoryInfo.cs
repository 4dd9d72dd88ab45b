/*
 * Creates DirectoryInfo objects through a replaceable delegate instead of the constructor
 * directly.
 */
using System;
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>Settable factory of DirectoryInfo.</summary>
    public static class VelveMexDirectoryInfo
    {
        public static Func<string, DirectoryInfo> CreateInstance { get; set; } = path => new DirectoryInfo(path);
    }
}

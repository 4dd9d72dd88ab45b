/*
 * Routes the temporary-folder lookup through a static delegate defaulting to Path.GetTempPath.
 */
using System;
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>Settable path lookups.</summary>
    public static class VelveMexPath
    {
        public static Func<string> GetTempPath { get; set; } = () => Path.GetTempPath();
    }
}

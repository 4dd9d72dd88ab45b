/*
 * Routes folder existence checks, creation and recursive deletion through static delegates that
 * default to System.IO.Directory.
 */
using System;
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>Settable static folder operations.</summary>
    public static class VelveMexDirectory
    {
        public static Func<string, bool> Exists { get; set; } = path => Directory.Exists(path);
        public static Action<string> CreateDirectory { get; set; } = path => Directory.CreateDirectory(path);
        /// <summary>
        /// Passing true removes all contents too.
        /// </summary>
        public static Action<string> RecursiveDelete { get; set; } = path => Directory.Delete(path, true);
    }
}

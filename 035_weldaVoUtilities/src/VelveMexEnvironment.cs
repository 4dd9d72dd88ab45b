/*
 * Routes special-folder and user-name lookups through static delegates defaulting to
 * System.Environment, read anew at each call.
 */
using System;

namespace weldaVo.Utilities
{
    /// <summary>Settable environment lookups.</summary>
    public static class VelveMexEnvironment
    {
        public static Func<Environment.SpecialFolder, string> GetFolderPath { get; set; } = folder => Environment.GetFolderPath(folder);
        public static Func<string> UserName { get; set; } = () => Environment.UserName;
    }
}

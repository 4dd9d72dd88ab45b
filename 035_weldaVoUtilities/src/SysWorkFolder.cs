using System;
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The client's work folders: Root (databases, indexes) under the local application data or
    /// the "WorkFolder" setting, DocumentRoot (local document copies) inside it, and the roaming
    /// ConfigureFolder.
    /// </summary>
    public static class SysWorkFolder
    {
        private const string ClientKey = @"Software\weldaVo\Work\10.0\Client";

        public static string Root
        {
            get
            {
                string configured = RegistryHandler.GetStringValue(ClientKey, "WorkFolder", null);
                return Ensure(!string.IsNullOrEmpty(configured) ? Environment.ExpandEnvironmentVariables(configured)
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Work"));
            }
        }

        /// <summary>Ends with a directory separator.</summary>
        public static string DocumentRoot => Ensure(Path.Combine(Root, "Documents")) + Path.DirectorySeparatorChar;

        public static string ConfigureFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "weldaVo", "Work", "Configs");

        private static string Ensure(string folder)
        {
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}

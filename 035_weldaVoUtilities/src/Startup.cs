using System;
using System.Collections;
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>Process start-up fixes shared by the client programs.</summary>
    public static class Startup
    {
        /// <summary>
        /// Expands variables left as "%NAME%" in the process environment (as a process started by
        /// an installer or service may inherit them), and points TEMP and TMP at an existing
        /// folder.
        /// </summary>
        public static void FixEnvironmentVariables()
        {
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
            {
                string value = entry.Value as string;
                if (value != null && value.IndexOf('%') >= 0)
                {
                    string expanded = Environment.ExpandEnvironmentVariables(value);
                    if (expanded != value)
                    {
                        Environment.SetEnvironmentVariable((string)entry.Key, expanded);
                    }
                }
            }
            foreach (string name in new[] { "TEMP", "TMP" })
            {
                string folder = Environment.GetEnvironmentVariable(name);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                {
                    try
                    {
                        Directory.CreateDirectory(folder);
                    }
                    catch (Exception ex)
                    {
                        Log.Warn(string.Format("{0} folder '{1}' cannot be created ({2}), it is unset", name, folder, ex.Message));
                        Environment.SetEnvironmentVariable(name, null);
                    }
                }
            }
        }
    }
}

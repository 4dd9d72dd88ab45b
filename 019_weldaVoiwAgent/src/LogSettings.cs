/*
 * Holds a debug-logging flag that is read once from a per-user registry value and can be toggled
 * at run time. The static constructor reads the LogLevel value under a current-user key, and the
 * flag stays null when the key or value is missing. SetDebug flips the flag in memory first, then
 * writes or deletes LogLevel under two keys and swallows any registry error.
 */
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Read agent level from registry
    /// </summary>
    public static class LogSettings
    {
        /// <summary>
        /// Has three states: null until a LogLevel value is found, true when that value is at least
        /// Debug (4), and false otherwise.
        /// </summary>
        public static bool? IsDebugEnabled { get { return _isDebugEnabled; } }

        public enum LogLevel
        {
            /// <summary>fatal errors to be sent to the log</summary>
            Error = 1,
            /// <summary>information that is of a critical nature will be logged as well as Errors</summary>
            Warn = 2,
            /// <summary>all information will be logged as well as warnings and errors</summary>
            Info = 3,
            /// <summary>Debug level logging</summary>
            Debug = 4
        }

        static LogSettings()
        {
            loadConfiguration();
        }

        static void loadConfiguration()
        {
            string strRegKey = @"Software\weldaVo\Work\10.0\Client\Common\";

            using (var regKey = VelveMexRegistry.CurrentUser.Invoke().OpenSubKey(strRegKey, false))
            {
                if (regKey != null)
                {
                    // A value stored as some type other than int makes this cast throw inside the
                    // static constructor. Every later use of LogSettings then fails with
                    // TypeInitializationException.
                    int? log_level = (int?)regKey.GetValue("LogLevel", null);
                    if (log_level != null)
                    {
                        // Example: a LogLevel of 4 gives true and 3 gives false.
                        _isDebugEnabled = log_level >= (int)LogLevel.Debug;
                    }
                }
            }
        }

        #region config control
        /// <summary>
        /// debug switch status, it is sync with agent's at beginning
        /// </summary>
        private static bool? _isDebugEnabled = null;

        /// <summary>
        /// toggle debug flag
        /// </summary>
        public static void SetDebug()
        {
            // Null counts as off, so the first toggle from an unknown state turns debug on.
            if (_isDebugEnabled == true)
            {
                // The flag changes before the registry writes, so it shows the new state even when
                // those writes fail, since the empty catch hides any error.
                _isDebugEnabled = false;
                try
                {
                    string strRegKey = @"Software\weldaVo\Work\10.0\Client\Common\";
                    using (var regKey = VelveMexRegistry.CurrentUser.Invoke().OpenSubKey(strRegKey, true))
                    {
                        if (null != regKey)
                        {
                            // Passing false as the second argument keeps DeleteValue from throwing
                            // when the value is absent.
                            regKey.DeleteValue("LogLevel", false);
                        }
                    }

                    string agentRegKey = @"SOFTWARE\weldaVo\Work\10.0\Common\Debug";
                    // CreateSubKey opens the key or creates it if missing, so this path can leave
                    // an empty key behind.
                    using (var regKey = VelveMexRegistry.CurrentUser.Invoke().CreateSubKey(agentRegKey))
                    {
                        if (null != regKey)
                        {
                            regKey.DeleteValue("LogLevel", false);
                        }
                    }
                }
                catch { }
            }
            else
            {
                _isDebugEnabled = true;

                try
                {
                    string strRegKey = @"Software\weldaVo\Work\10.0\Client\Common\";
                    using (var regKey = VelveMexRegistry.CurrentUser.Invoke().CreateSubKey(strRegKey))
                    {
                        if (null != regKey)
                        {
                            regKey.SetValue("LogLevel", (int)LogLevel.Debug);
                        }
                    }

                    string agentRegKey = @"SOFTWARE\weldaVo\Work\10.0\Common\Debug";
                    using (var regKey = VelveMexRegistry.CurrentUser.Invoke().CreateSubKey(agentRegKey))
                    {
                        if (null != regKey)
                        {
                            regKey.SetValue("LogLevel", _isDebugEnabled == true ? (int)LogLevel.Debug : (int)LogLevel.Info);
                        }
                    }
                }
                catch { }
            }
        }
        #endregion
    }
}

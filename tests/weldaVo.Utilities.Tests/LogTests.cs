/*
 * Checks that Log writes only messages at or above the LogLevel value read from the current user's
 * registry, into the per-process log file. Each test instance saves the original LogLevel value
 * when it is built, and Dispose puts that value back. A fresh GUID tags every message, so matches
 * in the file can only come from this run, however much older output the file holds.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using weldaVo.Utilities;
using Xunit;

namespace weldaVo.Utilities.Tests
{
    /// <summary>
    /// The log file under the local application data, filtered by the LogLevel registry setting.
    /// </summary>
    public class LogTests : IDisposable
    {
        private const string ClientKey = @"Software\weldaVo\Work\10.0\Client\Common";
        /// <summary>
        /// This is null when the key or the value is absent, and Dispose then deletes the value
        /// instead of writing null.
        /// </summary>
        private readonly object _savedLevel = Registry.CurrentUser.OpenSubKey(ClientKey)?.GetValue("LogLevel");
        /// <summary>
        /// The file name follows the running process, so here it carries the test runner's name.
        /// </summary>
        private readonly string _logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "weldaVo", "Logs", Process.GetCurrentProcess().ProcessName + ".log");

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ClientKey))
            {
                if (_savedLevel == null)
                {
                    key.DeleteValue("LogLevel", false);
                }
                else
                {
                    key.SetValue("LogLevel", _savedLevel);
                }
            }
        }

        [Fact]
        public void MessagesAboveTheConfiguredLevelAreDropped()
        {
            RegistryHandler.SetDWORDValue(ClientKey, "LogLevel", (int)LogLevel.WARN);
            string id = Guid.NewGuid().ToString("N");

            Log.Debug("debug " + id);
            Log.Info("info " + id);
            Log.TraceEnter("trace " + id);
            Log.Warn("warn " + id);
            Log.PublishException(ExceptionType.Critical, new InvalidOperationException("boom " + id), "publish " + id);
            // Passing INFO explicitly still falls below WARN, so this line must not appear either.
            Log.Debug("debug at info " + id, LogLevel.INFO);

            string text = File.ReadAllText(_logFile);
            Assert.DoesNotContain("debug " + id, text);
            Assert.DoesNotContain("info " + id, text);
            Assert.DoesNotContain("trace " + id, text);
            Assert.DoesNotContain("debug at info " + id, text);
            Assert.Contains("warn " + id, text);
            Assert.Contains("[Critical] publish " + id, text);
            Assert.Contains("boom " + id, text);
            Assert.False(Log.IsDebugEnabled);

            // The test expects the new level to apply to the very next call, with no reload step
            // between them.
            RegistryHandler.SetDWORDValue(ClientKey, "LogLevel", (int)LogLevel.DEBUG);
            Log.TraceEnter("trace " + id);
            Assert.Contains("enter LogTests.MessagesAboveTheConfiguredLevelAreDropped: trace " + id, File.ReadAllText(_logFile));
        }
    }
}

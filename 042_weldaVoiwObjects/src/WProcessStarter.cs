using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Starts a program of the client from the agent's folder unless it already runs in this
    /// session, and stops it; the programs themselves keep to one instance.
    /// </summary>
    internal static class WProcessStarter
    {
        /// <summary>The folder the programs are started from: the agent's own.</summary>
        internal static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>True when the program runs or was started.</summary>
        internal static bool StartIfNotRunning(string processName)
        {
            if (InSession(processName).Length > 0)
            {
                Log.Debug($"{processName} runs already");
                return true;
            }
            string exe = Path.Combine(Folder, processName + ".exe");
            if (!File.Exists(exe))
            {
                Log.Warn($"{exe} is not installed, not started");
                return false;
            }
            try
            {
                var started = VelveMexProcess.StartWithStartInfo(new ProcessStartInfo(exe) { UseShellExecute = false, WorkingDirectory = Folder });
                Log.Info($"started {exe}, pid: {started?.Id}");
                return started != null;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "start " + processName);
                return false;
            }
        }

        internal static void StopIfRunning(string processName)
        {
            foreach (IfVelveMexProcess process in InSession(processName))
            {
                try
                {
                    process.Kill();
                    Log.Info($"stopped {processName}, pid: {process.Id}");
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, ex, "stop " + processName);
                }
            }
        }

        private static IfVelveMexProcess[] InSession(string processName)
        {
            IfVelveMexProcess current = VelveMexProcess.GetCurrentProcess();
            return (VelveMexProcess.GetProcessesByName(processName) ?? new IfVelveMexProcess[0])
                .Where(p => p.SessionId == current.SessionId && p.Id != current.Id).ToArray();
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Wraps one Process; the static members start and find processes and are settable so tests
    /// can replace them.
    /// </summary>
    public class VelveMexProcess : IfVelveMexProcess
    {
        private readonly Process _process;

        private VelveMexProcess(Process process)
        {
            _process = process;
        }

        public int Id => _process.Id;
        public int SessionId => IsUnix ? (TryGetLinuxSessionId(_process.Id, out uint session) ? (int)session : 0) : _process.SessionId;
        public string ProcessName => _process.ProcessName;
        public DateTime StartTime => _process.StartTime;
        public void Kill() => _process.Kill();
        public void WaitForExit() => _process.WaitForExit();
        public void Dispose() => _process.Dispose();

        /// <summary>Null for a null process.</summary>
        public static Func<Process, IfVelveMexProcess> CreateInstance { get; set; } = process => process == null ? null : new VelveMexProcess(process);
        public static Func<IfVelveMexProcess> GetCurrentProcess { get; set; } = () => CreateInstance(Process.GetCurrentProcess());
        public static Func<string, IfVelveMexProcess[]> GetProcessesByName { get; set; } = name =>
            Process.GetProcessesByName(name).Concat(MonoHosted(name)).GroupBy(p => p.Id).Select(g => CreateInstance(g.First())).ToArray();

        private static bool IsUnix => Environment.OSVersion.Platform == PlatformID.Unix;

        /// <summary>
        /// The session of a process under Linux, where Mono gives every process session 0: its login
        /// session (/proc/&lt;pid&gt;/sessionid). A process outside any login session (unset,
        /// 4294967295, as in a container) counts in its user's: the unset value less the user id, so
        /// another user's process is never in this session. False when the process is gone.
        /// </summary>
        public static bool TryGetLinuxSessionId(int processId, out uint sessionId)
        {
            sessionId = 0;
            try
            {
                sessionId = uint.Parse(File.ReadAllText("/proc/" + processId + "/sessionid").Trim());
                if (sessionId == uint.MaxValue)
                {
                    // "Uid:" real, effective, saved and file-system user ids: the effective one owns the process.
                    sessionId -= uint.Parse(File.ReadAllLines("/proc/" + processId + "/status").First(l => l.StartsWith("Uid:")).Split('\t')[2]);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when this program already runs in this session in a process started before this one.
        /// A program keeping to one instance per session asks this beside its named mutex, which
        /// under Mono holds within one process only.
        /// </summary>
        public static bool RunsAlready()
        {
            IfVelveMexProcess current = GetCurrentProcess();
            return GetProcessesByName(current.ProcessName).Any(p => p.Id != current.Id && p.SessionId == current.SessionId
                && (p.StartTime < current.StartTime || p.StartTime == current.StartTime && p.Id < current.Id));
        }

        /// <summary>
        /// Under Mono another process running name.exe is named after the runtime ("mono"): it is
        /// found by its command line in /proc.
        /// </summary>
        private static IEnumerable<Process> MonoHosted(string name)
        {
            if (!IsUnix || !Directory.Exists("/proc"))
            {
                yield break;
            }
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int id;
                string[] args;
                if (!int.TryParse(Path.GetFileName(dir), out id))
                {
                    continue;
                }
                try
                {
                    args = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0');
                }
                catch (Exception)
                {
                    continue;
                }
                if (args.Length > 1 && Path.GetFileName(args[0]).StartsWith("mono", StringComparison.Ordinal)
                    && args.Skip(1).Any(a => a.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && string.Equals(Path.GetFileNameWithoutExtension(a), name, StringComparison.OrdinalIgnoreCase)))
                {
                    Process process = null;
                    try
                    {
                        process = Process.GetProcessById(id);
                    }
                    catch (ArgumentException)
                    {
                    }
                    if (process != null)
                    {
                        yield return process;
                    }
                }
            }
        }

        /// <summary>Starts a file, link or program through the shell (a link opens its registered program).</summary>
        public static Func<string, IfVelveMexProcess> Start { get; set; } = fileName => StartThroughShell(new ProcessStartInfo(fileName) { UseShellExecute = true });
        public static Func<string, string, IfVelveMexProcess> StartWithArguments { get; set; } = (fileName, arguments) => CreateInstance(Process.Start(fileName, arguments));
        public static Func<ProcessStartInfo, IfVelveMexProcess> StartWithStartInfo { get; set; } = startInfo => CreateInstance(Process.Start(startInfo));

        /// <summary>
        /// Starts the shell start's file or link with the program the system has for it (or for its
        /// verb, e.g. "print"). Where the runtime's shell start finds no program (Mono, which has
        /// none for a link), the desktop's opener (xdg-open, or lp to print) is run with it.
        /// </summary>
        public static IfVelveMexProcess StartThroughShell(ProcessStartInfo startInfo)
        {
            try
            {
                return StartWithStartInfo(startInfo);
            }
            catch (Win32Exception ex) when (IsUnix)
            {
                Log.Debug($"shell start of {startInfo.FileName}: {ex.Message}");
                return StartWithStartInfo(new ProcessStartInfo(startInfo.Verb == "print" ? "lp" : "xdg-open", "\"" + startInfo.FileName + "\"") { UseShellExecute = false });
            }
        }
    }
}

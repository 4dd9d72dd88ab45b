using System;
using System.Diagnostics;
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
        public int SessionId => _process.SessionId;
        public string ProcessName => _process.ProcessName;
        public DateTime StartTime => _process.StartTime;
        public void Kill() => _process.Kill();
        public void WaitForExit() => _process.WaitForExit();
        public void Dispose() => _process.Dispose();

        /// <summary>Null for a null process.</summary>
        public static Func<Process, IfVelveMexProcess> CreateInstance { get; set; } = process => process == null ? null : new VelveMexProcess(process);
        public static Func<IfVelveMexProcess> GetCurrentProcess { get; set; } = () => CreateInstance(Process.GetCurrentProcess());
        public static Func<string, IfVelveMexProcess[]> GetProcessesByName { get; set; } = name => Process.GetProcessesByName(name).Select(CreateInstance).ToArray();

        /// <summary>Starts a file, link or program through the shell (a link opens its registered program).</summary>
        public static Func<string, IfVelveMexProcess> Start { get; set; } = fileName => StartWithStartInfo(new ProcessStartInfo(fileName) { UseShellExecute = true });
        public static Func<string, string, IfVelveMexProcess> StartWithArguments { get; set; } = (fileName, arguments) => CreateInstance(Process.Start(fileName, arguments));
        public static Func<ProcessStartInfo, IfVelveMexProcess> StartWithStartInfo { get; set; } = startInfo => CreateInstance(Process.Start(startInfo));
    }
}

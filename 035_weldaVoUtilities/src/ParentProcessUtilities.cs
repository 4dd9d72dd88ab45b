using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Who started this process, and which browsers may start it (the "AllowedBrowsers" setting,
    /// e.g. "chrome,edge"; none when unset).
    /// </summary>
    public static class ParentProcessUtilities
    {
        private const string ClientKey = @"Software\weldaVo\Work\10.0\Client";

        /// <summary>The parent process, or null when it has ended or cannot be read.</summary>
        public static Process GetParentProcess()
        {
            try
            {
                return Process.GetProcessById(GetParentId(Process.GetCurrentProcess()));
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is IOException)
            {
                return null;
            }
        }

        /// <summary>Lower-case browser names from the user setting, else the machine setting.</summary>
        public static List<string> GetAllowedBrowsers()
        {
            string value = RegistryHandler.GetStringValue(ClientKey, "AllowedBrowsers", null)
                ?? RegistryHandler.GetStringValue(Microsoft.Win32.Registry.LocalMachine, ClientKey, "AllowedBrowsers", string.Empty);
            return value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim().ToLowerInvariant()).ToList();
        }

        /// <summary>Whether the runtime broker serves a Microsoft Edge process of its session.</summary>
        public static bool IsRuntimeBrokerFromMicrosoftEdge(int brokerProcessId)
        {
            try
            {
                int session = Process.GetProcessById(brokerProcessId).SessionId;
                return new[] { "MicrosoftEdge", "MicrosoftEdgeCP", "msedge" }.SelectMany(Process.GetProcessesByName).Any(p => p.SessionId == session);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static int GetParentId(Process process)
        {
            string stat = "/proc/" + process.Id + "/stat";
            if (File.Exists(stat))
            {
                // "pid (name) state ppid ...": the name may hold spaces, so count from its end.
                string text = File.ReadAllText(stat);
                return int.Parse(text.Substring(text.LastIndexOf(')') + 2).Split(' ')[1]);
            }
            var info = new PROCESS_BASIC_INFORMATION();
            int status = NtQueryInformationProcess(process.Handle, 0, ref info, Marshal.SizeOf(info), out _);
            if (status != 0)
            {
                throw new InvalidOperationException("NtQueryInformationProcess failed: " + status);
            }
            return info.InheritedFromUniqueProcessId.ToInt32();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_BASIC_INFORMATION
        {
            public IntPtr Reserved1;
            public IntPtr PebBaseAddress;
            public IntPtr Reserved2_0;
            public IntPtr Reserved2_1;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
            ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);
    }
}

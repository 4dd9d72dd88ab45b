// Stand-in for a product's InstallShield uninstaller (setup.exe), run silently as
//   setup.exe [-removeonly ...] /s /f1"<response file>" /f2"<result log>"
// It reads the response file; where that asks for removal (a "[{GUID}-SdWelcomeMaint-0]" section
// with Result=303) it deletes the product's install folder and its Uninstall entry in HKLM
// (native or WOW6432Node), then writes the result log: [ResponseResult] ResultCode=<n>, with the
// InstallShield codes 0 (done), -1 (general error), -3 (no removal request in the response file),
// -8 (response file missing). The exit code is the result code.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Uninstaller
{
    /// <summary>
    /// Silent uninstall driven by a response file.
    /// </summary>
    public static class Program
    {
        private const string RemoveSuffix = "-SdWelcomeMaint-0]";

        public static int Main(string[] args)
        {
            var responseFile = Switch(args, "/f1");
            var resultLog = Switch(args, "/f2") ?? Path.Combine(Path.GetDirectoryName(responseFile ?? "."), "setup.log");
            var result = Uninstall(responseFile);
            File.WriteAllLines(resultLog, new[] { "[InstallShield Silent]", "Version=v7.00", "File=Log File", "[ResponseResult]", "ResultCode=" + result });
            return result;
        }

        private static string Switch(string[] args, string name)
        {
            var arg = args.FirstOrDefault(a => a.StartsWith(name, StringComparison.OrdinalIgnoreCase));
            return arg?.Substring(name.Length).Trim('"');
        }

        private static int Uninstall(string responseFile)
        {
            if (responseFile == null || !File.Exists(responseFile)) { return -8; }
            string section = null;
            string guid = null;
            foreach (var line in File.ReadAllLines(responseFile).Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) { section = line; }
                else if (section != null && section.EndsWith(RemoveSuffix, StringComparison.OrdinalIgnoreCase) && line.Replace(" ", "") == "Result=303")
                {
                    guid = section.Substring(1, section.Length - 1 - RemoveSuffix.Length);
                }
            }
            if (guid == null) { return -3; }

            foreach (var path in new[] { @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall" })
            {
                using (var uninstall = Registry.LocalMachine.OpenSubKey(path, true))
                {
                    string folder;
                    using (var product = uninstall?.OpenSubKey(guid))
                    {
                        if (product == null) { continue; }
                        folder = product.GetValue("InstallLocation") as string;
                    }
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) { Directory.Delete(folder, true); }
                    uninstall.DeleteSubKeyTree(guid);
                    Console.WriteLine("Removed " + guid);
                    return 0;
                }
            }
            return -1;
        }
    }
}

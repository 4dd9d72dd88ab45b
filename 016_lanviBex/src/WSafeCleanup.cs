/*
 * Decides whether a cleanup or uninstall should be held back because related applications are
 * running, and gathers those applications into one list. Three checks cover Office processes,
 * Acrobat processes the registry reports as integrated, and a third group whose names come from
 * mark files under the common application data folder or a fixed list. Each process that passes
 * its group's filter goes through ShouldHandleApp, which looks for a mark file beside the
 * executing assembly and reads it as JSON to tie it to the process id. The remove type given to
 * the factory decides how processes without a mark file count.
 */
using imInstallerInterface;
using jalvoTra;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace lanviBex
{
    /// <summary>
    /// For processes without a matching mark file, Uninstall, RemoveAll and KeepLatest count them
    /// as blocking, while RemoveSelectGuid and Unknown go on to the mark-file read; Uninstall also
    /// skips the third group.
    /// </summary>
    public enum ERemoveType : int { Unknown = 0, KeepLatest = 1, RemoveSelectGuid = 2, RemoveAll = 3, Uninstall = 4 };

    public class WSafeCleanup                                    //MARK: class - WSafeCleanup
    {
        /// <summary>
        /// The constructor is protected, so instances come from this factory delegate, which fixes
        /// the remove type for every later check.
        /// </summary>
        public static Func<ERemoveType, WSafeCleanup> CreateInstance { get; } = (eRemoveType) => new WSafeCleanup(eRemoveType);

        protected readonly ERemoveType _eRemoveType;
        /// <summary>
        /// Process names without extension, as passed to WProcess.GetProcessesByName; GetMarkFiles
        /// also uses the Office and Acrobat lists to keep those names out of the third group.
        /// </summary>
        private readonly string[] OfficeExes = new string[] { "winword", "excel", "powerpnt", "visio", "winproj", "outlook" };
        private readonly string[] AcrobatExes = new string[] { "acrord32", "acrobat" };
        /// <summary>
        /// Fallback names for the third group, used when GetMarkFiles finds no mark-file folder or
        /// an empty one.
        /// </summary>
        private readonly string[] OtherExes = new string[] { "iwagent", "iwagentbackground", "iwlbackground", "iwsingleton", "iwlnrl", "iwwcs" };

        protected WSafeCleanup(ERemoveType eRemoveType)
        {
            _eRemoveType = eRemoveType;
        }

        public bool ShouldNotCleanWithRunningApps(out List<IWRunningApp> appList) //MARK: ShouldNotCleanWithRunningApps
        {
            // The Office check runs first because it creates the list through its out parameter;
            // the later checks append to it by ref.
            var ret = ShouldNotCleanWithOfficeRunningApps(out appList);
            // The non-short-circuit | makes every check run, so the list holds all matching apps
            // even after an earlier check has returned true.
            ret = ShouldNotCleanWithRunningAcrobat(ref appList) | ret;
            ret = ShouldNotCleanWithRunningWork10(ref appList) | ret; //add for work10



            return ret;

        }
        private bool ShouldNotCleanWithOfficeRunningApps(out List<IWRunningApp> appList)
        {
            bool ret = false;
            appList = new List<IWRunningApp>();
            // Each name yields the processes running under it; a null or empty result is skipped
            // by the loop.
            var runningProcesses = OfficeExes.Select((m) => new { m, ps = WProcess.GetProcessesByName(m) })
                                  .Select((a) => a.ps);
            foreach (var ps in runningProcesses)
            {
                if (ps != null && ps.Any())
                {
                    foreach (var p in ps)
                    {
                        var need2Handle = ShouldHandleApp(p, out IWRunningApp app);

                        // The flag only ever turns on, so one blocking process makes the whole
                        // group blocking.
                        if (!ret && need2Handle)
                            ret = need2Handle;
                        // ShouldHandleApp sets app exactly when it returns true, so the listed
                        // apps match the blocking ones.
                        if (app != null)
                        {
                            appList.Add(app);
                            WLogger.Info($"{p.ProcessName} ({p.Id}) is running, RemoveType: {_eRemoveType}, need2Handle = {need2Handle}.");
                        }
                    }

                }

            }
            return ret;
        }

        private bool ShouldNotCleanWithRunningAcrobat(ref List<IWRunningApp> appList)
        {
            bool ret = false;
            var runningProcesses = AcrobatExes.Cast<string>().Select((m) => new { m, pname = WProcess.GetProcessesByName(m) })
                      .Select((a) => a.pname);

            foreach (var ps in runningProcesses)
            {
                if (ps != null && ps.Any())
                {
                    foreach (var p in ps)
                    {
                        // Acrobat processes not counted as integrated are neither listed nor
                        // counted.
                        if (this.AcrobatIntegrated(p))
                        {
                            var need2Handle = ShouldHandleApp(p, out IWRunningApp app);
                            ret = CheckReturnFlag(ret, need2Handle);
                            if (app != null)
                            {
                                appList.Add(app);
                                WLogger.Info($"{p.ProcessName} is running, _eRemoveType : {_eRemoveType}, need2Handle = {need2Handle}.");
                            }
                        }
                    }
                }

            }
            return ret;
        }

        /// <summary>
        /// Same as ret || need2Handle: once true it stays true.
        /// </summary>
        private static bool CheckReturnFlag(bool ret, bool need2Handle)
        {
            if (!ret && need2Handle)
                ret = need2Handle;
            return ret;
        }

        private bool AcrobatIntegrated(IWProcess p)
        {
            // Any process whose name contains acrord32 counts as integrated without a registry
            // lookup.
            if (p.ProcessName.ToLowerInvariant().Contains("acrord32"))
                return true;

            try
            {
                object intValue = null;
                // The view follows the OS bitness, so a 32-bit process on 64-bit Windows still
                // reads the native hive.
                RegistryView view = (Environment.Is64BitOperatingSystem) ? RegistryView.Registry64 : RegistryView.Registry32;

                using (var key = WRegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view).OpenSubKey(@"Software\Adobe\Adobe Acrobat\DC\Installer", false))
                {
                    intValue = key?.GetValue("SCAPackageLevel", null);
                }

                // When the native key gives no value, the Wow6432Node key is tried next.
                if (intValue == null) //64bits
                {
                    using (var key = WRegistry.LocalMachine().OpenSubKey(@"Software\Wow6432Node\Adobe\Adobe Acrobat\DC\Installer", false))
                    {
                        intValue = key?.GetValue("SCAPackageLevel", null);
                    }
                }

                var iv = 0;

                if (intValue != null)
                {
                    // A value of 1 means not integrated and any other integer means integrated;
                    // SCAPackageLevel 2 gives true, 1 gives false, and a missing or non-numeric
                    // value falls through to true.
                    if (int.TryParse(intValue.ToString(), out iv))
                    {
                        return iv != 1;
                    }

                }

                //just believe it .
                return true;

            }
            catch (Exception e)
            {
                Console.WriteLine($"AcrobatIntegrated: " + e.Message);
                WLogger.Error(e);
            }
            // Reached only after an exception, so a failed registry read counts as not integrated.
            return false;
        }

        private bool ShouldHandleApp(IWProcess p, out IWRunningApp app)
        {
            app = null;

            // CodeBase is a URI, so LocalPath turns it into a file path before the directory is
            // taken.
            var location = WorkAssembly.GetExecutingAssembly().CodeBase;
            System.Uri u = new Uri(location);
            var env = Path.GetDirectoryName(u.LocalPath);

            var markFiles = Path.Combine(env, "mark files");
            var d = WorkDirectoryInfo.CreateInstance(markFiles);
            var files = d.GetFiles();
            // With no mark files at all the process is neither blocking nor listed, whatever the
            // remove type.
            if (files == null || files.Length == 0)
                return false;
            bool found = false;
            string file = string.Empty;
            foreach (var f in files)
            {
                // Names compare case-insensitively, and the first file whose app-name prefix
                // equals the process name wins.
                var appName = GetAppNameFromFilePath(f).ToLowerInvariant();
                var pName = (p.ProcessName ?? "").ToLowerInvariant();
                if (appName == pName)
                {
                    file = f.FullName;
                    found = true;
                    break;
                }
            }


            if (!VelveMexDirectory.Exists(markFiles) || !found)
            {
                app = new WRunningApp(p.ProcessName, p.Id);//Other exe follows "1=>any" rule.

                // For these three types an unmatched process is blocking at once and the mark file
                // is not read.
                if (_eRemoveType == ERemoveType.Uninstall || _eRemoveType == ERemoveType.RemoveAll)
                    return true;
                if (_eRemoveType == ERemoveType.KeepLatest)
                    return true; //un matched app could be other version's app
            }

            try
            {
                // The text is re-encoded as UTF-16 bytes, which DataContractJsonSerializer reads
                // as JSON into SxSMakeData.
                using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(VelveMexFile.ReadAllText(file))))
                {
                    var data = new DataContractJsonSerializer(typeof(SxSMakeData)).ReadObject(stream) as SxSMakeData;
                    if (data != null)
                    {
                        // The mark file only counts when its recorded process id equals this
                        // process's id; a mark from another instance leaves app as it was.
                        if (data.ProcessId == p.Id)
                        {
                            app = new WRunningApp(p.ProcessName, data);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Read or parse failures are logged and swallowed, so the result rests on whatever
                // app already holds.
                WLogger.Error(e);
            }


            return app != null;
        }


        private static string GetAppNameFromFilePath(IfVelveMexFileInfo markFile)
        {
            if (markFile == null || string.IsNullOrEmpty(markFile.FullName))
                return string.Empty;
            var appName = Path.GetFileNameWithoutExtension(markFile.FullName);
            // The lazy group takes the text before the first dot, under a 100 ms timeout:
            // winword.abc.json becomes winword.abc, then winword, and a name with no dot stays
            // whole.
            var match = Regex.Match(appName, @"(.+?)\.", RegexOptions.None, TimeSpan.FromMilliseconds(100));
            if (match.Success)
                appName = match.Groups[match.Groups.Count - 1].ToString();
            return appName;
        }

        protected bool ShouldNotCleanWithRunningWork10(ref List<IWRunningApp> appList)
        {
            bool ret = false;
            // Uninstall skips this group entirely and reports nothing.
            if (_eRemoveType == ERemoveType.Uninstall)
                return ret;

            // Mark-file names replace the fixed list; the fallback applies only when the folder is
            // missing or holds no files.
            if (!this.GetMarkFiles(out List<string> Work10Apps))
            {
                Work10Apps.AddRange(OtherExes);
            }

            var runningProcesses = Work10Apps.Select((m) => new { m, ps = WProcess.GetProcessesByName(m) })
                                  .Select((a) => a.ps);
            foreach (var ps in runningProcesses)
            {
                if (ps != null && ps.Any())
                {
                    foreach (var p in ps)
                    {
                        var need2Handle = ShouldHandleApp(p, out IWRunningApp app);

                        if (!ret && need2Handle)
                            ret = need2Handle;
                        if (app != null)
                        {
                            appList.Add(app);
                            WLogger.Info($"{p.ProcessName} ({p.Id}) is running, RemoveType: {_eRemoveType}, need2Handle = {need2Handle}.");
                        }
                    }

                }

            }
            return ret;
        }

        private bool GetMarkFiles(out List<string> Work10Apps)
        {
            Work10Apps = new System.Collections.Generic.List<string>();

            var asDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var work10Env = Path.Combine(asDataPath, "weldaVo\\Work\\weldaVoWorkDesktopforWindows");
            var markFiles = Path.Combine(work10Env, "mark files");
            if (!VelveMexDirectory.Exists(markFiles))
                return false;
            var d = WorkDirectoryInfo.CreateInstance(markFiles);
            var files = d.GetFiles();
            if (files == null || files.Length == 0)
                return false;
            foreach (var f in files)
            {
                var appName = GetAppNameFromFilePath(f);
                var lowerName = appName.ToLowerInvariant();
                // Office and Acrobat names are dropped because their own checks cover them; the
                // test is case-insensitive, but names are added in their original case.
                if (OfficeExes.Contains(lowerName) || AcrobatExes.Contains(lowerName))
                    continue;
                Work10Apps.Add(appName);
            }
            // Returns true even when every file was filtered out, leaving the caller with no names
            // to check.
            return true;
        }
    }
}

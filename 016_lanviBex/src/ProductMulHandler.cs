/*
 * Removes a product's installed builds that are listed under the machine's Uninstall registry
 * keys, skipping any build whose install location matches a running application. It then clears a
 * work directory and, when no Acrobat process is in the running list, deletes a plugin temp
 * folder. Cleanup is the public entry point: it stores the running-app list and calls
 * RetrieveAppInfos, which resolves the product info and gathers the matching Uninstall entries
 * into _listProcReg. GetMatchingMoveTypeList then picks, by remove type, the entries to remove
 * into _app2Del. Each picked GUID goes to a GuidHandler, and the list of already-cleaned GUIDs is
 * passed from one handler to the next.
 */
using imInstallerInterface;
using jalvoTra;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace lanviBex
{
    /// <summary>
    /// handler to deal with multiple versions cleanup
    /// </summary>
    public class ProductMulHandler
    {
        /// <summary>
        /// Uninstall entries found for the product, filled by the two WRegMgr calls in
        /// RetrieveAppInfos and cleared at the start of each call.
        /// </summary>
        private Dictionary<string, IWAppInfo> _listProcReg;
        /// <summary>
        /// Entries chosen for removal, keyed by Guid; in Uninstall mode this field refers to the
        /// same dictionary object as _listProcReg.
        /// </summary>
        private Dictionary<string, IWAppInfo> _app2Del;
        /// <summary>
        /// Can be replaced by a registry lookup in RetrieveAppInfos, and that lookup may leave it
        /// null.
        /// </summary>
        private IWAppInfoBase _appInfoBase;
        private readonly ERemoveType _removeType;
        private readonly bool _silent;

        /// <summary>
        /// Set at the start of Cleanup and read by IsUsed and the Acrobat check; null means no
        /// build is treated as in use.
        /// </summary>
        private List<IWRunningApp> _runningApps;

        /// <summary>
        /// Protected so instances come from the CreateInstance delegate; a null product info throws
        /// at once.
        /// </summary>
        protected ProductMulHandler(IWAppInfoBase productInfo, ERemoveType rType, bool silent)
        {
            if (productInfo == null) { throw new ArgumentNullException("productInfo"); }

            _appInfoBase = productInfo;
            _removeType = rType;
            _listProcReg = new Dictionary<string, IWAppInfo>();
            _app2Del = new Dictionary<string, IWAppInfo>();
            _silent = silent;
        }


        /// <summary>
        /// delete binary of current product and registry keys 
        /// </summary>
        public bool Cleanup(List<IWRunningApp> appList)
        {
            try
            {
                _runningApps = appList;

                // False means nothing was picked for removal; runningApp is then non-null only if
                // some build was skipped because it is in use.
                if (RetrieveAppInfos(out IWRunningApp runningApp) == false)
                {
                    if (runningApp == null)
                    {
                        //// Clean weldaVo acrobat plugin temp if the acrobat is closed after all other builds are up to date.
                        CleanupweldaVoAcrobatPluginTemp();
                        WLogger.Info("All builds are up to date. ");

                    }
                    else
                    {
                        WLogger.Info(runningApp.Name + " is using " + runningApp.RunningLocation + ". ");
                    }

                    CleanUpWorkDirectory();

                    // True only when nothing was skipped for being in use, e.g. no builds to
                    // delete and no running match gives true, but a skipped in-use build gives
                    // false.
                    return runningApp == null;
                }

                var guidList = new List<string>();
                // Each handler receives the GUID list of the last successful handler, so later
                // handlers can see what was already cleaned; the first failure returns false and
                // skips the temp and work-directory cleanup below.
                foreach (var guid in _app2Del.Select(x => x.Key))
                {
                    var gh = GuidHandler.CreateInstance(guid, _removeType, _silent);
                    if (gh.Cleanup(guidList, appList)) { guidList = gh.CleanedGuids; }
                    else { WLogger.Error("Unable to remove the product " + guid); return false; }
                }

                //// Clean weldaVo acrobat plugin temp if the acrobat is closed after all other builds are cleaned up.
                CleanupweldaVoAcrobatPluginTemp();
                // Runs after all removals so that its folder deletions come last.
                CleanUpWorkDirectory();


                // Even when every picked build was removed, a build skipped as in use makes the
                // overall result false.
                if (runningApp != null)
                {
                    WLogger.Info(runningApp.Name + " is using " + runningApp.RunningLocation + ". ");
                    return false;
                }

                WLogger.Info("All previous installed products have been removed successfully. ");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and written to the console, and the method falls through
                // to return false.
                WLogger.Error(ex);
                Console.WriteLine(ex.Message);
            }

            return false;
        }

        #region Private Functions

        /// <summary>
        /// Cleanup of Installation director when weldaVoStayExec is running from the same path
        /// </summary>
        private void CleanUpWorkDirectory()
        {
            // Terminates processes named after the install folder's executables, then deletes
            // every subfolder of the install folder's parent; each early exit logs completion, and
            // exceptions are logged and swallowed.
            try
            {
                WLogger.Info("Going to clean up work directory");

                // Without product info or an existing install folder there is nothing to locate a
                // work directory from.
                if (_appInfoBase == null || string.IsNullOrEmpty(_appInfoBase.InstallLocation) ||
                    !Directory.Exists(_appInfoBase.InstallLocation))
                {
                    WLogger.Info("AppInfoBase or InstallLocation are not available");
                    WLogger.Info("Work directory clean up completed.");
                    return;
                }

                // The parent of this folder is treated as the work directory: for an install
                // location X\latest the parent is X, and every folder under X, latest included, is
                // deleted below.
                var installationDirectoryInfo = new DirectoryInfo(_appInfoBase.InstallLocation);

                //// if directory is not the children of work directory don't do anything
                if (installationDirectoryInfo.Parent == null ||
                    !_appInfoBase.InstallLocation.Contains(installationDirectoryInfo.Parent.FullName))
                {
                    WLogger.Info("Directory " + installationDirectoryInfo.Parent?.FullName + " is an invalid parent directory of " + _appInfoBase.InstallLocation);
                    WLogger.Info("Work directory clean up completed.");
                    return;
                }

                //// if the work directory doesn't have any directories don't do anything
                if (installationDirectoryInfo.Parent.GetDirectories().Length == 0)
                {
                    WLogger.Info("Directory " + installationDirectoryInfo.Parent.FullName + " is empty");
                    WLogger.Info("Work directory clean up completed.");
                    return;
                }

                //// get the list of invalid running executables having valid work directory like
                //// c:\weldaVo\Work10\latest\*.exe
                var exes = GetWorkDirectoryExecutables(installationDirectoryInfo);
                // Processes are terminated before deletion so their folders are not held open
                // during Directory.Delete.
                foreach (var exe in exes)
                {
                    TerminateRunningExe(exe);
                }

                //// Delete child folders in work directory - for example Work10\old, latest folder..
                foreach (var directory in installationDirectoryInfo.Parent.GetDirectories())
                {
                    WLogger.Info("Deleting directory " + directory.FullName);
                    // A folder can vanish between enumeration and this check, for example when
                    // deleted by a terminated process.
                    if (!directory.Exists)
                    {
                        WLogger.Info("Directory " + directory.FullName + " doesnt exist");
                        continue;
                    }

                    // Errors are caught inside DeleteInWorkDirectory, so one failing folder does
                    // not stop the rest of the loop.
                    DeleteInWorkDirectory(directory);
                }

            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
            }
        }

        /// <summary>
        ///  delete the directory and files recursively
        /// </summary>
        private static void DeleteInWorkDirectory(DirectoryInfo installDirectoryInfo)
        {
            // Any exception is logged and not rethrown, leaving the caller's loop running.
            try
            {
                //if GUID is directory info is existed
                if (!installDirectoryInfo.Exists) { return; }

                //// must add some permissions to be able to delete!
                var permission = new System.Security.Permissions.FileIOPermission(
                        System.Security.Permissions.PermissionState.Unrestricted);
                permission.AddPathList(System.Security.Permissions.FileIOPermissionAccess.AllAccess,
                                       installDirectoryInfo.FullName);
                permission.AllFiles = System.Security.Permissions.FileIOPermissionAccess.AllAccess;

                // The recursive flag removes all files and subfolders along with the folder
                // itself.
                Directory.Delete(installDirectoryInfo.FullName, true);
                WLogger.Info("Succesfully deleted directory " + installDirectoryInfo.FullName);
            }
            catch (Exception ex)
            {
                WLogger.Error(ex);
            }
        }


        /// <summary>
        /// get the executable names which are in work directory
        /// </summary>
        private static List<string> GetWorkDirectoryExecutables(DirectoryInfo installationDirectoryInfo)
        {
            // Returns an empty list when the folder is null or missing; otherwise the first entry
            // is always weldaVoStayExec, followed by the folder's executable names.
            var exeList = new List<string>();
            WLogger.Info("Getting executable(s) in work directory");
            if (installationDirectoryInfo == null || !installationDirectoryInfo.Exists)
            {
                return exeList;
            }

            //// add this as a precaution
            exeList.Add("weldaVoStayExec");

            // This pattern only searches the top level of the install folder, not its subfolders.
            foreach (var fileInfo in installationDirectoryInfo.GetFiles("*.exe"))
            {
                if (!fileInfo.Exists) { continue; }
                // The extension is dropped because Process.GetProcessesByName matches names
                // without .exe.
                var exeFileName = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                exeList.Add(exeFileName);
            }


            return exeList;
        }

        /// <summary>
        /// Terminate the running process given the process name
        /// </summary>
        private static void TerminateRunningExe(string exeName)
        {
            try
            {
                WLogger.Info("Terminating process " + exeName);
                //// force kill the process (which can't be terminated by uninstaller)
                var processes = System.Diagnostics.Process.GetProcessesByName(exeName);
                // Only an exactly single match is killed; with zero or two or more processes of
                // that name nothing is terminated and "not found" is logged.
                if (processes.Length != 1)
                {
                    WLogger.Info("Process not found/not running");
                    return;
                }

                var proc = WProcess.CreateInstance(processes[0]);

                // The wait runs before returning, so the caller deletes folders only after waiting
                // for the process to exit.
                proc.Kill();
                proc.WaitForExit();
                WLogger.Info("Process has been terminated");
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed so the remaining names are still processed.
                WLogger.Error(ex);
            }
        }

        /// <summary>
        /// Deletes the plugin temp folders when the running list is null or empty, or holds no app
        /// that AcrobatHandler.IsAcrobatProcess recognises by name.
        /// </summary>
        private void CleanupweldaVoAcrobatPluginTemp()
        {
            // If acrobat is not running, it will clean up the weldaVo plugin temp folder.
            if (_runningApps?.Any() != true || _runningApps.FirstOrDefault(app => AcrobatHandler.IsAcrobatProcess(app.Name)) == null)
            {
                string[] tempFolders = AcrobatHandler.GetweldaVoPluginTempPaths();
                // A null or empty path array means nothing is deleted.
                if (tempFolders?.Any() == true)
                {
                    foreach (string folder in tempFolders)
                    {
                        WUtility.DeleteFolderAndFiles(folder);
                    }
                }
            }
        }

        /// <summary>
        /// find product info application base on registration key
        /// </summary>
        private bool RetrieveAppInfos(out IWRunningApp runningApp)
        {
            // Both collections are reset so that each call starts from empty results.
            runningApp = null;
            _listProcReg.Clear();
            _app2Del.Clear();

            // When only a GUID is known (no install location and no display name), the product
            // info is replaced by a registry lookup by that GUID, and the lookup result may be
            // null.
            if (!string.IsNullOrEmpty(_appInfoBase.Guid) &&
                string.IsNullOrEmpty(_appInfoBase.InstallLocation) &&
                string.IsNullOrEmpty(_appInfoBase.DisplayName))
            {
                _appInfoBase = WRegMgr.GetProcInfoByGuid(_appInfoBase.Guid);
            }

            WLogger.Info("RetrieveAppInfos :guid: " + _appInfoBase?.Guid + ": " + _appInfoBase?.InstallLocation + ", name: " + _appInfoBase?.DisplayName);

            // A null product gives false with runningApp null, which Cleanup reports as "up to
            // date" and returns true.
            if (_appInfoBase == null) { return false; }


            // The native Uninstall key and the WOW6432Node key are both searched by install
            // location and display name, and their results go into the same dictionary.
            WRegMgr.GetRegBaseKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall",
                                  _appInfoBase.InstallLocation,
                                  _appInfoBase.DisplayName,
                                  Microsoft.Win32.RegistryHive.LocalMachine,
                                  ref _listProcReg);

            WRegMgr.GetRegWoW6432ProcInfo("SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall",
                                          _appInfoBase.InstallLocation,
                                          _appInfoBase.DisplayName,
                                          ref _listProcReg);
            return GetMatchingMoveTypeList(out runningApp);
        }

        /// <summary>
        /// based on remove type, initialize list of apps to delete
        /// </summary>
        private bool GetMatchingMoveTypeList(out IWRunningApp runningApp)
        {
            runningApp = null;
            // Uninstall mode takes every found entry, including bundles and the current product,
            // without checking for running apps.
            if (_removeType == ERemoveType.Uninstall)
            {
                _app2Del = _listProcReg;
                return _app2Del.Count > 0;
            }

            // The current product returned here is left out of the loop; it is added later only in
            // RemoveAll mode.
            var selAppInfo = WRegMgr.GetCurrentProduct(_listProcReg);
            foreach (var info in _listProcReg.Select(info => info.Value))
            {
                // Bundle entries are never picked in these modes.
                if (info.IsSxSBundle || info.IsBundle) { continue; }

                if (selAppInfo != null && info.Guid == selAppInfo.Guid) { continue; }

                var result = IsUsed(info);
                // Dictionary.Add throws on a repeated Guid; Cleanup catches the exception and
                // returns false.
                if (result == null) { _app2Del.Add(info.Guid, info); }
                else
                {
                    // Only the first in-use app is kept, so Cleanup reports just one blocking
                    // application.
                    if (runningApp == null)
                    {
                        runningApp = result;
                    }
                }

            }

            // In KeepLatest and RemoveSelectGuid modes the current product is kept; RemoveAll
            // removes it too when it is not in use.
            if (_removeType == ERemoveType.RemoveAll && selAppInfo != null)
            {
                var result = IsUsed(selAppInfo);
                if (result == null)
                {
                    _app2Del.Add(selAppInfo.Guid, selAppInfo);
                }
                else
                {
                    if (runningApp == null)
                    {
                        runningApp = result;
                    }
                }
            }

            // True if anything is to be deleted, even when other entries were skipped; skipped
            // entries are reported separately through runningApp.
            return _app2Del.Count > 0;
        }

        /// <summary>
        /// if appinfo is on the running set - true or vice versa - false
        /// </summary>
        private IWRunningApp IsUsed(IWAppInfo appInfo)
        {
            // A null list means no build is treated as in use.
            if (_runningApps == null)
            {
                return null;
            }

            for (var i = 0; i < _runningApps.Count; i++)
            {
                var runningApp = _runningApps[i];
                // An entry without an install location never matches any running app.
                if (string.IsNullOrEmpty(appInfo.InstallLocation)) { continue; }

                // An empty running location matches any entry whose location lacks
                // "weldavo\work10" (checked case-insensitively): C:\Apps\Foo matches, while
                // C:\Apps\weldaVo\Work10\latest does not.
                if (string.IsNullOrEmpty(runningApp.RunningLocation))
                {
                    //// When there is install location, the process location will be empty if the process is a 32bit process on a x64 system.
                    if (!appInfo.InstallLocation.ToLowerInvariant().Contains(@"weldavo\work10"))
                    {
                        return runningApp;
                    }
                }
                else if (string.Compare(appInfo.InstallLocation, runningApp.RunningLocation, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Otherwise the paths must be equal ignoring case, so a trailing separator on
                    // only one of them means no match.
                    return runningApp;
                }
            }

            // Returns the first matching running app in list order, or null.
            return null;
        }
        #endregion

        #region properties

        /// <summary>
        ///  test wrapper
        /// </summary>
        public new static Func<IWAppInfoBase, ERemoveType, bool, ProductMulHandler> CreateInstance { get; }
           = (productInfo, rt, s) => new ProductMulHandler(productInfo, rt, s);

        #endregion
    }
}

using imInstallerInterface;
using jalvoTra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanviBex
{
    /// <summary>
    /// Removes one product by GUID: its install folder, its Uninstall entry and its dependency key
    /// (through WCleanReg). A build a running app uses is kept, except when uninstalling.
    /// </summary>
    public class GuidHandler
    {
        private readonly string _guid;
        private readonly ERemoveType _removeType;
        private readonly bool _silent;

        protected GuidHandler(string guid, ERemoveType removeType, bool silent)
        {
            if (string.IsNullOrEmpty(guid)) { throw new ArgumentNullException("guid"); }

            _guid = guid;
            _removeType = removeType;
            _silent = silent;
            CleanedGuids = new List<string>();
        }

        /// <summary>
        /// The GUIDs removed so far: those handed in, and this one once it is removed.
        /// </summary>
        public List<string> CleanedGuids { get; private set; }

        public bool Cleanup(List<string> cleanedGuids, List<IWRunningApp> runningApps)
        {
            CleanedGuids = new List<string>(cleanedGuids ?? new List<string>());
            if (CleanedGuids.Contains(_guid, StringComparer.OrdinalIgnoreCase)) { return true; }

            var appInfo = WRegMgr.GetProcInfoByGuid(_guid);
            if (appInfo == null)
            {
                WLogger.Error("The product " + _guid + " is not installed.");
                return false;
            }

            var runningApp = runningApps?.FirstOrDefault(app => !string.IsNullOrEmpty(appInfo.InstallLocation) &&
                string.Equals(app.RunningLocation, appInfo.InstallLocation, StringComparison.OrdinalIgnoreCase));
            if (_removeType != ERemoveType.Uninstall && runningApp != null)
            {
                WLogger.Info(runningApp.Name + " is using " + appInfo.InstallLocation + ", " + _guid + " is kept.");
                return false;
            }

            if (!string.IsNullOrEmpty(appInfo.InstallLocation)) { WUtility.DeleteFolderAndFiles(appInfo.InstallLocation); }

            var cleanReg = WCleanReg.CreateInstance(_guid, _silent);
            cleanReg.DeleteDependentsRegkey();
            if (!cleanReg.DeleteUninstallRegkey()) { return false; }

            CleanedGuids.Add(_guid);
            return true;
        }

        public static Func<string, ERemoveType, bool, GuidHandler> CreateInstance { get; }
            = (guid, removeType, silent) => new GuidHandler(guid, removeType, silent);
    }
}

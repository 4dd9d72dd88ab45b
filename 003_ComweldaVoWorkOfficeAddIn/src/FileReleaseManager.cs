using System;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Gives a closed document back to the server: the close command ("OnCloseDocument") checks
    /// in the changes of the local copy and releases the check-out; a document the server can't
    /// take now is kept for the offline sync.
    /// </summary>
    public class FileReleaseManager
    {
        private readonly CommandsManager _cmdMgr;

        public FileReleaseManager(CommandsManager cmdMgr)
        {
            _cmdMgr = cmdMgr;
        }

        /// <summary>
        /// Checks in and releases the closed file. A file still in use (unless that is to be
        /// ignored) is monitored until it is free. True when the close was dealt with.
        /// </summary>
        public bool ReleaseExistingFile(IWAddinFile wFile, string fileName, ref bool Cancel, ref IWCommandExecuteStatus ExecStatus, bool ignoreInUsedFile)
        {
            if (wFile == null || string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            if (!ignoreInUsedFile && FileUtil.IsInUse(fileName))
            {
                _cmdMgr.MonitorFiles2Close(wFile);
                ExecStatus = IWCommandExecuteStatus.NotChanged;
                return false;
            }

            IWAddinBaseInterface3 command = _cmdMgr.GetCommandByID("OnCloseDocument", false);
            if (command == null)
            {
                return false;
            }

            _cmdMgr.SetBaseInterface(ref command);
            CommandsManager.ResetCloseFileProperties(ref command);
            if (command is IWAddinCloseFile closeFile)
            {
                closeFile.ActiveFile = wFile;
                closeFile.FileName = fileName;
            }

            command.Execute();
            ExecStatus = command.CommandExecuteStatus;
            Cancel = ExecStatus == IWCommandExecuteStatus.Cancelled;
            _cmdMgr.UpdateGlobalCache(command);
            Log.Debug($"released {fileName}: {ExecStatus}");
            return ExecStatus == IWCommandExecuteStatus.Completed || ExecStatus == IWCommandExecuteStatus.NotChanged;
        }

        /// <summary>Releases the check-out of the file's document without checking anything in.</summary>
        public bool UnlockFile(IWAddinFile addinFile)
        {
            IWDocument wDoc = addinFile?.WDocument;
            if (wDoc?.Server == null || !wDoc.IsCheckedOut)
            {
                return false;
            }

            bool unlocked = wDoc.Server.RestAgency.DocumentAgent.UnlockDocument(wDoc);
            if (unlocked && !string.IsNullOrEmpty(addinFile.FullName))
            {
                wDoc.IsCheckedOut = false;
                WDocProfileManager.WriteDocumentProfile(wDoc, addinFile.FullName);
            }
            return unlocked;
        }

        /// <summary>
        /// The host exited before the file could be given back: its record is written so the
        /// offline sync finds the changes at the next start.
        /// </summary>
        public void HandleFilePostAppExit(IWAddinFile addinFile)
        {
            IWDocument wDoc = addinFile?.WDocument;
            if (wDoc != null && !string.IsNullOrEmpty(addinFile.FullName))
            {
                WDocProfileManager.WriteDocumentProfile(wDoc, addinFile.FullName);
                Log.Info($"{addinFile.FullName} is left for the offline sync");
            }
        }
    }
}

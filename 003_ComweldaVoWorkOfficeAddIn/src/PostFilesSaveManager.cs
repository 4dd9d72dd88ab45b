/*
 * Tracks local copies left behind after a document is saved as into weldaVo Work, and deletes them
 * once they are no longer needed. PostFilesSaveManager subscribes to three FileSaveManager events:
 * after a local save-as it caches the original file with its last write time and tries to release
 * the online copy, before a close it offers to delete an unchanged portable copy, and on deletion
 * it drops the cache entry. Both dictionaries and the pending-delete list are keyed by the
 * upper-cased full path, so every lookup must upper-case first. Files still in use are queued and
 * retried on a timer tick while they remain cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwAddinObjects;
using IwCmds = Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using weldaVo.Work.Integration.Objects;
using weldaVo.iwObjects;
using MsgBtns = System.Windows.Forms.MessageBoxButtons;
using MsgIcons = System.Windows.Forms.MessageBoxIcon;
using System.Windows.Forms;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Data raised after a local save-as: the file as it was before the save, the resulting Work
    /// document, any fixed-format export parameters and the hosting application.
    /// </summary>
    public class PostFileSaveEventArgs : EventArgs
    {
        //the file instance before it has being saved successfully into weldaVo Work.
        public IWAddinFile PreSaveFile { get; set; }

        //the weldaVo Work entity after it has being saved successfully into weldaVo Work
        public IWDocument VirtualDocument { get; set; }

        //the export fixed parameters if saved as it.
        public IExportAsFixedFormatParams FixedFormatParams { get; set; }

        //office application.
        public IWOfficeApplication OfficeApplication { get; set; }

        public bool Cancel { get; set; }
    }
    /// <summary>
    /// Handlers can set SkipSaveOnClose to tell the closing code not to save the file.
    /// </summary>
    public class FileBeforeCloseEventArgs : System.EventArgs
    {
        //the addin file instance
        public IWAddinFile AddinFile { get; set; }

        //IWOfficeApplication
        public IWOfficeApplication OfficeApplication { get; set; }

        //indicate whether we need to skip save on close it necessary
        public bool SkipSaveOnClose { get; set; }
    }

    public class FileDeletedEventArgs: System.EventArgs
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// Owns the timer and all three caches; Dispose must run to detach from FileSaveManager events.
    /// </summary>
    public class PostFilesSaveManager : IDisposable
    {
        //key: file path (-originalfilePath), value: IWAddinFile pre saved
        private Dictionary<string, IWAddinFile> _aPostSavedFile;

        //key: file path(-originalfilePath), value: file modified date
        private Dictionary<string, DateTime> _aModifiedDate;

        /// <summary>
        /// Drives retries of deletions that failed because the file was in use.
        /// </summary>
        private VelveMexScheduler _monitorFileDelTimer;

        /// <summary>
        /// Upper-cased full paths; an entry leaves only when DeleteLocalFile succeeds for it.
        /// </summary>
        private List<string> _a2DelFile;  // files waiting for deleting

        /// <summary>
        /// Leaves every field null and subscribes to nothing, so only derived types that set things
        /// up themselves can use it.
        /// </summary>
        protected PostFilesSaveManager()
        {
        }

        /// <summary>
        /// The timer is wired but not started; only DeleteLocalFile starts it.
        /// </summary>
        public PostFilesSaveManager(FileSaveManager saveMgr)
        {
            _monitorFileDelTimer = new WScheduler {Interval = 500};
            _monitorFileDelTimer.Tick += OnDelFile;

            FileSaveManager = saveMgr;
            FileSaveManager.DocumentAfterLocalSaveAs += FileSaveManager_DocumentAfterLocalSaveAsFile;
            FileSaveManager.DocumentBeforeClose += FileSaveManager_DocumentBeforeClose;
            FileSaveManager.DocumentDeleted += FileSaveManager_DocumentDeleted;

            _aPostSavedFile = new Dictionary<string, IWAddinFile>();
            _aModifiedDate = new Dictionary<string, DateTime>();
            _a2DelFile = new List<string>();
        }

        /// <summary>
        /// Drops the cached entry for a deleted file so no later close or timer tick acts on it.
        /// </summary>
        private void FileSaveManager_DocumentDeleted(object sender, FileDeletedEventArgs args)
        {
            if (args == null) return;

            RemoveFromCachedList(args.FileName);
        }

        /// <summary>
        /// Only files cached after a save-as whose Work document is portable are considered here.
        /// </summary>
        private void FileSaveManager_DocumentBeforeClose(object sender, FileBeforeCloseEventArgs args)
        {
            if (args == null) return;

            IWAddinFile preSaveFile = args.AddinFile;
            if (preSaveFile != null &&
                IsFileinPostSavedList(preSaveFile.FullName) &&
                IwCmds.WPortableManager.IsPortableDocument(preSaveFile.WDocument))
            {
                DateTime dtLastModifiedAfterSaved;
                // The copy counts as unchanged only when its current last write time matches the
                // time recorded after the save-as.
                if (_aModifiedDate.TryGetValue(preSaveFile.FullName.ToUpperInvariant(), out dtLastModifiedAfterSaved) &&
                    MiscUtility.IsSameTime(new FileInfo(preSaveFile.FullName).LastWriteTimeUtc, dtLastModifiedAfterSaved) == 0)
                {
                    //1. Upload it from offline once it's saved successfully on offline machine
                    //2. mark it as virtual once it is upload 
                    args.SkipSaveOnClose = true;

                    // Defaults to No, so pressing Enter deletes the local copy.
                    if (iwMessageBox.Show(string.Format(LocalizableResources.PROMPT_KEEP_OFFLINE_FILE, preSaveFile.Name),
                        LocalizableResources._WELDAVO_NORMAL, MsgBtns.YesNo, MsgIcons.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                    {
                        // On success DeleteLocalFile also clears the cache entry; an in-use file
                        // stays cached and queued for the timer.
                        DeleteLocalFile(preSaveFile);
                        return;
                    }
                }

                // Reached when the user keeps the copy or the file changed since the save-as, so
                // the file is simply forgotten.
                RemoveAddinFromCachedList(preSaveFile);
            }
        }

        public FileSaveManager FileSaveManager { get; set; }

        #region Private functions

        /// <summary>
        /// Caching runs before the release attempt so the original path is recorded even when the
        /// release fails.
        /// </summary>
        private void FileSaveManager_DocumentAfterLocalSaveAsFile(object sender, PostFileSaveEventArgs args)
        {
            if (args == null) return;
            IWAddinFile preSaveFile = args.PreSaveFile;

            if (preSaveFile == null)
                return;

            Add2PostSavedCollection(args);

            bool bLastFileNeedBeDeleted = false;
            // When the name equals the full name the file was never saved to disk; if the
            // application no longer has it open, the entry just added is removed again.
            if (String.CompareOrdinal(preSaveFile.FullName, preSaveFile.Name) == 0 && //the original file to be closed is new
                args.OfficeApplication != null &&
                !args.OfficeApplication.IsFileOpened(preSaveFile.FullName))
            {
                RemoveAddinFromCachedList(preSaveFile);
                return;
            }

            //Release the online file.
            bool bRes = ReleaseOnlineFile(args, ref bLastFileNeedBeDeleted);
            // ReleaseOnlineFile reports through bLastFileNeedBeDeleted; the entry is dropped only
            // when the release succeeded and that flag stayed false.
            if (bRes && !bLastFileNeedBeDeleted) // Need to remove it only when virtual file has saved into weldaVo successfully
            {
                //Since there is no callback for "OnActiveDocumentDeteched", we need to remove the item from
                //list immediately, if not, and then when the PreSave file needs be removed from the collection,
                //the saved file with the same path will be removed and will be no chance to be clean up from
                //list afterwards. 
                //We will monitor whether the virtual document.BeforeSave is called, IF YES, then we used the
                //list to delete disc file.
                RemoveAddinFromCachedList(preSaveFile);
            }
        }

        /// <summary>
        /// Refreshes wCurrentFile from the active document and its link info before copying it, so
        /// the caller's reference is updated as well.
        /// </summary>
        public IWAddinFile CloneTobeSavedFile(ref IWAddinFile wCurrentFile)
        {
            FileSaveManager.GetActiveDocument4WAddinFile(ref wCurrentFile, true);
            FileSaveManager.UpdateLinkStreamInfo(wCurrentFile);

           return WAddinFile.CreateInstance(wCurrentFile);
        }

        /// <summary>
        /// Case-insensitive by upper-casing; null or empty names are never in the list.
        /// </summary>
        private bool IsFileinPostSavedList(string strFileName)
        {
            string lcFilePath = strFileName?.ToUpperInvariant();
            if (string.IsNullOrEmpty(lcFilePath))
                return false;

            if (_aPostSavedFile.ContainsKey(lcFilePath))
                return true;

            return false;
        }

        private void RemoveAddinFromCachedList(IWAddinFile wAddinFile)
        {
            if (wAddinFile != null && !string.IsNullOrEmpty(wAddinFile.FullName))
                RemoveFromCachedList(wAddinFile.FullName);
        }

        /// <summary>
        /// Returns false unless the file is an online, writable document with a Work document whose
        /// ID differs from the saved one, or the saved one has a virtual ID different from its own
        /// ID.
        /// </summary>
        protected bool ReleaseOnlineFile(PostFileSaveEventArgs args, ref bool Cancel)
        {
            IWAddinFile preSaveFile = args.PreSaveFile;
            IWDocument doc = args.VirtualDocument;
            IExportAsFixedFormatParams pFixedFormat = args.FixedFormatParams;
            // An unknown type is resolved once and stored on the file before the Online check.
            if (preSaveFile.FileType == EnumFileType.Unknown)
                preSaveFile.FileType = OfficeFileInspector.GetFileType(args.OfficeApplication, preSaveFile.Object, preSaveFile.FullName);
            if (preSaveFile.FileType != EnumFileType.Online)
                return false;

            if (preSaveFile.ReadOnly)
                return false;

            // For a fixed-format export the source must be a non-virtual Work document with the
            // same document number as the export target.
            if (pFixedFormat != null)
            {
                if (preSaveFile.WDocument == null || preSaveFile.WDocument.IsOfflineVirtual || doc.DocNum != preSaveFile.WDocument.DocNum)
                    return false;
            }

            if (preSaveFile.WDocument == null)
                return false;

            if (String.Compare(preSaveFile.WDocument.ID, doc.ID, StringComparison.OrdinalIgnoreCase) != 0 ||
                (!String.IsNullOrEmpty(doc.VirtualID) && String.Compare(doc.VirtualID, doc.ID, StringComparison.OrdinalIgnoreCase) != 0))
            {
                // Required attributes still empty on the source are filled from the saved document
                // before the sync or close.
                if (preSaveFile.WDocument.MissedRequiredFields)
                {
                    foreach (WSProfileAttributeID attId in preSaveFile.WDocument.RequiredFields)
                    {
                        if (preSaveFile.WDocument.GetAttributeValueByID(attId) == null)
                            preSaveFile.WDocument.SetAttributeByID(attId, doc.GetAttributeValueByID(attId));
                    }
                }

                if (pFixedFormat != null)
                    return FileSaveManager.SyncToweldaVo(preSaveFile);

                // Cancel is passed through by reference, letting HandleFileClose report back to
                // the caller.
                bool bRes = FileSaveManager.HandleFileClose(preSaveFile, ref Cancel);
                return bRes;
            }

            // Same ID with no differing virtual ID means nothing needs releasing.
            return false;
        }

        /// <summary>
        /// Returns true when the file is gone, whether deleted here or already missing; an in-use
        /// file returns false and is queued for retry.
        /// </summary>
        public bool DeleteLocalFile(IWAddinFile wCurrentFile)
        {
            // Stopped first so a tick cannot run while this call changes the queue; it restarts
            // below if work remains.
            _monitorFileDelTimer.Stop();
            bool bFlag = false;

            if (wCurrentFile != null && IsFileinPostSavedList(wCurrentFile.FullName))
            {
                // A FileExists result other than 1 is taken as already deleted.
                if (FileUtil.FileExists(wCurrentFile.FullName) != 1)
                    bFlag = true;

                if (FileUtil.IsInUse(wCurrentFile.FullName))
                {
                    //we need delete it later
                    var strFilePath = wCurrentFile.FullName.ToUpperInvariant();
                    if (!_a2DelFile.Contains(strFilePath))
                        _a2DelFile.Add(strFilePath);
                }
                else
                {
                    bFlag = FileUtil.DeleteFile(wCurrentFile.FullName);
                    Log.Debug(wCurrentFile.FullName + " has been deleted.");
                }

                // On success the path leaves both the retry queue and the caches, ending retries
                // for it.
                if (bFlag)
                {
                    var strFilePath = wCurrentFile.FullName.ToUpperInvariant();
                    _a2DelFile.Remove(strFilePath);
                    RemoveAddinFromCachedList(wCurrentFile);
                }
            }

            // For example, one locked file left queued restarts the timer, whose tick calls back
            // into this method.
            if (_a2DelFile.Count > 0)
                _monitorFileDelTimer.Start();

            return bFlag;
        }

        //Add entry after PostSave event
        private void Add2PostSavedCollection(PostFileSaveEventArgs args)
        {
            // Needs both the pre-save file and the resulting Work document; otherwise nothing is
            // cached.
            IWAddinFile preSaveFile = args.PreSaveFile;
            IWDocument doc = args.VirtualDocument;
            if (preSaveFile == null || doc == null)
                return;
            Log.TraceEnter();

            string lcLocalPath = string.Empty;
            // The Work document's file path is preferred over the local full name for the comparison.
            if (!string.IsNullOrEmpty(preSaveFile.WDocument?.FilePath))
                lcLocalPath = preSaveFile.WDocument.FilePath.ToUpperInvariant();
            else if (!String.IsNullOrEmpty(preSaveFile.FullName))
                lcLocalPath = preSaveFile.FullName.ToUpperInvariant();

            if (String.IsNullOrEmpty(lcLocalPath))
            {
                Log.TraceExit("Current file's path is null");
                return;
            }

            if (String.IsNullOrEmpty(doc.FilePath))
            {
                Log.TraceExit("Virtual path is null.");
                return;
            }

            // Compares the preferred local path with the saved document's path ignoring case, so a
            // save-as onto the same file is never cached.
            if (String.Compare(lcLocalPath, doc.FilePath, StringComparison.OrdinalIgnoreCase) == 0) //when saving-as the file as itself, don't cache it.
            {
                Log.TraceExit("Will not cached the file when saving to itself.");
                return;
            }

            // Clearing any earlier entry first keeps the two Add calls below from throwing on a
            // duplicate key.
            RemoveAddinFromCachedList(preSaveFile);

            // Only an existing, still-open file is cached, because its last write time is needed
            // for the close check.
            if (args.OfficeApplication != null &&
                args.OfficeApplication.IsFileOpened(preSaveFile.FullName) &&
                FileUtil.FileExists(preSaveFile.FullName) == 1) //since we need to add it to the @aModifiedDate
            {
                var fileInfo = new FileInfo(preSaveFile.FullName);
                var lcFullPath = preSaveFile.FullName.ToUpperInvariant();
                //inner collection will communicate the last save time after the file saved successfully on disc.
                _aModifiedDate.Add(lcFullPath, fileInfo.LastWriteTimeUtc);
                // The same upper-cased full path keys both dictionaries, so they are always added
                // and removed together.
                _aPostSavedFile.Add(lcFullPath, preSaveFile);
            }

            Log.TraceExit();
        }


        /// <param name="strFileName">full file path</param>
        private void RemoveFromCachedList(string strFileName)
        {
            // Safe on names that are not cached; a null or empty name does nothing.
            string lcFileName = strFileName?.ToUpperInvariant();
            if (string.IsNullOrEmpty(lcFileName))
                return;

            if (_aPostSavedFile.ContainsKey(lcFileName))
                _aPostSavedFile.Remove(lcFileName);

            if (_aModifiedDate.ContainsKey(lcFileName))
                _aModifiedDate.Remove(lcFileName);
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////
        // File Deletion Timer Event Code
        //////////////////////////////////////////////////////////////////////////
        private void OnDelFile(object sender, EventArgs e)
        {
            // Handles one queued path per tick; DeleteLocalFile restarts the timer if more remain.
            _monitorFileDelTimer.Stop();

            if (_a2DelFile.Count == 0)
                return;

            // Only the first queued path is tried, and only while it is still cached after a
            // save-as.
            var strFilePath = _a2DelFile[0];
            if (_aPostSavedFile.ContainsKey(strFilePath))
                DeleteLocalFile(_aPostSavedFile[strFilePath]);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Every step sits inside one try, so any error stops the remaining cleanup
                // silently.
                try
                {
                    _monitorFileDelTimer.Tick -= OnDelFile;
                    ((IDisposable)_monitorFileDelTimer).Dispose();
                    _monitorFileDelTimer = null;

                    //un-subscribe each event
                    FileSaveManager.DocumentAfterLocalSaveAs -= FileSaveManager_DocumentAfterLocalSaveAsFile;
                    FileSaveManager.DocumentBeforeClose -= FileSaveManager_DocumentBeforeClose;
                    FileSaveManager.DocumentDeleted -= FileSaveManager_DocumentDeleted;

                    _aPostSavedFile.Clear();
                    _aPostSavedFile = null;
                    _aModifiedDate.Clear();
                    _aModifiedDate= null;
                    _a2DelFile.Clear();
                    _a2DelFile = null;
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}

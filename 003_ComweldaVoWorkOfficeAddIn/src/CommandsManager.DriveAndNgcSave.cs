/*
 * Handles Office add-in work for documents that live in a drive or are opened in the NGC mode.
 * DetectConflictWithDrive runs a conflict-detection command and then carries out each resolution
 * it asks for: closing the source, closing and reopening, closing another file, opening a file, or
 * downloading one. The drive save and close hooks record classic OLE links in
 * _aClassicLinkDriveFileNeeded2HandleAfterClose, keyed by lower-cased path, and
 * HandleRestoreClassicLinkInDriveFile writes them back into the profile. StartHandleNgcSave and
 * EndHandleNgcSave close the document, poll the server until its check-out clears, then reopen it;
 * the end path polls on a worker thread and posts the reopen back through _syncContext. Dispose
 * tears down timers and managers, and OptionsCache keeps server options for five seconds.
 */
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.XPath;
using Com.weldaVo.iwAddinExtension;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using iwForms;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.iwCommands;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Common.Properties;
using Core = weldaVo.IWInterfaces;
using CommonRes = weldaVo.Common.Properties.LocalizableResources;
using Utils = weldaVo.iwCommands.Utilities;
using static weldaVo.Utilities.Log;


namespace Com.weldaVo.WorkOfficeAddIn
{
    public partial class CommandsManager : StandardOleMarshalObject, IDisposable, IWAddinCommon, IWTaskPanelActionHandler
    {
        /// <summary>
        /// Keys compare case-insensitively, so two paths that differ only in letter case share one
        /// entry; values are nullable booleans.
        /// </summary>
        private static readonly Dictionary<string, bool?> _cloudReadOnlyMap = new Dictionary<string, bool?>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds 35 characters, digits 1 to 9 then letters A to Z with no 0, so index 0 maps to '1'
        /// and index 9 maps to 'A'.
        /// </summary>
        public static readonly string ACCESS_KEY_NUMBER_MAP = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// Builds event arguments from the add-in file and passes them to the plug-in host,
        /// returning the host's Cancel decision; cancel is false when the file is null.
        /// </summary>
        protected static void NotifyOnInsertFooter(IWAddinFile addinFile, EventOrigin eventOrigin, out bool cancel)
        {
            TraceEnter();
            cancel = false;
            if (addinFile != null)
            {
                // Falls back to the document behind the NGC file when the add-in file has none; if
                // both are missing, the profile and server name stay null.
                var wDoc = addinFile.WDocument ?? addinFile.NgcFile?.GetWDocument();
                var eventArgs = new WOfficeEventArgs
                {
                    DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                    OfficeDocument = addinFile.Object,
                    ServerName = wDoc?.Server?.Display_name,
                    EventOrigin = eventOrigin,
                };

                // When no host is registered the call is skipped, and cancel takes
                // eventArgs.Cancel exactly as the initializer left it.
                WPlugInHost.ThisHost?.OnAction(WordPlugInHost.SupportedActions.OnInsertFooter, eventArgs);
                Debug($"Cancel = {eventArgs.Cancel}");
                cancel = eventArgs.Cancel;
            }
            else
            {
                Warn("The file object passed is null");
            }

            TraceExit();
        }

        /// <summary>
        /// Checks membership and consumes it in one step: a hit removes the path, so a second call
        /// for the same file returns false.
        /// </summary>
        private bool OpenedFileExisted(IWAddinFile wsFile)
        {
            if (wsFile == null || _openedFiles.Count == 0)
            {
                return false;
            }
            // The key is the document's FilePath when set, otherwise FullName, upper-cased;
            // entries in _openedFiles must be stored in that same form to match unless the set's
            // comparer ignores case.
            string filePath = string.Empty;
            bool existed = false;
            var wDoc = wsFile.WDocument;
            if (wDoc != null && !string.IsNullOrEmpty(wDoc.FilePath))
            {
                filePath = wDoc.FilePath.ToUpperInvariant();
            }
            else if (!string.IsNullOrEmpty(wsFile.FullName))
            {
                filePath = wsFile.FullName.ToUpperInvariant();
            }

            if (!string.IsNullOrEmpty(filePath) && _openedFiles.Contains(filePath))
            {
                existed = true;
                _openedFiles.Remove(filePath);
            }

            return existed;
        }

        /// <summary>
        /// Same as the full overload but discards the detection command object.
        /// </summary>
        public bool DetectConflictWithDrive(IWAddinFile wAddinDoc, IWEnumAttemptFileOperation op, out bool activeFileClosed)
        {
            return DetectConflictWithDrive(wAddinDoc, op, out _, out activeFileClosed);
        }

        /// <summary>
        /// Returns true when any resolution step ran, or at once for PowerPoint on any conflict.
        /// The flags are checked in sequence, so several steps can run for one conflict.
        /// </summary>
        public bool DetectConflictWithDrive(IWAddinFile wAddinDoc, IWEnumAttemptFileOperation op, out IWAddinDetectConflictWithDrive wAddinDetectFile, out bool activeFileClosed)
        {
            bool result = false;
            activeFileClosed = false;
            // If the command is missing or does not implement the detect interface, nothing runs,
            // the out value is null and false is returned.
            var commandObj = GetCommandByID("weldaVo.DetectConflictWithDrive", true);
            wAddinDetectFile = commandObj as IWAddinDetectConflictWithDrive;
            if (wAddinDetectFile != null)
            {
                // Context is filled in before DetectConflict is called so the command can inspect
                // the open file and host application.
                wAddinDetectFile.IntegratedApplication = OfficeApplication;
                wAddinDetectFile.FileOpened = wAddinDoc;
                wAddinDetectFile.ApplicationName = ApplicationName;
                wAddinDetectFile.ApplicationObject = Application;
                wAddinDetectFile.ContextItems = ContextItems;

                var enumDriveConflict = wAddinDetectFile.DetectConflict();

                if (enumDriveConflict != IWDetectDriveConflict.NoConflict)
                {
                    // This early return also skips UpdateGlobalCache.
                    if (OfficeApplication is IWPowerPointApplication) //This case scenario has not yet been identified in powerpoint, hence just return
                        return true;

                    if (wAddinDetectFile.CloseSource)
                    {
                        result = true;
                        IWCommandExecuteStatus cmdStatus = default;
                        bool bNeed2Save = false;
                        // The file is closed only when HandleFileClose reports it closed and no
                        // save is pending; the cached entry is removed first, and a failed
                        // CloseFile hands the file to the close monitor instead.
                        bool alreadyClosed = HandleFileClose(wAddinDoc.Object, wAddinDoc.FullName, ref bNeed2Save, ref cmdStatus, false, false);
                        if (alreadyClosed && !bNeed2Save)
                        {
                            activeFileClosed = true;
                            RemoveCachedFile(wAddinDoc);
                            bool bCloseDone = OfficeApplication.CloseFile(wAddinDoc.FullName);
                            if (!bCloseDone)
                            {
                                MonitorFiles2Close(wAddinDoc);
                            }
                        }

                        // The already-open copy is activated and captioned, then disposed, so the
                        // reference must not be used after this block.
                        if (wAddinDetectFile.ExistingOpenedFile != null)
                        {
                            wAddinDetectFile.ExistingOpenedFile.Activate();
                            UpdateWindowCaption(null, wAddinDetectFile.ExistingOpenedFile.FullName);
                            (wAddinDetectFile.ExistingOpenedFile as IDisposable)?.Dispose();
                        }
                    }

                    // Reopening runs only if CloseFile succeeds; unlike the close-source step
                    // there is no monitor fallback when it fails.
                    if (wAddinDetectFile.CloseAndReopen)
                    {
                        result = true;
                        IWCommandExecuteStatus cmdStatus = default;
                        bool bNeed2Save = false;
                        bool alreadyClosed = HandleFileClose(wAddinDoc.Object, wAddinDoc.FullName, ref bNeed2Save, ref cmdStatus, false, false);
                        if (alreadyClosed && !bNeed2Save)
                        {
                            activeFileClosed = true;
                            RemoveCachedFile(wAddinDoc);
                            if (OfficeApplication.CloseFile(wAddinDoc.FullName))
                            {
                                DownloadAndReopen(wAddinDoc.WDocument, op);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(wAddinDetectFile.TargetFile2Close))
                    {
                        // The wrapper is looked up or created from the path alone; result becomes
                        // true even if the close below does not happen.
                        IWAddinFile iwAddinFile = GetOrAddWAddinFile(null, wAddinDetectFile.TargetFile2Close);
                        IWCommandExecuteStatus cmdStatus = default;
                        bool bNeed2Save = false;
                        result = true;
                        if (HandleFileClose(iwAddinFile.Object, wAddinDetectFile.TargetFile2Close, ref bNeed2Save, ref cmdStatus, false, false))
                        {
                            if (!bNeed2Save)
                            {
                                RemoveCachedFile(iwAddinFile);
                                bool bCloseDone = OfficeApplication.CloseFile(wAddinDetectFile.TargetFile2Close);
                                if (!bCloseDone)
                                {
                                    MonitorFiles2Close(iwAddinFile);
                                }
                                // Refreshes the caption of the document that stays open after the
                                // other file has gone.
                                UpdateWindowCaption(wAddinDoc.Object, wAddinDoc.FullName);
                            }
                        }

                        (iwAddinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                    }

                    if (!string.IsNullOrEmpty(wAddinDetectFile.TargetFile2Open))
                    {
                        result = true;
                        // Passed by reference, so OpenDocument can change it.
                        var bInUI = false; //finally, if work workflow just fetch and open it in window
                        BaseOfficeAppPatcher.OpenDocument(Application, wAddinDetectFile.TargetFile2Open, IWEnumAttemptFileOperation.IW_mOpenIWindow, ref bInUI);
                    }

                    if (wAddinDetectFile.TargetFile2DownloadAndOpen != null)
                    {
                        result = true;
                        DownloadAndReopen(wAddinDetectFile.TargetFile2DownloadAndOpen, op);
                    }

                    // Runs after every non-PowerPoint conflict, whichever steps above ran.
                    UpdateGlobalCache(commandObj);
                }
            }

            return result;
        }

        #region "Start Event methods. These events are common for Word, PowerPoint and Excel"

        /// <summary>
        /// Under _thisLock, records the classic links of a drive file whose profile content_type is
        /// "5", once per lower-cased path, so they can be restored after the file closes.
        /// </summary>
        public void OnDriveFileBeforeSave(IWAddinFile addinFile)
        {
            lock (_thisLock)
            {
                if (addinFile.FileType != EnumFileType.Drive || addinFile.DriveDocument == null)
                {
                    return;
                }
                var DocProfile = addinFile.DriveDocument.DocumentProfile;
                if (DocProfile.content_type != "5")
                {
                    return;
                }

                var filePath = addinFile.FullName.ToLowerInvariant();
                if (!_aClassicLinkDriveFileNeeded2HandleAfterClose.ContainsKey(filePath))
                {
                    IWIntegratedDocument otherInstanceWDoc;
                    // Only the out parameter is used: the document of another instance that has
                    // this path open, if any.
                    OfficeApplication.IsFileOpened(filePath, out otherInstanceWDoc);
                    // Links are read only when that other instance can handle OLE links and
                    // reports one for this profile.
                    if (otherInstanceWDoc is IWOleLinkHandler olehdl && olehdl.ContainsOleLink(DocProfile, out _))
                    {
                        // The profile gets the file's current path before it is passed to
                        // GetClassicLinks.
                        DocProfile.FilePath = addinFile.FullName;
                        string classicLinks = GetClassicLinks(DocProfile, out WOLELinkManager linkMgr);
                        if (string.IsNullOrEmpty(classicLinks))
                        {
                            return;
                        }

                        // Stored both in the profile and in the map so
                        // HandleRestoreClassicLinkInDriveFile can put them back later.
                        DocProfile.AdditionalProperties.AddItem("weldaVoLink", classicLinks);
                        _aClassicLinkDriveFileNeeded2HandleAfterClose.Add(filePath, classicLinks);
                    }
                    else
                    {
                        if (_aClassicLinkDriveFileNeeded2HandleAfterClose.ContainsKey(filePath))
                        {
                            _aClassicLinkDriveFileNeeded2HandleAfterClose.Remove(filePath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues for close monitoring only the drive files that OnDriveFileBeforeSave recorded.
        /// </summary>
        public void HandleDriveFileBeforeClose(IWAddinFile addinFile)
        {
            var filePath = addinFile.FullName.ToLowerInvariant();
            if (!_aClassicLinkDriveFileNeeded2HandleAfterClose.ContainsKey(filePath))
            {
                return;
            }

            MonitorFiles2Close(addinFile);
        }

        /// <summary>
        /// Picks a link reader from the lower-cased ApplicationName: "Microsoft Word" becomes
        /// "microsoft word" and uses the Word reader. Unknown names leave linkMgr null and return
        /// an empty string; a null document returns null.
        /// </summary>
        private string GetClassicLinks(IWDocument wDoc, out WOLELinkManager linkMgr)
        {
            linkMgr = null;
            if (wDoc == null)
            {
                return null;
            }

            var iwLinks = string.Empty;
            switch (ApplicationName.ToLowerInvariant())
            {
                case "word":
                case "microsoft word":
                case "winword":
                    linkMgr = new WOLELinkManager(wDoc);
                    iwLinks = linkMgr.GetLinksFromOpenedWordFile();
                    break;
                case "microsoft excel":
                case "excel":
                    linkMgr = new WOLELinkManager(wDoc);
                    iwLinks = linkMgr.GetLinksFromOpenedExcelFile();
                    break;
                case "powerpnt":
                case "powerpoint":
                case "microsoft powerpoint":
                    linkMgr = new WOLELinkManager(wDoc);
                    iwLinks = linkMgr.GetLinksFromOpenedPowerPointFile();
                    break;
                default:
                    break;
            }

            return iwLinks;
        }
        
        /// <summary>
        /// Restores recorded links into a drive file's profile when the open file currently reports
        /// none. The map entry is removed only when ShouldUpdateLinks agrees, so otherwise a later
        /// call tries again.
        /// </summary>
        private void HandleRestoreClassicLinkInDriveFile(IWAddinFile wAddinFile)
        {
            if (wAddinFile == null || wAddinFile.FileType != EnumFileType.Drive)
            {
                return;
            }

            var filePath = wAddinFile?.FullName?.ToLowerInvariant();
            if (!_aClassicLinkDriveFileNeeded2HandleAfterClose.ContainsKey(filePath))
            {
                return;
            }

            var DocProfile = wAddinFile.DriveDocument?.DocumentProfile;
            if (DocProfile != null)
            {
                DocProfile.FilePath = wAddinFile.FullName;
                string classicLinks = GetClassicLinks(DocProfile, out WOLELinkManager linkMgr);
                // Nothing to restore when links are already present or the application name was
                // not recognised.
                if (!string.IsNullOrEmpty(classicLinks) || linkMgr == null)
                {
                    return;
                }

                // Reuses classicLinks, replacing the empty result with the stored value.
                if (_aClassicLinkDriveFileNeeded2HandleAfterClose.TryGetValue(filePath, out classicLinks))
                {
                    DocProfile.AdditionalProperties.AddItem("weldaVoLink", classicLinks);

                    if (linkMgr.ShouldUpdateLinks())
                    {
                        _aClassicLinkDriveFileNeeded2HandleAfterClose.Remove(filePath);
                    }
                }
            }
        }

        #endregion "End Event methods"

        #region "Start Save As Logic"

        /// <summary>
        /// Returns true when it handled the save: in the M365-default case with nothing open, or
        /// after a successful reopen. Flow: lock check, SavingDocument, close, poll until not
        /// checked out, reopen with fallback. bCanceled is set when the reopened file is not the
        /// same document or is still an NGC file.
        /// </summary>
        private bool StartHandleNgcSave(IWAddinBaseInterface baseObject, out IWNgcFile wNgcFile, out IWAddinFile returnedAddinFile, ref bool bCanceled)
        {
            TraceEnter();

            wNgcFile = null;
            returnedAddinFile = null;

            try
            {
                // Only save commands take this path.
                if (!(baseObject is IWAddinSaveDocument))
                {
                    return false;
                }

                if (baseObject.ConnectionMode == IWEnumConnectionMode.IW_C_dmsExtendedWorking)
                {
                    // Save As NGC document in Explorer Mode will be considered as Normal Save As.
                    return false;
                }

                var uncommittedFile = GetActiveCachedDocumentForView();
                // In this case true is returned with both out values null and bCanceled unchanged.
                if (uncommittedFile is not null && uncommittedFile.WDocument is null && uncommittedFile.NgcFile is null && NgcUtility.IsM365ForDesktopEnabledAsDefault()) /*This for NGC disabled rps*/
                {
                    return true;
                }

                // Without an NGC file the save is treated as a normal one.
                if (uncommittedFile is null || uncommittedFile.NgcFile is null )
                {
                    return false;
                }

                wNgcFile = uncommittedFile.NgcFile;

                var wDocument = wNgcFile.GetWDocument();

                var handle = OfficeApplication.GetActiveWindowHandle();
                // Owner window for the warning dialog; null when no active window handle is
                // available.
                var objOwner = handle != IntPtr.Zero ? new Win32Window(handle) : null;

                var errMessage = GetWarningMessage(baseObject);

                // A document that cannot be locked shows the warning and falls back to a normal
                // save.
                if (!NgcUtility.CanLockDocument(wDocument, true))
                {
                    NgcUtility.ShowLockWarningMessage(objOwner, errMessage);

                    return false;
                }

                var cancel = false;
                // The cancel flag from SavingDocument is not read before the file is closed.
                BaseOfficeAppPatcher.SavingDocument(Application, uncommittedFile, ref cancel);
                Debug("NGC save operation : SavingDocument executed");

                OfficeApplication.CloseFile(uncommittedFile.FullName);
                Debug("NGC save operation : CloseFile executed");

                Utils.ShowWaitCursor();

                // Connects before fetching a fresh copy of the document so its check-out state is
                // current.
                SnapConnect(wDocument.Server);
                wDocument = wDocument.Server.RestAgency.DocumentAgent.GetDocument(wDocument);

                // Polls up to SaveMaximumRetryCount times, waiting FILE_CLOSE_MONITOR_INTERVAL
                // each time and blocking the calling thread. With a maximum of 3 and the document
                // checked out every time, there are 3 waits and 4 fetches, and retryCount ends at
                // 3.
                var maxRetryCount = NgcUtility.SaveMaximumRetryCount;
                var retryCount = 0;

                for (; retryCount < maxRetryCount; retryCount++)
                {
                    if (wDocument == null || !wDocument.IsCheckedOut)
                    {
                        break;
                    }
                    Task.Delay(FILE_CLOSE_MONITOR_INTERVAL).Wait();
                    wDocument = wDocument.Server.RestAgency.DocumentAgent.GetDocument(wDocument);
                }

                Debug($"Retries {retryCount}");

                NgcUtility.SetDefaultRibbonTab("weldaVo.TabWorkSite");
                Debug($"NGC save operation : check check-out information done IsCheckedOut = {wDocument?.IsCheckedOut}");

                // Still checked out after all retries: the wait cursor is hidden, the warning
                // shown and the document reopened before returning false.
                if (wDocument != null && wDocument.IsCheckedOut)
                {
                    Warn($"The NGC document is still checked out. This could be due to a large file — try adjusting the NgcSaveRetryCount option");
                    Utils.HideWaitCursor();

                    // The handle is fetched again because the original document window was closed
                    // above.
                    handle = OfficeApplication.GetActiveWindowHandle();
                    objOwner = handle != IntPtr.Zero ? new Win32Window(handle) : null;
                    NgcUtility.ShowLockWarningMessage(objOwner, errMessage);

                    using (NgCoAuthoringContext.Create(true))
                    {
                        OpenFromWorkSiteWithoutUI(wDocument); // reopen the file.
                        return false;
                    }
                }

                // Three open attempts; see TryOpenWithFallback.
                var result = TryOpenWithFallback(wDocument);
                if (result)
                {
                    returnedAddinFile = GetActiveCachedDocumentForView();
                    // A different document ID, or a path that still counts as an NGC file, sets
                    // bCanceled and returns the active cached file unwrapped; otherwise it is
                    // wrapped through CreateInstance.
                    if (wNgcFile.GetWDocument()?.ID != returnedAddinFile.WDocument?.ID || NgcUtility.IsNgcFile(returnedAddinFile.FullName, out _)) /*When NGC is off for my preferences*/
                    {
                        bCanceled = true;
                        return true;
                    }
                    returnedAddinFile = WAddinFile.CreateInstance(returnedAddinFile);
                }
                return result;
            }
            catch (Exception ex)
            {
                // Exceptions are published and the method ends with false; the finally block hides
                // the wait cursor on every exit, early returns included.
                PublishException(ExceptionType.Error, ex);
            }
            finally
            {
                Utils.HideWaitCursor();
                TraceExit();
            }
            return false;
        }

        /// <summary>
        /// Defaults to the new-document message. Cases are tried in order: a fixed-format save with
        /// extension "pdf" in any case, e.g. "PDF", gets the PDF message; a save command with that
        /// exact Name gets the new-version message.
        /// </summary>
        private static string GetWarningMessage(IWAddinBaseInterface baseObject)
        {
            var errMessage = CommonRes.IDS_CANNOT_SAVE_NEW_DOCUMENT;
            switch (baseObject)
            {
                case IWAddinSaveAsFixedFormatDocument saveAsFixedFormatDocument when String.Compare(saveAsFixedFormatDocument.FileExtension, "pdf", StringComparison.OrdinalIgnoreCase) == 0:
                    errMessage = CommonRes.IDS_CANNOT_SAVE_PDF;
                    break;
                case IWAddinSaveDocument saveDocument when String.Compare(saveDocument.Name, "Com.weldaVo.iwAddinExtension.WAddinSaveAsNewVersion", StringComparison.OrdinalIgnoreCase) == 0:
                    errMessage = CommonRes.IDS_CANNOT_SAVE_NEW_VERSION;
                    break;
            }

            return errMessage;
        }

        /// <summary>
        /// After a save-as, closes the relevant document and schedules it to reopen in NGC mode on
        /// a worker thread.
        /// </summary>
        private void EndHandleNgcSave(IWAddinBaseInterface baseObject, string actionId, IWAddinFile wAddinFile, bool bCanceled)
        {
            TraceEnter();

            try
            {
                Utils.ShowWaitCursor();

                if (!(baseObject is IWAddinSaveDocument saveAsHandled))
                {
                    return;
                }

                // The original file is used when canceled, for fixed-format saves, or when the
                // returned extension is not a supported NGC type; otherwise the newly returned
                // document is used.
                var handlingFile = bCanceled ? wAddinFile : saveAsHandled.ReturnWDocument;
                if (saveAsHandled is IWAddinSaveAsFixedFormatDocument || !NgcUtility.IsSupportedNgcFile(saveAsHandled.ReturnWDocument?.Extension))
                {
                    handlingFile = wAddinFile;
                }

                // Nothing to do without a document, or when the file already has an NGC file.
                if (handlingFile == null || handlingFile.WDocument == null || handlingFile.NgcFile != null)
                {
                    return;
                }

                // Documents that cannot open in NGC keep their normal window.
                if (!NgcUtility.CanOpenInNgc(handlingFile.WDocument, IWEnumAttemptFileOperation.IW_mOpenIWindow, false))
                {
                    Utils.HideWaitCursor();
                    return;
                }

                var cancel = false;
                BaseOfficeAppPatcher.SavingDocument(Application, handlingFile, ref cancel);
                Debug("NGC save operation : SavingDocument executed");

                OfficeApplication.CloseFile(handlingFile.FullName);
                Debug("NGC save operation : CloseFile executed");

                NgcUtility.SetDefaultRibbonTab("weldaVo.TabWorkSite");

                // Carries the command, document and action id into the worker.
                var parameters = new Tuple<IWAddinBaseInterface, IWDocument, string>(baseObject, handlingFile.WDocument, actionId);

                //add retry so that filecache is added 
                Task.Run((Action)(() =>
                {
                    // Not awaited, so this method returns, and its finally hides the cursor,
                    // before polling finishes.
                    EndHandleNgcSaveReOpen(parameters);
                }));
            }
            catch (Exception ex)
            {
                PublishException(ExceptionType.Error, ex);
            }
            finally
            {
                Utils.HideWaitCursor();
                TraceExit();
            }
        }

        // Caution: this method will close any object NgCoAuthoringContext instance created.
        private bool TryOpenWithFallback(IWDocument wDocument)
        {
            // Makes up to three attempts and returns on the first success: under a context created
            // with false, then with no context, then under a context created with true. Each
            // context is disposed right after its attempt.
            TraceEnter();
            try
            {
                // Create can return null, which the null-conditional Dispose allows.
                var context = NgCoAuthoringContext.Create(false);

                try
                {
                    if (OpenFromWorkSiteWithoutUI(wDocument))
                    {
                        return true;
                    }
                }
                finally
                {
                    context?.Dispose(); //to revert settings
                }

                // Try again to verify whether it is a blip.
                if (OpenFromWorkSiteWithoutUI(wDocument))
                {
                    return true;
                }

                // Ask to show UI - connect on demand instance, if document is not opened then show UI. 
                // Force store password is needed on NGC failure even if the user defined pwd is incorrect.
                context = NgCoAuthoringContext.Create(true);

                try
                {
                    return OpenFromWorkSiteWithoutUI(wDocument);
                }
                finally
                {
                    context?.Dispose(); //to revert settings
                }
            }
            finally
            {
                TraceExit();
            }
        }

        private void EndHandleNgcSaveReOpen(object state)
        {
            TraceEnter();
            try
            {
                // Runs on a thread-pool thread; anything other than the tuple built by
                // EndHandleNgcSave is ignored.
                if (state is not Tuple<IWAddinBaseInterface, IWDocument, string> parameters)
                {
                    return;
                }

                var baseObject = parameters.Item1;
                if (!(baseObject is IWAddinSaveDocument))
                {
                    return;
                }

                // Repeats the start checks because this runs independently of the caller.
                if (baseObject.ConnectionMode == IWEnumConnectionMode.IW_C_dmsExtendedWorking)
                {
                    // Save As NGC document in Explorer Mode is not handled in NGC way.
                    return;
                }

                var wDocument = parameters.Item2;
                var actionId = parameters.Item3;

                // actionId is only checked for being non-empty.
                if (wDocument == null || string.IsNullOrEmpty(actionId))
                {
                    return;
                }

                Utils.ShowWaitCursor();

                wDocument = wDocument.Server.RestAgency.DocumentAgent.GetDocument(wDocument);

                // Same polling as StartHandleNgcSave: up to SaveMaximumRetryCount waits of
                // FILE_CLOSE_MONITOR_INTERVAL each.
                var maxRetryCount = NgcUtility.SaveMaximumRetryCount;
                var retryCount = 0;

                for (; retryCount < maxRetryCount; retryCount++)
                {
                    if (wDocument == null || !wDocument.IsCheckedOut)
                    {
                        break;
                    }

                    Task.Delay(FILE_CLOSE_MONITOR_INTERVAL).Wait();
                    wDocument = wDocument.Server.RestAgency.DocumentAgent.GetDocument(wDocument);
                }

                Debug($"Retries {retryCount}");
                Debug($"NGC save operation : check check-out information done IsCheckedOut = {wDocument?.IsCheckedOut}");

                // Posts to _syncContext so the reopen runs on that context's thread; the document
                // is posted whether or not it is still checked out, and a null is ignored by the
                // callback.
                var sendPostCallBack = new SendOrPostCallback(EndHandleSaveReopenCallBack);
                _syncContext.Post(sendPostCallBack, wDocument);
            }
            finally
            {
                Utils.HideWaitCursor();
                TraceExit();
            }
        }

        /// <summary>
        /// Reopens the document under a context created with true; the result of the open is not
        /// used.
        /// </summary>
        private void EndHandleSaveReopenCallBack(object state)
        {
            TraceEnter();

            if (state is not IWDocument wDocument)
            {
                return;
            }

            using (NgCoAuthoringContext.Create(true))
            {
                OpenFromWorkSiteWithoutUI(wDocument);
            }

            TraceExit();
        }

        #endregion "End Save As Logic"

        #region IDisposable

        /// <summary>
        /// Releases managed resources and stops the runtime from calling a finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed makes repeat calls do nothing. Managed cleanup runs only when disposing, and
        /// any exception is swallowed, which skips the remaining steps while _disposed still
        /// becomes true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    try
                    {
                        // These are disposed only when close handling does not use the timer.
                        if (!_handleCloseWithTimer)
                        {
                            _toReleaseFile.Dispose();
                            _releaseTask.Dispose();
                        }
                        _wCachedFileManager.Dispose();
                        ServerMgr.PreferredServerChanged -= Instance_PreferredServerChanged;
                        // Each handler is detached before its timer is disposed so no tick reaches
                        // a disposed object.
                        if (_monitorFileCloseTimer != null)
                        {
                            _monitorFileCloseTimer.Tick -= OnHandlingPendingFiles;
                            _monitorFileCloseTimer.Dispose();
                            _monitorFileCloseTimer = null;
                        }
                        if (_requestAppCloseFileTimer != null)
                        {
                            _requestAppCloseFileTimer.Tick -= OnRequestAppCloseFiles;
                            _requestAppCloseFileTimer.Dispose();
                        }
                        if (GetWSBackstageViewOpenMenu() is WAddinBackstageView websiteBackstage)
                        {
                            websiteBackstage.DisposeObject();
                        }
                        _miscUtils.CleanupCachedComponents();
                        _fileSaveManager.Dispose();
                        (OfficeApplication as IDisposable)?.Dispose();
                    }
                    catch 
                    {
                        //continue
                    }
                }

                _disposed = true;
            }
        }

        #endregion IDisposable

        //this is cache lookup, to guard against the multiple server lookup
        //Region is here because caching is done for the lookup
        #region "Legacy Outlook issue"

        private class OptionsCache
        {
            /// <summary>
            /// Null means the next read fetches options from serverMgr again.
            /// </summary>
            private IWOptions cachedOptions;
            private readonly IWServerMgr serverMgr;
            private readonly object optionsLock = new object();

            // Cache options for a specific duration to reduce the number of calls to Outlook.
            // In some cases we need the options in this method. 
            // This calls Outlook API over and over again. This kills the CPU and I believe is an 
            // Outlook bug. So after every command args we reset the option settings.
            // This fixes the scroll bar issue but then the CPU consumption is too high, each API call to
            // outlook consumes roughly 30 - 40 % thread cycles and is time consuming. Hence caching it.
            // Need to clear it on some Option property changes.
            // Do not depend on _activeXWindow or any cached valued because control can come
            // back here when _activeXWindow is null and a false version will get cached. 
            // Use a 5 Seconds Timeout which is a reasonable time

            private DateTime lastRefreshTime = DateTime.MinValue;
            /// <summary>
            /// Keeps the server manager used to fetch options.
            /// </summary>
            public OptionsCache(IWServerMgr serverMgr)
            {
                this.serverMgr = serverMgr;
            }

            /// <summary>
            /// True when more than 5 seconds have passed since the last fetch; the MinValue start
            /// makes the first check true. Filled at t=0, a read at t=4 returns the cache, a read
            /// at t=6 resets it and fetches again.
            /// </summary>
            private bool IsTimeToRefresh()
            {
                TimeSpan span = DateTime.Now - lastRefreshTime;
                return span.TotalSeconds > 5 ? true : false;
            }

            /// <summary>
            /// Fills the cache lazily under optionsLock and stamps the time; if serverMgr.Options
            /// yields null, the next read fetches again.
            /// </summary>
            private IWOptions CachedOptions
            {
                get
                {
                    lock (optionsLock)
                    {
                        TraceEnter();

                        if (cachedOptions == null)
                        {
                            cachedOptions = serverMgr.Options;
                            lastRefreshTime = DateTime.Now;
                        }
                        TraceExit();
                        return cachedOptions;
                    }
                }
            }

            private void ResetOptions()
            {
                TraceEnter();
                lock (optionsLock)
                {
                    cachedOptions = null;
                }
                TraceExit();
            }

            /// <summary>
            /// Checks the age and resets, then reads through CachedOptions. The check and the read
            /// are separate steps, so two threads can both reset before one refetches.
            /// </summary>
            public IWOptions Options
            {
                get
                {
                    if (IsTimeToRefresh())
                        ResetOptions();
                    return CachedOptions;
                }
            }
        }

        #endregion
    }
}

/*
 * Handles saving to the document server, footer and document-property updates, looking up server
 * documents by local path, window captions, link metadata, server connection checks, ribbon tab
 * activation and task-panel open and compare requests for the Office add-in. Many methods follow
 * the same pattern: look up a command by ID with GetCommandByID, attach the application and
 * context through SetBaseInterface and the handler properties, call Execute, then read the
 * command's status or results. ContextItems is a shared bag of named values: entries are added
 * before an action and removed in finally blocks, so they do not leak into later commands. Save
 * calls go to _fileSaveManager, and the add-in then raises OnFileUpdated. Add-in files taken from
 * GetOrAddWAddinFile have their cached Office document disposed once the work on them is done.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Microsoft.Office.Core;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Windows.Forms;
using weldaVo.Win32;
using weldaVo.iwObjects;
using weldaVo.iwBasCmds;
using weldaVo.Utilities;
using weldaVo.iwCommands;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.IWInterfaces;
using weldaVo.iwIntegratedAppObjects;
using weldaVo.Work.Integration.Objects.Interfaces;
using weldaVo.Work.Integration.Objects;
using weldaVo.Work.Integration.Objects.UI.Dialogues;
using weldaVo.Work.Integration.Objects.UI;
using weldaVo.Work.Tools;
using weldaVo.AddInRes;
using weldaVo.Work.Tools.WorkSpaces;
using weldaVo.Work.Integration.Objects.OfficeTypes;
using NgcFile = weldaVo.iwObjects.WNgcFile;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public partial class CommandsManager : StandardOleMarshalObject, IDisposable, IWAddinCommon, IWTaskPanelActionHandler
    {
        #region Public Methods
        /// <summary>
        /// Runs the compare-and-merge-mailed-file command on the active file. Returns true only
        /// when the command selects exactly one file, that file's path differs from the active
        /// file, the operation is CompareAndMergeMailedFile and OpenFile reports success.
        /// returnedFile is set whenever one file is selected, even if nothing was opened.
        /// </summary>
        public virtual bool HandleOpenedSmartDocument(IWAddinFile wsActiveFile, 
            ref IWCommandExecuteStatus execStatus, out IWAddinFile returnedFile)
        {
            bool newFileOpened = false;
            returnedFile = null;

            // prepare environment variables
            var addinBaseInterface = GetCommandByID("weldaVo.CompareMergeMailedFile", true);
            // The command found for this ID must implement IWAddinFilesHandler, because the cast
            // result below is used without a null check.
            SetBaseInterface(ref addinBaseInterface, true, false);
            var baseHandlerCommand = addinBaseInterface as IWAddinFilesHandler;
            baseHandlerCommand.IntegratedApplication = OfficeApplication;
            baseHandlerCommand.ApplicationObject = this.Application;
            baseHandlerCommand.ApplicationName = _APPLICATION_NAME;
            baseHandlerCommand.ContextItems = ContextItems;
            baseHandlerCommand.Options = ServerMgr.Options;
            baseHandlerCommand.ActiveFile = wsActiveFile;

            // Zero means success. On any other result the reopen logic is skipped, but execStatus
            // and the global cache are still updated below.
            if (baseHandlerCommand.Execute() == 0L)
            {
                //Check if there is a newly created file to re-open
                var files = (baseHandlerCommand.SelectedFiles as WAddinFiles);
                if (files != null && files.Count == 1)
                {
                    returnedFile = files.ItemByIndex(0);
                    // The comparison uses the current culture and ignores case, so paths that
                    // differ only in letter case count as the same file and nothing is reopened.
                    if (returnedFile != null && String.Compare(wsActiveFile.FullName, returnedFile.FullName, StringComparison.CurrentCultureIgnoreCase) != 0)
                    {//one file was open for merge
                        var closeActiveFile = false;
                        if (baseHandlerCommand.AttemptFileOperation == IWEnumAttemptFileOperation.CompareAndMergeMailedFile)
                        {
                            // Stays 0 when the context item is missing or cannot be converted;
                            // conversion errors are swallowed on purpose.
                            IWEnumAttemptFileOperation selectedCommand = 0;
                            var attemptedFileOperationObject = baseHandlerCommand.ContextItems.ObjectByName("weldaVo.SelectedCommand");
                            if (attemptedFileOperationObject != null)
                            {
                                try
                                {
                                    // The stored value is converted to Int32 before the enum cast,
                                    // so any convertible value works; for example, the string "3"
                                    // becomes enum value 3.
                                    selectedCommand =
                                        (IWEnumAttemptFileOperation)Convert.ChangeType(attemptedFileOperationObject, typeof(Int32));
                                }
                                catch (Exception)
                                {
                                }
                            }
                            newFileOpened = this.OpenFile(files.ItemByIndex(0), selectedCommand, ref closeActiveFile);
                        }
                        // The caption update and the EditProfile event happen for any differing
                        // file, whether or not the operation was compare-and-merge.
                        UpdateWindowCaption(returnedFile.Object, returnedFile.FullName, returnedFile.WDocument);
                        RaiseCommandFiredEvent(returnedFile.WDocument, "weldaVo.EditProfile");// send "EditProfile" to external listener
                    }
                }
            }

            // execStatus is overwritten on every path, including failed execution.
            execStatus = baseHandlerCommand.CommandExecuteStatus;

            UpdateGlobalCache(baseHandlerCommand);
            return newFileOpened;
        }

        // to simplify logic flow, we let application server asyn thread always to close opened file.
        private void OnRequestAppCloseFiles(object sender, EventArgs e)
        {
            // Stopping the timer first makes this handler run once for each time the timer is
            // started.
            this._requestAppCloseFileTimer.Stop();
            var enumAFilesNeed2CloseByApp = _aFilesNeed2CloseByApp.GetEnumerator();
            while (enumAFilesNeed2CloseByApp.MoveNext())
            {
                // Each entry pairs a key with the full path of a file that Office should close.
                var key2FilePath = enumAFilesNeed2CloseByApp.Current;
                // Only files that still exist on disk are closed and removed; the other entries
                // stay in the collection.
                if (FileUtil.FileExists(key2FilePath.Value) == FileUtil.FileExistsResult.Exists)
                {
                    this.OfficeApplication.CloseFile(key2FilePath.Value);
                    this.OfficeApplication.RemoveFromFileMRU(key2FilePath.Value, false);
                    // Removing an entry invalidates the running enumerator, so a new one is taken
                    // and the scan starts again from the beginning. Each restart follows one
                    // removal, so the loop ends.
                    _aFilesNeed2CloseByApp.Remove(key2FilePath.Key);
                    //restart for loop
                    enumAFilesNeed2CloseByApp = _aFilesNeed2CloseByApp.GetEnumerator();
                }
            }
        }
        public IWAddinFile SavenSyncToweldaVo(ref bool Cancel)
        {
            // Passes no current file and leaves that choice to the save manager.
            return _fileSaveManager.SavenSyncToweldaVo(null, ref Cancel);
        }
        public IWDocument SaveToweldaVo(IWEnumSaveDisposition saveDispType, string destinationFolderID, ref bool Cancel)
        {
            // The save manager's cancel-default result is kept in a local and not returned to the
            // caller.
            var cancelDefault = true;
            return _fileSaveManager.SaveToweldaVo(null, null, saveDispType, true, destinationFolderID, null,
                                                       ref cancelDefault, ref Cancel);
        }
        /// <summary>
        /// Values flow both ways: the caller's context items are merged into the shared
        /// ContextItems before the save, and the shared items are appended back afterwards, so the
        /// caller sees values produced during the save. The caller's items stay in the shared bag
        /// afterwards.
        /// </summary>
        public IWDocument SaveToweldaVo(IWContextItems contextItems, IWEnumSaveDisposition saveDispType, bool isUIVisible, string destinationFolderID, ref bool Cancel)
        {
            var cancelDefault = true;

            if (contextItems != null)
            {
                ContextItems.Append(contextItems);
            }
            IWDocument retValue = _fileSaveManager.SaveToweldaVo(null, null, saveDispType, isUIVisible, destinationFolderID, null,
                                                       ref cancelDefault, ref Cancel);
            if (contextItems != null)
            {
                contextItems.Append(ContextItems);
            } 
            return retValue;

        }

        public virtual bool SaveToweldaVo(IWAddinFile wCurrentFile, IWAddinSaveDocument wSave2Server, IWEnumSaveDisposition saveDispType, bool isUIVisible, string destinationFolderID, ref bool CancelDefault, ref bool Cancel)
        {
            return SaveToweldaVo(wCurrentFile, wSave2Server, saveDispType, isUIVisible, destinationFolderID, null, ref CancelDefault, ref Cancel);
        }
		
        /// <summary>
        /// Returns true when the save manager returns a document, after notifying OnFileUpdated
        /// subscribers with the Office object found by file name.
        /// </summary>
        public virtual bool SaveToweldaVo(IWAddinFile wCurrentFile, IWAddinSaveDocument wSave2Server, IWEnumSaveDisposition saveDispType, bool isUIVisible, string destinationFolderID, IExportAsFixedFormatParams exportAsFixedFormatParameters, ref bool CancelDefault, ref bool Cancel)
        {
            IWDocument newFile = _fileSaveManager.SaveToweldaVo(wCurrentFile, wSave2Server, saveDispType, isUIVisible, destinationFolderID, exportAsFixedFormatParameters, ref CancelDefault,
                                                              ref Cancel);
            if (newFile != null)
            {
                // A plain save reports the path of the returned document.
                if (exportAsFixedFormatParameters == null)
                {
                    // When save weldaVo Cloud files, after save as we fire FileUpdated to notify subscribers.
                    if (OnFileUpdated != null)
                        OnFileUpdated(this, new OfficeDocumentCallbackEventArgs(BaseOfficeAppPatcher.GetOfficeObjectByFileName(this.Application, newFile.FilePath), newFile.FilePath));
                    
                } else  
                {
                    // With export parameters, the event names the file open in Office, taken from
                    // wSave2Server. wSave2Server must then implement IWAddinCloseFile, or the cast
                    // throws.
                    if (OnFileUpdated != null)
                        OnFileUpdated(this, new OfficeDocumentCallbackEventArgs(BaseOfficeAppPatcher.GetOfficeObjectByFileName(this.Application, ((IWAddinCloseFile)wSave2Server).ActiveFile.FullName), ((IWAddinCloseFile)wSave2Server).ActiveFile.FullName));
                }
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Custom properties are written before the footer. The returned state reflects only the
        /// footer step.
        /// </summary>
        internal UpdateState UpdateMetadata(IWDocument wDoc)
        {
            UpdateCustomDocumentProperties(wDoc.FilePath);
            return UpdateFooter(wDoc);
        }
        //caller could release WDocument object after call this function
        internal UpdateState UpdateFooter(IWDocument wDoc)
        {
            // With forceUpdate false, the footer changes only when the AutoInsert option is on or
            // the document is online virtual.
            return UpdateFooter(wDoc, false);
        }
        /// <summary>
        /// Runs the footer command directly, without SetBaseInterface. Returns an empty string
        /// unless the command completes. Cancel is true only for a Cancelled status, and a missing
        /// command gives an empty string with Cancel false.
        /// </summary>
        protected virtual string GetFooterString( IWAddinFile wFile, out bool Cancel)
        {
            var footerString = string.Empty;
            Cancel = false;
            var addinCommand = GetCommandByID("weldaVo.WorkSiteInsertFooter", false) as IWAddinFooter;
            if (addinCommand != null)
            {
                addinCommand.ActiveFile = wFile;
                addinCommand.Execute();
                if (addinCommand.CommandExecuteStatus == IWCommandExecuteStatus.Completed)
                    footerString = addinCommand.FooterString;
                if (addinCommand.CommandExecuteStatus == IWCommandExecuteStatus.Cancelled)
                    Cancel = true;
            }
            return footerString;
        }
        /// <summary>
        /// Returns None whenever no footer work is attempted: no command, a command that is not
        /// IWAddinFooter, a document that does not qualify, an incomplete command, no Office
        /// object, or a null Office document wrapper.
        /// </summary>
        protected virtual UpdateState UpdateFooter(IWDocument wDoc, bool forceUpdate)
        {
            Log.TraceEnter((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
            var retVal = UpdateState.None;
            var addinBaseInterface = GetCommandByID("weldaVo.WorkSiteInsertFooter", false);
            if (addinBaseInterface == null)
            {
                Log.TraceExit(String.Format("Return: {0}", retVal), (int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
                return retVal;
            }
            
            SetBaseInterface(ref addinBaseInterface, true, false);
            var footerInstance = addinBaseInterface as IWAddinFooter;
            if (footerInstance == null)
            {
                Log.TraceExit(String.Format("Return: {0}", retVal), (int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
                return retVal;
            }

            // forceUpdate overrides the AutoInsert option, whose default is false when it is not
            // set.
            var autoInsert = forceUpdate || WOptionsManager.GetOptionValueAsBoolean(WOptions, "footer", "AutoInsert", false);
            // && binds tighter than ||, so offline virtual documents are always skipped. Others
            // are skipped only when auto-insert is off and the document is not online virtual. For
            // example, forceUpdate false, AutoInsert false and IsOnlineVirtual true continues, and
            // takes the UpdateFooter branch below.
            if (wDoc.IsOfflineVirtual || !autoInsert && !wDoc.IsOnlineVirtual)
            {
                Log.TraceExit(String.Format("Return: {0}", retVal), (int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
                return retVal;
            }

            //Wrap wDoc in a WAddinfile
            var wFile = GetOrAddWAddinFile(null, wDoc.FilePath);
            footerInstance.ActiveFile = wFile;
            footerInstance.Execute();
            if ((footerInstance.CommandExecuteStatus == IWCommandExecuteStatus.Completed) &&
                wFile.Object != null)
            {// check the return value to decide whether plug-in handled the footer insertion operation
                var cancelDefaultHandler = false;
                // A plug-in handling OnInsertFooter can set the cancel flag; the default footer
                // write is then skipped and the result is Cancelled.
                NotifyOnInsertFooter(wFile, EventOrigin.EventOriginWorkApi, out cancelDefaultHandler);
                if (!cancelDefaultHandler)
                {
                    // The using block releases the Office document wrapper once the footer is
                    // written.
                    using (var officeDocument = WOfficeDocumentFactory.CreateComReleaseOfficeDocument(wFile.Object, this.Application))
                    {
                        if (officeDocument != null)
                        {
                            if (autoInsert)
                            {
                                // The auto-insert path calls AutoFooter. The other path, reached
                                // only for online virtual documents, calls UpdateFooter. The
                                // boolean result becomes Completed or Failed.
                                retVal = officeDocument.AutoFooter(footerInstance.FooterString) ? UpdateState.Completed : UpdateState.Failed;
                            }
                            else
                            {
                                retVal = officeDocument.UpdateFooter(footerInstance.FooterString) ? UpdateState.Completed : UpdateState.Failed;
                            }
                        }
                    }
                }
                else
                {
                    Log.Info("Footer update canceled by third party plug-in in OnInsertFooter event");
                    retVal = UpdateState.Cancelled;
                }
            }

            //release it if it's cached one
            (wFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                        
            Log.TraceExit(string.Format("return: {0}", retVal), (int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
            return retVal;

        }

        /// <summary>
        /// Returns active addin file for View>> Retrive Latest Version
        /// </summary>
        /// <returns></returns>
        public IWAddinFile GetActiveDocumentForView()
        {
            // A null object and an empty path are passed to the cached-file manager, which the
            // summary above links to the active document.
            return _wCachedFileManager.GetOrAddWAddinFile(null, string.Empty, false, null);
        }

        /// <summary>
        /// Returns active addin file from cache for View>> Cancel retrive latest version
        /// </summary>
        /// <returns></returns>
        public IWAddinFile GetActiveCachedDocumentForView()
        {
            // Gives back the manager's last active add-in file without a new lookup.
            return _wCachedFileManager.WLastActiveAddinFile;
        }
        // get current saving or doc active addin file object (Word? Excel? or Power Point) for command use
        public virtual void GetActiveDocument4WAddinFile(IWOptions wOptions, ref IWAddinFile wFile, bool addCache = false)
        {
            Log.TraceEnter((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
            // A caller's file is kept only when both its full name and path are set; otherwise it
            // is replaced by a lookup of the active document.
            if (wFile == null || String.IsNullOrEmpty(wFile.FullName) || String.IsNullOrEmpty(wFile.Path))
            {
                wFile = GetOrAddWAddinFile(null, string.Empty, addCache);
            }
            Log.TraceExit((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
        }     

        // get document based on a full document path given by consumer (caller function)
        // Caller should decide whether to release this object
        public virtual IWDocument GetWDocumentByPath(string strDocumentFullName)
        {
            return GetWDocumentByPath(strDocumentFullName, false);
        }

        /// <summary>
        /// Resolves a path to a server document in three steps: the cached add-in file's document,
        /// then the drive profile when asked for, then an online lookup when the file exists
        /// locally.
        /// </summary>
        public virtual IWDocument GetWDocumentByPath(string strDocumentFullName, bool checkWorkDrive)
        {
            Log.TraceEnter((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);

            IWDocument wDocument = null;
            // true adds the looked-up file to the cache; each exit below disposes its cached
            // Office document.
            var wFile = GetOrAddWAddinFile(null, strDocumentFullName, true);
            
            if (wFile != null)
            {
                //it looks like that WAddinFile could not recognized this file type,so return null document.
                if (wFile.FileType == EnumFileType.Unknown)
                {
                    (wFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                    // Unknown file types return null at once, without trying the online lookup.
                    Log.TraceExit("return null : not supported type.", (int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
                    return null;
                }

                // For drive files, the drive document's profile is returned only when
                // checkWorkDrive is set and the profile exists; otherwise the normal WDocument
                // path is used.
                if (checkWorkDrive && wFile.FileType == EnumFileType.Drive)
                {
                    if (wFile.DriveDocument?.DocumentProfile != null)
                    {
                        Log.TraceExit("Return " + wFile.DriveDocument.DocumentProfile.ID, (int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
                        (wFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                        return wFile.DriveDocument.DocumentProfile;
                    }
                }

                wDocument = wFile?.WDocument; 
                (wFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
            }

            // If WFile Doesn't Work, may be it doesn't exist, try WDOpen
            if (wDocument == null && FileUtil.FileExists(strDocumentFullName) == FileUtil.FileExistsResult.Exists)
            {
                wDocument = GetOnlineDocument(strDocumentFullName);
            }

            Log.TraceExit("Return " + wDocument?.ID + ".", (int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);

            return wDocument;
        }

        /// <summary>
        /// Returns null for a null or empty path before any tracing.
        /// </summary>
        public IWDocument GetOnlineDocument(string strDocumentFullName)
        {
            if (string.IsNullOrEmpty(strDocumentFullName))
                return null;
            Log.TraceEnter((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
            // Evicts any cached entry for the path first, so the command works from a fresh
            // lookup.
            RemoveCachedFile(strDocumentFullName);
            var enumWAttemptFileOperation = IWEnumAttemptFileOperation.GetWDocumentFromPath;
            var localActiveFile = false;
            IWAddinFiles wFiles;
            object vBag;
            // The GetWDocumentFromPath action fills wFiles. A document is taken only when exactly
            // one file comes back.
            OnCommandAction("GetWDocumentFromPath", strDocumentFullName, localActiveFile, ref enumWAttemptFileOperation, out wFiles, out vBag);
            IWDocument wDocument = null;
            if (wFiles != null && wFiles.Count == 1)
            {
                var wFileItem= wFiles.ItemByIndex(0);
                if(wFileItem != null)
                	wDocument = wFileItem.WDocument;
            }
            Log.TraceExit((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
            return wDocument;
        }

        public bool UpdateWindowCaption(object objDocument, string fileName)
        {
            // An empty caption makes the full overload compute one from the file.
            return UpdateWindowCaption(objDocument, fileName, null, string.Empty, false);// try retrieve wdoc for work drive and outlook help profile filepath case
        }

        public bool UpdateWindowCaption(object objDocument, string fileName, IWDocument wDoc)
        {
            return UpdateWindowCaption(objDocument, fileName, wDoc, string.Empty, false);// try retrieve wdoc for work drive and outlook help profile filepath case
        }

        public bool UpdateWindowCaption(object objDocument, string fileName, IWDocument wDoc, string caption, bool bClose)
        {
            // Custom document properties are refreshed before the caption on every call, even when
            // a caption is supplied.
            UpdateCustomDocumentProperties(fileName, wDoc);

            if (string.IsNullOrEmpty(caption))
                caption = GetFileCaption(fileName, objDocument, true);

            // The patcher applies the caption to the Office window; bClose is passed through
            // unchanged.
            return BaseOfficeAppPatcher.UpdateWindowCaption(this.Application, objDocument, fileName, caption, bClose);
        }

        protected virtual void UpdateCustomDocumentProperties(string fileName, IWDocument wDoc = null)
        {
            try
            {
                // Runs only when the application name contains "word", ignoring case; other hosts
                // do nothing.
                if (this.ApplicationName.ToLowerInvariant().Contains("word"))
                {
                    var wCachedFile = GetOrAddWAddinFile(null, fileName);
                    if (wDoc == null)
                    {
                        // Without a supplied document, the cached file's WDocument is used first,
                        // then the document from its NgcFile.
                        wDoc = wCachedFile?.WDocument ?? wCachedFile?.NgcFile?.GetWDocument();
                    }

                    if (wDoc != null)
                    {
                        var officeDocument =
                            (wCachedFile as IWAddinFileCache).CachedOfficeDocument as IWWordDocument;
                        if (officeDocument != null)
                        {
                            //fire OnUpdateCustomDocumentProperties event, third party can cancel the default handling
                            var eventArgs = new WOfficeEventArgs()
                            {
                                DocumentProfile = WDocumentProfile.Parse.Invoke(wDoc),
                                OfficeDocument = wCachedFile.Object,
                                ServerName = wDoc.Server?.Display_name
                            };
                            // When no plug-in host exists, no handler sees the arguments, so
                            // Cancel keeps its initial value.
                            WordPlugInHost.ThisHost?.OnAction(WordPlugInHost.SupportedActions.OnUpdateCustomDocumentProperties, eventArgs);
                            if (eventArgs.Cancel == false)
                                officeDocument.UpdateCustomDocumentProperties(wDoc);
                        }
                    }
                   (wCachedFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                }
            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, so a failure here never stops the caption
                // update or the footer update that follow.
                WProdCloudLog.PublishException(ExceptionType.Error, e, "UpdateCustomDocumentProperties - " + fileName);
                //If file is non-MS ignore the exception. This exception should be handled in the command that updates custom doc properties
            }

        }
        #endregion
        #region Protected Methods


        internal void RemoveSmartDocumentTag(IWAddinFile wAddinFile)
        {
            try
            {
                // Uses the document's own server and falls back to the preferred server when the
                // file has none.
                var imanServer = wAddinFile?.WDocument?.Server;
                if (imanServer == null)
                {
                    imanServer = ServerMgr.PreferredServer;
                }
                if (imanServer != null)
                {
                    var loginUser = imanServer.RestService.LoginUser;
                    if (loginUser != null)
                    {
                        // The login user's email is passed to the patcher with the Office object.
                        // Without a server or login user, nothing is removed.
                        BaseOfficeAppPatcher.RemoveWMailFileProperties(this.Application, wAddinFile?.Object, loginUser.email);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and ignored.
                WProdCloudLog.PublishException((ExceptionType)3, e);
                return;
            }
        }  

        /// <summary>
        /// A live connection counts first, and this check may trigger a reconnect. Otherwise the
        /// answer is the IsReachable flag of the given or preferred server, and false when neither
        /// exists.
        /// </summary>
        public bool IsServerReachable(IWWeldaVoServer imanServer, bool canRefreshUI = true,
            bool refreshToken = true)
        {
            if (IsServerConnect(imanServer, canRefreshUI, refreshToken))
                return true;

            if (imanServer == null)
                imanServer = ServerMgr.PreferredServer;

            if (imanServer == null)
                return false;

            // consider server is reachable if it has value and not initial value
            return imanServer.IsReachable;
        }

        public bool IsServerConnect(IWWeldaVoServer imanServer, bool canRefreshUI = true,
            bool refreshToken = true)
        {
            if (imanServer == null)
                imanServer = ServerMgr.PreferredServer;
            if (imanServer == null)
                return false;

            // An already connected server returns true without any token handling.
            if (imanServer.Connected) return true;

            //In case of connection is reachable yet AutoSignin active, we still need to have the ticket made
            if (refreshToken && imanServer.LastReachableStatus != IWEnumLastReachableStatus.NotSet)
            {
                SnapConnect(imanServer);
            }

            // The result reflects the connection mode after the reconnect attempt.
            return refreshToken && (imanServer.IsConnected == IWEnumConnectionMode.eOnline);
        }

        public void UpdateLinkStreamInfo(IWDocument wDoc, object objOfficeDocument, string fullName)
        {
            if (wDoc == null)
                wDoc = GetWDocumentFromObject(objOfficeDocument, fullName, true);

            // Only documents that have a link and are compound files are touched; all others are
            // left unchanged.
            if (wDoc != null && wDoc.HasWorkSiteLink && wDoc.IsCompoundFile)
            {
                // A missing property gives null, which never equals a built stream, so the profile
                // is rewritten.
                var oldStream = wDoc?.AdditionalProperties?.ItemByName("weldaVoLink")?.Value;

                //Need to get a more accurate Office Object in case it was added from the Navigation Pane
                //-----------------
                var newStream = BaseOfficeAppPatcher.BuildweldaVoStream(
                    this.Application, objOfficeDocument, fullName, oldStream);
                // The comparison ignores case, so streams that differ only in letter case cause no
                // write. A change updates the property, writes the profile to the file's path and
                // evicts the cached entry, so later lookups read the new profile.
                if (String.Compare(oldStream, newStream, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    wDoc.AdditionalProperties.ItemByName("weldaVoLink").Value = newStream;
                    weldaVo.iwCommandUtilities.WDocProfileManager.WriteDocumentProfile(wDoc, wDoc.FilePath);
                    RemoveCachedFile(wDoc.FilePath);
                }

            }
        }

        public void UpdateLinkStreamInfo(IWAddinFile wAddinFile)
        {
            // Unlike the overload above, this one prefers the add-in file's WDocument and builds
            // the stream from its cached Office document's native object.
            IWDocument wDoc = wAddinFile?.WDocument;
            if (wDoc == null)
                wDoc = GetWDocumentFromObject(wAddinFile?.Object, wAddinFile?.FullName, true);

            if (wDoc != null && wDoc.HasWorkSiteLink && wDoc.IsCompoundFile)
            {
                var oldStream = wDoc?.AdditionalProperties?.ItemByName("weldaVoLink")?.Value;

                //Need to get a more accurate Office Object in case it was added from the Navigation Pane
                //-----------------

                var newStream = BaseOfficeAppPatcher.BuildweldaVoStream(
                    this.Application, (wAddinFile as IWAddinFileCache)?.CachedOfficeDocument?.NativeObject, wAddinFile?.FullName, oldStream);
                if (String.Compare(oldStream, newStream, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    wDoc.AdditionalProperties.ItemByName("weldaVoLink").Value = newStream;
                    weldaVo.iwCommandUtilities.WDocProfileManager.WriteDocumentProfile(wDoc, wDoc.FilePath);
                    RemoveCachedFile(wDoc.FilePath);
                }
            }
        }

        /// <summary>
        /// Marks the document as an OLE-link document or a normal document from its current links.
        /// The profile is written only when the Set call returns true.
        /// </summary>
        public void UpdateLinkContentType(IWDocument wDoc, object objOfficeDoc, string fullName)
        {
            // check again: in some case wDoc can be null, and ContainsOleLink and TotalWeldavoLinks may cause exception through the pointer object.
            if (wDoc != null && WOfficeSettings.OleLinking.FeatureEnabled)
            {
                IWOleLinkHandler macroHandler;
                if (objOfficeDoc == null)
                {
                    ((IWIntegratedApplication) OfficeApplication).IsFileOpened(fullName, out IWIntegratedDocument integratedDoc);
                    macroHandler = integratedDoc as IWOleLinkHandler;
                }
                else
                {
                    macroHandler = WOfficeDocumentFactory.CreateOleLinkHandlerByNativeObjects(objOfficeDoc, Application);
                }
                if (macroHandler != null)
                {
                    var addedOleContentType = false;
                    if (macroHandler.ContainsOleLink(wDoc, out IWOleLinkCounts counts))
                    {
                        // Only links counted as WeldaVo links make it an OLE-link document. A
                        // document with only other OLE links, or none, is set to normal.
                        if (counts.TotalWeldavoLinks() > 0)
                        {
                            addedOleContentType = wDoc.SetAsWorkOleLinkDocument();
                        }
                        else
                        {
                            addedOleContentType = wDoc.SetAsNormalDocument();
                        }
                    }
                    else
                    {
                        addedOleContentType = wDoc.SetAsNormalDocument();
                    }
                    
                    if (addedOleContentType)
                    {
                        weldaVo.iwCommandUtilities.WDocProfileManager.WriteDocumentProfile(wDoc, wDoc.FilePath);
                    }
                    (macroHandler as IDisposable)?.Dispose();
                }
            }
        }

        public void UpdateLinkMap(IWAddinFile addinFile)
        {
            // Nothing runs when OLE linking is disabled or the command is missing.
            if (!WOfficeSettings.OleLinking.FeatureEnabled) return; 
            var addinCommand = GetCommandByID("weldaVo.AddinUpdateLinkmap", true);
            if (addinCommand == null)
            {
                Log.TraceExit((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
                return;
            }
            // The UI is hidden before SetBaseInterface configures the command.
            addinCommand.IsUIVisible = false;
            SetBaseInterface(ref addinCommand, true, false);
            // The command runs only if it implements IWAddinFileHandler, and its result is not
            // checked.
            if (addinCommand is IWAddinFileHandler baseHandlerCommand)
            {
                baseHandlerCommand.ActiveFile = addinFile;
                baseHandlerCommand.IntegratedApplication = this.OfficeApplication;
                baseHandlerCommand.ApplicationName = ApplicationName;
                baseHandlerCommand.ApplicationObject = this.Application;
                baseHandlerCommand.ContextItems = this.ContextItems;
                baseHandlerCommand.Execute();
            }
        }

        #endregion

        #region Ribbon menu Support functions

        /// <summary>
        /// Activate the given tab in word
        /// </summary>
        /// <param name="controlID"></param>
        public void ActivateWeldaVoTab(string controlID)
        {
            // Activates the tab with the given control ID through the stored ribbon.
            _ribbon.ActivateTab(controlID);
        }

        /// <summary>
        /// Set default tab in VSTO
        /// </summary>
        public void SetDefaultRibbonTab()
        {
            try
            {
                // The stored default tab is applied once and then cleared by setting it to null,
                // so later calls do nothing until a new default is stored.
                var ribbonName = NgcUtility.GetDefaultRibbonTab();
                if (!string.IsNullOrEmpty(ribbonName))
                {
                    _ribbon?.ActivateTab(ribbonName);
                }
                NgcUtility.SetDefaultRibbonTab(null);

            }
            catch (Exception ex)
            {
                // Errors are logged and not passed to the caller.
                Log.PublishException(ExceptionType.Error, ex);
            }
        }
        #endregion

        #region TaskPanel API implementation

        public void TaskPanelOpen(string documentID)
        {
            // Both context entries are visible only while TaskPanelOpen runs. The finally block
            // removes them even if the action throws.
            this.ContextItems.Add("weldaVo.SelectedWObject", documentID);
            this.ContextItems.Add("weldaVo.CallFromTaskPanel", true);
            try
            {
                this.TaskPanelAction("TaskPanelOpen");
            }
            finally
            {
                this.ContextItems.RemoveByName("weldaVo.SelectedWObject");
                this.ContextItems.RemoveByName("weldaVo.CallFromTaskPanel");
                
            }
        }

        public void TaskPanelCompare(string documentID, string profile)
        {
            Log.TraceEnter((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);

            IWAddinFile activeFile = null;
            try
            {
                // activeFile starts as null, so the active document is always looked up fresh.
                GetActiveDocument4WAddinFile(this.WOptions, ref activeFile);
                //It is needed to get the wDocument to write it to the context items with the correct format
                var wDoc = activeFile.WDocument ?? activeFile.NgcFile?.GetWDocument();
                ContextItems.Add("weldaVo.Compare.RevisedDocument", wDoc);
                ContextItems.Add("weldaVo.NoVersionPrompts", true);
                // The JSON profile is tried first. The ID lookup is used only when that yields
                // nothing and a document ID was given.
                var originalDoc = ((IWAddinJSONProfile)GetNonStandardCommand("IWDocumentFromJSONProfile")).GetIWDocumentFromJSON(profile);
                if (originalDoc == null && !string.IsNullOrEmpty(documentID))
                {
                    originalDoc = weldaVo.iwCommandUtilities.WDocumentManager.GetPartialDocumentInfoFromID(documentID);
                }
                var docProfileOriginal = originalDoc != null
                    ? WDocumentProfile.Parse.Invoke(originalDoc)
                    : null;
                ContextItems.Add("weldaVo.Compare.OriginalDocument", originalDoc);
                var docProfileRevision = wDoc != null ? WDocumentProfile.Parse.Invoke(wDoc) : null;
                // Either profile may be null when its document could not be resolved.
                OnCompareAction("TaskPanelCompare", docProfileOriginal, docProfileRevision);
            }
            finally
            {
                (activeFile as IWAddinFileCache)?.Dispose();
                ContextItems.RemoveByName("weldaVo.NoVersionPrompts");
                ContextItems.RemoveByName("weldaVo.Compare.OriginalDocument");
                ContextItems.RemoveByName("weldaVo.Compare.RevisedDocument");
            }

            Log.TraceExit((int)EnumIWApplication.IW_APPLICATION_WAUTOOFFICE);
        }
        #endregion
    }
}

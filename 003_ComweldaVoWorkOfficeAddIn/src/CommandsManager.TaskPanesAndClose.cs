/*
 * Connects Office host callbacks to the add-in's commands: it applies profiles edited in a task
 * pane, refreshes Word footer fields, hosts command UIs inside custom task panes, raises the
 * OLE-link banner and decides how a closing document is released. The three task-pane handlers
 * share one pattern: look up the command by id, mark its UI visible, call SetBaseInterface, put
 * the host control into the shared ContextItems under "ParentControl", Execute, read back any
 * output, remove the context keys, update the global cache and raise OnUpdateCommandUI. Closing
 * runs through the HandleFileClose overloads, from path checks down to the per-file decision, and
 * ends in _fileReleaseManager. Files that cannot be settled at close time are queued by
 * Request2HandleFileAfterClose, keyed by lower-case path. OnShutdown drains pending releases
 * before it logs out every server.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using weldaVo.Work.Tools;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;

using Task = System.Threading.Tasks.Task;
using weldaVo.Work.Integration;
using weldaVo.Utilities;
using System.Threading.Tasks;
using resx = weldaVo.Common.Properties;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.Work.Integration.Objects;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public partial class CommandsManager
    {
        /// <summary>
        /// handler to be invoked from MS Office integrated application (like Excel, Word or PowerPoint)
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="checkout_info"></param>
        /// <param name="workspace_info"></param>
        public void TaskPanelEditProfile(string profile, string checkout_info, string workspace_info)
        {
            // Declared outside the try so the finally block can dispose the file cache even when
            // resolving or updating the profile throws.
            IWAddinFile wFile = null;
            try
            {
                // Fills wFile with the active Office document; a null result or an image file ends
                // the method before any profile is written.
                GetActiveDocument4WAddinFile(WOptions, ref wFile, false);
                if (wFile == null || wFile.FileType == EnumFileType.Image)
                {
                    Log.Debug(string.Format("abort, reason: null add-in file object or not supported file type ({0})", wFile?.FileType));
                    return;
                }

                string docFullPath = wFile.FullName;
                // The edited profile is written through the "WriteEditedProfile" command; the cast
                // needs that command to implement IWAddinProfileUpdater, otherwise the
                // InvalidCastException is caught below and shown in an error box.
                IWDocument wsDoc = ((IWAddinProfileUpdater)GetNonStandardCommand("WriteEditedProfile")).UpdateProfile(wFile.FullName,
                    profile, checkout_info, workspace_info);

                //For NGC File
                IWNgcFile ngcFile = wFile.NgcFile;
                // The cached NgcFile is checked first, and IsNgcFile is asked only when none is
                // cached; for NGC files the document is rebuilt from the JSON profile, replacing
                // the UpdateProfile result, and a new WNgcFile is stored on the file.
                if (ngcFile != null || NgcUtility.IsNgcFile(wFile.FullName, out ngcFile))
                {
                    wsDoc = WDocProfileManager.CreateEnhancedDocumentObjectFromJSON(profile, null, checkout_info, workspace_info);
                    wFile.NgcFile = new WNgcFile(wsDoc, new Uri(wFile.FullName));
                }

                // The plug-in notification and the caption refresh need a returned document with a
                // non-empty Description; the footer update below runs either way.
                if (wsDoc != null && !string.IsNullOrEmpty(wsDoc.Description))
                {
                    WPlugInHost.ThisHost?.OnNotify(WPlugInHost.SupportedNotifications.DMSProfileUpdate,
                        new WNotificationArgs()
                        {
                            DocumentProfile = WDocumentProfile.Parse(wsDoc),
                            ServerName = wsDoc.Server?.Display_name
                        });

                    UpdateWindowCaption(null, docFullPath, wsDoc);
                }

                // bClearDirtyFlag is false, so a footer change made here leaves the document
                // marked as modified.
                UpdateExistingFieldsInFooter(wFile.FullName, wFile, false);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "TaskPanelEditProfile");
                // The failing action is named "EditProfile" in the localized error text.
                string msg = String.Format(resx.LocalizableResources.ERROR_WORKSITEACTION, "EditProfile");

                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, ex);
                }

            }
            finally
            {
                (wFile as IWAddinFileCache)?.Dispose();
            }
        }

        /// <summary>
        /// Works only on Word documents: a null OfficeApplication, or a document that is not
        /// IWWordDocument, returns at once; the Office document object is disposed when the using
        /// block ends.
        /// </summary>
        public void UpdateExistingFieldsInFooter(string filePath, IWAddinFile addinFile, bool bClearDirtyFlag, bool bHandleOnInsertFooterAction)
        {
            Log.TraceEnter(string.Format("Handle on insert footer action: {0}", bHandleOnInsertFooterAction));
            using (var officeDocument = OfficeApplication?.GetOfficeDocument(filePath, false))
            {
                var wordDocument = officeDocument as IWWordDocument;
                if (wordDocument == null)
                {
                    Log.TraceExit("The document is no Word doc");
                    return;
                }

                // A footer needs either a profile or an NGC file to be built from; with neither,
                // nothing is changed.
                if (addinFile.WDocument == null && addinFile.NgcFile == null)
                {
                    Log.TraceExit("The WDocument is null");
                    return;
                }

                // Saved is read before any change so the dirty flag can later be reset only if the
                // document was clean to begin with.
                bool wasSaved = officeDocument.Saved;
                bool isOnInsertFooterActionCanceled;
                // GetFooterString can report a cancellation itself; the footer is written only
                // when it did not cancel and returned text.
                string footerString = GetFooterString(addinFile, out isOnInsertFooterActionCanceled);

                if (!isOnInsertFooterActionCanceled && !string.IsNullOrEmpty(footerString))
                {
                    // When requested, the insert-footer notification gets a second chance to
                    // cancel, and its answer replaces the earlier flag.
                    if (bHandleOnInsertFooterAction)
                    {
                        bool cancel;
                        NotifyOnInsertFooter(addinFile, EventOrigin.Windows4WorkAddin, out cancel);
                        isOnInsertFooterActionCanceled = cancel;
                    }

                    if (!isOnInsertFooterActionCanceled)
                    {
                        Log.Debug("Update custom properties and footer");
                        // Custom document properties are updated first, then the footer fields are
                        // refreshed from footerString.
                        UpdateCustomDocumentProperties(filePath);
                        wordDocument.UpdateweldaVoFooterFields(footerString);

                        // Example: a clean document (wasSaved true) becomes dirty through the
                        // footer update and bClearDirtyFlag is true, so Saved is set back to true;
                        // a document that was already dirty stays dirty.
                        if (bClearDirtyFlag && !officeDocument.Saved && wasSaved)
                        {
                            officeDocument.Saved = true; // workaround because our footer changes make the document dirty
                        }
                    }
                }
                else
                {
                    Log.Debug("The footer is empty");
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Defaults to clearing the dirty flag and always lets the insert-footer notification
        /// cancel the update.
        /// </summary>
        public void UpdateExistingFieldsInFooter(string filePath, IWAddinFile addinFile, bool bClearDirtyFlag = true)
        {
            UpdateExistingFieldsInFooter(filePath, addinFile, bClearDirtyFlag, true);
        }

        public void TaskPanelNavigate(string start_object)
        {
        }

        public void TaskPanelReplaceClauses(string clauses)
        {
            // Replaces the current selection in the host application with the supplied clauses
            // text.
            Patcher.BaseOfficeAppPatcher.ReplaceSelectedContents(Application, clauses);
        }

        /// <summary>
        /// Routes the control id through OnMSOfficeAction with a default file-operation value and
        /// bExecuteAction true; the files, active document and flags it hands back are discarded.
        /// </summary>
        private void TaskPanelAction(string controlId)
        {
            IWEnumAttemptFileOperation fileOperationAllowed = default(IWEnumAttemptFileOperation);
            bool bExecuteAction = true;

            IWAddinFiles wFiles;
            object activeDoc;
            OnMSOfficeAction(controlId, false, ref fileOperationAllowed, out wFiles, out activeDoc, ref bExecuteAction);
        }

        /// <summary>
        /// The plug-in host sees the compare arguments first and can set Cancel; only when it does
        /// not is the WorkSite action run for controlId.
        /// </summary>
        public void OnCompareAction(string controlId, IWDocumentProfile originalProfile, IWDocumentProfile revisedProfile)
        {
            IWEnumAttemptFileOperation fileOperationAllowed = default(IWEnumAttemptFileOperation);
            object threadArg = Patcher.BaseOfficeAppPatcher.CompareSupportedAction(Application);
            WDocumentCompareEventArgs wCompareArgs = new WDocumentCompareEventArgs()
            {
                OriginalDocumentProfile = originalProfile,
                RevisedDocumentProfile = revisedProfile
            };
            IWWeldaVoServer wServer = null;
            // The server comes from the original profile, else from the revised one, else the
            // preferred server; example: original null and revised set gives a lookup by the
            // revised library and ID, and if that lookup returns null, PreferredServer is used.
            if (originalProfile != null)
            {
                wServer = ServerMgr.GetServer(new WObject(originalProfile.DocumentLibrary, originalProfile.DocumentID));
            }
            else if (revisedProfile != null)
            {
                wServer = ServerMgr.GetServer(new WObject(revisedProfile.DocumentLibrary, revisedProfile.DocumentID));
            }

            if (wServer == null)
            {
                wServer = ServerMgr.PreferredServer;
            }
            wCompareArgs.ServerName = wServer?.Display_name;

            // threadArg, the value CompareSupportedAction returned for this application, is handed
            // to the host unchanged.
            WPlugInHost.ThisHost?.OnAction(threadArg, wCompareArgs);
            if (!wCompareArgs.Cancel)
            {
                IWAddinFiles wFiles;
                object activeDoc;
                OnWorkSiteAction(controlId, false, ref fileOperationAllowed, out wFiles, out activeDoc);
            }
        }

        public void OnAddCustomTaskPane(string rid, UserControl host, ref int displayedItemCount)
        {
            Log.TraceEnter();
            try
            {
                // An unknown rid leaves displayedItemCount as the caller passed it and shows
                // nothing.
                IWAddinBaseInterface3 wAddinBaseInterface = GetCommandByID(rid, true);
                if (wAddinBaseInterface == null)
                {
                    Log.TraceExit();
                    return;
                }

                wAddinBaseInterface.IsUIVisible = true;
                SetBaseInterface(ref wAddinBaseInterface, true, false);

                // The host control reaches the command only through ContextItems, so it must be
                // added before Execute and removed afterwards, so the entry does not stay behind
                // for the next command.
                ContextItems.Add("ParentControl", host);
                wAddinBaseInterface.Execute();
                // The command may publish an offline document count; when present it is converted
                // to int and returned through displayedItemCount, otherwise the caller's value
                // stays.
                object obj = ContextItems.ObjectByName("weldaVo.OfflineDocumentCount");
                if (obj != null)
                {
                    displayedItemCount = Convert.ToInt32(obj);
                }
                ContextItems.RemoveByName("ParentControl");
                ContextItems.RemoveByName("weldaVo.OfflineDocumentCount");
                // The cache and command UI are refreshed after Execute, since running the command
                // can change its state.
                UpdateGlobalCache(wAddinBaseInterface);
                OnUpdateCommandUI?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                string msg = string.Format(resx.LocalizableResources.ERROR_WORKSITEACTION, rid);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, ex);
                }
            }
            Log.TraceExit();
        }

        public void OnAddOrUpdateCustomTaskPane(string rid, UserControl host, string fileName)
        {
            Log.TraceEnter();
            try
            {
                // Same add-and-execute pattern as OnAddCustomTaskPane, but the command is first
                // bound to the file named by fileName.
                IWAddinBaseInterface3 wAddinBaseInterface = GetCommandByID(rid, true);
                if (wAddinBaseInterface == null)
                {
                    Log.TraceExit();
                    return;
                }

                wAddinBaseInterface.IsUIVisible = true;
                SetBaseInterface(ref wAddinBaseInterface, true, false);

                IWAddinFile wFile = null;
                IWAddinFileHandler wAddinFileHandler = wAddinBaseInterface as IWAddinFileHandler;
                if (wAddinFileHandler != null)
                {
                    // Only commands that implement IWAddinFileHandler get a file, looked up or
                    // added by path alone, with no Office document object.
                    wFile = GetOrAddWAddinFile(null, fileName);
                    wAddinFileHandler.ActiveFile = wFile;
                }
                ContextItems.Add("ParentControl", host);
                wAddinBaseInterface.Execute();

                ContextItems.RemoveByName("ParentControl");

                (wFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                UpdateGlobalCache(wAddinBaseInterface);
                OnUpdateCommandUI?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                string msg = string.Format(resx.LocalizableResources.ERROR_WORKSITEACTION, rid);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, ex);
                }
            }
            Log.TraceExit();
        }

        public void OnUpdateCustomTaskPane(string rid, UserControl host, ref bool closeTaskPane)
        {
            Log.TraceEnter();
            try
            {
                // Same flow as OnAddCustomTaskPane, but the offline count is used to decide
                // whether the pane should close.
                IWAddinBaseInterface3 wAddinBaseInterface = GetCommandByID(rid, true);
                if (wAddinBaseInterface == null)
                {
                    Log.TraceExit();
                    return;
                }

                wAddinBaseInterface.IsUIVisible = true;
                SetBaseInterface(ref wAddinBaseInterface, true, false);

                ContextItems.Add("ParentControl", host);
                wAddinBaseInterface.Execute();
                object obj = ContextItems.ObjectByName("weldaVo.OfflineDocumentCount");
                // closeTaskPane is set only when a count was published and equals 0; example: 0
                // closes the pane, while 3 or no value leaves the caller's flag untouched.
                if ((obj != null) && (Convert.ToInt32(obj) == 0))
                {
                    closeTaskPane = true;
                }
                ContextItems.RemoveByName("ParentControl");
                ContextItems.RemoveByName("weldaVo.OfflineDocumentCount");
                UpdateGlobalCache(wAddinBaseInterface);
                OnUpdateCommandUI?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                string msg = string.Format(resx.LocalizableResources.ERROR_WORKSITEACTION, rid);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, ex);
                }
            }
            Log.TraceExit();
        }

        public virtual void HandleOleLinksOnOpen(IWAddinFile addinFile)
        {
            Log.TraceEnter();
            try
            {
                bool isCommandVisibleAndEnabled = false;
                if (addinFile == null)
                {
                    Log.TraceExit("abort, reason: null addinFile object");
                    return;
                }
                // Command id of the banner shown for documents that contain links to files.
                string rid = "weldaVo.LinksToFilesBanner";
                IWAddinBaseInterface3 wAddinBaseInterface = GetCommandByID(rid, true);
                if (null == wAddinBaseInterface)
                {
                    Log.TraceExit("abort, reason: null command object");
                    return;
                }

                wAddinBaseInterface.IsUIVisible = true;
                SetBaseInterface(ref wAddinBaseInterface, true, false);

                IWAddinFileHandler wAddinFileHandler = wAddinBaseInterface as IWAddinFileHandler;
                if (wAddinFileHandler != null)
                {
                    wAddinFileHandler.ActiveFile = addinFile;
                    // The banner needs a command that is both visible and enabled for this file; a
                    // command that does not implement IWAddinFileHandler leaves the flag false and
                    // the method stops.
                    isCommandVisibleAndEnabled = wAddinFileHandler.Visible && wAddinFileHandler.Enabled;
                }
                // The global cache is updated even when the command turns out to be disabled.
                UpdateGlobalCache(wAddinBaseInterface);

                if (!isCommandVisibleAndEnabled)
                {
                    Log.TraceExit("abort, reason: command disabled");
                    return;
                }

                // Reuses the cached Office document when it implements IWOleLinkHandler; otherwise
                // a handler is created here and marked so it is disposed at the end.
                IWOleLinkHandler oleLinkHandler = (addinFile as IWAddinFileCache).CachedOfficeDocument as IWOleLinkHandler;
                bool cacheOleLinkHandler = false;
                if (null == oleLinkHandler)
                {
                    oleLinkHandler = WOfficeDocumentFactory.CreateOleLinkHandler(OfficeApplication, addinFile?.FullName);
                    cacheOleLinkHandler = true;
                }
                if (null != oleLinkHandler)
                {
                    // The profile comes from the drive document first, falling back to the cached
                    // WDocument.
                    IWDocument wDoc = (addinFile.DriveDocument?.DocumentProfile) ?? (addinFile as IWAddinFileCache)?.CachedWDocument;
                    IWOleLinkCounts olinkCounts;
                    if (null != wDoc && oleLinkHandler.ContainsOleLink(wDoc, out olinkCounts))
                    {
                        // With at least one link and content_type not yet "5", the profile is
                        // switched to "5" and stored: image files through
                        // SetAsWorkOleLinkDocument, other files by writing the profile to
                        // wDoc.FilePath.
                        if (0 < olinkCounts.TotalWeldavoLinks() && wDoc.content_type != "5")
                        {
                            wDoc.content_type = "5";
                            if (addinFile.FileType == EnumFileType.Image)
                            {
                                addinFile.DriveDocument?.SetAsWorkOleLinkDocument();
                            }
                            else
                            {
                                WDocProfileManager.WriteDocumentProfile(wDoc, wDoc.FilePath);
                            }
                        }
                        Log.Debug("request to show OLE linking task pane");
                        // The banner is requested whenever ContainsOleLink reports links, even
                        // when the content type was already set.
                        OnCommandFired?.Invoke(this, new CommandIDArgs(rid));
                    }
                    // Only a handler created by this method is disposed; a reused one stays with
                    // the cached document.
                    if (cacheOleLinkHandler)
                    {
                        (oleLinkHandler as IDisposable)?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the task-pane handlers, failures here are only published to the log; no
                // error box is shown.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "");
            }
            Log.TraceExit();
        }

        public void RequestShutdown()
        {
            // IsShutDown is set before the backstage menu is told, and OnShutdown checks it so
            // this work runs once.
            IsShutDown = true;

            var backstageViewMenu = GetWSBackstageViewOpenMenu();
            backstageViewMenu?.OnShutDown();
        }

        /// <summary>
        /// OnShutdown happens when we exit from MS Office Integrated Apps (like Excel, Word or PowerPoint)
        /// </summary>
        public void OnShutdown()
        {
            if (!IsShutDown)
            {
                RequestShutdown();
            }

            // With the close timer, pending files are handled directly; otherwise the release
            // queue is marked complete and WaitAll blocks until _releaseTask has processed what is
            // left, so releases finish before servers are logged out below.
            if (_handleCloseWithTimer)
            {
                OnHandlingPendingFiles(true);
            }
            else
            {
                _toReleaseFile.CompleteAdding();
                Task.WaitAll(_releaseTask);
            }

            // After releases, the plug-in host is told, side-menu browser preloading is turned
            // off, every server is logged out and the ribbon reference is dropped.
            WPlugInHost.ThisHost?.OnShutdown();
            iwForms.WBrowserPreloaders.Instance?.DisablePreloading(EBrowserPreloaderTypes.SideMenu);

            LogoutAllServers();
            _ribbon = null;
        }

        private void LogoutAllServers()
        {
            IWWeldaVoServers wServers = ServerMgr.AllServers;
            // Nothing happens when there are no servers; when there are, ServerMgr.Clear runs even
            // if no logout event is configured.
            if (wServers != null && wServers.Count > 0)
            {
                IWEvent logoutServersEvent = _wsEvents?.ItemByEventId(LOGOUT_ALL_SERVERS_EVENT_NAME);
                if (logoutServersEvent != null)
                {
                    // The logout handler is created from the assembly name and OnAction of the
                    // configured logout event, and must implement IWAddinLogout.
                    object rlObject = _miscUtils.CreateInstance(logoutServersEvent.AssemblyName, logoutServersEvent.OnAction, true);
                    if (rlObject != null)
                    {
                        ((IWAddinLogout)rlObject)?.LogoutServers(wServers);
                        foreach (IWWeldaVoServer wServer in wServers)
                        {
                            // FireChangeEvent is unsubscribed from each server after logout,
                            // before the server list is cleared.
                            wServer.ServerStatusChanged -= FireChangeEvent;
                        }
                    }
                }
                ServerMgr.Clear();
            }
        }
        public virtual bool HandleFileClose(object objDocumentBeingClosed,
    string strDocumentBeingClosed,
    ref bool Cancel,
    ref IWCommandExecuteStatus ExecStatus,
    bool ignoreInUsedFile = false,
    bool protectedClose = false)
        {
            // Same as the full overload with no newly opened document.
            return HandleFileClose(objDocumentBeingClosed,
                strDocumentBeingClosed,
                string.Empty,
                ref Cancel,
                ref ExecStatus,
                ignoreInUsedFile,
                protectedClose);
        }
        public virtual bool HandleFileClose(object objDocumentBeingClosed,
            string strDocumentBeingClosed,
            string strDocumentNewlyOpened,
            ref bool Cancel,
            ref IWCommandExecuteStatus ExecStatus,
            bool ignoreInUsedFile = false,
            bool protectedClose = false)
        {
            Log.TraceEnter();
            Log.Debug(string.Format("closing document {0}, activeness: {1}", strDocumentBeingClosed, Patcher.BaseOfficeAppPatcher.IsActiveDocument(Application, objDocumentBeingClosed)));
            bool isHandled = false;

            // With neither a document object nor a path there is nothing to close; false leaves
            // the work to others.
            if (objDocumentBeingClosed == null && string.IsNullOrEmpty(strDocumentBeingClosed))
            {
                Log.TraceExit();
                return isHandled; // false
            }

            // Closing a path that is being reopened, compared ignoring case ("C:\A.docx" equals
            // "c:\a.docx"), returns false so the after-close handling deals with it.
            if (!string.IsNullOrEmpty(strDocumentNewlyOpened) && string.Compare(strDocumentNewlyOpened, strDocumentBeingClosed, StringComparison.OrdinalIgnoreCase) == 0)
            {
                Log.TraceExit(isHandled.ToString());
                return isHandled; // let the AFTER CLOSE event handle this for sure
            }

            // FileExists returning 0 means the file is gone, so there is nothing to release and
            // the close counts as handled with status NotChanged.
            if (FileUtil.FileExists(strDocumentBeingClosed) == 0) // if the file does not exist, we can safely return true
            {
                ExecStatus = IWCommandExecuteStatus.NotChanged;
                isHandled = true;
                Log.TraceExit(isHandled.ToString());
                return isHandled;
            }
            // Any cached entry for this path is dropped before the file object is fetched.
            RemoveCachedFile(strDocumentBeingClosed);
            IWAddinFile wFile = GetOrAddWAddinFile(objDocumentBeingClosed, strDocumentBeingClosed, false);

            IWDocument otherSide = null;
            if (!string.IsNullOrEmpty(strDocumentNewlyOpened))
            {
                otherSide = GetWDocumentFromObject(null, strDocumentNewlyOpened, false);
            }
            // When the newly opened document has the same profile ID (ignoring case) as the
            // closing one, it is the same managed document under another path; the cached Office
            // document is released and false hands the work to after-close handling.
            if (otherSide != null)
            {
                IWDocument existingSide = wFile.WDocument;
                if (existingSide != null && string.Compare(otherSide.ID, existingSide.ID, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    (wFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                    Log.TraceExit($"HandleFileClose will not handle closing the file '{strDocumentBeingClosed}' due to the file was reopened as '{strDocumentNewlyOpened}'.");
                    return false; // we let AFTER close to handle this
                }
            }

            // The file leaves the opened-files list only when the close was handled, not cancelled
            // and left NotChanged; in every case that reaches here, the cached Office document is
            // released.
            isHandled = HandleFileClose(wFile, ref Cancel, ref ExecStatus, ignoreInUsedFile, protectedClose);
            if (isHandled && !Cancel && ExecStatus == IWCommandExecuteStatus.NotChanged)
            {
                RemoveFromOpenedFiles(wFile);
            }
            (wFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
            Log.TraceExit("return : " + isHandled);
            return isHandled;
        }

        public virtual bool HandleFileClose(IWAddinFile wFile, ref bool Cancel, ref IWCommandExecuteStatus ExecStatus,
            bool ignoreInUsedFile = false, bool protectedClose = false)
        {
            if (wFile == null)
                return false;

            Log.TraceEnter();
            bool isHandled = false;

            try
            {
                IWDocument wDoc = wFile.WDocument;

                // With no profile, a plain file is not handled (false) while an image file counts
                // as handled (true).
                if(wDoc == null && wFile.FileType == EnumFileType.File)
                {
                    Log.TraceExit();
                    return false;
                }

                if(wDoc == null && wFile.FileType == EnumFileType.Image)
                {
                    Log.TraceExit();
                    return true;
                }

                if (wDoc != null && !wDoc.IsVirtual)
                {
                    // A non-virtual file that is both flagged read-only and read-only on disk
                    // needs no release, so NotChanged is returned at once.
                    if (wFile.ReadOnly && FileUtil.IsReadOnly(wFile.FullName))
                    {
                        ExecStatus = IWCommandExecuteStatus.NotChanged;
                        Log.TraceExit("file is read only");
                        return true;
                    }
                    else
                    {
                        // When the server is unreachable the close is marked Cancelled yet
                        // reported as handled, and the file is kept under monitoring so it can be
                        // released later.
                        if (!IsServerReachableByFile(wFile, false))
                        {
                            ExecStatus = IWCommandExecuteStatus.Cancelled; // cancelled because of network being offline
                            MonitorFiles2Close(wFile);
                            Log.TraceExit(string.Format("HandleFileClose::currently offline, can't handle closing the file '{0}'", wFile.FullName));
                            return true;
                        }
                    }
                }

                // In a protected close no message is shown, EditProfile is not fired and the
                // result is ignored; otherwise missing required fields cancel the close and return
                // false.
                if (MissingCoreRequiredFields(wDoc, !protectedClose, protectedClose) && !protectedClose)
                {
                    Cancel = true;
                    Log.TraceExit("MissingCoreRequiredFields");
                    return false; // we let AFTER close make user active
                }

                // Virtual documents that are not portable go through HandleOnlineVirtualFile,
                // which decides the result alone.
                if (wDoc != null && wDoc.IsVirtual && !WPortableManager.IsPortableDocument(wDoc))
                {
                    isHandled = HandleOnlineVirtualFile(wFile, ref Cancel, ref ExecStatus);
                    Log.TraceExit();
                    return isHandled;
                }

                bool NoSaveNeeded;
                NotifyFileBeforeClose(wFile, out NoSaveNeeded);
                // When the before-close notification says no save is needed, the close is done,
                // unless ExecStatus is already Failed.
                if (ExecStatus != IWCommandExecuteStatus.Failed && NoSaveNeeded)
                {
                    Log.TraceExit("Don't need to save " + wFile.FullName + " before close. ");
                    return true;
                }

                // In timer mode, _blockTimerOnClosingPortableFile is set only while
                // HandlePortableOriginalFile runs.
                if (_handleCloseWithTimer)
                {
                    _blockTimerOnClosingPortableFile = true;
                }

                HandlePortableOriginalFile(wFile, ref Cancel, ref ExecStatus);

                if (_handleCloseWithTimer)
                {
                    _blockTimerOnClosingPortableFile = false;
                }

                // A user cancel or a cancelled checkout stops here, before the file is released.
                if ((Cancel == true) || (ExecStatus == IWCommandExecuteStatus.CheckoutCancelled))
                {
                    // User cancelled out of operation, no further processing to do.
                    Log.TraceExit("Handle File Close of " + wFile.FullName + " was canceled");
                    return false;
                }

                // The release manager makes the final decision and may change Cancel and
                // ExecStatus.
                isHandled = _fileReleaseManager.ReleaseExistingFile(wFile, wFile.FullName, ref Cancel, ref ExecStatus, ignoreInUsedFile);
            }
            catch (System.Runtime.InteropServices.COMException compEx)
            {
                // A COMException with this one error code is swallowed without logging or a
                // message; any other is logged and shown, and the result stays false.
                if (compEx.ErrorCode != -2146827284)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, compEx, string.Empty);
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(String.Format(resx.LocalizableResources.ERROR_OFFICEACTION, "OnCloseDocument"), compEx);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(String.Format(resx.LocalizableResources.ERROR_OFFICEACTION, "OnCloseDocument"), ex);
                }
            }
            Log.TraceExit("return : " + isHandled);
            return isHandled;
        }

        public virtual bool Request2HandleFileAfterClose(object objDocumentBeingClosed, string strDocumentBeingClosed, ref bool Cancel, ref IWCommandExecuteStatus ExecStatus)
        {
            Log.TraceEnter();
            RemoveCachedFile(strDocumentBeingClosed);
            IWAddinFile wFile = GetOrAddWAddinFile(objDocumentBeingClosed, strDocumentBeingClosed, false);
            MonitorFiles2Close(wFile); // keep monitoring this file
            EnqueueFile(wFile);
            ExecStatus = IWCommandExecuteStatus.NotChanged;
            Log.TraceExit();
            return true;
        }

        protected void EnqueueFile(IWAddinFile wFile)
        {
            // Log when the files are being enqueued.
            DateTime dt = DateTime.Now;
            Log.Debug(string.Format("enqueued request to handle file after close - {0}, {1}", dt, wFile.FullName));
            try
            {
                // Keys are the lower-invariant path, so "C:\Docs\A.docx" and "c:\docs\a.docx"
                // share one entry; a duplicate is only warned about and keeps its first timestamp.
                if (!_aFilesRequested2HandleAfterClose.ContainsKey(wFile.FullName.ToLowerInvariant()))
                {
                    _aFilesRequested2HandleAfterClose.Add(wFile.FullName.ToLowerInvariant(), dt); // save path as lower to prevent double-including files with differnt cases in name
                }
                else
                {
                    Log.Warn("Request2HandleFileAfterClose - Key already exists in file list <" + wFile.FullName.ToLowerInvariant() + ">");
                }
            }
            catch (Exception ex)
            {
                // Failures are published and swallowed so the close path goes on.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message);
            }
        }

        public bool MissingCoreRequiredFields(IWDocument wDoc, bool showMsg = true, bool protectedClose = false)
        {
            Log.TraceEnter();
            // The check applies only to a profile with a file path whose file is writable, has
            // missing required fields and is open in Office.
            if ((wDoc != null) && (!string.IsNullOrEmpty(wDoc.FilePath)) && (!FileUtil.IsReadOnly(wDoc.FilePath)) && (wDoc.MissedRequiredFields) && (OfficeApplication.GetOfficeDocument(wDoc.FilePath, false) != null))
            {
                // A further condition is that the file was modified or the profile does not allow
                // Close; otherwise fields may stay empty.
                if (WDocumentManager.IsWorkSiteFileModified(wDoc.FilePath, WOptions) || !wDoc.IsOperationAllowed(IWEnumFileOperation.Close))
                {
                    IWWeldaVoServer wServer = ServerMgr.GetServer(wDoc);

                    if (wServer == null)
                    {
                        // With no server found, the fields cannot be listed, so the result is
                        // false.
                        Log.Warn("Unable to locate the server for wDoc " + wDoc.ID + ".");
                        Log.TraceExit();
                        return false;
                    }

                    // An unreachable server also returns false, so the close is not blocked.
                    if (wServer.LastReachableStatus == IWEnumLastReachableStatus.ServerUnreachable)
                    {
                        // Server is not reachable, so we cannot provide a dialog listing required fields.  Instead, we will handle this check on the next close
                        //     when we have the info about the unreachable server.
                        return false;
                    }

                    StringBuilder reqAttrs = new StringBuilder();

                    // The preferred server uses the cached _captionInfos; for any other server,
                    // captions are fetched from it on the first missing field.
                    IWCaptionInfos wsCaptions = (wServer == ServerMgr.PreferredServer) ? _captionInfos : null;

                    foreach (WSProfileAttributeID pAttr in wDoc.RequiredFields)
                    {
                        object attrVal = wDoc.GetAttributeValueByID(pAttr);
                        // A null value or one whose string form is empty counts as missing.
                        if ((attrVal == null) || (string.IsNullOrEmpty(attrVal.ToString())))
                        {
                            if (reqAttrs.Length > 0)
                            {
                                reqAttrs.Append(", ");
                            }
                            if (wsCaptions == null)
                            {
                                wsCaptions = wServer.Captions;
                            }

                            if (wsCaptions != null)
                            {
                                // The attribute name with "imProfile" removed is both the caption
                                // ID and the fallback label, so a name of the form imProfileX is
                                // shown as X when no caption exists.
                                reqAttrs.Append(wsCaptions.GetLabelByID(pAttr.ToString().Replace("imProfile", ""), pAttr.ToString().Replace("imProfile", "")));
                            }
                            else
                            {
                                reqAttrs.Append(pAttr.ToString().Replace("imProfile", ""));
                            }
                        }
                    }

                    // True is returned only when at least one field is missing; the message
                    // depends on showMsg, and the EditProfile command is fired unless this is a
                    // protected close.
                    if (reqAttrs.Length > 0)
                    {
                        if (showMsg)
                        {
                            iwMessageBox.Show(string.Format(resx.LocalizableResources.MISSING_REQUIRED_FIELDS, reqAttrs.ToString()),
                            resx.LocalizableResources._WELDAVO_NORMAL,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                        }
                        if (!protectedClose)
                        {
                            RaiseCommandFiredEvent(wDoc, "weldaVo.EditProfile");
                        }
                        Log.TraceExit();
                        return true;
                    }
                }
            }
            Log.TraceExit();
            return false;
        }
    }
}

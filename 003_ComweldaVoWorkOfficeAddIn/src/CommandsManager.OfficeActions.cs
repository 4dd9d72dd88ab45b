/*
 * Dispatches Office ribbon command ids and add-in command ids to add-in command objects, and runs
 * caption and print-audit handlers for single files. OnMSOfficeAction first filters built-in
 * command ids through a one-shot native flag, a re-entry check, a foreign-container check and
 * passive mode, and redirects several save variants to dedicated routines. For the remaining ids,
 * and for every id passed to OnAction, it looks up a command object and tries a fixed chain of Is*
 * handlers; the first handler whose interface the object implements claims the command, and
 * HandleBaseInterface is the fallback. Both entry points hold _thisLock and pair
 * EnterOfficeEventHandling with LeaveOfficeEventHandling in a finally block. GetFileCaption and
 * FilePrintOut each create their handler on first use, keep it in a field, and refresh it with
 * SetBaseInterface before every run.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using IW = weldaVo.IWInterfaces;
using IWAddinInterfaces = Com.weldaVo.IWAddinInterfaces;
using iwAddinObjects = Com.weldaVo.iwAddinObjects;
using weldaVo.HostAddIn.WorkOfficeAddin;
using weldaVo.HostAddIn.WorkOfficeAddin.Patcher;
using weldaVo.Common.Properties;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace Com.weldaVo.WorkOfficeAddIn
{
    using weldaVo = global::weldaVo;

    public partial class CommandsManager : IWAddinInterfaces.IWAddinCommon, IW.IWTaskPanelActionHandler
    {
        #region IWAddinCommon

        /// <summary>
        /// Entry point for built-in Office command ids. Cancel is returned to the caller: it starts
        /// false, stays false on every early filter return, and becomes true once a command object
        /// for the id is found, after which handlers may change it again.
        /// </summary>
        public virtual void OnMSOfficeAction(string id, bool uiVisible, ref IW.IWEnumAttemptFileOperation op, out IWAddinInterfaces.IWAddinFiles wFiles4Op, out object tag4Op, ref bool Cancel)
        {
            weldaVo.Utilities.Log.TraceEnter();
            // OnAction locks the same _thisLock, so an Office command and an add-in command never
            // run their dispatch at the same time.
            lock (_thisLock)
            {
                // The out values are set before any branch so that every early return leaves them
                // defined, as null with Cancel false.
                Cancel = false;
                wFiles4Op = null;
                tag4Op = null;

                // One-shot flag: it is consumed and cleared here, so only the next call is let
                // through untouched and later calls are dispatched normally.
                if (ExecuteNativeMso)
                {
                    ExecuteNativeMso = false;
                    weldaVo.Utilities.Log.TraceExit(string.Format("execute native mso for '{0}'; cancel = {1}", id, Cancel));
                    return;
                }
                // Re-entry guard: while another Office event is still being handled, a nested
                // FileOpen or FileSave is cancelled outright; other ids continue below.
                if(IsInOfficeEventHandling())
                {
                    if(string.Compare(id, "FileOpen", StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(id, "FileSave", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Cancel = true;
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }
                }

                IWAddinInterfaces.IWAddinFile wsFile = null;
                bool bNeedDispose = false;

                try
                {
                    // bNeedDispose records whether entering returned a positive value, and the
                    // finally block calls LeaveOfficeEventHandling only in that case, keeping
                    // enter and leave paired.
                    bNeedDispose = EnterOfficeEventHandling() > 0;
                    //for EDMS-17869
                    //compare with current APP, if app user interactive with is different 
                    //with the app we nitialise with, we just ignore the command
                    if (OfficeApplication.IsOperatingInsideOtherContainer())
                    {
                        // A matching id returns with Cancel still false, so the add-in takes no
                        // part in that command.
                        if (string.Compare(id, "FileOpen", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FilePrint", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSave", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAs", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSendAsAttachment", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileEmailAsPdfEmailAttachment", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileEmailAsXpsEmailAttachment", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsWordDocx", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsWordDotx", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsWord97_2003", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsOtherFormats", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsPowerPointPptx", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsPowerPointPpsx", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsPowerPoint97_2003", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsExcelXlsx", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsExcelXlsxMacro", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsExcelXlsb", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsExcel97_2003", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "UpgradeDocument", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "UpgradeWorkbook", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "UpgradePresentation", StringComparison.OrdinalIgnoreCase) == 0
                             // v-Visio file save variants
                             || string.Compare(id, "SaveAsVSDX", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "SaveAsVSD", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "SaveAsVSTX", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "SaveAsVSDM", StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(id, "FileSaveAsOtherFormats", StringComparison.OrdinalIgnoreCase) == 0
                            )
                        {
                            weldaVo.Utilities.Log.TraceExit($"ribbonID : {id} will not be handled within other application(s).");
                            return;
                        }
                    }

                    // FileSaveAs and FileOpen are left to the native command when built-in
                    // operations are enabled or the add-in is passive; Cancel stays false.
                    if (string.Compare(id, "FileSaveAs", StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(id, "FileOpen", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (_bEnableInvokeBuildInOp || IsPassiveMode())
                        {
                            weldaVo.Utilities.Log.TraceExit($"ribbonID : {id} will invoke the native command.");
                            return;
                        }
                    }

                    // OnFileSaveWithDefaultCancellation may set Cancel and returns either nothing,
                    // which ends the dispatch, or another command id. For example, a returned id
                    // of "X" replaces id, and the rest of this method then runs as if "X" had been
                    // invoked.
                    if (string.Compare(id, "FileSave", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        string asWMLKey = OnFileSaveWithDefaultCancellation(uiVisible, ref Cancel);
                        if (string.IsNullOrEmpty(asWMLKey))
                        {
                            weldaVo.Utilities.Log.TraceExit();
                            return;
                        }
                        id = asWMLKey;
                    }
                    // Sending as an attachment is handled entirely by its own routine, which may
                    // change Cancel.
                    if (string.Compare(id, "FileSendAsAttachment", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        OnFileSendAsAttachment(id, uiVisible, ref Cancel);
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }
                    // These save variants return here with Cancel false, even though the
                    // foreign-container list above also names some of them.
                    if (string.Compare(id, "SaveAsVSDX", StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(id, "SaveAsVSTX", StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(id, "FileSaveAsOtherFormats", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }
                    // for EDMS-15212, EDMS-27

                    if (string.Compare(id, "UpgradeDocument", StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(id, "UpgradeWorkbook", StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(id, "UpgradePresentation", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Document, workbook and presentation upgrade commands all go through the
                        // same conversion routine.
                        OnActionConvert(uiVisible, ref Cancel);
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }

                    // for EDMS-363
                    if (string.Compare(id, "FileEmailAsPdfEmailAttachment", StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(id, "FileEmailAsXpsEmailAttachment", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Cancel is not passed here, so it keeps its initial false value when this
                        // branch returns.
                        OnFileEmailAsPdfEmailAttachment(id, uiVisible);
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }

                    // for EDMS-11646
                    if (string.Compare(id, "ReviewEndReviewPowerPoint", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Ending a review is delegated, and that routine may change Cancel.
                        OnEndReview(ref Cancel);
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }

                    // check save as format types
                    int saveAs = -1;
                    // Maps three Save As ids to raw values that are cast to
                    // IW.IWEnumSaveDisposition below; for example FileSaveAsWord97_2003 gives 2. A
                    // value of -1 means no id matched and the method continues.
                    if (string.Compare(id, "FileSaveAsWordDocx", StringComparison.OrdinalIgnoreCase) == 0)
                        saveAs = 0;
                    else if (string.Compare(id, "FileSaveAsWordDotx", StringComparison.OrdinalIgnoreCase) == 0)
                        saveAs = 3;
                    else if (string.Compare(id, "FileSaveAsWord97_2003", StringComparison.OrdinalIgnoreCase) == 0)
                        saveAs = 2;
                    if (saveAs >= 0)
                    {
                        // SaveToweldaVo requires this flag by reference, but its value is not read
                        // afterwards. wsFile is still null at this point.
                        bool m_Cancel8DocUpdate = false;
                        SaveToweldaVo(wsFile, null, (IW.IWEnumSaveDisposition)saveAs, uiVisible, string.Empty, ref Cancel, ref m_Cancel8DocUpdate);
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }

                    // For every id except FileOpen and FileSaveAs, ShouldHandleFileOp decides
                    // whether the add-in takes the command and supplies wsFile. Those two ids skip
                    // the check, so wsFile stays null for them.
                    if ((string.Compare(id, "FileOpen", StringComparison.OrdinalIgnoreCase) != 0
                        && string.Compare(id, "FileSaveAs", StringComparison.OrdinalIgnoreCase) != 0)
                        && (false == ShouldHandleFileOp(out wsFile)))
                    {
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }

                    bool bCanceled = false;
                    // The false argument is passed on to GetCommandByID; if no command object is
                    // returned, the method leaves with Cancel false.
                    var wsObject = GetCommandByID(id, false);
                    if (wsObject == null)
                    {
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }

                    wsObject.IsUIVisible = uiVisible;
                    SetBaseInterface(ref wsObject);
                    SetActiveFile(wsObject, wsFile);
                    // From here on Cancel is true unless a handler below changes it.
                    Cancel = true;
                    if (string.Compare(id, "weldaVo.ConnectWRServer", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        wsObject.IsUIVisible = uiVisible;
                    }
                    if (string.Compare(id, "OnWSConnection", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // This id always runs without UI, whatever uiVisible says.
                        wsObject.IsUIVisible = false;
                    }

                    {
                        bool processed = false;
                        // The do/while(false) block runs once. Each handler returns true when the
                        // command object implements the interface it serves, and every later
                        // handler is then skipped. IsWSFileHandler assigns wsFile through its out
                        // parameter, so the finally block disposes the file that handler returned.
                        do
                        {
                            if (processed == false)
                                processed = IsWSOpenFiles(wsObject, null, ref op, ref wFiles4Op, ref tag4Op, ref bCanceled, ref Cancel);

                            if (processed == false)
                                processed = IsSavenSyncFile(wsObject, ref Cancel);

                            if (processed == false)
                                processed = IsAddinSaveDocument(wsObject, null, ref bCanceled, ref Cancel, null);

                            if (processed == false)
                                processed = IsWSFilesHandler(wsObject, ref bCanceled, ref Cancel);

                            if (processed == false)
                                processed = IsWSFileHandler(wsObject, string.Empty, out wsFile, ref bCanceled);

                            if (processed == false)
                                processed = IsWSInsertFooter(wsObject, ref bCanceled, ref Cancel);

                            // The fallback runs only when no handler above claimed the command and
                            // none reported a cancel through bCanceled.
                            if (processed == false && bCanceled == false)
                            {
                                // EDMS-15314 - allow saving to disk only
                                if (id.Contains("FileSaveAs"))
                                {
                                    // This is a substring test, so any remaining id that contains
                                    // FileSaveAs is checked here before the fallback runs.
                                    Patcher.OfficeApplicationIWPatcher patcher;

                                    // If no patcher is found for the application, or the patcher
                                    // says saving is not allowed, the method returns with Cancel
                                    // still true.
                                    if (false == Patcher.OfficeApplicationIWPatcher.Get(Application, out patcher)
                                        || false == patcher.OfficeAppPatcher.IsSaveAllowed(Application, true))
                                    {
                                        weldaVo.Utilities.Log.TraceExit();
                                        return;
                                    }

                                    // EDMS-16229: nothing to do except off line<->server mode chanage if the file is already in weldaVo server
                                    if (wsFile == null)
                                    {
                                        // Cancel is reset to false, so the native command
                                        // proceeds.
                                        Cancel = false;
                                        weldaVo.Utilities.Log.TraceExit();
                                        return;
                                    }
                                }

                                // The generic execution path for command objects that none of the
                                // specialised handlers claimed.
                                HandleBaseInterface(wsObject, ref bCanceled, ref Cancel);
                            }
                        } while (false);
                    }

                    // The global cache is updated whenever the dispatch reaches this point;
                    // command UI listeners are notified only when no handler reported a cancel.
                    UpdateGlobalCache(wsObject);
                    if (false == bCanceled)
                        OnUpdateCommandUI?.Invoke(this, new EventArgs());
                }
                catch (System.Runtime.InteropServices.COMException cEx)
                {
                    // not sure why we get a 0x800706BA exception when calling invokeMSO($C4C.Id); - probably a race issue with the terminator
                    if (cEx.ErrorCode != unchecked((int)0x800706BA/*RPC_S_SERVER_UNAVAILABLE*/))
                    {
                        // Every other COM error is published to the log and shown in an error box
                        // that names the command id.
                        WProdCloudLog.PublishException(ExceptionType.Error, cEx);
                        using (new weldaVo.Utilities.EnableThemingInScope(true))
                            iwErrorBox.Show(string.Format(LocalizableResources.ERROR_OFFICEACTION, id), cEx);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are reported but not rethrown, so the caller gets back whatever
                    // Cancel and outputs were set before the failure.
                    WProdCloudLog.PublishException(ExceptionType.Error, ex);
                    using (new weldaVo.Utilities.EnableThemingInScope(true))
                        iwErrorBox.Show(string.Format(LocalizableResources.ERROR_OFFICEACTION, id), ex);
                }
                finally
                {
                    // This runs even on early returns inside the try block, so the enter and leave
                    // calls stay balanced.
                    if (bNeedDispose)
                        LeaveOfficeEventHandling();

                    (wsFile as iwAddinObjects.WAddinFile)?.Dispose();
                }
            }

            weldaVo.Utilities.Log.TraceExit();
        }

        /// <summary>
        /// Same as the overload below with an empty fileID.
        /// </summary>
        public virtual void OnCommandAction(string rId, bool uiVisible, ref IW.IWEnumAttemptFileOperation op, out IWAddinInterfaces.IWAddinFiles wFiles, out object tag4Op)
        {
            OnCommandAction(rId, string.Empty, uiVisible, ref op, out wFiles, out tag4Op);
        }
        public virtual void OnCommandAction(string rId, string fileID, bool uiVisible, ref IW.IWEnumAttemptFileOperation op, out IWAddinInterfaces.IWAddinFiles wFiles, out object tag4Op)
        {
            // This local Cancel is passed in only to satisfy the signature; its final value is
            // dropped, so callers of this overload cannot see it.
            bool Cancel = false;
            OnAction(rId, fileID, uiVisible, ref op, out wFiles, out tag4Op, ref Cancel);
        }

        public virtual void OnWorkSiteAction(string rId, bool isUIVisible, ref IW.IWEnumAttemptFileOperation ops, out IWAddinInterfaces.IWAddinFiles wFiles, out object tag4Op)
        {
            // Same as the overload above without a fileID; the resulting cancel value is dropped
            // here too.
            bool Cancel = false;
            OnAction(rId, string.Empty, isUIVisible, ref ops, out wFiles, out tag4Op, ref Cancel);
        }

        private void OnAction(string ID)
        {
            // Convenience overload: it runs with UI visible and no attempted operation, starts the
            // cancel flag as true, unlike the public overloads, and discards every output.
            IW.IWEnumAttemptFileOperation op = IW.IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            bool Cancel = true;
            OnAction(ID, string.Empty, true, ref op, out IWAddinInterfaces.IWAddinFiles ppwFiles4Op, out object ptag4Op, ref Cancel);
        }

        // wFiles4Op and tag4Op are out parameters to 
        // return the files and tags associated with an op 
        private void OnAction(string ID, string strExtraInfo, bool uiVisible, ref IW.IWEnumAttemptFileOperation op, out IWAddinInterfaces.IWAddinFiles wFiles4Op, out object tag4Op, ref bool CancelDefault)
        {
            // Main dispatcher for add-in command ids. It looks up the command object, clears its
            // handler state, applies the server selection ids, then runs a handler chain close to
            // the one in OnMSOfficeAction, adding a fixed-format export step and NGC save
            // bracketing.
            weldaVo.Utilities.Log.TraceEnter();
            lock (_thisLock)
            {
                // This flag sits where OnMSOfficeAction passes bCanceled. Once a handler sets it,
                // the fallback handler, the NGC save and the UI update event are all skipped.
                bool calledFromInsertEmailLink = false;
                wFiles4Op = null;
                tag4Op = null;

                bool bNeedDispose = false;
                try
                {
                    bNeedDispose = EnterOfficeEventHandling() > 0;

                    // Unlike OnMSOfficeAction, this lookup uses GetCommandByID's default for its
                    // second parameter. A null result ends the call before anything else is
                    // changed.
                    var wsObject = GetCommandByID(ID);
                    if (wsObject == null)
                    {
                        weldaVo.Utilities.Log.TraceExit();
                        return;
                    }

                    wsObject.IsUIVisible = uiVisible;
                    SetBaseInterface(ref wsObject);

                    // clear all
                    {
                        // Resets the close, save, compare, file, files, footer and save-and-sync
                        // properties on the command object before any handler in the chain below
                        // reads them.
                        ResetCloseFileProperties(ref wsObject);
                        ResetSaveFileProperties(ref wsObject);
                        ResetCompareFileProperties(ref wsObject);
                        ResetAddinFileHandler(ref wsObject);
                        ResetAddinFilesHandler(ref wsObject);
                        ResetFooterHandler(ref wsObject);
                        ResetAddinSavenSync(ref wsObject);
                    }

                    // The preferred server is recorded before the selection ids below can replace
                    // it.
                    _lastPreferredServer = ServerMgr.PreferredServer;

                    #region Manage Preferred Workspace (server)

                    if (ID.StartsWith("weldaVo.ConnectServerList"))
                    {
                        // The suffix after "weldaVo.ConnectServerList" is a 1-based index into
                        // AllServers. For example, "weldaVo.ConnectServerList2" selects Item(1). A
                        // suffix that does not parse as an int throws, and that exception is
                        // reported by the general catch. Zero or negative values are ignored, and
                        // the Count check skips any index beyond the list.
                        var id = (int)Convert.ChangeType(ID.Replace("weldaVo.ConnectServerList", ""), typeof(int));
                        if (id > 0)
                        {
                            // Selecting a server from the list always runs without UI.
                            wsObject.IsUIVisible = false;
                            var cmdRequestServer = wsObject as IW.IWRequestServer;
                            if (cmdRequestServer != null
                                && ServerMgr.AllServers != null
                                && ServerMgr.AllServers.Count >= id)
                            {
                                cmdRequestServer.weldaVoServer = ServerMgr.AllServers.Item(id - 1);
                                // A server that is not currently reachable is rechecked before it
                                // is stored in the command's context items.
                                if (false == cmdRequestServer.weldaVoServer.IsReachable)
                                    cmdRequestServer.weldaVoServer.RecheckConnection();
                                wsObject.ContextItems.Add("weldaVo.Selected.PreferredServer", cmdRequestServer.weldaVoServer);
                            }
                        }
                    }
                    else
                    if (ID == ("weldaVo.ConnectWRServer"))
                    {
                        var cmdRequestServer = wsObject as IW.IWRequestServer;
                        if (cmdRequestServer != null)
                        {
                            // Clearing the server on the command object leaves the choice of
                            // server to the command itself.
                            cmdRequestServer.weldaVoServer = null;
                        }
                    }
                    else
                    if (ID == "weldaVo.WorkOffline")
                    {
                        // The flag is passed to the command object through its context items
                        // instead of through a property.
                        wsObject.ContextItems.Add("weldaVo.EnableWorkOffline", true);
                    }

                    #endregion Manage Preferred Workspace (server)

                    // When this returns true, the method returns before the handler chain, the
                    // cache update and the UI event; the finally block still leaves event
                    // handling.
                    if (HandleInsertField(ID))
                    {
                        weldaVo.Utilities.Log.TraceExit(); // v-EDMS-25677, return if insert action is either common field or email.
                        return;
                    }

                    bool processed = false;
                    IW.IExportAsFixedFormatParams exportAsFixedFormatParameters = null;
                    do
                    {
                        if (processed == false)
                            processed = IsWSOpenFiles(wsObject, strExtraInfo, ref op, ref wFiles4Op, ref tag4Op, ref calledFromInsertEmailLink, ref CancelDefault);

                        // This step returns true only when the user cancels. After an affirmative
                        // dialog it returns false, and the export parameters it produced are
                        // passed to IsAddinSaveDocument below.
                        if (processed == false)
                            processed = IsSaveAsFixedFormatDocument(wsObject, ref calledFromInsertEmailLink, out exportAsFixedFormatParameters);

                        if (processed == false)
                            processed = IsSavenSyncFile(wsObject, ref CancelDefault);

                        if (processed == false)
                        {
                            // The save handler runs only if nothing was cancelled and either there
                            // is no NGC file or StartHandleNgcSave said it may handle one.
                            // EndHandleNgcSave runs whenever StartHandleNgcSave returned true,
                            // even if the save was skipped.
                            bool bMightHandleNgc = StartHandleNgcSave(wsObject, out IW.IWNgcFile iNgc, out IWAddinInterfaces.IWAddinFile wNGCFile, ref calledFromInsertEmailLink);
                            processed = !calledFromInsertEmailLink 
                                        && (iNgc == null || bMightHandleNgc) 
                                        && IsAddinSaveDocument(wsObject, strExtraInfo, ref calledFromInsertEmailLink, ref CancelDefault, exportAsFixedFormatParameters);     //	try to save local changes back to weldaVo
                            if (bMightHandleNgc)
                                EndHandleNgcSave(wsObject, ID, wNGCFile, calledFromInsertEmailLink);
                        }

                        if (processed == false)
                            processed = IsWSFilesHandler(wsObject, ref calledFromInsertEmailLink, ref CancelDefault);
                        if (processed == false)
                        {
                            // A file returned by the handler is appended to wFiles4Op, which is
                            // created on first use. Except for GetWDocumentFromPath, OnFileUpdated
                            // is raised with the Office object looked up by the file's path.
                            processed = IsWSFileHandler(wsObject, strExtraInfo, out IWAddinInterfaces.IWAddinFile wsFile, ref calledFromInsertEmailLink);
                            if (processed && wsFile != null)
                            {
                                if (wFiles4Op == null)
                                    wFiles4Op = new iwAddinObjects.WAddinFiles();
                                wFiles4Op.Add(wsFile);
                                if (string.Compare(ID, "GetWDocumentFromPath", StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    var docPath = wsFile?.WDocument?.FilePath;
                                    OnFileUpdated?.Invoke(this, new OfficeDocumentCallbackEventArgs(
                                        Com.weldaVo.WorkOfficeAddIn.Patcher.BaseOfficeAppPatcher.GetOfficeObjectByFileName(Application, docPath), 
                                        docPath));
                                }
                                (wsFile as IWAddinInterfaces.IWAddinFileCache)?.Dispose();
                            }
                        }
                        if (processed == false)
                            processed = IsWSInsertFooter(wsObject, ref calledFromInsertEmailLink, ref CancelDefault);

                        // The fallback runs only when no handler claimed the command and nothing
                        // was cancelled.
                        if (processed == false && calledFromInsertEmailLink == false)
                            HandleBaseInterface(wsObject, ref calledFromInsertEmailLink, ref CancelDefault);
                    } while (false);

                    UpdateGlobalCache(wsObject);
                    // GetWDocumentFromPath is a lookup, so it does not raise the command UI update
                    // event.
                    if (!calledFromInsertEmailLink && string.Compare(ID, "GetWDocumentFromPath", StringComparison.OrdinalIgnoreCase) != 0)
                        OnUpdateCommandUI?.Invoke(this, new EventArgs());
                }
                catch (System.Runtime.InteropServices.COMException cEx)
                {
                    // This single COM error code is ignored silently; every other COM error is
                    // published and shown.
                    if (cEx.ErrorCode != unchecked((int)0x800A01A8))
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, cEx);

                        var errorMessage = string.Format(LocalizableResources.ERROR_WORKSITEACTION, ID);
                        using (new weldaVo.Utilities.EnableThemingInScope(true))
                            iwErrorBox.Show(errorMessage, cEx);
                    }
                }
                catch(Exception ex)
                {
                    // Errors are reported but not rethrown, so wFiles4Op keeps any files added
                    // before the failure.
                    WProdCloudLog.PublishException(ExceptionType.Error, ex);

                    var errorMessage = string.Format(LocalizableResources.ERROR_WORKSITEACTION, ID);
                    using (new weldaVo.Utilities.EnableThemingInScope(true))
                        iwErrorBox.Show(errorMessage, ex);
                }
                finally
                {
                    // Leaves event handling only if the matching enter call at the start returned
                    // a positive value.
                    if (bNeedDispose)
                        LeaveOfficeEventHandling();
                }
            }

            weldaVo.Utilities.Log.TraceExit();
        }

        /*
         * NOTE - fileName and oFile need to correspond for EDMS-8047 (printing).
         * Callers who do not have oFile should pass in oFile=null;
         * Do not try to find the oFile as it will slow down the logic for caption.
         */
        public virtual string GetFileCaption(string fileName, object oFile, bool checkActiveFile)
        {
            weldaVo.Utilities.Log.TraceEnter();

            string fileCaption = string.Empty;
            IWAddinInterfaces.IWAddinFile wsFile = null;
            try
            {
                // The caption handler is created on first use. If the command is missing or does
                // not implement IWAddinFileHandler, the field stays null, no caption is produced,
                // and the next call tries again.
                if (_wsFileCaptionHandler == null)
                {
                    var wsObject = GetCommandByID("GetWDocumentCaption", false);
                    SetBaseInterface(ref wsObject);
                    _wsFileCaptionHandler = wsObject as IWAddinInterfaces.IWAddinFileHandler;
                }
                if (_wsFileCaptionHandler != null)
                {
                    // When an active file is required and no document is open, an empty caption is
                    // returned without running the handler.
                    if (checkActiveFile && OfficeApplication.GetFileCount(true) == 0)
                    {
                        weldaVo.Utilities.Log.Debug("there is no opened document");
                        weldaVo.Utilities.Log.TraceExit();
                        return string.Empty;
                    }

                    // The cached handler is passed through SetBaseInterface again on every call
                    // before a new ActiveFile is set on it.
                    var wsObject = (IWAddinInterfaces.IWAddinBaseInterface3)_wsFileCaptionHandler;
                    SetBaseInterface(ref wsObject);
                    _wsFileCaptionHandler = wsObject as IWAddinInterfaces.IWAddinFileHandler;
                    wsFile = GetOrAddWAddinFile(oFile, fileName);
                    _wsFileCaptionHandler.ActiveFile = wsFile;

                    object newSessionParams = null;
                    IW.IWEnumCallbackStatusType CallbackStatus = IW.IWEnumCallbackStatusType.Continue;
                    // Extensibility listeners, if any, are notified before Execute and again after
                    // it; the second notification fires only if Execute does not throw.
                    g_objWSExtensibility?.Fire_CommandPreExecute(_wsFileCaptionHandler, ref newSessionParams, ref CallbackStatus);

                    _wsFileCaptionHandler.Execute();

                    g_objWSExtensibility?.Fire_CommandPostExecuteSucceeded(_wsFileCaptionHandler, ref CallbackStatus);
                    // The handler returns the caption through its Description property.
                    fileCaption = _wsFileCaptionHandler.Description;
                }
            }
            catch (Exception ex)
            {
                // On failure, the error is shown and the method returns whatever caption was set
                // before the exception, normally empty.
                WProdCloudLog.PublishException(ExceptionType.Error, ex);

                var errorMsg = string.Format(LocalizableResources.ERROR_DOCOPEN, fileName);
                using (new weldaVo.Utilities.EnableThemingInScope(true))
                    iwErrorBox.Show(errorMsg, ex);
            }
            finally
            {
                (wsFile as IWAddinInterfaces.IWAddinFileCache)?.DisposeCachedOfficeDocument();
            }

            weldaVo.Utilities.Log.TraceExit($"return : {fileCaption}");
            return fileCaption;
        }

        public virtual long FilePrintOut(IWAddinInterfaces.IWAddinFile wsFile, int printedPages)
        {
            weldaVo.Utilities.Log.TraceEnter();
            // A null file returns 0 at once, without creating the handler.
            if(wsFile == null)
                return 0L;

            long lReturnV = 0L;
            try
            {
                // The print handler is created on first use. If none is available, 0 is returned
                // and creation is attempted again on the next call.
                if (_filePrintHandler == null)
                {
                    var wsObject = (IWAddinInterfaces.IWAddinBaseInterface3)GetCommandByID("WRecordFilePrint", false);
                    SetBaseInterface(ref wsObject);
                    _filePrintHandler = wsObject as IWAddinInterfaces.IWAddinFileHandler;

                    if (_filePrintHandler == null)
                    {
                        weldaVo.Utilities.Log.TraceExit(lReturnV.ToString());
                        return lReturnV;
                    }
                }
                // The handler runs only when the application reports at least one document;
                // otherwise 0 is returned.
                if (Patcher.BaseOfficeAppPatcher.GetDocumentCount(Application, false, true) > 0)
                {
                    var wsObject = (IWAddinInterfaces.IWAddinBaseInterface3)_filePrintHandler;
                    SetBaseInterface(ref wsObject);
                    _filePrintHandler = wsObject as IWAddinInterfaces.IWAddinFileHandler;

                    _filePrintHandler.ActiveFile = wsFile;
                    // The history type and page count go to the handler through its context items
                    // before Execute.
                    _filePrintHandler.ContextItems.Add("weldaVo.AuditTrailType", IW.IWDocumentHistoryType.eHistActivityPrint);
                    _filePrintHandler.ContextItems.Add("weldaVo.AuditPrintedPages", printedPages);
                    // The return value is Execute's result when the handler ran, 0 when nothing
                    // was printed, and -1 when an exception was caught.
                    lReturnV = _filePrintHandler.Execute();
                }
                weldaVo.Utilities.Log.TraceExit($"filePrintHandler return : {lReturnV}");
                return lReturnV;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex);

                string excMsgBoxContent = string.Format(LocalizableResources.ERROR_FILEHANDLER, _filePrintHandler.Name);
                using (new weldaVo.Utilities.EnableThemingInScope(true))
                    iwErrorBox.Show(excMsgBoxContent, ex);
                // -1 tells callers that the handler threw, as distinct from the 0 returned when
                // nothing ran.
                lReturnV = -1L;
            }
            weldaVo.Utilities.Log.TraceExit(lReturnV.ToString());
            return lReturnV;
        }
        #endregion IWAddinCommon

        /// <summary>
        /// Claims the command whenever the object implements IWAddinSavenSync, whatever the outcome
        /// of the save. OnFileUpdated is raised only when a file comes back, and that file's cache
        /// is disposed afterwards.
        /// </summary>
        private bool IsSavenSyncFile(IWAddinInterfaces.IWAddinBaseInterface baseObject, ref bool cancelDefault)
        {
            bool isCommandProcessed = false;
            var savenSyncCommand = baseObject as IWAddinInterfaces.IWAddinSavenSync;
            if (savenSyncCommand == null)
                return isCommandProcessed;

            isCommandProcessed = true;
            var savenSyncFile = _fileSaveManager.SavenSyncToweldaVo(savenSyncCommand, ref cancelDefault);
            if (savenSyncFile != null)
                OnFileUpdated?.Invoke(this, new OfficeDocumentCallbackEventArgs(savenSyncFile.Object, savenSyncFile.FullName));
            (savenSyncFile as IWAddinInterfaces.IWAddinFileCache)?.Dispose();
            return isCommandProcessed;
        }

        /// <summary>
        /// Returns true only when the command is cancelled, either at the validation step or in the
        /// export dialog. After an affirmative dialog, or any other result type, it returns false
        /// so the save handler can run; exportAsFixedFormatParameters is filled only for an
        /// affirmative result.
        /// </summary>
        private bool IsSaveAsFixedFormatDocument(IWAddinInterfaces.IWAddinBaseInterface commandToCheck, ref bool cancelled, out IW.IExportAsFixedFormatParams exportAsFixedFormatParameters)
        {
            var isCommandProcessed = false;
            // cancelled is reset first, so a true value left by an earlier handler does not carry
            // into this step.
            cancelled = false;
            IWAddinInterfaces.FixedFormatDialogResult fixedFormatDialogResult = null;
            exportAsFixedFormatParameters = null;
            if (commandToCheck is IWAddinInterfaces.IWAddinSaveAsFixedFormatDocument saveAsFixedFormatCommand)
            {
                IWAddinInterfaces.IWAddinFile wsSaveAsFile = null;
                ValidateFilePreSave2OtherType(commandToCheck, ref wsSaveAsFile, ref cancelled);
                if (cancelled)  // users click cancel at information window
                    isCommandProcessed = true;
                else
                {
                    // The dialog caption comes from the file's default description, or from the
                    // active document's default description when that is null.
                    var fileCaption = wsSaveAsFile.DefaultDescription ?? Patcher.BaseOfficeAppPatcher.GetActiveDocumentDefaultDescription(Application);
                    fixedFormatDialogResult = saveAsFixedFormatCommand.ShowFixedFormatDialog(wsSaveAsFile, fileCaption, wsSaveAsFile.Object);
                    if (fixedFormatDialogResult is IWAddinInterfaces.FixedFormatDialogCancelResult)    // users explicitly cancel on dialog
                        isCommandProcessed = true;
                    else if (fixedFormatDialogResult is IWAddinInterfaces.FixedFormatDialogAffirmativeResult fixedFormatDialogAffirmativeResult)
                        exportAsFixedFormatParameters = fixedFormatDialogAffirmativeResult.ExportAsFixedFormatParameters;
                }
                (wsSaveAsFile as IWAddinInterfaces.IWAddinFileCache)?.Dispose();
            }
            return isCommandProcessed;
        }

        /// <summary>
        /// Claims the command whenever the object implements IWAddinSaveDocument. The save
        /// disposition comes from the export parameters when present; otherwise it is the command's
        /// own value, with IW_SAVE_DISP_NONE replaced by IW_SAVE_DISP_INVOKING_APP.
        /// </summary>
        private bool IsAddinSaveDocument(IWAddinInterfaces.IWAddinBaseInterface baseObject, string strExtraInfo, ref bool bCanceled, ref bool cancelDefault,  IW.IExportAsFixedFormatParams exportAsFixedFormatParameters = null)
        {
            bool isCommandProcessed = false;
            var addinSaveDocCommand = baseObject as IWAddinInterfaces.IWAddinSaveDocument;
            if (addinSaveDocCommand != null)
            {
                isCommandProcessed = true;

                // added for EDMS-16361
                if (addinSaveDocCommand is IWAddinInterfaces.IWAddinBackstageViewAction actionObject)
                    actionObject.ActionParams = _actionParams;
                IW.IWEnumSaveDisposition saveDisposition;
                if (exportAsFixedFormatParameters != null)
                    saveDisposition = exportAsFixedFormatParameters.SaveDisposition;
                else
                {
                    saveDisposition = addinSaveDocCommand.FileSaveDisposition;
                    if (saveDisposition == IW.IWEnumSaveDisposition.IW_SAVE_DISP_NONE)
                        saveDisposition = IW.IWEnumSaveDisposition.IW_SAVE_DISP_INVOKING_APP;
                }
                // No file is passed, so the file to save is taken from the command object, and any
                // fixed-format export parameters are passed along with it.
                SaveToweldaVo(null, addinSaveDocCommand, saveDisposition, addinSaveDocCommand.IsUIVisible, strExtraInfo, exportAsFixedFormatParameters, ref cancelDefault, ref bCanceled);
            }
            return isCommandProcessed;
        }
    }
}

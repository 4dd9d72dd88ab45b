/*
 * Routes Office backstage view (File tab) ribbon callbacks and several file-menu events to add-in
 * command objects that are looked up by string id. The file event handlers share one sequence: get
 * the active file from ShouldHandleFileOp, look up and prepare the command with GetCommandByID and
 * SetBaseInterface, hand it the file, execute it, then call UpdateGlobalCache and dispose the file
 * in a finally block. Every backstage callback works through the single
 * "weldaVo.BackstageViewOpenMenu" command and passes a view filter: _enumBSSaveViewFilter when the
 * control id contains "save", otherwise BSOpenFilter. The shared _actionParams object is filled by
 * OnWBSControlAction and read by IsWSOpenFiles while a backstage action is dispatched. The three
 * file-operation event handlers and the image and action callbacks catch exceptions and publish
 * them through WProdCloudLog instead of letting them reach Office.
 */
using weldaVo.Common.LocalizableRes;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.WorkOfficeAddinRes;
using weldaVo.iwObjects;
using Microsoft.Office.Core;
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// CommandsManager class.
    /// </summary>
    /// <seealso cref="System.Runtime.InteropServices.StandardOleMarshalObject" />
    /// <seealso cref="System.IDisposable" />
    public partial class CommandsManager : StandardOleMarshalObject, IDisposable, IWAddinCommon, IWTaskPanelActionHandler
    {
        /// <summary>
        /// Determines whether [is ws open files] [the specified base object].
        /// </summary>
        /// <param name="baseObject">The base object.</param>
        /// <param name="fileInfo">The file information.</param>
        /// <param name="op">The op.</param>
        /// <param name="wFilesToOpen">The w files to open.</param>
        /// <param name="Tag4Op">The tag4 op.</param>
        /// <param name="Cancelled">if set to <c>true</c> [cancelled].</param>
        /// <param name="cancelDefault">if set to <c>true</c> [cancel default].</param>
        /// <returns><c>true</c> if the base object opens files; otherwise, <c>false</c>.</returns>
        private bool IsWSOpenFiles(IWAddinBaseInterface baseObject, string fileInfo, ref IWEnumAttemptFileOperation op,
                                    ref IWAddinFiles wFilesToOpen, ref object Tag4Op, ref bool Cancelled, ref bool cancelDefault)
        {
            // Stays false only when baseObject cannot open files; in that case op and the other
            // ref parameters come back unchanged.
            var retVal = false;

            // The as-cast gives null for any object that does not implement IWAddinOpenFiles,
            // which ends the call at once.
            var openFilesInterface = baseObject as IWAddinOpenFiles;

            if (openFilesInterface == null)
            {
                return retVal;
            }

            // A caller that passes no operation gets an open attempt, so op returns as
            // IW_ATTEMPT_OPEN unless the caller already chose something else.
            if (op == IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE)
            {
                op = IWEnumAttemptFileOperation.IW_ATTEMPT_OPEN;
            }

            // From here on the result is true whatever OpenFromWorkSite does below; the caller
            // learns the open outcome only from the ref parameters.
            retVal = true;

            // Backstage actions get the shared _actionParams, which OnWBSControlAction fills
            // before it dispatches and clears afterwards.
            if (openFilesInterface is IWAddinBackstageViewAction)
            {
                (openFilesInterface as IWAddinBackstageViewAction).ActionParams = _actionParams;
            }

            // Enable some of the file menu options which we know will fail ....
            OfficeApplication.EnableFileOpenOrInsert();
            // An empty fileInfo adds no selected-object context item, and the command runs with no
            // preselection.
            if (!string.IsNullOrEmpty(fileInfo))
            {
                // Only a return value of exactly 1 counts as an existing file; such a path is
                // resolved to an IWDocument, and a null result adds nothing to the context.
                if (FileUtil.FileExists(fileInfo) == 1)
                {
                    IWDocument wDoc = GetWDocumentFromObject(null, fileInfo, true);
                    if (wDoc != null)
                    {
                        openFilesInterface.ContextItems.Add("weldaVo.SelectedWObject", wDoc);
                    }
                }
                else
                {
                    // A path that fails the existence check is still passed on, as the raw string,
                    // under the same context key.
                    openFilesInterface.ContextItems.Add("weldaVo.SelectedWObject", fileInfo);
                }
            }

            // The ref parameters are handed straight through, so changes OpenFromWorkSite makes to
            // the files, operation, tag and cancel flags reach this method's caller.
            OpenFromWorkSite(openFilesInterface, true, ref wFilesToOpen, ref op, ref Tag4Op, ref Cancelled, ref cancelDefault);
            
            // These entries are removed from the manager's own ContextItems, not from
            // openFilesInterface.ContextItems where the selection was added above.
            ContextItems.RemoveByName("weldaVo.SelectedWObject");
            ContextItems.RemoveByName("weldaVo.NoVersionPrompts");
            return retVal;
        }

        /// <summary>
        /// Looks up the event registered under VIEW_PDF_EVENT_NAME, creates its handler from the
        /// registered assembly and OnAction names, and calls View on it; either lookup coming back
        /// empty ends the call quietly.
        /// </summary>
        internal void OpenDocumentForViewing(IWDocument document, IWOptions options, bool throwError = true)
        {
            string onAction = VIEW_PDF_EVENT_NAME;
            // A missing event registration means there is no viewer to create, so the document is
            // not shown and no error is raised.
            IWEvent wEvent = _wsEvents.ItemByEventId(onAction);

            if (wEvent == null)
            {
                return;
            }

            // throwError is forwarded to CreateInstance; a null instance is handled by the return
            // below.
            object obj = _miscUtils.CreateInstance(wEvent.AssemblyName, wEvent.OnAction, throwError);

            if (obj == null)
            {
                return;
            }

            ((IWAddinView)obj)?.View(null, document, options);
        }

        #region IWCE Event Called By IWCE

        /// <summary>
        /// Handles the <see cref="E:StatusChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnStatusChanged(object sender, EventArgs e)
        {
            // A status change only triggers a re-query of the add-in's ribbon controls, so their
            // callbacks run again and pick up the new state.
            InvalidateweldaVoRibbonControls();
        }

        /// <summary>
        /// Called when [end review].
        /// </summary>
        protected virtual void OnEndReview(ref bool cancelDefault)
        {
            // Office's own end-review handling is always suppressed; the work goes to
            // BaseOfficeAppPatcher.OnEndReview instead.
            cancelDefault = true;
            BaseOfficeAppPatcher.OnEndReview(Application);
            // The compare-documents control is refreshed only while the application window is
            // visible.
            if (BaseOfficeAppPatcher.IsApplicationVisible(Application))
            {
                InvalidateRibbonControls("weldaVo.WorkSiteCompareDocuments");
            }
        }

        /// <summary>
        /// Called when email as pdf attachment.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="isUIVisible">if set to <c>true</c> [is UI visible].</param>
        private void OnFileEmailAsPdfEmailAttachment(string id, bool isUIVisible)
        {
            // Each return path below is matched with a TraceExit call, including the early
            // returns.
            Log.TraceEnter(0);
            IWAddinFile wFile = null;
            try
            {
                // ShouldHandleFileOp supplies the active file through its out parameter; when it
                // returns false nothing runs, though the finally block still disposes whatever
                // file it handed out.
                if (!ShouldHandleFileOp(out wFile))
                {
                    Log.TraceExit(0);
                    return;
                }
                // The command is chosen by the id passed in by the caller; a missing command
                // throws NotImplementedException, which the catch below publishes, so nothing is
                // sent.
                IWAddinBaseInterface3 wBase = GetCommandByID(id, true);
                if (wBase == null)
                {
                    throw new NotImplementedException();
                }
                // The event's UI-visibility flag is set on the command before SetBaseInterface
                // prepares it.
                wBase.IsUIVisible = isUIVisible;
                SetBaseInterface(ref wBase);

                // The command must also be a file handler; any other kind throws here and ends up
                // in the catch below.
                IWAddinFileHandler wsFileHandler = wBase as IWAddinFileHandler;
                if (wsFileHandler == null)
                {
                    throw new InvalidOperationException("id");
                }
                // ActiveFile is assigned before Enabled is read, so the enabled check is made with
                // this file attached.
                wsFileHandler.ActiveFile = wFile;
                if (!wsFileHandler.Enabled)
                {
                    Log.TraceExit($"return : interface is true, but command {wBase.Name} is disabled", 0);
                    return;
                }
                // This handler reads no execution status and has no cancelDefault parameter, so
                // Office's default action is never suppressed from here.
                wsFileHandler.Execute();
                UpdateGlobalCache(wBase);
            }
            catch (Exception ex)
            {
                // wFile?.FullName keeps the log call working when the exception came before a file
                // was obtained; afterwards the finally block disposes the file if it is an
                // IWAddinFileCache.
                WProdCloudLog.PublishException(ExceptionType.Error, ex,
                    string.Format("OnFileEmailAsPdfEmailAttachment : name : {0}",
                        wFile?.FullName
                        )
                );
            }
            finally
            {
                (wFile as IWAddinFileCache)?.Dispose();
            }
            Log.TraceExit(0);
        }
        /// <summary>
        /// Called when [convert action].
        /// </summary>
        /// <param name="isUIVisible">if set to <c>true</c> [is UI visible].</param>
        /// <param name="cancelDefault">if set to <c>true</c> [cancel default].</param>
        private void OnActionConvert(bool isUIVisible, ref bool cancelDefault)
        {
            // Same flow as the PDF-attachment handler, but with a fixed command id and an outcome
            // that can suppress Office's default conversion.
            Log.TraceEnter(0);
            IWAddinFile wFile = null;
            try
            {
                if (!ShouldHandleFileOp(out wFile))
                {
                    Log.TraceExit(0);
                    return;
                }
                // Always uses the "weldaVo.FileConversion" command, whatever control raised the
                // event.
                IWAddinBaseInterface3 wBase = GetCommandByID("weldaVo.FileConversion", true);
                if (wBase == null)
                {
                    throw new NotImplementedException();
                }
                wBase.IsUIVisible = isUIVisible;
                SetBaseInterface(ref wBase);

                IWAddinFileHandler wsFileHandler = wBase as IWAddinFileHandler;
                if (wsFileHandler == null)
                {
                    throw new InvalidOperationException("wsFileHandler");
                }
                wsFileHandler.ActiveFile = wFile;
                if (!wsFileHandler.Enabled)
                {
                    Log.TraceExit($"return : interface is true, but command {wBase.Name} is disabled", 0);
                    return;
                }
                // The execution status read below decides whether Office's own conversion still
                // runs.
                wsFileHandler.Execute();
                // Cancelled leaves cancelDefault unchanged, so Office carries on with its own
                // conversion; Completed, Failed or any other status suppresses it.
                if (wsFileHandler.CommandExecuteStatus != IWCommandExecuteStatus.Cancelled)
                {
                    cancelDefault = true;

                    if (wsFileHandler.CommandExecuteStatus == IWCommandExecuteStatus.Completed)
                    {
                        // Only a completed conversion updates the window caption, using the file's
                        // object, full name and document.
                        UpdateWindowCaption(wFile.Object, wFile.FullName, wFile.WDocument);
                    }
                    else if (wsFileHandler.CommandExecuteStatus == IWCommandExecuteStatus.Failed)
                    {
                        // A failed conversion still suppresses Office's default and is only logged
                        // at debug level.
                        Log.Debug($"return : interface is true, but command {wBase.Name} failed");
                    }
                }
                // The cache is updated whatever the execution status was, as long as Execute
                // returned without throwing.
                UpdateGlobalCache(wBase);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex,
                    string.Format("OnActionConvert : name : {0}",
                        wFile?.FullName
                        )
                );
            }
            finally
            {
                (wFile as IWAddinFileCache)?.Dispose();
            }
            Log.TraceExit(0);
        }

        /// <summary>
        /// Called when [file send as attachment].
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="isUIVisible">if set to <c>true</c> [is UI visible].</param>
        /// <param name="cancelDefault">if set to <c>true</c> [cancel default].</param>
        void OnFileSendAsAttachment(string id, bool isUIVisible, ref bool cancelDefault)
        {
            // Same flow as the other two handlers, plus a reset of the command's save-file
            // properties before it runs.
            Log.TraceEnter(0);
            IWAddinFile wFile = null;
            try
            {
                if (!ShouldHandleFileOp(out wFile))
                {
                    Log.TraceExit(0);
                    return;
                }
                IWAddinBaseInterface3 wBase = GetCommandByID(id, true);
                if (wBase == null)
                {
                    throw new NotImplementedException();
                }
                wBase.IsUIVisible = isUIVisible;
                SetBaseInterface(ref wBase);
                // Only this handler resets the save-file properties, after preparation and before
                // the file-handler check.
                ResetSaveFileProperties(ref wBase);
                IWAddinFileHandler wsFileHandler = wBase as IWAddinFileHandler;
                if (wsFileHandler == null)
                {
                    throw new InvalidOperationException();
                }
                wsFileHandler.ActiveFile = wFile;
                if (!wsFileHandler.Enabled)
                {
                    Log.TraceExit($"return : interface is true, but command {wBase.Name} is disabled", 0);
                    return;
                }
                wsFileHandler.Execute();
                // Here a cancelled command also suppresses Office's default, unlike
                // OnActionConvert; Failed, or any other status, leaves cancelDefault as the caller
                // passed it.
                if (wsFileHandler.CommandExecuteStatus == IWCommandExecuteStatus.Completed ||
                    wsFileHandler.CommandExecuteStatus == IWCommandExecuteStatus.Cancelled) //both overrides translate to cancelDefault
                {
                    cancelDefault = true;
                }
                else if (wsFileHandler.CommandExecuteStatus == IWCommandExecuteStatus.Failed)
                {
                    Log.Debug($"return : interface is true, but command {wBase.Name} failed");
                }
                UpdateGlobalCache(wBase);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex,
                    string.Format("OnFileSendAsAttachment : name : {0}",
                        wFile?.FullName
                        )
                );
            }
            finally
            {
                (wFile as IWAddinFileCache)?.Dispose();
            }
            Log.TraceExit(0);
        }

        #endregion IWCE Event Called By IWCE

        /// <summary>
        /// Gets the ws backstage view open menu.
        /// </summary>
        /// <returns>IWAddinBackstageView.</returns>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public IWAddinBackstageView GetWSBackstageViewOpenMenu()
        {
            // Returns null when the command is missing or is not an IWAddinBackstageView.
            return GetCommandByID("weldaVo.BackstageViewOpenMenu", true) as IWAddinBackstageView;
        }


        #region IWAddinBackstageView Ribbon Event Handlers

        /// <summary>
        /// Gets the backstage view control label.
        /// </summary>
        /// <param name="ribbonControl">The ribbon control.</param>
        /// <returns>System.String.</returns>
        public virtual string GetWBSControlLabel(IRibbonControl ribbonControl)
        {
            // The label stays empty when no backstage view object is available.
            var retVal = string.Empty;
            // The filter comes back from the same lookup and is chosen by whether the id contains
            // "save".
            var baseWSInterface = GetAddinBackstageView(ribbonControl?.Id, out var filter);

            if (baseWSInterface != null)
            {
                retVal = baseWSInterface.GetControlLabel(ribbonControl?.Id, filter);
                // The flag is set on each successful lookup, so any backstage callback that finds
                // the view object marks the startup connection as wanted.
                _bStartupSnapConnect = true;
            }
            return retVal;
        }

        /// <summary>
        /// Gets the backstage view control enabled.
        /// </summary>
        /// <param name="ribbonControl">The ribbon control.</param>
        /// <returns>System.Boolean.</returns>
        public virtual bool GetWBSControlEnabled(IRibbonControl ribbonControl)
        {
            // With no backstage view object the control defaults to enabled.
            var retVal = true;
            var baseWSInterface = GetAddinBackstageView(ribbonControl?.Id, out var filter);

            if (baseWSInterface != null)
            {
                retVal = baseWSInterface.GetControlEnabled(ribbonControl?.Id, filter);
                _bStartupSnapConnect = true;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the backstage view control visible.
        /// </summary>
        /// <param name="ribbonControl">The ribbon control.</param>
        /// <returns>System.Boolean.</returns>
        public virtual bool GetWBSControlVisible(IRibbonControl ribbonControl)
        {
            // With no backstage view object the control defaults to hidden.
            var retVal = false;

            var baseWSInterface = GetAddinBackstageView(ribbonControl?.Id, out var filter);

            if (baseWSInterface != null)
            {
                retVal = baseWSInterface.GetControlVisible(ribbonControl?.Id, filter);
                _bStartupSnapConnect = true;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the backstage view control SuperTip.
        /// </summary>
        /// <param name="ribbonControl">The ribbon control.</param>
        /// <returns>System.String.</returns>
        public virtual string GetWBSControlSupertip(IRibbonControl ribbonControl)
        {
            // The supertip defaults to an empty string when there is no backstage view object.
            var retVal = string.Empty;
            var baseWSInterface = GetAddinBackstageView(ribbonControl?.Id, out var filter);

            if (baseWSInterface != null)
            {
                retVal = baseWSInterface.GetControlSupertip(ribbonControl?.Id, filter);
                _bStartupSnapConnect = true;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the backstage view control Screen Tip.
        /// </summary>
        /// <param name="ribbonControl">The ribbon control.</param>
        /// <returns>System.String.</returns>
        public virtual string GetWBSControlScreentip(IRibbonControl ribbonControl)
        {
            // The screentip defaults to an empty string when there is no backstage view object.
            var retVal = string.Empty;
            var baseWSInterface = GetAddinBackstageView(ribbonControl?.Id, out var filter);

            if (baseWSInterface != null)
            {
                retVal = baseWSInterface.GetControlScreentip(ribbonControl?.Id, filter);
                _bStartupSnapConnect = true;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the backstage view control pressed.
        /// </summary>
        /// <param name="ribbonControl">The ribbon control.</param>
        /// <returns>System.Boolean.</returns>
        public virtual bool GetWBSControlPressed(IRibbonControl ribbonControl)
        {
            // The control defaults to not pressed when there is no backstage view object.
            var retVal = false;
            var baseWSInterface = GetAddinBackstageView(ribbonControl?.Id, out var filter);

            if (baseWSInterface != null)
            {
                retVal = baseWSInterface.GetControlPressed(ribbonControl?.Id, filter);
                _bStartupSnapConnect = true;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the backstage view control helper text.
        /// </summary>
        /// <param name="ribbonControl">The ribbon control.</param>
        /// <returns>System.String.</returns>
        public virtual string GetWBSControlHelperText(IRibbonControl ribbonControl)
        {
            // The helper-text callback is also where the open and save filters get their first
            // value when either info group is drawn.
            var retVal = string.Empty;

            // Only the open and save info groups set a starting filter, and only while that filter
            // is still None, so a filter already chosen is never overwritten here.
            if (ribbonControl.Id == "imGrpOpenInfo" ||
                ribbonControl.Id == "imGrpSaveInfo")
            {
                // A server that cannot be reached, a missing preferred server, or an offline
                // connection all count as disconnected.
                if (!IsServerReachable(ServerMgr.PreferredServer, false, false) || ServerMgr.PreferredServer == null ||
                    ServerMgr.PreferredServer.IsConnected == IWEnumConnectionMode.iwOffline)
                {
                    if (ribbonControl.Id == "imGrpOpenInfo" && BSOpenFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                    {
                        BSOpenFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_DisconnectedServer;
                    }
                    else if (ribbonControl.Id == "imGrpSaveInfo" && _enumBSSaveViewFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                    {
                        _enumBSSaveViewFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_SaveDisconnectedServer;
                    }
                }
                else if (ribbonControl.Id == "imGrpOpenInfo" && BSOpenFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                {
                    // Example: imGrpOpenInfo with a reachable, connected server and BSOpenFilter
                    // at None starts on Recents; when disconnected it starts on DisconnectedServer
                    // instead.
                    BSOpenFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_Recents;
                }
                else if (ribbonControl.Id == "imGrpSaveInfo" && _enumBSSaveViewFilter == IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_None)
                {
                    // A connected save view starts on Clients; a disconnected one starts on
                    // SaveDisconnectedServer.
                    _enumBSSaveViewFilter = IWEnumBackStageViewFilter.IWEnumBackStageViewFilter_Clients;
                }
            }

            // The lookup runs after the starting filters are set, so the filter passed on already
            // holds the new value.
            var baseWSInterface = GetAddinBackstageView(ribbonControl?.Id, out var filter);

            if (baseWSInterface != null)
            {
                retVal = baseWSInterface.GetControlHelperText(ribbonControl?.Id, filter);
                _bStartupSnapConnect = true;
            }

            return retVal;
        }

        /// <summary>
        /// Gets the backstage view control information.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="controlId">The control identifier.</param>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="defVal">The default value.</param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        internal T GetWSBackstageViewControlInfo<T>(string controlId, string methodName, T defVal)
        {
            // defVal is returned for an empty id, a missing menu command, or any exception along
            // the way.
            var retVal = defVal;
            // The open filter is the default; an id containing "save", in any case, switches to
            // the save filter.
            var viewFilter = BSOpenFilter;

            if (string.IsNullOrEmpty(controlId))
            {
                return retVal;
            }

            try
            {
                var baseInterface = GetWSBackstageViewOpenMenu();
                if (baseInterface == null)
                {
                    return retVal;
                }

                // A direct cast: an object that is not IWAddinBaseInterface3 throws here, and the
                // catch turns that into defVal.
                var baseWSInterface = (IWAddinBaseInterface3)baseInterface;
                SetBaseInterface(ref baseWSInterface);
                baseInterface = baseWSInterface as IWAddinBackstageView;

                // The lower-cased id is checked, so "imGrpSaveInfo" and "SAVE" both select the
                // save filter.
                if (controlId.ToLowerInvariant().Contains("save"))
                {
                    viewFilter = _enumBSSaveViewFilter;
                }
                // methodName must name a public method of IWAddinBackstageView that takes the id
                // and the filter, for example "GetControlImage" with T as object; an unknown name
                // makes GetMethod return null, and the resulting exception is caught and defVal
                // returned.
                retVal = (T)typeof(IWAddinBackstageView).GetMethod(methodName).Invoke(baseInterface, new object[] { controlId, viewFilter });
                // The startup connection flag is set only when the reflective call returned
                // without throwing.
                _bStartupSnapConnect = true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex,
                    $"id : {controlId}, methodName : {methodName}, viewFilter: {viewFilter}."
                );
            }

            return retVal;
        }

        /// <summary>
        /// Gets the add-in backstage view.
        /// </summary>
        /// <param name="controlId">The control identifier.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>System.Nullable&lt;IWAddinBackstageView&gt;.</returns>
        internal IWAddinBackstageView GetAddinBackstageView(string controlId, out IWEnumBackStageViewFilter filter)
        {
            // Stays null for an empty id, a missing menu command, or a failure while preparing the
            // command.
            IWAddinBackstageView result = null;
            // The filter is chosen before the empty-id check, so callers get a filter value even
            // when no view object is returned.
            filter = controlId.ToLowerInvariant().Contains("save") ? _enumBSSaveViewFilter : BSOpenFilter;

            if (!string.IsNullOrEmpty(controlId))
            {
                try
                {
                    var baseInterface = GetWSBackstageViewOpenMenu();
                    if (baseInterface != null)
                    {
                        var baseWSInterface = (IWAddinBaseInterface3)baseInterface;
                        // Prepared with both optional flags set to true, unlike the true/false
                        // call used in OnWBSControlAction.
                        SetBaseInterface(ref baseWSInterface, true, true);
                        result = baseWSInterface as IWAddinBackstageView;
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex,
                        $"id : {controlId}, filter: {filter}."
                    );
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the ws ribbon control image.
        /// </summary>
        /// <param name="ribbonControl">The ribbon control.</param>
        /// <returns>Image </returns>
        public virtual System.Drawing.Image GetWBSControlImage(IRibbonControl ribbonControl)
        {
            // Stays null when no image can be produced, which includes a null ribbon control.
            System.Drawing.Image result = null;
            try
            {
                if (ribbonControl == null)
                {
                    return null;
                }

                // Horizontal separators are a blank bitmap one pixel high, with width 282 times
                // the small icon width over 16 and a minimum factor of 2. Example: a 16 px icon
                // gives factor 1, raised to 2, so the width is 564; a 48 px icon gives 846.
                if (ribbonControl.Id.Contains(".HorizontalSeparator"))
                {
                    var sizeFactor = SystemInformation.SmallIconSize.Width / 16f;
                    if (sizeFactor < 2f)
                        sizeFactor = 2f;
                    var size = new Size(
                        (int) (282f * sizeFactor),
                        1);
                    return new Bitmap(size.Width, size.Height);
                }

                // Any other image comes from the backstage view and can be an Image, a WDocument
                // to render, or a string, tried in that order.
                var image = GetWSBackstageViewControlInfo<object>(ribbonControl.Id, "GetControlImage", null);
                result = image as Image;
                if (result != null)
                {
                    return result;
                }

                // rendered image is a wDocument
                var imgDocument = image as WDocument;
                // A document is rendered by the "weldaVo.GetRenderedImage" command: the document
                // goes into its context, and after a zero return the first path in
                // "weldaVo.Render.FileFullNames" is loaded if that file exists.
                if (imgDocument != null)
                {
                    try
                    {
                        var baseWSInterface = GetCommandByID("weldaVo.GetRenderedImage", false);
                        if (baseWSInterface == null)
                        {
                            return null;
                        }
                        SetBaseInterface(ref baseWSInterface, false);
                        baseWSInterface.ContextItems.Add("weldaVo.SelectedWObject", imgDocument);
                        // Only a return value of 0 is treated as success; any other value leaves
                        // result null.
                        if (baseWSInterface.Execute() == 0)
                        {
                            var listFileNames = baseWSInterface.ContextItems.ObjectByName("weldaVo.Render.FileFullNames");
                            if (listFileNames != null)
                            {
                                // The file list must be an ArrayList; any other type yields no
                                // image.
                                var slListFileNames =  listFileNames as ArrayList;
                                if (slListFileNames != null)
                                {
                                    if (slListFileNames.Count > 0)
                                    {
                                        var fileName = slListFileNames[0] as string;
                                        if (File.Exists(fileName))
                                        {
                                            result = Image.FromFile(fileName);
                                        }
                                    }
                                }
                            }
                        }
                        // The cache is updated and result returned even when rendering produced
                        // nothing, so a null image can come back from this branch.
                        UpdateGlobalCache(baseWSInterface);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, ex,
                            $"id : {ribbonControl.Id}."
                        );
                    }
                    // The blank resource image is returned only when rendering threw an exception.
                    return WorkOfficeAddIn.Properties.Resources.blank;
                }

                // image is a string
                var imgString = image as string;
                // String values select one of three forms: a leading "." for a file-type icon,
                // "separator" for a vertical separator line, and anything else for a resource name
                // or file path.
                if (!string.IsNullOrEmpty(imgString))
                {
                    // get icon
                    // extension starts with a '.'
                    if (imgString.StartsWith(".", StringComparison.Ordinal))
                    {
                        var fileInfo = new NativeMethods.SHFILEINFO();
                        // The extension is appended to the temp path, and the UseFileAttributes
                        // flag lets the shell return the small icon for that file type without the
                        // file existing; for ".docx" the icon for .docx files is returned.
                        NativeMethods.SHGetFileInfo(Path.GetTempPath() + image, 0, out fileInfo,
                            (uint)Marshal.SizeOf(typeof(NativeMethods.SHFILEINFO)),
                            NativeMethods.SHGFI.Icon | NativeMethods.SHGFI.SmallIcon | NativeMethods.SHGFI.ShellIconize | NativeMethods.SHGFI.UseFileAttributes);
                        // The bitmap is copied from the icon handle before DestroyIcon frees it,
                        // since the handle from SHGetFileInfo must be released by the caller.
                        result = Icon.FromHandle(fileInfo.hIcon).ToBitmap();
                        NativeMethods.DestroyIcon(fileInfo.hIcon);
                    }
                    // generate verticle separator
                    else if (imgString.Contains("separator"))
                    {
                        int height;
                        // The separator's height count is read from index 10 onward; text that
                        // does not parse leaves height at 0, which still draws one unit.
                        int.TryParse(imgString.Substring(10), out height);
                        var sizeFactor = SystemInformation.SmallIconSize.Height / 16f;
                        // The height is (count + 1) times 20 px, scaled by the small icon height
                        // over 16. Example: a count of 2 with 16 px icons gives 3 * 20 * 1 = 60
                        // px.
                        var size = new Size(1, (int)((height + 1) * 20 * sizeFactor));

                        var bmp = new Bitmap(size.Width, size.Height);
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.FillRectangle(SystemBrushes.Window, 0, 0, size.Width, size.Height);
                            // The one-pixel column is filled with the window colour, and the
                            // shadow line starts 6 px down.
                            g.DrawLine(SystemPens.ButtonShadow, 0, 6, 0, size.Height);
                        }
                        result = bmp;
                    }
                    // get image resource
                    else
                    {
                        var bSmall = false;
                        // A "@small" suffix asks for a resource scaled to the small icon size; the
                        // suffix is stripped from image for the lookup, while imgString keeps it.
                        if (imgString.EndsWith("@small", StringComparison.Ordinal))
                        {
                            image = imgString.Replace("@small", string.Empty);
                            bSmall = true;
                        }
                        var resource = WorkOfficeAddIn.Properties.Resources.ResourceManager;
                        {
                            // The resource is looked up by the stripped name in the current UI
                            // culture.
                            object objImgRes;
                            // embedded resource
                            objImgRes = resource.GetObject(image as string, CultureInfo.CurrentUICulture);
                            if (objImgRes != null)
                            {
                                // Icon resources are converted to bitmaps, and small requests are
                                // resized to SystemInformation.SmallIconSize first.
                                var icon = objImgRes as Icon;
                                if (icon != null)
                                {
                                    if (bSmall)
                                    {
                                        result = new Icon(icon, SystemInformation.SmallIconSize).ToBitmap();
                                    }
                                    else //large Icons
                                    {
                                        result = icon.ToBitmap();
                                    }
                                }
                                else
                                {
                                    // Any non-icon resource is cast to Bitmap; another type throws
                                    // and is published by the outer catch.
                                    Bitmap bmp;
                                    if (bSmall)
                                    {
                                        bmp = new Bitmap((Bitmap) objImgRes, SystemInformation.SmallIconSize);
                                    }
                                    else
                                    {
                                        bmp = (Bitmap)objImgRes;
                                    }
                                    // Bitmap resources get the default transparent colour applied
                                    // before they are returned.
                                    bmp.MakeTransparent();
                                    result = bmp;
                                }
                            }
                            // When no resource matched, the original string, including any
                            // "@small" suffix, is tried as a file path.
                            if (result == null && File.Exists(imgString))
                            {
                                result = Image.FromFile(imgString);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in any branch is logged with the control id, and the image built so
                // far, usually null, is returned.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, $"id : {ribbonControl?.Id}.");
            }
            return result;
        }

        /// <summary>
        /// Translates a backstage control click into a command run: the view object's
        /// OnControlAction fills _actionParams, and a non-empty ActionId is passed to
        /// OnCommandAction along with an operation derived from the action type.
        /// </summary>
        public virtual void OnWBSControlAction(string ribbonControlID, bool isUIVisible, ref IWEnumAttemptFileOperation ops, out IWAddinFiles wFiles, out object tag4Op)
        {
            // The out values are cleared first so that every early return, and every exception,
            // leaves them null.
            wFiles = null;
            tag4Op = null;
            try
            {
                if (string.IsNullOrEmpty(ribbonControlID))
                {
                    return;
                }

                // Controls that IsBSControlHandled takes care of never reach the backstage view
                // object.
                if (IsBSControlHandled(ribbonControlID))
                {
                    return;
                }

                var interfaceWSOpen = GetWSBackstageViewOpenMenu();
                if (interfaceWSOpen != null)
                {
                    // The same save-or-open filter rule as the ribbon getters, based on the
                    // lower-cased control id.
                    var viewFilter = BSOpenFilter;
                    if (ribbonControlID.ToLowerInvariant().Contains("save"))
                    {
                        viewFilter = _enumBSSaveViewFilter;
                    }

                    var wsBaseInterface = interfaceWSOpen as IWAddinBaseInterface3;
                    SetBaseInterface(ref wsBaseInterface, true, false);
                    interfaceWSOpen = wsBaseInterface as IWAddinBackstageView;
                    // _actionParams is cleared before the call and again after dispatch, so
                    // IsWSOpenFiles sees only this action's values while it runs.
                    _actionParams.ActionType = IWEnumBackstageViewActions.IW_BSVA_UNDEFINED;
                    _actionParams.ActionId = string.Empty;
                    _actionParams.WSType = WSTypes.WST_UNKNOWN;
                    _actionParams.WObject = null;
                    interfaceWSOpen.OnControlAction(ribbonControlID, viewFilter, out _actionParams);
                    // An empty ActionId means the view had nothing to run, and ops keeps the
                    // caller's value.
                    if (!string.IsNullOrEmpty(_actionParams.ActionId))
                    {
                        // ops is recomputed from the action type: a command becomes an open
                        // attempt, an application switch becomes IW_OF_CHANGE_APPLICATION, and any
                        // other type is sent as NONE.
                        ops = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
                        switch (_actionParams.ActionType)
                        {
                            case IWEnumBackstageViewActions.IW_BSVA_COMMAND:
                                ops = IWEnumAttemptFileOperation.IW_ATTEMPT_OPEN;
                                break;
                            case IWEnumBackstageViewActions.IW_BSVA_WAPPLICATION:
                                ops = IWEnumAttemptFileOperation.IW_OF_CHANGE_APPLICATION;
                                break;
                        }
                        // The files and tag that OnCommandAction produces flow straight back
                        // through this method's out parameters.
                        OnCommandAction(_actionParams.ActionId, isUIVisible, ref ops, out wFiles, out tag4Op);
                    }
                    // Cleared after dispatch so that no stale action object or id is left for
                    // later calls.
                    _actionParams.ActionType = IWEnumBackstageViewActions.IW_BSVA_UNDEFINED;
                    _actionParams.ActionId = string.Empty;
                    _actionParams.WSType = WSTypes.WST_UNKNOWN;
                    _actionParams.WObject = null;
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex,
                    $"id : {ribbonControlID}, IWEnumAttemptFileOperation : {ops}."
                );
            }
            // Reached after a completed dispatch, or after an exception; the two early returns
            // inside the try skip this log line.
            Log.Debug($"id : {ribbonControlID}, IWEnumAttemptFileOperation : {ops}");
        }
        #endregion IWAddinBackstageView Ribbon Event Handlers
    }
}

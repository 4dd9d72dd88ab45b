namespace Com.weldaVo.WorkOfficeAddIn
{
    using global::weldaVo.Common.Properties;
    using global::weldaVo.IWInterfaces;
    using global::weldaVo.iwObjects;
    using global::weldaVo.iwto;
    using global::weldaVo.Utilities;
    using global::weldaVo.Work.Tools;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.MSProject;
    using Microsoft.Office.Tools;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Resources;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Com.weldaVo.IWAddinInterfaces;
    using Com.weldaVo.WorkOfficeAddIn.Patcher;
    using Project = Microsoft.Office.Interop.MSProject.Project;
    using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;

    /// <summary>
    /// ribbin extension for M365 AddIn
    /// </summary>
    [ComVisible(true), Guid("0DE669AD-06E6-4C84-B19C-75CCE53EF459")]
    public partial class pRibbon : WRibbonBase, IRibbonExtensibility, IDisposable, IProjectRibbon
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public pRibbon()
        {
            // init m365 addin object
            _pjThisAddIn = PjThisAddIn.Instance;
        }

        #region App Startup and Shutdown

        /// <summary>
        /// Called when add-in is starting up.
        /// </summary>
        internal void OnStartup()
        {
            // initialize the resources
            ResourceInitializer.InitializeLocale();

            // The add-in objects may already exist because the ribbon XML request creates them
            // first; they are created here only if that has not happened.
            if (_connectHost == null)
            {
                InitializeAddInObjects();
            }

            // Checked again because creation can fail and is only logged, leaving the host null;
            // startup and offline sync then do not run.
            if (_connectHost != null)
            {
                _connectHost.OnStartup();

                base.SyncOfflineOnStartup();
            }

            // The keyboard hook is set even when the host could not be created; it is released in
            // OnShutdown.
            KeyboardHooking.SetHook();

            WGlobals.FeatureCheckpoint2.EmitOnComplete(EnumCheckpointEnabledFeature.weldaVoPluginFinishLoaded);
        }

        /// <summary>
        /// Determines whether the offline sync may run on startup, which is only when the application is visible
        /// </summary>
        /// <returns>Should the offline sync run on startup? </returns>
        protected override bool CanSyncOfflineOnStartup()
        {
            // Offline sync on startup is allowed only when Project is visible, not when it runs
            // hidden.
            return (Globals.ThisAddIn.Application.Visible == true);
        }


        /// <summary>
        /// Occurs when the host is loaded. 
        /// </summary>
        protected void Startup()
        {
            OnStartup();
        }

        /// <summary>
        /// Called when add-in is shutting down.
        /// </summary>
        internal void OnShutdown()
        {
            // Any failure during shutdown is logged and swallowed so that Project can still close;
            // a failure stops the remaining steps.
            try
            {
                base.BaseShutdown();
                // The panes are disposed before the host shuts down, after the base shutdown.
                _pjThisAddIn.CustomTaskPanes?.Dispose();

                if (_connectHost != null)
                {
                    _connectHost.OnShutdown();
                }

                KeyboardHooking.ReleaseHook();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "OnShutdown");
            }
        }

        /// <summary>
        /// Occurs when the host application is closed.
        /// </summary>
        protected void Shutdown()
        {
            OnShutdown();
        }
        #endregion

        #region Overridable functions

        /// <summary>
        /// Get the customizable ribbon file name.
        /// </summary>
        /// <returns>the ribbon file name</returns>
        protected override string GetCustomizableRibbonFileName()
        {
            return "imProjectRibbon.15.xml";
        }

        /// <summary>
        /// Get the default ribbon resource name.
        /// </summary>
        /// <returns>the ribbon resource name</returns>
        protected override string GetDefaultRibbonResourceName()
        {
            return "Com.weldaVo.WorkOfficeAddIn.configs.imProjectRibbon.15.xml";
        }

        /// <summary>
        /// Get the resource assembly.
        /// </summary>
        /// <returns>the resource assembly</returns>
        protected override System.Reflection.Assembly GetDefaultRibbonResourceAssembly()
        {
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Get the customer task pane
        /// </summary>
        /// <param name="ribbonID">WS workflow ribbon id</param>
        /// <returns>the task pane</returns>
        public override CustomTaskPane GetCustomTaskPane(string ribbonID)
        {
            if (!IsDocumentCustomTaskPane(ribbonID))
            {
                return AppCustomTaskPane.GetPane(ribbonID, _pjThisAddIn.CustomTaskPanes);
            }
            else
            {
                return GetActiveDocumentCustomTaskPane(ribbonID);
            }
        }

        /// <summary>
        /// Get the document custom task pane of the active project.
        /// </summary>
        /// <param name="ribbonID">WS workflow ribbon id</param>
        /// <returns>the task pane</returns>
        private CustomTaskPane GetActiveDocumentCustomTaskPane(string ribbonID)
        {
            CustomTaskPane customTaskPane = null;
            try
            {
                // The document pane is looked up by the active project's full name, compared
                // without case.
                var pj = BaseOfficeAppPatcher.GetActiveDocument(_pjThisAddIn.Application) as Project;
                if (pj != null)
                {
                    foreach (var taskPane in _pjThisAddIn.CustomTaskPanes)
                    {
                        var matched = false;
                        try
                        {
                            var webControl = taskPane.Control as DocWebControl;
                            matched = (webControl != null && webControl.DocumentFullName.Equals(pj.FullName, StringComparison.OrdinalIgnoreCase));
                        }
                        catch
                        {
                            // swallow all exceptions
                        }
                        if (matched)
                        {
                            if (IsMatchedTaskPane(taskPane, ribbonID))
                            {
                                Log.Debug("found matched task pane for " + ribbonID);
                                customTaskPane = taskPane;
                            }

                            // The search stops at the first pane for this document, even when that
                            // pane does not match the ribbon id, and null is returned in that
                            // case.
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e);
            }
            return customTaskPane;
        }
        #endregion

        #region weldaVo ribbon window callback functions.
        /// <summary>
        /// get the ribbon ui
        /// </summary>
        /// <param name="RibbonID">to be checked id</param>
        /// <returns>the ui string</returns>
        public string GetCustomUI(string RibbonID)
        {
            // The ribbon XML is returned only when the add-in supports this Project version;
            // otherwise an empty string is returned and no add-in objects are created.
            if (BaseOfficeAppPatcher.IsAddinSupported(_pjThisAddIn.Application, 15))
            {
                this.InitializeAddInObjects();

                return this.GetResourceText(GetResourceFile());
            }

            return string.Empty;
        }

        /// <summary>
        /// Occurs when Ribbon has been loaded, ribbon object is initialized
        /// </summary>
        /// <param name="ribbon">the initialized ribbon</param>
        public void OnRibbonLoaded(IRibbonUI ribbon)
        {
            Log.TraceEnter();

            // Without a command manager the ribbon object is not stored, so later UI updates
            // through the ribbon are skipped.
            if (_wsCmdMgr == null)
            {
                return;
            }

            this._ribbon = ribbon;

            // add the ribbon's button command handler to cmd mgr
            this._wsCmdMgr.OnRibbonLoaded(ribbon);

            Log.TraceExit();

        }

        /// <summary>
        /// Called when ribbon is loaded to return content for a image.
        /// </summary>
        /// <param name="imageID"></param>
        /// <returns>image</returns>
        public stdole.IPictureDisp getImages(string imageID)
        {
            stdole.IPictureDisp pictDisp = null;
            try
            {
                ResourceManager wsResourceManager = Properties.Resources.ResourceManager;
                if (wsResourceManager != null)
                {
                    object img = wsResourceManager.GetObject(imageID,
                            System.Globalization.CultureInfo.CurrentUICulture);
                    if (img != null)
                    {
                        Image resModelImg;
                        var icon = img as Icon;
                        if (icon != null)
                        {
                            resModelImg = icon.ToBitmap();
                        }
                        else
                        {
                            // Any resource that is not an icon is assumed to be a bitmap; another
                            // type throws, which is logged and returns null.
                            var bmp = (Bitmap)img;
                            bmp.MakeTransparent();
                            resModelImg = bmp;
                        }
                        pictDisp = MyHost.Convert(resModelImg);

                        // The image is disposed after conversion, so the converted picture must
                        // not depend on it.
                        resModelImg?.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("imageID : {0}", imageID));
            }

            return pictDisp;
        }

        /// <summary>
        /// to change Image
        /// </summary>
        /// <param name="ribbonControl">the control</param>
        /// <returns>the image stdole</returns>
        public stdole.IPictureDisp GetWControlImage(IRibbonControl ribbonControl)
        {
            stdole.IPictureDisp imgpParent = null;
            Image img = null;

            // Every callback below returns an empty or false value until the command manager
            // exists, so the ribbon stays blank or disabled instead of failing.
            if (_wsCmdMgr == null)
            {
                return null;
            }

            try
            {
                img = _wsCmdMgr.GetWControlImage(PreprocessRibbonID(ribbonControl));
                if (img != null)
                {
                    imgpParent = MyHost.Convert(img);
                }

                // The image from the command manager is disposed here after conversion, so it must
                // be a fresh object on each call.
                img?.Dispose();
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("GetWControlImage: id: {0}", ribbonControl.Id));
            }

            return imgpParent;
        }

        /// <summary>
        /// to change label
        /// </summary>
        /// <param name="ribbonControl">the control</param>
        /// <returns>the label string</returns>
        public string GetWControlLabel(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }

            return _wsCmdMgr.GetWControlLabel(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// DOC-315315
        /// Callback generic function implementation for when getContent attribute is there,
        /// better than using getLabel to get content
        /// </summary>
        /// <param name="ribbonControl">ribbon control</param>
        /// <returns>content</returns>
        public string GetWControlContent(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }

            return _wsCmdMgr.GetWControlContent(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// to change the helper string of the readonly control
        /// </summary>
        /// <param name="ribbonControl">the control id</param>
        /// <returns>the helper string</returns>
        public string GetWSHelperText(IRibbonControl ribbonControl)
        {
            return GetWControlHelperText(ribbonControl);
        }

        /// <summary>
        /// Get the help text
        /// </summary>
        /// <param name="ribbonControl">RibbonControl</param>
        /// <returns>HelperText</returns>
        public string GetWControlHelperText(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }

            return _wsCmdMgr.GetWControlHelperText(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Get the screen tip string.
        /// </summary>
        /// <param name="ribbonControl">the control id</param>
        /// <returns>the screen tip</returns>
        public string GetWControlScreentip(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }

            return _wsCmdMgr.GetWControlScreentip(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Get the Supertip string.
        /// </summary>
        /// <param name="ribbonControl">the control id</param>
        /// <returns>the Supertip string</returns>
        public string GetWControlSupertip(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }

            return _wsCmdMgr.GetWControlSupertip(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Get the Post-Supertip (description) string.
        /// </summary>
        /// <param name="ribbonControl">the control id</param>
        /// <returns>the Post-Supertip string</returns>
        public string GetWControlDescription(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }

            return _wsCmdMgr.GetWControlDescription(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// to update the ui in ribbon
        /// </summary>
        /// <param name="ribbonControl">the control to be updated </param>
        /// <returns>the enable state of the given control</returns>
        public bool GetWControlEnabled(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return false;
            }

            return _wsCmdMgr.GetWControlEnabled(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Get the ribbon button's visibility state
        /// </summary>
        /// <param name="ribbonControl">the ribbon button control</param>
        /// <returns>ribbon button's visibility state</returns>
        public bool GetWControlVisible(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return false;
            }

            return _wsCmdMgr.GetWControlVisible(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Event handler for custom Backstage hide action
        /// </summary>
        /// <param name="contextObject">the backstage context object</param>
        public void OnBackStageHide(object contextObject)
        {
            Log.TraceEnter();
            try
            {
                if (_wsCmdMgr == null)
                {
                    Log.TraceExit("abort, reason: null cmdMgr");
                    return;
                }

                _wsCmdMgr.BackStageVisible = false;

                UpdateCustomTaskPane(BaseOfficeAppPatcher.GetActiveDocument(_pjThisAddIn.Application) as Project);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "OnBackStageHide");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Event handler for custom Backstage show action
        /// </summary>
        /// <param name="contextObject">the backstage context object</param>
        public void OnBackStageShow(object contextObject)
        {
            Log.TraceEnter();
            try
            {
                if (_wsCmdMgr == null)
                {
                    Log.TraceExit("abort, reason: null cmdMgr");
                    return;
                }

                _wsCmdMgr.BackStageVisible = true;

                // With no document open, only the add-in's own controls are refreshed when
                // backstage opens.
                if (BaseOfficeAppPatcher.GetDocumentCount(_pjThisAddIn.Application, false, false) == 0)
                {
                    _wsCmdMgr.InvalidateweldaVoRibbonControls();
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "OnBackStageShow");
            }
            Log.TraceExit();
        }

        public WrapCommandsManager GetWrapCommandsManager()
        {
            // The wrapper is created once and bound to the command manager that exists at that
            // moment; it is not rebuilt if the manager changes later.
            if (_wsWrpCmdMgr == null)
            {
                GetCommandsManager();

                _wsWrpCmdMgr = new WrapCommandsManager(_wsCmdMgr);
                _wsWrpCmdMgr.CalledRibbon = this;
            }
            return _wsWrpCmdMgr;
        }

        public CommandsManager GetCommandsManager()
        {
            if (_wsCmdMgr == null)
            {
                this.InitializeAddInObjects();
            }

            return _wsCmdMgr;
        }

        /// <summary>
        /// Callback func for commands from ms office menu
        /// </summary>
        /// <param name="ribbonControl">RibbonControl</param>
        /// <param name="CancelDefault">Cancel Default</param>
        public void OnMSOfficeAction(IRibbonControl ribbonControl, ref bool CancelDefault)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }

            IWEnumAttemptFileOperation operation = default;
            IWAddinInterfaces.IWAddinFiles newOfficeFiles = default;
            object newDocObject = null;
            // The operation, files and document object passed by reference are not used after the
            // call; only CancelDefault goes back to Office.
            _wsCmdMgr.OnMSOfficeAction(ribbonControl.Id, _pjThisAddIn.Application.Visible, ref operation, out newOfficeFiles, out newDocObject, ref CancelDefault);
        }

        /// <summary>
        /// Callback for weldaVo workspace group. This is the callback function for all buttons except cusotm control button commands
        /// </summary>
        /// <param name="ribbonControl">RibbonControl</param>
        public void OnWorkSiteAction(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }

            try
            {
                string key = PreprocessRibbonID(ribbonControl);

                OnWorkSiteActionMiddle(key);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
        }

        /// <summary>
        /// To work site action middle for given control.
        /// </summary>
        /// <param name="ribbonControlId">the control id</param>
        public override void OnWorkSiteActionMiddle(string ribbonControlId)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }

            // new feature per CS-52598
            // have to use our own UI framework to display new URLs
            if (AddDocumentCustomTaskPane(ribbonControlId))
            {
                return;
            }

            if (AddAppCustomTaskPane(ribbonControlId))
            {
                return;
            }

            IWEnumAttemptFileOperation operation = default;
            IWAddinInterfaces.IWAddinFiles newOfficeFiles = default;
            object newDocObject = null;
            _wsCmdMgr.OnCommandAction(ribbonControlId, _pjThisAddIn.Application.Visible, ref operation, out newOfficeFiles, out newDocObject);
        }

        /// <summary>
        /// Show offline task pane on startup
        /// </summary>
        protected override void ShowOfflinePaneOnStartup()
        {
            Log.TraceEnter();

            try
            {
                AddAppCustomTaskPane("weldaVo.SyncOffline", true);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "ShowOfflinePaneOnStartup");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Add customer task pane
        /// </summary>
        /// <param name="ribbonID">The ribbon button id</param>
        /// <param name="closeEmptyPane">if close the pane when there is no UI</param>
        /// <returns>true or false</returns>
        [HandleProcessCorruptedStateExceptions]
        private bool AddAppCustomTaskPane(string ribbonID, bool closeEmptyPane = false)
        {
            Log.TraceEnter();
            if (_wsCmdMgr == null)
            {
                return false;
            }

            // if the add task pane is in progress, just return and prevent trigger add task pane twice
            if (IsAddSyncOfflinePaneInProress(ribbonID))
            {
                Log.TraceExit();
                return true;
            }

            bool sccValid = false;
            bool enteredNow = false;
            try
            {
                SetAddSyncOfflinePaneInProress(ribbonID, true);

                // when the task pane is added, it cause the document switched but there is no callback
                // until the task pane is added
                enteredNow = (_wsCmdMgr.EnterOfficeEventHandling() > 0);

                CustomTaskPane taskPane = AppCustomTaskPane.GetOrCreatePane(ribbonID, _pjThisAddIn.CustomTaskPanes);

                // DOC-321906 - In PPT, right upon document open, the task pane object's parent window
                // may not match the active window, causing error.
                // Remove and recreate if not matched
                if (taskPane != null && taskPane.Visible)
                {
                    var invalidObject = false;
                    try
                    {
                        Microsoft.Office.Interop.MSProject.Window taskPaneWindow = taskPane.Window;

                        invalidObject = (taskPaneWindow == null) || (taskPaneWindow != _pjThisAddIn.Application.ActiveWindow);
                    }
                    catch
                    {
                        // very likely the window is already disposed
                        invalidObject = true;
                    }

                    if (invalidObject)
                    {
                        _pjThisAddIn.CustomTaskPanes.Remove(taskPane);
                        taskPane.Dispose();

                        taskPane = AppCustomTaskPane.GetOrCreatePane(ribbonID, _pjThisAddIn.CustomTaskPanes);
                    }
                }

                if (taskPane != null)
                {
                    // An already visible pane is left as it is; the command manager only fills a
                    // pane that is being shown.
                    if (!taskPane.Visible)
                    {
                        // let the command mgr to decide when the control is added
                        // if there is pane already... just bring it & update UI
                        int emptyType = -1;
                        _wsCmdMgr.OnAddCustomTaskPane(ribbonID, taskPane.Control, ref emptyType);

                        // this pane is created by this prefix call so we need to close since there is nonthing inside it
                        if (closeEmptyPane && emptyType == 0)
                        {
                            Log.Debug("close empty application task pane, id: " + ribbonID);
                            _pjThisAddIn.CustomTaskPanes.Remove(taskPane);
                        }
                        else
                        {
                            taskPane.Visible = true;
                        }
                    }

                    sccValid = true;
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "Error on adding task pane");

                string msg = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, "");

                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, e);
                }
            }
            finally
            {
                if (enteredNow)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }

                // The in-progress flag is always cleared, even after an error, so the next request
                // is not blocked for good.
                SetAddSyncOfflinePaneInProress(ribbonID, false);
            }

            Log.TraceExit();

            return sccValid;
        }

        public override bool AddUpdatesInfoCustomTaskPane()
        {
            return AddAppCustomTaskPane("weldaVo.AddinUpdatesInfo", true);
        }

        /// <summary>
        /// Get whether the WBS control is enabled
        /// </summary>
        /// <param name="ribbonControl">the control</param>
        /// <returns>it is enabled or not</returns>
        public bool GetWBSControlEnabled(IRibbonControl ribbonControl)
        {
            bool wbsControlEnabled = false;
            try
            {
                wbsControlEnabled = _wsCmdMgr.GetWBSControlEnabled(ribbonControl);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
            return wbsControlEnabled;
        }

        /// <summary>
        /// Get whether the WBS control is visible
        /// </summary>
        /// <param name="ribbonControl">the control</param>
        /// <returns>it is visible or not</returns>
        public bool GetWBSControlVisible(IRibbonControl ribbonControl)
        {
            bool wbsControlVisible = false;
            try
            {
                // This control id is always visible, compared without case, whatever the command
                // manager says.
                if (ribbonControl.Id.ToLowerInvariant() == "grpboxworksitesave.recentmatters")
                {
                    return true;
                }
                wbsControlVisible = _wsCmdMgr.GetWBSControlVisible(ribbonControl);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
            return wbsControlVisible;
        }

        /// <summary>
        /// Get whether the WBS control is pressed
        /// </summary>
        /// <param name="ribbonControl">the control</param>
        /// <returns>it is pressed or not</returns>
        public bool GetWBSControlPressed(IRibbonControl ribbonControl)
        {
            bool wbsControlPressed = false;
            try
            {
                wbsControlPressed = _wsCmdMgr.GetWBSControlPressed(ribbonControl);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
            return wbsControlPressed;
        }

        /// <summary>
        /// Get the Supertip string.
        /// </summary>
        /// <param name="ribbonControl">the control id</param>
        /// <returns>the Supertip string</returns>
        public string GetWBSControlSupertip(IRibbonControl ribbonControl)
        {
            string wbsControlSupertip = string.Empty;
            try
            {
                wbsControlSupertip = _wsCmdMgr.GetWBSControlSupertip(ribbonControl);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
            return wbsControlSupertip;
        }

        /// <summary>
        /// Get the screentip string.
        /// </summary>
        /// <param name="ribbonControl">the control id</param>
        /// <returns>the screentip string</returns>
        public string GetWBSControlScreentip(IRibbonControl ribbonControl)
        {
            string wbsControlScreentip = string.Empty;
            try
            {
                wbsControlScreentip = _wsCmdMgr.GetWBSControlScreentip(ribbonControl);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
            return wbsControlScreentip;
        }

        /// <summary>
        /// Get the WBS label string.
        /// </summary>
        /// <param name="ribbonControl">the control id</param>
        /// <returns>the label</returns>
        public string GetWBSControlLabel(IRibbonControl ribbonControl)
        {
            string wbsControlLabel = string.Empty;
            try
            {
                wbsControlLabel = _wsCmdMgr.GetWBSControlLabel(ribbonControl);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
            return wbsControlLabel;
        }

        /// <summary>
        /// Gets the WBS control image.
        /// </summary>
        /// <param name="ribbonControl">the control.</param>
        /// <returns>the image</returns>
        public stdole.IPictureDisp GetWBSControlImage(IRibbonControl ribbonControl)
        {
            Image img = null;
            try
            {
                img = _wsCmdMgr.GetWBSControlImage(ribbonControl);
                if (img == null)
                {
                    return null;
                }

                // An image is converted with fixed DPI only when the control's tag is "fixdpi",
                // compared without case.
                var pictDisp = MyHost.Convert(img, string.Compare(ribbonControl.Tag, "fixdpi", true) == 0);

                img.Dispose();

                return pictDisp;
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }

            return null;
        }

        /// <summary>
        /// Gets the control helper text.
        /// </summary>
        /// <param name="ribbonControl">the control id.</param>
        /// <returns>the helper text</returns>
        public string GetWBSControlHelperText(IRibbonControl ribbonControl)
        {
            string helperText = string.Empty;
            try
            {
                helperText = _wsCmdMgr.GetWBSControlHelperText(ribbonControl);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }

            Log.Debug(string.Format("id : {0}, return : {1}", ribbonControl.Id, helperText));

            return helperText;
        }

        /// <summary>
        /// Callback for custom WBS controls. This is the callback function for custom control button commands
        /// </summary>
        /// <param name="ribbonControl">RibbonControl</param>
        public void OnWBSControlAction(IRibbonControl ribbonControl)
        {
            try
            {
                IWEnumAttemptFileOperation operation = default;
                IWAddinInterfaces.IWAddinFiles newOfficeFiles = default;
                object newDocObject = null;
                _wsCmdMgr.OnWBSControlAction(ribbonControl.Id, _pjThisAddIn.Application.Visible, ref operation, out newOfficeFiles, out newDocObject);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
        }

        /// <summary>
        /// Sets a value indicating whether the WBS control was pressed.
        /// </summary>
        /// <param name="ribbonControl">the control</param>
        /// <param name="pressed">the pressed state</param>
        public void OnWBSControlPressed(IRibbonControl ribbonControl, bool pressed)
        {
            try
            {
                _wsCmdMgr.OnWBSControlPressed(ribbonControl, pressed);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("id : {0}", ribbonControl.Id));
            }
        }
        #endregion All callback functions.

        #region ribbon specific functions

        /// <summary>
        /// Initialize the add-in objects
        /// </summary>
        private void InitializeAddInObjects()
        {
            Log.TraceEnter();
            DateTime startTime = DateTime.Now;

            try
            {
                // Each object is created only if it is still missing, so repeated calls are cheap
                // and a partial failure can be retried later.
                if (_wsCmdMgr == null)
                {
                    // create cmdMgr
                    _wsCmdMgr = new CommandsManager();
                    _wsCmdMgr.Initialize(_pjThisAddIn.Application, _pjThisAddIn.Application.Name, _pjThisAddIn.Application.Version, _pjThisAddIn.CommandExtensibility, PROJECT_ID);

                    // hook to cmdmgr event
                    _wsCmdMgr.OnUpdateCommandUI += new OnUpdateCommandUIHandler(CmdMgr_OnUpdateCommandUI);
                    _wsCmdMgr.OnFileUpdated += new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                    _wsCmdMgr.OnCommandFired += new OnCommandFiredHandler(CmdMgr_OnCommandFired);
                }

                if (_connectHost == null)
                {
                    // create office addin host
                    _connectHost = new ConnectProject(_wsCmdMgr, _pjThisAddIn);

                    _connectHost.OnOfficeFileOpened += new OnOfficeFileOpenHandler(ConnectHost_OnOfficeFileOpened);
                    _connectHost.OnOfficeFileClose += new OnOfficeFileCloseHandler(ConnectHost_OnOfficeFileClose);
                    // File update events from the host go to the same handler as those from the
                    // command manager.
                    _connectHost.OnOfficeFileUpdated += new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                    _connectHost.OnUpdateUI += new OnUpdateUIHandler(ConnectHost_OnUpdateUI);
                }

                // create the custom TaskPane URL Retriever
                if (_customTaskPaneURLRetriever == null)
                {
                    _customTaskPaneURLRetriever = new CustomTaskPaneURLRetriever();
                }

                if (_wsUpdatesInfoMgr == null)
                {
                    _wsUpdatesInfoMgr = WUpdatesInfoMgr.CreateInstance(this);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, this.ToString());
            }

            Log.TraceExit(string.Format("Automation: InitializeAddInObjects, time : {0} ms", (DateTime.Now - startTime).TotalMilliseconds));
        }

        /// <summary>
        /// Callback for file updated, this will be called at the end of the event handler in commands manager. 
        /// Removes the task pane of a file that is no longer open, otherwise updates the task pane of the active project.
        /// </summary>
        /// <param name="sender">sneder object</param>
        /// <param name="e">event</param>
        private void CmdMgr_OnFileUpdated(object sender, OfficeDocumentCallbackEventArgs e)
        {
            var found = false;
            // An event that still carries the office object means the file is open, so no pane is
            // touched.
            if (e.OfficeFile != null)
            {
                found = true;
            }
            else if (!string.IsNullOrEmpty(e.FileFullName))
            {
                var officeFile = BaseOfficeAppPatcher.GetOfficeObjectByFileName(_pjThisAddIn.Application, e.FileFullName);
                // A file name that no longer maps to an open project has its document pane
                // removed, matched case-insensitively; the loop stops after the first removal so
                // the collection is not modified while iterating further.
                if (officeFile == null)
                {
                    try
                    {
                        foreach (var taskPane in _pjThisAddIn.CustomTaskPanes)
                        {
                            var webControl = taskPane.Control as DocWebControl;
                            if (webControl != null && string.Compare(e.FileFullName, webControl.DocumentFullName, true) == 0)
                            {
                                found = true;
                                _pjThisAddIn.CustomTaskPanes.Remove(taskPane);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Critical, ex, "CmdMgr_OnFileUpdated");
                    }
                }
            }

            // When no pane was removed, the pane of the active project is refreshed instead.
            if (!found)
            {
                UpdateCustomTaskPane(BaseOfficeAppPatcher.GetActiveDocument(_pjThisAddIn.Application) as Project);
            }
        }

        /// <summary>
        /// Callback for update command ui, weldaVo WBS UI should be updated. the workspace group should be updated in case the location changed
        /// </summary>
        /// <param name="sender">sneder object</param>
        /// <param name="e">event</param>
        private void CmdMgr_OnUpdateCommandUI(object sender, EventArgs e)
        {
            if (_ribbon != null)
            {
                // When the WBS view changed, the whole ribbon is invalidated only if more than one
                // document is open; otherwise just the add-in's own controls are invalidated.
                if (_wsCmdMgr.Check4UpdateWBSView(false))
                {
                    // show all ribbon buttons
                    if (BaseOfficeAppPatcher.GetDocumentCount(_pjThisAddIn.Application, true, false) > 1)
                    {
                        _ribbon.Invalidate();
                    }
                }
                else
                {
                    _wsCmdMgr.InvalidateweldaVoRibbonControls();
                }
            }
        }

        /// <summary>
        /// Callback for commands such as "open/saveas ..", this would indirectly called by the code
        /// </summary>
        /// <param name="sender">sneder object</param>
        /// <param name="e">event</param>
        private void CmdMgr_OnCommandFired(object sender, CommandIDArgs e)
        {
            // An empty command id is ignored; any other id runs the same path as a ribbon click.
            if (!string.IsNullOrEmpty(e.CommandID))
            {
                OnWorkSiteActionMiddle(e.CommandID);
            }
        }

        /// <summary>
        /// Add doc custom task pane
        /// </summary>
        /// <param name="ribbonID">The ribbon id</param>
        /// <returns>success</returns>
        private bool AddDocumentCustomTaskPane(string ribbonID)
        {
            // Returns false only for buttons without a pane, so the caller falls through to other
            // handlers; every other path returns true, even when nothing is shown, so the click is
            // never passed on.
            if (!CustomTaskPaneURLRetriever.IsPaneAvailableForButton(ribbonID))
            {
                return false;
            }

            bool enteredNow = false;
            Project currDoc = null;
            try
            {
                enteredNow = (_wsCmdMgr.EnterOfficeEventHandling() > 0);

                // With no open project the user gets a message and the click still counts as
                // handled.
                if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT, LocalizableResources.IDS_PROJECT), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                    return true;
                }

                currDoc = BaseOfficeAppPatcher.GetActiveDocument(_pjThisAddIn.Application) as Project;
                if (currDoc == null)
                {
                    return true;
                }

                var wObj = OfficeFileInspector.GetDocumentOnlineObject(_pjThisAddIn.Application, currDoc, currDoc.FullName, _wsCmdMgr);

                // A file with no online object or ID shows no pane.
                if (wObj == null || string.IsNullOrEmpty(wObj.ID))
                {
                    return true;
                }

                var server = WServerMgr.Instance.GetServer(wObj);
                var baseTaskPaneURL = _customTaskPaneURLRetriever.DetermineBaseTaskPaneURL(server?.RestHostUrl);

                var taskPaneURL = string.Empty;
                if (!string.IsNullOrEmpty(baseTaskPaneURL))
                {
                    var paneURL = CustomTaskPaneURLRetriever.GetPaneURLForButton(ribbonID);
                    if (!string.IsNullOrEmpty(paneURL))
                    {
                        // The pane URL for the button is a format string that receives the object
                        // ID as its first argument; it stays empty when no base URL is known.
                        taskPaneURL = string.Format(paneURL, wObj.ID);
                    }
                }

                CustomTaskPane customTaskPane = null;
                // The last matching document pane wins; panes are matched by control type and
                // title, not by document.
                foreach (CustomTaskPane pane in _pjThisAddIn.CustomTaskPanes)
                {
                    if ((pane.Control is DocWebControl) && pane.Title == DocPaneTitle)
                    {
                        customTaskPane = pane;
                    }
                }
                if (customTaskPane == null)
                {
                    try
                    {
                        // CS-57895
                        // could not deploy the camecase type name of the assemorotted reference control, use our class
                        customTaskPane = _pjThisAddIn.CustomTaskPanes.Add(new DocWebControl(this._wsCmdMgr)
                        {
                            LoginUserId = server?.LoginUserID,
                            CustomerId = server?.CustomerID,
                            RibbonID = ribbonID
                        }, DocPaneTitle, currDoc);

                        customTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                        customTaskPane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
                        // The new pane takes a quarter of the working area width, for example 480
                        // pixels on a 1920 pixel wide area.
                        customTaskPane.Width = SystemInformation.WorkingArea.Width / 4;
                    }
                    catch
                    {
                        // swallow the exceptions
                    }
                }

                if (customTaskPane != null)
                {
                    // DOC-355735
                    // unreachable URL or unsupported server will cause a browser warning popup window
                    // which will alway cause stop code
                    // use wait method for 2s

                    if (server != null && _wsCmdMgr.IsServerReachable(server, true, true) && (server.IsConnected != IWEnumConnectionMode.iwOffline))
                    {
                        var current = customTaskPane.Control as DocWebControl;
                        if (current != null)
                        {
                            current.InitDocumentUrl(baseTaskPaneURL, taskPaneURL, server.Token, currDoc.FullName);
                            current.RibbonID = ribbonID;
                        }

                        customTaskPane.Visible = true;
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("Error on adding task pane: file : {0}", currDoc?.FullName));

                string msg = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, currDoc?.FullName);

                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, e);
                }
            }
            finally
            {
                if (enteredNow)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            return true;
        }

        public void RemoveDocumentCustomTaskPane()
        {
            try
            {
                foreach (CustomTaskPane pane in _pjThisAddIn.CustomTaskPanes)
                {
                    if ((pane.Control is DocWebControl) && pane.Title == DocPaneTitle)
                    {
                        _pjThisAddIn.CustomTaskPanes.Remove(pane);
                        pane.Dispose();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex);
            }
        }

        /// <summary>
        /// Update the document custom task pane.
        /// page stay still until the user clicked on the "new" window.
        /// </summary>
        /// <param name="pj">the project</param>
        public void UpdateCustomTaskPane(Project pj)
        {
            if (pj == null || _wsCmdMgr == null)
            {
                return;
            }

            bool entered = false;
            Log.TraceEnter();
            try
            {
                // Event handling is entered only when the returned count is positive, and left in
                // finally only in that case, so nested calls never leave a scope they did not
                // enter.
                entered = (_wsCmdMgr.EnterOfficeEventHandling() > 0);

                // Nothing is refreshed when no document is open, but the office event scope
                // entered above is still left in finally.
                if (BaseOfficeAppPatcher.GetDocumentCount(_pjThisAddIn.Application, true, false) == 0)
                {
                    Log.TraceExit();
                    return;
                }
                if (_pjThisAddIn.CustomTaskPanes != null)
                {
                    foreach (CustomTaskPane pane in _pjThisAddIn.CustomTaskPanes)
                    {
                        bool removePane = false;
                        try
                        {
                            // A disposed or missing control, or one that is not a document web
                            // control, is skipped; an exception while checking leaves removePane
                            // false.
                            if (pane.Control == null || pane.Control.IsDisposed)
                            {
                                continue;
                            }
                            else if (!(pane.Control is DocWebControl))
                            {
                                continue;
                            }
                            else if ((pane.Control as DocWebControl).DocumentFullName == pj.FullName)
                            {
                                removePane = true;
                            }
                        }
                        catch
                        {
                        }

                        // The middle operand is true for every DocWebControl pane, so the
                        // condition holds for all of them and the cast in the last operand is
                        // reached only for other control types; in practice every document pane is
                        // processed here.
                        if (removePane || (pane.Control is DocWebControl) || BaseOfficeAppPatcher.GetOfficeObjectByFileName(_pjThisAddIn.Application, ((DocWebControl)pane.Control).DocumentFullName) == null)
                        {
                            // The visibility is read before the refresh so it can be restored
                            // afterwards.
                            bool paneVisible = pane.Visible;
                            // this call is expensive since it will read all thinclient registry
                            var wObj = OfficeFileInspector.GetDocumentOnlineObject(_pjThisAddIn.Application, pj, pj.FullName, _wsCmdMgr);
                            DocWebControl current = pane.Control as DocWebControl;

                            if (wObj != null && !string.IsNullOrEmpty(wObj.ID) && current != null)
                            {
                                string taskPaneURL = current.RoutePath;
                                if (_wsCmdMgr.ContextItems == null)
                                {
                                    // Without context items this pane is skipped and the next one
                                    // is tried.
                                    continue;
                                }
                                var server = WServerMgr.Instance.GetServer(wObj);
                                if (server != null && !string.IsNullOrEmpty(server.Url))
                                {
                                    taskPaneURL = string.Format(CustomTaskPaneURLRetriever.GetPaneURLofExistingUrl(taskPaneURL), wObj.ID);
                                }

                                // DOC-355735
                                // unreachable URL or unsupported server will cause a browser warning popup window
                                // which will alway cause stop code
                                // use wait method for 2s
                                if (server == null || !_wsCmdMgr.IsServerReachable(server, true, true))
                                {
                                    // An unreachable or unknown server stops the whole pass; later
                                    // panes are left as they are rather than reset, because
                                    // loading a URL for an unreachable or unsupported server can
                                    // raise a browser warning popup.
                                    break;
                                }

                                // A hidden pane keeps its old page and is only loaded again when
                                // it was visible before this update.
                                if (paneVisible) // update only if the pane was visible (VC4)
                                {
                                    current.InitDocumentUrl(server.RestHostUrl, taskPaneURL, server.Token, pj.FullName);
                                }

                                pane.Visible = paneVisible;

                                // Only the first document pane with a resolvable online object and
                                // server is refreshed; the loop stops after it.
                                break;
                            }
                            // A pane whose document has no online object or ID is cleared with
                            // empty URL, token and file name so it no longer shows a page for
                            // another file.
                            current?.InitDocumentUrl("", "", "", "");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, string.Format("Error on updating the task pane : file : {0}", pj.FullName));
            }
            finally
            {
                if (entered)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// callback function after the office file is opened
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">temp event</param>
        private void ConnectHost_OnOfficeFileOpened(object sender, OfficeDocumentCallbackEventArgs e)
        {
            // project open
            Project openedPj = e.OfficeFile as Project;
            if (openedPj != null)
            {
                IWAddinInterfaces.IWAddinFile wsFile = _wsCmdMgr.GetOrAddWAddinFile(openedPj, openedPj.FullName);
                // Only registered and scanned files trigger a sync offline pane refresh; other
                // file types change nothing here.
                switch (wsFile.FileType)
                {
                    case EnumFileType.registeredMSOFile:
                    case EnumFileType.scannedMSOFile:
                        UpdateAppCustomTaskPane(wsFile.WDocument.Server);
                        break;
                    default:
                        break;
                }
            }
        }

        private void UpdateAppCustomTaskPane(IWWeldaVoServer server)
        {
            try
            {
                Log.TraceEnter();
                DateTime time = DateTime.Now;

                // The offline pane is refreshed only when the file's server is reachable; an
                // existing pane that the command manager reports as empty is removed.
                if (_wsCmdMgr.IsServerReachable(server, true, true))
                {
                    // only update the sync offline task pane
                    var pane = AppCustomTaskPane.GetPane("weldaVo.SyncOffline", _pjThisAddIn.CustomTaskPanes);
                    if (pane != null)
                    {
                        Log.Debug("update task pane, close if empty");
                        var emptyToClose = false;
                        _wsCmdMgr.OnUpdateCustomTaskPane("weldaVo.SyncOffline", pane.Control, ref emptyToClose);
                        if (emptyToClose)
                        {
                            Log.Debug("close offline task pane");
                            _pjThisAddIn.CustomTaskPanes.Remove(pane);
                        }
                    }
                }

                Log.TraceExit(string.Format("UpdateAppCustomTaskPane : time : {0} ms.", (DateTime.Now - time).TotalMilliseconds));
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "UpdateAppCustomTaskPane");
            }
        }

        /// <summary>
        /// callback function after the office file is closed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">eventargs</param>
        private void ConnectHost_OnOfficeFileClose(object sender, OfficeDocumentCallbackEventArgs e)
        {
            Log.Debug("ConnectHost_OnOfficeFileClose");
        }

        /// <summary>
        /// Callback after ui updated
        /// </summary>
        /// <param name="sender">sneder object</param>
        /// <param name="e">event</param>
        private void ConnectHost_OnUpdateUI(object sender, OfficeUIEventArgs e)
        {
            try
            {
                // Nothing is invalidated while the ribbon is not loaded or the application window
                // is hidden.
                if ((_ribbon != null) && _pjThisAddIn.Application.Visible)
                {
                    if (e.UpdateUIType == EnumUIUpdateType.RibbonNoBackstage)
                    {
                        _wsCmdMgr.InvalidateweldaVoRibbonControls();
                    }
                    else if (e.UpdateUIType == EnumUIUpdateType.BackstageOnly)
                    {
                        _wsCmdMgr.WBSInvalidateView(false);
                    }
                    else
                    {
                        _wsCmdMgr.Check4UpdateWBSView(false);
                        _wsCmdMgr.InvalidateweldaVoRibbonControls();
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "Error on updating ribbon ui");
            }
        }

        protected override void GetOfflineScanExcludedFiles(List<string> excludedFiles)
        {
            // Open projects with a saved path are kept out of the offline scan; unsaved projects
            // have an empty Path and are not added.
            if (_pjThisAddIn.Application.Visible && _pjThisAddIn.Application.Projects.Count > 0)
            {
                foreach (Project pj in _pjThisAddIn.Application.Projects)
                {
                    if (!string.IsNullOrEmpty(pj.Path))
                    {
                        excludedFiles.Add(pj.FullName);
                    }
                }
            }
        }
        #endregion

        #region IProjectRibbon

        public bool CanClickButton(ProjectRibbonButtons button)
        {
            if (_wsCmdMgr == null)
            {
                return false;
            }

            bool clickable = false;

            switch (button)
            {
                case ProjectRibbonButtons.OpenDocument:
                    clickable = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteOpen");
                    break;
                case ProjectRibbonButtons.SaveAsDocument:
                    clickable = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAs");
                    break;
                case ProjectRibbonButtons.SaveAndSyncDocument:
                    clickable = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSavenSync");
                    break;
                case ProjectRibbonButtons.SaveAsVersionDocument:
                    clickable = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsVersion");
                    break;
                case ProjectRibbonButtons.ConvertToFixedFormatDocument:
                    clickable = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsFixedFormatDoc");
                    break;
                default:
                    Log.Error($"clicking ribbon button {button} is not supported");
                    break;
            }

            return clickable;
        }

        public bool ClickButton(ProjectRibbonButtons button)
        {
            Log.TraceEnter();

            // A button that is disabled or unsupported is not clicked and false is returned;
            // ClickButton uses the same control ids as CanClickButton.
            if (!CanClickButton(button))
            {
                Log.TraceExit("false");
                return false;
            }

            switch (button)
            {
                case ProjectRibbonButtons.OpenDocument:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteOpen");
                    break;
                case ProjectRibbonButtons.SaveAsDocument:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAs");
                    break;
                case ProjectRibbonButtons.SaveAndSyncDocument:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSavenSync");
                    break;
                case ProjectRibbonButtons.SaveAsVersionDocument:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsVersion");
                    break;
                case ProjectRibbonButtons.ConvertToFixedFormatDocument:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsFixedFormatDoc");
                    break;
                default:
                    break;
            }

            Log.TraceExit("true");
            return true;
        }
        #endregion IProjectRibbon

        #region IDisposable members

        /// <summary>
        /// Frees the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the various add-in objects.
        /// </summary>
        /// <param name="disposing">Was this called via IDisposable?</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Events are unhooked before each object is disposed so no handler runs on a
                // disposed object; the fields are set to null so a second Dispose does nothing for
                // them.
                base.BaseDispose();

                if (_wsCmdMgr != null)
                {
                    _wsCmdMgr.OnUpdateCommandUI -= new OnUpdateCommandUIHandler(CmdMgr_OnUpdateCommandUI);
                    _wsCmdMgr.OnFileUpdated -= new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                    _wsCmdMgr.OnCommandFired -= new OnCommandFiredHandler(CmdMgr_OnCommandFired);

                    _wsCmdMgr.Dispose();
                    _wsCmdMgr = null;
                }

                if (_connectHost != null)
                {
                    _connectHost.OnOfficeFileOpened -= new OnOfficeFileOpenHandler(ConnectHost_OnOfficeFileOpened);
                    _connectHost.OnOfficeFileClose -= new OnOfficeFileCloseHandler(ConnectHost_OnOfficeFileClose);
                    _connectHost.OnOfficeFileUpdated -= new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                    _connectHost.OnUpdateUI -= new OnUpdateUIHandler(ConnectHost_OnUpdateUI);

                    _connectHost.Dispose();
                    _connectHost = null;
                }

                _wsUpdatesInfoMgr?.Dispose();
            }
        }
        #endregion IDisposable

        public override void HideCustomTaskPane(string ribbonID)
        {
            Log.Debug("HideCustomTaskPane");
        }
    }
}

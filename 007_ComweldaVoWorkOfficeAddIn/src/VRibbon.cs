/*
 * Hosts the Visio ribbon and task panes for the add-in. Office calls the ribbon callbacks here,
 * and they hand almost every label, image, state and action decision to a lazily created
 * CommandsManager (_wsCmdMgr), keyed by ribbon control ID. InitializeAddInObjects creates that
 * manager, the ConnectVisio host and the URL retriever once, and most callbacks check _wsCmdMgr
 * for null so early calls return defaults. Button actions run through OnWorkSiteActionMiddle,
 * which tries a document pane, an app pane and a document upgrade before passing the ID to the
 * manager. Manager and host events feed back to refresh the ribbon and panes, and Dispose unhooks
 * and releases everything.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Visio;
using Microsoft.Office.Tools;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.MVAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using weldaVo.Work.Tools;
using weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;

namespace Com.weldaVo.WorkOfficeAddIn
{
    [ComVisible(true), Guid("470B5664-890F-4FAA-9487-48B1248DEA34")]
    public partial class VRibbon : WRibbonBase, IRibbonExtensibility, IDisposable, IVisioRibbon
    {
        /// <summary>
        /// The pane cache is created before anything can call GetCustomTaskPane. The resource
        /// locale is set before any LocalizableResources string is read in this class. The add-in
        /// singleton is captured because every later call reads VisApplication from it.
        /// </summary>
        public VRibbon() : base()
        {
            _createdTaskPanes = new Dictionary<string, CustomTaskPane>();

            ResourceInitializer.InitializeLocale();

            _visThisAddIn = VisThisAddIn.Instance;
        }

        /// <summary>
        /// Safe to call after GetCustomUI has already run, because objects are created only while
        /// _connectHost is still null. InitializeAddInObjects swallows its own exceptions, so
        /// _connectHost can still be null afterwards; that is why it is checked again before the
        /// host's startup. The keyboard hook set here is released in OnShutdown, so the two must
        /// stay paired.
        /// </summary>
        internal void OnStartup()
        { 
            if (_connectHost == null)
            {
                InitializeAddInObjects();
            }

            if (_connectHost != null)
            {
                _connectHost.OnStartup();
            }

            KeyboardHooking.SetHook();

            // The checkpoint is emitted after the startup work, even when the host could not be
            // created.
            WGlobals.FeatureCheckpoint2.EmitOnComplete(EnumCheckpointEnabledFeature.IW_AI_FEATURE_OFFICE_ADDIN, null);
        }

        /// <summary>
        /// Mirrors OnStartup: it shuts the host down if it exists and releases the keyboard hook
        /// set there. The manager and host objects themselves are released only in Dispose.
        /// </summary>
        internal void OnShutdown()
        {
            if (_connectHost != null)
            {
                _connectHost.OnShutdown();
            }

            KeyboardHooking.ReleaseHook();
        }

        /// <summary>
        /// These protected entry points only forward to the internal methods, so either route runs
        /// the same startup or shutdown sequence.
        /// </summary>
        protected void Startup()
        {
            OnStartup();
        }

        protected void Shutdown()
        {
            OnShutdown();
        }

        /// <summary>
        /// These three overrides tell the base class which ribbon XML to use: a customizable file
        /// name, plus the embedded resource name and the assembly that holds it.
        /// </summary>
        protected override string GetCustomizableRibbonFileName()
        {
            return "imVisioRibbon.15.xml";
        }

        protected override string GetDefaultRibbonResourceName()
        {
            return "Com.weldaVo.WorkOfficeAddIn.configs.imVisioRibbon.15.xml";
        }

        protected override Assembly GetDefaultRibbonResourceAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// Wraps an existing anchor window in a task pane for a ribbon ID and caches it under the
        /// lower-cased ID. Document panes use the window titled with the normal caption around
        /// _webControl, and they are kept only if IsMatchedTaskPane accepts them. Other IDs map to
        /// a caption through AppCustomTaskPane and wrap _appControl. Both branches pass addTaskPane
        /// false, so no window is added here, and a null result means no matching window was found.
        /// </summary>
        public override CustomTaskPane GetCustomTaskPane(string ribbonID)
        {
            WVisioCustomTaskPane taskPane = null;
            string paneTitle = string.Empty;
            Microsoft.Office.Interop.Visio.Window paneView = null;

            if (IsDocumentCustomTaskPane(ribbonID))
            {
                paneTitle = LocalizableResources._WELDAVO_NORMAL;
                paneView = GetweldaVoView(null, paneTitle, false);
                if (paneView != null)
                {
                    taskPane = new WVisioCustomTaskPane(paneView, _webControl);
                    if (!IsMatchedTaskPane(taskPane, ribbonID))
                    {
                        // A window that exists but does not match this ribbon ID is released
                        // rather than returned, so the caller gets null and nothing is cached.
                        taskPane.Dispose();
                        taskPane = null;
                    }
                }
            }
            else
            {
                paneTitle = AppCustomTaskPane.GetPaneTitle(ribbonID);
                paneView = GetweldaVoView(null, paneTitle, false);
                if (paneView != null)
                {
                    taskPane = new WVisioCustomTaskPane(paneView, _appControl);
                }
            }

            if (taskPane != null)
            {
                // Lower-casing makes the cache key case-insensitive: 'X.Pane' and 'x.pane' share
                // one entry.
                string ribbonIDLower = ribbonID.ToLowerInvariant();
                if (_createdTaskPanes.ContainsKey(ribbonIDLower))
                {
                    // The new pane is stored in the map before the old one is disposed, so the map
                    // already holds the new pane if disposing the old one throws.
                    CustomTaskPane toBeClosed = _createdTaskPanes[ribbonIDLower];
                    _createdTaskPanes[ribbonIDLower] = taskPane;
                    toBeClosed.Dispose();
                }
                else
                {
                    _createdTaskPanes.Add(ribbonIDLower, taskPane);
                }
            }

            // When nothing matched, the null title concatenates as empty text in the log line.
            Log.Debug("ribbon id: " + ribbonID + ", expected pane title: " + paneTitle + ", matched pane: " + taskPane?.Title);
            return taskPane;
        }

        #region IVisioRibbon Members and methods
        public VisThisAddIn VisThisAddIn { get { return _visThisAddIn; } }
        
        /// <summary>
        /// This is Office's request for ribbon XML. When the patcher reports the add-in unsupported
        /// for this Visio application with the value 15, an empty string is returned and no custom
        /// ribbon is loaded. Otherwise the command objects are created here, which can happen
        /// before OnStartup, and the XML text is read from the resource file.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            if (Patcher.BaseOfficeAppPatcher.IsAddinSupported(_visThisAddIn.VisApplication, 15) == false)
            {
                return string.Empty;
            }
            InitializeAddInObjects();
            return GetResourceText(GetResourceFile());
        }

        /// <summary>
        /// The Method should return a boolean indicating whether the button is clickable by the user or not.  
        /// If the method returns false, then user will not be able to click on the button in the ribbon.
        /// </summary>
        public bool CanClickButton(VisioRibbonButtons button)
        {
            // The assert flags a missing manager in debug builds. In release builds execution
            // falls through to the null check, and the button is reported as not clickable.
            System.Diagnostics.Debug.Assert(_wsCmdMgr != null, "Must have _wsCmdMgr!");
            if (_wsCmdMgr == null)
                return false;

            bool result = false;
            // Each supported button maps to the same command ID that ClickButton dispatches, so
            // enablement and action stay in step. Any other button is logged as an error and
            // reported false.
            switch (button)
            {
                case VisioRibbonButtons.WS_Open:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteOpen");
                    break;
                case VisioRibbonButtons.WS_Save_As:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAs");
                    break;
                case VisioRibbonButtons.WS_Save_and_Sync:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSavenSync");
                    break;
                case VisioRibbonButtons.WS_Save_As_Version:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsVersion");
                    break;
                case VisioRibbonButtons.FixedFormatDoc:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsFixedFormatDoc");
                    break;
                default:
                    Log.Error(String.Format("clicking ribbon button {0} is not supported", button));
                    break;
            }
            return result;
        }

        /// <summary>
        /// The method will click on the specified button in the ribbon
        /// </summary>
        public bool ClickButton(VisioRibbonButtons button)
        {
            Log.TraceEnter();

            // Enablement is checked first, and CanClickButton returns false for unsupported
            // buttons and for a null manager. The switch below therefore only sees the five
            // supported values and needs no default.
            if (!CanClickButton(button))
            {
                Log.TraceExit("false");
                return false;
            }

            // Goes through OnWorkSiteActionMiddle, the same dispatch used by ribbon clicks, rather
            // than calling the manager directly.
            switch (button)
            {
                case VisioRibbonButtons.WS_Open:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteOpen");
                    break;
                case VisioRibbonButtons.WS_Save_As:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAs");
                    break;
                case VisioRibbonButtons.WS_Save_and_Sync:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSavenSync");
                    break;
                case VisioRibbonButtons.WS_Save_As_Version:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsVersion");
                    break;
                case VisioRibbonButtons.FixedFormatDoc:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsFixedFormatDoc");
                    break;
            }

            // The result only means the command was dispatched; the command's own outcome is not
            // reported.
            Log.TraceExit("true");
            return true;
        }
        #endregion

        #region Ribbon Callbacks
        /// <summary>
        /// Stores the ribbon for later invalidation and hands it to the manager. With no manager
        /// the ribbon is not stored, so _ribbon stays null and the update handlers that check it do
        /// nothing.
        /// </summary>
        public void OnRibbonLoaded(IRibbonUI ribbon)
        {
            Log.TraceEnter();

            if (_wsCmdMgr == null)
                return;

            _ribbon = ribbon;
            _wsCmdMgr.OnRibbonLoaded(ribbon);

            Log.TraceExit();
        }

        /// <summary>
        /// Resolves an image ID against the add-in resources in the current UI culture. Icons are
        /// converted to bitmaps, and anything else is cast to Bitmap. A resource of another type
        /// therefore throws, is published as critical and yields null; a missing resource also
        /// yields null.
        /// </summary>
        public stdole.IPictureDisp getImages(string imageID)
        {
            stdole.IPictureDisp image = null;
            try
            {
                ResourceManager rm = Properties.Resources.ResourceManager;
                if (rm != null)
                {
                    object obj = rm.GetObject(imageID, CultureInfo.CurrentUICulture);
                    if (obj != null)
                    {
                        Image tmpImage;

                        Icon ic = obj as Icon;
                        if (ic != null)
                        {
                            tmpImage = ic.ToBitmap();
                        }
                        else
                        {
                            Bitmap bm = (Bitmap)obj;
                            bm.MakeTransparent();
                            tmpImage = bm;
                        }

                        // Conversion to the COM picture type Office expects happens before the
                        // temporary image is disposed.
                        image = MyHost.Convert(tmpImage);

                        if (tmpImage != null)
                            tmpImage.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("imageID : {0}", imageID));
            }
            return image;
        }

        /// <summary>
        /// Looks up the image by the preprocessed ribbon ID and converts it. The manager's image is
        /// disposed after conversion, a null image yields null, and exceptions are published and
        /// also yield null.
        /// </summary>
        public stdole.IPictureDisp GetWControlImage(IRibbonControl ribbonControl)
        {
            stdole.IPictureDisp image = null;
            Image theImage = null;

            if (_wsCmdMgr == null)
                return null;

            try
            {
                theImage = _wsCmdMgr.GetWControlImage(PreprocessRibbonID(ribbonControl));
                if (theImage != null)
                {
                    image = MyHost.Convert(theImage);
                }
                if (theImage != null)
                    theImage.Dispose();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("GetWControlImage: id: {0}", ribbonControl.Id));
            }
            return image;
        }

        /// <summary>
        /// The text and state getters below share one pattern. With no manager they return an empty
        /// string or false; otherwise they pass the preprocessed ID to the matching CommandsManager
        /// getter, so the manager sees the same ID form that OnWorkSiteAction uses.
        /// </summary>
        public string GetWControlLabel(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return string.Empty;

            return _wsCmdMgr.GetWControlLabel(PreprocessRibbonID(ribbonControl));
        }

        public string GetWControlContent(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return string.Empty;

            return _wsCmdMgr.GetWControlContent(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// This is a second callback name for the same helper text: both names return
        /// GetWControlHelperText's result.
        /// </summary>
        public string GetWSHelperText(IRibbonControl ribbonControl)
        {
            return GetWControlHelperText(ribbonControl);
        }

        public string GetWControlHelperText(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return string.Empty;

            return _wsCmdMgr.GetWControlHelperText(PreprocessRibbonID(ribbonControl));
        }

        public string GetWControlScreentip(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return string.Empty;

            return _wsCmdMgr.GetWControlScreentip(PreprocessRibbonID(ribbonControl));
        }

        public string GetWControlSupertip(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return string.Empty;

            return _wsCmdMgr.GetWControlSupertip(PreprocessRibbonID(ribbonControl));
        }

        public string GetWControlDescription(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return string.Empty;

            return _wsCmdMgr.GetWControlDescription(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Returning false disables the control until a manager exists.
        /// </summary>
        public bool GetWControlEnabled(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return false;

            return _wsCmdMgr.GetWControlEnabled(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Returning false hides the control until a manager exists.
        /// </summary>
        public bool GetWControlVisible(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return false;

            return _wsCmdMgr.GetWControlVisible(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Backstage hide and show only set the manager's BackStageVisible flag. Exceptions are
        /// published and not rethrown, so none reach Office from this callback.
        /// </summary>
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
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "OnBackStageHide");
            }
            Log.TraceExit();
        }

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

                // always update the real time menu when showing backstage view
                _ribbon?.InvalidateControl("weldaVo.BSWorkSiteSave");
                _ribbon?.InvalidateControl("weldaVo.BSWorkSiteSaveAsVersion");

                // The two backstage save controls are invalidated before the flag is set.
                // _ribbon?. skips invalidation when OnRibbonLoaded never stored a ribbon.
                _wsCmdMgr.BackStageVisible = true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "OnBackStageShow");
            }
            Log.TraceExit();
        }
        #endregion

        #region Ribbon API
        /// <summary>
        /// Creates the wrapper once. It makes sure the manager exists, wraps it, points the wrapper
        /// back at this ribbon and makes sure _webControl exists. Because no server is passed, a
        /// web control created here has null user and customer IDs.
        /// </summary>
        public WrapCommandsManager GetWrapCommandsManager()
        {
            if (_wsWrpCmdMgr == null)
            {
                GetCommandsManager();
                _wsWrpCmdMgr = new WrapCommandsManager(_wsCmdMgr);
                _wsWrpCmdMgr.CalledRibbon = this;
                GetWebControl(null);
            }
            return _wsWrpCmdMgr;
        }

        /// <summary>
        /// Lazy accessor that creates the command objects on first use. It can still return null if
        /// InitializeAddInObjects failed.
        /// </summary>
        public CommandsManager GetCommandsManager()
        {
            if (_wsCmdMgr == null)
            {
                InitializeAddInObjects();
            }
            return _wsCmdMgr;
        }

        /// <summary>
        /// Handles repurposed built-in Office commands. CancelDefault is passed by reference, so
        /// the manager decides whether Office's own command still runs. The file-operation, file
        /// and node outputs are not used here.
        /// </summary>
        public void OnMSOfficeAction(IRibbonControl ribbonControl, ref bool CancelDefault)
        {
            if (_wsCmdMgr == null)
                return;

            IWEnumAttemptFileOperation fileOperationAttempted = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            IWAddinFiles addinFiles;
            object weldaVoNode = null;

            _wsCmdMgr.OnMSOfficeAction(
                                       ribbonControl.Id,
                                       _visThisAddIn.VisApplication.Visible,
                                       ref fileOperationAttempted,
                                       out addinFiles,
                                       out weldaVoNode,
                                            ref CancelDefault);
        }

        /// <summary>
        /// This is the ribbon onAction for the add-in's own buttons. It preprocesses the ID,
        /// dispatches it and publishes any exception so none escape to Office.
        /// </summary>
        public void OnWorkSiteAction(IRibbonControl ribbonControl)
        {
            if (_wsCmdMgr == null)
                return;

            try
            {
                string ribbonID = PreprocessRibbonID(ribbonControl);
                OnWorkSiteActionMiddle(ribbonID);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
        }

        /// <summary>
        /// Central dispatch for a command ID, also reached from ClickButton and
        /// CmdMgr_OnCommandFired. Order matters: each pane or upgrade handler returns true once it
        /// claims the ID, even if it then shows nothing, and that ends the dispatch. Only IDs that
        /// none of them claim reach OnCommandAction. For example, 'weldaVo.FileConversion' is taken
        /// by UpgradeDocument unless a pane handler claims it first.
        /// </summary>
        public override void OnWorkSiteActionMiddle(string ribbonControlId)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }
            
            if (AddDocumentCustomTaskPane(ribbonControlId))
            {
                return;
            }
            
            if (AddAppCustomTaskPane(ribbonControlId))
            {
                return;
            }
            
            if (UpgradeDocument(ribbonControlId))
            {
                return;
            }

            IWEnumAttemptFileOperation fileOperationAttempted = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            IWAddinFiles addinFiles;
            object weldaVoNode = null;

            _wsCmdMgr.OnCommandAction(
                                      ribbonControlId,
                                      _visThisAddIn.VisApplication.Visible,
                                      ref fileOperationAttempted,
                                      out addinFiles,
                                      out weldaVoNode);
        }

        // return true if the ribbonID is exactly as the Upgrade button inside the app
        private bool UpgradeDocument(string ribbonID)
        {
            if (_wsCmdMgr == null)
                return false;

            // Only the two upgrade IDs are handled. For them the method returns true in every
            // case, including when the document is not in compatibility mode or the upgrade fails,
            // so the dispatcher stops.
            if (ribbonID != "weldaVo.WorkSiteUpgradeDocument" && ribbonID != "weldaVo.FileConversion")
                return false;

            bool mergeBegan = false;
            try
            {
                // Leave is called in finally only when Enter returned a positive count, so the
                // pair stays balanced on every exit path.
                mergeBegan = _wsCmdMgr.EnterOfficeEventHandling() > 0;
                Document doc = Patcher.BaseOfficeAppPatcher.GetActiveDocument(_visThisAddIn.VisApplication) as Document;                  // not required for backstage view
                if (doc != null && doc.CompatibilityMode)
                {
                    // Files the document manager does not know are upgraded through Visio's own
                    // save-as commands, chosen by extension. .vst goes to the VSTX save, .vsd to
                    // the VSDX save, and any other extension to the general other-formats save.
                    // The comparison ignores case, so 'A.VSD' takes the VSDX path.
                    if (WDocumentManager.GetWObjectFromPath(doc.FullName) == null)// save as for non-iSheets
                    {
                        string fileExt = Path.GetExtension(doc.FullName);
                        if (string.Compare(fileExt, ".vst", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            Globals.ThisAddIn.Application.CommandBars.ExecuteMso("SaveAsVSTX");
                        }
                        else if (string.Compare(fileExt, ".vsd", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            Globals.ThisAddIn.Application.CommandBars.ExecuteMso("SaveAsVSDX");
                        }
                        else
                        {
                            Globals.ThisAddIn.Application.CommandBars.ExecuteMso("FileSaveAsOtherFormats");
                        }
                    }
                    else
                    {
                        // Known documents go through the manager's Office-action path with the
                        // fixed ID 'UpgradeDocument' instead of the ribbon ID. The cancel flag and
                        // the outputs are local and ignored.
                        IWEnumAttemptFileOperation fileOperationAttempted = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
                        IWAddinFiles addinFiles;
                        object userData = null;
                        bool cancelDefault = false;
                        _wsCmdMgr.OnMSOfficeAction(
                                                "UpgradeDocument",
                                                _visThisAddIn.VisApplication.Visible,
                                                ref fileOperationAttempted,
                                                out addinFiles,
                                                out userData,
                                                    ref cancelDefault
                                                   );
                    }
                }

            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "Error on upgrading document");
                // The error text is formatted with an empty argument. Theming is enabled only for
                // the lifetime of the error box.
                string mess = string.Format(LocalizableResources.ERROR_UPGRADE_DOCUMENT, "");
                using (EnableThemingInScope enableThemingInScope = new EnableThemingInScope(true))
                {
                    global::weldaVo.iwObjects.iwErrorBox.Show(mess, ex);
                }
            }
            finally
            {
                if (mergeBegan)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
            return true;
        }

        /// <summary>
        /// The backstage getters pass the control itself, not a preprocessed ID, to the manager.
        /// Any exception is published and the default is returned: false, an empty string or null.
        /// </summary>
        public bool GetWBSControlEnabled(IRibbonControl ribbonControl)
        {
            bool bEnabled = false;
            try
            {
                bEnabled = _wsCmdMgr.GetWBSControlEnabled(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return bEnabled;
        }

        public bool GetWBSControlVisible(IRibbonControl ribbonControl)
        {
            bool bVisible = false;
            try
            {
                bVisible = _wsCmdMgr.GetWBSControlVisible(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }

            return bVisible;
        }

        public bool GetWBSControlPressed(IRibbonControl ribbonControl)
        {
            bool bPressed = false;
            try
            {
                bPressed = _wsCmdMgr.GetWBSControlPressed(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }

            return bPressed;
        }

        public string GetWBSControlSupertip(IRibbonControl ribbonControl)
        {
            string supertip = string.Empty;
            try
            {
                supertip = _wsCmdMgr.GetWBSControlSupertip(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return supertip;
        }

        public string GetWBSControlScreentip(IRibbonControl ribbonControl)
        {
            string screenTip = string.Empty;
            try
            {
                screenTip = _wsCmdMgr.GetWBSControlScreentip(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return screenTip;
        }

        public string GetWBSControlLabel(IRibbonControl ribbonControl)
        {
            string label = string.Empty;
            try
            {
                label = _wsCmdMgr.GetWBSControlLabel(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return label;
        }

        public stdole.IPictureDisp GetWBSControlImage(IRibbonControl ribbonControl)
        {
            Image bitmap = null;
            try
            {
                bitmap = _wsCmdMgr.GetWBSControlImage(ribbonControl);
                if (bitmap == null)
                {
                    return null;
                }
                // True is passed for the fixed-DPI flag when the control's Tag equals 'fixdpi'
                // ignoring case, so 'FixDPI' also counts. The manager's image is disposed after
                // successful conversion.
                stdole.IPictureDisp image = MyHost.Convert(bitmap, string.Compare(ribbonControl.Tag, "fixdpi", StringComparison.OrdinalIgnoreCase) == 0);
                bitmap.Dispose();
                return image;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return null;
        }

        public string GetWBSControlHelperText(IRibbonControl ribbonControl)
        {
            string helperText = string.Empty;
            try
            {
                helperText = _wsCmdMgr.GetWBSControlHelperText(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            // Every helper-text request is logged with its result, including the empty default
            // after a failure.
            Log.Debug(string.Format("id : {0}, return : {1}", ribbonControl.Id, helperText));
            return helperText;
        }

        /// <summary>
        /// A backstage click forwards the raw control ID with the application's visibility. The
        /// file operation and its outputs are discarded.
        /// </summary>
        public void OnWBSControlAction(IRibbonControl ribbonControl)
        {
            IWEnumAttemptFileOperation fileOperation;
            IWAddinFiles fileCollection = null;
            object iMNodes = null;
            try
            {
                fileOperation = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
                _wsCmdMgr.OnWBSControlAction(ribbonControl.Id, _visThisAddIn.VisApplication.Visible, ref fileOperation, out fileCollection, out iMNodes);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
        }

        /// <summary>
        /// A toggle change on a backstage control goes straight to the manager with the new pressed
        /// value.
        /// </summary>
        public void OnWBSControlPressed(IRibbonControl ribbonControl, bool pressed)
        {
            try
            {
                _wsCmdMgr.OnWBSControlPressed(ribbonControl, pressed);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Each shared object is created only when its field is null, so repeated calls from
        /// GetCustomUI, OnStartup and GetCommandsManager do no duplicate work. The manager must
        /// exist before ConnectVisio because the host is built with it. If a step throws, the
        /// exception is published and fields not yet reached stay null until a later call retries.
        /// Elapsed time is traced on exit.
        /// </summary>
        private void InitializeAddInObjects()
        {
            Log.TraceEnter();
            DateTime startTime = DateTime.Now;
            try
            {
                if (_wsCmdMgr == null)
                {
                    _wsCmdMgr = new CommandsManager();
                    // Every non-digit in the version string becomes '.', so '16,0' becomes '16.0'
                    // and '16.0' stays unchanged.
                    _wsCmdMgr.Initialize(_visThisAddIn.VisApplication, _visThisAddIn.VisApplication.Name,
                                    Regex.Replace(_visThisAddIn.VisApplication.Version, "[^0-9]", "."),
                                    _visThisAddIn.CommandExtensibility, VISIO_ID);

                    // Handlers are attached only when the manager is created here; Dispose
                    // detaches these same three.
                    _wsCmdMgr.OnUpdateCommandUI += new OnUpdateCommandUIHandler(CmdMgr_OnUpdateCommandUI);
                    _wsCmdMgr.OnFileUpdated += new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                    _wsCmdMgr.OnCommandFired += new OnCommandFiredHandler(CmdMgr_OnCommandFired);
                }

                if (_connectHost == null)
                {
                    _connectHost = new ConnectVisio(_visThisAddIn, _wsCmdMgr);
                    _connectHost.OnOfficeFileOpened += new OnOfficeFileOpenHandler(ConnectHost_OnOfficeFileOpened);
                    _connectHost.OnUpdateUI += new OnUpdateUIHandler(ConnectHost_OnUpdateUI);
                }

                if (_customTaskPaneURLRetriever == null)
                {
                    _customTaskPaneURLRetriever = new CustomTaskPaneURLRetriever();
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "InitializeAddInObjects");
            }
            Log.TraceExit(String.Format("Automation: InitializeAddInObjects, time : {0} ms", (DateTime.Now - startTime).TotalMilliseconds));
        }

        /// <summary>
        /// With a ribbon loaded, a pending backstage view update forces a full ribbon invalidate.
        /// Otherwise only the add-in's own controls are refreshed through the manager.
        /// </summary>
        private void CmdMgr_OnUpdateCommandUI(object sender, EventArgs e)
        {
            if (_ribbon != null)
            {
                if (_wsCmdMgr.Check4UpdateWBSView())
                {
                    _ribbon.Invalidate();
                }
                else
                {
                    _wsCmdMgr.InvalidateweldaVoRibbonControls();
                }
            }
        }

        /// <summary>
        /// Commands raised by the manager re-enter the same dispatch as ribbon clicks. Empty IDs
        /// are ignored.
        /// </summary>
        private void CmdMgr_OnCommandFired(object sender, CommandIDArgs e)
        {
            if (!string.IsNullOrEmpty(e.CommandID))
            {
                OnWorkSiteActionMiddle(e.CommandID);
            }
        }

        /// <summary>
        /// Refreshes the document pane for the updated file, or for the active document when the
        /// event carries none. A file that is not a Document becomes null, and UpdateCustomTaskPane
        /// then returns at once.
        /// </summary>
        private void CmdMgr_OnFileUpdated(object sender, OfficeDocumentCallbackEventArgs e)
        {
            if (e.OfficeFile != null)
            {
                UpdateCustomTaskPane(e.OfficeFile as Document);
            }
            else
            {
                UpdateCustomTaskPane(Patcher.BaseOfficeAppPatcher.GetActiveDocument(Globals.ThisAddIn.Application) as Document);
            }
        }

        /// <summary>
        /// Tracks a single current anchor window. A different previous window is closed, with
        /// failures published rather than rethrown, and the new one is recorded even if closing
        /// failed. Passing the current window again leaves it open.
        /// </summary>
        protected void CloseExistingPane(Microsoft.Office.Interop.Visio.Window newWindow)
        {
            if (_currentTaskPane != null && _currentTaskPane != newWindow)
            {
                try
                {
                    _currentTaskPane.Close();
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Critical, ex, ex.Message);
                }
            }
            _currentTaskPane = newWindow;
        }

        /// <summary>
        /// Shows the server-hosted document pane for a button that has a registered pane URL. Once
        /// the ID is recognised it returns true on every path: no open file, a document with no
        /// online ID, an unreachable or offline server, errors and success. On success the web
        /// control is placed in a right-docked anchor window and loaded with the server URL, the
        /// pane URL, the token and the file path.
        /// </summary>
        private bool AddDocumentCustomTaskPane(string ribbonID)
        {
            if (!CustomTaskPaneURLRetriever.IsPaneAvailableForButton(ribbonID))
            {
                return false;
            }

            bool mergeBegan = false;
            Document doc = null;
            try
            {
                mergeBegan = _wsCmdMgr.EnterOfficeEventHandling() > 0;
                IWObject currentIWDoc = GetActiveDoc(out doc);  // not required for backstage view
                if (doc == null || currentIWDoc == null || string.IsNullOrEmpty(currentIWDoc.ID))
                {
                    return true;
                }

                string paneURL = string.Empty;
                IWWeldaVoServer iWWeldaVo = WServerMgr.Instance.GetServer(currentIWDoc);
                if (iWWeldaVo == null || _wsCmdMgr.IsServerReachable(iWWeldaVo) == false || iWWeldaVo.IsConnected == IWEnumConnectionMode.iwOffline)
                {
                    return true;
                }

                string serverURL = _customTaskPaneURLRetriever.DetermineBaseTaskPaneURL(iWWeldaVo.RestHostUrl);
                paneURL = CustomTaskPaneURLRetriever.GetPaneURLForButton(ribbonID);
                // The URL template is filled with the document ID only when both the base URL and
                // the template are non-empty; for example, 'docs/{0}' with ID 'A1' becomes
                // 'docs/A1'.
                if (!string.IsNullOrEmpty(serverURL) && !string.IsNullOrEmpty(paneURL))
                {
                    paneURL = string.Format(paneURL, currentIWDoc.ID);
                }

                // Creates the web control on first use with this server's user and customer IDs.
                // An existing control keeps the IDs it was created with.
                GetWebControl(iWWeldaVo);
                Microsoft.Office.Interop.Visio.Window window = GetweldaVoView(doc, LocalizableResources._WELDAVO_NORMAL, true);
                if (window != null)
                {
                    // The control's window attributes are changed before SetParent moves it under
                    // the anchor window's handle; then it is loaded and shown. RibbonID records
                    // which button the pane now serves.
                    NativeMethods.SetWindowLong(_webControl.Handle, -16, 0x50000000);
                    NativeMethods.SetParent(_webControl.Handle, window.WindowHandle32);
                    _webControl.InitDocumentUrl(serverURL, paneURL, iWWeldaVo.Token, doc.FullName);
                    _webControl.Visible = true;
                    _webControl.RibbonID = ribbonID;
                }

            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "Error on adding task pane: file : " + doc?.FullName);
                string mess = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, doc?.FullName);
                using (EnableThemingInScope enableThemingInScope = new EnableThemingInScope(true))
                {
                    global::weldaVo.iwObjects.iwErrorBox.Show(mess, ex);
                }
            }
            finally
            {
                if (mergeBegan)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            return true;
        }

        protected void GetWebControl(IWWeldaVoServer docServer)
        {
            if (_webControl == null)
            {
                _webControl = new DocWebControl(_wsCmdMgr);
                // The width is a quarter of the working area; for example, 1920 pixels gives 480.
                _webControl.Width = SystemInformation.WorkingArea.Width / 4;
                _webControl.LoginUserId = docServer?.LoginUserID;
                _webControl.CustomerId = docServer?.CustomerID;
            }
        }

        /// <summary>
        /// Finds the active document's pane window by the literal caption 'weldaVo' without adding
        /// one, so null means the window is not open. The wrapper shares _webControl, which may not
        /// have been created yet.
        /// </summary>
        public override IWOfficeTaskPane GetTaskPane()
        {
            Microsoft.Office.Interop.Visio.Window window = GetweldaVoView(_visThisAddIn.VisApplication.ActiveDocument, "weldaVo", false);
            if (window == null)
            {
                return null;
            }

            return new WVisioTaskPane(window, _webControl);
        }

        /// <summary>
        /// Finds a pane window by caption among the active window's child windows, adding one when
        /// it is absent and addTaskPane is true. The collection indexer throws for an unknown
        /// caption, and the empty catch turns that into the add step below. A null document falls
        /// back to the active one. No document, or no collection, returns null without adding
        /// anything.
        /// </summary>
        private Microsoft.Office.Interop.Visio.Window GetweldaVoView(Document doc, string Caption = "weldaVo", bool addTaskPane = true, bool left = false)
        {
            Microsoft.Office.Interop.Visio.Windows windows = null;

            //Search Windows collection for document's weldaVo Window
            try
            {
                if (doc == null)
                    doc = _visThisAddIn.VisApplication.ActiveDocument;

                if (doc == null)
                {
                    return null;
                }

                windows = doc.Application.ActiveWindow.Windows;
                if (windows == null)
                {
                    return null;
                }

                return windows[Caption];
            }
            catch
            {
            }

            //Add new taskpane
            try
            {
                if (addTaskPane)
                {
                    // New panes dock right unless left is set, are visible, and are a quarter of
                    // the working area wide. windows?. yields null if the lookup failed before the
                    // collection was read.
                    if (!left)
                    {
                        return windows?.Add(Caption, (VisWindowStates.visWSDockedRight | VisWindowStates.visWSVisible),
                            VisWinTypes.visAnchorBarAddon,
                            Type.Missing, Type.Missing, SystemInformation.WorkingArea.Width / 4, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing);
                    }
                    else
                    {
                        return windows?.Add(Caption, (VisWindowStates.visWSDockedLeft | VisWindowStates.visWSVisible),
                            VisWinTypes.visAnchorBarAddon,
                            Type.Missing, Type.Missing, SystemInformation.WorkingArea.Width / 4, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "GetweldaVoView");
            }
            return null;
        }

        /// <summary>
        /// Opens the app-level pane that the manager fills. If IsAddSyncOfflinePaneInProress
        /// reports true for this ID, the method returns true without doing anything. Otherwise the
        /// flag is set here and cleared in finally on every exit. Only 'weldaVo.SyncOffline', in
        /// any case, has a caption; other IDs return false so the dispatcher moves on, and finally
        /// still releases event handling and the flag.
        /// </summary>
        private bool AddAppCustomTaskPane(string ribbonID)
        {
            Log.TraceEnter();

            if (_wsCmdMgr == null)
                return false;

            if (IsAddSyncOfflinePaneInProress(ribbonID))
            {
                Log.TraceExit();
                return true;
            }

            bool mergeBegan = false;
            try
            {
                SetAddSyncOfflinePaneInProress(ribbonID, true);

                mergeBegan = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                string captionString = string.Empty;
                if (String.Compare(ribbonID, "weldaVo.SyncOffline", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    captionString = LocalizableResources.CAPTION_SYNC_OFFLINE;
                }

                if (string.IsNullOrEmpty(captionString))
                {
                    return false;
                }

                // Unlike the document pane, this pane docks on the left.
                Microsoft.Office.Interop.Visio.Window window = GetweldaVoView(null, captionString, true, true);

                // One user control is created and reused for every app pane. The manager populates
                // it, and the returnenabled value it reports is not read here.
                if (_appControl == null)
                {
                    _appControl = new UserControl();
                }
                if (window != null)
                {
                    int returnenabled = -1;
                    _wsCmdMgr.OnAddCustomTaskPane(ribbonID, _appControl, ref returnenabled);

                    // The control is re-parented the same way as the document pane's web control.
                    NativeMethods.SetWindowLong(_appControl.Handle, -16, 0x50000000);
                    NativeMethods.SetParent(_appControl.Handle, window.WindowHandle32);

                    _appControl.Visible = true;
                }

            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "Error on adding task pane");
                string mess = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, "");
                using (EnableThemingInScope enableThemingInScope = new EnableThemingInScope(true))
                {
                    global::weldaVo.iwObjects.iwErrorBox.Show(mess, ex);
                }
            }
            finally
            {
                if (mergeBegan)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }

                SetAddSyncOfflinePaneInProress(ribbonID, false);
            }

            Log.TraceExit();
            return true;
        }

        /// <summary>
        /// Refreshes the document pane after a file change without adding a window. With no open
        /// documents it returns early; the return sits inside try, so finally still releases event
        /// handling. When the document has an online ID and its server is reachable, the route is
        /// rewritten with the document ID and reloaded only if the pane is visible.
        /// </summary>
        public void UpdateCustomTaskPane(Document Doc)
        {
            if (Doc == null || _wsCmdMgr == null)
            {
                return;
            }

            bool mergeBegan = false;
            Log.TraceEnter();
            try
            {
                mergeBegan = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                // Check if document count is > 0, otherwise no point updating the task pane.
                int docCount = Patcher.BaseOfficeAppPatcher.GetDocumentCount(_visThisAddIn.VisApplication, false, false);

                if (docCount == 0)
                {
                    return;
                }

                // addTaskPane is false, so a document whose pane is not open is left alone.
                Microsoft.Office.Interop.Visio.Window window = GetweldaVoView(Doc, LocalizableResources._WELDAVO_NORMAL, false);

                if (window != null)
                {
                    bool isTaskPaneVisible = window.Visible;
                    // The online object is looked up again from the document's path rather than
                    // taken from the pane.
                    IWObject currentIWDoc = OfficeFileInspector.GetDocumentOnlineObject(_visThisAddIn.VisApplication, Doc, Doc.FullName, _wsCmdMgr);

                    if (currentIWDoc != null && !string.IsNullOrEmpty(currentIWDoc.ID))
                    {
                        if (_webControl != null)
                        {
                            string routePath = _webControl.RoutePath;
                            IWWeldaVoServer iWWeldaVo = WServerMgr.Instance.GetServer(currentIWDoc);
                            if (iWWeldaVo != null && !String.IsNullOrEmpty(iWWeldaVo.Url))
                            {
                                // GetPaneURLofExistingUrl turns the current route back into a
                                // template, which is then filled with this document's ID. The
                                // route is left unchanged when the server has no URL.
                                routePath = string.Format(CustomTaskPaneURLRetriever.GetPaneURLofExistingUrl(routePath), currentIWDoc.ID);
                            }
                            if (iWWeldaVo != null && _wsCmdMgr.IsServerReachable(iWWeldaVo))
                            {
                                if (isTaskPaneVisible)      // if task pane is still shown, refresh the iFrame, else, no need to refresh the iFrame as it will hit the server end even when the task pane is invisible.
                                {
                                        _webControl.InitDocumentUrl(iWWeldaVo.RestHostUrl, routePath, iWWeldaVo.Token, Doc.FullName);
                                }
                                // Writing back the visibility read before the reload keeps a
                                // hidden pane hidden and a shown pane shown.
                                window.Visible = isTaskPaneVisible;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("Error on updating the task pane : file : {0}", Doc.FullName));
            }
            finally
            {
                if (mergeBegan)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Only files whose type is one of the two attached-to-WS iSheet variants refresh the app
        /// pane, using their document's server; other file types are ignored.
        /// </summary>
        private void ConnectHost_OnOfficeFileOpened(object sender, OfficeDocumentCallbackEventArgs e)
        {
            Document doc = e.OfficeFile as Document;
            if (doc != null)
            {
                IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);
                EnumFileType fileType = addinFile.FileType;
                switch (fileType)
                {
                    case EnumFileType.IW_FILE_TYPE_ISHEET_FILE_ATTACHED_TO_WS:
                    case EnumFileType.IW_FILE_TYPE_ISHEET_FILE_ATTACHED_TO_WS_EXT: UpdateAppCustomTaskPane(addinFile.WDocument.Server);
                        break;
                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// When the server is reachable and the app control exists, asks the manager whether the
        /// offline pane should close and hides the control if so. Nothing is shown here, and errors
        /// are published.
        /// </summary>
        private void UpdateAppCustomTaskPane(IWWeldaVoServer server)
        {
            try
            {
                Log.TraceEnter();

                DateTime startTime = DateTime.Now;

                if (_wsCmdMgr.IsServerReachable(server))
                {
                    if (_appControl == null)
                        return;

                    bool needHidePane = false;
                    _wsCmdMgr.OnUpdateCustomTaskPane("weldaVo.SyncOffline", _appControl, ref needHidePane);

                    if (needHidePane)
                    {
                        Log.Debug("close offline task pane");
                        _appControl.Visible = false;
                    }
                }

                Log.TraceExit(String.Format("UpdateAppCustomTaskPane : time : {0} ms.", (DateTime.Now - startTime).TotalMilliseconds));
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "UpdateAppCustomTaskPane");
            }
        }

        /// <summary>
        /// Maps the host's update kind to the manager. Ribbon-only refreshes the add-in controls,
        /// and backstage-only invalidates the backstage view with false. Any other kind checks the
        /// backstage view and then refreshes the controls. Nothing happens before a ribbon is
        /// loaded.
        /// </summary>
        private void ConnectHost_OnUpdateUI(object sender, OfficeUIEventArgs e)
        {
            if (_ribbon != null)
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
                    _wsCmdMgr.Check4UpdateWBSView();
                    _wsCmdMgr.InvalidateweldaVoRibbonControls();
                }
            }
        }
        #endregion

        #region dispose

        /// <summary>
        /// Runs the managed release and then suppresses finalization, following the standard
        /// dispose pattern.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // protected virtual for allowing derived classes to override this functionality
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeat calls no-ops. Each object is disposed in its own
            // try/catch so one failure does not stop the rest, and each field is nulled
            // afterwards. Panes and controls go first, then the manager, then the host built with
            // it. Event handlers are removed before the manager and host are disposed.
            if (!disposed)
            {
                // Explicit call to Dispose()
                if (disposing)
                {
                    if (_createdTaskPanes != null)
                    {
                        if (_createdTaskPanes.Count > 0)
                        {
                            foreach (CustomTaskPane toBeClosed in _createdTaskPanes.Values)
                            {
                                try
                                {
                                    toBeClosed.Dispose();
                                }
                                catch
                                {
                                }
                            }
                            _createdTaskPanes.Clear();
                        }
                        _createdTaskPanes = null;
                    }

                    if (_webControl != null)
                    {
                        try
                        {
                            _webControl.Dispose();
                        }
                        catch
                        {
                        }
                        _webControl = null;
                    }

                    if (_appControl != null)
                    {
                        try
                        {
                            _appControl.Dispose();
                        }
                        catch
                        {
                        }
                        _appControl = null;
                    }

                    if (_wsCmdMgr != null)
                    {
                        _wsCmdMgr.OnUpdateCommandUI -= new OnUpdateCommandUIHandler(CmdMgr_OnUpdateCommandUI);
                        _wsCmdMgr.OnFileUpdated -= new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                        _wsCmdMgr.OnCommandFired -= new OnCommandFiredHandler(CmdMgr_OnCommandFired);
                        try
                        {
                            _wsCmdMgr.Dispose();
                        }
                        catch
                        {
                        }
                        _wsCmdMgr = null;
                    }

                    if (_connectHost != null)
                    {
                        _connectHost.OnOfficeFileOpened -= new OnOfficeFileOpenHandler(ConnectHost_OnOfficeFileOpened);
                        _connectHost.OnUpdateUI -= new OnUpdateUIHandler(ConnectHost_OnUpdateUI);
                        try
                        {
                            _connectHost.Dispose();
                        }
                        catch
                        {
                        }
                        _connectHost = null;
                    }
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Returns the online object for the active document and passes the document out through
        /// doc. With no open file it shows an informational message and returns null with doc null.
        /// Any exception is swallowed and also gives null, possibly after doc was already set.
        /// </summary>
        private IWObject GetActiveDoc(out Document doc)
        {
            doc = null;

            try
            {
                // A file count of zero from the manager's Office application means there is no
                // document to attach a pane to.
                if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT, LocalizableResources.IDS_DOCUMENT), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return null;
                }

                doc = _visThisAddIn.VisApplication.ActiveDocument;
                if (doc == null)
                {
                    return null;
                }
                return OfficeFileInspector.GetDocumentOnlineObject(_visThisAddIn.VisApplication, doc, doc.FullName, _wsCmdMgr);
            }
            catch
            {
            }
            return null;
        }
        
        /// <summary>
        /// Hides the app control whatever ribbonID is passed; the document pane is not touched. The
        /// elapsed time is logged, and failures are published.
        /// </summary>
        public override void HideCustomTaskPane(string ribbonID)
        {
            try
            {
                Log.TraceEnter();

                DateTime startTime = DateTime.Now;

                if (_appControl == null)
                    return;

                Log.Debug("close offline task pane");
                _appControl.Visible = false;

                Log.TraceExit(String.Format("RemoveCustomTaskPane : time : {0} ms.", (DateTime.Now - startTime).TotalMilliseconds));
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "RemoveCustomTaskPane");
            }
        }
        #endregion
    }
}

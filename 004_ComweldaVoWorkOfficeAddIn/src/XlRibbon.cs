/*
 * Connects an Excel add-in's ribbon to a shared command manager and manages the custom task panes
 * it opens. Office asks GetCustomUI for the ribbon markup and then calls the callbacks here, most
 * of which forward a control ID or control to CommandsManager. InitializeAddInObjects creates that
 * manager lazily, together with a ConnectExcel host whose workbook open, close, update and UI
 * events come back into this class. Button clicks, ClickButton and manager-fired commands all go
 * through OnWorkSiteActionMiddle, which tries a document pane, an application pane, a workbook
 * upgrade and then the manager's generic command. Document panes are cached in _createdTaskPanes
 * under the lowercased workbook path, and open, save-as, activate and close events keep that map
 * in step with Excel's own CustomTaskPanes collection.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;
using weldaVo.Work.Tools;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinInterfaces = Com.weldaVo.IWAddinInterfaces;
using Application = Microsoft.Office.Interop.Excel.Application;
using UtilityRes = weldaVo.Common.Properties.LocalizableResources;
using WorkExcelDocument = weldaVo.IWInterfaces.IWExcelDocument;
using WorkIntegratedApp = weldaVo.IWInterfaces.IWOfficeApplication;
using WorkIntegratedDocument = weldaVo.IWInterfaces.IWOfficeDocument;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// An endpoint for the ribbon for Excel.
    /// </summary>
    [ComVisible(true)]
    [Guid("DE4F3FBF-26E1-461C-B84A-7E4CEF63052D")]
    public partial class XlRibbon : WRibbonBase, IRibbonExtensibility, IDisposable, global::weldaVo.Work.Tools.IExcelRibbon
    {
        #region Public Methods

        /// <summary>
        /// Starts with an empty document task pane cache. Its keys are workbook full paths
        /// lowercased with ToLowerInvariant, and the dictionary uses the default case-sensitive
        /// string comparer, so every caller lowercases a path before using it as a key. The add-in
        /// singleton supplies the Excel Application and the CustomTaskPanes collection used
        /// throughout the class.
        /// </summary>
        public XlRibbon()
        {
            _createdTaskPanes = new Dictionary<string, CustomTaskPane>();

            _xlThisAddin = XlThisAddin.Instance;
        }

        /// <summary>
        /// Actions to take once the IDE is loaded.
        /// </summary>
        internal void OnStartup()
        {
            // Runs before any add-in object is created, so everything built after it sees the
            // initialized locale.
            ResourceInitializer.InitializeLocale();
            // GetCustomUI may already have created the add-in objects when Office asked for the
            // ribbon markup; this check keeps startup from creating them a second time. If
            // InitializeAddInObjects fails partway, _connectHost can stay null, and the block
            // below is then skipped entirely, including the offline sync step.
            if (null == _connectHost)
            {
                InitializeAddInObjects();
            }
            if (null != _connectHost)
            {
                _connectHost.OnStartup();

                //Update Sync offline situation
                Log.Info(string.Format("Application visible = {0}", _xlThisAddin.Application.Visible));
                // The base class's offline sync step runs only after the connection host has
                // started up.
                base.SyncOfflineOnStartup();
            }
            // The keyboard hook installed here is released in OnShutdown; the two calls are
            // paired.
            KeyboardHooking.SetHook();
            WGlobals.FeatureCheckpoint2.EmitOnComplete(EnumCheckpointEnabledFeature.PROD_CHECKPOINT_FEATURE_OPEN_EXCEL_ADDIN, null);
        }

        /// <summary>
        /// Answers with Excel's Visible flag, so an Excel instance running without a visible window
        /// answers false.
        /// </summary>
        protected override bool CanSyncOfflineOnStartup()
        {
            return _xlThisAddin.Application.Visible;
        }

        /// <summary>
        /// Actions to take on IDE unload.
        /// </summary>
        internal void OnShutdown()
        {
            Log.TraceEnter();

            // call base class's shutdown to remove all taskpane UI
            BaseShutdown();

            // Comes after BaseShutdown, so the connection host shuts down once the task panes are
            // gone.
            if (null != _connectHost)
            {
                _connectHost.OnShutdown();
            }
            // The legacy macro registration is removed from the registry, the hook set in
            // OnStartup is released, and the URL retriever is dropped; InitializeAddInObjects
            // creates a new retriever if the objects are initialized again.
            RemoveLegacyMacro();
            KeyboardHooking.ReleaseHook();
            _customTaskPaneURLRetriever = null;
            Log.TraceExit();
        }

        /// <summary>
        /// Shutdown and Startup are thin protected entry points that only delegate to OnShutdown
        /// and OnStartup.
        /// </summary>
        protected void Shutdown()
        {
            // this is called from ThisAddIn.cs
            OnShutdown();
        }

        protected void Startup()
        {
            // this is called from ThisAddIn.cs
            OnStartup();
        }
        #endregion

        #region IRibbonExtensibility abstract method implementations
        /// <summary>
        /// Looks for a custom ribbon file name in the addin's framework folder.
        /// </summary>
        /// <returns> Name of our customized xml file </returns>
        protected override string GetCustomizableRibbonFileName()
        {
            // this name must match what is returned from the GetDefaultRibbonResourceName()
            // string
            return "imExcelRibbon.15.xml";
        }

        /// <summary>
        /// Fully qualified URI string to find the default ribbon file in the assembly.
        /// </summary>
        /// <returns> string of the Ribbon default file location within the mixed resources
        /// stream </returns>
        protected override string GetDefaultRibbonResourceName()
        {
            // whatever this function returns, the default/customized ribbon file name returned
            // from the GetCustomizableRibbonFileName() function must match the resource name.
            return "Com.weldaVo.WorkOfficeAddIn.configs.imExcelRibbon.15.xml";
        }

        /// <summary>
        /// The executing assembly is this add-in's own assembly, which holds the embedded ribbon
        /// markup named by GetDefaultRibbonResourceName.
        /// </summary>
        protected override Assembly GetDefaultRibbonResourceAssembly()
        {
            // executing assembly
            return Assembly.GetExecutingAssembly();
        }

        #endregion

        #region TaskPane stuff

        /// <summary>
        /// Application-level panes are looked up by ribbon ID in the add-in's CustomTaskPanes
        /// collection. Document-level panes are looked up through the cache for the active workbook
        /// only, so a pane belonging to another open workbook is never returned here.
        /// </summary>
        public override CustomTaskPane GetCustomTaskPane(string ribbonID)
        {
            if (!IsDocumentCustomTaskPane(ribbonID))
            {
                return AppCustomTaskPane.GetPane(ribbonID, _xlThisAddin.CustomTaskPanes);
            }

            return GetActiveDocumentCustomTaskPane(ribbonID);
        }

        /// <summary>
        /// Returns the cached pane of the active workbook when its ribbon ID matches, otherwise
        /// null. Example: an active workbook C:\Data\Q1.xlsx gives the key c:\data\q1.xlsx; if the
        /// pane under that key was opened for a different button, IsMatchedTaskPane rejects it and
        /// null is returned. Null is also returned when Excel has no task panes, when there is no
        /// active document, or when any step throws, in which case the exception is logged as
        /// critical.
        /// </summary>
        private CustomTaskPane GetActiveDocumentCustomTaskPane(string ribbonID)
        {
            CustomTaskPane retPane = null;
            WorkIntegratedDocument officeDoc = null;

            Log.TraceEnter();
            try
            {
                CustomTaskPaneCollection taskpaneCollection = _xlThisAddin.CustomTaskPanes;
                // With an empty collection no pane can exist, so the active document is not even
                // fetched.
                if (taskpaneCollection != null && taskpaneCollection.Count > 0)
                {
                    officeDoc = _wsCmdMgr.OfficeApplication.ActiveDocument;
                    if (officeDoc != null)
                    {
                        string id = officeDoc.FullName.ToLowerInvariant();
                        if (_createdTaskPanes.ContainsKey(id))
                        {
                            CustomTaskPane pane = _createdTaskPanes[id];
                            if (pane != null)
                            {
                                // when the ribbonID matches the existing task pane, return it.
                                if (IsMatchedTaskPane(pane, ribbonID))
                                {
                                    Log.Debug("found matched task pane for " + ribbonID);
                                    retPane = pane;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex);
            }
            finally
            {
                // The document wrapper is disposed whether or not the lookup succeeded; errors
                // from that disposal are swallowed so they cannot replace the return value.
                try
                {
                    officeDoc?.Dispose();
                }
                catch
                {
                }
            }

            Log.TraceExit();
            return retPane;
        }

        #endregion
        #region IRibbonExtensibility Members 

        /// <summary>
        /// Office calls this to get the ribbon markup, which also makes it the earliest point where
        /// the add-in objects are created, before any callback needs the command manager. When the
        /// add-in is not supported for this Excel instance, the empty string is returned and no
        /// custom ribbon is loaded.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            if (Patcher.BaseOfficeAppPatcher.IsAddinSupported(_xlThisAddin.Application, 15))
            {
                InitializeAddInObjects();

                return GetResourceText(GetResourceFile()); // this should happen inside the
                // getCustomUI function call
            }

            return string.Empty;
        }
        #endregion
        #region IExcelRibbon methods

        /// <summary>
        /// Maps each ExcelRibbonButtons value to its ribbon control ID and asks the command manager
        /// whether that control is enabled. Any other value is logged as an error and reported as
        /// not clickable, and every button is reported as not clickable while the command manager
        /// does not exist.
        /// </summary>
        public bool CanClickButton(ExcelRibbonButtons button)
        {
            if (_wsCmdMgr == null)
            {
                return false;
            }

            bool bClickable = false;
            switch (button)
            {
                case ExcelRibbonButtons.Open:
                    bClickable = (_wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteOpen"));
                    break;
                case ExcelRibbonButtons.SaveAs:
                    bClickable = (_wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAs"));
                    break;
                case ExcelRibbonButtons.SaveAndSync:
                    bClickable = (_wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSavenSync"));
                    break;
                case ExcelRibbonButtons.SaveAsVersion:
                    bClickable = (_wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsVersion"));
                    break;
                case ExcelRibbonButtons.SaveAsPdfOrXps:
                    bClickable = (_wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsFixedFormatDoc"));
                    break;
                default:
                    Log.Error(string.Format("clicking ribbon button {0} is not supported", button));
                    break;
            }
            return bClickable;
        }

        /// <summary>
        /// Runs a button the same way a ribbon click does, but only after CanClickButton agrees; a
        /// disabled or unknown button returns false and nothing runs. The control IDs in this
        /// switch match those in CanClickButton, so every button that gets past the check has a
        /// case here.
        /// </summary>
        public bool ClickButton(ExcelRibbonButtons button)
        {
            Log.TraceEnter();
            if (!CanClickButton(button))
            {
                Log.TraceExit("false");
                return false;
            }

            switch (button)
            {
                case ExcelRibbonButtons.Open:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteOpen");
                    break;
                case ExcelRibbonButtons.SaveAs:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAs");
                    break;
                case ExcelRibbonButtons.SaveAndSync:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSavenSync");
                    break;
                case ExcelRibbonButtons.SaveAsVersion:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsVersion");
                    break;
                case ExcelRibbonButtons.SaveAsPdfOrXps:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsFixedFormatDoc");
                    break;
            }
            Log.TraceExit("true");
            return true;

        }
        #endregion

        #region Ribbon Callbacks

        /// <summary>
        /// Called when the ribbon is loaded to save the ribbon object and check if office is
        /// listening for events.
        /// </summary>
        /// <param name="ribbon"> </param>
        public void OnRibbonLoaded(IRibbonUI ribbon)
        {
            Log.TraceEnter();
            // The ribbon reference is kept only when the command manager exists. Without a manager
            // _ribbon stays null, and CmdMgr_OnUpdateCommandUI and ConnectHost_OnUpdateUI then do
            // nothing.
            if (null != _wsCmdMgr)
            {
                _ribbon = ribbon;
                _wsCmdMgr.OnRibbonLoaded(ribbon);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Loads an image by ID from this assembly's resources for the current UI culture. An icon
        /// is converted to a bitmap; any other object is cast to Bitmap and made transparent using
        /// its default transparent color. The image is converted to a picture for the ribbon and
        /// then disposed. A missing resource returns null; an exception, such as a resource that is
        /// neither Icon nor Bitmap failing the cast, is logged with the image ID and also returns
        /// null.
        /// </summary>
        public stdole.IPictureDisp getImages(string imageID)
        {
            stdole.IPictureDisp pic = null;
            try
            {
                var rm = Properties.Resources.ResourceManager;
                if (null != rm)
                {
                    var obj = rm.GetObject(imageID, System.Globalization.CultureInfo.CurrentUICulture);
                    if (null != obj)
                    {
                        Image image;
                        if (obj is System.Drawing.Icon)
                        {
                            var icon = (System.Drawing.Icon)obj;
                            image = icon.ToBitmap();
                        }
                        else
                        {
                            var bm = (Bitmap)obj;
                            bm.MakeTransparent();
                            image = bm;
                        }
                        pic = MyHost.Convert(image);
                        if (image != null)
                        {
                            image.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "imageID : " + imageID);
            }

            return pic;
        }

        /// <summary>
        /// Callback to display the image on the a ribbonControl.
        /// </summary>
        /// <param name="ribbonControl"> Control object from the ribbon </param>
        /// <returns> IPictureDisp object containing the image </returns>
        public stdole.IPictureDisp GetWControlImage(IRibbonControl ribbonControl)
        {
            // Returns null while there is no command manager. As in the other GetWControl
            // callbacks, the control ID passes through PreprocessRibbonID before the lookup. The
            // image is disposed after conversion, and a failure is logged with the raw control ID
            // and yields null.
            stdole.IPictureDisp retPictureDisp = null;
            Image image = null;

            if (null == _wsCmdMgr)
            {
                return null;
            }

            try
            {
                image = _wsCmdMgr.GetWControlImage(PreprocessRibbonID(ribbonControl));
                if (image != null)
                {
                    retPictureDisp = MyHost.Convert(image);
                }
                if (image != null)
                    image.Dispose();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("GetWControlImage: id: {0}", ribbonControl.Id));
            }

            return retPictureDisp;
        }

        /// <summary>
        /// Callback function to display the label on the ribbon.
        /// </summary>
        /// <param name="ribbonControl"> Control Object for which the label has to be returned
        /// </param>
        /// <returns> lbl </returns>
        public string GetWControlLabel(IRibbonControl ribbonControl)
        {
            // The label, content, helper text, screentip, supertip and description callbacks share
            // one pattern: an empty string while the command manager does not exist, otherwise the
            // manager's text for the preprocessed control ID. None of them catches exceptions
            // itself.
            if (null == _wsCmdMgr)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlLabel(PreprocessRibbonID(ribbonControl));
        }

        public string GetWControlContent(IRibbonControl ribbonControl)
        {
            if (null == _wsCmdMgr)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlContent(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Callback for button help text
        /// </summary>
        /// <param name="ribbonControl"> </param>
        /// <returns> </returns>
        public string GetWSHelperText(IRibbonControl ribbonControl)
        {
            // Returns exactly what GetWControlHelperText returns for the same control.
            return GetWControlHelperText(ribbonControl);
        }

        /// <summary>
        /// Callback for button help text
        /// </summary>
        /// <param name="ribbonControl"> </param>
        /// <returns> </returns>
        public string GetWControlHelperText(IRibbonControl ribbonControl)
        {
            if (null == _wsCmdMgr)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlHelperText(PreprocessRibbonID(ribbonControl));
        }

        public string GetWControlScreentip(IRibbonControl ribbonControl)
        {
            if (null == _wsCmdMgr)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlScreentip(PreprocessRibbonID(ribbonControl));
        }

        public string GetWControlSupertip(IRibbonControl ribbonControl)
        {
            if (null == _wsCmdMgr)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlSupertip(PreprocessRibbonID(ribbonControl));
        }

        public string GetWControlDescription(IRibbonControl ribbonControl)
        {
            if (null == _wsCmdMgr)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlDescription(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// callback for button enabled
        /// </summary>
        /// <param name="ribbonControl"> </param>
        /// <returns> </returns>
        public bool GetWControlEnabled(IRibbonControl ribbonControl)
        {
            // Enabled and visible both default to false without a command manager, so the
            // product's controls appear disabled and hidden until the manager exists.
            if (null == _wsCmdMgr)
            {
                return false;
            }
            return _wsCmdMgr.GetWControlEnabled(PreprocessRibbonID(ribbonControl));
        }

        public bool GetWControlVisible(IRibbonControl ribbonControl)
        {
            if (null == _wsCmdMgr)
            {
                return false;
            }
            return _wsCmdMgr.GetWControlVisible(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// This function is called when the backstage is hidden. Backstage is the new tabbed
        /// interface from 2010 and above. This is used to hide the client area that we have
        /// added to the user interface. We still have the taskpane control
        /// </summary>
        /// <param name="contextObject"> An object from ribbondX to get more details about the
        /// event calling the backstage hide. </param>
        public void OnBackStageHide(object contextObject)
        {
            Log.TraceEnter();
            try
            {
                if (null == _wsCmdMgr)
                {
                    Log.TraceExit("abort, reason: null cmdMgr");
                    return;
                }
                // After the flag is cleared, the task pane of the active workbook is refreshed. A
                // temporary integrated application and its active document wrapper are created for
                // this and disposed by the using statements; with no active document, null reaches
                // UpdateCustomTaskPane, which returns at once.
                _wsCmdMgr.BackStageVisible = false;

                using (WorkIntegratedApp app = WIntegratedAppFactory.CreateOfficeApplication(_xlThisAddin.Application))
                using (WorkIntegratedDocument officeDoc = app.ActiveDocument)
                    UpdateCustomTaskPane(officeDoc?.NativeObject as Workbook);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "OnBackStageHide");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// This function is called when the backstage is shown. Backstage is the new tabbed
        /// interface from 2010 and above. This is used to show the client area that we have
        /// added to the user interface.
        /// </summary>
        /// <param name="contextObject"> An object from ribbonX to get more details about the
        /// event calling the backstage hide. </param>
        public void OnBackStageShow(object contextObject)
        {
            Log.TraceEnter();
            try
            {
                if (null == _wsCmdMgr)
                {
                    Log.TraceExit("abort, reason: null cmdMgr");
                    return;
                }
                // Only the flag is set; unlike OnBackStageHide, no task pane is touched.
                // Exceptions are logged and not passed back to Office.
                _wsCmdMgr.BackStageVisible = true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "OnBackStageShow");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Wrapper for CommandsManager's functions
        /// </summary>
        /// <returns> CommandsManager object </returns>
        public WrapCommandsManager GetWrapCommandsManager()
        {
            // Creates the wrapper once and reuses it afterwards. GetCommandsManager runs first, so
            // the wrapper receives the manager whenever initialization can create it, and the
            // wrapper keeps a back reference to this ribbon through CalledRibbon.
            if (_wsWrpCmdMgr == null)
            {
                GetCommandsManager();
                _wsWrpCmdMgr = new WrapCommandsManager(_wsCmdMgr);
                _wsWrpCmdMgr.CalledRibbon = this;
            }
            return _wsWrpCmdMgr;
        }

        /// <summary>
        /// Returns the commands manager, creating the add-in objects when needed.
        /// </summary>
        /// <returns> CommandsManager object </returns>
        public CommandsManager GetCommandsManager()
        {
            // Initializes all the add-in objects, not only the manager. When initialization fails
            // the result is still null, so callers must handle null.
            if (_wsCmdMgr == null)
            {
                InitializeAddInObjects();
            }
            return _wsCmdMgr;
        }

        /// <summary>
        /// Callback for office actions like undo, redo, copy, paste etc., and for workspace
        /// specific actions we do custom operations and cancel out the default Excel action
        /// for that particular Ribbon Control Id.
        /// </summary>
        /// <param name="ribbonControl"> </param>
        /// <param name="CancelDefault"> </param>
        public void OnMSOfficeAction(IRibbonControl ribbonControl, ref bool CancelDefault)
        {
            if (null == _wsCmdMgr)
            {
                return;
            }

            IWEnumAttemptFileOperation attemptFileOp = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            Application xlApp = _xlThisAddin.Application;
            AddinInterfaces.IWAddinFiles newfiles = null;
            object files = null;
            // CancelDefault is passed by reference, so the command manager decides whether Excel's
            // built-in command still runs. The file operation and file outputs are not used here;
            // Excel's Visible flag tells the manager whether this instance is visible.
            _wsCmdMgr.OnMSOfficeAction(ribbonControl.Id, xlApp.Visible, ref attemptFileOp, out newfiles, out files, ref CancelDefault);
        }

        /// <summary>
        /// Callback for workspace specific Ribbon Controls for which we will do the processing.
        /// </summary>
        /// <param name="ribbonControl"> </param>
        public void OnWorkSiteAction(IRibbonControl ribbonControl)
        {
            if (null == _wsCmdMgr)
            {
                return;
            }

            try
            {
                // Office passes the raw control; its ID is preprocessed and then run through the
                // shared dispatch. Any exception is logged with the raw ID and is not passed back
                // into Office.
                var id = PreprocessRibbonID(ribbonControl);
                OnWorkSiteActionMiddle(id);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
        }

        /// <summary>
        /// Callback for workspace specific Ribbon Controls for which we will do the processing.
        /// </summary>
        /// <param name="ribbonControl"> </param>
        public override void OnWorkSiteActionMiddle(string ribbonControlId)
        {
            // Shared by ribbon clicks, ClickButton and the manager's OnCommandFired event. The
            // base class runs first. The handlers below are then tried in a fixed order and the
            // first that returns true ends the dispatch: a document task pane, an application task
            // pane, a workbook upgrade, and, only if none of them claims the ID, the manager's
            // generic OnCommandAction.
            base.OnWorkSiteActionMiddle(ribbonControlId);
            if (null == _wsCmdMgr)
            {
                return;
            }

            if (AddDocumentCustomTaskPane(ribbonControlId))
                return;

            if (AddAppCustomTaskPane(ribbonControlId))
                return;

            if (UpgradeDocument(ribbonControlId))
                return;

            IWEnumAttemptFileOperation attemptFileOp = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            Application xlApp = _xlThisAddin.Application;
            AddinInterfaces.IWAddinFiles newfiles = null;
            object files = null;
            _wsCmdMgr.OnCommandAction(ribbonControlId, xlApp.Visible, ref attemptFileOp, out newfiles, out files);
        }

        /// <summary>
        /// Shows the application-level pane for ribbonID, creating it if needed, and returns true
        /// when the ID belongs to such a pane. The attribute lets the catch block also receive
        /// corrupted-state exceptions on .NET Framework. A false return means GetOrCreatePane had
        /// no pane for the ID, so the dispatch moves on to the next handler.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private bool AddAppCustomTaskPane(string ribbonID, bool closeEmptyPane = false)
        {
            Log.TraceEnter();
            if (_wsCmdMgr == null)
            {
                return false;
            }

            // While a pane for this ID is being added, a second request returns true at once, so
            // the click counts as handled without building a second pane. The flag is set inside
            // the try and cleared in finally, so it is reset even when adding fails.
            if (IsAddSyncOfflinePaneInProress(ribbonID))
            {
                Log.TraceExit();
                return true;
            }
            bool handled = false;
            // EnterOfficeEventHandling reports a count. LeaveOfficeEventHandling is called in
            // finally only when that count was positive, which keeps enters and leaves balanced.
            bool bEnterEventHandling = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
            try
            {
                SetAddSyncOfflinePaneInProress(ribbonID, true);
                CustomTaskPaneCollection taskPanes = _xlThisAddin.CustomTaskPanes;
                CustomTaskPane aPane = AppCustomTaskPane.GetOrCreatePane(ribbonID, taskPanes);
                if (aPane != null && aPane.Visible)
                {
                    // The window value of the task pane create on before we lose the taskpane
                    // so, we need to check if tp window is not the excel application window and
                    // we re-create the taskpane
                    bool needReCreate = false;
                    try
                    {
                        // Only an already visible pane is checked. A window that is not an Excel
                        // Window, has a different handle from the application, or throws when read
                        // marks the pane for recreation: it is removed from the cache and the
                        // collection, then fetched again by ID.
                        var wind = aPane.Window as Window;
                        var xlApp = _xlThisAddin.Application;
                        if (wind == null || wind.Hwnd != xlApp.Hwnd)
                        {
                            needReCreate = true;
                        }
                    }
                    catch
                    {
                        needReCreate = true;
                    }

                    if (needReCreate)
                    {
                        RemoveDocumentCustomTaskPane(aPane);
                        aPane = AppCustomTaskPane.GetOrCreatePane(ribbonID, taskPanes);
                    }
                }
                if (aPane != null)
                {
                    // A visible pane is left as it is and still counts as handled. A hidden one is
                    // filled by the command manager, which reports its state through the ref
                    // argument starting at -1. Example: AddUpdatesInfoCustomTaskPane passes
                    // closeEmptyPane true, so a state of 0 removes the pane; any other state, or
                    // closeEmptyPane false, makes it visible.
                    if (!aPane.Visible)
                    {
                        int state = -1;

                        _wsCmdMgr.OnAddCustomTaskPane(ribbonID, aPane.Control, ref state);

                        if (closeEmptyPane && state == 0)
                        {
                            // requested by OnAddCustomTaskPane function. If this pane is just
                            // created for the button and it's empty after initialized, the
                            // pane will be closed
                            Log.Debug("close empty application task pane, id: " + ribbonID);
                            taskPanes.Remove(aPane);
                        }
                        else
                        {
                            aPane.Visible = true;
                        }
                    }
                    handled = true;
                }
            }
            catch (Exception ex)
            {
                // An exception thrown before handled is set makes this method return false, so
                // after the error box is closed the dispatch continues to the next handler.
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "Error on adding task pane");
                string strMessage = string.Format(UtilityRes.ERROR_ADD_TASKPANE, "");
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(strMessage, ex);
            }
            finally
            {
                if (bEnterEventHandling)
                    _wsCmdMgr.LeaveOfficeEventHandling();

                SetAddSyncOfflinePaneInProress(ribbonID, false);
            }
            Log.TraceExit();
            return handled;
        }

        /// <summary>
        /// Pre-creates a hidden web task pane for a workbook, keyed by its lowercased full path,
        /// unless one is already cached, so later lookups for that workbook find it. The pane is
        /// built with the weldaVo.EditProfile2 ribbon ID, no server and a fixed address, and it
        /// stays hidden until another path shows it. Errors are logged and ignored.
        /// </summary>
        internal void CreateDocWebCustomTaskPaneFromOpen(Workbook wb)
        {
            try
            {
                string id = wb.FullName.ToLowerInvariant();
                if (!_createdTaskPanes.ContainsKey(id))
                {
                    CustomTaskPane customTaskPane = CreateDocWebCustomTaskPane(_xlThisAddin.CustomTaskPanes, "https://weldavo.example", null,
                         "weldaVo.EditProfile2");
                    customTaskPane.Visible = false;
                    _createdTaskPanes.Add(id, customTaskPane);
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Critical, ex, string.Empty);
            }
        }
        /// <summary>
        /// Handles only the upgrade and conversion IDs and returns true for both even when nothing
        /// was upgraded, so those IDs never reach OnCommandAction. Every other ID returns false and
        /// the dispatch continues.
        /// </summary>
        private bool UpgradeDocument(string ribbonID)
        {
            if (null == _wsCmdMgr)
            {
                return false;
            }

            if (ribbonID != "weldaVo.WorkSiteUpgradeDocument" && ribbonID != "weldaVo.FileConversion")
            {
                return false;
            }

            bool bEnterEventHandling = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
            CommandBars commandBars = null;
            try
            {
                // Excel Addins cannot upgrade a document, they have to run the native upgrade
                // command on the application. command bar object

                using (WorkIntegratedApp app = WIntegratedAppFactory.CreateOfficeApplication(_xlThisAddin.Application))
                using (WorkIntegratedDocument officeDoc = app.ActiveDocument)
                {
                    WorkExcelDocument officeFile = (officeDoc as WorkExcelDocument);
                    if (officeFile != null)
                    {
                        // Formats below xlWorkbookDefault (51) count as old. xlExcel8 (56), the
                        // Excel 97-2003 format, is above 51 and needs its own test. Example: a
                        // workbook saved as xlExcel8 runs the built-in UpgradeWorkbook command,
                        // while one in the default format (51) is left untouched.
                        if (officeFile.FileFormat == (int)XlFileFormat.xlExcel8 || officeFile.FileFormat < (int)XlFileFormat.xlWorkbookDefault)
                        {
                            commandBars = _xlThisAddin.Application.CommandBars;
                            commandBars.ExecuteMso("UpgradeWorkbook");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "Error on upgrading document");
                string strMessage = string.Format(UtilityRes.ERROR_UPGRADE_DOCUMENT, "");
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(strMessage, ex);
            }
            finally
            {
                // CommandBars is released even when ExecuteMso throws; it is still null when no
                // upgrade ran.
                ComUtil.ComRelease(commandBars);

                if (bEnterEventHandling)
                    _wsCmdMgr.LeaveOfficeEventHandling();
            }
            return true;
        }

        protected override void GetOfflineScanExcludedFiles(List<string> excludedFiles)
        {
            // Adds the full name of every open workbook that has a path, that is, one that has
            // been saved. Nothing is added while Excel is hidden. Example: a never-saved Book1 has
            // an empty Path and is left out, while C:\Data\Q1.xlsx is added. The Workbooks
            // collection is released on every path, including when Excel is hidden.
            Application app = _xlThisAddin.Application;
            Workbooks wbs = app.Workbooks;
            if (app.Visible && wbs.Count > 0)
            {
                foreach (object wbInterface in wbs)
                {
                    Workbook wb = wbInterface as Workbook;
                    if (wb != null && !string.IsNullOrEmpty(wb.Path))
                    {
                        excludedFiles.Add(wb.FullName);
                    }
                }
            }
            ComUtil.ComRelease(wbs);
        }

        private void UpdateAppCustomTaskPane(IWWeldaVoServer server)
        {
            try
            {
                // Runs the pane update only when the server is reachable. The command manager
                // refreshes the sync offline pane and may set closePane, in which case the pane is
                // removed from the collection. The elapsed time in milliseconds is logged on exit
                // either way, and exceptions are logged, not rethrown.
                Log.TraceEnter();
                DateTime tStart = DateTime.Now;
                if (_wsCmdMgr.IsServerReachable(server, true, true))
                {
                    CustomTaskPaneCollection taskpanes = _xlThisAddin.CustomTaskPanes;

                    CustomTaskPane syncOffline = AppCustomTaskPane.GetPane("weldaVo.SyncOffline", taskpanes);

                    if (syncOffline != null)
                    {
                        Log.Debug("update task pane, close if empty");
                        bool closePane = false;
                        _wsCmdMgr.OnUpdateCustomTaskPane("weldaVo.SyncOffline", syncOffline.Control, ref closePane);

                        if (closePane)
                        {
                            Log.Debug("close offline task pane");
                            taskpanes.Remove(syncOffline);
                        }
                    }
                }
                Log.TraceExit(String.Format("UpdateAppCustomTaskPane : time : {0} ms.", (DateTime.Now - tStart).TotalMilliseconds));
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "UpdateAppCustomTaskPane");
            }
        }

        #endregion Ribbon Callbacks

        #region Controls Callbacks
        /// <summary>
        /// The GetWBSControl callbacks pass the control object itself, not a preprocessed ID, to
        /// the command manager. Each returns false or an empty string when the call throws,
        /// including when the command manager does not exist yet, and logs the exception with the
        /// control ID.
        /// </summary>
        public bool GetWBSControlEnabled(IRibbonControl ribbonControl)
        {
            bool bEnable = false;
            try
            {
                bEnable = _wsCmdMgr.GetWBSControlEnabled(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return bEnable;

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
            string bValue = string.Empty;
            try
            {
                bValue = _wsCmdMgr.GetWBSControlSupertip(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return bValue;
        }


        public string GetWBSControlScreentip(IRibbonControl ribbonControl)
        {
            string bValue = string.Empty;
            try
            {
                bValue = _wsCmdMgr.GetWBSControlScreentip(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return bValue;
        }

        public string GetWBSControlLabel(IRibbonControl ribbonControl)
        {
            string bValue = string.Empty;
            try
            {
                bValue = _wsCmdMgr.GetWBSControlLabel(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return bValue;
        }
        /// <summary>
        /// A null image returns null. A control Tag equal to fixdpi in any letter case passes true
        /// to the converter; example: Tag FixDPI passes true, Tag large passes false. The image is
        /// disposed once converted.
        /// </summary>
        public stdole.IPictureDisp GetWBSControlImage(IRibbonControl ribbonControl)
        {
            Image img = null;
            try
            {
                img = _wsCmdMgr.GetWBSControlImage(ribbonControl);
                if (img == null) return null;
                stdole.IPictureDisp picDisp = MyHost.Convert(img, string.Compare(ribbonControl.Tag, "fixdpi", StringComparison.OrdinalIgnoreCase) == 0);
                img.Dispose();
                return picDisp;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            return null;
        }
        public string GetWBSControlHelperText(IRibbonControl ribbonControl)
        {
            string bValue = string.Empty;
            try
            {
                bValue = _wsCmdMgr.GetWBSControlHelperText(ribbonControl);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
            // Every helper text lookup is logged at debug level with the ID and the returned text,
            // including the empty result after an error.
            Log.Debug(string.Format("id : {0}, return : {1}", ribbonControl.Id, bValue));
            return bValue;
        }
        public void OnWBSControlAction(IRibbonControl ribbonControl)
        {
            try
            {
                IWEnumAttemptFileOperation attemptFileOp = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
                Application xlApp = _xlThisAddin.Application;
                AddinInterfaces.IWAddinFiles newfiles = null;
                object files = null;
                // Runs a backstage control action; like the ribbon command callbacks, it tells the
                // manager whether Excel is visible and ignores the file outputs.
                _wsCmdMgr.OnWBSControlAction(ribbonControl.Id, xlApp.Visible, ref attemptFileOp, out newfiles, out files);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
        }
        public void OnWBSControlPressed(IRibbonControl ribbonControl, bool pressed)
        {
            try
            {
                // Forwards the new toggle state; errors are logged with the control ID.
                _wsCmdMgr.OnWBSControlPressed(ribbonControl, pressed);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("id : {0}", ribbonControl.Id));
            }
        }
        #endregion Controls Callbacks

        #region Utility Functions

        /// <summary>
        /// Initializes task pane, event handlers on ribbon startup
        /// </summary>
        private void InitializeAddInObjects()
        {
            // Can be called repeatedly: each object is created only while its field is null, which
            // is why GetCustomUI, OnStartup and GetCommandsManager can all call it.
            Log.TraceEnter();
            DateTime t1 = DateTime.Now;
            try
            {
                // add addin event handlers
                if (null == _wsCmdMgr)
                {
                    // The command manager must exist before ConnectExcel, which receives it in its
                    // constructor. The manager is initialized with the Excel application, its
                    // name, version, command extensibility object and EXCEL_ID, and then its three
                    // events are wired to handlers in this class.
                    Application xlApp = _xlThisAddin.Application;
                    _wsCmdMgr = new CommandsManager();
                    _wsCmdMgr.Initialize(xlApp, xlApp.Name, xlApp.Version,
                                         _xlThisAddin.CommandExtensibility, EXCEL_ID);

                    _wsCmdMgr.OnUpdateCommandUI += new OnUpdateCommandUIHandler(CmdMgr_OnUpdateCommandUI);
                    _wsCmdMgr.OnFileUpdated += new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                    // OnCommandFired sends manager-initiated commands back into
                    // OnWorkSiteActionMiddle.
                    _wsCmdMgr.OnCommandFired += new OnCommandFiredHandler(CmdMgr_OnCommandFired);
                }

                if (_connectHost == null)
                {
                    // The connection host raises workbook open, close, update and UI events.
                    // CmdMgr_OnFileUpdated handles file updates from both the host and the command
                    // manager.
                    _connectHost = new ConnectExcel(_xlThisAddin, _wsCmdMgr);
                    _connectHost.OnOfficeFileOpened += new OnOfficeFileOpenHandler(ConnectHost_OnOfficeFileOpened);
                    _connectHost.OnOfficeFileClose += new OnOfficeFileCloseHandler(ConnectHost_OnOfficeFileClose);
                    _connectHost.OnOfficeFileUpdated += new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                    _connectHost.OnUpdateUI += new OnUpdateUIHandler(ConnectHost_OnUpdateUI);
                }
                if (_customTaskPaneURLRetriever == null)
                {
                    _customTaskPaneURLRetriever = new CustomTaskPaneURLRetriever();
                }
                if (_wsUpdatesInfoMgr == null)
                {
                    // The updates-info manager is created with this ribbon as its argument.
                    _wsUpdatesInfoMgr = WUpdatesInfoMgr.CreateInstance(this);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends initialization at the failing step and is only written to the
                // console, so the fields after that step stay null until a later call retries.
                Console.WriteLine(ex.Message);
            }
            Log.TraceExit(String.Format("Automation: InitializeAddInObjects, time : {0} ms", (DateTime.Now - t1).TotalMilliseconds));
        }

        private void CmdMgr_OnUpdateCommandUI(object sender, System.EventArgs e)
        {
            // Ignored until the ribbon is loaded. When Check4UpdateWBSView(false) returns true,
            // the whole ribbon is invalidated, but only while GetDocumentCount reports at least
            // one document; otherwise only the product's own controls are invalidated through the
            // command manager.
            if (null != _ribbon)
            {
                if (_wsCmdMgr.Check4UpdateWBSView(false))
                {
                    if (Patcher.BaseOfficeAppPatcher.GetDocumentCount(_xlThisAddin.Application, true, false) > 0)
                        _ribbon.Invalidate();
                }
                else
                {
                    _wsCmdMgr.InvalidateweldaVoRibbonControls();
                }
            }
        }

        private void CmdMgr_OnFileUpdated(object sender, OfficeDocumentCallbackEventArgs e)
        {
            bool isFileUpdated = false;
            // A Workbook in the event refreshes its own pane. Any other file object falls back to
            // the active workbook, found through a temporary integrated application wrapper;
            // errors on that path are swallowed.
            if (e.OfficeFile is Workbook)
            {
                isFileUpdated = true;
                Workbook wb = e.OfficeFile as Workbook;
                UpdateCustomTaskPane(wb);
            }

            if (isFileUpdated == false)
            {
                object document = null;
                try
                {
                    using (WorkIntegratedApp app = WIntegratedAppFactory.CreateOfficeApplication(_xlThisAddin.Application))
                    using (WorkIntegratedDocument officeDoc = app.ActiveDocument)
                        UpdateCustomTaskPane(officeDoc?.NativeObject as Workbook);
                }
                catch
                {
                }
                finally
                {
                    ComUtil.ComRelease(document);
                }
            }
        }
        /// <summary>
        /// Moves a cached pane to a workbook's new path after a save under another name, so later
        /// lookups by the new path find it. Nothing happens when either name is empty, when the
        /// names differ only in case, when Excel has no task panes, or when no pane is cached under
        /// the old path. Example: old C:\Data\Draft.xlsx and new C:\Data\Final.xlsx move the entry
        /// from c:\data\draft.xlsx to c:\data\final.xlsx. Exceptions are swallowed.
        /// </summary>
        internal void ReplaceTaskPaneWithNewFileName(string strOldSaveAsFilename, string fileFullName)
        {
            Log.TraceEnter();
            if (string.IsNullOrEmpty(strOldSaveAsFilename) || string.IsNullOrEmpty(fileFullName))
            {
                return;
            }
            if (strOldSaveAsFilename.Equals(fileFullName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            CustomTaskPane _myTaskPane = null;
            try
            {
                CustomTaskPaneCollection taskpaneCollection = _xlThisAddin.CustomTaskPanes;
                if (taskpaneCollection == null || taskpaneCollection.Count == 0)
                {
                    Log.TraceExit();
                    return;
                }

                string id = strOldSaveAsFilename.ToLowerInvariant();
                if (_createdTaskPanes.ContainsKey(id))
                {
                    _myTaskPane = _createdTaskPanes[id];
                    _createdTaskPanes.Remove(id);
                    id = fileFullName.ToLowerInvariant();
                    // Indexer assignment replaces any entry already under the new key instead of
                    // throwing as Add would.
                    _createdTaskPanes[id] = _myTaskPane;
                }
            }
            catch (Exception)
            {
            }
            Log.TraceExit();
        }

        private void CmdMgr_OnCommandFired(object sender, CommandIDArgs e)
        {
            // Commands fired by the manager go through the same dispatch as ribbon clicks; empty
            // IDs are ignored.
            if (!string.IsNullOrEmpty(e.CommandID))
            {
                OnWorkSiteActionMiddle(e.CommandID);
            }
        }

        /// <summary>
        /// This function will instantiates the docWebCustomtaskPane for this host applications.
        /// The approach is to locate the object that represents the document and then
        /// create a thin web browser and call the task pane.
        /// </summary>
        /// <param name="ribbonID"> </param>
        private bool AddDocumentCustomTaskPane(String ribbonID)
        {
            //exit if custom pane does not exist
            if (CustomTaskPaneURLRetriever.IsPaneAvailableForButton(ribbonID))
                return AddDocWebCustomTaskPane(ribbonID);

            // Web panes take priority: an ID with a URL mapping always goes to
            // AddDocWebCustomTaskPane, and only other IDs are checked for a user pane. Both add
            // methods return true on every path, so any ID either one accepts ends the dispatch.
            return DocUserCustomTaskPane.IsPaneAvailableForButton(ribbonID) && AddDocUserCustomTaskPane(ribbonID);
        }

        /// <summary>
        /// Shows the web pane for the active workbook. It returns true on every path, including
        /// errors and the no-workbook message, so the dispatch always stops here for a web-pane ID.
        /// </summary>
        private bool AddDocWebCustomTaskPane(String ribbonID)
        {
            WorkIntegratedDocument officeDoc = null;
            //turn off event handling to avoid flipping "mode", seems to be necessary for
            //draft file format changing.
            bool bEnterEventHandling = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
            Application app = _xlThisAddin.Application;
            string id = string.Empty;

            try
            {
                // With no open files the user is told there is no active workbook, and no pane is
                // created.
                if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
                {
                    using (new EnableThemingInScope(true))
                    {
                        iwMessageBox.Show(string.Format(UtilityRes.IDS_NO_ACTIVE_DOCUMENT, UtilityRes.IDS_WORKBOOK), UtilityRes._WELDAVO_NORMAL,
                                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return true;
                    }
                }
                officeDoc = _wsCmdMgr.OfficeApplication.ActiveDocument;


                if (officeDoc == null)
                {
                    Log.Debug("abort, reason: null office active document object");
                    return true;
                }
                // The lowercased full name is the cache key, as everywhere else in this class.
                id = officeDoc.FullName.ToLowerInvariant();

                Log.Debug("Taskpane id : " + id);

                //then get url of document and its server object url
                IWObject wDoc = OfficeFileInspector.GetDocumentOnlineObject(app, officeDoc.NativeObject, officeDoc.FullName, _wsCmdMgr);

                // The document's online object supplies the server and ID needed for the URL. For
                // a workbook without an online ID, GetDocUrl leaves docURL and baseUrl empty and
                // docServer null, and SetDocWebCustomTaskPaneVisible then does not load a page.
                GetDocUrl(ribbonID, wDoc, out string docURL, out IWWeldaVoServer docServer, out string baseUrl);

                //cache the custom pane
                CustomTaskPane myTaskPane = (_createdTaskPanes.ContainsKey(id)) ? _createdTaskPanes[id] : null;
                // a cached pane that belongs to another window is dropped and re-created
                if ((myTaskPane != null) && (myTaskPane.Window.Hwnd != _xlThisAddin.Application.ActiveWindow.Hwnd))
                {
                    // Removal clears both the cache entry and the collection entry, so the Add
                    // below does not meet a duplicate key.
                    RemoveDocumentCustomTaskPane(myTaskPane);
                    myTaskPane = null;
                }

                //finally, adding docweb control as custom taskpane and show dms web page, or if we already have a pane, just show it.
                if (myTaskPane == null)
                {
                    // A new pane is created and cached; an existing one is shown again and its web
                    // control takes the new ribbon ID, so a single pane per workbook serves every
                    // web-pane button.
                    myTaskPane = CreateDocWebCustomTaskPane(_xlThisAddin.CustomTaskPanes, docURL, docServer, ribbonID);
                    _createdTaskPanes.Add(id, myTaskPane);
                }
                else
                {
                    myTaskPane.Visible = true;
                    if (myTaskPane.Control is DocWebControl webctrl)
                        webctrl.RibbonID = ribbonID;
                }
                // The URL is loaded only when the server checks in SetDocWebCustomTaskPaneVisible
                // pass; otherwise the pane keeps whatever it showed before.
                SetDocWebCustomTaskPaneVisible(officeDoc, docURL, docServer, baseUrl, myTaskPane);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "Error on adding task pane: id: " + id + ", file : " + officeDoc?.FullName);
                string strMessage = string.Format(UtilityRes.ERROR_ADD_TASKPANE, officeDoc?.FullName);
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(strMessage, ex);
            }
            finally
            {
                // Dispose all resources
                try
                {
                    officeDoc?.Dispose();
                }
                catch
                {
                }
                // Enter and leave stay balanced because the leave runs in finally on every exit,
                // including the early returns inside the try.
                if (bEnterEventHandling)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike the web pane, a user pane is never reused: any pane cached for the workbook is
        /// removed first and a new one is built. Returns true on every path.
        /// </summary>
        private bool AddDocUserCustomTaskPane(string ribbonID)
        {
            WorkIntegratedDocument officeDoc = null;
            //turn off event handling to avoid flipping "mode", seems to be necessary for draft file format changing.
            bool bEnterEventHandling = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
            string id = string.Empty;

            try
            {
                // Same no-workbook message and early true result as the web pane.
                if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
                {
                    using (new EnableThemingInScope(true))
                        iwMessageBox.Show(string.Format(UtilityRes.IDS_NO_ACTIVE_DOCUMENT, UtilityRes.IDS_WORKBOOK), UtilityRes._WELDAVO_NORMAL,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return true;
                }

                officeDoc = _wsCmdMgr.OfficeApplication.ActiveDocument;
                if (officeDoc == null)
                {
                    Log.Debug("abort, reason: null office active document object");
                    return true;
                }
                id = officeDoc.FullName.ToLowerInvariant();

                Log.Debug("Taskpane id : " + id);

                // close and remove taskpane that belong for the document.
                CleanupExistingTaskPane(id);

                // a new taskpane is created and follow with the document tasks show on it
                CustomTaskPane myTaskPane = CreateDocUserTaskPane(_xlThisAddin.CustomTaskPanes, ribbonID, officeDoc, null);
                // A null pane from CreateDocUserTaskPane ends the call without caching anything.
                if (myTaskPane == null)
                    return true;

                // Closing task pane handle
                myTaskPane.VisibleChanged += delegate (object sender, EventArgs e)
                    {
                        // Hiding the pane removes it from the cache and the collection, so the
                        // next click builds a fresh one. The handler is attached before the pane
                        // is made visible; setting Visible to true raises the event with the pane
                        // visible, which removes nothing.
                        if (sender is CustomTaskPane pane && !pane.Visible)
                            RemoveDocumentCustomTaskPane(pane);
                    };

                // Add throws on a duplicate key; CleanupExistingTaskPane has already removed any
                // entry cached for this workbook.
                _createdTaskPanes.Add(id, myTaskPane);
                SetDocUserTaskPaneVisible(ribbonID, officeDoc, myTaskPane);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, $"Error on adding task pane: id: {id}, file : {officeDoc?.FullName}");
                string strMessage = string.Format(UtilityRes.ERROR_ADD_TASKPANE, officeDoc?.FullName);
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(strMessage, ex);
            }
            finally
            {
                // Dispose all resources
                try
                {
                    officeDoc?.Dispose();
                }
                catch
                {
                }
                if (bEnterEventHandling)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
            return true;
        }
        
        public override bool AddUpdatesInfoCustomTaskPane()
        {
            // Opens the updates-info pane at application level and removes it again if the command
            // manager leaves it empty, reporting state 0.
            return AddAppCustomTaskPane("weldaVo.AddinUpdatesInfo", true);
        }

        private void SetDocUserTaskPaneVisible(string ribbonID, WorkIntegratedDocument officeDoc, CustomTaskPane docTaskPane)
        {
            // set task pane visible
            docTaskPane.Visible = true;
            // The pane is made visible before the command manager fills it for the document's full
            // name.
            _wsCmdMgr.OnAddOrUpdateCustomTaskPane(ribbonID, docTaskPane.Control, officeDoc.FullName);
        }

        private void CleanupExistingTaskPane(string taskPaneID)
        {
            // Removes only a pane cached under exactly this key; an empty key or an uncached
            // workbook leaves everything untouched.
            if (string.IsNullOrEmpty(taskPaneID))
                return;

            if (_createdTaskPanes.ContainsKey(taskPaneID))
                RemoveDocumentCustomTaskPane(_createdTaskPanes[taskPaneID]);
        }

        /// <summary>
        /// Finds the cache key by reference, since the caller holds only the pane, removes that
        /// entry, and then removes the pane from Excel's collection. If the same pane were cached
        /// under two keys, only the last one found would be removed. A pane that is not cached is
        /// still removed from the collection, and a null pane does nothing. Errors are logged.
        /// </summary>
        private void RemoveDocumentCustomTaskPane(CustomTaskPane pane)
        {
            try
            {
                if (pane != null)
                {
                    string strKey = string.Empty;
                    foreach (KeyValuePair<string, CustomTaskPane> entry in _createdTaskPanes)
                    {
                        if (ReferenceEquals(entry.Value, pane))
                            strKey = entry.Key;
                    }
                    if (!string.IsNullOrEmpty(strKey))
                    {
                        Log.Debug("remove task pane from cache, id: " + strKey);
                        _createdTaskPanes.Remove(strKey);
                    }

                    _xlThisAddin.CustomTaskPanes.Remove(pane);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex);
            }
        }

        /// <summary>
        /// Loads the document URL and shows the pane only when the pane hosts a DocWebControl and
        /// the server exists, is reachable and is not in offline mode. In every other case the
        /// pane's visibility is left unchanged. Keyboard focus patching is turned on whenever the
        /// URL is loaded.
        /// </summary>
        private void SetDocWebCustomTaskPaneVisible(WorkIntegratedDocument officeDoc, string docURL, IWWeldaVoServer server, string baseUrl, CustomTaskPane docTaskPane)
        {
            //only update url of existing document task pane
            if (docTaskPane == null || officeDoc == null || string.IsNullOrEmpty(officeDoc.FullName))
            {
                return;
            }
            DocWebControl docWebCtrl = docTaskPane.Control as DocWebControl;
            if ((docWebCtrl != null) && (server != null) && _wsCmdMgr.IsServerReachable(server, true, true) && (server.IsConnected != IWEnumConnectionMode.iwOffline))
            {
                docWebCtrl.InitDocumentUrl(baseUrl, docURL, server.Token, officeDoc.FullName);
                docWebCtrl.PatchKeyboardFocus = true;
                docTaskPane.Visible = true;
            }
        }

        /// <summary>
        /// A workbook has been activated, we need to find the taskpane (if any) that is
        /// associated with it and then make it visible
        /// </summary>
        /// <param name="Wb"> </param>
        private void UpdateCustomTaskPane(Microsoft.Office.Interop.Excel._Workbook Wb)
        {
            // Returns at once for a null workbook or before initialization; the event-handling
            // count is entered only after this check, so the early return needs no leave.
            if (Wb == null || _wsCmdMgr == null)
            {
                return;
            }

            bool bEnterEventHandling = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
            Log.TraceEnter();

            CustomTaskPane curTaskPane = null;
            try
            {
                CustomTaskPaneCollection taskpaneCollection = _xlThisAddin.CustomTaskPanes;
                if (taskpaneCollection == null || taskpaneCollection.Count == 0)
                {
                    Log.TraceExit();
                    return;
                }
                Application app = Wb.Application;
                string id = Wb.FullName.ToLowerInvariant();
                // The pane is found first by the workbook's key and, failing that, as the first
                // visible pane in the collection whose window handle equals the application's.
                // Errors while reading a pane's window are ignored, so one unreadable pane does
                // not stop the search.
                if (_createdTaskPanes.ContainsKey(id))
                {
                    curTaskPane = _createdTaskPanes[id];
                }
                // If could not find it by the workbook, check if the window is visible in
                // _createdTaskPanes
                if (curTaskPane == null)
                {
                    foreach (CustomTaskPane tp in taskpaneCollection)
                    {
                        bool shownInAppWindow = false;
                        try
                        {
                            if (tp.Visible && tp.Window is Window w && w?.Hwnd == app.Hwnd)
                            {
                                shownInAppWindow = true;
                            }
                        }
                        catch
                        {
                        }

                        if (shownInAppWindow)
                        {
                            curTaskPane = tp;
                            break;
                        }
                    }
                }

                if (curTaskPane != null)
                {
                    // The current visibility is kept and written back unchanged: a hidden pane is
                    // not shown by this update, and the URL is reloaded only for a pane that is
                    // already visible.
                    bool visible = curTaskPane.Visible;

                    if (curTaskPane.Control is DocWebControl ctl)
                    {
                        // if the new workbook is real (not draft or temp file)
                        IWObject wDoc = OfficeFileInspector.GetDocumentOnlineObject(app, Wb, Wb.FullName, _wsCmdMgr);

                        // A non-empty online ID means the workbook is stored on a server. When
                        // that server has a REST host URL, the placeholder of the format string
                        // from GetPaneURLofExistingUrl receives the online ID; otherwise the
                        // control's existing RoutePath is used as it is. Nothing changes when
                        // ContextItems is null, the server is missing, or it is unreachable.
                        if (!string.IsNullOrEmpty(wDoc?.ID))
                        {
                            string docURL = ctl.RoutePath;
                            if (_wsCmdMgr.ContextItems != null)
                            {
                                IWWeldaVoServer server = WServerMgr.Instance.GetServer(wDoc);
                                // find the url from the doc url
                                if (server != null && !string.IsNullOrEmpty(server.RestHostUrl))
                                    docURL = string.Format(CustomTaskPaneURLRetriever.GetPaneURLofExistingUrl(docURL), wDoc.ID);

                                if (server != null && _wsCmdMgr.IsServerReachable(server, true, true))
                                {
                                    if (visible)
                                    {
                                        ctl.InitDocumentUrl(server.RestHostUrl, docURL, server.Token, Wb.FullName);
                                    }
                                    curTaskPane.Visible = visible;
                                }
                            }
                        }
                        else
                        {
                            // A workbook with no online ID keeps its pane only when its folder
                            // lies under the document root. Example: root C:\Work and workbook
                            // D:\Temp\Book.xlsx give d:\temp, which does not contain c:\work, so
                            // the pane is removed from the collection and the cache.
                            string strPath = SysWorkFolder.DocumentRoot;
                            if (!Path.GetDirectoryName(Wb.FullName).ToLowerInvariant().Contains(strPath.ToLowerInvariant()))
                            {
                                //close task pane if the location is not under weldaVo
                                taskpaneCollection.Remove(curTaskPane);
                                // The cache key is removed too, so a later activation of this
                                // workbook finds no pane under its key.
                                _createdTaskPanes.Remove(id);
                            }
                        }
                    }
                    else if (curTaskPane.Control is AddinInterfaces.IWAddinTaskPaneHost taskPane)
                    {
                        // update app custom task pane
                        if (visible) // only update docuser task pane
                        {
                            // Host panes are updated only while visible: the host receives the new
                            // workbook name and the command manager refreshes it for that file.
                            taskPane.DocumentFullName = Wb.FullName;
                            _wsCmdMgr.OnAddOrUpdateCustomTaskPane(taskPane.RibbonID, taskPane as UserControl, Wb.FullName);
                        }

                        curTaskPane.Visible = visible;
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the workbook name; the finally block below keeps the
                // event-handling count balanced.
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, string.Format("Error on updating the task pane : file : {0}", Wb.FullName));
            }
            finally
            {
                if (bEnterEventHandling)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Helper function to remove the docTaskPanes when a document window is being closed.
        /// </summary>
        /// <param name="Wb"> Window handle </param>
        private void RemoveCustomTaskPane(Microsoft.Office.Interop.Excel._Workbook Wb)
        {
            // Called when a workbook closes. The cache entry is removed before the collection is
            // checked, so even when Excel's collection is empty or the removal fails, the closed
            // workbook leaves no key behind. The pane is removed from the collection only when it
            // has a control.
            if (Wb == null || _wsCmdMgr == null)
            {
                return;
            }

            Log.TraceEnter();
            bool bEnterEventHandling = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
            string id = string.Empty;
            CustomTaskPane curTaskPane = null;
            try
            {
                CustomTaskPaneCollection taskpaneCollection = _xlThisAddin.CustomTaskPanes;

                id = Wb.FullName.ToLowerInvariant();
                if (_createdTaskPanes != null && _createdTaskPanes.ContainsKey(id))
                {
                    curTaskPane = _createdTaskPanes[id];
                    if (curTaskPane != null)
                    {
                        _createdTaskPanes.Remove(id);
                    }
                }

                if (taskpaneCollection != null && taskpaneCollection.Count == 0)
                {
                    Log.TraceExit();
                    return;
                }

                if (curTaskPane?.Control != null && taskpaneCollection != null)
                {
                    taskpaneCollection.Remove(curTaskPane);
                }
            }
            catch
            {
                // we ignore this exception and return silently as we might not have a
                // taskpane associated with the workbook that is being removed
            }
            finally
            {
                if (bEnterEventHandling)
                {
                    _wsCmdMgr?.LeaveOfficeEventHandling();
                }
            }
            Log.TraceExit(string.Format("Remove task id: {0}", id));
        }

        /// <summary>
        /// Determines the task pane url, the server and the base url for a document.
        /// </summary>
        /// <param name="ribbonID"> </param>
        /// <param name="wDoc"> </param>
        /// <param name="docURL"> </param>
        /// <param name="docServer"> </param>
        /// <param name="baseUrl"> </param>
        private void GetDocUrl(string ribbonID, IWObject wDoc, out string docURL, out IWWeldaVoServer docServer, out string baseUrl)
        {
            // All outputs start empty, with docServer null, and stay that way for a document
            // without an online ID. baseUrl comes from the server's REST host URL; docURL is
            // filled only when baseUrl is not empty and the button has a URL template. Example: a
            // template docs/{0} and ID 42 give docs/42.
            docServer = null;
            docURL = string.Empty;
            baseUrl = string.Empty;
            if (wDoc == null || string.IsNullOrEmpty(wDoc.ID))
            {
                return;
            }

            docServer = WServerMgr.Instance.GetServer(wDoc);
            baseUrl = _customTaskPaneURLRetriever.DetermineBaseTaskPaneURL(docServer?.RestHostUrl);
            if (!string.IsNullOrEmpty(baseUrl))
            {
                string url = CustomTaskPaneURLRetriever.GetPaneURLForButton(ribbonID);
                if (!string.IsNullOrEmpty(url))
                {
                    docURL = string.Format(url, wDoc.ID);
                }
            }

            // The second formatting runs only when both values are set; for docs/42, which has no
            // placeholder left, it returns the same text.
            if (!string.IsNullOrEmpty(baseUrl) && !string.IsNullOrEmpty(docURL))
            {
                docURL = string.Format(docURL, wDoc.ID);
            }
        }
        #endregion Private Members and Utility Functions

        #region Connection host callback
        void ConnectHost_OnOfficeFileOpened(object sender, OfficeDocumentCallbackEventArgs e)
        {
            try
            {
                // For every opened workbook the command manager registers or returns its add-in
                // file. For the two main file types the application-level sync offline pane is
                // refreshed against that file's server. The cached office document is disposed
                // afterwards when the file supports it, and errors are swallowed so opening a
                // workbook is not interrupted here.
                Workbook wb = e.OfficeFile as Workbook;
                if (wb != null)
                {
                    AddinInterfaces.IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(wb, wb.FullName);
                    switch (addinFile.FileType)
                    {
                        case EnumFileType.FILEMAIN_SWORK:
                        case EnumFileType.FILEMAIN_LWORK:
                            UpdateAppCustomTaskPane(addinFile.WDocument.Server);
                            break;
                    }
                    (addinFile as AddinInterfaces.IWAddinFileCache)?.DisposeCachedOfficeDocument();
                }
            }
            catch { }
        }

        void ConnectHost_OnOfficeFileClose(object sender, OfficeDocumentCallbackEventArgs e)
        {
            // A file that is not a workbook becomes null after the as cast, and
            // RemoveCustomTaskPane then returns at once.
            if (e.OfficeFile != null)
            {
                //close task panel belongs to this file
                RemoveCustomTaskPane(e.OfficeFile as _Workbook);
            }
        }

        private void ConnectHost_OnUpdateUI(object sender, OfficeUIEventArgs e)
        {
            Application app = _xlThisAddin.Application;
            // Nothing updates until the ribbon is loaded or while Excel is hidden. A ribbon-only
            // update resets the default tab once after a workbook opens, clearing the host's
            // opening flag so later updates skip it, and then invalidates the product's controls;
            // a backstage-only update refreshes the backstage view; any other type checks the
            // backstage view and invalidates the controls.
            if (_ribbon == null || !app.Visible) return;

            switch (e.UpdateUIType)
            {
                case EnumUIUpdateType.RibbonNoBackstage:
                    if (_connectHost.IsWorkbookOpening)
                    {
                        _connectHost.IsWorkbookOpening = false;
                        _wsCmdMgr.SetDefaultRibbonTab();
                    }
                    _wsCmdMgr.InvalidateweldaVoRibbonControls();
                    break;
                case EnumUIUpdateType.BackstageOnly:
                    _wsCmdMgr.WBSInvalidateView(false);
                    break;
                default:
                    _wsCmdMgr.Check4UpdateWBSView(false);
                    _wsCmdMgr.InvalidateweldaVoRibbonControls();
                    break;
            }
        }

        /// <summary>
        /// Remove legacy macro
        /// </summary>
        private void RemoveLegacyMacro()
        {
            /*****
             * weldaVo xla was originally added to HKCU:
             *     Software\Microsoft\Office\<ver>\Excel\Options\OPEN
             * with content like:
             *     "XYZZY /R<path>\iManO2K.xla"
             * where <path> is replaced with the user's local XL folder, like
             * C:\Program Files (x86)\weldaVoWork\Excel:
             *     weldaVo may also have registered it with MS Office macro security as a trusted file
             *     HKCU:Software\Policies\Microsoft\Office\<ver>\Excel\Security\Trusted Locations\Location3
             *       PATH  = <path>\iManO2K.xla, e.g. C:\Program Files (x86)\weldaVoWork\Excel\iManO2K.xla
             *       Date  = 03/15/2016 11:48:18 AM
             *       Description = weldaVo integration
             *       AllowOnNetwork = 0
             * The xla installs Open, Close, Setup procedures.
             *****/
            Application app = _xlThisAddin.Application;
            // The key path is built from Excel's version string, so only the running version's
            // Options key is checked. It is opened writable so the value can be deleted; when the
            // key is missing, OpenSubKey gives null and nothing happens. Only an OPEN value naming
            // iManO2K.xla is deleted, and any other OPEN value is kept.
            string excelRegMain = "Software\\Microsoft\\Office\\" + app.Version + "\\Excel\\Options\\";
            using (Microsoft.Win32.RegistryKey explicitBlock = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(excelRegMain, true))
            {
                string loadXLA = explicitBlock?.GetValue("OPEN") as string;
                if (!string.IsNullOrEmpty(loadXLA) && loadXLA.Contains("\\iManO2K.xla"))
                {
                    explicitBlock.DeleteValue("OPEN");
                }
            }
        }
        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            // Dispose(true) does the cleanup once, and GC.SuppressFinalize skips finalization for
            // this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, guarded by disposed. The base class cleanup comes first; then each cached
        /// pane is released through ComUtil and the cache is cleared and set to null; then the
        /// command manager and the connection host are unsubscribed, disposed and set to null.
        /// Unsubscribing with new delegate instances works because delegates to the same method and
        /// target compare equal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // call base function to dispose and remove taskpane and close all
                    // custom panes
                    this.BaseDispose();

                    if (_createdTaskPanes != null)
                    {
                        foreach (KeyValuePair<string, CustomTaskPane> entry in _createdTaskPanes)
                        {
                            // do custom cleanup
                            if (null != entry.Value)
                            {
                                ComUtil.ComRelease(entry.Value);
                            }
                        }
                        _createdTaskPanes?.Clear();
                        _createdTaskPanes = null;
                    }
                    if (null != _wsCmdMgr)
                    {
                        _wsCmdMgr.OnUpdateCommandUI -= new OnUpdateCommandUIHandler(CmdMgr_OnUpdateCommandUI);
                        _wsCmdMgr.OnFileUpdated -= new OnOfficeFileUpdatedHandler(CmdMgr_OnFileUpdated);
                        _wsCmdMgr.OnCommandFired -= new OnCommandFiredHandler(CmdMgr_OnCommandFired);
                        _wsCmdMgr.Dispose();
                        _wsCmdMgr = null;
                    }
                    if (null != _connectHost)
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
                // Indicate that dispose is completed.
                this.disposed = true;
            }
        }
        #endregion
        /// <summary>
        /// Removes rather than hides. A document pane of the active workbook is taken out of the
        /// cache and the collection if its ribbon ID matches; an application pane is removed from
        /// the collection and disposed. Without a command manager nothing happens, errors are
        /// logged, and the event-handling count is rebalanced in finally.
        /// </summary>
        public override void HideCustomTaskPane(string ribbonID)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }
            bool bEnterEventHandling = false;
            try
            {
                bEnterEventHandling = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
                if (IsDocumentCustomTaskPane(ribbonID))
                {
                    RemoveDocumentCustomTaskPane(this.GetActiveDocumentCustomTaskPane(ribbonID));
                }
                else
                {
                    CustomTaskPane taskPane = AppCustomTaskPane.GetPane(ribbonID, _xlThisAddin.CustomTaskPanes);
                    if (taskPane != null)
                    {
                        _xlThisAddin.CustomTaskPanes.Remove(taskPane);
                        taskPane.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "Error on removing task pane");
            }
            finally
            {
                if (bEnterEventHandling)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
        }
    }
}

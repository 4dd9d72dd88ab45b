/*
 * Ribbon and task-pane host for a PowerPoint add-in, exposed to COM so Office can call its ribbon
 * callbacks. The command manager and connect host are built lazily by InitializeAddInObjects,
 * which can run from GetCustomUI, OnStartup or GetCommandsManager, and almost every callback
 * returns a neutral default while the manager is still null. Ribbon button ids pass through
 * PreprocessRibbonID and then OnWorkSiteActionMiddle, which tries a document task pane, an
 * application task pane, a document upgrade and finally a generic command, stopping at the first
 * that handles the id. Document panes are cached in _createdTaskPanes under the lower-cased full
 * file name, and events from the manager and connect host keep that cache and the visible panes in
 * step with open, updated and closed presentations. Dispose detaches every handler before it
 * releases the manager and the host.
 */
using Com.weldaVo.IWAddinInterfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Tools;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.Common;
using weldaVo.Common.Properties;
using weldaVo.Work.Tools;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Work.Integration.Objects;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// implementation of WorkOffice AddIn
    /// </summary>
    [ComVisible(true)]
    [Guid("271BFF9A-24E8-4094-8E98-B175FB4E09BA")]
    public partial class pptRibbon : WRibbonBase,
                             IRibbonExtensibility,
                             IDisposable,
                             IPowerPointRibbon
    {
        /// <summary>
        /// IwTask 64837 - Support to new feature "Review(Compare)" in Desktop and Mobile platform
        /// </summary>
        protected static bool IsCompareSupported
        {
            // The backing field is a static nullable, so the version check runs at most once per
            // process and its result is shared by every ribbon instance.
            get
            {
                // HasValue false means no caller has asked yet; the first read stores the result,
                // and later reads return the cached value without touching the process again.
                if (!_isCompareSupported.HasValue)
                {
                    _isCompareSupported = IsCompareSupportedCheck();
                }

                return _isCompareSupported.Value;
            }
        }

        /// <summary>
        /// the constructor
        /// </summary>
        public pptRibbon() : base()
        {
            // Document task panes are keyed by lower-cased full file name, so every insert and
            // lookup elsewhere must lower-case with ToLowerInvariant for the keys to match.
            _createdTaskPanes = new Dictionary<string, CustomTaskPane>();
            // The shared add-in instance supplies the Application object and the CustomTaskPanes
            // collection that every pane operation in this class works on.
            _pptThisAddIn = PptThisAddIn.Instance;
        }

        /// <summary>
        /// IwTask 67458 - for testability
        /// </summary>
        internal void OnStartup()
        {
            // The locale is set up before any add-in object is created, so the objects built just
            // below already see it.
            ResourceInitializer.InitializeLocale();

            // GetCustomUI may already have built the add-in objects before startup runs; they are
            // only built here when that has not happened.
            if (_connectHost == null)
            {
                InitializeAddInObjects();
            }

            // If initialization still left the connect host null, host startup and the offline
            // sync are skipped, but the keyboard hook below is installed anyway.
            if (_connectHost != null)
            {
                _connectHost.OnStartup();

                Log.Info($"Application visible = {Globals.ThisAddIn?.Application?.Visible}");

                /// IW-TASK: 56238 - attempt to save buffered documents if this is a offline mode
                SyncOfflineOnStartup();
            }

            // The hook is set on every startup, whatever the connect host state, and OnShutdown
            // releases it as its last step.
            KeyboardHooking.SetHook();

            // Emit event
            WGlobals.FeatureCheckpoint2.EmitOnComplete(EnumCheckpointEnabledFeature.IW_PRODUCTIVITY_FEATURE_WELDAVO_RIBBON,
                null);
        }

        protected override bool CanSyncOfflineOnStartup()
        {
            // Offline sync at startup is allowed only when the PowerPoint window is shown; a
            // hidden instance, where Visible is not msoTrue, returns false and skips it.
            Microsoft.Office.Interop.PowerPoint.Application pptApp = Globals.ThisAddIn.Application;
            return pptApp.Visible == MsoTriState.msoTrue;
        }

        /// <summary>
        /// IwTask 67458 - for testability
        /// </summary>
        internal void OnShutdown()
        {
            // Base cleanup runs first, then the connect host is told about the shutdown, and the
            // keyboard hook is released last, undoing the order of OnStartup.
            BaseShutdown();

            if (_connectHost != null)
            {
                _connectHost.OnShutdown();
            }

            KeyboardHooking.ReleaseHook();
        }

        /// <summary>
        /// Shutdown
        /// </summary>
        protected void Shutdown()
        {
            // Forwards to the internal OnShutdown so the shutdown path can also be run directly.
            OnShutdown();
        }

        /// <summary>
        /// Startup
        /// </summary>
        protected void Startup()
        {
            // Forwards to the internal OnStartup so the startup path can also be run directly.
            OnStartup();
        }

        /// <summary>
        /// get customizable ribbon file name
        /// </summary>
        /// <returns>the file name</returns>
        protected override string GetCustomizableRibbonFileName()
        {
            // Name of the ribbon XML file that may be customized; the embedded resource below uses
            // the same file name.
            return "imPowerPointRibbon.15.xml";
        }

        /// <summary>
        /// get default ribbon file name
        /// </summary>
        /// <returns>the file name</returns>
        protected override string GetDefaultRibbonResourceName()
        {
            // Manifest resource name of the default ribbon XML: the assembly namespace, the
            // configs folder and the file name joined by dots, so the string must follow any move
            // or rename of the embedded file.
            return "Com.weldaVo.WorkOfficeAddIn.configs.imPowerPointRibbon.15.xml";
        }

        /// <summary>
        /// get assembly containing default ribbon
        /// </summary>
        /// <returns>the assembly</returns>
        protected override System.Reflection.Assembly GetDefaultRibbonResourceAssembly()
        {
            // The default ribbon XML is embedded in this add-in assembly, so the executing
            // assembly is the one searched for it.
            return System.Reflection.Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// get the existing custom pane by id
        /// </summary>
        /// <param name="ribbonID">the button id</param>
        /// <returns>the task pane</returns>
        public override CustomTaskPane GetCustomTaskPane(string ribbonID)
        {
            // Application-level panes are looked up by id in the shared collection, while document
            // panes come from the per-document cache for the active presentation.
            if (!IsDocumentCustomTaskPane(ribbonID))
            {
                return AppCustomTaskPane.GetPane(ribbonID, _pptThisAddIn.CustomTaskPanes);
            }
            else
            {
                return GetActiveDocumentCustomTaskPane(ribbonID);
            }
        }

        /// <summary>
        /// get the existing custom task pane for the active document
        /// </summary>
        /// <param name="ribbonID">the button id</param>
        /// <returns>the pane</returns>
        private CustomTaskPane GetActiveDocumentCustomTaskPane(string ribbonID)
        {
            // Stays null unless the active document has a cached pane that also matches the
            // requested ribbon id.
            CustomTaskPane customPane = null;
            try
            {
                // Both wrappers sit in using blocks, so they are disposed on every exit, including
                // the early return and the exception path.
                using (IWOfficeApplication officeApp = WIntegratedAppFactory.CreateOfficeApplication(_pptThisAddIn.Application))
                {
                    using (IWOfficeDocument activeDoc = officeApp.ActiveDocument)
                    {
                        // Check whether the active document has custom task panes
                        if (activeDoc != null)
                        {
                            CustomTaskPaneCollection customTaskPanesCollection = _pptThisAddIn.CustomTaskPanes;
                            // With no task panes registered at all, nothing can match, so the
                            // cache is not consulted.
                            if (customTaskPanesCollection == null || customTaskPanesCollection.Count == 0)
                            {
                                return null;
                            }
                            // Builds the same key form used by the cache inserts: the full name,
                            // lower-cased with the invariant culture.
                            string docKey = activeDoc.GetFullName(true).ToLowerInvariant();
                            if (_createdTaskPanes.ContainsKey(docKey))
                            {
                                CustomTaskPane pane = _createdTaskPanes[docKey];
                                // A pane cached for this document but created for another button
                                // does not count, so a document whose pane belongs to a different
                                // id still yields null.
                                if (IsMatchedTaskPane(pane, ribbonID))
                                {
                                    Log.Debug($"found matched task pane for {ribbonID}");
                                    customPane = pane;
                                }
                            }
                        }
                    }
                }
            }
            // W-220404-48137 IW-421618 in mobile after login/logout fast and then open powerpoint will got error
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e);
            }
            // Null is returned when there is no active document, no match, or an exception that
            // was logged above.
            return customPane;
        }

        /// <summary>
        /// determine whether version of PowerPoint supports new feature "Review(Compare)" or not
        /// </summary>
        /// <returns></returns>
        private static bool IsCompareSupportedCheck()
        {
            // Reads the file version of the host executable, which is PowerPoint itself since the
            // add-in runs inside its process.
            Process currentProcess = Process.GetCurrentProcess();
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(currentProcess.MainModule.FileName);
            string productVersion = fileVersion.ProductVersion;
            Log.Debug($"PowerPoint product version: {productVersion}");

            // Compare is supported only below build part 18526; for example build 18500 gives true
            // and 18526 or higher gives false.
            bool ret = fileVersion.ProductBuildPart < 18526;
            Log.Debug($"returns {ret}");
            return ret;
        }

        /// <summary>
        /// implement IRibbonExtensibility::GetCustomUI
        /// </summary>
        /// <param name="RibbonID">ribbon id </param>
        /// <returns>the customized ribbon</returns>
        public string GetCustomUI(string RibbonID)
        {
            // W-241220-2312 - only support ppt 15.0 and later
            if (BaseOfficeAppPatcher.IsAddinSupported(_pptThisAddIn.Application, 15))
            {
                // Office asks for the custom UI before any ribbon callback, so the add-in objects
                // are built here to make the manager available to the callbacks that follow.
                InitializeAddInObjects();
                return GetResourceText(GetResourceFile());
            }

            // Below version 15 an empty string is returned, and Office then loads no custom ribbon
            // for the add-in.
            return string.Empty;
        }

        #region IPowerPointRibbonControl

        /// <summary>
        /// determine if the specified button is clickable
        /// </summary>
        /// <param name="button"></param>
        /// <returns></returns>
        public bool CanClickButton(PowerPointRibbonButtons button)
        {
            // Without a command manager no button can be reported as clickable.
            if (_wsCmdMgr == null)
            {
                return false;
            }
            bool result = false;
            // Each supported button maps to one command id whose enabled state decides the result;
            // an unsupported button is logged and stays false.
            switch (button)
            {
                case PowerPointRibbonButtons.OpenDoc:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteOpen");
                    break;
                case PowerPointRibbonButtons.SaveAs:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAs");
                    break;
                case PowerPointRibbonButtons.SaveSync:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSavenSync");
                    break;
                case PowerPointRibbonButtons.SaveAsVersion:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsVersion");
                    break;
                case PowerPointRibbonButtons.SaveAsFixedFormatDoc:
                    result = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsFixedFormatDoc");
                    break;
                default:
                    Log.Error($"clicking ribbon button {button} is not supported");
                    break;
            }

            return result;
        }

        /// <summary>
        /// simulate click on ribbon button 
        /// </summary>
        /// <param name="button"></param>
        /// <returns>whether the success</returns>
        public bool ClickButton(PowerPointRibbonButtons button)
        {
            Log.TraceEnter();
            // ClickButton relies on this check: a button that is unsupported or disabled returns
            // false before any action runs.
            if (!CanClickButton(button))
            {
                Log.TraceExit("false");
                return false;
            }

            switch (button)
            {
                case PowerPointRibbonButtons.OpenDoc:
                    // These command ids must match the ones in CanClickButton; each click goes
                    // through the same chain as a real ribbon press.
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteOpen");
                    break;
                case PowerPointRibbonButtons.SaveAs:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAs");
                    break;
                case PowerPointRibbonButtons.SaveSync:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSavenSync");
                    break;
                case PowerPointRibbonButtons.SaveAsVersion:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsVersion");
                    break;
                case PowerPointRibbonButtons.SaveAsFixedFormatDoc:
                    OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsFixedFormatDoc");
                    break;
            }

            Log.TraceExit("true");
            return true;
        }

        /// <summary>
        /// keep the ribbon object so that later can invalidate
        /// </summary>
        /// <param name="ribbon"></param>
        public void OnRibbonLoaded(IRibbonUI ribbon)
        {
            Log.TraceEnter();
            // Without a manager the ribbon is not stored, so the later invalidation handlers,
            // which test _ribbon for null, do nothing.
            if (_wsCmdMgr == null)
            {
                return;
            }

            // The ribbon reference is kept here and handed to the manager so that both can
            // invalidate controls later.
            _ribbon = ribbon;
            _wsCmdMgr.OnRibbonLoaded(_ribbon);
            Log.TraceExit();
        }

        /// <summary>
        /// get the image of the specified imageId
        /// </summary>
        /// <param name="imageID"></param>
        /// <returns></returns>
        public stdole.IPictureDisp getImages(string imageID)
        {
            // Stays null when the resource is missing or loading fails, which leaves the control
            // without an image.
            stdole.IPictureDisp image = null;

            try
            {
                ResourceManager resourceManager = Properties.Resources.ResourceManager;

                if (resourceManager != null)
                {
                    // The image is looked up by id in the add-in resources for the current UI
                    // culture.
                    object imgFile = resourceManager.GetObject(imageID, CultureInfo.CurrentUICulture);

                    if (imgFile != null)
                    {
                        Image img;

                        // An icon resource is turned into a bitmap; any other resource is used as
                        // a bitmap and made transparent first.
                        Icon icon = imgFile as Icon;
                        if (icon != null)
                        {
                            img = icon.ToBitmap();
                        }
                        else
                        {
                            Bitmap bmp = imgFile as Bitmap;
                            bmp.MakeTransparent();
                            img = bmp;
                        }

                        // The picture is converted before the source image is disposed just below,
                        // since the source is no longer needed once it has been converted.
                        image = MyHost.Convert(img);

                        if (img != null)
                        {
                            img.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, ex,
                    $"imageID : {imageID}");
            }

            // Errors are logged with the image id rather than thrown, so a bad resource never
            // breaks the ribbon load.
            return image;
        }

        /// <summary>
        /// Get image by ribbon control
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public stdole.IPictureDisp GetWControlImage(IRibbonControl ribbonControl)
        {
            stdole.IPictureDisp image = null;
            System.Drawing.Image iDSImage = null;
            // Without a manager no image is returned and Office shows the control without one.
            if (_wsCmdMgr == null)
            {
                return null;
            }

            // The id is first mapped by PreprocessRibbonID so the manager receives the id it
            // knows.
            iDSImage = _wsCmdMgr.GetWControlImage(PreprocessRibbonID(ribbonControl));
            if (iDSImage != null)
            {
                image = MyHost.Convert(iDSImage);
            }
            // The image from the manager is disposed after conversion, as the converted picture
            // takes its place.
            if (iDSImage != null)
            {
                iDSImage.Dispose();
            }

            return image;
        }

        /// <summary>
        /// Get Label by ribbon control
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public string GetWControlLabel(IRibbonControl ribbonControl)
        {
            // As in the other getters below, a missing manager yields a neutral value (empty text
            // here) so the ribbon can render before initialization.
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlLabel(PreprocessRibbonID(ribbonControl));
        }
        /// <summary>
        /// Get Content by ribbon control
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public string GetWControlContent(IRibbonControl ribbonControl)
        {
            // Empty content while the manager is missing; otherwise the manager answers for the
            // mapped id.
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }

            return _wsCmdMgr.GetWControlContent(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Get helper text by ribbon control
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public string GetWSHelperText(IRibbonControl ribbonControl)
        {
            // Alias callback; both names lead to the same helper-text lookup.
            return GetWControlHelperText(ribbonControl);
        }
        /// <summary>
        /// Get help text by ribbon control
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public string GetWControlHelperText(IRibbonControl ribbonControl)
        {
            // Empty helper text until the manager exists.
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlHelperText(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Get screen tip by ribbon control
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public string GetWControlScreentip(IRibbonControl ribbonControl)
        {
            // Empty screen tip until the manager exists.
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlScreentip(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Get Super Tip by ribbon control
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public string GetWControlSupertip(IRibbonControl ribbonControl)
        {
            // Empty super tip until the manager exists.
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlSupertip(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Get Description by ribbon control
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public string GetWControlDescription(IRibbonControl ribbonControl)
        {
            // Empty description until the manager exists.
            if (_wsCmdMgr == null)
            {
                return string.Empty;
            }
            return _wsCmdMgr.GetWControlDescription(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Return whether the ribbon control is enabled
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public bool GetWControlEnabled(IRibbonControl ribbonControl)
        {
            // Controls report as disabled until the manager exists.
            if (_wsCmdMgr == null)
            {
                return false;
            }
            return _wsCmdMgr.GetWControlEnabled(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// Return whether the ribbon control is visible
        /// </summary>
        /// <param name="ribbonControl"></param>
        /// <returns></returns>
        public bool GetWControlVisible(IRibbonControl ribbonControl)
        {
            // Any id containing the review-group name, matched case-insensitively, is decided by
            // the version check alone, even before the manager exists; for example an id like
            // "xGroupWorkSiteReview2" matches.
            if (!string.IsNullOrWhiteSpace(ribbonControl?.Id) && ribbonControl.Id.IndexOf("GroupWorkSiteReview", StringComparison.OrdinalIgnoreCase) > -1)
            {
                Log.Debug($"{ribbonControl.Id} visible - {IsCompareSupported}");
                return IsCompareSupported;
            }

            // Other controls stay hidden until the manager exists.
            if (_wsCmdMgr == null)
            {
                return false;
            }

            return _wsCmdMgr.GetWControlVisible(PreprocessRibbonID(ribbonControl));
        }

        /// <summary>
        /// event hander when backstage view is clicked
        /// </summary>
        /// <param name="contextObject"></param>
        public void OnBackStageHide(object contextObject)
        {
            // Runs when the backstage view closes: it clears the backstage flag, re-points the
            // active document's pane, then refreshes the add-in controls; errors are logged, not
            // thrown.
            Log.TraceEnter();
            try
            {
                if (_wsCmdMgr == null)
                {
                    Log.TraceExit("abort, reason: null cmdMgr");
                    return;
                }
                // The manager is told first that backstage is hidden, before the pane update and
                // the invalidation that may read this flag.
                _wsCmdMgr.BackStageVisible = false;

                // IW-TASK: 53947 - update View selected state
                using (IWOfficeApplication officeApp = WIntegratedAppFactory.CreateOfficeApplication(_pptThisAddIn.Application))
                {
                    using (IWOfficeDocument activeDoc = officeApp.ActiveDocument)
                    {
                        // With no active document, null reaches UpdateCustomTaskPane, which
                        // returns at once on a null presentation.
                        UpdateCustomTaskPane(activeDoc?.NativeObject as Presentation);
                    }
                }

                // IW-TASK: 53159 - at least until we have a richer Work object that allows us to track state that 
                // includes the following actions, we must synchronize the hamburger menu when we then close the BackStage View.
                _wsCmdMgr.InvalidateweldaVoRibbonControls();
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "OnBackStageHide");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// event hander when backstage view is clicked
        /// </summary>
        /// <param name="contextObject"></param>
        public void OnBackStageShow(object contextObject)
        {
            // Counterpart of OnBackStageHide; it only raises the backstage flag on the manager.
            Log.TraceEnter();
            try
            {
                if (_wsCmdMgr == null)
                {
                    Log.TraceExit("abort, reason: null cmdMgr");
                    return;
                }
                // Set before any backstage callback reads it, so backstage-specific controls can
                // see that the view is open.
                _wsCmdMgr.BackStageVisible = true;
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "OnBackStageShow");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns WrapCommandsManager for the IWMenu
        /// This method is required for the VSTO addin implementation of the IWMenu
        /// The wsWrpCmdMgr wraps commandmanager and provides implementation that are required to get the 
        /// ribbon control events routed correctly.
        /// </summary>
        public WrapCommandsManager GetWrapCommandsManager()
        {
            // The wrapper is built once and reused; it needs the manager, so the manager is
            // created first.
            if (_wsWrpCmdMgr == null)
            {
                // Called only to make sure the manager exists; the result is read from the field
                // on the next line.
                GetCommandsManager();
                _wsWrpCmdMgr = new WrapCommandsManager(_wsCmdMgr);
                // The wrapper keeps a reference back to this ribbon through CalledRibbon.
                _wsWrpCmdMgr.CalledRibbon = this;
            }

            return _wsWrpCmdMgr;
        }

        /// <summary>
        /// Returns commandmanager for the IWMenu
        /// This method is required for the VSTO addin implementation of the IWMenu
        /// </summary>
        public CommandsManager GetCommandsManager()
        {
            // Builds the add-in objects on demand, so a caller can get a manager before startup or
            // GetCustomUI ran.
            if (_wsCmdMgr == null)
            {
                InitializeAddInObjects();
            }

            return _wsCmdMgr;
        }
        #endregion IPowerPointRibbonControl

        #region IRibbonCallbacks
        /// <summary>
        /// MSOffice Button callback
        /// </summary>
        /// <param name="ribbonControl">buttion control</param>
        /// <param name="CancelDefault">whether default shall be cancelled</param>
        public void OnMSOfficeAction(IRibbonControl ribbonControl, ref bool CancelDefault)
        {
            // Without a manager the built-in Office command is left alone and runs as normal.
            if (_wsCmdMgr == null)
            {
                return;
            }

            IWEnumAttemptFileOperation AttemptedFileOperation = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            IWAddinFiles iWAddinFiles = null;
            object targetToSave = null;
            // CancelDefault is passed by reference so the manager can stop Office's own action;
            // the file operation and target outputs are not used here.
            _wsCmdMgr.OnMSOfficeAction(ribbonControl.Id, _pptThisAddIn.Application.Visible == MsoTriState.msoTrue,
                ref AttemptedFileOperation, out iWAddinFiles, out targetToSave, ref CancelDefault);
        }

        /// <summary>
        /// WorkSite Button callback
        /// </summary>
        /// <param name="ribbonControl">the control</param>
        public void OnWorkSiteAction(IRibbonControl ribbonControl)
        {
            // Nothing happens for a button press until the manager exists.
            if (_wsCmdMgr == null)
            {
                return;
            }

            try
            {
                // The mapped id enters the shared action chain; exceptions are logged with the raw
                // control id.
                string id = PreprocessRibbonID(ribbonControl);
                OnWorkSiteActionMiddle(id);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
        }

        /// <summary>
        /// common logic for handling the work site action(also used by offline scenario)
        /// </summary>
        /// <param name="ribbonControlId">the control id</param>
        public override void OnWorkSiteActionMiddle(string ribbonControlId)
        {
            // The base handling always runs first, even when the manager is null and the rest is
            // skipped.
            base.OnWorkSiteActionMiddle(ribbonControlId);
            if (_wsCmdMgr == null)
            {
                return;
            }

            // WI399995 UserWebPane works for all office versions for now, so use the existing document task pane logic.
            if (AddDocumentCustomTaskPane(ribbonControlId))
                return;

            // Reached only when no document pane handled the id; an application pane claims it
            // next, then the upgrade check, and the generic command runs last.
            if (AddAppCustomTaskPane(ribbonControlId))
            {
                return;
            }

            if (UpgradeDocument(ribbonControlId))
            {
                return;
            }

            IWEnumAttemptFileOperation AttemptedFileOperation = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            IWAddinFiles iWAddinFiles = null;
            object targetToSave = null;
            // Generic fallback: the manager runs the command, told whether the PowerPoint window
            // is visible; the output values are discarded.
            _wsCmdMgr.OnCommandAction(ribbonControlId, _pptThisAddIn.Application.Visible == MsoTriState.msoTrue,
                 ref AttemptedFileOperation, out iWAddinFiles, out targetToSave);
        }

        /// <summary>
        /// handler for compare 
        /// </summary>
        /// <param name="ribbonControl"></param>
        public void OnCompareAction(IRibbonControl ribbonControl)
        {
            // Compare requests wait for the manager like every other action.
            if (_wsCmdMgr == null)
            {
                return;
            }

            try
            {
                string id = PreprocessRibbonID(ribbonControl);
                // The compare call gets only the mapped id; both extra arguments are null.
                _wsCmdMgr.OnCompareAction(id, null, null);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
        }
        #endregion IRibbonCallbacks

        protected override void ShowOfflinePaneOnStartup()
        {
            // Shows the offline pane at startup only if the manager reports documents for it,
            // since closeEmptyPane is true.
            Log.TraceEnter();

            // Failures are logged and never stop startup.
            try
            {
                /// IW-TASK: 61361 - Open Offline Panel if needed with closeEmptyPane set as true
                AddAppCustomTaskPane("weldaVo.SyncOffline", true);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "ShowOfflinePaneOnStartup");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// With this attribute, the catch below also receives corrupted-state exceptions such as
        /// access violations, which .NET Framework would not otherwise hand to managed code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private bool AddAppCustomTaskPane(string ribbonID, bool closeEmptyPane = false) // W-171101-5197
        {
            Log.TraceEnter();

            // Without a manager the id is not handled here and the action chain moves on.
            if (_wsCmdMgr == null)
            {
                Log.TraceExit();
                return false;
            }

            // W-191121-15464 Added for IW-TASK: 58199
            if (IsAddSyncOfflinePaneInProress(ribbonID))
            {
                // A call already in progress for this id counts as handled, so a second click
                // while the pane is being added does nothing.
                Log.TraceExit();
                return true;
            }

            bool ret = false;
            bool enterOfficeEvent = false;
            try
            {
                // W-191121-15464 Added for IW-TASK: 58199
                SetAddSyncOfflinePaneInProress(ribbonID, true);

                // Enter returns a count; only a positive count is later paired with
                // LeaveOfficeEventHandling in the finally block.
                enterOfficeEvent = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                // W-170725-7093: the check of task pane's window is not exist for wdApplication.
                // if application window parent exist, it's not necessary to remove it.

                var customPane = AppCustomTaskPane.GetOrCreatePane(ribbonID, _pptThisAddIn.CustomTaskPanes);
                // A pane whose window is missing, belongs to another application window handle, or
                // throws when read, is removed, disposed and created again.
                if (customPane != null)
                {
                    bool invalidPane = false;
                    try
                    {
                        DocumentWindow docWindow = customPane.Window;
                        if (docWindow == null || docWindow.HWND != _pptThisAddIn.Application.HWND)
                        {
                            invalidPane = true;
                        }
                    }
                    catch
                    {
                        invalidPane = true;
                    }

                    if (invalidPane)
                    {
                        _pptThisAddIn.CustomTaskPanes.Remove(customPane);
                        customPane.Dispose();

                        // The invalid pane was removed from the collection first, so
                        // GetOrCreatePane builds a new one here rather than returning the old one.
                        customPane = AppCustomTaskPane.GetOrCreatePane(ribbonID, _pptThisAddIn.CustomTaskPanes);
                    }

                }

                if (customPane != null)
                {
                    // Content is loaded only when the pane is hidden; a pane already showing is
                    // treated as handled without a refresh.
                    if (!customPane.Visible)
                    {
                        // The manager fills numDocs; with closeEmptyPane set and a count of 0 the
                        // pane is removed instead of shown, as for the offline pane at startup
                        // when nothing is pending.
                        int numDocs = -1;
                        _wsCmdMgr.OnAddCustomTaskPane(ribbonID, customPane.Control, ref numDocs);
                        if (closeEmptyPane && numDocs == 0)
                        {
                            Log.Debug($"close empty application task pane, id: {ribbonID}");
                            _pptThisAddIn.CustomTaskPanes.Remove(customPane);
                        }
                        else
                        {
                            customPane.Visible = true;
                        }
                    }

                    // Still true when an empty pane was removed, since the request was handled.
                    ret = true;
                }
            }
            // W-191121-15464 Updated for IW-TASK: 58199
            catch (Exception e)
            {
                // A failure is logged, shown to the user and returns false; the finally block
                // still leaves event handling and clears the in-progress flag.
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "Error on adding task pane");

                string msg = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, "");

                using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, e);
                }
            }
            finally
            {
                if (enterOfficeEvent)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }

                // W-191121-15464 Added for IW-TASK: 58199
                SetAddSyncOfflinePaneInProress(ribbonID, false);
            }
            Log.TraceExit();
            return ret;
        }

        #region Handle other versions of PowerPoint
        // WI386873 UPGRADE PPT DOC
        /// <summary>
        /// Handle the UpgradeDocument button
        /// In PowerPoint 2013 and above, WorkSite ribbon does not have "upgrade Document" command since it is available in Info pane
        /// However, click action on it is still sent from weldaVo WorkSite menu in the banner, hence we just execute the default action.
        /// </summary>
        /// <param name="ribbonID">the button id</param>
        /// <returns>whether the event is processed</returns>
        private bool UpgradeDocument(string ribbonID)
        {
            // Only the upgrade and file-conversion ids are handled here; any other id returns
            // false so the chain goes on to the generic command.
            if (_wsCmdMgr == null)
            {
                return false;
            }

            if (ribbonID != "weldaVo.WorkSiteUpgradeDocument" && ribbonID != "weldaVo.FileConversion")
            {
                return false;
            }

            bool isTaskPaneCreated = false;
            // True by default so the id counts as handled even when there is no active document or
            // the format needs no upgrade.
            bool ret = true;
            try
            {
                // Despite its name, this flag only records whether event handling was entered, so
                // the finally block knows to leave it.
                isTaskPaneCreated = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                using (IWOfficeApplication officeApp = WIntegratedAppFactory.CreateOfficeApplication(_pptThisAddIn.Application))
                {
                    using (IWOfficeDocument activeDoc = officeApp.ActiveDocument)
                    {
                        // upgrade the active document
                        if (activeDoc != null)
                        {
                            // The built-in upgrade command runs when the saved format is 1 with a
                            // native object present, or 5, or 7; the native-object test binds only
                            // to the first case.
                            int fileFormat = BaseOfficeAppPatcher.GetFileSavedFormat(_pptThisAddIn.Application, activeDoc.NativeObject);
                            if ((activeDoc.NativeObject != null && fileFormat == 1) ||
                                fileFormat == 5 ||
                                fileFormat == 7)
                            {
                                _pptThisAddIn.Application.CommandBars.ExecuteMso("UpgradePresentation");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the id is reported as not handled after the user has seen the error.
                ret = false;

                WProdCloudLog.PublishException(ExceptionType.Critical, e, "Error on upgrading document");

                string msg = string.Format(LocalizableResources.ERROR_UPGRADE_DOCUMENT, "");

                using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, e);
                }
            }
            finally
            {
                if (isTaskPaneCreated)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            return ret;
        }

        protected override void GetOfflineScanExcludedFiles(List<string> excludedFiles)
        {
            // Adds every saved presentation, one with a non-empty Path, to the excluded list, and
            // only when PowerPoint is visible with at least one presentation open; unsaved
            // presentations have an empty Path and are left out.
            if (_pptThisAddIn.Application.Visible == MsoTriState.msoTrue && _pptThisAddIn.Application.Presentations.Count > 0)
            {
                foreach (Presentation pres in _pptThisAddIn.Application.Presentations)
                {
                    if (!string.IsNullOrEmpty(pres.Path))
                    {
                        excludedFiles.Add(pres.FullName);
                    }
                }
            }
        }

        #endregion  Handle other versions of PowerPoint

        /// <summary>
        /// update the task pane
        /// </summary>
        /// <param name="server">the updating server</param>
        private void UpdateAppCustomTaskPane(IWWeldaVoServer server)
        {
            try
            {
                // Refreshes the offline pane after a document opens, but only when its server is
                // reachable; the elapsed time is logged on exit.
                Log.TraceEnter();

                DateTime startTime = DateTime.Now;
                // Check whether the document is on FW and we can get WorkSite URL.
                if (_wsCmdMgr.IsServerReachable(server, true, true))
                {
                    // Only an offline pane that already exists is updated; none is created here.
                    var customPane = AppCustomTaskPane.GetPane("weldaVo.SyncOffline", _pptThisAddIn.CustomTaskPanes);
                    if (customPane != null)
                    {
                        Log.Debug("update task pane, close if empty");
                        bool closePane = false;
                        // The manager refreshes the pane content and may set closePane when
                        // nothing remains to show.
                        _wsCmdMgr.OnUpdateCustomTaskPane("weldaVo.SyncOffline", customPane.Control, ref closePane);

                        // W-210707-10365 IW-449483 need to close the empty pane after remove document in web view and add offline doc
                        if (closePane)
                        {
                            Log.Debug("close offline task pane");
                            _pptThisAddIn.CustomTaskPanes.Remove(customPane);
                        }
                    }
                }

                // Time is measured from startTime so slow server checks appear in the trace.
                Log.TraceExit($"UpdateAppCustomTaskPane : time : {(DateTime.Now - startTime).TotalMilliseconds} ms.");
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "UpdateAppCustomTaskPane");
                Log.TraceExit();
            }
        }

        public bool GetWBSControlEnabled(IRibbonControl ribbonControl)
        {
            // Like the other backstage getters below, any exception, including one raised while
            // the manager is still null, is logged and the default false is returned.
            bool ret = false;
            try
            {
                ret = _wsCmdMgr.GetWBSControlEnabled(ribbonControl);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
            return ret;
        }

        public bool GetWBSControlVisible(IRibbonControl ribbonControl)
        {
            // Backstage visibility defaults to false on any error.
            bool ret = false;
            try
            {
                ret = _wsCmdMgr.GetWBSControlVisible(ribbonControl);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
            return ret;
        }

        public bool GetWBSControlPressed(IRibbonControl ribbonControl)
        {
            // Pressed state defaults to false on any error.
            bool ret = false;
            try
            {
                ret = _wsCmdMgr.GetWBSControlPressed(ribbonControl);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
            return ret;
        }

        public string GetWBSControlSupertip(IRibbonControl ribbonControl)
        {
            // Backstage super tip defaults to empty text on any error.
            string ret = string.Empty;
            try
            {
                ret = _wsCmdMgr.GetWBSControlSupertip(ribbonControl);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
            return ret;
        }

        public string GetWBSControlScreentip(IRibbonControl ribbonControl)
        {
            // Backstage screen tip defaults to empty text on any error.
            string ret = string.Empty;
            try
            {
                ret = _wsCmdMgr.GetWBSControlScreentip(ribbonControl);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
            return ret;
        }

        public string GetWBSControlLabel(IRibbonControl ribbonControl)
        {
            // Backstage label defaults to empty text on any error.
            string ret = string.Empty;
            try
            {
                ret = _wsCmdMgr.GetWBSControlLabel(ribbonControl);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
            return ret;
        }
        public void CreateDocWebCustomTaskPaneFromOpen(Presentation pres)
        {
            // W-221223-36483: Store Onboarding CTP for each docs
            string docKey = pres.FullName.ToLowerInvariant();
            // One pane per document key; a document that already has a cached pane is left as is.
            if (_createdTaskPanes.ContainsKey(docKey))
            {
                return;
            }

            // create the task pane with dummy url and hide it for startup performance improvement.
            CustomTaskPane pane = CreateDocWebCustomTaskPane(_pptThisAddIn.CustomTaskPanes, "https://placeholder.example", null,
                "weldaVo.EditProfile2");
            // The pane is built with a placeholder URL, cached and hidden; AddDocWebCustomTaskPane
            // later finds it by the same key and loads the real document URL.
            if (pane != null)
            {
                _createdTaskPanes[docKey] = pane;
                pane.Visible = false;
            }
        }

        public stdole.IPictureDisp GetWBSControlImage(IRibbonControl ribbonControl)
        {
            Image image = null;
            try
            {
                // Null from the manager means the control has no image.
                image = _wsCmdMgr.GetWBSControlImage(ribbonControl);
                if (image == null)
                    return null;
                // A tag equal to "fixdpi", in any case, selects the fixed-DPI conversion; the
                // source image is disposed once converted.
                bool isFixDpi = string.Compare(ribbonControl.Tag, "fixdpi", true) == 0;
                stdole.IPictureDisp retImage = MyHost.Convert(image, isFixDpi);
                image.Dispose();

                return retImage;
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
            return null;
        }

        public string GetWBSControlHelperText(IRibbonControl ribbonControl)
        {
            // Backstage helper text defaults to empty text on any error, and each result is logged
            // with the control id.
            string ret = string.Empty;
            try
            {
                ret = _wsCmdMgr.GetWBSControlHelperText(ribbonControl);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
            Log.Debug($"id : {ribbonControl.Id}, return : {ret}");

            return ret;
        }

        public void OnWBSControlAction(IRibbonControl ribbonControl)
        {
            // The manager runs the backstage action with the raw control id, not the mapped one;
            // its outputs are discarded.
            IWEnumAttemptFileOperation AttemptedFileOperation = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
            IWAddinFiles iWAddinFiles = null;
            object targetToSave = null;
            try
            {
                _wsCmdMgr.OnWBSControlAction(ribbonControl.Id, _pptThisAddIn.Application.Visible == MsoTriState.msoTrue,
                ref AttemptedFileOperation, out iWAddinFiles, out targetToSave);
            }
            catch (Exception e)
            {
                // W-230609-36230 Chain all exceptions else it can get lost
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
            }
        }

        private void InitializeAddInObjects()
        {
            Log.TraceEnter();
            // Each object is built only if missing, so the method can be called from several entry
            // points without creating duplicates.
            DateTime tmStart = DateTime.Now;

            if (_wsCmdMgr == null)
            {
                // The manager is initialized with the application, its name and version, the
                // command extensibility object and the host id before any handler is attached.
                _wsCmdMgr = new CommandsManager();
                _wsCmdMgr.Initialize(_pptThisAddIn.Application, _pptThisAddIn.Application.Name,
                    _pptThisAddIn.Application.Version, _pptThisAddIn.CommandExtensibility, PPT_ID);
                _wsCmdMgr.OnUpdateCommandUI += CmdMgr_OnUpdateCommandUI;
                _wsCmdMgr.OnFileUpdated += CmdMgr_OnFileUpdated;
                _wsCmdMgr.OnCommandFired += CmdMgr_OnCommandFired;
            }

            if (_connectHost == null)
            {
                // The connect host receives the manager, so the manager must be created first; its
                // file-updated event shares the handler used for the manager's own file updates.
                _connectHost = new ConnectPowerPoint(_pptThisAddIn, _wsCmdMgr);
                _connectHost.OnOfficeFileOpened += ConnectHost_OnOfficeFileOpened;
                _connectHost.OnOfficeFileClose += ConnectHost_OnOfficeFileClose;
                _connectHost.OnOfficeFileUpdated += CmdMgr_OnFileUpdated;
                _connectHost.OnUpdateUI += ConnectHost_OnUpdateUI;
            }

            /// This is called for each document basis, but currently it supported to intialize only once.
            if (_customTaskPaneURLRetriever == null)
            {
                // A single URL retriever is created and then reused for every document.
                _customTaskPaneURLRetriever = new CustomTaskPaneURLRetriever();
            }
            // The updates-info manager gets this ribbon so it can ask it to open its pane through
            // AddUpdatesInfoCustomTaskPane.
            if (_wsUpdatesInfoMgr == null)
                _wsUpdatesInfoMgr = WUpdatesInfoMgr.CreateInstance(this);

            Log.TraceExit($"Automation: InitializeAddInObjects, time : {(DateTime.Now - tmStart).TotalMilliseconds} ms");
        }

        private void CmdMgr_OnUpdateCommandUI(object sender, EventArgs e)
        {
            // Nothing is refreshed before the ribbon has loaded.
            if (_ribbon != null)
            {
                // When the backstage view needs an update, the whole ribbon is invalidated, but
                // only with at least one document open; otherwise just the add-in controls are
                // refreshed.
                if (_wsCmdMgr.Check4UpdateWBSView(false))
                {
                    if (BaseOfficeAppPatcher.GetDocumentCount(_pptThisAddIn.Application, true, false) > 0)
                        _ribbon.Invalidate();
                }
                else
                    _wsCmdMgr.InvalidateweldaVoRibbonControls();
            }
        }

        private void CmdMgr_OnFileUpdated(object sender, OfficeDocumentCallbackEventArgs e)
        {
            // Uses the file named in the event; with none, the active document's pane is refreshed
            // instead.
            bool done = false;
            if (e.OfficeFile != null)
            {
                done = true;
                UpdateCustomTaskPane(e.OfficeFile as Presentation);
            }
            if (!done)
            {
                using (IWOfficeApplication officeApp = WIntegratedAppFactory.CreateOfficeApplication(_pptThisAddIn.Application))
                {
                    using (IWOfficeDocument activeDoc = officeApp.ActiveDocument)
                    {
                        UpdateCustomTaskPane(activeDoc?.NativeObject as Presentation);
                    }
                }
            }
        }

        private void CmdMgr_OnCommandFired(object sender, CommandIDArgs e)
        {
            // A command raised by the manager runs through the same chain as a ribbon click; an
            // empty id is ignored.
            if (!string.IsNullOrEmpty(e.CommandID))
            {
                OnWorkSiteActionMiddle(e.CommandID);
            }
        }

        private bool AddDocumentCustomTaskPane(string ribbonID)
        {
            // Buttons with a URL-based pane are checked before those with a user-control pane;
            // neither means the id is not a document pane and returns false.
            if (CustomTaskPaneURLRetriever.IsPaneAvailableForButton(ribbonID))
            {
                return AddDocWebCustomTaskPane(ribbonID);
            }
            else if (DocUserCustomTaskPane.IsPaneAvailableForButton(ribbonID))
            {
                return AddDocUserCustomTaskPane(ribbonID);
            }

            return false;
        }

        private bool AddDocWebCustomTaskPane(string ribbonID)
        {
            // using App Object if no document is shown
            string fileName = string.Empty;
            // get active document
            IWOfficeDocument activeDoc = null;

            // Once a web pane button is chosen, this method always returns true, even after
            // showing a message or an error, so the action chain stops here.
            bool isTaskPaneCreated = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            try
            {
                // With no open files, the user sees an information message and the click counts as
                // handled.
                if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
                {
                    using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT, LocalizableResources.IDS_PRESENTATION),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return true;
                }

                // A presentation in protected view takes priority; with no active document the
                // click ends quietly.
                if ((activeDoc = GetActiveDocumentWithProtectedView(out var activePvw)) == null)
                    return true;

                // Server information comes from the document's online object; GetDocUrl leaves the
                // URL and server empty when the object has no id.
                IWObject wDoc = OfficeFileInspector.GetDocumentOnlineObject(_pptThisAddIn.Application, activeDoc.NativeObject, activeDoc.FullName, _wsCmdMgr);

                GetDocUrl(ribbonID, wDoc, out var docURL, out var docServer, out var baseUrl);

                fileName = activeDoc.FullName.ToLowerInvariant();

                var activePres = activeDoc.NativeObject as Presentation;
                // The pane is found by cache key first, then by the active window.
                CustomTaskPane docTaskPane = FindMatchingTaskPane(activePres, fileName);
                if (docTaskPane != null)
                {
                    DocumentWindow docWindow = docTaskPane.Window;
                    // A pane whose window is missing or belongs to another application window
                    // handle is discarded and rebuilt below.
                    if (docWindow?.HWND !=
                        _pptThisAddIn.Application.HWND)
                    {
                        RemoveDocumentCustomTaskPane(docTaskPane);
                        docTaskPane = null;
                    }
                }

                // A new pane is created only after all lookups succeeded and is cached under the
                // lower-cased name.
                if (docTaskPane == null)
                {
                    // create task pane at the last step to save time if failed
                    docTaskPane = CreateDocWebCustomTaskPane(_pptThisAddIn.CustomTaskPanes, docURL, docServer, ribbonID);
                    _createdTaskPanes.Add(fileName, docTaskPane);
                }
                else
                {
                    docTaskPane.Visible = true;
                    // A reused web pane is shown again and takes the new button id, so one
                    // document pane serves the most recently clicked web button.
                    if (docTaskPane.Control is DocWebControl webControl)
                        webControl.RibbonID = ribbonID;
                }

                // Content loads only when the document is on a reachable, connected server;
                // otherwise the pane keeps its current content.
                SetDocWebCustomTaskPaneVisible(activeDoc, docURL, docServer, baseUrl, docTaskPane);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on adding task pane: id: {fileName}, file : {activeDoc?.FullName}");

                string msg = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, activeDoc?.FullName);

                using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, e);
                }
            }
            finally
            {
                // The document wrapper is disposed on every path, and event handling is left only
                // if it was entered.
                activeDoc?.Dispose();
                if (isTaskPaneCreated)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            return true;
        }

        private bool AddDocUserCustomTaskPane(string ribbonID)
        {
            // using App Object if no document is shown
            string docKey = string.Empty;
            // get active document
            IWOfficeDocument activeDoc = null;

            // Like the web pane path, this always returns true once chosen, so the chain stops
            // even on errors.
            bool isTaskPaneCreated = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            try
            {
                if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
                {
                    using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT, LocalizableResources.IDS_PRESENTATION),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    return true;
                }

                if ((activeDoc = GetActiveDocumentWithProtectedView(out dynamic activePvw)) == null)
                    return true;

                // Any pane already cached for this file is removed and disposed first, so each
                // click builds a fresh user pane.
                docKey = activeDoc.FullName.ToLowerInvariant();
                // always cleanup if any task pane is opened for the file
                CleanupExistingTaskPane(docKey);

                CustomTaskPane pane = CreateDocUserTaskPane(_pptThisAddIn.CustomTaskPanes, ribbonID, activeDoc, activePvw);
                if (pane == null)
                {
                    // A pane that could not be created still counts as handled; nothing is cached.
                    return true;
                }

                // IW-TASK 53759 to cleanup the link of result ribbon with this pane
                pane.VisibleChanged += (sender, e) =>
                    {
                        // Hiding the pane removes it from the collection and the cache and
                        // disposes it, so the next click creates a new one.
                        var docUserTaskPane = sender as CustomTaskPane;
                        if (docUserTaskPane != null && !docUserTaskPane.Visible)
                        {
                            RemoveDocumentCustomTaskPane(docUserTaskPane);
                        }
                    };
                Log.Debug($"add task pane to cache, id: {docKey}");
                // The new pane is cached under the lower-cased full name before it is shown and
                // filled by the manager.
                _createdTaskPanes.Add(docKey, pane);
                SetDocUserTaskPaneVisible(ribbonID, activeDoc, pane);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on adding task pane: id: {docKey}, file : {activeDoc?.FullName}");

                string msg = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, activeDoc?.FullName);

                using (EnableThemingInScope enableTheming = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(msg, e);
                }
            }
            finally
            {
                activeDoc?.Dispose();
                if (isTaskPaneCreated)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            return true;
        }

        public override bool AddUpdatesInfoCustomTaskPane()
        {
            // The updates-info pane opens only if the manager reports content for it; an empty one
            // is removed again.
            return AddAppCustomTaskPane("weldaVo.AddinUpdatesInfo", true);
        }

        /// <summary>
        /// Return the active document
        /// </summary>
        /// <param name="activePvw"></param>
        /// <returns></returns>
        private IWOfficeDocument GetActiveDocumentWithProtectedView(out object activePvw)
        {
            // Protected-view windows are checked first because their presentations are not
            // returned as the active document; activePvw is set only in that case.
            IWOfficeDocument activeDoc = null;

            activePvw = null;
            // With no open files both results stay null.
            if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
                return activeDoc;

            foreach (ProtectedViewWindow pvw in _pptThisAddIn.Application.ProtectedViewWindows)
            {
                if (pvw.Active == MsoTriState.msoTrue)
                {
                    activeDoc = WOfficeDocumentFactory.CreateOfficeDocument(pvw.Presentation, _pptThisAddIn.Application);
                    activePvw = pvw;
                    break;
                }
            }

            // The normal active document is used only when no protected-view window is active and
            // at least one document window exists.
            if (activeDoc == null && _pptThisAddIn.Application.Windows.Count > 0)
            {
                activeDoc = _wsCmdMgr.OfficeApplication.ActiveDocument;
            }
            return activeDoc;
        }

        private void CleanupExistingTaskPane(string taskPaneID)
        {
            // An empty key means there is nothing to clean up.
            if (string.IsNullOrEmpty(taskPaneID))
            {
                return;
            }
            if (_createdTaskPanes.ContainsKey(taskPaneID))
            {
                // Removal goes through RemoveDocumentCustomTaskPane so the pane is taken out of
                // the collection and the cache and disposed together.
                RemoveDocumentCustomTaskPane(_createdTaskPanes[taskPaneID]);
            }
        }

        private void RemoveDocumentCustomTaskPane(CustomTaskPane pane)
        {
            try
            {
                // A null pane is ignored, which lets callers pass a lookup result directly.
                if (pane != null)
                {
                    _pptThisAddIn.CustomTaskPanes.Remove(pane);

                    // remove from cache
                    string taskPaneID = string.Empty;
                    // The cache key is found by comparing references, so removal works without
                    // knowing the document name.
                    foreach (KeyValuePair<string, CustomTaskPane> kvp in _createdTaskPanes)
                    {
                        if (kvp.Value == pane)
                        {
                            taskPaneID = kvp.Key;
                        }
                    }

                    if (!string.IsNullOrEmpty(taskPaneID))
                    {
                        Log.Debug($"remove task pane from cache, id: {taskPaneID}");
                        _createdTaskPanes.Remove(taskPaneID);
                    }

                    // The pane is disposed last, after both removals, and errors are logged rather
                    // than thrown.
                    pane.Dispose();
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e);
            }
        }
        /// <summary>
        /// Helper method to update WebPaneViews
        /// </summary>
        /// <param name="ribbonID"></param>
        /// <param name="wDoc"></param>
        /// <param name="docURL"></param>
        /// <param name="docServer"></param>
        /// <param name="baseUrl"></param>
        private void GetDocUrl(string ribbonID, IWObject wDoc, out string docURL, out IWWeldaVoServer docServer, out string baseUrl)
        {
            // All outputs start empty, so a document without an id produces no server, base URL or
            // document URL.
            docServer = null;
            docURL = string.Empty;
            baseUrl = string.Empty;

            if (wDoc == null || string.IsNullOrEmpty(wDoc.ID))
            {
                return;
            }
            // Here we are determining document's server name and Base URL of task pane.
            // It will depend on proximity server or not : W-1014
            // e.g. For Browser URL will be http://server_host:8080/Restful/HTML/ and for SecureBrowser URL will https://server_host/Restful/HTML/
            docServer = WServerMgr.Instance.GetServer(wDoc);
            // The base URL comes from the document server's REST host; a null server passes null
            // on to the retriever.
            baseUrl = _customTaskPaneURLRetriever.DetermineBaseTaskPaneURL(docServer?.RestHostUrl);


            if (!string.IsNullOrEmpty(baseUrl))
            {
                // The button's URL template is filled with the document id; for example a template
                // "docs/{0}" and id "7" give "docs/7".
                string paneURLofButton = CustomTaskPaneURLRetriever.GetPaneURLForButton(ribbonID);
                if (!string.IsNullOrEmpty(paneURLofButton))
                {
                    docURL = string.Format(paneURLofButton, wDoc.ID);
                }
            }
            // A second format pass runs on the filled URL; a string with no placeholders left
            // comes out unchanged.
            if (!string.IsNullOrEmpty(baseUrl) && !string.IsNullOrEmpty(docURL))
            {
                // For some hosts (e.g. Word 2013), the base URL and document url should be combined
                // into two parameters.
                docURL = string.Format(docURL, wDoc.ID);
            }
        }
        private void SetDocWebCustomTaskPaneVisible(IWOfficeDocument officeDoc, string docURL, IWWeldaVoServer server, string baseUrl, CustomTaskPane docTaskPane)
        {
            // Nothing is done without a pane, a document wrapper and a non-empty file name.
            if (docTaskPane == null || officeDoc == null || string.IsNullOrEmpty(officeDoc.FullName))
            {
                return;
            }

            // Check whether the document is on FW and we can get WorkSite URL.
            if (docTaskPane.Control is DocWebControl docWebControl && server != null && _wsCmdMgr.IsServerReachable(server, true, true) &&
                server.IsConnected != IWEnumConnectionMode.iwOffline)
            {
                /// Here We have to always use document server's token
                docWebControl.InitDocumentUrl(baseUrl, docURL, server.Token, officeDoc.FullName);
                // Content is loaded only when the control is a web control and the server is
                // known, reachable and not offline; the document server's token is always used.
                docWebControl.PatchKeyboardFocus = true;

                docTaskPane.Visible = true;
            }
        }

        private void SetDocUserTaskPaneVisible(string ribbonID, IWOfficeDocument officeDoc, CustomTaskPane docTaskPane)
        {
            // The pane is shown first, and then the manager fills its control for this file.
            docTaskPane.Visible = true;
            _wsCmdMgr.OnAddOrUpdateCustomTaskPane(ribbonID, docTaskPane.Control, officeDoc.FullName);

        }

        private void UpdateCustomTaskPane(Presentation Pres)
        {
            // Nothing to update without a presentation or a manager.
            if (Pres == null || _wsCmdMgr == null)
            {
                return;
            }
            // Enter returns a count; only a positive count is paired with Leave in the finally
            // block.
            bool isTaskPaneCreated = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            Log.TraceEnter();

            try
            {
                // With no panes at all, no lookup is needed.
                if (_pptThisAddIn.CustomTaskPanes.Count == 0)
                {
                    Log.TraceExit();
                    return;
                }

                var fullName = Pres.FullName;

                // The same lower-cased key form as the cache inserts.
                string taskPaneId = fullName.ToLowerInvariant();
                CustomTaskPane taskPane = FindMatchingTaskPane(Pres, taskPaneId);
                if (taskPane != null)
                {
                    // The current visibility is kept; the update reloads content but never shows a
                    // hidden pane.
                    bool visible = taskPane.Visible;
                    DocWebControl docWebControl = taskPane.Control as DocWebControl;
                    if (docWebControl != null)
                    {
                        IWObject wDoc = OfficeFileInspector.GetDocumentOnlineObject(_pptThisAddIn.Application, Pres, Pres.FullName, _wsCmdMgr);

                        if (!string.IsNullOrEmpty(wDoc?.ID))
                        {
                            // Starts from the pane's current route path; it is rebuilt from the
                            // URL template when the server has a REST host URL.
                            string docURL = docWebControl.RoutePath;
                            // Check whether the document is on FW and we can get WorkSite URL.
                            if (_wsCmdMgr.ContextItems != null)
                            {
                                IWWeldaVoServer server = WServerMgr.Instance.GetServer(wDoc);

                                if (server != null && !string.IsNullOrEmpty(server.RestHostUrl))
                                {
                                    docURL = string.Format(CustomTaskPaneURLRetriever.GetPaneURLofExistingUrl(docURL), wDoc.ID);
                                }
                                if (server != null && _wsCmdMgr.IsServerReachable(server, true, true))
                                {
                                    // Only a visible web pane reloads its document URL with the
                                    // server's host and token.
                                    if (visible)
                                    {
                                        docWebControl.InitDocumentUrl(server.RestHostUrl, docURL, server.Token, Pres.FullName);
                                    }
                                    taskPane.Visible = visible;
                                }
                            }
                        }
                    }
                    else
                    {
                        IWAddinTaskPaneHost docUserTaskPaneHost = taskPane.Control as IWAddinTaskPaneHost;
                        if (docUserTaskPaneHost != null)
                        {
                            // A visible user pane host is pointed at the current file name and
                            // refreshed by the manager.
                            if (visible)
                            {
                                docUserTaskPaneHost.DocumentFullName = Pres.FullName;
                                _wsCmdMgr.OnAddOrUpdateCustomTaskPane(docUserTaskPaneHost.RibbonID,
                                    docUserTaskPaneHost as UserControl, Pres.FullName);
                            }
                            taskPane.Visible = visible;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged with the file name; event handling is still left in the
                // finally block.
                WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on updating the task pane : file : {Pres.FullName}");
            }
            finally
            {
                if (isTaskPaneCreated)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            Log.TraceExit();
        }

        private CustomTaskPane FindMatchingTaskPane(Presentation presentation, string taskPaneId)
        {
            // The cache key wins; a cached pane is returned even when presentation is null.
            if (_createdTaskPanes.TryGetValue(taskPaneId, out var matchingPane))
            {
                return matchingPane;
            }

            if (presentation == null)
            {
                return null;
            }

            // Otherwise the first pane whose window is the presentation's active window is
            // returned; a pane that throws while being inspected is skipped.
            foreach (CustomTaskPane customPane in _pptThisAddIn.CustomTaskPanes)
            {
                try
                {
                    DocumentWindow docWindow = customPane.Window as DocumentWindow;
                    if (docWindow != null && docWindow == presentation.Application.ActiveWindow)
                    {
                        return customPane;
                    }
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the task pane associated with a document as the document is closed
        /// </summary>
        /// <param name="Pres">PowerPoint document</param>
        /// <returns>true if a task pane is removed</returns>
        private bool RemoveCustomTaskPane(Presentation Pres)
        {
            // Runs when a presentation closes; nothing happens without a presentation or a
            // manager.
            if (Pres == null || _wsCmdMgr == null)
            {
                return false;
            }

            Log.TraceEnter();
            bool isTaskPaneCreated = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            string fileName = string.Empty;
            bool removed = false;

            CustomTaskPane customPane = null;
            try
            {
                // With no panes at all there is nothing to remove.
                if (_pptThisAddIn.CustomTaskPanes.Count == 0)
                {
                    Log.TraceExit();
                    return false;
                }

                fileName = Pres.FullName.ToLowerInvariant();

                // Only panes in the cache under this file's key are removed; a pane matched by
                // window alone stays.
                if (_createdTaskPanes.ContainsKey(fileName))
                {
                    customPane = _createdTaskPanes[fileName];
                }

                if (customPane != null)
                {
                    _pptThisAddIn.CustomTaskPanes.Remove(customPane);

                    // remove from cache
                    Log.Debug($"remove task pane from cache, id: {fileName}");
                    _createdTaskPanes.Remove(fileName);
                    removed = true;
                }
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and the result stays false.
                WProdCloudLog.PublishException(ExceptionType.Warning, e, $"Error on removing task pane: {fileName}");
            }
            finally
            {
                if (isTaskPaneCreated)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            Log.TraceExit($"Remove task id: {fileName}");
            // True only when a cached pane was removed from both the collection and the cache.
            return removed;
        }
        /// <summary>
        /// handle ConnectHost_OnOfficeFileOpened event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectHost_OnOfficeFileOpened(object sender, OfficeDocumentCallbackEventArgs e)
        {
            if (e.OfficeFile != null)
            {
                // The ribbon is refreshed only when it has loaded and PowerPoint is visible, fully
                // when the backstage view needs an update and otherwise just the add-in controls.
                if (_ribbon != null && _pptThisAddIn.Application.Visible == MsoTriState.msoTrue)
                {
                    if (_wsCmdMgr.Check4UpdateWBSView(false))
                    {
                        _ribbon.Invalidate();
                    }
                    else
                    {
                        _wsCmdMgr.InvalidateweldaVoRibbonControls();
                    }
                }
                Presentation nativeDoc = e.OfficeFile as Presentation;
                // The opened presentation is registered with the manager, which returns its file
                // information.
                IWAddinFile docInfo = _wsCmdMgr.GetOrAddWAddinFile(nativeDoc, nativeDoc.FullName);
                EnumFileType docType = docInfo.FileType;
                // For these two file types the offline pane is refreshed with the document's
                // server, which may be null if no server object exists.
                if (docType == EnumFileType.WD_FILE_WELDAVO || docType == EnumFileType.WD_FILE_OTHERS)
                {
                    UpdateAppCustomTaskPane(docInfo.WDocument?.Server);
                }
            }
        }
        /// <summary>
        /// handle ConnectHost_OnOfficeFileClose event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectHost_OnOfficeFileClose(object sender, OfficeDocumentCallbackEventArgs e)
        {
            if (e.OfficeFile != null)
            {
                // On close, only the pane cached for this presentation is removed.
                RemoveCustomTaskPane(e.OfficeFile as Presentation);
            }
        }

        /// <summary>
        /// handle ConnectHost_OnUpdateUI event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectHost_OnUpdateUI(object sender, OfficeUIEventArgs e)
        {
            try
            {
                // Updates are skipped when the ribbon has not loaded or PowerPoint is hidden;
                // errors are logged.
                if (_ribbon != null && _pptThisAddIn.Application.Visible == MsoTriState.msoTrue)
                {
                    // Ribbon-only updates refresh the add-in controls, backstage-only updates
                    // refresh the backstage view, and any other type checks the backstage view and
                    // then refreshes the controls.
                    if (e.UpdateUIType == EnumUIUpdateType.RibbonNoBackstage)
                        _wsCmdMgr.InvalidateweldaVoRibbonControls();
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
        public void ReplaceTaskPaneWithNewFileName(string strOldSaveAsFilename, string fileFullName)
        {
            Log.TraceEnter();

            // Either name empty, or the two names equal ignoring case, leaves the cache unchanged.
            if (string.IsNullOrEmpty(strOldSaveAsFilename) || string.IsNullOrEmpty(fileFullName))
            {
                return;
            }

            if (strOldSaveAsFilename.Equals(fileFullName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            CustomTaskPane customTaskPane = null;
            try
            {
                CustomTaskPaneCollection customTaskPanesCollection = _pptThisAddIn.CustomTaskPanes;
                // With no panes registered there is nothing to re-key.
                if (customTaskPanesCollection == null || customTaskPanesCollection.Count == 0)
                {
                    Log.TraceExit();
                    return;
                }

                // The pane moves from the old key to the new one; for example "old.pptx" becomes
                // "new.pptx", both lower-cased, so later lookups by the saved name find it.
                string fileName = strOldSaveAsFilename.ToLowerInvariant();
                if (_createdTaskPanes.ContainsKey(fileName))
                {
                    customTaskPane = _createdTaskPanes[fileName];
                    _createdTaskPanes.Remove(fileName);

                    fileName = fileFullName.ToLowerInvariant();
                    _createdTaskPanes[fileName] = customTaskPane;
                }
            }
            catch (Exception)
            { }
            // Any exception during re-keying is ignored, and the method simply returns.
            Log.TraceExit();
        }

        public void SetCustomTaskPaneMap(string name, CustomTaskPane pane)
        {
            // The name is stored as given, so callers must pass the lower-cased full file name for
            // the lookups elsewhere to match.
            _createdTaskPanes[name] = pane;
        }

        #region IDisposable

        /// <summary>
        /// Implements the Dispose method
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed because all cleanup runs through Dispose(true).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose all WShareCommandManager objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    // Base cleanup runs first, then the pane cache is cleared and released.
                    BaseDispose();

                    if (_createdTaskPanes != null)
                    {
                        _createdTaskPanes.Clear();
                        _createdTaskPanes = null;
                    }

                    if (_wsCmdMgr != null)
                    {
                        // Handlers are detached before the manager is disposed, so no event
                        // reaches this ribbon afterwards.
                        _wsCmdMgr.OnUpdateCommandUI -= CmdMgr_OnUpdateCommandUI;
                        _wsCmdMgr.OnFileUpdated -= CmdMgr_OnFileUpdated;
                        _wsCmdMgr.OnCommandFired -= CmdMgr_OnCommandFired;
                        _wsCmdMgr.Dispose();

                        _wsCmdMgr = null;
                    }

                    if (_connectHost != null)
                    {
                        // The same detach-then-dispose order applies to the connect host,
                        // including the shared file-updated handler.
                        _connectHost.OnOfficeFileOpened -= ConnectHost_OnOfficeFileOpened;
                        _connectHost.OnOfficeFileClose -= ConnectHost_OnOfficeFileClose;
                        _connectHost.OnOfficeFileUpdated -= CmdMgr_OnFileUpdated;
                        _connectHost.OnUpdateUI -= ConnectHost_OnUpdateUI;
                        _connectHost.Dispose();
                        _connectHost = null;
                    }

                    // The updates-info manager is disposed but its field stays set.
                    if (_wsUpdatesInfoMgr != null)
                        _wsUpdatesInfoMgr.Dispose();
                }
                disposed = true;
            }
        }

        public override void HideCustomTaskPane(string ribbonID)
        {
            try
            {
                // A document pane is looked up for the active document and removed; a null lookup
                // result is ignored by the removal.
                if (IsDocumentCustomTaskPane(ribbonID))
                {
                    RemoveDocumentCustomTaskPane(GetActiveDocumentCustomTaskPane(ribbonID));
                }
                else
                {
                    // Application panes are looked up by id and, if found, removed from the
                    // collection and disposed; errors are logged.
                    var customPane = AppCustomTaskPane.GetPane(ribbonID, Globals.ThisAddIn.CustomTaskPanes);
                    if (customPane != null)
                    {
                        _pptThisAddIn.CustomTaskPanes.Remove(customPane);
                        customPane.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e);
            }
        }

        #endregion IDisposable
    }
}

/*
 * Connects a Word add-in to the Office ribbon. It supplies the ribbon XML and answers Office's
 * ribbon callbacks (labels, images, enabled and visible state) by passing control IDs to a
 * CommandsManager built on demand. Button clicks and manager-fired commands all go through
 * OnWorkSiteActionMiddle, which tries, in order, document task panes, application task panes and
 * document upgrade before handing the command to the manager. InitializeAddInObjects creates the
 * manager, a ConnectWord host, a task-pane URL retriever and an updates-info manager, and
 * subscribes to their events. The handlers for those events refresh or remove task panes and
 * invalidate the ribbon as documents open, close or change. Task-pane work is wrapped in
 * EnterOfficeEventHandling and LeaveOfficeEventHandling, and Dispose removes the same event
 * handlers before releasing the manager and host.
 */
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work;
using weldaVo.Work.Integration.Objects;
using weldaVo.Work.Tools;
using weldaVo.WorkOfficeAddinRes.Properties;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using stdole;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;
using iWO = weldaVo.WorkOfficeAddinRes.Properties.Resources;
using MysCfg = Com.weldaVo.WorkOfficeAddIn.Properties.Settings;

namespace Com.weldaVo.WorkOfficeAddIn
{
	/// <summary>
	/// Ribbon customization for Word UI.
	/// </summary>
	[ComVisible(true)]
	[Guid("271BFF9A-24E8-4094-8E98-B175FB4E09BA")]
	public partial class WRibbon : WRibbonBase, IRibbonExtensibility, IDisposable, IWordRibbon
	{
		public WRibbon()
		{
			// Every later use of the Word Application and of the CustomTaskPanes collection goes
			// through this captured add-in instance.
			_wdThisAddIn = WdThisAddIn.Instance;
		}

		/// <summary>
		/// the load of the addin.
		/// </summary>
		internal void OnStartup()
		{
			// Locale setup runs before the add-in objects are created and before keys are bound,
			// so that all later work sees the initialized locale.
			ResourceInitializer.InitializeLocale();

			// GetCustomUI may already have built the add-in objects by the time startup runs, so
			// they are created here only if they are still missing.
			if (_connectHost == null)
			{
				InitializeAddInObjects();
			}

			// This is checked again because InitializeAddInObjects catches and logs its own
			// failures and can leave the host null.
			if (_connectHost != null)
			{
				_connectHost.OnStartup();
				// The host's own startup runs before the offline sync step, and both are skipped
				// when no host could be created.
				this.SyncOfflineOnStartup();
			}

			// Performs any necessary one-time initialization.
			KeyboardBinding();

			// The checkpoint is emitted last, after initialization and key binding are done, even
			// if either of them failed internally.
			WGlobals.FeatureCheckpoint2.EmitOnComplete(EnumCheckpointEnabledFeature.ecefAddinAttached);
		}

		/// <summary>
		/// Check whether it can check offline documents after the addin is loaded
		/// </summary>
		/// <returns>true, if it can check offline documents</returns>
		protected override bool CanSyncOfflineOnStartup()
		{
			// A Word instance whose application window is not visible returns false here.
			return Globals.ThisAddIn.Application.Visible;
		}

		private bool ResetNormalTemplate()
		{
			// Decides whether KeyboardBinding puts the Normal template's Saved flag back once the
			// keys are bound.
			return (_wsCmdMgr.IsOptionEnabled("integration", "ResetWordTemplatesAfterKeyboardBinding", true));
		}

		/// <summary>
		/// binding keys for Save and Open documents.
		/// </summary>
		protected void KeyboardBinding()
		{
			// Binding keys can change the Normal template and clear its Saved flag. The flag is
			// captured first so it can be restored, and the template is only read when the option
			// asks for that.
			bool bResetNormalTemplate = ResetNormalTemplate();
			Template templateObject = null;
			bool bTemplataAsSaved = true;
			if (bResetNormalTemplate)
			{
				templateObject = _wdThisAddIn.Application.NormalTemplate;
				bTemplataAsSaved = templateObject.Saved;
			}

			try
			{
				// If binding the open keys throws, binding the save keys is skipped. The exception
				// is logged as critical and not rethrown, so startup carries on.
				BindFileOpenKeys();
				BindFileSaveKeys();
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex, nameof(KeyboardBinding));
			}

			if (bResetNormalTemplate)
			{
				// The flag is written only when binding actually changed it, which leaves the
				// template marked unchanged as it was before.
				if (bTemplataAsSaved != templateObject.Saved)
				{
					templateObject.Saved = bTemplataAsSaved;
				}
			}
		}

		/// <summary>
		/// the unload of the addin.
		/// </summary>
		internal void OnShutdown()
		{
			// Do one-time cleanup. 
			BaseShutdown();

			if (_connectHost != null)
			{
				// The base shutdown runs before the host's shutdown. A host that was never created
				// is simply skipped.
				_connectHost.OnShutdown();
			}
		}

		/// <summary>
		/// the unload of the addin.
		/// </summary>
		protected void Shutdown()
		{
			// Thin wrapper: shutdown logic lives only in OnShutdown.
			OnShutdown();
		}

		/// <summary>
		/// the load of the addin.
		/// </summary>
		protected void Startup()
		{
			// Thin wrapper: startup logic lives only in OnStartup.
			OnStartup();
		}

		/// <summary>
		/// retrieve the customization file
		/// for the current addin.
		/// </summary>
		protected override string GetCustomizableRibbonFileName()
		{
			// Name of the ribbon XML file that can be customized; the default copy is described by
			// the two overrides below.
			return "imWordRibbon.15.xml";
		}

		protected override string GetDefaultRibbonResourceName()
		{
			// Manifest resource name of the built-in ribbon XML, resolved against the assembly
			// returned just below.
			return "Com.weldaVo.WorkOfficeAddIn.configs.imWordRibbon.15.xml";
		}

		protected override Assembly GetDefaultRibbonResourceAssembly()
		{
			// The default ribbon XML is embedded in this add-in's own assembly.
			return Assembly.GetExecutingAssembly();
		}

		/// <summary>
		///     Handles loading ribbons from the project resources into
		///     the Word environment.
		/// </summary>
		/// <param name="RibbonID">The name of the ribbon to load.</param>
		/// <returns>The ribbon markup, or an empty string if the add-in is not supported.</returns>
		public string GetCustomUI(string RibbonID)
		{
			// The add-in objects are created here so that ribbon callbacks arriving after the XML
			// is loaded find a manager. When the patcher reports the add-in as unsupported for
			// version 15, an empty string is returned and no custom ribbon is shown.
			if (Patcher.BaseOfficeAppPatcher.IsAddinSupported(_wdThisAddIn.Application, 15))
			{
				InitializeAddInObjects();
				return GetResourceText(GetResourceFile());
			}

			return string.Empty;
		}

		/// <summary>
		/// Maps each supported WordRibbonButtons value to the control ID the manager knows and asks
		/// whether that control is enabled. For example, Save_As maps to "weldaVo.WorkSiteSaveAs".
		/// A missing manager, or a value outside the five mapped cases, gives false, and the
		/// unmapped case is also logged as an error.
		/// </summary>
		public bool CanClickButton(WordRibbonButtons button)
		{
			if (_wsCmdMgr == null)
			{
				return false;
			}

			bool bRet = false;

			switch (button)
			{
				case WordRibbonButtons.Open:
					{
						bRet = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteOpen");
					}
					break;
				case WordRibbonButtons.Save_As:
					{
						bRet = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAs");
					}
					break;
				case WordRibbonButtons.Save_And_Sync:
					{
						bRet = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSavenSync");
					}
					break;
				case WordRibbonButtons.SaveAs_Version:
					{
						bRet = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsVersion");
					}
					break;
				case WordRibbonButtons.Convert_PDF:
					{
						bRet = _wsCmdMgr.GetWControlEnabled("weldaVo.WorkSiteSaveAsFixedFormatDoc");
					}
					break;
				default:
					Log.Error(string.Format($"clicking ribbon button {button} is not supported"));
					break;
			}

			return bRet;
		}

		/// <summary>
		/// CanClickButton acts as the gate, so a disabled or unmapped button returns false without
		/// running anything. The switch below needs no default for that reason.
		/// </summary>
		public bool ClickButton(WordRibbonButtons button)
		{
			Log.TraceEnter();
			if (!CanClickButton(button))
			{
				Log.TraceExit("false");
				return false;
			}

			switch (button)
			{
				case WordRibbonButtons.Open:
					{
						// Clicks made from code take the same path as ribbon clicks, so the
						// task-pane and upgrade handling applies here too.
						OnWorkSiteActionMiddle("weldaVo.WorkSiteOpen");
					}
					break;
				case WordRibbonButtons.Save_As:
					{
						OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAs");
					}
					break;
				case WordRibbonButtons.Save_And_Sync:
					{
						OnWorkSiteActionMiddle("weldaVo.WorkSiteSavenSync");
					}
					break;
				case WordRibbonButtons.SaveAs_Version:
					{
						OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsVersion");
					}
					break;
				case WordRibbonButtons.Convert_PDF:
					{
						OnWorkSiteActionMiddle("weldaVo.WorkSiteSaveAsFixedFormatDoc");
					}
					break;
			}

			Log.TraceExit("true");
			return true;
		}

		/// <summary>
		/// The ribbon is stored only when a manager exists. Both UI-update handlers check _ribbon
		/// before invalidating, so if the manager was missing at load they never invalidate.
		/// </summary>
		public void OnRibbonLoaded(IRibbonUI ribbon)
		{
			Log.TraceEnter();
			if (_wsCmdMgr != null)
			{
				_ribbon = ribbon;
				_wsCmdMgr.OnRibbonLoaded(ribbon);
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Looks the image up by ID for the current UI culture. Icons are converted to bitmaps, and
		/// anything else is cast to Bitmap and given a transparent background. Any failure,
		/// including a resource that is neither an Icon nor a Bitmap, is logged and null is
		/// returned.
		/// </summary>
		public IPictureDisp getImages(string imageID)
		{
			IPictureDisp pd = null;
			try
			{
				ResourceManager rm = weldaVo.WorkOfficeAddIn.Properties.Resources.ResourceManager;
				if (rm != null)
				{
					object img = rm.GetObject(imageID, CultureInfo.CurrentUICulture);
					if (img != null)
					{
						Image im;
						Icon icon = img as Icon;
						if (icon != null)
						{
							im = icon.ToBitmap();
						}
						else
						{
							Bitmap bitmap = (Bitmap)img;
							bitmap.MakeTransparent();
							im = bitmap;
						}
						pd = MyHost.Convert(im);
						// The Image built here is disposed once it has been converted to an
						// IPictureDisp.
						im?.Dispose();
					}
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"imageID : {imageID}");
			}
			return pd;
		}

		/// <summary>
		/// Returns null before the manager exists. The control ID is passed through
		/// PreprocessRibbonID, as in all the WControl callbacks, before the manager looks it up.
		/// </summary>
		public IPictureDisp GetWControlImage(IRibbonControl ribbonControl)
		{
			IPictureDisp pd = null;
			if (_wsCmdMgr == null)
			{
				return null;
			}

			try
			{
				Image img = _wsCmdMgr.GetWControlImage(PreprocessRibbonID(ribbonControl));

				if (img != null)
				{
					pd = MyHost.Convert(img);
				}

				img?.Dispose();
			}
			catch (Exception e)
			{
				// PreprocessRibbonID is called again here only to put the ID into the log entry.
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"GetWControlImage: id: {PreprocessRibbonID(ribbonControl)}");
			}

			return pd;
		}

		/// <summary>
		/// Like the other WControl text getters, this returns an empty string while the manager is
		/// missing, so Office shows the control with no text until initialization has happened.
		/// </summary>
		public string GetWControlLabel(IRibbonControl ribbonControl)
		{
			if (_wsCmdMgr == null)
			{
				return string.Empty;
			}

			return _wsCmdMgr.GetWControlLabel(PreprocessRibbonID(ribbonControl));
		}

		public string GetWControlContent(IRibbonControl ribbonControl)
		{
			if (_wsCmdMgr == null)
			{
				return string.Empty;
			}

			return _wsCmdMgr.GetWControlContent(PreprocessRibbonID(ribbonControl));
		}

		public string GetWSHelperText(IRibbonControl ribbonControl)
		{
			if (_wsCmdMgr == null)
			{
				return string.Empty;
			}

			return _wsCmdMgr.GetWControlHelperText(PreprocessRibbonID(ribbonControl));
		}

		/// <summary>
		/// Alias of GetWSHelperText, so ribbon XML can use either callback name and get the same
		/// text.
		/// </summary>
		public string GetWControlHelperText(IRibbonControl ribbonControl)
		{
			return GetWSHelperText(ribbonControl);
		}

		public string GetWControlScreentip(IRibbonControl ribbonControl)
		{
			if (_wsCmdMgr == null)
			{
				return string.Empty;
			}

			return _wsCmdMgr.GetWControlScreentip(PreprocessRibbonID(ribbonControl));
		}

		public string GetWControlSupertip(IRibbonControl ribbonControl)
		{
			if (_wsCmdMgr == null)
			{
				return string.Empty;
			}

			return _wsCmdMgr.GetWControlSupertip(PreprocessRibbonID(ribbonControl));
		}

		public string GetWControlDescription(IRibbonControl ribbonControl)
		{
			if (_wsCmdMgr == null)
			{
				return string.Empty;
			}

			return _wsCmdMgr.GetWControlDescription(PreprocessRibbonID(ribbonControl));
		}

		/// <summary>
		/// Without a manager, every WControl control is reported as disabled.
		/// </summary>
		public bool GetWControlEnabled(IRibbonControl ribbonControl)
		{
			if (_wsCmdMgr == null)
			{
				return false;
			}

			return _wsCmdMgr.GetWControlEnabled(PreprocessRibbonID(ribbonControl));
		}

		/// <summary>
		/// Without a manager, every WControl control is reported as hidden.
		/// </summary>
		public bool GetWControlVisible(IRibbonControl ribbonControl)
		{
			bool bRet = false;

			if (_wsCmdMgr == null)
			{
				return bRet;
			}

			return _wsCmdMgr.GetWControlVisible(PreprocessRibbonID(ribbonControl));
		}

		/// <summary>
		/// Runs when the backstage closes. It clears the manager's backstage flag and then
		/// refreshes, in order, the window caption, the current document's task pane and the
		/// weldaVo ribbon controls. Exceptions are logged as critical.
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
				// Called with no document and an empty name. The result may be null, which the
				// null-conditional access below allows for.
				IWAddinFile addInFile = _wsCmdMgr.GetOrAddWAddinFile(null, string.Empty);

				_connectHost.UpdateWindowCaption(addInFile);

				UpdateCustomTaskPane(addInFile?.Object as Document);

				_wsCmdMgr.InvalidateweldaVoRibbonControls();
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, nameof(OnBackStageHide));
			}
			Log.TraceExit();
		}

		/// <summary>
		/// The only work is setting the manager's backstage flag. The matching hide handler does
		/// the refreshing.
		/// </summary>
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
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, nameof(OnBackStageShow));
			}
			Log.TraceExit();
		}
		/// <summary>
		/// The wrapper is created once. GetCommandsManager runs first so that the wrapper receives
		/// a manager created on demand, and the wrapper keeps a reference back to this ribbon.
		/// </summary>
		public WrapCommandsManager GetWrapCommandsManager()
		{
			if (_wsWrpCmdMgr == null)
			{
				GetCommandsManager();
				_wsWrpCmdMgr = new WrapCommandsManager(_wsCmdMgr) { CalledRibbon = this };
			}

			return _wsWrpCmdMgr;
		}

		/// <summary>
		/// Builds the add-in objects on first use, so callers outside the ribbon callbacks can get
		/// the manager before Office has asked for the ribbon.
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
		/// Handles built-in Office commands that the XML redirects here. The raw control ID, not
		/// the preprocessed one, and Word's visibility are passed on. CancelDefault is passed by
		/// reference so the manager can stop Word's own command, and the operation outputs are
		/// discarded.
		/// </summary>
		public void OnMSOfficeAction(IRibbonControl ribbonControl, ref bool CancelDefault)
		{
			if (_wsCmdMgr == null)
			{
				return;
			}

			IWEnumAttemptFileOperation opAttempted = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
			IWAddinFiles newAddinFiles = null;
			object extendedData = null;


			bool visible = _wdThisAddIn.Application.Visible;
			_wsCmdMgr.OnMSOfficeAction(ribbonControl.Id, visible, ref opAttempted, out newAddinFiles, out extendedData, ref CancelDefault);
		}

		/// <summary>
		/// Ribbon entry point for weldaVo commands. The ID is preprocessed before dispatch, while
		/// failures are logged with the raw control ID.
		/// </summary>
		public void OnWorkSiteAction(IRibbonControl ribbonControl)
		{

			if (_wsCmdMgr == null)
			{
				return;
			}
			try
			{

				string ribbonControlId = PreprocessRibbonID(ribbonControl);
				OnWorkSiteActionMiddle(ribbonControlId);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}
		}


		/// <summary>
		/// The base handler runs first. Then each specialized handler returns true when it has
		/// consumed the ID, which ends the chain; only IDs that none of them claims reach the
		/// manager's OnCommandAction.
		/// </summary>
		public override void OnWorkSiteActionMiddle(string ribbonControlId)
		{
			base.OnWorkSiteActionMiddle(ribbonControlId);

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

			IWEnumAttemptFileOperation opAttempted = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
			IWAddinFiles newAddinFiles = null;
			object extendedData = null;
			bool visible = _wdThisAddIn.Application.Visible;
			// The out values describing the file operation and any new files are not used after
			// the command runs.
			_wsCmdMgr.OnCommandAction(ribbonControlId, visible, ref opAttempted, out newAddinFiles, out extendedData);
		}

		/// <summary>
		/// Tries the online-document compare first and falls back to the manager's general compare,
		/// with no extra arguments, only when that path did not apply.
		/// </summary>
		public void OnCompareAction(IRibbonControl ribbonControl)
		{
			if (_wsCmdMgr == null)
			{
				return;
			}
			try
			{
				string ribbonControlId = PreprocessRibbonID(ribbonControl);

				if (!OnSmartCompareAction())
				{
					_wsCmdMgr.OnCompareAction(ribbonControlId, null, null);
				}

			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}
		}

		/// <summary>
		/// Returns true only when the active document exists and is classified as Online. In that
		/// case it returns true even if no online object was found, and TaskPanelCompare then
		/// receives a null ID.
		/// </summary>
		private bool OnSmartCompareAction()
		{
			bool bRet = false;
			using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddIn.Application))
			{
				using (IWOfficeDocument officeDoc = officeApplication.ActiveDocument)
				{
					if (officeDoc != null && OfficeFileInspector.GetFileType(_wdThisAddIn.Application, officeDoc.NativeObject, officeDoc.FullName) == EnumFileType.Online)
					{
						IWObject docObj = OfficeFileInspector.GetDocumentOnlineObject(_wdThisAddIn.Application, officeDoc.NativeObject,
							officeDoc.FullName, _wsCmdMgr);

						// the selected file could be another version of the active document,
						// TaskPanelCompare will check if the selected file is different version of the active document, and compare them if true
						_wsCmdMgr.TaskPanelCompare(docObj?.ID, string.Empty);
						bRet = true;
					}
				}

			}

			return bRet;
		}

		/// <summary>
		/// The WBS callbacks pass the whole IRibbonControl to the manager. Any exception is logged
		/// with the control ID and the default (false, empty or null) is returned.
		/// </summary>
		public bool GetWBSControlEnabled(IRibbonControl ribbonControl)
		{
			bool bRet = false;
			try
			{
				bRet = _wsCmdMgr.GetWBSControlEnabled(ribbonControl);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}
			return bRet;
		}

		public bool GetWBSControlVisible(IRibbonControl ribbonControl)
		{
			bool bRet = false;
			try
			{
				bRet = _wsCmdMgr.GetWBSControlVisible(ribbonControl);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}


			return bRet;
		}

		/// <summary>
		/// Pressed state for toggle controls; an exception reports the control as not pressed.
		/// </summary>
		public bool GetWBSControlPressed(IRibbonControl ribbonControl)
		{
			bool bRet = false;

			try
			{
				bRet = _wsCmdMgr.GetWBSControlPressed(ribbonControl);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}

			return bRet;
		}

		public string GetWBSControlSupertip(IRibbonControl ribbonControl)
		{
			string sRet = string.Empty;
			try
			{
				sRet = _wsCmdMgr.GetWBSControlSupertip(ribbonControl);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}


			return sRet;
		}

		public string GetWBSControlScreentip(IRibbonControl ribbonControl)
		{
			string sRet = string.Empty;
			try
			{
				sRet = _wsCmdMgr.GetWBSControlScreentip(ribbonControl);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}


			return sRet;
		}

		/// <summary>
		/// Each label lookup is also written to the debug log with its result, including the empty
		/// string returned after a failure.
		/// </summary>
		public string GetWBSControlLabel(IRibbonControl ribbonControl)
		{
			string sRet = string.Empty;

			try
			{
				sRet = _wsCmdMgr.GetWBSControlLabel(ribbonControl);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}
			Log.Debug($"id : {ribbonControl.Id}, return : {sRet}");
			return sRet;
		}

		public IPictureDisp GetWBSControlImage(IRibbonControl ribbonControl)
		{
			Image img = null;
			try
			{
				img = _wsCmdMgr.GetWBSControlImage(ribbonControl);
				if (img == null)
				{
					return null;
				}

				// A control whose Tag is "fixdpi", compared without regard to case, has its image
				// converted in the second Convert mode. The source image is disposed after the
				// conversion.
				IPictureDisp pd = MyHost.Convert(img, string.Compare(ribbonControl.Tag, "fixdpi", StringComparison.OrdinalIgnoreCase) == 0);
				img.Dispose();

				return pd;
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}
			return null;
		}

		/// <summary>
		/// As with labels, the helper text that is returned is logged at debug level for each call.
		/// </summary>
		public string GetWBSControlHelperText(IRibbonControl ribbonControl)
		{
			string sRet = string.Empty;
			try
			{
				sRet = _wsCmdMgr.GetWBSControlHelperText(ribbonControl);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}
			Log.Debug($"id : {ribbonControl.Id}, return : {sRet}");
			return sRet;
		}

		/// <summary>
		/// Forwards the raw control ID and Word's visibility to the manager; the file-operation
		/// outputs are discarded.
		/// </summary>
		public void OnWBSControlAction(IRibbonControl ribbonControl)
		{
			try
			{
				IWEnumAttemptFileOperation opAttempted = IWEnumAttemptFileOperation.IW_ATTEMPT_OPERATION_NONE;
				IWAddinFiles newAddinFiles = null;
				object extendedData = null;
				_wsCmdMgr.OnWBSControlAction(ribbonControl.Id, _wdThisAddIn.Application.Visible,
					ref opAttempted, out newAddinFiles, out extendedData);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}
		}

		/// <summary>
		/// Passes the new toggle state to the manager; exceptions are logged with the control ID.
		/// </summary>
		public void OnWBSControlPressed(IRibbonControl ribbonControl, bool pressed)
		{
			try
			{
				_wsCmdMgr.OnWBSControlPressed(ribbonControl, pressed);
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"id : {ribbonControl.Id}");
			}
		}

		/// <summary>
		/// Instantiate the Add-In's commands manager object and WBS windows (managers).
		/// </summary>
		private void InitializeAddInObjects()
		{
			// Each object is created only when its field is null, so GetCustomUI, OnStartup and
			// GetCommandsManager can all call this method. The manager is built first because
			// ConnectWord needs it. An exception skips the objects that come after it and is
			// logged instead of thrown, and the elapsed time is written to the trace on exit.
			Log.TraceEnter();
			var dtAppLaunchTime = DateTime.UtcNow;
			try
			{
				if (_wsCmdMgr == null)
				{
					_wsCmdMgr = new CommandsManager();
					_wsCmdMgr.Initialize(_wdThisAddIn.Application, _wdThisAddIn.Application.Name, _wdThisAddIn.Application.Version, _wdThisAddIn.CommandExtensibility, WORD_ID);
					_wsCmdMgr.OnUpdateCommandUI += CmdMgr_OnUpdateCommandUI;
					_wsCmdMgr.OnFileUpdated += CmdMgr_OnFileUpdated;
					_wsCmdMgr.OnCommandFired += CmdMgr_OnCommandFired;
				}

				if (_connectHost == null)
				{
					_connectHost = new ConnectWord(_wdThisAddIn, _wsCmdMgr);
					_connectHost.OnOfficeFileOpened += ConnectHost_OnOfficeFileOpened;
					_connectHost.OnOfficeFileClose += ConnectHost_OnOfficeFileClose;
					// The host's file-updated event shares the manager's handler, so both sources
					// refresh task panes the same way.
					_connectHost.OnOfficeFileUpdated += CmdMgr_OnFileUpdated;
					_connectHost.OnUpdateUI += ConnectHost_OnUpdateUI;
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
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, this.ToString());
			}
			Log.TraceExit($"Automation: InitializeAddInObjects, time : {(DateTime.UtcNow - dtAppLaunchTime).TotalMilliseconds} ms");
		}

		/// <summary>
		/// After a save-as, the document's web task pane is pointed at the new file name. Empty
		/// names and names that only differ in case are ignored. Only the first DocWebControl whose
		/// stored name matches the old name, ignoring case, is updated, and it stores the new name
		/// lower-cased.
		/// </summary>
		public void ReplaceTaskPaneWithNewFileName(string strOldSaveAsFilename, string fileFullName)
		{
			Log.TraceEnter();
			if (String.IsNullOrEmpty(strOldSaveAsFilename) || String.IsNullOrEmpty(fileFullName))
				return;
			if (strOldSaveAsFilename.Equals(fileFullName, StringComparison.OrdinalIgnoreCase))
				return;

			try
			{
				CustomTaskPaneCollection customTaskPanes = _wdThisAddIn.CustomTaskPanes;
				if (customTaskPanes == null || customTaskPanes.Count == 0)
				{
					Log.TraceExit();
					return;
				}

				// Exceptions in this loop are swallowed without logging.
				foreach (CustomTaskPane taskPane in _wdThisAddIn.CustomTaskPanes)
				{
					DocWebControl docWebControl = taskPane.Control as DocWebControl;
					if (docWebControl != null && !String.IsNullOrEmpty(docWebControl.DocumentFullName) &&
						docWebControl.DocumentFullName.Equals(strOldSaveAsFilename, StringComparison.OrdinalIgnoreCase))
					{
						docWebControl.DocumentFullName = fileFullName.ToLowerInvariant();
						break;
					}
				}
			}
			catch (Exception)
			{
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Handles the OnFileUpdated event of the CmdMgr control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="OfficeDocumentCallbackEventArgs"/> instance containing the event data.</param>
		private void CmdMgr_OnFileUpdated(object sender, OfficeDocumentCallbackEventArgs e)
		{
			// There are three paths. If the event carries a document, that document's pane is
			// refreshed. If it carries only a name and that file is not open, the first matching
			// pane is looked for and removed. If neither path touched a pane, the active
			// document's pane is refreshed instead.
			bool isDocumentPaneUpdated = false;
			if (e.OfficeFile != null)
			{
				isDocumentPaneUpdated = true;
				UpdateCustomTaskPane(e.OfficeFile as Document);
			}
			else if (!string.IsNullOrEmpty(e.FileFullName) && !IsFileOpened(e.FileFullName))
			{
				try
				{
					foreach (CustomTaskPane customTaskPane in _wdThisAddIn.CustomTaskPanes)
					{
						// The first matching pane is removed and the loop stops. Removing an item
						// from the collection while still looping over it would break the
						// enumeration.
						if (IsMatchedDocPane(customTaskPane, e.OfficeFile as Document))
						{
							isDocumentPaneUpdated = true;
							_wdThisAddIn.CustomTaskPanes.Remove(customTaskPane);
							break;
						}
					}
				}
				catch (Exception ex)
				{
					WProdCloudLog.PublishException(ExceptionType.Critical, ex, nameof(CmdMgr_OnFileUpdated));
				}
			}

			if (!isDocumentPaneUpdated)
			{
				// Fallback path: the active document, which may be null, is wrapped and passed on,
				// and UpdateCustomTaskPane ignores a null document.
				using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddIn.Application))
				{
					using (IWOfficeDocument officeDoc = officeApplication.ActiveDocument)
					{
						UpdateCustomTaskPane(officeDoc?.NativeObject as Document);
					}
				}
			}
		}
		/// <summary>
		/// A file counts as open when the document factory can build a wrapper for that name. The
		/// wrapper is disposed at once, because only whether it exists matters.
		/// </summary>
		private bool IsFileOpened(string fileFullName)
		{
			bool bRet = false;
			using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddIn.Application))
			{
				using (IWOfficeDocument officeDoc = WOfficeDocumentFactory.CreateOfficeDocument(officeApplication, fileFullName, true))
				{
					if (officeDoc != null)
					{
						bRet = true;
					}
				}
			}

			return bRet;
		}
		/// <summary>
		/// Handles the OnUpdateCommandUI event of the CmdMgr control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void CmdMgr_OnUpdateCommandUI(object sender, EventArgs e)
		{
			// Nothing happens until the ribbon has been loaded. When Check4UpdateWBSView is true,
			// the whole ribbon is invalidated, but only if more than one document is open.
			// Otherwise only the weldaVo controls are invalidated. For example,
			// Check4UpdateWBSView true with one document open invalidates nothing and leaves focus
			// alone. Whenever a window was fetched, it gets focus back and the COM reference is
			// released.
			try
			{
				if (_ribbon == null)
				{
					return;
				}
				Window activeWindow = null;
				if (_wsCmdMgr.Check4UpdateWBSView())
				{
					// more than one open document
					if (BaseOfficeAppPatcher.GetDocumentCount(_wdThisAddIn.Application, true) > 1)
					{
						activeWindow = TryGetActiveWindow();
						_ribbon.Invalidate();
					}
				}
				else
				{
					activeWindow = TryGetActiveWindow();
					_wsCmdMgr.InvalidateweldaVoRibbonControls();
				}

				if (activeWindow != null)
				{
					activeWindow.SetFocus();
				}
				// Releases the COM reference to the window, which can be null when no window was
				// fetched or Word had none.
				ComUtil.ComRelease(activeWindow);
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex, nameof(CmdMgr_OnUpdateCommandUI));
			}
		}

		/// <summary>
		/// Reading ActiveWindow can throw when Word has no document window. The exception is turned
		/// into a null result so callers only need a null check.
		/// </summary>
		private Window TryGetActiveWindow()
		{
			Window activeWindow = null;
			try
			{
				activeWindow = _wdThisAddIn.Application.ActiveWindow;
			}
			catch
			{
				// no-op
			}

			return activeWindow;
		}
		/// <summary>
		/// Handles the OnCommandFired event of the CmdMgr control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="CommandIDArgs"/> instance containing the event data.</param>
		private void CmdMgr_OnCommandFired(object sender, CommandIDArgs e)
		{
			// Commands raised by the manager go back through the same chain as ribbon clicks.
			// Empty IDs are ignored.
			string commandID = e.CommandID;

			if (!string.IsNullOrEmpty(commandID))
			{
				OnWorkSiteActionMiddle(commandID);
			}
		}

		/// <summary>
		/// Web-based document panes are checked before user-control panes. False means the ID
		/// belongs to neither, so OnWorkSiteActionMiddle goes on to the next handler.
		/// </summary>
		private bool AddDocumentCustomTaskPane(string ribbonID)
		{
			if (_wsCmdMgr == null)
			{
				return false;
			}

			if (CustomTaskPaneURLRetriever.IsPaneAvailableForButton(ribbonID))
			{
				return AddDocWebCustomTaskPane(ribbonID);
			}

			if (DocUserCustomTaskPane.IsPaneAvailableForButton(ribbonID))
			{
				return AddDocUserCustomTaskPane(ribbonID);
			}

			return false;
		}

		/// <summary>
		/// Every path returns true, so the ID counts as handled even when there is no document, no
		/// online object or an error. With no open file the user gets a message. The active
		/// document is taken from protected view when that is active. Non-clause-finder buttons
		/// need an online object ID. An existing pane is reused only if it lives in the active
		/// window. The finally block always disposes the document wrapper and leaves event handling
		/// only if it was entered.
		/// </summary>
		private bool AddDocWebCustomTaskPane(string ribbonID)
		{
			bool isOfficeEventHandlingEntered = false;
			IWOfficeDocument officeDoc = null;
			try
			{
				// EnterOfficeEventHandling returns a count, and a positive count records that
				// LeaveOfficeEventHandling must be called in finally.
				isOfficeEventHandlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;
				if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
				{
					using (new EnableThemingInScope(true))
					{
						iwMessageBox.Show(string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT, LocalizableResources.IDS_DOCUMENT),
							LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					return true;
				}

				object activePvw = null;

				if ((officeDoc = GetActiveDocumentWithProtectedView(out activePvw)) == null)
				{
					return true;
				}
				var officeObject = OfficeFileInspector.GetDocumentOnlineObject(_wdThisAddIn.Application, officeDoc.NativeObject,
					officeDoc.FullName, _wsCmdMgr);

				// Clause-finder IDs, matched by prefix without regard to case, may go ahead
				// without an online object ID and may fall back to the preferred server.
				var clauseFinder = ribbonID.StartsWith("weldaVo.ClauseFinder", StringComparison.OrdinalIgnoreCase);
				if (!clauseFinder && string.IsNullOrEmpty(officeObject?.ID))
				{
					return true;
				}

				GetDocUrl(ribbonID, officeObject, clauseFinder, out var docURL, out var docServer, out var baseURL);

				var docTaskPane = FindMatchTaskPane(officeDoc);
				// The pane window is read dynamically. A pane that exists for this document but
				// belongs to a different window than the active one is removed and disposed so it
				// can be recreated in the right window.
				if (docTaskPane != null && ((dynamic)docTaskPane.Window).Hwnd != _wdThisAddIn.Application.ActiveWindow.Hwnd)
				{
					RemoveDocumentCustomTaskPane(docTaskPane);
					docTaskPane = null;
				}

				if (docTaskPane == null)
				{
					docTaskPane = CreateCustomTaskPane(officeDoc, activePvw, docURL, docServer, ribbonID);
				}
				else
				{
					docTaskPane.Visible = true;
					// A reused pane is shown and its web control is told which button opened it
					// now.
					if (docTaskPane.Control is DocWebControl webControl)
					{
						webControl.RibbonID = ribbonID;
					}
				}

				SetDocWebCustomTaskPaneVisible(officeDoc, activePvw, clauseFinder, docURL, docServer, baseURL, docTaskPane);

				return true;
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on adding task pane: file : {officeDoc?.FullName}");
				if (officeDoc != null)
				{
					string sMessage = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, officeDoc.FullName);
					using (new EnableThemingInScope(true))
					{
						iwErrorBox.Show(sMessage, e, null, null, true);
					}
				}

				return true;
			}
			finally
			{
				officeDoc?.Dispose();

				if (isOfficeEventHandlingEntered)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
			}
		}
		/// <summary>
		/// The doc parameter is dynamic, so callers can pass a Word Document or a document wrapper,
		/// and FullName and ActiveWindow are resolved at run time. Stored document names are
		/// compared without regard to case, and where a name is missing the pane's window is
		/// compared with the document's active window. The checks are tried in turn and the first
		/// success returns true. Any exception, for example from a null document, gives false.
		/// </summary>
		private bool IsMatchedDocPane(CustomTaskPane taskPane, dynamic doc)
		{
			try
			{
				DocWebControl docTaskPaneControl = (taskPane.Control as DocWebControl);
				IWAddinTaskPaneHost taskPaneHost = taskPane.Control as IWAddinTaskPaneHost;
				// Panes hosting other kinds of controls never match a document.
				if (docTaskPaneControl == null && taskPaneHost == null)
				{
					return false;
				}

				if (!string.IsNullOrEmpty(docTaskPaneControl?.DocumentFullName))
				{
					if (docTaskPaneControl.DocumentFullName.Equals(doc?.FullName, StringComparison.OrdinalIgnoreCase))
						return true;
				}
				else if (docTaskPaneControl != null && taskPane.Window == doc.ActiveWindow)
				{
					return true;
				}

				if (!string.IsNullOrEmpty(taskPaneHost?.DocumentFullName))
				{
					if (taskPaneHost.DocumentFullName.Equals(doc.FullName, StringComparison.OrdinalIgnoreCase))
						return true;
				}
				else if (taskPane.Window == doc.ActiveWindow)
				{
					return true;
				}
			}
			catch
			{
				// no-op
			}

			return false;
		}

		/// <summary>
		/// Unlike the web pane, a user pane is never reused. Any pane already matching the document
		/// is removed first, a new one is created, and a handler removes and disposes it as soon as
		/// it is hidden, so closing it destroys it. This method always returns true once reached.
		/// </summary>
		private bool AddDocUserCustomTaskPane(string ribbonID)
		{
			bool isOfficeEventHandlingEntered = false;
			IWOfficeDocument officeDoc = null;
			try
			{
				isOfficeEventHandlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;
				if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
				{
					using (new EnableThemingInScope(true))
					{
						iwMessageBox.Show(string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT, LocalizableResources.IDS_DOCUMENT),
							LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					return true;
				}

				if ((officeDoc = GetActiveDocumentWithProtectedView(out var activePvw)) == null)
				{
					return true;
				}

				CleanupExistingTaskPane(ribbonID, officeDoc);

				// A null pane from the factory still counts as handled, and no message is shown.
				CustomTaskPane pane = CreateDocUserTaskPane(_wdThisAddIn.CustomTaskPanes, ribbonID, officeDoc, activePvw);
				if (pane == null)
				{
					return true;
				}

				pane.VisibleChanged += (sender, e) =>
				{
					if (sender is CustomTaskPane tskpane && tskpane.Visible == false)
					{
						RemoveDocumentCustomTaskPane(tskpane);
					}
				};
				SetDocUserTaskPaneVisible(ribbonID, officeDoc, pane);
				return true;
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on adding task pane: file : {officeDoc?.FullName}");
				if (officeDoc != null)
				{
					string sMessage = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, officeDoc.FullName);
					using (new EnableThemingInScope(true))
					{
						iwErrorBox.Show(sMessage, e, null, null, true);
					}
				}

				return true;
			}
			finally
			{
				officeDoc?.Dispose();

				if (isOfficeEventHandlingEntered)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
			}
		}

		/// <summary>
		/// Outputs are empty and the server is null when there is no object ID. The server is
		/// resolved from the object, and for clause finder it falls back to the preferred server.
		/// The base URL comes from the server's REST host. The object ID is placed into the
		/// button's URL template only for non-clause-finder buttons, and only when both the base
		/// URL and the template are non-empty; for example, a template "x/{0}" with ID 42 becomes
		/// "x/42".
		/// </summary>
		private void GetDocUrl(string ribbonID, IWObject docObj, bool clauseFinder, out string docURL, out IWWeldaVoServer docServer, out string baseUrl)
		{
			docServer = null;
			docURL = baseUrl = string.Empty;
			if (docObj == null || string.IsNullOrEmpty(docObj.ID))
			{
				return;
			}

			docServer = (WServerMgr.Instance.GetServer(docObj));
			if (docServer == null && clauseFinder)
			{
				docServer = (WServerMgr.Instance.PreferredServer);
			}

			baseUrl = _customTaskPaneURLRetriever.DetermineBaseTaskPaneURL(docServer?.RestHostUrl);
			docURL = CustomTaskPaneURLRetriever.GetPaneURLForButton(ribbonID);
			if (!(string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(docURL)) && !clauseFinder)
				docURL = string.Format(docURL, docObj.ID);
		}

		/// <summary>
		/// Returns null unless clause finder is active. Otherwise it takes the trimmed selection
		/// text, and if that is 3 characters or fewer it uses the first paragraph of the selection
		/// instead. For example, a selection "ab" is dropped in favor of paragraph 1. In protected
		/// view (activePvw not null) nothing is read, so the builder stays empty.
		/// </summary>
		private StringBuilder GetSelectedClauses(object activePvw, bool clauseFinder)
		{
			StringBuilder selectedText = null;
			try
			{
				if (clauseFinder)
				{
					selectedText = new StringBuilder();
					var selection = _wdThisAddIn.Application.Selection;
					if (activePvw == null)
					{
						selectedText.Append(selection.Text?.Trim()?.TrimEnd('\r')?.TrimEnd('\n'));
					}
					if (selectedText.Length <= 3)
					{
						selectedText.Clear();
						var paragraphs = selection.Range?.Paragraphs;
						// Word collections start at 1, so paragraphs[1] is the first paragraph of
						// the selection.
						if (activePvw == null && paragraphs != null && paragraphs.Count >= 1)
							selectedText.Append(paragraphs[1].Range.Text?.Trim()?.TrimEnd('\r')?.TrimEnd('\n'));
					}
				}
			}
			catch
			{
				// no-op
			}
			return selectedText;
		}

		/// <summary>
		/// Removes and disposes the first pane matching the document. Errors while checking single
		/// panes are only logged at info level, and the search moves on to the next pane.
		/// </summary>
		private void CleanupExistingTaskPane(string ribbonID, IWOfficeDocument officeDoc)
		{
			CustomTaskPane customTaskPaneFound = null;
			foreach (CustomTaskPane taskpane in _wdThisAddIn.CustomTaskPanes)
			{
				try
				{
					if (IsMatchedDocPane(taskpane, officeDoc))
					{
						customTaskPaneFound = taskpane;
						break;
					}
				}
				catch (Exception e)
				{
					Log.Info($"CleanupExistingTaskPane {ribbonID}: {e.Message}.");
				}
			}
			if (customTaskPaneFound != null)
			{
				RemoveDocumentCustomTaskPane(customTaskPaneFound);
			}
		}
		/// <summary>
		/// Looks through the panes by index and returns the first one that IsMatchedDocPane
		/// accepts, or null.
		/// </summary>
		private CustomTaskPane FindMatchTaskPane(object officeDoc)
		{
			CustomTaskPane customTaskPaneFound = null;

			int taskPaneCount = _wdThisAddIn.CustomTaskPanes.Count;
			for (int i = 0; i < taskPaneCount; i++)
			{
				CustomTaskPane taskPane = _wdThisAddIn.CustomTaskPanes[i];
				if (IsMatchedDocPane(taskPane, officeDoc))
				{
					customTaskPaneFound = taskPane;
					break;
				}
			}
			return customTaskPaneFound;
		}

		/// <summary>
		/// Public way to remove and dispose the pane tied to a Word document, if there is one.
		/// </summary>
		public void RemoveTaskPaneForDocument(Document doc)
		{
			var customTaskPaneFound = FindMatchTaskPane(doc);
			if (customTaskPaneFound != null)
			{
				RemoveDocumentCustomTaskPane(customTaskPaneFound);
			}
		}

		/// <summary>
		/// The pane is taken out of the add-in's collection before it is disposed. Null is ignored
		/// and failures are logged.
		/// </summary>
		private void RemoveDocumentCustomTaskPane(CustomTaskPane pane)
		{
			try
			{
				if (pane != null)
				{
					_wdThisAddIn.CustomTaskPanes.Remove(pane);
					pane.Dispose();
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e);
			}
		}

		/// <summary>
		/// Returns null when the URL is empty. The web control receives the server's login user and
		/// customer IDs, which are null when there is no server. The pane is attached to the
		/// protected-view window when there is one, otherwise to the document's active window, and
		/// is docked on the right with horizontal docking blocked. Its width is a quarter of the
		/// working area, for example 1920 pixels gives 480. Exceptions are only logged at debug
		/// level, so null or a partly set-up pane can come back.
		/// </summary>
		public CustomTaskPane CreateCustomTaskPane(object officeDoc, object activePvw, string docURL, IWWeldaVoServer docServer, string ribbonID)
		{
			CustomTaskPane pane = null;
			try
			{
				if (string.IsNullOrEmpty(docURL)) return null;

				UserControl control = new DocWebControl(_wsCmdMgr)
				{
					LoginUserId = docServer?.LoginUserID,
					CustomerId = docServer?.CustomerID,
					RibbonID = ribbonID
				};

				pane = _wdThisAddIn.CustomTaskPanes.Add(control, "weldaVo", activePvw ?? ((dynamic)officeDoc).ActiveWindow);

				pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
				pane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoHorizontal;
				pane.Width = SystemInformation.WorkingArea.Width / 4;
			}
			catch (Exception e)
			{
				Log.Debug(e.Message);
			}

			return pane;
		}

		/// <summary>
		/// Nothing happens without a pane or a document with a full name. For a web control, the
		/// selected clause text is set (empty unless clause finder), and the URL is loaded and the
		/// pane shown only when the server is reachable and not offline. Otherwise the pane's
		/// visibility is left as it was. Panes with other controls are simply shown.
		/// </summary>
		private void SetDocWebCustomTaskPaneVisible(IWOfficeDocument officeDoc, object activePvw, bool clauseFinder, string docURL, IWWeldaVoServer docServer, string baseUrl, CustomTaskPane docTaskPane)
		{
			if (docTaskPane == null || officeDoc == null || string.IsNullOrEmpty(officeDoc.FullName))
			{
				return;
			}

			DocWebControl webControl = docTaskPane.Control as DocWebControl;
			if (webControl != null)
			{
				StringBuilder docclauses = GetSelectedClauses(activePvw, clauseFinder);
				webControl.DocumentClause = (clauseFinder && docclauses != null) ? docclauses.ToString() : string.Empty;
				if (docServer != null && _wsCmdMgr.IsServerReachable(docServer) && docServer.IsConnected != IWEnumConnectionMode.iwOffline)
				{

					webControl.InitDocumentUrl(baseUrl, docURL,
						docServer.Token, officeDoc.FullName);
					docTaskPane.Visible = true;
				}
			}
			else
			{
				docTaskPane.Visible = true;
			}
		}
		/// <summary>
		/// The pane is shown first, then the manager is given its control and the document's full
		/// name so it can fill the pane.
		/// </summary>
		private void SetDocUserTaskPaneVisible(string ribbonID, IWOfficeDocument officeDoc, CustomTaskPane docTaskPane)
		{
			docTaskPane.Visible = true;
			_wsCmdMgr.OnAddOrUpdateCustomTaskPane(ribbonID, docTaskPane.Control, officeDoc.FullName);
		}
		/// <summary>
		/// Refreshes the first pane matching the document while keeping its current visibility.
		/// Early returns inside the try still run finally, so event handling is always left. The
		/// method stops when no documents are open or the manager has no context items.
		/// </summary>
		private void UpdateCustomTaskPane(Document doc)
		{
			if (doc == null || _wsCmdMgr == null)
			{
				return;
			}

			bool isOfficeEventHandlingEntered = false;
			Log.TraceEnter();
			try
			{
				isOfficeEventHandlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;

				if (BaseOfficeAppPatcher.GetDocumentCount(_wdThisAddIn.Application, true) == 0)
				{
					Log.TraceExit();
					return;
				}

				if (_wsCmdMgr.ContextItems == null)
				{
					Log.TraceExit();
					return;
				}

				foreach (CustomTaskPane taskPane in _wdThisAddIn.CustomTaskPanes)
				{
					if (IsMatchedDocPane(taskPane, doc))
					{
						var visible = taskPane.Visible;

						DocWebControl webControl = (taskPane.Control as DocWebControl);
						if (webControl != null)
						{
							var docObj = OfficeFileInspector.GetDocumentOnlineObject(_wdThisAddIn.Application, doc, doc.FullName, _wsCmdMgr);
							// A web pane is only refreshed for documents that have an online
							// object ID; otherwise the whole update ends here.
							if (string.IsNullOrEmpty(docObj?.ID))
							{
								Log.TraceExit();
								return;
							}

							var routePath = webControl.RoutePath;
							var docServer = WServerMgr.Instance.GetServer(docObj);
							if (docServer != null && !string.IsNullOrEmpty(docServer.Url))
								routePath = string.Format(CustomTaskPaneURLRetriever.GetPaneURLofExistingUrl(routePath), docObj.ID);

							// With no server, or an unreachable one, the pane is left as it is.
							if (docServer == null || !_wsCmdMgr.IsServerReachable(docServer))
							{
								break;
							}

							// Hidden panes keep their route and are not reloaded; only visible
							// ones get the new URL, token and document name.
							if (visible)
								webControl.InitDocumentUrl(docServer.RestHostUrl, routePath, docServer.Token, doc.FullName);
							taskPane.Visible = visible;
							break;
						}
						else
						{
							IWAddinTaskPaneHost taskPaneHost = taskPane.Control as IWAddinTaskPaneHost;
							if (taskPaneHost != null)
							{
								// For user-control panes, the stored document name and the
								// manager's view of the pane are updated only while the pane is
								// visible.
								if (visible)
								{
									taskPaneHost.DocumentFullName = doc.FullName;
									_wsCmdMgr.OnAddOrUpdateCustomTaskPane(taskPaneHost.RibbonID, taskPaneHost as UserControl, doc.FullName);
								}
								taskPane.Visible = visible;
								break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on updating the task pane : file : {doc.FullName}");
			}
			finally
			{
				if (isOfficeEventHandlingEntered)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Removes the first pane matching the closing document without disposing it. The
		/// empty-collection check comes before EnterOfficeEventHandling, so that early return
		/// leaves nothing to undo in finally.
		/// </summary>
		private void RemoveCustomTaskPane(Document doc)
		{
			if (doc == null || _wsCmdMgr == null)
			{
				return;
			}

			bool isOfficeEventHandlingEntered = false;
			Log.TraceEnter();
			try
			{
				if (_wdThisAddIn.CustomTaskPanes.Count == 0)
				{
					return;
				}

				isOfficeEventHandlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;

				for (int i = 0; i < _wdThisAddIn.CustomTaskPanes.Count; i++)
				{
					CustomTaskPane taskPane = _wdThisAddIn.CustomTaskPanes[i];
					if (IsMatchedDocPane(taskPane, doc))
					{
						_wdThisAddIn.CustomTaskPanes.Remove(taskPane);
						break;
					}
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on removing task pane : file : {doc.FullName}");
			}
			finally
			{
				if (isOfficeEventHandlingEntered)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
			}
			Log.TraceExit();
		}

		/// <summary>
		/// An active protected-view window takes precedence, and its window is returned through
		/// activePvw. Otherwise the manager's active document is used and activePvw stays null. The
		/// caller owns the returned wrapper and must dispose it.
		/// </summary>
		private IWOfficeDocument GetActiveDocumentWithProtectedView(out object activePvw)
		{
			IWOfficeDocument officeDoc = null;
			activePvw = null;

			// 0 means no opened document so that no officeDoc is generated
			if (_wsCmdMgr.OfficeApplication.GetFileCount(true) == 0)
			{
				return officeDoc;
			}
			// protected view
			foreach (ProtectedViewWindow pvw in _wdThisAddIn.Application.ProtectedViewWindows)
			{
				if (pvw.Active)
				{
					officeDoc = WOfficeDocumentFactory.CreateOfficeDocument(pvw.Document, _wdThisAddIn.Application);
					activePvw = pvw;
					break;
				}
			}
			// normal view
			if (officeDoc == null)
			{
				officeDoc = _wsCmdMgr.OfficeApplication.ActiveDocument;
			}

			return officeDoc;
		}

		/// <summary>
		/// Handles the OnOfficeFileOpened event of the ConnectWord control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="OfficeDocumentCallbackEventArgs"/> instance containing the event data.</param>
		private void ConnectHost_OnOfficeFileOpened(object sender, OfficeDocumentCallbackEventArgs e)
		{
			// When a checked-out or checked-in document opens, the offline-sync application pane
			// for that document's server is refreshed. Other file types do nothing here.
			if (e.OfficeFile is Document doc)
			{
				IWAddinFile addInFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);
				EnumFileType docType = addInFile.FileType;
				switch (docType)
				{
					case EnumFileType.efilCheckedOut:
					case EnumFileType.efilChecked:
						UpdateAppCustomTaskPane(addInFile.WDocument.Server);
						break;
				}
			}
		}

		/// <summary>
		/// Handles the OnOfficeFileClose event of the ConnectWord control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="OfficeDocumentCallbackEventArgs"/> instance containing the event data.</param>
		private void ConnectHost_OnOfficeFileClose(object sender, OfficeDocumentCallbackEventArgs e)
		{
			// A closing document loses its task pane. Events without a document are ignored.
			if (e.OfficeFile != null)
				RemoveCustomTaskPane(e.OfficeFile as Document);
		}

		/// <summary>
		/// Handles the OnUpdateUI event of the ConnectWord control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="OfficeUIEventArgs"/> instance containing the event data.</param>
		private void ConnectHost_OnUpdateUI(object sender, OfficeUIEventArgs e)
		{
			// Ignored until the ribbon is loaded and while Word is not visible. There are three
			// update kinds: ribbon-only updates invalidate the weldaVo controls, backstage-only
			// updates invalidate the WBS view unconditionally, and all others check the WBS view
			// and then invalidate the controls.
			try
			{
				if (_ribbon != null && _wdThisAddIn.Application.Visible)
				{
					if (e.UpdateUIType == EnumUIUpdateType.RibbonNoBackstage)
					{
						// Update context sensitive commands only
						_wsCmdMgr.InvalidateweldaVoRibbonControls();
					}
					else if (e.UpdateUIType == EnumUIUpdateType.BackstageOnly)
					{
						// On Close active window (tab), it's best to ignore Check4UpdateWBSView result and perform WBSInvalidateView anyways,
						// b/c window close notification arrives before active window actually changes for upated close behavior
						_wsCmdMgr.WBSInvalidateView();
					}
					else
					{
						// The check's result is not used here; the controls are invalidated either
						// way.
						_wsCmdMgr.Check4UpdateWBSView();
						_wsCmdMgr.InvalidateweldaVoRibbonControls();
					}
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex, $"Error on updating ribbon ui");
			}
		}

		/// <summary>
		/// Document panes are found on the active document. Other IDs are looked up among the
		/// application panes through AppCustomTaskPane.
		/// </summary>
		public override Microsoft.Office.Tools.CustomTaskPane GetCustomTaskPane(string ribbonID)
		{
			if (!IsDocumentCustomTaskPane(ribbonID))
			{
				return AppCustomTaskPane.GetPane(ribbonID, _wdThisAddIn.CustomTaskPanes);
			}

			return GetActiveDocumentCustomTaskPane(ribbonID);
		}

		/// <summary>
		/// Only the first pane matching the active document is considered. If it was opened for a
		/// different ribbon ID, null is returned without searching further.
		/// </summary>
		private CustomTaskPane GetActiveDocumentCustomTaskPane(string ribbonID)
		{
			CustomTaskPane pane = null;
			try
			{
				using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddIn.Application))
				{
					using (IWOfficeDocument officeDoc = officeApplication.ActiveDocument)
					{
						if (officeDoc != null)
						{
							foreach (CustomTaskPane taskPane in _wdThisAddIn.CustomTaskPanes)
							{
								if (IsMatchedDocPane(taskPane, officeDoc.NativeObject as Document))
								{
									if (!IsMatchedTaskPane(taskPane, ribbonID))
									{
										break;
									}
									Log.Debug($"found matched task pane for {ribbonID}");
									pane = taskPane;

									break;
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e);
			}
			return pane;
		}

		/// <summary>
		/// Hiding removes and disposes the pane instead of just making it invisible. Document panes
		/// go through RemoveDocumentCustomTaskPane, application panes are removed directly, and an
		/// unknown ID does nothing.
		/// </summary>
		public override void HideCustomTaskPane(string ribbonID)
		{
			if (_wsCmdMgr == null)
			{
				return;
			}

			bool isOfficeEventHandlingEntered = false;
			try
			{
				isOfficeEventHandlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;
				if (IsDocumentCustomTaskPane(ribbonID))
				{
					RemoveDocumentCustomTaskPane(GetActiveDocumentCustomTaskPane(ribbonID));
				}
				else
				{
					CustomTaskPane taskPane = AppCustomTaskPane.GetPane(ribbonID, _wdThisAddIn.CustomTaskPanes);
					if (taskPane != null)
					{
						_wdThisAddIn.CustomTaskPanes.Remove(taskPane);
						taskPane.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, ex, $"Error on removing task pane");
			}
			finally
			{
				if (isOfficeEventHandlingEntered)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
			}
		}

		/// <summary>
		/// Passing closeEmptyPane as true means that an offline pane whose content reports no items
		/// is taken away again at startup instead of being shown.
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
				WProdCloudLog.PublishException(ExceptionType.Critical, e, nameof(ShowOfflinePaneOnStartup));
			}
			Log.TraceExit();
		}

		/// <summary>
		/// This attribute lets this method's catch blocks also catch corrupted-state exceptions,
		/// such as access violations raised through COM, which .NET Framework does not deliver to
		/// managed catch blocks otherwise.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private bool AddAppCustomTaskPane(string ribbonID, bool closeEmptyPane = false)
		{
			Log.TraceEnter();
			if (_wsCmdMgr == null)
			{
				return false;
			}

			// A guard for each ID stops re-entry. While an add for the same ID is in progress, a
			// second call returns true straight away. The flag is set before the work and cleared
			// in finally.
			if (IsAddSyncOfflinePaneInProress(ribbonID))
			{
				Log.TraceExit();
				return true;
			}

			bool bRet = false;
			bool isOfficeEventHandlingEntered = false;
			try
			{
				SetAddSyncOfflinePaneInProress(ribbonID, true);

				isOfficeEventHandlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;

				CustomTaskPane customTaskPane = AppCustomTaskPane.GetOrCreatePane(ribbonID, _wdThisAddIn.CustomTaskPanes);

				if (customTaskPane != null)
				{
					bool needToRecreatePane = false;

					// A pane whose window cannot be read, or is not the active window, is removed,
					// disposed and created again, so it ends up in the window the user is looking
					// at.
					try
					{
						Window windowTaskPane = (Window)customTaskPane.Window;
						Window windowActive = TryGetActiveWindow();
						if (windowTaskPane == null || windowTaskPane.Hwnd != windowActive?.Hwnd)
						{
							needToRecreatePane = true;
						}
						ComUtil.ComRelease(windowActive);
					}
					catch
					{
						needToRecreatePane = true;
					}

					if (needToRecreatePane)
					{
						_wdThisAddIn.CustomTaskPanes.Remove(customTaskPane);
						customTaskPane.Dispose();

						customTaskPane = AppCustomTaskPane.GetOrCreatePane(ribbonID, _wdThisAddIn.CustomTaskPanes);
					}
				}

				try
				{
					if (customTaskPane != null)
					{
						// A pane that is already visible is left alone. A hidden pane is loaded by
						// the manager first. If closeEmptyPane is set and the loading status comes
						// back as 0, the pane is removed instead of shown. The method returns true
						// whenever a pane exists.
						if (customTaskPane.Visible == false)
						{
							int controlLoadingStatus = -1;
							_wsCmdMgr.OnAddCustomTaskPane(ribbonID, customTaskPane.Control, ref controlLoadingStatus);

							if (closeEmptyPane && controlLoadingStatus == 0)
							{
								Log.Debug($"close empty application task pane, id: {ribbonID}");
								_wdThisAddIn.CustomTaskPanes.Remove(customTaskPane);
							}
							else
							{
								customTaskPane.Visible = true;
							}
						}
						bRet = true;
					}
				}
				catch
				{
				}

			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on adding task pane");
				// No file name applies to application panes, so the message is formatted with an
				// empty string.
				string sMessage = string.Format(LocalizableResources.ERROR_ADD_TASKPANE, $"");
				using (new EnableThemingInScope(true))
				{
					iwErrorBox.Show(sMessage, e, null, null, true);
				}
			}
			finally
			{
				if (isOfficeEventHandlingEntered)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
				SetAddSyncOfflinePaneInProress(ribbonID, false);
			}
			Log.TraceExit();
			return bRet;
		}

		/// <summary>
		/// The updates-info pane uses the same path and is closed when it has nothing to show.
		/// </summary>
		public override bool AddUpdatesInfoCustomTaskPane()
		{
			return AddAppCustomTaskPane("weldaVo.AddinUpdatesInfo", closeEmptyPane: true);
		}

		/// <summary>
		/// Only the two upgrade and conversion IDs are handled; any other ID gives false so the
		/// chain goes on. For those two, the result is always true, even when nothing was done.
		/// Word's built-in UpgradeDocument command runs only for documents in compatibility mode or
		/// with a save format numbered below wdFormatXMLDocument, for example wdFormatDocument,
		/// which is 0.
		/// </summary>
		private bool UpgradeDocument(string ribbonID)
		{
			if (_wsCmdMgr == null)
			{
				return false;
			}

			if (ribbonID != "weldaVo.WorkSiteUpgradeDocument" &&
				ribbonID != "weldaVo.FileConversion")
			{
				return false;
			}

			bool isOfficeEventHandlingEntered = false;
			try
			{
				isOfficeEventHandlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;

				using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddIn.Application))
				{
					using (IWOfficeDocument officeDoc = officeApplication.ActiveDocument)
					{
						if (officeDoc is IWWordDocument wordDoc)
						{
							if (wordDoc.SaveFormat < (int)WdSaveFormat.wdFormatXMLDocument ||
								officeDoc.IsCompatibilityMode)
							{
								_wdThisAddIn.Application.CommandBars.ExecuteMso("UpgradeDocument");
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// A failure to upgrade is logged and reported to the user as conversion not being
				// available.
				WProdCloudLog.PublishException(ExceptionType.Critical, e, $"Error on upgrading document");
				using (new EnableThemingInScope(true))
				{
					iwMessageBox.Show(LocalizableResources.IDS_CONVERTWORDNOTAVAILABLE,
						LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
			finally
			{
				if (isOfficeEventHandlingEntered)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
			}

			return true;
		}

		/// <summary>
		/// While Word is visible, every open document that has a path is added to the offline
		/// scan's exclusion list. Unsaved new documents have an empty path and are skipped.
		/// </summary>
		protected override void GetOfflineScanExcludedFiles(List<string> excludedFiles)
		{
			if (_wdThisAddIn.Application.Visible)
			{
				Documents docs = _wdThisAddIn.Application.Documents;
				if (docs != null && docs.Count > 0)
				{
					foreach (Document doc in docs)
					{
						if (!string.IsNullOrEmpty(doc.Path))
						{
							excludedFiles.Add(doc.FullName);
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only when the server is reachable (the second argument is true) and the
		/// offline-sync pane exists. The manager updates the pane and can ask, through the
		/// reference flag, for it to be removed. The elapsed time is traced, and exceptions are
		/// logged.
		/// </summary>
		private void UpdateAppCustomTaskPane(IWWeldaVoServer server)
		{
			try
			{
				Log.TraceEnter();
				DateTime dtAppUpdateStart = DateTime.UtcNow;

				if (_wsCmdMgr.IsServerReachable(server, true))
				{
					CustomTaskPane customTaskPane = AppCustomTaskPane.GetPane("weldaVo.SyncOffline", _wdThisAddIn.CustomTaskPanes);

					if (customTaskPane != null)
					{
						Log.Debug($"update task pane, close if empty");
						bool closeEmptyCustomTaskPane = false;
						_wsCmdMgr.OnUpdateCustomTaskPane("weldaVo.SyncOffline", customTaskPane.Control, ref closeEmptyCustomTaskPane);

						if (closeEmptyCustomTaskPane)
						{
							Log.Debug($"close offline task pane");
							_wdThisAddIn.CustomTaskPanes.Remove(customTaskPane);
						}
					}
				}
				Log.TraceExit($"UpdateAppCustomTaskPane : time : {(DateTime.UtcNow - dtAppUpdateStart).TotalMilliseconds} ms.");
			}
			catch (Exception e)
			{
				WProdCloudLog.PublishException(ExceptionType.Critical, e, nameof(UpdateAppCustomTaskPane));
				Log.TraceExit();
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Releases all resources used by this <see cref="T:System.ComponentModel.Component"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// All cleanup happens in Dispose(bool), so finalization is suppressed once it has run.
			GC.SuppressFinalize(this);
		}

		#endregion

		/// <summary>
		/// The disposed flag makes repeat calls do nothing. Event handlers are removed before each
		/// object is disposed, so no callbacks reach this ribbon during or after teardown. The
		/// fields are set to null so the null checks in the callbacks return early afterwards.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// free managed resources
					BaseDispose();
					if (_wsCmdMgr != null)
					{
						_wsCmdMgr.OnUpdateCommandUI -= CmdMgr_OnUpdateCommandUI;
						_wsCmdMgr.OnFileUpdated -= CmdMgr_OnFileUpdated;
						_wsCmdMgr.OnCommandFired -= CmdMgr_OnCommandFired;
						_wsCmdMgr.Dispose();
						_wsCmdMgr = null;

					}

					if (_connectHost != null)
					{
						_connectHost.OnOfficeFileOpened -= ConnectHost_OnOfficeFileOpened;
						_connectHost.OnOfficeFileClose -= ConnectHost_OnOfficeFileClose;
						_connectHost.OnOfficeFileUpdated -= CmdMgr_OnFileUpdated;
						_connectHost.OnUpdateUI -= ConnectHost_OnUpdateUI;
						_connectHost.Dispose();
						_connectHost = null;
					}

					_wsUpdatesInfoMgr?.Dispose();
				}

				disposed = true;
			}
		}
	}
}

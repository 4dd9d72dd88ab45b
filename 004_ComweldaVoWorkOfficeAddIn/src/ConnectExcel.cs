/*
 * Routes Excel application events into the command manager held in `_wsCmdMgr` and into the plugin
 * host: window switches, selection, new and opened workbooks, print, save, close, and protected
 * view windows. Most handlers follow one pattern: push a COM checkpoint, enter office event
 * handling, filter the workbook through ShouldHandleFileEvent or the visible-file cache, dispatch
 * on the file's EnumFileType, and raise the matching plugin action. Each then pops the checkpoint
 * and calls EndHandlingWorkbook to release the workbook and leave handling. Several lists carry
 * work between events: BeforeSave queues online files that UpdatePostSaveFile drains after a
 * successful save, and protected online workbooks wait in a list that a timer retries. Close
 * handling uses a pair of collections to restore Saved flags when a close is refused. OnStartup
 * reads the option flags and installs the window hook before the later handlers depend on them.
 */
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.iwExtensibility;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace Com.weldaVo.WorkOfficeAddIn
{
	using weldaVo = global::weldaVo;

	/*
	//
	//	The ConnectExcel class handles the main add-in automation events
	//		used for offer-to-check-in and offer-to-check-out.
	//
	*/
	public partial class ConnectExcel: IDisposable
	{
		/// <summary>
		/// Read in OnStartup from the "EnableReSaveWithLocale" option. When true, each successful
		/// save seen in Application_WorkbookAfterSave is followed by a second SaveAs to the same
		/// path. The flag is switched off for the length of that SaveAs, so an AfterSave raised by
		/// it does not start yet another save, and is then switched back on.
		/// </summary>
		private bool _bSaveWithLocale;
		/// <summary>
		/// Read in OnStartup. When true, HandleWorkbookOnEmbeddedStatus accepts every workbook, and
		/// ShouldHandleFileEvent no longer rejects events while the application operates inside
		/// another container.
		/// </summary>
		private bool _EnableEventsWhenEmbedded;
		private bool _DiscardProtectedChangesOnClose; // config option setting in registry/.env to ingnore changes made in protected view opened without edit intent
		/// <summary>
		/// Workbooks that were allowed to close while still dirty, stored in step with the hash
		/// below, which maps each workbook's full name to the same object.
		/// InternalWorkbookBeforeClose adds to both together. When a later close is refused, it
		/// sets Saved back to false on every listed workbook and empties both collections.
		/// </summary>
		private readonly ArrayList _arMonitorMarkedSavedDocuments = null;
		/// <summary>
		/// Lookup by full name into the same set of workbooks; the ContainsKey check keeps
		/// Hashtable.Add from throwing on a second close attempt for the same file.
		/// </summary>
		private readonly Hashtable _arMonitorMarkedSavedDocumentsHash = null;
		/// <summary>
		/// Taken lazily from _wsCmdMgr.MiscUtils the first time SaveDirtyWorkbooks needs to show
		/// the save prompt.
		/// </summary>
		private MiscUtils _miscUtils = null;
		/// <summary>
		/// Full names of online workbooks queued by AddDocumentToPostSave during BeforeSave.
		/// UpdatePostSaveFile walks the whole queue after every successful save. A failed save
		/// removes only that file's entry, and OnShutdown clears the list.
		/// </summary>
		private readonly ArrayList _aPostSaveDocument = null;
		/// <summary>
		/// Maps a full name to the document profile seen at BeforeSave. DoubleCheckweldaVoProfile
		/// writes the stored profile back if the file has lost its own, then drops the entry.
		/// </summary>
		private readonly Hashtable _aBeforeSaveDocument = null;
		/// <summary>
		/// One-shot refresh timer: UpdateUITimer_Tick stops it on every tick. New, open and Save As
		/// handling start it, so the ribbon refresh and the renamed-file notification run after
		/// Excel has finished the current event.
		/// </summary>
		private Timer _updateUITimer;
		private const int UPDATE_UI_TIMER = 300;
        /// <summary>
        /// Empty until the first call to IsAutoRecoveredFileExisted. That call sets it to the
        /// roaming AppData Excel folder and then replaces it with the registry AutoRecoverPath
        /// value when one exists.
        /// </summary>
        private string _recoverExcelPath;
        /// <summary>
        /// Names of online or drive workbooks that could not be handled because they were
        /// protected. PostProtectedTimer_Tick retries each one until the document is no longer
        /// protected. Guarded by _thisLock.
        /// </summary>
        private readonly ArrayList _aPostProtectedDocument = null;
        /// <summary>
        /// A System.Windows.Forms timer, so its Tick runs on the UI thread.
        /// AddDocumentToPostProtected restarts it, and its own Tick restarts it while names remain
        /// in the queue.
        /// </summary>
        private Timer _postProtectedTimer;
        private const int POST_PROTECTED_TIMER = 300;
        /// <summary>
        /// Serialises AddDocumentToPostProtected against PostProtectedTimer_Tick, so the timer
        /// state and _aPostProtectedDocument change together.
        /// </summary>
        private readonly object _thisLock;
		/// <summary>
		/// Source of the Excel Application object and the Ribbon used for task panes throughout.
		/// </summary>
		private readonly XlThisAddin _xlThisAddin;
		/// <summary>
		/// Told about every new or opened workbook through OnFileNewOrOpen. Its ShouldHandleFile
		/// later decides whether a hidden or embedded workbook is still handled.
		/// </summary>
		private readonly OfficeFileVisibleCache _officeFileVisibleCache;
		/// <summary>
		/// Full name captured at the start of every BeforeSave. Application_WorkbookAfterSave
		/// compares it with the name after saving to detect a Save As.
		/// </summary>
		private string _strOldSaveAsFilename;
		/// <summary>
		/// New path recorded after a Save As. UpdateUITimer_Tick raises OnOfficeFileUpdated with it
		/// once and then resets it to null.
		/// </summary>
		private string _strNewfilepath;
		/// <summary>
		/// Set to true at the start of OnWorkbookOpen.
		/// </summary>
		public bool IsWorkbookOpening { get; set; }
        /// <summary>
        /// The events below are how this class notifies listeners. Open and close carry the
        /// workbook and a file name, updates may carry only a name, and OnUpdateUI carries the
        /// scope of the refresh.
        /// </summary>
        internal event OnOfficeFileOpenHandler OnOfficeFileOpened;
        internal event OnOfficeFileCloseHandler OnOfficeFileClose;
        internal event OnOfficeFileUpdatedHandler OnOfficeFileUpdated;
        internal event OnUpdateUIHandler OnUpdateUI;

        // handle the document window close event from another window
        private void WindowDeactivate(Workbook Wb, Window Wn)
		{
			// Without a command manager there is nothing to notify, and the window is left
			// unreleased.
			if (_wsCmdMgr == null)
				return;

			// EnterOfficeEventHandling returns a count. Only a positive result means this call
			// must later leave handling, which EndHandlingWorkbook does when passed true.
			bool handlingEntered = (_wsCmdMgr.EnterOfficeEventHandling() > 0);

			// clear the last active file since we have deactivated the window
			SetLastActiveFile(null);

			// The window is released here; the workbook is released later by EndHandlingWorkbook.
			weldaVo.Utilities.ComUtil.ComRelease(Wn);
			EndHandlingWorkbook(Wb, handlingEntered);
		}

		/// <summary>
		/// Mirror of WindowDeactivate. It records the activated workbook as the last active file
		/// and asks listeners to refresh all UI so ribbon state follows the window now in front.
		/// </summary>
		private void WindowActivate(Workbook Wb, Window Wn)
		{
			if (_wsCmdMgr == null)
				return;

			// Taken before SetLastActiveFile so a recursive event raised by the UI refresh sees
			// handling already in progress.
			bool handlingEntered = (_wsCmdMgr.EnterOfficeEventHandling() > 0);

			// update the last active file since the window has been activated
			SetLastActiveFile(Wb);

			weldaVo.Utilities.ComUtil.ComRelease(Wn);

			// invalidate controls to update UI based on context
			OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(EnumUIUpdateType.All));

			EndHandlingWorkbook(Wb, handlingEntered);
		}

        //
        //  attach this to a workbook's BeforeDoubleClick event
        //    e.g. onto the Sheet1, etc. The attachment is done when
        //    the Workbook_Open event is processed.
        //
        private void WorkSheetBeforeDoubleClick(object Sh, Range Target, ref bool Cancel)
        {
		    // Cancel is left as Excel passed it, so the default double-click action still runs.
		    // Only the selection-dependent state in the command manager is refreshed.
		    _wsCmdMgr?.OnWindowSelectionChanged();
            // Both event arguments are COM objects owned by this handler and are released right
            // after use.
            weldaVo.Utilities.ComUtil.ComRelease(Sh);
            weldaVo.Utilities.ComUtil.ComRelease(Target);
        }
		//
		//  attach this to a workbook's SelectionChange event
		//    e.g. onto the Sheet1, etc. The attachment is done when
		//    the Workbook_Open event is processed.
		//
		private void WorkSheetSelectionChange(object Sh, Range Target)
		{
		    // Same refresh as a double-click; the sheet and range are released straight after.
		    _wsCmdMgr?.OnWindowSelectionChanged();
            weldaVo.Utilities.ComUtil.ComRelease(Sh);
			weldaVo.Utilities.ComUtil.ComRelease(Target);
        }

		// process processes add-in post startup activities
		internal void OnStartup ()
		{
			// Runs the add-in's post-load work, timed with a stopwatch for the exit trace.
			weldaVo.Utilities.Log.Info($@"On Startup, PID {Process.GetCurrentProcess().Id}");
			weldaVo.Utilities.Log.TraceEnter();
            var sw = new Stopwatch();
            sw.Start();

            try
			{
				// Hands the COM add-in collection to the configuration checker for Excel.
				var comaddins=_xlThisAddin.Application.COMAddIns;
				ConfigurationChecker.LaunchVerificationOfAddInList("excel", comaddins);

				// Registers the add-in with the patcher's do-not-disable handling for this Excel
				// application.
				BaseOfficeAppPatcher.AddDoNotDisableLlst(_xlThisAddin.Application);
				var app = _xlThisAddin.Application;
				// Workbooks that were open before the add-in loaded are processed only when Excel
				// is visible. A hidden automation instance skips them.
				if (app.Visible)
				{
					// The smart-document check runs first, because it looks at the protected view
					// window as well as the active workbook. The loop over all open workbooks
					// follows.
					CheckOpenedDocumentOnStartup();
                    UpdateOpenedWorkbooksOnStartup(app);
                }
                // These three options are read only after the startup pass above. All three
                // default to false when the option is absent.
                _EnableEventsWhenEmbedded = _wsCmdMgr.IsOptionEnabled("excel", "EnableEventsWhenEmbedded", false);
                _DiscardProtectedChangesOnClose = _wsCmdMgr.IsOptionEnabled("excel", "DiscardProtectedChangesOnClose", false);
                _bSaveWithLocale = _wsCmdMgr.IsOptionEnabled("excel", "EnableReSaveWithLocale", false);

                // activate the windows hook for this thread/client so we can listen to windows messages
                WindowHooking.SetHook(app);
            }
            catch (Exception e)
			{
				// Any failure is logged as critical and swallowed. The stopwatch stop and exit
				// trace below still run, so Excel keeps running without the hook if the failure
				// came before SetHook.
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e);
            }
            sw.Stop();
            weldaVo.Utilities.Log.TraceExit($@"Automation: OnStartup, time : {sw.ElapsedMilliseconds} ms");
        }

        /// <summary>
        /// Replays the open handling for each workbook that was already open at startup. Each
        /// workbook is registered with the visible cache and filtered with the window and in-use
        /// checks. It is then passed to HandleOpenedFile with edit intent when visible and not
        /// read-only, otherwise with read-only intent.
        /// </summary>
        private void UpdateOpenedWorkbooksOnStartup(Application xlApp)
        {
            // The collection is held so the finally block can release it.
            Workbooks workbooks = xlApp.Workbooks;
            if (!xlApp.Visible || workbooks == null)
                return;

            try
            {
                foreach (Workbook workbook in workbooks)
                {
                    _officeFileVisibleCache.OnFileNewOrOpen(workbook, xlApp);
                    if (ShouldHandleFileEvent(workbook, true, true))
                    {
                        IWAddinFile wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(workbook, workbook.FullName);
                        // The status starts at zero and is filled in by the command manager.
                        weldaVo.IWInterfaces.IWCommandExecuteStatus status = 0;
                        _wsCmdMgr.HandleOpenedFile(wAddinFile, ref status,
	                        IsWorkbookVisible(workbook) && !BaseOfficeAppPatcher.IsDocumentReadOnly(_xlThisAddin.Application, workbook)
		                        ? weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT
		                        : weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY, out var activeAddInFile,
                            out _, out _);
                        // The open event is raised for whichever file the manager reports as
                        // active, which can differ from the workbook being looped over.
                        RaiseOfficeFileOpenEvent(activeAddInFile);

                        (wAddinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                    }
                }
            }
            finally
            {
                // Released even when the loop throws, which lets the exception continue to
                // OnStartup's catch.
                weldaVo.Utilities.ComUtil.ComRelease(workbooks);
            }
        }

        /// <summary>
        /// Looks for a smart document that is already open at startup, first in a visible protected
        /// view window and then in the active workbook. Only SmartDocument files are acted on.
        /// </summary>
        private void CheckOpenedDocumentOnStartup()
        {
            weldaVo.Utilities.Log.TraceEnter();
            Workbook currentWb = null;
            ProtectedViewWindow pvw = null;
            try
			{
                bool result = false;
				var application = _xlThisAddin.Application;
                // check if the opened document is in Protected View
                pvw = application.ActiveProtectedViewWindow;
                // An invisible protected view window is ignored here but still passed on below, so
                // a FileClosed result can close that window.
                if (pvw != null && pvw.Visible)
                {
                    currentWb = pvw.Workbook;
                    if (currentWb != null)
                    {
	                    var wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(currentWb, currentWb.FullName, false);
                        if (wAddinFile != null && wAddinFile.FileType == weldaVo.IWInterfaces.EnumFileType.SmartDocument)
                        {
                            // smart document is opened
                            HandleOpenedSmartDocumentOnStartup(wAddinFile, pvw);
                            // Marks the document as handled so the active workbook is not examined
                            // as well.
                            result = true;
                        }
                    }
                }

				// Fallback when no visible protected view window held a smart document.
				if (!result)
				{
                    currentWb = application.ActiveWorkbook;
					if (currentWb != null)
					{
						var wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(currentWb, currentWb.FullName);
						if (wAddinFile != null && wAddinFile.FileType == weldaVo.IWInterfaces.EnumFileType.SmartDocument)
						{
							// smart document is opened
							HandleOpenedSmartDocumentOnStartup(wAddinFile, pvw);
						}
					}

                }
            }
            catch (Exception e)
            {
                // Errors are logged as critical and not rethrown; both COM references are still
                // released.
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, "HandleOpenedDocumentOnStartup");
            }
            finally
            {
                // Both releases run even when the references are null.
                weldaVo.Utilities.ComUtil.ComRelease(currentWb);
                weldaVo.Utilities.ComUtil.ComRelease(pvw);
            }
            weldaVo.Utilities.Log.TraceExit();
        }

        /// <summary>
        /// Lets the command manager decide what to do with a smart document found at startup. If
        /// the manager reports FileClosed, the protected view window is closed when one was
        /// supplied; otherwise the file is closed by its full name.
        /// </summary>
        private void HandleOpenedSmartDocumentOnStartup(IWAddinFile addinFile, ProtectedViewWindow pvw)
        {
            // A wrapper with no native Office object cannot be processed.
            if (addinFile == null || addinFile.Object == null)
                return;

            weldaVo.Utilities.Log.TraceEnter();
            weldaVo.IWInterfaces.IWCommandExecuteStatus status = 0;
            IWAddinFile activeAddInFile;
            try
            {
                _wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref status, out activeAddInFile);
                // When the manager chose a different active file, that other cache is disposed
                // here. The wrapper passed in stays with the caller.
                if (activeAddInFile != addinFile && activeAddInFile is IWAddinFileCache cache)
                {
                    (cache)?.Dispose();
                }
                if (status == weldaVo.IWInterfaces.IWCommandExecuteStatus.FileClosed)
                {
                    if (pvw != null)
                    {
                        pvw.Close();
                    }
                    else
                    {
                        _wsCmdMgr.OfficeApplication.CloseFile(addinFile.FullName);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures here are logged at info level only, unlike the critical logging used
                // elsewhere.
                weldaVo.Utilities.Log.Info(e.Message, e);
            }
            weldaVo.Utilities.Log.TraceExit();
        }

        // OnShutdown processes add-in pre-shutdown activities
        internal void OnShutdown()
		{
			weldaVo.Utilities.Log.Info($@"On Shutdown, PID {System.Diagnostics.Process.GetCurrentProcess().Id}");
			weldaVo.Utilities.Log.TraceEnter();

			try
			{
				// RequestShutdown comes before CloseAllFiles so close events raised during the
				// close-all already see a shutdown in progress.
				_wsCmdMgr.RequestShutdown();
                BaseOfficeAppPatcher.CloseAllFiles(_xlThisAddin.Application);
			}
			catch (Exception e)
			{
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, "OnShutdown");
			}

			// Stopping the timer prevents a pending UI refresh from running against a
			// shutting-down manager.
			_updateUITimer?.Stop();

			// de-activate the windows hook
			WindowHooking.ReleaseHook();

			// Pending post-save entries are discarded, not processed.
			_aPostSaveDocument?.Clear();
            _wsCmdMgr.OnShutdown();
			weldaVo.Utilities.Log.TraceExit();
		}

		//  processes a new workbook event
		private void Application_NewWorkbook (Workbook Wb)
		{
			// Excel can raise the event without a workbook; there is nothing to do then.
			if (Wb is null)
			{
				return;
			}

			weldaVo.Utilities.Log.TraceEnter();

			// The checkpoint is pushed before handling is entered and popped in the finally, so
			// the pairs nest correctly.
			weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);
			bool handlingEntered = false;
			try
			{
				// The null-conditional comparison is false when there is no manager, so no Leave
				// is owed.
				handlingEntered = _wsCmdMgr?.EnterOfficeEventHandling() > 0;
				_officeFileVisibleCache.OnFileNewOrOpen(Wb, _xlThisAddin.Application);
                // Skipped workbooks and passive mode still raise the plugin NewWorkbook action;
                // only the command manager's new-file processing is left out.
                if (!ShouldHandleFileEvent(Wb) || _wsCmdMgr.IsPassiveMode())
                {
                    Raise_PluginNewWorkbookEvent(Wb);
                    weldaVo.Utilities.Log.TraceExit("abort, reason: should not be handled here");
                    return;
                }

				// process the new document as a WorkSite file
				_wsCmdMgr.WNewWorkSiteFile();
                Raise_PluginNewWorkbookEvent(Wb);
			}
			finally
			{
				weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
				EndHandlingWorkbook(Wb, handlingEntered);
			}

			// Reached only when the workbook was handled. The early return above skips the UI
			// refresh, though its finally block still runs.
			_updateUITimer.Start();

			weldaVo.Utilities.Log.TraceExit();
        }

        /// <summary>
        /// Raises the plugin NewWorkbook action. A profile is looked up only when the workbook
        /// already has a Path. An unsaved new workbook has an empty Path, so plugins receive a null
        /// profile and a null server name.
        /// </summary>
        private void Raise_PluginNewWorkbookEvent(Microsoft.Office.Interop.Excel._Workbook Wb)
        {
            string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
            // The full name from the patcher is used for the lookup, not Wb.FullName.
            weldaVo.IWInterfaces.IWDocument wDoc = string.IsNullOrEmpty(Wb.Path) ? null : _wsCmdMgr.GetWDocumentByPath(fileFullName);

            weldaVo.Work.Tools.WPlugInHost app = weldaVo.Work.Tools.WPlugInHost.ThisHost;
            // No plugin host is loaded, so there is nobody to notify.
            if (app == null)
                return;

            object action = weldaVo.Work.Tools.ExcelPlugInHost.SupportedActions.NewWorkbook;
            weldaVo.Work.Tools.WOfficeEventArgs eventArgs = new weldaVo.Work.Tools.WOfficeEventArgs
            {
                DocumentProfile = wDoc != null ? weldaVo.Work.Tools.WDocumentProfile.Parse(wDoc) : null,
                OfficeDocument = Wb,
                ServerName = wDoc?.Server?.Display_name
            };

            app.OnAction(action, eventArgs);
        }
        //
        //  processes a new workbook event when a workbook is opened
        //
        private void Application_WorkbookOpen (Workbook Wb)
		{
			// Null is checked before the trace, because FullName is read from the workbook right
			// after.
			if (Wb is null)
			{
				return;
			}
			weldaVo.Utilities.Log.TraceEnter(Wb.FullName ?? "");

			weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);
			// Handling is entered before the try block, and the finally releases it whatever
			// happens inside.
			bool handlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;

			string fileFullName = string.Empty;
			
			try
            {
				fileFullName = Wb.FullName;
                // The window and in-use checks drop hidden, add-in and windowless workbooks before
                // OnWorkbookOpen repeats the test after updating the visible cache.
                if (ShouldHandleFileEvent(Wb, true, true))
                {
					OnWorkbookOpen(Wb, fileFullName);
				}

                weldaVo.Utilities.Log.TraceExit();
            }
			catch (Exception e)
			{
				// Failures are both logged and shown to the user with the file name. The finally
				// block still releases the workbook and the handling count.
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, $@"WorkbookOpen : {fileFullName}");
				using (new weldaVo.Utilities.EnableThemingInScope(true))
				{
					weldaVo.iwObjects.iwErrorBox.Show(string.Format(weldaVo.Common.Properties.LocalizableResources.ERROR_DOCOPEN, fileFullName), e);
				}
			}
			finally
			{
				weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
				EndHandlingWorkbook(Wb, handlingEntered);
			}
		}

		/// <summary>
		/// Dispatches an opened workbook by its file type. Online, Ngc, Offline, SmartDocument,
		/// coauthored and Drive files get type-specific handling. For these, when the file is still
		/// open, the plugin FileOpen action is raised, the cache is disposed, a task pane is
		/// created and the UI timer started. Any other type only raises the plugin action and
		/// returns.
		/// </summary>
		private void OnWorkbookOpen(Workbook Wb, string fileFullName)
		{
			weldaVo.Utilities.Log.TraceEnter();
			IsWorkbookOpening = true;
			var appXl = _xlThisAddin.Application;

			weldaVo.Utilities.Log.Debug($"filename: {fileFullName}, application visible: {appXl.Visible}, file size: {weldaVo.Utilities.FileUtil.FileSize(fileFullName)}");

			// Any branch whose handler closed the workbook sets this to true, which skips the
			// plugin and task-pane steps below.
			bool activeFileClosed = false;

			// The cache is told about the workbook before the filter is applied again, so
			// ShouldHandleFile decisions inside the filter can see it.
			_officeFileVisibleCache.OnFileNewOrOpen(Wb, _xlThisAddin.Application);
            if (!ShouldHandleFileEvent(Wb, true, true))
            {
				weldaVo.Utilities.Log.TraceExit();
				return;
			}

			var wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Wb, fileFullName);
			// The switch is on a nullable type, so a null wrapper falls through to the default
			// branch.
			switch (wAddinFile?.FileType)
			{
				case weldaVo.IWInterfaces.EnumFileType.Online:
				case weldaVo.IWInterfaces.EnumFileType.NgcFile:
					// fileFullName is passed by ref and can be replaced with the name of the
					// document actually opened.
					OnOnlineWorkbookOpen(wAddinFile, ref fileFullName, out activeFileClosed);
					if (!activeFileClosed)
					{
						// OLE links are handled only while this workbook is still the open one.
						_wsCmdMgr.HandleOleLinksOnOpen(wAddinFile);
					}
                    break;
				case weldaVo.IWInterfaces.EnumFileType.Offline:
					OnOfflineWorkbookOpen(wAddinFile, out activeFileClosed);
					break;
				case weldaVo.IWInterfaces.EnumFileType.SmartDocument:
					OnSmartWorkbookOpen(wAddinFile, out activeFileClosed);
					break;
				case weldaVo.IWInterfaces.EnumFileType.SharePointCoauthoredDocument:
					OnCoauthoredWorkbookOpen(wAddinFile);
					break;
				case weldaVo.IWInterfaces.EnumFileType.Drive:
					IWAddinDetectConflictWithDrive outAddinDetectConflictWithDrive;
					// A read-only file or one with any hidden window is checked with read-only
					// intent; otherwise with edit intent.
					_wsCmdMgr.DetectConflictWithDrive(wAddinFile, wAddinFile.ReadOnly || !IsWorkbookVisible(Wb)
						? weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY
						: weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, 
						out outAddinDetectConflictWithDrive, out activeFileClosed);
					if (!activeFileClosed)
					{
						_wsCmdMgr.HandleOleLinksOnOpen(wAddinFile);
					}
					break;
				default:
					// call plugin CallBack of workbook opened
					Raise_PluginFileOpenEvent(Wb, wAddinFile?.WDocument);

					// Setting this DWORD to 1 keeps the cached wrapper alive after an
					// unsupported-type open; any other value, including the default 0, disposes
					// it.
					if (weldaVo.Utilities.RegistryHandler.GetDWORDValue(@"Software\weldaVo\Work\10.0\Client\Office\Excel", "EnableAddInDisposeSuppressionOnWorkbookOpen", 0) != 1)
					{
						(wAddinFile as IWAddinFileCache)?.Dispose();
					}
					weldaVo.Utilities.Log.TraceExit($@"file: {fileFullName} is opened.");
					// Unsupported types end here, without a task pane or a UI timer start.
					return;
			}

			// The coauthored branch never sets activeFileClosed, so it always continues into this
			// block.
			if (!activeFileClosed)
			{
				Raise_PluginFileOpenEvent(Wb, wAddinFile?.WDocument);
				(wAddinFile as IWAddinFileCache)?.Dispose();
				_xlThisAddin.Ribbon.CreateDocWebCustomTaskPaneFromOpen(Wb);
				_updateUITimer.Start();
				weldaVo.Utilities.Log.Debug($@"file: {fileFullName} is opened.");
			}
			weldaVo.Utilities.Log.TraceExit();
		}

		//  Raise plugin on open event
		private void Raise_PluginFileOpenEvent(Microsoft.Office.Interop.Excel._Workbook Wb, weldaVo.IWInterfaces.IWDocument wDoc)
        {
			// Raises the plugin FileOpen action with the document's profile and server name when a
			// document is known. It does nothing when no plugin host exists.
			weldaVo.Work.Tools.WPlugInHost app = weldaVo.Work.Tools.WPlugInHost.ThisHost;
			if (app == null)
				return;

			object action = weldaVo.Work.Tools.ExcelPlugInHost.SupportedActions.FileOpen;
			weldaVo.Work.Tools.WOfficeEventArgs eventArgs = new weldaVo.Work.Tools.WOfficeEventArgs
			{
				DocumentProfile = wDoc != null ? weldaVo.Work.Tools.WDocumentProfile.Parse(wDoc) : null,
				OfficeDocument = Wb,
				ServerName = wDoc?.Server?.Display_name
			};

			app.OnAction(action, eventArgs);
		}
		/// <summary>
		/// Handles a file that is held offline. It checks the file for a conflict with its drive
		/// copy and updates the window caption only when DetectConflictWithDrive returns false.
		/// </summary>
		private void OnOfflineWorkbookOpen(IWAddinFile addinFile, out bool activeFileClosed)
		{
			activeFileClosed = false;
			// The pattern match both rejects a null wrapper and extracts the Workbook in one step.
			if (!(addinFile?.Object is Workbook readonlyWb))
			{
				return;
			}
            // Intent is read-only when the wrapper is read-only or any workbook window is hidden.
            // activeFileClosed is filled directly from the call.
            if (!_wsCmdMgr.DetectConflictWithDrive(addinFile, addinFile.ReadOnly || !IsWorkbookVisible(readonlyWb)
				    ? weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY
				    : weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out _, out activeFileClosed))
            {
                UpdateWindowCaption(addinFile);
            }
        }

        /// <summary>
        /// Coauthored documents get only a caption update and no conflict or open handling.
        /// </summary>
        private void OnCoauthoredWorkbookOpen(IWAddinFile addinFile)
        {
		    UpdateWindowCaption(addinFile);
        }

        /// <summary>
        /// Hands a smart document to the command manager unless the workbook is still in protected
        /// view. Protected view opens are handled by OnSmartProtectedViewWindowOpen instead.
        /// </summary>
        private void OnSmartWorkbookOpen(IWAddinFile addinFile, out bool activeFileClosed)
        {
			activeFileClosed = false;
            if (addinFile == null || addinFile.Object == null)
                return;

            if (!BaseOfficeAppPatcher.IsProtectedViewActivated(_xlThisAddin.Application, addinFile.Object))
            {
                weldaVo.IWInterfaces.IWCommandExecuteStatus status = 0;
                IWAddinFile activeAddInFile;
                _wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref status, out activeAddInFile);
                // The workbook is closed only when the manager both reports FileClosed and returns
                // an active file; any other outcome refreshes the caption.
                if (status == weldaVo.IWInterfaces.IWCommandExecuteStatus.FileClosed && activeAddInFile != null)
                {
					activeFileClosed = true;
					_wsCmdMgr.OfficeApplication.CloseFile(addinFile.FullName);
                }
                else
                {
					UpdateWindowCaption(addinFile);
                }

                // A replacement active file is disposed here. The original wrapper is disposed by
                // OnWorkbookOpen.
                if (activeAddInFile != addinFile)
                {
                    (activeAddInFile as IWAddinFileCache)?.Dispose();
                }
            }
        }
        //
        //	code to open the files
        //
        private void OnOnlineWorkbookOpen(IWAddinFile wAddinFile, ref string fileFullName, out bool activeFileClosed)
        {
			activeFileClosed = false;
			if (!(wAddinFile?.Object is Workbook wb))
			{
				return;
			}
            weldaVo.IWInterfaces.IWCommandExecuteStatus status;
            IWAddinFile activeAddInFile;
            // The office-document wrapper exists only for the IsProtected check and is disposed
            // before the open handling.
            using (var officeDoc = weldaVo.Work.Integration.Objects.WOfficeDocumentFactory.CreateOfficeDocument(wb, _xlThisAddin.Application))
            {
                var addinDoc = officeDoc as weldaVo.IWInterfaces.IWExcelDocument;
                if (addinDoc != null && addinDoc.IsProtected())
                {
                    AddDocumentToPostProtected(fileFullName);
                    // Returns with fileFullName unchanged and activeFileClosed still false.
                    return;
                }
            }

            status = 0;

            // Edit intent is used only for a writable workbook whose windows are all visible.
            _wsCmdMgr.HandleOpenedFile(wAddinFile, ref status,
                wb.ReadOnly || !IsWorkbookVisible(wb)
                    ? weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY
                    : weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out activeAddInFile,
                    out _, out activeFileClosed);
            if (status == weldaVo.IWInterfaces.IWCommandExecuteStatus.FileClosed && activeAddInFile != null)
            {
	            // Names are compared without regard to case. A differing name means the manager
	            // opened another copy, so the workbook Excel opened must be closed.
	            if (string.Compare(fileFullName, activeAddInFile.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                {
	                // this happens when the original version of the online file is required to be opened
	                // because a new version has been declared in the workspace recently
					weldaVo.IWInterfaces.IWCommandExecuteStatus closeStatus = 0;

					bool alreadyClosingOld = false;
					// Close handling runs first. Only when it succeeds and was not cancelled is
					// the workbook removed from the cache, announced as closed, closed, and its
					// recent-files entry replaced.
					if (_wsCmdMgr.HandleFileClose(wb, fileFullName, activeAddInFile.FullName, ref alreadyClosingOld,
						ref closeStatus, false, false))
                    {
                        if (closeStatus != weldaVo.IWInterfaces.IWCommandExecuteStatus.Cancelled)
                        {
                            _wsCmdMgr.RemoveCachedFile(wAddinFile);
							OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(wb, fileFullName));
							_wsCmdMgr.OfficeApplication.CloseFile(fileFullName);

		                    _wsCmdMgr.DeleteMisplacedFileInRecent(fileFullName, activeAddInFile.FullName);
                        }
                    }
				}
			}

            // The result is an empty string unless a cached office document supplies a name. A
            // null active file also gives an empty string.
            fileFullName = RaiseOfficeFileOpenEvent(activeAddInFile);
        }

        /// <summary>
        /// Raises OnOfficeFileOpened for the file the command manager chose. If that wrapper has no
        /// native object yet, the open document with the same full name is attached as its cached
        /// office document first. The caption is then updated and the cached document disposed.
        /// Returns the cached document's full name, or an empty string when there is none.
        /// </summary>
        private string RaiseOfficeFileOpenEvent(IWAddinFile outNewFile)
        {
			string openFileName = string.Empty;
            //
            //	BUG FIX: When there are multiple versions received,
            //		only one document will be opened in the Excel instance,
            //		the other is open using separated Excel instance.
            //
            //  Make sure the document opened is actually the document
            //      we need to use for the rest of the open event handling
            if (outNewFile != null && outNewFile.Object == null)
            {
				// Looks up the already open document by name, so the event below can use the
				// workbook the manager actually kept.
				var cachedDoc = _wsCmdMgr.OfficeApplication?.GetOfficeDocument(outNewFile.FullName, false);
                (outNewFile as IWAddinFileCache).CachedOfficeDocument = cachedDoc;
            }

            // Object is read again after the cached document was attached.
            var Wb = outNewFile?.Object as Workbook;
			if (Wb != null)
			{
				if ((outNewFile as IWAddinFileCache).CachedOfficeDocument is { } cachedDoc)
				{
					openFileName = cachedDoc.FullName;
				}

				//  plugin OnOpen callback
				OnOfficeFileOpened?.Invoke(this, new OfficeDocumentCallbackEventArgs(Wb, openFileName));
				//
				// Automation cannot open two files with the same name 
				// even if there are 2 separate directories
				// The second file will have to be opened from the dialog box
				//   But the message from attempted opening is the same
				//   as when the 2nd file is open from the dialog box
				//
				UpdateWindowCaption(outNewFile);
				(outNewFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
			}

			// Empty when no workbook was found, in which case no event was raised.
			return openFileName;
        }

		/// <summary>
		/// Queues a file name for the protected-view retry timer. Stopping and starting the timer
		/// restarts its interval, so a burst of additions leads to a single tick after the last
		/// one. Names are matched with ArrayList.Contains, which compares strings exactly, so names
		/// that differ only in case are queued twice.
		/// </summary>
		private void AddDocumentToPostProtected(string preProcessedFileName)
        {
            lock(_thisLock)
            {
                if(_postProtectedTimer.Enabled)
                {
                    _postProtectedTimer.Stop();
                }

                if (_aPostProtectedDocument.Contains(preProcessedFileName) == false)
                    _aPostProtectedDocument.Add(preProcessedFileName);

                // The Stop above leaves Enabled false, so the timer always restarts here.
                if (!_postProtectedTimer.Enabled)
                    _postProtectedTimer.Start();
            }
        }

        private void Application_WorkbookBeforePrint(Workbook Wb, ref bool Cancel)
		{
			weldaVo.Utilities.Log.TraceEnter();
			// The skip path below pops this checkpoint and releases the workbook itself, because
			// it returns before the try block.
			weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);

			if (_wsCmdMgr.SkipPrintEvent)    // print event is skipped
            {
                weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
                weldaVo.Utilities.ComUtil.ComRelease(Wb);
                weldaVo.Utilities.Log.TraceExit("Application_WorkbookBeforePrint: skipped");
                return;
            }

			Workbooks workBooks = null;
			bool handlingEntered = false;
			string fileFullName = string.Empty;
			try
			{
				// A workbook with no path, or whose file is not on disk (FileExists returns 1 only
				// for an existing file), only raises the plugin event, with no profile.
				if (string.IsNullOrEmpty(Wb.Path) || weldaVo.Utilities.FileUtil.FileExists(Wb.FullName) != 1)
				{
                    Raise_PluginBeforePrintEvent(Wb, null, ref Cancel);
					weldaVo.Utilities.Log.TraceExit($@"{Wb.FullName} does not exist locally.");
					return;
				}

				// Hidden or embedded workbooks that the visible cache does not claim are passed to
				// plugins only.
				if (IsEmbeddedOrHidden(Wb) && !_officeFileVisibleCache.ShouldHandleFile(Wb, _xlThisAddin.Application))
                {
                    Raise_PluginBeforePrintEvent(Wb, null, ref Cancel);
                    weldaVo.Utilities.Log.TraceExit();
					return;
				}
				// The plugin BeforePrint action is raised before the file-type filters, so plugins
				// see every local workbook and can cancel printing for any of them.
				var wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Wb, string.Empty, false);

                Raise_PluginBeforePrintEvent(Wb, wAddinFile, ref Cancel);

				fileFullName = wAddinFile?.FullName;

				if (Cancel)
				{
					weldaVo.Utilities.Log.TraceExit($@"BeforePrint : name: {fileFullName}, cancel flag : {Cancel}");
					return;
				}

				// Temporary and Unknown files, or no wrapper at all, get no print handling from
				// the command manager.
				if (wAddinFile == null || wAddinFile.FileType == weldaVo.IWInterfaces.EnumFileType.Temporary ||
					wAddinFile.FileType == weldaVo.IWInterfaces.EnumFileType.Unknown)
				{
					weldaVo.Utilities.Log.TraceExit($@"weldaVo will not support {fileFullName} for this event.");
					return;
				}

				// Of the remaining types only Online and Drive files are audited on print.
				if (wAddinFile.FileType != weldaVo.IWInterfaces.EnumFileType.Online &&
				    wAddinFile.FileType != weldaVo.IWInterfaces.EnumFileType.Drive)
				{
					weldaVo.Utilities.Log.TraceExit($@"{fileFullName} will not be supported in this event due to type is : {wAddinFile.FileType}.");
					return;
				}

				if (!ShouldHandleFileEvent(Wb))
				{
					weldaVo.Utilities.Log.TraceExit($@"BeforePrint : name: {fileFullName}, cancel flag : {Cancel}");
					return;
				}

				// Handling is entered only after all filters passed, and the finally leaves it
				// only when it was entered.
				handlingEntered = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
                
				switch (wAddinFile.FileType)
				{
					case weldaVo.IWInterfaces.EnumFileType.Online:
					case weldaVo.IWInterfaces.EnumFileType.Drive:
						OnOnlineWorkbookBeforePrint(wAddinFile, ref Cancel, out workBooks);
						break;
				}
            }
			catch (Exception e)
			{
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, string.Empty);

				using (new weldaVo.Utilities.EnableThemingInScope(true))
				{
					weldaVo.iwObjects.iwErrorBox.Show(string.Format(weldaVo.Common.Properties.LocalizableResources.ERROR_DOCPRINT, fileFullName), e);
				}
			}
			finally
			{
				weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
				// The Workbooks collection handed out by OnOnlineWorkbookBeforePrint is released
				// here, including when the print was cancelled.
				weldaVo.Utilities.ComUtil.ComRelease(workBooks);
				if (handlingEntered)
				{
					_wsCmdMgr.LeaveOfficeEventHandling();
				}
			}

			weldaVo.Utilities.Log.TraceExit($@"BeforePrint : name: {fileFullName}, cancel flag : {Cancel}");
		}
        /// <summary>
        /// Raises the plugin BeforePrint action and copies the args' Cancel back. cancel is
        /// overwritten from the args even when no host exists, replacing whatever value the caller
        /// had.
        /// </summary>
        private void Raise_PluginBeforePrintEvent(Microsoft.Office.Interop.Excel.Workbook wb, IWAddinFile wAddinFile, ref bool cancel)
        {
            var args = new weldaVo.Work.Tools.WOfficeEventArgs
            {
                DocumentProfile = wAddinFile?.WDocument != null 
                    ? weldaVo.Work.Tools.WDocumentProfile.Parse(wAddinFile.WDocument) 
                    : null,
                OfficeDocument = wb,
                ServerName = wAddinFile?.WDocument?.Server?.Display_name
            };

            weldaVo.Work.Tools.WPlugInHost.ThisHost?.OnAction(weldaVo.Work.Tools.ExcelPlugInHost.SupportedActions.BeforePrint, args);
			cancel = args.Cancel;
        }

        /// <summary>
        /// Decides whether and how the print is audited. It cancels when no workbook is open, stops
        /// when print auditing is off, lets the extensibility callback cancel, and otherwise asks
        /// the command manager to record the print-out. The Workbooks collection is returned to the
        /// caller, which releases it.
        /// </summary>
        private void OnOnlineWorkbookBeforePrint(IWAddinFile wAddinFile, ref bool Cancel, out Workbooks wbs)
        {
            wbs = null;
            if (wAddinFile == null || wAddinFile.Object == null)
                return;

            Application appXl = _xlThisAddin.Application;

            wbs = appXl.Workbooks;
            // A count of zero shows a message and cancels the print.
            if (wbs != null && wbs.Count == 0)
            {
                weldaVo.iwObjects.iwMessageBox.Show(string.Format(weldaVo.Common.Properties.LocalizableResources.IDS_NO_ACTIVE_DOCUMENT_PRINT, weldaVo.Common.Properties.LocalizableResources.IDS_WORKBOOK),
                    weldaVo.Common.Properties.LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Cancel = true;
                return;
            }

            // With print auditing disabled the print goes ahead with no further handling; the
            // option defaults to enabled.
            if (!_wsCmdMgr.IsOptionEnabled("audit", "EnableAuditExcelPrint", true))
            {
                return;
            }
            bool allPages = false;
            // The option's default is the AllPages enum name, so an absent option selects
            // full-print auditing.
            object oPrintOption = weldaVo.iwObjects.WOptionsManager.GetOptionValue(weldaVo.iwObjects.WServerMgr.Instance.Options, "audit", "AuditExcelPrintPages", 
				weldaVo.IWInterfaces.IWEnumAuditPrintPageType.AllPages.ToString());
            if (oPrintOption != null)
            {
                string printOption = (string)Convert.ChangeType(oPrintOption, typeof(string));
                // "All", the qualified form "IWEnumAuditPrintPageType.All", and the AllPages name
                // all select full-print auditing. The AllPages name is compared case-sensitively.
                if (string.Compare(printOption, "All", StringComparison.OrdinalIgnoreCase) == 0
                    || string.Compare(printOption, "IWEnumAuditPrintPageType.All", StringComparison.OrdinalIgnoreCase) == 0 // for servers cached e.g. by WC
                    || string.Compare(printOption, weldaVo.IWInterfaces.IWEnumAuditPrintPageType.AllPages.ToString(), StringComparison.Ordinal) == 0)
                {
                    allPages = true;
                }
            }

            //
            //	When Excel prints a file, three extra
            //		events are generated:
            //			BeforePrint - before looking at print options from the user
            //			BeforeSave - if the user chooses to save the file to browse the file before printing
            //						This file save also generates the Excel File Save As dialog over again
            //			AfterSave - if the save is successful then
            //					the file saved event is prompted to the user, and if saved,
            //					Excel prints the file with no further document events
            //  FireBefore Print will tell us if we should call the print out or not.

            weldaVo.IWInterfaces.IWEnumCallbackStatusType CBState = 0;
			// The extensibility callback gets the native workbook, options and context items, and
			// returns its decision in CBState.
			_wsCmdMgr.GetAddinCommandExtensibility().Fire_DocumentBeforePrint(
				wAddinFile!.Object, _wsCmdMgr.WOptions, _wsCmdMgr.ContextItems, out CBState);
            if (CBState == weldaVo.IWInterfaces.IWEnumCallbackStatusType.Cancel)
            {
                Cancel = true;
                return;
            }

            // When the callback says Continue and full-print auditing is off, the print-out is
            // recorded with 0. When full-print auditing is on, the value returned by an Excel 4
            // macro query is passed instead, whatever non-cancel state the callback gave. Any
            // other callback state with full-print auditing off records nothing.
            if (CBState == weldaVo.IWInterfaces.IWEnumCallbackStatusType.Continue && !allPages)
            {
                _wsCmdMgr.FilePrintOut(wAddinFile, 0);
            }
            else
            {
                if (allPages)
                {
                    // The macro's result is converted to int before being passed on.
                    int preview = (int)Convert.ChangeType(appXl.ExecuteExcel4Macro("GET.DOCUMENT(50)"), typeof(int));
                    _wsCmdMgr.FilePrintOut(wAddinFile, preview);
                }
            }
        }

        //
        //  processes a result from a save operation.
        //      it can be a Save, SaveAs, Save a Workbook Copy etc.
        //
        private void Application_WorkbookBeforeSave(Workbook Wb, bool SaveAsUI, ref bool Cancel)
		{
			if (_wsCmdMgr == null)
			{
				return;
			}

			weldaVo.Utilities.Log.TraceEnter(Wb?.FullName ?? "");
			weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);

            // Captured before any filter, so AfterSave can compare it with the saved name even
            // when this handler returns early.
            _strOldSaveAsFilename = Wb?.FullName;

			bool handlingEntered = false;
			string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
			try
			{
				// Unsaved or non-local workbooks are handed to plugins only.
				if (string.IsNullOrEmpty(Wb?.Path) || weldaVo.Utilities.FileUtil.FileExists(fileFullName) != 1)
				{
                    Raise_PluginBeforeSaveEvent(Wb, SaveAsUI, null, ref Cancel);
					weldaVo.Utilities.Log.TraceExit($@"BeforeSave : file {fileFullName} does not exist locally, cancel flag : {Cancel}");
					return;
				}
                
				if (IsEmbeddedOrHidden(Wb) && !_officeFileVisibleCache.ShouldHandleFile(Wb, _xlThisAddin.Application))
				{
                    Raise_PluginBeforeSaveEvent(Wb, SaveAsUI, null, ref Cancel);
					weldaVo.Utilities.Log.TraceExit();
					return;
				}

				// Temporary or Unknown files still reach plugins, with whatever profile the
				// wrapper has.
				var wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Wb, fileFullName, false);
				if (wAddinFile == null || wAddinFile.FileType == weldaVo.IWInterfaces.EnumFileType.Temporary ||
				    wAddinFile.FileType == weldaVo.IWInterfaces.EnumFileType.Unknown)
				{
                    Raise_PluginBeforeSaveEvent(Wb, SaveAsUI, wAddinFile?.WDocument, ref Cancel);
					weldaVo.Utilities.Log.TraceExit($@"BeforeSave : file {fileFullName}'s FileType is not supported.");
					return;
				}

				var srcWorkSiteDocument = wAddinFile.WDocument;
				// Only a Save As on a profiled document can be blocked for missing core required
				// fields.
				if (srcWorkSiteDocument != null && SaveAsUI)
				{
					Cancel = _wsCmdMgr.MissingCoreRequiredFields(srcWorkSiteDocument, true, false);
				}

				// A cancel from the required-field check returns here without raising the plugin
				// event.
				if (Cancel)
				{
					if (srcWorkSiteDocument != null && SaveAsUI)
					{
						weldaVo.Utilities.Log.TraceExit("Canceled, SaveAsUI: true, missing required fields.");
					}
					else
					{
						weldaVo.Utilities.Log.TraceExit("Canceled, SaveAsUI: false");
					}
					return;
				}

				// Plugins run after the required-field check and may still cancel.
				Raise_PluginBeforeSaveEvent(Wb, SaveAsUI, srcWorkSiteDocument, ref Cancel);

				if (Cancel)
				{
					weldaVo.Utilities.Log.TraceExit($@"BeforeSave : file {fileFullName} does not exist locally, cancel flag : {Cancel}");
					return;
				}

				// Handling is entered only after plugins agreed, and the finally leaves it only
				// when it was entered.
				handlingEntered = (_wsCmdMgr.EnterOfficeEventHandling() > 0);

				if (!ShouldHandleFileEvent(Wb))
				{
					weldaVo.Utilities.Log.TraceExit($@"BeforeSave : should not handle event, file name: {fileFullName}, cancel flag : {Cancel}");
					return;
				}

				// The link map is refreshed for every handled type before the type-specific step.
				_wsCmdMgr.UpdateLinkMap(wAddinFile);
				
                // Offline, SmartDocument and other types stop after the link map update.
                switch (wAddinFile.FileType)
				{
					case weldaVo.IWInterfaces.EnumFileType.Online:
						OnOnlineWorkbookBeforeSave(Wb, srcWorkSiteDocument);
                        break;
                    case weldaVo.IWInterfaces.EnumFileType.Drive:
                        _wsCmdMgr.OnDriveFileBeforeSave(wAddinFile);
                        break;
                }

                weldaVo.Utilities.Log.TraceExit($@"BeforeSave : name: {fileFullName}, cancel flag : {Cancel}");
			}
			finally
			{
				weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
				EndHandlingWorkbook(Wb, handlingEntered);
			}
		}

		// Raise PlugInCallback onbeforesave event
		private static void Raise_PluginBeforeSaveEvent(Microsoft.Office.Interop.Excel.Workbook Wb, bool SaveAsUI, weldaVo.IWInterfaces.IWDocument wDoc, ref bool Cancel)
        {
			weldaVo.Work.Tools.WPlugInHost appContext = weldaVo.Work.Tools.WPlugInHost.ThisHost;
			object action = weldaVo.Work.Tools.ExcelPlugInHost.SupportedActions.BeforeSave;
			weldaVo.Work.Tools.WOfficeBeforeSaveEventArgs eventArgs = new weldaVo.Work.Tools.WOfficeBeforeSaveEventArgs
			{
				DocumentProfile = wDoc != null ? weldaVo.Work.Tools.WDocumentProfile.Parse(wDoc) : null,
				OfficeDocument = Wb,
				ServerName = wDoc?.Server?.Display_name,
				SaveAsUI = SaveAsUI ? 1 : 0
			};

			appContext?.OnAction(action, eventArgs);
			Cancel = eventArgs.Cancel;
		}

		/// <summary>
		/// Common exit for the event handlers. It releases the workbook and, when `locked` is true,
		/// leaves office event handling, so each positive EnterOfficeEventHandling gets exactly one
		/// matching Leave.
		/// </summary>
		private void EndHandlingWorkbook(Workbook Wb, bool locked)
        {
			weldaVo.Utilities.ComUtil.ComRelease(Wb);
			if (locked)
			{
				_wsCmdMgr.LeaveOfficeEventHandling();
			}
		}

		/// <summary>
		/// Online files need only to be queued here; the real work happens after the save in
		/// UpdatePostSaveFile.
		/// </summary>
		private void OnOnlineWorkbookBeforeSave(Workbook Wb, weldaVo.IWInterfaces.IWDocument wDoc)
        {
			AddDocumentToPostSave(Wb, wDoc);
		}

        //	This handler attempts to allow third party saves to invoke weldaVo document profiles and versioning properly
        //	This event is also fired for weldaVo originated saves, so make sure we avoid recursion
        private void Application_WorkbookAfterSave(Workbook Wb, bool Success)
        {
			if (_wsCmdMgr is null || Wb is null)
			{
				return;
			}

			weldaVo.Utilities.Log.TraceEnter(Wb?.FullName ?? "");
			weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);

			string fileFullName = string.Empty;
			bool handlingEntered = false;
            IWAddinFile wAddinFile = null;

			try
			{
				// This handler filters with the visible cache only, not ShouldHandleFileEvent.
				if (!_officeFileVisibleCache.ShouldHandleFile(Wb, _xlThisAddin.Application))
				{
					weldaVo.Utilities.Log.TraceExit();
					return;
				}

				// these calls ensures we don't get caught up in recursion
				handlingEntered = (_wsCmdMgr.EnterOfficeEventHandling() > 0);
				fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
				wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Wb, fileFullName);

				if (Success)
				{
					// UpdatePostSaveFile processes the whole post-save queue, not only this
					// workbook.
					UpdatePostSaveFile(Wb);

					if (_bSaveWithLocale)
					{
						Application appXl = _xlThisAddin.Application;

						// Alerts are turned off so the resave does not prompt before overwriting
						// the file.
						appXl.DisplayAlerts = false;
						_bSaveWithLocale = false;

						try
						{
							object overwriteFile = true;
							object missing = Type.Missing;

							// The twelfth positional argument of Workbook.SaveAs is Local, so the
							// resave passes true there and Type.Missing for the format and options
							// in between.
							Wb.SaveAs(Wb.FullName,
								missing,
								missing,
								missing,
								missing,
								missing,
								Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange,
								missing,
								missing,
								missing,
								missing,
								overwriteFile);
						}
						catch (Exception e)
						{
							// A failed resave is logged at info level and the handler carries on;
							// alerts and the flag are restored either way.
							weldaVo.Utilities.Log.Info("Save A" + e.Message);
						}
						_bSaveWithLocale = true;

						// Alerts are set back to true, not to their earlier value.
						appXl.DisplayAlerts = true;
					}

					// The caption is refreshed after the save, since the saved file can differ
					// from the one the window showed.
					UpdateWindowCaption(wAddinFile);
				}
				else
				{
					// A failed save drops this file from the post-save queue so it is not
					// processed later.
					if (_aPostSaveDocument.Contains(fileFullName))
					{
						_aPostSaveDocument.Remove(fileFullName);
					}
				}

                // A different name after saving means a Save As: the task pane is moved to the new
                // name, and the timer later raises OnOfficeFileUpdated with it.
                if (!_strOldSaveAsFilename.Equals(fileFullName, System.StringComparison.OrdinalIgnoreCase))
                {
                    _xlThisAddin.Ribbon.ReplaceTaskPaneWithNewFileName(_strOldSaveAsFilename, fileFullName);
                    _strNewfilepath = fileFullName;
                    _updateUITimer.Start();
                }

                weldaVo.Utilities.Log.TraceExit($@"AfterSave : name: {fileFullName}, Success flag : {Success}");
			}
			finally
			{
				// raise plugin callback of document saved
				Raise_PluginAfterSaveEvent(Wb, Success, wAddinFile?.WDocument);

				weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
				(wAddinFile as IWAddinFileCache)?.Dispose();

				// When the workbook's file is not on disk after the save, it is still recorded as
				// the last active file and the ribbon is invalidated.
				if (weldaVo.Utilities.FileUtil.FileExists(Wb.FullName) != 1)
				{
					SetLastActiveFile(Wb);
					_wsCmdMgr.InvalidateweldaVoRibbonControls();
				}
				EndHandlingWorkbook(Wb, handlingEntered);
			}
		}

        /// <summary>
        /// Raises the plugin AfterSave action with the success flag and, when known, the profile
        /// and server name.
        /// </summary>
        private static void Raise_PluginAfterSaveEvent(Microsoft.Office.Interop.Excel.Workbook Wb, bool Success, weldaVo.IWInterfaces.IWDocument wDoc)
        {
			weldaVo.Work.Tools.WPlugInHost app = weldaVo.Work.Tools.WPlugInHost.ThisHost;
			if (app == null)
				return;

			object action = weldaVo.Work.Tools.ExcelPlugInHost.SupportedActions.AfterSave;
			weldaVo.Work.Tools.WWorkbookAfterSaveEventArgs eventArgs = new weldaVo.Work.Tools.WWorkbookAfterSaveEventArgs
			{
				DocumentProfile = wDoc != null ? weldaVo.Work.Tools.WDocumentProfile.Parse(wDoc) : null,
				OfficeDocument = Wb,
				Success = Success,
				ServerName = wDoc?.Server?.Display_name
			};

			app.OnAction(action, eventArgs);
		}

		//  processes a workbook before closing event
		private void Application_WorkbookBeforeClose(Workbook Wb, ref bool Cancel)
		{
			if (Wb is null)
            {
				return;
            }

			weldaVo.Utilities.Log.TraceEnter(Wb?.FullName ?? "");
			weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);

			string fileFullName = string.Empty;
			weldaVo.IWInterfaces.IWDocument wDoc = null;
			// Entered before the try block; each exit path below releases it exactly once.
			bool handlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;
			
			try
			{
				// An unsaved new workbook in passive mode closes with no handling and no close
				// notification.
				if (string.IsNullOrEmpty(Wb.Path) && _wsCmdMgr.IsPassiveMode())
                {
					weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
					EndHandlingWorkbook(Wb, handlingEntered);
					weldaVo.Utilities.Log.TraceExit($@"Won't handle new workbook in passive mode.");
					return;
				}

				fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
				// Without a full name there is nothing to look up, so the close goes ahead
				// untouched.
				if (string.IsNullOrEmpty(fileFullName))
				{
					weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
					EndHandlingWorkbook(Wb, handlingEntered);
					weldaVo.Utilities.Log.TraceExit($@"Unable to get file's full name.");
					return;
				}

                // When the file passed the general filter but should not be handled on close,
                // plugins still get BeforeClose and the close notification. Files that failed the
                // general filter get neither.
                if (!ShouldHandleFileEventOnClose(Wb, fileFullName, out wDoc, out var isWorkRelated))
                {
                    if (isWorkRelated)
                    {
                        Raise_PluginBeforeCloseEvent(Wb, ref Cancel, wDoc);
                        weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
                        End_WorkbookClose(Wb, wDoc, Cancel, handlingEntered);
                    }
                    else
                    {
                        weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
                        EndHandlingWorkbook(Wb, handlingEntered);
                    }

					weldaVo.Utilities.Log.TraceExit($@"Should not handle file {fileFullName} on close, isWorkRelated: {isWorkRelated}");
					return;
				}

				Raise_PluginBeforeCloseEvent(Wb, ref Cancel, wDoc);

				if (Cancel)
                {
                    weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
                    End_WorkbookClose(Wb, wDoc, Cancel, handlingEntered);
					weldaVo.Utilities.Log.TraceExit("Canceled by plugin.");
					return;
				}

				// The changed check costs a file comparison, so it runs only when debug logging is
				// on.
				if (weldaVo.Utilities.Log.IsDebugEnabled)
				{
					bool changed = !Wb.Saved;
					if (!changed)
						changed = Com.weldaVo.iwCommandUtilities.WDocumentManager.IsWorkSiteFileModified(fileFullName, _wsCmdMgr.WOptions);
					weldaVo.Utilities.Log.Debug($@"BeforeClose : name : {fileFullName} has been changed = {changed}.");
				}

				// Without a profile, only active mode goes on to the save prompt.
				if (wDoc is null && !_wsCmdMgr.IsActiveMode)
				{
					weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
					End_WorkbookClose(Wb, wDoc, Cancel, handlingEntered);
					weldaVo.Utilities.Log.TraceExit("abort, reason: missing document profile and not running in active mode");
					return;
				}

				weldaVo.IWInterfaces.IWEnumCallbackStatusType CBState = 0;
				
				_wsCmdMgr.GetAddinCommandExtensibility().Fire_DocumentBeforeClose(Wb,
					_wsCmdMgr.WOptions, _wsCmdMgr.ContextItems, out CBState);

				weldaVo.Utilities.Log.Debug($@"BeforeClose: - WeldaVo IWEnumCallbackStatusType's status :{CBState}");

				// A cancel from the extensibility callback is passed back to Excel through Cancel.
				if (CBState == weldaVo.IWInterfaces.IWEnumCallbackStatusType.Cancel)
				{
					weldaVo.Utilities.Log.Debug($@"Closing the workbook : {fileFullName} has been canceled.");
					Cancel = true;
					weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
					End_WorkbookClose(Wb, wDoc, Cancel, handlingEntered);
					weldaVo.Utilities.Log.TraceExit("abort, reason: cancelled by callback");
					return;
				}

				// May prompt the user and decides the final Cancel value.
				InternalWorkbookBeforeClose(Wb, wDoc, ref Cancel);
			}
			catch (Exception e)
			{
				// On failure the close is not cancelled by this handler; the error is logged and
				// shown with the file name.
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, $@"BeforeClose : {fileFullName}");
				using (new weldaVo.Utilities.EnableThemingInScope(true))
				{
					weldaVo.iwObjects.iwErrorBox.Show(string.Format(weldaVo.Common.Properties.LocalizableResources.ERROR_DOCCLOSE, fileFullName), e);
				}
			}

			weldaVo.Utilities.Log.TraceExit($@"BeforeClose : name: {BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb)}, saved: {Wb?.Saved}, cancel flag : {Cancel}");
			weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
			End_WorkbookClose(Wb, wDoc, Cancel, handlingEntered);
		}

		/// <summary>
		/// Raises the plugin BeforeClose action and copies the args' Cancel back, replacing the
		/// caller's value.
		/// </summary>
		private void Raise_PluginBeforeCloseEvent(Microsoft.Office.Interop.Excel.Workbook Wb, ref bool Cancel, weldaVo.IWInterfaces.IWDocument wDoc)
		{
			weldaVo.Work.Tools.WOfficeEventArgs eventArgs = new weldaVo.Work.Tools.WOfficeEventArgs
			{
				DocumentProfile = wDoc != null ? weldaVo.Work.Tools.WDocumentProfile.Parse(wDoc) : null,
                OfficeDocument = Wb,
                ServerName = wDoc?.Server?.Display_name
            };

			weldaVo.Work.Tools.WPlugInHost.ThisHost?.OnAction(weldaVo.Work.Tools.ExcelPlugInHost.SupportedActions.BeforeClose, eventArgs);
			Cancel = eventArgs.Cancel;
		}

		/// <summary>
		/// Common ending for BeforeClose. It raises OnOfficeFileClose only when the close was not
		/// cancelled. It then refreshes all UI for a profiled document, or the ribbon without
		/// backstage otherwise. Last, it releases the workbook and leaves handling when `locked` is
		/// true.
		/// </summary>
		private void End_WorkbookClose(Workbook Wb, weldaVo.IWInterfaces.IWDocument wDoc, bool Cancel, bool locked)
		{
			if (Cancel == false)
			{
				// update the last close event details to ensure we are tracking the right information
				OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Wb, Wb.FullName));
			}

			// update user interface based on the information
			OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(wDoc != null ? EnumUIUpdateType.All : EnumUIUpdateType.RibbonNoBackstage));

			// unlock automatic calls back into handling events
			EndHandlingWorkbook(Wb, locked);
		}

		/// <summary>
		/// Returns false as soon as any of the workbook's windows is hidden. A workbook with no
		/// windows counts as visible. For example, two windows with the second one hidden gives
		/// false, and zero windows gives true.
		/// </summary>
		private bool IsWorkbookVisible(Workbook Wb)
		{
			bool ret = true;
			Windows wbWnds = null;
			try
			{
				wbWnds = Wb.Windows;
				if (wbWnds != null && wbWnds.Count > 0)
				{
					foreach (Window wnd in wbWnds)
					{
						if (!wnd.Visible)
						{
							ret = false;
							break;
						}
					}
				}
			}
			finally
			{
				// The Windows collection is released even if enumeration throws.
				weldaVo.Utilities.ComUtil.ComRelease(wbWnds);
			}

			return ret;
		}

        //
        // additional interfaces for Excel when the new thumbnail preview window is created
        //
        private void Application_ProtectedViewWindowOpen(ProtectedViewWindow Pvw)
        {
            // Handles a workbook opening in protected view. Embedded workbooks and workbooks
            // inside another container are skipped. For Online, Offline and SmartDocument files
            // the profile is written, and handling continues only when a reachable server exists
            // or the file is a drive or Ngc file. Online files then get a caption and smart
            // documents are handed to the manager.
            weldaVo.Utilities.Log.TraceEnter();
            weldaVo.Utilities.ComUtil.PushCheckpoint(Pvw);
            if (_wsCmdMgr == null || Pvw == null)
                return;

            bool handlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            Microsoft.Office.Interop.Excel.Workbook Wb = null;
            try
            {
                // The workbook is taken from the window and has its own checkpoint, popped in the
                // finally block.
                Wb = Pvw.Workbook;
                weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);
                if (Wb == null)
                {
                    weldaVo.Utilities.Log.TraceExit("null workbook object");
                    return;
                }

                // Both the embedded-status check and a visible window are required.
                if (HandleWorkbookOnEmbeddedStatus(Wb) && Pvw.Visible)
                {
                    using (var addinDoc = weldaVo.Work.Integration.Objects.WOfficeDocumentFactory.CreateOfficeDocument(Wb, _xlThisAddin.Application))
                    {
                        if (addinDoc?.IsOperatingInsideOtherContainer() == true)
						{
							weldaVo.Utilities.Log.TraceExit("Operating is inside another container.");
							return;
						}
                    }

                    // File type, database name, profile, drive document and Ngc file all come from
                    // one inspection.
                    weldaVo.IWInterfaces.EnumFileType fileType = OfficeFileInspector.GetFileType(_xlThisAddin.Application, Wb, Wb.FullName, out var databaseName, out weldaVo.IWInterfaces.IWDocument wDoc, out weldaVo.IWInterfaces.IWDriveDocument wDriveDocument, out weldaVo.IWInterfaces.IWNgcFile wNgcFile);
                    // The profile is written to the file for the three server-backed types before
                    // any reachability check.
                    if (fileType == weldaVo.IWInterfaces.EnumFileType.Online ||
                        fileType == weldaVo.IWInterfaces.EnumFileType.Offline ||
                        fileType == weldaVo.IWInterfaces.EnumFileType.SmartDocument)
                    {
                        Com.weldaVo.iwCommandUtilities.WDocProfileManager.WriteDocumentProfile(wDoc, Wb.FullName);
                    }

                    // With a profile the server comes from it; otherwise the first server
                    // registered for the database name is used.
                    var weldaVoServer = wDoc != null ?
                        _wsCmdMgr.ServerMgr?.GetServer(wDoc) :
                        _wsCmdMgr.ServerMgr.GetServerByDatabase(databaseName, out bool _)?.Item(0);

                    // An unreachable or missing server stops handling, unless the file is a drive
                    // or Ngc file.
                    if (weldaVoServer == null || !weldaVoServer.IsReachable)
                    {
                        if (wDriveDocument == null && wNgcFile == null)
                        {
                            if (weldaVoServer != null)
                            {
                                weldaVo.Utilities.Log.Debug($"Application_ProtectedViewWindowOpen: server {weldaVoServer.Url}, reachable : {weldaVoServer.IsReachable}");
                            }
                            weldaVo.Utilities.Log.TraceExit();
                            return;
                        }
                    }

                    // Offline, Drive and other types stop after the profile and server checks.
                    switch (fileType)
                    {
                        case weldaVo.IWInterfaces.EnumFileType.Online:
                            OnOnlineProtectedViewWindowOpen(Pvw, Wb);
                            break;
                        case weldaVo.IWInterfaces.EnumFileType.SmartDocument:
                            OnSmartProtectedViewWindowOpen(Pvw, Wb);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, "ProtectedViewWindowOpen");
                using (new weldaVo.Utilities.EnableThemingInScope(true))
                {
                    weldaVo.iwObjects.iwErrorBox.Show(e);
                }
            }
            finally
            {
                weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
                weldaVo.Utilities.ComUtil.PopCheckpoint(Pvw);
                weldaVo.Utilities.ComUtil.ComRelease(Pvw);
                EndHandlingWorkbook(Wb, handlingEntered);
            }
            weldaVo.Utilities.Log.TraceExit();
        }

        /// <summary>
        /// Hands a smart document opened in protected view to the command manager and closes the
        /// protected view window when the manager reports FileClosed. The wrapper is disposed
        /// afterwards.
        /// </summary>
        private void OnSmartProtectedViewWindowOpen(ProtectedViewWindow Pvw, Workbook wb)
        {
            weldaVo.IWInterfaces.IWCommandExecuteStatus status = 0;
            IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(wb, wb.FullName, false);
            IWAddinFile activeAddInFile;
            _wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref status, out activeAddInFile);
            if (status == weldaVo.IWInterfaces.IWCommandExecuteStatus.FileClosed)
            {
                Pvw.Close();
            }

            (addinFile as IWAddinFileCache)?.Dispose();
        }

        /// <summary>
        /// Sets the protected view window's caption to the one the command manager builds for the
        /// file. An empty caption keeps Excel's own.
        /// </summary>
        private void OnOnlineProtectedViewWindowOpen(ProtectedViewWindow Pvw, Microsoft.Office.Interop.Excel.Workbook wb)
        {
            if (Pvw == null)
                return;

            if (wb == null)
                return;

            string viewCaption = _wsCmdMgr.GetFileCaption(wb.FullName, wb, true);
            if (!string.IsNullOrEmpty(viewCaption))
            {
                Pvw.Caption = viewCaption;
            }
        }
        //
        //  close the ProtectedViewWindow if its document is not set to accessible
        //
        private void Application_ProtectedViewWindowBeforeEdit(ProtectedViewWindow Pvw, ref bool Cancel)
        {
            // With no command manager the event is left untouched.
            if (_wsCmdMgr == null)
            {
                return;
            }

            weldaVo.Utilities.Log.TraceEnter();
            weldaVo.Utilities.ComUtil.PushCheckpoint(Pvw);

            bool handlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            Microsoft.Office.Interop.Excel.Workbook Wb = null;
            //2985493,2975933,2974177: Release                                                  var Out - wAddinFile- out of try scope to release the cached wDoc object in finalize.
            IWAddinFile wAddinFile = null;
            try
            {
                Wb = Pvw.Workbook;
                //358885: Excel - MemOptx issue2 - Release Wb - out of try scope to dec Ref - when pvw opens, until pvw is closed.
                weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);
                // If another handler already cancelled the edit, this one only logs.
                if (Cancel)
                {
                    weldaVo.Utilities.Log.Debug("ProtectedViewWindowBeforeEdit will be cancelled");
                }
                else if (Wb != null && Pvw.Visible)
                {
                    // Workbooks running inside another container are skipped.
                    using (var addinDoc = weldaVo.Work.Integration.Objects.WOfficeDocumentFactory.CreateOfficeDocument(Wb, _xlThisAddin.Application))
                    {
                        if (addinDoc?.IsOperatingInsideOtherContainer() == true)
                        {
                            weldaVo.Utilities.Log.TraceExit("abort, reason: operating inside other container");
                            return;
                        }
                    }

                    wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Wb, Wb.FullName, false);
                    // Online files lose their pending request profile context; Drive files are
                    // checked for conflicts with edit intent. Other types need no work here.
                    switch (wAddinFile?.FileType)
                    {
                        case weldaVo.IWInterfaces.EnumFileType.Online:
                            OnOnlineProtectedViewWindowBeforeEdit(wAddinFile);
                            break;
                        case weldaVo.IWInterfaces.EnumFileType.Drive:
                            // update the pane
                            OnWorkDriveProtectedViewWindowBeforeEdit(Pvw, Wb, wAddinFile.DriveDocument);
                            break;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, string.Empty);
                using (new weldaVo.Utilities.EnableThemingInScope(true))
                {
                    weldaVo.iwObjects.iwErrorBox.Show(e);
                }
            }
            catch (Exception e)
            {
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, string.Empty);
                using (new weldaVo.Utilities.EnableThemingInScope(true))
                {
                    weldaVo.iwObjects.iwErrorBox.Show(e);
                }
            }
            finally
            {
                weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
                weldaVo.Utilities.ComUtil.PopCheckpoint(Pvw);
                weldaVo.Utilities.ComUtil.ComRelease(Pvw);
                (wAddinFile as IWAddinFileCache)?.Dispose();
                EndHandlingWorkbook(Wb, handlingEntered);
            }

            weldaVo.Utilities.Log.TraceExit();
        }

        /// <summary>
        /// Removes the document's pending interop request context, if one exists, when an online
        /// file leaves protected view for editing.
        /// </summary>
        private void OnOnlineProtectedViewWindowBeforeEdit(IWAddinFile wAddinFile)
        {
            weldaVo.IWInterfaces.IWDocumentInteropContext reqCtx = Com.weldaVo.iwCommandUtilities.WDocProfileManager.GetDocumentInteropContext(wAddinFile.WDocument);
            if (reqCtx != null)
            {
                Com.weldaVo.iwCommandUtilities.WDocProfileManager.RemoveRequestProfileCtx(wAddinFile.WDocument, reqCtx);
            }
        }

        /// <summary>
        /// Checks a drive file leaving protected view for conflicts, as an edit attempt. When no
        /// workbook is passed, it is taken from the window. The drive document from the caller's
        /// wrapper is copied onto the wrapper fetched here, and the conflict results are not used.
        /// </summary>
        private void OnWorkDriveProtectedViewWindowBeforeEdit(ProtectedViewWindow pvw, Microsoft.Office.Interop.Excel.Workbook wb, weldaVo.IWInterfaces.IWDriveDocument wDriveDocument)
        {
            if (pvw == null)
            {
                return;
            }

            if (wb == null)
            {
                wb = pvw.Workbook;
            }

            if (wb == null)
            {
                return;
            }

            var wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(wb, wb.FullName, false);
            wAddinFile.DriveDocument = wDriveDocument;

            bool alreadyClosing;
            IWAddinDetectConflictWithDrive wAddinDetectConflictWithDrive;
            _wsCmdMgr.DetectConflictWithDrive(wAddinFile, weldaVo.IWInterfaces.IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out wAddinDetectConflictWithDrive, out alreadyClosing);
            (wAddinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
        }

        // this is the first call back made upon closing, before Workbook_BeforeClose call
        // this handles closing the ProtectedViewWindow if its document is one loaded from weldaVo server
        private void Application_ProtectedViewWindowBeforeClose(ProtectedViewWindow Pvw, XlProtectedViewCloseReason Reason, ref bool Cancel)
        {
            // Handles a protected view window closing, which happens before Workbook_BeforeClose.
            // Discarded changes can be marked saved under an option. The Excel caption is cleared
            // when the window closes for editing. The cached file is dropped and the close
            // announced. Online files then run close handling, and Drive files closed for editing
            // are queued for the post-protected retry.
            weldaVo.Utilities.Log.TraceEnter();
            weldaVo.Utilities.ComUtil.PushCheckpoint(Pvw);

            Microsoft.Office.Interop.Excel.Workbook Wb = null;
            bool handlingEntered = false;
            try
            {
                if (_wsCmdMgr == null || Pvw == null)
                {
                    weldaVo.Utilities.Log.TraceExit("null CommandManager or ProtectedViewWindow object");
                    return;
                }
                // Entered only after the null checks, so an early return owes no Leave.
                handlingEntered = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                Wb = Pvw.Workbook;
                //358885: Excel - MemOptx issue2 - Release Wb - out of try scope to dec Ref - when pvw opens, until pvw is closed.
                weldaVo.Utilities.ComUtil.PushCheckpoint(Wb);
                if (Wb == null)
                {
                    weldaVo.Utilities.Log.TraceExit("null workbook object");
                    return;
                }

                // An already cancelled close is left alone.
                if (Cancel)
                {
                    weldaVo.Utilities.Log.TraceExit("ProtectedViewWindowBeforeClose will be cancelled");
                    return;
                }

                // 3014579, 2977075: Workbook.Saved set to False by Excel after open for edit from protected view.  Workbook.Saved remains True only if no edits are made in protected view prior to open for edit.
                if (!Wb.Saved && _DiscardProtectedChangesOnClose)
                {
                    weldaVo.Utilities.Log.Warn("Application_ProtectedViewWindowBeforeClose Discarding protected excel changes before open for edit, as by config option, " + Wb.FullName);
                    // Marking the workbook Saved keeps Excel from treating the protected view
                    // edits as changes to save on close.
                    Wb.Saved = true; // set flag to futher prevent saving the file upon close
                }
                weldaVo.Utilities.Log.Debug($@"Application_ProtectedViewWindowBeforeClose wb.saved ={Wb.Saved}");

                if (HandleWorkbookOnEmbeddedStatus(Wb) && Pvw.Visible)
                {
                    // This uses the application-level container check, not the per-workbook one
                    // used in the other handlers.
                    if (_wsCmdMgr.OfficeApplication.IsOperatingInsideOtherContainer())
                    {
                        weldaVo.Utilities.Log.TraceExit("Operating inside o ther container");
                        return;
                    }

                    string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
                    var weldaVoServer = _wsCmdMgr.GetWeldaVoServerByFile(fileFullName);
                    // Without a reachable server for the file there is nothing to close on the
                    // server side.
                    if (weldaVoServer == null || !weldaVoServer.IsReachable)
                    {
                        weldaVo.Utilities.Log.TraceExit("null server object or server not reachable");
                        return;
                    }

                    if (Reason == XlProtectedViewCloseReason.xlProtectedViewCloseEdit)
                    {
                        // suppress Excel vilifying "*" to file's title in the Workbook.Name until the next AttemptToEditFile
                        Pvw.Caption = string.Empty;
                    }

                    // Removing the cache entry and raising the close event come before the type
                    // switch, so listeners hear about the close even for types with no further
                    // handling.
                    _wsCmdMgr.RemoveCachedFile(fileFullName);
                    OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Wb, Wb.FullName));

                    switch (OfficeFileInspector.GetFileType(_xlThisAddin.Application, Wb, fileFullName))
                    {
                        case weldaVo.IWInterfaces.EnumFileType.Online:
                            OnOnlineProtectedViewWindowBeforeClose(Wb, fileFullName, ref Cancel);
                            break;
                        case weldaVo.IWInterfaces.EnumFileType.Drive:
                            // Only a close for editing queues a Drive file, so its open handling
                            // reruns once the editable workbook is no longer protected.
                            if (Reason == XlProtectedViewCloseReason.xlProtectedViewCloseEdit)
                                AddDocumentToPostProtected(fileFullName);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Error, e);
            }
            finally
            {
                weldaVo.Utilities.ComUtil.PopCheckpoint(Wb);
                weldaVo.Utilities.ComUtil.PopCheckpoint(Pvw);
                weldaVo.Utilities.ComUtil.ComRelease(Pvw);
                EndHandlingWorkbook(Wb, handlingEntered);
            }

            weldaVo.Utilities.Log.TraceExit();
        }

        /// <summary>
        /// Returns true when events for embedded workbooks are enabled, or when the workbook is not
        /// embedded; false only for an embedded workbook with the option off.
        /// </summary>
        private bool HandleWorkbookOnEmbeddedStatus(Microsoft.Office.Interop.Excel._Workbook wb)
        {
            if (_EnableEventsWhenEmbedded)
                return true;

            if (!BaseOfficeAppPatcher.IsEmbedded(_xlThisAddin.Application, wb))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the command manager's close handling for an online file leaving protected view.
        /// Cancel is first reset to false, so only HandleFileClose can cancel the close. A missing
        /// name falls back to the workbook's FullName, and errors are logged without changing
        /// Cancel further.
        /// </summary>
        private void OnOnlineProtectedViewWindowBeforeClose(Microsoft.Office.Interop.Excel.Workbook wb, string fullName, ref bool Cancel)
        {
            Cancel = false;

            try
            {
                if (wb == null)
                    return;

                if (string.IsNullOrEmpty(fullName))
                {
                    fullName = wb.FullName;
                }

                weldaVo.IWInterfaces.IWCommandExecuteStatus status = 0;
                _wsCmdMgr.HandleFileClose(wb, fullName, ref Cancel, ref status, false, true);
            }
            catch (Exception e)
            {
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, "OnOnlineProtectedViewWindowBeforeClose");
            }
        }

        // add the filename into the un-indexed list so it is
        //    processed at the time that the workbook is saved
        private void AddDocumentToPostSave(Microsoft.Office.Interop.Excel._Workbook Wb, weldaVo.IWInterfaces.IWDocument wDoc)
		{
			if (Wb is null || Wb.ReadOnly || weldaVo.Utilities.FileUtil.FileExists(Wb.FullName) != 1)
			{
				return;
			}

			string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
			if (_aPostSaveDocument.Contains(fileFullName) == false)
			{
				_aPostSaveDocument.Add(fileFullName);
			}

            // The Contains check stops Hashtable.Add from throwing on a second save of the same
            // file.
            if (wDoc != null && !_aBeforeSaveDocument.Contains(fileFullName))
            {
                _aBeforeSaveDocument.Add(fileFullName, wDoc);
            }
		}

		/// <summary>
		/// Updates the window caption only for a wrapper with a native object, a visible Excel, and
		/// a type other than Temporary or Unknown.
		/// </summary>
		private void UpdateWindowCaption(IWAddinFile addinFile)
		{
            var appXl = _xlThisAddin.Application;
            if (addinFile != null && addinFile.Object != null && appXl.Visible 
				&& addinFile.FileType != weldaVo.IWInterfaces.EnumFileType.Temporary 
				&& addinFile.FileType != weldaVo.IWInterfaces.EnumFileType.Unknown )
            {
                _wsCmdMgr.UpdateWindowCaption(addinFile.Object, addinFile.FullName);
            }
        }

        /// <summary>
        /// Decides whether Excel may close the workbook after prompting and versioning, and keeps
        /// the Saved flags of monitored workbooks consistent. Cancel starts as true and becomes
        /// false only when ActiveModeFileCloseHelper allows the close. A refusal restores Saved to
        /// false on every workbook allowed to close earlier while dirty.
        /// </summary>
        private void InternalWorkbookBeforeClose(Microsoft.Office.Interop.Excel.Workbook Wb, weldaVo.IWInterfaces.IWDocument wDoc, ref bool Cancel)
		{
			weldaVo.Utilities.Log.TraceEnter();
			bool CanCloseFile = false;
			bool bSavedDoc = false;
			string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
			// Also skips the workbook named iManO2K.xla.
			if (Wb is null || string.IsNullOrEmpty(fileFullName) || string.Compare(Wb.Name, "iManO2K.xla", StringComparison.OrdinalIgnoreCase) == 0)
			{
				weldaVo.Utilities.Log.TraceExit();
				return;
			}

			// A profile is looked up from the path only when the caller had none and the workbook
			// has been saved before.
			if (wDoc is null && !string.IsNullOrEmpty(Wb.Path))
			{
				Com.weldaVo.iwCommandUtilities.WDocumentManager.IsWorkSiteDocument(fileFullName, out wDoc);
			}

			weldaVo.Utilities.Log.Debug($@"file : {fileFullName}, isSaved : {Wb.Saved}");

			// Starting with Cancel true means any early return below leaves the close cancelled.
			Cancel = true;
			bool activeFileClosed = false;

			// The helper's last parameter is its Cancel. A true value there means the save was
			// cancelled or failed, and the close stays cancelled.
			ActiveModeFileCloseHelper(Wb, ref wDoc, ref CanCloseFile, ref bSavedDoc, ref activeFileClosed);
			if (activeFileClosed)
			{
				weldaVo.Utilities.Log.TraceExit($@"Internal before close fileName: {fileFullName} has been canceled.");
				return;
			}

			weldaVo.Utilities.Log.Debug($@"file : {Wb.Name}, Can Close :{CanCloseFile}, Is file saved(value of isWorkbookSaved):{bSavedDoc}, Is document saved(value of Wb.Saved): {Wb.Saved}.");
			//  cancel close if requested
			if (CanCloseFile)
			{
				//
				//	Bug 3159095: even if the document does save itself and the user is being prompted to decide
				//		to save or not, and choose not to save, the document or our custom settings may
				//		help it save anyway after this point.  We have to clear the Saved flag in this case.
				//
				bool alreadyAdded = true;
				// A dirty workbook already in the hash is not added again. For example, on the
				// first attempt to close a dirty file the hash lacks the name, so the workbook is
				// added to both collections. On a second attempt the name is found with a
				// workbook, alreadyAdded becomes false, and the adds below are skipped.
				if (!Wb.Saved && _arMonitorMarkedSavedDocuments.Count > 0 && _arMonitorMarkedSavedDocumentsHash.ContainsKey(fileFullName))
				{
					try
					{
						var workbook = _arMonitorMarkedSavedDocumentsHash[fileFullName] as Workbook;
						if (workbook != null)
						{
							alreadyAdded = false;
						}
						// The stored reference is released unless it is the very workbook being
						// closed.
						if (workbook != Wb)
						{
							weldaVo.Utilities.ComUtil.ComRelease(workbook);
						}
					}
					catch (Exception e)
					{
						weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, "InternalWorkbookBeforeClose");
					}
				}

				if (alreadyAdded && !Wb.Saved)
				{
					try
					{
						// The hash and the list are filled together so the refusal loop below can
						// clear both.
						_arMonitorMarkedSavedDocumentsHash.Add(fileFullName, Wb);
						_arMonitorMarkedSavedDocuments.Add(Wb);
					}
					catch (Exception e)
					{
						weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, "InternalWorkbookBeforeClose");
					}
				}

				// When the helper reported the workbook as saved, Excel is told so and will not
				// prompt again.
				if (bSavedDoc && !Wb.Saved)
				{
					Wb.Saved = true;
				}

				Cancel = false;
			}
			else // close not requested: cancel the close
			{
				// Every monitored workbook gets Saved set to false again and is removed. If any
				// step throws, both collections are cleared, which also ends the loop.
				if (_arMonitorMarkedSavedDocuments.Count > 0)
				{
					while (_arMonitorMarkedSavedDocuments.Count > 0)
					{
						try
						{
							var workbook = (Workbook)_arMonitorMarkedSavedDocuments[0];
							workbook.Saved = false;

							_arMonitorMarkedSavedDocumentsHash.Remove(workbook.FullName);
							_arMonitorMarkedSavedDocuments.Remove(workbook);

							if (workbook != Wb)
							{
								weldaVo.Utilities.ComUtil.ComRelease(workbook);
							}
						}
						catch
						{
							_arMonitorMarkedSavedDocumentsHash.Clear();
							_arMonitorMarkedSavedDocuments.Clear();
						}
					}
				}
			}

			weldaVo.Utilities.Log.TraceExit($@"fileName: {fileFullName}");
		}

		/// <summary>
		/// Chooses the close path for a workbook. Ngc files are saved silently and may close. A new
		/// document that is already saved closes without a prompt. Dirty new documents and all
		/// existing documents go through SaveDirtyWorkbooks. The last parameter is the Cancel flag
		/// that InternalWorkbookBeforeClose reads as activeFileClosed.
		/// </summary>
		private void ActiveModeFileCloseHelper(Microsoft.Office.Interop.Excel._Workbook Wb, ref weldaVo.IWInterfaces.IWDocument wDoc, ref bool CanCloseFile, ref bool IsWorkbookSaved, ref bool Cancel)
		{
			weldaVo.Utilities.Log.TraceEnter();
			//  regular processing - we are only concerned with files we can handle
			string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);

			if(Com.weldaVo.iwCommandUtilities.NgcUtility.IsNgcFile(fileFullName, out var outNgcFile))
			{
				CanCloseFile = true;
				IsWorkbookSaved = true;
				if (Wb != null)
				{
					// The save runs only for a non-null workbook, while the close is allowed
					// either way.
					Wb.Save();
				}
				weldaVo.Utilities.Log.TraceExit($@"name : {fileFullName}");
                return;
			}

			// New documents are told apart by their file name through the patcher.
			if (BaseOfficeAppPatcher.IsDocumentNew(fileFullName))   //  for new documents we follow different steps
			{
				if (Wb.Saved)  //  saved documents are processed silently without prompting the user
				{
					weldaVo.Utilities.Log.Debug($@"name : {fileFullName}, saved : {Wb.Saved}, CanExcelClose: {CanCloseFile} ");

					CanCloseFile = true;
					IsWorkbookSaved = true;
				}
				else  // new documents need to be processed by the document manager
				{
					weldaVo.Utilities.Log.Debug($@"name : {fileFullName}");
					IsWorkbookSaved = false; // Can not perform this operation when the Workbook has not been saved for MyPC files
					SaveDirtyWorkbooks(Wb, ref wDoc, ref CanCloseFile, ref IsWorkbookSaved, ref Cancel);
				}
			}
			else // existing documents
			{
				IsWorkbookSaved = false; // Can not perform this operation when the Workbook has not been saved for MyPC files
				SaveDirtyWorkbooks(Wb, ref wDoc, ref CanCloseFile, ref IsWorkbookSaved, ref Cancel);
			}
			weldaVo.Utilities.Log.TraceExit($@"name : {fileFullName}, saved : {Wb.Saved}, CanExcelClose: {CanCloseFile} ");
		}
        // desc: process the dirty workbook
        // 	pre: -
        // 	post: the document will be saved to the preferred drive or folder
        // 	note: this method is very similar to the FileSaveClose() method
        //           but this method differs in that it processes a dirty
        //           document only, but leaves the clean files untouched
        private void SaveDirtyWorkbooks(Microsoft.Office.Interop.Excel._Workbook Wb, ref weldaVo.IWInterfaces.IWDocument wDoc, ref bool CanExcelClose, ref bool bSavedDoc, ref bool Cancel)
		{
			// Prompts for a dirty workbook and sets CanExcelClose, bSavedDoc and Cancel from the
			// answer. Yes or OK saves through SaveFileOnClose. No discards the changes, unless
			// IsAutoRecoveredFileExisted returned true, in which case Saved is left alone. Any
			// other answer cancels the close. A clean workbook closes silently. When the close is
			// allowed, close or after-close handling runs, and a profiled non-portable document
			// whose versioning did not complete keeps Excel from closing it.
			weldaVo.Utilities.Log.TraceEnter();
			bool AutoVersioningSucceeded = false;
			weldaVo.IWInterfaces.IWCommandExecuteStatus status = 0;
			string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
			weldaVo.Utilities.Log.Debug($@"name : {fileFullName}, saved : {Wb.Saved}");

			if (!Wb.Saved)
			{
				DialogResult result;
				bool autoRecoverFileExisted = false;
				// Do not ask to save memory file when closing
				if (Wb.IsAddin)
				{
					// Add-in workbooks are never prompted for and are treated as a No answer.
					result = DialogResult.No;
				}
				else
				{
					try
					{
						if (_miscUtils == null)
						{
							_miscUtils = _wsCmdMgr.MiscUtils;
						}

						FileInfo fileInfo = new FileInfo(fileFullName);
						autoRecoverFileExisted = IsAutoRecoveredFileExisted(Wb, ref wDoc);

						// BUG FIX: The prompt needs to be brought to the front first
						BaseOfficeAppPatcher.BringOfficeWindowToFront(_xlThisAddin.Application);
						// The prompt is owned by Excel's main window, and the auto-recovery text
						// is added when IsAutoRecoveredFileExisted returned true.
						result = _miscUtils.WantToSaveThis(
							new Win32Window(_xlThisAddin.Application.Hwnd), fileInfo.Name,
							autoRecoverFileExisted ? weldaVo.Common.Properties.LocalizableResources.IDS_MSG_PROMPT_AUTORECOVERY : null);
					}
					catch (Exception e)
					{
						weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, string.Empty);
						autoRecoverFileExisted = IsAutoRecoveredFileExisted(Wb, ref wDoc);
						// If building the owned prompt throws, a prompt without an owner window is
						// shown instead, using the workbook's Name.
						result = _miscUtils.WantToSaveThis(Wb.Name,
							autoRecoverFileExisted ? weldaVo.Common.Properties.LocalizableResources.IDS_MSG_PROMPT_AUTORECOVERY : null);

					}
				}

				if ((result == DialogResult.Yes) || result == DialogResult.OK)
				{
					//  save the workbook
					weldaVo.Utilities.Log.Debug("User has selected YES in the save prompt");

					// The save may set Cancel. A cancelled save keeps the workbook open and marks
					// it unsaved.
					SaveFileOnClose(Wb, ref Cancel);
					if (Cancel)
					{
						CanExcelClose = false;
						bSavedDoc = false;
					}
					else
					{
						CanExcelClose = true;
						bSavedDoc = Wb.Saved;
						// Versioning runs only when the file exists on disk or has a profile.
						if ((weldaVo.Utilities.FileUtil.FileExists(fileFullName) == 1) || _wsCmdMgr.GetWDocumentByPath(fileFullName) != null)
						{
							weldaVo.Utilities.Log.Debug("Word::SaveDirtyDocuments - Handle Auto versioning");
							AutoVersioningSucceeded = _wsCmdMgr.HandleFileClose(Wb,
								fileFullName, ref Cancel, ref status, false, false);

							weldaVo.Utilities.Log.Debug($@"Excel::SaveDirtyWorkbooks:  - is AutoVersioning Succeeded: {AutoVersioningSucceeded}");
							if (AutoVersioningSucceeded && status != weldaVo.IWInterfaces.IWCommandExecuteStatus.Cancelled)
							{
								OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Wb, string.Empty));
							}
							else if (status != weldaVo.IWInterfaces.IWCommandExecuteStatus.Failed)
							{
								// bug 3137502 - handle cases where the document was saved but the versioning was never triggered (bad profile)
								// the only cases we have seen where this happens is where the profile has a con db mismatch

								weldaVo.IWInterfaces.IWDocument workSiteFile = _wsCmdMgr.GetWDocumentByPath(Wb.FullName);
                                if (workSiteFile != null)
								{
									if (!Com.weldaVo.iwCommandUtilities.WPortableManager.IsPortableDocument(workSiteFile))
									{
										CanExcelClose = false;
									}
									bSavedDoc = false;
								}
							}
						}
					}
				}
				else if (result == DialogResult.No)
				{
					weldaVo.Utilities.Log.Debug("User has selected NO in the save prompt");
					// With auto-recovery reported, Saved is left as it is, so the changes are not
					// marked as discarded.
					if (autoRecoverFileExisted)
					{
						bSavedDoc = false;
					}
					else
					{
						bSavedDoc = true;
						Wb.Saved = true;
					}
					CanExcelClose = true;

					string fileName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);
                    weldaVo.Utilities.Log.Debug($@"#5***Changes are discarded by the user and the workbook : {fileName} is modified : {Com.weldaVo.iwCommandUtilities.WDocumentManager.IsWorkSiteFileModified(fileName, _wsCmdMgr.WOptions)}.");
					// When this close handling returns false, the method returns with
					// CanExcelClose still true and skips the handling block below.
					AutoVersioningSucceeded = _wsCmdMgr.HandleFileClose(Wb, fileName, ref Cancel, ref status, false, false);
					//  don't close if autoversion sucessful but file not closed due to not in interested formats
					if (!AutoVersioningSucceeded)
					{
						weldaVo.Utilities.Log.TraceExit();
						return;
					}
				}
				else
				{
					// cancel close
					CanExcelClose = false;
					bSavedDoc = false;
					Cancel = true;
				}
			}
			else
			{
				//  check in the workbook since there are no changes to save
				CanExcelClose = true;
				weldaVo.Utilities.Log.Debug("close the document silently.");
				bSavedDoc = true;
			}

			// Runs the after-close or close handling for every path that allowed the close.
			if (CanExcelClose)
			{
				bool should_handle_after_close = false;
				try
				{
					using (var addinDoc = weldaVo.Work.Integration.Objects.WOfficeDocumentFactory.CreateOfficeDocument(Wb as Microsoft.Office.Interop.Excel.Workbook, _xlThisAddin.Application))
					{
						if (addinDoc != null)
						{
							// The office document decides whether processing waits until after the
							// close.
							should_handle_after_close = addinDoc.ShouldHandleAfterClose();
						}
					}
				}
				catch (Exception e)
				{
					weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, "SaveDirtyWorkbooks");
				}

				// After-close handling is requested instead of running close handling now.
				if (should_handle_after_close)
				{
					AutoVersioningSucceeded = _wsCmdMgr.Request2HandleFileAfterClose(Wb,
						Wb.FullName, ref Cancel, ref status);
				}
				else
				{
					AutoVersioningSucceeded = _wsCmdMgr.HandleFileClose(Wb,
						Wb.FullName, ref Cancel, ref status, false, false);
				}

				// Success that was not cancelled notifies listeners with an empty file name.
				if (AutoVersioningSucceeded && status != weldaVo.IWInterfaces.IWCommandExecuteStatus.Cancelled)
				{
					// raise OnClose event to notify plugins
					OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Wb, string.Empty));
				}
				else if (status != weldaVo.IWInterfaces.IWCommandExecuteStatus.Failed)
				{
					// bug 3137502 - handle cases where the document was saved but the versioning was never triggered (bad profile)
					// the only cases we have seen where this happens is where the profile has a con db mismatch

					weldaVo.IWInterfaces.IWDocument workSiteFile = _wsCmdMgr.GetWDocumentByPath(Wb.FullName);
                    if (workSiteFile != null)
					{
						if (!Com.weldaVo.iwCommandUtilities.WPortableManager.IsPortableDocument(workSiteFile))
						{
							CanExcelClose = false;
						}
						bSavedDoc = false;
					}
				}
			}
			weldaVo.Utilities.Log.TraceExit();
		}

		//
		//	note: this method is very similar to the SaveDirtyWorkbooks()
		//			method but this method handles any dirty document, but leaves
		//			clean documents untouched
		private void SaveFileOnClose(Microsoft.Office.Interop.Excel._Workbook Wb, ref bool Cancel)
		{
			// Saves a dirty workbook during close. Non-native formats are left to the patcher.
			// Declared records are saved to the server as a new version. Otherwise
			// EnableSaveActiveWorkbook runs, and its result selects a new server document (0), a
			// failure warning that cancels the close (-1), or a link stream update (1).
			weldaVo.Utilities.Log.TraceEnter();
			string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb);

			XlFileFormat fileFormat = Wb.FileFormat;
			// When the patcher handles the non-native format, the method returns with Cancel
			// unchanged.
			if (BaseOfficeAppPatcher.CancelNoneNativeFileTypeSave(_xlThisAddin.Application, (int)fileFormat, fileFullName))
			{
				weldaVo.Utilities.Log.TraceExit($@"CancelNoneNativeFileTypeSave is true for {fileFullName}");
				return;
			}

			Application appXl = _xlThisAddin.Application;

			// For drive files, new version won't be declared upon save.
			bool isRecordDeclared = false;
			var addinFile = _wsCmdMgr.GetOrAddWAddinFile(Wb, Wb.FullName, false);
			// A declared, writable record is always saved as a new version, and nothing further is
			// done.
			if (addinFile?.WDocument != null && addinFile.WDocument.Is_Declared && !Wb.ReadOnly)
			{
				_wsCmdMgr.SaveToweldaVo(addinFile, null, weldaVo.IWInterfaces.IWEnumSaveDisposition.iwSaveAsNewVersion,
					appXl.Visible, string.Empty, ref isRecordDeclared, ref Cancel);
				(addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
				weldaVo.Utilities.Log.TraceExit($@"File {fileFullName} has been declared as a record. Save as new version cancelled flag = {Cancel}");
				return;
			}

			//	see if the workbook should be saved on closing Bug 2834650
			bool workbookSaved = Wb.Saved;

			//	Excel will actually think it is saved when local filename is out of space
			//	revert the Saved setting back after trying to save Bug#2887220
			weldaVo.Utilities.Log.Debug("Before EnableSaveActiveWorkbook in FileSaveClose.");

			switch(EnableSaveActiveWorkbook(Wb))
            {
				// 0 comes from a workbook with no path or a read-only one, so it is saved to the
				// server as a new document.
				case 0: // save the file to the workspace		
					weldaVo.Utilities.Log.Debug($@"Save {addinFile?.FullName} as a new document to WorkSite");

					_wsCmdMgr.SaveToweldaVo(addinFile, null, weldaVo.IWInterfaces.IWEnumSaveDisposition.WS_SaveDisposition_NewDoc,
						appXl.Visible, string.Empty, ref isRecordDeclared, ref Cancel);

					break;
				case -1: // the file could not be saved
					weldaVo.iwObjects.iwMessageBox.Show(weldaVo.Common.Properties.LocalizableResources.IDS_FILE_CLOSE_WARNING,
						weldaVo.Common.Properties.LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					// Saved is restored to its earlier value, since Excel can report a failed save
					// as saved.
					if (workbookSaved != Wb.Saved)
					{
						Wb.Saved = workbookSaved;
					}
					Cancel = true;

					weldaVo.iwObjects.WProdCloudLog.Info($@"Failed to save {Wb.FullName}, set Cancel flag to true", true);

					break;
				default:
					// After a successful save, link stream info is updated for every type except
					// Drive, including files without a wrapper.
					if (Wb.Saved)
					{
						// Bug 13573: Check the stream info even if it is a new file.
						if ((addinFile?.FileType != weldaVo.IWInterfaces.EnumFileType.Drive))
						{
							_wsCmdMgr.UpdateLinkStreamInfo(addinFile);
						}
					}
					break;
			}

			(addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
			weldaVo.Utilities.Log.TraceExit(fileFullName ?? "");
		}

		//  used after an attempt to save on close or prompt to save on close occurs
		private int EnableSaveActiveWorkbook(Microsoft.Office.Interop.Excel._Workbook wb)
        {
			// Wraps the ref overload and turns the one COM error code it checks for into success.
			// If the save and its retry both fail with that code, the inner call returns -1 with
			// the code kept, and this wrapper returns 1. If the retry succeeds, the code is
			// cleared and 1 is returned either way.
			int excptnCode = 0;
			int retval = EnableSaveActiveWorkbook(wb, ref excptnCode);
			if (excptnCode == unchecked((int)0x800A03EC))
            {
                return 1;
            }
			return retval;
        }

		//  used after an attempt to save on close or prompt to save on close occurs
		private int EnableSaveActiveWorkbook(Microsoft.Office.Interop.Excel._Workbook wb, ref int excptnCode)
		{
			// Returns 1 for a null workbook or a completed save attempt, 0 for a workbook with no
			// path or a read-only one, and -1 after any exception except a successful retry. The
			// COM error code of a failure is passed out through excptnCode.
			weldaVo.Utilities.Log.TraceEnter();
			int retval = -1;

			try
			{
				string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, wb);
				weldaVo.Utilities.Log.Debug("EnableSaveActiveWorkbook Workbook name : " + fileFullName);

				if (wb is null)
				{
					// A null workbook counts as success; the full name was already computed from
					// the patcher above.
					retval = 1;
					weldaVo.Utilities.Log.TraceExit("EnableSaveActiveWorkbook == 1 for null workbook.");
					return retval;
				}

				// Do not need to do anything for temp doc, because it is save to local already.
				if (string.IsNullOrEmpty(wb.Path) || wb.ReadOnly || weldaVo.Utilities.FileUtil.IsReadOnly(fileFullName))
                {
                    // 0 tells SaveFileOnClose to save the file to the server as a new document
                    // instead of in place.
                    retval = 0;
					weldaVo.Utilities.Log.TraceExit("EnableSaveActiveWorkbook == 0");
					return retval;
				}

				weldaVo.Utilities.Log.Debug($@"EnableSaveActiveWorkbook : Before save file: {fileFullName}, saved : {wb.Saved}");
				// The return value of HandleSave2Itself is not checked here; retval becomes 1 once
				// it returns without throwing.
				HandleSave2Itself(wb);
				weldaVo.Utilities.Log.Debug($@"EnableSaveActiveWorkbook : After save file: {fileFullName}, saved : {wb.Saved}");

				retval = 1;
			}
            catch (System.Runtime.InteropServices.COMException e)
            {
				excptnCode = e.ErrorCode;
                if (e.ErrorCode == unchecked((int)0x800A03EC))
                {
                    // For that COM error code the save is retried once; a second failure shows the
                    // save-failure message and leaves -1.
                    retval = HandleSave2Itself(wb) ? 1 : -1;
                    if (retval == 1)
                    {
						excptnCode = 0;
                        return retval;
                    }
                    else
                    {
                        weldaVo.iwObjects.iwMessageBox.Show(weldaVo.Common.Properties.LocalizableResources.IDS_SAVE_OPERATION_FAILURE,
                        weldaVo.Common.Properties.LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    // Any other COM error is logged and shown with the workbook's name.
                    weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, string.Empty);

                    using (new weldaVo.Utilities.EnableThemingInScope(true))
                    {
                        weldaVo.iwObjects.iwErrorBox.Show(string.Format(weldaVo.Common.Properties.LocalizableResources.ERROR_DOCSAVE, wb == null ? string.Empty : wb.FullName), e);
                    }
                }
            }
            catch (Exception e)
			{
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, string.Empty);

				using (new weldaVo.Utilities.EnableThemingInScope(true))
				{
					weldaVo.iwObjects.iwErrorBox.Show(
						string.Format(weldaVo.Common.Properties.LocalizableResources.ERROR_DOCSAVE, wb == null ? string.Empty : wb.FullName), e);
				}
			}

			weldaVo.Utilities.Log.TraceExit($@"return : {retval}");
			return retval;
		}

		/// <summary>
		/// Saves the workbook over its own name in its current format with alerts turned off,
		/// logging any COM failure. It returns Excel's Saved flag afterwards, so the result
		/// reflects Excel's state, not whether SaveAs threw. Alerts are always set back to true.
		/// </summary>
		private bool HandleSave2Itself(Microsoft.Office.Interop.Excel._Workbook xlWb)
		{
			if (xlWb == null)
				return false;

			Application appXl = _xlThisAddin.Application;
			appXl.DisplayAlerts = false;
			//  attempt to save the file through Excel's normal SaveAs method
			//	NOTE: this also tests whether the document is in a read-only mode
			try
			{
				xlWb.SaveAs(xlWb.FullName, xlWb.FileFormat,
					System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
					Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing,
					System.Type.Missing, System.Type.Missing, true); // overwrite without prompting if possible
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e, "HandleSave2Itself");
			}
			finally
			{
				appXl.DisplayAlerts = true;
			}

			return xlWb.Saved;
		}

		//  used after an attempt to save on close or prompt to save on close occurs
		private bool IsAutoRecoveredFileExisted(Microsoft.Office.Interop.Excel._Workbook Wb, ref weldaVo.IWInterfaces.IWDocument wDoc)
		{
			// Returns false for a null workbook or one with auto-recover disabled.
			if (Wb is null)
				return false;

            if (Wb.EnableAutoRecover == false)
            {
                return false;
            }

			bool autoRecovered = false;

			weldaVo.Utilities.Log.TraceEnter();

			Application appXl = _xlThisAddin.Application;

			// The profile is looked up and passed back through wDoc when the caller had none.
			if (wDoc is null)
            {
				Com.weldaVo.iwCommandUtilities.WDocumentManager.IsWorkSiteDocument(BaseOfficeAppPatcher.GetDocumentFullName(appXl, null, Wb), out wDoc);
            }

			//  check if we need to use the registry value
			if (string.IsNullOrEmpty(_recoverExcelPath))
            {
                //	Excel automatically saves changes to drafts within
                //		these directories
				_recoverExcelPath = System.IO.Path.Combine(
						System.Environment.GetFolderPath(
							Environment.SpecialFolder.ApplicationData),
						@"Microsoft\Excel\");
			}

			// bug 3135835 - check if unsaved documents exist to be recovered
			string keyName = $@"Software\Microsoft\Office\{appXl.Version}\Excel\Options\";

			// Starts true, so a missing key or a missing value gives true.
			bool keepReplaced = true;

			using (RegistryKey subKey = Registry.CurrentUser.OpenSubKey(keyName, false))
			{
				if (subKey is object)
				{
					object retvalData;
					// An absent value reads as the default 1, which keeps keepReplaced true; only
					// a stored 0 makes it false.
					retvalData = subKey.GetValue("KeepUnsavedChanges", 1);

                    if (retvalData is object)
					{
						int retval = (int)Convert.ChangeType(retvalData, typeof(int));
						if (retval == 0)//  0 is false
						{
							keepReplaced = false;
						}
					}

					if (keepReplaced)
                    {
						// The recovery path is read only when unsaved changes are kept.
						retvalData = subKey.GetValue("AutoRecoverPath");

						if (retvalData is object)
						{
							_recoverExcelPath = retvalData as string;
						}
					}
				} // if subKey
			}

			weldaVo.Utilities.Log.TraceExit($@"return : {autoRecovered}");

			// The result is keepReplaced: true unless KeepUnsavedChanges is 0.
			return keepReplaced;
		}// IsAutoRecoveredFileExisted(

		// skip Excel "Book*" files that are embedded in Word & PowerPoint
		private bool IsEmbedded(Microsoft.Office.Interop.Excel.Workbook excelWorkbook)
		{
			// ask native object if ole client ??
			if (weldaVo.Work.Integration.Objects.WExcelDocument.IsOLEClient(excelWorkbook))
				return true;

			// non-work documents only
			string fullPath = excelWorkbook.Path;
			// An unsaved workbook whose name starts with "Book" counts as embedded only while
			// Excel has no active workbook.
			string fileNameNoPath = excelWorkbook.Name;
			if (string.IsNullOrEmpty(fullPath) && fileNameNoPath.StartsWith("Book"))
            {
				if (_xlThisAddin.Application?.ActiveWorkbook is null)
					return true;
			}

			return false;
		}

		// filter out the event firing actions
       // issue: fix for Bug 14087 - Workbook functions like macro to check if it still have to handle 'BeforeClose' and 'BeforePrint' events.
		private bool ShouldHandleFileEvent(Microsoft.Office.Interop.Excel.Workbook Wb, bool checkWorkbookWindows = false, bool checkFileIsInUse = false)
		{
			// Decides whether an event for this workbook is handled, with the checks in a fixed
			// order. A workbook that is null, or unsaved with no changes, is rejected; for
			// example, a fresh Book1 with no edits has an empty Path and Saved true. Embedded
			// workbooks are rejected next. The optional window check rejects add-ins, windowless
			// workbooks, and hidden or embedded ones the cache does not claim. Last come an
			// invisible application, container operation with the option off, and
			// HandleWorkbookOnEmbeddedStatus. Exceptions give false.
			weldaVo.Utilities.Log.TraceEnter();

			bool result = false;
			bool handleOnEmbeddedStatus = false;

			try
			{
				var appXl = _xlThisAddin.Application;

				//	conditions under which Excel will not allow operation
				if (Wb is null || (string.IsNullOrEmpty(Wb.Path) && Wb.Saved))
				{
					weldaVo.Utilities.Log.TraceExit($@"Returning {result}, because workbook is empty");
					return result;
				}

				if (IsEmbedded(Wb))
                {
					weldaVo.Utilities.Log.TraceExit($@"Returning {result}, because workbook is embedded");
					return result;
				}

				// 358885: Excel - MemOptx - Hide Pivot Table during Event.BeforePrint call on a Hidden workbook - leaks workbook and window. (Bug 2829135 - Excel - Leak - The Hide Pivot Table menu opens Options Pane)
                // 726438 - This is used to check Visible/Hide property of Workbook for a file to decide whether it is require to handle this file / Bug 2729934  Excel: Automation - Context menu open should not be prompting to handle.
                if (checkWorkbookWindows)
				{
					var wnds = Wb.Windows;
                    //  Bug 2436033 is affected by these lines:
                    //    in this bug, Excel 2010 won't trigger close events when wnds.Count = 0
                    //    so we have to run a different clause to check again if the Excel version
                    //    causing this bug also has no documents open at all.
                    if (wnds?.Count == 0 || (Wb.IsAddin))
                    {
						// Both a zero window count and an add-in workbook end here with false.
						weldaVo.Utilities.Log.TraceExit($@"return: {result}, windows count: {wnds.Count}, Wb isAddin: {Wb.IsAddin}");
						return result;
					}
					else if (IsEmbeddedOrHidden(Wb) && !_officeFileVisibleCache.ShouldHandleFile(Wb, _xlThisAddin.Application))
					{
						// Both inner branches return false; the in-use check changes only the log
						// message.
						if (checkFileIsInUse && weldaVo.Utilities.FileUtil.IsInUse(Wb.FullName))
						{
							weldaVo.Utilities.Log.TraceExit($@"return: {result}, {Wb.FullName} is in use, and Visible = false.");
							return result;
						}

						weldaVo.Utilities.Log.TraceExit($@"return: {result}");
						return result;
					}
				}

				// Container operation blocks events only while _EnableEventsWhenEmbedded is false.
				if (!BaseOfficeAppPatcher.IsApplicationVisible(appXl) || (_wsCmdMgr.OfficeApplication.IsOperatingInsideOtherContainer() && _EnableEventsWhenEmbedded == false))
				{
					weldaVo.Utilities.Log.TraceExit($@"return: {result}, enableEventsWhenEmbedded: {_EnableEventsWhenEmbedded}, isEmbedded: {handleOnEmbeddedStatus} for file: {BaseOfficeAppPatcher.GetDocumentFullName(appXl, null, Wb)}");
					return result;
				}
                // Bug 2826143 - Excel - The automation handler with Embed Objects in Work(Every Close events), non-embedded/embedded excel's sheet/chart handled.
                handleOnEmbeddedStatus = HandleWorkbookOnEmbeddedStatus(Wb);
                if (handleOnEmbeddedStatus)
                {
					result = true;
				}
			}
			catch (Exception e)
			{
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e);
			}
			weldaVo.Utilities.Log.TraceExit($@"return: {result}, enableEventsWhenEmbedded: {_EnableEventsWhenEmbedded}, isEmbedded: {handleOnEmbeddedStatus} for file: {BaseOfficeAppPatcher.GetDocumentFullName(_xlThisAddin.Application, null, Wb)}");
			return result;
		}

		private bool ShouldHandleFileEventOnClose(Microsoft.Office.Interop.Excel.Workbook Wb, string fileFullName, out weldaVo.IWInterfaces.IWDocument wDoc, out bool isWorkRelated)
		{
			// Decides whether close handling runs. isWorkRelated becomes true once the general
			// filter passed, which lets the caller still notify plugins. The result is true when
			// the file has a profile or unsaved changes. Saved files other than Drive get their
			// link stream info updated. Drive files get before-save and before-close handling
			// here, and then false is returned.
			weldaVo.Utilities.Log.TraceEnter();
			bool result = false;
			wDoc = null;
			isWorkRelated = false;

			// With no active workbook the close is not handled at all, and isWorkRelated stays
			// false.
			if (_xlThisAddin.Application?.ActiveWorkbook is null)
			{
				weldaVo.Utilities.Log.TraceExit();
				return false;
			}

			if (!ShouldHandleFileEvent(Wb, true))
			{
				weldaVo.Utilities.Log.TraceExit();
				return false;
			}

			isWorkRelated = true;
			IWAddinFile wAddinFile = null;
			try
			{
				if (string.IsNullOrEmpty(fileFullName))
				{
					fileFullName = Wb.FullName;
				}

				// 
				// BUG FIX: Workbooks that are unsaved with no files should not cause weldaVo operations
				//

				if (string.IsNullOrEmpty(Wb.Path) && _wsCmdMgr.IsPassiveMode())
				{
					// new workbook without saving yet
					weldaVo.Utilities.Log.TraceExit("Will not handle new workbook in passive mode.");
					// An unsaved new workbook in passive mode is not handled, though isWorkRelated
					// is already true.
					return result;
				}

                // Bug 2756988: Clearing from cache is good but, eval should not have been performed for the file to get to this stage
                wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Wb, fileFullName, false);
                // Temporary and Unknown files are skipped only when they have a path; a pathless
                // one continues.
                if (wAddinFile is { FileType: weldaVo.IWInterfaces.EnumFileType.Temporary }
                    ||
                    wAddinFile is {FileType: weldaVo.IWInterfaces.EnumFileType.Unknown})
                {
                    if (!string.IsNullOrEmpty(Wb.Path))
                    {
                        weldaVo.Utilities.Log.TraceExit($@"Will not handle file '{Wb.FullName}'.");
                        return result;
                    }
				}

				wDoc = wAddinFile?.WDocument;
				//	CASE 2759437 Added Not - if we only perform this operation we are never calling _wsCmdMgr.HandleFileClose
				if (wDoc != null || Wb.Saved == false)
				{
					result = true;
                }


                if (Wb.Saved)
                {
					// CASE-3921
					// should be skipped for files that were brand new with no name (~new) 
					// don't do this for files that are they were brand new and have not been saved yet 
					// 'temp.xls' any file that has no profile even if it has not been saved yet 
					// should not run _wsCmdMgr.UpdateLinkStreamInfo (), even though 
					// attemptSaveNonWorkFiles flag is true 
					if (wAddinFile is { FileType: weldaVo.IWInterfaces.EnumFileType.Drive } == false)
					{
						// This call also runs when no wrapper was found.
						_wsCmdMgr.UpdateLinkStreamInfo(wAddinFile);
					}
				}

				if (wAddinFile is {FileType: weldaVo.IWInterfaces.EnumFileType.Drive})
				{
					// Bug 13481 - Excel Automation close doc auto saves the doc though user chooses not to save
					if (!Wb.Saved)
					{
						// A dirty Drive file gets its before-save handling before its close
						// handling.
						_wsCmdMgr.OnDriveFileBeforeSave(wAddinFile);
					}
					_wsCmdMgr.HandleDriveFileBeforeClose(wAddinFile);
					weldaVo.Utilities.Log.TraceExit($@"Return false, will not handle weldaVo Drive at {fileFullName}.");
					// Drive files always return false here, so the caller only notifies plugins.
					return false;
				}
			}
			catch (Exception e)
			{
				weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, e);
			}
			finally
			{
				(wAddinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
			}

			weldaVo.Utilities.Log.TraceExit($@"ShouldHandleFileEventOnClose : {result}");
			return result;
		}

		private bool IsEmbeddedOrHidden(Microsoft.Office.Interop.Excel.Workbook wb)
        {
            if (wb == null)
                return false;

			using (var addinDoc = weldaVo.Work.Integration.Objects.WOfficeDocumentFactory.CreateOfficeDocument(wb, _xlThisAddin.Application))
			{
				if (addinDoc != null)
				{
					if (addinDoc.IsOperatingInsideOtherContainer() || !addinDoc.IsVisible)
					{
						weldaVo.Utilities.Log.Debug("Skip hidden file or embeded file " + wb.FullName);
						return true;
					}
				}
			}
            return false;
        }

        private void UpdatePostSaveFile(Microsoft.Office.Interop.Excel._Workbook Wb)
		{
			// Walks the post-save queue after a successful save. For each name it restores a lost
			// profile and looks up the server profile, then tries to find the document still open.
			// If the document is not open, close handling runs for the name alone, and a
			// successful, non-cancelled run raises OnOfficeFileUpdated. An entry leaves the queue
			// when `remove` is false: after that success, after a Failed status, when the file is
			// gone from disk, or when it has no profile.
			weldaVo.Utilities.Log.TraceEnter();

			// j tracks the live count, so removing an entry below steps both i and j back to stay
			// on the next name.
			for (int j = _aPostSaveDocument.Count, i = 0; i < j; i++)
			{
				string fileFullName = _aPostSaveDocument[i] as string;

				DoubleCheckweldaVoProfile(fileFullName);

				bool remove = true;
				// Looked up before the open-document check so the disk and profile test below can
				// use it.
				weldaVo.IWInterfaces.IWDocument workSiteFile = _wsCmdMgr.GetWDocumentByPath(fileFullName);
				using (var appObject = weldaVo.Work.Integration.Objects.WIntegratedAppFactory.CreateOfficeApplication(_xlThisAddin.Application))
				{
					using (var addinDoc = weldaVo.Work.Integration.Objects.WOfficeDocumentFactory.CreateOfficeDocument(appObject, fileFullName, true))
                    {
                        if (addinDoc == null)
						{
							weldaVo.Utilities.Log.Debug($@"Update UpdatePostSaveFile : {fileFullName}");

							weldaVo.IWInterfaces.IWCommandExecuteStatus closeFileStatus = 0;
							bool alreadyClosing = false;

							if (_wsCmdMgr.HandleFileClose(null, fileFullName, ref alreadyClosing,
								    ref closeFileStatus, false, false) &&
							    closeFileStatus != weldaVo.IWInterfaces.IWCommandExecuteStatus.Cancelled)
							{
								// update the event so the plugin update after save and the latestVersion button in the Insta toolbar
								OnOfficeFileUpdated?.Invoke(this,
									new OfficeDocumentCallbackEventArgs(null, fileFullName));
								remove = false;
							}

							// file is no longer declared as a work document
							if (remove && closeFileStatus == weldaVo.IWInterfaces.IWCommandExecuteStatus.Failed)
							{
								remove = false;
							}
						}
                    }

				}

				// A missing file or a missing profile always removes the entry.
				if (weldaVo.Utilities.FileUtil.FileExists(fileFullName) != 1 || workSiteFile == null)
				{
					remove = false;
				}

				if (remove == false)
				{
					// Case 3920 - Multi session/same versions issue
					_aPostSaveDocument.Remove(fileFullName);

					//Decrement loop variables
					i--;
					j--;
				}

				// 3213774 - When Cache file is different from workspace file, when saving Excel with Save As, 
				// the Window Caption is not updated. Issue only existed for Excel because the cache files are different
				if (workSiteFile != null)
				{
					// When the queued file has a profile but the saved workbook's own path has
					// none, the saved workbook's caption is refreshed.
					if (_wsCmdMgr.GetWDocumentByPath(Wb.FullName) == null)
					{
						_wsCmdMgr.UpdateWindowCaption(Wb, Wb.FullName);
					}
				}
			} // for
			weldaVo.Utilities.Log.TraceExit();
		} // UpdatePostSaveFile()

		private void DoubleCheckweldaVoProfile(string fileFullName)
        {
            // Restores a profile recorded at BeforeSave when the file's wrapper no longer carries
            // one. It does nothing for names that were not recorded. Once a wrapper is found the
            // entry is removed, whether or not a profile was written.
            if(string.IsNullOrEmpty(fileFullName))
            {
                return;
            }

	        if (_aBeforeSaveDocument.Contains(fileFullName) == false)
	        {
		        return;
	        }

	        var addinFile = _wsCmdMgr.GetOrAddWAddinFile(null, fileFullName, false);
	        if (addinFile == null)
	        {
		        return;
	        }

	        var profile = addinFile.WDocument;

	        if (profile == null)
	        {
		        profile = _aBeforeSaveDocument[fileFullName] as weldaVo.IWInterfaces.IWDocument;
		        if (profile != null)
		        {
			        addinFile.WriteDocumentProfile(profile);
		        }
	        }

            (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
            _aBeforeSaveDocument.Remove(fileFullName);
        }

        private void UpdateUITimer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so each start produces exactly one tick.
            _updateUITimer.Stop();

			// The ribbon is refreshed only while Excel is visible.
			if (_xlThisAddin.Application.Visible)
			{
				OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(EnumUIUpdateType.RibbonNoBackstage));
			}

			// There is no FileSaveAs event in excel, use Workbook_AfterSave to rasie the FileSaveAs event.
			// Bug 13549
            if (!string.IsNullOrEmpty(_strNewfilepath))
			{
				// Raised once per Save As, after the AfterSave event has finished.
				OnOfficeFileUpdated?.Invoke(this, new OfficeDocumentCallbackEventArgs(null, _strNewfilepath));
				_strNewfilepath = null;
			}
        }

        private void PostProtectedTimer_Tick(object sender, EventArgs e)
        {
            // While another Office event is being handled the timer is left running, so the queue
            // is retried on the next tick.
            if (_wsCmdMgr.IsInOfficeEventHandling())
                return;
            lock (_thisLock)
            {
                _postProtectedTimer.Stop();

                // Removals are collected separately because an ArrayList cannot be changed while
                // foreach enumerates it.
                ArrayList removedDocs = new ArrayList();
                foreach (object obj in _aPostProtectedDocument)
                {
                    string preProcessedFileName = obj as string;
                    try
                    {
                        using (var appObject = weldaVo.Work.Integration.Objects.WIntegratedAppFactory.CreateOfficeApplication(_xlThisAddin.Application))
                        {
                            using (var addinDoc = weldaVo.Work.Integration.Objects.WOfficeDocumentFactory.CreateOfficeDocument(appObject, preProcessedFileName, true))
                            {
                                // Only documents found open and no longer protected are processed;
                                // still-protected or missing ones stay queued.
                                if (addinDoc is weldaVo.IWInterfaces.IWExcelDocument excelDoc && !excelDoc.IsProtected())
                                {
                                    IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(addinDoc.NativeObject, preProcessedFileName);
                                    // Online and Drive files rerun the open handling; any other
                                    // type is logged and dropped.
                                    if (addinFile?.FileType == weldaVo.IWInterfaces.EnumFileType.Online
                                        || addinFile?.FileType == weldaVo.IWInterfaces.EnumFileType.Drive)
                                    {
                                        bool activeFileClosed;
                                        OnOnlineWorkbookOpen(addinFile, ref preProcessedFileName, out activeFileClosed);
                                        if (!activeFileClosed)
                                        {
                                            _wsCmdMgr.HandleOleLinksOnOpen(addinFile);
                                        }
                                        weldaVo.Utilities.Log.Debug($@"closed post-protected workbook file - {obj}");
                                    }
                                    else
                                    {
                                        weldaVo.Utilities.Log.Warn($@"cannot handle post-protected workbook file - {obj}, ignored");
                                    }
                                    // A processed document leaves the queue whether it was handled
                                    // or ignored.
                                    removedDocs.Add(obj);
                                    (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Critical, ex);
                    }
                }

                foreach (object obj in removedDocs)
                {
                    _aPostProtectedDocument.Remove(obj);
                }

                // start this again if more documents were added while it was processing
                if (_aPostProtectedDocument.Count > 0)
                    _postProtectedTimer.Start();
            }
        }

        //  update the last method call tracker
        private void SetLastActiveFile(Microsoft.Office.Interop.Excel._Workbook wb)
        {
            // Stores the workbook and its name as the manager's last active file. A null workbook
            // clears both. Any failure, such as reading FullName from a closing workbook, is
            // swallowed.
            try
            {
				_wsCmdMgr.LastActiveFile = wb;
				_wsCmdMgr.LastActiveFileName = wb?.FullName;
            }
            catch
            {
                
            }
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

		/// <summary>
		/// Standard dispose pattern: calls the Dispose(bool) overload with true and suppresses
		/// finalization.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}

/*
 * Handles PowerPoint application events (window activation, new, open, print, save, close and
 * protected view) for the add-in and routes them to the commands manager `_wsCmdMgr`, the plugin
 * host `WPlugInHost.ThisHost` and this class's own events. Most handlers follow the same order.
 * They return early when the manager is gone or a password check is running, then push a COM
 * checkpoint and take the office event-handling lock. Next they classify the presentation as an
 * add-in file and dispatch on its `FileType`. They finish by popping the checkpoint and calling
 * `EndHandlingPresentation`, which releases the COM reference and the lock. Some work that a
 * handler cannot finish in place is queued by file name or profile in lists shared between
 * handlers. WinForms timers replay those lists later, skip their tick while event handling is
 * active, and restart until the list empties.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Microsoft.Win32;
using System.Windows.Forms;

using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Tools;
using Com.weldaVo.WorkOfficeAddIn;
using Com.weldaVo.iwCommandUtilities;

using weldaVo.Common.Properties;
using weldaVo.Work.Integration.Objects;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using System.Runtime.InteropServices;
using Word = Microsoft.Office.Interop.Word;
using Com.weldaVo.IWAddinInterfaces;
using PowerPointPlugInHost = weldaVo.Work.Tools.PowerPointPlugInHost;
using Com.weldaVo.WorkOfficeAddIn.Patcher;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// ConnectPowerPoint class. This class listens to the PowerPoint events.
    /// </summary>
    public partial class ConnectPowerPoint : IDisposable
    {
        #region Constants
        private const int POST_SAVE_TIMER = 300;
        private const int UPDATE_UI_TIMER = 300;
        #endregion

        #region Local Members
        /// <summary>
        /// Presentations recorded while a close was allowed to go ahead although PowerPoint still
        /// reported them unsaved. If a later close is refused, each recorded presentation is set
        /// back to unsaved and dropped. `_arMonitorMarkedSavedDocumentsHash` below maps the full
        /// name to the same presentation and is kept in step with this list.
        /// </summary>
        private readonly ArrayList _arMonitorMarkedSavedDocuments;
        private readonly Hashtable _arMonitorMarkedSavedDocumentsHash;
        /// <summary>
        /// Taken lazily from `_wsCmdMgr.MiscUtils` the first time the save prompt is needed on
        /// close.
        /// </summary>
        private MiscUtils _miscUtils;
        /// <summary>
        /// Full names of Online presentations queued at BeforeSave for `PostSaveTimer_Tick`. Names
        /// are compared case-sensitively by `ArrayList.Contains`.
        /// </summary>
        private readonly ArrayList _aPostSaveDocument;
        /// <summary>
        /// Maps a full name to the profile captured at BeforeSave. `DoubleCheckweldaVoProfile`
        /// reads it to write the profile back when the add-in file lost it, then removes the entry.
        /// </summary>
        private readonly Hashtable _aBeforeSaveDocument;
        private Timer _postSaveTimer;
        private readonly PptThisAddIn _pptThisAddin;
        /// <summary>
        /// One-shot timer started after new or open handling; its tick raises `OnUpdateUI` once.
        /// </summary>
        private Timer _updateUITimer;
        /// <summary>
        /// Cached auto-recover folder: first set to the PowerPoint folder under roaming application
        /// data, then replaced by the registry's AutoRecoverPath when present.
        /// </summary>
        private string _recoverPPTPath;
        /// <summary>
        /// Guards the post-open, post-download-open, delay-open and delay-download-reopen queues,
        /// both when adding entries and inside their timer ticks.
        /// </summary>
        private readonly object _thisLock;
        #endregion

        #region Events

        /// <summary>
        /// Event that notifies subscribers about opening of an office file
        /// </summary>
        internal event OnOfficeFileOpenHandler OnOfficeFileOpened;

        /// <summary>
        /// Event that notifies subscribers about closing of an office file
        /// </summary>
        internal event OnOfficeFileCloseHandler OnOfficeFileClose;

        /// <summary>
        /// Event that notifies subscribers about updating of an office file
        /// </summary>
        internal event OnOfficeFileUpdatedHandler OnOfficeFileUpdated;

        /// <summary>
        /// Event that notifies subscribers to update the UI elements
        /// </summary>
        internal event OnUpdateUIHandler OnUpdateUI;

        #endregion

        private void Application_WindowDeactivate(PowerPoint.Presentation Pres, PowerPoint.DocumentWindow Wn)
        {
            // The manager is set to null in `OnShutdown`, so every window event after shutdown is
            // ignored here.
            if (_wsCmdMgr == null)
            {
                return;
            }
            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pres);
            ComUtil.PushCheckpoint(Wn);
            // The lock is left below only when `EnterOfficeEventHandling` returned a positive
            // count, so an enter that granted nothing is never paired with a leave.
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            // Clears the manager's last active file; exceptions from this are discarded inside
            // `SetLastActiveFile`.
            SetLastActiveFile(null);
            ComUtil.PopCheckpoint(Pres);
            ComUtil.PopCheckpoint(Wn);
            // The event's COM arguments are released only after the checkpoints are popped, which
            // keeps the push/pop pairs balanced.
            ComUtil.ComRelease(Pres);
            ComUtil.ComRelease(Wn);
            if (locked)
            {
                _wsCmdMgr.LeaveOfficeEventHandling();
            }
            Log.TraceExit();
        }

        private void Application_WindowActivate(PowerPoint.Presentation Pres, PowerPoint.DocumentWindow Wn)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }
            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pres);
            ComUtil.PushCheckpoint(Wn);
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;

            // Records the activated presentation and its full name as the manager's last active
            // file.
            SetLastActiveFile(Pres);
            ComUtil.PopCheckpoint(Pres);
            ComUtil.PopCheckpoint(Wn);
            ComUtil.ComRelease(Pres);
            ComUtil.ComRelease(Wn);
            if (locked)
            {
                _wsCmdMgr.LeaveOfficeEventHandling();
            }
            // The ribbon refresh is requested after the lock is released, so subscribers run
            // outside event handling.
            OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(EnumUIUpdateType.RibbonNoBackstage));
            Log.TraceExit();
        }

        /// <summary>
        /// Verifies whether weldaVo attributes and profile were written successfully to added file
        /// </summary>
        /// <param name="fileFullName">file added</param>
        private void DoubleCheckweldaVoProfile(string fileFullName)
        {
            // Only files queued at BeforeSave with a profile in `_aBeforeSaveDocument` are
            // checked. If the add-in file exists but carries no `WDocument`, the profile captured
            // before the save is written back. The entry is then removed. If the add-in file
            // lookup returns null, the method returns before removal and the entry stays.
            if (string.IsNullOrEmpty(fileFullName))
            {
                return;
            }
            if (!_aBeforeSaveDocument.Contains(fileFullName))
            {
                return;
            }

            IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(null, fileFullName, false);
            if (addinFile == null)
            {
                return;
            }
            IWDocument wDoc = addinFile.WDocument;
            if (wDoc == null)
            {
                wDoc = _aBeforeSaveDocument[fileFullName] as IWDocument;
                if (wDoc != null)
                {
                    addinFile.WriteDocumentProfile(wDoc);
                }
            }
            _aBeforeSaveDocument.Remove(fileFullName);
        }

        /// <summary>
        /// Called during add-in start-up. This does the necessary initialization for the add-in.
        /// </summary>
        internal void OnStartup()
        {
            // Startup logs the process id, then checks the add-in list, registers the add-in with
            // the patcher and installs the window hook. The elapsed time is logged on exit.
            Log.Info(string.Format("On Startup, PID {0}", Process.GetCurrentProcess().Id));
            Log.TraceEnter();
            DateTime preTime = DateTime.Now;
            // Without a commands manager no startup work is done, and `_isWinHook` stays false, so
            // `OnShutdown` has no hook to release.
            if (_wsCmdMgr == null)
            {
                Log.TraceExit("CommandsManager is null.");
                return;
            }
            Microsoft.Office.Core.COMAddIns comAddIns = _pptThisAddin.Application.COMAddIns;
            // Passes the process name and the live COM add-in collection to the configuration
            // check.
            ConfigurationChecker.LaunchVerificationOfAddInList("powerpnt", comAddIns);

            BaseOfficeAppPatcher.AddDoNotDisableLlst(_pptThisAddin.Application);

            // Presentations can already be open at startup only when the add-in is enabled inside
            // a running, visible PowerPoint. Those presentations are processed here because their
            // open events have already fired.
            if (IsAppVisible() && _pptThisAddin.Application.Presentations.Count > 0)
            {
                // When PowerPoint is already opened and has presentations opened, the add-in was enabled by user.
                bool activeFileClosed;
                // Protected-view windows are handled before ordinary presentations. In both loops
                // a null item stops the loop rather than skipping it.
                foreach (PowerPoint.ProtectedViewWindow pvw in _pptThisAddin.Application.ProtectedViewWindows)
                {
                    if (pvw == null)
                    {
                        break;
                    }
                    // `activeFileClosed` is not used at startup; it is only needed by the out
                    // parameter.
                    HandleOpenedPresentation(pvw.Presentation, IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_OPEN_PROTECTEDMODE, out activeFileClosed);
                }
                foreach (PowerPoint.Presentation pres in _pptThisAddin.Application.Presentations)
                {
                    if (pres == null)
                    {
                        break;
                    }
                    // The attempt chosen here only reaches conflict handling.
                    // `HandleOpenedPresentation` computes the attempt it sends to
                    // `HandleOpenedFile` again from visibility and ReadOnly.
                    HandleOpenedPresentation(
                        pres,
                        pres.ReadOnly == Microsoft.Office.Core.MsoTriState.msoTrue
                            ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY
                            : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                        out activeFileClosed);
                }
            }
            // The hook is set last, and `_isWinHook` lets `OnShutdown` release it exactly once.
            WindowHooking.SetHook.Invoke(_pptThisAddin.Application);
            _isWinHook = true;
            Log.Debug("PowerPoint WinHook is set");

            Log.TraceExit(string.Format("Automation: OnStartup, time : {0} ms", (DateTime.Now - preTime).TotalMilliseconds));
        }

        private void HandleOpenedPresentation(PowerPoint.Presentation pres, IWEnumAttemptFileOperation attempt, out bool activeFileClosed)
        {
            // `activeFileClosed` starts false, so a null presentation or an exception reports the
            // file as still open.
            activeFileClosed = false;
            if (pres == null)
            {
                return;
            }
            IWAddinFile newFile = null;
            try
            {
                // The name is captured before handling because the manager can answer with a
                // different file in `outNewFile`. The close step below compares against this
                // original name.
                string preProcessedFileName = pres.FullName;
                newFile = _wsCmdMgr.GetOrAddWAddinFile(pres, pres.FullName);

                IWCommandExecuteStatus status = IWCommandExecuteStatus.None;

                bool isVisible = pres.Application.Visible == Microsoft.Office.Core.MsoTriState.msoTrue;
                // The attempt is EDIT only for a visible application and a presentation that is
                // not read-only; otherwise it is READONLY. For example, a hidden application
                // opening a writable file is still handled as READONLY.
                _wsCmdMgr.HandleOpenedFile(newFile, ref status,
                    isVisible && pres.ReadOnly != Microsoft.Office.Core.MsoTriState.msoTrue ? IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT : IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY,
                    out IWAddinFile outNewFile, out IWAddinDetectConflictWithDrive outWDetectFile, out activeFileClosed);
                // When the manager closed the file and substituted one with another name (compared
                // case-insensitively), the original is closed through the manager. Unless that
                // close is cancelled, the file is reported closed, its name is queued for the
                // post-open timer, and the misplaced recent-file entry is replaced by the new
                // name.
                if (status == IWCommandExecuteStatus.FileClosed
                    && outNewFile != null
                    && !string.Equals(preProcessedFileName, outNewFile.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    IWCommandExecuteStatus status1 = IWCommandExecuteStatus.None;
                    bool cancel = false;
                    if (_wsCmdMgr.HandleFileClose(pres, preProcessedFileName, outNewFile.FullName, ref cancel, ref status1, false, false))
                    {
                        if (status1 != IWCommandExecuteStatus.Cancelled)
                        {
                            activeFileClosed = true;
                            AddDocumentToPostOpen(preProcessedFileName);
                            _wsCmdMgr.DeleteMisplacedFileInRecent(preProcessedFileName, outNewFile.FullName);
                        }
                    }
                }
                // The open event is raised for the substituted file, which can be null;
                // `RaiseOfficeFileOpenEvent` accepts null.
                RaiseOfficeFileOpenEvent(outNewFile);
                if (outWDetectFile != null)
                {
                    // Drive conflicts are handled after the open event. This overwrites
                    // `activeFileClosed` with whatever `HandleConflictWithDrive` reports.
                    HandleConflictWithDrive(newFile, outWDetectFile, attempt, out activeFileClosed);
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, "HandleOpenedPresentation");
            }
            finally
            {
                (newFile as IWAddinFileCache)?.Dispose();
            }
        }

        private void RaiseOfficeFileOpenEvent(IWAddinFile outNewFile)
        {
            // An add-in file without a native object gets an office document looked up by name and
            // attached as its cached document, so that `Object` can resolve to the presentation
            // below.
            if (outNewFile != null && outNewFile.Object == null)
            {
                IWOfficeDocument od = _wsCmdMgr.OfficeApplication?.GetOfficeDocument(outNewFile.FullName, false);
                (outNewFile as IWAddinFileCache).CachedOfficeDocument = od;
            }
            // The open event, caption update and cached-document disposal happen only when the
            // object is a PowerPoint presentation.
            PowerPoint.Presentation pres = outNewFile?.Object as PowerPoint.Presentation;
            if (pres != null)
            {
                string filename = pres.FullName;
                // Raise the event
                OnOfficeFileOpened?.Invoke(this, new OfficeDocumentCallbackEventArgs(pres, filename));

                // `alwaysUpdate` is false, so Temporary and Unknown files keep their caption.
                UpdateWindowCaption(outNewFile, false);
                (outNewFile as IWAddinFileCache).DisposeCachedOfficeDocument();
            }
        }
        /// <summary>
        /// Called when the add-in is being shut down. This does the necessary cleanup.
        /// </summary>
        internal void OnShutdown()
        {
            // Shutdown tells the manager to shut down, clears it, then releases the window hook
            // when one was set.
            Log.Info(string.Format("On Shutdown, PID {0}", Process.GetCurrentProcess().Id));
            Log.TraceEnter();
            if (_wsCmdMgr == null)
            {
                Log.TraceExit("CommandsManager is null.");
                return;
            }
            _wsCmdMgr.OnShutdown();
            // Clearing the manager turns every later event handler into a no-op through their null
            // checks.
            _wsCmdMgr = null;
            if (_isWinHook)
            {
                WindowHooking.ReleaseHook.Invoke();
                _isWinHook = false;
            }
            Log.TraceExit();
        }
        /// <summary>
        /// Called after a new presentation is created
        /// </summary>
        /// <param name="Pres">PowerPoint Presentation</param>
        private void Application_AfterNewPresentation(PowerPoint.Presentation Pres)
        {
            // New presentations are handled only while a manager exists; profiling happens only
            // for a visible application that is not hosted inside another container.
            if (_wsCmdMgr == null)
            {
                return;
            }
            Log.TraceEnter(Pres?.FullName ?? "");

            // Push objects to checkpoint list.
            ComUtil.PushCheckpoint(Pres);
            bool locked = false;
            if (IsAppVisible() && !_wsCmdMgr.OfficeApplication.IsOperatingInsideOtherContainer())
            {
                Log.Debug(string.Format("isEmbedded = false, name: {0}", Pres?.FullName));
                // Both the PowerPoint and the enableProfilingNewFile options under preProfile must
                // be enabled. Otherwise the plugin is still told about the new presentation, but
                // no lock is taken and no profile is created.
                if (!_wsCmdMgr.IsOptionEnabled("preProfile", "PowerPoint", false)
                    || !_wsCmdMgr.IsOptionEnabled("preProfile", "enableProfilingNewFile", false))
                {
                    ComUtil.PopCheckpoint(Pres);
                    End_PostNewPresentation(Pres, locked);
                    Log.TraceExit();
                    return;
                }
                // The lock is taken only on the profiling path, so `locked` stays false for every
                // other exit.
                locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
                _wsCmdMgr.WNewWorkSiteFile();
            }
            // Pop checkpoint objects from checkpoint list.
            ComUtil.PopCheckpoint(Pres);
            End_PostNewPresentation(Pres, locked);
            Log.TraceExit();
        }

        /// <summary>
        /// Called at the beginning of Application_AfterNewPresentation and before exiting
        /// of Application_AfterNewPresentation to ensure file revoking is performed before
        /// document profiling
        /// </summary>
        /// <param name="Pres">PowerPoint Presentation</param>
        /// <param name="locked">if the instance is locked for event handling</param>
        private void End_PostNewPresentation(PowerPoint.Presentation Pres, bool locked)
        {
            // A presentation with an empty Path has no profile; otherwise the profile is looked up
            // by full name and may be null.
            IWDocument wDoc = IsNewPresentation(Pres) ? null : _wsCmdMgr.GetWDocumentByPath(Pres.FullName);
            // When no plugin host exists, the CreateNew action is skipped but the presentation is
            // still released and the UI timer still started.
            WPlugInHost thisHost = WPlugInHost.ThisHost;
            if (thisHost == null)
            {
                //skipping below steps as thisHost is null
            }
            else
            {
                object supportedActions = PowerPointPlugInHost.SupportedActions.CreateNew;
                WOfficeEventArgs e = new WOfficeEventArgs
                {
                    DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                    OfficeDocument = Pres,
                    ServerName = wDoc?.Server?.Display_name
                };
                thisHost.OnAction(supportedActions, e);
            }
            // Releases the presentation and, when `locked` is true, the event-handling lock,
            // before the UI timer is started.
            EndHandlingPresentation(Pres, locked);

            //trigger UI update which calls RefreshRibbonState
            _updateUITimer.Start();
        }

        /// <summary>
        /// Called after an existing document is opened but before pop of dialog specified by options
        /// based on options
        /// </summary>
        /// <param name="Pres">PowerPoint Presentation</param>
        private void Application_PresentationOpen(PowerPoint.Presentation Pres)
        {
            // A null presentation is ignored as well as a missing manager, because `FullName` is
            // read unconditionally below.
            if (_wsCmdMgr == null || Pres == null)
            {
                return;
            }

            // disabling event handling when checking password protection
            if (PowerPointO15Patcher.IsCheckingPassword)
            {
                return;
            }

            Log.TraceEnter();

            ComUtil.PushCheckpoint(Pres);

            // Read once and reused for logging, errors and the exit trace, because the
            // presentation can be closed during handling.
            string FullName = Pres.FullName;
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;

            IWDocument wDoc = null;
            bool activeFileClosed = false;
            IWAddinFile wAddin = null;
            try
            {
                Log.Debug(string.Format("filename: {0}, application visible: {1}, file size: {2}", FullName, _pptThisAddin.Application.Visible, FileUtil.FileSize(FullName)));
                // Records the presentation in the visibility cache. Later handlers use that cache
                // via `ShouldHandleFile` to decide whether a hidden or embedded file is still
                // handled.
                _officeFileVisibleCache.OnFileNewOrOpen(Pres, _pptThisAddin.Application);
                // `ShouldHandleFileEvent` is called with new files unsupported and fills `wAddin`
                // when it was null. When it declines, plugins still receive the open action with
                // whatever profile was found.
                if (!ShouldHandleFileEvent(Pres, false, ref wAddin))
                {
                    Raise_PluginOpenEvent(Pres, wAddin?.WDocument);
                    (wAddin as IWAddinFileCache)?.Dispose();
                    ComUtil.PopCheckpoint(Pres);
                    EndHandlingPresentation(Pres, locked);
                    Log.TraceExit("abort, reason: should not handle the file here");
                    return;
                }
            }
            catch (Exception exc)
            {
                // An exception during classification takes the same cleanup path as the decline
                // branch, but without a plugin event.
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Empty);
                (wAddin as IWAddinFileCache)?.Dispose();
                ComUtil.PopCheckpoint(Pres);
                EndHandlingPresentation(Pres, locked);
                return;
            }

            try
            {
                wDoc = wAddin?.WDocument;
                // A null `wAddin` makes the switch value null, which falls to the default branch.
                switch (wAddin?.FileType)
                {
                    // Online and Ngc files share one path. OLE links are handled only when the
                    // presentation was not closed during handling.
                    case EnumFileType.Online:
                    case EnumFileType.NgcFile:
                        OnOnlinePresentationOpen(wAddin, out activeFileClosed);
                        if (!activeFileClosed)
                        {
                            _wsCmdMgr.HandleOleLinksOnOpen(wAddin);
                        }
                        break;
                    // Offline files only go through Drive conflict detection, using READONLY or
                    // EDIT from the add-in file.
                    case EnumFileType.Offline:
                        OnOfflinePresentationOpen(wAddin, out activeFileClosed);
                        break;
                    case EnumFileType.SmartDocument:
                        OnSmartPresentationOpen(wAddin, out activeFileClosed);
                        break;
                    // Coauthored presentations only get their window caption refreshed.
                    case EnumFileType.SharePointCoauthoredDocument:
                        OnCoauthoredPresentationOpen(Pres);
                        break;
                    // Drive files are always checked as an edit attempt, then handled like Online
                    // files for OLE links.
                    case EnumFileType.Drive:
                        OnWorkDrivePresentationOpen(wAddin, out activeFileClosed);
                        if (!activeFileClosed)
                        {
                            _wsCmdMgr.HandleOleLinksOnOpen(wAddin);
                        }
                        break;
                    default:
                        // Raise plugin event.
                        Raise_PluginOpenEvent(Pres, wDoc);
                        (wAddin as IWAddinFileCache)?.Dispose();
                        ComUtil.PopCheckpoint(Pres);
                        EndHandlingPresentation(Pres, locked);
                        Log.TraceExit(string.Format("abort, reason: not supported add-in file type - {0}", wAddin?.FileType));
                        return;
                }
            }
            catch (Exception exc)
            {
                // A failure in type handling is logged and shown to the user, but processing
                // continues to the shared cleanup below with `activeFileClosed` as last set.
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Format("PresentationOpen : {0}", FullName));
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, FullName), exc);
                }
            }
            (wAddin as IWAddinFileCache)?.Dispose();

            // A presentation closed during handling is neither activated nor reported to plugins
            // as opened.
            if (!activeFileClosed)
            {
                SetActiveWindow(Pres);
                Raise_PluginOpenEvent(Pres, wDoc);
            }

            ComUtil.PopCheckpoint(Pres);
            // `End_PresentationOpen` releases the presentation, so the checkpoint has to be popped
            // first.
            End_PresentationOpen(Pres, locked);
            if (activeFileClosed)
            {
                Log.TraceExit();
            }
            else
            {
                Log.TraceExit("file: " + FullName + " is opened.");
            }
        }

        private static void SetActiveWindow(PowerPoint.Presentation Pres)
        {
            // Nothing to activate when the presentation has no window.
            if (Pres.Windows.Count <= 0)
            {
                return;
            }
            // Brings the PowerPoint main window to the foreground by its handle, then activates
            // the presentation's first window; the Windows collection is 1-based.
            int hwnd = Pres.Application.HWND;
            VelveMexNativeMethods.SetForegroundWindow((IntPtr)hwnd);
            Pres.Windows[1].Activate();
        }

        private static void Raise_PluginOpenEvent(PowerPoint.Presentation Pres, IWDocument wDoc)
        {
            // Plugins are notified only when a host is registered. A profile is parsed only when a
            // document profile was found, and the server name comes from that profile.
            WPlugInHost thisHost = WPlugInHost.ThisHost;
            if (thisHost == null)
            {
                return;
            }
            object supportedActions = PowerPointPlugInHost.SupportedActions.Open;
            WOfficeEventArgs e = new WOfficeEventArgs
            {
                DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                OfficeDocument = Pres,
                ServerName = wDoc?.Server?.Display_name
            };
            thisHost.OnAction(supportedActions, e);
        }

        private void End_PresentationOpen(PowerPoint.Presentation Pres, bool locked)
        {
            // Selects the default ribbon tab and creates the task pane from the open presentation
            // while the COM reference is still held.
            _wsCmdMgr.SetDefaultRibbonTab();

            _pptThisAddin.Ribbon.CreateDocWebCustomTaskPaneFromOpen(Pres);

            // The lock and COM reference are released once the task pane has read the presentation.
            EndHandlingPresentation(Pres, locked);

            //trigger UI update which calls RefreshRibbonState
            _updateUITimer.Start();
        }

        private void OnSmartPresentationOpen(IWAddinFile wAddinFile, out bool activeFileClosed)
        {
            Log.TraceEnter();
            activeFileClosed = false;
            // Skipped while the presentation is in protected view, or when its name was put on the
            // ignore list after protected-view handling.
            if (!BaseOfficeAppPatcher.IsProtectedViewActivated(_pptThisAddin.Application, wAddinFile.Object)
                && !ShouldIgnoreSmartDocument(wAddinFile.FullName))
            {
                IWCommandExecuteStatus status1 = IWCommandExecuteStatus.None;
                // The native object is kept before handling so the same presentation can be queued
                // for background closing if the manager closes it in favour of another file.
                object pvw = wAddinFile.Object;
                _wsCmdMgr.HandleOpenedSmartDocument(wAddinFile, ref status1, out IWAddinFile newFile);
                // When the manager reports FileClosed with a replacement, the presentation is
                // closed by the timer in `BackgroundCloseDocument` rather than inside this event.
                // Otherwise its caption is refreshed, skipping Temporary and Unknown files.
                if (status1 == IWCommandExecuteStatus.FileClosed && newFile != null)
                {
                    activeFileClosed = true;
                    BackgroundCloseDocument(pvw);
                }
                else
                {
                    UpdateWindowCaption(wAddinFile, false);
                }

                // A replacement file is disposed here only when it is a different object; the
                // caller disposes `wAddinFile` itself.
                if (newFile != wAddinFile)
                {
                    (newFile as IWAddinFileCache)?.Dispose();
                }
            }
            Log.TraceExit();
        }

        private void OnOfflinePresentationOpen(IWAddinFile addinFile, out bool activeFileClosed)
        {
            // A read-only add-in file is checked as a READONLY attempt, any other as EDIT.
            DetectingDriveConflictOnOpen(addinFile, addinFile.ReadOnly
                ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY
                : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                out activeFileClosed);
        }

        private void OnCoauthoredPresentationOpen(PowerPoint.Presentation Pres)
        {
            // Uses the presentation overload, which updates only when Path is non-empty and the
            // application is visible.
            UpdateWindowCaption(Pres);
        }

        private void OnOnlinePresentationOpen(IWAddinFile addinFile, out bool activeFileClosed)
        {
            activeFileClosed = false;
            // Only a live presentation object can be handed to `HandleOpenedPresentation`;
            // otherwise the file is reported as still open.
            if (!(addinFile.Object is PowerPoint.Presentation pres))
            {
                return;
            }
            HandleOpenedPresentation(pres,
                addinFile.ReadOnly
                    ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY
                    : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                out activeFileClosed);
        }

        private void OnWorkDrivePresentationOpen(IWAddinFile addinFile, out bool activeFileClosed)
        {
            // Drive files are always checked as an edit attempt, whatever their read-only state.
            DetectingDriveConflictOnOpen(addinFile,
                IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                out activeFileClosed);
        }
        private void DetectingDriveConflictOnOpen(IWAddinFile addinFile, IWEnumAttemptFileOperation op, out bool activeFileClosed)
        {
            // Starts true, so an object that is not a presentation is reported as closed and the
            // open handler skips activation and the plugin open event.
            activeFileClosed = true;
            if (!(addinFile.Object is PowerPoint.Presentation))
            {
                return;
            }
            // `DetectConflictWithDrive` overwrites `activeFileClosed`. The conflict is acted on
            // only when detection returns true and produced a result.
            if (_wsCmdMgr.DetectConflictWithDrive(addinFile, op,
                out IWAddinDetectConflictWithDrive wAddinDetectFile, out activeFileClosed)
                && wAddinDetectFile != null)
            {
                HandleConflictWithDrive(addinFile, wAddinDetectFile, op, out activeFileClosed);
            }
        }

        private void HandleConflictWithDrive(IWAddinFile addinFile, IWAddinDetectConflictWithDrive wAddinDetectFile, IWEnumAttemptFileOperation op, out bool activeFileClosed)
        {
            // No path below sets this to true, so callers see false after conflict handling.
            activeFileClosed = false;
            string srcFileName = addinFile.FullName;
            // The source file is to be closed: it is queued for the post-open timer, and any
            // already open copy is activated and given a refreshed caption.
            if (wAddinDetectFile.CloseSource)
            {
                activeFileClosed = false;
                AddDocumentToPostOpen(srcFileName);
                if (wAddinDetectFile.ExistingOpenedFile != null)
                {
                    wAddinDetectFile.ExistingOpenedFile.Activate();
                    _wsCmdMgr.UpdateWindowCaption(null, wAddinDetectFile.ExistingOpenedFile.FullName);
                }
            }
            // A second file named by the detection result is closed through the manager. Only when
            // that close succeeds without cancelling is the close event raised, the name queued
            // for post-open closing, and the source caption refreshed.
            if (!string.IsNullOrEmpty(wAddinDetectFile.TargetFile2Close))
            {
                IWAddinFile newFile = _wsCmdMgr.GetOrAddWAddinFile(null, wAddinDetectFile.TargetFile2Close);
                IWCommandExecuteStatus status0 = IWCommandExecuteStatus.None;
                bool outCancel = false;
                if (_wsCmdMgr.HandleFileClose(newFile.Object, wAddinDetectFile.TargetFile2Close, ref outCancel, ref status0, false, false)
                    && !outCancel)
                {
                    OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(newFile.Object, newFile.FullName));
                    AddDocumentToPostOpen(wAddinDetectFile.TargetFile2Close);
                    _wsCmdMgr.UpdateWindowCaption(addinFile.Object, addinFile.FullName);
                }
            }
            // The name is queued for opening by the delay-open timer, not opened inside this
            // event.
            if (!string.IsNullOrEmpty(wAddinDetectFile.TargetFile2Open))
            {
                AddDocumentToDelayOpen(wAddinDetectFile.TargetFile2Open);
            }
            // CloseAndReopen queues the current profile for closing, downloading and reopening,
            // with the same attempt `op`.
            if (wAddinDetectFile.CloseAndReopen)
            {
                IWDocument updatedDoc = addinFile.WDocument;
                AddDocumentToPostDownloadOpen(updatedDoc, op);
            }
            // A profile to download and open is queued for the delay-download-reopen timer, again
            // with `op`.
            IWDocument doc = wAddinDetectFile.TargetFile2DownloadAndOpen;
            if (doc != null)
            {
                AddDocumentToDelayDownloadReOpen(doc, op);
            }
        }

        private void AddDocumentToPostOpen(string preProcessedFileName)
        {
            // Duplicate names are ignored, and the timer is started only when a name was actually
            // added.
            lock (_thisLock)
            {
                if (!_aPostOpenDocument.Contains(preProcessedFileName))
                {
                    _aPostOpenDocument.Add(preProcessedFileName);
                    _postOpenTimer.Start();
                }
            }
        }

        private void AddDocumentToPostDownloadOpen(IWDocument updatedDoc, IWEnumAttemptFileOperation op)
        {
            // Keyed by profile object, so a profile that is already queued keeps its first
            // attempt. A null profile would throw, because Dictionary rejects null keys.
            lock (_thisLock)
            {
                if (!_aPostDownloadOpenDocument.ContainsKey(updatedDoc))
                {
                    _aPostDownloadOpenDocument.Add(updatedDoc, op);
                    _postDownloadOpenTimer.Start();
                }
            }
        }

        /// <summary>
        /// Adds a document name to delay-open list
        /// </summary>
        /// <param name="fileName">the name of the file to be added</param>
        private void AddDocumentToDelayOpen(string fileName)
        {
            lock (_thisLock)
            {
                // Empty names are dropped. Names are lowered invariantly so that case variants of
                // the same path share one entry.
                if (string.IsNullOrEmpty(fileName))
                {
                    return;
                }
                // For example, "C:\Docs\A.pptx" and "c:\docs\a.PPTX" both become "c:\docs\a.pptx"
                // and are queued once.
                string fileNameLower = fileName.ToLowerInvariant();

                if (!_aDelayOpenFile.Contains(fileNameLower))
                {
                    _aDelayOpenFile.Add(fileNameLower);
                    _delayFileOpenTimer.Start();
                }
            }
        }

        private void AddDocumentToDelayDownloadReOpen(IWDocument doc, IWEnumAttemptFileOperation op)
        {
            // Like the post-download queue, a profile already waiting keeps its first attempt and
            // the timer is started only for a new entry.
            lock (_thisLock)
            {
                if (!_aDelayDownloadReOpen.ContainsKey(doc))
                {
                    _aDelayDownloadReOpen.Add(doc, op);
                    _delayDownloadReopenTimer.Start();
                }
            }
        }

        private void Application_PresentationPrint(PowerPoint.Presentation Pres)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }
            // Printing reads `Pres.FullName` unconditionally, so it expects a non-null
            // presentation.
            Log.TraceEnter(Pres.FullName ?? "");

            ComUtil.PushCheckpoint(Pres);
            bool locked = false;

            // Any pending post-save entry for this presentation is dropped before the print is
            // handled. The post-save timer restarts if other entries remain.
            RemoveDocumentFromPostSave(Pres);
            try
            {
                // If the add-in cannot find the physical file, we raise the plugin event and
                // return w/o any handling.
                if (IsNewPresentation(Pres) || FileUtil.FileExists(Pres.FullName) != 1)
                {
                    Raise_PluginPrintEvent(Pres, null);
                    Log.TraceExit("abort, reason: new presentation or file does not exist");
                    return;
                }
                // The cached entry for this path is dropped before the add-in file is fetched
                // again.
                _wsCmdMgr.RemoveCachedFile(Pres.FullName);
                IWAddinFile wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Pres, Pres.FullName);
                // The plugin print event is raised before the type checks, so plugins hear about
                // every existing file that is printed, including unsupported ones.
                Raise_PluginPrintEvent(Pres, wAddinFile?.WDocument);
                if (wAddinFile == null ||
                    wAddinFile.FileType == EnumFileType.Temporary ||
                    wAddinFile.FileType == EnumFileType.Unknown)
                {
                    Log.TraceExit("abort, reason: null add-in file object or not supported add-in file type");
                    return;
                }
                // Auditing is limited to Online and Drive files and requires the audit option
                // EnableAuditPowerPointPrint, which defaults to enabled.
                if (!(wAddinFile.FileType == EnumFileType.Online || wAddinFile.FileType == EnumFileType.Drive)
                    || !_wsCmdMgr.IsOptionEnabled("audit", "EnableAuditPowerPointPrint", true))
                {
                    Log.TraceExit("abort, reason: not supported add-in file type or print auditing is disabled");
                    return;
                }

                // The lock is taken only after the cheap checks, so earlier returns leave `locked`
                // false and the finally block does not leave the lock.
                locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
                if (!ShouldHandleFileEvent(Pres, false, ref wAddinFile))
                {
                    Log.TraceExit("abort, should not handle here");
                    return;
                }

                // Online and Drive share the same print path. No other type reaches this switch
                // after the checks above.
                switch (wAddinFile.FileType)
                {
                    case EnumFileType.Online:
                    case EnumFileType.Drive:
                        OnOnlinePresentationPrint(wAddinFile);
                        break;
                }
                Log.TraceExit("PresentationPrint: filename: " + Pres.FullName);
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Empty);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCPRINT, Pres.FullName), exc);
                }
            }
            finally
            {
                // Runs on every exit, including the early returns, and releases the presentation
                // and any lock taken.
                ComUtil.PopCheckpoint(Pres);
                EndHandlingPresentation(Pres, locked);
            }
        }

        private static void Raise_PluginPrintEvent(PowerPoint.Presentation Pres, IWDocument wDoc)
        {
            WPlugInHost thisHost = WPlugInHost.ThisHost;
            if (thisHost == null)
            {
                return;
            }
            object supportedActions = PowerPointPlugInHost.SupportedActions.Print;
            WOfficeEventArgs e = new WOfficeEventArgs
            {
                DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                OfficeDocument = Pres,
                ServerName = wDoc?.Server?.Display_name
            };
            thisHost.OnAction(supportedActions, e);
        }

        /// <summary>
        /// Notifies beginning of Printing an open document
        /// </summary>
        /// <param name="wAddinFile">add-in file object of the presentation</param>
        private void OnOnlinePresentationPrint(IWAddinFile wAddinFile)
        {
            if (wAddinFile == null)
            {
                return;
            }
            bool isEnabled = false;
            // The page option defaults to the PNone name when not set.
            object printPages = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options,
                                                    "audit",
                                                    "AuditPowerPointPrintPages",
                                                    IWEnumAuditPrintPageType.PNone.ToString());
            if (printPages != null)
            {
                string s = (string)Convert.ChangeType(printPages, typeof(string));

                // "All" and "IWEnumAuditPrintPageType.All" match in any case; the AllPages name
                // matches only with exact case. For example "all" enables full-page auditing,
                // while "allpages" does not.
                if (string.Compare(s, "All", true) == 0
                    || string.Compare(s, "IWEnumAuditPrintPageType.All", true) == 0
                    || string.Compare(s, IWEnumAuditPrintPageType.AllPages.ToString()) == 0)
                {
                    isEnabled = true;
                }
            }

            IWEnumCallbackStatusType status1 = IWEnumCallbackStatusType.Continue;
            // Extensions can veto the print. Only Continue goes on to the audit, so any status
            // other than Continue or Cancel also skips it.
            _wsCmdMgr.GetAddinCommandExtensibility().Fire_DocumentBeforePrint(wAddinFile.Object, _wsCmdMgr.WOptions, _wsCmdMgr.ContextItems, out status1);
            if (status1 == IWEnumCallbackStatusType.Cancel)
            {
                return;
            }

            //fire audit events first then open print dialog
            if (status1 == IWEnumCallbackStatusType.Continue)
            {
                if (!isEnabled)
                {
                    // Without full-page auditing the page count sent is 0; otherwise it is the
                    // slide count, for example 12 for a 12-slide presentation.
                    _wsCmdMgr.FilePrintOut(wAddinFile, 0);
                }
                else
                {
                    _wsCmdMgr.FilePrintOut(wAddinFile, (wAddinFile.Object as PowerPoint.Presentation).Slides.Count);
                }
            }
        }
        private void Application_PresentationBeforeSave(PowerPoint.Presentation Pres, ref bool Cancel)
        {
            if (Pres == null)
            {
                return;
            }

            // disabling event handling when checking password protection
            if (PowerPointO15Patcher.IsCheckingPassword)
            {
                return;
            }

            Log.TraceEnter(Pres.FullName ?? "");

            ComUtil.PushCheckpoint(Pres);

            // Read before any check, so even skipped saves update the name used by the Save
            // handler.
            _strOldSaveAsFilename = Pres.FullName; // Save the old file name for renaming taskpane.
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            try
            {
                // Hidden or embedded presentations that the visibility cache does not track are
                // reported to plugins without a profile and not processed further.
                if (IsEmbeddedOrHidden(Pres) && !_officeFileVisibleCache.ShouldHandleFile(Pres, _pptThisAddin.Application))
                {
                    Raise_PluginBeforeSaveEvent(Pres, null, ref Cancel);
                    Log.TraceExit("abort, reason: presentation is not visible");
                    return;
                }
                // The final false is passed through as in DoubleCheckweldaVoProfile.
                IWAddinFile wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Pres, Pres.FullName, false);

                IWDocument wDoc = wAddinFile?.WDocument;
                // Plugins see the profile and can cancel the save before the add-in does anything
                // itself.
                Raise_PluginBeforeSaveEvent(Pres, wDoc, ref Cancel);

                // A cancelled save or an unsupported file type stops here, after the plugin event.
                if (wAddinFile == null
                    || wAddinFile.FileType == EnumFileType.Temporary
                    || wAddinFile.FileType == EnumFileType.Unknown
                    || Cancel)
                {
                    Log.TraceExit("abort, reason: null add-in file object, not supported add-in file type or cancelled");
                    return;
                }
                // The link map is updated only for presentations that are not protected.
                if (!_wsCmdMgr.OfficeApplication.IsFileProtected(Pres.FullName))
                {
                    _wsCmdMgr.UpdateLinkMap(wAddinFile);
                }

                // URL-based names are not handled on save, and neither are files that
                // `ShouldHandleFileEvent` rejects.
                if (UrlUtil.IsValidURL(Pres.FullName, true)
                    || !ShouldHandleFileEvent(Pres, false, ref wAddinFile))
                {
                    Log.TraceExit("abort, reason: presentation full name is url or should not handled here");
                    return;
                }

                // Online files are queued for the post-save check; Drive files are handed to the
                // manager before saving. Other types need nothing more.
                switch (wAddinFile.FileType)
                {
                    case EnumFileType.Online:
                        OnOnlinePresentationBeforeSave(Pres, wDoc);
                        break;
                    case EnumFileType.Drive:
                        _wsCmdMgr.OnDriveFileBeforeSave(wAddinFile);
                        break;
                }

                Log.TraceExit(string.Format("BeforeSave : name: {0}, cancel flag : {1}", Pres.FullName, Cancel));
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Empty);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCSAVE, Pres.FullName), exc);
                }
            }
            finally
            {
                ComUtil.PopCheckpoint(Pres);
                EndHandlingPresentation(Pres, locked);
            }
        }

        private void EndHandlingPresentation(PowerPoint.Presentation Pres, bool locked)
        {
            // The password-protection cache is invalidated only for visible, non-embedded
            // presentations. It is checked before the release, because `IsEmbeddedOrHidden` still
            // needs the live presentation.
            if (!IsEmbeddedOrHidden(Pres))
            {
                PowerPointO15Patcher.InvalidatePasswordProtectionStatusCache(Pres);
            }

            // Releases the COM reference that the event passed in, then leaves the lock if this
            // handler took it.
            ComUtil.ComRelease(Pres);
            if (locked)
            {
                _wsCmdMgr.LeaveOfficeEventHandling();
            }
        }

        private static void Raise_PluginBeforeSaveEvent(PowerPoint.Presentation Pres, IWDocument wDoc, ref bool Cancel)
        {
            // Fire event to plugin residing in host process
            WOfficeBeforeSaveEventArgs wOfficeBeforeSaveEventArgs = new WOfficeBeforeSaveEventArgs
            {
                DocumentProfile = wDoc != null ? WDocumentProfile.Parse.Invoke(wDoc) : null,
                OfficeDocument = Pres,
                ServerName = wDoc?.Server?.Display_name,
                SaveAsUI = -1
            };

            // Fire before save event
            WPlugInHost.ThisHost?.OnAction(PowerPointPlugInHost.SupportedActions.BeforeSave, wOfficeBeforeSaveEventArgs);
            // The plugin can only set `Cancel`; a `Cancel` that was already true is never cleared
            // here. With no host, `Cancel` is left as it was.
            if (wOfficeBeforeSaveEventArgs.Cancel)
            {
                // The plugin/host require for the save as operation to be terminated.
                Cancel = true;
            }
        }

        private void OnOnlinePresentationBeforeSave(PowerPoint.Presentation Pres, IWDocument wDoc)
        {
            // Records the name and profile for the post-save timer; read-only presentations are
            // skipped there.
            AddDocumentToPostSave(Pres, wDoc);
        }

        private void Application_PresentationSave(PowerPoint.Presentation Pres)
        {
            // Unlike BeforeSave, a missing manager is checked here.
            if (Pres == null || _wsCmdMgr == null)
            {
                return;
            }

            // disabling event handling when checking password protection
            if (PowerPointO15Patcher.IsCheckingPassword)
            {
                return;
            }

            Log.TraceEnter(Pres.FullName ?? "");
            ComUtil.PushCheckpoint(Pres);
            try
            {
                // Hidden or embedded presentations not tracked by the visibility cache are skipped
                // entirely, without a plugin event.
                if (IsEmbeddedOrHidden(Pres) && !_officeFileVisibleCache.ShouldHandleFile(Pres, _pptThisAddin.Application))
                {
                    Log.TraceExit("Skip hidden file '" + Pres.FullName + "'.");
                    return;
                }
                // Only when `FileUtil.FileExists` returns 1 is the file treated as present on
                // disk. In that case the post-save entry for this presentation is dropped, the
                // plugin gets the profile and the caption is refreshed even for Temporary or
                // Unknown files.
                if (FileUtil.FileExists(Pres.FullName) == 1)
                {
                    RemoveDocumentFromPostSave(Pres);
                    IWAddinFile wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Pres, Pres.FullName);
                    IWDocument wDoc = wAddinFile?.WDocument;
                    Raise_PluginSaveEvent(Pres, wDoc);
                    UpdateWindowCaption(wAddinFile, true);
                }
                else
                {
                    Raise_PluginSaveEvent(Pres, null);
                }
                // Uses the name saved in BeforeSave; if Save fires without a BeforeSave the old
                // name is stale.
                _pptThisAddin.Ribbon.ReplaceTaskPaneWithNewFileName(_strOldSaveAsFilename, Pres.FullName);
                Log.TraceExit();
            }
            finally
            {
                ComUtil.PopCheckpoint(Pres);
                // Save takes no lock, so `EndHandlingPresentation` is called with false and only
                // releases the presentation.
                EndHandlingPresentation(Pres, false);
            }
        }
        private static void Raise_PluginSaveEvent(PowerPoint.Presentation Pres, IWDocument wDoc)
        {
            WPlugInHost thisHost = WPlugInHost.ThisHost;
            if (thisHost == null)
            {
                return;
            }
            object supportedActions = PowerPointPlugInHost.SupportedActions.Save;
            WOfficeEventArgs e = new WOfficeEventArgs
            {
                DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                OfficeDocument = Pres,
                ServerName = wDoc?.Server?.Display_name
            };
            thisHost.OnAction(supportedActions, e);
        }

        private void Application_PresentationBeforeClose(PowerPoint.Presentation Pres, ref bool Cancel)
        {
            if (Pres == null)
            {
                Log.Debug("abort, reason: null Pres");
                return;
            }

            // disabling event handling when checking password protection
            if (PowerPointO15Patcher.IsCheckingPassword)
            {
                return;
            }

            Log.TraceEnter();

            ComUtil.PushCheckpoint(Pres);
            // Pending post-save and post-protected work for this presentation is discarded before
            // the close is examined.
            RemoveDocumentFromPostSave(Pres);
            RemoveDocumentFromPostProtected(Pres);
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            string fileName;
            IWAddinFile wAddinFile = null;
            try
            {
                // The name comes from the patcher helper and can differ from `Pres.FullName`. The
                // skip list below is still checked with `Pres.FullName`.
                fileName = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, _wsCmdMgr.WOptions, Pres);

                Log.Debug(String.Concat("FullName: ", fileName));
                // Without a name the close cannot be tracked, so only the plugin is notified.
                if (string.IsNullOrEmpty(fileName))
                {
                    Raise_PluginBeforeCloseEvent(Pres, null, ref Cancel);
                    Log.TraceExit("File's full name is empty. ");
                    return;
                }
                // Files that `PostDownloadOpenTimer_Tick` is closing for reopening are on this
                // list and get only the plugin event.
                if (_aSkipHandleFileCloseEvent.Contains(Pres.FullName))
                {
                    Raise_PluginBeforeCloseEvent(Pres, null, ref Cancel);
                    Log.TraceExit("Skip handle Close'" + Pres.FullName + "'.");
                    return;
                }

                if (IsEmbeddedOrHidden(Pres) && !_officeFileVisibleCache.ShouldHandleFile(Pres, _pptThisAddin.Application))
                {
                    Raise_PluginBeforeCloseEvent(Pres, null, ref Cancel);
                    Log.TraceExit();
                    return;
                }
                // If the user declines to end the review, `Cancel` becomes true. The check after
                // the plugin event then returns without further handling.
                EndPreview(Pres, ref Cancel);
                // Clears any ignore mark so a later open of the same smart document is handled
                // again.
                RemoveFromIgnoredSmartDocumentList(fileName);
                _wsCmdMgr.RemoveCachedFile(fileName);
                wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Pres, fileName);
                // Temporary and Unknown files are dropped unless the presentation is new. For
                // example, a never-saved Temporary presentation continues to the checks below.
                if (wAddinFile == null
                    || ((wAddinFile.FileType == EnumFileType.Temporary || wAddinFile.FileType == EnumFileType.Unknown) && !IsNewPresentation(Pres)))
                {
                    Raise_PluginBeforeCloseEvent(Pres, wAddinFile, ref Cancel);
                    Log.TraceExit(string.Format("This file {0}'s type {1} don't need to be supported. Cancel: {2}.", fileName, wAddinFile?.FileType, Cancel));
                    return;
                }
                Raise_PluginBeforeCloseEvent(Pres, wAddinFile, ref Cancel);
                if (Cancel)
                {
                    Log.TraceExit("plugin onAction canceled the presentation " + Pres.FullName + ".");
                    return;
                }

                // New files are supported here (`true`), unlike on open and save.
                if (!ShouldHandleFileEvent(Pres, true, ref wAddinFile))
                {
                    Log.TraceExit("Should not handle before close event on " + Pres.FullName + ".");
                    return;
                }

                //InternalPresentationBeforeClose() is handling internally as it has condition to check whether the latest version is being linked or not.
                if (!IsNewPresentation(Pres) && Pres.Saved == Microsoft.Office.Core.MsoTriState.msoTrue && wAddinFile.FileType != EnumFileType.Drive)
                {
                    _wsCmdMgr.UpdateLinkStreamInfo(wAddinFile);
                }
                if (wAddinFile != null && wAddinFile.FileType == EnumFileType.Drive)
                {
                    Log.TraceExit("Return false, will not handle weldaVo Drive at " + fileName + ".");
                    return;
                }

                // The modification check only feeds a debug log. It falls back to the manager's
                // own check when PowerPoint reports the presentation as saved.
                if (Log.IsDebugEnabled && (!IsNewPresentation(Pres)))
                {
                    bool isDocModified = Pres.Saved == Microsoft.Office.Core.MsoTriState.msoFalse;
                    if (!isDocModified)
                    {
                        isDocModified = WDocumentManager.IsWorkSiteFileModified(fileName, _wsCmdMgr.WOptions, false);
                    }
                    Log.Debug($"BeforeClose : name : {fileName} has been changed = {isDocModified}.");
                }
                // Without a profile the close is processed further only in active mode.
                if (wAddinFile?.WDocument == null && !_wsCmdMgr.IsActiveMode)
                {
                    Log.TraceExit("document profile missing and not in active mode");
                    return;
                }

                Log.Debug("Fire DocumentBeforeClose events");
                IWEnumCallbackStatusType status0 = IWEnumCallbackStatusType.Continue;
                _wsCmdMgr.GetAddinCommandExtensibility().Fire_DocumentBeforeClose(Pres, _wsCmdMgr.WOptions, _wsCmdMgr.ContextItems, out status0);
                Log.Debug(string.Format("BeforeClose: - WeldaVo IWEnumCallbackStatusType's status :{0}", status0));

                // An extension cancel sets `Cancel` and stops before the save prompt.
                if (status0 == IWEnumCallbackStatusType.Cancel)
                {
                    Log.Debug("Closing the presentation : " + fileName + " has been canceled.");
                    Cancel = true;
                    Log.TraceExit();
                    return;
                }
                // Runs the prompt-and-save flow, which may set or clear `Cancel`.
                InternalPresentationBeforeClose(Pres, wAddinFile?.WDocument, ref Cancel);
                Log.TraceExit(string.Format("BeforeClose : name: {0}, cancel flag : {1}", Pres.FullName, Cancel));
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Format("BeforeClose : {0}", Pres.FullName));
            }
            finally
            {
                ComUtil.PopCheckpoint(Pres);
                (wAddinFile as IWAddinFileCache)?.Dispose();
                EndHandlingPresentation(Pres, locked);
            }
        }

        private void EndPreview(PowerPoint.Presentation Pres, ref bool Cancel)
        {
            // Only presentations in merge mode ask the user. Yes ends the review; any other answer
            // cancels the close.
            if (Pres.InMergeMode)
            {
                if (iwMessageBox.Show(string.Format(LocalizableResources.IDS_ENDREVIEW, Pres.Name),
                    LocalizableResources._WELDAVO_NORMAL,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
                {

                    Cancel = true;
                }
                else
                {
                    Pres.EndReview();
                }
            }
        }

        private static void Raise_PluginBeforeCloseEvent(PowerPoint.Presentation Pres, IWAddinFile wAddin, ref bool Cancel)
        {
            // Fire event to plugin residing in host process
            WOfficeEventArgs wOfficeEventArgs = new WOfficeEventArgs
            {
                DocumentProfile = wAddin?.WDocument != null ? WDocumentProfile.Parse.Invoke(wAddin.WDocument) : null,
                OfficeDocument = Pres,
                ServerName = wAddin != null ? wAddin.WDocument?.Server?.Display_name : null
            };

            // Fire before close event
            WPlugInHost.ThisHost?.OnAction(PowerPointPlugInHost.SupportedActions.BeforeClose, wOfficeEventArgs);
            if (wOfficeEventArgs.Cancel)
            {
                // The plugin/host require for the close operation to be terminated.
                Cancel = true;
            }
        }

        private void Application_WindowSelectionChange(PowerPoint.Selection Sel)
        {
            // Selection changes are forwarded to the manager between a checkpoint push and pop.
            Log.TraceEnter(string.Format("{0}", Sel?.Type));
            ComUtil.PushCheckpoint(Sel);

            _wsCmdMgr.OnWindowSelectionChanged();
            ComUtil.PopCheckpoint(Sel);
            Log.TraceExit();
        }

        private void Application_PresentationClose(PowerPoint.Presentation Pres)
        {
            if (Pres == null)
            {
                return;
            }

            // disabling event handling when checking password protection
            if (PowerPointO15Patcher.IsCheckingPassword)
            {
                return;
            }

            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pres);
            // Read once because the presentation is closing.
            string fileName = Pres.FullName;
            Log.Debug(fileName ?? "");
            bool locked = false;
            IWDocument wDoc = null;
            IWAddinFile wAddin = null;


            try
            {
                // Close handling is skipped for names on the skip list and for untracked hidden or
                // embedded presentations. The plugin Close event is still raised in the finally
                // block.
                if (_aSkipHandleFileCloseEvent.Contains(fileName))
                {
                    Log.TraceExit("Skip handle Close'" + fileName + "'.");
                    return;
                }
                if (IsEmbeddedOrHidden(Pres) && !_officeFileVisibleCache.ShouldHandleFile(Pres, _pptThisAddin.Application))
                {
                    Log.TraceExit("Skip hidden file '" + fileName + "'.");
                    return;
                }
                // The lock is taken only after those checks.
                locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
                // Stops when the presentation is embedded in an open Word document and still
                // unsaved; see `HandleEmbeddedPresentation`.
                if (HandleEmbeddedPresentation(Pres))
                {
                    Log.TraceExit("Skip handle Close'" + fileName + "'.");
                    return;
                }
                // `&&` binds tighter than `||`, so a new presentation stops here when the manager
                // is passive or when the presentation is saved.
                if (IsNewPresentation(Pres) && _wsCmdMgr.IsPassiveMode() ||
                    (IsNewPresentation(Pres) && Pres.Saved == Microsoft.Office.Core.MsoTriState.msoTrue))
                {
                    Log.TraceExit();
                    return;
                }
                wAddin = _wsCmdMgr.GetOrAddWAddinFile(Pres, fileName);
                wDoc = wAddin?.WDocument;
                if (wAddin == null ||
                    wAddin.FileType == EnumFileType.Temporary ||
                    wAddin.FileType == EnumFileType.Unknown)
                {
                    Log.TraceExit(string.Format("This file {0}'s type {1} don't need to be supported. saved : {2} ", fileName, wAddin?.FileType, Pres.Saved));
                    return;
                }
                // Saved existing files other than Drive files get their link stream information
                // refreshed.
                if (!IsNewPresentation(Pres) && Pres.Saved == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    if (wAddin?.FileType != EnumFileType.Drive)
                    {
                        _wsCmdMgr.UpdateLinkStreamInfo(wAddin);
                    }
                }
                Log.TraceExit();
            }
            finally
            {
                // The plugin Close event is raised on every exit, with a null profile when the
                // lookup was not reached.
                Raise_PluginCLoseEvent(Pres, wDoc);
                ComUtil.PopCheckpoint(Pres);
                (wAddin as IWAddinFileCache)?.Dispose();
                EndHandlingPresentation(Pres, locked);
            }
        }

        private bool HandleEmbeddedPresentation(PowerPoint.Presentation pres)
        {
            // This variable first holds the application's visibility. Further down it becomes the
            // "match found" flag and is set to msoFalse when an embedded copy is found.
            Microsoft.Office.Core.MsoTriState hasEmbeddedFile = _pptThisAddin.Application.Visible;
            if (hasEmbeddedFile != Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                return false;
            }
            // The Word scan runs only when the integration option CheckEmbeddedWordFile is
            // enabled.
            if (!_wsCmdMgr.IsOptionEnabled("integration", "CheckEmbeddedWordFile", false))
            {
                return false;
            }
            Word._Application word;
            try
            {
                // `GetActiveObject` throws when no Word instance is registered as running; that
                // case is treated as having no embedding.
                word = (Word._Application)Marshal.GetActiveObject("Word.Application");
            }
            catch (Exception)
            {
                word = null;
            }
            if (word == null)
            {
                return false;
            }
            string fileName = pres.FullName;
            // Scans the inline shapes of every open Word document for embedded OLE presentations
            // whose full name matches this one, ignoring case. Each embedded presentation is
            // released whether it matches or not, and the first match ends both loops.
            foreach (Word._Document doc in word.Documents)
            {
                foreach (Word.InlineShape shape in doc.InlineShapes)
                {
                    if (shape.Type == Word.WdInlineShapeType.wdInlineShapeEmbeddedOLEObject)
                    {
                        if (shape.OLEFormat.Object is PowerPoint._Presentation embedded)
                        {
                            if (string.Compare(embedded.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                hasEmbeddedFile = Microsoft.Office.Core.MsoTriState.msoFalse;
                                ComUtil.ComRelease(embedded);
                                break;
                            }
                            else
                            {
                                ComUtil.ComRelease(embedded);
                            }
                        }
                    }
                }
                if (hasEmbeddedFile == Microsoft.Office.Core.MsoTriState.msoFalse)
                {
                    break;
                }
            }
            ComUtil.ComRelease(word);
            // True only when a match was found, the presentation is unsaved and the manager is not
            // passive. For example, a visible PowerPoint with the option on, an unsaved embedded
            // copy open in Word and active mode gives true.
            if (hasEmbeddedFile == Microsoft.Office.Core.MsoTriState.msoFalse &&
                pres.Saved == Microsoft.Office.Core.MsoTriState.msoFalse &&
                !_wsCmdMgr.IsPassiveMode())
            {
                return true;
            }
            return false;
        }

        private static void Raise_PluginCLoseEvent(PowerPoint.Presentation Pres, IWDocument wDoc)
        {
            WPlugInHost thisHost = WPlugInHost.ThisHost;
            if (thisHost == null)
            {
                return;
            }
            // The Close action carries a profile and server name only when a profile was found
            // before the close.
            object supportedActions = PowerPointPlugInHost.SupportedActions.Close;
            WOfficeEventArgs e = new WOfficeEventArgs
            {
                DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                OfficeDocument = Pres,
                ServerName = wDoc?.Server?.Display_name
            };
            thisHost.OnAction(supportedActions, e);
        }

        private void Application_PresentationCloseFinal(PowerPoint.Presentation Pres)
        {
            if (Pres == null)
            {
                return;
            }

            // disabling event handling when checking password protection
            if (PowerPointO15Patcher.IsCheckingPassword)
            {
                return;
            }

            Log.TraceEnter();

            ComUtil.PushCheckpoint(Pres);
            IWAddinFile wAddin = null;

            try
            {
                string FullName = Pres.FullName;

                Log.Debug(String.Concat("FullName: ", FullName));

                // Skip-listed and untracked hidden presentations get no final-close handling and
                // no plugin event.
                if (_aSkipHandleFileCloseEvent.Contains(FullName))
                {
                    Log.TraceExit("Skip handle Close'" + FullName + "'.");
                    return;
                }

                if (IsEmbeddedOrHidden(Pres) && !_officeFileVisibleCache.ShouldHandleFile(Pres, _pptThisAddin.Application))
                {
                    Log.TraceExit("Skip embedded or hidden file '" + FullName + "'.");
                    return;
                }
                // The presentation leaves the visibility cache at final close, so a reopened file
                // is registered again on open.
                _officeFileVisibleCache.RemoveCache(Pres, _pptThisAddin.Application);

                wAddin = _wsCmdMgr.GetOrAddWAddinFile(Pres, Pres.FullName);
                if (wAddin == null ||
                    wAddin.FileType == EnumFileType.Temporary ||
                    wAddin.FileType == EnumFileType.Unknown)
                {
                    // Unsupported types still get the CloseFinal plugin action before returning.
                    Raise_PluginCloseFinalEvent(Pres, wAddin?.WDocument);
                    Log.TraceExit(string.Format("This file {0}'s type {1} don't need to be supported. ", FullName, wAddin?.FileType));
                    return;
                }
                IWDocument wDoc = wAddin.WDocument;
                // Saved non-Drive files get their link stream information refreshed.
                if (Pres.Saved == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    if (wAddin.FileType != EnumFileType.Drive)
                    {
                        _wsCmdMgr.UpdateLinkStreamInfo(wAddin);
                    }
                }
                Raise_PluginCloseFinalEvent(Pres, wDoc);

                // When the collection reports exactly one presentation, the UI is refreshed: fully
                // when a profile exists, otherwise the ribbon without backstage.
                if (_pptThisAddin.Application.Presentations.Count == 1)
                {
                    OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(wDoc != null ? EnumUIUpdateType.All : EnumUIUpdateType.RibbonNoBackstage));
                }
                // New presentations stop after the plugin and UI updates, without the close event.
                if (IsNewPresentation(Pres))
                {
                    Log.TraceExit("abort, reason: new presentation");
                    return;
                }

                // Online, Offline, Smart and Ngc files raise the close event directly; Drive files
                // are first handed to the manager. Other types, such as coauthored documents,
                // raise nothing.
                switch (wAddin.FileType)
                {
                    case EnumFileType.Online:
                    case EnumFileType.Offline:
                    case EnumFileType.SmartDocument:
                    case EnumFileType.NgcFile:
                        Log.Debug("fire OnOfficeFileClose event, file: " + Pres.FullName);
                        OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Pres, Pres.FullName));
                        break;
                    case EnumFileType.Drive:
                        _wsCmdMgr.HandleDriveFileBeforeClose(wAddin);
                        Log.Debug("fire OnOfficeFileClose event, file: " + Pres.FullName);
                        OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Pres, Pres.FullName));
                        break;
                }
                Log.TraceExit();
            }
            finally
            {
                (wAddin as IWAddinFileCache)?.Dispose();
                ComUtil.PopCheckpoint(Pres);
                EndHandlingPresentation(Pres, false);
            }
        }
        /// <summary>
        /// Not static, because it uses `IsNewPresentation`. New presentations and those without a
        /// profile send no profile, and no server name is sent.
        /// </summary>
        private void Raise_PluginCloseFinalEvent(PowerPoint.Presentation Pres, IWDocument wDoc)
        {
            WPlugInHost thisHost = WPlugInHost.ThisHost;
            if (thisHost == null)
            {
                return;
            }
            object supportedActions = PowerPointPlugInHost.SupportedActions.CloseFinal;
            WOfficeEventArgs e = new WOfficeEventArgs
            {
                DocumentProfile =
                    IsNewPresentation(Pres) || wDoc == null ? null : WDocumentProfile.Parse(wDoc),
                OfficeDocument = Pres
            };
            thisHost.OnAction(supportedActions, e);
        }
        private void Application_ProtectedViewWindowOpen(PowerPoint.ProtectedViewWindow Pvw)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }

            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pvw);

            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            // The protected-view presentation is read once and used for the container check, the
            // type inspection and the dispatch.
            PowerPoint.Presentation Pres = Pvw.Presentation;
            try
            {
                // Presentations hosted inside another container are not handled in protected view.
                using (IWOfficeDocument od = WOfficeDocumentFactory.CreateOfficeDocument(Pres, _pptThisAddin.Application))
                {
                    if (od?.IsOperatingInsideOtherContainer() == true)
                    {
                        Log.TraceExit("abort, reason: operating inside other container");
                        return;
                    }
                }
                // Classifies the file and returns the profile, database name and drive or Ngc
                // objects found for it.
                EnumFileType fileType = OfficeFileInspector.GetFileType(_pptThisAddin.Application, Pres, Pres.FullName, out string databaseName, out IWDocument wDoc, out IWDriveDocument wDriveDocument, out IWNgcFile wNgcFile);
                if (fileType == EnumFileType.Online
                    || fileType == EnumFileType.Offline
                    || fileType == EnumFileType.SmartDocument)
                {
                    // Online, Offline and Smart documents get their profile written for the
                    // presentation's full name before the server check.
                    WDocProfileManager.WriteDocumentProfile(wDoc, Pres.FullName);
                }

                // Determine if plug-in can handle the server where the document is hosted.
                IWWeldaVoServer serverObj = wDoc != null ? _wsCmdMgr.ServerMgr?.GetServer(wDoc) : _wsCmdMgr.ServerMgr.GetServerByDatabase(databaseName, out bool fromCache, null)?.Item(0);
                // A missing or unreachable server stops handling unless the file is a drive
                // document or an Ngc file.
                if (serverObj == null || !serverObj.IsReachable)
                {
                    if (wDriveDocument== null && wNgcFile==null)
                    {
                        if (serverObj != null)
                        {
                            Log.Debug(string.Format("Application_ProtectedViewWindowOpen: server {0}, reachable : {1}", serverObj.RestHostUrl, serverObj.LastReachableStatus));
                        }
                        Log.TraceExit("abort, reason: null server object or server not reachable and null drive document object");
                        return;
                    }
                }
                // Only Online and Smart documents need further work in protected view.
                switch (fileType)
                {
                    case EnumFileType.Online:
                        OnOnlineProtectedViewWindowOpen(Pvw, Pres);
                        break;
                    case EnumFileType.SmartDocument:
                        OnSmartProtectedViewWindowOpen(Pvw, Pres);
                        break;
                }
                Log.TraceExit();
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, "Application_ProtectedViewWindowOpen");
            }
            finally
            {
                // Releases the window the event passed in and leaves the lock on every exit,
                // including after a logged exception.
                ComUtil.PopCheckpoint(Pvw);
                ComUtil.ComRelease(Pvw);
                if (locked)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
        }

        private void OnSmartProtectedViewWindowOpen(PowerPoint.ProtectedViewWindow Pvw, PowerPoint.Presentation pres)
        {
            Log.TraceEnter();
            IWCommandExecuteStatus status1 = IWCommandExecuteStatus.None;
            // Fetched without the third-argument option used elsewhere and disposed at the end of
            // this method.
            var wDriveDocument = _wsCmdMgr.GetOrAddWAddinFile(pres, pres.FullName, false);
            _wsCmdMgr.HandleOpenedSmartDocument(wDriveDocument, ref status1, out IWAddinFile newFile);
            // When the manager closed the document in favour of another file, the protected-view
            // window is queued for background closing. Otherwise the name goes on the ignore list,
            // so `OnSmartPresentationOpen` skips it when editing is enabled. Ordinary BeforeClose
            // clears that mark.
            if (status1 == IWCommandExecuteStatus.FileClosed && newFile != null)
            {
                BackgroundCloseDocument(Pvw);
            }
            else
            {
                IgnoreSmartDocument(pres.FullName);
            }
            (wDriveDocument as IWAddinFileCache)?.Dispose();

            Log.TraceExit();
        }
        private void OnOnlineProtectedViewWindowOpen(PowerPoint.ProtectedViewWindow Pvw, PowerPoint.Presentation pres)
        {
            // The presentation is taken from the window when not supplied. Either being null ends
            // the method.
            if (Pvw == null)
            {
                return;
            }
            if (pres == null)
            {
                pres = Pvw.Presentation;
            }
            if (pres == null)
            {
                return;
            }
            // An empty caption leaves the window caption unchanged. Otherwise the application
            // caption gets the localized protected-view suffix in brackets.
            string fileCaption = _wsCmdMgr.GetFileCaption(pres.FullName, pres, true);
            if (string.IsNullOrEmpty(fileCaption))
            {
                return;
            }
            Pvw.Application.Caption = fileCaption + " [" + LocalizableResources.IDS_PROTECTED_VIEW + "]";
        }
        private void Application_ProtectedViewWindowBeforeEdit(PowerPoint.ProtectedViewWindow Pvw, ref bool Cancel)
        {
            // disabling event handling when checking password protection
            if (PowerPointO15Patcher.IsCheckingPassword)
            {
                return;
            }

            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pvw);

            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            try
            {
                PowerPoint.Presentation Pres = Pvw.Presentation;
                // A cancel requested by an earlier handler is only logged. Handling runs only for
                // the active protected-view window with a presentation.
                if (Cancel)
                {
                    Log.Debug("ProtectedViewWindowBeforeEdit will be cancelled");
                }
                else if (Pres != null && Pvw.Active == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    using (IWOfficeDocument od = WOfficeDocumentFactory.CreateOfficeDocument(Pvw.Presentation, _pptThisAddin.Application))
                    {
                        if (od?.IsOperatingInsideOtherContainer() == true)
                        {
                            Log.TraceExit("abort, reason: operating inside other container");
                            return;
                        }
                    }
                    // Uses the inspection overload without a database name, since no server lookup
                    // is done here.
                    EnumFileType fileType = OfficeFileInspector.GetFileType(_pptThisAddin.Application, Pres, Pres.FullName, out IWDocument wDoc, out IWDriveDocument wDriveDocument, out IWNgcFile wNgcFile);
                    switch (fileType)
                    {
                        // Online files have their pending profile request dropped; Drive files go
                        // through conflict detection. The closed flag is not used.
                        case EnumFileType.Online:
                            OnOnlineProtectedViewWindowBeforeEdit(Pres);
                            break;
                        case EnumFileType.Drive:
                            OnWorkDriveProtectedViewWindowBeforeEdit(Pvw, Pres, wDriveDocument, out bool activeFileClosed);
                            break;
                    }
                }
                Log.TraceExit();
            }
            catch (COMException exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Empty);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(exc);
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Empty);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(exc);
                }
            }
            finally
            {
                ComUtil.PopCheckpoint(Pvw);
                ComUtil.ComRelease(Pvw);
                if (locked)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
        }

        private void OnWorkDriveProtectedViewWindowBeforeEdit(PowerPoint.ProtectedViewWindow pvw, PowerPoint.Presentation pres, IWDriveDocument wDriveDocument, out bool activeFileClosed)
        {
            activeFileClosed = false;
            if (pvw == null)
            {
                return;
            }
            if (pres == null)
            {
                pres = pvw.Presentation;
            }
            if (pres == null)
            {
                return;
            }
            string filename = pres.FullName;
            IWAddinFile addin = _wsCmdMgr.GetOrAddWAddinFile(pres, filename, false);
            // The drive document found by the inspection is attached before conflict detection,
            // which then runs as an edit attempt.
            addin.DriveDocument = wDriveDocument;

            if (_wsCmdMgr.DetectConflictWithDrive(addin, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                out IWAddinDetectConflictWithDrive wAddinDetectFile, out activeFileClosed)
                && wAddinDetectFile != null)
            {
                HandleConflictWithDrive(addin, wAddinDetectFile, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out activeFileClosed);
            }
            (addin as IWAddinFileCache)?.Dispose();
        }

        private void OnOnlineProtectedViewWindowBeforeEdit(PowerPoint.Presentation pres)
        {
            Log.TraceEnter();
            string filename = pres.FullName;
            // If a request context exists for the document's profile, it is removed, and the
            // cached office document is disposed.
            IWAddinFile addin = _wsCmdMgr.GetOrAddWAddinFile(pres, filename, true);
            IWDocumentInteropContext docCtx = WDocProfileManager.GetDocumentInteropContext(addin.WDocument, false);
            if (docCtx != null)
            {
                WDocProfileManager.RemoveRequestProfileCtx(addin.WDocument, docCtx);
            }
            (addin as IWAddinFileCache)?.DisposeCachedOfficeDocument();
            Log.TraceExit();
        }
        private void Application_ProtectedViewWindowBeforeClose(PowerPoint.ProtectedViewWindow Pvw, PowerPoint.PpProtectedViewCloseReason ProtectedViewCloseReason, ref bool Cancel)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }

            // disabling event handling when checking password protection
            if (PowerPointO15Patcher.IsCheckingPassword)
            {
                return;
            }

            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pvw);
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            try
            {
                // The name is read before the null check so it can be reused. When `Pvw.Active` is
                // false, only cleanup runs.
                PowerPoint.Presentation pres = Pvw.Presentation;
                string filename = null;
                filename = pres?.FullName;
                if (pres == null)
                {
                    Log.TraceExit("abort, reason: null presentation object");
                    return;
                }
                if (Pvw.Active == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    using (IWOfficeDocument od = WOfficeDocumentFactory.CreateOfficeDocument(Pvw.Presentation, _pptThisAddin.Application))
                    {
                        if (od?.IsOperatingInsideOtherContainer() == true)
                        {
                            Log.TraceExit("abort, reason: operating insider other container");
                            return;
                        }
                    }

                    // Falls back to the patcher helper when the presentation reports no full name.
                    if (string.IsNullOrEmpty(filename))
                    {
                        filename = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, pres);
                    }

                    // Close handling needs a reachable server for the file; otherwise it stops
                    // here.
                    IWWeldaVoServer serverObj = _wsCmdMgr.GetWeldaVoServerByFile(filename);
                    if (serverObj == null || !serverObj.IsReachable)
                    {
                        Log.TraceExit("abort, reason: null server object or server not reachable");
                        return;
                    }
                    _wsCmdMgr.RemoveCachedFile(filename);
                    // Only Online files are handled. `OnOnlineProtectedViewWindowBeforeClose`
                    // queues the presentation for the post-protected timer, and any close reason
                    // other than leaving to edit removes it again. For example, a window closed to
                    // enable editing stays queued so OLE links are handled once it is no longer
                    // protected.
                    if (OfficeFileInspector.GetFileType(_pptThisAddin.Application, pres, filename) == EnumFileType.Online)
                    {
                        OnOnlineProtectedViewWindowBeforeClose(pres, filename, ref Cancel);
                        if (ProtectedViewCloseReason != PowerPoint.PpProtectedViewCloseReason.ppProtectedViewCloseEdit)
                        {
                            RemoveDocumentFromPostProtected(pres);
                        }
                    }
                }
                Log.TraceExit();
            }
            finally
            {
                ComUtil.PopCheckpoint(Pvw);
                ComUtil.ComRelease(Pvw);
                if (locked)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
        }
        private void OnOnlineProtectedViewWindowBeforeClose(PowerPoint.Presentation pres, string fullName, ref bool Cancel)
        {
            // `Cancel` is reset first, so only the manager's close handling below can cancel.
            Cancel = false;
            try
            {
                if (pres == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(fullName))
                {
                    fullName = pres.FullName;
                }
                // The close event is raised before the manager's close handling, with the name
                // passed in or the presentation's own name.
                OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(pres, fullName));
                IWCommandExecuteStatus status0 = IWCommandExecuteStatus.None;
                _wsCmdMgr.HandleFileClose(pres, fullName, ref Cancel, ref status0, false, false);

                AddDocumentToPostProtected(pres);
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, "OnOnlineProtectedViewWindowBeforeClose");
            }
        }

        /// <summary>
        /// Determines whether the file event should be handled by this add-in
        /// </summary>
        /// <param name="Pres">the presentation</param>
        /// <param name="supportNewFile">whether new files are supported</param>
        /// <returns>true if the event can be handled, otherwise false</returns>
        private bool ShouldHandleFileEvent(PowerPoint.Presentation Pres, bool supportNewFile, ref IWAddinFile wAddinFile)
        {
            // Returns false for null, for new presentations when `supportNewFile` is false, and
            // for untracked hidden or embedded presentations. Otherwise it needs at least one open
            // presentation, a visible application and no containing host. After that the add-in
            // file is fetched if needed and its type checked. A fetched add-in file is handed back
            // through the ref parameter, so callers reuse and dispose it.
            Log.TraceEnter();
            bool res = false;
            if (Pres == null)
            {
                Log.TraceExit();
                return false;
            }
            bool isNewDoc = IsNewPresentation(Pres);

            // If is new document and not support new document event, return false.
            if (!supportNewFile && isNewDoc)
            {
                Log.TraceExit(string.Format("return {0}.", res));
                return res;
            }
            if (IsEmbeddedOrHidden(Pres) && !_officeFileVisibleCache.ShouldHandleFile(Pres, _pptThisAddin.Application))
            {
                Log.TraceExit();
                return res;
            }
            bool isEmbedded = false;
            if (_pptThisAddin.Application.Presentations.Count > 0 && IsAppVisible())
            {
                isEmbedded = _wsCmdMgr.OfficeApplication != null && _wsCmdMgr.OfficeApplication.IsOperatingInsideOtherContainer();
                if (!isEmbedded)
                {
                    res = true;
                }
            }

            if (res)
            {
                // URL names are decided by type only. For example, an http URL whose add-in file
                // is Online gives false, while NgcFile or SharePointCoauthoredDocument gives true.
                bool isFileURL = UrlUtil.IsValidURL(Pres.FullName, true);
                // Get the add-in file object.
                if (wAddinFile == null)
                {
                    wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Pres, Pres.FullName);
                }

                // Local files must not be third-party or unknown (unless new), URL files must be co-authoring or co-authored.
                if ((!isFileURL && (wAddinFile.FileType == EnumFileType.Temporary || wAddinFile.FileType == EnumFileType.Unknown) && !isNewDoc) ||
                  (isFileURL && (wAddinFile.FileType != EnumFileType.NgcFile && wAddinFile.FileType != EnumFileType.SharePointCoauthoredDocument)))
                {
                    // If the addin file object is not available or file type is not supported,
                    // return false.
                    Log.TraceExit($"return {res} due to {Pres.FullName} is not supported.");
                    return false;
                }
            }
            Log.TraceExit(
                $"return : {res}, app visible : {_pptThisAddin.Application.Visible}, isEmbedded : {isEmbedded}");
            return res;
        }

        private void InternalPresentationBeforeClose(PowerPoint.Presentation Pres, IWDocument wDoc, ref bool Cancel)
        {
            Log.TraceEnter();
            bool actionDone = false;
            // Verify parameters.
            if (_wsCmdMgr == null || Pres == null || string.IsNullOrEmpty(Pres.FullName))
            {
                Log.TraceExit("No file needs to be handled.");
                return;
            }
            // A nested lock is taken for the save flow and left in the finally block; it is used
            // only when granted.
            bool receivedLocksToInternalEventHandling = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            string fileName;
            try
            {
                // A never-saved blank presentation that `IsBlankFileSaved` accepts is marked saved
                // and left to close without the add-in's prompt.
                if (string.IsNullOrEmpty(Pres.Path) && IsBlankFileSaved(Pres))
                {
                    Log.TraceExit("Won't handle not modified blank file.");
                    Pres.Saved = Microsoft.Office.Core.MsoTriState.msoTrue;
                    return;
                }
                bool isFileSaved = Pres.Saved == Microsoft.Office.Core.MsoTriState.msoTrue;
                fileName = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres);

                // A saved file without a profile needs nothing from the add-in.
                if (wDoc == null && isFileSaved)
                {
                    Log.TraceExit(string.Concat("fileName: ", fileName));
                    return;
                }
                Log.Debug(string.Format("file : {0}, isSaved : {1}", fileName, Pres.Saved));
                // Set true before the prompt, so an exception from the flow leaves the close
                // cancelled when it reaches the caller's catch.
                Cancel = true;//initial cancel flag to true
                bool CanCloseFile = false;
                // `actionDone` is passed as the helper's `Cancel` parameter, so it reports whether
                // the save flow asked to cancel. When it is set, this method returns with `Cancel`
                // still true.
                ActiveModeFileCloseHelper(Pres, wDoc, ref CanCloseFile, ref isFileSaved, ref actionDone);

                if (actionDone)
                {
                    Log.TraceExit(string.Concat("fileName: ", fileName));
                    return;
                }
                Cancel = false;

                Log.Debug(string.Format("file : {0}, Can Close :{1}, Is file saved(value of is presentation saved):{2}, Is document saved(value of Wb.Saved):{3}",
                    Pres.Name, CanCloseFile, isFileSaved, Pres.Saved));

                if (CanCloseFile)
                {
                    bool contains = true;
                    // A name already mapped to a presentation is not recorded again; any other
                    // unsaved presentation is recorded in both collections. `Hashtable.Add` throws
                    // on a duplicate key, which is logged.
                    if (Pres.Saved == Microsoft.Office.Core.MsoTriState.msoFalse && (_arMonitorMarkedSavedDocuments.Count > 0 && _arMonitorMarkedSavedDocumentsHash.ContainsKey(fileName)))
                    {
                        try
                        {
                            if (_arMonitorMarkedSavedDocumentsHash[fileName] is PowerPoint.Presentation)
                            {
                                contains = false;
                            }
                        }
                        catch (Exception err)
                        {
                            WProdCloudLog.PublishException(ExceptionType.Critical, err, string.Concat("InternalPresentationBeforeClose", ""));
                        }
                    }
                    if (contains && Pres.Saved == Microsoft.Office.Core.MsoTriState.msoFalse)
                    {
                        try
                        {
                            _arMonitorMarkedSavedDocumentsHash.Add(fileName, Pres);
                            _arMonitorMarkedSavedDocuments.Add(Pres);
                        }
                        catch (Exception err)
                        {
                            WProdCloudLog.PublishException(ExceptionType.Critical, err, string.Concat("InternalPresentationBeforeClose", ""));
                        }
                    }
                    // When the helper reports the content as saved, PowerPoint's flag is forced to
                    // saved so the close goes through without another prompt.
                    if (isFileSaved)
                    {
                        Pres.Saved = Microsoft.Office.Core.MsoTriState.msoTrue;
                    }
                    Cancel = false;//{Can file close, cancel = false}, {file is saved, cancel = false}
                }
                else if (!CanCloseFile)
                {
                    // A refused close rolls back every presentation recorded earlier: each is
                    // marked unsaved again and removed. An exception clears both collections,
                    // which also ends the loop.
                    Cancel = true;//{file is not saved, cancel = true}, {user reject to save, cancel = true}
                    if (_arMonitorMarkedSavedDocuments.Count > 0)
                    {
                        while (_arMonitorMarkedSavedDocuments.Count > 0)
                        {
                            PowerPoint.Presentation wbMarked;
                            try
                            {
                                wbMarked = (PowerPoint.Presentation)_arMonitorMarkedSavedDocuments[0];
                                wbMarked.Saved = Microsoft.Office.Core.MsoTriState.msoFalse;
                                _arMonitorMarkedSavedDocumentsHash.Remove(wbMarked.FullName);
                                _arMonitorMarkedSavedDocuments.Remove(wbMarked);
                            }
                            catch
                            {
                                _arMonitorMarkedSavedDocumentsHash.Clear();
                                _arMonitorMarkedSavedDocuments.Clear();
                            }
                        }
                    }
                }
            }
            finally
            {
                if (receivedLocksToInternalEventHandling)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }
            Log.TraceExit(string.Concat("fileName: ", fileName));
        }
        private static bool IsBlankFileSaved(PowerPoint.Presentation Pres)
        {
            // Only never-saved presentations can be blank.
            if (Pres == null || !string.IsNullOrEmpty(Pres.Path))
            {
                return false;
            }
            // The name must start with the localized default presentation name, ignoring case.
            // With exactly one slide, that slide must have exactly 2 shapes and no hyperlinks;
            // more than one slide is never blank. For example, a default-named presentation with 1
            // slide, 2 placeholders and no links is blank. With 0 slides it is also blank, because
            // neither branch clears the flag.
            bool blank = Pres.Name.StartsWith(LocalizableResources.IDS_PRESENTATION, StringComparison.InvariantCultureIgnoreCase);
            if (blank && Pres.Slides.Count == 1)
            {
                PowerPoint.Slide slide = Pres.Slides[1];
                if (slide.Shapes?.Count != 2)
                {
                    blank = false;
                }
                else if (slide.Hyperlinks != null && slide.Hyperlinks.Count > 0)
                {
                    blank = false;
                }
            }
            else if (blank && Pres.Slides.Count > 1)
            {
                blank = false;
            }
            return blank;
        }

        private void ActiveModeFileCloseHelper(PowerPoint.Presentation Pres, IWDocument wDoc, ref bool CanCloseFile, ref bool IsFileSaved, ref bool Cancel)
        {
            Log.TraceEnter();

            string fileName = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres);
            // Ngc files are saved directly and reported as closable and saved, with no prompt.
            if (NgcUtility.IsNgcFile(fileName, out IWNgcFile wNgcFile))
            {
                CanCloseFile = true;
                IsFileSaved = true;
                Pres?.Save();
                Log.TraceExit(string.Concat("name : ", fileName));
                return;
            }
            // A new presentation that PowerPoint reports as saved closes as is; otherwise, and for
            // existing files, the save-prompt flow decides.
            if (BaseOfficeAppPatcher.IsDocumentNew(fileName))
            {
                if (Pres.Saved == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    Log.Debug(string.Format("name : {0}, saved : {1}, CanFileClose: {2} ", fileName, Pres.Saved, CanCloseFile));
                    CanCloseFile = true;
                    IsFileSaved = true;
                }
                else
                {
                    Log.Debug(String.Concat("name : ", fileName));
                    SaveDirtyPresentations(Pres, wDoc, ref CanCloseFile, out IsFileSaved, ref Cancel);
                }
            }
            else
            {
                SaveDirtyPresentations(Pres, wDoc, ref CanCloseFile, out IsFileSaved, ref Cancel);
            }
            Log.TraceExit(string.Format("name : {0}, saved : {1}, CanExcelClose: {2} ", fileName, Pres.Saved, CanCloseFile));
        }

        private void SaveDirtyPresentations(PowerPoint.Presentation Pres, IWDocument wDoc, ref bool CanFileClose, out bool bSavedDoc, ref bool Cancel)
        {
            Log.TraceEnter();
            // Starts false and is only set true by the Yes, No and not-dirty branches below.
            bSavedDoc = false;

            IWCommandExecuteStatus status0 = IWCommandExecuteStatus.None;
            string fileFullName = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres);

            Log.Debug(string.Format("name : {0}, saved : {1}", fileFullName, Pres.Saved));
            if (Pres.Saved == Microsoft.Office.Core.MsoTriState.msoFalse)
            {
                DialogResult dlgResult;
                bool isAutoRecovered = false;
                try
                {
                    // Created on first use, then reused for later prompts.
                    if (_miscUtils == null)
                    {
                        _miscUtils = _wsCmdMgr.MiscUtils;
                    }
                    FileInfo fileinfo = new FileInfo(fileFullName);

                    // The auto-recovery state only changes the prompt's message.
                    isAutoRecovered = IsAutoRecoveredFileExisted(Pres, wDoc);
                    // The prompt is owned by the current foreground window and shows the file name
                    // without its folder.
                    dlgResult = _miscUtils.WantToSaveThis(new Win32Window(NativeMethods.GetForegroundWindow()),
                        fileinfo.Name,
                        isAutoRecovered?LocalizableResources.IDS_MSG_PROMPT_AUTORECOVERY:null);
                }
                catch (Exception err)
                {
                    WProdCloudLog.PublishException(ExceptionType.Critical, err, string.Empty);
                    // On failure the prompt is shown again without an owner window and with
                    // `Pres.Name`; the auto-recovery state is only computed if it was not already.
                    if (!isAutoRecovered)
                    {
                        isAutoRecovered = IsAutoRecoveredFileExisted(Pres, wDoc);
                    }
                    dlgResult = _miscUtils.WantToSaveThis(Pres.Name, isAutoRecovered?LocalizableResources.IDS_MSG_PROMPT_AUTORECOVERY:null);
                }

                if (dlgResult == DialogResult.Yes)
                {
                    Log.Debug("User has selected YES in the save prompt");
                    // The presentation is saved first; a cancelled save or one that leaves it
                    // unsaved keeps the file open.
                    SaveFileOnClose(Pres, ref Cancel);

                    if (Cancel == true || Pres.Saved == Microsoft.Office.Core.MsoTriState.msoFalse)
                    {
                        CanFileClose = false;
                        bSavedDoc = false;
                    }
                    else
                    {
                        CanFileClose = true;
                        bSavedDoc = true;
                        bool isAutoVer = false;
                        // A full name that changed during the save is handled again under its new
                        // name further down.
                        if (string.Compare(fileFullName,
                            BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres),
                            StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            isAutoVer = true;
                        }

                        // Versioning under the old name runs when that file exists on disk or
                        // still has a profile. Failure or cancel blocks the close only when the
                        // status is not Failed and the current name still has a profile.
                        if (FileUtil.FileExists(fileFullName) == 1
                            || _wsCmdMgr.GetWDocumentByPath(fileFullName) != null)
                        {
                            Log.Debug("Word::SaveDirtyDocuments - Handle Auto versioning");
                            bool isAutoVersioningSuccess = _wsCmdMgr.HandleFileClose(Pres, fileFullName, ref Cancel,
                                ref status0, false, false);

                            Log.Debug($"Excel::SaveDirtyPresentations:  - is AutoVersioning Succeeded: {isAutoVersioningSuccess}");

                            if (!isAutoVersioningSuccess || status0 == IWCommandExecuteStatus.Cancelled)
                            {
                                if (!(status0 == IWCommandExecuteStatus.Failed) &&
                                                _wsCmdMgr.GetWDocumentByPath(Pres.FullName) != null)
                                {
                                    CanFileClose = false;
                                    bSavedDoc = false;
                                }
                            }
                        }

                        if (isAutoVer)
                        {
                            // Versioning under the new name uses the same rules as under the old
                            // name.
                            bool isAutoVersioningSuccess =
                                _wsCmdMgr.HandleFileClose(Pres, Pres.FullName, ref Cancel, ref status0, false, false);

                            if (!isAutoVersioningSuccess || status0 == IWCommandExecuteStatus.Cancelled)
                            {
                                if (!(status0 == IWCommandExecuteStatus.Failed) && _wsCmdMgr.GetWDocumentByPath(Pres.FullName) != null)
                                {
                                    CanFileClose = false;
                                    bSavedDoc = false;
                                }
                            }
                        }
                    }

                }
                else if (dlgResult == DialogResult.No)
                {
                    Log.Debug("User has selected NO in the save prompt");
                    // Discarding changes counts as saved unless auto-recovered data exists; either
                    // way the file may close.
                    if (isAutoRecovered)
                    {
                        bSavedDoc = false;
                    }
                    else
                    {
                        bSavedDoc = true;
                    }

                    CanFileClose = true;
                    var iWFulleName = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres);
                    Log.Debug(string.Format("#5***Changes are discarded by the user and the presentation : {0} is modified : {1}.", iWFulleName, WDocumentManager.IsWorkSiteFileModified(iWFulleName, _wsCmdMgr.WOptions, false)));

                    //show context request if missing
                    if (!string.IsNullOrEmpty(Pres.Path))
                    {
                        // For files on disk, a profile missing core required fields cancels the
                        // close. Otherwise the manager is asked to watch the file for a close
                        // requested by the host.
                        IWDocument docProfile = _wsCmdMgr.GetWDocumentByPath(fileFullName);
                        if (_wsCmdMgr.MissingCoreRequiredFields(docProfile, true, false))
                        {
                            Cancel = true; // Aborted. 
                            return;
                        }
                        // Close the app if requested by the host/plugin
                        RequestCloseBasedOnDocStatus(Pres);
                    }
                }
                else
                {
                    /*Save changes dailog Cancel button*/
                    CanFileClose = false;
                    bSavedDoc = false;
                    //Specify dialog box has ocurred.The this.Cancel=true will be sent to the event parameter.
                    Cancel = true;
                }
            }
            else  //File is not new but it is not dirty, close the document
            {
                // A clean file on disk closes silently after versioning. If versioning failed or
                // was cancelled without a Failed status, a file that still has a profile is
                // reported unsaved and kept open unless it is a portable document. A clean file
                // without a path changes neither flag.
                if (!string.IsNullOrEmpty(Pres.Path))
                {
                    CanFileClose = true;
                    Log.Debug("close the document silently.");

                    //The document does not to be saved.
                    bSavedDoc = true;
                    bool isAutoVersioningSuccess = _wsCmdMgr.HandleFileClose(Pres, fileFullName, ref Cancel, ref status0, false, false);

                    if (!isAutoVersioningSuccess || status0 == IWCommandExecuteStatus.Cancelled)
                    {
                        if (status0 != IWCommandExecuteStatus.Failed)
                        {
                            IWDocument wb = _wsCmdMgr.GetWDocumentByPath(Pres.FullName);
                            if (wb != null)
                            {
                                if (!WPortableManager.IsPortableDocument(wb))
                                {
                                    CanFileClose = false;
                                }

                                bSavedDoc = false;
                            }
                        }
                    }
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Checks whether PowerPoint keeps auto-recovered versions of unsaved changes
        /// </summary>
        private bool IsAutoRecoveredFileExisted(PowerPoint.Presentation Pres, IWDocument wDoc)
        {
            if (Pres == null)
            {
                return false;
            }
            Log.TraceEnter();
            if (wDoc == null)
            {
                // The profile is looked up by full name when the caller did not supply one.
                WDocumentManager.IsWorkSiteDocument(BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres), out wDoc);
            }
            if (string.IsNullOrEmpty(_recoverPPTPath))
            {
                _recoverPPTPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\PowerPoint\");
            }
            // The options key is built from the running application's version: for a Version V the
            // key is `Software\Microsoft\Office\V\PowerPoint\Options\` under the current user.
            string optionsKey = string.Format(@"Software\Microsoft\Office\{0}\PowerPoint\Options\", _pptThisAddin.Application.Version);
            bool keepUnsavedChanges = true;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(optionsKey, false))
            {
                if (key != null)
                {
                    // A missing key or value keeps the result true; only a value that converts to
                    // 0 turns it false.
                    object value = key.GetValue("KeepUnsavedChanges", 1);
                    if (value != null && (int)Convert.ChangeType(value, typeof(int)) == 0)
                    {
                        keepUnsavedChanges = false;
                    }
                    // While unsaved changes are kept, a configured AutoRecoverPath replaces the
                    // cached folder.
                    if (keepUnsavedChanges && key.GetValue("AutoRecoverPath") != null)
                    {
                        _recoverPPTPath = key.GetValue("AutoRecoverPath") as string;
                    }
                }
            }
            Log.TraceExit(string.Format("return : {0}", keepUnsavedChanges));
            return keepUnsavedChanges;
        }

        /// <summary>
        /// Helper method used to Tell the Host application to close this document if the host requests a close.
        /// </summary>
        /// <param name="Pres"></param>
        private void RequestCloseBasedOnDocStatus(PowerPoint.Presentation Pres)
        {
            if (_wsCmdMgr == null)
            {
                return;
            }
            string fullName = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres);
            // Only files on a reachable server are handed to the manager to be watched for a
            // close.
            IWWeldaVoServer serverObj = _wsCmdMgr.GetWeldaVoServerByFile(fullName);
            if (serverObj == null || !serverObj.IsReachable)
            {
                return;
            }
            IWAddinFile wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Pres, Pres.FullName);
            _wsCmdMgr.MonitorFiles2Close(wAddinFile);
        }

        private void SaveFileOnClose(PowerPoint.Presentation Pres, ref bool Cancel)
        {
            Log.TraceEnter();

            //In case of coediting, Pres.Saved==msoFalse
            string fullname = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres);
            // Passes the enum's default value as the file type; when the patcher cancels the save,
            // this method returns and leaves `Cancel` unchanged.
            PowerPoint.PpSaveAsFileType defFileType = default(PowerPoint.PpSaveAsFileType);
            if (BaseOfficeAppPatcher.CancelNoneNativeFileTypeSave(_pptThisAddin.Application, (int)defFileType, fullname))
            {
                Log.TraceExit(string.Concat("CancelNoneNativeFileTypeSave is true for ", fullname));
                return;
            }
            bool openSourceLocation = false;
            IWAddinFile wAddinFile = _wsCmdMgr.GetOrAddWAddinFile(Pres, fullname);

            // If the declared file being closed and is writeable
            if (wAddinFile?.WDocument != null && wAddinFile.WDocument.Is_Declared && Pres.ReadOnly == Microsoft.Office.Core.MsoTriState.msoFalse)
            {
                // Save as new version
                _wsCmdMgr.SaveToweldaVo(wAddinFile, null, IWEnumSaveDisposition.iwSaveAsNewVersion, IsAppVisible(), string.Empty, ref openSourceLocation, ref Cancel);
                Log.TraceExit(string.Format("File {0} has been declared as a record. Save as new version cancelled flag = {1}", fullname, Cancel));
                return;
            }

            // Save the current state.
            Microsoft.Office.Core.MsoTriState beforeSaveState = Pres.Saved;
            Log.Debug("Before EnableSaveActiveFile in FileSaveClose.");
            int intValue = EnableSaveActiveFile(Pres);

            // A result of 0 means PowerPoint could not save in place, so the file is saved to the
            // server as a new document. A result of -1 shows a warning, restores the saved state
            // taken above and cancels the close. A result of 1 needs nothing more.
            if (intValue == 0) // File could not be saved, maybe its a new file? so invoke save dialog to save
            {
                /*Save as a new document*/
                Log.Debug(string.Format("Save {0} as a new document to WorkSite", wAddinFile?.FullName));
                _wsCmdMgr.SaveToweldaVo(wAddinFile, null, IWEnumSaveDisposition.WS_SaveDisposition_NewDoc, IsAppVisible(), string.Empty, ref openSourceLocation, ref Cancel);
            }
            else if (intValue == -1)//File is locked by other process, restore the saved state to msofaluse and then retrun
            {
                iwMessageBox.Show(LocalizableResources.IDS_FILE_CLOSE_WARNING, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Information);
                Pres.Saved = beforeSaveState;
                Cancel = true;
                WProdCloudLog.Info("Failed to save " + Pres.FullName + ", set Cancel flag to true", true);
            }
            Log.TraceExit(string.Concat(fullname));
        }

        // Handle Save explicitly for new file, else a UI to save the file will popup
        private int EnableSaveActiveFile(PowerPoint.Presentation Pres)
        {
            // The COM error code that the inner method already reported to the user as a save
            // failure is turned into 1. The caller then skips both the new-document save and the
            // locked-file warning.
            int excptnCode = 0;
            int res = EnableSaveActiveFile(Pres, ref excptnCode);
            if (excptnCode == -2146827284) // file is protected, hence cancelling the operation
            {
                return 1;
            }
            return res;
        }

        private int EnableSaveActiveFile(PowerPoint.Presentation Pres, ref int excptnCode)
        {
            Log.TraceEnter();
            // Starts at -1, so any exception returns -1 unless the wrapper maps its code.
            int ret = -1;
            string FullName;
            try
            {
                FullName = BaseOfficeAppPatcher.GetDocumentFullName(_pptThisAddin.Application, null, Pres);
                Log.Debug(String.Concat("Inside EnableSaveActiveFile Presentation name : '", FullName, @"'."));

                // A null presentation counts as done (1), although the name lookup above already
                // received it.
                if (Pres == null)
                {
                    ret = 1;
                    Log.TraceExit("Return : 1, no active document");
                    return ret;
                }

                // Presentation is readonly or does not have valid path.
                if (string.IsNullOrEmpty(Pres.Path) || Pres.ReadOnly == Microsoft.Office.Core.MsoTriState.msoTrue || FileUtil.IsReadOnly(FullName))
                {
                    ret = 0;
                    Log.TraceExit("return : false due to file " + Pres.FullName + @" can't be saved. ");
                    return ret;
                }
                // save
                Log.Debug(string.Format("EnableSaveActiveFile : Before save file: {0}, saved : {1}", FullName, Pres.Saved));
                Pres.Save();
                Log.Debug(string.Format("EnableSaveActiveFile : After save file: {0}, saved : {1}", FullName, Pres.Saved));
                // After `Save`, 1 only when PowerPoint reports the presentation as saved;
                // otherwise -1.
                ret = (Pres.Saved == Microsoft.Office.Core.MsoTriState.msoTrue) ? 1 : -1;
            }
            catch (COMException COMExcptn)
            {
                // The code is handed back to the wrapper. Only the protected-file code gets the
                // short message; other COM errors are logged and shown in full.
                excptnCode = COMExcptn.ErrorCode;
                if (COMExcptn.ErrorCode == -2146827284)
                {
                    //file is protected, and Save can't be called, user notifying only in a message box
                    iwMessageBox.Show(LocalizableResources.IDS_SAVE_OPERATION_FAILURE, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    WProdCloudLog.PublishException(ExceptionType.Critical, COMExcptn, string.Empty);
                    using (new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCSAVE, Pres == null ? string.Empty : Pres.FullName), COMExcptn);
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Empty);
                using (new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCSAVE, Pres == null ? string.Empty : Pres.FullName), exc);
                }
            }
            Log.TraceExit(string.Format("return : {0}", ret));
            return ret;
        }

        private void AddDocumentToPostSave(PowerPoint.Presentation Pres, IWDocument wDoc)
        {
            // If pres is null or read-only, return here.
            if (Pres == null || Pres.ReadOnly == Microsoft.Office.Core.MsoTriState.msoTrue)
            {
                return;
            }

            // Names are added once. The profile captured for a name is kept from the first
            // BeforeSave. The post-save timer is not started here; `RemoveDocumentFromPostSave`
            // restarts it whenever entries remain.
            if (!_aPostSaveDocument.Contains(Pres.FullName))
            {
                _aPostSaveDocument.Add(Pres.FullName);
            }
            //we need to save wDoc, so that PostSave can use it.
            if (wDoc != null && !_aBeforeSaveDocument.Contains(Pres.FullName))
            {
                _aBeforeSaveDocument.Add(Pres.FullName, wDoc);
            }
        }

        private void RemoveDocumentFromPostSave(PowerPoint.Presentation Pres)
        {
            // The timer is stopped before the list changes and restarted only when entries remain,
            // which also restarts its interval.
            _postSaveTimer.Stop();

            if (_aPostSaveDocument.Contains(Pres.FullName))
            {
                _aPostSaveDocument.Remove(Pres.FullName);
            }
            if (_aPostSaveDocument.Count > 0)
            {
                _postSaveTimer.Start();
            }
        }

        private bool IsNewPresentation(PowerPoint.Presentation Pres)
        {
            // A presentation that has never been saved has an empty Path; null is not new.
            if (Pres != null && string.IsNullOrEmpty(Pres.Path))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the window caption of PowerPoint
        /// </summary>
        private void UpdateWindowCaption(PowerPoint.Presentation pres)
        {
            // Captions are updated only for presentations saved to a path while the application is
            // visible.
            if (pres != null
                && pres.Path.Length > 0
                && IsAppVisible())
            {
                _wsCmdMgr.UpdateWindowCaption(pres, pres.FullName);
            }
        }

        /// <summary>
        /// Update window caption
        /// </summary>
        /// <param name="wAddinFile">add-in file object.</param>
        /// <param name="alwaysUpdate">if true - always update caption, if false - don't update for third-party and unknown files</param>
        private void UpdateWindowCaption(IWAddinFile wAddinFile, bool alwaysUpdate)
        {
            if (wAddinFile != null && wAddinFile.Object != null && IsAppVisible())
            {
                // With `alwaysUpdate` false, Temporary and Unknown files keep their caption.
                if (alwaysUpdate || (wAddinFile.FileType != EnumFileType.Temporary && wAddinFile.FileType != EnumFileType.Unknown))
                {
                    _wsCmdMgr.UpdateWindowCaption(wAddinFile.Object, wAddinFile.FullName);
                }
            }
        }

        /// <summary>
        /// Checks if ppt application window is visible or not
        /// </summary>
        /// <returns></returns>
        private bool IsAppVisible()
        {
            return _pptThisAddin.Application.Visible == Microsoft.Office.Core.MsoTriState.msoTrue;
        }

        private void UpdateUITimer_Tick(object sender, System.EventArgs e)
        {
            // Stopped first so each start gives one refresh; the refresh is skipped while the
            // application is hidden.
            _updateUITimer.Stop();
            if (IsAppVisible())
            {
                OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(EnumUIUpdateType.RibbonNoBackstage));
            }
        }

        private void SetLastActiveFile(PowerPoint.Presentation Pres)
        {
            // Any exception while storing the file or reading its name is discarded.
            try
            {
                _wsCmdMgr.LastActiveFile = Pres;
                _wsCmdMgr.LastActiveFileName = Pres?.FullName;
            }
            catch
            {

            }
        }

        #region Smart Document

        private void IgnoreSmartDocument(string fileName)
        {
            Log.TraceEnter();
            // Blank names are ignored. The list is created on first use, and names are lowered
            // invariantly so that case variants match.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                Log.TraceExit("empty file name");
                return;
            }
            if (_sdIgnore == null)
            {
                _sdIgnore = new List<object>();
            }
            string fLower = fileName.ToLowerInvariant();
            if (!_sdIgnore.Contains(fLower))
            {
                _sdIgnore.Add(fLower);
            }
            Log.TraceExit();
        }

        private bool ShouldIgnoreSmartDocument(string fileName)
        {
            Log.TraceEnter();
            // Blank names count as ignored, so smart handling is skipped for them.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                Log.TraceExit("empty file name");
                return true;
            }
            bool res = false;
            if (_sdIgnore != null && _sdIgnore.Contains(fileName.ToLowerInvariant()))
            {
                res = true;
            }
            Log.TraceExit(string.Format("return: {0}", res));
            return res;
        }

        private void RemoveFromIgnoredSmartDocumentList(string fileName)
        {
            Log.TraceEnter();
            if (string.IsNullOrWhiteSpace(fileName))
            {
                Log.TraceExit("empty file name");
                return;
            }
            // Lowered the same way as in `IgnoreSmartDocument`, so any case variant clears the
            // mark.
            _sdIgnore?.Remove(fileName.ToLowerInvariant());
            Log.TraceExit();
        }

        private void BackgroundCloseDocument(object o)
        {
            // One 100 ms timer and one queue are created on first use and then reused. An object
            // already queued is not queued twice.
            if (_sdTimer == null)
            {
                _sdTimer = new Timer { Interval = 100 };
                _sdTimer.Tick += _sdTimer_Tick;
            }
            if (_sdClose == null)
            {
                _sdClose = new Queue<object>();
            }
            if (!_sdClose.Contains(o))
            {
                _sdClose.Enqueue(o);
            }
            _sdTimer.Start();
        }
        private void _sdTimer_Tick(object sender, EventArgs e)
        {
            Log.TraceEnter();
            _sdTimer.Stop(); //  prevent reentrance
            // Drains the whole queue in one tick. Protected-view windows and presentations are
            // closed, other objects are dropped, and a failure is logged without stopping the
            // loop.
            while (_sdClose.Count > 0)
            {
                try
                {
                    object o = _sdClose.Dequeue();
                    if (o is PowerPoint.ProtectedViewWindow)
                    {
                        (o as PowerPoint.ProtectedViewWindow).Close();
                    }
                    else if (o is PowerPoint.Presentation)
                    {
                        (o as PowerPoint.Presentation).Close();
                    }
                }
                catch (Exception exc)
                {
                    WProdCloudLog.PublishException(ExceptionType.Critical, exc, "_sdTimer_Tick");
                }
            }
            Log.TraceExit();
        }
        #endregion

        #region Dispose of ConnectPowerPoint
        public void Dispose()
        {
            // Calls `Dispose(true)` and then suppresses finalization, following the standard
            // dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Delayed Operation
        private const int DELAY_OPEN_TIMER = 350;
        private void PostSaveTimer_Tick(object sender, EventArgs e)
        {
            _postSaveTimer.Stop();
            // `i` holds the count and `j` the index; both are decremented when an entry is removed
            // so that the next entry, which moves down one slot, is not skipped. For example, with
            // [A, B], removing A sets j to -1 and i to 1, and the next pass reads B at index 0.
            for (int i = _aPostSaveDocument.Count, j = 0; j < i; j++)
            {
                string name = _aPostSaveDocument[j] as string;
                // Restores a lost profile before the document is examined.
                DoubleCheckweldaVoProfile(name);
                bool removeFromAPSD = true;
                using (IWOfficeApplication officeApp = WIntegratedAppFactory.CreateOfficeApplication(_pptThisAddin.Application))
                {
                    using (IWOfficeDocument wad = WOfficeDocumentFactory.CreateOfficeDocument(officeApp, name, true))
                    {
                        // When no open document matches the name, the manager handles it as
                        // closed. A successful, uncancelled result raises the update event; a
                        // success or a Failed status removes the entry.
                        if (wad == null)
                        {
                            IWCommandExecuteStatus status0 = IWCommandExecuteStatus.None;
                            bool handled = false;
                            if (_wsCmdMgr.HandleFileClose(null, name, ref handled, ref status0, false, false)
                                && status0 != IWCommandExecuteStatus.Cancelled)
                            {
                                OnOfficeFileUpdated?.Invoke(this, new OfficeDocumentCallbackEventArgs(null, name));
                                removeFromAPSD = false;
                            }
                            if (removeFromAPSD && status0 == IWCommandExecuteStatus.Failed)
                            {
                                removeFromAPSD = false;
                            }
                        }
                        // Earlier we were removing the document from list only if we get WOffice->Content_Complete SYNC message.
                        // Since we are no longer receiving that SYNC message removing it from list if failed to open the document.
                        if (FileUtil.FileExists(name) != 1 || _wsCmdMgr.GetWDocumentByPath(name) == null)
                        {
                            removeFromAPSD = false;
                        }
                        // `removeFromAPSD` stays true only for entries that remain queued; those
                        // get a caption refresh and are revisited on the next tick.
                        if (removeFromAPSD)
                        {
                            UpdateWindowCaption(wad?.NativeObject as PowerPoint.Presentation);
                        }
                        else
                        {
                            _aPostSaveDocument.Remove(name);
                            --j;
                            --i;
                        }
                    }
                }
            }
            if (_aPostSaveDocument.Count > 0)
            {
                _postSaveTimer.Start();
            }
        }

        private System.Windows.Forms.Timer _postOpenTimer;
        private readonly ArrayList _aPostOpenDocument;
        private const int POST_OPEN_TIMER = 300;

        private void PostOpenTimer_Tick(object sender, EventArgs e)
        {
            // While an event is being handled the tick does nothing. The timer keeps running, so
            // the queue is retried at the next interval.
            if (_wsCmdMgr.IsInOfficeEventHandling())
            {
                return;
            }
            lock (_thisLock)
            {
                _postOpenTimer.Stop();
                ArrayList closedFiles = new ArrayList();
                // Closed names are collected and removed after the loop, because changing an
                // `ArrayList` during `foreach` throws. Names that fail to close stay queued, and
                // the timer restarts.
                foreach (object f in _aPostOpenDocument)
                {
                    if (_wsCmdMgr.OfficeApplication.CloseFile(f as string))
                    {
                        Log.Debug($"closed post-open presentation file - {f}");
                        closedFiles.Add(f);
                    }
                }
                foreach (object f in closedFiles)
                {
                    _aPostOpenDocument.Remove(f);
                }
                if (_aPostOpenDocument.Count > 0)
                {
                    _postOpenTimer.Start();
                }
            }
        }

        private System.Windows.Forms.Timer _postDownloadOpenTimer;
        private readonly Dictionary<IWDocument, IWEnumAttemptFileOperation> _aPostDownloadOpenDocument;

        private void PostDownloadOpenTimer_Tick(object sender, EventArgs e)
        {
            if (_wsCmdMgr.IsInOfficeEventHandling())
            {
                return;
            }
            lock (_thisLock)
            {
                _postDownloadOpenTimer.Stop();
                Dictionary<IWDocument, IWEnumAttemptFileOperation> closedDocs = new Dictionary<IWDocument, IWEnumAttemptFileOperation>();
                foreach (KeyValuePair<IWDocument, IWEnumAttemptFileOperation> kvp in _aPostDownloadOpenDocument)
                {
                    // The path is put on the skip list before closing, so the close handlers
                    // ignore this close. It is taken off only when `CloseFile` succeeds.
                    _ = _aSkipHandleFileCloseEvent.Add(kvp.Key.FilePath);
                    if (_wsCmdMgr.OfficeApplication.CloseFile(kvp.Key.FilePath))
                    {
                        _aSkipHandleFileCloseEvent.Remove(kvp.Key.FilePath);
                        // Only a document that was closed and then downloaded and reopened leaves
                        // the queue. If either step fails, the close is tried again on the next
                        // tick.
                        if (_wsCmdMgr.DownloadAndReopen(kvp.Key, kvp.Value))
                        {
                            closedDocs.Add(kvp.Key, kvp.Value);
                        }
                    }
                }
                foreach (KeyValuePair<IWDocument, IWEnumAttemptFileOperation> kvp in closedDocs)
                {
                    _ = _aPostDownloadOpenDocument.Remove(kvp.Key);
                }
                if (_aPostDownloadOpenDocument.Count > 0)
                {
                    _postDownloadOpenTimer.Start();
                }
            }
        }

        /// <summary>
        /// File paths whose close events the close handlers skip, matched case-sensitively by
        /// `ArrayList.Contains`.
        /// </summary>
        private readonly ArrayList _aSkipHandleFileCloseEvent;

        private System.Windows.Forms.Timer _delayFileOpenTimer;
        private readonly ArrayList _aDelayOpenFile;

        private void DelayFileOpen_Tick(object sender, EventArgs e)
        {
            if (_wsCmdMgr.IsInOfficeEventHandling())
            {
                return;
            }
            lock (_thisLock)
            {
                _delayFileOpenTimer.Stop();
                ArrayList filesOpened = new ArrayList();
                foreach (string filename in _aDelayOpenFile)
                {
                    bool newlyOpen = false;
                    // A return of 0 from `OpenDocument` is treated as success. That name is
                    // removed and the caption refreshed; names that fail stay queued and are
                    // retried.
                    if (BaseOfficeAppPatcher.OpenDocument(_pptThisAddin.Application, filename, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, ref newlyOpen) == 0)
                    {
                        Log.Debug($"closed post-open presentation file - {filename}");
                        filesOpened.Add(filename);
                        _wsCmdMgr.UpdateWindowCaption(null, filename);
                    }
                }
                foreach (string file in filesOpened)
                {
                    //new one is delay-opened instead of failure of originally-opened one - remove it to avoid next delay-open failure.
                    _aDelayOpenFile.Remove(file);
                }
                if (_aDelayOpenFile.Count > 0)
                {
                    _delayFileOpenTimer.Start();
                }
            }
        }
        private System.Windows.Forms.Timer _delayDownloadReopenTimer;
        private readonly Dictionary<IWDocument, IWEnumAttemptFileOperation> _aDelayDownloadReOpen;

        /// <summary>
        /// Downloads and reopens the documents queued for delayed reopening
        /// </summary>
        private void DelayDownloadReOpen_Tick(object sender, EventArgs e)
        {
            if (_wsCmdMgr.IsInOfficeEventHandling())
            {
                return;
            }
            lock (_thisLock)
            {
                _delayDownloadReopenTimer.Stop();
                Dictionary<IWDocument, IWEnumAttemptFileOperation> closedDocs = new Dictionary<IWDocument, IWEnumAttemptFileOperation>();
                foreach (KeyValuePair<IWDocument, IWEnumAttemptFileOperation> kvp in _aDelayDownloadReOpen)
                {
                    // Documents whose download and reopen succeed leave the queue; the others are
                    // retried at the next interval.
                    if (_wsCmdMgr.DownloadAndReopen(kvp.Key, kvp.Value))
                    {
                        closedDocs.Add(kvp.Key, kvp.Value);
                    }
                }
                foreach (KeyValuePair<IWDocument, IWEnumAttemptFileOperation> kvp in closedDocs)
                {
                    _ = _aDelayDownloadReOpen.Remove(kvp.Key);
                }
                if (_aDelayDownloadReOpen.Count > 0)
                {
                    _delayDownloadReopenTimer.Start();
                }
            }
        }

        private readonly ArrayList _aPostProtectedDocument;
        private System.Windows.Forms.Timer _postProtectedTimer;
        private const int POST_PROTECTED_TIMER = 300;
        private void PostProtectedTimer_Tick(object sender, EventArgs e)
        {
            _postProtectedTimer.Stop();
            ArrayList closed = new ArrayList();
            // Only a presentation that is open and no longer protected is settled. Online files
            // get their OLE links handled, and other types are only logged. A still-protected
            // presentation, or an exception, leaves the name queued for the next tick.
            foreach (object doc in _aPostProtectedDocument)
            {
                string filename = doc as string;
                try
                {
                    using (IWOfficeApplication app = WIntegratedAppFactory.CreateOfficeApplication(_pptThisAddin.Application))
                    {
                        using (IWOfficeDocument iwOfficeDocument = WOfficeDocumentFactory.CreateOfficeDocument(app, filename, true))
                        {
                            if (iwOfficeDocument is IWPowerPointDocument pres && !pres.IsProtected())
                            {
                                var addinFile = _wsCmdMgr.GetOrAddWAddinFile(iwOfficeDocument.NativeObject, filename);
                                if (addinFile?.FileType == EnumFileType.Online)
                                {
                                    Log.Warn($"handle post-protected document file - {filename}");
                                    _wsCmdMgr.HandleOleLinksOnOpen(addinFile);
                                }
                                else
                                {
                                    Log.Warn($"cannot handle post-protected document file - {doc}, ignored");
                                }
                                closed.Add(doc);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    WProdCloudLog.PublishException(ExceptionType.Critical, exc, string.Empty);
                }
            }
            foreach (object doc in closed)
            {
                _aPostProtectedDocument.Remove(doc);
            }
            if (_aPostProtectedDocument.Count > 0)
            {
                _postProtectedTimer.Start();
            }
        }

        private void AddDocumentToPostProtected(PowerPoint.Presentation Pres)
        {
            // A null presentation or an empty name is ignored. A name is added once, and the timer
            // is started on every call.
            if (string.IsNullOrEmpty(Pres?.FullName))
            {
                Log.Warn("abort, reason: null Pres object or empty Pres.FullName");
                return;
            }
            if (!_aPostProtectedDocument.Contains(Pres.FullName))
            {
                _aPostProtectedDocument.Add(Pres.FullName);
            }
            _postProtectedTimer.Start();
        }

        private void RemoveDocumentFromPostProtected(PowerPoint.Presentation Pres)
        {
            if (string.IsNullOrEmpty(Pres?.FullName))
            {
                Log.Warn("abort, reason: null Pres object or empty Pres.FullName");
                return;
            }
            // Same stop-remove-restart order as the post-save list, so the timer stops once the
            // list is empty.
            _postProtectedTimer.Stop();

            if (_aPostProtectedDocument.Contains(Pres.FullName))
            {
                _aPostProtectedDocument.Remove(Pres.FullName);
            }
            if (_aPostProtectedDocument.Count > 0)
            {
                _postProtectedTimer.Start();
            }
        }

        /// <summary>
        /// Records presentations on open and forgets them at final close. `ShouldHandleFile` lets
        /// hidden or embedded presentations known to it still be handled.
        /// </summary>
        private readonly OfficeFileVisibleCache _officeFileVisibleCache = new OfficeFileVisibleCache();

        #endregion
        private bool IsEmbeddedOrHidden(PowerPoint.Presentation Pres)
        {
            if (Pres == null)
            {
                return false;
            }
            // A presentation counts as embedded or hidden when its wrapper runs inside another
            // container or reports itself invisible. Null, or no wrapper, counts as neither.
            using (IWOfficeDocument wod = WOfficeDocumentFactory.CreateOfficeDocument(Pres, _pptThisAddin.Application))
            {
                if (wod != null)
                {
                    if (wod.IsOperatingInsideOtherContainer() || !wod.IsVisible)
                    {
                        Log.Debug("Skip hidden file or embeded file " + Pres.FullName);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Full name at BeforeSave, read by the Save handler to rename the task pane.
        /// </summary>
        private string _strOldSaveAsFilename;
        /// <summary>
        /// Set after the window hook is installed and cleared when it is released, so the release
        /// happens once.
        /// </summary>
        internal bool _isWinHook = false;

        private Timer _sdTimer;
        /// <summary>
        /// Lower-cased names of smart documents whose open handling is skipped.
        /// </summary>
        private List<object> _sdIgnore;
        /// <summary>
        /// Protected-view windows and presentations waiting for the background close timer.
        /// </summary>
        private Queue<object> _sdClose;

        #region IDisposable Support
        private bool disposedValue = false;
        #endregion

    }
}

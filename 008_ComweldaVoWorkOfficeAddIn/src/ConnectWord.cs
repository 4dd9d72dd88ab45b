/*
 * Connects Word's application events to the add-in's document handling: startup and shutdown,
 * document open, new, save, print and close, protected view windows, window activation and
 * mail-merge wizard steps. Most handlers push a COM checkpoint, take the command manager's
 * office-event lock, classify the document through GetOrAddWAddinFile, dispatch on its file type,
 * and end in EndHandlingDocument, which releases the document and the lock. Two queues, each
 * drained by a WinForms timer, defer work: documents saved with Save As are rechecked after the
 * save, and documents leaving protected view are reopened once editable. A third timer refreshes
 * the ribbon once. The internal events tell other parts of the add-in when files open, close or
 * change.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Impl = Com.weldaVo.WorkOfficeAddIn;
using Microsoft.Win32;
using weldaVo.Utilities;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwCommands;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using weldaVo.Common.Properties;
using weldaVo.IWFacades;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Integration.Objects;
using weldaVo.Work.Integration.Patchers;
using weldaVo.Work.Tools;
using Mso = Microsoft.Office.Core;
using Office = Microsoft.Office.Core;
using vsto = Microsoft.Office.Tools.Common;
using Word = Microsoft.Office.Interop.Word;
using weldaVo.WorkOfficeAddinRes.Properties;
using Microsoft.Office.Tools;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Summary description for ConnectWord.
    /// </summary>
    public partial class ConnectWord : IDisposable
    {
        /// <summary>
        /// Copied lazily from _wsCmdMgr.MiscUtils the first time a close or mail-merge path needs
        /// it.
        /// </summary>
        private MiscUtils _miscUtils;
        /// <summary>
        /// Set by window activation and deactivation; Application_DocumentChange refreshes the
        /// ribbon only while this is true and clears it once a server connection is confirmed.
        /// </summary>
        private bool _bUpdateMenu;
        /// <summary>
        /// Passed by reference for the optional parameters of Documents.Open and Document.Close.
        /// </summary>
        private object missing;
        /// <summary>
        /// When true, OnOnlineDocumentBeforePrint still runs the extensibility callback, which can
        /// cancel, but records no print.
        /// </summary>
        private readonly bool _bDisableFilePrint;

        /// <summary>
        /// Full names of online documents that went through a Save As dialog; PostSaveTimer_Tick
        /// drains it, and it never holds duplicates.
        /// </summary>
        private readonly ArrayList _aPostSaveDocument;       // save-as just happened
        /// <summary>
        /// Maps a full name to the profile object held before a Save As, so
        /// DoubleCheckweldaVoProfile can write it back if the saved file lost its profile.
        /// </summary>
        private readonly Hashtable _aBeforeSaveDocument;
        /// <summary>
        /// Stopped while the queue is changed and restarted while entries remain; each restart
        /// begins a fresh countdown.
        /// </summary>
        private System.Windows.Forms.Timer _postSaveTimer;
        private const int POST_SAVE_TIMER = 300;

        /// <summary>
        /// Set at the end of OnStartup even when startup threw; smart-document handling on open
        /// waits for it.
        /// </summary>
        protected bool _startupCalled;
        /// <summary>
        /// Created once in OnStartup, fed by OnCostTick, updated on close and disposed in
        /// OnShutdown.
        /// </summary>
        private IWCostRecovery _costRecovery;

        /// <summary>
        /// One-shot: started after an open or a new document, stopped again by its own tick.
        /// </summary>
        private System.Windows.Forms.Timer _updateUITimer; // Timer for late UI updates
        private const int UPDATE_UI_TIMER = 300; // Time between UI updates in miliSeconds

        /// <summary>
        /// Filled lazily with the user's Word folder under application data and replaced by the
        /// registry AUTOSAVE-PATH value when that value is present.
        /// </summary>
        private string _autoRecoverWordPath;

        /// <summary>
        /// Raised with the Word document once open handling succeeds; RaiseFileOpenedEvent only
        /// raises it for Word documents.
        /// </summary>
        internal event OnOfficeFileOpenHandler OnOfficeFileOpened;
        /// <summary>
        /// Raised before a document leaves: on handled close, on protected-view close, and when the
        /// add-in closes a file it replaced.
        /// </summary>
        internal event OnOfficeFileCloseHandler OnOfficeFileClose;
        /// <summary>
        /// Raised by the post-save timer when a queued file was closed and handled by name.
        /// </summary>
        internal event OnOfficeFileUpdatedHandler OnOfficeFileUpdated;
        /// <summary>
        /// Asks listeners to refresh the ribbon, either fully or without the backstage view.
        /// </summary>
        internal event OnUpdateUIHandler OnUpdateUI;

        /// <summary>
        /// Source of the Word Application object and the Ribbon used for task panes.
        /// </summary>
        private readonly WdThisAddIn _wdThisAddin;

        /// <summary>
        /// Drains _aPostProtectedDocument; restarted on each tick while documents are still
        /// protected.
        /// </summary>
        private System.Windows.Forms.Timer _postProtectedTimer;
        private const int POST_PROTECTED_TIMER = 300;

        /// <summary>
        /// Lower-case full names of documents whose protected view window closed for editing; each
        /// is handled as a fresh open once Word reports it unprotected.
        /// </summary>
        private readonly ArrayList _aPostProtectedDocument;

        /// <summary>
        /// Records new and opened documents so later visibility checks can decide whether a hidden
        /// document should still be handled.
        /// </summary>
        private readonly OfficeFileVisibleCache _officeFileVisibleCache;
        /// <summary>
        /// Full name seen by the previous BeforeSave call; paired with _lSaveAsTick to detect a
        /// second BeforeSave during one Save As.
        /// </summary>
        private string _strOldSaveAsFilename;
        /// <summary>
        /// UTC ticks at the end of the last BeforeSave that ran to completion.
        /// </summary>
        private long _lSaveAsTick;
        private bool disposedValue;

        internal void OnStartup()
        {

            // Startup order matters: add-in list check, cost recovery, patcher list, handling of
            // documents already open in a visible Word, then the window hook; _startupCalled is
            // set last whatever happens.
            Log.TraceEnter();

            // 09251903: performance measurement
            Stopwatch sw = new Stopwatch();
            sw.Start();

            Log.Info(string.Format("On Startup, PID {0}", Process.GetCurrentProcess().Id));

            try
            {
                
                // The COM add-in collection is handed to the configuration checker for this
                // process name.
                var addinList = _wdThisAddin.Application.COMAddIns;

                ConfigurationChecker.LaunchVerificationOfAddInList("winword", addinList);
                // Guarded so a second OnStartup call reuses the existing cost recovery object and
                // its tick callback.
                if (_costRecovery == null)
                {
                    _costRecovery = MiscUtils.CreateCostRecovery(OnCostTick);
                }

                // 09221908 : make do not disable Doc list for future Microsoft software update
                // Add an empty list (patcher.GetDoNotDisableDocPath() of winword.exe addins)
                BaseOfficeAppPatcher.AddDoNotDisableLlst(_wdThisAddin.Application);

                // Hidden automation instances of Word skip handling of already-open documents;
                // only the hook below still installs.
                if (_wdThisAddin.Application.Visible)
                {
                    // The first call handles only the single active or protected document for
                    // conflicts; the second runs full open handling on every visible document and
                    // raises the opened event for each.
                    CheckOpenedDocumentOnStartup();
                    UpdateOpenedDocumentsOnStartup(); 
                }

                // Installed after document handling; if any earlier step throws, the catch below
                // skips the hook.
                Action<object> installAction = WindowHooking.SetHook;
                installAction(_wdThisAddin.Application);
            }  
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e);
            }

            // Set outside the try so OnSmartDocumentOpen is enabled even after a failed startup.
            _startupCalled = true;

            sw.Stop();

            Log.TraceExit(string.Format("Automation: OnStartup, time : {0} ms", sw.ElapsedMilliseconds));
        }

        /// <summary>
        /// Cost recovery callback: stamps the active Word document's full name with the current
        /// time in milliseconds, for example 25,000,000 ticks divided by 10,000 ticks per
        /// millisecond gives 2,500.
        /// </summary>
        private void OnCostTick(object sender, EventArgs e)
        {
            using (IWOfficeApplication app = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddin.Application))
            {
                using (IWOfficeDocument doc = app.ActiveDocument)
                {
                    // Non-Word documents and an empty active document are ignored, since only
                    // IWWordDocument passes.
                    if (doc is IWWordDocument)
                    {
                        _costRecovery?.UpdateCost(doc.FullName, DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond);
                    }
                }
            }
        }

        private void CheckOpenedDocumentOnStartup()
        {
            // Handles one document at most: a visible protected view window first, and only if
            // that did not match a handled type, the active unprotected document.
            bool activeFileClosed = false;
            Log.TraceEnter();
            try
            {
                Word.Document doc = null;
                Word.Document activeDoc = null;
                bool activeDocProcessed = false;

                Word.Application app = _wdThisAddin.Application;

                // Check protected document

                // 09222103: Document == ActiveWindow within Application."ActiveProtectedViewWindow"
                Word.ProtectedViewWindow pvw = app.ActiveProtectedViewWindow;
                // A protected view window that exists but is hidden is ignored, falling through to
                // the unprotected check.
                if (pvw != null && pvw.Visible)
                {
                    doc = pvw.Document;
                    if (doc != null)
                    {
                        IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);
                        // A null addinFile gives a null FileType, which matches no case, so
                        // activeDocProcessed stays false.
                        switch (addinFile?.FileType)
                        {
                            case EnumFileType.SmartDocument:
                                HandleOpenedSmartDocumentOnStartup(addinFile, pvw);
                                activeDocProcessed = true;
                                break;
                            case EnumFileType.Online:
                            case EnumFileType.Drive:
                                // The attempt passed is the protected-mode open; when conflict
                                // detection closed the file, OLE link handling is skipped because
                                // the document is gone.
                                _wsCmdMgr.DetectConflictWithDrive(addinFile, IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_OPEN_PROTECTEDMODE, out bool protectedFileClosed);

                                if (!protectedFileClosed)
                                {
                                    _wsCmdMgr.HandleOleLinksOnOpen(addinFile);
                                }

                                // Online and drive files both count as handled, so the active
                                // unprotected document is not examined afterwards.
                                activeDocProcessed = true;
                                break;
                        }

                        ((addinFile as IWAddinFileCache))?.DisposeCachedOfficeDocument();
                    }
                }
                // Released whether or not a type matched; doc is reused below only for the
                // protected case.
                ComUtil.ComRelease(doc);
                ComUtil.ComRelease(pvw);

                // Check unprotected document
                if (!activeDocProcessed)
                {
                    Word.Documents docs = app.Documents;
                    // ActiveDocument is read only when at least one document is open.
                    if (docs != null && docs.Count > 0)
                    {
                        activeDoc = app.ActiveDocument;
                        if (IsDocVisible(activeDoc))
                        {
                            IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(activeDoc, activeDoc.FullName);
                            switch (addinFile?.FileType)
                            {
                                case EnumFileType.SmartDocument:
                                    HandleOpenedSmartDocumentOnStartup(addinFile, null);
                                    break;
                                case EnumFileType.Online:
                                case EnumFileType.Drive:
                                    _wsCmdMgr.DetectConflictWithDrive(
                                        addinFile,
                                        activeDoc.ReadOnly ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, 
                                        out activeFileClosed);

                                    if (!activeFileClosed)
                                    {
                                        _wsCmdMgr.HandleOleLinksOnOpen(addinFile);
                                    }
                                    break;
                            }

                            ((addinFile as IWAddinFileCache))?.DisposeCachedOfficeDocument();
                        }
                        // Both COM objects are released inside the Count check, the only place
                        // they were obtained.
                        ComUtil.ComRelease(activeDoc);
                        ComUtil.ComRelease(docs);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is logged as critical and startup continues.
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "HandleOpenedDocumentOnStartup");
            }

            Log.TraceExit();
        }

        private void UpdateOpenedDocumentsOnStartup()
        {
            // For each visible window, runs full open handling with an edit attempt and raises the
            // opened event with the resulting file, which may differ from the original.
            Word.Application app = _wdThisAddin.Application;

            if (app.Visible)
            {
                Word.Documents docs = app.Documents as Word.Documents;
                if (docs != null && docs.Count > 0)
                {
                    // Documents without a visible active window are skipped; a null entry ends the
                    // whole loop, not only that iteration.
                    foreach (Word.Document doc in docs)
                    {
                        if (doc == null)
                        {
                            break;
                        }

                        Word.Window win = doc.ActiveWindow;
                        if (win != null && win.Visible)
                        {
                            IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName);
                            // The status must be initialised because it is passed by reference.
                            IWCommandExecuteStatus status = 0;
                            IWAddinFile newAddinFile = null;
                            IWAddinDetectConflictWithDrive detectConflictOnDrive = null;
                            bool activeFileClosed = false;
                            _wsCmdMgr.HandleOpenedFile(addinFile, ref status, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out newAddinFile, out detectConflictOnDrive, out activeFileClosed);
                            // RaiseFileOpenedEvent ignores a null newAddinFile, so a file that
                            // handling closed raises nothing.
                            RaiseFileOpenedEvent(newAddinFile);
                            (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();

                            ComUtil.ComRelease(win);
                        }
                    }

                    ComUtil.ComRelease(docs);
                }
            }
        }

        private void HandleOpenedSmartDocumentOnStartup(IWAddinFile addinFile, Word.ProtectedViewWindow pvw)
        {
            // When handling reports FileClosed and hands back a replacement file, the original is
            // closed: through the protected view window if one was given, otherwise by full name.
            Log.TraceEnter();

            if (addinFile == null)
            {
                Log.TraceExit("addinFile is null");
                return;
            }

            IWCommandExecuteStatus status = 0;
            IWAddinFile newAddinFile = null;
            _wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref status, out newAddinFile);

            if (status == IWCommandExecuteStatus.FileClosed && newAddinFile != null)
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

            Log.TraceExit();
        }

        internal void OnShutdown()
        {
            // RequestShutdown runs before the lock is taken; the lock is released only if
            // EnterOfficeEventHandling returned a positive count, keeping enter and leave
            // balanced.
            Log.TraceEnter();
            Log.Info(string.Format("On Shutdown, PID {0}", Process.GetCurrentProcess().Id));
            bool locked = false;
            
            try
            {
                _wsCmdMgr.RequestShutdown();

                locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                // Marks changed templates as saved so Word treats them as unchanged at exit; this
                // does nothing when template monitoring is off.
                ResetTemplateSavedOnShutdown();

                (_costRecovery as IDisposable)?.Dispose();
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "OnShutdown");
            }
            finally
            {
                if (locked)
                {
                    _wsCmdMgr.LeaveOfficeEventHandling();
                }
            }

            // Runs after the lock is left and even when the steps above threw, followed by hook
            // release.
            _wsCmdMgr.OnShutdown();

            WindowHooking.ReleaseHook.Invoke();

            Log.TraceExit();
        }

        /// <summary>
        /// Option integration/MonitorWordTemplates, on by default; controls template Saved handling
        /// at close and shutdown.
        /// </summary>
        private bool MonitorNormalTemplate()
        {
            return _wsCmdMgr.IsOptionEnabled("integration",
                "MonitorWordTemplates",
                true);
        }

        /// <summary>
        /// Option integration/WordDoNotShowOpenOnMailMerge, off by default.
        /// </summary>
        private bool DoNotShowOpenOnMailMerge
        {
            get
            {
                return _wsCmdMgr.IsOptionEnabled("integration",
                    "WordDoNotShowOpenOnMailMerge",
                    false);
            }
        }

        private void ResetTemplateSavedOnShutdown()
        {
            if (MonitorNormalTemplate() == false)
            {
                return;
            }

            Word.Application app = _wdThisAddin.Application;

            // Every loaded template that reports unsaved changes is flagged saved.
            foreach (Word.Template t in app.Templates)
            {
                if (t.Saved == false)
                {
                    t.Saved = true;
                }
            }

            // The normal template is checked on its own as well.
            Word.Template template = app.NormalTemplate;
            if (template != null && template.Saved == false)
            {
                template.Saved = true;
            }
        }

        public void Application_DocumentOpen(Word.Document doc)
        {
            // Handles a document open: hidden documents are filtered by the visibility cache,
            // visible ones go to OnDocumentOpen; the finally block always creates a hidden task
            // pane for profiled files and releases the document and lock.
            Log.TraceEnter();

            if (doc == null)
            {
                Log.TraceExit("abort, reason: null Doc object");
                return;
            }
            // Every push is matched by PopCheckpoint in the finally block, including the
            // hidden-file return.
            ComUtil.PushCheckpoint(doc);

            // Performance measurement
            Stopwatch performance = new Stopwatch();
            performance.Start();

            // locked enter for this function scope
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            try
            {
                // Recorded before the ShouldHandleFile query below reads the cache.
                _officeFileVisibleCache.OnFileNewOrOpen(doc, _wdThisAddin.Application);
                string processedFileName = doc.FullName;
                Log.Debug("Doc.FullName: " + processedFileName);

                if (!_officeFileVisibleCache.ShouldHandleFile(doc, _wdThisAddin.Application))
                {
                    performance.Stop();
                    Log.TraceExit(string.Format("Will not handle hidden file, completed in {0} ms. ", performance.ElapsedMilliseconds));
                    // Returning here still runs the finally block, but skips the UI timer start
                    // after it.
                    return;
                }

                OnDocumentOpen(doc, processedFileName);

                performance.Stop();
                Log.Debug(string.Format("file '{0}' open completed in {1} ms.", processedFileName, performance.ElapsedMilliseconds));
            }
            catch (Exception exception)
            {
                // The document name is attached to the logged exception.
                WProdCloudLog.PublishException(ExceptionType.Critical, exception, "filename: " + doc.FullName);
            }
            finally
            {
                // Runs after handled and skipped files alike, so any file that resolves to a
                // profile gets a task pane.
                var wDocument = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName)?.WDocument;
                if (wDocument != null)
                {
                    // The task pane is created for the document's window and then hidden straight
                    // away.
                    var taskPane = _wdThisAddin.Ribbon.CreateCustomTaskPane(doc, doc.ActiveWindow,
                        wDocument.IWL, wDocument.Server, null);
                    if (taskPane != null)
                    {
                        taskPane.Visible = false;
                    }
                }

                ComUtil.PopCheckpoint(doc);

                // The default ribbon tab is set before the document and lock are released.
                _wsCmdMgr.SetDefaultRibbonTab();
                EndHandlingDocument(doc, locked);
            }

            // Reached only when no early return happened; the tick raises a single ribbon refresh.
            _updateUITimer.Start();

            Log.TraceExit();
        }

        private void OnDocumentOpen(Word.Document doc, string processedFileName)
        {
            // Shared open path, also run by PostProtectedTimer_Tick for documents that have left
            // protected view.
            bool activeFileClosed = false;

            // A missing key leaves cloudReadOnly null; an existing entry, true or false, is left
            // as it is.
            CommandsManager.CloudReadOnlyMap.TryGetValue(processedFileName, out bool? cloudReadOnly);
            if (cloudReadOnly.HasValue == false)
            {
                CommandsManager.CloudReadOnlyMap[processedFileName] = false;
                Log.Debug($"CloudReadOnlyMap[{processedFileName}] was set to false");
            }

            IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, processedFileName);
            switch (addinFile?.FileType)
            {
                case EnumFileType.Online:
                // Cloud files share the online path, including OLE link handling when the file
                // stays open.
                case EnumFileType.NgcFile:
                    OnOnlineDocumentOpen(addinFile, out activeFileClosed);

                    if (!activeFileClosed)
                    {
                        _wsCmdMgr.HandleOleLinksOnOpen(addinFile);
                    }
                    break;
                case EnumFileType.Offline:
                    // Offline files only get conflict detection and a caption update.
                    OnOfflineDocumentOpen(addinFile, out activeFileClosed);
                    break;
                case EnumFileType.SmartDocument:
                    OnSmartDocumentOpen(addinFile, out activeFileClosed);
                    break;
                // Co-authored documents only get a caption update.
                case EnumFileType.SharePointCoauthoredDocument:
                    OnCoauthoredDocumentOpen(addinFile);
                    break;
                case EnumFileType.Drive:
                    // Drive files pick the read-only attempt when the cached file is read-only.
                    _wsCmdMgr.DetectConflictWithDrive(addinFile, addinFile.ReadOnly ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out activeFileClosed);

                    if (!activeFileClosed)
                    {
                        _wsCmdMgr.HandleOleLinksOnOpen(addinFile);
                    }
                    break;
            }
            // The plug-in OnOpen action is skipped when any handler above closed the active file.
            if (!activeFileClosed)
            {
                WPlugInHost.ThisHost?.OnAction(WordPlugInHost.SupportedActions.OnOpen,
                    new WOfficeEventArgs
                    {
                        DocumentProfile = addinFile?.WDocument != null ? WDocumentProfile.Parse(addinFile.WDocument) : null,
                        OfficeDocument = doc,
                        ServerName = addinFile?.WDocument?.Server?.Display_name
                    });
            }
            (addinFile as IWAddinFileCache)?.Dispose();
        }

        /// <summary>
        /// True only when the document's active window exists and is visible; any exception,
        /// including a null document or missing window, gives false.
        /// </summary>
        private static bool IsDocVisible(Word.Document doc)
        {
            bool isVisible = false;
            try
            {
                Word.Window win = doc.ActiveWindow;
                isVisible = win?.Visible ?? false;

                // The window is released before returning; the document itself is left to the
                // caller.
                ComUtil.ComRelease(win);
            }
            catch { } // In case ActiveWindow is unavailable

            return isVisible;
        }

        /// <summary>
        /// Builds a document wrapper and returns it through wOfficeDoc for the caller to dispose;
        /// true is returned when the wrapper could not be built, so only a wrapper that reports
        /// hidden gives false.
        /// </summary>
        private bool IsDocVisible(Microsoft.Office.Interop.Word.Document Doc, out IWOfficeDocument wOfficeDoc)
        {
            wOfficeDoc = null;

            if (Doc == null)
            {
                return false;
            }

            wOfficeDoc = WOfficeDocumentFactory.CreateOfficeDocument(Doc, _wsCmdMgr.Application);

            if (wOfficeDoc != null && wOfficeDoc.IsVisible == false)
            {
                Log.Debug("Skip hidden file '" + Doc.FullName + "'.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Common tail of every handler: releases the Word document, which may be null, and leaves
        /// the lock only when this handler entered it.
        /// </summary>
        private void EndHandlingDocument(Word.Document doc, bool locked)
        {
            // release Office object
            ComUtil.ComRelease(doc);

            if (locked)
            {
                _wsCmdMgr.LeaveOfficeEventHandling();
            }
        }

        /// <summary>
        /// Runs open handling for an online file and closes the original when handling reports
        /// FileClosed with a replacement at another path.
        /// </summary>
        private void OnOnlineDocumentOpen(IWAddinFile addinFile, out bool activeFileClosed)
        {
            Log.TraceEnter();

            activeFileClosed = false;

            Word.Document doc = addinFile.Object as Word.Document;
            if (doc == null)
            {
                Log.TraceExit();
                return;
            }

            // addinFile.FullName = Doc.FullName
            // addinFile.FileType = EnumFileType.Online
            string docFullName = addinFile.FullName;

            // must be initialized to something
            IWCommandExecuteStatus status = 0;

            // get window
            Word.Window win = doc.ActiveWindow;
            // win.Visible is read again below to choose the attempt type.
            Log.Debug(string.Format("filename: {0}, application visible: {1}, doc visible: {2}", docFullName, _wdThisAddin.Application.Visible, win.Visible));

            // On Open Attribute
            IWAddinFile newAddinFile = null;
            IWAddinDetectConflictWithDrive detectConflictOnDrive = null;

            // A hidden window or a document the patcher calls read-only gets the read-only
            // attempt; anything else is an edit attempt.
            _wsCmdMgr.HandleOpenedFile(addinFile, ref status,
                                       (!win.Visible || BaseOfficeAppPatcher.IsDocumentReadOnly(_wdThisAddin.Application, doc)) ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                                       out newAddinFile, out detectConflictOnDrive, out activeFileClosed);
            
            // status == FileClosed can be closed by OnOpen action, auto versioning, in which case newAddinFile should be null.
            // or closed by OpenAttribute action, i.e. open in external application (such as "pdf", "exe")
            // however, close it here may lead to problems reported in TFS #156718 and TFS #156478 - the doc may be edited corrupted,
            // set Cancel to true, the file will not be closed unless user closes it manually.
            if (status == IWCommandExecuteStatus.FileClosed && newAddinFile != null && string.Compare(docFullName, newAddinFile.FullName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                // A separate status for the close so the open status above stays untouched.
                IWCommandExecuteStatus status1 = 0;
                // The close runs only when HandleFileClose succeeds and leaves the cancel flag
                // false; for example, C:\a\x.docx replaced by C:\b\x.docx closes, but a name
                // differing only in case does not.
                bool dummyCancel = false;
                if (_wsCmdMgr.HandleFileClose(doc, docFullName, newAddinFile.FullName, ref dummyCancel, ref status1)
                    && dummyCancel == false)
                {
                    activeFileClosed = true;

                    // The cache entry goes before listeners hear of the close.
                    _wsCmdMgr.RemoveCachedFile(addinFile);

                    // We are going to close the opened document.
                    OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(addinFile.Object, addinFile.FullName));

                    // this call ends up with subsequent duplicated close events, hence the above call is in place:
                    _wsCmdMgr.OfficeApplication.CloseFile(docFullName);

                    // 09271905 When the original file is closed, it doesn't notify the 
                    // cloud server. However it breaks the consistent of the offline 
                    // files ... In the case 09242907, it causes document's check 
                    // out status lost ...
                    _wsCmdMgr.DeleteMisplacedFileInRecent(docFullName, newAddinFile.FullName);
                }
            }
            // Raised for the replacement file too, so listeners see the document that stays open.
            RaiseFileOpenedEvent(newAddinFile);

            // release office object
            ComUtil.ComRelease(win);

            Log.TraceExit();
        }

        /// <summary>
        /// Fills in a missing native object for a file opened in protected view, then raises the
        /// opened event only for Word documents and updates their caption.
        /// </summary>
        private void RaiseFileOpenedEvent(IWAddinFile newAddinFile)
        {
            if (newAddinFile != null && newAddinFile.Object == null)
            {
                // 09102005, new file can be opened in protected view through Recent list, the newAddinFile may
                // contain null Application Object since it will be instantiated when leave protected view. 
                IWOfficeDocument doc = _wsCmdMgr.OfficeApplication?.GetOfficeDocument(newAddinFile.FullName, false);
                (newAddinFile as IWAddinFileCache).CachedOfficeDocument = doc;
            }

            // Currently "OnOfficeFileOpened" event handler only supports office document open call back
            if (newAddinFile?.Object is Word.Document activeDoc)
            {
                OnOfficeFileOpened?.Invoke(this, new OfficeDocumentCallbackEventArgs(activeDoc, activeDoc.FullName));
                UpdateWindowCaption(newAddinFile);
                (newAddinFile as IWAddinFileCache).DisposeCachedOfficeDocument();
            }
        }

        private void OnOfflineDocumentOpen(IWAddinFile addinFile, out bool activeFileClosed)
        {
            // The caption is updated only when conflict detection returns false.
            activeFileClosed = false;

            // first, update window Text
            Word.Document doc = addinFile.Object as Word.Document;
            if (doc == null)
            {
                return;
            }

            Word.Window win = doc.ActiveWindow;

            // A read-only file or hidden window gives the read-only attempt.
            if(!_wsCmdMgr.DetectConflictWithDrive(addinFile, addinFile.ReadOnly || !win.Visible ? IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY : IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out activeFileClosed))
            {
                UpdateWindowCaption(addinFile);
            }

            ComUtil.ComRelease(win);
        }

        private void OnCoauthoredDocumentOpen(IWAddinFile addinFile)
        {
            UpdateWindowCaption(addinFile);
        }

        /// <summary>
        /// Handles a smart document open once startup has run and outside protected view; hidden
        /// windows are skipped.
        /// </summary>
        private void OnSmartDocumentOpen(IWAddinFile addinFile, out bool activeFileClosed)
        {
            Log.TraceEnter();

            activeFileClosed = false;

            Word.Document doc = addinFile.Object as Word.Document;
            if (doc == null)
            {
                Log.TraceExit();
                return;
            }

            // The protected view and startup handlers cover the cases skipped here.
            if (_startupCalled == false || BaseOfficeAppPatcher.IsProtectedViewActivated(_wdThisAddin.Application, addinFile.Object))
            {
                Log.TraceExit(string.Format("Will not handle not called on startup {0} or file '{1}' is opened as protected.", _startupCalled, addinFile.FullName));
                return;
            }

            Word.Window win = doc.ActiveWindow;
            if (!win.Visible)
            {
                ComUtil.ComRelease(win);
                Log.TraceExit("'" + doc.FullName + "' is invisible.");
                return;
            }

            IWCommandExecuteStatus status = 0;
            IWAddinFile newAddinFile = null;
            // onOpenAttribute, if fileClosed == true, then newAddinFile ==null
            _wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref status, out newAddinFile);

            // A replacement file with FileClosed means the original is closed by name; otherwise
            // the caption is refreshed.
            if (status == IWCommandExecuteStatus.FileClosed && newAddinFile != null)
            {
                activeFileClosed = true;
                _wsCmdMgr.OfficeApplication.CloseFile(addinFile.FullName);
            }
            else
            {
                UpdateWindowCaption(addinFile);
            }

            ComUtil.ComRelease(win);

            Log.TraceExit();
        }

        // Occurs when newDoc is the same as oldDoc. This can happen if a
        // new document window is made active or if an existing document
        // window is made active, and the windows have the same name
        public virtual void Application_DocumentChange()
        {
            // Refreshes the ribbon after a document change, but only while _bUpdateMenu is set and
            // Word is visible; documents that are not Word, hidden and new, or saved but hidden or
            // gone from disk clear the last active file instead.
            Log.TraceEnter();

            if (_bUpdateMenu == true && _wdThisAddin.Application.Visible == true)
            {
                bool locked = false;

                try
                {
                    using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddin.Application))
                    {
                        using (IWOfficeDocument doc = officeApplication.ActiveDocument)
                        {
                            IWWordDocument wDoc = doc as IWWordDocument;

                            // No Word document is active, so the last active file is cleared.
                            if (wDoc == null)
                            {
                                SetLastActiveFile(null);
                                Log.TraceExit("Failed to get IWWordDocument interface");
                                return;
                            }

                            // An empty path means a new unsaved document; only the hidden ones
                            // stop here.
                            if (string.IsNullOrEmpty(wDoc.Path))
                            {
                                // 0994402: handle invisible new created document
                                if (doc.IsVisible == false)
                                {
                                    SetLastActiveFile(null);
                                    Log.TraceExit("Encountered invisible new document");
                                    return;
                                }
                            }
                            else if (doc.IsVisible == false || FileUtil.FileExists(doc.FullName) != FileUtil.FileExistsResult.Exists)
                            {
                                //set _lastActiveDocument to be null, otherwise the same document at <FullName> can't be edited
                                //after delete it.
                                SetLastActiveFile(null);

                                // The log text records whether the path is in the recent list,
                                // with no other effect.
                                if (WDocumentManager.IsDocumentInRecent(null, wDoc.Path))
                                {
                                    Log.TraceExit("Encountered inconsistent cloud document");
                                }
                                else
                                {
                                    Log.TraceExit("Encountered inconsistent local document");
                                }

                                return;
                            }
                        }
                    }

                    // The lock is taken only after the checks above; the early returns run the
                    // finally block with locked false.
                    locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                    // Here we aren't passing a Document to IsServerConnect since we don't have access to
                    // a Word.Document here, which holds _bookConflictServer property. That property is
                    // updated in IsServerConnect, so this may result in the connection status menu
                    // being incorrectly updated
                    if (_wsCmdMgr.IsServerConnect(null) == true)
                    {
                        OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(EnumUIUpdateType.RibbonNoBackstage));
                        // Cleared only after a confirmed connection, so an unreachable server
                        // leaves later changes still refreshing.
                        _bUpdateMenu = false;
                    }
                }
                finally
                {
                    // No document to release here; only the lock is handled.
                    EndHandlingDocument(null, locked);
                }
            }
            Log.TraceExit();
        }

        public virtual void Application_DocumentBeforeSave(Word.Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            // Handles a save: renames the task pane during a Save As, rebuilds the file cache,
            // checks required fields for Save As, asks plug-ins, then queues online Save As files
            // for post-save checks or runs drive pre-save handling.
            Log.TraceEnter($"SaveAsUI: {SaveAsUI}");
            ComUtil.PushCheckpoint(Doc);

            // Workaround - Reference :
            // http://community.office.microsoft.com/en-us/word/f/72/t/17778 Possible bug:
            // Application.DocumentBeforeSave called twice during a 'save as' which would cause
            // issues with creating the task pane twice. Easier Workaround: get filename on each
            // before save

            if ((DateTime.UtcNow.Ticks - _lSaveAsTick) / TimeSpan.TicksPerMillisecond < 3000)
            {
                _wdThisAddin.Ribbon.ReplaceTaskPaneWithNewFileName(_strOldSaveAsFilename, Doc?.FullName);
            }
            // Remembered for the next call's rename.
            _strOldSaveAsFilename = Doc?.FullName;

            string docFullName = string.Empty;

            // locked enter for this function scope
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            try
            {
                docFullName = Doc?.FullName;
                Log.Debug("Doc.FullName: " + docFullName);

                // Skipped only when the window is hidden and the cache also says not to handle the
                // file.
                if (IsDocVisible(Doc) == false && _officeFileVisibleCache.ShouldHandleFile(Doc, _wdThisAddin.Application) == false)
                {
                    Log.TraceExit("abort, reason: Doc invisible");
                    return;
                }

                // Prepare cache for saving operation, it will be removed in subsequent process
                _wsCmdMgr.RemoveCachedFile(docFullName);

                IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(Doc, docFullName);

                this.UpdateWindowCaption(addinFile);

                // check required fields only for IWDocument
                if (addinFile.WDocument != null && SaveAsUI == true)
                {
                    Cancel = _wsCmdMgr.MissingCoreRequiredFields(addinFile.WDocument, true, false);
                }
                if (Cancel)
                {
                    if (addinFile.WDocument != null && SaveAsUI == true)
                    {
                        Log.TraceExit("Canceled, SaveAsUI: true, missing required fields.");
                    }
                    else
                    {
                        Log.TraceExit("Canceled, SaveAsUI: false");
                    }
                    return;
                }

                // Plug-ins may set Cancel here; processing below still runs and the flag goes back
                // to Word as it stands.
                Raise_PluginBeforeFileSave(Doc, addinFile, SaveAsUI, ref Cancel);

                // if the document is new and hasn't saved before, we wouldn't do anything

                // Document.Saved is actually not stable enough to check if a file has been successfully
                // saved as we do later on, so we have to check Document.Path which is not affected by
                // save-as (or file open) at this stage. Whenever save-as is successfully done, Document.Saved
                // should be true and we have a non-empty Document.Path for each virgin or already saved
                // document, so it can be used to prevent the event from firing twice
                if (string.IsNullOrEmpty(Doc?.Path) || FileUtil.FileExists(docFullName) != FileUtil.FileExistsResult.Exists
                      || addinFile.FileType == EnumFileType.Unknown || addinFile.FileType == EnumFileType.Temporary)
                {
                    Log.TraceExit("abort, reason: empty Doc.Path or file not exist");
                    return;
                }

                // If the document is edited by Office App, update the property instantly.
                Log.Debug(string.Format("Application Visible:{0}", _wdThisAddin.Application.Visible));
                // Link map and type-specific work run only when Word is visible.
                if (_wdThisAddin.Application.Visible)
                {
                    _wsCmdMgr.UpdateLinkMap(addinFile);

                    switch (addinFile.FileType)
                    {
                        case EnumFileType.Online:
                            // Only an online Save As is queued; an ordinary save does nothing
                            // further here.
                            OnOnlineDocumentBeforeSave(Doc, addinFile.WDocument, ref SaveAsUI);
                            break;
                        case EnumFileType.Drive:
                            _wsCmdMgr.OnDriveFileBeforeSave(addinFile);
                            break;
                    }
                }
                
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exception);
            }
            finally
            {
                ComUtil.PopCheckpoint(Doc);

                EndHandlingDocument(Doc, locked);
            }
            
            // Early returns inside the try skip this, so the 3000 ms window is measured from the
            // last BeforeSave that ran to completion.
            _lSaveAsTick = DateTime.UtcNow.Ticks;
            Log.TraceExit($"name : {docFullName}, is 'BeforeSave' cancelled:{Cancel}, SaveAsUI:{SaveAsUI}.");
        }

        private void OnOnlineDocumentBeforeSave(Word.Document doc, IWDocument wDoc, ref bool SaveAsUI)
        {
            // Only a Save As goes to the post-save queue; the timer later rechecks the saved file.
            if (SaveAsUI)
            {
                AddDocumentToPostSave(doc, wDoc);
            }
        }

        public virtual void Application_DocumentBeforePrint(Word.Document doc, ref bool Cancel)
        {
            // Handles printing: plug-ins, an optional save-before-print, then for visible online
            // or drive files the print audit; the lock is taken only in that last stage.
            Log.TraceEnter();

            bool locked = false;
            string docFullName = doc?.FullName;
            try
            {
                ComUtil.PushCheckpoint(doc);

                // A null document or empty name ends here; the finally block still pops the
                // checkpoint.
                if (doc == null || string.IsNullOrEmpty(docFullName))
                {
                    Log.TraceExit();
                    return;
                }

                if (!IsDocVisible(doc))
                {
                    Log.TraceExit();
                    return;
                }

                // The cache entry is rebuilt before plug-ins see the file.
                _wsCmdMgr.RemoveCachedFile(docFullName);

                IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, docFullName);

                Raise_PluginBeforePrintEvent(doc, addinFile, ref Cancel);

                // Option audit/EnableAuditWordSaveBeforePrint, off by default, saves edits first
                // and may set Cancel.
                if (EnableSaveFileEditsBeforePrint())
                {
                    _wsCmdMgr.SaveEditsBeforePrint(true, ref Cancel);
                }

                if (Cancel)
                {
                    Log.TraceExit();
                    return;
                }

                // Files of other known types end here without audit.
                if (addinFile != null && addinFile.FileType != EnumFileType.Online && addinFile.FileType != EnumFileType.Drive)
                {
                    Log.TraceExit();
                    return;
                }

                Word.Application app = _wdThisAddin.Application;
                if (app.Visible)
                {
                    locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                    Word.Documents docs = app.Documents;
                    // With no documents open, a message is shown and printing is cancelled.
                    if (docs != null && docs.Count == 0)
                    {
                        iwMessageBox.Show(
                            string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT_PRINT, LocalizableResources.IDS_DOCUMENT),
                            LocalizableResources._WELDAVO_NORMAL,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);

                        Cancel = true;
                        Log.TraceExit();
                        return;
                    }

                    // Documents hosted inside another container are not audited.
                    if (_wsCmdMgr.OfficeApplication.IsOperatingInsideOtherContainer())
                    {
                        Log.TraceExit();
                        return;
                    }

                    EnumFileType fileType = addinFile.FileType;
                    if (fileType == EnumFileType.Online || fileType == EnumFileType.Drive)
                    {
                        // The audit helper may cancel through the extensibility callback.
                        OnOnlineDocumentBeforePrint(addinFile, ref Cancel);
                        if (Cancel)
                        {
                            Log.TraceExit();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex);
                // Failures are logged and shown to the user with the document name.
                string msg = string.Format(LocalizableResources.ERROR_DOCPRINT, docFullName);
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(msg, ex, null, null, true);
            }
            finally
            {
                ComUtil.PopCheckpoint(doc);
                EndHandlingDocument(doc, locked);
            }

            Log.TraceExit(string.Format("BeforePrint : name: {0}, cancel flag : {1}", docFullName, Cancel));
        }

        /// <summary>
        /// Virtual so a subclass can change whether edits are saved before printing.
        /// </summary>
        protected virtual bool EnableSaveFileEditsBeforePrint()
        {
            return _wsCmdMgr.IsOptionEnabled("audit", "EnableAuditWordSaveBeforePrint", false);
        }

        /// <summary>
        /// Records a print for an online or drive file when auditing is on
        /// (audit/EnableAuditWordPrint, default on), after an extensibility callback that can
        /// cancel.
        /// </summary>
        private void OnOnlineDocumentBeforePrint(IWAddinFile wAddinFile, ref bool Cancel)
        {
            if (wAddinFile == null)
            {
                return;
            }

            if (!_wsCmdMgr.IsOptionEnabled("audit", "EnableAuditWordPrint", true))
            {
                return;
            }

            bool auditAllPages = false;
            // Defaults to the AllPages enum name, so an unset option audits all pages.
            object printPagesOption = WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "audit", "AuditWordPrintPages",
                IWEnumAuditPrintPageType.AllPages.ToString());
            if (printPagesOption != null)
            {
                string printPages = (string)Convert.ChangeType(printPagesOption, typeof(string));
                // "All" and "IWEnumAuditPrintPageType.All" match in any case, the enum name only
                // exactly; for example "all" sets auditAllPages, "Current" does not.
                if (string.Compare(printPages, "All", StringComparison.OrdinalIgnoreCase) == 0
                    || string.Compare(printPages, "IWEnumAuditPrintPageType.All", StringComparison.OrdinalIgnoreCase) == 0
                    || string.Compare(printPages, IWEnumAuditPrintPageType.AllPages.ToString(), StringComparison.Ordinal) == 0)
                {
                    auditAllPages = true;
                }
            }

            IWEnumCallbackStatusType callbackStatus = IWEnumCallbackStatusType.Continue;
            _wsCmdMgr.GetAddinCommandExtensibility().Fire_DocumentBeforePrint(wAddinFile.Object, _wsCmdMgr.WOptions,
                _wsCmdMgr.ContextItems, out callbackStatus);

            // A cancel from the callback cancels printing and records nothing.
            if (callbackStatus == IWEnumCallbackStatusType.Cancel)
            {
                Cancel = true;
                return;
            }

            // With printing records disabled the method stops after the callback.
            if (_bDisableFilePrint)
            {
                return;
            }

            // Partial-page auditing records with a page count of 0, and only when the callback
            // said Continue; any other status records nothing.
            if (callbackStatus == IWEnumCallbackStatusType.Continue && !auditAllPages)
            {
                _wsCmdMgr.FilePrintOut(wAddinFile, 0);
            }

            // All-page auditing counts the printed pages, for example 12, and records that count.
            if (auditAllPages)
            {
                int totalPages = BaseOfficeAppPatcher.GetTotalPrintedPages(_wdThisAddin.Application, wAddinFile.Object);
                _wsCmdMgr.FilePrintOut(wAddinFile, totalPages);
            }
        }

        public virtual void Application_DocumentBeforeClose(Word.Document Doc, ref bool Cancel)
        {
            // Handles closing: filters the document, asks plug-ins and extensions, then sets
            // Cancel true and lets ActiveModeFileCloseHelper decide whether Word may close it.
            // Every exit path pops the checkpoint and calls CleanupClosedFile, which also releases
            // the document and lock.
            Log.TraceEnter();

            bool locked = false;
            if (Doc == null)
            {
                Log.TraceExit("abort, reason: null Doc object");
                return;
            }
            ComUtil.PushCheckpoint(Doc);

            string docFullName = string.Empty;
            bool bNormalTemplateSaved = false;
            IWDocument wDoc = null;
            // Read before the try so every cleanup call gets the same value.
            bool monitorNormalTemplates = MonitorNormalTemplate();
            try
            {
                docFullName = Doc.FullName;
                Log.Debug("Doc.FullName: " + docFullName);

                locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                // Hidden documents are only cleaned up; bNormalTemplateSaved is still false here,
                // so cleanup writes false to the normal template when monitoring is on.
                if (!IsDocVisible(Doc))
                {
                    ComUtil.PopCheckpoint(Doc);
                    CleanupClosedFile(Doc, Cancel, locked, monitorNormalTemplates, bNormalTemplateSaved, wDoc);
                    Log.TraceExit("abort, reason: document invisible");
                    return;
                }

                if (monitorNormalTemplates)
                {
                    // Captured before handling so cleanup can write this value back to the normal
                    // template afterwards.
                    bNormalTemplateSaved = _wdThisAddin.Application.NormalTemplate.Saved;
                }

                // An unnamed document still gets the plug-in event, which can cancel, before
                // cleanup.
                if (string.IsNullOrEmpty(docFullName))
                {
                    Raise_PluginBeforeCloseEvent(Doc, wDoc, locked, bNormalTemplateSaved, ref Cancel);
                    ComUtil.PopCheckpoint(Doc);
                    CleanupClosedFile(Doc, Cancel, locked, monitorNormalTemplates, bNormalTemplateSaved, wDoc);
                    Log.TraceExit("abort, reason: empty Doc.FullName");
                    return;
                }

                _wsCmdMgr.RemoveCachedFile(Doc.FullName);

                // Queues mail-merge data sources held locally for close monitoring and deletion.
                RemoveLocalWeldaVoMailMergeDataSource(_wsCmdMgr, Doc);

                // ShouldHandleFileOnClose fills wDoc and can itself set Cancel, for a combined
                // mail-merge view.
                if (!ShouldHandleFileOnClose(Doc, out wDoc, ref Cancel))
                {
                    Raise_PluginBeforeCloseEvent(Doc, wDoc, locked, bNormalTemplateSaved, ref Cancel);
                    ComUtil.PopCheckpoint(Doc);
                    CleanupClosedFile(Doc, Cancel, locked, monitorNormalTemplates, bNormalTemplateSaved, wDoc);
                    Log.TraceExit("abort, reason: should not handle the file");
                    return;
                }

                // Files without a profile are handled further only in active mode.
                if (wDoc == null && !_wsCmdMgr.IsActiveMode)
                {
                    Raise_PluginBeforeCloseEvent(Doc, wDoc, locked, bNormalTemplateSaved, ref Cancel);
                    ComUtil.PopCheckpoint(Doc);
                    CleanupClosedFile(Doc, Cancel, locked, monitorNormalTemplates, bNormalTemplateSaved, wDoc);
                    Log.TraceExit("abort, reason: null IWDocument object");
                    return;
                }

                Raise_PluginBeforeCloseEvent(Doc, wDoc, locked, bNormalTemplateSaved, ref Cancel);
                if (Cancel)
                {
                    ComUtil.PopCheckpoint(Doc);
                    CleanupClosedFile(Doc, Cancel, locked, monitorNormalTemplates, bNormalTemplateSaved, wDoc);
                    Log.TraceExit("abort, reason: cancelled after Raise_PluginBeforeCloseEvent");
                    return;
                }

                // Computed only when debug logging is on; virtual profiles are skipped.
                if (Log.IsDebugEnabled && wDoc != null && !wDoc.IsVirtual)
                {
                    Log.Debug(string.Format("Document: {0} {1}. ", docFullName,
                        WDocumentManager.IsWorkSiteFileModified(wDoc, _wsCmdMgr.WOptions, false) ? "has been modified" : "has not been changed."));
                }

                Log.Debug("Fire DocumentBeforeClose events");
                IWEnumCallbackStatusType callbackStatus = IWEnumCallbackStatusType.Continue;
                _wsCmdMgr.GetAddinCommandExtensibility().Fire_DocumentBeforeClose(Doc, _wsCmdMgr.WOptions, _wsCmdMgr.ContextItems, out callbackStatus);
                Log.Debug(string.Format("WeldaVo IWEnumCallbackStatusType's status :{0}", callbackStatus));

                // An extension cancel keeps the document open.
                if (callbackStatus == IWEnumCallbackStatusType.Cancel)
                {
                    Log.Debug("No action if user choose to cancel the Close = " + docFullName);
                    Cancel = true;
                    ComUtil.PopCheckpoint(Doc);
                    CleanupClosedFile(Doc, Cancel, locked, monitorNormalTemplates, bNormalTemplateSaved, wDoc);
                    Log.TraceExit("abort, reason: cancelled after Fire_DocumentBeforeClose notification");
                    return;
                }

                // Cancelled by default so the document stays open unless the helper below says it
                // can close.
                Cancel = true;
                bool canWordClose = false;
                bool isDocSaved = false;
                bool cancelClose = false;

                if (_miscUtils == null)
                {
                    _miscUtils = _wsCmdMgr.MiscUtils;
                }

                // The helper's own cancel comes back through cancelClose; Word's Cancel is still
                // true when it does.
                ActiveModeFileCloseHelper(ref canWordClose, ref isDocSaved, ref Doc, ref cancelClose);
                if (cancelClose)
                {
                    ComUtil.PopCheckpoint(Doc);
                    CleanupClosedFile(Doc, Cancel, locked, monitorNormalTemplates, bNormalTemplateSaved, wDoc);
                    Log.TraceExit("abort, reason: cancelled after ActiveModeFileCloseHelper");
                    return;
                }

                Log.Debug(string.Format("Can document Close:{0}, Is Document saved(value of isDocSaved):{1}, Is document saved(value of document.Saved):{2}",
                    canWordClose, isDocSaved, Doc.Saved));

                // Close and saved allow the close and mark the document saved; close and not saved
                // also allow it; any other result leaves Cancel true.
                if (canWordClose && isDocSaved)
                {
                    Cancel = false;
                    Log.Debug(string.Format("Is weldaVo file:{0}, Length of document path:{1}", wDoc != null, Doc.Path.Length));
                    if (!Doc.Saved)
                    {
                        Doc.Saved = isDocSaved;
                    }
                }
                else if (canWordClose && !isDocSaved)
                {
                    Cancel = false;
                }

                // Cost recovery changes only on a real close: a file with no profile is dropped by
                // name, a profiled file only after its history is logged against a reachable
                // server.
                if (_costRecovery != null && !Cancel)
                {
                    if (wDoc == null)
                    {
                        _costRecovery.Remove(Doc.FullName);
                    }
                    else if (_wsCmdMgr.IsServerReachableByFile(wDoc.FilePath, true, true))
                    {
                        // A null _miscUtils gives null, which GetValueOrDefault turns into false,
                        // keeping the entry.
                        bool? historyLogged = _miscUtils?.LogCostRecoveryHistory(wDoc, _costRecovery, new WDocAuditCmd());
                        if (historyLogged.GetValueOrDefault())
                        {
                            _costRecovery.Remove(wDoc.FilePath);
                        }
                    }
                }

                Log.Debug(string.Format("Final Values: - to be closed:{0}, close to be canceled:{1}, is saved:{2}, size:{3}",
                    Doc.FullName, Cancel, Doc.Saved, FileUtil.FileSize(Doc.FullName)));
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex);
                string msg = string.Format(LocalizableResources.ERROR_DOCCLOSE, docFullName);
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(msg, ex, null, null, true);
            }

            // Shared tail after a normal finish or a caught exception.
            ComUtil.PopCheckpoint(Doc);
            CleanupClosedFile(Doc, Cancel, locked, monitorNormalTemplates, bNormalTemplateSaved, wDoc);
            Log.TraceExit();
        }

        /// <summary>
        /// Removes the task pane, raises the close event only when the close goes ahead, drops the
        /// document from both deferred queues, writes back the normal template flag, and refreshes
        /// the UI; the finally block releases the document and lock even if a step throws.
        /// </summary>
        private void CleanupClosedFile(Word.Document Doc, bool Cancel, bool locked, bool monitorNormalTemplates, bool bSaved, IWDocument wDoc)
        {
            try
            {
                _wdThisAddin.Ribbon.RemoveTaskPaneForDocument(Doc);

                if (!Cancel)
                {
                    OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Doc, Doc.FullName));
                }

                // Read-only documents are skipped by the post-save removal.
                RemoveDocumentFromPostSave(Doc);
                RemoveDocumentFromPostProtected(Doc);

                if (monitorNormalTemplates)
                {
                    _wdThisAddin.Application.NormalTemplate.Saved = bSaved;
                }

                // Profiled files get a full UI refresh, others a ribbon refresh without backstage.
                OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(wDoc != null ? EnumUIUpdateType.All : EnumUIUpdateType.RibbonNoBackstage));
            }
            finally
            {
                EndHandlingDocument(Doc, locked);
            }
        }

        /// <summary>
        /// A plug-in can only turn Cancel on; a false from plug-ins never clears an earlier cancel.
        /// </summary>
        private static void Raise_PluginBeforePrintEvent(Word.Document Doc, IWAddinFile wAddinFile, ref bool Cancel)
        {
            if (wAddinFile == null || Doc == null)
            {
                return;
            }

            WOfficeEventArgs eventArgs = new WOfficeEventArgs
            {
                DocumentProfile = wAddinFile.WDocument != null ? WDocumentProfile.Parse(wAddinFile.WDocument) : null,
                OfficeDocument = Doc,
                ServerName = wAddinFile.WDocument?.Server?.Display_name
            };

            WPlugInHost.ThisHost?.OnAction(WordPlugInHost.SupportedActions.OnBeforePrint, eventArgs);
            if (eventArgs.Cancel)
            {
                Cancel = true;
            }
        }

        private void Raise_PluginBeforeCloseEvent(Word.Document Doc, IWDocument wDoc, bool locked, bool bSaved, ref bool Cancel)
        {
            // Raises the plug-in close action with the profile if any; as with print, plug-ins can
            // only set Cancel.
            Log.TraceEnter();

            WOfficeEventArgs eventArgs = new WOfficeEventArgs
            {
                DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                OfficeDocument = Doc,
                ServerName = wDoc?.Server?.Display_name
            };

            WPlugInHost.ThisHost?.OnAction(WordPlugInHost.SupportedActions.OnBeforeClose, eventArgs);
            if (eventArgs.Cancel)
            {
                Cancel = true;
                // After a cancel from a plug-in, cleanup is left to the caller's own return path.
            }

            Log.TraceExit();
        }

        /// <summary>
        /// wAddinDoc must not be null, since its WDocument is read directly; SaveAsUI goes to
        /// plug-ins as 1 or 0, and a plug-in can only set Cancel.
        /// </summary>
        private static void Raise_PluginBeforeFileSave(Word.Document Doc, IWAddinFile wAddinDoc, bool SaveAsUI, ref bool Cancel)
        {
            WOfficeBeforeSaveEventArgs eventArgs = new WOfficeBeforeSaveEventArgs
            {
                DocumentProfile = wAddinDoc.WDocument != null ? WDocumentProfile.Parse(wAddinDoc.WDocument) : null,
                OfficeDocument = Doc,
                ServerName = wAddinDoc.WDocument?.Server?.Display_name,
                SaveAsUI = SaveAsUI ? 1 : 0
            };

            WPlugInHost.ThisHost?.OnAction(WordPlugInHost.SupportedActions.OnBeforeSave, eventArgs);
            if (eventArgs.Cancel)
            {
                Cancel = true;
            }
        }

        public virtual void Application_ProtectedViewWindowBeforeClose(Word.ProtectedViewWindow Pvw, int CloseReason, ref bool Cancel)
        {
            // Handles a protected view window closing: visible windows on a reachable server raise
            // the close event, online files run close handling, and online and drive files are
            // queued for post-protected handling. Every path ends in CleanupProtectedViewObject.
            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pvw);

            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            Word.Document doc = Pvw.Document;
            if (doc == null)
            {
                ComUtil.PopCheckpoint(Pvw);
                CleanupProtectedViewObject(Pvw, null, locked);
                Log.TraceExit();
                return;
            }

            if (Pvw.Visible)
            {
                string fullName = string.Empty;
                // fullName stays empty when no wrapper is built, and the server lookup then runs
                // with an empty name.
                using (IWOfficeDocument wOfficeDoc = WOfficeDocumentFactory.CreateOfficeDocument(doc, _wdThisAddin.Application))
                {
                    if (wOfficeDoc != null)
                    {
                        if (wOfficeDoc.IsOperatingInsideOtherContainer())
                        {
                            ComUtil.PopCheckpoint(Pvw);
                            CleanupProtectedViewObject(Pvw, doc, locked);
                            Log.TraceExit();
                            return;
                        }

                        fullName = wOfficeDoc.FullName;
                    }
                }

                IWWeldaVoServer server = _wsCmdMgr.GetWeldaVoServerByFile(fullName);
                // With no server or an unreachable one, nothing beyond cleanup happens.
                if (server == null || !server.IsReachable)
                {
                    ComUtil.PopCheckpoint(Pvw);
                    CleanupProtectedViewObject(Pvw, doc, locked);
                    Log.TraceExit(server == null ? "server can't be found" : "Server is not reachable.");
                    return;
                }

                _wsCmdMgr.RemoveCachedFile(fullName);

                OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(doc, fullName));

                switch (OfficeFileInspector.GetFileType(_wdThisAddin.Application, doc, fullName))
                {
                    case EnumFileType.Online:
                        OnOnlineProtectedViewWindowBeforeClose(doc, fullName, ref Cancel);
                        break;
                    case EnumFileType.Drive:
                        AddDocumentToPostProtected(doc);
                        break;
                }

                // The queue entry survives only when the window closes to edit; for any other
                // close reason the entry just added is removed again, so the post-protected timer
                // handles only documents now open for editing.
                if (CloseReason != (int)Word.WdProtectedViewCloseReason.wdProtectedViewCloseEdit)
                {
                    RemoveDocumentFromPostProtected(doc);
                }
            }

            ComUtil.PopCheckpoint(Pvw);
            CleanupProtectedViewObject(Pvw, doc, locked);
            Log.TraceExit();
        }

        /// <summary>
        /// Uses the document's own name when none was passed; exceptions are logged and swallowed,
        /// leaving Cancel as HandleFileClose set it.
        /// </summary>
        private void OnOnlineProtectedViewWindowBeforeClose(Word.Document doc, string fullName, ref bool Cancel)
        {
            try
            {
                if (string.IsNullOrEmpty(fullName))
                {
                    fullName = doc.FullName;
                }

                IWCommandExecuteStatus status = 0;
                _wsCmdMgr.HandleFileClose(doc, fullName, ref Cancel, ref status);

                // Queued so the post-protected timer runs open handling once the document is
                // editable.
                AddDocumentToPostProtected(doc);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "OnOnlineProtectedViewWindowBeforeClose");
            }
        }

        /// <summary>
        /// Releases the protected view window, then the document and lock through
        /// EndHandlingDocument.
        /// </summary>
        private void CleanupProtectedViewObject(Word.ProtectedViewWindow Pvw, Word.Document doc, bool locked)
        {
            ComUtil.ComRelease(Pvw);
            EndHandlingDocument(doc, locked);
        }

        public virtual void Application_ProtectedViewWindowBeforeEdit(Word.ProtectedViewWindow Pvw, ref bool Cancel)
        {
            // Handles the switch from protected view to editing: online files run open handling,
            // drive files run conflict detection; a request already cancelled does nothing, and
            // the finally block always cleans up.
            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pvw);

            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            Word.Document doc = Pvw.Document;
            ComUtil.PushCheckpoint(doc);

            IWAddinFile addinFile = null;
            try
            {
                if (Cancel)
                {
                    Log.Debug("ProtectedViewWindowBeforeEdit will be cancelled");
                }
                else if (doc != null && Pvw.Visible)
                {
                    try
                    {
                        using (IWOfficeDocument wOfficeDoc = WOfficeDocumentFactory.CreateOfficeDocument(doc, _wdThisAddin.Application))
                        {
                            // The return inside the try still runs the finally cleanup.
                            if (wOfficeDoc != null && wOfficeDoc.IsOperatingInsideOtherContainer())
                            {
                                Log.TraceExit();
                                return;
                            }
                        }

                        addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName, false);
                        switch (addinFile?.FileType)
                        {
                            case EnumFileType.Online:
                                OnOnlineProtectedViewWindowBeforeEdit(addinFile, ref Cancel);
                                break;
                            case EnumFileType.Drive:
                                OnWorkDriveProtectedViewWindowBeforeEdit(Pvw, doc, addinFile.DriveDocument);
                                break;
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException comException)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Critical, comException);
                        using (new EnableThemingInScope(true))
                            iwErrorBox.Show(comException, null, null, true);
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Critical, ex);
                        using (new EnableThemingInScope(true))
                            iwErrorBox.Show(ex, null, null, true);
                    }
                }
            }
            finally
            {
                ComUtil.PopCheckpoint(doc);
                ComUtil.PopCheckpoint(Pvw);
                (addinFile as IWAddinFileCache)?.Dispose();
                CleanupProtectedViewObject(Pvw, doc, locked);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Open handling with an edit attempt; when it reports FileClosed and the replacement has a
        /// different path, ignoring case, the original is closed by name.
        /// </summary>
        private void OnOnlineProtectedViewWindowBeforeEdit(IWAddinFile addinFile, ref bool Cancel)
        {
            Word.Document doc = addinFile.Object as Word.Document;
            IWCommandExecuteStatus status = 0;
            string docFullName = doc.FullName;

            IWAddinFile newAddinFile = null;
            IWAddinDetectConflictWithDrive detectConflictOnDrive = null;
            bool activeFileClosed = false;
            _wsCmdMgr.HandleOpenedFile(addinFile, ref status, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT,
                                       out newAddinFile, out detectConflictOnDrive, out activeFileClosed);

            if (status == IWCommandExecuteStatus.FileClosed)
            {
                Word.Document newDoc = newAddinFile?.Object as Word.Document;
                if (newDoc != null && string.Compare(docFullName, newDoc.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    IWCommandExecuteStatus closeStatus = 0;
                    bool dummyCancel = false;
                    _wsCmdMgr.HandleFileClose(doc, docFullName, newDoc.FullName, ref dummyCancel, ref closeStatus);

                    OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(doc, docFullName));

                    _wsCmdMgr.OfficeApplication.CloseFile(docFullName);
                }
            }

            // Clears any cancellation so Word leaves protected view.
            if (Cancel)
            {
                Cancel = false;
            }
        }

        /// <summary>
        /// Rebuilds the file for the document, copies the drive document from the earlier lookup
        /// onto it, and runs conflict detection with an edit attempt.
        /// </summary>
        private void OnWorkDriveProtectedViewWindowBeforeEdit(Word.ProtectedViewWindow pvw, Word.Document doc, IWDriveDocument wDriveDocument)
        {
            if (pvw == null)
            {
                return;
            }

            if (doc == null)
            {
                doc = pvw.Document;
            }

            IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName, false);
            addinFile.DriveDocument = wDriveDocument;

            IWAddinDetectConflictWithDrive detectConflictOnDrive = null;
            bool activeFileClosed = false;
            _wsCmdMgr.DetectConflictWithDrive(addinFile, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, out detectConflictOnDrive, out activeFileClosed);

            (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
        }

        public virtual void Application_ProtectedViewWindowOpen(Word.ProtectedViewWindow Pvw)
        {
            // Handles a protected view window opening: writes the profile for server files, needs
            // a reachable server unless the file is a drive or cloud file, then sets the caption
            // for online files or runs smart-document handling.
            Log.TraceEnter();
            ComUtil.PushCheckpoint(Pvw);

            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            Word.Document doc = null;
            try
            {
                doc = Pvw.Document;
                ComUtil.PushCheckpoint(doc);

                if (Pvw.Visible && doc != null)
                {
                    using (IWOfficeDocument wOfficeDoc = WOfficeDocumentFactory.CreateOfficeDocument(doc, _wdThisAddin.Application))
                    {
                        // Embedded documents clean up and return here, and the cleanup at the end
                        // is skipped.
                        if (wOfficeDoc.IsOperatingInsideOtherContainer())
                        {
                            ComUtil.PopCheckpoint(doc);
                            ComUtil.PopCheckpoint(Pvw);
                            CleanupProtectedViewObject(Pvw, doc, locked);
                            Log.TraceExit();
                            return;
                        }
                    }

                    EnumFileType fileType = OfficeFileInspector.GetFileType(_wdThisAddin.Application, doc, doc.FullName,
                        out string database, out IWDocument wDoc, out IWDriveDocument driveDocument, out IWNgcFile ngcFile);

                    // The profile is written for online, offline and smart documents only.
                    if (fileType == EnumFileType.Online || fileType == EnumFileType.Offline || fileType == EnumFileType.SmartDocument)
                    {
                        WDocProfileManager.WriteDocumentProfile(wDoc, doc.FullName);
                    }

                    // The server comes from the profile when there is one, otherwise from the
                    // first server matched by database.
                    IWWeldaVoServer server = wDoc != null
                        ? _wsCmdMgr.ServerMgr?.GetServer(wDoc)
                        : _wsCmdMgr.ServerMgr.GetServerByDatabase(database, out _, null)?.Item(0);

                    if (server == null || !server.IsReachable)
                    {
                        // Drive and cloud files continue without a reachable server, but only
                        // online and smart documents have a case below.
                        if (driveDocument == null && ngcFile == null)
                        {
                            if (server != null)
                            {
                                Log.Debug("Application_ProtectedViewWindowOpen: server " + server.Url + ", reachable : false");
                            }

                            ComUtil.PopCheckpoint(doc);
                            ComUtil.PopCheckpoint(Pvw);
                            CleanupProtectedViewObject(Pvw, doc, locked);
                            Log.TraceExit();
                            return;
                        }
                    }

                    switch (fileType)
                    {
                        case EnumFileType.Online:
                            OnOnlineProtectedViewWindowOpen(Pvw);
                            break;
                        case EnumFileType.SmartDocument:
                            OnSmartProtectedViewWindowOpen(Pvw);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex, "ProtectedViewWindowOpen");
            }

            // Reached after a normal pass or a caught exception.
            ComUtil.PopCheckpoint(doc);
            ComUtil.PopCheckpoint(Pvw);
            CleanupProtectedViewObject(Pvw, doc, locked);
            Log.TraceExit();
        }

        protected void OnSmartProtectedViewWindowOpen(Word.ProtectedViewWindow Pvw)
        {
            // Runs only after startup; a FileClosed status closes the protected view window.
            if (_startupCalled)
            {
                IWCommandExecuteStatus status = 0;
                Word.Document doc = Pvw.Document;
                IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(doc, doc.FullName, false);
                IWAddinFile newAddinFile = null;
                _wsCmdMgr.HandleOpenedSmartDocument(addinFile, ref status, out newAddinFile);
                (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();

                if (status == IWCommandExecuteStatus.FileClosed)
                {
                    Pvw.Close();
                }
            }
        }

        /// <summary>
        /// Replaces the window caption with the command manager's caption when it is not empty.
        /// </summary>
        private void OnOnlineProtectedViewWindowOpen(Word.ProtectedViewWindow Pvw)
        {
            Word.Document doc = Pvw?.Document;
            if (Pvw == null || doc == null)
            {
                return;
            }

            string caption = _wsCmdMgr.GetFileCaption(doc.FullName, doc, true);
            if (!string.IsNullOrEmpty(caption))
            {
                Pvw.Caption = caption;
            }
        }

        // Occurs after a new document is created.
        public virtual void Application_NewDocument(Word.Document doc)
        {
            // Handles a new document: always recorded in the visibility cache, then in a visible
            // Word and outside containers, creates a new server file when not passive and both
            // pre-profile options are on. The finally block always raises the plug-in OnNew action
            // and starts the UI timer.
            Log.TraceEnter();
            ComUtil.PushCheckpoint(doc);

            bool locked = false;
            IWOfficeDocument wOfficeDoc = null;
            try
            {
                _officeFileVisibleCache.OnFileNewOrOpen(doc, _wdThisAddin.Application);

                // 0997902: This is a work around to handle WD's new Document invisible behavior when the outlook viewer
                // is set to (default) Normal Window, if the word instance is invisible, no new window will
                // be really to create, so it draws inconsistence behavior between the reading mode and normal
                // window mode. In order to fork the different behavior of reading and normal window mode,
                // we must ignore the newDocument event if it is invisible.
                if (_wdThisAddin.Application.Visible == false)
                {
                    Log.TraceExit();
                    return;
                }

                // 0994403: IsDocVisible doesn't work if ProtectedView is undergoing, however in some cases we
                // should manage the document with p view.
                if (this.IsDocVisible(doc, out wOfficeDoc) == false && _officeFileVisibleCache.ShouldHandleFile(wOfficeDoc) == false)
                {
                    Log.TraceExit();
                    return;
                }

                // wOfficeDoc comes from the IsDocVisible call above and is disposed in the finally
                // block.
                if (wOfficeDoc.IsOperatingInsideOtherContainer() == false)
                {
                    Log.Debug("isEmbedded = false, name: " + doc.FullName);

                    if (_wsCmdMgr.IsPassiveMode())
                    {
                        // do not deal with opening.
                        Log.TraceExit();
                        return;
                    }

                    // Both options must be on; for example preProfile/Word on with
                    // enableProfilingNewFile off returns here.
                    if (_wsCmdMgr.IsOptionEnabled("preProfile", "Word", false) == false
                        || _wsCmdMgr.IsOptionEnabled("preProfile", "enableProfilingNewFile", false) == false)
                    {
                        Log.TraceExit();
                        return;
                    }

                    // The lock is taken only for the new-file step.
                    locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;

                    _wsCmdMgr.WNewWorkSiteFile();
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, e, "Application_NewDocument");
            }
            finally
            {
                ComUtil.PopCheckpoint(doc);
                // Runs on every path, early returns included, so plug-ins always hear of the new
                // document.
                End_NewDocument(doc, locked);

                (wOfficeDoc as IDisposable)?.Dispose();
            }

            Log.TraceExit();
        }

        private void End_NewDocument(Word.Document doc, bool locked)
        {
            // A profile is looked up only for documents that already have a path; a new unsaved
            // document gets none.
            IWDocument wDoc = string.IsNullOrEmpty(doc.Path) ? null : _wsCmdMgr.GetWDocumentByPath(doc.FullName);
            WPlugInHost.ThisHost?.OnAction(WordPlugInHost.SupportedActions.OnNew, 
                new WOfficeEventArgs
                {
                    DocumentProfile = wDoc != null ? WDocumentProfile.Parse(wDoc) : null,
                    OfficeDocument = doc,
                    ServerName = wDoc?.Server?.Display_name
                });

            EndHandlingDocument(doc, locked);
            _updateUITimer.Start();
        }

        // Occurs when a document window is made active.
        public virtual void Application_WindowActivate(Word.Document doc, Word.Window wn)
        {
            // Sets the ribbon refresh flag and records the document as last active when its window
            // is visible.
            Log.TraceEnter();
            ComUtil.PushCheckpoint(doc);
            ComUtil.PushCheckpoint(wn);
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;

            // Only update the UI on WindowActivate if the doc has previously been deactivated Not doing
            // so will unnecessarily try and reregister the UI
            if (_bUpdateMenu == false)
            {
                _bUpdateMenu = true;
            }

            if (IsDocVisible(doc))
            {
                SetLastActiveFile(doc);
            }

            ComUtil.PopCheckpoint(doc);
            ComUtil.PopCheckpoint(wn);
            // Only the window is released here; EndHandlingDocument releases the document.
            ComUtil.ComRelease(wn);
            EndHandlingDocument(doc, locked);

            Log.TraceExit();
        }

        // Occurs when a document window goes into the background.
        public virtual void Application_WindowDeactivate(Word.Document doc, Word.Window wn)
        {
            // Marks the ribbon for refresh and clears the last active file when the window is
            // visible.
            Log.TraceEnter();
            ComUtil.PushCheckpoint(doc);
            ComUtil.PushCheckpoint(wn);
            bool locked = _wsCmdMgr.EnterOfficeEventHandling() > 0;
            _bUpdateMenu = true;

            if (IsDocVisible(doc))
            {
                SetLastActiveFile(null);
            }

            ComUtil.PopCheckpoint(doc);
            ComUtil.PopCheckpoint(wn);
            ComUtil.ComRelease(wn);
            EndHandlingDocument(doc, locked);

            Log.TraceExit();
        }

        // Occurs when merge wizard changes its steps.
        private void Application_MailMergeWizardStateChange(Word.Document doc, ref int fromState, ref int toState, ref bool handled)
        {
            // Handles two wizard moves: step 1 to 2 runs main-document selection and reopens the
            // wizard at step 2, and step 2 to 3 runs data source selection; every other move is
            // ignored.
            Log.TraceEnter();
            ComUtil.PushCheckpoint(doc);

            int from_state = fromState;
            switch (from_state)
            {
                case 1:
                    {
                        // We are doing this at step 1 so that MainDocument is set to mail merge before
                        // user clicks on start mail merge using wizard.
                        if (toState == 2)
                        {
                            IWEnumAttemptFileOperation newAttemptOperation = IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT;
                            Word.Application app = _wdThisAddin.Application;

                            IWAddinFiles dummyFiles = null; object dummyObject = null;
                            // The command result objects are not read; dummyObject is reused
                            // below.
                            _wsCmdMgr.OnCommandAction("weldaVo.WorkSiteSelectMainDocument", app.Visible,
                                ref newAttemptOperation, out dummyFiles, out dummyObject);

                            // Get the active document's MailMerge subcollection (to get access to it's
                            // methods and properties)
                            Word.Document doc2 = app.ActiveDocument;
                            Word.MailMerge mailMerge = doc2.MailMerge;
                            if (mailMerge != null)
                            {
                                // Reused as the wizard's initial step, 2; every other wizard
                                // argument is left missing.
                                dummyObject = 2;
                                object showDocumentStep = Type.Missing;
                                object showTemplateStep = Type.Missing;
                                object showDataStep = Type.Missing;
                                object showWritingStep = Type.Missing;
                                object showPreviewStep = Type.Missing;
                                object showMergeStep = Type.Missing;

                                mailMerge.ShowWizard(
                                    ref dummyObject, ref showDocumentStep, ref showTemplateStep, ref showDataStep,
                                    ref showWritingStep, ref showPreviewStep, ref showMergeStep);
                            }
                            ComUtil.ComRelease(doc2);
                        }
                        break;
                    }
                case 2:
                    {
                        if (toState == 3)
                        {
                            /* 09201908: Corresponding to mmQueryUserAndListAllOps at PerformMailMergeMonitor, 
                             * the ListAction use no copy instead */
                            IWEnumAttemptFileOperation newAttemptOperation = IWEnumAttemptFileOperation.ListAction;

                            IWAddinFiles dummyFiles = null;
                            object dummyObject = null;
                            _wsCmdMgr.OnCommandAction("weldaVo.WorkSiteSelectDataSource", _wdThisAddin.Application.Visible,
                                ref newAttemptOperation, out dummyFiles, out dummyObject);
                        }
                        break;
                    }
            }

            ComUtil.PopCheckpoint(doc);
            // No lock was taken, so only the document is released.
            EndHandlingDocument(doc, false);

            Log.TraceExit();
        }

        /// <summary>
        /// Checks if the Pre-Profiling is enabled or not for Word.
        /// </summary>
        /// <returns>true if enabled, else false</returns>
        protected virtual bool IsPreProfilingEnabled()
        {
            // A non-empty value under HKEY_CURRENT_USER decides alone; HKEY_LOCAL_MACHINE is read
            // only when the user key is missing or its value is empty. Only "Y" or "y" enables.
            bool isEnabled = false;
            bool shouldReadHKLM = true;

            // check from hkcu first
            using (RegistryKey keyPreProfiling = Registry.CurrentUser.OpenSubKey("Software\\Jaldenex\\WorkSite\\8.0\\Integration\\Preprofiling\\Word"))
            {
                if (keyPreProfiling != null)
                {
                    // A missing value reads as "N", which is non-empty, so the machine key is not
                    // consulted.
                    string preProfile = keyPreProfiling.GetValue("PreProfile", "N") as string;
                    if (preProfile.Length != 0)
                    {
                        shouldReadHKLM = false;
                    }

                    if (preProfile == "Y" || preProfile == "y")
                    {
                        isEnabled = true;
                    }
                }
            }

            // if preprofiling couldnt be found, check from hklm
            if (shouldReadHKLM)
            {
                using (RegistryKey keyHKLMPrefiling = Registry.LocalMachine.OpenSubKey("Software\\Jaldenex\\WorkSite\\8.0\\Integration\\Preprofiling\\Word", false))
                {
                    if (keyHKLMPrefiling != null)
                    {
                        string preProfile = keyHKLMPrefiling.GetValue("PreProfile", "N") as string;
                        if (preProfile == "Y" || preProfile == "y")
                        {
                            isEnabled = true;
                        }
                    }
                }
            }

            return isEnabled;
        }

        protected virtual bool ActiveModeFileCloseHelper(ref bool CanWordClose, ref bool IsDocSaved, ref Word.Document Doc, ref bool Cancel)
        {
            Log.TraceEnter();

            // Decides whether the document may close and whether it counts as saved; always
            // returns true, and the outcome is in the ref flags.
            string docFullName = Doc.FullName;
            
            // Cloud files are saved in place and allowed to close.
            if (NgcUtility.IsNgcFile(docFullName, out _) == true)
            {
                IsDocSaved = true;
                CanWordClose = true;
                
                Doc?.Save();
                Log.TraceExit("name : " + docFullName);
                return true;
            }
            
            IsDocSaved = false;
            CanWordClose = false;

            // We must use the _document.Saved property to check whether user has made any changes or not
            // to the document. We cannot rely on the mailMerge.MainDocumentType value. This value will also be
            // set if a regular word document was opened as a mail merge using Microsoft Word.

            // See if this is a new document or not
            bool bNewDocument = BaseOfficeAppPatcher.IsDocumentNew(docFullName);

            // A new document with no unsaved changes closes without saving.
            if (bNewDocument && Doc.Saved)
            {
                CanWordClose = true;
                IsDocSaved = true;

                Log.TraceExit(string.Format("Word::ActiveModeFileCloseHelper: document '{0}' is new and Doc.Saved to true", docFullName));
                return true;
            }

            // for the new documents, the change was not auto saved till this point, hence do the auto save.
            if (bNewDocument)
            {
                Log.Debug(string.Format("Word::ActiveModeFileCloseHelper: - Save the new document '{0}' to weldaVo", docFullName));
            }
            else
            {
                Log.Debug(string.Format("Word::ActiveModeFileCloseHelper - Document {0} is not new - Save it if the document is dirty", docFullName));
            }

            // Document is "dirty", need to save first
            SaveDirtyDocuments(ref CanWordClose, ref IsDocSaved, ref Doc, ref Cancel);

            Log.TraceExit();

            return true;
        }

        protected void SaveDirtyDocuments(ref bool CanWordClose, ref bool bSavedDoc, ref Word.Document Doc, ref bool Cancel)
        {
            // Makes the closing document active, then: unsaved documents get a save prompt and
            // close handling by answer; saved documents go straight to close handling. The ref
            // flags carry whether Word may close, whether the file is saved and whether to cancel.
            Log.TraceEnter();

            bool IWbSavedDoc = false;
            IWCommandExecuteStatus dummyCommandExecutionStatus = 0;

            string docFullName = Doc.FullName;

            Log.Debug(string.Format("Document Name before save: {0}, is Document Saved: {1}", docFullName, Doc.Saved));

            // BUG Fix 0741101. if the active window is not the document got close, the close will
            // force to show "Save As" confirm dialogs of all document in memory serially. remove to let
            // "Save As" show out with right order according Win Z
            try
            {
                Word.Application app = _wdThisAddin.Application;
                // Word and the document are activated so any save dialog belongs to this document.
                app.Activate();
                Doc.Activate();

                // Checking after activate, and stop the event if Doc isn't active, so we won't get a
                // wrong file.
                if (IsDocActive(Doc, app) == false)
                {
                    Log.Debug(string.Format("*** The document window cannot be activated, cancel close {0}", docFullName));
                    CanWordClose = false;
                    bSavedDoc = false;
                    Cancel = true;

                    Log.TraceExit(string.Concat("Cancel is true, ", Doc.FullName, " is not the active file."));
                    return;
                }
            }
            catch (Exception ex)
            {
                // Activation failures are logged and processing continues.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "SaveDirtyDocuments::Activate current document");
            }

            //check opened workdocuments
            IWDocument wDoc = Doc.Path != "" ? _wsCmdMgr.GetWDocumentByPath(docFullName) : null;

            if (Doc.Saved == false)
            {
                //there is some un-saved data in the file
                Log.Debug("Before Prompt Document Name " + Doc.Name);

                if (_miscUtils == null)
                {
                    _miscUtils = _wsCmdMgr.MiscUtils;
                }

                // True unless the document is a saved file without a profile or Word's
                // keep-unsaved-changes option is off.
                bool fileExisted = IsAutoRecoveredFileExisted(Doc, wDoc);
                // 20190528 : display a fullname dialog if the word is visible.
                DialogResult result = DialogResult.Yes;
                // A hidden Word gets no prompt; the answer defaults to Yes.
                if (_wdThisAddin.Application.Visible)
                {
                    // WD does not provide "PreCloseSaveDialog" & it won't trigger InspectorClose event under process
                    // termination (can be reproduced by _wdThisAddin.Application.Quit())
                    using (new CloseWordNotificationHook())
                    {
                        // The dialog is owned by the current foreground window; the autorecovery
                        // note is shown only when the flag above is true.
                        result = _miscUtils.WantToSaveThis(
                            new Win32Window(NativeMethods.GetForegroundWindow()),
                            Doc.Name, fileExisted ? LocalizableResources.IDS_MSG_PROMPT_AUTORECOVERY : null);
                    }
                }

                if (result == DialogResult.OK || result == DialogResult.Yes)
                {
                    Log.Debug("User has selected YES in the save prompt");

                    int savedFile = SaveFileOnClose(Doc, ref Cancel);
                    Log.Debug($"After SaveFileOnClose() got: document Name '{Doc.Name}', is document saved = {Doc.Saved}, document save result = {savedFile}");

                    // Both 0 and -1 keep the document open.
                    if (savedFile <= 0)
                    {
                        CanWordClose = false;
                        bSavedDoc = false;
                    }
                    else
                    {
                        CanWordClose = true;
                        bSavedDoc = true;

                        bool bCoautheredNoCheckoutDocument = false;
                        // A full name that changed during the save marks a co-authored document
                        // without checkout.
                        if (string.Compare(docFullName, Doc.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            bCoautheredNoCheckoutDocument = true;
                        }

                        // Close handling uses the original name when that file or its profile
                        // still exists, otherwise the current name.
                        if (FileUtil.FileExists(docFullName) == FileUtil.FileExistsResult.Exists
                          || _wsCmdMgr.GetWDocumentByPath(docFullName) != null)
                        {
                            Log.Debug("Handle file close");

                            IWbSavedDoc = _wsCmdMgr.HandleFileClose(Doc,
                                         docFullName, ref Cancel, ref dummyCommandExecutionStatus);

                            Log.Debug(string.Format("Is AutoVersioning Succeeded: {0}", IWbSavedDoc));

                            if (IWbSavedDoc == true
                                 && dummyCommandExecutionStatus != IWCommandExecuteStatus.Cancelled)
                            {
                                OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Doc, Doc.FullName));
                            }
                        }
                        else
                        {
                            IWbSavedDoc = _wsCmdMgr.HandleFileClose(Doc,
                                Doc.FullName, ref Cancel, ref dummyCommandExecutionStatus);
                            Log.Debug(string.Format("Is AutoVersioning Succeeded: {0}", IWbSavedDoc));

                            if (IWbSavedDoc == true
                                 && dummyCommandExecutionStatus != IWCommandExecuteStatus.Cancelled)
                            {
                                OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Doc, Doc.FullName));
                            }
                        }

                        // Co-authored documents get a second close pass under the new name.
                        if (bCoautheredNoCheckoutDocument)
                        {
                            IWbSavedDoc = _wsCmdMgr.HandleFileClose(Doc,
                                Doc.FullName, ref Cancel, ref dummyCommandExecutionStatus);

                            // 09192902: FileNotManaged also means done at co-authored no
                            // checkout doc process successfully
                            if ((IWbSavedDoc == false
                                 || dummyCommandExecutionStatus == IWCommandExecuteStatus.Cancelled)
                                && dummyCommandExecutionStatus != IWCommandExecuteStatus.Failed
                                && _wsCmdMgr.GetWDocumentByPath(Doc.FullName) != null)
                            {
                                CanWordClose = false;
                                bSavedDoc = false;
                            }
                        }
                    }
                }
                else if (result == DialogResult.No)
                {
                    Log.Debug("User has selected NO in the first save prompt 'Do you want to save the changes?");

                    // Choosing No lets Word close; the file counts as saved only when the
                    // autorecovery flag is false.
                    CanWordClose = true;

                    //the auto-recovered file has to be deleted or the saving might fire a return not failure error.
                    if (fileExisted)
                    {
                        bSavedDoc = false;
                    }
                    else
                    {
                        bSavedDoc = true;
                    }

                    //required fields validation check only for
                    //IWDocument, agrEmail shouldn't be validated
                    if (_wsCmdMgr.MissingCoreRequiredFields(wDoc, true, false))
                    {
                        // 09152905 for the required field missing exception, backup to save the work.
                        Cancel = true;
                        // Missing required fields cancel the close so the work is kept.
                        Log.TraceExit("Missing required fields");
                        return;
                    }
                    // The close goes to monitoring with forced autoversioning requested.
                    RequestCloseBasedOnDocStatus(Doc, true);
                }
                else if (result == DialogResult.Cancel)
                {
                    Log.Debug("User has Cancelled the save");
                    CanWordClose = false;
                    bSavedDoc = false;
                    // Cancel keeps both the document and its unsaved changes.
                    Cancel = true;
                }
            }
            else
            {
                Log.Debug("The document is already saved. Handle Auto versioning");
                // Already saved documents go straight to close handling.
                CanWordClose = true;

                bSavedDoc = true;

                IWbSavedDoc = _wsCmdMgr.HandleFileClose(Doc,
                    docFullName, ref Cancel, ref dummyCommandExecutionStatus);
                Log.Debug(string.Format("Is AutoVersioning Succeeded: {0}", IWbSavedDoc));
                if (IWbSavedDoc == true && dummyCommandExecutionStatus != IWCommandExecuteStatus.Cancelled)
                {
                    OnOfficeFileClose?.Invoke(this, new OfficeDocumentCallbackEventArgs(Doc, Doc.FullName));
                }
                else
                {
                    // For example: a new word document under cloud site, with a Required Profile field
                    // not filled.
                    if (dummyCommandExecutionStatus != IWCommandExecuteStatus.Failed)
                    {
                        // Uses the original profile unless the name changed, in which case the new
                        // name's profile is looked up.
                        IWDocument iwDoc = wDoc;

                        // If doc.path is changed during save-as to encoded location.
                        if (string.Compare(docFullName, Doc.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            iwDoc = _wsCmdMgr.GetWDocumentByPath(Doc.FullName);
                        }

                        if (iwDoc != null)
                        {
                            // Portable documents may still close; all others stay open, and
                            // neither counts as saved.
                            if (WPortableManager.IsPortableDocument(iwDoc) == false)
                            {
                                CanWordClose = false;
                            }
                            bSavedDoc = false;
                        }
                    }
                }
            }

            Log.TraceExit(string.Format("fileName : {0}, fileisSaved = {1}, CanWordClose={2}, Cancel = {3}",
                                        Doc.FullName, bSavedDoc, CanWordClose, Cancel));
        }

        // Returns Whether the document is the current active application document
        private static bool IsDocActive(Word.Document doc, Word.Application app)
        {
            // The wrappers are compared by reference.
            Word.Document activeDoc = app.ActiveDocument;
            bool isDocActive = activeDoc == doc;
            ComUtil.ComRelease(activeDoc);
            return isDocActive;
        }

        /// <summary>
        /// Base version reports autorecovery off; subclasses may override.
        /// </summary>
        protected virtual bool IsAutoRecoveryTurnedOn()
        {
            return false;
        }

        /// <summary>
        /// Saves the file on closing the document.
        /// </summary>
        /// <param name="Document">The opened document on word</param>
        /// <param name="Cancel">Should close be cancelled</param>
        /// <returns>Returns
        ///     0 - if document is not saved successfully(user action or by default) or document is not
        ///         valid for save to version control
        ///     1 - if document is saved to version control
        ///     -1 - If document failed to save due to some IO errors</returns>
        private int SaveFileOnClose(Word.Document Document, ref bool Cancel)
        {
            Log.TraceEnter();

            IWAddinFile addinFile = null;

            // Starts at 1 so the declared-record path below returns 1.
            int fileSaved = 1;
            try
            {
                addinFile = _wsCmdMgr.GetOrAddWAddinFile(Document, Document.FullName);

                bool saveAsSucceeded = false;

                // Declared records that are not read-only are saved as a new version and return 1
                // whatever the save reported.
                if (addinFile?.WDocument?.Is_Declared == true
                    && !Document.ReadOnly)
                {
                    _wsCmdMgr.SaveToweldaVo(
                        addinFile,
                        null,
                        IWEnumSaveDisposition.iwSaveAsNewVersion,
                        _wdThisAddin.Application.Visible, string.Empty,
                        ref saveAsSucceeded, ref Cancel);
                    Log.TraceExit(string.Format("File {0} has been declared as a record. Save as new version cancelled flag = {1}", Document.FullName, Cancel));

                    return fileSaved;
                }

                // Cleared before the normal save so only the outcomes below can set it.
                Cancel = false;

                fileSaved = SaveActiveDocument(Document);
                // 0 means a new, null or read-only document; it is sent to the server as a new
                // document, and this method still returns 0.
                if (fileSaved == 0)
                {
                    // Save as a new record.
                    Log.Debug(string.Format("Save {0} as a new document to WorkSite", Document.FullName));

                    _wsCmdMgr.SaveToweldaVo(
                        addinFile,
                        null,
                        IWEnumSaveDisposition.WS_SaveDisposition_NewDoc,
                        _wdThisAddin.Application.Visible, string.Empty,
                        ref saveAsSucceeded, ref Cancel);
                }
                else if (fileSaved == -1)
                {
                    // -1 means the save failed; the user is warned and the close cancelled.
                    iwMessageBox.Show(
                                    LocalizableResources.IDS_FILE_CLOSE_WARNING,
                                    LocalizableResources._WELDAVO_NORMAL,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);

                    Cancel = true;
                    WProdCloudLog.Info("Failed to save " + Document.FullName + ", set Cancel flag to true");
                }
                else
                {
                    // After a good save, link stream data is refreshed except for drive files.
                    if (addinFile?.FileType != EnumFileType.Drive)
                    {
                        _wsCmdMgr.UpdateLinkStreamInfo(addinFile);
                    }
                }
            }
            finally
            {
                (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
            }

            Log.TraceExit(string.Format("fileName = {0}, fileSaved = {1}", Document.FullName, fileSaved));
            return fileSaved;
        }

        /// <summary>
        /// Defaults the force flag to false.
        /// </summary>
        protected virtual void RequestCloseBasedOnDocStatus(Word._Document Doc)
        {
            RequestCloseBasedOnDocStatus(Doc, false);
        }

        protected virtual void RequestCloseBasedOnDocStatus(Word._Document Doc, bool boolForceAutoversionAfterClose_)
        {
            // Only files whose server is found and reachable are passed on: mail-merge links are
            // handled, then the file is queued for close monitoring.
            if (_wsCmdMgr == null)
                return;

            // 09271908 if this is a disabled and new document or doc path/FullName is empty, ignore it
            string fullName = BaseOfficeAppPatcher.GetDocumentFullName(_wdThisAddin.Application, null, Doc);

            // not a weldaVo doc
            IWWeldaVoServer server = _wsCmdMgr.GetWeldaVoServerByFile(fullName);
            if (server == null || server.IsReachable == false)
            {
                return;
            }

            ManageMailMergeLink(Doc);

            IWAddinFile addinFile = _wsCmdMgr.GetOrAddWAddinFile(Doc, Doc.FullName);

            _wsCmdMgr.MonitorFiles2Close(addinFile);

            (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
        }

        /// <summary>
        /// Detaches the mail merge when the remove-on-close option is on or the document has never
        /// been saved, then closes the data source of any remaining merge document. Errors are
        /// swallowed.
        /// </summary>
        protected virtual void ManageMailMergeLink(Word._Document objDocumentToManageLink)
        {
            if (_miscUtils == null)
            {
                _miscUtils = _wsCmdMgr.MiscUtils;
            }

            try
            {
                Word.MailMerge objMailMerge = objDocumentToManageLink.MailMerge;
                if (_miscUtils.RemoveMergeLinkOnClose() || objDocumentToManageLink.Path == "")
                {
                    if (objMailMerge != null && objMailMerge.MainDocumentType
                            != Word.WdMailMergeMainDocType.wdNotAMergeDocument)
                    {
                        if (objMailMerge.DataSource != null)
                        {
                            objMailMerge.DataSource.Close();
                        }
                        objMailMerge.MainDocumentType = Word.WdMailMergeMainDocType.wdNotAMergeDocument;
                    }
                }

                // Captured after the detach step; written back below if closing the data source
                // changed it.
                bool bSaved = objDocumentToManageLink.Saved;

                if (objMailMerge != null && objMailMerge.MainDocumentType
                        != Word.WdMailMergeMainDocType.wdNotAMergeDocument)
                {
                    if (objMailMerge.DataSource != null)
                    {
                        objMailMerge.DataSource.Close();
                    }
                }

                if (objDocumentToManageLink.Saved != bSaved)
                {
                    objDocumentToManageLink.Saved = bSaved;
                }
            }
            catch
            {
            }

        }

        internal virtual int SaveActiveDocument(Word.Document doc)
        {
            // Returns 1 when saved, 0 for a null, new or read-only document, -1 on a failed save
            // or an exception.
            Log.TraceEnter();

            int fileSaved;
            try
            {
                if (doc == null)
                {
                    Log.TraceExit("doc is null");
                    return 0;
                }

                if (string.IsNullOrEmpty(doc.Path))
                {
                    // We dont call doc.Save here, we will call this method later on from where SaveFileOnClose
                    // is getting called, fix for defect 633648
                    Log.TraceExit(string.Format("{0} is a new document.", doc.FullName));
                    return 0;
                }

                if (string.IsNullOrEmpty(doc.Path) || doc.ReadOnly || FileUtil.IsReadOnly(doc.FullName))
                {
                    Log.TraceExit(string.Format("{0} is Readonly.", doc.FullName));
                    return 0;
                }

                // Saves in place; if Word still reports unsaved, the native FileSave command is
                // tried.
                doc.Save();

                if (doc.Saved == false && Globals.ThisAddIn != null)
                {
                    // Save operation has failed, execute the native FileSave command instead.
                    try
                    {
                        Log.Warn("Saved property is not true after Save() call; execute FileSave mso");
                        // Set only while the native command runs and reset in the finally block.
                        _wsCmdMgr.ExecuteNativeMso = true;

                        Globals.ThisAddIn.Application.CommandBars.ExecuteMso("FileSave");
                    }
                    catch (Exception exception)
                    {
                        Log.Error("An exeption catched", exception);
                    }
                    finally
                    {
                        _wsCmdMgr.ExecuteNativeMso = false;
                    }
                }

                // Option integration/AllowWordUnsafeSave turns a still-unsaved document into a 1.
                if (doc.Saved == false && _wsCmdMgr.IsOptionEnabled("integration", "AllowWordUnsafeSave", false))
                {
                    fileSaved = 1;

                    Log.Debug("Unsafe save enabled");
                }
                else
                {
                    fileSaved = doc.Saved ? 1 : -1;
                }

                Log.Debug(string.Format("Saved Flag: {0}", fileSaved));
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, ex);
                string msg = String.Format(LocalizableResources.ERROR_DOCSAVE, (doc == null ? String.Empty : doc.FullName));
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(msg, ex, null, null, true);

                // An exception is shown to the user and reported as a failed save.
                fileSaved = -1;
            }

            Log.TraceExit($"return: {fileSaved}");

            return fileSaved;
        }

        // Open a document with conformation conversion (if needed) turned off. This is used as a helper
        // function when Word's Save method is called fidn a doc whose format cannot be saved in its native
        // format. It gets the doc to be saved and opens it so that Word has no lock on that file thus
        // making it easier for us to copy the file and delete the original
        internal virtual object OpenPreserveConfirmConversions(object strActiveDocumentFullName, int nFormat)
        {
            // Turns off Word's confirm-conversions option for the open, then restores the previous
            // value, including when the open throws and the exception is rethrown.
            object confirmConversions = false;
            object openFormat = nFormat;
            object documentOpened;

            // check if confirm conversions was on
            Word.Options wordOptions = null;
            bool wasConfirmConversionsOn = false;

            try
            {
                Word.Application app = _wdThisAddin.Application;
                wordOptions = app.Options;
                wasConfirmConversionsOn = wordOptions.ConfirmConversions;

                // remember confirm conversions option
                wordOptions.ConfirmConversions = false;
                // The format is passed as the open format; every other optional argument is
                // missing.
                documentOpened = app.Documents.Open(ref strActiveDocumentFullName,
                        ref missing, ref missing, ref confirmConversions, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref openFormat, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing);

                // restore old value
                wordOptions.ConfirmConversions = wasConfirmConversionsOn;
            }
            catch (Exception)
            {
                if (wordOptions != null)
                {
                    // restore old value
                    wordOptions.ConfirmConversions = wasConfirmConversionsOn;
                }
                throw;
            }

            return documentOpened;
        }

        // Word's Save method cannot be used for docs which contain formatting info that is not supported in
        // the doc's native format. This function closes the doc currently in memory. This is needed so that
        // later when we try to replace the doc with a new doc saved in the right format, we dont encounter a
        // file system error saying that another process is accessing the doc
        internal virtual object ReleaseOldDocumentFileHandle(object activeFile, object strSavedFileName)
        {
            // Returns null when an argument is null or the saved file does not exist; the active
            // document is closed in both non-null cases.
            if (activeFile == null || strSavedFileName == null)
            {
                return null;
            }

            Word._Document activeDoc = (Word.Document)activeFile;
            // Read before Close, while the document is still open.
            int nFormat = activeDoc.SaveFormat;
            activeDoc.Close(ref missing, ref missing, ref missing);

            // Open doc replacing item with recorded format
            int nOpenDocumentType = GetWordOpenDocumentType(nFormat);

            // NOTE: Replace prior document with new format. Confirm conversions was turned off in this
            // case.
            if (File.Exists(strSavedFileName.ToString()))
            {
                // Opened in the matching format with conversion prompts off, then marked saved so
                // Word sees it as unchanged.
                Word.Document cachedDocument = (Word.Document)OpenPreserveConfirmConversions(
                                                    strSavedFileName, nOpenDocumentType);
                cachedDocument.Saved = true;
                return cachedDocument;
            }

            return null;
        }

        /// <summary>
        /// Reads a public instance property by name through late binding and throws when it does
        /// not exist.
        /// </summary>
        protected virtual Object GetPropertyHelper(object targetObject, string propertyName)
        {
            return targetObject.GetType().InvokeMember(propertyName,
                 System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty
                 | System.Reflection.BindingFlags.Instance, null, targetObject, null, System.Globalization.CultureInfo.CurrentCulture);
        }

        internal virtual void UpdateWindowCaption(IWAddinFile addinFile)
        {
            // Captions change only in a visible Word and for known, non-temporary file types.
            if (addinFile != null)
            {
                if (_wdThisAddin.Application.Visible
                    && addinFile.FileType != EnumFileType.Unknown
                    && addinFile.FileType != EnumFileType.Temporary)
                {
                    _wsCmdMgr.UpdateWindowCaption(addinFile.Object, addinFile.FullName);
                }
            }
        }

        internal virtual bool IsActiveDocumentIn2007Format()
        {
            // True when no documents are open or the active Word document's save format is one of
            // the four codes below, for example 12 gives true and 16 false. A non-Word document or
            // any exception gives false.
            Word.Application app = _wdThisAddin.Application;

            Word.Documents diminutive = app.Documents;
            if (diminutive != null && diminutive.Count == 0)
            {
                return true;
            }

            try
            {
                using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(app))
                {
                    using (IWOfficeDocument doc = officeApplication.ActiveDocument)
                    {
                        IWWordDocument wordDocument = doc as IWWordDocument;

                        if (wordDocument == null)
                        {
                            return false;
                        }

                        switch (wordDocument.SaveFormat)
                        {
                            case 12: // docx
                            case 13: // docm
                            case 14: // dotx
                            case 15: // dotm
                                return true;

                            default:
                                return false;
                        }
                    }
                }
            }
            catch
            {
            }

            return false;
        }

        private bool IsAutoRecoveredFileExisted(Word.Document Doc, IWDocument wDoc)
        {
            Log.TraceEnter();

            // && binds tighter than ||: false for a null document, or for a document with a path
            // but no profile. New documents without a profile continue.
            if (Doc == null || wDoc == null && !string.IsNullOrEmpty(Doc.Path))
            {
                Log.TraceExit("false; Doc is null or wDoc is null and Doc");
                return false;
            }

            // Filled once with the default folder; a registry path may replace it below.
            if (string.IsNullOrEmpty(_autoRecoverWordPath))
            {
                _autoRecoverWordPath = Path.Combine(Environment.GetFolderPath(
                                        Environment.SpecialFolder.ApplicationData), "Microsoft\\Word\\");
            }

            bool result = true;

            // Read from the Word options key of the running Word version.
            string keyPath = "Software\\Microsoft\\Office\\" + Doc.Application.Version + "\\Word\\Options\\";

            //check whether user preference has the flag
            using (RegistryKey keyWord = Registry.CurrentUser.OpenSubKey(keyPath, false))
            {
                if (keyWord != null)
                {
                    // A missing value defaults to 1, leaving the result true.
                    object keepUnsavedChanges = keyWord.GetValue("KeepUnsavedChanges", 1); // REG_DWORD = 1
                    if (keepUnsavedChanges != null && (int)Convert.ChangeType(keepUnsavedChanges, typeof(int)) == 0)
                    {
                        result = false;
                    }

                    // The registry path is stored only while the result is still true.
                    if (result && keyWord.GetValue("AUTOSAVE-PATH") != null)
                    {
                        _autoRecoverWordPath = keyWord.GetValue("AUTOSAVE-PATH") as string;
                    }
                }
            }

            Log.TraceExit();
            return result;
        }

        private bool ShouldHandleFileOnClose(Word.Document Doc, out IWDocument wDoc, ref bool Cancel)
        {
            // Decides whether close handling is needed: filters out new documents in passive mode,
            // unchanged new ones, hidden ones and unknown or temporary files, then returns true
            // for profiled or unsaved documents. Drive files get their own close handling and
            // return false.
            Log.TraceEnter();
            bool foundBarCode = false;
            wDoc = null;
            IWAddinFile addinFile = null;
            IWOfficeDocument wOfficeDoc = null;
            try
            {
                if (Doc == null)
                {
                    Log.TraceExit();
                    return false;
                }

                // 04161902: Will not process new document when Word is in passivemode.
                if (String.IsNullOrEmpty(Doc.Path) && _wsCmdMgr.IsPassiveMode())
                {
                    Log.TraceExit("Will not handle new document when Word is in passivemode.");
                    return false;
                }

                // 0993205 if this is a new document and had been saved, skip processing.
                if (string.IsNullOrEmpty(Doc.Path) && Doc.Saved)
                {
                    Log.TraceExit("Will not handle not changed new document " + Doc.Name + ".");
                    return false;
                }

                if (IsDocVisible(Doc, out wOfficeDoc) == false)
                {
                    Log.TraceExit();
                    return false;
                }

                string fileFullName = Doc.FullName;
                addinFile = _wsCmdMgr.GetOrAddWAddinFile(Doc, fileFullName);
                // An unknown or temporary type is rejected only when the document has a path; new
                // unsaved documents go on.
                if (addinFile == null ||
                    (addinFile.FileType == EnumFileType.Unknown || addinFile.FileType == EnumFileType.Temporary)
                    && !string.IsNullOrEmpty(Doc.Path))
                {
                    (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                    Log.TraceExit(string.Format("Return false, since the file type since we will not handle file type: {0}", addinFile?.FileType));
                    return false;
                }

                if (_wdThisAddin.Application.Visible)
                {
                    Log.Debug("ShouldHandleFileOnClose Word application is visible");

                    Word.Window win = Doc.ActiveWindow;
                    Word.View view = win?.View;

                    // A mail-merge data view that shows source documents cancels the close, resets
                    // the view and warns the user.
                    if (view != null && view.MailMergeDataView && win.ShowSourceDocuments != Word.WdShowSourceDocuments.wdShowSourceDocumentsNone)
                    {
                        Log.Debug($"file '{fileFullName}''s ShowSourceDocuments = {win.ShowSourceDocuments}.");

                        iwMessageBox.Show(LocalizableResources.CLOSE_COMBINED_DOC_WARNING.Replace("\\n", Environment.NewLine),
                            LocalizableResources.CAPTION_WORKSITE_OFFICE_INTEGRATION);

                        win.ShowSourceDocuments = Word.WdShowSourceDocuments.wdShowSourceDocumentsNone;
                        Cancel = true;

                        (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();

                        Log.TraceExit(String.Format("Return false, Cancel close if the source file is missing for a MailMerged file."));
                        return false;
                    }
                }
                else
                {
                    Log.Debug("ShouldHandleFileOnClose Word application is invisible");
                    // In a hidden Word, new documents are not handled.
                    if (String.IsNullOrEmpty(Doc.Path))
                    {
                        (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
                        Log.TraceExit("return : false for new document.");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors in the checks are logged, and evaluation continues below.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "ShouldHandleFileOnClose: mailMerge");
            }

            try
            {
                // Embedded documents clear any cancel from above.
                if (wOfficeDoc?.IsOperatingInsideOtherContainer() == true)
                {
                    Cancel = false;
                }

                wDoc = addinFile?.WDocument;
                // True for a profiled document or any unsaved one; for example a saved document
                // without a profile gives false.
                foundBarCode = wDoc != null || Doc != null &&
                    Doc.Saved == false;

                // we need to do this here because, close can happen for doc whose content is not changed
                // and saved flag is still false.
                if (Doc != null && Doc.Saved == true)
                {
                    // Saved documents refresh their link info here, since a close may happen with
                    // nothing changed.
                    if (addinFile?.FileType != EnumFileType.Drive)
                    {
                        _wsCmdMgr.UpdateLinkStreamInfo(addinFile);
                    }
                }

                // Drive files run the pre-save step when dirty, then drive close handling, and are
                // not handled further.
                if (addinFile?.FileType == EnumFileType.Drive)
                {
                    if (Doc?.Saved == false)
                    {
                        _wsCmdMgr.OnDriveFileBeforeSave(addinFile);
                    }

                    _wsCmdMgr.HandleDriveFileBeforeClose(addinFile);
                    Log.TraceExit("Return false, will not handle weldaVo Drive at " + Doc?.FullName + ".");
                    return false;
                }
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Critical, exception);
            }
            finally
            {
                (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
            }
            Log.TraceExit($"return : {foundBarCode} for file: {Doc?.FullName}");
            return foundBarCode;
        }

        private void PostSaveTimer_Tick(object sender, EventArgs e)
        {
            // Processes each queued Save As file: restores a lost profile, runs close handling by
            // name once the document is no longer open, and drops files that were handled, failed,
            // vanished or lack a profile. Files still open are retried on the next tick.
            _postSaveTimer.Stop();

            //00.01.200.00 Fix for defect 426890
            //Making the doc.saved = true fires save_doc_after event in DWDocResponseHandler..
            //So we will let the app handle Deferred files in the doc save event..Instead of doing them here..
            for (int i = 0, numFiles = _aPostSaveDocument.Count; i < numFiles; i++)
            {
                // The queue holds only strings, added by AddDocumentToPostSave.
                string fileFullName = _aPostSaveDocument[i] as string;

                DoubleCheckweldaVoProfile(fileFullName);

                // Auot version if it has been saved to weldaVo
                bool proceed = true;

                using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddin.Application))
                {
                    using (IWOfficeDocument wDoc = WOfficeDocumentFactory.CreateOfficeDocument(officeApplication, fileFullName, true))
                    {
                        // No open document under this name means Word has finished with it, so
                        // close handling runs by name with a null document.
                        if (wDoc == null)
                        {
                            IWCommandExecuteStatus status = 0;
                            Word.Document dummyDoc = null;
                            bool IWbClosed = false;
                            if (_wsCmdMgr.HandleFileClose(dummyDoc, fileFullName, ref IWbClosed, ref status) && status !=  IWCommandExecuteStatus.Cancelled)
                            {
                                OnOfficeFileUpdated?.Invoke(this, new OfficeDocumentCallbackEventArgs(dummyDoc, fileFullName));

                                proceed = false;
                            }
                            // A Failed status also drops the entry, ending retries.
                            if (proceed && status == IWCommandExecuteStatus.Failed)
                            {
                                proceed = false;
                            }
                        }
                    }
                }

                // A file missing on disk or without a profile is dropped.
                if (FileUtil.FileExists(fileFullName) != FileUtil.FileExistsResult.Exists
                    || _wsCmdMgr.GetWDocumentByPath(fileFullName) == null)
                {
                    proceed = false;
                }

                if (proceed == false)
                {
                    _aPostSaveDocument.Remove(fileFullName);
                    // Stepping i and numFiles back keeps the loop correct after a removal; for
                    // example with [A, B, C], removing B at index 1 leaves index 1 on C and a
                    // count of 2.
                    i--;
                    numFiles--;
                }
            }

            // there are document whose close went wrong we should try again
            if (_aPostSaveDocument.Count > 0)
            {
                _postSaveTimer.Start();
            }
        }

        private void AddDocumentToPostSave(Word.Document Doc, IWDocument wDoc)
        {
            // Null and read-only documents are not queued.
            if (Doc == null || Doc.ReadOnly)
            {
                return;
            }

            if (_postSaveTimer.Enabled)
            {
                _postSaveTimer.Stop();
            }

            if (!_aPostSaveDocument.Contains(Doc.FullName))
            {
                // Added once; repeated saves of the same name share one entry.
                _aPostSaveDocument.Add(Doc.FullName);
            }

            // The profile from the first queued save is kept until DoubleCheckweldaVoProfile
            // removes it.
            if (wDoc != null && !_aBeforeSaveDocument.Contains(Doc.FullName))
            {
                _aBeforeSaveDocument.Add(Doc.FullName, wDoc);
            }

            // Restarting after the change starts a new countdown.
            if (_postSaveTimer.Enabled == false)
            {
                _postSaveTimer.Start();
            }
        }

        /// <summary>
        /// Stops the timer, removes the name, and restarts only while other entries remain;
        /// read-only documents are ignored.
        /// </summary>
        private void RemoveDocumentFromPostSave(Word.Document Doc)
        {
            if (Doc == null || Doc.ReadOnly)
            {
                return;
            }

            _postSaveTimer.Stop();

            if (_aPostSaveDocument.Contains(Doc.FullName))
            {
                _aPostSaveDocument.Remove(Doc.FullName);
            }

            // there are document whose close went wrong we should try again
            if (_aPostSaveDocument.Count > 0)
            {
                _postSaveTimer.Start();
            }
        }

        /// <summary>
        /// Writes the profile held before the save back to the file when the file no longer has
        /// one; the stored entry is then removed, unless the file could not be resolved.
        /// </summary>
        private void DoubleCheckweldaVoProfile(string fileFullName)
        {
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

            IWDocument beforeSaveWDoc = addinFile.WDocument;
            if (beforeSaveWDoc == null)
            {
                beforeSaveWDoc = _aBeforeSaveDocument[fileFullName] as IWDocument;
                if (beforeSaveWDoc != null)
                {
                    addinFile.WriteDocumentProfile(beforeSaveWDoc);
                }
            }
            (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();

            _aBeforeSaveDocument.Remove(fileFullName);
        }

        /// <summary>
        /// For a mail-merge main document in online mode, queues the data source for close
        /// monitoring and deletion when it is a profiled, non-virtual, non-co-authored file not
        /// checked out to this machine at this path.
        /// </summary>
        private static void RemoveLocalWeldaVoMailMergeDataSource(CommandsManager cmdMgr, Word.Document doc)
        {
            Word.MailMerge mailMerge = doc?.MailMerge;
            if (cmdMgr == null || doc == null
                || mailMerge.MainDocumentType == Word.WdMailMergeMainDocType.wdNotAMergeDocument)
            {
                return;
            }

            string datasourceName = mailMerge.DataSource.Name;

            IWAddinFile addinFile = cmdMgr.GetOrAddWAddinFile(doc, datasourceName, true);
            IWDocument datasourceWDoc = addinFile?.WDocument;

            // 10162201: close relevant weldaVo properties for mail merge source file
            if (cmdMgr.ConnectionMode(null) == IWEnumConnectionMode.eOnline
                && datasourceWDoc != null
                && datasourceWDoc.IsVirtual == false
                && WCoauthoredDocument.IsCoauthoredDocument(datasourceName) == false)
            {
                // Any mismatch queues the file; for example a checkout on another machine, or at
                // another path, both queue it.
                if (datasourceWDoc.IsCheckedOut == false
                    || string.Equals(datasourceWDoc.checkout_location, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == false
                    || string.Equals(datasourceWDoc.checkout_path, datasourceName, StringComparison.OrdinalIgnoreCase) == false)
                {
                    cmdMgr.MonitorFiles2Close(addinFile);
                    cmdMgr.AddFiles2Del(addinFile);
                }
            }
            (addinFile as IWAddinFileCache)?.DisposeCachedOfficeDocument();
        }

        /// <summary>
        /// One-shot refresh: the timer stops itself and raises a ribbon update only when Word is
        /// visible.
        /// </summary>
        private void UpdateUITimer_Tick(object sender, EventArgs e)
        {
            // Stopping the timer till the flag is reset
            _updateUITimer.Stop();

            if (_wdThisAddin.Application.Visible)
            {
                OnUpdateUI?.Invoke(this, new OfficeUIEventArgs(EnumUIUpdateType.RibbonNoBackstage));
            }
        }

        private void SetLastActiveFile(Word.Document doc)
        {
            // Any exception from the assignments or from FullName is swallowed.
            try
            {
                _wsCmdMgr.LastActiveFile = doc;
                _wsCmdMgr.LastActiveFileName = doc?.FullName;
            }
            catch
            {
            }
        }

        /// <summary>
        /// For each queued name, finds the open Word document; once it is no longer protected, runs
        /// OnDocumentOpen and marks the name done, even if the open handler threw.
        /// </summary>
        private void PostProtectedTimer_Tick(object sender, EventArgs e)
        {
            _postProtectedTimer.Stop();

            ArrayList openedFiles = new ArrayList();
            foreach (object filename in _aPostProtectedDocument)
            {
                string fileFullName = filename as string;
                try
                {
                    using (IWOfficeApplication officeApplication = WIntegratedAppFactory.CreateOfficeApplication(_wdThisAddin.Application))
                    {
                        using (IWOfficeDocument wDoc = WOfficeDocumentFactory.CreateOfficeDocument(officeApplication, fileFullName, true))
                        {
                            IWWordDocument wordDocument = wDoc as IWWordDocument;

                            // Names with no open Word document, or still protected, stay queued
                            // and are retried.
                            if (wordDocument != null && !wordDocument.IsProtected())
                            {
                                Log.Debug("handle post-protected document file - " + fileFullName);

                                try
                                {
                                    OnDocumentOpen(wDoc.NativeObject as Word.Document, fileFullName);
                                }
                                catch (Exception domainException)
                                {
                                    WProdCloudLog.PublishException(ExceptionType.Critical, domainException);
                                }
                                openedFiles.Add(filename);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Critical, ex);
                }
            }
            // Removed after the loop, since an ArrayList cannot be changed while it is being
            // enumerated.
            foreach (Object filename in openedFiles)
            {
                _aPostProtectedDocument.Remove(filename);
            }

            // handle timed out post protected operation
            if (_aPostProtectedDocument.Count > 0)
            {
                Log.Debug(string.Format("restart post-protected timer (doc count: {0})", _aPostProtectedDocument.Count));
                _postProtectedTimer.Start();
            }
        }

        /// <summary>
        /// Names are lower-cased so case variants share one entry; for example C:\Docs\A.DOCX and
        /// c:\docs\a.docx match.
        /// </summary>
        private void AddDocumentToPostProtected(Word.Document Doc)
        {
            if (string.IsNullOrEmpty(Doc?.FullName))
            {
                Log.Warn("abort, reason: null Doc object or empty Doc.FullName");
                return;
            }

            if (_postProtectedTimer.Enabled)
            {
                _postProtectedTimer.Stop();
            }

            string fileFullName = Doc.FullName.ToLowerInvariant();
            if (!_aPostProtectedDocument.Contains(fileFullName))
            {
                _aPostProtectedDocument.Add(fileFullName);
            }

            if (_postProtectedTimer.Enabled == false)
            {
                _postProtectedTimer.Start();
            }
        }

        /// <summary>
        /// Uses the same lower-casing as AddDocumentToPostProtected so removal matches; the timer
        /// restarts only while entries remain.
        /// </summary>
        private void RemoveDocumentFromPostProtected(Word.Document Doc)
        {
            if (string.IsNullOrEmpty(Doc?.FullName))
            {
                Log.Warn("abort, reason: null Doc object or empty Doc.FullName");
                return;
            }

            _postProtectedTimer.Stop();

            string fileFullName = Doc.FullName.ToLowerInvariant();
            if (_aPostProtectedDocument.Contains(fileFullName))
            {
                _aPostProtectedDocument.Remove(fileFullName);
            }

            if (_aPostProtectedDocument.Count > 0)
            {
                _postProtectedTimer.Start();
            }
        }

        /// <summary>
        /// Delegates to Dispose(true) and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

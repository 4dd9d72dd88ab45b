/*
 * Connects the PowerPoint add-in to PowerPoint's application events and owns the Windows Forms
 * timers its handlers use to defer work after opens, downloads, saves, protected views and UI
 * changes. The constructor builds the shared lock and the per-document collections, then creates
 * each timer through NewTimer. Only after that does it subscribe fourteen handlers. Dispose(bool)
 * detaches the same handlers, disposes every timer in its list, including one that is not created
 * in the constructor, and drops the command manager. After the first call, later calls do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using Com.weldaVo.IWAddinInterfaces;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Joins the PowerPoint add-in to PowerPoint: the presentation, window and protected view
    /// events of the application go to their handlers, and the timers that update the ribbon and
    /// finish opens, saves and protected views; Dispose lets them go.
    /// </summary>
    public partial class ConnectPowerPoint
    {
        /// <summary>
        /// Supplied by the creator and set to null on disposal.
        /// </summary>
        private CommandsManager _wsCmdMgr;

        public ConnectPowerPoint(PptThisAddIn pptThisAddin, CommandsManager cmdMgr)
        {
            _pptThisAddin = pptThisAddin;
            _wsCmdMgr = cmdMgr;
            // The lock and every collection are created before any event is subscribed, so they
            // already exist when PowerPoint starts raising events.
            _thisLock = new object();
            _arMonitorMarkedSavedDocuments = new ArrayList();
            _arMonitorMarkedSavedDocumentsHash = new Hashtable();
            _aPostSaveDocument = new ArrayList();
            _aBeforeSaveDocument = new Hashtable();
            _aPostOpenDocument = new ArrayList();
            // Keyed by document, with the attempted file operation as the value; a Dictionary
            // holds at most one entry per document, while the ArrayList collections can hold the
            // same document more than once.
            _aPostDownloadOpenDocument = new Dictionary<IWDocument, IWEnumAttemptFileOperation>();
            _aSkipHandleFileCloseEvent = new ArrayList();
            _aDelayOpenFile = new ArrayList();
            _aDelayDownloadReOpen = new Dictionary<IWDocument, IWEnumAttemptFileOperation>();
            _aPostProtectedDocument = new ArrayList();

            // Every timer is created disabled, so none ticks until code starts it.
            _updateUITimer = NewTimer(UPDATE_UI_TIMER, UpdateUITimer_Tick);
            _postSaveTimer = NewTimer(POST_SAVE_TIMER, PostSaveTimer_Tick);
            _postOpenTimer = NewTimer(POST_OPEN_TIMER, PostOpenTimer_Tick);
            // Uses the same interval as the post-open timer above, but has its own Tick handler
            // and runs on its own.
            _postDownloadOpenTimer = NewTimer(POST_OPEN_TIMER, PostDownloadOpenTimer_Tick);
            _delayFileOpenTimer = NewTimer(DELAY_OPEN_TIMER, DelayFileOpen_Tick);
            // Uses the same interval as the delayed-open timer above, again with its own handler.
            _delayDownloadReopenTimer = NewTimer(DELAY_OPEN_TIMER, DelayDownloadReOpen_Tick);
            _postProtectedTimer = NewTimer(POST_PROTECTED_TIMER, PostProtectedTimer_Tick);

            // Must be non-null here, or the first subscription throws.
            PowerPoint.Application app = pptThisAddin.Application;
            app.WindowActivate += Application_WindowActivate;
            app.WindowDeactivate += Application_WindowDeactivate;
            app.AfterNewPresentation += Application_AfterNewPresentation;
            app.PresentationOpen += Application_PresentationOpen;
            app.PresentationPrint += Application_PresentationPrint;
            app.PresentationBeforeSave += Application_PresentationBeforeSave;
            app.PresentationSave += Application_PresentationSave;
            app.PresentationBeforeClose += Application_PresentationBeforeClose;
            app.WindowSelectionChange += Application_WindowSelectionChange;
            app.PresentationClose += Application_PresentationClose;
            app.PresentationCloseFinal += Application_PresentationCloseFinal;
            app.ProtectedViewWindowOpen += Application_ProtectedViewWindowOpen;
            app.ProtectedViewWindowBeforeEdit += Application_ProtectedViewWindowBeforeEdit;
            app.ProtectedViewWindowBeforeClose += Application_ProtectedViewWindowBeforeClose;
        }

        /// <summary>
        /// Builds a disabled timer and attaches its Tick handler; the interval is in milliseconds,
        /// so NewTimer(500, h) would call h every 500 ms, but only after Start.
        /// </summary>
        private static Timer NewTimer(int interval, System.EventHandler tick)
        {
            var timer = new Timer { Interval = interval };
            timer.Tick += tick;
            return timer;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second call, which would otherwise detach handlers and dispose
            // timers again.
            if (disposedValue)
            {
                return;
            }
            if (disposing)
            {
                PowerPoint.Application app = _pptThisAddin.Application;
                // Without an Application the handlers stay attached, but the timers are still
                // disposed and the manager released.
                if (app != null)
                {
                    app.WindowActivate -= Application_WindowActivate;
                    app.WindowDeactivate -= Application_WindowDeactivate;
                    app.AfterNewPresentation -= Application_AfterNewPresentation;
                    app.PresentationOpen -= Application_PresentationOpen;
                    app.PresentationPrint -= Application_PresentationPrint;
                    app.PresentationBeforeSave -= Application_PresentationBeforeSave;
                    app.PresentationSave -= Application_PresentationSave;
                    app.PresentationBeforeClose -= Application_PresentationBeforeClose;
                    app.WindowSelectionChange -= Application_WindowSelectionChange;
                    app.PresentationClose -= Application_PresentationClose;
                    app.PresentationCloseFinal -= Application_PresentationCloseFinal;
                    app.ProtectedViewWindowOpen -= Application_ProtectedViewWindowOpen;
                    app.ProtectedViewWindowBeforeEdit -= Application_ProtectedViewWindowBeforeEdit;
                    app.ProtectedViewWindowBeforeClose -= Application_ProtectedViewWindowBeforeClose;
                }
                // _sdTimer is not created in the constructor and may be null; the ?. skips any
                // timer in this list that was never made.
                foreach (Timer timer in new[] { _updateUITimer, _postSaveTimer, _postOpenTimer, _postDownloadOpenTimer, _delayFileOpenTimer, _delayDownloadReopenTimer, _postProtectedTimer, _sdTimer })
                {
                    timer?.Dispose();
                }
                _wsCmdMgr = null;
            }
            // Marked even when disposing is false, so a call without disposing releases nothing
            // and makes every later call return early.
            disposedValue = true;
        }
    }
}

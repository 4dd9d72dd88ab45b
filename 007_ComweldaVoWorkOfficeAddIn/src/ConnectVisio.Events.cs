/*
 * Ties a ConnectVisio to Visio's application object for as long as it lives. The constructor
 * starts the save bookkeeping and two WinForms timers, then subscribes nine application events.
 * Dispose(bool) removes the same nine handlers, disposes the timers and drops the command manager.
 * The two lists must stay in step: a handler added but never removed keeps Visio calling into this
 * object after shutdown. The release runs only once, guarded by disposedValue.
 */
using System.Collections;
using System.Windows.Forms;
using Visio = Microsoft.Office.Interop.Visio;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Joins the Visio add-in to Visio: the document and window events of the application go to
    /// their handlers, and the timers that update the ribbon and finish saves; Dispose lets them go.
    /// </summary>
    public partial class ConnectVisio
    {
        /// <summary>
        /// Passed in by the caller and cleared on Dispose, so this object no longer holds it
        /// afterwards.
        /// </summary>
        private CommandsManager _wsCmdMgr;

        public ConnectVisio(VisThisAddIn visThisAddin, CommandsManager cmdMgr)
        {
            _visThisAddin = visThisAddin;
            _wsCmdMgr = cmdMgr;
            _aPostSaveDocument = new ArrayList();
            _aBeforeSaveDocument = new Hashtable();
            _officeFileVisibleCache = new OfficeFileVisibleCache();

            // Both timers are only created here, not started; as System.Windows.Forms timers,
            // their Tick runs on the UI thread.
            _updateUITimer = new Timer { Interval = UPDATE_UI_TIMER };
            _updateUITimer.Tick += UpdateUITimer_Tick;
            _postSaveTimer = new Timer { Interval = POST_SAVE_TIMER };
            _postSaveTimer.Tick += PostSaveTimer_Tick;

            // Handlers are attached last, once every field is set, so an event raised straight
            // away finds the collections and timers ready.
            Visio.Application app = visThisAddin.VisApplication;
            app.DocumentCreated += Application_DocumentCreated;
            app.DocumentOpened += Application_DocumentOpened;
            app.BeforeDocumentSaveAs += Application_BeforeDocumentSaveAs;
            app.BeforeDocumentSave += Application_BeforeDocumentSave;
            app.BeforeDocumentClose += Application_BeforeDocumentClose;
            app.DocumentCloseCanceled += Application_DocumentCloseCanceled;
            app.WindowChanged += Application_WindowChanged;
            app.WindowActivated += Application_WindowActivated;
            app.SelectionChanged += Application_SelectionChanged;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
            {
                return;
            }
            if (disposing)
            {
                // If VisApplication is already null, unsubscribing is skipped, but the timers are
                // still released below.
                Visio.Application app = _visThisAddin.VisApplication;
                if (app != null)
                {
                    app.DocumentCreated -= Application_DocumentCreated;
                    app.DocumentOpened -= Application_DocumentOpened;
                    app.BeforeDocumentSaveAs -= Application_BeforeDocumentSaveAs;
                    app.BeforeDocumentSave -= Application_BeforeDocumentSave;
                    app.BeforeDocumentClose -= Application_BeforeDocumentClose;
                    app.DocumentCloseCanceled -= Application_DocumentCloseCanceled;
                    app.WindowChanged -= Application_WindowChanged;
                    app.WindowActivated -= Application_WindowActivated;
                    app.SelectionChanged -= Application_SelectionChanged;
                }
                _updateUITimer.Dispose();
                _postSaveTimer.Dispose();
                // _sdTimer is not created in the constructor and may still be null here, hence the
                // null-conditional.
                _sdTimer?.Dispose();
                _wsCmdMgr = null;
            }
            // Set whether or not disposing is true, so any later call returns at once.
            disposedValue = true;
        }
    }
}

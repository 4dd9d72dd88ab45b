/*
 * Connects the Excel add-in to Excel's application events and owns the two Windows Forms timers
 * that the handlers use. The constructor first builds the shared lock, the per-document lists and
 * hashtables, and the visibility cache. It then creates both timers and subscribes thirteen
 * handlers to Excel. Dispose(bool) detaches those same handlers, disposes the timers and drops the
 * command manager. After that first call, later calls do nothing.
 */
using System.Collections;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Joins the Excel add-in to Excel: the workbook, window and protected view events of the
    /// application go to their handlers, and the timers that update the ribbon and handle files
    /// after a protected view closes; Dispose lets them go.
    /// </summary>
    public partial class ConnectExcel
    {
        /// <summary>
        /// Supplied by the creator and set to null on disposal, so this object no longer holds a
        /// reference to it afterwards.
        /// </summary>
        private CommandsManager _wsCmdMgr;

        public ConnectExcel(XlThisAddin xlThisAddin, CommandsManager cmdMgr)
        {
            _xlThisAddin = xlThisAddin;
            _wsCmdMgr = cmdMgr;
            _thisLock = new object();
            // The collections are built before any Excel event is subscribed, so they already
            // exist when Excel starts raising events.
            _arMonitorMarkedSavedDocuments = new ArrayList();
            _arMonitorMarkedSavedDocumentsHash = new Hashtable();
            _aPostSaveDocument = new ArrayList();
            _aBeforeSaveDocument = new Hashtable();
            _aPostProtectedDocument = new ArrayList();
            _officeFileVisibleCache = new OfficeFileVisibleCache();

            // Windows Forms timers start disabled, so neither ticks until something calls Start or
            // sets Enabled; Tick is raised through the message loop of the thread that created the
            // timer.
            _updateUITimer = new Timer { Interval = UPDATE_UI_TIMER };
            _updateUITimer.Tick += UpdateUITimer_Tick;
            _postProtectedTimer = new Timer { Interval = POST_PROTECTED_TIMER };
            _postProtectedTimer.Tick += PostProtectedTimer_Tick;

            // Application comes from Globals.ThisAddIn, so the VSTO ThisAddIn must already be
            // registered; if it is null, the first subscription below throws.
            Application app = xlThisAddin.Application;
            app.WindowActivate += WindowActivate;
            app.WindowDeactivate += WindowDeactivate;
            app.SheetBeforeDoubleClick += WorkSheetBeforeDoubleClick;
            app.SheetSelectionChange += WorkSheetSelectionChange;
            app.NewWorkbook += Application_NewWorkbook;
            app.WorkbookOpen += Application_WorkbookOpen;
            app.WorkbookBeforePrint += Application_WorkbookBeforePrint;
            app.WorkbookBeforeSave += Application_WorkbookBeforeSave;
            app.WorkbookAfterSave += Application_WorkbookAfterSave;
            app.WorkbookBeforeClose += Application_WorkbookBeforeClose;
            app.ProtectedViewWindowOpen += Application_ProtectedViewWindowOpen;
            app.ProtectedViewWindowBeforeEdit += Application_ProtectedViewWindowBeforeEdit;
            app.ProtectedViewWindowBeforeClose += Application_ProtectedViewWindowBeforeClose;
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call returns here, so handlers are detached and timers disposed at most
            // once.
            if (disposedValue)
            {
                return;
            }
            if (disposing)
            {
                Application app = _xlThisAddin.Application;
                // If Excel's Application can no longer be reached, unsubscribing is skipped, but
                // the timers are still disposed and the manager released.
                if (app != null)
                {
                    app.WindowActivate -= WindowActivate;
                    app.WindowDeactivate -= WindowDeactivate;
                    app.SheetBeforeDoubleClick -= WorkSheetBeforeDoubleClick;
                    app.SheetSelectionChange -= WorkSheetSelectionChange;
                    app.NewWorkbook -= Application_NewWorkbook;
                    app.WorkbookOpen -= Application_WorkbookOpen;
                    app.WorkbookBeforePrint -= Application_WorkbookBeforePrint;
                    app.WorkbookBeforeSave -= Application_WorkbookBeforeSave;
                    app.WorkbookAfterSave -= Application_WorkbookAfterSave;
                    app.WorkbookBeforeClose -= Application_WorkbookBeforeClose;
                    app.ProtectedViewWindowOpen -= Application_ProtectedViewWindowOpen;
                    app.ProtectedViewWindowBeforeEdit -= Application_ProtectedViewWindowBeforeEdit;
                    app.ProtectedViewWindowBeforeClose -= Application_ProtectedViewWindowBeforeClose;
                }
                _updateUITimer.Dispose();
                _postProtectedTimer.Dispose();
                _wsCmdMgr = null;
            }
            // Set on both paths, so a call with disposing false marks the object done without
            // releasing anything, and a later call then does nothing.
            disposedValue = true;
        }
    }
}

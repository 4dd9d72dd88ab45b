/*
 * Ties a ConnectWord to Word's application object for as long as it lives. The constructor sets
 * the COM missing value and three pending lists, then creates three WinForms timers. After that it
 * subscribes twelve application events, covering documents, windows, protected view and the mail
 * merge wizard. Dispose(bool) removes the same twelve handlers, disposes all three timers and
 * drops the command manager, and it does so only once. GetWordOpenDocumentType turns a document's
 * save format into the format that opens it again.
 */
using System.Collections;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Joins the Word add-in to Word: the document, window, protected view and mail merge events
    /// of the application go to their handlers, and the timers that update the ribbon and finish
    /// saves and protected views; Dispose lets them go.
    /// </summary>
    public partial class ConnectWord
    {
        /// <summary>
        /// Passed in by the caller and cleared on Dispose, so this object no longer holds it
        /// afterwards.
        /// </summary>
        private CommandsManager _wsCmdMgr;

        public ConnectWord(WdThisAddIn wdThisAddin, CommandsManager cmdMgr)
        {
            _wdThisAddin = wdThisAddin;
            _wsCmdMgr = cmdMgr;
            // Type.Missing is the value COM interop takes for an optional argument that is left
            // out.
            missing = System.Type.Missing;
            _aPostSaveDocument = new ArrayList();
            _aBeforeSaveDocument = new Hashtable();
            // Protected view windows get their own pending list here and their own timer below,
            // apart from the save bookkeeping.
            _aPostProtectedDocument = new ArrayList();
            _officeFileVisibleCache = new OfficeFileVisibleCache();

            // The three timers are only created here, not started; as System.Windows.Forms timers,
            // their Tick runs on the UI thread.
            _updateUITimer = new Timer { Interval = UPDATE_UI_TIMER };
            _updateUITimer.Tick += UpdateUITimer_Tick;
            _postSaveTimer = new Timer { Interval = POST_SAVE_TIMER };
            _postSaveTimer.Tick += PostSaveTimer_Tick;
            _postProtectedTimer = new Timer { Interval = POST_PROTECTED_TIMER };
            _postProtectedTimer.Tick += PostProtectedTimer_Tick;

            // Handlers are attached last, once every field is set, so an event raised straight
            // away finds the lists and timers ready.
            Word.Application app = wdThisAddin.Application;
            app.DocumentOpen += Application_DocumentOpen;
            app.DocumentChange += Application_DocumentChange;
            app.DocumentBeforeSave += Application_DocumentBeforeSave;
            app.DocumentBeforePrint += Application_DocumentBeforePrint;
            app.DocumentBeforeClose += Application_DocumentBeforeClose;
            app.NewDocument += Application_NewDocument;
            app.WindowActivate += Application_WindowActivate;
            app.WindowDeactivate += Application_WindowDeactivate;
            app.ProtectedViewWindowOpen += Application_ProtectedViewWindowOpen;
            app.ProtectedViewWindowBeforeEdit += Application_ProtectedViewWindowBeforeEdit;
            app.ProtectedViewWindowBeforeClose += Application_ProtectedViewWindowBeforeClose;
            app.MailMergeWizardStateChange += Application_MailMergeWizardStateChange;
        }

        /// <summary>The open format (WdOpenFormat) that reads a document back in the save format it had; 0 lets Word detect it.</summary>
        private static int GetWordOpenDocumentType(int saveFormat)
        {
            // For example, a document saved as wdFormatRTF gives 3, which is Word's open format
            // for RTF.
            switch ((Word.WdSaveFormat)saveFormat)
            {
                case Word.WdSaveFormat.wdFormatDocument: return 1;
                case Word.WdSaveFormat.wdFormatTemplate: return 2;
                case Word.WdSaveFormat.wdFormatRTF: return 3;
                // All three plain-text save formats, with or without DOS line breaks, read back
                // through the same open format, 4.
                case Word.WdSaveFormat.wdFormatText:
                case Word.WdSaveFormat.wdFormatDOSText:
                case Word.WdSaveFormat.wdFormatDOSTextLineBreaks: return 4;
                case Word.WdSaveFormat.wdFormatUnicodeText: return 5;
                // Any other save format, such as wdFormatXMLDocument (.docx), gives 0, so Word
                // works out the format from the file itself.
                default: return 0;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue)
            {
                return;
            }
            if (disposing)
            {
                // If Application is already null, unsubscribing is skipped, but all three timers
                // are still released below.
                Word.Application app = _wdThisAddin.Application;
                if (app != null)
                {
                    app.DocumentOpen -= Application_DocumentOpen;
                    app.DocumentChange -= Application_DocumentChange;
                    app.DocumentBeforeSave -= Application_DocumentBeforeSave;
                    app.DocumentBeforePrint -= Application_DocumentBeforePrint;
                    app.DocumentBeforeClose -= Application_DocumentBeforeClose;
                    app.NewDocument -= Application_NewDocument;
                    app.WindowActivate -= Application_WindowActivate;
                    app.WindowDeactivate -= Application_WindowDeactivate;
                    app.ProtectedViewWindowOpen -= Application_ProtectedViewWindowOpen;
                    app.ProtectedViewWindowBeforeEdit -= Application_ProtectedViewWindowBeforeEdit;
                    app.ProtectedViewWindowBeforeClose -= Application_ProtectedViewWindowBeforeClose;
                    app.MailMergeWizardStateChange -= Application_MailMergeWizardStateChange;
                }
                _updateUITimer.Dispose();
                _postSaveTimer.Dispose();
                _postProtectedTimer.Dispose();
                _wsCmdMgr = null;
            }
            // Set whether or not disposing is true, so any later call returns at once.
            disposedValue = true;
        }
    }
}

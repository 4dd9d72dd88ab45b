/*
 * Connects the Project add-in to Project through application events and two Windows Forms timers,
 * and undoes that in Dispose(bool). The constructor hooks Application_NewProject to both
 * NewProject and ProjectOpen, so Dispose must unhook it from both.
 */
using System.Collections;
using System.Windows.Forms;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Joins the Project add-in to Project: the project and window events of the application go
    /// to their handlers (a project opened from a file, as a new one, to Application_NewProject,
    /// which tells the two apart), and the timers that update the ribbon and finish closes;
    /// Dispose lets them go.
    /// </summary>
    public partial class ConnectProject
    {
        private CommandsManager _wsCmdMgr;

        public ConnectProject(CommandsManager cmdMgr, PjThisAddIn pjThisAddIn)
        {
            _pjThisAddIn = pjThisAddIn;
            _wsCmdMgr = cmdMgr;
            // The caches are made before the event handlers are attached below, so no handler can
            // run while they are still null.
            _aPostSaveDocument = new ArrayList();
            _aWDocumentProfileCache = new Hashtable();
            _officeFileVisibleCache = new OfficeFileVisibleCache();

            // Neither timer is started here; each only gets its interval and Tick handler.
            _updateUITimer = new Timer { Interval = UPDATE_UI_TIMER };
            _updateUITimer.Tick += UpdateUITimer_Tick;
            _postCloseTimer = new Timer { Interval = POST_CLOSE_TIMER };
            _postCloseTimer.Tick += PostCloseTimer_Tick;

            MSProject.Application app = pjThisAddIn.Application;
            app.WindowActivate += Application_WindowActivate;
            app.WindowDeactivate += Application_WindowDeactivate;
            app.NewProject += Application_NewProject;
            app.ProjectOpen += Application_NewProject;
            app.ProjectBeforeClose += Application_ProjectBeforeClose;
            app.ProjectBeforePrint += Application_ProjectBeforePrint;
            app.ProjectBeforeSave += Application_ProjectBeforeSave;
            app.ProjectAfterSave += Application_ProjectAfterSave;
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second call returns at once, so the handlers are not removed twice and the timers
            // are not disposed twice.
            if (disposedValue)
            {
                return;
            }
            if (disposing)
            {
                MSProject.Application app = _pjThisAddIn.Application;
                // With no application left, unhooking is skipped but the timers are still
                // disposed.
                if (app != null)
                {
                    app.WindowActivate -= Application_WindowActivate;
                    app.WindowDeactivate -= Application_WindowDeactivate;
                    app.NewProject -= Application_NewProject;
                    app.ProjectOpen -= Application_NewProject;
                    app.ProjectBeforeClose -= Application_ProjectBeforeClose;
                    app.ProjectBeforePrint -= Application_ProjectBeforePrint;
                    app.ProjectBeforeSave -= Application_ProjectBeforeSave;
                    app.ProjectAfterSave -= Application_ProjectAfterSave;
                }
                _updateUITimer.Dispose();
                _postCloseTimer.Dispose();
                // Dropping the commands manager leaves the disposed connection with no reference
                // to it.
                _wsCmdMgr = null;
            }
            // Set on both paths, so a call with disposing false also makes every later call do
            // nothing.
            disposedValue = true;
        }
    }
}

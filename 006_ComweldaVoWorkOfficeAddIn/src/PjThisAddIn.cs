/*
 * A lazy, process-wide object for the Project add-in; Project's VSTO class forwards its ribbon
 * request, automation request, start-up and shutdown here. The ribbon request builds the ribbon
 * and the command extensibility object once, and links an existing Project plug-in host to that
 * ribbon. The automation request takes the wrapped command manager from the ribbon and creates the
 * host from its options. Start-up is timed and logged, while shutdown disposes the ribbon and
 * clears the cached objects so they can be rebuilt.
 */
using System;
using System.Diagnostics;
using Com.weldaVo.IWAddinInterfaces;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The Project add-in behind its VSTO ThisAddIn, one per process: it makes the ribbon and the
    /// automation object Project asks for, and starts and shuts the ribbon down with Project.
    /// </summary>
    public class PjThisAddIn : IDisposable
    {
        /// <summary>
        /// Returned through CommandExtensibility; null before the first ribbon request and again
        /// after shutdown.
        /// </summary>
        private IWAddinCommandExtensibility g_objIWExtensibility;
        /// <summary>
        /// Also serves as the automation object handed to Project, and is protected so that
        /// subclasses can reach it.
        /// </summary>
        protected WrapCommandsManager _addinCmdMgr;
        private pRibbon _ribbon;

        /// <summary>
        /// Read without the lock in Instance, which is why it is volatile.
        /// </summary>
        private static volatile PjThisAddIn _instance;
        private static readonly object syncRoot = new object();

        public static PjThisAddIn Instance
        {
            get
            {
                // Once the instance exists, this skips locking; the re-check inside the lock keeps
                // two racing threads from each building one.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new PjThisAddIn();
                    }
                }
                return _instance;
            }
        }

        public pRibbon Ribbon
        {
            get { return _ribbon; }
        }

        public MSProject.Application Application
        {
            // Null while Globals.ThisAddIn is unset, in which case OnStartup passes null on to the
            // host.
            get { return Globals.ThisAddIn?.Application; }
        }

        public CustomTaskPaneCollection CustomTaskPanes
        {
            get { return Globals.ThisAddIn?.CustomTaskPanes; }
        }

        internal IWAddinCommandExtensibility CommandExtensibility
        {
            get { return g_objIWExtensibility; }
        }

        internal IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            try
            {
                // Repeat calls reuse what exists; once shutdown has cleared the fields, they are
                // built again.
                if (_ribbon == null)
                {
                    _ribbon = new pRibbon();
                }
                if (g_objIWExtensibility == null)
                {
                    g_objIWExtensibility = new WAddinCommandExtensibility();
                }
                // Only a host of the Project type is linked here; a missing host is linked later,
                // when the automation request creates it.
                if (WPlugInHost.ThisHost is ProjectPlugInHost host)
                {
                    host.ProjectRibbon = _ribbon;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the returned ribbon may be null.
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, "CreateRibbonExtensibilityObject");
            }
            return _ribbon;
        }

        public object RequestComAddInAutomationService()
        {
            // Made once, on the first request; the ribbon must exist by then.
            if (_addinCmdMgr == null)
            {
                _addinCmdMgr = _ribbon.GetWrapCommandsManager();
                // The new host gets the ribbon at once, which covers the case where no host
                // existed when the ribbon was built.
                WPlugInHostFactory.CreateProjectPlugInHost(_addinCmdMgr.getWOptions(), true).ProjectRibbon = _ribbon;
            }
            return _addinCmdMgr;
        }

        public void OnStartup()
        {
            // The elapsed time covers both the ribbon's and the host's start-up.
            Stopwatch stopWatch = Stopwatch.StartNew();
            _ribbon.OnStartup();
            WPlugInHost.ThisHost?.OnStartup(Application);
            stopWatch.Stop();
            WProdCloudLog.TrackPerformance(PerformanceMetric.addInStartUp, stopWatch.ElapsedMilliseconds);
        }

        public void OnShutdown()
        {
            try
            {
                // Ribbon shutdown runs before disposal; if either throws, the empty catch hides it
                // and the fields after it are not cleared.
                _ribbon.OnShutdown();
                _ribbon.Dispose();
                _ribbon = null;
                _addinCmdMgr = null;
                g_objIWExtensibility = null;
            }
            catch { }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // After OnShutdown the ribbon is already null, so this disposes only a ribbon that
            // shutdown did not reach.
            if (disposing && _ribbon != null)
            {
                _ribbon.Dispose();
                _ribbon = null;
            }
        }
    }
}

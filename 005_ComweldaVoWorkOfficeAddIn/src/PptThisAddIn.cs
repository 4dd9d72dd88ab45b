/*
 * Singleton holding the PowerPoint add-in's ribbon, command extensibility object, command manager
 * and application reference, which the ribbon factory, automation service and startup and shutdown
 * paths all share. CreateRibbonExtensibilityObject builds the ribbon and extensibility object when
 * they are missing and hands the ribbon to the current PowerPoint plug-in host.
 * RequestComAddInAutomationService then gets the command manager from that ribbon and creates the
 * plug-in host on its first call. OnStartup expects the ribbon to exist already, and OnShutdown
 * clears the cached objects so a later ribbon request builds new ones.
 */
using System;
using System.Diagnostics;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.iwExtensibility;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using Microsoft.Office.Tools;

using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public partial class PptThisAddIn: IDisposable
    {
        private IWAddinCommandExtensibility g_objIWExtensibility;
        protected WrapCommandsManager _addinCmdMgr;
        private PowerPoint.Application _application;

        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully published object written by
        /// another thread.
        /// </summary>
        private static volatile PptThisAddIn _instance;
        private static object syncRoot = new Object();
        protected CustomTaskPaneCollection _taskpaneCollection = null;

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check under syncRoot stops two threads that both saw null from each creating one.
        /// </summary>
        public static PptThisAddIn Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new PptThisAddIn();
                    }
                }
                return _instance;
            }
        }

        public pptRibbon Ribbon
        {
            get { return _ribbon; }
        }

        internal Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            try
            {
                if (_ribbon == null)
                {
                    _ribbon = new pptRibbon();
                }
                if (g_objIWExtensibility == null)
                {
                    g_objIWExtensibility = new WAddinCommandExtensibility();
                }
                // Only a host of PowerPointPlugInHost type receives the ribbon; if no host exists
                // yet, RequestComAddInAutomationService assigns it later.
                if (global::weldaVo.Work.Tools.WPlugInHost.ThisHost != null &&
                    global::weldaVo.Work.Tools.WPlugInHost.ThisHost is PowerPointPlugInHost)
                    ((PowerPointPlugInHost) global::weldaVo.Work.Tools.WPlugInHost.ThisHost).PowerPointRibbon =
                        _ribbon;
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, so the caller receives whatever ribbon
                // was created, possibly null.
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, "CreateRibbonExtensibilityObject");
            }
            return _ribbon;
        }

        protected Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibility()
        {
            return CreateRibbonExtensibilityObject();
        }

        internal IWAddinCommandExtensibility CommandExtensibility
        {
            get { return g_objIWExtensibility; }
        }


        public PowerPoint.Application Application
        {
            // Reads the VSTO add-in's application on first access and caches it; a value assigned
            // through the setter takes precedence.
            get { return _application ?? (_application = Globals.ThisAddIn.Application); }
            set { _application = value; }
        }

        #region add-ins APIs 

        public Object RequestComAddInAutomationService()
        {
            if (_addinCmdMgr == null)
            {
                // Runs only while no command manager is cached; after OnShutdown clears it, the
                // next call creates a new plug-in host.
                _addinCmdMgr = _ribbon.GetWrapCommandsManager();
                WPlugInHostFactory.CreatePowerPointPlugInHost(_addinCmdMgr.getWOptions(), true);
                if (_ribbon != null)
                    ((PowerPointPlugInHost) global::weldaVo.Work.Tools.WPlugInHost.ThisHost).PowerPointRibbon =
                        _ribbon;
            }

            return _addinCmdMgr;
        }

        public CustomTaskPaneCollection CustomTaskPanes
        {
            get
            {
                // When the VSTO add-in is not available, the last cached or assigned collection is
                // returned.
                if (Globals.ThisAddIn == null)
                {
                    return _taskpaneCollection;
                }
                return _taskpaneCollection = Globals.ThisAddIn.CustomTaskPanes;
            }
            set { _taskpaneCollection = value; }
        }

        #endregion

        #region start up and shutdown

        public void OnStartup()
        {
            // Times the ribbon and host startup together and reports the elapsed milliseconds as
            // the add-in start-up metric.
            Stopwatch _stopWatch = new Stopwatch();
            _stopWatch.Start();
            _ribbon.OnStartup();
            // The plug-in host may not exist yet, and the null-conditional call then skips host
            // startup.
            global::weldaVo.Work.Tools.WPlugInHost.ThisHost?.OnStartup(this.Application);
            _stopWatch.Stop();
            WProdCloudLog.TrackPerformance(PerformanceMetric.addInStartUp,_stopWatch.ElapsedMilliseconds);
        }

        public void OnShutdown()
        {
            try
            {
                _ribbon.OnShutdown();
                _ribbon.Dispose();
                _ribbon = null;
                _addinCmdMgr = null;
                // Exceptions during teardown are ignored, so shutdown never passes an error to its
                // caller.
                g_objIWExtensibility = null;
            }
            catch { }
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only managed cleanup is done, and the ribbon is set to null so a second Dispose or a
            // call after OnShutdown does nothing.
            if (disposing && _ribbon != null)
            {
                _ribbon.Dispose();
                _ribbon = null;
            }
        }

        #endregion
    }
}

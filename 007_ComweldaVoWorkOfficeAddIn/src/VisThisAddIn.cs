/*
 * Keeps one shared add-in object, created on first use, and connects the Visio ribbon to the
 * plug-in host. CreateRibbonExtensibilityObject builds the VRibbon and the command extensibility
 * object once, and gives the ribbon to the host if that host is a Visio host.
 * RequestComAddInAutomationService then takes the commands manager from that ribbon and uses its
 * options to create the Visio plug-in host. OnStartup needs the ribbon to exist already.
 * OnShutdown and Dispose release the ribbon, and OnShutdown also clears the cached objects so they
 * can be built again.
 */
using System;
using Microsoft.Office.Core;   // IRibbonExtensibility must come from here

using IWAddinInterfaces = Com.weldaVo.IWAddinInterfaces;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public partial class VisThisAddIn : IDisposable
    {
        private IWAddinInterfaces.IWAddinCommandExtensibility g_objIWExtensibility;

        protected WrapCommandsManager _addinCmdMgr;

        private Microsoft.Office.Interop.Visio.Application _application;

        private static object syncRoot = new object();
        private static volatile VisThisAddIn _instance;

        public static VisThisAddIn Instance
        {
            get
            {
                // Double-checked locking: the first check skips the lock once the instance exists,
                // and volatile makes a fully assigned instance visible to other threads.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (_instance == null)
                        { _instance = new VisThisAddIn(); }
                    }
                }
                return _instance;
            }
        }


        public VRibbon Ribbon
        {
            get
            {
                return _ribbon;
            }
        }

        internal IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            try
            {
                if (_ribbon == null)
                {
                    _ribbon = new VRibbon();
                    // The ribbon is linked only when the current host is a VisioPlugInHost; any
                    // other host, or no host, leaves it unlinked.
                    if (global::weldaVo.Work.Tools.WPlugInHost.ThisHost != null && global::weldaVo.Work.Tools.WPlugInHost.ThisHost is global::weldaVo.Work.Tools.VisioPlugInHost)
                        (global::weldaVo.Work.Tools.WPlugInHost.ThisHost as global::weldaVo.Work.Tools.VisioPlugInHost).VisioRibbon = _ribbon;

                }
                if (g_objIWExtensibility == null)
                    g_objIWExtensibility = new WAddinCommandExtensibility();
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed. The caller still gets _ribbon, which is
                // null if VRibbon construction failed.
                global::weldaVo.iwObjects.WProdCloudLog.PublishException(global::weldaVo.Utilities.ExceptionType.Unknown, exc, "CreateRibbonExtensibilityObject");
            }
            return _ribbon;
        }

        protected IRibbonExtensibility CreateRibbonExtensibility()
        {
            return CreateRibbonExtensibilityObject();
        }

        internal IWAddinInterfaces.IWAddinCommandExtensibility CommandExtensibility
        {
            get { return g_objIWExtensibility; }
        }

        public Microsoft.Office.Interop.Visio.Application VisApplication
        {
            get
            {
                // Read from Globals.ThisAddIn.Application only on first access. A value given to
                // the setter takes its place.
                if (_application == null)
                    _application = Globals.ThisAddIn.Application;
                return _application;
            }
            set { _application = value; }
        }

		public object RequestComAddInAutomationService()
		{
			if (_addinCmdMgr == null)
			{
				// Runs only on the first call, and later calls return the cached manager. The
				// plug-in host is created with its workers started.
				_addinCmdMgr = _ribbon.GetWrapCommandsManager();
                global::weldaVo.Work.Tools.WPlugInHostFactory.CreateVisioPlugInHost(_addinCmdMgr.getWOptions(), initWorkers: true);
                if (_ribbon != null)
                    (global::weldaVo.Work.Tools.WPlugInHost.ThisHost as global::weldaVo.Work.Tools.VisioPlugInHost).VisioRibbon = _ribbon;
			}
			return _addinCmdMgr;
		}

        public void OnStartup()
        {
            System.Diagnostics.Stopwatch s_timer = new System.Diagnostics.Stopwatch();
            s_timer.Start();
            // Throws if the ribbon was never created, so this must come after
            // CreateRibbonExtensibilityObject.
            _ribbon.OnStartup();
            global::weldaVo.Work.Tools.WPlugInHost.ThisHost?.OnStartup(VisApplication);
            s_timer.Stop();
            global::weldaVo.iwObjects.WProdCloudLog.TrackPerformance(global::weldaVo.iwObjects.PerformanceMetric.InitRibbon, s_timer.ElapsedMilliseconds);
        }

        public void OnShutdown()
        {
            try
            {
                // Shutdown runs before Dispose. Clearing the three fields lets the next ribbon
                // request and automation request rebuild them, and any failure is ignored.
                _ribbon.OnShutdown();
                _ribbon.Dispose();
                _ribbon = null;
                _addinCmdMgr = null;
                g_objIWExtensibility = null;
            }
            catch  
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // When disposing is false, nothing is released.
            if (disposing && _ribbon != null)
            {
                _ribbon.Dispose();
                _ribbon = null; 
            }
        }
    }
}

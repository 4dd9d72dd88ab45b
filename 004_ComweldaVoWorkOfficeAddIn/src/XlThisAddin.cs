/*
 * A lazy singleton that sits between Excel's VSTO entry class and the add-in's ribbon, command
 * wrapper and plug-in host. Excel first asks for the ribbon object, which is built here together
 * with a command extensibility object. Later it asks for the automation object, which is taken
 * from the ribbon and also used to create the Excel plug-in host. OnStartup times ribbon and host
 * start-up, and OnShutdown disposes the ribbon and clears the cached objects.
 */
using System;
using System.Diagnostics;
using Com.weldaVo.IWAddinInterfaces;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools;
using Excel = Microsoft.Office.Interop.Excel;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The Excel add-in behind its VSTO ThisAddIn, one per process: it makes the ribbon and the
    /// automation object Excel asks for, and starts and shuts the ribbon down with Excel.
    /// </summary>
    public class XlThisAddin : IDisposable
    {
        /// <summary>
        /// Built together with the ribbon, exposed only internally through CommandExtensibility,
        /// and cleared on shutdown.
        /// </summary>
        private IWAddinCommandExtensibility g_objIWExtensibility;
        protected WrapCommandsManager _addinCmdMgr;
        private XlRibbon _ribbon;

        /// <summary>
        /// Instance reads this outside the lock, so volatile is needed for the double-checked
        /// pattern below.
        /// </summary>
        private static volatile XlThisAddin _instance;
        private static readonly object syncRoot = new object();

        public static XlThisAddin Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check, under
                // the lock, stops two threads that both saw null from building two instances.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                            _instance = new XlThisAddin();
                    }
                }
                return _instance;
            }
        }

        public XlRibbon Ribbon
        {
            get { return _ribbon; }
        }

        public Excel.Application Application
        {
            // Null until the VSTO ThisAddIn has set Globals.ThisAddIn.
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
                // Each object is made only when missing, so repeated requests return the same
                // ribbon until shutdown clears it.
                if (_ribbon == null)
                {
                    _ribbon = new XlRibbon();
                }
                if (g_objIWExtensibility == null)
                {
                    g_objIWExtensibility = new WAddinCommandExtensibility();
                }
                // An existing Excel host is pointed at the ribbon here; a host created later gets
                // it in RequestComAddInAutomationService, so the link holds in either order.
                if (WPlugInHost.ThisHost is ExcelPlugInHost host)
                {
                    host.ExcelRibbon = _ribbon;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; Excel then gets whatever _ribbon
                // holds, which is null if the XlRibbon constructor threw.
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
                // Creates the Excel host from the wrapper's options and hands it the ribbon
                // straight away.
                WPlugInHostFactory.CreateExcelPlugInHost(_addinCmdMgr.getWOptions(), true).ExcelRibbon = _ribbon;
            }
            return _addinCmdMgr;
        }

        public void OnStartup()
        {
            // The measured time spans both ribbon and host start-up and is reported in
            // milliseconds.
            Stopwatch stopWatch = Stopwatch.StartNew();
            _ribbon.OnStartup();
            // Skipped when no plug-in host exists.
            WPlugInHost.ThisHost?.OnStartup(Application);
            stopWatch.Stop();
            WProdCloudLog.TrackPerformance(PerformanceMetric.addInStartUp, stopWatch.ElapsedMilliseconds);
        }

        public void OnShutdown()
        {
            try
            {
                // If any step throws, the empty catch hides it and the fields after that step stay
                // set.
                _ribbon.OnShutdown();
                _ribbon.Dispose();
                // With these cleared, a later ribbon or automation request builds new objects
                // instead of reusing disposed ones.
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
            // OnShutdown already disposes and clears the ribbon, so this only disposes a ribbon
            // that shutdown never reached.
            if (disposing && _ribbon != null)
            {
                _ribbon.Dispose();
                _ribbon = null;
            }
        }
    }
}

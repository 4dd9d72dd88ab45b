using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The class Office's add-in runtime loads for the Visio add-in (registered as
    /// weldaVo.VisioVstoAddIn.15): it hands Visio the ribbon and the automation object of
    /// <see cref="VisThisAddIn"/>, and starts and shuts that down with Visio.
    /// </summary>
    public class ThisAddIn : AddInBase
    {
        public ThisAddIn(Microsoft.Office.Interop.Visio.Application application)
            : base(() => application.ActiveWindow)
        {
            Application = application;
            Globals.ThisAddIn = this;
            VisThisAddIn.Instance.VisApplication = application;
            Startup += (sender, e) => VisThisAddIn.Instance.OnStartup();
            Shutdown += (sender, e) => VisThisAddIn.Instance.OnShutdown();
        }

        public Microsoft.Office.Interop.Visio.Application Application { get; }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return VisThisAddIn.Instance.CreateRibbonExtensibilityObject();
        }

        protected override object RequestComAddInAutomationService()
        {
            return VisThisAddIn.Instance.RequestComAddInAutomationService();
        }
    }
}

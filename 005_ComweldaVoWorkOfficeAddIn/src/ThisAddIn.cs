using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The class Office's add-in runtime loads for the PowerPoint add-in (registered as
    /// weldaVo.PowerPointVstoAddIn.15): it hands PowerPoint the ribbon and the automation object of
    /// <see cref="PptThisAddIn"/>, and starts and shuts that down with PowerPoint.
    /// </summary>
    public class ThisAddIn : AddInBase
    {
        public ThisAddIn(Microsoft.Office.Interop.PowerPoint.Application application)
            : base(() => application.ActiveWindow)
        {
            Application = application;
            Globals.ThisAddIn = this;
            PptThisAddIn.Instance.Application = application;
            Startup += (sender, e) => PptThisAddIn.Instance.OnStartup();
            Shutdown += (sender, e) => PptThisAddIn.Instance.OnShutdown();
        }

        public Microsoft.Office.Interop.PowerPoint.Application Application { get; }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return PptThisAddIn.Instance.CreateRibbonExtensibilityObject();
        }

        protected override object RequestComAddInAutomationService()
        {
            return PptThisAddIn.Instance.RequestComAddInAutomationService();
        }
    }
}

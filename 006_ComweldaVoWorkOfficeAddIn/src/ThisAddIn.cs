using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The class Office's add-in runtime loads for the Project add-in (registered as
    /// weldaVo.ProjectVstoAddIn.15): it hands Project the ribbon and the automation object of
    /// <see cref="PjThisAddIn"/>, and starts and shuts that down with Project.
    /// </summary>
    public class ThisAddIn : AddInBase
    {
        public ThisAddIn(Microsoft.Office.Interop.MSProject.Application application)
            : base(() => application.ActiveWindow)
        {
            Application = application;
            Globals.ThisAddIn = this;
            Startup += (sender, e) => PjThisAddIn.Instance.OnStartup();
            Shutdown += (sender, e) => PjThisAddIn.Instance.OnShutdown();
        }

        public Microsoft.Office.Interop.MSProject.Application Application { get; }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return PjThisAddIn.Instance.CreateRibbonExtensibilityObject();
        }

        protected override object RequestComAddInAutomationService()
        {
            return PjThisAddIn.Instance.RequestComAddInAutomationService();
        }
    }
}

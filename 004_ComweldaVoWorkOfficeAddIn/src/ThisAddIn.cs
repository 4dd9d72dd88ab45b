using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The class Office's add-in runtime loads for the Excel add-in (registered as
    /// weldaVo.ExcelVstoAddIn.15): it hands Excel the ribbon and the automation object of
    /// <see cref="XlThisAddin"/>, and starts and shuts that down with Excel.
    /// </summary>
    public class ThisAddIn : AddInBase
    {
        public ThisAddIn(Microsoft.Office.Interop.Excel.Application application)
            : base(() => application.ActiveWindow)
        {
            Application = application;
            Globals.ThisAddIn = this;
            Startup += (sender, e) => XlThisAddin.Instance.OnStartup();
            Shutdown += (sender, e) => XlThisAddin.Instance.OnShutdown();
        }

        public Microsoft.Office.Interop.Excel.Application Application { get; }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return XlThisAddin.Instance.CreateRibbonExtensibilityObject();
        }

        protected override object RequestComAddInAutomationService()
        {
            return XlThisAddin.Instance.RequestComAddInAutomationService();
        }
    }
}

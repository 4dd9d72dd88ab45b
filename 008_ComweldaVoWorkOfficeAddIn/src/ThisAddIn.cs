using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The class Office's add-in runtime loads for the Word add-in (registered as
    /// weldaVo.WordVstoAddIn.15): it hands Word the ribbon and the automation object of
    /// <see cref="WdThisAddIn"/>, and starts and shuts that down with Word.
    /// </summary>
    public class ThisAddIn : AddInBase
    {
        public ThisAddIn(Microsoft.Office.Interop.Word.Application application)
            : base(() => application.Documents.Count > 0 ? application.ActiveWindow : null)
        {
            Application = application;
            Globals.ThisAddIn = this;
            Startup += (sender, e) => WdThisAddIn.Instance.OnStartup();
            Shutdown += (sender, e) => WdThisAddIn.Instance.OnShutdown();
        }

        public Microsoft.Office.Interop.Word.Application Application { get; }

        protected override IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return WdThisAddIn.Instance.CreateRibbonExtensibilityObject();
        }

        protected override object RequestComAddInAutomationService()
        {
            return WdThisAddIn.Instance.RequestComAddInAutomationService();
        }
    }
}

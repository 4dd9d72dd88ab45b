namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>The PowerPoint add-in's ribbon, made on Office's first request for it.</summary>
    public partial class PptThisAddIn
    {
        private pptRibbon _ribbon;
    }
}

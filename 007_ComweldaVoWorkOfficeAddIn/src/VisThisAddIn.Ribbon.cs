namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>The Visio add-in's ribbon, made on Office's first request for it.</summary>
    public partial class VisThisAddIn
    {
        private VRibbon _ribbon;
    }
}

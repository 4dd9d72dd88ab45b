namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>The PowerPoint ribbon's add-in, the connection to PowerPoint's events it makes at start-up, and whether PowerPoint compares presentations (asked once a process).</summary>
    public partial class pptRibbon
    {
        private PptThisAddIn _pptThisAddIn;
        private ConnectPowerPoint _connectHost;
        private static bool? _isCompareSupported;
    }
}

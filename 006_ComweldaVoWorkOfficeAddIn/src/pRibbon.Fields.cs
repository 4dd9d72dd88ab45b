namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>The Project ribbon's add-in and the connection to Project's events it makes at start-up.</summary>
    public partial class pRibbon
    {
        private PjThisAddIn _pjThisAddIn;
        private ConnectProject _connectHost;
    }
}

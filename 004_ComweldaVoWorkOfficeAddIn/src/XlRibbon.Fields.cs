namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>The Excel ribbon's add-in and the connection to Excel's events it makes at start-up.</summary>
    public partial class XlRibbon
    {
        private XlThisAddin _xlThisAddin;
        private ConnectExcel _connectHost;
    }
}

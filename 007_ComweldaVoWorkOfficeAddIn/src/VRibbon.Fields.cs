using System.Windows.Forms;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The Visio ribbon's add-in, the connection to Visio's events it makes at start-up, and its
    /// panes: Visio has no task panes of the add-in runtime, so the document page and the
    /// application pane are controls set into an anchor window of Visio's, the last one kept.
    /// </summary>
    public partial class VRibbon
    {
        private VisThisAddIn _visThisAddIn;
        private ConnectVisio _connectHost;
        private DocWebControl _webControl;
        private UserControl _appControl;
        private Microsoft.Office.Interop.Visio.Window _currentTaskPane;
    }
}

using System.Windows.Forms;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>The update bar pane ("weldaVo.AddinUpdatesInfo"): fills the pane the add-in hands in ("ParentControl") with the update bar.</summary>
    public class WAddinUpdatesInfo : WAddinCommand
    {
        protected override int ExecuteCommand()
        {
            if (!(ContextItems.ObjectByName("ParentControl") is Control host))
            {
                return 1;
            }
            host.Controls.Clear();
            host.Controls.Add(new WUpdatesInfoControl { Dock = DockStyle.Fill });
            ContextItems.Add("weldaVo.OfflineDocumentCount", 1);
            return 0;
        }
    }
}

using System.Windows.Forms;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The links-to-files pane and banner ("weldaVo.EditLinksToFiles", "weldaVo.LinksToFilesBanner"):
    /// available for a server document; in the pane (the "ParentControl" the
    /// add-in hands in) it shows how many of the document's links point to server documents.
    /// </summary>
    public class WAddinEditLinksToFiles : WAddinFileCommand
    {
        protected override int ExecuteCommand()
        {
            int links = 0;
            if ((ActiveFile as IWAddinFileCache)?.CachedOfficeDocument is IWOleLinkHandler handler && handler.ContainsOleLink(ActiveDocument, out IWOleLinkCounts counts))
            {
                links = counts.TotalWeldavoLinks();
            }
            if (ContextItems.ObjectByName("ParentControl") is Control host)
            {
                host.Controls.Clear();
                host.Controls.Add(new Label { Name = "LinkCount", Text = links.ToString(), AutoSize = true });
            }
            return 0;
        }
    }
}

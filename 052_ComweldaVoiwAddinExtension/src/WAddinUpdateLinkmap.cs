using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The link map of a saved document ("weldaVo.AddinUpdateLinkmap"): a document that holds links
    /// to server documents is marked as a linking document ("content_type" 5) in its local copy's
    /// record, and an unmarked one without such links loses the mark.
    /// </summary>
    public class WAddinUpdateLinkmap : WAddinFileCommand
    {
        protected override int ExecuteCommand()
        {
            if (!((ActiveFile as IWAddinFileCache)?.CachedOfficeDocument is IWOleLinkHandler handler))
            {
                return 1;
            }
            IWDocument document = ActiveDocument;
            bool links = handler.ContainsOleLink(document, out IWOleLinkCounts counts) && counts.TotalWeldavoLinks() > 0;
            if (links == (document.content_type == "5"))
            {
                return 0;
            }
            if (links)
            {
                document.content_type = "5";
                document.SetAsWorkOleLinkDocument();
            }
            else
            {
                document.content_type = string.Empty;
                document.SetAsNormalDocument();
            }
            WDocProfileManager.WriteDocumentProfile(document, document.FilePath);
            return 0;
        }
    }
}

using System.Collections;
using System.IO;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// The picture of a server document for a ribbon or backstage image ("weldaVo.GetRenderedImage"):
    /// the document ("weldaVo.SelectedWObject") is fetched read-only and its file named in
    /// "weldaVo.Render.FileFullNames".
    /// </summary>
    public class WAddinGetPreviewImage : WAddinCommand
    {
        protected override int ExecuteCommand()
        {
            IWDocument document = ToDocument(ContextItems.ObjectByName("weldaVo.SelectedWObject"));
            if (document == null)
            {
                return 1;
            }
            string path = Fetch(document, true).FullName;
            ContextItems.Add("weldaVo.Render.FileFullNames", new ArrayList { path });
            return File.Exists(path) ? 0 : 1;
        }
    }
}

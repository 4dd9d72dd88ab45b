using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>Downloads documents to their local copies without opening them; the paths are the extended data.</summary>
    public class WFileDownloadCmd : WDocumentCommand
    {
        protected override void Run(IList<IWDocument> documents)
        {
            var paths = new List<string>();
            foreach (IWDocument document in documents)
            {
                paths.Add(Download(document));
            }
            SetExtendedData(paths);
        }
    }
}

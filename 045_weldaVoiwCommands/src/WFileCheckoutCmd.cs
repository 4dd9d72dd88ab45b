using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Checks documents out to this machine: each is downloaded to its local copy and locked
    /// there. The paths of the copies are the extended data.
    /// </summary>
    public class WFileCheckoutCmd : WDocumentCommand
    {
        protected override void Run(IList<IWDocument> documents)
        {
            var paths = new List<string>();
            foreach (IWDocument document in documents)
            {
                string path = Download(document);
                CheckOut(document, path);
                paths.Add(path);
            }
            SetExtendedData(paths);
        }
    }
}

using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>
    /// Mail merge, step 2 ("weldaVo.WorkSiteSelectDataSource"): a server document (given by the
    /// caller or chosen in the picker) is fetched read-only and becomes the data source of the
    /// active Word document's merge.
    /// </summary>
    public class WAddinMailMergeDataSource : WAddinMailMergeMainDocument
    {
        protected override int ExecuteCommand()
        {
            List<IWDocument> documents = SelectDocuments();
            if (documents == null || documents.Count == 0)
            {
                return 1;
            }
            ActiveWordDocument.MailMerge.OpenDataSource(Fetch(documents[0], true).FullName);
            return 0;
        }
    }
}

using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    /// <summary>
    /// Requests to file whole mail folders.
    /// </summary>
    public interface IFolderInfo
    {
        List<CFolderInfo> GetFoldersRequests(Hashtable htParams);

        int InsertFolderInfo(CFolderInfo oFolderInfo);

        bool UpdateFolderInfo(Hashtable htParams);
    }
}

/*
 * Declares how links between mail folders and work folders are added, changed, listed and removed.
 */
using System.Collections.Generic;

namespace TORDETOR
{
    /// <summary>
    /// Mail folders linked to work folders.
    /// </summary>
    public interface ILinkFolders
    {
        bool InsertLinkFolder(string sFolderEntryID, string sStoreEntryID, string sFolderName, string sDatabaseName, string sFolderID, long serverSID);

        /// <summary>
        /// Takes sFolderID before sDatabaseName, the reverse of InsertLinkFolder, so callers must
        /// follow each signature's order.
        /// </summary>
        bool UpdateLinkFolder(string sFolderEntryID, string sStoreEntryID, string sFolderName, string sFolderID, string sDatabaseName, long serverSID);

        List<CLinkFolder> GetLinkFolders(string sDatabaseName);

        List<CLinkFolder> GetLinkFolder(string sFolderID);

        bool DeleteLinkFolders(string sDatabaseName, string sFolderID, string strOutlookFolderID);
    }
}

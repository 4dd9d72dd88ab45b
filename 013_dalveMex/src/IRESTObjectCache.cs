/*
 * Contract for a folder and client-matter cache. Its Get methods return a bool, give the folder
 * through an out parameter, and take a client.
 */
using weldaVo.IWInterfaces;

namespace dalveMex
{
    public interface IRESTObjectCache
    {
        bool GetFolder(IiClientV2 client, string ID, out IWFolder folder);
        bool GetWorkspace(IiClientV2 client, string ID, out IWFolder folder);
        void AddFolder(string ID, IWFolder folder);
        void AddFolders(IWObjects folders);
        void AddClientMatter(string folderID, IWProfile profile);
        void AddClientMatter(IWWorkspace workspace);
    }
}

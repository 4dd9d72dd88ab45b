using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;


namespace dalveMex
{ 
    /// <summary>
    ///     Caches profile/clim.no and relative data as opened by the user.
    /// </summary>
    public class RESTObjectCache : IRESTObjectCache
    {
        #region Folder

        private FolderCache folderCache = new FolderCache();
        private ClientMatterCache clientMatterCache = new ClientMatterCache();

        public bool GetFolder(IiClientV2 client, string ID, out IWFolder folder)
        {
            Log.TraceEnter();
            bool bStatus = folderCache.GetFolder(client, ID, out folder);
            // The profile is applied first. The workspace alias is then added so that later
            // folders in the same workspace inherit the profile.
            clientMatterCache.SetClientMatterOnFolder(folder);
           
            //work around for the defect (ATM-134): CM doesn't come in the folder response when CM exists on a workspace
            clientMatterCache.AddClientMatterForWorkspace(folder);

            Log.TraceExit();
            return bStatus;
        }

        public bool GetWorkspace(IiClientV2 client, string ID, out IWFolder folder)
        {
            Log.TraceEnter();
            bool bStatus = folderCache.GetWorkspace(client, ID, out folder);
            clientMatterCache.SetClientMatterOnFolder(folder);
          
            //work around for the defect (ATM-134): CM doesn't come in the folder response when CM exists on a workspace
            clientMatterCache.AddClientMatterForWorkspace(folder);
           
            Log.TraceExit();
            return bStatus;
        }

        /// <summary>
        /// The first entry for an ID stays in the cache; later adds are ignored.
        /// </summary>
        public void AddFolder(string ID, IWFolder folder)
        {
            folderCache.AddFolder(ID, folder);
        }

        public void AddFolders(IWObjects folders)
        {
            if (folders != null)
            {
                foreach (var item in folders)
                {
                    // Non-folder items in the collection are skipped.
                    IWFolder folder = item as IWFolder;
                    if (folder != null)
                    {
                        AddFolder(folder.ID, folder);
                    }
                }
            }
        }

        #endregion Folder

        #region ClientMatter

        public void AddClientMatter(string folderID, IWProfile profile)
        {
            clientMatterCache.AddClientMatter(folderID, profile);
        }

        public void AddClientMatter(IWWorkspace workspace)
        {
            clientMatterCache.AddClientMatter(workspace);
        }
        #endregion
    }
}

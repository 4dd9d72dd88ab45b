/*
 * Serves folder and workspace objects by ID, answering from an in-memory cache first and otherwise
 * fetching over REST and caching the result. Folders and workspaces share one cache keyed by ID,
 * so an ID fetched as a workspace is later returned by GetFolder too, and the reverse. When no
 * client is passed, one is looked up from the object ID. Exceptions in the public getters are
 * logged as fatal and turned into a false result.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System;

namespace dalveMex
{
    public class FolderCache
    {
        private ThreadSafeDictionary<IWFolder> folderCache = new ThreadSafeDictionary<IWFolder>();

        public bool GetFolder(IiClientV2 client, string ID, out IWFolder folder)
        {
            // Assigned before the try so the out value is null on the exception path as well as on
            // a miss.
            folder = null;
            try
            {
                if (folderCache.TryGetValue(ID, out folder))
                {
                    return true;
                }
                return GetFolderFromRest(client, ID, out folder);
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Fatal, ex, ex.Message);
                return false;
            }
        }

        public bool GetWorkspace(IiClientV2 client, string ID, out IWFolder folder)
        {
            folder = null;
            try
            {
                if (folderCache.TryGetValue(ID, out folder))
                {
                    return true;
                }
                return GetWorkspaceFromRest(client, ID, out folder);
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Fatal, ex, ex.Message);
            }
            return false;
        }

        private bool GetFolderFromRest(IiClientV2 client, string ID, out IWFolder folder)
        {
            Log.TraceEnter();
            bool bStatus = false;
            folder = null;
            // A null client is resolved from the object ID, so callers may pass null and still
            // reach the server that owns the object.
            if (client == null)
            {
                client = ConnectionMgr.GetRestClientByObjectID(ID);
            }
            if (client != null && !string.IsNullOrEmpty(ID))
            {
                string strError = string.Empty;
                // The status is true only when the call returns 0. Whatever folder comes back is
                // passed to AddFolder, which skips only a null folder or an ID already cached.
                bStatus = client.GetDmsFolder(new WObject(null, ID), "EMM.014", out folder, ref strError) == 0;
                AddFolder(ID, folder);
            }
            Log.TraceExit();
            return bStatus;
        }

        private bool GetWorkspaceFromRest(IiClientV2 client, string ID, out IWFolder folder)
        {
            Log.TraceEnter();
            bool bStatus = false;
            folder = null;
            if (client == null)
            {
                client = ConnectionMgr.GetRestClientByObjectID(ID);
            }
            if (client != null && !string.IsNullOrEmpty(ID))
            {
                string strError = string.Empty;
                IWWorkspace fw;
                bStatus = client.GetWorkspace(new WObject(null, ID), out fw, ref strError) == 0;
                AddFolder(ID, fw);
                // Only a non-null workspace is copied into the out folder, so a failed call leaves
                // it null.
                if (fw != null)
                {
                    folder = fw;
                }
            }
            Log.TraceExit();
            return bStatus;
        }

        public void AddFolder(string ID, IWFolder folder)
        {
            Log.TraceEnter();
            // First entry wins: an ID already cached is never overwritten, so fetching the same ID
            // again does not refresh the stored object.
            if(!string.IsNullOrEmpty(ID) && !this.folderCache.ContainsKey(ID) && folder != null)
            {
                this.folderCache.Add(ID, folder);
            }
            Log.TraceExit();

        }
    }
}

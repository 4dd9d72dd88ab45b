/*
 * Keeps one client-matter profile per folder or workspace ID and copies it onto folder objects
 * that arrive without one. Entries are write-once: an ID already present is never replaced, and
 * IDs compare case-insensitively through the shared dictionary. A folder is matched first by its
 * own ID, then by its workspace ID. AddClientMatterForWorkspace copies a folder's cached profile
 * under its workspace ID, so other folders of that workspace can find it later.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace dalveMex
{
    public class ClientMatterCache
    {
        /// <summary>
        ///     Cache table having client matter (associated with workspace/folders in row)
        /// </summary>
        private ThreadSafeDictionary<IWProfile> dictionary = new ThreadSafeDictionary<IWProfile>();
       
        public void AddClientMatter(string folderID, IWProfile profile)
        {
            // Empty IDs and null profiles are dropped, and the first profile stored for an ID
            // wins; a second call with the same ID leaves the cached entry as it was.
            if (!string.IsNullOrEmpty(folderID) && !Contains(folderID) && profile != null)
            {
                dictionary.Add(folderID, profile);
            }
        }

        public void AddClientMatter(IWWorkspace workspace)
        {
            if(workspace != null)
            {
                // The workspace's own ID becomes the key, so folders whose Workspace_ID matches it
                // can later inherit this profile through SetClientMatterOnFolder.
                AddClientMatter(workspace.ID, workspace?.GetProfile());
            }
        }

        public bool TryGetClientMatter(string folderID, out IWProfile cm)
        {
            return this.dictionary.TryGetValue(folderID, out cm);
        }

        public bool Contains(string ID)
        {
            return !string.IsNullOrEmpty(ID) && dictionary.ContainsKey(ID);
        }

        public void SetClientMatterOnFolder(IWFolder folder)
        {
            if (folder != null)
            {
                // A folder's own entry takes precedence over its workspace's entry. The workspace
                // fallback is only reachable for WFolder instances, since only they expose
                // Workspace_ID.
                if (Contains(folder.ID))
                {
                    _SetClientMatterOnFolder(folder.ID, folder);
                }
                else if (folder is WFolder fd && !string.IsNullOrEmpty(fd.Workspace_ID) && Contains(fd.Workspace_ID))
                {
                    _SetClientMatterOnFolder(fd.Workspace_ID, folder);
                }
            }
        }

        private void _SetClientMatterOnFolder(string sourceID, IWFolder targetfolder)
        {
            IWProfile cm;
            if (TryGetClientMatter(sourceID, out cm) && targetfolder != null)
            {
                targetfolder.ApplyProfile(cm);
            }
        }

        /// <summary>
        /// Work around for the defect (ATM-134): CM doesn't come in the folder response when CM exists on a workspace.
        /// This work around updates the cache to have the workspace ID as another entry.
        /// </summary>
        public void AddClientMatterForWorkspace(IWFolder folder)
        {
            WFolder fd = folder as WFolder;
            IWProfile cm;
            // This needs the folder's own profile to be cached and the workspace to have none yet.
            // For example, folder F1 in workspace W1 with cached profile P adds W1 → P, after
            // which other folders of W1 resolve to P.
            if (fd != null && !string.IsNullOrEmpty(fd.Workspace_ID) && Contains(fd.ID) 
                && !Contains(fd.Workspace_ID) && (dictionary.TryGetValue(fd.ID, out cm)) && cm != null)
            {
                dictionary.Add(fd.Workspace_ID, cm);
            }
        }
    }
}

/*
 * Groups filing folders into lists keyed by server display name and store entry id, so a caller
 * can later fetch one store's folders through GetMappedFolderListsForStore. The two add methods
 * differ only in how a folder's store is chosen. UpdateMappedFoldersForAllStores afterwards prunes
 * whole store keys. GetInstance always returns a new, empty map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;

namespace iwWCS
{
    /// <summary>
    /// The linked folders per server and store when other mailboxes' linked folders are processed:
    /// each folder is kept, once, under the store it lives in (its store_entryid).
    /// </summary>
    public class MappedFoldersMailboxDictionary : IMappedFoldersMailboxDictionary
    {
        /// <summary>
        /// Item1 is the server's display name and Item2 the store entry id; Tuple compares by
        /// value, so the same pair always finds the same list.
        /// </summary>
        private readonly Dictionary<Tuple<string, string>, List<IWFilingFolder>> _mapLinkedFolderLists = new Dictionary<Tuple<string, string>, List<IWFilingFolder>>();

        public static IMappedFoldersMailboxDictionary GetInstance()
        {
            return new MappedFoldersMailboxDictionary();
        }

        /// <summary>Folders of the primary user: those of stores not open here go with the current store.</summary>
        public void AddToPrimaryStore(Dictionary<string, string> stStoreUsers, string sCurrentStore, IWWeldaVoServer server, string sWorkSiteUserId, IWObjects mappedFolders)
        {
            foreach (IWFilingFolder folder in MappedFoldersMailbox.GetFilingFoldersArrayFromIWObjects(mappedFolders))
            {
                // The == true treats a null map as no open stores, so a folder with no store id or
                // a store not open here goes under sCurrentStore.
                bool bOpenStore = !string.IsNullOrEmpty(folder.store_entryid) && stStoreUsers?.ContainsKey(folder.store_entryid) == true;
                Add(server.Display_name, bOpenStore ? folder.store_entryid : sCurrentStore, folder);
            }
        }

        public void AddMappedFoldersToStores(IWWeldaVoServer server, string sWorkSiteUserId, IWObjects mappedFolders)
        {
            foreach (IWFilingFolder folder in MappedFoldersMailbox.GetFilingFoldersArrayFromIWObjects(mappedFolders))
            {
                // Unlike AddToPrimaryStore, a folder without a store id is dropped rather than
                // given a default store.
                if (!string.IsNullOrEmpty(folder.store_entryid))
                {
                    Add(server.Display_name, folder.store_entryid, folder);
                }
            }
        }

        /// <summary>Drops the folders of stores that are neither open here nor hold other users' folders.</summary>
        public void UpdateMappedFoldersForAllStores(Dictionary<string, string> stStoreUsers, IOtherUsersStoreList oOtherUsersStoreList)
        {
            // ToList copies the keys, so removing entries does not break the enumeration.
            foreach (var key in _mapLinkedFolderLists.Keys.ToList())
            {
                // A key is kept if either source names its store; a null source counts as not
                // naming it.
                if (stStoreUsers?.ContainsKey(key.Item2) != true && oOtherUsersStoreList?.IsThisStoreInOtherUsers(key.Item2) != true)
                {
                    _mapLinkedFolderLists.Remove(key);
                }
            }
        }

        public IWFilingFolder[] GetMappedFolderListsForStore(string sServerName, string sCurrentStore)
        {
            // Returns null, not an empty array, when the pair has no list; otherwise a new array,
            // so callers cannot change the stored list.
            return _mapLinkedFolderLists.TryGetValue(Tuple.Create(sServerName, sCurrentStore), out List<IWFilingFolder> folders) ? folders.ToArray() : null;
        }

        private void Add(string sServerName, string sStore, IWFilingFolder folder)
        {
            var key = Tuple.Create(sServerName, sStore);
            if (!_mapLinkedFolderLists.TryGetValue(key, out List<IWFilingFolder> folders))
            {
                _mapLinkedFolderLists[key] = folders = new List<IWFilingFolder>();
            }
            // Only a folder whose folder_entryid and folder_id both match, ignoring case, counts
            // as a duplicate; the same entry id with another folder id is added.
            if (!folders.Any(f => string.Equals(f.folder_entryid, folder.folder_entryid, StringComparison.OrdinalIgnoreCase)
                && string.Equals(f.folder_id, folder.folder_id, StringComparison.OrdinalIgnoreCase)))
            {
                folders.Add(folder);
            }
        }
    }
}

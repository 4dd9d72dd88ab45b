using System;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace iwWCS
{
    /// <summary>
    /// The users of shared mailboxes whose linked folders were read for a store other than their
    /// own, and the stores those folders live in.
    /// </summary>
    public class OtherUsersStoreList : IOtherUsersStoreList
    {
        private readonly Dictionary<string, HashSet<string>> _mapStoresOfUser = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A new, empty list each call, as the connector keeps one per run.</summary>
        public static IOtherUsersStoreList GetInstance()
        {
            return new OtherUsersStoreList();
        }

        public void AddUser(string sUser, IWObjects mappedFolders)
        {
            if (string.IsNullOrEmpty(sUser) || mappedFolders == null)
            {
                return;
            }
            if (!_mapStoresOfUser.TryGetValue(sUser, out HashSet<string> stores))
            {
                _mapStoresOfUser[sUser] = stores = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }
            foreach (object o in mappedFolders)
            {
                if (o is IWFilingFolder folder && !string.IsNullOrEmpty(folder.store_entryid))
                {
                    stores.Add(folder.store_entryid);
                }
            }
        }

        public bool IsThisStoreInOtherUsers(string sStoreID)
        {
            foreach (HashSet<string> stores in _mapStoresOfUser.Values)
            {
                if (stores.Contains(sStoreID))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

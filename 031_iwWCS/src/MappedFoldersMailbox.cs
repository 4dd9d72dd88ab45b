/*
 * Keeps the linked filing folders found for each server and store, and returns them for filing.
 * When other-mailbox processing is off, folders are kept here as arrays keyed by server display
 * name plus store id, and the first set added for a key is kept. When it is on, every add is
 * passed to a mailbox dictionary object, which then also answers lookups. GetInstance returns a
 * new instance each time, so stored folders are visible only through the instance that added them.
 */
using weldaVo.IWInterfaces;
using System;
using System.Collections.Generic;
using weldaVo.Utilities;
using dalveMex;
using weldaVo.iwObjects;
using Log = weldaVo.Utilities.Log;

namespace iwWCS
{
    public class MappedFoldersMailbox : IMappedFoldersMailbox
    {
        public MappedFoldersMailbox()
        {
        }

        public static IMappedFoldersMailbox GetInstance()
        {
            return new MappedFoldersMailbox();
        }

        /// <summary>
        /// returns array of IWFilingFolders from IWObject
        /// </summary>
        public static IWFilingFolder[] GetFilingFoldersArrayFromIWObjects(IWObjects mappedFolders)
        {
            // The result is never null. Null input or an exception gives an empty array.
            List<IWFilingFolder> filingFolders = new List<IWFilingFolder>();
            try
            {
                if(mappedFolders != null)
                {
                    foreach (object openObj in mappedFolders)
                    {
                        // Items that aren't filing folders are skipped.
                        IWFilingFolder filingFolder = openObj as IWFilingFolder;
                        if (filingFolder != null)
                        {
                            filingFolders.Add(filingFolder);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exp, exp.Message);
            }
            return filingFolders.ToArray();
        }

        /// <summary>
        /// adds mapped folders to the store which is used in the current filing.
        /// </summary>
        public void AddToPrimaryStore(Dictionary<string, string> stStoreUsers, string sCurrentStore, IWWeldaVoServer server, string sWorkSiteUserId, IWObjects mappedFolders)
        {
            Log.TraceEnter();
            // Empty input stores nothing, so later lookups for that store fall through to the
            // dictionary.
            if (mappedFolders == null || mappedFolders.Count <= 0)
            {
                Log.Debug("AddToMappedFoldersLists: mappedFolders is null or empty");
                Log.TraceExit();
                return;
            }
            // For now supporting this only for primary mailbox or primary store.
            if (!ConfigFileReader.ProcessOtherMailboxLinkedFolders)
            {
                // For example, server "SRV" and store id "ABC" give "SRVABC". The key is
                // case-sensitive, unlike the connector's cache key.
                string sKey = server.Display_name + sCurrentStore;
                IWFilingFolder[] filingFolders = GetFilingFoldersArrayFromIWObjects(mappedFolders);
                // The first set stored for a key is kept, and later adds for that server and store
                // are ignored.
                if (!_mapLinkedFolderLists.ContainsKey(sKey))
                {
                    _mapLinkedFolderLists[sKey] = filingFolders;
                }
            }
            else
            {
                // The null-conditional call does nothing if the dictionary instance is null.
                _oMappedFoldersMailboxDictionary?.AddToPrimaryStore(stStoreUsers, sCurrentStore, server, sWorkSiteUserId, mappedFolders);
            }
            Log.TraceExit();
        }
        /// <summary>
        /// Adds Mapped Folders to store.
        /// </summary>
        public void AddMappedFoldersToStores(string sCurrentStore, IWWeldaVoServer server, string sWorkSiteUserId, IWObjects mappedFolders)
        {
            Log.TraceEnter();
            if (mappedFolders == null || mappedFolders.Count <= 0)
            {
                Log.Debug("AddToMappedFoldersLists: mappedFolders is null or empty");
                Log.TraceExit();
                return;
            }
            // For now supporting this only for primary mailbox or primary store.
            if (!ConfigFileReader.ProcessOtherMailboxLinkedFolders)
            {
                string sKey = server.Display_name + sCurrentStore;
                IWFilingFolder[] filingFolders = GetFilingFoldersArrayFromIWObjects(mappedFolders);
                if (!_mapLinkedFolderLists.ContainsKey(sKey))
                {
                    _mapLinkedFolderLists[sKey] = filingFolders;
                }
            }
            else
            {
                // Unlike the primary-store path, the store id is not passed to the dictionary
                // here.
                _oMappedFoldersMailboxDictionary?.AddMappedFoldersToStores(server, sWorkSiteUserId, mappedFolders);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// updates mapped folders for all stores.
        /// </summary>
        public void UpdateMappedFoldersForAllStores(Dictionary<string, string> stStoreUsers, IOtherUsersStoreList oOtherUsersStoreList)
        {
            Log.TraceEnter();
            // Only the dictionary holds cross-store data, so this does nothing if the dictionary
            // instance is null.
            _oMappedFoldersMailboxDictionary?.UpdateMappedFoldersForAllStores(stStoreUsers, oOtherUsersStoreList);
            Log.TraceExit();
        }

        /// <summary>
        /// Gets mapped folders for given Store and Server.
        /// </summary>
        public IWFilingFolder[] GetMappedFolderListsForStore(string sServerName, string sCurrentStore)
        {
            IWFilingFolder[] arrLinkedFolders = null;
            string sKey = sServerName + sCurrentStore;
            // True only when both parts are null or empty, since concatenating null gives an empty
            // string.
            if(string.IsNullOrEmpty(sKey))
            {
                return arrLinkedFolders;
            }
            // With processing off but no entry for the key, the lookup still falls back to the
            // dictionary.
            if (!ConfigFileReader.ProcessOtherMailboxLinkedFolders && _mapLinkedFolderLists.ContainsKey(sKey))
            {
                arrLinkedFolders = _mapLinkedFolderLists[sKey];
            }
            else
            {
                arrLinkedFolders = _oMappedFoldersMailboxDictionary?.GetMappedFolderListsForStore(sServerName, sCurrentStore);
            }
            return arrLinkedFolders;
        }
        /// <summary>
        /// Used only while other-mailbox processing is off. The map is never cleared, so each key
        /// keeps its first set.
        /// </summary>
        private Dictionary<string, IWFilingFolder[]> _mapLinkedFolderLists = new Dictionary<string, IWFilingFolder[]>();
        private IMappedFoldersMailboxDictionary _oMappedFoldersMailboxDictionary = MappedFoldersMailboxDictionary.GetInstance();
    }
}

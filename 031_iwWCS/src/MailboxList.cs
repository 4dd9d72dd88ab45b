/*
 * Builds maps from mail store entry ID to the work user that owns the store, for the thread that
 * runs the jobs. In mapped-folder runs it walks the session's stores and asks the online servers'
 * REST services for each store owner once, caching the answer. Shared stores whose owner is not
 * found are handed to the shared-mailbox users list. Store IDs queued by AddToReprocess sit in two
 * static lists, one for dirty folders and one for mapped folders, and the reprocess modes drain
 * them, keeping only IDs already in the cache. Dirty-folder runs return just the default store
 * with an empty user. Errors are logged, and the caller gets a partial or empty map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using weldaVo.Utilities;
using weldaVo.iwObjects;

using Interop.MIVONOR;
using weldaVo.IWInterfaces;
using seldeRel;
using dalveMex;

namespace iwWCS
{
    //The MailboxList provides the mail stores and their owners to the thread that is running the jobs.

    public class MailboxList : IMailboxList
    {
        /// <summary>
        /// Caches store entry ID to work user ID for this instance. An empty user is cached too, so
        /// a store whose owner could not be found is not looked up again.
        /// </summary>
        private readonly Dictionary<string, string> m_mapStoreUsers = new Dictionary<string, string>(5);
        protected MailboxList()
        {        
        }

        /// <summary>
        /// Each call builds a new instance with an empty owner cache. The reprocess queues and the
        /// shared-mailbox users list are static, so every instance shares them.
        /// </summary>
        public static IMailboxList GetInstance()
        {          
            return new MailboxList();
        }

        public ISharedMailboxUsersList GetSharedMailboxUsersList()
        {
            return _oSharedMailboxUsersList;
        }

        /// <summary>
        /// The flag picks the queue, and an ID already queued is not added a second time.
        /// </summary>
        public void AddToReprocess(bool bProcessDirtyFolders, string sStoreID)
        {
            if (bProcessDirtyFolders == true)
            {
                if (_listReprocessForDirtyFolders.Contains(sStoreID) == false)
                {
                    _listReprocessForDirtyFolders.Add(sStoreID);
                }
            }
            else
            {
                if (_listReprocessMappedFolders.Contains(sStoreID) == false)
                {
                    _listReprocessMappedFolders.Add(sStoreID);
                }
            }
        }

        public bool IsAnyStoreNeedsToReProcess(bool bDirtyFolder)
        {
            if (bDirtyFolder)
            {
                return (_listReprocessForDirtyFolders.Count > 0);
            }
            else
            {
                return (_listReprocessMappedFolders.Count > 0);
            }

        }
        
        //this function is called from file scavenge thread only, hence this code is not thread safe
        public Dictionary<string, string> GetListOfMailBoxes(FILER_TYPE eFilerType, IWWeldaVoServers servers)
        {
            Log.TraceEnter();
            Dictionary<string, string> dicMailBoxes = new Dictionary<string, string>();
            try
            {
                switch (eFilerType)
                {
                    case FILER_TYPE.REPROCESS_MAPPEDFOLDER:
                        dicMailBoxes = GetMappedFoldersStoresForReprocessing();
                        break;

                    case FILER_TYPE.MAPPED_FOLDER:
                        dicMailBoxes = GetListOfMailBoxes(servers);
                        break;

                    // REPROCESS_DIRTYFOLDER drains the dirty queue. DIRTY_FOLDER, or any other
                    // type when ProcessOtherMailboxLinkedFolders is false, yields only the default
                    // store. Any other type with that setting true returns an empty map.
                    default://FILER_TYPE.REPROCESS_DIRTYFOLDER and FILER_TYPE.DIRTY_FOLDER...
                        if (eFilerType == FILER_TYPE.REPROCESS_DIRTYFOLDER)
                        {
                            dicMailBoxes = GetDirtyFoldersStoresForReprocessing();
                        }
                        else if (eFilerType == FILER_TYPE.DIRTY_FOLDER || ConfigFileReader.ProcessOtherMailboxLinkedFolders == false)
                        {
                            //If the filter type is FILER_TYPE.DIRTY_FOLDER - do the dirty folders only on the defaule store
                            //It could be that the config file indicates to not process the message in other mailboxes...
                            string sDefaultMailStoreEntryID = Scheduler.Instance.m_MXDefaultStore.EntryId;

                            if (!dicMailBoxes.ContainsKey(sDefaultMailStoreEntryID))
                            {
                                dicMailBoxes[sDefaultMailStoreEntryID] = ""; //We will read the UserID Later
                            }
                        }
                        break;                    
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }

            Log.TraceExit();
            return dicMailBoxes;
        }

        protected Dictionary<string, string> GetListOfMailBoxes(IWWeldaVoServers servers)
        {
            Dictionary<string, string> dicMailBoxes = new Dictionary<string, string>();
            try
            {
                //Attr 5593155
                IMAPICollection<MAPIExStore> oCollection = MAPICollection<MAPIExStore>.Create(Scheduler.Instance.m_MXSession.Stores);

                // A null store collection gives an empty map rather than an error.
                if (oCollection == null)
                {
                    return dicMailBoxes;
                }

                foreach (IMAPIExStore oStore in oCollection)
                {
                    string sEmail = oStore.OwnerSmtpAddress;
                    string sDisplayName = oStore.DisplayName;                   

                    Log.Info("Store Name: " + sDisplayName + "  EMail: " + sEmail);

                    Log.Info("Store ID: " + oStore.EntryId);

                    // Stores without an owner SMTP address are skipped and never cached, so they
                    // are checked again on the next call.
                    if (!string.IsNullOrEmpty(sEmail))
                    {
                        if (m_mapStoreUsers.ContainsKey(oStore.EntryId))
                        {
                            dicMailBoxes[oStore.EntryId] = m_mapStoreUsers[oStore.EntryId];
                        }
                        else
                        {
                            // The owner is fetched and cached only on the first sight of a store.
                            // The shared-list update below therefore also runs at most once per
                            // store for this instance.
                            string sWorkUser = GetWorkUser(servers, oStore.EntryId);
                            m_mapStoreUsers[oStore.EntryId] = sWorkUser;
                            dicMailBoxes[oStore.EntryId] = sWorkUser;
                            UpdateSharedMailboxUsersList(sWorkUser, oStore);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
            }
            return dicMailBoxes;
        }

        protected void UpdateSharedMailboxUsersList(string sStoreOwnerWorkUserID, IMAPIExStore oStore)
        {
            try
            {
                // Only stores whose owner was not resolved, and whose type is shared or shared
                // archive, go to the shared-mailbox users list.
                if (string.IsNullOrEmpty(sStoreOwnerWorkUserID))
                {
                    if (oStore != null)
                    {
                        if (oStore.StoreType == MXStoreTypes.MX_SHARED_STORE || oStore.StoreType == MXStoreTypes.MX_SHARED_STORE_ARCHIVE)
                        {
                            _oSharedMailboxUsersList.UpdateSharedMailboxUsersLists(oStore);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, e.Message);
            }
        }

        /// <summary>
        /// The queue is cleared whether or not each ID was in the owner cache, so IDs not yet
        /// cached are dropped rather than kept for a later run.
        /// </summary>
        protected Dictionary<string, string> GetDirtyFoldersStoresForReprocessing()
        {
            Dictionary<string, string> dicMailBoxes = new Dictionary<string, string>();

            foreach (string sStoreID in _listReprocessForDirtyFolders)
            {
                if (m_mapStoreUsers.ContainsKey(sStoreID))
                {
                    dicMailBoxes[sStoreID] = m_mapStoreUsers[sStoreID];
                }
            }

            _listReprocessForDirtyFolders.Clear();

            return dicMailBoxes;
        }

        /// <summary>
        /// Same drain as the dirty-folder version: IDs missing from the cache are lost once the
        /// queue is cleared.
        /// </summary>
        protected Dictionary<string, string> GetMappedFoldersStoresForReprocessing()
        {
            Dictionary<string, string> dicMailBoxes = new Dictionary<string, string>();

            foreach (string sStoreID in _listReprocessMappedFolders)
            {
                if (m_mapStoreUsers.ContainsKey(sStoreID))
                {
                    dicMailBoxes[sStoreID] = m_mapStoreUsers[sStoreID];
                }
            }

            _listReprocessMappedFolders.Clear();
            return dicMailBoxes;
        }

        /// <summary>
        /// Servers are tried in enumeration order, skipping any that are not online, and the loop
        /// stops at the first non-empty owner. The result is an empty string if no server answers.
        /// An exception mid-loop is logged, and the last value assigned is returned.
        /// </summary>
        protected static string GetWorkUser(IWWeldaVoServers servers, string sStoreID)
        {
            string sWorkUser = "";
            try
            {
                foreach (IWWeldaVoServer server in servers)
                {
                    if (IWEnumConnectionMode.eOnline == server.IsConnected)
                    {
                        IiClientV2 restService = server.RestService;
                        sWorkUser = StoreOwnerCache.GetStoreOwner(sStoreID, restService, Scheduler.Instance.m_MXSession, "");
                        if (!string.IsNullOrEmpty(sWorkUser))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, e.Message);
            }
            return sWorkUser;
        }


        /// <summary>
        /// These queues are static and shared across instances, with no locking; the existing
        /// comment says callers rely on the single scavenge thread.
        /// </summary>
        private static List<string> _listReprocessMappedFolders = new List<string>();
        private static List<string> _listReprocessForDirtyFolders = new List<string>();


        private static ISharedMailboxUsersList _oSharedMailboxUsersList = SharedMailboxUsersList.GetInstance();
    }
}

/*
 * Fetches linked filing folders from each server's ReST service and hands them to mailbox stores.
 * GetMappedFolders queries every database for a server and user pair. It caches the merged
 * collection under the lower-cased server display name plus user, and returns a fresh collection
 * of copied folders, so appends by callers don't grow the cached one. ReadAllMappedFolders pairs
 * every store user with every connected server. It adds the default store's folders as the primary
 * store. For other stores it first merges in the folders of that store's shared-mailbox users.
 * When other-mailbox processing is on, it then runs a cross-store update through the mailbox
 * object. The cache, mailbox object and other-users list are per instance.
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
    public class MappedFolderConnector : IMappedFolderConnector
    {
        protected MappedFolderConnector()
        { }

        /// <summary>
        /// Each call builds a new connector, so the folder cache is not shared between instances.
        /// </summary>
        public static IMappedFolderConnector GetInstance()
        {
            return new MappedFolderConnector();
        }
        public IWObjects GetMappedFolders(IWWeldaVoServer oServer, string sWorkUser)
        {
            IWObjects mappedFolders = null;
            Log.TraceEnter();
            try
            {
                if (oServer == null || string.IsNullOrEmpty(sWorkUser))
                {
                    Log.Debug("Invalid parameter: server or WorkUser");
                    Log.TraceExit();
                    return mappedFolders;
                }

                // For example, display name "SRV" and user "User1" give the key "srvuser1", so
                // case differences in either part share one entry.
                string sKey = oServer.Display_name.ToLower() + sWorkUser.ToLower();

                // A null result cached by an earlier lookup also hits here. It returns null
                // without querying the server again.
                if (_mapMappedFoldersForUser.ContainsKey(sKey))
                {
                    mappedFolders = CopyMappedFolders(_mapMappedFoldersForUser[sKey]);
                    Log.TraceExit();
                    return mappedFolders;
                }

                IiClientV2 rest = oServer.RestService;
                if (rest == null)
                {
                    Log.Debug("ReST service is null");
                    Log.TraceExit();
                    return mappedFolders;
                }

                // The first non-null database result becomes the collection, and the results of
                // later databases are appended to it.
                foreach (var sDatabaseName in oServer.Databases)
                {
                    // An Outlook shutdown ends the loop early, and the partial result is still
                    // cached below.
                    if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                        break;
                    if (string.IsNullOrEmpty(sDatabaseName))
                    {
                        Log.Debug("Invalid parameter: sDatabaseName");
                        continue;
                    }

                    // Starts empty and is passed by ref. The value the call returns is not used
                    // here.
                    string sParentId = string.Empty;
                    IWObjects subFolders = null;

                    rest.GetFilingFolders(sDatabaseName, sWorkUser, out subFolders, ref sParentId);
                    if (subFolders != null)
                    {
                        if (mappedFolders == null)
                            mappedFolders = subFolders;
                        else
                            mappedFolders.AppendWObjects(subFolders);
                    }
                }
                // The collection built here is cached and the caller gets a copy. A null result is
                // cached too.
                _mapMappedFoldersForUser[sKey] = mappedFolders;
                mappedFolders = CopyMappedFolders(mappedFolders);
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown. The caller gets whatever mappedFolders
                // held at that point, possibly null.
                Log.Fatal(e.Message);
            }
            Log.TraceExit();
            return mappedFolders;
        }

        /// <summary>
        /// gets mapped folders for users whose folders are Dirty.
        /// </summary>
        public IWObjects GetMappedFoldersForDirtyFolders(IWWeldaVoServer oServer, string sWorkUser, out List<DirtyFolder> oAllDirtyFolders)
        {
            IWObjects mappedFolders = null;
            // Assigned before anything else, so the out list is non-null even on invalid input or
            // an exception.
            oAllDirtyFolders = new List<DirtyFolder>();

            try
            {
                if (oServer == null || string.IsNullOrEmpty(sWorkUser))
                {
                    Log.Debug("Invalid parameter: server or WorkUser");
                    return mappedFolders;
                }

                // Starts from the work user's own folders, which come from the cache path. Folders
                // of other owners of dirty folders are then appended.
                mappedFolders = GetMappedFolders(oServer, sWorkUser);

                foreach (var clientDB in oServer.Databases)
                {
                    List<DirtyFolder> dirtyFolders = DirtyFolders.Instance.Get(oServer.RestUrl, clientDB);
                    if (dirtyFolders?.Count > 0)
                    {
                        List<String> usersList = new List<string>();

                        foreach (var df in dirtyFolders)
                        {
                            // Owners that match the work user, ignoring case, are not fetched
                            // again. Every dirty folder is still recorded in oAllDirtyFolders,
                            // whatever its owner.
                            if (!string.IsNullOrEmpty(df.MailboxOwner) && !sWorkUser.Equals(df.MailboxOwner, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Upper-casing removes duplicates that differ only in case, so
                                // "owner1" and "OWNER1" are fetched once per database.
                                string upperCaseMailboxOwner = df.MailboxOwner.ToUpperInvariant();
                                if (!usersList.Contains(upperCaseMailboxOwner))
                                    usersList.Add(upperCaseMailboxOwner);
                            }
                            oAllDirtyFolders.Add(df);
                        }

                        foreach (var mailboxOwner in usersList)
                        {
                            // If mappedFolders is still null, this owner's collection becomes the
                            // result. Otherwise the owner's folders are appended to it.
                            GetMappedFoldersForMailboxOwner(oServer.RestService, clientDB, mailboxOwner, ref mappedFolders);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Fatal(e.Message);
            }
            return mappedFolders;
        }

        /// <summary>
        /// gets mapped folders for a particular mailbox user.
        /// </summary>
        public bool GetMappedFoldersForMailboxOwner(IiClientV2 clt, string sDB, string mailboxOwner,ref IWObjects mappedFolders)
        {
            Log.TraceEnter();
            // Becomes true once the ReST call returns, even if it found no folders. It stays false
            // for a null client, an empty owner or database, or an exception.
            bool bDone = false;
            try
            {
                if (clt == null)
                {
                    Log.Debug("ReST service is null");
                    Log.TraceExit();
                    return bDone;
                }

                if (string.IsNullOrEmpty(mailboxOwner) || String.IsNullOrEmpty(sDB))
                {
                    Log.Debug("Invalid parameter: mailboxOwner or DB");
                    Log.TraceExit();
                    return bDone;
                }

                string sParentId = string.Empty;

                IWObjects subFolders = null;
                clt.GetFilingFolders(sDB, mailboxOwner, out subFolders, ref sParentId);
                if (subFolders != null)
                {
                    if (mappedFolders == null)
                        mappedFolders = subFolders;
                    else
                        mappedFolders.AppendWObjects(subFolders);                    
                }
                bDone = true;
            }
            catch (Exception e)
            {
                Log.Fatal(e.Message);
                bDone = false;
            }

            Log.TraceExit();
            return bDone;
        }

        public void ReadAllMappedFolders(IWWeldaVoServers servers, Dictionary<string, string> stStoreUsers, IMailboxList oMailboxList, string sDefaultStoreId)
        {
            Log.TraceEnter();
            try
            {
                // Without stores or servers nothing is read, and the cross-store update below is
                // skipped as well.
                if (stStoreUsers == null || stStoreUsers.Count == 0 ||
                    servers == null || servers.Count == 0)
                {
                    Log.Error("Invalid Parameters passed. Store Count: " + (stStoreUsers?.Count) + " Server Count: " + (servers?.Count));
                    return;
                }

                // Shared-mailbox users keyed by store id. Null when no mailbox list is given, and
                // then UpdateMappedFoldersForOtherUsers returns at once.
                ISharedMailboxUsersList listToExclude = oMailboxList?.GetSharedMailboxUsersList();
                Dictionary<string, List<string>> excludeSharedMailboxUsersMap = listToExclude?.GetSharedMailboxUsersLists();

                bool bDefaultStore = false;

                foreach (var storeUser in stStoreUsers)
                {
                    if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                        break;

                    // An ordinal match with the default store id decides which mailbox method
                    // stores this store's folders.
                    bDefaultStore = string.Compare(sDefaultStoreId, storeUser.Key) == 0;
                    string storeId = storeUser.Key;
                    string wsUser = storeUser.Value;

                    foreach (IWWeldaVoServer server in servers)
                    {
                        if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                            break;
                        // Reset for each server because the fallback below may have replaced it
                        // with the previous server's login ID.
                        wsUser = storeUser.Value;

                        // With other-mailbox processing off, only store users equal to this
                        // server's login ID are read.
                        if (!ConfigFileReader.ProcessOtherMailboxLinkedFolders && wsUser != server.LoginUserID)
                        {
                            Log.Debug("ProcessOtherMailboxLinkedFolders Disabled - Skipping link retrieval for " + wsUser + " in server: " + server.Display_name + " - from store: " + storeUser.Key);
                            continue;
                        }

                        // Offline servers are skipped without a query.
                        if (IWEnumConnectionMode.iwOffline == server.IsConnected)
                            continue;

                        // Falls back to the login ID only when other-mailbox processing is on. The
                        // store user is reset for each server, so each server falls back to its
                        // own login ID.
                        if (string.IsNullOrEmpty(wsUser))
                        {
                            wsUser = server.LoginUserID;
                        }

                        if (string.IsNullOrEmpty(wsUser))
                        {
                            Log.Warn($"WorkSite user is empty for server {server.Display_name}");
                            continue;
                        }

                        IWObjects mappedFoldersForUser = null;
                        mappedFoldersForUser = GetMappedFolders(server, wsUser);
                        // The default store passes the whole store map to AddToPrimaryStore. Other
                        // stores first get their shared users' folders merged in.
                        if (bDefaultStore)
                        {
                            _oMappedFoldersMailbox.AddToPrimaryStore(stStoreUsers, storeId, server, wsUser, mappedFoldersForUser);
                        }
                        else
                        {
                            UpdateMappedFoldersForOtherUsers(server, storeId, wsUser, ref mappedFoldersForUser, excludeSharedMailboxUsersMap);
                            _oMappedFoldersMailbox.AddMappedFoldersToStores(storeId, server, wsUser, mappedFoldersForUser);
                        }
                    }
                }
                // Runs once, after all stores and servers, using the other-users list filled by
                // UpdateMappedFoldersForOtherUsers.
                if (ConfigFileReader.ProcessOtherMailboxLinkedFolders)
                {
                    _oMappedFoldersMailbox.UpdateMappedFoldersForAllStores(stStoreUsers, _oOtherUsersStoreList);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Updates mapped folders for other users.
        /// </summary>
        protected void UpdateMappedFoldersForOtherUsers(IWWeldaVoServer server, string sStoreID, string sWorkSiteUserId, ref IWObjects mappedFolders, Dictionary<string, List<string>> mapUsersList)
        {
            Log.TraceEnter();
            try
            {
                // Only stores listed in the shared-mailbox map get extra folders. Any other store
                // returns without changing mappedFolders.
                if (server == null || mapUsersList == null || mapUsersList.Count == 0 || (!mapUsersList.ContainsKey(sStoreID)))
                {
                    Log.Info("UpdateMappedFoldersForOtherUsers - Not found - " + sStoreID);
                    return;
                }

                List<string> users = mapUsersList[sStoreID];
                if (users == null || users.Count == 0)
                    return;

                foreach (string sUser in users)
                {
                    if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                        break;
                    // The store's own user is skipped, ignoring case, because its folders are
                    // already in mappedFolders.
                    if (String.Compare(sWorkSiteUserId, sUser, true) == 0)
                        continue;

                    // Goes through the cache, so a user shared by several stores is queried once
                    // per server.
                    IWObjects iwObject = GetMappedFolders(server, sUser);
                    if (iwObject != null)
                    {
                        Log.Info("Got mapped folders for - " + sUser);
                        if (mappedFolders == null)
                        {
                            // If the store had no folders of its own, a copy of this user's
                            // folders becomes the result.
                            mappedFolders = CopyMappedFolders(iwObject);
                        }
                        else
                        {
                            mappedFolders.AppendWObjects(iwObject);
                        }
                        // Recorded per user for the cross-store update that ReadAllMappedFolders
                        // runs at the end.
                        _oOtherUsersStoreList.AddUser(sUser, iwObject);
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
            }
            Log.TraceExit();
        }
        /// <summary>
        /// gets mapped folders for specific primary store and server
        /// </summary>
        public IWFilingFolder[] GetMappedFolderListsForStore(string sServerName, string sCurrentStore)
        {
            return _oMappedFoldersMailbox.GetMappedFolderListsForStore(sServerName, sCurrentStore);
        }

        /// <summary>
        /// returns copy of IWObjects
        /// </summary>
        protected IWObjects CopyMappedFolders(IWObjects mappedFolders)
        {
            // Only WFilingFolder items are copied. Items of any other type are left out of the
            // copy.
            if (mappedFolders == null)
                return null;
            IWObjects copy = new WObjects();
            foreach (object filingFolder in mappedFolders)
            {
                WFilingFolder iWFilingFolder = filingFolder as WFilingFolder;
                if (iWFilingFolder != null)
                {
                    copy.AddItem((IWObject)iWFilingFolder.Copy());
                }
            }
            return copy;
        }

        /// <summary>
        /// Keyed by lower-cased display name plus user. Nothing in this class removes entries, so
        /// they last as long as the instance.
        /// </summary>
        private Dictionary<string, IWObjects> _mapMappedFoldersForUser = new Dictionary<string, IWObjects>();
        private IMappedFoldersMailbox _oMappedFoldersMailbox = MappedFoldersMailbox.GetInstance();
        private IOtherUsersStoreList _oOtherUsersStoreList = OtherUsersStoreList.GetInstance();
    }
}

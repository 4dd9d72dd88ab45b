/*
 * Finds the message described by an ItemFilingInfo in a MAPI store by trying three lookups in
 * turn: by entry ID, by entry ID after opening the item's folder, and by search key. The
 * search-key path first asks an ISearchKeyMap for an entry ID, then scans a batch from the queued
 * search folder, and requests a search-key index when the scan fails. A message opened by entry ID
 * counts only if it has a non-empty EntryId. Non-matching messages from the folder scan are
 * detached.
 */
using System;
using System.Runtime.CompilerServices;
using Interop.MIVONOR;

namespace seldeRel
{
    public class MessageRetriever
    {
        private const int DEFAULT_BATCH_SIZE = 50;

        protected MessageRetriever() { }

        public static bool TryGetMessage(IMAPIExStore oStore,
                                         dalveMex.ItemFilingInfo info,
                                         ISearchKeyMap searchKeyMap,
                                         bool isExchangeOnlineMode,
                                         out MAPIExMessage oMessage)
        {
            // The lookups short-circuit: a later one runs only if the earlier ones returned false,
            // and each one overwrites oMessage.
            return TryGetMessageByEntryID(oStore, info.EntryId, out oMessage) ||
                   TryGetExpandedArchiveMessage(oStore, info, out oMessage) ||
                   TryGetMessageBySearchKey(oStore, searchKeyMap, isExchangeOnlineMode, info.SearchKey, out oMessage);
        }

        protected static bool TryGetMessageByEntryID(IMAPIExStore oStore, string sEntryID, out MAPIExMessage mxMessage)
        {
            mxMessage = null;

            try
            {
                if (!string.IsNullOrEmpty(sEntryID))
                {
                    mxMessage = oStore?.OpenMessage(sEntryID);
                }

                // A message that opened but has an empty EntryId is detached and treated as not
                // found.
                if (mxMessage != null && string.IsNullOrEmpty(mxMessage.EntryId))
                {
                    try { mxMessage.Detach(); }
                    catch { }
                    mxMessage = null;
                }
            }
            catch { }

            return mxMessage != null;
        }

        protected static bool TryGetExpandedArchiveMessage(IMAPIExStore oStore, dalveMex.ItemFilingInfo info, out MAPIExMessage mxMessage)
        {
            mxMessage = null;

            try
            {
                // The folder is opened first, the message is opened only if that succeeds, and the
                // folder is detached right after. A null store throws into the catch and is
                // logged.
                IMAPIExFolder mxFolder = oStore.OpenFolder(info.FolderId);
                if (mxFolder != null)
                {
                    mxMessage = oStore.OpenMessage(info.EntryId);
                    mxFolder.Detach();

                    if (mxMessage != null && string.IsNullOrEmpty(mxMessage.EntryId))
                    {
                        try { mxMessage.Detach(); }
                        catch { }
                        mxMessage = null;
                    }
                }
            }
            catch (Exception e)
            {
                weldaVo.Utilities.Log.PublishException(weldaVo.Utilities.ExceptionType.Error, e, "TryGetExpandedArchiveMessage");
            }

            return mxMessage != null;
        }

        protected static bool TryGetMessageBySearchKey(IMAPIExStore oStore,
                                                        ISearchKeyMap map,
                                                        bool isExchangeOnlineMode,
                                                        string sSearchKey,
                                                        out MAPIExMessage mxMessage)
        {
            // Runs only when a search key is given, searching by key is enabled in configuration,
            // and there is a store.
            if (!string.IsNullOrEmpty(sSearchKey) &&
                dalveMex.ConfigFileReader.EnableFileBySearchKey &&
                oStore != null)
            {
                string sEntryId;

                // The entry ID from the map is accepted only if the opened message's SearchKey
                // equals the requested one; otherwise the search folder is scanned.
                if (TryGetEntryIdFromSearchKeyMap(oStore?.EntryId, map, sSearchKey, out sEntryId) &&
                    TryGetMessageByEntryID(oStore, sEntryId, out mxMessage) &&
                    mxMessage.SearchKey == sSearchKey)
                {
                    return true;
                }

                var isFromSearchFolder = TryGetMessageFromSearchFolder(oStore, isExchangeOnlineMode, sSearchKey, out mxMessage);

                // Only a failed folder scan triggers the index request; a hit from the map or from
                // the folder does not.
                if (!isFromSearchFolder)
                {
                    dalveMex.WcsNotify.RequestSearchKeyIndex();
                }

                return isFromSearchFolder;
            }

            mxMessage = null;
            return false;
        }

        protected static bool TryGetEntryIdFromSearchKeyMap(string sStoreId, ISearchKeyMap map, string sSearchKey, out string sEntryId)
        {
            sEntryId = null;

            // A missing store ID, search key or map gives false without calling the map.
            // Exceptions from the map are logged and also give false.
            if (!string.IsNullOrEmpty(sStoreId) &&
                !string.IsNullOrEmpty(sSearchKey) &&
                map != null)
            {
                try
                {
                    sEntryId = map.GetEntryIdFromSearchKey(sStoreId, sSearchKey);
                }
                catch (Exception e)
                {
                    weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Error, e, e.Message);
                }
            }

            return !string.IsNullOrEmpty(sEntryId);
        }

        protected static bool TryGetMessageFromSearchFolder(IMAPIExStore oStore, bool isExchangeOnlineMode, string sSearchKey, out MAPIExMessage mxMessage)
        {
            mxMessage = null;

            try
            {
                // The scan is skipped in Exchange Online mode.
                if (!isExchangeOnlineMode &&
                    oStore != null &&
                    !string.IsNullOrEmpty(sSearchKey))
                {
                    IMAPIExFolder folder = SearchFolderHandler.GetQueuedSearchFolder(oStore);
                    if (folder != null)
                    {
                        // Reads at most one batch of items. The first item with a matching search
                        // key is kept, and every other item, including later matches, is detached.
                        foreach (MAPIExMessage mxTmp in MAPICollection<MAPIExMessage>.Create(folder.GetItemsFromInboxFilerSearchFolder(FileBySearchKeyBatchSize)))
                        {
                            if (mxTmp.SearchKey == sSearchKey && mxMessage == null)
                            {
                                mxMessage = mxTmp;
                            }
                            else
                            {
                                mxTmp.SafeDetach();
                            }
                        }
                        folder.Detach();
                    }
                }
            }
            catch (Exception e)
            {
                weldaVo.iwObjects.WProdCloudLog.PublishException(weldaVo.Utilities.ExceptionType.Error, e, e.Message);
            }

            return mxMessage != null;
        }

        /// <summary>
        /// Uses the configured batch size, or 50 when the setting is zero or negative. A setting of
        /// 0 gives 50, and a setting of 20 gives 20.
        /// </summary>
        protected static int FileBySearchKeyBatchSize
        {
            get
            {
                if (dalveMex.ConfigFileReader.FileBySearchKeyBatchSize <= 0)
                {
                    return DEFAULT_BATCH_SIZE;
                }

                return dalveMex.ConfigFileReader.FileBySearchKeyBatchSize;
            }
        }
    }
}

/*
 * Gets a search folder under the mailbox root that finds queued messages. There are two forms: one
 * under a fixed name, and one per database whose name ends in the database GUID. For each store,
 * the registry remembers the last database GUID used. When the GUID changes, the folder built for
 * the old GUID is removed and the new GUID is recorded. Errors are logged, and the caller receives
 * whatever folder was obtained, or null.
 */
using System;
using weldaVo.Utilities;
using Interop.MIVONOR;
using dalveMex;
using weldaVo.iwObjects;

namespace seldeRel
{
    public class SearchFolderHandler
    {
        private const int SEARCH_FOLDER = 2;
        private const string SEARCH_FOLDER_NAME = "iManQueuedSearchFolder";

        protected SearchFolderHandler() { }

        public static IMAPIExFolder GetQueuedSearchFolder(IMAPIExStore oStore)
        {
            IMAPIExFolder oFolder = null;
            try
            {
                IMAPIExFolder oRootFolder = oStore?.GetRootFolder();
                if (oRootFolder != null)
                {
                    // Search criteria are set only when the folder has none, so a folder that
                    // already has criteria keeps them.
                    oFolder = oRootFolder?.CreateFolder(SEARCH_FOLDER_NAME, SEARCH_FOLDER);
                    if (oFolder != null)
                    {
                        if (oFolder.IsSearchCriteriaEmpty)
                        {
                            oFolder.SetQueuedMessageSearchCriteria(oRootFolder.EntryId);
                        }
                    }
                    // Only the root is detached; the returned folder stays attached for the
                    // caller.
                    oRootFolder?.Detach();
                }
                else
                {
                    Log.Error("SearchFolderHandler.GetQueuedSearchFolder - Unable to retrieve mailbox root folder");
                }
            }
            catch (UnauthorizedAccessException authorizationEx)
            {
                Log.PublishException(ExceptionType.Warning, authorizationEx, authorizationEx.Message);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
            }
            // If an exception occurs after the folder was obtained, that folder is still returned.
            return oFolder;
        }

        public static IMAPIExFolder GetQueuedSearchFolderWithDatabaseGUID(IMAPIExStore oStore, string sDatabaseGUID)
        {
            IMAPIExFolder oFolder = null;
            // An empty GUID returns null without opening the store.
            if (!string.IsNullOrEmpty(sDatabaseGUID))
            {
                try
                {
                    IMAPIExFolder oRootFolder = oStore?.GetRootFolder();
                    if (oRootFolder != null)
                    {
                        // The name joins the fixed name and the GUID with an underscore: GUID
                        // "abc" gives "iManQueuedSearchFolder_abc".
                        oFolder = oRootFolder.CreateFolder($"{SEARCH_FOLDER_NAME}_{sDatabaseGUID}", SEARCH_FOLDER);
                        if (oFolder != null)
                        {
                            if (oFolder.IsSearchCriteriaEmpty)
                            {
                                oFolder.SetQueuedMessageSearchCriteriaWithDbGuid(oRootFolder.EntryId, sDatabaseGUID);
                            }

                            // Cleanup of the previous database's folder runs only after the new
                            // folder was obtained.
                            DeleteOldSearchFolderIfExists(oRootFolder, oStore.EntryId, sDatabaseGUID);
                        }
                        oRootFolder.Detach();
                    }
                }
                catch (UnauthorizedAccessException authorizationEx)
                {
                    Log.PublishException(ExceptionType.Warning, authorizationEx, authorizationEx.Message);
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
                }
            }
            return oFolder;
        }

        protected static void DeleteOldSearchFolderIfExists(IMAPIExFolder oRootFolder, string sStoreEntryId, string sNewDatabaseGUID)
        {
            try
            {
                if (oRootFolder != null && !string.IsNullOrEmpty(sStoreEntryId) && !string.IsNullOrEmpty(sNewDatabaseGUID))
                {
                    // Example: the registry holds "A" and the new GUID is "B". The folder
                    // "iManQueuedSearchFolder_A" is deleted and "B" is stored. With no stored
                    // GUID, or with the same GUID, nothing is deleted, but the GUID is still
                    // written.
                    string sLastKnowDatabaseGUID = RegistryOptions.GetLastKnownDatabaseGuid(sStoreEntryId);
                    if (!string.IsNullOrEmpty(sLastKnowDatabaseGUID) && 
                        (sNewDatabaseGUID != sLastKnowDatabaseGUID))
                    {
                        // The old folder is reached through CreateFolder with its old name so that
                        // it can then be deleted.
                        IMAPIExFolder oFolder = oRootFolder?.CreateFolder($"{SEARCH_FOLDER_NAME}_{sLastKnowDatabaseGUID}", SEARCH_FOLDER);
                        if (oFolder != null)
                        {
                            oFolder.DeleteFolder();
                            oFolder.Detach();
                        }
                    }
                    RegistryOptions.SetLastKnownDatabaseGuid(sStoreEntryId, sNewDatabaseGUID);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
            }
        }
	}
}

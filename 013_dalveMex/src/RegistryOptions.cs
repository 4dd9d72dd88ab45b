using System;
using weldaVo.Utilities;

namespace dalveMex
{
    /// <summary>The filing core's per-user settings and marks under HKCU.</summary>
    public static class RegistryOptions
    {
        private const string HKCU_WCS_CONFIG = @"SOFTWARE\weldaVo\Work\10.0\WCS\Config";
        private const string HKCU_DATABASE_GUIDS = HKCU_WCS_CONFIG + @"\LastKnownDatabaseGuid";

        /// <summary>
        /// The identifier this user's sent messages carry (weldavo-send-identifier), made once
        /// and kept under the send-and-file settings.
        /// </summary>
        public static string GetSendIdentifier()
        {
            string sIdentifier = RegistryHandler.GetStringValue(CONSTANTS.SEND_AND_FILE, "SendIdentifier");
            if (string.IsNullOrEmpty(sIdentifier))
            {
                sIdentifier = Guid.NewGuid().ToString("D");
                RegistryHandler.SetStringValue(CONSTANTS.SEND_AND_FILE, "SendIdentifier", sIdentifier);
            }
            return sIdentifier;
        }

        /// <summary>Whether the search-folder cleanup (iwWCSHelper) finished: SearchFolderCleanupCompleted = 1.</summary>
        public static bool IsSearchFolderCleanupCompleted()
        {
            return RegistryHandler.GetDWORDValue(HKCU_WCS_CONFIG, "SearchFolderCleanupCompleted", 0) == 1;
        }

        /// <summary>The GUID of the database the store's queued search folder was last made for; null when none.</summary>
        public static string GetLastKnownDatabaseGuid(string sStoreEntryId)
        {
            return RegistryHandler.GetStringValue(HKCU_DATABASE_GUIDS, sStoreEntryId);
        }

        public static void SetLastKnownDatabaseGuid(string sStoreEntryId, string sDatabaseGuid)
        {
            RegistryHandler.SetStringValue(HKCU_DATABASE_GUIDS, sStoreEntryId, sDatabaseGuid);
        }
    }
}

/*
 * Records in the registry when each mapped MAPI folder was last processed online, and reports
 * whether that happened within the configured interval. The SHA-256 hash of a folder's entry id is
 * the value name under the LastTimeProcessedOnline key. Times are stored with DateTime.ToString
 * and read back with DateTime.TryParse. Cleanup deletes stale entries at most once per interval,
 * tracked by a LastCleanupTime value under the parent key. The interval is in hours, comes from
 * configuration and is at least one.
 */
using dalveMex;
using weldaVo.Utilities;
using Microsoft.Win32;
using System;

namespace iwWCS
{
    public class MappedFoldersHistory
    {
        static readonly string HKCU_WCS_LastTimeProcessedOnline = @"SOFTWARE\weldaVo\Work\10.0\WCS\MappedFolders\LastTimeProcessedOnline";
        static readonly string HKCU_WCS_MappedFolders = @"SOFTWARE\weldaVo\Work\10.0\WCS\MappedFolders";

        static readonly string LAST_CLEANUP_TIME = "LastCleanupTime";

        /// <summary>
        /// Stores in the registry the time a mapped folder was last processed online
        /// </summary>
        public static void SetLastProcessTimeUsingExchangeOnline(string sMapiFolderEntryId)
        {
            // The entry id is hashed into the value name. A null or empty id writes nothing.
            string strKey = !string.IsNullOrEmpty(sMapiFolderEntryId)
                ? Sha256Hash.GetSha256Hash(sMapiFolderEntryId) : null;

            if (!string.IsNullOrEmpty(strKey))
            {
                // Local time, written in the current culture's format, which DateTime.TryParse
                // reads back in the same culture.
                RegistryHandler.SetStringValue(HKCU_WCS_LastTimeProcessedOnline, strKey, DateTime.Now.ToString());
            }
        }

        protected static DateTime? GetLastTimeProcessedUsingExchangeOnline(string sMapiFolderEntryId)
        {
            string strKey = !string.IsNullOrEmpty(sMapiFolderEntryId)
                ? Sha256Hash.GetSha256Hash(sMapiFolderEntryId) : null;

            DateTime dtLastTimeProcessedOnline;
            if (!string.IsNullOrEmpty(strKey))
            {
                string strValue = RegistryHandler.GetStringValue(
                    HKCU_WCS_LastTimeProcessedOnline,
                    strKey, null);
                // A missing or unparsable value gives null, which WasProcessedToday treats as
                // never processed.
                if (strValue != null && DateTime.TryParse(strValue, out dtLastTimeProcessedOnline))
                {
                    return dtLastTimeProcessedOnline;
                }
            }
            return null;
        }

        /// <summary>
        /// Determines if a given mapped folder was processed online within the processing interval
        /// </summary>
        public static bool WasProcessedOnlineToday(string sMapiFolderEntryId)
        {
            // Measures the configured interval in hours, not the calendar date. With an interval
            // of 24, a folder processed 23 hours ago counts, even if that was yesterday.
            return WasProcessedToday(GetLastTimeProcessedUsingExchangeOnline(sMapiFolderEntryId));
        }

        public static void Cleanup()
        {
            // Cleanup runs at most once per interval, because it is gated on the time stored after
            // the last cleanup.
            if (ShouldDoCleanup())
            {
                var values = RegistryHandler.GetValueNames(RegistryHive.CurrentUser, HKCU_WCS_LastTimeProcessedOnline);
                foreach (var valueName in values)
                {
                    string strValue = RegistryHandler.GetStringValue(HKCU_WCS_LastTimeProcessedOnline, valueName, null);
                    if(strValue != null)
                    {
                        if (DateTime.TryParse(strValue, out DateTime lastTimeProcessedUsingExchangeOnline))
                        {
                            // With an interval of 24, an entry 30 hours old is deleted and one 5
                            // hours old is kept. Values that don't parse are left in place.
                            if (!(WasProcessedToday(lastTimeProcessedUsingExchangeOnline)))
                            {
                                RegistryHandler.DeleteStringValue(HKCU_WCS_LastTimeProcessedOnline, valueName);
                            }
                        }
                    }
                }
                // Recorded even when nothing was deleted, which holds off the next cleanup for a
                // full interval.
                LastCleanUpTime = DateTime.Now;
            }
        }

        protected static bool ShouldDoCleanup()
        {
            return !WasProcessedToday(LastCleanUpTime);
        }

        /// <summary>
        /// For example, a configured 0 becomes 1, so a time 30 minutes ago returns true and one 2
        /// hours ago returns false. A future time gives negative elapsed hours and also returns
        /// true.
        /// </summary>
        protected static bool WasProcessedToday(DateTime? dtLastProcessTime)
        {
            // No time specified - never processed
            if (!dtLastProcessTime.HasValue) return false;

            // Calculate time that has elapsed since last time filed
            var elapsedTime = DateTime.Now - dtLastProcessTime.Value;

            //If the OnlineModeProcessingInterval value through html/psw/F8 editor is 0 then default it to 1 and process.
            int OnlineModeProcessingInterval = Math.Max(ConfigFileReader.MappedFoldersOnlineModeProcessingInterval, 1);

            // Test to see if the online processing interval has not yet elapsed since last time filed
            return (elapsedTime.TotalHours < OnlineModeProcessingInterval);
        }

        /// <summary>
        /// A missing or unreadable value reads as null, so ShouldDoCleanup allows a cleanup.
        /// </summary>
        protected static DateTime? LastCleanUpTime
        {
            get
            {
                string strValue = RegistryHandler.GetStringValue(HKCU_WCS_MappedFolders, LAST_CLEANUP_TIME, null);
                if (strValue == null || !DateTime.TryParse(strValue, out DateTime dtResult))
                {
                    return null;
                }
                return dtResult;
            }
            set
            {
                // Setting null is ignored, so the stored time can't be cleared through this
                // property.
                if (value.HasValue)
                {
                    RegistryHandler.SetStringValue(HKCU_WCS_MappedFolders, LAST_CLEANUP_TIME, value.ToString());
                }
            }
        }
    }
}

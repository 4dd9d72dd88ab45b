/*
 * Reads and writes per-user WCS settings in the Windows registry under HKEY_CURRENT_USER. Most
 * properties map to one named value under the WCS Config key, and CloudEM reads a DWORD under the
 * EMM Preferences key. GetLastSuccessfulCompletionTime and SetLastSuccessfulCompletionTime store a
 * timestamp string for each service under the ServiceTimes key, and GetServiceName supplies the
 * value name. Only services that GetServiceName knows get a stored time.
 */
using System;
using Microsoft.Win32;

namespace iwWCS
{
    public static class RegistryOptions
    {

        /// <summary>
        /// The key paths are relative to a hive; the four-argument helper calls pass
        /// Registry.CurrentUser explicitly.
        /// </summary>
        private static readonly string HKCU_WCS_CONFIG = @"SOFTWARE\weldaVo\Work\10.0\WCS\Config";
        private static readonly string HKCU_WCS_SERVICE_TIMES = @"SOFTWARE\weldaVo\Work\10.0\WCS\ServiceTimes";

        public static class CloudEM
        {
            public static bool UserActivated
            {
                // A DWORD of 1 means activated; a missing value defaults to 0, and any value other
                // than 1 reads as false.
                get { return weldaVo.Utilities.RegistryHandler.GetDWORDValue(Registry.CurrentUser, CU_EMM_PREFERENCES, CLOUDEM_ACTIVATED, 0) == 1; }
                // Stores true as 1 and false as 0.
                set { weldaVo.Utilities.RegistryHandler.SetDWORDValue(Registry.CurrentUser, CU_EMM_PREFERENCES, CLOUDEM_ACTIVATED, value ? 1 : 0); }
            }
        }

        public const string CU_EMM_PREFERENCES = @"SOFTWARE\weldaVo\Work\10.0\EMM\Preferences";
        public const string CLOUDEM_ACTIVATED = @"CloudEMActivated";

        public static string InboxFilerSearchCriteria
        {
            get { return weldaVo.Utilities.RegistryHandler.GetStringValue(HKCU_WCS_CONFIG, @"InboxFilerSearchCriteria"); }
            set { weldaVo.Utilities.RegistryHandler.SetStringValue(HKCU_WCS_CONFIG, @"InboxFilerSearchCriteria", value); }
        }

        public static int SearchCriteriaVersion
        {
            // Returns 1 when the value is absent.
            get { return weldaVo.Utilities.RegistryHandler.GetDWORDValue(Microsoft.Win32.Registry.CurrentUser, HKCU_WCS_CONFIG, @"SearchCriteriaVersion", 1); }
            set { weldaVo.Utilities.RegistryHandler.SetDWORDValue(Microsoft.Win32.Registry.CurrentUser, HKCU_WCS_CONFIG, @"SearchCriteriaVersion", value); }
        }

        public static int RetryFilingSearchCriteria
        {
            // Also defaults to 1 when the value is absent.
            get { return weldaVo.Utilities.RegistryHandler.GetDWORDValue(Microsoft.Win32.Registry.CurrentUser, HKCU_WCS_CONFIG, @"RetryFilingSearchCriteria", 1); }
            set { weldaVo.Utilities.RegistryHandler.SetDWORDValue(Microsoft.Win32.Registry.CurrentUser, HKCU_WCS_CONFIG, @"RetryFilingSearchCriteria", value); }
        }

        public static string LastProcessedServer
        {
            get { return weldaVo.Utilities.RegistryHandler.GetStringValue(HKCU_WCS_CONFIG, @"LastProcessedServer"); }
            set { weldaVo.Utilities.RegistryHandler.SetStringValue(HKCU_WCS_CONFIG, @"LastProcessedServer", value); }
        }

        /// <summary>
        /// Used to retrieve last successful complete run completed
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DateTime? GetLastSuccessfulCompletionTime(FILER_TYPE type)
        {
            string sServiceName = GetServiceName(type);

            if (string.IsNullOrEmpty(sServiceName))
            {
                return null;
            }

            // An absent value comes back as an empty string, which gives null below.
            string sRegValue = weldaVo.Utilities.RegistryHandler.GetStringValue(Registry.CurrentUser, HKCU_WCS_SERVICE_TIMES, sServiceName, string.Empty);
            
            // The marker string "RunNow" returns DateTime.MinValue, the earliest DateTime, in
            // place of a parsed time.
            if(sRegValue == @"RunNow")
            {
                return DateTime.MinValue;
            }

            // TryParse reads with the current culture, which matches how
            // SetLastSuccessfulCompletionTime writes the value; text that does not parse gives
            // null, the same as a missing value.
            if (!string.IsNullOrEmpty(sRegValue) && DateTime.TryParse(sRegValue, out DateTime lastCompletion))
            {
                return lastCompletion ;
            }

            return null;
        }

        /// <summary>
        /// Used to store last successful complete run completed
        /// </summary>
        /// <param name="type"></param>
        public static void SetLastSuccessfulCompletionTime(FILER_TYPE type)
        {
            string sServiceName = GetServiceName(type);

            if (!string.IsNullOrEmpty(sServiceName))
            {
                // Stores local time (DateTime.Now) formatted with the current culture.
                weldaVo.Utilities.RegistryHandler.SetStringValue(RegistryOptions.HKCU_WCS_SERVICE_TIMES, sServiceName, DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture));
            }
        }

        private static string GetServiceName(FILER_TYPE type)
        {
            // Only these three types have a name; any other type, including the reprocess filers,
            // gets null, so Get returns null and Set writes nothing.
            switch (type)
            {
                case FILER_TYPE.RECONCILIATION:
                    return @"Reconciliation";
                case FILER_TYPE.MAPPED_FOLDER:
                    return @"MappedFolders";
                case FILER_TYPE.SEARCH_KEY_INDEX_BUILDER:
                    return @"SearchKeyIndexBuilder";
            }

            return null;
        }
    }
}

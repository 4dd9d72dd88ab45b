using weldaVo.iwObjects;

namespace Com.weldaVo.iwCommandUtilities
{
    public static class CoAuthorPreferences
    {
        private const int USER_LOOKUP_MAX_RESULTS_DEFAULT_VALUE = 25;

        /// <summary>
        /// Gets the fetch limit of user lookup.
        /// </summary>
        public static int UserLookupMaxResults
        {
            get
            {
                return GetUserLookupMaxResults();
            }
        }

        /// <summary>
        /// Gets the value of the preference key UserLookupActiveUsers.
        /// </summary>
        public static bool UserLookUpAllowLogOn
        {
            get
            {
                // An absent option reads as true, so active-user lookup stays on unless the server
                // turns it off.
                return WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "coauthoring", "UserLookupActiveUsers", true);
            }
        }

        //DMS_26.2.1 - New functions to handle co-author constraints
        private static int GetUserLookupMaxResults()
        {
            // Missing, zero or negative settings fall back to
            // USER_LOOKUP_MAX_RESULTS_DEFAULT_VALUE, so callers always get a positive limit; -1 as
            // the default forces that fallback when the option is absent.
            int maxUserLookupResults = WOptionsManager.GetOptionValueAsInt(WServerMgr.Instance.Options, "coauthoring", "UserLookupMaxResults", -1);
            if (maxUserLookupResults <= 0)
            {
                return USER_LOOKUP_MAX_RESULTS_DEFAULT_VALUE;
            }
            return maxUserLookupResults;
        }
    }
}

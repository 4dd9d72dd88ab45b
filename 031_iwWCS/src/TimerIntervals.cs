using System;
using dalveMex;

namespace iwWCS
{
    public static class TimerIntervals
    {
        /// <summary>
        /// 600,000 ms.
        /// </summary>
        private static double MINIMUM_SERVICE_DELAY = 10 * 60 * 1000;   // Minimum 10 minute delay ...

        /// <summary>
        /// This is the time in milliseconds that the timer should wait 
        /// the first time before the actual work method is called.
        /// 
        /// Based on the most recent completion time, the next work item is scheduled in the future.
        /// Where type describes the work item, for example, FILER_TYPE.
        /// </summary>
        public static double GetStartInterval(FILER_TYPE type)
        {
            double nDefaultServiceInterval = GetDefaultServiceInterval(type);
            DateTime? mostRecentCompletion = RegistryOptions.GetLastSuccessfulCompletionTime(type);

            // With no stored time, the full default interval is used.
            if (mostRecentCompletion.HasValue)
            {
                DateTime ago = mostRecentCompletion.Value;

                if (ago > DateTime.MinValue)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan since = now - ago;

                    // If enough time has passed since we did it last, then restart as fast as possible
                    double timeToWait = nDefaultServiceInterval - since.TotalMilliseconds;
                    if (timeToWait < 0)
                        return MINIMUM_SERVICE_DELAY;

                    // For example, with a 4-hour default (14,400,000 ms) and a last success 3 h 55
                    // min ago, 300,000 ms remain and are raised to 600,000. After 2 hours,
                    // 7,200,000 ms remain and are used as is.
                    return timeToWait < MINIMUM_SERVICE_DELAY
                        ? MINIMUM_SERVICE_DELAY
                        : timeToWait;
                }
                else
                {
                    // We don't have a last completion time stored in the registry yet, so start 10 seconds from now ...
                    return MINIMUM_SERVICE_DELAY / 60;
                }

            }

            return nDefaultServiceInterval;
        }


        /// <summary>
        /// In milliseconds, the default interval between work item processing.
        /// </summary>
        public static double GetDefaultServiceInterval(FILER_TYPE type)
        {
            switch (type)
            {
                // RECONCILIATION and SEARCH_KEY_INDEX_BUILDER settings are in hours; the others
                // are in minutes.
                case FILER_TYPE.RECONCILIATION: return ConfigFileReader.ReconciliationInterval * Constants.ONE_HOUR_IN_MILLISECONDS;
                case FILER_TYPE.MAPPED_FOLDER:
                    int timeInMinutes = ConfigFileReader.MappedFolderInterval;
                    // Values below 10 minutes are raised to 10.
                    if (timeInMinutes < 10)
                        timeInMinutes = 10;
                    return timeInMinutes * 60 * 1000;

                case FILER_TYPE.REPROCESS_MAPPEDFOLDER:
                    int timeInMinutes1 = ConfigFileReader.ReProcessMappedFolderInterval;
                    // When the mapped folder interval exceeds 120 minutes, reprocessing is fixed
                    // at 30 minutes whatever its own setting.
                    if (ConfigFileReader.MappedFolderInterval > 120)
                        timeInMinutes1 = 30;
                    return timeInMinutes1 * 60 * 1000;

                case FILER_TYPE.SEARCH_KEY_INDEX_BUILDER: return ConfigFileReader.BuildSearchKeyIndexInterval * Constants.ONE_HOUR_IN_MILLISECONDS;

                case FILER_TYPE.DIRTY_FOLDER: return ConfigFileReader.DirtyFoldersInterval * 60 * 1000;
                case FILER_TYPE.REPROCESS_DIRTYFOLDER: return ConfigFileReader.ReProcessMappedFolderInterval * 60 * 1000;

                // Types with no interval, such as NO_FILER or INBOX_FILER, throw.
                default: throw new ArgumentOutOfRangeException(nameof(type));
            }
        }
    }
}

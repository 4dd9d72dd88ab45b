/*
 * Counts messages marked during mailbox sync runs, split by whether they matched on message ID or
 * on subject, plus subject overflows. The increment methods update per-run counters, and
 * ResetMBSRunStats folds these into cumulative totals and starts a new run. As a result,
 * GetSingleRunMBSStats reports the current run, while GetMBSMetrics reports only totals that have
 * already been folded. All state is static and shared across the process.
 */
using dalveMex;
using System.Collections.Generic;

namespace iwWCS
{
    public static class StatCollector
    {

        public const string TotalMSGID = "MarkedByMessageId";
        public const string TotalSubject = "MarkedBySubject";
        public const string TotalMarked = "MarkedTotal";
        public const string TotalRunCount = "MBSRunCount";
        public const string SubjectOverflow = "SubjectOverflow";

        /// <summary>
        /// Incremented once per ResetMBSRunStats, and also directly by CreateTestMetrics.
        /// </summary>
        static int MBSRunCount { get; set; }

        static int TotalMBSMarkFromMessageid { get; set; }
        static int TotalMBSMarkFromSubject { get; set; }
        static int TotalMBSTotalMarked { get; set; }
        static int TotalSubjectOverflowDiagnostics { get; set; }

        /// <summary>
        /// Per-run counters, zeroed by ResetMBSRunStats after they are added to the totals.
        /// </summary>
        static int MBSMarkFromMessageid { get; set; }
        static int MBSMarkFromSubject { get; set; }
        static int MBSTotalMarked { get; set; }
        static int MBSSubjectOverflow { get; set; }

        public static void IncrementSubjectOverflow()
        {
            MBSSubjectOverflow++;
        }
        static void IncrementMBSRunCount()
        {
            MBSRunCount++;
        }

        /// <summary>
        /// Example: msgid 2 and subject 3 give run counts of 2 and 3 with a total of 5, and raise
        /// the run count by 3. The final reset then moves these into the totals and adds 1, so the
        /// run count rises by 4.
        /// </summary>
        internal static void CreateTestMetrics(int msgid, int subject)
        {
            for (int x = 0; x < msgid; x++)
            {
                IncrementMBSMessageidCount();
            }

            for (int x = 0; x < subject; x++)
            {
                IncrementMBSSubjectCount();
                IncrementMBSRunCount();
            }

            ResetMBSRunStats();
        }

        internal static void ClearMetrics()
        {
            MBSRunCount = 0;
            MBSMarkFromMessageid = 0;
            MBSMarkFromSubject = 0;
            MBSTotalMarked = 0;
            MBSSubjectOverflow = 0;

            TotalMBSMarkFromMessageid = 0;
            TotalMBSMarkFromSubject = 0;
            TotalMBSTotalMarked = 0;
            TotalSubjectOverflowDiagnostics = 0;
        }

        /// <summary>
        /// Marks the end of a run; counts made since the previous call do not show in GetMBSMetrics
        /// until it is called.
        /// </summary>
        public static
        void ResetMBSRunStats()
        {
            TotalMBSMarkFromMessageid += MBSMarkFromMessageid;
            TotalMBSMarkFromSubject += MBSMarkFromSubject;
            TotalMBSTotalMarked += MBSTotalMarked;
            TotalSubjectOverflowDiagnostics += MBSSubjectOverflow;

            MBSMarkFromMessageid = 0;
            MBSMarkFromSubject = 0;
            MBSTotalMarked = 0;
            MBSSubjectOverflow = 0;

            IncrementMBSRunCount();
        }

        public static
        void IncrementMBSMessageidCount()
        {
            // Each marking raises both its own counter and the total, so the total always equals
            // the message ID count plus the subject count.
            MBSMarkFromMessageid++;
            MBSTotalMarked++;
        }

        public static
        void IncrementMBSSubjectCount()
        {
            MBSMarkFromSubject++;
            MBSTotalMarked++;
        }

        internal static string GetSingleRunMBSStats()
        {
            return "Stats: MBS" +
            string.Format("\nMarked from MessageID: {0}", MBSMarkFromMessageid) +
            string.Format("\nMarked from Subject: {0} - Enabled: {1} - Overflows: {2}",
            MBSMarkFromSubject,
            ConfigFileReader.EnableMailboxSyncSubjectSearch,
            MBSSubjectOverflow) +
            string.Format("\nTotal Marked: {0}", MBSTotalMarked);
        }

        internal static Dictionary<string, double> GetMBSMetrics()
        {
            Dictionary<string, double> dCollection = new Dictionary<string, double>();
            dCollection.Add(TotalMSGID, TotalMBSMarkFromMessageid);
            // The subject and overflow keys appear only while subject search is enabled; the
            // message ID, total and run count keys are always present.
            if (ConfigFileReader.EnableMailboxSyncSubjectSearch)
            {
                dCollection.Add(TotalSubject, TotalMBSMarkFromSubject);
                dCollection.Add(SubjectOverflow, TotalSubjectOverflowDiagnostics);
            }
            dCollection.Add(TotalMarked, TotalMBSTotalMarked);
            dCollection.Add(TotalRunCount, MBSRunCount);
            return dCollection;
        }
    }
}

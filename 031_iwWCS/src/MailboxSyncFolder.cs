/*
 * Wraps a MAPI search folder that MailboxSync uses to find messages, either by message ID or by
 * subject and first sender. Create builds the folder under a parent and loads the saved search
 * criteria JSON from the current user's registry. If no criteria come back, it makes new ones from
 * the configured regress days and applies them to the folder together with the scope folder. Each
 * ID-based lookup then checks whether the criteria are stale and, if so, reapplies and saves them.
 * SearchCriteria turns LastSync into a string and back for JSON, and Dispose detaches the folder.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.iwRestCloudEM;
using Interop.MIVONOR;
using Microsoft.Win32;

namespace iwWCS
{
    /// <summary>
    /// Search folder that collects the messages for MailboxSync.
    /// </summary>
    public sealed class MailboxSyncFolder : IDisposable
    {
        private const int SEARCH_FOLDER = 2;
        private const string SEARCH_FOLDER_NAME = "WCSE_SFMailboxSync";
        private const string KEY_WCS_CONFIG = @"SOFTWARE\weldaVo\Work\10.0\WCS\Config";
        private const string KEY_SEARCH_CRITERIA = @"MailboxSyncSearchCriteria";
        private MAPIExFolder InternalMapiFolder { get; set; }
        private string ScopeFolderEntryId { get; set; }
        private SearchCriteria CurrentSearchCriteria { get; set; }

        private MailboxSyncFolder(MAPIExFolder folder, MAPIExFolder scope)
        {
            InternalMapiFolder = folder ?? throw new ArgumentNullException(nameof(folder));
            // Both folders are required, but only the scope's entry ID is kept, for later criteria
            // updates.
            ScopeFolderEntryId = scope?.EntryId ?? throw new ArgumentNullException(nameof(scope));
        }

        /// <summary>
        /// Issue 40995: iWCS: Getting messages for server side MailboxSync using Mapi Api
        /// </summary>
        public object GetMessages(string[] msgIds)
        {
            Log.TraceEnter();

            if (Log.IsDebugEnabled)
                Array.ForEach(msgIds, x => Log.Debug(x ?? ""));

            // Items are fetched before the staleness check, so refreshed criteria only affect
            // later calls.
            var items = InternalMapiFolder.GetItemsFromMBSSearchFoldBasedOnMSGID(msgIds);

            if (IsSearchCriteriaChanged(DateTime.Now, CurrentSearchCriteria))
            {
                var sc = new SearchCriteria
                {
                    DaysToRgrss = ReadRegressNumOfDays(),
                    LastSync = DateTime.Now
                };
                UpdateSearchCriteria(sc);
            }

            Log.TraceExit();

            return items;
        }

        public object GetMessages(IWEmailProfile[] candidates)
        {
            Log.TraceEnter();

            if (candidates == null)
                throw new ArgumentNullException(nameof(candidates));

            var input = new System.Collections.Generic.List<string>();
            // Candidates with a null or empty From are skipped. The others become
            // "Subject,FirstSender"; for example, Subject "Hi" and From ["a@b"] give "Hi,a@b".
            Array.ForEach(candidates, x =>
            {
                if (x.From?.Length > 0)
                {
                    input.Add($"{x.Subject},{x.From[0]}");
                    Log.Debug(string.Format("ID = {0}, \"{1}\", {2}, {3}, {4}", x.ID, x.Subject, x.From[0], x.SentDate, x.HasAttachment));
                }
            });

            var items = InternalMapiFolder.GetItemsFromMBSSearchFoldBasedOnSubAndSender(input.ToArray());

            Log.TraceExit();

            return items;
        }

        /// <summary>
        /// A settable static delegate, so the factory can be replaced. On any failure it logs and
        /// returns null instead of throwing. Saved criteria are reused when present, so LastSync
        /// carries over between runs.
        /// </summary>
        public static Func<MAPIExFolder, MAPIExFolder, MailboxSyncFolder> Create { get; set; } = (parent, scope) =>
        {
            try
            {
                var folder = parent.CreateFolder(SEARCH_FOLDER_NAME, SEARCH_FOLDER);

                // When the registry read does not yield a SearchCriteria, fresh criteria are built
                // and saved at once.
                if (!(ReadSearchCriteria() is SearchCriteria sc))
                {
                    sc = new SearchCriteria
                    {
                        DaysToRgrss = ReadRegressNumOfDays(),
                        LastSync = DateTime.Now
                    };
                    WriteSearchCriteria(sc);
                }

                folder.SetMailboxSyncSearchCriteria(sc.DaysToRgrss, scope.EntryId);

                Log.Debug("Setting MailboxSync Search Criteria");

                return new MailboxSyncFolder(folder, scope) { CurrentSearchCriteria = sc };
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(MailboxSyncFolder) + "." + nameof(Create) + "() failed");
            }
            return null;
        };

        private void UpdateSearchCriteria(object input)
        {
            try
            {
                // The folder is updated before the registry write and the field update. If setting
                // the criteria throws, nothing is saved, CurrentSearchCriteria stays the same, and
                // the next call tries again.
                if (input is SearchCriteria sc)
                {
                    InternalMapiFolder.SetMailboxSyncSearchCriteria(sc.DaysToRgrss, ScopeFolderEntryId);
                    WriteSearchCriteria(sc);
                    CurrentSearchCriteria = sc;
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, "failed to set search criteria");
            }
        }

        private static int ReadRegressNumOfDays() => ConfigFileReader.RegressNumOfDaysMailboxSync;

        private static object ReadSearchCriteria()
        {
            // Reads from HKEY_CURRENT_USER, with an empty string as the default value.
            var json = RegistryHandler.GetStringValue(Registry.CurrentUser, KEY_WCS_CONFIG, KEY_SEARCH_CRITERIA, string.Empty);
            return WRestJsonConvert.FromJsonString<SearchCriteria>(json);
        }

        private static void WriteSearchCriteria(object input)
        {
            if (input is SearchCriteria sc)
            {
                string json = WRestJsonConvert.ToJsonString(sc);
                RegistryHandler.SetStringValue(KEY_WCS_CONFIG, KEY_SEARCH_CRITERIA, json);
            }
        }

        private static bool IsSearchCriteriaChanged(DateTime now, object input)
        {
            bool result = false;
            if (input is SearchCriteria sc)
            {
                var diff = now - sc.LastSync;
                // The criteria are stale when the configured days changed, when 14 or more days
                // have passed, or when 7 or more days have passed and today is Saturday or Sunday.
                // For example, LastSync on a Monday and now on the Saturday 5 days later gives
                // false; the Saturday 12 days later gives true.
                if (sc.DaysToRgrss != ReadRegressNumOfDays() || diff.TotalDays >= 14 || (diff.TotalDays >= 7 && IsWeekend(now)))
                    result = true;
            }
            return result;
        }

        private static bool IsWeekend(DateTime dt) => dt.DayOfWeek == DayOfWeek.Sunday || dt.DayOfWeek == DayOfWeek.Saturday;

        public void Dispose()
        {
            // Detaches the folder and clears the reference, so a second Dispose does nothing.
            InternalMapiFolder?.Detach();
            InternalMapiFolder = null;
        }
    }

    [ExcludeFromCodeCoverage]
    [DataContract]
    internal class SearchCriteria
    {
        /// <summary>
        /// The JSON key is "daysToRgress", and a zero value is still written.
        /// </summary>
        [DataMember(Name = "daysToRgress", EmitDefaultValue = true)]
        public int DaysToRgrss { get; set; } = 0;
        [DataMember(EmitDefaultValue = true)]
        public string lastSync { get; set; } = default;
        [IgnoreDataMember]
        public DateTime LastSync { get; set; } = default;
        /// <summary>
        /// A missing or unparsable lastSync gives the default DateTime. The time since then is
        /// huge, so the criteria count as stale at the first check.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext ctx)
        {
            LastSync = DateTime.TryParse(lastSync, out var dt) ? dt : default;
        }
        [OnSerializing]
        void OnSerializing(StreamingContext ctx)
        {
            // The "s" format writes yyyy-MM-ddTHH:mm:ss with no offset, and TryParse reads it back
            // as a local-kind-free time.
            lastSync = LastSync.ToString("s");
        }
    }
}

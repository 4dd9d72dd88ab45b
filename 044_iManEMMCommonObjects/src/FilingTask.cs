/*
 * Holds one queued filing task as plain settable properties so that a reader of the filing queue
 * can fill it, while callers see it through the IFilingTask interface, where only FilingDocumentID
 * is settable.
 */
using System;

namespace iManEMMCommonObjects
{
    /// <summary>
    /// A filing task as read from the local filing queue.
    /// </summary>
    public class FilingTask : IFilingTask
    {
        public int TaskID { get; set; }
        public int RequestID { get; set; }
        public string EMailEntryId { get; set; }
        public string SearchKey { get; set; }
        public string Description { get; set; }
        public string StoreID { get; set; }
        public string FolderID { get; set; }
        public int FilingOptions { get; set; }
        public string LocationMoniker { get; set; }
        public string Database { get; set; }
        public DateTime RequestTime { get; set; }
        public int RetryCount { get; set; }
        public string FilingDocumentID { get; set; }

        /// <summary>The queue's TaskStatus: 0 pending, 1 completed.</summary>
        public int TaskStatus { get; set; }

        /// <summary>
        /// Only status 1 counts as done, so 0 and any other value leave the task pending.
        /// </summary>
        public bool IsDone() => TaskStatus == 1;
    }
}

using System;

namespace iManEMMCommonObjects
{
    /// <summary>
    /// One queued filing task: one e-mail of a filing request going to one location, with the
    /// request's store, folder and options.
    /// </summary>
    public interface IFilingTask
    {
        int TaskID { get; }
        int RequestID { get; }
        string EMailEntryId { get; }
        string SearchKey { get; }
        string Description { get; }
        string StoreID { get; }
        string FolderID { get; }
        int FilingOptions { get; }
        string LocationMoniker { get; }
        string Database { get; }
        DateTime RequestTime { get; }
        int RetryCount { get; }

        /// <summary>The document made on the server once the e-mail is filed.</summary>
        string FilingDocumentID { get; set; }

        /// <summary>Whether the task is completed in the filing queue.</summary>
        bool IsDone();
    }
}

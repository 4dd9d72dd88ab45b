namespace TORDETOR
{
    /// <summary>
    /// One row of FOLDER_INFO: a request to file a whole mail folder to a work folder. The
    /// filing core keeps its own type of this shape and copies the fields across.
    /// </summary>
    public class CFolderInfo
    {
        public string m_sOutlookFolderEntryID { get; set; } = string.Empty;

        public string m_sStoreEntryID { get; set; } = string.Empty;

        public string m_sWorkFolderID { get; set; } = string.Empty;

        public int m_nTaskStatus { get; set; }

        /// <summary>The row's SID.</summary>
        public int m_nRequestID { get; set; }

        /// <summary>Not stored.</summary>
        public int m_nItemsCount { get; set; }

        public bool m_bCopy { get; set; } = true;

        /// <summary>Not stored.</summary>
        public string m_sOutlookFolderName { get; set; } = string.Empty;
    }
}

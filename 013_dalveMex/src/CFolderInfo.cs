/*
 * Plain data holder for one folder's entry IDs, work folder ID, task status, request ID, item
 * count and name.
 */
namespace dalveMex
{
    public class CFolderInfo
    {
		public string m_sOutlookFolderEntryID { get; set; } = string.Empty;

		public string m_sStoreEntryID { get; set; } = string.Empty;

		public string m_sWorkFolderID { get; set; } = string.Empty;

		public int m_nTaskStatus { get; set; }

		public int m_nRequestID { get; set; }

		public int m_nItemsCount { get; set; }

        /// <summary>
        /// Starts true, while the numbers start at zero and the strings empty, so a new instance is
        /// marked for copying unless changed.
        /// </summary>
        public bool m_bCopy { get; set; } = true;

		public string m_sOutlookFolderName { get; set; } = string.Empty;
    }
}

/*
 * Plain data holder tying a folder entry ID and a store entry ID to a server number, database
 * name, folder name and folder ID.
 */
using weldaVo.IWInterfaces;

namespace dalveMex
{
    public class CLinkFolder
    {
        public string m_strFolderEntryID { get; set; } = string.Empty;

        /// <summary>
        /// Has no explicit default, so it stays 0 until set.
        /// </summary>
        public long m_iServerSid { get; set; }

        public string m_strStoreEntryID { get; set; } = string.Empty;

        public string m_strFolderName { get; set; } = string.Empty;

        public string m_strDatabase { get; set; } = string.Empty;

        public string m_strFolderID { get; set; } = string.Empty;
    }
}

namespace TORDETOR
{
    /// <summary>
    /// One row of LINK_FOLDERS: a mail folder linked to a work folder. The filing core keeps its
    /// own type of this shape and copies the fields across.
    /// </summary>
    public class CLinkFolder
    {
        public string m_strFolderEntryID { get; set; } = string.Empty;

        public long m_iServerSid { get; set; }

        public string m_strStoreEntryID { get; set; } = string.Empty;

        public string m_strFolderName { get; set; } = string.Empty;

        public string m_strDatabase { get; set; } = string.Empty;

        public string m_strFolderID { get; set; } = string.Empty;
    }
}

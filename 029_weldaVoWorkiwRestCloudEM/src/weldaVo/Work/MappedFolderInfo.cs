/*
 * Plain data holder for a mapped folder: it links a mailbox folder, known by both a mail ID and a
 * Graph ID, to a work folder by ID and path, and carries a token and four boolean options.
 */
namespace weldaVo.Work
{
    namespace iwRestCloudEM
    {
        #region Gen1.5

        // class holding mapped folder information
        public class MappedFolderInfo
        {
            public string Token { get; set; }
            public string MailboxID { get; set; }
            public string MailFolderGraphID { get; set; }
            public string MailFolderID { get; set; }
            public string WorkFolderID { get; set; }
            public string WorkFolderPath { get; set; }
            public bool FileAsPrivate { get; set; }
            public bool DeleteAfterFiling { get; set; }
            public bool EditMode { get; set; }
            public bool DelaySync { get; set; }
        }
        #endregion

    }
}

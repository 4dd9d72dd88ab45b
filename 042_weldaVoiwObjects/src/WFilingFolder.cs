using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A mail folder mapped to a server folder: new mail in the mail folder is filed there.
    /// The server keeps it by its sid in one library.
    /// </summary>
    public class WFilingFolder : WObjectBase, IWFilingFolder
    {
        public DateTime ChangeWhen { get; set; }
        public DateTime SyncWhen { get; set; }
        public int client_type { get; set; }
        public object dirtyFolderObject { get; set; }
        public bool enabled { get; set; }
        public int filing_option { get; set; }
        /// <summary>The mail folder's entry id.</summary>
        public string folder_entryid { get; set; }
        /// <summary>The server folder's id.</summary>
        public string folder_id { get; set; }
        public string folder_name { get; set; }
        public string mailbox_owner { get; set; }
        public string MailboxFolderId { get; set; }
        /// <summary>Extra filing properties, each "name=value".</summary>
        public WStrings other_properties { get; } = new WStrings();
        IWStrings IWFilingFolder.other_properties => other_properties;
        public int request_type { get; set; }
        public long sid { get; set; }
        /// <summary>The mail store's entry id.</summary>
        public string store_entryid { get; set; }

        /// <summary>A copy of the folder; it shares the profile and other_properties with this one.</summary>
        public WFilingFolder Copy() => (WFilingFolder)MemberwiseClone();
    }
}

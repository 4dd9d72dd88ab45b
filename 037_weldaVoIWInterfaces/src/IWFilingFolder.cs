/*
 * Maps a mail folder to filing on a server. The mail folder is identified by folder and store
 * entry ids, and the mapping carries the filing option, request type, enabled flag, owner, extra
 * properties and the times of the last change and sync.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>An email folder mapped to a server folder for filing.</summary>
    public interface IWFilingFolder
    {
        DateTime ChangeWhen { get; }
        string Database { get; set; }
        IWWeldaVoServer Server { get; }
        DateTime SyncWhen { get; }
        int client_type { get; }
        /// <summary>
        /// Typed as object and settable, so it can hold any value the caller supplies.
        /// </summary>
        object dirtyFolderObject { get; set; }
        bool enabled { get; }
        int filing_option { get; }
        string folder_entryid { get; }
        string folder_id { get; }
        string folder_name { get; }
        string mailbox_owner { get; set; }
        IWStrings other_properties { get; }
        int request_type { get; }
        /// <summary>
        /// sid is a long that can be set, while the other ids are get-only strings.
        /// </summary>
        long sid { get; set; }
        string store_entryid { get; }
    }
}

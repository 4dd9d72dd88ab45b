/*
 * Builds one offline-cache workspace record from a top folder of the document root and the
 * workspace object read for it. The id always comes from the folder's path with any trailing
 * separator trimmed. It therefore matches the workspace_id that iwPortableDocument falls back to
 * for files in that folder. Most other fields are copied from the workspace. The folder supplies
 * the name when the workspace has none, and also the subfolder check and the file-side dates.
 */
using System;
using System.IO;
using System.Linq;
using weldaVo.IWInterfaces;

namespace iwPortable
{
    /// <summary>
    /// A workspace of the offline cache (a top folder of the document root) in the server's REST
    /// shape. Its id is the folder's path, which is how the cache finds its documents.
    /// </summary>
    public class iwPortableWorkspace
    {
        /// <summary>
        /// Unlike most strings here, id has no initial value; the constructor always sets it.
        /// </summary>
        public string id;
        public string name = string.Empty;
        public string description = string.Empty;
        public string owner = string.Empty;
        public string custom1 = string.Empty;
        public string custom2;
        public string author;
        public string @class;
        public string @operator;
        public string database;
        public string default_security;
        public string iwl;
        public string last_user;
        public string location;
        public string subtype;
        public string type;
        public long document_number;
        public long version;
        public long size;
        public long retain_days;
        public bool has_attachment;
        public bool has_subfolders;
        public bool in_use;
        public bool indexable;
        public bool is_checked_out;
        public bool is_contained_saved_search;
        public bool is_content_saved_search;
        public bool is_external;
        public bool is_external_as_normal;
        public bool is_hidden;
        public bool is_hipaa;
        public DateTime activity_date;
        public DateTime create_date;
        public DateTime edit_date;
        public DateTime edit_profile_date;
        public DateTime file_create_date;
        public DateTime file_edit_date;

        public iwPortableWorkspace(DirectoryInfo folder, IWWorkspace workspace)
        {
            id = folder.FullName.TrimEnd('\\', '/');
            // A null or empty name falls back to the folder's name, e.g. "Matters" for
            // "C:\Root\Matters".
            name = string.IsNullOrEmpty(workspace.Name) ? folder.Name : workspace.Name;
            // The ?? keeps description, owner and custom1 at an empty string when the workspace
            // gives null.
            description = workspace.Description ?? string.Empty;
            owner = workspace.Owner ?? string.Empty;
            custom1 = workspace.Custom1 ?? string.Empty;
            custom2 = workspace.Custom2;
            author = workspace.Author;
            @class = workspace.Class;
            @operator = workspace.Operator;
            database = workspace.Database;
            default_security = workspace.DefaultSecurity;
            iwl = workspace.IWL;
            last_user = workspace.LastUser;
            location = workspace.Location;
            subtype = workspace.SubType;
            // type takes the workspace's DocType.
            type = workspace.DocType;
            document_number = workspace.DocNum;
            version = workspace.VersionNumber;
            size = workspace.Size;
            retain_days = workspace.RetainDays;
            has_attachment = workspace.HasAttachment;
            // Read from the disk when the record is built. Any stops at the first subfolder, so at
            // most one entry is enumerated.
            has_subfolders = folder.EnumerateDirectories().Any();
            in_use = workspace.InUse;
            is_checked_out = workspace.IsCheckedOut;
            is_contained_saved_search = workspace.Is_Container_Saved_Search;
            is_content_saved_search = workspace.Is_Content_Saved_Search;
            is_external = workspace.IsExternal;
            is_external_as_normal = workspace.Is_External_as_normal;
            is_hidden = workspace.Is_Hidden;
            is_hipaa = workspace.IsHiPaa;
            create_date = workspace.CreateDate;
            edit_date = workspace.EditDate;
            // Folder dates are local times from DirectoryInfo. edit_profile_date is never set and
            // stays DateTime.MinValue.
            file_create_date = folder.CreationTime;
            // This write time also feeds activity_date below, which keeps the later of it and the
            // workspace's ActivityDate. A folder written after the workspace's last recorded
            // activity gives the folder's time.
            file_edit_date = folder.LastWriteTime;
            // Activity in the folder counts as activity on the workspace.
            activity_date = workspace.ActivityDate > folder.LastWriteTime ? workspace.ActivityDate : folder.LastWriteTime;
        }
    }
}

/*
 * Builds one offline-cache document record from a local file, the folder holding it and the
 * document profile read for it. The constructor copies profile values into public fields named in
 * the REST style. Where the profile is empty it falls back to the file system: the file name for
 * the name, the file's extension, and the folder's path and name for the workspace. Size and the
 * file dates always come from the file itself. Fields the constructor doesn't set keep their
 * initial value: an empty string, null, false, zero or DateTime.MinValue.
 */
using System;
using System.IO;
using weldaVo.IWInterfaces;

namespace iwPortable
{
    /// <summary>
    /// A local document of the offline cache in the server's REST shape: its profile, with the
    /// file's own size and dates, in the workspace folder that holds it.
    /// </summary>
    public class iwPortableDocument
    {
        /// <summary>
        /// id, name and author start empty, and the constructor keeps them non-null with ?? or a
        /// fallback, as it does for type and extension.
        /// </summary>
        public string id = string.Empty;
        public string name = string.Empty;
        public string author = string.Empty;
        public string author_description;
        public string @operator;
        public string operator_description;
        public string @class;
        public string subclass;
        public string type = string.Empty;
        public string extension = string.Empty;
        public string database;
        public string default_security;
        public string comment;
        public string iwl;
        public string last_user;
        public string workspace_id;
        public string workspace_name;
        public long document_number;
        public long version;
        /// <summary>
        /// The local file's length in bytes, not a size taken from the profile.
        /// </summary>
        public long size;
        public bool has_attachment;
        public bool in_use;
        public bool is_checked_out;
        public bool is_hipaa;
        public bool is_most_recent_activity;
        public DateTime activity_date;
        public DateTime create_date;
        public DateTime edit_date;
        public DateTime edit_profile_date;
        public DateTime file_create_date;
        public DateTime file_edit_date;
        /// <summary>
        /// Named custom1 to custom30 in the record, but the constructor copies only custom1 and
        /// custom2 from the profile.
        /// </summary>
        public string custom1, custom2, custom3, custom4, custom5, custom6, custom7, custom8, custom9, custom10;
        public string custom11, custom12, custom13, custom14, custom15, custom16, custom17, custom18, custom19, custom20;
        public string custom21, custom22, custom23, custom24, custom25, custom26, custom27, custom28, custom29, custom30;
        public string custom1_description, custom2_description, custom3_description, custom4_description, custom5_description, custom6_description;
        public string custom7_description, custom8_description, custom9_description, custom10_description, custom11_description, custom12_description;
        public string custom29_description, custom30_description;

        public iwPortableDocument(FileInfo file, DirectoryInfo folder, IWDocument profile)
        {
            id = profile.ID ?? string.Empty;
            // An empty description falls back to the file name without its extension; for example,
            // "Plan.docx" gives "Plan".
            name = string.IsNullOrEmpty(profile.Description) ? Path.GetFileNameWithoutExtension(file.Name) : profile.Description;
            author = profile.Author ?? string.Empty;
            @operator = profile.Operator;
            @class = profile.Class;
            subclass = profile.SubClass;
            type = profile.Type ?? string.Empty;
            // FileInfo.Extension includes the dot, so TrimStart turns ".docx" into "docx". A file
            // with no extension gives an empty string.
            extension = string.IsNullOrEmpty(profile.DocExtension) ? file.Extension.TrimStart('.') : profile.DocExtension;
            database = profile.Database;
            default_security = profile.DefaultSecurity;
            iwl = profile.IWL;
            last_user = profile.LastUser;
            // The trailing separator is trimmed the same way iwPortableWorkspace trims its id, so
            // both give the same value for one folder. For example, "C:\Root\WS\" becomes
            // "C:\Root\WS".
            workspace_id = string.IsNullOrEmpty(profile.workspace_id) ? folder.FullName.TrimEnd('\\', '/') : profile.workspace_id;
            workspace_name = string.IsNullOrEmpty(profile.workspace_name) ? folder.Name : profile.workspace_name;
            // Numbers and flags are copied from the profile as they are.
            document_number = profile.DocNum;
            version = profile.VersionNumber;
            size = file.Length;
            has_attachment = profile.HasAttachment;
            in_use = profile.InUse;
            is_checked_out = profile.IsCheckedOut;
            is_hipaa = profile.IsHiPaa;
            is_most_recent_activity = profile.IsMostRecentActivity;
            activity_date = profile.Activity_Date;
            create_date = profile.CreateDate;
            edit_profile_date = profile.EditProfileTime;
            // Both file dates are local times read from FileInfo when the record is built.
            file_create_date = file.CreationTime;
            file_edit_date = file.LastWriteTime;
            // The local copy may have been edited offline since its profile was read.
            edit_date = profile.EditDate > file.LastWriteTime ? profile.EditDate : file.LastWriteTime;
            custom1 = profile.Custom1;
            custom2 = profile.Custom2;
        }
    }
}

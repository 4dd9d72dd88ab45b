/*
 * Holds a folder of the document store whose attributes live in a profile keyed by the server's
 * field names; most properties read and write that profile directly. The JSON constructor loads
 * the folder, copies its nested "profile" object into a separate document profile and parses its
 * wstype. Parent and Workspace are built fresh on each call from stored ids. They carry only id,
 * database and server (plus name and type for the workspace), so they are stubs rather than loaded
 * folders. Sub-folders, contents, paths, activity date and Has_Documents are plain values set by
 * callers.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A folder of the document store, read from the server's folder JSON: its profile, parent,
    /// workspace, sub-folders and the default profile of the documents filed in it.
    /// </summary>
    public class WFolder : WProfiledContainer, IWFolder
    {
        /// <summary>
        /// Kept apart from Profile: it holds the defaults for documents filed here, not the
        /// folder's own attributes.
        /// </summary>
        private readonly WProfile _documentProfile = new WProfile();

        public WFolder()
        {
        }

        /// <summary>Reads a folder from its JSON (or an answer whose "data" holds it).</summary>
        public WFolder(string json, string serverUrl)
        {
            // The loaded item may be null, hence the null-conditional reads below.
            var item = Load(json, serverUrl);
            // Only a JSON object under "profile" is copied; a missing or non-object value leaves
            // the document profile empty.
            if (item?["profile"] is Newtonsoft.Json.Linq.JObject profile)
            {
                _documentProfile.Load(profile);
            }
            // With no item, null is what reaches the parser.
            WSType = WSTypeNames.Parse((string)item?["wstype"]);
        }

        public DateTime ActivityDate { get; set; }

        public string DefaultSecurity { get => Profile.Text("default_security"); set => Profile["default_security"] = value; }

        public DateTime EditDate { get => Profile.Date("edit_date"); set => Profile["edit_date"] = value; }

        public bool Is_External_as_normal { get => Profile.Flag("is_external_as_normal"); set => Profile["is_external_as_normal"] = value; }

        public string Folder_Type { get => Profile.Text("folder_type"); set => Profile["folder_type"] = value; }

        public bool Has_SubFolders { get => Profile.Flag("has_subfolders"); set => Profile["has_subfolders"] = value; }

        /// <summary>
        /// Unlike Has_SubFolders, this is not backed by the profile, so loading JSON does not set
        /// it.
        /// </summary>
        public bool Has_Documents { get; set; }

        public bool Is_Container_Saved_Search { get => Profile.Flag("is_container_saved_search"); set => Profile["is_container_saved_search"] = value; }

        public bool Is_Content_Saved_Search { get => Profile.Flag("is_content_saved_search"); set => Profile["is_content_saved_search"] = value; }

        public bool Is_Hidden { get => Profile.Flag("is_hidden"); set => Profile["is_hidden"] = value; }

        public string Owner { get => Profile.Text("owner"); set => Profile["owner"] = value; }

        public string Owner_Description { get => Profile.Text("owner_description"); set => Profile["owner_description"] = value; }

        public string Parent_ID { get => Profile.Text("parent_id"); set => Profile["parent_id"] = value; }

        /// <summary>
        /// Each read builds a new stub; an empty Parent_ID gives null.
        /// </summary>
        public IWFolder Parent => string.IsNullOrEmpty(Parent_ID) ? null : new WFolder { ID = Parent_ID, Database = Database, ServerName = ServerName };

        public string SubType => Profile.Text("subtype");

        public string View_Type { get => Profile.Text("view_type"); set => Profile["view_type"] = value; }

        public string Name { get => Profile.Text("name"); set => Profile["name"] = value; }

        public string Description { get => Profile.Text("description"); set => Profile["description"] = value; }

        public string FullEmail { get => Profile.Text("email"); set => Profile["email"] = value; }

        /// <summary>
        /// Like Parent, a new stub per read, null when Workspace_ID is empty; its name comes from
        /// workspace_name.
        /// </summary>
        public IWWorkspace Workspace => string.IsNullOrEmpty(Workspace_ID) ? null
            : new WWorkspace { ID = Workspace_ID, Database = Database, ServerName = ServerName, Name = Workspace_Name, WSType = WSTypes.WST_WORKSPACE };

        public string Workspace_ID { get => Profile.Text("workspace_id"); set => Profile["workspace_id"] = value; }

        public string Workspace_Name { get => Profile.Text("workspace_name"); set => Profile["workspace_name"] = value; }

        /// <summary>The sub-folders, where the caller filled them in (e.g. from a path answer).</summary>
        public IWObjects SubFolders { get; set; }

        public IWObjects Contents { get; set; }

        public string HttpLink => Profile.Text("iwl");

        public string FullPath { get; set; }

        /// <summary>
        /// Same value as FullPath; no separate display form is computed.
        /// </summary>
        public string DisplayPath => FullPath;

        /// <summary>
        /// Each folder starts with its own empty set.
        /// </summary>
        public IWAdditionalProperties AdditionalProperties { get; set; } = new WAdditionalProperties();

        /// <summary>A folder id, "DB!123".</summary>
        public static bool IsWellFormedIdString(string id) => id != null && System.Text.RegularExpressions.Regex.IsMatch(id, @"^[^!\s]+![0-9]+$");

        /// <summary>The default profile of documents filed in this folder (class, custom fields…).</summary>
        public IWProfile DocumentProfile => _documentProfile;
    }
}

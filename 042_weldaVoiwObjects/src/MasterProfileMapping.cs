/*
 * Builds the server-field-to-attribute dictionaries from the WSProfileAttributeID names, once in
 * the static constructor and again on each call to CreateProfileIDFieldNameMappingForBinding. Each
 * name starting "imProfile" becomes a snake-case field name, renamed through ServerSpelling where
 * listed, and collected in SAllProfileMapping. The other seven mappings are filtered or full
 * copies of it. Each build gives every property a new dictionary, so a caller holding an earlier
 * one keeps the old contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The mapping of the server's profile fields (e.g. "document_number", "custom5") to profile
    /// attributes, per kind of object, for the picker's grid columns and the fields it asks for.
    /// A field's name is the attribute's name without "imProfile" in snake case, save the few
    /// the server spells otherwise.
    /// </summary>
    public static class MasterProfileMapping
    {
        /// <summary>
        /// Keys are the forms the snake-case conversion produces, values the server's names:
        /// imProfileDocNum gives "doc_num", stored as "document_number".
        /// </summary>
        private static readonly Dictionary<string, string> ServerSpelling = new Dictionary<string, string>
        {
            { "doc_num", "document_number" }, { "checked_out", "is_checked_out" }, { "in_use", "is_in_use" },
            { "archived", "is_archived" }, { "declared", "is_declared" }, { "edit_profile_time", "edit_profile_date" },
            { "email_bcc", "bcc" }, { "email_cc", "cc" }, { "email_from", "from" }, { "email_to", "to" },
            { "email_received_date", "received_date" }, { "email_send_time", "sent_date" }, { "access_time", "activity_date" }
        };

        /// <summary>
        /// Names as stored after renaming; the document mappings leave these out.
        /// </summary>
        private static readonly string[] EmailFields = { "bcc", "cc", "from", "to", "received_date", "sent_date", "has_attachment", "attribute_id__email_recipient", "attribute_id__email_sender_name" };

        /// <summary>
        /// These, with any field starting "custom", make up the four container mappings.
        /// </summary>
        private static readonly string[] ContainerFields = { "name", "description", "owner", "owner_description", "default_security", "database", "workspace_id", "workspace_name", "create_date", "edit_date", "location", "email", "class", "class_description", "sub_class", "sub_class_description" };

        public static Dictionary<string, WSProfileAttributeID> SAllProfileMapping { get; private set; }

        public static Dictionary<string, WSProfileAttributeID> SDocumentProfileMapping { get; private set; }

        public static Dictionary<string, WSProfileAttributeID> SDocumentShortcutProfileMapping { get; private set; }

        public static Dictionary<string, WSProfileAttributeID> SEMailProfileMapping { get; private set; }

        public static Dictionary<string, WSProfileAttributeID> SWorkspaceProfileMapping { get; private set; }

        public static Dictionary<string, WSProfileAttributeID> SWorkspaceShortcutProfileMapping { get; private set; }

        public static Dictionary<string, WSProfileAttributeID> SFolderProfileMapping { get; private set; }

        public static Dictionary<string, WSProfileAttributeID> SCustomProfileMapping { get; private set; }

        static MasterProfileMapping()
        {
            CreateProfileIDFieldNameMappingForBinding();
        }

        /// <summary>Builds the mappings from the profile attributes (again, when called again).</summary>
        public static void CreateProfileIDFieldNameMappingForBinding()
        {
            var all = new Dictionary<string, WSProfileAttributeID>();
            foreach (WSProfileAttributeID id in Enum.GetValues(typeof(WSProfileAttributeID)))
            {
                string name = id.ToString();
                if (!name.StartsWith("imProfile", StringComparison.Ordinal))
                {
                    continue;
                }

                // An underscore goes before each capital that follows a lower-case letter or
                // digit. "EmailBCC" becomes "Email_BCC" and then "email_bcc", because the second
                // and third capitals follow a capital. "Custom5" becomes "custom5".
                string field = Regex.Replace(name.Substring("imProfile".Length), "(?<=[a-z0-9])([A-Z])", "_$1").ToLowerInvariant();
                field = ServerSpelling.TryGetValue(field, out string spelled) ? spelled : field;
                // When two attributes give the same field, the first one enumerated keeps it.
                if (!all.ContainsKey(field))
                {
                    all[field] = id;
                }
            }

            SAllProfileMapping = all;
            // The e-mail mapping keeps every field, the e-mail fields included.
            SEMailProfileMapping = new Dictionary<string, WSProfileAttributeID>(all);
            SDocumentProfileMapping = all.Where(pair => !EmailFields.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
            // This is a separate copy, so changing one document mapping leaves the other as it
            // was.
            SDocumentShortcutProfileMapping = new Dictionary<string, WSProfileAttributeID>(SDocumentProfileMapping);
            // Each call makes a new dictionary, so the four container mappings share no instance.
            SWorkspaceProfileMapping = Containers(all);
            SWorkspaceShortcutProfileMapping = Containers(all);
            SFolderProfileMapping = Containers(all);
            SCustomProfileMapping = Containers(all);
        }

        /// <summary>The fields of workspaces, folders and clients: the container fields and the custom fields.</summary>
        private static Dictionary<string, WSProfileAttributeID> Containers(Dictionary<string, WSProfileAttributeID> all)
        {
            // The ordinal prefix test keeps "custom1" through "custom29" and any other "custom…"
            // field.
            return all.Where(pair => ContainerFields.Contains(pair.Key) || pair.Key.StartsWith("custom", StringComparison.Ordinal))
                .ToDictionary(pair => pair.Key, pair => pair.Value);
        }
    }
}

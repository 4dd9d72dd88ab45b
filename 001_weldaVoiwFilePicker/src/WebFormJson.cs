/*
 * Serializes folder profiles, document profiles and document trustees into JSON for a web form,
 * using Newtonsoft.Json. Profile attributes are written by walking one table that maps attribute
 * IDs to property names, emitting only the attributes whose value is non-null. Fixed fields
 * follow, such as ids, workspace details, the type name and the access name produced by the
 * Convert overloads. The save-form method combines these writers into one nested object. The
 * public Write methods append to a caller's writer, so they must be called where a property or
 * array element is legal. An unmapped type or access value throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

using Newtonsoft.Json;

namespace weldaVo.iwFilePicker
{
    [ExcludeFromCodeCoverage]
    public static class WebFormJson
    {
        /// <summary>
        /// Shared by document and folder profiles. Each listed attribute ID is looked up on the
        /// object and, when its value is non-null, written under the mapped name. Attributes
        /// missing from this table are never written, and adding an entry adds the property to both
        /// kinds of profile.
        /// </summary>
        static readonly Dictionary<WSProfileAttributeID, string> SDocumentProfileMapping = new Dictionary<WSProfileAttributeID, string>
        {
            { WSProfileAttributeID.imProfileDocNum, "document_number" },
            { WSProfileAttributeID.imProfileAuthor, "author" },
            { WSProfileAttributeID.imProfileOwner, "owner" },
            { WSProfileAttributeID.imProfileOperator, "operator" },
            { WSProfileAttributeID.imProfileClass, "class" },
            { WSProfileAttributeID.imProfileSubClass, "subclass" },
            { WSProfileAttributeID.imProfileCreateDate, "create_date" },
            { WSProfileAttributeID.imProfileEditDate, "edit_date" },
            { WSProfileAttributeID.imProfileRetainDays, "retain_days" },
            { WSProfileAttributeID.imProfileComment, "comment" },
            { WSProfileAttributeID.imProfileCustom1, "custom1" },
            { WSProfileAttributeID.imProfileCustom2, "custom2" },
            { WSProfileAttributeID.imProfileCustom3, "custom3" },
            { WSProfileAttributeID.imProfileCustom4, "custom4" },
            { WSProfileAttributeID.imProfileCustom5, "custom5" },
            { WSProfileAttributeID.imProfileCustom6, "custom6" },
            { WSProfileAttributeID.imProfileCustom7, "custom7" },
            { WSProfileAttributeID.imProfileCustom8, "custom8" },
            { WSProfileAttributeID.imProfileCustom9, "custom9" },
            { WSProfileAttributeID.imProfileCustom10, "custom10" },
            { WSProfileAttributeID.imProfileCustom11, "custom11" },
            { WSProfileAttributeID.imProfileCustom12, "custom12" },
            { WSProfileAttributeID.imProfileCustom13, "custom13" },
            { WSProfileAttributeID.imProfileCustom14, "custom14" },
            { WSProfileAttributeID.imProfileCustom15, "custom15" },
            { WSProfileAttributeID.imProfileCustom16, "custom16" },
            { WSProfileAttributeID.imProfileCustom17, "custom17" },
            { WSProfileAttributeID.imProfileCustom18, "custom18" },
            { WSProfileAttributeID.imProfileCustom19, "custom19" },
            { WSProfileAttributeID.imProfileCustom20, "custom20" },
            { WSProfileAttributeID.imProfileCustom21, "custom21" },
            { WSProfileAttributeID.imProfileCustom22, "custom22" },
            { WSProfileAttributeID.imProfileCustom23, "custom23" },
            { WSProfileAttributeID.imProfileCustom24, "custom24" },
            { WSProfileAttributeID.imProfileCustom25, "custom25" },
            { WSProfileAttributeID.imProfileCustom26, "custom26" },
            { WSProfileAttributeID.imProfileCustom27, "custom27" },
            { WSProfileAttributeID.imProfileCustom28, "custom28" },
            { WSProfileAttributeID.imProfileCustom29, "custom29" },
            { WSProfileAttributeID.imProfileCustom30, "custom30" },
            { WSProfileAttributeID.imProfileDatabase, "database" },
            { WSProfileAttributeID.imProfileVersion, "version" },
            { WSProfileAttributeID.imProfileName, "name" },
            { WSProfileAttributeID.imProfileDefaultSecurity, "default_security" },
            { WSProfileAttributeID.imProfileType, "type" },
            { WSProfileAttributeID.imProfileSize, "size" },
            { WSProfileAttributeID.imProfileIsRelated, "is_related" },
            { WSProfileAttributeID.imProfileInUse, "is_in_use" },
            { WSProfileAttributeID.imProfileInUseBy, "in_use_by" },
            { WSProfileAttributeID.imProfileLastUser, "last_user" },
            { WSProfileAttributeID.imProfileCheckedOut, "is_checked_out" },
            { WSProfileAttributeID.imProfileTypeDescription, "type_description" },
            { WSProfileAttributeID.imProfileAuthorDescription, "author_description" },
            { WSProfileAttributeID.imProfileOperatorDescription, "operator_description" },
            { WSProfileAttributeID.imProfileLastUserDescription, "last_user_description" },
            { WSProfileAttributeID.imProfileInUseByDescription, "in_use_by_description" },
            { WSProfileAttributeID.imProfileClassDescription, "class_description" },
            { WSProfileAttributeID.imProfileSubClassDescription, "subclass_description" },
            { WSProfileAttributeID.imProfileCustom1Description, "custom1_description" },
            { WSProfileAttributeID.imProfileCustom2Description, "custom2_description" },
            { WSProfileAttributeID.imProfileCustom3Description, "custom3_description" },
            { WSProfileAttributeID.imProfileCustom4Description, "custom4_description" },
            { WSProfileAttributeID.imProfileCustom5Description, "custom5_description" },
            { WSProfileAttributeID.imProfileCustom6Description, "custom6_description" },
            { WSProfileAttributeID.imProfileCustom7Description, "custom7_description" },
            { WSProfileAttributeID.imProfileCustom8Description, "custom8_description" },
            { WSProfileAttributeID.imProfileCustom9Description, "custom9_description" },
            { WSProfileAttributeID.imProfileCustom10Description, "custom10_description" },
            { WSProfileAttributeID.imProfileCustom11Description, "custom11_description" },
            { WSProfileAttributeID.imProfileCustom12Description, "custom12_description" },
            { WSProfileAttributeID.imProfileOwnerDescription, "owner_description" },
            { WSProfileAttributeID.imProfileCustom29Description, "custom29_description" },
            { WSProfileAttributeID.imProfileCustom30Description, "custom30_description" },
            { WSProfileAttributeID.imProfileIsExternal, "is_external" },
            { WSProfileAttributeID.wsEXTERNALASNORMAL, "is_external_as_normal" },
            { WSProfileAttributeID.wsRESTORABLE, "is_restorable" },
            { WSProfileAttributeID.imProfileIsHipaa, "is_hipaa" },
            { WSProfileAttributeID.imProfileHasAttachment, "has_attachment" },
            { WSProfileAttributeID.imProfileExtension, "extension" },
            { WSProfileAttributeID.imProfileFileCreateDate, "file_create_date" },
            { WSProfileAttributeID.imProfileFileEditDate, "file_edit_date" },
            { WSProfileAttributeID.imProfileAccessTime, "access_time" },
            { WSProfileAttributeID.imProfileDeclared, "is_declared" },
            { WSProfileAttributeID.wsDECLARED_DATE, "declared_date" },
            { WSProfileAttributeID.imProfileDescription, "description" },
            { WSProfileAttributeID.imProfileEmail, "email" },
        };

        /// <summary>
        /// Produces {"selected": folder ID, "filename": document description, "loc": folder ID,
        /// "output_data": {...}}. Output_data holds "selected" as [folder profile], "loc" as the
        /// folder profile, "doc_profile" and "profile" as the same document profile twice, and the
        /// "user_trustees" and "group_trustees" arrays. Both trustee arrays are absent when the
        /// document has no security list.
        /// </summary>
        public static string GetFileSaveFormReturnedJson(IWFolder folder, IWDocument document)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            StringBuilder builder = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new System.IO.StringWriter(builder)))
            {
                writer.WriteStartObject();
                // Set after the first token, so indentation applies to the tokens written from
                // here on.
                writer.Formatting = Formatting.Indented;

                writer.WritePropertyName("selected");
                writer.WriteValue(folder.ID);

                writer.WritePropertyName("filename");
                writer.WriteValue(document.Description);

                writer.WritePropertyName("loc");
                writer.WriteValue(folder.ID);

                writer.WritePropertyName("output_data");
                writer.WriteStartObject();

                writer.WritePropertyName("selected");
                writer.WriteStartArray();
                // A null property name makes the folder profile an unnamed object, which is the
                // form an array element needs.
                WriteFolderProfileAsJson(folder, null, writer);
                writer.WriteEndArray();

                // Inside output_data the profile must be a named property, so "loc" is passed.
                WriteFolderProfileAsJson(folder, "loc", writer);
                WriteDocumentProfileAsJson(document, "doc_profile", writer);
                WriteDocumentProfileAsJson(document, "profile", writer);
                // Both trustee writers read the same security list, filtering by type "user" and
                // then "group" into two separate arrays.
                WriteUserTrusteesAsJson(document, writer);
                WriteGroupTrusteesAsJson(document, writer);

                // The first call closes output_data and the second closes the outer object.
                writer.WriteEndObject();
                writer.WriteEndObject();
            }

            // Read only after the using block, once the writer has been disposed and its output
            // flushed into builder.
            return builder.ToString();
        }

        /// <summary>
        /// Always writes a property name first, so the caller must be inside a JSON object. Writes
        /// the id and every mapped attribute whose value is non-null. Workspace id and name are
        /// each written only when non-empty, then the type name, the IWL only when non-empty, and
        /// the access name.
        /// </summary>
        public static void WriteDocumentProfileAsJson(IWDocument document, string propertyName, JsonWriter writer)
        {
            writer.WritePropertyName(propertyName);
            writer.WriteStartObject();

            writer.WritePropertyName("id");
            writer.WriteValue(document.ID);

            // Walks the table's keys, then indexes back into the table for the property name. A
            // null attribute value omits the property entirely instead of writing null.
            foreach (var item in SDocumentProfileMapping.Select(item => item.Key))
            {
                object value = document.GetAttributeValueByID(item);
                if (value != null)
                {
                    writer.WritePropertyName(SDocumentProfileMapping[item]);
                    writer.WriteValue(value);
                }
            }
            if (!string.IsNullOrEmpty(document.workspace_id))
            {
                writer.WritePropertyName("workspace_id");
                writer.WriteValue(document.workspace_id);
            }
            if (!string.IsNullOrEmpty(document.workspace_name))
            {
                writer.WritePropertyName("workspace_name");
                writer.WriteValue(document.workspace_name);
            }
            writer.WritePropertyName("wstype");
            // Convert throws for a type outside its switch, which aborts the whole write partway
            // through.
            writer.WriteValue(Convert(document.WSType));

            if (!string.IsNullOrEmpty(document.IWL))
            {
                writer.WritePropertyName("iwl");
                writer.WriteValue(document.IWL);
            }
            writer.WritePropertyName("access");
            writer.WriteValue(Convert(document.EffectiveRights));

            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes one unnamed folder object with the writer's default, unindented formatting and
        /// returns it as a string. No enclosing object is needed because no property name is
        /// written.
        /// </summary>
        public static string GetFolderAsJson(IWFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            StringBuilder builder = new StringBuilder();
            using (JsonWriter writer = new JsonTextWriter(new System.IO.StringWriter(builder)))
            {
                WriteFolderProfileAsJson(folder, null, writer);
            }

            return builder.ToString();
        }

        /// <summary>
        /// A null or empty propertyName writes a bare object, as needed for an array element or a
        /// top-level value. Otherwise the object is a named property of the enclosing object. The
        /// workspace id and name come from the folder's Workspace and are written together or not
        /// at all. The folder flags are always written.
        /// </summary>
        public static void WriteFolderProfileAsJson(IWFolder folder, string propertyName, JsonWriter writer)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            if (!string.IsNullOrEmpty(propertyName))
            {
                writer.WritePropertyName(propertyName);
            }
            writer.WriteStartObject();

            writer.WritePropertyName("id");
            writer.WriteValue(folder.ID);

            foreach (var item in SDocumentProfileMapping.Select(item => item.Key))
            {
                object value = folder.GetAttributeValueByID(item);
                if (value != null)
                {
                    writer.WritePropertyName(SDocumentProfileMapping[item]);
                    writer.WriteValue(value);
                }
            }

            // Parent_id is omitted when empty.
            if (!string.IsNullOrEmpty(folder.Parent_ID))
            {
                writer.WritePropertyName("parent_id");
                writer.WriteValue(folder.Parent_ID);
            }
            if (folder.Workspace != null)
            {
                writer.WritePropertyName("workspace_id");
                writer.WriteValue(folder.Workspace.ID);

                writer.WritePropertyName("workspace_name");
                writer.WriteValue(folder.Workspace.Name);
            }
            writer.WritePropertyName("view_type");
            writer.WriteValue(folder.View_Type);

            writer.WritePropertyName("folder_type");
            writer.WriteValue(folder.Folder_Type);

            writer.WritePropertyName("has_subfolders");
            writer.WriteValue(folder.Has_SubFolders);

            writer.WritePropertyName("has_documents");
            writer.WriteValue(folder.Has_Documents);

            writer.WritePropertyName("is_container_saved_search");
            writer.WriteValue(folder.Is_Container_Saved_Search);

            writer.WritePropertyName("is_content_saved_search");
            writer.WriteValue(folder.Is_Content_Saved_Search);

            writer.WritePropertyName("is_external_as_normal");
            writer.WriteValue(folder.Is_External_as_normal);

            writer.WritePropertyName("wstype");
            writer.WriteValue(Convert(folder.WSType));

            writer.WritePropertyName("access");
            writer.WriteValue(Convert(folder.EffectiveRights));

            writer.WriteEndObject();
        }

        /// <summary>
        /// A null document throws. A null security list writes nothing, not even an empty
        /// user_trustees array. Entries whose type is not exactly "user", compared
        /// case-sensitively, are skipped. For example, entries typed "user", "group" and "User"
        /// write only the first.
        /// </summary>
        public static void WriteUserTrusteesAsJson(IWDocument document, JsonWriter writer)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (document.documentSecurity == null)
            {
                return;
            }

            writer.WritePropertyName("user_trustees");
            writer.WriteStartArray();

            foreach (IWACL acl in document.documentSecurity)
            {
                if (acl.type != "user")
                {
                    continue;
                }

                WriteAclAsJson(acl, writer);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Follows the same rules as the user writer, but keeps type "group". Called after it in
        /// the save form, so group_trustees follows user_trustees.
        /// </summary>
        public static void WriteGroupTrusteesAsJson(IWDocument document, JsonWriter writer)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (document.documentSecurity == null)
            {
                return;
            }

            writer.WritePropertyName("group_trustees");
            writer.WriteStartArray();

            foreach (IWACL acl in document.documentSecurity)
            {
                if (acl.type != "group")
                {
                    continue;
                }

                WriteAclAsJson(acl, writer);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Copies each ACL, in array order, into a new WACLs and returns it as IWACLs.
        /// </summary>
        public static IWACLs Convert(IWACL[] acls)
        {
            WACLs returnValue = new WACLs();
            foreach (IWACL acl in acls)
            {
                returnValue.Add(acl);
            }

            return returnValue;
        }

        /// <summary>
        /// Maps a type to its JSON name. Both wsWSShortcut and WST_FOLDER_SHORTCUT become
        /// "folder_shortcut". Any value not listed throws ArgumentOutOfRangeException carrying the
        /// value.
        /// </summary>
        public static string Convert(WSTypes wSTypes)
        {
            switch (wSTypes)
            {
                case WSTypes.WSTypes_Document:
                    return "document";

                case WSTypes.WST_FOLDER:
                    return "folder";

                case WSTypes.WST_WORKSPACE:
                    return "workspace";

                case WSTypes.WST_Email:
                    return "email";

                case WSTypes.wsWSShortcut:
                case WSTypes.WST_FOLDER_SHORTCUT:
                    return "folder_shortcut";

                case WSTypes.WST_WORKSPACE_SHORTCUT:
                    return "workspace_shortcut";

                case WSTypes.WSTypes_DocumentShortcut:
                    return "document_shortcut";

                default:
                    throw new ArgumentOutOfRangeException(nameof(wSTypes), wSTypes, null);
            }
        }

        /// <summary>
        /// The four handled rights map to names equal to their member names. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string Convert(WSAccessRights wsAccess)
        {
            switch (wsAccess)
            {
                case WSAccessRights.no_access: return "no_access";
                case WSAccessRights.full_access: return "full_access";
                case WSAccessRights.read: return "read";
                case WSAccessRights.read_write: return "read_write";

                default: throw new ArgumentOutOfRangeException(nameof(wsAccess), wsAccess, null);
            }
        }

        /// <summary>
        /// Writes one trustee object. The access property carries the raw value, and access_level
        /// carries the name Convert gives that same value, so an access value outside Convert's
        /// switch throws here.
        /// </summary>
        public static void WriteAclAsJson(IWACL trustee, JsonWriter writer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("access");
            writer.WriteValue(trustee.access);

            writer.WritePropertyName("access_level");
            writer.WriteValue(Convert(trustee.access));

            writer.WritePropertyName("allow_logon");
            writer.WriteValue(trustee.allow_logon);

            writer.WritePropertyName("id");
            writer.WriteValue(trustee.id);

            writer.WritePropertyName("is_external");
            writer.WriteValue(trustee.is_external);

            writer.WritePropertyName("name");
            writer.WriteValue(trustee.name);

            writer.WritePropertyName("type");
            writer.WriteValue(trustee.type);

            writer.WriteEndObject();
        }
    }
}

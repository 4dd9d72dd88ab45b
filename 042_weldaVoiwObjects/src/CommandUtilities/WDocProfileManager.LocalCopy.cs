using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// The profile record of a local copy, "&lt;file&gt;.prf" beside the file: the serialized profile
    /// (the document's server JSON under "doc_profile") with the local details the object model
    /// keeps (server, hash of the content as the server has it, virtual state, link mark, the
    /// additional properties the client reads back, a pending request context). While Office
    /// rewrites a file, a backup of the record waits in "&lt;file&gt;.prf.bak".
    /// </summary>
    public static partial class WDocProfileManager
    {
        private const string RecordExtension = ".prf";
        private const string BackupExtension = ".prf.bak";
        private const string RequestContextField = "request_context";

        /// <summary>The additional properties that the client reads from a document found by its path.</summary>
        private static readonly string[] KeptProperties = { "OriginalDocumentID", "weldaVoLink", "FileAsPrivate" };

        /// <summary>The document whose local copy the file is; null for a file without a record.</summary>
        public static IWDocument GetWDocumentFromPath(string filePath)
        {
            JObject record = File.Exists(filePath) ? ReadRecord(filePath, RecordExtension) : null;
            IWDocument wDoc = CreateDocumentObjectFromJToken(record?["doc_profile"]?.ToString(), null);
            if (wDoc == null)
            {
                return null;
            }
            wDoc.ServerName = (string)record["server"];
            if (wDoc is WObjectBase wObject)
            {
                wObject.InternalID = (string)record["internal_id"] ?? wDoc.ID;
            }
            wDoc.Hash = (string)record["hash"];
            wDoc.IsVirtual = (bool?)record["is_virtual"] ?? false;
            wDoc.VirtualID = (string)record["virtual_id"];
            wDoc.New_CheckoutPath = (string)record["new_checkout_path"];
            if ((bool?)record["ole_link"] == true)
            {
                wDoc.SetAsWorkOleLinkDocument();
            }
            foreach (JProperty property in (record["additional_properties"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                wDoc.AdditionalProperties.AddItem(property.Name, (string)property.Value);
            }
            wDoc.FilePath = filePath;
            return wDoc;
        }

        /// <summary>
        /// Writes the record of the file as the document's. A document without a hash takes the
        /// file's: the content it has now is taken to be the server's. A pending request context
        /// stays; the folder of the document's workspace gets the workspace's record.
        /// </summary>
        public static void WriteDocumentProfile(this IWDocument wDoc, string filePath)
        {
            if (wDoc == null || string.IsNullOrEmpty(filePath))
            {
                return;
            }
            if (string.IsNullOrEmpty(wDoc.Hash) && File.Exists(filePath))
            {
                wDoc.Hash = WDocumentManager.GetFileHash(filePath);
            }
            JObject record = ToRecord(wDoc);
            JToken context = ReadRecord(filePath, RecordExtension)?[RequestContextField];
            if (context != null)
            {
                record[RequestContextField] = context;
            }
            if (WriteRecord(filePath + RecordExtension, record))
            {
                WWorkspaceProfileManager.WriteContainerProfile(wDoc, filePath);
            }
        }

        /// <summary>Keeps the document's record aside for the file, until <see cref="RestoreDocumentProfile"/>.</summary>
        public static void WriteBackupDocumentProfile(IWDocument wDoc, string filePath)
        {
            if (wDoc != null && !string.IsNullOrEmpty(filePath))
            {
                WriteRecord(filePath + BackupExtension, ToRecord(wDoc));
            }
        }

        /// <summary>Keeps the file's present record aside, until <see cref="RestoreDocumentProfile"/>.</summary>
        public static void BackupDocumentProfile(string filePath)
        {
            if (File.Exists(filePath + RecordExtension))
            {
                FileUtil.FileCopy(filePath + RecordExtension, filePath + BackupExtension, true);
            }
        }

        /// <summary>
        /// Gives an existing file that has lost its record the one kept aside; a record the file
        /// has is left as it is. The backup is dropped unless it is to be kept.
        /// </summary>
        public static void RestoreDocumentProfile(string filePath, bool keepBackup = false)
        {
            JObject backup = ReadRecord(filePath, BackupExtension);
            if (backup == null)
            {
                return;
            }
            if (File.Exists(filePath) && !File.Exists(filePath + RecordExtension))
            {
                WriteRecord(filePath + RecordExtension, backup);
            }
            if (!keepBackup)
            {
                FileUtil.DeleteFile(filePath + BackupExtension);
            }
        }

        /// <summary>Drops the file's record: the file is no longer a local copy.</summary>
        public static void RemoveDocumentProfile(string filePath)
        {
            FileUtil.DeleteFile(filePath + RecordExtension);
        }

        /// <summary>The serialized profile: the record's form, with the document's JSON under "doc_profile".</summary>
        public static string GetSerializedProfileFromDoc(IWDocument wDoc)
        {
            return wDoc == null ? null : ToRecord(wDoc).ToString(Formatting.None);
        }

        /// <summary>
        /// A document from its JSON (or a serialized profile), with the check-out details and the
        /// workspace (its "id" and "name") given beside it; null for empty text.
        /// </summary>
        public static IWDocument CreateEnhancedDocumentObjectFromJSON(string profile, string serverUrl, string checkoutInfo, string workspaceInfo)
        {
            if (string.IsNullOrWhiteSpace(profile))
            {
                return null;
            }
            JObject json = JObject.Parse(profile);
            IWDocument wDoc = CreateDocumentObjectFromJToken((json["doc_profile"] ?? json).ToString(), serverUrl);
            if (!string.IsNullOrWhiteSpace(checkoutInfo) && wDoc is WObjectBase wObject)
            {
                JObject checkout = JObject.Parse(checkoutInfo);
                foreach (JProperty property in ((checkout["data"] as JObject) ?? checkout).Properties())
                {
                    if (property.Name != "id" && property.Value is JValue)
                    {
                        wObject.Profile[property.Name] = property.Value;
                    }
                }
            }
            if (!string.IsNullOrWhiteSpace(workspaceInfo))
            {
                JObject workspace = JObject.Parse(workspaceInfo);
                workspace = (workspace["data"] as JObject) ?? workspace;
                wDoc.workspace_id = (string)workspace["id"];
                wDoc.workspace_name = (string)workspace["name"];
            }
            return wDoc;
        }

        /// <summary>
        /// The request context in the record of the document's local copy; null without one, or,
        /// for a valid one only, when it has expired.
        /// </summary>
        public static IWDocumentInteropContext GetDocumentInteropContext(IWDocument wDoc, bool validOnly = false)
        {
            JObject context = ReadRecord(wDoc?.FilePath, RecordExtension)?[RequestContextField] as JObject;
            if (context == null)
            {
                return null;
            }
            var ctx = new WDocumentInteropContext
            {
                ContextExpiry = (DateTime?)context["expiry"] ?? DateTime.MinValue,
                OpenThisVersion = (bool?)context["open_this_version"] ?? false
            };
            return validOnly && ctx.ContextExpiry < DateTime.Now ? null : ctx;
        }

        /// <summary>
        /// Puts a request context in the record of the document's local copy: the command that
        /// fetched the copy tells the add-in, until the expiry, that the copy is fresh and which
        /// version to open.
        /// </summary>
        public static void WriteRequestProfileCtx(IWDocument wDoc, DateTime expiry, bool openThisVersion)
        {
            JObject record = ReadRecord(wDoc?.FilePath, RecordExtension);
            if (record != null)
            {
                record[RequestContextField] = new JObject { ["expiry"] = expiry, ["open_this_version"] = openThisVersion };
                WriteRecord(wDoc.FilePath + RecordExtension, record);
            }
        }

        /// <summary>Drops the request context from the record of the document's local copy.</summary>
        public static void RemoveRequestProfileCtx(IWDocument wDoc, IWDocumentInteropContext ctx)
        {
            JObject record = ReadRecord(wDoc?.FilePath, RecordExtension);
            if (ctx != null && record != null && record.Remove(RequestContextField))
            {
                WriteRecord(wDoc.FilePath + RecordExtension, record);
            }
        }

        /// <summary>
        /// The object's server JSON: the fields of the interfaces under the server's names, then
        /// the other profile values the object model holds.
        /// </summary>
        internal static JObject ProfileJson(IWObject wObject)
        {
            var json = new JObject();
            void Put(string field, object value)
            {
                if (value != null && !"".Equals(value) && !(value is DateTime date && date == DateTime.MinValue))
                {
                    json[field] = JToken.FromObject(value);
                }
            }
            Put("id", wObject.ID);
            Put("database", wObject.Database);
            if (wObject is IWDocument doc)
            {
                Put("wstype", doc.WSType == WSTypes.WST_Email ? "email" : "document");
                Put("name", doc.Description);
                Put("document_number", doc.DocNum);
                Put("version", doc.VersionNumber);
                Put("extension", doc.DocExtension);
                Put("author", doc.Author);
                Put("operator", doc.Operator);
                Put("type", doc.Type);
                Put("class", doc.Class);
                Put("subclass", doc.SubClass);
                Put("custom1", doc.Custom1);
                Put("custom2", doc.Custom2);
                Put("default_security", doc.DefaultSecurity);
                Put("iwl", doc.IWL);
                Put("last_user", doc.LastUser);
                Put("workspace_id", doc.workspace_id);
                Put("workspace_name", doc.workspace_name);
                Put("parent_id", doc.Parent_ID);
                Put("size", doc.Size);
                Put("content_type", doc.content_type);
                Put("is_checked_out", doc.IsCheckedOut);
                Put("in_use", doc.InUse);
                Put("in_use_by", doc.in_use_by);
                Put("checkout_path", doc.checkout_path);
                Put("checkout_location", doc.checkout_location);
                Put("checkout_comments", doc.checkout_comments);
                Put("checkout_date", doc.checkout_date);
                Put("checkout_due_date", doc.checkout_due_date);
                Put("create_date", doc.CreateDate);
                Put("edit_date", doc.EditDate);
                Put("file_edit_date", doc.FileModifyDate);
                Put("edit_profile_date", doc.EditProfileTime);
                Put("has_attachment", doc.HasAttachment);
                Put("indexable", doc.Indexable);
                Put("is_declared", doc.Is_Declared);
                Put("is_archived", doc.Is_Archived);
                Put("is_hipaa", doc.IsHiPaa);
            }
            else if (wObject is IWFolder folder)
            {
                Put("wstype", wObject.ObjectType == WSTypes.WST_WORKSPACE ? "workspace" : "folder");
                Put("name", folder.Name);
                Put("description", folder.Description);
                Put("owner", folder.Owner);
            }
            if (wObject is WObjectBase based)
            {
                var written = new HashSet<string>(json.Properties().Select(property => property.Name.Replace("_", string.Empty)));
                foreach (KeyValuePair<string, object> pair in based.Profile)
                {
                    if (!written.Contains(pair.Key))
                    {
                        json[pair.Key] = JToken.FromObject(pair.Value);
                    }
                }
            }
            return json;
        }

        private static JObject ToRecord(IWDocument wDoc)
        {
            var properties = new JObject();
            foreach (string name in KeptProperties)
            {
                string value = wDoc.AdditionalProperties?.ItemByName(name)?.Value;
                if (value != null)
                {
                    properties[name] = value;
                }
            }
            return new JObject
            {
                ["doc_profile"] = ProfileJson(wDoc),
                ["server"] = wDoc.ServerName,
                ["internal_id"] = wDoc.InternalID,
                ["hash"] = wDoc.Hash,
                ["is_virtual"] = wDoc.IsVirtual,
                ["virtual_id"] = wDoc.VirtualID,
                ["new_checkout_path"] = wDoc.New_CheckoutPath,
                ["ole_link"] = wDoc.HasWorkSiteLink,
                ["additional_properties"] = properties
            };
        }

        /// <summary>The record (or, with the backup's extension, its backup) of the file; null when there is none.</summary>
        private static JObject ReadRecord(string filePath, string extension)
        {
            string recordPath = filePath + extension;
            try
            {
                return !string.IsNullOrEmpty(filePath) && File.Exists(recordPath) ? JObject.Parse(File.ReadAllText(recordPath)) : null;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is JsonException)
            {
                Log.Warn($"unreadable profile record {recordPath}: {ex.Message}");
                return null;
            }
        }

        private static bool WriteRecord(string recordPath, JObject record)
        {
            try
            {
                FileUtil.EnsureDirectoryExists(recordPath, true);
                File.WriteAllText(recordPath, record.ToString(Formatting.None));
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Log.Warn($"profile record {recordPath} not written: {ex.Message}");
                return false;
            }
        }
    }
}

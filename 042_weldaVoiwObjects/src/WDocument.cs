/*
 * Represents one document version whose profile fields are kept in the inherited Profile store.
 * Most properties read and write that store by the server's field name. Local details such as the
 * file path, hash, OLE-link mark and the server's allowed operations are kept in plain members.
 * The constructors pass the JSON to the inherited Load, take the wstype from what it returns, and
 * the three-argument form then brings over local details from the document the file was saved
 * from. Clone copies profile and local state from another instance, and IsOperationAllowed weighs
 * the declared flag against the server's operation list.
 */
using System;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Work.RestServices.WRestResponseContracts;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A document (one version) of the document store, read from the server's document JSON:
    /// its profile, check-out state, the operations the server allows and the local file it is
    /// kept in.
    /// </summary>
    public class WDocument : WObjectBase, IWDocument
    {
        /// <summary>The kinds of ids a document id string can be checked against.</summary>
        public enum WDocumentIdKind
        {
            /// <summary>A document, "DB!123", or one of its versions, "DB!123.4".</summary>
            WDocumentIdKindDocument
        }

        /// <summary>
        /// Set only by SetAsWorkOleLinkDocument and SetAsNormalDocument; InheritiMangeLink reaches
        /// it through the former, and HasWorkSiteLink reports it.
        /// </summary>
        private bool _oleLinkDocument;

        public WDocument()
        {
            // Every constructor chains here, so a document starts with the document type until the
            // JSON supplies its own wstype.
            WSType = WSTypes.WSTypes_Document;
        }

        /// <summary>Reads a document from its JSON (or an answer whose "data" holds it).</summary>
        public WDocument(string json, string serverUrl)
            : this()
        {
            // Load gets the JSON and server address and returns the token it read; when that token
            // is null or has no wstype, the default type from the parameterless constructor stays.
            var item = Load(json, serverUrl);
            if (item?["wstype"] != null)
            {
                WSType = WSTypeNames.Parse((string)item["wstype"]);
            }
        }

        /// <summary>Reads a document and keeps the local details (file, hash, links) of the profile it was saved from.</summary>
        public WDocument(string json, string serverUrl, IWDocument localDoc)
            : this(json, serverUrl)
        {
            // Local details come only from an existing local document; with null the new document
            // keeps just what the JSON carried.
            if (localDoc != null)
            {
                UpdatePropertyByProfile(localDoc);
            }
        }

        /// <summary>A document from the profile a posted link carries, on the server with this name.</summary>
        public WDocument(DocProfile profile, string serverName)
            : this(Newtonsoft.Json.JsonConvert.SerializeObject(profile), null)
        {
            // The profile is serialized and read back with no server address, so the server is
            // known here only by this name.
            ServerName = serverName;
        }

        /// <summary>
        /// Only the document kind passes. The id must be a database part without '!' or whitespace,
        /// then '!' and digits, then optionally a dot and digits: "DB!123" and "DB!123.4" match,
        /// while "DB!123." and "DB !1" do not.
        /// </summary>
        public static bool IsWellFormedIdString(string id, WDocumentIdKind kind)
        {
            return id != null && kind == WDocumentIdKind.WDocumentIdKindDocument && System.Text.RegularExpressions.Regex.IsMatch(id, @"^[^!\s]+![0-9]+(\.[0-9]+)?$");
        }

        /// <summary>
        /// Profile-backed properties like this one read the named server field as text, date,
        /// number or flag and write the value back under the same name.
        /// </summary>
        public string Author { get => Profile.Text("author"); set => Profile["author"] = value; }

        public string Class { get => Profile.Text("class"); set => Profile["class"] = value; }

        public string SubClass { get => Profile.Text("subclass"); set => Profile["subclass"] = value; }

        /// <summary>
        /// Unlike the dates around it, this is a plain field: it is not read from the profile, and
        /// Clone does not copy it.
        /// </summary>
        public DateTime Activity_Date { get; set; }

        public DateTime CreateDate { get => Profile.Date("create_date"); set => Profile["create_date"] = value; }

        public DateTime EditDate { get => Profile.Date("edit_date"); set => Profile["edit_date"] = value; }

        public DateTime FileCreateDate => Profile.Date("file_create_date");

        public DateTime FileModifyDate { get => Profile.Date("file_edit_date"); set => Profile["file_edit_date"] = value; }

        public DateTime EditProfileTime { get => Profile.Date("edit_profile_date"); set => Profile["edit_profile_date"] = value; }

        public string Custom1 { get => Profile.Text("custom1"); set => Profile["custom1"] = value; }

        public string Custom2 { get => Profile.Text("custom2"); set => Profile["custom2"] = value; }

        public string Custom13 { get => Profile.Text("custom13"); set => Profile["custom13"] = value; }

        public string Custom14 { get => Profile.Text("custom14"); set => Profile["custom14"] = value; }

        public string DefaultSecurity { get => Profile.Text("default_security"); set => Profile["default_security"] = value; }

        public IWACLs documentSecurity { get; set; }

        /// <summary>The document's name (the server's "name" field).</summary>
        public string Description { get => Profile.Text("name"); set => Profile["name"] = value; }

        public long DocNum { get => Profile.Number("document_number"); set => Profile["document_number"] = value; }

        public string DocExtension { get => Profile.Text("extension"); set => Profile["extension"] = value; }

        public bool HasAttachment { get => Profile.Flag("has_attachment"); set => Profile["has_attachment"] = value; }

        /// <summary>
        /// Hash, AdditionalProperties and New_CheckoutPath are local details outside the profile;
        /// UpdatePropertyByProfile brings them over from the document that was saved.
        /// </summary>
        public string Hash { get; set; }

        public bool Indexable { get => Profile.Flag("indexable"); set => Profile["indexable"] = value; }

        public bool InUse { get => Profile.Flag("in_use"); set => Profile["in_use"] = value; }

        public string in_use_by { get => Profile.Text("in_use_by"); set => Profile["in_use_by"] = value; }

        public bool IsCheckedOut { get => Profile.Flag("is_checked_out"); set => Profile["is_checked_out"] = value; }

        public bool Is_Archived { get => Profile.Flag("is_archived"); set => Profile["is_archived"] = value; }

        public bool Is_Declared { get => Profile.Flag("is_declared"); set => Profile["is_declared"] = value; }

        public bool IsHiPaa { get => Profile.Flag("is_hipaa"); set => Profile["is_hipaa"] = value; }

        public int IsLatest { get; set; }

        public bool IsMostRecentActivity { get; set; }

        public string IWL { get => Profile.Text("iwl"); set => Profile["iwl"] = value; }

        public string LastUser { get => Profile.Text("last_user"); set => Profile["last_user"] = value; }

        public string Latest { get; set; }

        public string Operator { get => Profile.Text("operator"); set => Profile["operator"] = value; }

        public long Size { get => Profile.Number("size"); set => Profile["size"] = value; }

        public string content_type { get => Profile.Text("content_type"); set => Profile["content_type"] = value; }

        public string Type { get => Profile.Text("type"); set => Profile["type"] = value; }

        public string NativeType { get; set; }

        public int NativeTypeIndex { get; set; }

        public long VersionNumber { get => Profile.Number("version"); set => Profile["version"] = value; }

        public string VirtualID { get; set; }

        public IWEnumVirtualDocumentType VirtualDocumentType { get; set; }

        /// <summary>
        /// A virtual document with a VirtualID counts as online and one without as offline; a
        /// document that is not virtual is neither.
        /// </summary>
        public bool IsOnlineVirtual => IsVirtual && !string.IsNullOrEmpty(VirtualID);

        public bool IsOfflineVirtual => IsVirtual && string.IsNullOrEmpty(VirtualID);

        /// <summary>
        /// Each read builds a new workspace from the workspace fields, with this document's
        /// database and server name; no workspace id gives null.
        /// </summary>
        public IWWorkspace Workspace => string.IsNullOrEmpty(workspace_id) ? null
            : new WWorkspace { ID = workspace_id, Database = Database, ServerName = ServerName, Name = workspace_name };

        public string workspace_id { get => Profile.Text("workspace_id"); set => Profile["workspace_id"] = value; }

        public string workspace_name { get => Profile.Text("workspace_name"); set => Profile["workspace_name"] = value; }

        public IWAdditionalProperties AdditionalProperties { get; set; } = new WAdditionalProperties();

        /// <summary>What the server allows on the document now (lower-case operation names).</summary>
        public IWOptionKeys Operations { get; set; }

        public bool IsVirtual { get; set; }

        /// <summary>The local file of the document.</summary>
        public string FilePath { get; set; }

        public string Parent_ID { get => Profile.Text("parent_id"); set => Profile["parent_id"] = value; }

        public string checkout_path { get => Profile.Text("checkout_path"); set => Profile["checkout_path"] = value; }

        public string checkout_location { get => Profile.Text("checkout_location"); set => Profile["checkout_location"] = value; }

        public DateTime checkout_due_date { get => Profile.Date("checkout_due_date"); set => Profile["checkout_due_date"] = value; }

        public DateTime checkout_date { get => Profile.Date("checkout_date"); set => Profile["checkout_date"] = value; }

        public string checkout_comments { get => Profile.Text("checkout_comments"); set => Profile["checkout_comments"] = value; }

        /// <summary>
        /// Write-only: it switches the profile's change tracking, which IsAttributeValueChanged
        /// queries and ResetTrackChanges resets.
        /// </summary>
        public bool Track_Change { set => Profile.TrackChanges = value; }

        public WSProfileAttributeID[] RequiredFields { get; set; }

        public IWEnumDocumentType DocumentType { get; set; }

        public string HttpLink => IWL;

        /// <summary>
        /// The flag must be set and in_use_by must equal the server's login user, ignoring case. An
        /// empty in_use_by never matches, and a null Server leaves nothing to match.
        /// </summary>
        public bool IsDocumentCheckedOutByMe => IsCheckedOut && !string.IsNullOrEmpty(in_use_by)
            && string.Equals(in_use_by, Server?.LoginUserID, StringComparison.OrdinalIgnoreCase);

        public bool IsDocumentCheckedOutByMeAtThisDevice => IsDocumentCheckedOutByMe && IsCheckedout2CurrentLocation;

        /// <summary>
        /// Compares the checkout location with this machine's name, ignoring case, so a check-out
        /// the same user made on another computer does not count here.
        /// </summary>
        public bool IsCheckedout2CurrentLocation => string.Equals(checkout_location, Environment.MachineName, StringComparison.OrdinalIgnoreCase);

        public void ResetTrackChanges() => Profile.ResetChanges();

        public bool IsAttributeValueChanged(WSProfileAttributeID Attribute) => Profile.IsChanged(Attribute);

        public bool IsOperationAllowed(IWEnumFileOperation op) => IsOperationAllowed(op, false);

        /// <summary>
        /// A declared (records) document allows nothing but closing. Editing needs the server's
        /// leave to check the document out or in; without the server's list everything is allowed.
        /// </summary>
        public bool IsOperationAllowed(IWEnumFileOperation op, bool skipDeclaredCheck)
        {
            // Close is tested first, so even a declared document can always be closed.
            if (op == IWEnumFileOperation.Close)
            {
                return true;
            }
            // Callers that pass true skip the records rule, and the operation is judged on the
            // server's list alone.
            if (!skipDeclaredCheck && Is_Declared)
            {
                return false;
            }
            // Only edit looks at the server's list. The value is compared as the exact text
            // "True", so "true" does not count. For example, checkout "False" with checkin "True"
            // still allows editing.
            if (op == IWEnumFileOperation.FILEOP_EDIT && Operations != null)
            {
                return Operations.ValueByName("checkout") == "True" || Operations.ValueByName("checkin") == "True";
            }
            // Every other operation is allowed here, and so is edit when no operation list is
            // known.
            return true;
        }

        /// <summary>Takes over the profile and local details of another document.</summary>
        public void Clone(IWDocument wDoc)
        {
            // Only a WDocument source hands over its profile, type, rights, security, operations
            // and file-type details; any other IWDocument gives just the identity, local details
            // and file path below.
            if (wDoc is WDocument source)
            {
                Profile.CopyFrom(source.Profile);
                WSType = source.WSType;
                EffectiveRights = source.EffectiveRights;
                documentSecurity = source.documentSecurity;
                Operations = source.Operations;
                IsVirtual = source.IsVirtual;
                VirtualID = source.VirtualID;
                RequiredFields = source.RequiredFields;
                DocumentType = source.DocumentType;
                NativeType = source.NativeType;
                NativeTypeIndex = source.NativeTypeIndex;
            }
            // Identity is taken from any IWDocument source, whether or not it is a WDocument.
            ID = wDoc.ID;
            ServerName = wDoc.ServerName;
            InternalID = wDoc.InternalID;
            // The link mark is only ever set through this call, never cleared, so a target that is
            // already marked stays marked even when the source is not.
            UpdatePropertyByProfile(wDoc);
            FilePath = wDoc.FilePath;
        }

        public IWDocument Clone()
        {
            // Creating the runtime type lets a subclass clone stay a subclass; that type needs a
            // public parameterless constructor, or Activator throws.
            var copy = (WDocument)Activator.CreateInstance(GetType());
            copy.Clone(this);
            return copy;
        }

        /// <summary>Offline copies are made by the offline cache; a plain document has none.</summary>
        public bool MakeOffline() => false;

        public bool HasWorkSiteLink => _oleLinkDocument;

        public bool IsCompoundFile { get; set; }

        public string New_CheckoutPath { get; set; }

        /// <summary>A new version or copy keeps the OLE-link mark of the document it was saved from.</summary>
        public void InheritiMangeLink(IWDocument wDoc)
        {
            if (wDoc != null && wDoc.HasWorkSiteLink)
            {
                SetAsWorkOleLinkDocument();
            }
        }

        /// <summary>
        /// A required field whose value converts to null or an empty string counts as missing, so a
        /// required author of "" gives true. With no RequiredFields list, nothing is missing.
        /// </summary>
        public bool MissedRequiredFields => RequiredFields != null
            && RequiredFields.Any(field => string.IsNullOrEmpty(Convert.ToString(GetAttributeValueByID(field))));

        /// <summary>Keeps the local details (hash, extra properties, link mark, new check-out path) of the profile saved from.</summary>
        public void UpdatePropertyByProfile(IWDocument wDoc)
        {
            // Hash and the check-out path are taken as they are, even when null, and replace this
            // document's own values.
            Hash = wDoc.Hash;
            AdditionalProperties = wDoc.AdditionalProperties;
            New_CheckoutPath = wDoc.New_CheckoutPath;
            InheritiMangeLink(wDoc);
        }

        public void UpdateEnumFileType(IWDocument wDoc)
        {
            // Copies only the file-type details; the profile and every other member stay as they
            // are.
            NativeType = wDoc.NativeType;
            NativeTypeIndex = wDoc.NativeTypeIndex;
            DocumentType = wDoc.DocumentType;
        }

        /// <summary>
        /// Always returns true; the return value carries no result.
        /// </summary>
        public bool SetAsWorkOleLinkDocument()
        {
            _oleLinkDocument = true;
            return true;
        }

        /// <summary>
        /// Clears the mark and always returns true.
        /// </summary>
        public bool SetAsNormalDocument()
        {
            _oleLinkDocument = false;
            return true;
        }
    }
}

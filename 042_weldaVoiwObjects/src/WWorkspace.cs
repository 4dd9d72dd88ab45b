/*
 * Exposes a workspace's profile fields as typed properties. Each getter reads a named key of the
 * inherited Profile through its Text, Date, Number or Flag reader, and each setter stores the
 * value under the same key. The default constructor marks the object as a workspace. The JSON
 * constructor leaves parsing to the folder base class.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A workspace (matter): a top folder that also carries a document-like profile.</summary>
    public class WWorkspace : WFolder, IWWorkspace
    {
        public WWorkspace()
        {
            WSType = WSTypes.WST_WORKSPACE;
        }

        /// <summary>Reads a workspace from its JSON (or an answer whose "data" holds it).</summary>
        public WWorkspace(string json, string serverUrl)
            : base(json, serverUrl)
        {
        }

        /// <summary>
        /// The keys are the server's profile field names. A getter and its setter must use the same
        /// key, or a value written here is not read back.
        /// </summary>
        public string Author { get => Profile.Text("author"); set => Profile["author"] = value; }

        public string Class { get => Profile.Text("class"); set => Profile["class"] = value; }

        /// <summary>
        /// Dates are read through Profile.Date and stored as DateTime values.
        /// </summary>
        public DateTime CreateDate { get => Profile.Date("create_date"); set => Profile["create_date"] = value; }

        public string Custom1 { get => Profile.Text("custom1"); set => Profile["custom1"] = value; }

        public string Custom2 { get => Profile.Text("custom2"); set => Profile["custom2"] = value; }

        public string Custom3 { get => Profile.Text("custom3"); set => Profile["custom3"] = value; }

        /// <summary>
        /// DocType reads and writes the key "type".
        /// </summary>
        public string DocType { get => Profile.Text("type"); set => Profile["type"] = value; }

        /// <summary>
        /// DocNum uses the key "document_number" and is read as a number.
        /// </summary>
        public long DocNum { get => Profile.Number("document_number"); set => Profile["document_number"] = value; }

        public DateTime FileCreateDate { get => Profile.Date("file_create_date"); set => Profile["file_create_date"] = value; }

        public DateTime FileEditDate { get => Profile.Date("file_edit_date"); set => Profile["file_edit_date"] = value; }

        /// <summary>
        /// The boolean fields are read through Profile.Flag.
        /// </summary>
        public bool HasAttachment { get => Profile.Flag("has_attachment"); set => Profile["has_attachment"] = value; }

        public bool InUse { get => Profile.Flag("in_use"); set => Profile["in_use"] = value; }

        public bool IsCheckedOut { get => Profile.Flag("is_checked_out"); set => Profile["is_checked_out"] = value; }

        public bool IsExternal { get => Profile.Flag("is_external"); set => Profile["is_external"] = value; }

        public bool IsHiPaa { get => Profile.Flag("is_hipaa"); set => Profile["is_hipaa"] = value; }

        /// <summary>
        /// IWL maps to the lower-case key "iwl".
        /// </summary>
        public string IWL { get => Profile.Text("iwl"); set => Profile["iwl"] = value; }

        public string LastUser { get => Profile.Text("last_user"); set => Profile["last_user"] = value; }

        public string Location { get => Profile.Text("location"); set => Profile["location"] = value; }

        public string Operator { get => Profile.Text("operator"); set => Profile["operator"] = value; }

        public long Size { get => Profile.Number("size"); set => Profile["size"] = value; }

        /// <summary>
        /// VersionNumber uses the key "version".
        /// </summary>
        public long VersionNumber { get => Profile.Number("version"); set => Profile["version"] = value; }

        public long RetainDays { get => Profile.Number("retain_days"); set => Profile["retain_days"] = value; }
    }
}

/*
 * Newtonsoft.Json contracts for one result item. ColumnData binds each snake_case key to a
 * property through its JsonProperty attribute, and Target is its one nested object. Both response
 * wrappers in this namespace reuse ColumnData, so a key added here is read in either response
 * shape. Binding goes by the attribute text, so C# names and declaration order can change freely,
 * but the attribute strings must match the payload keys exactly. A key missing from a payload
 * leaves its property null.
 */
using Newtonsoft.Json;

namespace weldaVo.iwFilePicker.DataService.FilePickerDataContracts
{
    /// <summary>
    /// A flat record in which every member except target is a string, so dates, counts, sizes and
    /// flags arrive as text and any parsing is left to the code that reads them. Under default
    /// Newtonsoft settings, payload keys with no matching property are skipped and deserialization
    /// does not fail.
    /// </summary>
    public class ColumnData
    {
        /// <summary>
        /// scope and type are plain strings with no enum or validation, so any text the payload
        /// carries is accepted.
        /// </summary>
        [JsonProperty("scope")]
        public string scope { get; set; }

        [JsonProperty("type")]
        public string type { get; set; }

        /// <summary>
        /// custom1 and custom2 keep only the raw value; their custom1_description and
        /// custom2_description keys are declared further down.
        /// </summary>
        [JsonProperty("custom1")]
        public string custom1 { get; set; }

        [JsonProperty("custom2")]
        public string custom2 { get; set; }

        [JsonProperty("email_only")]
        public string email_only { get; set; }

        [JsonProperty("subject")]
        public string subject { get; set; }

        [JsonProperty("libraries")]
        public string libraries { get; set; }

        [JsonProperty("user")]
        public string user { get; set; }

        [JsonProperty("author")]
        public string author { get; set; }

        /// <summary>
        /// Flags such as exclude_emails, exclude_shortcuts and has_attachment are strings too, so
        /// callers compare text rather than bool values.
        /// </summary>
        [JsonProperty("exclude_emails")]
        public string exclude_emails { get; set; }

        /// <summary>
        /// Dates come as a single key plus _from and _to bounds (received, sent, create, edit). All
        /// three are separate untyped strings, and nothing here checks that from precedes to.
        /// </summary>
        [JsonProperty("received_date_to")]
        public string received_date_to { get; set; }

        [JsonProperty("recipient")]
        public string recipient { get; set; }

        [JsonProperty("sender")]
        public string sender { get; set; }

        [JsonProperty("sent_date")]
        public string sent_date { get; set; }

        [JsonProperty("sent_date_from")]
        public string sent_date_from { get; set; }

        [JsonProperty("sent_date_to")]
        public string sent_date_to { get; set; }

        [JsonProperty("anywhere")]
        public string anywhere { get; set; }

        [JsonProperty("comments")]
        public string comments { get; set; }

        [JsonProperty("checked_out")]
        public string checked_out { get; set; }

        [JsonProperty("create_date")]
        public string create_date { get; set; }

        [JsonProperty("create_date_from")]
        public string create_date_from { get; set; }

        [JsonProperty("create_date_to")]
        public string create_date_to { get; set; }

        [JsonProperty("exclude_shortcuts")]
        public string exclude_shortcuts { get; set; }

        [JsonProperty("has_attachment")]
        public string has_attachment { get; set; }

        [JsonProperty("language")]
        public string language { get; set; }

        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("personalized")]
        public string personalized { get; set; }

        [JsonProperty("received_date")]
        public string received_date { get; set; }

        [JsonProperty("received_date_from")]
        public string received_date_from { get; set; }

        /// <summary>
        /// custom10 to custom20 and custom25 to custom30 are single-value keys. Their declaration
        /// order is not numeric, which has no effect on binding.
        /// </summary>
        [JsonProperty("custom10")]
        public string custom10 { get; set; }

        [JsonProperty("custom11")]
        public string custom11 { get; set; }

        [JsonProperty("custom12")]
        public string custom12 { get; set; }

        [JsonProperty("custom13")]
        public string custom13 { get; set; }

        [JsonProperty("custom14")]
        public string custom14 { get; set; }

        [JsonProperty("custom15")]
        public string custom15 { get; set; }

        [JsonProperty("custom16")]
        public string custom16 { get; set; }

        [JsonProperty("custom17")]
        public string custom17 { get; set; }

        [JsonProperty("custom18")]
        public string custom18 { get; set; }

        [JsonProperty("custom19")]
        public string custom19 { get; set; }

        /// <summary>
        /// custom21 to custom24 each bind four keys: the plain value declared further down plus
        /// _from, _to and _relative, all independent strings.
        /// </summary>
        [JsonProperty("custom21_from")]
        public string custom21_from { get; set; }

        [JsonProperty("custom20")]
        public string custom20 { get; set; }

        [JsonProperty("custom21_to")]
        public string custom21_to { get; set; }

        [JsonProperty("custom21_relative")]
        public string custom21_relative { get; set; }

        [JsonProperty("custom22_from")]
        public string custom22_from { get; set; }

        [JsonProperty("custom22_to")]
        public string custom22_to { get; set; }

        [JsonProperty("custom22_relative")]
        public string custom22_relative { get; set; }

        [JsonProperty("custom23_to")]
        public string custom23_to { get; set; }

        [JsonProperty("custom23_from")]
        public string custom23_from { get; set; }

        [JsonProperty("custom23_relative")]
        public string custom23_relative { get; set; }

        [JsonProperty("custom24_to")]
        public string custom24_to { get; set; }

        [JsonProperty("custom24_from")]
        public string custom24_from { get; set; }

        [JsonProperty("custom24_relative")]
        public string custom24_relative { get; set; }

        [JsonProperty("custom25")]
        public string custom25 { get; set; }

        [JsonProperty("custom26")]
        public string custom26 { get; set; }

        [JsonProperty("custom27")]
        public string custom27 { get; set; }

        [JsonProperty("custom28")]
        public string custom28 { get; set; }

        [JsonProperty("custom29")]
        public string custom29 { get; set; }

        [JsonProperty("custom3")]
        public string custom3 { get; set; }

        /// <summary>
        /// document_number and document_version stay strings, so numeric sorting or comparison
        /// needs an explicit parse by the caller.
        /// </summary>
        [JsonProperty("document_number")]
        public string document_number { get; set; }

        [JsonProperty("custom30")]
        public string custom30 { get; set; }

        [JsonProperty("custom4")]
        public string custom4 { get; set; }

        [JsonProperty("custom5")]
        public string custom5 { get; set; }

        [JsonProperty("custom6")]
        public string custom6 { get; set; }

        [JsonProperty("custom7")]
        public string custom7 { get; set; }

        [JsonProperty("custom8")]
        public string custom8 { get; set; }

        [JsonProperty("custom9")]
        public string custom9 { get; set; }

        [JsonProperty("document_version")]
        public string document_version { get; set; }

        [JsonProperty("edit_date")]
        public string edit_date { get; set; }

        [JsonProperty("edit_date_from")]
        public string edit_date_from { get; set; }

        [JsonProperty("edit_date_to")]
        public string edit_date_to { get; set; }

        [JsonProperty("facets")]
        public string facets { get; set; }

        [JsonProperty("file_target")]
        public string file_target { get; set; }

        [JsonProperty("in_use")]
        public string in_use { get; set; }

        [JsonProperty("in_use_by")]
        public string in_use_by { get; set; }

        [JsonProperty("last_user")]
        public string last_user { get; set; }

        /// <summary>
        /// The @ prefix lets the C# keyword operator serve as a property name; the JSON key is
        /// still plain "operator".
        /// </summary>
        [JsonProperty("operator")]
        public string @operator { get; set; }

        [JsonProperty("owner")]
        public string owner { get; set; }

        /// <summary>
        /// This is the item's own top-level database key; the nested target object binds its own
        /// database value separately.
        /// </summary>
        [JsonProperty("database")]
        public string database { get; set; }

        /// <summary>
        /// since_days is text rather than an int, so a day count arrives as its string form.
        /// </summary>
        [JsonProperty("since_days")]
        public string since_days { get; set; }

        [JsonProperty("activity_date")]
        public string activity_date { get; set; }

        /// <summary>
        /// include_ids is a single string; any list format inside it is not parsed here.
        /// </summary>
        [JsonProperty("include_ids")]
        public string include_ids { get; set; }

        [JsonProperty("description")]
        public string description { get; set; }

        [JsonProperty("name_or_description")]
        public string name_or_description { get; set; }

        /// <summary>
        /// The attribute binds the exact key "refernce_database"; a payload key spelled any other
        /// way leaves this null.
        /// </summary>
        [JsonProperty("refernce_database")]
        public string refernce_database { get; set; }

        [JsonProperty("workspace_name")]
        public string workspace_name { get; set; }

        [JsonProperty("userId")]
        public string userId { get; set; }

        [JsonProperty("title")]
        public string title { get; set; }

        /// <summary>
        /// Binding uses the attribute, so the lowercase key "keyword" fills the camel-cased
        /// property keyWord.
        /// </summary>
        [JsonProperty("keyword")]
        public string keyWord { get; set; }
        /// <summary>
        /// group_by_conversation, activity and version are strings like the rest, whatever their
        /// value type in the payload.
        /// </summary>
        [JsonProperty("group_by_conversation")]
        public string group_by_conversation { get; set; }
        [JsonProperty("activity")]
        public string activity { get; set; }
        [JsonProperty("version")]
        public string version { get; set; }
        [JsonProperty("custom21")]
        public string custom21 { get; set; }
        [JsonProperty("custom22")]
        public string custom22 { get; set; }
        [JsonProperty("custom23")]
        public string custom23 { get; set; }
        [JsonProperty("custom24")]
        public string custom24 { get; set; }

        [JsonProperty("author_description")]
        public string author_description { get; set; }

        [JsonProperty("class")]
        public string @class { get; set; }

        [JsonProperty("subclass")]
        public string subclass { get; set; }

        [JsonProperty("content_type")]
        public string content_type { get; set; }

        [JsonProperty("default_security")]
        public string default_security { get; set; }

        [JsonProperty("default_security_value")]
        public string default_security_value { get; set; }

        [JsonProperty("edit_profile_date")]
        public string edit_profile_date { get; set; }

        [JsonProperty("email_domain")]
        public string email_domain { get; set; }

        [JsonProperty("external_as_normal")]
        public string external_as_normal { get; set; }

        [JsonProperty("file_create_date")]
        public string file_create_date { get; set; }

        [JsonProperty("file_edit_date")]
        public string file_edit_date { get; set; }

        [JsonProperty("folder_project_type")]
        public string folder_project_type { get; set; }

        [JsonProperty("has_subfolders")]
        public string has_subfolders { get; set; }

        /// <summary>
        /// id and id_raw are separate keys kept side by side, and nothing here derives one from the
        /// other.
        /// </summary>
        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("id_raw")]
        public string id_raw { get; set; }

        [JsonProperty("indexable")]
        public string indexable { get; set; }

        /// <summary>
        /// The is_* keys are strings rather than bool, so a missing key (null) stays distinct from
        /// an explicit false.
        /// </summary>
        [JsonProperty("is_checked_out")]
        public string is_checked_out { get; set; }

        [JsonProperty("is_container_saved_search")]
        public string is_container_saved_search { get; set; }

        [JsonProperty("is_content_saved_search")]
        public string is_content_saved_search { get; set; }

        [JsonProperty("is_external")]
        public string is_external { get; set; }

        [JsonProperty("is_external_as_normal")]
        public string is_external_as_normal { get; set; }

        [JsonProperty("is_hipaa")]
        public string is_hipaa { get; set; }

        [JsonProperty("is_secured")]
        public string is_secured { get; set; }

        [JsonProperty("iwl")]
        public string iwl { get; set; }

        [JsonProperty("operator_description")]
        public string operator_description { get; set; }

        [JsonProperty("owner_description")]
        public string owner_description { get; set; }

        [JsonProperty("project_type")]
        public string project_type { get; set; }

        [JsonProperty("retain_days")]
        public string retain_days { get; set; }

        /// <summary>
        /// size is text, so byte counts are not range-checked or converted here.
        /// </summary>
        [JsonProperty("size")]
        public string size { get; set; }

        [JsonProperty("subtype")]
        public string subtype { get; set; }

        [JsonProperty("tree_id")]
        public string tree_id { get; set; }

        [JsonProperty("workspace_id")]
        public string workspace_id { get; set; }

        [JsonProperty("wstype")]
        public string wstype { get; set; }

        [JsonProperty("wstype_value")]
        public string wstype_value { get; set; }

        [JsonProperty("checksum")]
        public string checksum { get; set; }

        [JsonProperty("class_description")]
        public string class_description { get; set; }

        [JsonProperty("create_profile_date")]
        public string create_profile_date { get; set; }

        [JsonProperty("is_declared")]
        public string is_declared { get; set; }

        [JsonProperty("is_in_use")]
        public string is_in_use { get; set; }

        [JsonProperty("is_most_recent_activity")]
        public string is_most_recent_activity { get; set; }

        [JsonProperty("is_related")]
        public string is_related { get; set; }

        [JsonProperty("is_restorable")]
        public string is_restorable { get; set; }

        [JsonProperty("last_user_description")]
        public string last_user_description { get; set; }

        [JsonProperty("subclass_description")]
        public string subclass_description { get; set; }

        [JsonProperty("system_edit_date")]
        public string system_edit_date { get; set; }

        [JsonProperty("type_description")]
        public string type_description { get; set; }

        /// <summary>
        /// The @ prefix changes only the C# identifier; the bound key is "extension".
        /// </summary>
        [JsonProperty("extension")]
        public string @extension { get; set; }

        [JsonProperty("wopi_file_size_warning")]
        public string wopi_file_size_warning { get; set; }

        [JsonProperty("has_documents")]
        public string has_documents { get; set; }

        [JsonProperty("parent_id")]
        public string parent_id { get; set; }

        [JsonProperty("folder_type")]
        public string folder_type { get; set; }

        [JsonProperty("category_type")]
        public string category_type { get; set; }

        /// <summary>
        /// The only nested member: this key must hold a JSON object that maps onto Target, and a
        /// missing or null key leaves it null.
        /// </summary>
        [JsonProperty("target")]
        public Target target { get; set; }

        [JsonProperty("view_type")]
        public string view_type { get; set; }

        /// <summary>
        /// cc, from and to are single strings, so several recipients are not split into a list
        /// here.
        /// </summary>
        [JsonProperty("cc")]
        public string cc { get; set; }

        [JsonProperty("conversation_id")]
        public string conversation_id { get; set; }

        [JsonProperty("conversation_name")]
        public string conversation_name { get; set; }

        [JsonProperty("from")]
        public string from { get; set; }

        [JsonProperty("to")]
        public string to { get; set; }

        /// <summary>
        /// Among the custom fields, only custom1, custom2 and custom7 have description keys in this
        /// class.
        /// </summary>
        [JsonProperty("custom1_description")]
        public string custom1_description { get; set; }

        [JsonProperty("custom2_description")]
        public string custom2_description { get; set; }

        [JsonProperty("custom7_description")]
        public string custom7_description { get; set; }
    }

    /// <summary>
    /// Object nested under ColumnData.target. Its database, id, subtype and wstype keys repeat
    /// names found at the top level of ColumnData, but the two sets bind independently and nothing
    /// here keeps them equal.
    /// </summary>
    public class Target
    {
        [JsonProperty("database")]
        public string database { get; set; }

        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("subtype")]
        public string subtype { get; set; }

        [JsonProperty("wstype")]
        public string wstype { get; set; }
    }
}

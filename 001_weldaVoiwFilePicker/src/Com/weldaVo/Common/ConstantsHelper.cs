/*
 * Holds compile-time string keys for profile, user, filing and search fields, grouped into four
 * internal classes. Each one is a const, so its text is copied into every use in this assembly at
 * build time, and changing a value means rebuilding. Most keys are lower-case snake_case. CUSTOM
 * and CUSTOM_DESCRIPTION are format strings that need a number, and a few keys differ in case,
 * drop the underscores their names suggest, or share text with another constant.
 */
using System;
using System.Linq;

namespace Com.weldaVo.Common
{
  /// <summary>
  /// Keys for document, workspace, folder, audit and response data. Not every text is unique:
  /// LOCATION and AUDIT_LOCATION both hold location.
  /// </summary>
  internal class ProfileMapping
  {
    public const String ACTIVITY = "activity";
    public const String PROFILE = "profile";
    public const String DOC_PROFILE = "doc_profile";
    public const String WS_PROFILE = "workspace_profile";
    public const String ACCESS = "access";
    public const String ACTIVITY_DATE = "activity_date";
    public const String AUTHOR = "author";
    public const String AUTHOR_DESCRIPTION = "author_description";
    public const String CLASS = "class";
    public const String CLASS_DESCRIPTION = "class_description";
    public const String COMMENT = "comment";
    public const String CONVERSATION_COUNT = "conversation_count";
    public const String CONVERSATION_ID = "conversation_id";
    public const String CONVERSATION_NAME = "conversation_name";
    public const String CREATE_DATE = "create_date";
    /// <summary>
    /// A format string: string.Format(CUSTOM, 7) gives custom7, and CUSTOM_DESCRIPTION with 7 gives
    /// custom7_description. Used without formatting, the braces stay in the text.
    /// </summary>
    public const String CUSTOM = "custom{0}";
    public const String CUSTOM_DESCRIPTION = "custom{0}_description";
    public const String DATABASE = "database";
    public const String DECLARED_DATE = "declared_date";
    public const String DEFAULT_SECURITY = "default_security";
    public const String INHERITED_DEFAULT_SECURITY = "inherited_default_security";
    public const String DESCRIPTION = "description";
    public const String DOCUMENT_NUMBER = "document_number";
    public const String DUE_DATE = "due_date";
    public const String EDIT_DATE = "edit_date";
    public const String LIBRARIES = "libraries";
    public const String EDIT_DATE_FROM = "edit_date_from";
    public const String EDIT_PROFILE_DATE = "edit_profile_date";
    public const String EDIT_TIME = "edit_time";
    public const String EFFECTIVE_SECURITY = "effective_security";
    /// <summary>
    /// The mail address keys are the bare words cc, from, to and bcc, the same text as the
    /// CntrlCentPropProfileAttrId member names.
    /// </summary>
    public const String EMAIL_CC = "cc";
    public const String EMAIL_FROM = "from";
    public const String EMAIL_TO = "to";
    public const String EMAIL_BCC = "bcc";
    public const String EMAIL = "email";
    public const String EMAIL_ATTACHMENTS = "attachments";
    public const String ENABLED = "enabled";
    public const String EXTENSION = "extension";
    public const String FILE_CREATE_DATE = "file_create_date";
    public const String FILE_EDIT_DATE = "file_edit_date";
    public const String FOLDER_ID = "folder_id";
    public const String FOLDER_TYPE = "folder_type";
    public const String HAS_ATTACHMENT = "has_attachment";
    public const String HAS_SUBFOLDERS = "has_subfolders";
    public const String HAS_DOCUMENTS = "has_documents";
    public const String ID = "id";
    public const String IS_IN_USE = "is_in_use";
    public const String IN_USE_BY = "in_use_by";
    public const String IN_USE_BY_DESCRIPTION = "in_use_by_description";
    public const String INDEXABLE = "indexable";
    public const String IWL = "iwl";
    public const String IS_ARCHIVED = "is_archived";
    public const String IS_CHECKED_OUT = "is_checked_out";
    public const String IS_CONTAINER_SAVED_SEARCH = "is_container_saved_search";
    public const String IS_CONTENT_SAVED_SEARCH = "is_content_saved_search";
    public const String IS_DECLARED = "is_declared";
    public const String IS_ENABLED = "is_enabled";
    public const String IS_EXTERNAL = "is_external";
    public const String IS_EXTERNAL_AS_NORMAL = "is_external_as_normal";
    public const String IS_HIDDEN = "is_hidden";
    public const String IS_HIPAA = "is_hipaa";
    public const String IS_LATEST = "is_latest";
    public const String IS_MOST_RECENT_ACTIVITY = "is_most_recent_activity";
    public const String IS_RELATED = "is_related";
    public const String IS_RESTORABLE = "is_restorable";
    /// <summary>
    /// LASTUSER has no underscore in its name, but its text last_user does.
    /// </summary>
    public const String LASTUSER = "last_user";
    public const String LASTUSER_DESCRIPTION = "last_user_description";
    public const String LATEST = "latest";
    public const String LINKSITE_URL = "linksite_url";
    /// <summary>
    /// Holds the same text as AUDIT_LOCATION, so a key read back from data cannot show which of the
    /// two constants was meant.
    /// </summary>
    public const String LOCATION = "location";
    public const String MSG_ID = "msg_id";
    public const String NAME = "name";
    public const String OPERATOR = "operator";
    public const String OPERATOR_DESCRIPTION = "operator_description";
    public const String PARENT_ID = "parent_id";
    public const String PATH = "path";
    public const String RETAIN_DAYS = "retain_days";
    public const String RETAIN = "retain";
    public const String SIZE = "size";
    /// <summary>
    /// sub_class and subclass are two separate keys. CntrlCentPropProfileAttrId uses the subclass
    /// spelling, so SUB_CLASS and SUBCLASS are not interchangeable.
    /// </summary>
    public const String SUB_CLASS = "sub_class";
    public const String SUB_CLASS_DESCRIPTION = "sub_class_description";
    public const String SUBCLASS = "subclass";
    public const String SUBCLASS_DESCRIPTION = "subclass_description";
    public const String SUBJECT = "subject";
    public const String SUBTYPE = "subtype";
    public const String TARGET = "target";
    public const String TYPE = "type";
    public const String TYPE_DESCRIPTION = "type_description";
    public const String USER_TRUSTEES = "user_trustees";
    public const String GROUP_TRUSTEES = "group_trustees";
    public const String VERSION = "version";
    public const String VIEW_TYPE = "view_type";
    public const String WORKSPACE_ID = "workspace_id";
    public const String WORKSPACE_NAME = "workspace_name";
    public const String OWNER = "owner";
    public const String OWNER_DESCRIPTION = "owner_description";
    public const String RECEIVED_DATE = "received_date";
    public const String SENT_DATE = "sent_date";
    public const String DOC_TYPE = "doc_type";
    public const String CHECKOUT_PATH = "checkout_path";
    public const String CHECKOUT_LOCATION = "checkout_location";
    public const String CHECKOUT_COMMENTS = "checkout_comments";
    public const String CHECKOUT_DUE_DATE = "checkout_due_date";
    public const String CHECKOUT_DATE = "checkout_date";
    public const String RESERVED_DOC_NUM = "reserved_doc_num";
    public const String KEEP_LOCKED = "keep_locked";
    /// <summary>
    /// The plural comments is a key distinct from COMMENT (comment) and from CHECKOUT_COMMENTS.
    /// </summary>
    public const String COMMENTS = "comments";
    public const String INHERIT_FOLDER_PROFILE = "inherit_profile_from_folder";
    public const String AUDIT = "audit";
    /// <summary>
    /// The audit keys carry the AUDIT prefix only in their constant names; their text is plain,
    /// such as activity_code, application and duration.
    /// </summary>
    public const String AUDIT_ACTIVITY_CODE = "activity_code";
    public const String AUDIT_APPLICATION = "application";
    public const String AUDIT_PAGES_PRINTED = "pages_printed";
    public const String AUDIT_LOCATION = "location";
    public const String AUDIT_DURATION = "duration";
    public const String FILE_PATH = "file_path";
    /// <summary>
    /// IsVirtual and VirtualID are PascalCase, unlike the keys around them, so case-sensitive
    /// comparisons must use them exactly as written.
    /// </summary>
    public const String IS_VIRTUAL = "IsVirtual";
    public const String VIRTUAL_ID = "VirtualID";
    public const String WSTYPE = "wstype";
    /// <summary>
    /// The JSON_ prefix appears only in the names; the texts are data, results, warnings, error and
    /// field.
    /// </summary>
    public const String JSON_DATA = "data";
    public const String JSON_RESULTS = "results";
    public const String JSON_WARNINGS = "warnings";
    public const String JSON_ERROR = "error";
    public const String JSON_FIELD = "field";
    /// <summary>
    /// additionalProperties and requiredFields are camelCase, unlike most keys in this class.
    /// </summary>
    public const String ADDITIONAL_PROPERTIES = "additionalProperties";
    public const String REQUIRED_FIELDS = "requiredFields";
    public const String LABEL = "label";
    public const String OUTPUT_DATA = "output_data";

    public const String INTERNAL_ID = "internal_id";
    public const String CONTENT_TYPE = "content_type";
    public const String HASH = "hash";
    public const String CHECKSUM = "checksum";
    /// <summary>
    /// Several names from here on contain underscores that the text lacks: NET_NODE is netnode,
    /// MARKED_FOR_ARCHIVE is markedforarchive, and PROFILE_FROZEN is profilefrozen. The constant
    /// name is therefore not a reliable guide to the string.
    /// </summary>
    public const String NET_NODE = "netnode";
    public const String FULL_TEXT = "fulltext";
    public const String MARKED_FOR_ARCHIVE = "markedforarchive";
    public const String ECHO_ENABLED = "echoenabled";
    public const String PROJECT_ITEM_SID = "projectitemsid";
    public const String PROJECT_ITEM_PARENT_SID = "projectitemparentsid";
    public const String CHECKOUT_WHEN = "checkout_when";
    public const String QUICK_RETRIEVE = "quick_retrieve";
    public const String PROFILE_FROZEN = "profilefrozen";
    public const String FILE_MODIFY_DATE = "file_modify_date";
    public const String SYSTEM_CREATE_DATE = "system_create_date";
    public const String SYSTEM_MODIFY_DATE = "system_modify_date";
    public const String FT_LANGUAGE_ID = "ft_language_id";
    public const String LS_DOC_URL = "ls_doc_url";
    public const String IS_LINKSITE_DOC = "is_linksite_doc";
    public const String LS_DOC_SOURCE = "ls_doc_source";
    public const String LS_WS_DOC_SOURCE = "ls_ws_doc_source";

  }
  /// <summary>
  /// Keys for user records. USER_ID and USERID hold different text, user_id and userid. EMAIL, ID,
  /// IS_EXTERNAL and LOCATION repeat ProfileMapping text under this class's own names.
  /// </summary>
  internal class UserProfileMapping
  {
    public const String DISTINGUISHED_NAME = "distinguished_name";
    public const String FULL_NAME = "full_name";
    public const String EMAIL = "email";
    public const String ID = "id";
    public const String IS_EXTERNAL = "is_external";
    public const String LOCATION = "location";
    public const String PHONE = "phone";
    public const String PREFERRED_DB = "preferred_database";
    public const String SYNC_ID = "sync_id";
    public const String USER_DOMAIN = "user_domain";
    public const String USER_ID = "user_id";
    public const String USER_NOS = "user_nos";
    public const String USERID = "userid";
    public const String SSID = "ssid";
    public const String ALLOW_LOGON = "allow_logon";
  }
  /// <summary>
  /// Keys for filing settings. ENABLED, FOLDER_ID and DATABASE repeat ProfileMapping text under
  /// this class's own names.
  /// </summary>
  internal class FilingProfileMapping
  {
    public const String ENABLED = "enabled";
    public const String REQUEST_TYPE = "request_type";
    public const String CLIENT_TYPE = "client_type";
    public const String FILING_OPTION = "filing_option";
    public const String FOLDER_ID = "folder_id";
    /// <summary>
    /// FOLDER_ENTRYID and MAILBOX_FOLDER_ID both hold mailbox_folder_id, while FOLDER_ID is the
    /// separate key folder_id.
    /// </summary>
    public const String FOLDER_ENTRYID = "mailbox_folder_id";
    public const String MAILBOX_ID = "mailbox_id";
    public const String MAILBOX_OWNER = "mailbox_owner";
    public const String SID = "sid";
    public const String FOLDER_NAME = "folder_name";
    public const String DATABASE = "database";
    public const String PROPERTIES = "properties";
    public const String SYNC_WHEN = "sync_when";
    public const String CHANGE_WHEN = "change_when";
    public const String MAILBOX_FOLDER_ID = "mailbox_folder_id";
  }

  /// <summary>
  /// Keys for search parameters. The custom keys are literal strings, CUSTOM1 to CUSTOM20 plus
  /// CUSTOM29 and CUSTOM30, with no constants for 21 to 28.
  /// </summary>
  internal class SearchParameterMapping
  {
    public const String ADDITIONAL_FILEDS = "additional_fields";
    public const String ANYWHERE = "anywhere";
    public const String AUTHOR = "author";
    /// <summary>
    /// Search keys can differ from the profile keys for the same field: checked_out here against
    /// is_checked_out in ProfileMapping, and in_use against is_in_use.
    /// </summary>
    public const String CHECKED_OUT = "checked_out";
    public const String COMMENTS = "comments";
    public const String CUSTOM1 = "custom1";
    public const String CUSTOM2 = "custom2";
    public const String CUSTOM3 = "custom3";
    public const String CUSTOM4 = "custom4";
    public const String CUSTOM5 = "custom5";
    public const String CUSTOM6 = "custom6";
    public const String CUSTOM7 = "custom7";
    public const String CUSTOM8 = "custom8";
    public const String CUSTOM9 = "custom9";
    public const String CUSTOM10 = "custom10";
    public const String CUSTOM11 = "custom11";
    public const String CUSTOM12 = "custom12";
    public const String CUSTOM13 = "custom13";
    public const String CUSTOM14 = "custom14";
    public const String CUSTOM15 = "custom15";
    public const String CUSTOM16 = "custom16";
    public const String CUSTOM17 = "custom17";
    public const String CUSTOM18 = "custom18";
    public const String CUSTOM19 = "custom19";
    public const String CUSTOM20 = "custom20";
    public const String CUSTOM29 = "custom29";
    public const String CUSTOM30 = "custom30";
    public const String DOCUMENT_NUMBER = "document_number";
    /// <summary>
    /// The search key is document_version, where ProfileMapping uses version.
    /// </summary>
    public const String DOCUMENT_VERSION = "document_version";
    public const String EDIT_DATE = "edit_date";
    public const String EMAIL_ONLY = "email_only";
    public const String EXCLUDE_EMAILS = "exclude_emails";
    public const String FILE_TARGET = "file_target";
    public const String HAS_ATTACHMENT = "has_attachment";
    public const String IN_USE = "in_use";
    public const String IN_USE_BY = "in_use_by";
    public const String LAST_USER = "last_user";
    public const String LIMIT = "limit";
    public const String NAME = "name";
    public const String OFFSET = "offset";
    public const String OPERATOR = "operator";
    public const String OWNER = "owner";
    public const String RECEIVED_DATE = "received_date";
    public const String RECIPIENT = "recipient";
    public const String SENDER = "sender";
    public const String SENT_DATE = "sent_date";
    public const String SUBJECT = "subject";
    public const String TOTAL = "total";
    public const String TYPE = "type";
    public const String EMAIL = "email";
    public const String SUBTYPE = "subtype";
    public const String LANGUAGE = "language";
  }
}

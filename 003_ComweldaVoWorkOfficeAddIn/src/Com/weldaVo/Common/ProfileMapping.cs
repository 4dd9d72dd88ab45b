using System;
using System.Linq;

namespace Com.weldaVo.Common
{
    /// <summary>
    /// Column Id as defined on the server
    /// </summary>
    internal class ProfileMapping
    {
        //for public usage
        #region public profile variables
        /// <summary>
        /// Profile type fields
        /// </summary>

        public const string ACTIVITY = "activity";

        public const string PROFILE = "profile";

        public const string DOC_PROFILE = "doc_profile";

        public const string WS_PROFILE = "workspace_profile";
        /// <summary>
        /// Document and Folder profile fields
        /// </summary>
        public const string ACCESS = "access";

        public const string ACTIVITY_DATE = "activity_date";

        public const string AUTHOR = "author";

        public const string AUTHOR_DESCRIPTION = "author_description";

        public const string CLASS = "class";

        public const string CLASS_DESCRIPTION = "class_description";

        public const string COMMENT = "comment";

        public const string CONVERSATION_COUNT = "conversation_count";

        public const string CONVERSATION_ID = "conversation_id";

        public const string CONVERSATION_NAME = "conversation_name";

        public const string CREATE_DATE = "create_date";

        /// <summary>
        /// A format string: fill with the index, e.g. string.Format(CUSTOM, 5) gives "custom5".
        /// </summary>
        public const string CUSTOM = "custom{0}"; // Some of the new besom dms are of format custom.{n} where n can be 2...28. Instead, custom_{n} format is being used as per Besom DMS

        /// <summary>
        /// A format string: string.Format(CUSTOM_DESCRIPTION, 5) gives "custom5_description".
        /// </summary>
        public const string CUSTOM_DESCRIPTION = "custom{0}_description"; // Some of the new besom dms are of format custom.{n} where n can be 2...28. Instead, custom_{n} format is being used as per Besom DMS

        public const string DATABASE = "database";

        public const string DECLARED_DATE = "declared_date";

        public const string DEFAULT_SECURITY = "default_security";

        public const string INHERITED_DEFAULT_SECURITY = "inherited_default_security";

        public const string DESCRIPTION = "description";

        public const string DOCUMENT_NUMBER = "document_number";

        public const string DUE_DATE = "due_date";

        public const string EDIT_DATE = "edit_date";

        public const string LIBRARIES = "libraries";

        public const string EDIT_DATE_FROM = "edit_date_from";

        public const string EDIT_PROFILE_DATE = "edit_profile_date";

        public const string EDIT_TIME = "edit_time";

        public const string EFFECTIVE_SECURITY = "effective_security";

        //email metadata keys
        public const string EMAIL_CC = "cc";
        public const string EMAIL_FROM = "from";
        public const string EMAIL_TO = "to";
        public const string EMAIL_BCC = "bcc";
        public const string EMAIL = "email";
        public const string EMAIL_ATTACHMENTS = "attachments";

        public const string ENABLED = "enabled";

        public const string EXTENSION = "extension";

        public const string FILE_CREATE_DATE = "file_create_date";

        public const string FILE_EDIT_DATE = "file_edit_date";

        public const string FOLDER_ID = "folder_id";

        public const string FOLDER_TYPE = "folder_type";

        public const string HAS_ATTACHMENT = "has_attachment";

        public const string HAS_SUBFOLDERS = "has_subfolders";

        public const string HAS_DOCUMENTS = "has_documents";

        public const string ID = "id";

        public const string IS_IN_USE = "is_in_use";

        public const string IN_USE_BY = "in_use_by";

        public const string IN_USE_BY_DESCRIPTION = "in_use_by_description";

        public const string INDEXABLE = "indexable";

        public const string IWL = "iwl";

        public const string IS_ARCHIVED = "is_archived";

        public const string IS_CHECKED_OUT = "is_checked_out";

        public const string IS_CONTAINER_SAVED_SEARCH = "is_container_saved_search";

        public const string IS_CONTENT_SAVED_SEARCH = "is_content_saved_search";

        public const string IS_DECLARED = "is_declared";

        public const string IS_ENABLED = "is_enabled";

        public const string IS_EXTERNAL = "is_external";

        public const string IS_EXTERNAL_AS_NORMAL = "is_external_as_normal";

        public const string IS_HIDDEN = "is_hidden";

        public const string IS_HIPAA = "is_hipaa";

        public const string IS_LATEST = "is_latest";

        public const string IS_MOST_RECENT_ACTIVITY = "is_most_recent_activity";

        public const string IS_RELATED = "is_related";

        public const string IS_RESTORABLE = "is_restorable";

        public const string LASTUSER = "last_user";

        public const string LASTUSER_DESCRIPTION = "last_user_description";

        public const string LATEST = "latest";

        public const string LINKSITE_URL = "linksite_url";

        public const string LOCATION = "location";

        public const string MSG_ID = "msg_id";

        public const string NAME = "name";

        public const string OPERATOR = "operator";

        public const string OPERATOR_DESCRIPTION = "operator_description";

        public const string PARENT_ID = "parent_id";

        public const string PATH = "path";

        public const string RETAIN_DAYS = "retain_days";

        public const string RETAIN = "retain";

        public const string SIZE = "size";

        /// <summary>
        /// SUB_CLASS and SUBCLASS are distinct server keys; pick the one the target server uses, as
        /// they are not interchangeable.
        /// </summary>
        public const string SUB_CLASS = "sub_class"; // SUBCLASS is changed to SUB_CLASS as per Besom DMS 

        public const string SUB_CLASS_DESCRIPTION = "sub_class_description"; // SUBCLASS_DESCRIPTION is changed to SUB_CLASS_DESCRIPTION as per Besom DMS 

        public const string SUBCLASS = "subclass";

        public const string SUBCLASS_DESCRIPTION = "subclass_description";

        public const string SUBJECT = "subject";

        public const string SUBTYPE = "subtype";

        public const string TARGET = "target";

        public const string TYPE = "type";

        public const string TYPE_DESCRIPTION = "type_description";

        /// <summary>
        /// These two keys are local to the client and are not part of the server's API.
        /// </summary>
        public const string USER_TRUSTEES = "user_trustees"; //not in API, but used by action bar

        public const string GROUP_TRUSTEES = "group_trustees"; //not in API, but used by action bar

        public const string VERSION = "version";

        public const string VIEW_TYPE = "view_type";

        public const string WORKSPACE_ID = "workspace_id";

        public const string WORKSPACE_NAME = "workspace_name";

        public const string OWNER = "owner";

        public const string OWNER_DESCRIPTION = "owner_description";

        public const string RECEIVED_DATE = "received_date";

        public const string SENT_DATE = "sent_date";

        public const string DOC_TYPE = "doc_type";

        public const string CHECKOUT_PATH = "checkout_path";
        public const string CHECKOUT_LOCATION = "checkout_location";
        public const string CHECKOUT_COMMENTS = "checkout_comments";
        public const string CHECKOUT_DUE_DATE = "checkout_due_date";

        public const string CHECKOUT_DATE = "checkout_date";

        public const string RESERVED_DOC_NUM = "reserved_doc_num";

        public const string KEEP_LOCKED = "keep_locked";

        public const string COMMENTS = "comments";

        public const string INHERIT_FOLDER_PROFILE = "inherit_profile_from_folder";

        // Auditing profile

        public const string AUDIT = "audit";  // Audit object data

        public const string AUDIT_ACTIVITY_CODE = "activity_code";

        public const string AUDIT_APPLICATION = "application";

        public const string AUDIT_PAGES_PRINTED = "pages_printed";

        public const string AUDIT_LOCATION = "location";
        public const string AUDIT_DURATION = "duration";

        public const string FILE_PATH = "file_path";

        #endregion

        #region Not defined in the api mapping who ever uses this should use TOP level fields
        /// <summary>
        /// These two keys are capitalised, unlike the rest, and must be matched case-sensitively
        /// where compared that way.
        /// </summary>
        public const string IS_VIRTUAL = "IsVirtual";
        public const string VIRTUAL_ID = "VirtualID";
        #endregion

        //Not defined in the api mapping
        public const string WSTYPE = "wstype"; //not in database

        //JSON parsing fields
        public const string JSON_DATA = "data";
        public const string JSON_RESULTS = "results";
        public const string JSON_WARNINGS = "warnings";
        public const string JSON_ERROR = "error";
        public const string JSON_FIELD = "field";
        public const string ADDITIONAL_PROPERTIES = "additionalProperties";
        public const string REQUIRED_FIELDS = "requiredFields";
        public const string LABEL = "label";
        public const string OUTPUT_DATA = "output_data";

        //for internal use
        #region internal fields

        /// <summary>
        /// used for double precision check out
        /// </summary>
        public const string INTERNAL_ID = "internal_id";

        /// <summary>
        /// used to work offline
        /// </summary>
        public const string CONTENT_TYPE = "content_type";

        /// <summary>
        /// used to work offline
        /// </summary>
        public const string HASH = "hash";

        /// <summary>
        /// used to work offline
        /// </summary>
        public const string CHECKSUM = "checksum";

        /// <summary>
        /// used to work offline
        /// </summary>
        public const string NET_NODE = "netnode";

        /// <summary>
        /// used by enterprise search
        /// </summary>
        public const string FULL_TEXT = "fulltext";

        /// <summary>
        /// used by enterprise search
        /// </summary>
        public const string MARKED_FOR_ARCHIVE = "markedforarchive";

        /// <summary>
        /// used by enterprise search
        /// </summary>
        public const string ECHO_ENABLED = "echoenabled";

        /// <summary>
        /// used by Microsoft Project integration
        /// </summary>
        public const string PROJECT_ITEM_SID = "projectitemsid";

        /// <summary>
        /// used by Microsoft Project integration
        /// </summary>
        public const string PROJECT_ITEM_PARENT_SID = "projectitemparentsid";

        /// <summary>
        /// used by Backup Snapshot
        /// </summary>
        public const string CHECKOUT_WHEN = "checkout_when";

        /// <summary>
        /// used by saved search
        /// </summary>
        public const string QUICK_RETRIEVE = "quick_retrieve";

        /// <summary>
        /// used by saved search
        /// </summary>
        public const string PROFILE_FROZEN = "profilefrozen";

        /// <summary>
        /// used by email saving functionality where coverage for email/doc modification date is needed
        /// </summary>
        public const string FILE_MODIFY_DATE = "file_modify_date";

        /// <summary>
        /// used by email saving functionality where coverage for email/doc create date is needed
        /// </summary>
        public const string SYSTEM_CREATE_DATE = "system_create_date";

        /// <summary>
        /// used by email saving functionality where coverage for email/doc modification date is needed
        /// </summary>
        public const string SYSTEM_MODIFY_DATE = "system_modify_date";

        /// <summary>
        /// used for OCR doc search
        /// </summary>
        public const string FT_LANGUAGE_ID = "ft_language_id";

        public const string LS_DOC_URL = "ls_doc_url";

        public const string IS_LINKSITE_DOC = "is_linksite_doc";

        public const string LS_DOC_SOURCE = "ls_doc_source";

        public const string LS_WS_DOC_SOURCE = "ls_ws_doc_source";

        public const string LOCK_TYPE = "lock_type";

        public const string CO_AUTHORS = "co_authors";

        /// <summary>
        /// ddoc Type Index used by Coauthoring.
        /// </summary>
        public const string TYPE_INDEX = "typeIndex";

        public const string KEYWORD = "keyword";

        public const string TITLE = "title";

        public const string BODY = "body";


        #endregion
    }

    /// <summary>
    /// User information to be sent to server is mapped in this class
    /// </summary>
    internal class UserProfileMapping
    {
        //public field
        public const string DISTINGUISHED_NAME = "distinguished_name";

        public const string FULL_NAME = "full_name";

        public const string EMAIL = "email";

        public const string ID = "id";

        public const string IS_EXTERNAL = "is_external";

        public const string LOCATION = "location";

        public const string PHONE = "phone";

        public const string PREFERRED_DB = "preferred_database";

        public const string SYNC_ID = "sync_id";

        public const string USER_DOMAIN = "user_domain";

        public const string USER_ID = "user_id";

        public const string USER_NOS = "user_nos";

        public const string USERID = "userid";

        public const string SSID = "ssid";

        public const string ALLOW_LOGON = "allow_logon";
    }

    /// <summary>
    /// Filing Option information to be sent to server is mapped in this class
    /// </summary>
    internal class FilingProfileMapping
    {
        //public field
        public const string ENABLED = "enabled";

        public const string REQUEST_TYPE = "request_type";

        public const string CLIENT_TYPE = "client_type";

        public const string FILING_OPTION = "filing_option";

        public const string FOLDER_ID = "folder_id";

        /// <summary>
        /// FOLDER_ENTRYID and MAILBOX_FOLDER_ID carry the same value and therefore name the same
        /// field.
        /// </summary>
        public const string FOLDER_ENTRYID = "mailbox_folder_id";

        public const string MAILBOX_ID = "mailbox_id";

        public const string MAILBOX_OWNER = "mailbox_owner";

        public const string SID = "sid";

        public const string FOLDER_NAME = "folder_name";

        public const string DATABASE = "database";

        public const string PROPERTIES = "properties";

        public const string SYNC_WHEN = "sync_when";

        public const string CHANGE_WHEN = "change_when";

        public const string MAILBOX_FOLDER_ID = "mailbox_folder_id";
    }

    /// <summary>
    /// parameter name for common search api on server
    /// </summary>
    internal class SearchParameterMapping
    {
        /// <summary>
        /// Search parameter names sent on the common search request.
        /// </summary>
        public const string ADDITIONAL_FILEDS = "additional_fields";

        /// <summary> string
        /// search a field for anywhere in any string
        /// </summary>
        public const string ANYWHERE = "anywhere";

        /// <summary> string
        /// string in author field
        /// </summary>
        public const string AUTHOR = "author";

        /// <summary>
        /// string in checkout folder field
        /// </summary>
        public const string CHECKED_OUT = "checked_out";

        /// <summary>
        /// string in comments field
        /// </summary>
        public const string COMMENTS = "comments";

        /// <summary>
        /// Values for the following fields MUST match with the values defined in Server MetaData.xml file
        /// </summary>
        public const string CUSTOM1 = "custom1";
        /// <summary>
        /// Only custom1 to custom20, custom29 and custom30 are defined as search parameters here.
        /// </summary>
        public const string CUSTOM2 = "custom2";
        public const string CUSTOM3 = "custom3";
        public const string CUSTOM4 = "custom4";
        public const string CUSTOM5 = "custom5";
        public const string CUSTOM6 = "custom6";
        public const string CUSTOM7 = "custom7";
        public const string CUSTOM8 = "custom8";
        public const string CUSTOM9 = "custom9";
        public const string CUSTOM10 = "custom10";
        public const string CUSTOM11 = "custom11";
        public const string CUSTOM12 = "custom12";
        public const string CUSTOM13 = "custom13";
        public const string CUSTOM14 = "custom14";
        public const string CUSTOM15 = "custom15";
        public const string CUSTOM16 = "custom16";
        public const string CUSTOM17 = "custom17";
        public const string CUSTOM18 = "custom18";
        public const string CUSTOM19 = "custom19";
        public const string CUSTOM20 = "custom20";
       
        public const string CUSTOM29 = "custom29";
        public const string CUSTOM30 = "custom30";


        /// <summary> integer
        /// id of document in a workspace
        /// </summary>
        public const string DOCUMENT_NUMBER = "document_number";

        /// <summary> integer
        /// version of given document
        /// </summary>
        public const string DOCUMENT_VERSION = "document_version";

        public const string EDIT_DATE = "edit_date";

        /// <summary>
        /// to only return email
        /// </summary>
        public const string EMAIL_ONLY = "email_only";

        public const string EXCLUDE_EMAILS = "exclude_emails";

        /// <summary>
        /// Able to return folder that contains this document
        /// </summary>
        public const string FILE_TARGET = "file_target";

        /// <summary>
        /// Mail attachments
        /// </summary>
        public const string HAS_ATTACHMENT = "has_attachment";

        /// <summary>
        /// in use by
        /// </summary>
        public const string IN_USE = "in_use";

        public const string IN_USE_BY = "in_use_by";

        /// <summary>
        /// string in last modified user
        /// </summary>
        public const string LAST_USER = "last_user";

        /// <summary>
        /// LIMIT and OFFSET page the results; TOTAL is read back for the overall count.
        /// </summary>
        public const string LIMIT = "limit";

        /// <summary>
        /// string in document name
        /// </summary>
        public const string NAME = "name";

        public const string OFFSET = "offset";

        /// <summary>
        /// AND, OR
        /// </summary>
        public const string OPERATOR = "operator";

        public const string OWNER = "owner";

        /// <summary>
        /// string in email recieved date
        /// </summary>
        public const string RECEIVED_DATE = "received_date";

        /// <summary>
        /// string in recipient
        /// </summary>
        public const string RECIPIENT = "recipient";

        /// <summary>
        /// string in sender
        /// </summary>
        public const string SENDER = "sender";

        /// <summary>
        /// string in email sent date
        /// </summary>
        public const string SENT_DATE = "sent_date";

        /// <summary>
        /// string in email subject
        /// </summary>
        public const string SUBJECT = "subject";

        public const string TOTAL = "total";

        public const string TYPE = "type"; // Same as document class

        public const string EMAIL = "email";

        public const string SUBTYPE = "subtype";

        public const string LANGUAGE = "language";
    }
    /// <summary>
    /// Values naming the kind of object an advanced search targets.
    /// </summary>
    internal static class AdvancedSearchCriteriaTypes
    {
        public const String WORKSPACES = "workspaces";
        public const String DOCUMENTS = "documents";
        public const String EMAILS = "emails";
        public const String FOLDERS = "folders";
        public const String DOCS_AND_EMAILS = "docsandemails";
        public const String CUSTOM_TAB_METADATA = "customtabmetadata";
    }
}

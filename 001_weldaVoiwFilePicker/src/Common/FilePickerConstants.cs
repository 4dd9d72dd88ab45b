/*
 * A static class holding the strings and numbers the picker shares: registry key and value names,
 * localized tab and column labels, object and result-view type names, search field keys, profile
 * property keys, comma-separated file type code lists and a grid state enum. No logic runs here
 * apart from the type initializer, which reads the localized labels from LocalizableResources
 * once. The search parser, the scope builder and the email keyword checks compare text against
 * these values. Changing a value therefore changes which input those methods recognise and which
 * keys they send.
 */
using weldaVo.Common.Properties;
using System;
using System.Linq;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// Const members are copied into every assembly that compiles against them, so a changed const
    /// value reaches other assemblies only when they are rebuilt. The static readonly members are
    /// read at run time instead.
    /// </summary>
    public static class FilePickerConstants
    {
        /// <summary>
        /// Keys that UpdateScopeWithSearchItem looks up in the selected filter map. The presence of
        /// either one makes it add a container_id entry.
        /// </summary>
        public const string FilterIdIncludeSubtree = "filter_id_include_subtree";
        public const string FilterIdExcludeSubtree = "filter_id_exclude_subtree";
        public const string FilterNameIncludeTree ="include_tree";
        /// <summary>
        /// Key that UpdateScopeWithSearchItem adds with the value true for document, email and
        /// combined searches that have a container id.
        /// </summary>
        public const string IncludeSubTree="include_subtree";
        /// <summary>
        /// Key under which UpdateScopeWithSearchItem stores the search item's container id.
        /// </summary>
        public const string ContainerId = "container_id";
        public const string InRecentMatters = "InRecentMatters";
        public const string Regular = "regular";
        public const string Search = "search";

        #region Registry Const

        /// <summary>
        /// A full subkey path, unlike the other names in this region, which contain no path
        /// separators.
        /// </summary>
        public const string NativeFilePickerRootKey = @"Software\weldaVo\Work\10.0\NativeFilePicker";
        public const string InfoPanelKey = "Info Panel";
        public const string SearchHistoryKey = "Search History";
        public const string UserSelectedLibraries = "User Selected Libraries";
        public const string UserViews = "User Views";
        public const string Views = "Views";
        public const string Top = "Top";
        public const string Left = "Left";
        public const string Width = "Width";
        public const string Height = "Height";
        public const string WindowState = "WindowState";
        public const string AdvancedSearch = "Advanced Search";
        public const string Forms = "Forms";
        public const string SuppressOptOutConfirmation = "SuppressOptOutConfirmation";
        /// <summary>
        /// A second full path, which points under the Windows NT CurrentVersion key rather than
        /// under the picker's own root key.
        /// </summary>
        public const string WindowsMenuDropAlignment = @"Software\Microsoft\Windows NT\CurrentVersion\Windows";
        public const string Visible = "Visible";

        #endregion Registry Const

        #region Tab Types

        /// <summary>
        /// These are static readonly rather than const because resource lookups are not
        /// compile-time constants. Each is evaluated once, when the class is first used, and then
        /// keeps the text the resource returned at that moment. All appends " (*.*)" to its label,
        /// so a label "All" becomes "All (*.*)".
        /// </summary>
        public static readonly string All = LocalizableResources.AllLabel + " (*.*)";

        /// <summary>
        /// Documents is a translated label, while the const Document below is the fixed text
        /// "Documents". Using one in place of the other compares a translated caption with a fixed
        /// key.
        /// </summary>
        public static readonly string Documents = LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL;
        public static readonly string Spreadsheet = LocalizableResources.NATIVE_FILE_PICKER_SPREADSHEET_LABEL;
        public static readonly string Presentation = LocalizableResources.NATIVE_FILE_PICKER_PRESENTATION_LABEL;
        public static readonly string EmailFilter = LocalizableResources.NATIVE_FILE_PICKER_EMAIL_LABEL;

        #endregion Tab Types

        #region Object Type

        /// <summary>
        /// The values are plural even where the names are singular: Document holds "Documents" and
        /// Folder holds "Folders".
        /// </summary>
        public const string WorkSpace = "Workspaces";
        public const string Document = "Documents";
        public const string Folder = "Folders";
        public const string CustomTab = "CustomTabMetadata";
        public const string Matter = "Matters";
        public const string MyFavorite = "MyFavoritesAndCategories";
        public const string EmailHeader = "Emails";

        #endregion

        #region search result display type
        /// <summary>
        /// Fixed names for result display types. WORKSPACEVIEW is the only one written entirely in
        /// upper case, in both its name and its value.
        /// </summary>
        public const string MyWorkspaces = "MyWorkspaces";
        public const string DocumentsAndEmails = "DocumentsAndEmails";
        public const string WORKSPACEVIEW = "WORKSPACEVIEW";
        public const string DefaultColumns = "DefaultColumns";
        #endregion search result display type

        /// <summary>
        /// The localized captions are static readonly for the same reason as the tab labels. They
        /// sit beside const keys such as Types and Category, whose values do not change with the
        /// display language.
        /// </summary>
        public static readonly string AuthorTitle = LocalizableResources.NATIVE_FILE_PICKER_AUTHOR_LABEL;
        public static readonly string TypeTitle = LocalizableResources.FILTER_DEFAULT_NAME_TYPE;
        public const string Types = "Types";

        public static readonly string ClassTitle = LocalizableResources.NATIVE_FILE_PICKER_CLASS_LABEL;
        public const string Category = "Categories";
        public static readonly string DateTitle = LocalizableResources.FILTER_DEFAULT_NAME_DATE;
        public static readonly string ScopeTitle = LocalizableResources.NATIVE_FILE_PICKER_SCOPE_LABEL;
        public static readonly string ActivityTitle = LocalizableResources.FILTER_DEFAULT_NAME_ACTIVITY;
        public static readonly string SenderTitle = LocalizableResources.NATIVE_FILE_PICKER_SENDER_LABEL;
        public static readonly string HasAttachmentTitle = LocalizableResources.NATIVE_FILE_PICKER_HAS_ATTACHMENT_LABEL;
        public static readonly string NameTitle = LocalizableResources.NATIVE_FILE_PICKER_NAMELABEL;
        public static readonly string TypesTitle = LocalizableResources.NATIVE_FILE_PICKER_TYPES_LABEL;

        public static readonly string TitleTitle = LocalizableResources.NATIVE_FILE_PICKER_TITLE;
        public static readonly string FromTitle = LocalizableResources.NATIVE_FILE_PICKER_FROM;
        public static readonly string ToTitle = LocalizableResources.NATIVE_FILE_PICKER_TO;
        /// <summary>
        /// Unlike its neighbours, this is a literal rather than a resource lookup, so it stays
        /// "Subject" in every display language.
        /// </summary>
        public static readonly string SubjectTitle = "Subject";

        /// <summary>
        /// The default is one tenth of the maximum. Nothing in this class enforces either bound.
        /// </summary>
        public const int DefaultSearchLimit = 500;
        public const int MaximumSearchLimit = 5000;
        public const string AdvancedSearchAddCtrlId = "AdvSrcAddSearchCriteria";
        /// <summary>
        /// Held as text in yyyy-MM-dd form, not as a DateTime, so each user of the value parses or
        /// formats it itself.
        /// </summary>
        public const string MinDateTime = "1753-01-01";

        #region email properties

        /// <summary>
        /// Lower-case snake_case search field keys. Despite the region name, most of them are
        /// general document fields. The parser writes name, subject, owner, document_number and
        /// anywhere, and it matches title, subject and keyword as prefixes.
        /// </summary>
        public const string Scope = "scope";
        public const string Type = "type";
        public const string Custom1 = "custom1";
        public const string Custom2 = "custom2";
        public const string EmailOnly = "email_only";
        /// <summary>
        /// Serves both as a parser keyword and as the field key it fills, because SKeywordMapping
        /// maps "subject" to itself.
        /// </summary>
        public const string Subject = "subject";
        public const string Libraries = "libraries";
        public const string User = "user";
        public const string Author = "author";
        public const string ExcludeEmails = "exclude_emails";
        public const string ReceivedDateTo = "received_date_to";
        public const string Recipient = "recipient";
        public const string EmailAddresses = "email_addresses";
        public const string Sender = "sender";
        public const string SentDate = "sent_date";
        public const string SentDateFrom = "sent_date_from";
        public const string SentDateTo = "sent_date_to";
        /// <summary>
        /// The field key filled by text that follows the keyword: prefix in the parser.
        /// </summary>
        public const string Anywhere = "anywhere";
        public const string Comments = "comments";
        public const string CheckedOut = "checked_out";
        public const string CreateDate = "create_date";
        public const string Alias = "alias";
        public const string CreateDateFrom = "create_date_from";
        public const string CreateDateTo = "create_date_to";
        public const string ExcludeShortcut = "exclude_shortcuts";
        public const string HasAttachment = "has_attachment";
        public const string Language = "language";
        /// <summary>
        /// The field key filled in the parser both by unmarked text and by text after title:.
        /// </summary>
        public const string Name = "name";
        public const string Personalized = "personalized";
        public const string ReceivedDate = "received_date";
        public const string ReceivedDateFrom = "received_date_from";
        public const string Custom10 = "custom10";
        public const string Custom11 = "custom11";
        public const string Custom12 = "custom12";
        public const string Custom13 = "custom13";
        public const string Custom14 = "custom14";
        public const string Custom15 = "custom15";
        public const string Custom16 = "custom16";
        public const string Custom17 = "custom17";
        public const string Custom18 = "custom18";
        public const string Custom19 = "custom19";
        public const string IsDeclared = "is_declared";
        public const string IsArchived = "is_archived";
        /// <summary>
        /// Only custom21 to custom24 have _from, _to and _relative variants. Their plain keys are
        /// declared further down, and the remaining custom fields have plain keys only.
        /// </summary>
        public const string Custom21From = "custom21_from";
        public const string Custom20 = "custom20";
        public const string Custom21To = "custom21_to";
        public const string Custom21Relative = "custom21_relative";
        public const string Custom22From = "custom22_from";
        public const string Custom22To = "custom22_to";
        public const string Custom22Relative = "custom22_relative";
        public const string Custom23To = "custom23_to";
        public const string Custom23From = "custom23_from";
        public const string Custom23Relative = "custom23_relative";
        public const string Custom24To = "custom24_to";
        public const string Custom24From = "custom24_from";
        public const string Custom24Relative = "custom24_relative";
        public const string Custom25 = "custom25";
        public const string Custom26 = "custom26";
        public const string Custom27 = "custom27";
        public const string Custom28 = "custom28";
        public const string Custom29 = "custom29";
        public const string Custom3 = "custom3";
        /// <summary>
        /// The field key filled in the parser by the text after '#'.
        /// </summary>
        public const string DocumentNumber = "document_number";
        public const string Custom30 = "custom30";
        public const string Custom4 = "custom4";
        public const string Custom5 = "custom5";
        public const string Custom6 = "custom6";
        public const string Custom7 = "custom7";
        public const string Custom8 = "custom8";
        public const string Custom9 = "custom9";
        public const string DocumentVersion = "document_version";
        public const string EditDate = "edit_date";
        public const string EditDateFrom = "edit_date_from";
        public const string EditDateTo = "edit_date_to";
        public const string Facets = "facets";
        public const string FileTarget = "file_target";
        public const string InUse = "in_use";
        public const string InUseBy = "in_use_by";
        public const string LastUser = "last_user";
        public const string SubClass = "subclass";
        public const string Operator = "operator";
        /// <summary>
        /// The field key filled in the parser by the text after '@'.
        /// </summary>
        public const string Owner = "owner";
        public const string Database = "database";
        public const string SinceDays = "since_days";
        public const string ActivityDate = "activity_date";
        public const string IncludeIds = "include_ids";
        public const string Description = "description";
        public const string OwnerDescription = "owner_description";
        public const string NameOrDescription = "name_or_description";
        public const string ReferenceDatabase = "refernce_database";
        public const string WorkSpaceName = "workspace_name";
        public const string UserId = "userId";
        /// <summary>
        /// Title, Subject and KeyWord must stay const because CFilePickerSearchParser uses them as
        /// switch case labels. Their exact lower-case text is also what users must type before the
        /// colon, since that switch is case-sensitive.
        /// </summary>
        public const string Title = "title";
        public const string KeyWord = "keyword";
        public const string GroupByConversation = "group_by_conversation";
        public const string Activity = "activity";
        public const string Version = "version";
        public const string Custom21 = "custom21";
        public const string Custom22 = "custom22";
        public const string Custom23 = "custom23";
        public const string Custom24 = "custom24";
        public const string Class = "class";
        public const string Email = "email";
        public const string Limit = "limit";
        public const string Query = "query";
        public const string Enabled = "enabled";
        public const string QueryMatchType = "query_match_type";
        public const string Total = "total";
        public const string Contains = "contains";
        public const string False = "false";
        public const string SelectedLibraries = "selected Libraries";
        public const string CustomerId = "customerId";
        public const string ExcludeDocs = "exclude_docs";
        public const string IsRelated = "is_related";
        public const string AuthorDescription = "author_description";
        public const string SubclassDescription = "subclass_description";
        public const string CheckoutLocation = "checkout_location";
        public const string ClassDescription = "class_description";
        public const string Custom1Description = "custom1_description";
        public const string Custom2Description = "custom2_description";
        public const string Custom3Description = "custom3_description";
        public const string Custom4Description = "custom4_description";
        public const string Custom5Description = "custom5_description";
        public const string Custom6Description = "custom6_description";
        public const string Custom7Description = "custom7_description";
        public const string Custom8Description = "custom8_description";
        public const string Custom9Description = "custom9_description";
        public const string Custom10Description = "custom10_description";
        public const string Custom11Description = "custom11_description";
        public const string Custom12Description = "custom12_description";
        public const string Custom13Description = "custom13_description";
        public const string Custom14Description = "custom14_description";
        public const string Custom15Description = "custom15_description";
        public const string Custom16Description = "custom16_description";
        public const string Custom17Description = "custom17_description";
        public const string Custom18Description = "custom18_description";
        public const string Custom19Description = "custom19_description";
        public const string Custom20Description = "custom20_description";
        public const string Custom21Description = "custom21_description";
        public const string Custom22Description = "custom22_description";
        public const string Custom23Description = "custom23_description";
        public const string Custom24Description = "custom24_description";
        public const string Custom25Description = "custom25_description";
        public const string Custom26Description = "custom26_description";
        public const string Custom27Description = "custom27_description";
        public const string Custom28Description = "custom28_description";
        public const string Custom29Description = "custom29_description";
        public const string Custom30Description = "custom30_description";
        public const string OperatorDescription = "operator_description";
        public const string SenderDescription = "sender_description";
        public const string LastUserDescription = "last_user_description";
        public const string UserDescription = "user_description";

        #endregion email properties

        #region IMProfile adv search
        /// <summary>
        /// camelCase property keys with an imProfile prefix. Name_Comment, with the value
        /// "name_comments", is the only snake_case value in the group.
        /// </summary>
        public const string imProfileName = "imProfileName";
        public const string imProfileDocNum = "imProfileDocNum";
        public const string imProfileDescription = "imProfileDescription";
        public const string imProfileCheckedOut = "imProfileCheckedOut";
        public const string imProfileCreateDate = "imProfileCreateDate";
        public const string Name_Comment = "name_comments";

        public const string imProfileOwner = "imProfileOwner";
        public const string imProfileAuthor = "imProfileAuthor";
        public const string imProfileHasAttachment = "imProfileHasAttachment";
        public const string imProfileCustom25 = "imProfileCustom25";
        public const string imProfileCustom26 = "imProfileCustom26";
        public const string imProfileCustom27 = "imProfileCustom27";
        public const string imProfileArchived = "imProfileArchived";
        public const string imProfileDeclared = "imProfileDeclared";
        public const string imProfileIsRelated = "imProfileIsRelated";
        public const string imProfileCustom28 = "imProfileCustom28";
        public const string imProfileCustom3 = "imProfileCustom3";
        public const string imProfileCustom17 = "imProfileCustom17";
        public const string imProfileCustom18 = "imProfileCustom18";
        public const string imProfileCustom19 = "imProfileCustom19";
        public const string imProfileCustom20 = "imProfileCustom20";
        public const string imProfileVersion = "imProfileVersion";
        public const string imProfileAuthorDescription = "imProfileAuthorDescription";
        public const string imProfileCustom16 = "imProfileCustom16";
        public const string imProfileEmailBcc = "imProfileEmailBcc";
        public const string imProfileCustom15 = "imProfileCustom15";
        public const string imProfileEmailCc = "imProfileEmailCc";
        public const string imProfileSubClassDescription = "imProfileSubClassDescription";
        public const string imProfileCheckoutLocation = "imProfileCheckoutLocation";
        public const string imProfileComment = "imProfileComment";
        public const string imProfileClassDescription = "imProfileClassDescription";
        public const string imProfileCustom2Description = "imProfileCustom2Description";
        public const string imProfileCustom1 = "imProfileCustom1";
        public const string imProfileCustom1Description = "imProfileCustom1Description";
        public const string imProfileCustom3Description = "imProfileCustom3Description";
        public const string imProfileCustom4Description = "imProfileCustom4Description";
        public const string imProfileCustom5Description = "imProfileCustom5Description";
        public const string imProfileCustom6Description = "imProfileCustom6Description";
        public const string imProfileCustom7Description = "imProfileCustom7Description";
        public const string imProfileCustom8Description = "imProfileCustom8Description";
        public const string imProfileCustom9Description = "imProfileCustom9Description";
        public const string imProfileCustom10Description = "imProfileCustom10Description";
        public const string imProfileCustom11Description = "imProfileCustom11Description";
        public const string imProfileCustom12Description = "imProfileCustom12Description";
        public const string imProfileCustom21 = "imProfileCustom21";
        public const string imProfileCustom22 = "imProfileCustom22";
        public const string imProfileCustom23 = "imProfileCustom23";
        public const string imProfileCustom24 = "imProfileCustom24";
        public const string imProfileEditDate = "imProfileEditDate";
        public const string imProfileEmailReceivedDate = "imProfileEmailReceivedDate";
        public const string imProfileEmailSendTime = "imProfileEmailSendTime";
        public const string imProfileCustom14 = "imProfileCustom14";
        public const string imProfileEmailTo = "imProfileEmailTo";
        public const string imProfileCustom13 = "imProfileCustom13";
        public const string imProfileEmailFrom = "imProfileEmailFrom";
        public const string imProfileClass = "imProfileClass";
        public const string imProfileSubClass = "imProfileSubClass";
        public const string imProfileCustom2 = "imProfileCustom2";
        public const string imProfileCustom29 = "imProfileCustom29";
        public const string imProfileCustom30 = "imProfileCustom30";
        public const string imProfileCustom4 = "imProfileCustom4";
        public const string imProfileCustom5 = "imProfileCustom5";
        public const string imProfileCustom8 = "imProfileCustom8";
        public const string imProfileCustom9 = "imProfileCustom9";
        public const string imProfileCustom6 = "imProfileCustom6";
        public const string imProfileCustom7 = "imProfileCustom7";
        public const string imProfileCustom10 = "imProfileCustom10";
        public const string imProfileCustom11 = "imProfileCustom11";
        public const string imProfileCustom12 = "imProfileCustom12";
        public const string imProfileType = "imProfileType";
        public const string imProfileLastUser = "imProfileLastUser";
        public const string imProfileOperator = "imProfileOperator";
        #endregion IMProfile adv search

        #region file types
        /// <summary>
        /// Comma-separated format codes with no spaces, so splitting on ',' gives the bare codes.
        /// PDFFilterId holds a single code.
        /// </summary>
        public const string DocumentFilterId = "WORD,WORDX,WORDXT,DOCM,DOTX,PAGES,RTF,WPF";
        public const string SpreadsheetFilterId = "EXCEL,EXCELM,EXCELX,XLSB,XLSM,XLTX,CSV,NUMBERS";
        public const string PresentationFilterId = "PPT,PPTM,PPTX,KEY";
        public const string PDFFilterId = "ACROBAT";
        public const string EmailFilterFilterId = "MIME,GW,NOTES,EML,MSG";
        public const string AllFilterId = "";
        #endregion
        public const string PDF = "PDF";
        /// <summary>
        /// From, To and Fr are the values in UserEmailSearchKeywords. Search text is lowercased
        /// before it is compared with them, so these values must stay lower-case to match at all.
        /// </summary>
        public const string From = "from";
        public const string To = "to";
        public const string CC = "cc";
        public const string BCC = "bcc";
        public const string ID = "id";
        public const string Fr = "fr";
        /// <summary>
        /// Starts with a space so it can follow a label directly, in the same way that All appends
        /// " (*.*)".
        /// </summary>
        public const string EmailFilterExtensions = " (*.mime,*.gw,*.notes,*.eml, *.msg)";

        #region IMProfile
        /// <summary>
        /// IMProfileCheckedOut, IMProfileHasAttachment, IMProfileArchived, IMProfileDeclared and
        /// IMProfileIsRelated hold the same strings as the matching imProfile constants in the
        /// advanced search region. A string comparison cannot tell the two sets apart.
        /// </summary>
        public const string IMProfile = "imProfile";
        public const string IMProfileImageKey = "imProfileImageKey";
        public const string IMProfileId = "imProfileId";
        public const string IMProfileTitleName = "imProfileTitleName";
        public const string IMProfileCheckedOut = "imProfileCheckedOut";
        public const string IMProfileHasAttachment = "imProfileHasAttachment";
        public const string IMProfileIsExternal = "imProfileIsExternal";
        public const string IMProfileArchived = "imProfileArchived";
        public const string IMProfileDeclared = "imProfileDeclared";
        public const string IMProfileInUse = "imProfileInUse";
        public const string IMProfileIsRelated = "imProfileIsRelated";
        #endregion IMProfile

        #region WebDoc profile
        public const string WEBDOC = "WEBDOC";
        /// <summary>
        /// Differs from Folder only by case ("folders" against "Folders"), so an ordinal comparison
        /// treats them as different.
        /// </summary>
        public const string Folders = "folders";
        #endregion WebDoc profile

        public const string ApplicationNameVisio = "visio";

        /// <summary>
        /// Subject prefixes, each ending in a colon. When passed to IsEmailSearchKeyWord, the text
        /// before the colon lowercases to "re" or "fw", which are not email keywords, so the result
        /// is false.
        /// </summary>
        public static readonly string SReply = "RE:";
        public static readonly string SForward = "FW:";
        /// <summary>
        /// Compared with DocumentFilterId, this list adds WORDXM, DOTM, DOT, HTM, HTML, MHT, MHTML,
        /// XML, ODT and PDF, and lacks PAGES and WPF.
        /// </summary>
        public static readonly string ALL_WORD_OPEN = "WORDX,WORDXT,WORDXM,WORD,DOCM,DOTX,DOTM,DOT,HTM,HTML,RTF,MHT,MHTML,XML,ODT,PDF";

        #region Grid Status Enum
        /// <summary>
        /// After None, the members take consecutive values, from RetrievingData = 1 to
        /// NoRecordsUpdatedGridColumns = 6. Inserting a member in the middle renumbers every member
        /// after it, which matters wherever the numeric value is stored or compared.
        /// </summary>
        public enum DataGridStates
        {
            None = 0,
            RetrievingData,
            RetrievedRecords,
            NoRecordsRetrieved,
            UpdatingGridColumns,
            UpdatedGridColumns,
            NoRecordsUpdatedGridColumns
        };
        #endregion Grid Status Enum
    }
}

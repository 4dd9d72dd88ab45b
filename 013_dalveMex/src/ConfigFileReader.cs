/*
 * Keeps the program's configuration in static properties, most of them seeded from constants in
 * DEFAULT_VALUES and overridable from JSON files. Startup creates one hidden instance. Its
 * constructor resets the values, loads the file under SysWorkFolder.ConfigureFolder and then the
 * one under the local application data folder, so the second file wins key by key. It then raises
 * OnConfigChange and starts two FileSystemWatcher objects whose events repeat that whole reload.
 * After each reload a named mutex guards a step that sends a snapshot of selected values through
 * WProdCloudLog when a file's write time has changed or 30 days have passed. Several getters
 * combine two settings and some setters drop out-of-range values, so readers should use the public
 * properties rather than the backing fields.
 */
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using weldaVo.iwObjects;

namespace dalveMex
{
	/// <summary>
	/// One instance at a time is kept in m_oConfigFileReader and owns the two watchers and the load
	/// lock. Every setting is static, so values can be read before Startup, when they hold their
	/// initializers, and after Shutdown, when they hold whatever was last loaded.
	/// </summary>
	public class ConfigFileReader : IDisposable
	{
		/// <summary>
		/// Signature of OnConfigChange handlers; they receive no arguments and must read the static
		/// properties to see the new values.
		/// </summary>
		public delegate void ConfigFileChange();
		/// <summary>
		/// Raised by Initialize once both files have been read, whatever the outcome of each read.
		/// On a watcher-triggered reload, handlers therefore run on the watcher's callback thread
		/// rather than on the thread that called Startup. ResettoDefaultValues does not raise it.
		/// Being static, the event keeps its subscribers referenced until they remove themselves.
		/// </summary>
		public static event ConfigFileChange OnConfigChange = null;

		/// <summary>
		/// Age limit for the cloud snapshot in Initialize: if the last snapshot is 31 days old, a
		/// new one is sent even though neither config file changed.
		/// </summary>
		private const int numberOfDaysToPrintToCloud = 30;
		/// <summary>
		/// Set once Dispose(bool) has finished, so later Dispose calls skip the teardown.
		/// </summary>
		private bool bDisposed;

		#region Public Static Members

		/// <summary>
		/// Built-in value for each setting. The const members are copied into every compiled
		/// caller, so a change reaches callers in other assemblies only after they are rebuilt. The
		/// static readonly arrays are handed to the properties below by reference, so changing an
		/// element through a property would also change what a reset restores.
		/// </summary>
		public static class DEFAULT_VALUES
		{
			/// <summary>
			/// Shared with AvailableWorkspaceViewProperties until a loaded
			/// WorkspaceView.AvailableProperties list replaces it with a new array.
			/// </summary>
			public static readonly WSProfileAttributeID[] AVAILABLE_PROPERTIES = {
				WSProfileAttributeID.imProfileCustom1
			   ,WSProfileAttributeID.imProfileCustom1Description
			   ,WSProfileAttributeID.imProfileCustom2
			   ,WSProfileAttributeID.imProfileCustom2Description
			  };


			/// <summary>
			/// Shared by reference with DefaultWorkspaceViewColumns; editing one of these
			/// GridColumn objects through that property changes what SetDefaultValues restores.
			/// </summary>
			public static readonly GridColumn[] DEFAULT_COLUMNS = new GridColumn[]{
				new GridColumn(){AttributeID = WSProfileAttributeID.imProfileCustom1,Width = 100},
				new GridColumn(){AttributeID = WSProfileAttributeID.imProfileCustom2, Width = 100}
			  };
			/// <summary>
			/// In milliseconds. SuggestionDelayAfterFiling in emm_config is given in seconds and
			/// multiplied by 1000, so a file value of 2 reproduces this default.
			/// </summary>
			public static readonly int SUGGESTION_DELAY_AFTER_FILING = 2000;
			public static readonly bool USE_FOLDER_ADDRESSES = true;
			public static readonly string EXCLUDED_MESSAGE_CLASSES_FOR_MAPPED_FOLDERS = "IPM.Note.WorkSite.Ems.Error";
			public static readonly string[] SUPPORTED_MESSAGE_CLASSES = { "" };
			public static readonly string SENT_FILER_CUSTOM_HEADER = string.Empty;
			public static readonly bool ENABLE_MAP_SUBFOLDERS = true;
			public static readonly bool ENABLE_SEND_AND_FILE_ON_SEND_TO_RECIPIENT = true; // Enable Send And File on To, CC, BCC section
			public static readonly int MARK_AS_QUEUED_BEFORE_FILING = 0;
			public static readonly int QUEUING_METHOD = 2;

			//WorkPane
			public const int SEARCH_INTERVAL = 1000;
			public const int SHOW_WORKPANE_DELAY = 10;
			/// <summary>
			/// Stored in _ShowWorkPaneOnStartup. The public ShowWorkPaneOnStartup still returns
			/// Never whenever EnableWorkPane is false, whatever this value is.
			/// </summary>
			public const ConfigFileReader.SHOW_WORKPANE_WHEN SHOW_WORKPANE_ON_STARTUP = ConfigFileReader.SHOW_WORKPANE_WHEN.IfShownBefore;
			public const ConfigFileReader.SHOW_WORKPANE_WHEN SHOW_TRACKERPANE_ON_STARTUP = ConfigFileReader.SHOW_WORKPANE_WHEN.IfShownBefore;
			/// <summary>
			/// Combined with EnableWorkPane in InitializeWorkPaneOnStartup, so setting it true has
			/// no effect while the pane is disabled.
			/// </summary>
			public const bool INITIALIZE_WORKPANE_ON_STARTUP = false;
			public const bool INITIALIZE_TRACKERPANE_ON_STARTUP = false;
			public const bool ENABLE_WORK_PANE = true;
			public const bool ENABLE_TRACKER_PANE = false;
			public const bool PRELOAD_WORKPANE = true;
			public const String TRACKER_URL = "https://tracker-service.example/tracker";

			public const int PAINT_CYCLE = 3;
			public const int PAINT_INTERVAL = 5;
			public const int EMAIL_ADDRESS_TYPE = 2;								// To
			public const bool INCLUDE_LUGGAGE_TAG = true;
			public const bool REMOVE_LUGGAGE_TAG_FOR_SEND_ONLY = true;
			public const bool REMOVE_BCC = false;
			public const bool CLIENT_SIDE_SEND_AND_FILE = false;
			public const bool CHECK_RECIPIENT_COUNT_ON_SEND_AND_FILE = true;
			public const bool SHOW_APPROVE_AS_DROP_DOWN = false;
			public const bool VALIDATE_FILING_LOCATION_FOLDER = false;
			public const bool SHOW_SEND_ONLY = true;
			public const bool SHOW_SEND_AND_FILE = true;
			public const int MAX_CLIENT_MATTER_SEARCH_RESULTS = 1000;
			/// <summary>
			/// With an empty format, GetAttributeIDsForConfigKeyFormat falls back to Custom1 and
			/// Custom2.
			/// </summary>
			public const string	CONFIG_KEY_FORMAT = "";
			public const bool CHILD_LOOKUP_WITH_NO_PARENT = true;
			public const bool ENABLE_LAST_FILING_ACTION = false;
			public const int DEFAULT_FILING_ACTION = 6001;
			public const int LOGIN_ON_STARTUP = 1;
			public const string FIRM_ID = "IMAN";
			public const int REGRESS_NUM_DAYS_INBOX_FILER = 30;
			public const int REGRESS_NUM_DAYS_MAILBOX_SYNC = 90;
			public const string ENABLE_INBOX_FILER_REPROCESS_MODE = "FALSE";
			public const bool ENABLE_INBOX_FILER = false;
			public const bool ENABLE_MAPPED_FOLDER = false;
			public const bool ENABLE_MAILBOX_SYNC = false;
			public const bool ENABLE_MAILBOX_SYNC_SUBJECT_SEARCH = true;
			public const int SYNC_RECIPIENTS_LIST = 50;
			public const string OLD_FIRM_ID = "IWOV";
			public const int FORCE_FILE_ON_SEND = 1;
			public const int SUBJECT_TAG_RIGHT_ALIGN = 1;
			public const int IGNORE_BCC_CHECK = 0;
			public const string SUGGESTION_THREAD_PRIORITY = "Highest";
			public const int MAX_SUGGESTED_LOCATIONS = 5;
			public const int MAX_RECENT_LOCATIONS = 10;
			public const int MAX_RECIPIENTS_FOR_SUGGESTION = 4;
			public const int DISABLE_DEFAULT_SUGGESTION = 0;
			public const int SEND_AND_FILE_ENCRYPTED_EMAILS = 0;
			public const int DELETE_PERMANENTLY = 0;
			public const bool SHOW_CLIENT_MATTER = true;
			public const int LUGGAGE_TAG_FORMAT = 0;
			public const int SHOW_FULL_PATH_ON_MOUSE_HOVER = 0;
			public const int PRINT_SENT_ITEMS = 0;
			public const int FILING_TOOLBAR_DISPLAY_FILING_OPTIONS = 7;
			public const int FILING_TOOLBAR_DEFAULT_FILING_OPTIONS = 0;
			public const bool CACHE_MODE = true;
			public const int ALWAYS_PRIVATE_FOR_EMAILS = 0;
			public const int DEFAULT_VALUE_FOR_PRIVATE = 0;
			public const int SAVE_EMAIL_ON_SEND = 0;
			public const int ENABLE_MULTISELECTION = 0;
			public const int SEARCH_FOR_WORKSPACES	= 1;
			public const bool ENFORCE_OUTLOOK_SENSITIVITY = true;
			public const WSProfileAttributeID CUSTOM1 = WSProfileAttributeID.imProfileCustom1;
			public const WSProfileAttributeID CUSTOM2 = WSProfileAttributeID.imProfileCustom2;
			public const WCustomAttributType SEARCH_FIELD_1 = WCustomAttributType.WD_CUSTOM1;
			public const WCustomAttributType SEARCH_FIELD_2 = WCustomAttributType.WD_CUSTOM2;
			public const int HIDE_DISPLAY_NAME = 0;
			public const int MAX_ATTACHMENTS_TO_SAVE = 50;
			public const int MAX_EMAILS_FOR_SAVE_ATTACHMENTS = 50;
			public const string LEGACY_SUGGESTION_DB_FILE_PATH = "";
			public const int MAX_RECENT_SEARCHES = 10;
			public const string FOLDER_SUFFIX = " [Work]";
			public const string FOLDER_SUFFIX_OLD = " [WorkSite]";
			public const int ENABLE_SEND_SECURE_MESSAGE = 1;
			public const bool SHOW_PROMPT_ON_FOLDER_CREATE = true;
			/// <summary>
			/// The largest int value. MinimumAttachmentsSize from emm_config replaces it without
			/// any range check.
			/// </summary>
			public const int MINIMUM_ATTACHMENT_SIZE = Int32.MaxValue;
			public const int FILE_MESSAGE_AS_PRIVATE = 0;
			public const int SUPPORT_WATERMARK = 0;
			public const bool USE_CLIENT_SIDE_FILING = true;
			public const bool INSERT_LINK_AS_ATTACHMENT_ONLY = false;
			public const bool SHOW_CLIENT_MATTER_IN_TOOLBAR = false;
			public const int NO_OF_DAYS_BEFORE_DELETE = 180;
			public const int NO_OF_RECORDS_IN_BATCH = 10;
			public const int FILING_RETRY_COUNT = 5;
			public const int SENT_ITEM_TIMER_INTERVAL = 10000;
			public const bool ENABLE_EMM = true;
			public const bool PERSIST_EMTOOLBAR_STATE = true;
			public const int SHOW_EMTOOLBAR_FOR_NEW_EMAIL = 1;
			public const bool SET_EMAIL_DATES_ON_UPLOAD = false;

			public const bool ENABLE_COPYFOLDER = true;
			public const bool ENABLE_MOVEFOLDER = true;
			public const bool DEFAULT_DRAG_AND_DROP_IS_MOVE = false;

			// Begin Phase-II Variables
			public const int NUMBER_OF_EMAILS_TO_FETCH = 100;
			public const int BATCH_SIZE = 10;
			public const int RETRY_COUNT = 10;
			/// <summary>
			/// Equal to MIN_OFFLINE_FILING_INTERVAL, so the guarded OfflineFilingInterval setter
			/// accepts it when SetDefaultValues resets.
			/// </summary>
			public const int OFFLINE_FILING_INTERVAL = 600;
			public const int OFFLINE_FILING_DELAY_AFTER_CONNECT = 15;
			public const int INBOX_FILER_INTERVAL = 120;
			public const int INBOX_FILER_TOTAL_BATCH_SIZE = 1000;
			public const int MAPPED_FOLDER_INTERVAL = 360;
			public const int REPROCESS_MAPPED_FOLDER_INTERVAL = 15;
			/// <summary>
			/// A loaded MailboxSyncInterval below 120 is raised to 120, so this default sits above
			/// that floor.
			/// </summary>
			public const int MAILBOX_SYNC_INTERVAL = 900;
			public const int OUTLOOK_SYNC_WAIT_INTERVAL = 15;
			public const int DIRTY_FOLDER_INTERVAL = 120;          //interval in which update and sync folder call is made
			public const bool PROCESS_MAPPED_FOLDERS_ON_STARTUP = false;
			/// <summary>
			/// Replaced as one whole string by LanguagesMenu from emm_config; entries are never
			/// merged with this list.
			/// </summary>
			public const string LANGUAGES_MENU = "ENGLISH,GERMAN,FRENCH,SPANISH,CHINESE,JAPANESE";
			public const int DISTLIST_REFRESH_INTERVAL = 1;          //DistList refresh interval
			// END PHASE II Variables

			public const int MINIMUM_CHARS_WORKSPACE_SEARCH = 3;
			public const bool SHOW_CLIENT_MATTER_DESCRIPTION = false;
			public const bool ALLOW_SEARCH_ALL_DATABASES_IN_BROWSE_DLG = true;
			/// <summary>
			/// In milliseconds. The file value for WaitTimeForSuggestion is in seconds and is
			/// multiplied by 1000 on load.
			/// </summary>
			public const Int32 WAIT_TIME_FOR_SUGGESTION = 1000;
			public const bool AUTO_SELECT_FILE_TO = false;

			public const int DIRTY_FoldersCountForNotification = 100;	//Notify User about dirty folders if dirty folders count is more than this threshold
			public const bool NOTIFY_DIRTY_FOLDERS = true;


			public const bool CHECK_INSPECTOR_EMM_TOOLBAR = false;


			public const bool USE_CLOUDEM = false;
			public const string CLOUDEM_BASEURL = "";
			public const string REPLY_PREFIX = "";
			public const string FORWARD_PREFIX = "";
			/// <summary>
			/// Kept as text by this class. A loaded RetryIntervals replaces it only when the loaded
			/// value is non-blank after trimming.
			/// </summary>
			public const string RETRY_INTERVALS = "30m,2h,1d";
			public const bool ENABLE_CHANGE_DESCRIPTION_ON_SEND = false;
			public const bool ENABLE_OLD_CHANGE_DESCRIPTION_ON_SEND = false;
			public const Int32 SHOW_FILING_PROGRESS_DIALOG = 0;
			public const Int32 EMAIL_ATTACHMENT_COPY_PREVIOUS_COMMENT = 0;
			public const bool ADD_LUGGAGE_TAG_TO_CUSTOM_DESCRIPTION = false;

			public const bool ENABLE_MAPPED_FOLDER_FILE_NOW = true;
			public const bool ENABLE_RETRY_FILING_ACTION = true;
			public const bool USE_FILING_LOCATION_PREFIX = false;
			public const bool SUPPRESS_SEND_AND_FILE_ON_NO_UI = true;
			/// <summary>
			/// A loaded RenameEmailsMaximum above 100 is cut to 100; there is no lower bound.
			/// </summary>
			public const int RENAME_EMAILS_MAXIMUM = 50;
			public const int DISPLAY_RENAME_ON_FILING = 0;

			// Reconciliation Features
			public const bool ENABLE_RECONCILIATION = true;
			/// <summary>
			/// Only positive ReconciliationInterval values from wcs_config replace this default.
			/// </summary>
			public const int RECONCILIATION_INTERVAL_HOURS = 6;
			public const bool ENABLE_FILE_BY_SEARCH_KEY = true;
			public const bool BUILD_SEARCH_KEY_INDEX = true;
			public const int BUILD_SEARCH_KEY_INDEX_INTERVAL = 6;
			public const int SEARCH_KEY_INDEX_BATCH_SIZE = 200;
			public const int FILE_BY_SEARCH_KEY_BATCH_SIZE = 50;
			public const int RECONCILIATION_BATCH_SIZE = 200;
			public const int MAPPED_FOLDERS_FILING_QUOTA = 200;
			public const int MAPPED_FOLDERS_ONLINE_MODE_PROCESSING_INTERVAL = 24;	//By default process online mode mapped folders once in a day.
			public const bool ENABLE_MULTISELECT_SEND_AND_FILE = true;
			public const bool REMOVE_EMAIL_PREFIXES = true;
			public const bool SORT_SUBFOLDERS = true;
			public const bool ENABLE_SMART_ATTACHMENT = true;
			public const bool PROCESS_OTHER_MAILBOX_LINKEDFOLDERS = true;
			public const bool EXCLUDE_EE_MESSAGES_FROM_MAPPED_FOLDERS = false;

			public const bool USE_FILINGDOCUMENTID_TO_GET_FILINGLOCATIONS = false;

			public const bool PAINT_LINKED_FOLDER_ICONS = true;

			public const int EMM_TOOLBAR_DISPLAY_DELAY = 0;
		}


		/// <summary>
		/// Floor enforced by the OfflineFilingInterval setter: a file value of 300 is ignored and
		/// the previous interval stays.
		/// </summary>
		public const int MIN_OFFLINE_FILING_INTERVAL = 600;
		/// <summary>
		/// Most properties follow the same pattern: public getter, private setter, and an
		/// initializer equal to the constant that SetDefaultValues assigns again. A new setting
		/// therefore needs matching entries in DEFAULT_VALUES, here, in SetDefaultValues and in
		/// LoadDefaultValues to be reset and loaded like the rest.
		/// </summary>
		public static int PaintCycle { get; private set; } = DEFAULT_VALUES.PAINT_CYCLE;

		public static int PaintInterval { get; private set; } = DEFAULT_VALUES.PAINT_INTERVAL;

		public static int EmailAddressType { get; private set; } = DEFAULT_VALUES.EMAIL_ADDRESS_TYPE;

		public static bool IncludeLuggageTag { get; private set; } = DEFAULT_VALUES.INCLUDE_LUGGAGE_TAG;
		public static bool RemoveLuggageTagForSendOnly { get; private set; } = DEFAULT_VALUES.REMOVE_LUGGAGE_TAG_FOR_SEND_ONLY;
		public static bool RemoveBCC { get; private set; } = DEFAULT_VALUES.REMOVE_BCC;
		public static bool ClientSideSendAndFile { get; private set; } = DEFAULT_VALUES.CLIENT_SIDE_SEND_AND_FILE;
		public static bool CheckRecipientCountOnSendAndFile { get; private set; } = DEFAULT_VALUES.CHECK_RECIPIENT_COUNT_ON_SEND_AND_FILE;
		public static bool ShowApproveAsDropDown { get; private set; } = DEFAULT_VALUES.SHOW_APPROVE_AS_DROP_DOWN;
		public static bool ValidateFilingLocationFolder { get; private set; } = DEFAULT_VALUES.VALIDATE_FILING_LOCATION_FOLDER;
		public static bool ShowSendOnly { get; private set; } = DEFAULT_VALUES.SHOW_SEND_ONLY;
		public static bool ShowSendAndFile { get; private set; } = DEFAULT_VALUES.SHOW_SEND_AND_FILE;
		public static int MaxClientMatterSearchResults { get; private set; } = DEFAULT_VALUES.MAX_CLIENT_MATTER_SEARCH_RESULTS;

		private static string sConfigKeyFormat = DEFAULT_VALUES.CONFIG_KEY_FORMAT;
		/// <summary>
		/// GetAttributeIDsForConfigKeyFormat reads this text as dot-separated numbers.
		/// </summary>
		public static string ConfigKeyFormat
		{
			get { return ConfigFileReader.sConfigKeyFormat; }
			// A value that trims to "1" or "2" is stored as empty, so " 2 " becomes "" and the
			// fallback to Custom1 and Custom2 applies. Any other value is stored untrimmed.
			private set { ConfigFileReader.sConfigKeyFormat = value.Trim() == "1" || value.Trim() == "2" ? "" : value; }
		}

		/// <summary>
		/// Null until a file with an EMM_SendAndFile section is loaded; SetDefaultValues leaves it
		/// as it is. Entries are lower-cased and split on commas but not trimmed, so "Abc, Def"
		/// gives "abc" and " def".
		/// </summary>
		public static List<string> ClientValuesToIgnore { get; private set; } = null;

		public static bool EnableLastFilingAction { get; private set; } = DEFAULT_VALUES.ENABLE_LAST_FILING_ACTION;
		public static int DefaultFilingAction { get; private set; } = DEFAULT_VALUES.DEFAULT_FILING_ACTION;

		/// <summary>
		/// Raw value as loaded. Read it through LoginOnStartup, which can report 1 even when this
		/// field is 0.
		/// </summary>
		private static int _LoginOnStartup = DEFAULT_VALUES.LOGIN_ON_STARTUP;
		public static int LoginOnStartup
		{
			get
			{
				// Reports 1 if the stored value is exactly 1 or the work pane is set to show
				// Always. For example, a stored 0 with ShowWorkPaneOnStartup Always gives 1, and a
				// stored 2 with IfShownBefore gives 0. ShowWorkPaneOnStartup is Never while
				// EnableWorkPane is false, so the second route needs the pane enabled.
				return (1 == ConfigFileReader._LoginOnStartup || ConfigFileReader.ShowWorkPaneOnStartup == ConfigFileReader.SHOW_WORKPANE_WHEN.Always)
					? 1
					: 0;
			}
			private set
			{
				ConfigFileReader._LoginOnStartup = value;
			}
		}

		/// <summary>
		/// Public setter: a value assigned from outside lasts only until the next SetDefaultValues,
		/// which every reload runs first. The same holds for the other settings here that have
		/// public setters.
		/// </summary>
		public static string FirmID { get; set; } = DEFAULT_VALUES.FIRM_ID;
		public static int RegressNumOfDaysInboxFiler { get; private set; } = DEFAULT_VALUES.REGRESS_NUM_DAYS_INBOX_FILER;
		public static int RegressNumOfDaysMailboxSync { get; private set; } = DEFAULT_VALUES.REGRESS_NUM_DAYS_MAILBOX_SYNC;
		public static string EnableInboxFilerReprocessMode { get; private set; } = DEFAULT_VALUES.ENABLE_INBOX_FILER_REPROCESS_MODE;
		public static bool EnableInboxFiler { get; set; } = DEFAULT_VALUES.ENABLE_INBOX_FILER;
		public static bool EnableMappedFolder { get; private set; } = DEFAULT_VALUES.ENABLE_MAPPED_FOLDER;
		public static bool CacheMode { get; private set; } = DEFAULT_VALUES.CACHE_MODE;
		public static bool EnableMailboxSync { get; private set; } = DEFAULT_VALUES.ENABLE_MAILBOX_SYNC;
		public static bool EnableMailboxSyncSubjectSearch { get; private set; } = DEFAULT_VALUES.ENABLE_MAILBOX_SYNC_SUBJECT_SEARCH;
		public static int SyncRecipientsLimit { get; private set; } = DEFAULT_VALUES.SYNC_RECIPIENTS_LIST;
		public static string OldFirmID { get; set; } = DEFAULT_VALUES.OLD_FIRM_ID;
		public static int ForceFileOnSend { get; private set; } = DEFAULT_VALUES.FORCE_FILE_ON_SEND;
		public static int SubjectTagRightAlign { get; private set; } = DEFAULT_VALUES.SUBJECT_TAG_RIGHT_ALIGN;
		public static int IgnoreBCCCheck { get; private set; } = DEFAULT_VALUES.IGNORE_BCC_CHECK;
		public static int MaxSuggestedLocations { get; private set; } = DEFAULT_VALUES.MAX_SUGGESTED_LOCATIONS;
		public static string SuggestionThreadPriority { get; private set; } = DEFAULT_VALUES.SUGGESTION_THREAD_PRIORITY;
		public static int MaxRecentLocations { get; private set; } = DEFAULT_VALUES.MAX_RECENT_LOCATIONS;
		public static int MaxRecipientsForSuggestion { get; private set; } = DEFAULT_VALUES.MAX_RECIPIENTS_FOR_SUGGESTION;
		public static int DisableDefaultSuggestion { get; set; } = DEFAULT_VALUES.DISABLE_DEFAULT_SUGGESTION;
		public static int SearchInterval { get; private set; } = DEFAULT_VALUES.SEARCH_INTERVAL;
		public static int SendAndFileEncryptedEmails { get; private set; } = DEFAULT_VALUES.SEND_AND_FILE_ENCRYPTED_EMAILS;
		public static int DeletePermanently { get; private set; } = DEFAULT_VALUES.DELETE_PERMANENTLY;
		public static int LuggageTagFormat { get; private set; } = DEFAULT_VALUES.LUGGAGE_TAG_FORMAT;
		public static int ShowFullPathOnMouseHover { get; private set; } = DEFAULT_VALUES.SHOW_FULL_PATH_ON_MOUSE_HOVER;
		public static int PrintSentItems { get; private set; } = DEFAULT_VALUES.PRINT_SENT_ITEMS;
		public static int FilingToolBarDisplayFilingOptions { get; set; } = DEFAULT_VALUES.FILING_TOOLBAR_DISPLAY_FILING_OPTIONS;
		public static int FilingToolBarDefaultFilingOptions { get; private set; } = DEFAULT_VALUES.FILING_TOOLBAR_DEFAULT_FILING_OPTIONS;
		public static int AlwaysPrivateForEmails { get; private set; } = DEFAULT_VALUES.ALWAYS_PRIVATE_FOR_EMAILS;
		public static int DefaultValueForPrivate { get; private set; } = DEFAULT_VALUES.DEFAULT_VALUE_FOR_PRIVATE;
		public static int SaveEmailOnSend { get; private set; } = DEFAULT_VALUES.SAVE_EMAIL_ON_SEND;
		public static int EnableMultiSelectionDefaultValue { get; private set; } = DEFAULT_VALUES.ENABLE_MULTISELECTION;
		public static int SearchForWorkspacesDefaultValue { get; private set; } = DEFAULT_VALUES.SEARCH_FOR_WORKSPACES;
		public static bool EnforceOutlookSensitivity { get; private set; } = DEFAULT_VALUES.ENFORCE_OUTLOOK_SENSITIVITY;
		public static WSProfileAttributeID Custom1 { get; private set; } = DEFAULT_VALUES.CUSTOM1;
		public static WSProfileAttributeID Custom2 { get; private set; } = DEFAULT_VALUES.CUSTOM2;
		public static WCustomAttributType BrowseAndFileSearchField1 { get; private set; } = DEFAULT_VALUES.SEARCH_FIELD_1;
		public static WCustomAttributType BrowseAndFileSearchField2 { get; private set; } = DEFAULT_VALUES.SEARCH_FIELD_2;
		public static int HideDisplayName { get; private set; } = DEFAULT_VALUES.HIDE_DISPLAY_NAME;
		public static int MaxAttachmentsToSave { get; private set; } = DEFAULT_VALUES.MAX_ATTACHMENTS_TO_SAVE;
		public static int MaxEMailsForSaveAttachments { get; private set; } = DEFAULT_VALUES.MAX_EMAILS_FOR_SAVE_ATTACHMENTS;
		public static string LegacySuggestionDBFilePath { get; private set; } = DEFAULT_VALUES.LEGACY_SUGGESTION_DB_FILE_PATH;
		public static int MaxRecentSearches { get; private set; } = DEFAULT_VALUES.MAX_RECENT_SEARCHES;
		public static string FolderSuffix { get; set; } = DEFAULT_VALUES.FOLDER_SUFFIX;
		public static string FolderSuffix_Old { get; set; } = DEFAULT_VALUES.FOLDER_SUFFIX_OLD;
		public static int ShowFilingProgressDialog { get; private set; } = DEFAULT_VALUES.SHOW_FILING_PROGRESS_DIALOG;
		public static int EmailAttachmentCopyPreviousComment { get; private set; } = DEFAULT_VALUES.EMAIL_ATTACHMENT_COPY_PREVIOUS_COMMENT;
		/// <summary>
		/// Raw flag as loaded. LoadDefaultValues writes it directly, bypassing the public setter.
		/// </summary>
		private static int _EnableSendSecureMessage { get; set; } = DEFAULT_VALUES.ENABLE_SEND_SECURE_MESSAGE;
		public static int EnableSendSecureMessage
		{
			get
			{
				// Effective flag: 1 only when EnableEMM is true and the raw value is exactly 1. A
				// raw 1 with EnableEMM false gives 0, and a raw 2 always gives 0.
				return (EnableEMM && 1 == _EnableSendSecureMessage) ? 1 : 0;
			}
			private set
			{
				_EnableSendSecureMessage = value;
			}
		}

		public static bool ShowPromptOnFolderCreate { get; private set; } = DEFAULT_VALUES.SHOW_PROMPT_ON_FOLDER_CREATE;

		public static int MinimumAttachmentsSize { get; private set; } = DEFAULT_VALUES.MINIMUM_ATTACHMENT_SIZE;

		//File As Private
		public static int FileMessageAsPrivate { get; private set; } = DEFAULT_VALUES.FILE_MESSAGE_AS_PRIVATE;
		public static int SupportWatermark { get; private set; } = DEFAULT_VALUES.SUPPORT_WATERMARK;

		//	Client Side Filing
		public static bool UseClientSideFiling { get; private set; } = DEFAULT_VALUES.USE_CLIENT_SIDE_FILING;
		public static bool InsertLinkAsAttachmentOnly { get; private set; } = DEFAULT_VALUES.INSERT_LINK_AS_ATTACHMENT_ONLY;
		public static bool ShowClientMatterInToolbar { get; private set; } = DEFAULT_VALUES.SHOW_CLIENT_MATTER_IN_TOOLBAR;

		public static int NoOfDaysBeforeDelete { get; private set; } = DEFAULT_VALUES.NO_OF_DAYS_BEFORE_DELETE;
		public static int NoOfRecordsInBatch { get; private set; } = DEFAULT_VALUES.NO_OF_RECORDS_IN_BATCH;
		public static int FilingRetryCount { get; private set; } = DEFAULT_VALUES.FILING_RETRY_COUNT;
		public static bool EnableEMM { get; private set; } = DEFAULT_VALUES.ENABLE_EMM;
		public static bool PersistEMToolbarState { get; private set; } = DEFAULT_VALUES.PERSIST_EMTOOLBAR_STATE;
		public static int ShowEMToolbarForNewEmail { get; private set; } = DEFAULT_VALUES.SHOW_EMTOOLBAR_FOR_NEW_EMAIL;
		public static bool SetEmailDatesOnUpload { get; private set; } = DEFAULT_VALUES.SET_EMAIL_DATES_ON_UPLOAD;

		// Begin Phase-II Variables
		public static string ExcludedMessageClasses { get; private set; } = DEFAULT_VALUES.EXCLUDED_MESSAGE_CLASSES_FOR_MAPPED_FOLDERS;
		/// <summary>
		/// Starts as the shared array from DEFAULT_VALUES. A loaded value replaces it with a new
		/// array of trimmed entries.
		/// </summary>
		public static string[] SupportedMessageClassesForFiling { get; private set; } = DEFAULT_VALUES.SUPPORTED_MESSAGE_CLASSES;
		public static string SentFilerCustomHeader { get; private set; } = DEFAULT_VALUES.SENT_FILER_CUSTOM_HEADER;
		/// <summary>
		/// Neither SetDefaultValues nor LoadDefaultValues assigns it, so it keeps its initializer
		/// value.
		/// </summary>
		public static Int32 NO_OF_EMAILS_TO_FETCH { get; private set; } = DEFAULT_VALUES.NUMBER_OF_EMAILS_TO_FETCH;

		public static int BatchSize { get; private set; } = DEFAULT_VALUES.BATCH_SIZE;
		public static int RetryCount { get; private set; } = DEFAULT_VALUES.RETRY_COUNT;

		/// <summary>
		/// Backing field; it is written only through OfflineFilingInterval, so the floor always
		/// applies.
		/// </summary>
		private static int nOfflineFilingInterval = DEFAULT_VALUES.OFFLINE_FILING_INTERVAL;
		public static int OfflineFilingInterval
		{
			get { return nOfflineFilingInterval; }
			private set
			{
				// Values under the floor are dropped without logging, leaving the old interval in
				// place; 600 itself is accepted.
				if (value >= MIN_OFFLINE_FILING_INTERVAL)
				{
					nOfflineFilingInterval = value;
				}
			}
		}
		public static int OfflineFilingDelayAfterConnect { get; private set; } = DEFAULT_VALUES.OFFLINE_FILING_DELAY_AFTER_CONNECT;
		public static int InboxFilerInterval { get; private set; } = DEFAULT_VALUES.INBOX_FILER_INTERVAL;
		public static int InboxFilerTotalBatchSize { get; private set; } = DEFAULT_VALUES.INBOX_FILER_TOTAL_BATCH_SIZE;
		public static int MappedFolderInterval { get; private set; } = DEFAULT_VALUES.MAPPED_FOLDER_INTERVAL;
		public static int MailboxSyncInterval { get; private set; } = DEFAULT_VALUES.MAILBOX_SYNC_INTERVAL;

		public static int DistListRefreshInterval { get; private set; } = DEFAULT_VALUES.DISTLIST_REFRESH_INTERVAL;
		public static int OutlookSyncWaitInterval { get; private set; } = DEFAULT_VALUES.OUTLOOK_SYNC_WAIT_INTERVAL;
		public static int DirtyFoldersInterval { get; private set; } = DEFAULT_VALUES.DIRTY_FOLDER_INTERVAL;
		public static int ReProcessMappedFolderInterval { get; private set; } = DEFAULT_VALUES.REPROCESS_MAPPED_FOLDER_INTERVAL;
		public static bool ProcessMappedFoldersOnStartup { get; private set; } = DEFAULT_VALUES.PROCESS_MAPPED_FOLDERS_ON_STARTUP;

		//  Multi Language Filer
		public static string LanguagesMenu { get; private set; } = DEFAULT_VALUES.LANGUAGES_MENU;
		/// <summary>
		/// Starts from the result of Locale.GetUserDefaultUILanguageName. SetDefaultValues calls it
		/// again on every reset, and WebLocale in emm_config overrides it.
		/// </summary>
		public static string WebLocale { get; private set; } = Locale.GetUserDefaultUILanguageName();
		// END PHASE II Variables

		// Begin Phase-III Variables
		public static bool EnableWorkPane { get; private set; } = DEFAULT_VALUES.ENABLE_WORK_PANE;
		public static bool EnableTrackerPane { get; private set; } = DEFAULT_VALUES.ENABLE_TRACKER_PANE;
		public static string TrackerUrl { get; private set; } = DEFAULT_VALUES.TRACKER_URL;
		/// <summary>
		/// Never replaced, only cleared and refilled in place, so a reference held by other code
		/// keeps seeing the current mappings. UpdateDatabaseMappings stores keys and values
		/// upper-cased.
		/// </summary>
		public static Dictionary<string, string> DatabaseMappings { get; private set; } = new Dictionary<string, string>();
		/// <summary>
		/// Raw startup flags and modes as loaded; the public getters below mask them with
		/// EnableWorkPane and EnableTrackerPane.
		/// </summary>
		private static bool _InitializeWorkPaneOnStartup { get; set; } = DEFAULT_VALUES.INITIALIZE_WORKPANE_ON_STARTUP;
		private static bool _InitializeTrackerPaneOnStartup { get; set; } = DEFAULT_VALUES.INITIALIZE_TRACKERPANE_ON_STARTUP;
		private static ConfigFileReader.SHOW_WORKPANE_WHEN _ShowWorkPaneOnStartup { get; set; } = DEFAULT_VALUES.SHOW_WORKPANE_ON_STARTUP;
		private static ConfigFileReader.SHOW_WORKPANE_WHEN _ShowTrackerPaneOnStartup { get; set; } = DEFAULT_VALUES.SHOW_TRACKERPANE_ON_STARTUP;

		/// <summary>
		/// True only when both the raw flag and EnableWorkPane are true.
		/// </summary>
		public static bool InitializeWorkPaneOnStartup
		{
			get { return _InitializeWorkPaneOnStartup && EnableWorkPane; }
		}

		public static bool InitializeTrackerPaneOnStartup
		{
			get { return _InitializeTrackerPaneOnStartup && EnableTrackerPane; }
		}

		/// <summary>
		/// Never whenever the work pane is disabled, otherwise the loaded mode. LoginOnStartup
		/// depends on this result.
		/// </summary>
		public static ConfigFileReader.SHOW_WORKPANE_WHEN ShowWorkPaneOnStartup
		{
			get { return EnableWorkPane ? _ShowWorkPaneOnStartup : ConfigFileReader.SHOW_WORKPANE_WHEN.Never; }
		}

		/// <summary>
		/// Same masking as ShowWorkPaneOnStartup, but keyed on EnableTrackerPane.
		/// </summary>
		public static ConfigFileReader.SHOW_WORKPANE_WHEN ShowTrackerPaneOnStartup
		{
			get { return EnableTrackerPane ? _ShowTrackerPaneOnStartup : ConfigFileReader.SHOW_WORKPANE_WHEN.Never; }
		}

		public static bool AllowSearchAllDatabasesInBrowseDlg { get; private set; } = DEFAULT_VALUES.ALLOW_SEARCH_ALL_DATABASES_IN_BROWSE_DLG;
		public static bool CheckForCloudEMEnabled { get; private set; } = DEFAULT_VALUES.USE_CLOUDEM;
		public static string CloudEM_BaseURL { get; private set; } = DEFAULT_VALUES.CLOUDEM_BASEURL;
		/// <summary>
		/// Backing field for ShowWorkPaneDelay, written only through its guarded setter.
		/// </summary>
		private static int _ShowWorkPaneDelay = DEFAULT_VALUES.SHOW_WORKPANE_DELAY;
		public static int ShowWorkPaneDelay
		{
			get { return _ShowWorkPaneDelay; }
			private set
			{
				// Zero and negative values are ignored, so a file value of 0 keeps the previous
				// delay rather than removing it.
				if (value > 0)
				{
					_ShowWorkPaneDelay = value;
				}
			}
		}
		public static bool PreloadWorkPane { get; private set; } = DEFAULT_VALUES.PRELOAD_WORKPANE;
		public static bool EnableCopyFolder { get; private set; } = DEFAULT_VALUES.ENABLE_COPYFOLDER;
		public static bool EnableMoveFolder { get; private set; } = DEFAULT_VALUES.ENABLE_MOVEFOLDER;
		public static bool DefaultDragAndDropIsMove { get; private set; } = DEFAULT_VALUES.DEFAULT_DRAG_AND_DROP_IS_MOVE;
		//  Minimum Chars for Workspace Search
		private static int _minimumCharsWorkspaceSearch = DEFAULT_VALUES.MINIMUM_CHARS_WORKSPACE_SEARCH;
		/// <summary>
		/// Same rule as ShowWorkPaneDelay: only values above zero are stored, so a file value of 0
		/// keeps the current value, which is 3 after a reset.
		/// </summary>
		public static int MinimumCharsWorkspaceSearch
		{
			get { return _minimumCharsWorkspaceSearch; }
			private set
			{
				if (value > 0)
				{
					_minimumCharsWorkspaceSearch = value;
				}
			}
		}
		public static Int32 WaitTimeForSuggestion { get; private set; } = DEFAULT_VALUES.WAIT_TIME_FOR_SUGGESTION;
		public static Int32 DirtyFoldersCountForNotification { get; private set; } = DEFAULT_VALUES.DIRTY_FoldersCountForNotification;
		public static bool NotifyDirtyFolder { get; private set; } = DEFAULT_VALUES.NOTIFY_DIRTY_FOLDERS;
		public static bool CheckInspectorEMMToolbar { get; private set; } = DEFAULT_VALUES.CHECK_INSPECTOR_EMM_TOOLBAR;
		/// <summary>
		/// Holds the single live instance between Startup and Shutdown; that instance keeps both
		/// watchers alive.
		/// </summary>
		private static ConfigFileReader m_oConfigFileReader = null;
		//Browse And File Changes
		public static bool AutoSelectFileTo { get; private set; } = DEFAULT_VALUES.AUTO_SELECT_FILE_TO;

		/// <summary>
		/// Rebuilt from the loaded default columns whenever WorkspaceView.DefaultColumns is
		/// present; otherwise it keeps these three attributes.
		/// </summary>
		public static WSProfileAttributeID[] DefaultWorkspaceViewProperties { get; private set; } = new WSProfileAttributeID[3]{
			 WSProfileAttributeID.imProfileName
			,WSProfileAttributeID.imProfileCustom1
			,WSProfileAttributeID.imProfileCustom2
		};

		/// <summary>
		/// Replaced by the filtered list from WorkspaceView.AvailableProperties. A list whose
		/// entries are all rejected yields an empty array, not this default.
		/// </summary>
		public static WSProfileAttributeID[] AvailableWorkspaceViewProperties { get; private set; } = DEFAULT_VALUES.AVAILABLE_PROPERTIES;

		/// <summary>
		/// Replaced by the filtered columns from WorkspaceView.DefaultColumns, which can also come
		/// out empty.
		/// </summary>
		public static GridColumn[] DefaultWorkspaceViewColumns { get; private set; } = DEFAULT_VALUES.DEFAULT_COLUMNS;
		public static int SuggestionDelayAfterFiling { get; private set; } = DEFAULT_VALUES.SUGGESTION_DELAY_AFTER_FILING;
		public static bool UseFolderAddresses { get; private set; } = DEFAULT_VALUES.USE_FOLDER_ADDRESSES;

		public static string RetryIntervals { get; private set; } = DEFAULT_VALUES.RETRY_INTERVALS;
		public static bool EnableMapSubfolders { get; private set; } = DEFAULT_VALUES.ENABLE_MAP_SUBFOLDERS;
		public static bool EnableOldChangeDescription { get; private set; } = DEFAULT_VALUES.ENABLE_OLD_CHANGE_DESCRIPTION_ON_SEND;

		//Enable Send And File on To, CC, BCC section
		public static bool EnableSendAndFileOnSendToRecipient { get; private set; } = DEFAULT_VALUES.ENABLE_SEND_AND_FILE_ON_SEND_TO_RECIPIENT;
		public static bool EnableMappedFolderFileNow { get; private set; } = DEFAULT_VALUES.ENABLE_MAPPED_FOLDER_FILE_NOW;
		public static bool EnableRetryFilingAction { get; private set; } = DEFAULT_VALUES.ENABLE_RETRY_FILING_ACTION;
		public static Int32 MarkAsQueuedBeforeFiling { get; private set; } = DEFAULT_VALUES.MARK_AS_QUEUED_BEFORE_FILING;
		public static int QueuingMethod { get; private set; } = DEFAULT_VALUES.QUEUING_METHOD;
		public static bool AddLuggageTagToCustomDescription { get; private set; } = DEFAULT_VALUES.ADD_LUGGAGE_TAG_TO_CUSTOM_DESCRIPTION;

		public static bool UseFilingLocationPrefix { get; private set; } = DEFAULT_VALUES.USE_FILING_LOCATION_PREFIX;
		public static bool SuppressSendAndFileOnNoUI { get; private set; } = DEFAULT_VALUES.SUPPRESS_SEND_AND_FILE_ON_NO_UI;

		public static int RenameEmailsMaximum { get; private set; } = DEFAULT_VALUES.RENAME_EMAILS_MAXIMUM;

		public static int DisplayRenameOnFiling { get; private set; } = DEFAULT_VALUES.DISPLAY_RENAME_ON_FILING;

		public static bool EnableReconciliation { get; private set; } = DEFAULT_VALUES.ENABLE_RECONCILIATION;
		public static int ReconciliationInterval { get; private set; } = DEFAULT_VALUES.RECONCILIATION_INTERVAL_HOURS;
		public static int ReconciliationBatchSize { get; private set; } = DEFAULT_VALUES.RECONCILIATION_BATCH_SIZE;
		public static int BuildSearchKeyIndexInterval { get; private set; } = DEFAULT_VALUES.BUILD_SEARCH_KEY_INDEX_INTERVAL;

		//search by key logic will be controlled through below value
		public static bool EnableFileBySearchKey { get; private set; } = DEFAULT_VALUES.ENABLE_FILE_BY_SEARCH_KEY;

		//build search key feature will be controlled through below value
		public static bool BuildSearchKeyIndex { get; private set; } = DEFAULT_VALUES.BUILD_SEARCH_KEY_INDEX;
		public static int SearchKeyIndexBatchSize { get; private set; } = DEFAULT_VALUES.SEARCH_KEY_INDEX_BATCH_SIZE;

		public static int FileBySearchKeyBatchSize { get; private set; } = DEFAULT_VALUES.FILE_BY_SEARCH_KEY_BATCH_SIZE;

		//Allow configuring mapped folder procesing quota. Default 200 unprocessed items.
		public static int MappedFoldersFilingQuota { get; private set; } = DEFAULT_VALUES.MAPPED_FOLDERS_FILING_QUOTA;

		//Allow configuring mapped folder procesing interval for OnlineMode Folders. Default 24 hours.
		public static int MappedFoldersOnlineModeProcessingInterval { get; private set; } = DEFAULT_VALUES.MAPPED_FOLDERS_ONLINE_MODE_PROCESSING_INTERVAL;
		public static bool EnableMultiselectSendAndFile { get; private set; } = DEFAULT_VALUES.ENABLE_MULTISELECT_SEND_AND_FILE;
		public static bool RemoveEmailPrefixes { get; private set; } = DEFAULT_VALUES.REMOVE_EMAIL_PREFIXES;
		public static bool SortSubfolders { get; private set; } = DEFAULT_VALUES.SORT_SUBFOLDERS;

		/// <summary>
		/// The Obsolete attribute is a warning only, so existing callers still compile. The setting
		/// is still reset and loaded like the others.
		/// </summary>
		[Obsolete("This property is obsolete as of 10.9.4 branch. Use imWorkOptions.xml instead.", false)]
		public static bool EnableSmartAttachment { get; private set; } = DEFAULT_VALUES.ENABLE_SMART_ATTACHMENT;

		public static bool ProcessOtherMailboxLinkedFolders { get; private set; } = DEFAULT_VALUES.PROCESS_OTHER_MAILBOX_LINKEDFOLDERS;

		public static bool ExcludeEEMessagesFromMappedFolders { get; private set; } = DEFAULT_VALUES.EXCLUDE_EE_MESSAGES_FROM_MAPPED_FOLDERS;

		public static bool UseFilingDocumentIDToGetFilingLocations { get; private set; } = DEFAULT_VALUES.USE_FILINGDOCUMENTID_TO_GET_FILINGLOCATIONS;

		public static bool PaintLinkedFolderIcons { get; private set; } = DEFAULT_VALUES.PAINT_LINKED_FOLDER_ICONS;

		public static Int32 EmmToolbarDisplayDelay { get; private set; } = DEFAULT_VALUES.EMM_TOOLBAR_DISPLAY_DELAY;

		//Prefix for reply and forward for email subject
		public static string ReplyPrefix { get; private set; } = DEFAULT_VALUES.REPLY_PREFIX;
		public static string ForwardPrefix { get; private set; } = DEFAULT_VALUES.FORWARD_PREFIX;

		//Delay window resize on startup to mitigate ribbon issue
		public static Int32 DelayWindowResizeOnStartup { get; private set; } = 2;

		/// <summary>
		/// Reset to empty by SetDefaultValues and replaced by EmailPrintTemplate from emm_config.
		/// </summary>
		public static string EmailPrintTemplate { get; private set; } = string.Empty;

		#endregion



		#region SHOW_WORKPANE_WHEN

		/// <summary>
		/// Startup modes for both the work pane and the tracker pane. IfShownBefore is 0, the
		/// enum's default value. File integers go through ConvertToShowWorkPaneEnum rather than a
		/// cast, so an unknown number such as 7 becomes IfShownBefore.
		/// </summary>
		public enum SHOW_WORKPANE_WHEN
		{
			Always = 1,
			Never = 2,
			IfShownBefore = 0,
		}
		#endregion SHOW_WORKPANE_WHEN


		#region public Startup Shutdown methods

		// This is more of an init function than constructor.
		// 
		public static void Startup()
		{
			// The instance is created only once, so calling Startup again while it exists does not
			// reload anything; Restart does that.
			if (m_oConfigFileReader == null)
			{
				m_oConfigFileReader = new ConfigFileReader();
			}
		}

		/// <summary>
		/// Disposing the instance stops both watchers. The static values keep what was last loaded.
		/// </summary>
		public static void Shutdown()
		{
			if (m_oConfigFileReader != null)
			{
				m_oConfigFileReader.Dispose();
			}

			m_oConfigFileReader = null;
		}

		/// <summary>
		/// Resets the static values only. The files are not read again and OnConfigChange is not
		/// raised, so a later watcher event reloads the files on top of these defaults.
		/// </summary>
		public static void ResettoDefaultValues()
		{
			SetDefaultValues();
		}

		/// <summary>
		/// Disposes the current instance and builds a new one, so both files are read again,
		/// OnConfigChange fires and new watchers start.
		/// </summary>
		public static void Restart()
		{
			Shutdown();
			Startup();
		}
		#endregion public Startup Shutdown methods


		#region WorkspaceViewConfiguration
		//Browse And File Changes
		private class WorkspaceView
		{
			/// <summary>
			/// Mirrors the WorkspaceView object in emm_config; each entry must parse as a
			/// WSProfileAttributeID.
			/// </summary>
			public string[] AvailableProperties { get; set; }
			/// <summary>
			/// Filled by Json.NET, where each JSON object element arrives as a JObject;
			/// GetWorkspaceViewGridColumns converts each one to a GridColumn.
			/// </summary>
			public object[] DefaultColumns { get; set; }
		}
		#endregion WorkspaceViewConfiguration


		/// <summary>
		/// Watches the folder given by SysWorkFolder.ConfigureFolder.
		/// </summary>
		private readonly System.IO.FileSystemWatcher m_oFileWatcher = new System.IO.FileSystemWatcher();
		/// <summary>
		/// Watches the config folder under the local application data folder.
		/// </summary>
		private readonly System.IO.FileSystemWatcher m_oFileWatcher2 = new System.IO.FileSystemWatcher();
		/// <summary>
		/// Serializes LoadDefaultValues on this instance, so two watcher events cannot parse and
		/// assign at the same time. SetDefaultValues and the cloud step run outside this lock.
		/// </summary>
		private readonly object m_configLoadLock = new object();
		#region Contructors and Destructors

		/// <summary>
		/// Runs the whole first load before any watcher exists, so the initial values and the first
		/// OnConfigChange come from here. An exception during folder creation or watcher setup is
		/// published, and the watcher steps after it are left undone.
		/// </summary>
		private ConfigFileReader()
		{
			try
			{
				// Initialize also resets first. This call matters only if Initialize fails before
				// it reaches its own reset.
				SetDefaultValues();

				Initialize();

				//Watch Roaming config file
				string sFolder = SysWorkFolder.ConfigureFolder;

				// FileSystemWatcher.Path rejects a folder that does not exist, so the folder is
				// created first; CreateDirectory does nothing if the folder is already there.
				System.IO.Directory.CreateDirectory(sFolder);

				Log.Debug("Watch Roaming imEMM.Config file..", 0);

				m_oFileWatcher.Path = sFolder;

				// LastWrite makes in-place edits raise Changed; FileName covers creating, deleting
				// and renaming the file.
				m_oFileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

				// Only a file with this name raises events; other files in the folder are ignored.
				m_oFileWatcher.Filter = "imEMM.config";

				// Add event handlers.
				m_oFileWatcher.Changed += new FileSystemEventHandler(this.FileWatcher_Changed);
				// All four event kinds run the same handler, so creating, deleting or renaming the
				// file reloads just as an edit does.
				m_oFileWatcher.Created += new FileSystemEventHandler(this.FileWatcher_Changed);
				m_oFileWatcher.Deleted += new FileSystemEventHandler(this.FileWatcher_Changed);
				m_oFileWatcher.Renamed += new RenamedEventHandler(this.FileWatcher_Changed);

				// Begin watching.
				m_oFileWatcher.EnableRaisingEvents = true;

				//Watch local config file

				sFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + CONSTANTS.EMM_CONFIG_DIR;

				// The path is built by plain concatenation, so any separator has to be part of
				// CONSTANTS.EMM_CONFIG_DIR. The folder is created for the same reason as above.
				System.IO.Directory.CreateDirectory(sFolder);

				Log.Debug("Watch Local imEMM.Config file...", 0);

				// The second watcher repeats the first one's setup but uses its own handler,
				// FileWatcher2_Changed.
				m_oFileWatcher2.Path = sFolder;

				m_oFileWatcher2.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;

				m_oFileWatcher2.Filter = "imEMM.config";

				// Add event handlers.
				m_oFileWatcher2.Changed += new FileSystemEventHandler(this.FileWatcher2_Changed);
				m_oFileWatcher2.Created += new FileSystemEventHandler(this.FileWatcher2_Changed);
				m_oFileWatcher2.Deleted += new FileSystemEventHandler(this.FileWatcher2_Changed);
				m_oFileWatcher2.Renamed += new RenamedEventHandler(this.FileWatcher2_Changed);

				// Begin watching.
				m_oFileWatcher2.EnableRaisingEvents = true;
			}
			catch (Exception ex)
			{
				// Failures are published, not rethrown, so Startup still stores an instance even
				// when setup stopped partway.
				WProdCloudLog.PublishException(ExceptionType.Error, ex, "ConfigFileReader.ConfigFileReader");
			}

		}

		#endregion Contructors and Destructors

		/// <summary>
		/// Rebuilds the settings from scratch in this order: reset to defaults, load the file under
		/// SysWorkFolder.ConfigureFolder, load the file under the local application data folder on
		/// top, raise OnConfigChange, then possibly send a snapshot to the cloud log. Keys absent
		/// from a file keep their prior value, so a key found only in the first file survives,
		/// while a key in both files takes the second file's value. Called by the constructor and
		/// by both watcher handlers.
		/// </summary>
		private void Initialize()
		{
			try
			{
				// Built by concatenation with the local application data folder, like the watched
				// folder in the constructor.
				string sCloudEMMConfigFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + CONSTANTS.EMM_JSON;

				// Decides only whether the first load logs its values; it is checked before either
				// file is read.
				var IsExistsProvisioningEMMConfig = VelveMexFile.Exists(sCloudEMMConfigFilePath);
				
				//Read Config file
				SetDefaultValues();

				// Loaded first and therefore overridden by the second file. Its values are logged
				// only when the second file is missing.
				string sLocalCloudEMMConfigFilePath = Path.Combine(SysWorkFolder.ConfigureFolder, CONSTANTS.EMM_JSON2);
				LoadDefaultValues(sLocalCloudEMMConfigFilePath, !IsExistsProvisioningEMMConfig);
				
				// Always logs. Because every property is static and carried over, its log lines
				// show the merged values. For example, with paint_cycle_count 4 in the first file
				// and no tree_icon_paint section here, PaintCycle is logged as 4.
				LoadDefaultValues(sCloudEMMConfigFilePath, true);
				// Raised after both loads whatever their outcome, and before the cloud step, which
				// can wait up to 3 seconds for the mutex.
				OnConfigChange?.Invoke();

				// A named mutex in the Local namespace is shared by the processes of one session,
				// so only one of them runs the timestamp check and snapshot at a time. Every
				// process that should take part must use exactly this name.
				using (Mutex mutex = new Mutex(false, "Local\\{0313846D-9050-4A73-991B-CA304764231D}"))
                {
					// Waits at most 3 seconds. On timeout the snapshot is skipped for this reload
					// rather than delayed.
					if (mutex.WaitOne(TimeSpan.FromSeconds(3), true))
					{
						try
						{

							// MinValue stands for a file that is not on disk, so a file that
							// disappears compares as changed against a cached real time.
							DateTime dtSDCFileModifiedTime = DateTime.MinValue, dtLF = DateTime.MinValue;

							if (VelveMexFile.Exists(sCloudEMMConfigFilePath))
							{
								dtSDCFileModifiedTime = VelveMexFile.GetLastWriteTimeUtc(sCloudEMMConfigFilePath);
							}

							// Cached write time of the local application data file as of the last
							// snapshot.
							dtLF = WOptionsSettings.Logger.LastCloudEMMConfigLocalFileCachedTime;

							//Recheck Provisioning Config
							DateTime dtSDCFileRaommingModifiedTime = DateTime.MinValue, dtRDF = DateTime.MinValue;

							if (VelveMexFile.Exists(sLocalCloudEMMConfigFilePath))
							{
								dtSDCFileRaommingModifiedTime = VelveMexFile.GetLastWriteTimeUtc(sLocalCloudEMMConfigFilePath);
							}
							// Cached write time of the file under SysWorkFolder.ConfigureFolder as
							// of the last snapshot.
							dtRDF = WOptionsSettings.Logger.LastCloudEMMConfigRoamingFileCachedTime;


							// A nonzero result from MiscUtility.IsSameTime for either file, or a
							// last snapshot older than 30 days, sends a new snapshot. For example,
							// editing only the first file changes its write time and triggers a
							// snapshot even though the other file is untouched.
							if (MiscUtility.IsSameTime(dtSDCFileModifiedTime, dtLF) != 0
								|| MiscUtility.IsSameTime(dtSDCFileRaommingModifiedTime, dtRDF) != 0
								|| ((DateTime.UtcNow - WOptionsSettings.Logger.LastCloudEMMPrintCachedTime) > TimeSpan.FromDays(numberOfDaysToPrintToCloud)))
							{
								// Sends the merged values in effect after both loads, not the
								// contents of either file.
								PrintOptionsToCloud();

								// Set print to cloud modified time to registry
								DateTime dtNowUtc = DateTime.UtcNow;
								// The current time and both file times are stored only after
								// sending, so the next reload compares against this snapshot.
								WOptionsSettings.Logger.LastCloudEMMPrintCachedTime = dtNowUtc;
								WOptionsSettings.Logger.LastCloudEMMConfigLocalFileCachedTime = dtSDCFileModifiedTime;
								WOptionsSettings.Logger.LastCloudEMMConfigRoamingFileCachedTime = dtSDCFileRaommingModifiedTime;
								Log.Debug(string.Format("Set LastCloudEMMPrintCachedTime = {0} to registry", dtNowUtc), 0);
							}

						}
						finally
						{
							// Released in finally, so an exception in the check or the send does
							// not keep other processes waiting.
							mutex.ReleaseMutex();
						}
					}
					else
					{
						// Reached only when the wait times out; no retry is scheduled, and the
						// next reload checks again.
						Log.Debug("Another process is already printing emm options to the cloud", 0);
					}
				}
			}
			catch (Exception ex)
			{
				// Caught and published; values assigned before the failure stay in effect.
				WProdCloudLog.PublishException(ExceptionType.Error, ex, "ConfigFileReader.Initialize");

			}
		}

		/// <summary>
		/// Restores the built-in value of nearly every setting, mostly from DEFAULT_VALUES, without
		/// taking a lock or raising an event. Settings with guarded setters are assigned through
		/// those setters, and each default passes its guard (10 &gt; 0, 600 &gt;= 600, 3 &gt; 0),
		/// so a reset always lands on the constant.
		/// </summary>
		protected static void SetDefaultValues()
		{

			SearchInterval = DEFAULT_VALUES.SEARCH_INTERVAL;
			// Goes through the guarded setter; 10 passes the above-zero check.
			ShowWorkPaneDelay = DEFAULT_VALUES.SHOW_WORKPANE_DELAY;
			_ShowWorkPaneOnStartup = DEFAULT_VALUES.SHOW_WORKPANE_ON_STARTUP;
			_ShowTrackerPaneOnStartup = DEFAULT_VALUES.SHOW_TRACKERPANE_ON_STARTUP;
			EnableWorkPane = DEFAULT_VALUES.ENABLE_WORK_PANE;
			EnableTrackerPane = DEFAULT_VALUES.ENABLE_TRACKER_PANE;
			// Clears the existing dictionary in place instead of replacing it, so mappings from a
			// previous load are gone before the files are read again.
			DatabaseMappings?.Clear();

			PaintCycle = DEFAULT_VALUES.PAINT_CYCLE;

			PaintInterval = DEFAULT_VALUES.PAINT_INTERVAL;

			EmailAddressType = DEFAULT_VALUES.EMAIL_ADDRESS_TYPE;
			IncludeLuggageTag = DEFAULT_VALUES.INCLUDE_LUGGAGE_TAG;
			RemoveLuggageTagForSendOnly = DEFAULT_VALUES.REMOVE_LUGGAGE_TAG_FOR_SEND_ONLY;
			RemoveBCC = DEFAULT_VALUES.REMOVE_BCC;
			ClientSideSendAndFile = DEFAULT_VALUES.CLIENT_SIDE_SEND_AND_FILE;
			CheckRecipientCountOnSendAndFile = DEFAULT_VALUES.CHECK_RECIPIENT_COUNT_ON_SEND_AND_FILE;
			ShowApproveAsDropDown = DEFAULT_VALUES.SHOW_APPROVE_AS_DROP_DOWN;
			ValidateFilingLocationFolder = DEFAULT_VALUES.VALIDATE_FILING_LOCATION_FOLDER;
			ShowSendOnly = DEFAULT_VALUES.SHOW_SEND_ONLY;
			ShowSendAndFile = DEFAULT_VALUES.SHOW_SEND_AND_FILE;
			MaxClientMatterSearchResults = DEFAULT_VALUES.MAX_CLIENT_MATTER_SEARCH_RESULTS;
			// Passes through the setter, which keeps an empty format empty.
			ConfigKeyFormat = DEFAULT_VALUES.CONFIG_KEY_FORMAT;
			EnableLastFilingAction = DEFAULT_VALUES.ENABLE_LAST_FILING_ACTION;
			DefaultFilingAction = DEFAULT_VALUES.DEFAULT_FILING_ACTION;
			// Sets the raw value; the getter's Always rule still applies when the value is read.
			LoginOnStartup = DEFAULT_VALUES.LOGIN_ON_STARTUP;
			FirmID = DEFAULT_VALUES.FIRM_ID;
			RegressNumOfDaysInboxFiler = DEFAULT_VALUES.REGRESS_NUM_DAYS_INBOX_FILER;
			RegressNumOfDaysMailboxSync = DEFAULT_VALUES.REGRESS_NUM_DAYS_MAILBOX_SYNC;
			EnableInboxFilerReprocessMode = DEFAULT_VALUES.ENABLE_INBOX_FILER_REPROCESS_MODE;
			EnableInboxFiler = DEFAULT_VALUES.ENABLE_INBOX_FILER;
			EnableMappedFolder = DEFAULT_VALUES.ENABLE_MAPPED_FOLDER;
			CacheMode = DEFAULT_VALUES.CACHE_MODE;
			EnableMailboxSync = DEFAULT_VALUES.ENABLE_MAILBOX_SYNC;
			EnableMailboxSyncSubjectSearch = DEFAULT_VALUES.ENABLE_MAILBOX_SYNC_SUBJECT_SEARCH;
			SyncRecipientsLimit = DEFAULT_VALUES.SYNC_RECIPIENTS_LIST;
			OldFirmID = DEFAULT_VALUES.OLD_FIRM_ID;
			ForceFileOnSend = DEFAULT_VALUES.FORCE_FILE_ON_SEND;
			SubjectTagRightAlign = DEFAULT_VALUES.SUBJECT_TAG_RIGHT_ALIGN;
			IgnoreBCCCheck = DEFAULT_VALUES.IGNORE_BCC_CHECK;
			MaxSuggestedLocations = DEFAULT_VALUES.MAX_SUGGESTED_LOCATIONS;
			SuggestionThreadPriority = DEFAULT_VALUES.SUGGESTION_THREAD_PRIORITY;
			MaxRecentLocations = DEFAULT_VALUES.MAX_RECENT_LOCATIONS;
			MaxRecipientsForSuggestion = DEFAULT_VALUES.MAX_RECIPIENTS_FOR_SUGGESTION;
			DisableDefaultSuggestion = DEFAULT_VALUES.DISABLE_DEFAULT_SUGGESTION;
			SendAndFileEncryptedEmails = DEFAULT_VALUES.SEND_AND_FILE_ENCRYPTED_EMAILS;
			DeletePermanently = DEFAULT_VALUES.DELETE_PERMANENTLY;
			LuggageTagFormat = DEFAULT_VALUES.LUGGAGE_TAG_FORMAT;
			ShowFullPathOnMouseHover = DEFAULT_VALUES.SHOW_FULL_PATH_ON_MOUSE_HOVER;
			PrintSentItems = DEFAULT_VALUES.PRINT_SENT_ITEMS;
			FilingToolBarDefaultFilingOptions = DEFAULT_VALUES.FILING_TOOLBAR_DEFAULT_FILING_OPTIONS;
			FilingToolBarDisplayFilingOptions = DEFAULT_VALUES.FILING_TOOLBAR_DISPLAY_FILING_OPTIONS;
			AlwaysPrivateForEmails = DEFAULT_VALUES.ALWAYS_PRIVATE_FOR_EMAILS;
			DefaultValueForPrivate = DEFAULT_VALUES.DEFAULT_VALUE_FOR_PRIVATE;
			SaveEmailOnSend = DEFAULT_VALUES.SAVE_EMAIL_ON_SEND;
			EnableMultiSelectionDefaultValue = DEFAULT_VALUES.ENABLE_MULTISELECTION;
			SearchForWorkspacesDefaultValue = DEFAULT_VALUES.SEARCH_FOR_WORKSPACES;
			EnforceOutlookSensitivity = DEFAULT_VALUES.ENFORCE_OUTLOOK_SENSITIVITY;
			Custom1 = DEFAULT_VALUES.CUSTOM1;
			Custom2 = DEFAULT_VALUES.CUSTOM2;
			BrowseAndFileSearchField1 = DEFAULT_VALUES.SEARCH_FIELD_1;
			BrowseAndFileSearchField2 = DEFAULT_VALUES.SEARCH_FIELD_2;
			HideDisplayName = DEFAULT_VALUES.HIDE_DISPLAY_NAME;
			MaxAttachmentsToSave = DEFAULT_VALUES.MAX_ATTACHMENTS_TO_SAVE;
			MaxEMailsForSaveAttachments = DEFAULT_VALUES.MAX_EMAILS_FOR_SAVE_ATTACHMENTS;
			LegacySuggestionDBFilePath = DEFAULT_VALUES.LEGACY_SUGGESTION_DB_FILE_PATH;
			MaxRecentSearches = DEFAULT_VALUES.MAX_RECENT_SEARCHES;
			FolderSuffix = DEFAULT_VALUES.FOLDER_SUFFIX;
			FolderSuffix_Old = DEFAULT_VALUES.FOLDER_SUFFIX_OLD;
			// Writes the raw flag through the private setter. EnableEMM, reset a few lines below,
			// still gates the effective value.
			EnableSendSecureMessage = DEFAULT_VALUES.ENABLE_SEND_SECURE_MESSAGE;
			ShowPromptOnFolderCreate = DEFAULT_VALUES.SHOW_PROMPT_ON_FOLDER_CREATE;
			MinimumAttachmentsSize = DEFAULT_VALUES.MINIMUM_ATTACHMENT_SIZE;
			FileMessageAsPrivate = DEFAULT_VALUES.FILE_MESSAGE_AS_PRIVATE;
			SupportWatermark = DEFAULT_VALUES.SUPPORT_WATERMARK;
			UseClientSideFiling = DEFAULT_VALUES.USE_CLIENT_SIDE_FILING;
			InsertLinkAsAttachmentOnly = DEFAULT_VALUES.INSERT_LINK_AS_ATTACHMENT_ONLY;
			ShowClientMatterInToolbar = DEFAULT_VALUES.SHOW_CLIENT_MATTER_IN_TOOLBAR;
			NoOfDaysBeforeDelete = DEFAULT_VALUES.NO_OF_DAYS_BEFORE_DELETE;
			NoOfRecordsInBatch = DEFAULT_VALUES.NO_OF_RECORDS_IN_BATCH;
			FilingRetryCount = DEFAULT_VALUES.FILING_RETRY_COUNT;
			EnableEMM = DEFAULT_VALUES.ENABLE_EMM;
			PersistEMToolbarState = DEFAULT_VALUES.PERSIST_EMTOOLBAR_STATE;
			ShowEMToolbarForNewEmail = DEFAULT_VALUES.SHOW_EMTOOLBAR_FOR_NEW_EMAIL;
			SetEmailDatesOnUpload = DEFAULT_VALUES.SET_EMAIL_DATES_ON_UPLOAD;

			BatchSize = DEFAULT_VALUES.BATCH_SIZE;
			RetryCount = DEFAULT_VALUES.RETRY_COUNT;
			// The default of 600 meets the floor, so this reset always takes effect.
			OfflineFilingInterval = DEFAULT_VALUES.OFFLINE_FILING_INTERVAL;
			OfflineFilingDelayAfterConnect = DEFAULT_VALUES.OFFLINE_FILING_DELAY_AFTER_CONNECT;
			InboxFilerInterval = DEFAULT_VALUES.INBOX_FILER_INTERVAL;
			InboxFilerTotalBatchSize = DEFAULT_VALUES.INBOX_FILER_TOTAL_BATCH_SIZE;
			MappedFolderInterval = DEFAULT_VALUES.MAPPED_FOLDER_INTERVAL;
			MailboxSyncInterval = DEFAULT_VALUES.MAILBOX_SYNC_INTERVAL;
			DistListRefreshInterval = DEFAULT_VALUES.DISTLIST_REFRESH_INTERVAL;
			OutlookSyncWaitInterval = DEFAULT_VALUES.OUTLOOK_SYNC_WAIT_INTERVAL;
			ProcessMappedFoldersOnStartup = DEFAULT_VALUES.PROCESS_MAPPED_FOLDERS_ON_STARTUP;
			LanguagesMenu = DEFAULT_VALUES.LANGUAGES_MENU; ;

			//Minimum Chars Workspace Search
			MinimumCharsWorkspaceSearch = DEFAULT_VALUES.MINIMUM_CHARS_WORKSPACE_SEARCH;
			_InitializeWorkPaneOnStartup = DEFAULT_VALUES.INITIALIZE_WORKPANE_ON_STARTUP;
			_InitializeTrackerPaneOnStartup = DEFAULT_VALUES.INITIALIZE_TRACKERPANE_ON_STARTUP;

			DefaultDragAndDropIsMove = DEFAULT_VALUES.DEFAULT_DRAG_AND_DROP_IS_MOVE;

			AllowSearchAllDatabasesInBrowseDlg = DEFAULT_VALUES.ALLOW_SEARCH_ALL_DATABASES_IN_BROWSE_DLG;
			TrackerUrl = DEFAULT_VALUES.TRACKER_URL;

			// Restores the shared default array by reference, discarding any array built from a
			// loaded WorkspaceView.
			AvailableWorkspaceViewProperties = DEFAULT_VALUES.AVAILABLE_PROPERTIES;

			DefaultWorkspaceViewColumns = DEFAULT_VALUES.DEFAULT_COLUMNS;

			DirtyFoldersCountForNotification = DEFAULT_VALUES.DIRTY_FoldersCountForNotification;
			NotifyDirtyFolder = DEFAULT_VALUES.NOTIFY_DIRTY_FOLDERS;

			SuggestionDelayAfterFiling = DEFAULT_VALUES.SUGGESTION_DELAY_AFTER_FILING;
			UseFolderAddresses = DEFAULT_VALUES.USE_FOLDER_ADDRESSES;

			RetryIntervals = DEFAULT_VALUES.RETRY_INTERVALS;
			ExcludedMessageClasses = DEFAULT_VALUES.EXCLUDED_MESSAGE_CLASSES_FOR_MAPPED_FOLDERS;
			SupportedMessageClassesForFiling = DEFAULT_VALUES.SUPPORTED_MESSAGE_CLASSES;
			SentFilerCustomHeader = DEFAULT_VALUES.SENT_FILER_CUSTOM_HEADER;
			EnableMapSubfolders = DEFAULT_VALUES.ENABLE_MAP_SUBFOLDERS;

			// Calls Locale.GetUserDefaultUILanguageName again rather than using a constant, so the
			// value can differ between resets.
			WebLocale = Locale.GetUserDefaultUILanguageName();

			EnableSendAndFileOnSendToRecipient = DEFAULT_VALUES.ENABLE_SEND_AND_FILE_ON_SEND_TO_RECIPIENT;
			MarkAsQueuedBeforeFiling = DEFAULT_VALUES.MARK_AS_QUEUED_BEFORE_FILING;
			QueuingMethod = DEFAULT_VALUES.QUEUING_METHOD;
			ShowFilingProgressDialog = DEFAULT_VALUES.SHOW_FILING_PROGRESS_DIALOG;

			CheckInspectorEMMToolbar = DEFAULT_VALUES.CHECK_INSPECTOR_EMM_TOOLBAR;

			UseFilingLocationPrefix = DEFAULT_VALUES.USE_FILING_LOCATION_PREFIX;
			SuppressSendAndFileOnNoUI = DEFAULT_VALUES.SUPPRESS_SEND_AND_FILE_ON_NO_UI;
			EnableReconciliation = DEFAULT_VALUES.ENABLE_RECONCILIATION;
			ReconciliationBatchSize = DEFAULT_VALUES.RECONCILIATION_BATCH_SIZE;
			ReconciliationInterval = DEFAULT_VALUES.RECONCILIATION_INTERVAL_HOURS;
			EnableFileBySearchKey = DEFAULT_VALUES.ENABLE_FILE_BY_SEARCH_KEY;
			FileBySearchKeyBatchSize = DEFAULT_VALUES.FILE_BY_SEARCH_KEY_BATCH_SIZE;
			BuildSearchKeyIndex = DEFAULT_VALUES.BUILD_SEARCH_KEY_INDEX;
			BuildSearchKeyIndexInterval = DEFAULT_VALUES.BUILD_SEARCH_KEY_INDEX_INTERVAL;
			SearchKeyIndexBatchSize = DEFAULT_VALUES.SEARCH_KEY_INDEX_BATCH_SIZE;

			SortSubfolders = DEFAULT_VALUES.SORT_SUBFOLDERS;
			MappedFoldersFilingQuota = DEFAULT_VALUES.MAPPED_FOLDERS_FILING_QUOTA; //Allow configuring mapped folder procesing quota. Default 200 unprocessed items.

			//Allow configuring mapped folder procesing interval for OnlineMode Folders. Default 24 hours.
			MappedFoldersOnlineModeProcessingInterval = DEFAULT_VALUES.MAPPED_FOLDERS_ONLINE_MODE_PROCESSING_INTERVAL;
			EnableMultiselectSendAndFile = DEFAULT_VALUES.ENABLE_MULTISELECT_SEND_AND_FILE;
			RemoveEmailPrefixes = DEFAULT_VALUES.REMOVE_EMAIL_PREFIXES;

			SortSubfolders = DEFAULT_VALUES.SORT_SUBFOLDERS;

			EnableSmartAttachment = DEFAULT_VALUES.ENABLE_SMART_ATTACHMENT;

			ProcessOtherMailboxLinkedFolders = DEFAULT_VALUES.PROCESS_OTHER_MAILBOX_LINKEDFOLDERS;
			EnableMappedFolderFileNow = DEFAULT_VALUES.ENABLE_MAPPED_FOLDER_FILE_NOW;
			ExcludeEEMessagesFromMappedFolders = DEFAULT_VALUES.EXCLUDE_EE_MESSAGES_FROM_MAPPED_FOLDERS;

			UseFilingDocumentIDToGetFilingLocations = DEFAULT_VALUES.USE_FILINGDOCUMENTID_TO_GET_FILINGLOCATIONS;
			RenameEmailsMaximum = DEFAULT_VALUES.RENAME_EMAILS_MAXIMUM;
			PaintLinkedFolderIcons = DEFAULT_VALUES.PAINT_LINKED_FOLDER_ICONS;

			EmmToolbarDisplayDelay = DEFAULT_VALUES.EMM_TOOLBAR_DISPLAY_DELAY;

			AutoSelectFileTo = DEFAULT_VALUES.AUTO_SELECT_FILE_TO;
			PreloadWorkPane = DEFAULT_VALUES.PRELOAD_WORKPANE;
			WaitTimeForSuggestion = DEFAULT_VALUES.WAIT_TIME_FOR_SUGGESTION;
			EnableCopyFolder = DEFAULT_VALUES.ENABLE_COPYFOLDER;
			EnableMoveFolder = DEFAULT_VALUES.ENABLE_MOVEFOLDER;
			CheckForCloudEMEnabled = DEFAULT_VALUES.USE_CLOUDEM;
			CloudEM_BaseURL = DEFAULT_VALUES.CLOUDEM_BASEURL;
			ReplyPrefix = DEFAULT_VALUES.REPLY_PREFIX;
			ForwardPrefix = DEFAULT_VALUES.FORWARD_PREFIX;
			EnableOldChangeDescription = DEFAULT_VALUES.ENABLE_OLD_CHANGE_DESCRIPTION_ON_SEND;
			AddLuggageTagToCustomDescription = DEFAULT_VALUES.ADD_LUGGAGE_TAG_TO_CUSTOM_DESCRIPTION;
			EnableRetryFilingAction = DEFAULT_VALUES.ENABLE_RETRY_FILING_ACTION;
			DisplayRenameOnFiling = DEFAULT_VALUES.DISPLAY_RENAME_ON_FILING;
			EmailAttachmentCopyPreviousComment = DEFAULT_VALUES.EMAIL_ATTACHMENT_COPY_PREVIOUS_COMMENT;
			EmailPrintTemplate = string.Empty;
			// This literal 2 has no DEFAULT_VALUES entry and must match the literal in the
			// property's initializer.
			DelayWindowResizeOnStartup = 2;
		}

		/// <summary>
		/// Public disposal used by Shutdown. A second call skips the teardown because bDisposed is
		/// already set.
		/// </summary>
		public void Dispose()
		{
			if (!bDisposed)
			{
				Dispose(true);
			}
			// Runs on every call, including repeat calls.
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Tears down only when called with true and not yet disposed: detach the handlers, dispose
		/// each watcher, then mark the instance disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !bDisposed)
			{
				// Stops events and detaches handlers first, so no new reload starts from a watcher
				// that is being disposed.
				UnInitialize();
				// Each watcher is disposed in its own try with an empty catch, so a failure on the
				// first one does not prevent disposing the second or setting bDisposed.
				try
				{
					if (null != m_oFileWatcher)
					{
						m_oFileWatcher.Dispose();
					}
				}
				catch
				{
				}
				try
				{
					if (null != m_oFileWatcher2)
					{
						m_oFileWatcher2.Dispose();
					}
				}
				catch
				{
				}
				// Set last, only after both watchers have been handled.
				bDisposed = true;
			}
		}
		/// <summary>
		/// Reverses the constructor's watcher setup for both watchers.
		/// </summary>
		private void UnInitialize()
		{
			// Turned off before the handlers are removed, so no event can arrive in between.
			m_oFileWatcher.EnableRaisingEvents = false;
			// Unload event handler.
			m_oFileWatcher.Changed -= new FileSystemEventHandler(this.FileWatcher_Changed);
			// Removing a newly created delegate works because delegates compare equal by target
			// and method, so it matches the one added in the constructor.
			m_oFileWatcher.Created -= new FileSystemEventHandler(this.FileWatcher_Changed);
			m_oFileWatcher.Deleted -= new FileSystemEventHandler(this.FileWatcher_Changed);
			m_oFileWatcher.Renamed -= new RenamedEventHandler(this.FileWatcher_Changed);

			m_oFileWatcher2.EnableRaisingEvents = false;
			// Unload event handler.
			m_oFileWatcher2.Changed -= new FileSystemEventHandler(this.FileWatcher2_Changed);
			m_oFileWatcher2.Created -= new FileSystemEventHandler(this.FileWatcher2_Changed);
			m_oFileWatcher2.Deleted -= new FileSystemEventHandler(this.FileWatcher2_Changed);
			m_oFileWatcher2.Renamed -= new RenamedEventHandler(this.FileWatcher2_Changed);
		}

		/// <summary>
		/// Any event on the first watcher reloads both files. If the watched file was deleted, its
		/// load returns early, so its keys fall back to the defaults or to the other file.
		/// FileSystemWatcher can raise several events for one save, and each one runs a full
		/// reload.
		/// </summary>
		private void FileWatcher_Changed(Object source, FileSystemEventArgs e)
		{
			Initialize();
		}

		/// <summary>
		/// Same handling for the second watcher.
		/// </summary>
		private void FileWatcher2_Changed(Object source, FileSystemEventArgs e)
		{
			Initialize();
		}

		/// <summary>
		/// Returns each column's AttributeID in column order. The caller passes the array it has
		/// just built from the loaded columns, so DefaultWorkspaceViewProperties lines up with
		/// DefaultWorkspaceViewColumns.
		/// </summary>
		private static WSProfileAttributeID[] GetAttributeIDsFromGridColumns(GridColumn[] columns)
		{
			List<WSProfileAttributeID> attributeIDs = new List<WSProfileAttributeID>();
			foreach (var c in columns) {
				attributeIDs.Add(c.AttributeID);
			}
			return attributeIDs.ToArray();
		}

		/// <summary>
		/// Turns the raw DefaultColumns entries into GridColumn objects, in order. An entry is kept
		/// only if it converts, its Property is not "imProfileDescription", Property parses as a
		/// WSProfileAttributeID, and that ID is in AllowedColumnAttributeIDs. Rejected entries are
		/// dropped without logging. For example, entries with Property "imProfileCustom3" and
		/// "imProfileName" give one column, because imProfileName is not allowed.
		/// </summary>
		private static GridColumn[] GetWorkspaceViewGridColumns(WorkspaceView result) {
			var columns = new List<GridColumn>();
			foreach (var column in result.DefaultColumns) {
				// Each element is converted to GridColumn on its own, from the JToken Json.NET
				// produced.
				var c = (column as JToken).ToObject<GridColumn>();
				if (c != null && c.Property != "imProfileDescription" && Enum.TryParse(c.Property, out WSProfileAttributeID id) && AllowedColumnAttributeIDs.Contains(id)) {
					columns.Add(c);
				}
			}
			return columns.ToArray();
		}

		/// <summary>
		/// Accepts names made of "Custom" followed by a number from 1 to 30. "Custom7" gives true;
		/// "Custom0", "Custom31", "custom7" and "Custom" are all rejected, leaving type at 0 and
		/// returning false.
		/// </summary>
		private static bool TryParseWCustomAttributeType(string sFieldName, out WCustomAttributType type)
		{
			type = 0;
			if (sFieldName.StartsWith("Custom") && int.TryParse(sFieldName.Substring(6), out int id)
				&& id > 0 && id < 31)
			{
				// The number is cast directly, so "Custom7" becomes the enum value 7. The caller
				// changes its setting only when true is returned.
				type = (WCustomAttributType)id;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads one JSON file and applies its keys to the static properties. Absent keys leave the
		/// current value untouched, which is what lets Initialize layer two files. The sections
		/// read are tree_icon_paint, EMM_SendAndFile, emm_config, wcs_config and tracker_config,
		/// and each section's results are logged when bLog is true. An exception not caught locally
		/// ends the load at the outer catch, keeping the assignments already made.
		/// </summary>
		private void LoadDefaultValues(string strFilename, bool bLog = false)
		{
			try
			{
				// Held for the whole read and parse, so loads started by concurrent watcher events
				// do not interleave their assignments.
				lock (m_configLoadLock)
				{
					Log.Debug("Reading ConfigFile: " + strFilename, 0);

					// A missing file is not an error and changes nothing. This is how a deleted
					// file lets the other file and the defaults take over.
					if (!File.Exists(strFilename))
					{
						return;
					}

					string sContent = string.Empty;
					int nAttempt = 0;
					// Up to five reads, one second apart: nAttempt is checked at 0 through 4
					// before each increment, so after the fifth failure the loop ends with empty
					// content. A file that is briefly locked when a watcher event fires can
					// therefore still be read on a later attempt.
					while (nAttempt++ < 5)
					{
						try
						{
							sContent = File.ReadAllText(strFilename);
							break;
						}
						catch
						{
							Thread.Sleep(1000);
						}
					}

					// An empty file and five failed reads end the same way: the exception goes to
					// the outer catch and is published, and no values change.
					if (string.IsNullOrEmpty(sContent))
					{
						throw new ArgumentException("Could not read config file or file is empty");
					}

					// Any section may be missing; the JObject indexer returns null for an absent
					// key, and each block checks for that before use.
					JObject jConfig = JObject.Parse(sContent);
					JToken jPaint = jConfig["tree_icon_paint"];
					JToken jEmmConfig = jConfig["emm_config"];
					JToken jSendAndFile = jConfig["EMM_SendAndFile"];
					JToken jWcsConfig = jConfig["wcs_config"];
					JToken jTrackerConfig = jConfig["tracker_config"];
					// Starts from the current value, so a missing or rejected
					// EmailAddressTypeForNewMessage keeps the previous type.
					int nEmailAddressType = EmailAddressType;

					if (jPaint != null)
					{
						if (jPaint["paint_cycle_count"] != null)
						{
							PaintCycle = jPaint.Value<int>("paint_cycle_count");
						}
						if (jPaint["paint_interval"] != null)
						{
							PaintInterval = jPaint.Value<int>("paint_interval");
						}
					}

					// Logs the paint values in effect even when this file had no paint section.
					if (bLog)
					{
						Log.Debug(string.Format("PaintCycle = {0}", PaintCycle), 0);
						Log.Debug(string.Format("PaintInterval = {0}", PaintInterval), 0);
					}

					if (jSendAndFile != null)
					{
						if (jSendAndFile["SearchForWorkspaces"] != null)
						{
							SearchForWorkspacesDefaultValue = jSendAndFile.Value<int>("SearchForWorkspaces");
						}
						if (jSendAndFile["EmailAddressTypeForNewMessage"] != null)
						{
							nEmailAddressType = jSendAndFile.Value<int>("EmailAddressTypeForNewMessage");
						}
						// Only 1, 2 or 3 is accepted, so 5 leaves the previous type. The check
						// sits inside this section, so without an EMM_SendAndFile section the
						// candidate is never tested.
						if (nEmailAddressType >= 1 && nEmailAddressType <= 3)
						{
							EmailAddressType = nEmailAddressType;
						}
						if (jSendAndFile["IncludeLuggageTag"] != null)
						{
							// As with most flags here, only exactly 1 turns it on; 0, 2 and -1 all
							// give false.
							IncludeLuggageTag = 1 == jSendAndFile.Value<int>("IncludeLuggageTag");
						}
						if (jSendAndFile["RemoveLuggageTagForSendOnly"] != null)
						{
							RemoveLuggageTagForSendOnly = 1 == jSendAndFile.Value<int>("RemoveLuggageTagForSendOnly");
						}
						if (jSendAndFile["ShowApproveAsDropDown"] != null)
						{
							ShowApproveAsDropDown = 1 == jSendAndFile.Value<int>("ShowApproveAsDropDown");
						}
						if (jSendAndFile["MaxClientMatterSearchResults"] != null)
						{
							MaxClientMatterSearchResults = jSendAndFile.Value<int>("MaxClientMatterSearchResults");
						}
						if (jSendAndFile["EnableMultiSelection"] != null)
						{
							EnableMultiSelectionDefaultValue = jSendAndFile.Value<int>("EnableMultiSelection");
						}
						if (jSendAndFile["ShowSendOnly"] != null)
						{
							ShowSendOnly = 1 == jSendAndFile.Value<int>("ShowSendOnly");
						}
						if (jSendAndFile["ShowSendAndFile"] != null)
						{
							ShowSendAndFile = 1 == jSendAndFile.Value<int>("ShowSendAndFile");
						}
						if (jSendAndFile["ConfigKeyFormat"] != null)
						{
							// Goes through the setter, so "1" or "2" in the file becomes an empty
							// format.
							ConfigKeyFormat = jSendAndFile.Value<string>("ConfigKeyFormat");
						}

						string sClientValuesToIgnore = "";
						// Rebuilt whenever this section exists, even without the key. A second
						// file with an EMM_SendAndFile section but no ClientValuesToIgnore empties
						// the list the first file set.
						if (jSendAndFile["ClientValuesToIgnore"] != null)
						{
							sClientValuesToIgnore = jSendAndFile.Value<string>("ClientValuesToIgnore");
						}
						if (!string.IsNullOrEmpty(sClientValuesToIgnore))
						{
							ClientValuesToIgnore = new List<string>(sClientValuesToIgnore.ToLower().Split(','));
						}
						else
						{
							ClientValuesToIgnore = new List<string>();
						}

						if (jSendAndFile["EnableLastFilingAction"] != null)
						{
							EnableLastFilingAction = 1 == jSendAndFile.Value<int>("EnableLastFilingAction");
						}
						if (jSendAndFile["DefaultFilingAction"] != null)
						{
							DefaultFilingAction = jSendAndFile.Value<int>("DefaultFilingAction");
						}
						if (jSendAndFile["RemoveBCC"] != null)
						{
							RemoveBCC = 1 == jSendAndFile.Value<int>("RemoveBCC");
						}
						if (jSendAndFile["AutoSelectFileTo"] != null)
						{
							AutoSelectFileTo = 1 == jSendAndFile.Value<int>("AutoSelectFileTo");
						}
						if (jSendAndFile["UseFolderAddresses"] != null)
						{
							UseFolderAddresses = 1 == jSendAndFile.Value<int>("UseFolderAddresses");
						}
						if (jSendAndFile["EnableOldChangeDescription"] != null)
						{
							EnableOldChangeDescription = 1 == jSendAndFile.Value<int>("EnableOldChangeDescription");
						}
						if (jSendAndFile["EnableSendAndFileOnSendToRecipient"] != null)
						{
							// Any nonzero value turns this one on, so 2 gives true here, unlike
							// the 1 == tests around it.
							EnableSendAndFileOnSendToRecipient = jSendAndFile.Value<int>("EnableSendAndFileOnSendToRecipient") != 0;
						}
						if (jSendAndFile["AddLuggageTagToCustomDescription"] != null)
						{
							AddLuggageTagToCustomDescription = 1 == jSendAndFile.Value<int>("AddLuggageTagToCustomDescription");
						}
						if (jSendAndFile["SuppressSendAndFileOnNoUI"] != null)
						{
							SuppressSendAndFileOnNoUI = 1 == jSendAndFile.Value<int>("SuppressSendAndFileOnNoUI");
						}
						if (jSendAndFile["EnableMultiselectSendAndFile"] != null)
						{
							EnableMultiselectSendAndFile = 1 == jSendAndFile.Value<int>("EnableMultiselectSendAndFile");
						}
						if (jSendAndFile["RemoveEmailPrefixes"] != null)
						{
							RemoveEmailPrefixes = 1 == jSendAndFile.Value<int>("RemoveEmailPrefixes");
						}
					}

					if (bLog)
					{
						Log.Debug(string.Format("SearchForWorkspaces = {0}", SearchForWorkspacesDefaultValue), 0);
						// Logs the candidate number from the file. It may have failed the 1-to-3
						// check above, in which case EmailAddressType kept its old value.
						Log.Debug(string.Format("EmailAddressTypeForNewMessage = {0}", nEmailAddressType), 0);
						Log.Debug(string.Format("IncludeLuggageTag = {0}", IncludeLuggageTag), 0);
						Log.Debug(string.Format("RemoveLuggageTagForSendOnly = {0}", RemoveLuggageTagForSendOnly), 0);
						if (ShowApproveAsDropDown)
						{
							Log.Debug(string.Format("SendAndFile - ShowApproveAsDropDown = {0}", ShowApproveAsDropDown), 0);
						}
						Log.Debug(string.Format("MaxClientMatterSearchResults = {0}", MaxClientMatterSearchResults), 0);
						Log.Debug(string.Format("EnableMultiSelection = {0}", EnableMultiSelectionDefaultValue), 0);
						Log.Debug(string.Format("ShowSendOnly = {0}", ShowSendOnly), 0);
						Log.Debug(string.Format("ShowSendAndFile = {0}", ShowSendAndFile), 0);
						Log.Debug("ConfigKeyFormat = " + ConfigKeyFormat, 0);
						Log.Debug(string.Format("EnableLastFilingAction = {0}", EnableLastFilingAction), 0);
						Log.Debug(string.Format("DefaultFilingAction = {0}", DefaultFilingAction), 0);
						Log.Debug(string.Format("RemoveBCC = {0}", RemoveBCC), 0);
						Log.Debug(string.Format("AutoSelectFileTo = {0}", AutoSelectFileTo), 0);
						Log.Debug(string.Format("AddLuggageTagToCustomDescription = {0}", AddLuggageTagToCustomDescription), 0);
						Log.Debug(string.Format("EnableMultiselectSendAndFile = {0}", EnableMultiselectSendAndFile), 0);
						Log.Debug(string.Format("UseFolderAddresses = {0}", UseFolderAddresses), 0);
						Log.Debug(string.Format("RemoveEmailPrefixes = {0}", RemoveEmailPrefixes), 0);
					}

					if (jEmmConfig != null)
					{
						if (jEmmConfig["FirmID"] != null)
						{
							FirmID = jEmmConfig.Value<string>("FirmID");
						}
						if (jEmmConfig["OldFirmID"] != null)
						{
							OldFirmID = jEmmConfig.Value<string>("OldFirmID");
						}
						if (jEmmConfig["ForceFileOnSend"] != null)
						{
							ForceFileOnSend = jEmmConfig.Value<int>("ForceFileOnSend");
						}
						if (jEmmConfig["SubjectTagRightAlign"] != null)
						{
							SubjectTagRightAlign = jEmmConfig.Value<int>("SubjectTagRightAlign");
						}
						if (jEmmConfig["IgnoreBCCCheck"] != null)
						{
							IgnoreBCCCheck = jEmmConfig.Value<int>("IgnoreBCCCheck");
						}
						if (jEmmConfig["SuggestionThreadPriority"] != null)
						{
							SuggestionThreadPriority = jEmmConfig.Value<string>("SuggestionThreadPriority");
						}
						if (jEmmConfig["MaxSuggestedLocations"] != null)
						{
							MaxSuggestedLocations = jEmmConfig.Value<int>("MaxSuggestedLocations");
						}
						if (jEmmConfig["MaxRecentLocations"] != null)
						{
							MaxRecentLocations = jEmmConfig.Value<int>("MaxRecentLocations");
						}
						if (jEmmConfig["MaxRecipientsForSuggestion"] != null)
						{
							MaxRecipientsForSuggestion = jEmmConfig.Value<int>("MaxRecipientsForSuggestion");
						}
						// Clamped to the range 1 through 20 whenever emm_config is present, even
						// if the key is absent: 0 becomes 1 and 50 becomes 20.
						if (1 > MaxRecipientsForSuggestion)
						{
							MaxRecipientsForSuggestion = 1;
						}
						else if (20 < MaxRecipientsForSuggestion)
						{
							MaxRecipientsForSuggestion = 20;
						}
						if (jEmmConfig["DisableDefaultSuggestion"] != null)
						{
							DisableDefaultSuggestion = jEmmConfig.Value<int>("DisableDefaultSuggestion");
						}
						if (jEmmConfig["SearchInterval"] != null)
						{
							SearchInterval = jEmmConfig.Value<int>("SearchInterval");
						}
						if (jEmmConfig["SendAndFileEncryptedEmails"] != null)
						{
							SendAndFileEncryptedEmails = jEmmConfig.Value<int>("SendAndFileEncryptedEmails");
						}
						if (jEmmConfig["DeletePermanently"] != null)
						{
							DeletePermanently = jEmmConfig.Value<int>("DeletePermanently");
						}
						if (jEmmConfig["EnableClientMatterTagFormat"] != null)
						{
							LuggageTagFormat = jEmmConfig.Value<int>("EnableClientMatterTagFormat");
						}
						if (jEmmConfig["ShowFullPathOnMouseHover"] != null)
						{
							ShowFullPathOnMouseHover = jEmmConfig.Value<int>("ShowFullPathOnMouseHover");
						}
						if (jEmmConfig["HideDisplayName"] != null)
						{
							HideDisplayName = jEmmConfig.Value<int>("HideDisplayName");
						}
						if (jEmmConfig["DisplayFilingOptions"] != null)
						{
							FilingToolBarDisplayFilingOptions = jEmmConfig.Value<int>("DisplayFilingOptions");
						}
						if (jEmmConfig["DefaultFilingOptions"] != null)
						{
							FilingToolBarDefaultFilingOptions = jEmmConfig.Value<int>("DefaultFilingOptions");
						}
						if (jEmmConfig["AlwaysPrivateForEmails"] != null)
						{
							AlwaysPrivateForEmails = jEmmConfig.Value<int>("AlwaysPrivateForEmails");
						}
						if (jEmmConfig["DefaultValueForPrivate"] != null)
						{
							DefaultValueForPrivate = jEmmConfig.Value<int>("DefaultValueForPrivate");
						}
						if (jEmmConfig["SaveEmailOnSend"] != null)
						{
							SaveEmailOnSend = jEmmConfig.Value<int>("SaveEmailOnSend");
						}
						if (jEmmConfig["EnforceOutlookSensitivity"] != null)
						{
							EnforceOutlookSensitivity = 1 == jEmmConfig.Value<int>("EnforceOutlookSensitivity");
						}
						if (jEmmConfig["MaxAttachmentsToSave"] != null)
						{
							MaxAttachmentsToSave = jEmmConfig.Value<int>("MaxAttachmentsToSave");
						}
						if (jEmmConfig["MaxEMailsForSaveAttachments"] != null)
						{
							MaxEMailsForSaveAttachments = jEmmConfig.Value<int>("MaxEMailsForSaveAttachments");
						}
						if (jEmmConfig["LegacySuggestionDBFilePath"] != null)
						{
							LegacySuggestionDBFilePath = jEmmConfig.Value<string>("LegacySuggestionDBFilePath");
						}
						if (jEmmConfig["MaxRecentSearches"] != null)
						{
							MaxRecentSearches = jEmmConfig.Value<int>("MaxRecentSearches");
						}
						if (jEmmConfig["FolderSuffix"] != null)
						{
							FolderSuffix = jEmmConfig.Value<string>("FolderSuffix");
						}
						if (jEmmConfig["FolderSuffix_Old"] != null)
						{
							FolderSuffix_Old = jEmmConfig.Value<string>("FolderSuffix_Old");
						}
						if (jEmmConfig["EnableSendSecureMessage"] != null)
						{
							// Writes the raw backing value. The effective EnableSendSecureMessage
							// is computed on read, so it does not matter that EnableEMM is read
							// further down.
							_EnableSendSecureMessage = jEmmConfig.Value<int>("EnableSendSecureMessage");
						}
						if (jEmmConfig["MinimumAttachmentsSize"] != null)
						{
							MinimumAttachmentsSize = jEmmConfig.Value<int>("MinimumAttachmentsSize");
						}
						if (jEmmConfig["ShowPromptOnFolderCreate"] != null)
						{
							ShowPromptOnFolderCreate = 1 == jEmmConfig.Value<int>("ShowPromptOnFolderCreate");
						}
						if (jEmmConfig["FileMessageAsPrivate"] != null)
						{
							FileMessageAsPrivate = jEmmConfig.Value<int>("FileMessageAsPrivate");
						}
						if (jEmmConfig["SupportWatermark"] != null)
						{
							SupportWatermark = jEmmConfig.Value<int>("SupportWatermark");
						}
						if (jEmmConfig["ShowClientMatterInToolbar"] != null)
						{
							ShowClientMatterInToolbar = 1 == jEmmConfig.Value<int>("ShowClientMatterInToolbar");
						}
						if (jEmmConfig["LoginOnStartup"] != null)
						{
							// Stores the raw value; the getter can still report 1 when
							// ShowWorkPaneOnStartup is Always.
							LoginOnStartup = jEmmConfig.Value<int>("LoginOnStartup");
						}
						if (jEmmConfig["NoOfDaysBeforeDelete"] != null)
						{
							NoOfDaysBeforeDelete = jEmmConfig.Value<int>("NoOfDaysBeforeDelete");
						}
						if (jEmmConfig["NoOfRecordsInBatch"] != null)
						{
							NoOfRecordsInBatch = jEmmConfig.Value<int>("NoOfRecordsInBatch");
						}
						if (jEmmConfig["UseClientSideFiling"] != null)
						{
							// Uses a nonzero test, as InsertLinkAsAttachmentOnly does just below,
							// so 2 gives true.
							UseClientSideFiling = jEmmConfig.Value<int>("UseClientSideFiling") != 0;
						}
						if (jEmmConfig["InsertLinkAsAttachmentOnly"] != null)
						{
							InsertLinkAsAttachmentOnly = jEmmConfig.Value<int>("InsertLinkAsAttachmentOnly") != 0;
						}
						if (jEmmConfig["FilingRetryCount"] != null)
						{
							FilingRetryCount = jEmmConfig.Value<int>("FilingRetryCount");
						}
						if (jEmmConfig["EnableEMM"] != null)
						{
							EnableEMM = 1 == jEmmConfig.Value<int>("EnableEMM");
						}
						if (jEmmConfig["PersistEMToolbarState"] != null)
						{
							PersistEMToolbarState = 1 == jEmmConfig.Value<int>("PersistEMToolbarState");
						}
						if (jEmmConfig["ShowEMToolbarForNewEmail"] != null)
						{
							ShowEMToolbarForNewEmail = jEmmConfig.Value<int>("ShowEMToolbarForNewEmail");
						}
						if (jEmmConfig["UseSentDateForFiledEmails"] != null)
						{
							// The file key UseSentDateForFiledEmails sets SetEmailDatesOnUpload;
							// search for the file key name, not the property name, when tracing
							// it.
							SetEmailDatesOnUpload = 1 == jEmmConfig.Value<int>("UseSentDateForFiledEmails");
						}
						if (jEmmConfig["LanguagesMenu"] != null)
						{
							LanguagesMenu = jEmmConfig.Value<string>("LanguagesMenu");
						}
						if (jEmmConfig["OfflineFilingInterval"] != null)
						{
							// The setter drops values under 600, so a file value of 300 leaves the
							// interval unchanged, and the log shows the old value.
							OfflineFilingInterval = jEmmConfig.Value<int>("OfflineFilingInterval");
						}
						if (jEmmConfig["OfflineFilingDelayAfterConnect"] != null)
						{
							OfflineFilingDelayAfterConnect = jEmmConfig.Value<int>("OfflineFilingDelayAfterConnect");
						}
						if (jEmmConfig["WebLocale"] != null)
						{
							WebLocale = jEmmConfig.Value<string>("WebLocale");
						}
						if (jEmmConfig["EnableWorkPane"] != null)
						{
							EnableWorkPane = 1 == jEmmConfig.Value<int>("EnableWorkPane");
						}
						if (jEmmConfig["ShowWorkPaneOnStartup"] != null)
						{
							// Mapped through ConvertToShowWorkPaneEnum into the raw field; the
							// public value stays Never while EnableWorkPane is false.
							_ShowWorkPaneOnStartup = ConvertToShowWorkPaneEnum(jEmmConfig.Value<int>("ShowWorkPaneOnStartup"));
						}
						if (jEmmConfig["InitializeWorkPaneOnStartup"] != null)
						{
							_InitializeWorkPaneOnStartup = 1 == jEmmConfig.Value<int>("InitializeWorkPaneOnStartup");
						}
						if (jEmmConfig["ShowWorkPaneDelay"] != null)
						{
							// The setter ignores values of 0 or less.
							ShowWorkPaneDelay = jEmmConfig.Value<int>("ShowWorkPaneDelay");
						}
						if (jEmmConfig["PreloadWorkPane"] != null)
						{
							PreloadWorkPane = 1 == jEmmConfig.Value<int>("PreloadWorkPane");
						}
						if (jEmmConfig["EnableCopyFolder"] != null)
						{
							EnableCopyFolder = 1 == jEmmConfig.Value<int>("EnableCopyFolder");
						}
						if (jEmmConfig["EnableMoveFolder"] != null)
						{
							EnableMoveFolder = 1 == jEmmConfig.Value<int>("EnableMoveFolder");
						}
						if (jEmmConfig["DefaultDragAndDropIsMove"] != null)
						{
							DefaultDragAndDropIsMove = 1 == jEmmConfig.Value<int>("DefaultDragAndDropIsMove");
						}
						if (jEmmConfig["MinimumCharsWorkspaceSearch"] != null)
						{
							MinimumCharsWorkspaceSearch = jEmmConfig.Value<int>("MinimumCharsWorkspaceSearch");
						}
						if (jEmmConfig["AllowSearchAllDatabasesInBrowseDlg"] != null)
						{
							AllowSearchAllDatabasesInBrowseDlg = 1 == jEmmConfig.Value<int>("AllowSearchAllDatabasesInBrowseDlg");
						}
						if (jEmmConfig["DatabaseMappings"] != null)
						{
							// Merged into DatabaseMappings rather than replacing it. Initialize
							// cleared the dictionary first, so the result is the union of both
							// files, with the later file winning on equal upper-cased keys.
							UpdateDatabaseMappings(JsonConvert.DeserializeObject<Dictionary<string, string>>(jEmmConfig["DatabaseMappings"].ToString()), false);
						}
						if (jEmmConfig["WaitTimeForSuggestion"] != null)
						{
							// The file value is in seconds: 3 becomes 3000 milliseconds.
							WaitTimeForSuggestion = 1000 * jEmmConfig.Value<int>("WaitTimeForSuggestion");
						}

						if (jEmmConfig["WorkspaceView"] != null)
						{
							// Converted to the private WorkspaceView shape. Json.NET ignores
							// unknown members and leaves missing ones null, and a null member
							// leaves the matching setting unchanged.
							WorkspaceView workspaceView = jEmmConfig["WorkspaceView"].ToObject<WorkspaceView>();
							if (workspaceView != null)
							{
								if (workspaceView.AvailableProperties != null)
								{
									List<WSProfileAttributeID> availableProperties = new List<WSProfileAttributeID>();
									foreach (string sProperty in workspaceView.AvailableProperties)
									{
										// Each entry must parse as a WSProfileAttributeID,
										// case-sensitively, and appear in
										// AllowedColumnAttributeIDs; other entries are dropped.
										if (Enum.TryParse(sProperty, out WSProfileAttributeID attributeID) && AllowedColumnAttributeIDs.Contains(attributeID))
										{
											availableProperties.Add(attributeID);
										}
									}
									AvailableWorkspaceViewProperties = availableProperties.ToArray();
								}
								if (workspaceView.DefaultColumns != null)
								{
									// The columns are built first because the next line derives
									// the property list from them.
									DefaultWorkspaceViewColumns = GetWorkspaceViewGridColumns(workspaceView);
									DefaultWorkspaceViewProperties = GetAttributeIDsFromGridColumns(DefaultWorkspaceViewColumns);
								}
							}
						}

						if (jEmmConfig["SupportedMessageClassesForFiling"] != null)
						{
							try
							{
								// Split on semicolons or commas with empty pieces dropped, then
								// trimmed: "IPM.Note; IPM.Post," gives "IPM.Note" and "IPM.Post".
								// A failure here is published and keeps the previous list without
								// ending the load.
								SupportedMessageClassesForFiling = Convert.ToString(jEmmConfig.Value<string>("SupportedMessageClassesForFiling")).Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
								SupportedMessageClassesForFiling = SupportedMessageClassesForFiling.Select(s => s.Trim()).ToArray();
							}
							catch (Exception ex)
							{
								WProdCloudLog.PublishException(ExceptionType.Error, ex, "ConfigFileReader.Initialize - SupportedMessageClassesForFiling");
							}
						}
						if (jEmmConfig["DirtyFoldersCountForNotification"] != null)
						{
							DirtyFoldersCountForNotification = jEmmConfig.Value<int>("DirtyFoldersCountForNotification");
							// Zero means "use the default" for this setting, so 0 in the file
							// gives 100.
							if (DirtyFoldersCountForNotification == 0)
							{
								DirtyFoldersCountForNotification = DEFAULT_VALUES.DIRTY_FoldersCountForNotification;
							}
						}
						if (jEmmConfig["NotifyDirtyFolder"] != null)
						{
							NotifyDirtyFolder = 1 == jEmmConfig.Value<int>("NotifyDirtyFolder");
						}
						if (jEmmConfig["SuggestionDelayAfterFiling"] != null)
						{
							SuggestionDelayAfterFiling = 1000 * jEmmConfig.Value<int>("SuggestionDelayAfterFiling");
						}
						// Only a value that is non-blank after trimming replaces the current text,
						// and it is stored trimmed.
						if (jEmmConfig["RetryIntervals"] != null && !string.IsNullOrEmpty(jEmmConfig.Value<string>("RetryIntervals").Trim()))
						{
							RetryIntervals = jEmmConfig.Value<string>("RetryIntervals").Trim();
						}
						if (jEmmConfig["EnableMapSubfolders"] != null)
						{
							EnableMapSubfolders = 1 == jEmmConfig.Value<int>("EnableMapSubfolders");
						}
						if (jEmmConfig["MarkAsQueuedBeforeFiling"] != null)
						{
							MarkAsQueuedBeforeFiling = jEmmConfig.Value<int>("MarkAsQueuedBeforeFiling");
						}
						if (jEmmConfig["QueuingMethod"] != null)
						{
							QueuingMethod = jEmmConfig.Value<int>("QueuingMethod");
						}
						if (jEmmConfig["ShowFilingProgressDialog"] != null)
						{
							ShowFilingProgressDialog = jEmmConfig.Value<int>("ShowFilingProgressDialog");
						}
						if (jEmmConfig["EmailAttachmentCopyPreviousComment"] != null)
						{
							EmailAttachmentCopyPreviousComment = jEmmConfig.Value<int>("EmailAttachmentCopyPreviousComment");
						}
						if (jEmmConfig["EnableMappedFolderFileNow"] != null)
						{
							EnableMappedFolderFileNow = 1 == jEmmConfig.Value<int>("EnableMappedFolderFileNow");
						}
						if (jEmmConfig["EnableRetryFilingAction"] != null)
						{
							EnableRetryFilingAction = 1 == jEmmConfig.Value<int>("EnableRetryFilingAction");
						}
						if (jEmmConfig["CheckInspectorEMMToolbar"] != null)
						{
							CheckInspectorEMMToolbar = 1 == jEmmConfig.Value<int>("CheckInspectorEMMToolbar");
						}
						if (jEmmConfig["UseFilingLocationPrefix"] != null)
						{
							UseFilingLocationPrefix = 1 == jEmmConfig.Value<int>("UseFilingLocationPrefix");
						}
						if (jEmmConfig["RenameEmailsMaximum"] != null)
						{
							RenameEmailsMaximum = jEmmConfig.Value<int>("RenameEmailsMaximum");
							// Capped at 100; no lower bound is applied.
							if (RenameEmailsMaximum > 100)
							{
								RenameEmailsMaximum = 100;
							}
						}
						if (jEmmConfig["DisplayRenameOnFiling"] != null)
						{
							DisplayRenameOnFiling = jEmmConfig.Value<int>("DisplayRenameOnFiling");
						}
						// Only a valid CustomN name, with N from 1 to 30, replaces the current
						// search field; anything else keeps it.
						if (jEmmConfig["BrowseAndFileSearchField1"] != null && TryParseWCustomAttributeType(jEmmConfig["BrowseAndFileSearchField1"].ToString(), out WCustomAttributType searchField1))
						{
							BrowseAndFileSearchField1 = searchField1;
						}
						if (jEmmConfig["BrowseAndFileSearchField2"] != null && TryParseWCustomAttributeType(jEmmConfig["BrowseAndFileSearchField2"].ToString(), out WCustomAttributType searchField2))
						{
							BrowseAndFileSearchField2 = searchField2;
						}
						if (jEmmConfig["EnableFileBySearchKey"] != null)
						{
							EnableFileBySearchKey = 1 == jEmmConfig.Value<int>("EnableFileBySearchKey");
						}
						if (jEmmConfig["ValidateFilingLocationFolder"] != null)
						{
							ValidateFilingLocationFolder = 1 == jEmmConfig.Value<int>("ValidateFilingLocationFolder");
						}
						// Only a positive value replaces the batch size; 0 or -1 keeps the current
						// one.
						if (jEmmConfig["FileBySearchKeyBatchSize"] != null && jEmmConfig.Value<int>("FileBySearchKeyBatchSize") > 0)
						{
							FileBySearchKeyBatchSize = jEmmConfig.Value<int>("FileBySearchKeyBatchSize");
						}
						if (jEmmConfig["SortSubfolders"] != null)
						{
							SortSubfolders = jEmmConfig.Value<int>("SortSubfolders") == 1;
						}
						if (jEmmConfig["EnableSmartAttachment"] != null)
						{
							EnableSmartAttachment = jEmmConfig.Value<int>("EnableSmartAttachment") == 1;
						}
						if (jEmmConfig["UseFilingDocumentIDToGetFilingLocations"] != null)
						{
							UseFilingDocumentIDToGetFilingLocations = jEmmConfig.Value<int>("UseFilingDocumentIDToGetFilingLocations") == 1;
						}
						if (jEmmConfig["PaintLinkedFolderIcons"] != null)
						{
							PaintLinkedFolderIcons = jEmmConfig.Value<int>("PaintLinkedFolderIcons") == 1;
						}
						if (jEmmConfig["EmmToolbarDisplayDelay"] != null)
						{
							EmmToolbarDisplayDelay = jEmmConfig.Value<int>("EmmToolbarDisplayDelay");
						}
						if (jEmmConfig["CheckForCloudEMEnabled"] != null)
						{
							CheckForCloudEMEnabled = jEmmConfig.Value<int>("CheckForCloudEMEnabled") == 1;
						}
						if (jEmmConfig["CloudEM_BaseURL"] != null)
						{
							CloudEM_BaseURL = jEmmConfig["CloudEM_BaseURL"].ToString();
						}
						// Runs whenever emm_config exists, so it also normalizes a URL kept from
						// the earlier file.
						if (!string.IsNullOrEmpty(CloudEM_BaseURL))
						{
							// Leaves exactly one trailing slash: "host/api//" and "host/api" both
							// become "host/api/".
							CloudEM_BaseURL = CloudEM_BaseURL.TrimEnd('/') + "/";
						}
						if (jEmmConfig["ReplyPrefix"] != null)
						{
							ReplyPrefix = jEmmConfig.Value<string>("ReplyPrefix");
						}
						if (jEmmConfig["ForwardPrefix"] != null)
						{
							ForwardPrefix = jEmmConfig.Value<string>("ForwardPrefix");
						}
						if (jEmmConfig["EmailPrintTemplate"] != null)
						{
							EmailPrintTemplate = jEmmConfig.Value<string>("EmailPrintTemplate");
						}
						if (jEmmConfig["DelayWindowResizeOnStartup"] != null)
						{
							DelayWindowResizeOnStartup = jEmmConfig.Value<int>("DelayWindowResizeOnStartup");
						}
					}

					if (bLog)
					{
						Log.Debug("CloudEM_BaseURL = " + CloudEM_BaseURL, 0);
						Log.Debug(string.Format("CheckForCloudEMEnabled = {0}", CheckForCloudEMEnabled), 0);
						Log.Debug("FirmID = " + FirmID, 0);
						Log.Debug("OldFirmID = " + OldFirmID, 0);
						Log.Debug(string.Format("ForceFileOnSend = {0}", ForceFileOnSend), 0);
						Log.Debug(string.Format("SubjectTagRightAlign = {0}", SubjectTagRightAlign), 0);
						Log.Debug(string.Format("IgnoreBCCCheck = {0}", IgnoreBCCCheck), 0);
						Log.Debug(string.Format("MaxRecentLocations = {0}", MaxRecentLocations), 0);
						Log.Debug("SuggestionThreadPriority = " + SuggestionThreadPriority, 0);
						Log.Debug(string.Format("MaxSuggestedLocations = {0}", MaxSuggestedLocations), 0);
						Log.Debug(string.Format("MaxRecipientsForSuggestion = {0}", MaxRecipientsForSuggestion), 0);
						Log.Debug(string.Format("DisableDefaultSuggestion = {0}", DisableDefaultSuggestion), 0);
						Log.Debug(string.Format("SearchInterval = {0}", SearchInterval), 0);
						Log.Debug(string.Format("SendAndFileEncryptedEmails = {0}", SendAndFileEncryptedEmails), 0);
						Log.Debug(string.Format("DeletePermanently = {0}", DeletePermanently), 0);
						Log.Debug(string.Format("EnableClientMatterTagFormat = {0}", LuggageTagFormat), 0);
						Log.Debug(string.Format("ShowFullPathOnMouseHover = {0}", ShowFullPathOnMouseHover), 0);
						Log.Debug(string.Format("HideDisplayName = {0}", HideDisplayName), 0);
						Log.Debug(string.Format("FilingToolBar DisplayFilingOptions = {0}", FilingToolBarDisplayFilingOptions), 0);
						Log.Debug(string.Format("FilingToolBar DefaultFilingOptions = {0}", FilingToolBarDefaultFilingOptions), 0);
						Log.Debug(string.Format("AlwaysPrivateForEmails = {0}", AlwaysPrivateForEmails), 0);
						Log.Debug(string.Format("DefaultValueForPrivate = {0}", DefaultValueForPrivate), 0);
						Log.Debug(string.Format("SaveEmailOnSend = {0}", SaveEmailOnSend), 0);
						Log.Debug(string.Format("EnforceOutlookSensitivity = {0}", EnforceOutlookSensitivity), 0);
						Log.Debug(string.Format("MaxAttachmentsToSave = {0}", MaxAttachmentsToSave), 0);
						Log.Debug(string.Format("MaxEMailsForSaveAttachments = {0}", MaxEMailsForSaveAttachments), 0);
						Log.Debug("LegacySuggestionDBFilePath = " + LegacySuggestionDBFilePath, 0);
						Log.Debug(string.Format("MaxRecentSearches = {0}", MaxRecentSearches), 0);
						Log.Debug("FolderSuffix = " + FolderSuffix, 0);
						Log.Debug("FolderSuffix_Old = " + FolderSuffix_Old, 0);
						// Logs both the effective value and the raw one; they differ when
						// EnableEMM is false.
						Log.Debug(string.Format("EffectiveEnableSendSecureMessage = {0}", EnableSendSecureMessage), 0);
						Log.Debug(string.Format("EnableSendSecureMessage = {0}", _EnableSendSecureMessage), 0);
						Log.Debug(string.Format("MinimumAttachmentsSize = {0}", MinimumAttachmentsSize), 0);
						Log.Debug(string.Format("ShowPromptOnFolderCreate = {0}", ShowPromptOnFolderCreate), 0);
						Log.Debug(string.Format("FileMessageAsPrivate = {0}", FileMessageAsPrivate), 0);
						Log.Debug(string.Format("LoginOnStartup = {0}", LoginOnStartup), 0);
						Log.Debug(string.Format("UseClientSideFiling = {0}", UseClientSideFiling), 0);
						Log.Debug(string.Format("InsertLinkAsAttachmentOnly = {0}", InsertLinkAsAttachmentOnly), 0);
						Log.Debug(string.Format("FilingRetryCount = {0}", FilingRetryCount), 0);
						Log.Debug(string.Format("EnableEMM={0}", EnableEMM), 0);
						Log.Debug(string.Format("PersistEMToolbarState={0}", PersistEMToolbarState), 0);
						Log.Debug(string.Format("ShowEMToolbarForNewEmail={0}", ShowEMToolbarForNewEmail), 0);
						Log.Debug(string.Format("UseSentDateForFiledEmails={0}", SetEmailDatesOnUpload), 0);
						Log.Debug("LanguagesMenu=" + LanguagesMenu, 0);
						Log.Debug(string.Format("OfflineFilingInterval={0}", OfflineFilingInterval), 0);
						Log.Debug("WebLocale=" + WebLocale, 0);
						Log.Debug(string.Format("EnableWorkPane={0}", EnableWorkPane), 0);
						Log.Debug(string.Format("EnableCopyFolder={0}", EnableCopyFolder), 0);
						Log.Debug(string.Format("EnableMoveFolder={0}", EnableMoveFolder), 0);
						Log.Debug(string.Format("DefaultDragAndDropIsMove={0}", DefaultDragAndDropIsMove), 0);
						// Written as KEY=VALUE pairs joined by commas, showing the stored
						// upper-cased forms.
						Log.Debug("DatabaseMappings=" + string.Join(",", DatabaseMappings.Select(mapping => mapping.Key + "=" + mapping.Value)), 0);
						Log.Debug(string.Format("SupportWatermark = {0}", SupportWatermark), 0);
						Log.Debug(string.Format("AllowSearchAllDatabasesInBrowseDlg={0}", AllowSearchAllDatabasesInBrowseDlg), 0);
						Log.Debug(string.Format("MinimumCharsWorkspaceSearch={0}", MinimumCharsWorkspaceSearch), 0);
						Log.Debug(string.Format("ShowWorkPaneDelay={0}", ShowWorkPaneDelay), 0);
						Log.Debug(string.Format("ShowWorkPaneOnStartup={0}", ShowWorkPaneOnStartup), 0);
						Log.Debug(string.Format("WaitTimeForSuggestion={0} milliseconds", WaitTimeForSuggestion), 0);
						Log.Debug(string.Format("SupportedMessageClassesForFiling={0}", string.Join(",", SupportedMessageClassesForFiling ?? new string[0])), 0);
						Log.Debug(string.Format("DirtyFoldersCountForNotification={0}", DirtyFoldersCountForNotification), 0);
						Log.Debug(string.Format("NotifyDirtyFolder={0}", NotifyDirtyFolder), 0);
						Log.Debug(string.Format("InitializeWorkPaneOnStartup={0}", InitializeWorkPaneOnStartup), 0);
						Log.Debug(string.Format("InsertLinkAsAttachmentOnly={0}", InsertLinkAsAttachmentOnly), 0);
						Log.Debug(string.Format("NoOfDaysBeforeDelete={0}", NoOfDaysBeforeDelete), 0);
						Log.Debug(string.Format("NoOfRecordsInBatch={0}", NoOfRecordsInBatch), 0);
						Log.Debug(string.Format("SuggestionDelayAfterFiling={0}", SuggestionDelayAfterFiling), 0);
						Log.Debug(string.Format("ShowFilingProgressDialog={0}", ShowFilingProgressDialog), 0);
						Log.Debug(string.Format("EnableMappedFolderSynchNow={0}", EnableMappedFolderFileNow), 0);
						Log.Debug(string.Format("EnableRetryFilingAction={0}", EnableRetryFilingAction), 0);
						Log.Debug(string.Format("CheckInspectorEMMToolbar={0}", CheckInspectorEMMToolbar), 0);
						Log.Debug(string.Format("UseFilingLocationPrefix={0}", UseFilingLocationPrefix), 0);
						Log.Debug(string.Format("RenameEmailsMaximum={0}", RenameEmailsMaximum), 0);
						Log.Debug(string.Format("DisplayRenameOnFiling={0}", DisplayRenameOnFiling), 0);
						Log.Debug(string.Format("BrowseAndFileSearchField1={0}", BrowseAndFileSearchField1), 0);
						Log.Debug(string.Format("BrowseAndFileSearchField2={0}", BrowseAndFileSearchField2), 0);
						Log.Debug(string.Format("ValidateFilingLocationFolder={0}", ValidateFilingLocationFolder), 0);
						// These search-key values are logged only when they differ from their
						// defaults or are switched off.
						if (FileBySearchKeyBatchSize != DEFAULT_VALUES.FILE_BY_SEARCH_KEY_BATCH_SIZE)
						{
							Log.Debug("FileBySearchKeyBatchSize=" + FileBySearchKeyBatchSize.ToString(), 0);
						}
						if (!EnableFileBySearchKey)
						{
							Log.Debug("EnableFileBySearchKey=" + EnableFileBySearchKey.ToString(), 0);
						}
						Log.Debug(string.Format("SortSubfolders={0}", SortSubfolders), 0);
						Log.Debug(string.Format("EnableSmartAttachment={0}", EnableSmartAttachment), 0);
						Log.Debug(string.Format("UseFilingDocumentIDToGetFilingLocations={0}", UseFilingDocumentIDToGetFilingLocations), 0);
						Log.Debug(string.Format("PaintLinkedFolderIcons={0}", PaintLinkedFolderIcons), 0);
						Log.Debug(string.Format("EmmToolbarDisplayDelay={0}", EmmToolbarDisplayDelay), 0);
						Log.Debug("ReplyPrefix=" + ReplyPrefix, 0);
						Log.Debug("ForwardPrefix=" + ForwardPrefix, 0);
						Log.Debug("EmailPrintTemplate=" + EmailPrintTemplate, 0);
						Log.Debug(string.Format("DelayWindowResizeOnStartup={0}", DelayWindowResizeOnStartup), 0);
					}

					// Most values in this section are read as strings and converted with Convert,
					// each inside its own try. A value that will not convert is skipped silently
					// and the previous value stays.
					if (jWcsConfig != null)
					{
						if (jWcsConfig["EnableInboxFiler"] != null)
						{
							try
							{
								// Convert.ToBoolean accepts "true" or "false" in any letter case,
								// and a JSON true arrives as "True". A value such as "1" or "yes"
								// throws and is ignored.
								EnableInboxFiler = Convert.ToBoolean(jWcsConfig.Value<string>("EnableInboxFiler"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["EnableMappedFolder"] != null)
						{
							try
							{
								EnableMappedFolder = Convert.ToBoolean(jWcsConfig.Value<string>("EnableMappedFolder"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["EnableMailboxSync"] != null)
						{
							try
							{
								EnableMailboxSync = Convert.ToBoolean(jWcsConfig.Value<string>("EnableMailboxSync"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["EnableMailboxSyncSubjectSearch"] != null)
						{
							try
							{
								EnableMailboxSyncSubjectSearch = Convert.ToBoolean(jWcsConfig.Value<string>("EnableMailboxSyncSubjectSearch"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["ExcludedMessageClasses"] != null)
						{
							try
							{
								ExcludedMessageClasses = Convert.ToString(jWcsConfig.Value<string>("ExcludedMessageClasses"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["BatchSize"] != null)
						{
							try
							{
								// Convert.ToInt32 accepts a numeric string or a JSON number such
								// as 25; no range check follows.
								BatchSize = Convert.ToInt32(jWcsConfig.Value<string>("BatchSize"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["RetryCount"] != null)
						{
							try
							{
								RetryCount = Convert.ToInt32(jWcsConfig.Value<string>("RetryCount"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["InboxFilerInterval"] != null)
						{
							try
							{
								InboxFilerInterval = Convert.ToInt32(jWcsConfig.Value<string>("InboxFilerInterval"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["InboxFilerTotalBatchSize"] != null)
						{
							try
							{
								InboxFilerTotalBatchSize = Convert.ToInt32(jWcsConfig.Value<string>("InboxFilerTotalBatchSize"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["MappedFolderInterval"] != null)
						{
							try
							{
								MappedFolderInterval = Convert.ToInt32(jWcsConfig.Value<string>("MappedFolderInterval"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["MailboxSyncInterval"] != null)
						{
							try
							{
								MailboxSyncInterval = Convert.ToInt32(jWcsConfig.Value<string>("MailboxSyncInterval"));
								// Floor of 120: a file value of 60 is stored as 120.
								if (MailboxSyncInterval < 120)
								{
									MailboxSyncInterval = 120;
								}
							}
							catch
							{
							}
						}
						if (jWcsConfig["DistListRefreshInterval"] != null)
						{
							try
							{
								DistListRefreshInterval = Convert.ToInt32(jWcsConfig.Value<string>("DistListRefreshInterval"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["ProcessMappedFoldersOnStartup"] != null)
						{
							try
							{
								ProcessMappedFoldersOnStartup = Convert.ToBoolean(jWcsConfig.Value<string>("ProcessMappedFoldersOnStartup"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["RegressNumOfDaysInboxFiler"] != null)
						{
							try
							{
								// Read as int directly, but still inside its own try.
								RegressNumOfDaysInboxFiler = jWcsConfig.Value<int>("RegressNumOfDaysInboxFiler");
							}
							catch
							{
							}
						}
						if (jWcsConfig["RegressNumOfDaysMailboxSync"] != null)
						{
							try
							{
								RegressNumOfDaysMailboxSync = jWcsConfig.Value<int>("RegressNumOfDaysMailboxSync");
							}
							catch
							{
							}
						}
						if (jWcsConfig["EnableInboxFilerReprocessMode"] != null)
						{
							try
							{
								EnableInboxFilerReprocessMode = jWcsConfig.Value<string>("EnableInboxFilerReprocessMode");
							}
							catch
							{
							}
						}
						if (jWcsConfig["SyncRecipientsLimit"] != null)
						{
							try
							{
								SyncRecipientsLimit = jWcsConfig.Value<int>("SyncRecipientsLimit");
							}
							catch
							{
							}
						}
						if (jWcsConfig["ClientSideSendAndFile"] != null)
						{
							// Read without its own try, so a value that is not an integer throws
							// to the outer catch and ends the load of the remaining wcs_config and
							// tracker_config keys. The same holds for the other reads in this
							// section that are not wrapped in try, including the positive-only
							// checks below.
							ClientSideSendAndFile = 1 == jWcsConfig.Value<int>("ClientSideSendAndFile");
						}
						if (jWcsConfig["OutlookSyncWaitInterval"] != null)
						{
							try
							{
								OutlookSyncWaitInterval = Convert.ToInt32(jWcsConfig.Value<string>("OutlookSyncWaitInterval"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["CacheMode"] != null)
						{
							try
							{
								CacheMode = Convert.ToBoolean(jWcsConfig.Value<string>("CacheMode"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["EnableReconciliation"] != null)
						{
							EnableReconciliation = 1 == jWcsConfig.Value<int>("EnableReconciliation");
						}
						// Only positive values replace the interval, so 0 or -3 keeps the current
						// one. The same rule applies to the batch sizes, the index interval, the
						// quota and the processing interval below.
						if (jWcsConfig["ReconciliationInterval"] != null && jWcsConfig.Value<int>("ReconciliationInterval") > 0)
						{
							ReconciliationInterval = jWcsConfig.Value<int>("ReconciliationInterval");
						}
						if (jWcsConfig["ReconciliationBatchSize"] != null && jWcsConfig.Value<int>("ReconciliationBatchSize") > 0)
						{
							ReconciliationBatchSize = jWcsConfig.Value<int>("ReconciliationBatchSize");
						}
						if (jWcsConfig["BuildSearchKeyIndex"] != null)
						{
							BuildSearchKeyIndex = 1 == jWcsConfig.Value<int>("BuildSearchKeyIndex");
						}
						if (jWcsConfig["BuildSearchKeyIndexInterval"] != null && jWcsConfig.Value<int>("BuildSearchKeyIndexInterval") > 0)
						{
							BuildSearchKeyIndexInterval = jWcsConfig.Value<int>("BuildSearchKeyIndexInterval");
						}
						if (jWcsConfig["SearchKeyIndexBatchSize"] != null && jWcsConfig.Value<int>("SearchKeyIndexBatchSize") > 0)
						{
							SearchKeyIndexBatchSize = jWcsConfig.Value<int>("SearchKeyIndexBatchSize");
						}
						if (jWcsConfig["MappedFoldersFilingQuota"] != null && jWcsConfig.Value<int>("MappedFoldersFilingQuota") > 0)
						{
							MappedFoldersFilingQuota = jWcsConfig.Value<int>("MappedFoldersFilingQuota");
						}
						if (jWcsConfig["MappedFoldersOnlineModeProcessingInterval"] != null && jWcsConfig.Value<int>("MappedFoldersOnlineModeProcessingInterval") > 0)
						{
							MappedFoldersOnlineModeProcessingInterval = jWcsConfig.Value<int>("MappedFoldersOnlineModeProcessingInterval");
						}
						if (jWcsConfig["ExcludeEEMessagesFromMappedFolders"] != null)
						{
							try
							{
								ExcludeEEMessagesFromMappedFolders = Convert.ToBoolean(jWcsConfig.Value<string>("ExcludeEEMessagesFromMappedFolders"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["ProcessOtherMailboxLinkedFolders"] != null)
						{
							ProcessOtherMailboxLinkedFolders = jWcsConfig.Value<int>("ProcessOtherMailboxLinkedFolders") == 1;
						}
						if (jWcsConfig["CheckRecipientCountOnSendAndFile"] != null)
						{
							try
							{
								CheckRecipientCountOnSendAndFile = Convert.ToBoolean(jWcsConfig.Value<string>("CheckRecipientCountOnSendAndFile"));
							}
							catch
							{
							}
						}
						if (jWcsConfig["SentFilerCustomHeader"] != null)
						{
							try
							{
								SentFilerCustomHeader = Convert.ToString(jWcsConfig.Value<string>("SentFilerCustomHeader"));
							}
							catch
							{
							}
						}
					}

					if (bLog)
					{
						Log.Debug(string.Format("EnableInboxFiler = {0}", EnableInboxFiler), 0);
						Log.Debug(string.Format("EnableMappedFolder = {0}", EnableMappedFolder), 0);
						Log.Debug(string.Format("CacheMode = {0}", CacheMode), 0);
						Log.Debug(string.Format("EnableMailboxSync = {0}", EnableMailboxSync), 0);
						Log.Debug(string.Format("EnableMailboxSyncSubjectSearch = {0}", EnableMailboxSyncSubjectSearch), 0);
						Log.Debug("ExcludedMessageClasses = " + ExcludedMessageClasses, 0);
						Log.Debug(string.Format("BatchSize = {0}", BatchSize), 0);
						Log.Debug(string.Format("RetryCount = {0}", RetryCount), 0);
						Log.Debug(string.Format("InboxFilerInterval = {0}", InboxFilerInterval), 0);
						Log.Debug(string.Format("InboxFilerTotalBatchSize = {0}", InboxFilerTotalBatchSize), 0);
						Log.Debug(string.Format("MappedFolderInterval = {0}", MappedFolderInterval), 0);
						Log.Debug(string.Format("MailboxSyncInterval = {0}", MailboxSyncInterval), 0);
						Log.Debug(string.Format("DistListRefreshInterval = {0}", DistListRefreshInterval), 0);
						Log.Debug(string.Format("ProcessMappedFoldersOnStartup = {0}", ProcessMappedFoldersOnStartup), 0);
						Log.Debug(string.Format("RegressNumOfDaysInboxFiler = {0}", RegressNumOfDaysInboxFiler), 0);
						Log.Debug(string.Format("RegressNumOfDaysMailboxSync = {0}", RegressNumOfDaysMailboxSync), 0);
						Log.Debug("EnableInboxFilerReprocessMode = " + EnableInboxFilerReprocessMode, 0);
						Log.Debug(string.Format("SyncRecipientsLimit = {0}", SyncRecipientsLimit), 0);
						Log.Debug(string.Format("ClientSideSendAndFile = {0}", ClientSideSendAndFile), 0);
						Log.Debug(string.Format("OutlookSyncWaitInterval = {0}", OutlookSyncWaitInterval), 0);
						// These values are logged only when they differ from their defaults, or,
						// for the flag, when it is off.
						if (SearchKeyIndexBatchSize != DEFAULT_VALUES.SEARCH_KEY_INDEX_BATCH_SIZE)
						{
							Log.Debug("SearchKeyIndexBatchSize = " + SearchKeyIndexBatchSize.ToString(), 0);
						}
						if (BuildSearchKeyIndexInterval != DEFAULT_VALUES.BUILD_SEARCH_KEY_INDEX_INTERVAL)
						{
							Log.Debug("BuildSearchKeyIndexInterval = " + BuildSearchKeyIndexInterval.ToString(), 0);
						}
						if (!BuildSearchKeyIndex)
						{
							Log.Debug("BuildSearchKeyIndex = " + BuildSearchKeyIndex.ToString(), 0);
						}
						if (ReconciliationInterval != DEFAULT_VALUES.RECONCILIATION_INTERVAL_HOURS)
						{
							Log.Debug("ReconciliationInterval = " + ReconciliationInterval.ToString(), 0);
						}
						if (ReconciliationBatchSize != DEFAULT_VALUES.RECONCILIATION_BATCH_SIZE)
						{
							Log.Debug("ReconciliationBatchSize = " + ReconciliationBatchSize.ToString(), 0);
						}
						Log.Debug(string.Format("MappedFoldersFilingQuota = {0}", MappedFoldersFilingQuota), 0);
						if (MappedFoldersOnlineModeProcessingInterval != DEFAULT_VALUES.MAPPED_FOLDERS_ONLINE_MODE_PROCESSING_INTERVAL)
						{
							Log.Debug("MappedFoldersOnlineModeProcessingInterval = " + MappedFoldersOnlineModeProcessingInterval.ToString(), 0);
						}
						Log.Debug(string.Format("ExcludeEEMessagesFromMappedFolders = {0}", ExcludeEEMessagesFromMappedFolders), 0);
						Log.Debug(string.Format("ProcessOtherMailboxLinkedFolders={0}", ProcessOtherMailboxLinkedFolders), 0);
						Log.Debug(string.Format("CheckRecipientCountOnSendAndFile={0}", CheckRecipientCountOnSendAndFile), 0);
						Log.Debug("SentFilerCustomHeader=" + SentFilerCustomHeader, 0);
					}

					// For the tracker pane, the startup mode and initialize flag take effect only
					// through the masked getters, and only while EnableTrackerPane is true.
					if (jTrackerConfig != null)
					{
						if (jTrackerConfig["EnableTrackerPane"] != null)
						{
							EnableTrackerPane = 1 == jTrackerConfig.Value<int>("EnableTrackerPane");
						}
						if (jTrackerConfig["TrackerUrl"] != null)
						{
							string sTrackerUrl = jTrackerConfig.Value<string>("TrackerUrl");
							// An empty or null URL keeps the current one.
							if (!string.IsNullOrEmpty(sTrackerUrl))
							{
								TrackerUrl = sTrackerUrl;
							}
						}
						if (jTrackerConfig["ShowTrackerPaneOnStartup"] != null)
						{
							// Mapped to Always, Never or IfShownBefore as for the work pane, and
							// stored in the raw field.
							_ShowTrackerPaneOnStartup = ConvertToShowWorkPaneEnum(jTrackerConfig.Value<int>("ShowTrackerPaneOnStartup"));
						}
						if (jTrackerConfig["InitializeTrackerPaneOnStartup"] != null)
						{
							_InitializeTrackerPaneOnStartup = 1 == jTrackerConfig.Value<int>("InitializeTrackerPaneOnStartup");
						}
					}

					if (bLog)
					{
						Log.Debug(string.Format("EnableTrackerPane = {0}", EnableTrackerPane), 0);
						Log.Debug("TrackerUrl = " + TrackerUrl, 0);
						Log.Debug(string.Format("_ShowTrackerPaneOnStartup = {0}", _ShowTrackerPaneOnStartup), 0);
						Log.Debug(string.Format("_InitializeTrackerPaneOnStartup = {0}", _InitializeTrackerPaneOnStartup), 0);
					}
				}
			}
			catch (Exception ex)
			{
				// Values assigned before the failure stay in place and later keys keep what they
				// held, so a failing file can leave a mix of its own values and earlier ones.
				WProdCloudLog.PublishException(ExceptionType.Error, ex, "ConfigFileReader.Initialize");
			}
		}

		/// <summary>
		/// Copies mappings into the shared DatabaseMappings, upper-casing both key and value. With
		/// bOverwrite false it adds or replaces entries; with true it clears the dictionary first.
		/// Null or empty input changes nothing, apart from that clearing. Errors are published, not
		/// thrown. For example, {"db1": "prod"} stores "DB1" mapped to "PROD".
		/// </summary>
		public static void UpdateDatabaseMappings(Dictionary<string, string> database_mappings, bool bOverwrite = false)
		{
			try
			{
				if (bOverwrite)
				{
					DatabaseMappings.Clear();
				}

				if (database_mappings != null && 0 < database_mappings.Count)
				{
					foreach (KeyValuePair<string, string> mapping in database_mappings)
					{
						// Pairs with an empty key or an empty value are skipped.
						if (!string.IsNullOrEmpty(mapping.Key) && !string.IsNullOrEmpty(mapping.Value))
						{
							// Keys that differ only in case collapse into one: "db1" followed by
							// "DB1" leaves a single entry holding the later value.
							DatabaseMappings[mapping.Key.ToUpper()] = mapping.Value.ToUpper();
						}
					}
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Error, ex, "ConfigFileReader.UpdateDatabaseMappings");
			}
		}

		/// <summary>
		/// Turns ConfigKeyFormat into attribute IDs by splitting on dots and casting each number,
		/// so "25.26" gives the IDs with values 25 and 26. An empty format, or one whose first part
		/// fails to parse, returns Custom1 and Custom2. A failure after some parts keeps the parts
		/// already read: "25.x" gives only 25, and the error is published as a warning.
		/// </summary>
		public static WSProfileAttributeID[] GetAttributeIDsForConfigKeyFormat()
		{
			List<WSProfileAttributeID> attributeIDs = new List<WSProfileAttributeID>();
			try
			{
				string sConfigKeyFormat = ConfigKeyFormat;
				if (!string.IsNullOrEmpty(sConfigKeyFormat))
				{
					string[] parts = sConfigKeyFormat.Split('.');
					if (parts != null && parts.Length != 0)
					{
						foreach (string part in parts)
						{
							// Convert.ToInt32 throws on non-numeric text such as "x" and on values
							// outside the int range. The cast itself accepts any int, even one
							// that has no name in the enum.
							attributeIDs.Add((WSProfileAttributeID)Convert.ToInt32(part));
						}
					}
				}
			}
			catch (Exception ex)
			{
				WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
			}

			// Used both when the format was empty and when its first part failed.
			if (attributeIDs.Count == 0)
			{
				attributeIDs.Add(Custom1);
				attributeIDs.Add(Custom2);
			}
			return attributeIDs.ToArray();
		}

		/// <summary>
		/// Maps file integers to the enum: 1 is Always, 2 is Never, and every other value,
		/// including 0 and 7, is IfShownBefore.
		/// </summary>
		private static ConfigFileReader.SHOW_WORKPANE_WHEN ConvertToShowWorkPaneEnum(int value)
		{
			switch (value)
			{
				case 1:
					return ConfigFileReader.SHOW_WORKPANE_WHEN.Always;
				case 2:
					return ConfigFileReader.SHOW_WORKPANE_WHEN.Never;
				default:
					return ConfigFileReader.SHOW_WORKPANE_WHEN.IfShownBefore;
			}
		}

		/// <summary>
		/// Sends one JSON object of selected settings through WProdCloudLog.Info. The values are
		/// the effective ones, so LoginOnStartup, EnableSendSecureMessage, ShowWorkPaneOnStartup
		/// and InitializeWorkPaneOnStartup appear after their masking rules. Called only from
		/// Initialize, while the mutex is held.
		/// </summary>
		private static void PrintOptionsToCloud()
		{
			Log.TraceEnter(0);
			// Every value is a string: booleans become "True" or "False" through string.Format,
			// and null strings become "" so each key has a value. The keys reuse the file key
			// names, so EnableClientMatterTagFormat carries LuggageTagFormat.
			Dictionary<string, string> options = new Dictionary<string, string>()
			{
				{ "paint_cycle_count", string.Format("{0}", PaintCycle) },
				{ "paint_interval", string.Format("{0}", PaintInterval) },
				{ "EmailAddressTypeForNewMessage", string.Format("{0}", EmailAddressType) },
				{ "IncludeLuggageTag", string.Format("{0}", IncludeLuggageTag) },
				{ "ConfigKeyFormat", ConfigKeyFormat ?? "" },
				{ "RemoveBCC", string.Format("{0}", RemoveBCC) },
				{ "UseFolderAddresses", string.Format("{0}", UseFolderAddresses) },
				{ "FirmID", FirmID ?? "" },
				{ "ForceFileOnSend", string.Format("{0}", ForceFileOnSend) },
				{ "IgnoreBCCCheck", string.Format("{0}", IgnoreBCCCheck) },
				{ "DisableDefaultSuggestion", string.Format("{0}", DisableDefaultSuggestion) },
				{ "SearchInterval", string.Format("{0}", SearchInterval) },
				{ "DeletePermanently", string.Format("{0}", DeletePermanently) },
				{ "EnableClientMatterTagFormat", string.Format("{0}", LuggageTagFormat) },
				{ "DisplayFilingOptions", string.Format("{0}", FilingToolBarDisplayFilingOptions) },
				{ "DefaultFilingOptions", string.Format("{0}", FilingToolBarDefaultFilingOptions) },
				{ "FolderSuffix", FolderSuffix ?? "" },
				{ "LoginOnStartup", string.Format("{0}", LoginOnStartup) },
				{ "UseClientSideFiling", string.Format("{0}", UseClientSideFiling) },
				{ "EnableEMM", string.Format("{0}", EnableEMM) },
				{ "EnableWorkPane", string.Format("{0}", EnableWorkPane) },
				{ "ShowWorkPaneOnStartup", string.Format("{0}", ShowWorkPaneOnStartup) },
				{ "ShowWorkPaneDelay", string.Format("{0}", ShowWorkPaneDelay) },
				{ "PreloadWorkPane", string.Format("{0}", PreloadWorkPane) },
				{ "InitializeWorkPaneOnStartup", string.Format("{0}", InitializeWorkPaneOnStartup) },
				{ "NotifyDirtyFolder", string.Format("{0}", NotifyDirtyFolder) },
				{ "DisplayRenameOnFiling", string.Format("{0}", DisplayRenameOnFiling) },
				{ "DelayWindowResizeOnStartup", string.Format("{0}", DelayWindowResizeOnStartup) },
				{ "EnableInboxFiler", string.Format("{0}", EnableInboxFiler) },
				{ "EnableMappedFolder", string.Format("{0}", EnableMappedFolder) },
				{ "EnableMailboxSync", string.Format("{0}", EnableMailboxSync) },
				{ "InboxFilerInterval", string.Format("{0}", InboxFilerInterval) },
				{ "MappedFolderInterval", string.Format("{0}", MappedFolderInterval) },
				{ "MailboxSyncInterval", string.Format("{0}", MailboxSyncInterval) },
				{ "ProcessMappedFoldersOnStartup", string.Format("{0}", ProcessMappedFoldersOnStartup) },
				{ "ClientSideSendAndFile", string.Format("{0}", ClientSideSendAndFile) },
				{ "ShowSendOnly", string.Format("{0}", ShowSendOnly) },
				{ "ShowSendAndFile", string.Format("{0}", ShowSendAndFile) },
				{ "RemoveLuggageTagForSendOnly", string.Format("{0}", RemoveLuggageTagForSendOnly) },
				{ "EnableMultiselectSendAndFile", string.Format("{0}", EnableMultiselectSendAndFile) },
				{ "EnableSendSecureMessage", string.Format("{0}", EnableSendSecureMessage) },
				{ "MinimumAttachmentsSize", string.Format("{0}", MinimumAttachmentsSize) },
				{ "ShowPromptOnFolderCreate", string.Format("{0}", ShowPromptOnFolderCreate) },
				{ "OfflineFilingInterval", string.Format("{0}", OfflineFilingInterval) },
				{ "OfflineFilingDelayAfterConnect", string.Format("{0}", OfflineFilingDelayAfterConnect) }
			};

			try
			{
				// Serialized inside this try, so a failure in serializing or sending is logged and
				// does not propagate back into Initialize.
				string sOptions = JsonConvert.SerializeObject(options);
				if (!string.IsNullOrEmpty(sOptions))
				{
					WProdCloudLog.Info(sOptions, true);
				}
			}
			catch (Exception ex)
			{
				Log.Error("An exception catched", ex);
			}
			Log.TraceExit(0);
		}

		/// <summary>
		/// Allow list for workspace view properties and columns loaded from emm_config: Custom1
		/// through Custom30, the description attributes of Custom1 through Custom12 and of Custom29
		/// and Custom30, and six other profile attributes. An attribute added here is accepted both
		/// by the AvailableProperties filter in LoadDefaultValues and by
		/// GetWorkspaceViewGridColumns.
		/// </summary>
		private readonly static List<WSProfileAttributeID> AllowedColumnAttributeIDs = new List<WSProfileAttributeID>{
			WSProfileAttributeID.imProfileCustom1
			,WSProfileAttributeID.imProfileCustom2
			,WSProfileAttributeID.imProfileCustom3
			,WSProfileAttributeID.imProfileCustom4
			,WSProfileAttributeID.imProfileCustom5
			,WSProfileAttributeID.imProfileCustom6
			,WSProfileAttributeID.imProfileCustom7
			,WSProfileAttributeID.imProfileCustom8
			,WSProfileAttributeID.imProfileCustom9
			,WSProfileAttributeID.imProfileCustom10
			,WSProfileAttributeID.imProfileCustom11
			,WSProfileAttributeID.imProfileCustom12
			,WSProfileAttributeID.imProfileCustom13
			,WSProfileAttributeID.imProfileCustom14
			,WSProfileAttributeID.imProfileCustom15
			,WSProfileAttributeID.imProfileCustom16
			,WSProfileAttributeID.imProfileCustom17
			,WSProfileAttributeID.imProfileCustom18
			,WSProfileAttributeID.imProfileCustom19
			,WSProfileAttributeID.imProfileCustom20
			,WSProfileAttributeID.imProfileCustom21
			,WSProfileAttributeID.imProfileCustom22
			,WSProfileAttributeID.imProfileCustom23
			,WSProfileAttributeID.imProfileCustom24
			,WSProfileAttributeID.imProfileCustom25
			,WSProfileAttributeID.imProfileCustom26
			,WSProfileAttributeID.imProfileCustom27
			,WSProfileAttributeID.imProfileCustom28
			,WSProfileAttributeID.imProfileCustom29
			,WSProfileAttributeID.imProfileCustom30
			,WSProfileAttributeID.imProfileCustom1Description
			,WSProfileAttributeID.imProfileCustom2Description
			,WSProfileAttributeID.imProfileCustom3Description
			,WSProfileAttributeID.imProfileCustom4Description
			,WSProfileAttributeID.imProfileCustom5Description
			,WSProfileAttributeID.imProfileCustom6Description
			,WSProfileAttributeID.imProfileCustom7Description
			,WSProfileAttributeID.imProfileCustom8Description
			,WSProfileAttributeID.imProfileCustom9Description
			,WSProfileAttributeID.imProfileCustom10Description
			,WSProfileAttributeID.imProfileCustom11Description
			,WSProfileAttributeID.imProfileCustom12Description
			,WSProfileAttributeID.imProfileCustom29Description
			,WSProfileAttributeID.imProfileCustom30Description
			,WSProfileAttributeID.imProfileSubClass
			,WSProfileAttributeID.imProfileEditDate
			,WSProfileAttributeID.imProfileDefaultSecurity
			,WSProfileAttributeID.imProfileDatabase
			,WSProfileAttributeID.imProfileCreateDate
			,WSProfileAttributeID.imProfileAccessTime
			};
	}
}

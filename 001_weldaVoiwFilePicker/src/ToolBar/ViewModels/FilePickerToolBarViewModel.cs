/*
 * Serves as the view model behind a file picker's toolbar: tooltip and label texts, the
 * search-type list, a fixed table of search keywords, breadcrumb and filter collections, and
 * search-box watermark texts. The constructor sets all of this up from the form type it is given.
 * Offline form types get their own set of watermark texts. A caller assigns ServerInstance after
 * construction and then calls ServerInstanceSwitch, so that the custom-tab description and the
 * Workspaces and Clients captions come from the server. Search text goes through the keyword table
 * (GetSearchTypeKeyWordData, ResultLabel, ClearKeyWordsSearchText) to become breadcrumb labels.
 * Watermarks are built by filling the "{0}" and "{1}" placeholders with a library name taken from
 * the location's "libraries" filter or from the user's preferred database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.ToolBar.Models;
using weldaVo.IWInterfaces;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.ToolBar.ViewModels
{
	/// <summary>
	/// Each notifying property passes its own name as a string literal to SetField, so a property
	/// rename must update that literal as well.
	/// </summary>
	public class FilePickerToolBarViewModel : BindableSource, IFilePickerToolBarViewModel
	{
		/// <summary>
		/// Gets or sets the back tool tip text.
		/// </summary>
		/// <value>
		/// The back tool tip text.
		/// </value>
		private string _backToolTipText = "";
		public string BackToolTipText
		{
			get => _backToolTipText;
			set => SetField(ref _backToolTipText, value, "BackToolTipText");
		}

		/// <summary>
		/// Gets or sets the forward tool tip text.
		/// </summary>
		/// <value>
		/// The forward tool tip text.
		/// </value>
		private string _forwardToolTipText = "";
		public string ForwardToolTipText
		{
			get => _forwardToolTipText;
			set => SetField(ref _forwardToolTipText, value, "ForwardToolTipText");
		}

		/// <summary>
		/// Gets or sets the up tool tip text.
		/// </summary>
		/// <value>
		/// The up tool tip text.
		/// </value>
		private string _upToolTipText = "";
		public string UpToolTipText
		{
			get => _upToolTipText;
			set => SetField(ref _upToolTipText, value, "UpToolTipText");
		}

		/// <summary>
		/// Unlike the SetField-backed properties, this and the other plain auto-properties change
		/// their value without going through SetField.
		/// </summary>
		public string MostRecentSearchText { get; set; }
		[Obsolete]
		public Dictionary<string, string[]> SelectedLibraryFilters { get; set; }
		/// <summary>
		/// Raised by Command_SelectedItem for every item the messenger reports, after any
		/// child-only item has its selection flags adjusted. The item may be null.
		/// </summary>
		public event EventHandler<FilterMenuItemViewModel> NotifyPresenter;

		private string _libraryToolTip;
		public string LibraryToolTip
		{
			get => _libraryToolTip;
			set => SetField(ref _libraryToolTip, value, "LibraryToolTip");
		}

		private bool _showLibraryMenu;
		/// <summary>
		/// Gets or sets a value indicating whether [show menu].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show menu]; otherwise, <c>false</c>.
		/// </value>
		[Obsolete]
		public bool ShowMenu
		{
			get => _showLibraryMenu;
			set => SetField(ref _showLibraryMenu, value, "ShowMenu");
		}

		private bool _showBreadCrumbMenu;
		public bool ShowBreadCrumbMenu
		{
			get => _showBreadCrumbMenu;
			set => SetField(ref _showBreadCrumbMenu, value, "ShowBreadCrumbMenu");
		}

		private bool _showBreadCrumbListBorder;
		public bool ShowBreadCrumbListBorder
		{
			get => _showBreadCrumbListBorder;
			set => SetField(ref _showBreadCrumbListBorder, value, "ShowBreadCrumbListBorder");
		}

		/// <summary>
		/// Gets the command.
		/// </summary>
		/// <value>
		/// The command.
		/// </value>
		public SelectedItemMessenger Command { get; }

		private string _advancedSearchToolTipText = "";
		/// <summary>
		/// Gets or sets the advanced search tool tip text.
		/// </summary>
		/// <value>
		/// The advanced search tool tip text.
		/// </value>
		public string AdvancedSearchToolTipText
		{
			get => _advancedSearchToolTipText;
			set => SetField(ref _advancedSearchToolTipText, value, "AdvancedSearchToolTipText");
		}

		private string _searchByTypeHistoryLabelText = "";
		/// <summary>
		/// Gets or sets the search type history label text.
		/// </summary>
		/// <value>
		/// The search type history label text.
		/// </value>
		public string SearchByTypeHistoryLabelText
		{
			get => _searchByTypeHistoryLabelText;
			set => SetField(ref _searchByTypeHistoryLabelText, value, "SearchByTypeHistoryLabelText");
		}

		private string _searchByTypeHistoryAdvancedSearchLabelText = "";
		/// <summary>
		/// Gets or sets the type of the search by.
		/// </summary>
		/// <value>
		/// The type of the search by.
		/// </value>
		public string SearchByTypeHistoryAdvancedSearchLabelText
		{
			get => _searchByTypeHistoryAdvancedSearchLabelText;
			set => SetField(ref _searchByTypeHistoryAdvancedSearchLabelText, value, "SearchByTypeHistoryAdvancedSearchLabelText");
		}

		private ObservableCollection<IFilePickerToolBarSearchByTypeModel> _searchByTypeData;
		/// <summary>
		/// Gets or sets the search type data.
		/// </summary>
		/// <value>
		/// The search type data.
		/// </value>
		public ObservableCollection<IFilePickerToolBarSearchByTypeModel> SearchByTypeData
		{
			get => _searchByTypeData;
			set => SetField(ref _searchByTypeData, value, "SearchByTypeData");
		}

		private ObservableCollection<IFilePickerToolBarSearchHistoryModel> _searchHistoryData;
		/// <summary>
		/// Gets or sets the search history data.
		/// </summary>
		/// <value>
		/// The search history data.
		/// </value>
		public ObservableCollection<IFilePickerToolBarSearchHistoryModel> SearchHistoryData
		{
			get => _searchHistoryData;
			set => SetField(ref _searchHistoryData, value, "SearchHistoryData");
		}

		private string _noSearchHistoryRecordMessage = "";
		/// <summary>
		/// Gets or sets no search history record label.
		/// </summary>
		/// <value>
		/// The search history label.
		/// </value>
		public string NoSearchHistoryRecordMessage
		{
			get => _noSearchHistoryRecordMessage;
			set => SetField(ref _noSearchHistoryRecordMessage, value, "NoSearchHistoryRecordMessage");
		}

		private string _searchByTextClearRecentSearchesLabel = "";
		/// <summary>
		/// Gets or sets search by text clear recent searches label.
		/// </summary>
		/// <value>
		/// Search by text clear recent searches label.
		/// </value>
		public string SearchByTextClearRecentSearchesLabel
		{
			get => _searchByTextClearRecentSearchesLabel;
			set => SetField(ref _searchByTextClearRecentSearchesLabel, value, "SearchByTextClearRecentSearchesLabel");
		}

		private string _recentSearchesLabelText = "";
		/// <summary>
		/// Gets or sets the recent searches label text.
		/// </summary>
		/// <value>
		/// The recent searches label text.
		/// </value>
		public string RecentSearchesLabelText
		{
			get => _recentSearchesLabelText;
			set => SetField(ref _recentSearchesLabelText, value, "RecentSearchesLabelText");
		}

		private object _selectedSearchByTypeItem;
		/// <summary>
		/// Gets or sets the selected search type item.
		/// </summary>
		/// <value>
		/// The selected search type item.
		/// </value>
		public object SelectedSeachByTypeItem
		{
			get => _selectedSearchByTypeItem;
			set
			{
				SetField(ref _selectedSearchByTypeItem, value, "SelectedSeachByTypeItem");
				// The setter casts the value to IFilePickerToolBarSearchByTypeModel, so any other
				// non-null type throws InvalidCastException. For example, a base text of "Recent
				// Searches" and a DisplayText of "Documents" give "Recent Searches in Documents".
				// Null falls back to the base text alone.
				RecentSearchesLabelText = value != null ? RecentSearchesBaseText + " in " + ((IFilePickerToolBarSearchByTypeModel)value).DisplayText : RecentSearchesBaseText;
			}
		}

		private string _searchText;
		/// <summary>
		/// Gets or sets the search text.
		/// </summary>
		/// <value>
		/// The search text.
		/// </value>
		public string SearchText
		{
			get => _searchText;
			set => SetField(ref _searchText, value, "SearchText");
		}

		/// <summary>
		/// Set once in the constructor. It must be set before SelectedSeachByTypeItem, because that
		/// setter builds RecentSearchesLabelText from it.
		/// </summary>
		public string RecentSearchesBaseText { get; set; }

		private ObservableCollection<IFilePickerToolBarBreadCrumbModel> _breadCrumbData;
		/// <summary>
		/// Gets or sets the bread crumb data.
		/// </summary>
		/// <value>
		/// The bread crumb data.
		/// </value>
		public ObservableCollection<IFilePickerToolBarBreadCrumbModel> BreadCrumbData
		{
			get => _breadCrumbData;
			set => SetField(ref _breadCrumbData, value, "BreadCrumbData");
		}

		private ObservableCollection<FilterMenuItemViewModel> _filters;
		/// <summary>
		/// Gets or sets the filters.
		/// </summary>
		/// <value>
		/// The filters.
		/// </value>
		public ObservableCollection<FilterMenuItemViewModel> Filters
		{
			get => _filters;
			set => SetField(ref _filters, value, "Filters");
		}

		private string _libraryText;
		/// <summary>
		/// Gets or sets the library text.
		/// </summary>
		/// <value>
		/// The library text.
		/// </value>
		public string SelectedLibrariesText
		{
			get => _libraryText;
			set => SetField(ref _libraryText, value, "SelectedLibrariesText");
		}

		private string _selectedLibraryTitle;
		public string SelectedLibraryTitle
		{
			get => _selectedLibraryTitle;
			set => SetField(ref _selectedLibraryTitle, value, "SelectedLibraryTitle");
		}

		private ObservableCollection<IFilePickerToolBarBreadCrumbTreeViewItemModel> _breadCrumbTreeViewData;
		public ObservableCollection<IFilePickerToolBarBreadCrumbTreeViewItemModel> BreadCrumbTreeViewData
		{
			get => _breadCrumbTreeViewData;
			set => SetField(ref _breadCrumbTreeViewData, value, "BreadCrumbTreeViewData");
		}

		private string _searchByTextUserLabelText = "";
		/// <summary>
		/// Gets or sets the type of the search by text user.
		/// </summary>
		/// <value>
		/// The type of the search by text user.
		/// </value>
		public string SearchByTextUserLabelText
		{
			get => _searchByTextUserLabelText;
			set => SetField(ref _searchByTextUserLabelText, value, "SearchByTextUserLabelText");
		}

		/// <summary>
		/// Filled once in the constructor and read by every keyword lookup. Each search type has
		/// exactly one IsDefault entry, and GetSearchTypeKeyWordDefaultData returns null unless it
		/// finds exactly one.
		/// </summary>
		public List<IFilePickerToolBarSearchTypeKeyWordModel> SearchTypeKeyWordData { get; set; }

		/// <summary>
		/// Gets or sets the index of the clicked.
		/// </summary>
		/// <value>
		/// The index of the clicked.
		/// </value>
		public int ClickedIndex { get; set; } = -1;

		/// <summary>
		/// Search view Event ID
		/// </summary>
		public string SearchEventId { get; set; } = string.Empty;


		/// <summary>
		/// Online watermark templates. Most use "{0}" for a library or location name, and the
		/// Clients template also uses "{1}". The constructor overwrites the base templates for
		/// offline forms, which is allowed because readonly fields can still be assigned inside the
		/// constructor.
		/// </summary>
		private readonly string _baseDocumentWaterMarkText = LocalizableResources.SEARCH_BAR_WATERMARK_DOC_DB;
		private readonly string _noLibraryDocumentWaterMarkText = LocalizableResources.NO_LIBRARY_DOCUMENT_WATERMARK_TEXT;
		private readonly string _baseFolderWaterMarkText = LocalizableResources.SEARCH_BAR_WATERMARK_FOLDERS_DB;
		private readonly string _noLibraryFoldertWaterMarkText = LocalizableResources.ADVANCED_SEARCH_FOLDERS;
		private readonly string _baseWorkSpacesWaterMarkText = LocalizableResources.SEARCH_BAR_WATERMARK_WORKSPACES_DB;
		private readonly string _noLibraryWorkSpacesWaterMarkText = LocalizableResources.SEARCH_BAR_WATERMARK_WORKSPACES;
		private readonly string _baseWorkSpacesClientWaterMarkText = LocalizableResources.SEARCH_BAR_WATERMARK_WORKSPACES_DB_NO_TITLE;
		private readonly string _baseClientsWaterMarkText = LocalizableResources.SEARCH_BAR_SEARCH_CLIENTS_IN;
		private readonly string _noLibraryClientsWaterMarkText = LocalizableResources.SEARCH_BAR_SEARCH_CLIENTS_NOT_IN;
		private readonly string _baseEmailsWaterMarkText = LocalizableResources.SUBJECT_BASE_EMAIL_WATERMARK_TEXT_IN;
		private readonly string _noLibraryEmailsWaterMarkText = LocalizableResources.SUBJECT_BASE_EMAIL_WATERMARK_TEXT;
		private readonly string _baseDocsEmailsWaterMarkText = LocalizableResources.TITLE_SUBJECT_SEARCH_THE_NAMES_OF_DOCS_EMAILS_IN;
		private readonly string _noLibraryDocsEmailsWaterMarkText = LocalizableResources.TITLE_SUBJECT_SEARCH_THE_NAMES_OF_DOCS_EMAILS;

		// Offline 
		private readonly string _offlineBaseDocumentWaterMarkText = LocalizableResources.OFFLINE_SEARCH_BAR_WATERMARK_DOC;
		/// <summary>
		/// Offline replacements for the base templates. There are no offline counterparts for the
		/// no-library texts, so those stay the same in both modes.
		/// </summary>
		private readonly string _offlineBaseFolderWaterMarkText = LocalizableResources.OFFLINE_SEARCH_BAR_WATERMARK_FOLDERS;
		private readonly string _offlineBaseWorkSpacesWaterMarkText = LocalizableResources.OFFLINE_SEARCH_BAR_WATERMARK_WORKSPACES;
		private readonly string _offlineBaseWorkSpacesClientWaterMarkText = LocalizableResources.OFFLINE_SEARCH_BAR_WATERMARK_WORKSPACE_NO_TITLE;
		private readonly string _offlineBaseClientsWaterMarkText = LocalizableResources.SEARCH_CLIENTS_LOCALLY;
		private readonly string _offlineBaseEmailsWaterMarkText = LocalizableResources.SUBJECT_SEARCH_THE_SUBJECTS_OF_EMAILS_LOCALLY;
		private readonly string _offlineBaseDocsEmailsWaterMarkText = LocalizableResources.TITLE_SUBJECT_SEARCH_THE_NAMES_OF_DOCS_AND_EMAILS_LOCALLY;

		/// <summary>
		/// Not readonly, because the AdvancedSearchButtonText setter writes through this field.
		/// </summary>
		private string _advancedSearchButtonText = LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_LABEL;
		/// <summary>
		/// Read from a new FilePickerConfiguration once per instance. It decides whether Clients is
		/// offered and whether a custom-tab description is looked up.
		/// </summary>
		private readonly bool _isCustomTabEnabled = new FilePickerConfiguration().IsCustomTabEnabled;
		/// <summary>
		/// Popup offsets picked in the constructor: 180 when the alignment value reads "1", and 0
		/// for any other value.
		/// </summary>
		private const double searchTypePopUpHorizontalOffsetZeroDefault = 0;
		private const double searchTypePopUpHorizontalOffsetDefault = 180;


		/// <summary>
		/// Assigning this property does nothing else on its own. ServerInstanceSwitch has to be
		/// called afterwards to refresh the custom-tab description and the captions that depend on
		/// the server.
		/// </summary>
		public IWWeldaVoServer ServerInstance { get; set; }


		/// <summary>
		/// Gets or sets the selected search type popup alignment
		/// </summary>
		/// <value>
		/// The searchtype popup offset
		/// </value>
		private double _searchTypePopUpHorizontalOffset = searchTypePopUpHorizontalOffsetDefault;

		/// <summary>
		/// Initialised to 180 by the field initializer. The constructor always replaces it with 180
		/// or 0, depending on the alignment value.
		/// </summary>
		public double SearchTypePopUpHorizontalOffset
		{
			get => _searchTypePopUpHorizontalOffset;
			set => SetField(ref _searchTypePopUpHorizontalOffset, value, "SearchTypePopUpHorizontalOffset");
		}

		/// <summary>
		/// Creates the instance.
		/// </summary>
		/// <returns></returns>
		public static IFilePickerToolBarViewModel CreateInstance(IWEnumFormType formType)
		{
			// Factory that hands back the interface type. Like the constructor, it leaves
			// ServerInstance unset.
			return new FilePickerToolBarViewModel(formType);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilePickerToolBarViewModel"/> class.
		/// </summary>
		public FilePickerToolBarViewModel(IWEnumFormType formType)
		{
			// Stored first, because SetSearchByTypeData and the offline check below both branch on
			// it.
			_formType = formType;
			// ServerInstance cannot have been assigned yet inside the constructor, so this always
			// yields an empty string. The real value arrives in ServerInstanceSwitch.
			_customTabDescription = GetCustomTabDescription(ServerInstance, _isCustomTabEnabled);
			RecentSearchesBaseText = LocalizableResources.tooltipRecentSearches;
			// Assigned directly rather than through SelectedSeachByTypeItem, because nothing is
			// selected yet.
			RecentSearchesLabelText = RecentSearchesBaseText;

			BackToolTipText = LocalizableResources.Back;
			ForwardToolTipText = LocalizableResources.Forward;
			UpToolTipText = LocalizableResources.NATIVE_FILE_PICKER_UP_LABEL;
			AdvancedSearchToolTipText = LocalizableResources.ADVANCED_SEARCH_ADVANCED_SEARCH;
			SearchByTypeHistoryLabelText = LocalizableResources.NATIVE_FILE_PICKER_SEARCH_BY_TYPE_LABEL;
			SearchByTypeHistoryAdvancedSearchLabelText = LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_SEARCH_LABEL;
			NoSearchHistoryRecordMessage = LocalizableResources.NATIVE_FILE_PICKER_SEARCH_HISTORY_RECORD_LABEL;
			SearchByTextClearRecentSearchesLabel = LocalizableResources.SEARCH_RESULTS_CLEAR_REC_SEARCH;
			SearchByTextUserLabelText = LocalizableResources.NATIVE_FILE_PICKER_SEARCH_AUTHOR_OPERATOR_LABEL;

			// Writes the backing field without notification. The offline branch below may replace
			// Visible with Collapsed.
			_advancedSearchSearchTypeSectionVisibility = Visibility.Visible;

			SearchByTypeData = new ObservableCollection<IFilePickerToolBarSearchByTypeModel>();
			Filters = new ObservableCollection<FilterMenuItemViewModel>();
			SelectedLibraryFilters = new Dictionary<string, string[]>();
			// The handler is subscribed here for the lifetime of this view model, and every
			// messenger selection is routed through Command_SelectedItem.
			Command = new SelectedItemMessenger();
			Command.SelectedItem += Command_SelectedItem;

			// Runs with the default caller type, OpenFormFromUI. Its final relabel step returns
			// early because ServerInstance is still null here.
			SetSearchByTypeData();
			BreadCrumbData = new ObservableCollection<IFilePickerToolBarBreadCrumbModel>();
			BreadCrumbTreeViewData = new ObservableCollection<IFilePickerToolBarBreadCrumbTreeViewItemModel>();
			SearchHistoryData = new ObservableCollection<IFilePickerToolBarSearchHistoryModel>();

			// Generate Search Type Key Words List
			SearchTypeKeyWordData = new List<IFilePickerToolBarSearchTypeKeyWordModel>();

			// Documents
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Documents,
				KeyWord = "title:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_TITLE,
				IsDefault = true
			});

			// Inside each search type, the entries are scanned in the order they were added. The
			// first prefix that matches wins in ResultLabel, and matching ignores case, so
			// "TITLE:abc" matches "title:".
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Documents,
				KeyWord = "keyword:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_KEYWORD_LABEL
			});
			// "@" and "#" are one-character prefixes. A document search such as "@smith" is
			// labelled with the author label plus ": smith".
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Documents,
				KeyWord = "@",
				Label = $"@{LocalizableResources.NATIVE_FILE_AUTHOR_OPERATOR_LABEL}"
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Documents,
				KeyWord = "#",
				Label = $"# {LocalizableResources.TOOLTIP_DOCNUM}"
			});

			// Emails
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Emails,
				KeyWord = "subject:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_SUBJECT,
				IsDefault = true
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Emails,
				KeyWord = "keyword:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_KEYWORD_LABEL
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Emails,
				KeyWord = "fr:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_FROM
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Emails,
				KeyWord = "to:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_TO
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Emails,
				KeyWord = "#",
				Label = $"# {LocalizableResources.TOOLTIP_DOCNUM}"
			});

			// Docs And Emails
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Docs_And_Emails,
				KeyWord = "title:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_TITLE_SUBJECT_LABEL,
				IsDefault = true
			});

			// Docs_And_Emails reuses the "title:" keyword but pairs it with a combined
			// title/subject label, so the same prefix gives a different breadcrumb label per
			// search type.
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Docs_And_Emails,
				KeyWord = "keyword:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_KEYWORD_LABEL
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Docs_And_Emails,
				KeyWord = "@",
				Label = $"@{LocalizableResources.NATIVE_FILE_AUTHOR_OPERATOR_F_BY_LABEL}"
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Docs_And_Emails,
				KeyWord = "#",
				Label = $"# {LocalizableResources.TOOLTIP_DOCNUM}"
			});

			// Folders
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Folders,
				KeyWord = "",
				Label = LocalizableResources.NATIVE_FILE_PICKER_ADVANCED_FOLDER_NAME_LABEL,
				IsDefault = true
			});

			// Workspaces
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Workspaces,
				KeyWord = "title:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_TITLE,
				IsDefault = true
			});
			// Folders and Clients each have a single entry with an empty keyword. The Length > 0
			// checks in the prefix loops skip these entries, so they are reached only through the
			// KeyWord == "" lookup and the default lookup.
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Workspaces,
				KeyWord = "keyword:",
				Label = LocalizableResources.NATIVE_FILE_PICKER_KEYWORD_LABEL
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Workspaces,
				KeyWord = "description:",
				Label = LocalizableResources.TOOLTIP_DESCRIPTION
			});
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Workspaces,
				KeyWord = "@",
				Label = $"@{LocalizableResources.TOOLTIP_OWNER}"
			});

			//Clients
			SearchTypeKeyWordData.Add(new FilePickerToolBarSearchTypeKeyWordModel()
			{
				SearchType = SearchType.Clients,
				KeyWord = "",
				Label = LocalizableResources.TOOLTIP_DESCRIPTION,
				IsDefault = true
			});

			// Update Search Box Water Mark Text
			if (_formType == IWEnumFormType.FormType_Open_Offline || _formType == IWEnumFormType.FormType_Save_Offline)
			{
				// Only the online base templates are swapped. The no-library texts stay as they
				// were, so an offline form with no library still shows the online no-library
				// wording.
				_baseDocumentWaterMarkText = _offlineBaseDocumentWaterMarkText;
				_baseFolderWaterMarkText = _offlineBaseFolderWaterMarkText;
				_baseWorkSpacesWaterMarkText = _offlineBaseWorkSpacesWaterMarkText;
				_baseWorkSpacesClientWaterMarkText = _offlineBaseWorkSpacesClientWaterMarkText;
				_baseClientsWaterMarkText = _offlineBaseClientsWaterMarkText;
				_baseEmailsWaterMarkText = _offlineBaseEmailsWaterMarkText;
				_baseDocsEmailsWaterMarkText = _offlineBaseDocsEmailsWaterMarkText;

				// Set the visibility as well
				_advancedSearchSearchTypeSectionVisibility = Visibility.Collapsed;
			}

			// Update the members for drop down alignment
			string registryValue = FilePickerDataServiceBase.ReadWindowsMenuDropAlignment();
			// Only the exact string "1" selects the 180 offset. Null, empty, or any other value
			// gives 0.
			if (registryValue == "1")
			{
				SearchTypePopUpHorizontalOffset = searchTypePopUpHorizontalOffsetDefault;
			}
			else
			{
				SearchTypePopUpHorizontalOffset = searchTypePopUpHorizontalOffsetZeroDefault;
			}
		}
		/// <summary>
		/// Call this after ServerInstance changes. The custom-tab description is recomputed even
		/// when the server is null (it then becomes empty), but the captions are left alone in that
		/// case.
		/// </summary>
		public void ServerInstanceSwitch()
		{
			_customTabDescription = GetCustomTabDescription(ServerInstance, _isCustomTabEnabled);

			if (ServerInstance == null)
				return;
			ServerSwitchSetSearchByTypeText();
		}

		/// <summary>
		/// Rebuilds the search-type list in place. For example, with FormType_Open from a work
		/// session the list is Documents, Emails, Docs &amp; Emails, Folders and Workspaces, plus
		/// Clients when the custom tab is on. From the UI the same form gets Documents, Folders and
		/// Workspaces (plus Clients). FormType_Save_Offline gets Workspaces only, and
		/// FormType_Browse gets Folders and Workspaces.
		/// </summary>
		private void SetSearchByTypeData(OpenFormCallerType openFormCallerType = OpenFormCallerType.OpenFormFromUI)
		{
			if (SearchByTypeData == null)
			{
				SearchByTypeData = new ObservableCollection<IFilePickerToolBarSearchByTypeModel>();
			}

			// The collection is cleared and refilled rather than replaced, so anything bound to
			// the existing instance sees the change.
			SearchByTypeData.Clear();
			// In the work-session branch, only FormType_Open adds entries here. Every other form
			// type adds nothing before the shared block below.
			if (openFormCallerType == OpenFormCallerType.OpenFormFromWorkSession)
			{
				if (_formType == IWEnumFormType.FormType_Open)
				{
					SearchByTypeData.Add(new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Documents, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL, ImageSourceUrl = "../images/DocumentTextPage.png" });
					SearchByTypeData.Add(new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Emails, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_EMAILS_LABEL, ImageSourceUrl = "../images/Email.png" });
					SearchByTypeData.Add(new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Docs_And_Emails, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_DOCS_EMAILS_LABEL, ImageSourceUrl = "../images/DocAndEmails.png" });
				}
			}
			else if (_formType != IWEnumFormType.FormType_Browse && _formType != IWEnumFormType.libOpenIDMFolderPickerOffline && _formType != IWEnumFormType.FormType_Save_Offline)
			{
				// The UI path adds Documents for every form type except browse, offline folder
				// picking, and offline save.
				SearchByTypeData.Add(new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Documents, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL, ImageSourceUrl = "../images/DocumentTextPage.png" });
			}

			// Offline open and save forms get Workspaces alone. All other forms get Folders and
			// Workspaces, and Clients when the custom tab is enabled.
			if (_formType == IWEnumFormType.FormType_Open_Offline || _formType == IWEnumFormType.FormType_Save_Offline)
			{
				SearchByTypeData.Add(new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Workspaces, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, ImageSourceUrl = "../images/Matter.png" });
			}
			else
			{
				SearchByTypeData.Add(new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Folders, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL, ImageSourceUrl = "../images/Folder.png" });
				SearchByTypeData.Add(new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Workspaces, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, ImageSourceUrl = "../images/Matter.png" });
				if (_isCustomTabEnabled)
				{
					SearchByTypeData.Add(new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Clients, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_CLIENTS_LABEL, ImageSourceUrl = "../images/Client24.png" });
				}
			}
			// Applies the server captions to the new Workspaces and Clients entries. This is a
			// no-op until ServerInstance with Captions is available.
			ServerSwitchSetSearchByTypeText();
		}

		/// <summary>
		/// Handles the SelectedItem event of the Command control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="FilterMenuItemViewModel"/> instance containing the event data.</param>
		private void Command_SelectedItem(object sender, FilterMenuItemViewModel e)
		{
			// Only child-only items are changed. A multi-select item becomes selected. A
			// single-select item is marked through its radio flag and has IsSelected cleared.
			// Other items, and null, pass through unchanged.
			if (e != null && e.IsChildOnly)
			{
				if (!e.IsSingleSelect)
				{
					e.IsSelected = true;
				}
				else
				{
					e.IsRadioButtonSelected = true;
					e.IsSelected = false;
				}
			}
			// Forwarded whether or not the item was changed. The null-conditional call skips
			// raising the event when there are no subscribers.
			NotifyPresenter?.Invoke(sender, e);
		}

		/// <summary>
		/// Rebuilds the search type list for the given caller type.
		/// </summary>
		public void ToolBarOpenFormViewModel(OpenFormCallerType openFormType)
		{
			// Has the same effect as SetSearchByTypeData with an explicit caller type, which
			// clears and repopulates SearchByTypeData.
			SetSearchByTypeData(openFormType);
		}

		/// <summary>
		/// Returns the table entry for a search type and keyword, or null when there is no match or
		/// more than one. Folders and Clients ignore the keyword passed in and always look up their
		/// empty-keyword entry.
		/// </summary>
		public IFilePickerToolBarSearchTypeKeyWordModel GetSearchTypeKeyWordData(SearchType searchType, string keyWord)
		{
			List<IFilePickerToolBarSearchTypeKeyWordModel> list;
			if (searchType == SearchType.Folders || searchType == SearchType.Clients)
			{
				list = SearchTypeKeyWordData.Where(a => a.SearchType == searchType && a.KeyWord == "").ToList();
			}
			else
			{
				list = SearchTypeKeyWordData.Where(a => a.SearchType == searchType && a.KeyWord == keyWord).ToList();
			}

			// This means exactly one match. Duplicates are treated the same as no match and give
			// null.
			if (list.Count > 0 && list.Count <= 1)
			{
				return list[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns every entry for the type, in table order. For an unknown type it returns an
		/// empty list.
		/// </summary>
		public List<IFilePickerToolBarSearchTypeKeyWordModel> GetSearchTypeKeyWordData(SearchType searchType)
		{
			return SearchTypeKeyWordData.Where(a => a.SearchType == searchType).ToList();
		}

		/// <summary>
		/// Returns the single IsDefault entry for the type. For example, Documents gives the
		/// "title:" entry and Folders gives the empty-keyword entry.
		/// </summary>
		public IFilePickerToolBarSearchTypeKeyWordModel GetSearchTypeKeyWordDefaultData(SearchType searchType)
		{
			List<IFilePickerToolBarSearchTypeKeyWordModel> list = SearchTypeKeyWordData.Where(a => a.SearchType == searchType && a.IsDefault == true).ToList();
			if (list.Count > 0 && list.Count <= 1)
			{
				return list[0];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Generates the bread crum search result label.
		/// </summary>
		/// <param name="searchType">Type of the search.</param>
		/// <param name="searchText">The search text.</param>
		/// <returns>Formatted string</returns>
		public string GenerateBreadCrumbSearchResultLabel(SearchType searchType, string searchText)
		{
			// Search types not listed in the switch leave the label as an empty string.
			string formattedString = "";
			switch (searchType)
			{
				case SearchType.Documents:
				case SearchType.Emails:
				case SearchType.Docs_And_Emails:
				case SearchType.Workspaces:
					formattedString = ResultLabel(searchType, searchText);
					break;
				case SearchType.Folders:
				case SearchType.Clients:
					formattedString = ClientsFoldersResultLabel(searchType, searchText);
					break;
			}

			return formattedString;
		}

		/// <summary>
		/// Turns raw search text into a breadcrumb label. Null, empty, and email-keyword text are
		/// returned as-is. A matching prefix of this type gives its label plus the remaining text.
		/// Otherwise, keywords from any type are stripped and the default label is prepended.
		/// </summary>
		private string ResultLabel(SearchType searchType, string searchText)
		{
			List<IFilePickerToolBarSearchTypeKeyWordModel> data = GetSearchTypeKeyWordData(searchType);

			if (string.IsNullOrEmpty(searchText))
			{
				return searchText;
			}

			// When the common helper reports true for this text and type, the text is returned
			// unchanged and no keyword label is added.
			if (FilePickerViewModelCommon.IsEmailSearchKeyWord(searchText, searchType))
			{
				return searchText;
			}

			// SearchTypeKeyWordData is null then no work here
			if (data == null || data.Count <= 0)
			{
				return searchText;
			}

			foreach (var item in data)
			{
				// The length check comes before Substring, so a keyword longer than the text is
				// skipped instead of throwing. For example, "title:" against "ti" is skipped.
				if (item.KeyWord.Length > 0 && item.KeyWord.Length <= searchText.Length && searchText.Substring(0, item.KeyWord.Length).ToUpper() == item.KeyWord.ToUpper())
				{
					// For example, "keyword:tax" with Documents gives the keyword label plus ":
					// tax". The matched prefix is removed with string.Replace.
					return item.Label + ": " + searchText.Replace(searchText.Substring(0, item.KeyWord.Length), "");
				}
			}

			// This searches the whole table, not just this type. For example, with Documents,
			// "subject:x" has no Documents match but is stripped to "x" here, and then gets the
			// Documents default label.
			string rawText = ClearKeyWordsSearchText(searchText);
			if (GetSearchTypeKeyWordDefaultData(searchType) == null)
			{
				return searchText;
			}

			// The default label is used when no prefix of this type matched. For example, "report"
			// with Workspaces gives the title label plus ": report".
			return GetSearchTypeKeyWordDefaultData(searchType).Label + ": " + rawText;
		}

		/// <summary>
		/// Clears the key words search text.
		/// </summary>
		/// <param name="searchText">The search text.</param>
		/// <returns>Cleared key words search text</returns>
		private string ClearKeyWordsSearchText(string searchText)
		{
			// Goes through every type's keywords in table order and removes the first prefix that
			// matches, ignoring case. Empty keywords are skipped, and text with no match comes
			// back unchanged. Throws if searchText is null.
			foreach (var item in SearchTypeKeyWordData)
			{
				if (item.KeyWord.Length > 0 && item.KeyWord.Length <= searchText.Length && searchText.Substring(0, item.KeyWord.Length).ToUpper() == item.KeyWord.ToUpper())
				{
					return searchText.Replace(searchText.Substring(0, item.KeyWord.Length), "");
				}
			}

			return searchText;
		}

		/// <summary>
		/// Folders and Clients always use their single default label. Any leading keyword belonging
		/// to another type is stripped first, so with Folders, "title:abc" becomes the folder-name
		/// label plus ": abc".
		/// </summary>
		private string ClientsFoldersResultLabel(SearchType searchType, string searchText)
		{
			if (string.IsNullOrEmpty(searchText))
			{
				return searchText;
			}

			// SearchTypeKeyWordData is null then no work here
			if (SearchTypeKeyWordData == null || SearchTypeKeyWordData.Count <= 0)
			{
				return searchText;
			}

			if (GetSearchTypeKeyWordDefaultData(searchType) == null)
			{
				return searchText;
			}

			string searchTypeLabel = GetSearchTypeKeyWordDefaultData(searchType).Label;

			foreach (var item in SearchTypeKeyWordData)
			{
				// The Clients and Folders entries are excluded here, but their keywords are empty
				// and would be skipped anyway.
				if (item.SearchType != SearchType.Clients && item.SearchType != SearchType.Folders && item.KeyWord.Length > 0 && item.KeyWord.Length <= searchText.Length && searchText.Substring(0, item.KeyWord.Length).ToUpper() == item.KeyWord.ToUpper())
				{
					return searchTypeLabel + ": " + searchText.Replace(searchText.Substring(0, item.KeyWord.Length), "");
				}
			}

			// If no keyword prefix is found, the whole text follows the label.
			return searchTypeLabel + ": " + searchText;
		}

		/// <summary>
		/// Sets the default selected search type.
		/// </summary>
		/// <returns></returns>
		public SearchType SetDefaultSelectedSearchType()
		{
			// Keeps an existing selection and returns its type. Otherwise it assigns a new model,
			// which is not taken from SearchByTypeData, and that assignment also updates
			// RecentSearchesLabelText.
			if (SelectedSeachByTypeItem != null)
			{
				return ((IFilePickerToolBarSearchByTypeModel)SelectedSeachByTypeItem).Value;
			}

			// In Outlook, FormType_Open defaults to Documents and every other form defaults to
			// Workspaces.
			if (IsInOutLook)
			{
				if (_formType == IWEnumFormType.FormType_Open)
				{
					SelectedSeachByTypeItem = new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Documents, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL, ImageSourceUrl = "../images/DocumentTextPage.png" };
					return SearchType.Documents;
				}

				SelectedSeachByTypeItem = new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Workspaces, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, ImageSourceUrl = "../images/Matter.png" };
				return SearchType.Workspaces;
			}
			else
			{
				// Outside Outlook, every form except browse defaults to Documents, and browse
				// defaults to Folders.
				if (_formType != IWEnumFormType.FormType_Browse)
				{
					SelectedSeachByTypeItem = new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Documents, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL, ImageSourceUrl = "../images/DocumentTextPage.png" };
					return SearchType.Documents;
				}
				
				SelectedSeachByTypeItem = new FilePickerToolBarSearchByTypeModel() { Value = SearchType.Folders, DisplayText = LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL, ImageSourceUrl = "../images/Folder.png" };
				return SearchType.Folders;
			}
		}

		/// <summary>
		/// Static, so it is read once for the type. Used whenever no specific watermark applies.
		/// </summary>
		private static readonly string _searchTextBoxWaterMarkDefaultText = LocalizableResources.SEARCH_BAR_WATERMARK_ALL_ITEMS;

		public string GenerateSearchTextBoxWaterMarkText(SearchType searchType, IWWeldaVoServer serverInstince, object location)
		{
			// Sends each search type to its own watermark builder. Emails and Docs_And_Emails have
			// builders only for FormType_Open. For other forms they break out of the switch and
			// get the default text, as do unlisted types.
			switch (searchType)
			{
				case SearchType.Documents:
					return GenerateSearchTextBoxDocumentsWaterMarkText(serverInstince, location);
				case SearchType.Folders:
					return GenerateSearchTextBoxFoldersWaterMarkText(serverInstince, location);
				case SearchType.Workspaces:
					return GenerateSearchTextBoxWorkSpacesWaterMarkText(serverInstince, location);
				case SearchType.Clients:
					return GenerateSearchTextBoxClientsWaterMarkText(serverInstince, location);
				case SearchType.Emails:
					if (_formType == IWEnumFormType.FormType_Open)
					{
						return GenerateSearchTextBoxEmailsWaterMarkText(serverInstince, location);
					}
					break;
				case SearchType.Docs_And_Emails:
					if (_formType == IWEnumFormType.FormType_Open)
					{
						return GenerateSearchTextBoxDocsEmailsWaterMarkText(serverInstince, location);
					}
					break;
				// Else default code will be skipped 
			}

			return _searchTextBoxWaterMarkDefaultText;
		}

		private static string GetLibrary(object location, IWWeldaVoServer serverInstince)
		{
			// Resolves the name to show in a watermark. A location with exactly one selected
			// library gives that name, and several give a comma-joined list. Otherwise it returns
			// the user's preferred database when a login user exists and the name is non-empty,
			// and an empty string in every other case.
			var defaultLibrary = FilePickerDataServiceBase.UserPreferredDatabase(serverInstince);
			// Only IFilePickerContainer locations have filters. Any other location, including
			// null, goes straight to the preferred-database fallback.
			if (location is IFilePickerContainer c)
			{
				HashSet<string> selectedLibraries = GetSelectedDatabases(c.SelectedFilters);
				if (selectedLibraries != null && selectedLibraries.Count == 1)
				{
					return selectedLibraries.First();
				}
				else if (selectedLibraries != null && selectedLibraries.Count > 1)
				{
					return GenerateSelectedDatabasesText(selectedLibraries);
				}
			}

			if (serverInstince?.LoginUser != null && !string.IsNullOrEmpty(defaultLibrary))
			{
				return defaultLibrary;
			}
			return string.Empty;
		}

		private static HashSet<string> GetSelectedDatabases(Dictionary<string, string[]> selectedFilters)
		{
			// Reads only the "libraries" key. A null dictionary, a missing key, or a null or empty
			// array gives an empty set, never null. Duplicate names collapse because a HashSet is
			// used.
			var selectedLibraries = new HashSet<string>();
			if (selectedFilters == null || !selectedFilters.ContainsKey("libraries"))
			{
				return selectedLibraries;
			}

			string[] libraryArray = selectedFilters["libraries"];
			if (libraryArray is null || libraryArray.Length == 0)
			{
				return selectedLibraries;
			}

			foreach (string library in libraryArray)
			{
				selectedLibraries.Add(library);
			}

			return selectedLibraries;
		}

		private static string GenerateSelectedDatabasesText(HashSet<string> selectedLibraries)
		{
			// Joins the names with ", ". For example, {"A", "B"} gives "A, B". The order follows
			// HashSet enumeration, which is not guaranteed to match the order of the source array.
			string formattedText = string.Empty;

			if (selectedLibraries == null || selectedLibraries.Count == 0)
			{
				// An empty or null set returns this fixed English text rather than a localized
				// resource.
				return "selected Libraries";
			}

			foreach (var item in selectedLibraries)
			{
				if (string.IsNullOrEmpty(formattedText))
				{
					formattedText = item;
				}
				else
				{
					formattedText = formattedText + ", " + item;
				}
			}
			return formattedText;
		}

		private string GenerateSearchTextBoxDocumentsWaterMarkText(IWWeldaVoServer serverInstince, object location)
		{
			// When the location has no IWObject, or its object type is not a database,
			// my-documents, recent, user folder or NRT folder, the result is the library template,
			// or the no-library text when the library is empty.
			string defaultLibrary = GetLibrary(location, serverInstince);
			IWObject iwObject = (location as IFilePickerContainer)?.WObject;

			if (iwObject is null)
			{
				return defaultLibrary != "" ? _baseDocumentWaterMarkText.Replace("{0}", defaultLibrary) : _noLibraryDocumentWaterMarkText;
			}

			if (iwObject.ObjectType != WSTypes.WS_DATABASE && iwObject.ObjectType != WSTypes.WS_MYDOCUMENT && iwObject.ObjectType != WSTypes.WS_RECENTLOGIN && iwObject.ObjectType != WSTypes.WS_USERFOLDER && iwObject.ObjectType != WSTypes.WS_NRTFOLDER)
			{
				return defaultLibrary != "" ? _baseDocumentWaterMarkText.Replace("{0}", defaultLibrary) : _noLibraryDocumentWaterMarkText;
			}

			// For those container types the location's own Name fills "{0}" instead of the
			// resolved library.
			return _baseDocumentWaterMarkText.Replace("{0}", ((IFilePickerContainer)location).Name);
		}

		private string GenerateSearchTextBoxFoldersWaterMarkText(IWWeldaVoServer serverInstince, object location)
		{
			string defaultLibrary = GetLibrary(location, serverInstince);
			IWObject iwObject = (location as IFilePickerContainer)?.WObject;

			if (iwObject is null)
			{
				return defaultLibrary != "" ? _baseFolderWaterMarkText.Replace("{0}", defaultLibrary) : _noLibraryFoldertWaterMarkText;
			}

			if (iwObject.ObjectType != WSTypes.WS_DATABASE && iwObject.ObjectType != WSTypes.WS_MYDOCUMENT && iwObject.ObjectType != WSTypes.WS_RECENTLOGIN && iwObject.ObjectType != WSTypes.WS_USERFOLDER && iwObject.ObjectType != WSTypes.WS_NRTFOLDER)
			{
				return defaultLibrary != "" ? _baseFolderWaterMarkText.Replace("{0}", defaultLibrary) : _noLibraryFoldertWaterMarkText;
			}


			return _baseFolderWaterMarkText.Replace("{0}", ((IFilePickerContainer)location).Name);
		}

		private string GenerateSearchTextBoxWorkSpacesWaterMarkText(IWWeldaVoServer serverInstince, object location)
		{
			// Like the document builder when there is no IWObject. A non-database object then
			// fills "{0}" with the library even when it is empty. A database object uses the
			// template without a title, filled with the location's Name.
			string defaultLibrary = GetLibrary(location, serverInstince);
			IWObject iwObject = (location as IFilePickerContainer)?.WObject;

			if (iwObject is null)
			{
				return defaultLibrary != "" ? _baseWorkSpacesWaterMarkText.Replace("{0}", defaultLibrary) : _noLibraryWorkSpacesWaterMarkText;
			}

			if (iwObject.ObjectType != WSTypes.WS_DATABASE)
			{
				return _baseWorkSpacesWaterMarkText.Replace("{0}", defaultLibrary);
			}
			else
			{
				return _baseWorkSpacesClientWaterMarkText.Replace("{0}", ((IFilePickerContainer)location).Name);
			}
		}

		/// <summary>
		/// Empty until ServerInstanceSwitch runs with a server that has Captions and the custom tab
		/// enabled. Used as "{0}" in the Clients templates.
		/// </summary>
		private string _customTabDescription;
		/// <summary>
		/// Fills "{0}" with the custom-tab description and "{1}" with the library. Only a missing
		/// IWObject combined with an empty library switches to the no-library template, and that
		/// template takes only "{0}".
		/// </summary>
		private string GenerateSearchTextBoxClientsWaterMarkText(IWWeldaVoServer serverInstince, object location)
		{
			var defaultLibrary = GetLibrary(location, serverInstince);
			IWObject iwObject = (location as IFilePickerContainer)?.WObject;
			if (iwObject is null)
			{
				return defaultLibrary != "" ? _baseClientsWaterMarkText.Replace("{0}", _customTabDescription).Replace("{1}", defaultLibrary) : _noLibraryClientsWaterMarkText.Replace("{0}", _customTabDescription);
			}

			return _baseClientsWaterMarkText.Replace("{0}", _customTabDescription).Replace("{1}", defaultLibrary);
		}

		private string GenerateSearchTextBoxEmailsWaterMarkText(IWWeldaVoServer serverInstince, object location)
		{
			// The same shape as the document builder, except that a non-matching object type
			// always uses the base template, filling "{0}" even when the library is empty.
			string defaultLibrary = GetLibrary(location, serverInstince);
			IWObject iwObject = (location as IFilePickerContainer)?.WObject;

			if (iwObject is null)
			{
				return defaultLibrary != "" ? _baseEmailsWaterMarkText.Replace("{0}", defaultLibrary) : _noLibraryEmailsWaterMarkText;
			}
			
			// The five container types listed here match the ones in the document builder. Only
			// those take the location's Name.
			if ((iwObject.ObjectType != WSTypes.WS_DATABASE && iwObject.ObjectType != WSTypes.WS_MYDOCUMENT && iwObject.ObjectType != WSTypes.WS_RECENTLOGIN && iwObject.ObjectType != WSTypes.WS_USERFOLDER && iwObject.ObjectType != WSTypes.WS_NRTFOLDER))
			{
				return _baseEmailsWaterMarkText.Replace("{0}", defaultLibrary);
			}

			return _baseEmailsWaterMarkText.Replace("{0}", ((IFilePickerContainer)location).Name);
		}

		private string GenerateSearchTextBoxDocsEmailsWaterMarkText(IWWeldaVoServer serverInstince, object location)
		{
			// Follows the emails builder step for step, using the combined docs-and-emails
			// templates.
			string defaultLibrary = GetLibrary(location, serverInstince);
			IWObject iwObject = (location as IFilePickerContainer)?.WObject;

			if (iwObject is null)
			{
				return defaultLibrary != "" ? _baseDocsEmailsWaterMarkText.Replace("{0}", defaultLibrary) : _noLibraryDocsEmailsWaterMarkText;
			}

			if ((iwObject.ObjectType != WSTypes.WS_DATABASE && iwObject.ObjectType != WSTypes.WS_MYDOCUMENT && iwObject.ObjectType != WSTypes.WS_RECENTLOGIN && iwObject.ObjectType != WSTypes.WS_USERFOLDER && iwObject.ObjectType != WSTypes.WS_NRTFOLDER))
			{
				return _baseDocsEmailsWaterMarkText.Replace("{0}", defaultLibrary);
			}

			return _baseDocsEmailsWaterMarkText.Replace("{0}", ((IFilePickerContainer)location).Name);
		}

		/// <summary>
		/// Set directly in the constructor: Visible by default, Collapsed for offline open and save
		/// forms.
		/// </summary>
		private Visibility _advancedSearchSearchTypeSectionVisibility;
		/// <summary>
		/// Gets or sets the advanced search search type section visibility.
		/// </summary>
		/// <value>
		/// The advanced search search type section visibility.
		/// </value>
		public Visibility AdvancedSearchSearchTypeSectionVisibility
		{
			get => _advancedSearchSearchTypeSectionVisibility;
			set => SetField(ref _advancedSearchSearchTypeSectionVisibility, value, "AdvancedSearchSearchTypeSectionVisibility");
		}


		/// <summary>
		/// Resets Search typeText
		/// </summary>
		private void ServerSwitchSetSearchByTypeText()
		{
			// Returns without changes until both the list and the server captions exist, so labels
			// set from LocalizableResources stay in place until then.
			if (SearchByTypeData == null || ServerInstance?.Captions == null)
				return;
			// Only the Workspaces and Clients entries take server captions. Documents, Emails,
			// Docs & Emails and Folders keep their resource labels.
			foreach (IFilePickerToolBarSearchByTypeModel item in SearchByTypeData.Where(item => item.Value == SearchType.Workspaces || item.Value == SearchType.Clients))
			{
				item.DisplayText = GetSearchTypeDisplayTextCaption(item);
			}
		}

		/// <summary>
		/// Get Raw Search text.
		/// </summary>
		/// <param name="searchText">The raw search text.</param>
		/// <returns>Formatted string</returns>
		public string GetRawSearchText(string searchText)
		{
			// Strips the first matching keyword prefix of any search type. For example, "fr:bob"
			// gives "bob".
			return ClearKeyWordsSearchText(searchText);
		}

		private string GetSearchTypeDisplayTextCaption(IFilePickerToolBarSearchByTypeModel item)
		{
			// This fallback repeats the guard in ServerSwitchSetSearchByTypeText and returns the
			// resource label for each type.
			if (SearchByTypeData == null || ServerInstance?.Captions == null)
			{
				if(item.Value == SearchType.Workspaces)
				{
					return LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL;
				}
				return LocalizableResources.NATIVE_FILE_PICKER_CLIENTS_LABEL;
			}
			if (item.Value == SearchType.Workspaces)
			{
				// The Workspaces caption comes from lblMatters, with the resource label as its
				// fallback, and every "My " is removed. For example, "My Workspaces" becomes
				// "Workspaces".
				return ServerInstance.Captions.GetLabelByID(IWEnumCaptionID.lblMatters, LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL).Replace("My ", "");
			}
			// Every item that is not Workspaces takes the lblClients caption with "Recent "
			// removed. For example, "Recent Clients" becomes "Clients".
			return ServerInstance.Captions.GetLabelByID(IWEnumCaptionID.lblClients, LocalizableResources.NATIVE_FILE_PICKER_CLIENTS_LABEL).Replace("Recent ", "");

		}

		private static string GetCustomTabDescription(IWWeldaVoServer serverInstance, bool isCustomTabEnabled)
		{
			// Empty when the custom tab is off or no captions are available. Otherwise it is the
			// full lblClients caption, without the "Recent " removal used for the list label.
			if (!isCustomTabEnabled || serverInstance == null || serverInstance.Captions == null)
				return string.Empty;
			return serverInstance.Captions.GetLabelByID(IWEnumCaptionID.lblClients, LocalizableResources.NATIVE_FILE_PICKER_CLIENTS_LABEL);
		}

		/// <summary>
		/// Plain field with no change notification.
		/// </summary>
		private bool _isInOutLook = false;
		public bool IsInOutLook
		{
			get
			{
				return _isInOutLook;
			}
			set
			{
				// Setting true rebuilds the search-type list as a work-session caller. Setting
				// false only stores the flag and keeps the current list.
				_isInOutLook = value;
				if (_isInOutLook)
				{
					SetSearchByTypeData(OpenFormCallerType.OpenFormFromWorkSession); // mean openform Process call from workspace
				}
			}
		}

		/// <summary>
		/// Fixed at construction. It drives the list contents, the offline templates, and which
		/// search types get their own watermark.
		/// </summary>
		private readonly IWEnumFormType _formType;
		/// <summary>
		/// Notifies through SetField; this class itself never changes the value.
		/// </summary>
		public bool ToggleMenuColor
		{
			get
			{
				return _toggleMenuColor;
			}
			set
			{
				SetField(ref _toggleMenuColor, value, "ToggleMenuColor");
			}
		}
		private bool _toggleMenuColor;
		/// <summary>
		/// Starts as the localized advanced label from the field initializer. The constructor does
		/// not change it.
		/// </summary>
		public string AdvancedSearchButtonText
		{
			get
			{
				return _advancedSearchButtonText;
			}
			set
			{
				SetField(ref _advancedSearchButtonText, value, "AdvancedSearchButtonText");
			}
		}
	}
}

/*
 * Builds the list of search tabs shown in the file picker's tab bar and decides whether the bar is
 * visible. SetUpSearchTabBar is the entry point. It discards the previous tabs, then picks the
 * Outlook or non-Outlook builder from the caller and the form type. Each builder then picks a tab
 * set from the search item's source and the form type, and replaces ItemsSource with a new
 * collection rather than editing it. The only in-place edit is the final step, which drops the
 * Clients tab unless custom tabs are enabled. Setting ServerInstance pushes the server onto the
 * existing tabs and refreshes the Clients label used by later builds.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.TabBar
{
    [ExcludeFromCodeCoverage]
	public class SearchTabBarViewModel : BindableSource, IFilePickerSearchTabBarViewModel
	{
		#region Variables
		/// <summary>
		/// Current tabs. This is null after ResetItemSource until a builder assigns a new
		/// collection, and it stays null when no builder matches.
		/// </summary>
		private ObservableCollection<TabBarSearchItem> _itemsSource;
		/// <summary>
		/// View handed to every tab created here; ResetItemSource clears the tabs' copies of it.
		/// </summary>
		private readonly IFilePickerSearchTabBarView _view;
		private Visibility _viewVisibility = Visibility.Collapsed;
		/// <summary>
		/// Fixed at construction. Together with OpenFormCaller it decides which tab set each
		/// builder produces.
		/// </summary>
		private readonly IWEnumFormType _formType;
		private IWWeldaVoServer _serverInstance;
		private string _automationHelpText = "";
		private string _automationName;

		#endregion

		#region Get/Set

		/// <summary>
		/// Not readonly, unlike the other labels: the ServerInstance setter replaces it with a
		/// server caption, so tabs built after a server is set carry that caption.
		/// </summary>
		private string CLIENTSTEXT = LocalizableResources.NATIVE_FILE_PICKER_CLIENTS_LABEL;
		private readonly string FOLDERSTEXT = LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL;
		private readonly string WORKSPACESTEXT = LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL;
		private readonly string DOCUMENTSTEXT = LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL;
		private readonly string LATESTDOCUMENTSTEXT = LocalizableResources.NATIVE_FILE_PICKER_LATEST_DOCS_LABEL;
		private readonly string LATESTEMAILSTEXT = LocalizableResources.NATIVE_FILE_PICKER_LATEST_EMAILS_LABEL;
		private readonly string LATESTDOCSEMAILSTEXT = LocalizableResources.NATIVE_FILE_PICKER_LATEST_DOCS_EMAILS_LABEL;
		private readonly string EMAILSTEXT = LocalizableResources.NATIVE_FILE_PICKER_EMAILS_LABEL;
		private readonly string DOCSEMAILSTEXT = LocalizableResources.NATIVE_FILE_PICKER_DOCS_EMAILS_LABEL;

		public ObservableCollection<TabBarSearchItem> ItemsSource
		{
			get => _itemsSource;
			set => SetField(ref _itemsSource, value, nameof(ItemsSource));
		}

		/// <summary>
		/// True when opened from Outlook or when the form type is OutlookForm; either one routes
		/// SetUpSearchTabBar to the Outlook builders.
		/// </summary>
		public bool IsOutlook => OpenFormCaller == OpenFormCallerType.Outlook || this._formType == IWEnumFormType.OutlookForm;

		/// <summary>
		/// AttachForm is a different value from OutlookForm, so this is true only when
		/// OpenFormCaller is Outlook and the form type is AttachForm.
		/// </summary>
		public bool IsAttachment => IsOutlook && this._formType == IWEnumFormType.AttachForm;

		public Visibility ViewVisibility
		{
			get => _viewVisibility;
			set => SetField(ref _viewVisibility, value, nameof(ViewVisibility));
		}
		public IWWeldaVoServer ServerInstance
		{
			get => _serverInstance;
			set
			{
				// Order matters here. Existing tabs receive the new server before the label
				// changes, so tabs already built keep their old Clients label; only later builds
				// use the new caption.
				_serverInstance = value;
				ServerInstanceSwitch();
				// Falls back to the current label when there is no server, no Captions, or the
				// lookup returns null.
				CLIENTSTEXT = _serverInstance?.Captions?.GetLabelByID(IWEnumCaptionID.IWCaptID_Admin_Hierarchy, CLIENTSTEXT)
					?? CLIENTSTEXT;
			}
		}

		public string AutomationHelpText
		{
			get => _automationHelpText;
			set => SetField(ref _automationHelpText, value, nameof(AutomationHelpText));
		}

		public string AutomationName
		{
			get => _automationName;
			set => SetField(ref _automationName, value, nameof(AutomationName));
		}
		#endregion

		/// <summary>
		/// Read on every IsOutlook check, so it has to be set before SetUpSearchTabBar to take
		/// effect.
		/// </summary>
		public OpenFormCallerType OpenFormCaller { get; set; }
        #region Constructor
        
        public SearchTabBarViewModel(IFilePickerSearchTabBarView _view, IWEnumFormType formType)
        {
	        _formType = formType;
            this._view = _view;
            // Starts empty rather than null; the first SetUpSearchTabBar call still resets it.
            ItemsSource = new ObservableCollection<TabBarSearchItem>();
		}
        
		public void SearchTabBarOpenFormViewModel(OpenFormCallerType openFormType)
		{
			
		}
		
		#endregion

		#region Actions

		/// <summary>
		/// Rebuilds the tabs for a search item, and a null item hides the bar. Example: a
		/// non-Outlook caller with BasicSearchPanel on a NewSaveForm (not a backup form) gets
		/// Workspaces, Folders and Clients. With custom tabs disabled, the Clients tab is then
		/// removed, leaving Workspaces and Folders.
		/// </summary>
		public void SetUpSearchTabBar(SearchItem searchItem)
		{
			// Detaches the old tabs from the view before any builder replaces them.
			ResetItemSource();
			if (searchItem == null)
			{
				ViewVisibility = Visibility.Collapsed;
				return;
			}

			if (!IsOutlook)
			{
				SetUpNonOutlookSearchTabBar(searchItem);
			}

			if (IsOutlook)
			{
				SetUpOutlookSearchTabBar(searchItem);
			}

			// This is null when no builder assigned tabs, for example an Outlook WorkSpace or
			// Client source outside an attachment form. In that case ViewVisibility also keeps the
			// value it had before the call.
			if (this.ItemsSource == null)
				return;

			// A new configuration object is read on each call; the Clients tab survives only when
			// custom tabs are enabled.
			var config = new FilePickerConfiguration();
			if (config.IsCustomTabEnabled) return;

			var clientTabBarSearchItem = this.ItemsSource.FirstOrDefault(item => item.SearchType == SearchType.Clients);
			if (clientTabBarSearchItem == null) return;

			// Removes only the first Clients tab found; each builder adds at most one.
			this.ItemsSource.Remove(clientTabBarSearchItem);
		}

		private void SetUpNonOutlookSearchTabBar(SearchItem searchItem)
		{
			// The source's enum name serves as both the bar's automation help text and its name.
			AutomationHelpText = searchItem.SearchItemsSource.ToString();
			AutomationName = AutomationHelpText;
			if (IsBasicSearch(searchItem.SearchItemsSource))
			{
				SetUpNonOutlookBasicSearch();
			}
			else if (IsAdvancedSearch(searchItem.SearchItemsSource))
			{
				SetUpNonOutlookAdvancedSearch();
			}
			else
			{
				// Any other source is treated as a location change.
				SetUpNonOutlookLocationChanged(searchItem);
			}
		}

		private void SetUpOutlookSearchTabBar(SearchItem searchItem)
		{
			// Unlike the non-Outlook path, this path does not update AutomationName.
			AutomationHelpText = searchItem.SearchItemsSource.ToString();
			// Sources without a case leave ItemsSource null.
			switch (searchItem.SearchItemsSource)
			{
				case TabBarSearchItemsSource.AdvancedSearchPanel:
					SetUpAdvancedSearchTabBar();
					break;
				case TabBarSearchItemsSource.BasicSearchPanel:
					SetUpOutlookSearchTabBarBasicPanel();
					break;
				case TabBarSearchItemsSource.WorkSpace:
					SetUpOutlookSearchTabBarWorkSpace();
					break;
				case TabBarSearchItemsSource.Client:
					SetUpOutlookSearchTabBarClient();
					break;
			}
		}

		/// <summary>
		/// Advanced search in Outlook mode. NewSaveForm gets Workspaces, Folders and Clients, while
		/// OutlookForm gets Folders, Workspaces and Clients. Other form types get the Documents,
		/// Emails and Docs_And_Emails tabs ahead of those three. Every tab is flagged InOutlook.
		/// </summary>
		private void SetUpAdvancedSearchTabBar()
		{
			if (_formType != IWEnumFormType.OutlookForm)
			{
				ObservableCollection<TabBarSearchItem> collection;
				if (_formType == IWEnumFormType.NewSaveForm || _formType == IWEnumFormType.OutlookForm)
				{
					collection = new ObservableCollection<TabBarSearchItem>
					{
						new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL,
							SearchType.Workspaces, _view) {ServerInstance = ServerInstance, InOutlook = true},
						new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL,
							SearchType.Folders, _view) {InOutlook = true},
						new TabBarSearchItem(CLIENTSTEXT, SearchType.Clients, _view) {InOutlook = true}
					};
				}
				else
				{
					collection = new ObservableCollection<TabBarSearchItem>
					{
						new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL, SearchType.Documents, _view) {InOutlook = true},
						new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_EMAILS_LABEL, SearchType.Emails, _view) {InOutlook = true},
						new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_DOCS_EMAILS_LABEL, SearchType.Docs_And_Emails, _view) {InOutlook = true},
						new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, SearchType.Workspaces, _view) {ServerInstance = ServerInstance, InOutlook = true},
						new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL, SearchType.Folders, _view) {InOutlook = true},
						new TabBarSearchItem(CLIENTSTEXT, SearchType.Clients, _view) {InOutlook = true}
					};
				}
				ItemsSource = collection;
				ViewVisibility = Visibility.Visible;
			}
			else
			{
				ItemsSource = OutlookFolderWorspaceClient();
				ViewVisibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Client location in Outlook. Only attachment forms get tabs (Workspaces plus the three
		/// latest-item tabs); otherwise nothing is built and the bar keeps its visibility.
		/// </summary>
		private void SetUpOutlookSearchTabBarClient()
		{
			if (!IsAttachment)
			{
				return;
			}

			ItemsSource = new ObservableCollection<TabBarSearchItem>
			{
				new TabBarSearchItem(WORKSPACESTEXT, SearchType.Workspaces, _view) {ServerInstance = ServerInstance, InOutlook = true},
				new TabBarSearchItem(LATESTDOCUMENTSTEXT, SearchType.Documents, _view) {InOutlook = true},
				new TabBarSearchItem(LATESTEMAILSTEXT, SearchType.Emails, _view) {InOutlook = true},
				new TabBarSearchItem(LATESTDOCSEMAILSTEXT, SearchType.Docs_And_Emails, _view) {InOutlook = true}
			};

			ViewVisibility = Visibility.Visible;
		}

		/// <summary>
		/// Workspace location in Outlook. Attachment forms get Folders plus the three latest-item
		/// tabs; other forms return without building.
		/// </summary>
		private void SetUpOutlookSearchTabBarWorkSpace()
		{
			if (!IsAttachment)
			{
				return;
			}

			ItemsSource = new ObservableCollection<TabBarSearchItem>
			{
				new TabBarSearchItem(FOLDERSTEXT, SearchType.Folders, _view) {InOutlook = true},
				new TabBarSearchItem(LATESTDOCUMENTSTEXT, SearchType.Documents, _view) {InOutlook = true},
				new TabBarSearchItem(LATESTEMAILSTEXT, SearchType.Emails, _view) {InOutlook = true},
				new TabBarSearchItem(LATESTDOCSEMAILSTEXT, SearchType.Docs_And_Emails, _view) {InOutlook = true}
			};

			ViewVisibility = Visibility.Visible;
		}

		/// <summary>
		/// Attachment forms get all six tabs; any other Outlook form gets only Folders, Workspaces
		/// and Clients.
		/// </summary>
		private void SetUpOutlookSearchTabBarBasicPanel()
		{
			if (IsAttachment)
			{
				ItemsSource = new ObservableCollection<TabBarSearchItem>
				{
					new TabBarSearchItem(DOCUMENTSTEXT, SearchType.Documents, _view) {InOutlook = true},
					new TabBarSearchItem(EMAILSTEXT, SearchType.Emails, _view) {InOutlook = true},
					new TabBarSearchItem(DOCSEMAILSTEXT, SearchType.Docs_And_Emails, _view) {InOutlook = true},
					new TabBarSearchItem(FOLDERSTEXT, SearchType.Folders, _view) {InOutlook = true},
					new TabBarSearchItem(WORKSPACESTEXT, SearchType.Workspaces, _view) {ServerInstance = ServerInstance, InOutlook = true},
					new TabBarSearchItem(CLIENTSTEXT, SearchType.Clients, _view) {InOutlook = true}
				};
				ViewVisibility = Visibility.Visible;
			}
			else
			{
				ItemsSource = OutlookFolderWorspaceClient();
				ViewVisibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Shared Folders, Workspaces and Clients set. Each call returns a fresh collection, so no
		/// two builds share one.
		/// </summary>
		private ObservableCollection<TabBarSearchItem> OutlookFolderWorspaceClient()
		{
			return new ObservableCollection<TabBarSearchItem>
			{
				new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL, SearchType.Folders, _view) {InOutlook = true},
				new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, SearchType.Workspaces, _view) {ServerInstance = ServerInstance, InOutlook = true},
				new TabBarSearchItem(CLIENTSTEXT, SearchType.Clients, _view) {InOutlook = true}

			};
		}

		/// <summary>
		/// A null server is ignored, so the existing tabs keep the server they had.
		/// </summary>
		private void ServerInstanceSwitch()
		{
			if (_serverInstance == null)
			{
				return;
			}

			ServerSwitchSetSearchTabs();
		}

		private void ServerSwitchSetSearchTabs()
		{
			// Skips when there are no tabs or the server has no Captions; the tabs then keep their
			// previous server.
			if (ItemsSource == null || ItemsSource.Count == 0 || ServerInstance == null || ServerInstance.Captions == null)
			{
				return;
			}

			foreach (var tab in ItemsSource)
			{
				// Every tab gets the server, not only the Workspaces tabs, which are the only ones
				// given it at creation.
				tab.ServerInstance = ServerInstance;
			}

		}

		private static bool IsBasicSearch(TabBarSearchItemsSource itemsSource) =>
			itemsSource == TabBarSearchItemsSource.BasicSearchPanel;

		private static bool IsAdvancedSearch(TabBarSearchItemsSource itemsSource) =>
			itemsSource == TabBarSearchItemsSource.AdvancedSearchPanel;

		private static bool IsSearch(TabBarSearchItemsSource itemsSource) =>
			IsBasicSearch(itemsSource) || IsAdvancedSearch(itemsSource);

		/// <summary>
		/// Backup forms count as offline; the basic-search and location builders give them reduced
		/// tab sets.
		/// </summary>
		private bool IsOffline()
		{
			return _formType == IWEnumFormType.BackupForm || _formType == IWEnumFormType.BackupAttachForm;
		}

		private void SetUpNonOutlookBasicSearch()
		{
			// Offline: BackupAttachForm gets only Workspaces, and BackupForm gets Documents and
			// Workspaces.
			if (IsOffline())
			{
				switch (_formType)
				{
					case IWEnumFormType.OutlookForm:
					case IWEnumFormType.BackupAttachForm:
						ItemsSource = new ObservableCollection<TabBarSearchItem>
						{
							new TabBarSearchItem(
								WORKSPACESTEXT, SearchType.Workspaces, _view) {ServerInstance = ServerInstance}
						};
						break;
					default:
						ItemsSource = new ObservableCollection<TabBarSearchItem>
						{
							new TabBarSearchItem(
								DOCUMENTSTEXT, SearchType.Documents, _view),
							new TabBarSearchItem(WORKSPACESTEXT, SearchType.Workspaces, _view)
								{ServerInstance = ServerInstance}
						};
						break;
				}

				ViewVisibility = Visibility.Visible;
				return;
			}

			// Online: NewSaveForm and OutlookForm omit the Documents tab, while other forms list
			// Documents first.
			switch (_formType)
			{
				case IWEnumFormType.NewSaveForm:
				case IWEnumFormType.OutlookForm:
					ItemsSource = new ObservableCollection<TabBarSearchItem>
					{
						new TabBarSearchItem(WORKSPACESTEXT, SearchType.Workspaces, _view) {ServerInstance = ServerInstance},
						new TabBarSearchItem(
							FOLDERSTEXT, SearchType.Folders, _view),
						new TabBarSearchItem(CLIENTSTEXT, SearchType.Clients, _view)
					};
					break;
				default:
					ItemsSource = new ObservableCollection<TabBarSearchItem>
					{
						new TabBarSearchItem(DOCUMENTSTEXT, SearchType.Documents, _view),
						new TabBarSearchItem(WORKSPACESTEXT, SearchType.Workspaces, _view) {ServerInstance = ServerInstance},
						new TabBarSearchItem(FOLDERSTEXT, SearchType.Folders, _view),
						new TabBarSearchItem(CLIENTSTEXT, SearchType.Clients, _view)
					};
					break;
			}

			ViewVisibility = Visibility.Visible;
		}

		/// <summary>
		/// Uses the same split as online basic search, but without the offline check, so backup
		/// forms get the full four-tab set.
		/// </summary>
		private void SetUpNonOutlookAdvancedSearch()
		{
			ObservableCollection<TabBarSearchItem> collection;
			if (_formType == IWEnumFormType.NewSaveForm || _formType == IWEnumFormType.OutlookForm)
			{
				collection = new ObservableCollection<TabBarSearchItem>
				{
					new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, SearchType.Workspaces, _view){ServerInstance = ServerInstance},
					new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL, SearchType.Folders, _view),
					new TabBarSearchItem(CLIENTSTEXT, SearchType.Clients, _view)
				};
			}
			else
			{
				collection = new ObservableCollection<TabBarSearchItem>
				{
					new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL, SearchType.Documents, _view),
					new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, SearchType.Workspaces, _view){ServerInstance = ServerInstance},
					new TabBarSearchItem(LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL, SearchType.Folders, _view),
					new TabBarSearchItem(CLIENTSTEXT, SearchType.Clients, _view)
				};
			}
			ItemsSource = collection;

			ViewVisibility = Visibility.Visible;
		}

		/// <summary>
		/// Handles the WorkSpace and Client sources. Search sources return early, and other sources
		/// leave ItemsSource null.
		/// </summary>
		private void SetUpNonOutlookLocationChanged(SearchItem searchItem)
		{
			if (searchItem == null)
			{
				return;
			}

			if (IsSearch(searchItem.SearchItemsSource))
			{
				return;
			}

			switch (searchItem.SearchItemsSource)
			{
				case TabBarSearchItemsSource.WorkSpace:
					SetUpNonOutlookWorkspaceLocation();
					break;
				case TabBarSearchItemsSource.Client:
					SetUpNonOutlookClientLocation();
					break;
			}
		}

		private void SetUpNonOutlookWorkspaceLocation()
		{
			if (IsOffline())
			{
				ItemsSource = new ObservableCollection<TabBarSearchItem>
					{new TabBarSearchItem(LATESTDOCUMENTSTEXT, SearchType.Documents, _view)};
				ViewVisibility = Visibility.Visible;
				return;
			}

			switch (_formType)
			{
				case IWEnumFormType.OutlookForm:
				case IWEnumFormType.NewSaveForm:
					// A single Folders tab is built, but the bar is collapsed for these forms.
					ItemsSource = new ObservableCollection<TabBarSearchItem>
						{new TabBarSearchItem(FOLDERSTEXT, SearchType.Folders, _view)};
					ViewVisibility = Visibility.Collapsed;
					break;
				default:
					ItemsSource = new ObservableCollection<TabBarSearchItem>
						{
							new TabBarSearchItem(FOLDERSTEXT, SearchType.Folders, _view),
							new TabBarSearchItem(LATESTDOCUMENTSTEXT, SearchType.Documents, _view)
						}
						;
					ViewVisibility = Visibility.Visible;
					break;
			}
		}

		private void SetUpNonOutlookClientLocation()
		{
			// Offline client locations get no tabs; ItemsSource stays null and the bar is
			// collapsed.
			if (IsOffline())
			{
				ViewVisibility = Visibility.Collapsed;
				return;
			}


			switch (_formType)
			{
				case IWEnumFormType.OutlookForm:
				case IWEnumFormType.NewSaveForm:
					ItemsSource = new ObservableCollection<TabBarSearchItem>
						{new TabBarSearchItem(WORKSPACESTEXT, SearchType.Workspaces, _view) {ServerInstance = ServerInstance}};
					ViewVisibility = Visibility.Collapsed;
					break;
				default:
					ItemsSource = new ObservableCollection<TabBarSearchItem>
					{
						new TabBarSearchItem(WORKSPACESTEXT, SearchType.Workspaces, _view) {ServerInstance = ServerInstance},
						new TabBarSearchItem(LATESTDOCUMENTSTEXT, SearchType.Documents, _view)
					};
					ViewVisibility = Visibility.Visible;
					break;
			}
		}
		/// <summary>
		/// Detaches, clears and then drops the current tabs; SetUpSearchTabBar calls this before
		/// every rebuild.
		/// </summary>
		public void ResetItemSource()
		{
			RemoveReferenceToViewFromTabBarSearchItem(this.ItemsSource);
			ItemsSource = null;
		}

		private static void RemoveReferenceToViewFromTabBarSearchItem(ObservableCollection<TabBarSearchItem> itemsSource)
		{
			if (itemsSource == null)
				return;

			foreach (TabBarSearchItem tabBarSearchItem in itemsSource)
			{
				// Clears each tab's view reference so the discarded tabs no longer point at the
				// view.
				tabBarSearchItem.view = null;
			}

			// This empties the old collection in place, so anything still bound to it sees it as
			// empty.
			itemsSource.Clear();
		}

		#endregion
	}
}

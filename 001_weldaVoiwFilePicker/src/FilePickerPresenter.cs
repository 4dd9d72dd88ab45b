/*
 * Coordinates a file-picker dialog: the constructor builds one child presenter per region of the
 * view and subscribes to their events, and the handlers below relay state between those
 * presenters. Navigation can start from the grid, toolbar, navigation bar, user tab bar, search
 * tab bar or a where-used link. It ends either with the grid presenter opening a container or, for
 * client and workspace views, with the container being turned into a search item. Handlers share
 * and replace the active server, the selected action and the cancellation source of the pending
 * selection load. Analytics events go through Track, which builds per-event properties from that
 * state, and Dispose detaches every handler before disposing the child presenters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.AddRemoveColumn;
using weldaVo.iwFilePicker.BottomBar.Presenters;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.Common.AccessMessage;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.ErrorBar.Presenters;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.FilterMenuPills;
using weldaVo.iwFilePicker.MenuToolBar;
using weldaVo.iwFilePicker.NewFolder;
using weldaVo.iwFilePicker.ProfilePanel;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.iwFilePicker.WorkPanel;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Tools.WPickerData;
using iwPortable;
using lordeTo.Buttons;

using CancellationTokenSource = System.Threading.CancellationTokenSource;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using Application = System.Windows.Application;
using FilePickerSegmentActiveView = weldaVo.iwFilePicker.Analytics.FilePickerSegmentActiveView;
using CFilePickerMyMatters = weldaVo.iwFilePicker.DataGrid.CFilePickerMyMatters;
using weldaVo.iwFilePicker.Analytics;
using ImageConverter = weldaVo.iwFilePicker.Common.ImageConverter;
namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Besides driving the dialog, the class answers the analytics interface through
    /// GetFilePickerAnalyticInfo. The result of the dialog is read back through SelectedCommand,
    /// SelectedWObjects and ReturnedProfile after ShowDialog returns. The last two are virtual,
    /// get-only members, so a derived presenter can supply them.
    /// </summary>
    public class FilePickerPresenter : IFilePickerPresenter, Work.Tools.IFiwFilePicker, IDisposable, IFilePickerAnalytic
    {
        #region Constructor

        /// <summary>
        /// Separator for the per-server value read by ReadLastOpenLocation; a stored value such as
        /// "a&lt;TAB&gt;b" splits into ["a", "b"], and empty pieces are dropped.
        /// </summary>
        protected const string LocationFormatSeparator = "\t";
        /// <summary>
        /// Replaced on every grid selection so the profile load for the previously selected row can
        /// be cancelled; it is cancelled and disposed again in Dispose.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        protected readonly IWEnumFormType _formType;
        protected readonly IFilePickerView View;
        protected readonly IFilePickerWorkPanelPresenter WorkPanelPresenter;
        protected readonly IFilePickerToolBarPresenter ToolbarPresenter;
        protected readonly IFilePickerGridPresenter GridPresenter;
        protected readonly IFilePickerUserTabBarPresenter UserTabPresenter;
        protected readonly IFilePickerSearchTabBarPresenter SearchTabPresenter;
        protected IMenuToolBarPresenter menuToolBarPresenter;
        protected readonly IFilePickerFilterMenuPillsPresenter MenuPillsPresenter;
        protected readonly IFilePickerBottomBarPresenter BottomBarPresenter;
        /// <summary>
        /// Set by SetAction and by BottomBarPresenter_ActionSelected, read by SelectedCommand and
        /// by the two IsSaving properties; SelectedCommand reports 0 while it is null.
        /// </summary>
        protected WAction SelectedWAction;
        protected readonly IFilePickerErrorBarPresenter ErrorBarPresenter;

        protected readonly FilePickerViewModel ViewModel;
        protected readonly IFilePickerNavigationBar NavBarPresenter;

        protected IWWeldaVoServer ActiveServer;
        protected IWWeldaVoServers Servers;

        /// <summary>
        /// True only while the constructor runs, because it is readonly and the constructor clears
        /// it at the end; the server-change handler ignores events raised during that window.
        /// </summary>
        private readonly bool _bInitializationInProgress;
        private ArrayList _allowedSelectionTypes;
        /// <summary>
        /// Set by ToolbarPresenter_DoSearch and consumed by
        /// SearchTabPresenter_SelectSearchContainer, which adds a history entry only for a search
        /// started from the toolbar and then resets the flag.
        /// </summary>
        private bool _basicSearch;
        private readonly IFilePickerAnalyticsCommonProperties filePickerAnalyticsCommonProperties;
        /// <summary>
        /// Fixed by the form type in the constructor; it switches the navigation paths to plain
        /// grid opens, hides the error bar button and skips the info-panel view download.
        /// </summary>
        private readonly bool _isOfflineMode;

        /// <summary>
        /// True when the bottom bar is in Save mode and the selected action has ID 2; TrackAction
        /// uses it to choose the save-as analytics event.
        /// </summary>
        private bool IsSavingNewDocument
        {
            get
            {
                return BottomBarPresenter.FilePickerMode == DialogMode.Save && SelectedWAction.ID == 2u;
            }
        }

        /// <summary>
        /// True when the bottom bar is in Open mode and the selected action has ID 40; TrackAction
        /// uses it for the new-version analytics event.
        /// </summary>
        private bool IsSavingNewVersion
        {
            get
            {
                return BottomBarPresenter.FilePickerMode == DialogMode.Open && SelectedWAction.ID == 40u;
            }
        }

        /// <summary>
        /// The getter reads the toolbar presenter, but the setter writes the same caller type to
        /// the navigation bar, toolbar and search tab presenters so all three agree; IsOutlook
        /// reads it back through the getter.
        /// </summary>
        public OpenFormCallerType OpenFormCaller
        {
            get
            {
                return ToolbarPresenter.OpenFormCaller;
            }
            set
            {
                NavBarPresenter.OpenFormCaller = value;
                ToolbarPresenter.OpenFormCaller = value;
                SearchTabPresenter.OpenFormCaller = value;
            }
        }

        /// <summary>
        /// Used by MakeFolderSelected so folder IDs that differ only in letter case still match.
        /// </summary>
        private readonly StringComparison _ignoreCase = StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// The view and the server are required and throw ArgumentNullException when null. A null
        /// server collection becomes a new one, and an empty collection receives the active server,
        /// so FindMatchedServer always has at least that entry to search.
        /// </summary>
        protected FilePickerPresenter(IFilePickerView view, IWWeldaVoServer server, IWWeldaVoServers servers, IWEnumFormType formType = IWEnumFormType.FormType_Open)
        {
            // Raised first so any server-selection event fired while child presenters are
            // configured below is ignored by BottomBarPresenter_ServerConnectionSelectionChanged.
            _bInitializationInProgress = true;
            filePickerAnalyticsCommonProperties = new FilePickerAnalyticsCommonProperties();
            View = view ?? throw new ArgumentNullException("view");

            ActiveServer = server ?? throw new ArgumentNullException("server");
            Servers = servers ?? new WWeldaVoServers();
            if (Servers.Count == 0)
                Servers.Add(ActiveServer);

            _formType = formType;

            // Only the two offline form types switch the presenter to offline mode; every other
            // form type stays online.
            if (_formType == IWEnumFormType.FormType_Open_Offline || _formType == IWEnumFormType.FormType_Save_Offline)
                _isOfflineMode = true;

            // Each child presenter is created over its own region of the view and receives the
            // same form type, so they all switch between open, save and offline behaviour
            // together.
            WorkPanelPresenter = FilePickerWorkPanelPresenter.CreateInstance(View.WorkPane, formType);

            ToolbarPresenter = FilePickerToolBarPresenter.CreateInstance(View.ToolBar, FilePickerHistory.CreateInstance(), formType);
            ToolbarPresenter.ServerInstance = ActiveServer;
            ToolbarPresenter.DoSearch += ToolbarPresenter_DoSearch;
            ToolbarPresenter.DoAdvancedSearch += ToolbarPresenter_DoAdvancedSearch;
            ToolbarPresenter.SearchPopUpOpenedClosed += ToolbarPresenter_SearchPopUpOpenedClosed;

            GridPresenter = FilePickerDataGridPresenter.CreateInstance(View.DataGrid);
            GridPresenter.ServerInstance = ActiveServer;
            NavBarPresenter = NavigationBarPresenter.CreateInstance(View.NavigationBar, formType, ActiveServer);
            UserTabPresenter = UserTabBarPresenter.CreateInstance(View.GridUserTabBar, ActiveServer);
            UserTabPresenter.OfflineMode = _isOfflineMode;

            UserTabPresenter.SelectUser += UserTabPresenter_SelectUser;
            SearchTabPresenter = SearchTabBarPresenter.CreateInstance(View.GridSearchTabBar, ActiveServer, formType);
            SearchTabPresenter.OfflineMode = _isOfflineMode;
            // Starts with no search item so the search tab bar shows nothing until a search or a
            // search container is chosen.
            SearchTabPresenter.SearchItem = null;
            SearchTabPresenter.SelectSearchContainer += SearchTabPresenter_SelectSearchContainer;
            BottomBarPresenter = FilePickerBottomBarPresenter.CreateInstance(view.BottomBar, formType);
            BottomBarPresenter.ServerInstance = ActiveServer;
            BottomBarPresenter.CancelClicked += BottomBarPresenter_CancelClicked;
            BottomBarPresenter.ActionSelected += BottomBarPresenter_ActionSelected;
            BottomBarPresenter.OpenWorkSpaceFolder += BottomBarPresenter_OpenWorkSpaceFolder;
            BottomBarPresenter.ServerConnectionSelectionChanged += BottomBarPresenter_ServerConnectionSelectionChanged;

            ErrorBarPresenter = FilePickerErrorBarPresenter.CreateInstance(view.ErrorBar);
            ErrorBarPresenter.FormType = formType;
            // The refresh button of the error bar is wired only online; UnRegisterEventHandlers
            // removes it under the same condition.
            if (!_isOfflineMode)
            {
                ErrorBarPresenter.ButtonText = LocalizableResources.IDS_REFRESH;
                ErrorBarPresenter.ErrorButtonClick += ErrorButtonClick;
            }

            WorkPanelPresenter.WhereUsed += OnWhereUsed;
            WorkPanelPresenter.WhereUsedDatabase += AddOnWhereUsedDatabaseToLibraries;
            GridPresenter.Selected += GridPresenter_OnSelected;
            GridPresenter.UnSelected += GridPresenter_OnUnSelected;
            GridPresenter.Navigate += GridPresenter_OnNavigate;
            GridPresenter.GotFocus += GridPresenter_OnGotFocus;

            ToolbarPresenter.Navigate += ToolbarPresenter_OnNavigate;
            NavBarPresenter.SelectContainer += NavBarPresenter_SelectContainer;

            menuToolBarPresenter = MenuToolBarPresenter.CreateInstance(View.GridToolBar);
            menuToolBarPresenter.OnGridSettingButtonClick += MenuToolBarPresenter_OnGridSettingButtonClick;
            menuToolBarPresenter.OnNewFolderButtonClick += OnNewFolderButtonClick;
            menuToolBarPresenter.OnPropertiesButtonCheckedChanged += MenuToolBarPresenter_PropertiesButtonCheckedChanged;
            menuToolBarPresenter.OnLoadMoreButtonClick += MenuToolBarPresenter_OnLoadMoreButtonClick;
            menuToolBarPresenter.OnRefreshButtonClick += MenuToolBarPresenter_OnRefreshButtonClick;
            View.WindowLoaded += OnWindowLoaded;

            MenuPillsPresenter = FilePickerFilterMenuPillsPresenter.CreateInstance.Invoke(View.FilterMenuPills, ActiveServer);
            MenuPillsPresenter.UpdateSourceFilterOptionsViaPills += MenuPillsPresenter_UpdateSourceFilterOptionsViaPills;
            MenuPillsPresenter.UpdatedFilters += MenuToolBarPresenter_UpdatedFilters;
            MenuPillsPresenter.ApplySelectedFilterValues += MenuToolBarPresenter_ApplySelectedFilterValues;
            MenuPillsPresenter.ReFreshGridFromPillsUpdated += MenuPillsPresenter_ReFreshGridFromPillsUpdated;

            GridPresenter.RecordCountChange += GridPresenter_OnRecordCountChange;
            GridPresenter.SelectedRecordCountChange += GridPresenter_OnSelectedRecordCountChange;
            ToolbarPresenter.SelectedLibraryFilters += ToolbarPresenter_SelectedLibraryFilters;

            // The window geometry is read into the view model before it becomes the data context,
            // so the window binds to the restored size and position from the start.
            ViewModel = new FilePickerViewModel();
            // Segment: Calling this method to handle the SegmentActiveView TrackPage logic
            FilePickerSegmentActiveView.CreateFilePickerSegmentActiveViewInstance(NavBarPresenter, ToolbarPresenter);

            RestoreWindowSize();

            View.DataContext = ViewModel;
            // From here on, server-selection events are handled normally.
            _bInitializationInProgress = false;

            ViewModel.UseNativeFilePicker = true;

            View.ClassicNewSwitchClosed += OnClassicNewSwitchClosed;
            View.SwitchToClassic += OnSwitchToClassic;
        }

        /// <summary>
        /// A refresh requested by the filter pills goes through the same path as applying filter
        /// values, reopening the container the pills report.
        /// </summary>
        private void MenuPillsPresenter_ReFreshGridFromPillsUpdated(object sender, IFilePickerContainer e)
        {
            MenuToolBarPresenter_ApplySelectedFilterValues(sender, e);
        }

        /// <summary>
        /// Records the advanced search in the toolbar history and makes it the current location and
        /// search type. It hands the search item to the search tab bar, then clears the user tab
        /// location and the navigation menu selection because a search result is not one of those
        /// places.
        /// </summary>
        private void ToolbarPresenter_DoAdvancedSearch(object sender, FilePickerAdvancedSearch filePickerAdvancedSearch)
        {
            ToolbarPresenter.AddHistory(filePickerAdvancedSearch);
            ToolbarPresenter.Location = filePickerAdvancedSearch;
            ToolbarPresenter.SelectedSearchType = filePickerAdvancedSearch.AdvancedSearchInfo.SearchType;
            SearchTabPresenter.SearchItem = filePickerAdvancedSearch.SearchItem;
            UserTabPresenter.Location = null;
            NavBarPresenter.UnSelectMenu();
        }

        private void MenuPillsPresenter_UpdateSourceFilterOptionsViaPills(object sender, FilterMenuItemViewModel e)
        {
            View.SwitchPopupOpened += OnSwitchPopupOpened;
        }

        private void AddOnWhereUsedDatabaseToLibraries(object sender, string db)
        {
            ToolbarPresenter.AddOnWhereUsedDatabaseToLibraries(db);
        }

        private void ToolbarPresenter_SelectedLibraryFilters(object sender, Dictionary<string, string[]> e)
        {
            MenuPillsPresenter.SelectedLibraryFilters(e);
        }

        /// <summary>
        /// Tracks the event first, then awaits Refresh; being async void, any exception from
        /// Refresh is not observed by the caller.
        /// </summary>
        private async void MenuToolBarPresenter_OnRefreshButtonClick(object sender, EventArgs e)
        {
            Track("Refresh results");
            await Refresh();
        }

        /// <summary>
        /// RefreshRequired is set only for the duration of Open so the grid reloads its current
        /// container instead of treating it as unchanged. The load-more flag is cleared afterwards
        /// so the next record count is computed for a normal page.
        /// </summary>
        private async Task Refresh()
        {
            GridPresenter.DataGridContainer.RefreshRequired = true;
            WorkPanelPresenter.ShowSelectedItemToViewMessage(true);
            await GridPresenter.Open(GridPresenter.DataGridContainer);
            GridPresenter.DataGridContainer.RefreshRequired = false;
            GridPresenter.RowCountModel.LoadMoreClicked = false;
        }

        /// <summary>
        /// A null container is ignored. Otherwise the load-more state is reset and the grid reopens
        /// the filtered container without awaiting the load.
        /// </summary>
        private void MenuToolBarPresenter_ApplySelectedFilterValues(object sender, IFilePickerContainer container)
        {
            if (container != null)
            {
                GridPresenter.RowCountModel.LoadMoreClicked = false;
                WorkPanelPresenter.ShowSelectedItemToViewMessage(true);
                // Refresh data grid after container filter has been applied
                GridPresenter.Open(container);
            }
        }

        /// <summary>
        /// Each pills call gets its own copy of the outer dictionary; the filter collections inside
        /// are the same instances in both copies and in the caller's dictionary.
        /// </summary>
        private void MenuToolBarPresenter_UpdatedFilters(object sender, Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> e)
        {
            MenuPillsPresenter.DisplayPills(new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>(e));
            MenuPillsPresenter.UpdateSelectedFilters(new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>(e));
        }

        /// <summary>
        /// The event is tracked before Visible changes, so GetSidePanelActionAnalyticInfo still
        /// sees the old state; a null checked value counts as hidden, and the new state is
        /// persisted.
        /// </summary>
        private void MenuToolBarPresenter_PropertiesButtonCheckedChanged(object sender, bool? e)
        {
            Track("Side Panel Action");
            WorkPanelPresenter.Visible = e.GetValueOrDefault();
            FilePickerDataServiceBase.UpdateInfoPanelVisibleValue(WorkPanelPresenter.Visible);
        }

        /// <summary>
        /// The dialog type depends on the flexible-folders setting of the active server. Nothing
        /// happens unless the dialog returns true. With flexible folders the grid is refreshed and
        /// the newest folder is picked; otherwise the folder is created through the REST folder
        /// agent. The result is then selected in the grid.
        /// </summary>
        private async void OnNewFolderButtonClick(object sender, EventArgs e)
        {
            bool useFlexibleFolders = UseFlexibleFolders(ActiveServer);
            // The toolbar's current container supplies the parent object for the new folder
            // dialog.
            IFilePickerContainer container = ToolbarPresenter.Current;

            IFilePickerNewFolderView view = useFlexibleFolders ? FilePickerNewFolder.CreateInstance() : NewFolderDialog.CreateInstance();
            IFilePickerNewFolderPresenter newFolderPresenter = FilePickerNewFolderPresenter.CreateInstance(view, ActiveServer, container.WObject);
            newFolderPresenter.AddNewFolder();

            bool? result = newFolderPresenter.ShowDialog(sender);
            if (result != true)
                return;

            // The grid limit is raised to 5000 before reloading so the new folder has the best
            // chance of being among the loaded rows that MakeFolderSelected searches.
            GridPresenter.DataGridContainer.Limit = 5000;

            IWObject folderCreated = useFlexibleFolders
                ? await GetNewFolderAfterRefresh()
                : await CreateFolder(container.WObject, newFolderPresenter.FolderName);

            // A null result, such as no folder found after the refresh, leaves the grid selection
            // unchanged and skips the analytics event.
            if (folderCreated == null)
                return;

            MakeFolderSelected(folderCreated);

            Track("Folder Created");
        }

        /// <summary>
        /// Reloads the current container and then searches the refreshed grid rows, so the newly
        /// created folder is already in the list being searched.
        /// </summary>
        private async Task<IWObject> GetNewFolderAfterRefresh()
        {
            await Refresh();

            return GetNewFolder(GridPresenter.View.GetItems());
        }

        /// <summary>
        /// Keeps rows whose object is a folder of type WST_FOLDER, sorts them by EDITDATE newest
        /// first and returns the first, or null when none qualify. For folders edited at 09:00 and
        /// 09:05, the 09:05 folder is returned.
        /// </summary>
        private static IWObject GetNewFolder(ObservableCollection<CDataGridObject> items)
        {
            return items.Where(item =>
                {
                    var folder = item.Item?.WObject as IWFolder;
                    return folder != null && folder.ObjectType == WSTypes.WST_FOLDER;
                })
                .OrderByDescending(item => item.EDITDATE)
                .Select(item => item.Item.WObject as IWFolder)
                .FirstOrDefault();
        }

        /// <summary>
        /// Looks the folder up among the grid's current rows by case-insensitive ID; if it is not
        /// loaded, nothing is selected. When it is found, it is selected, scrolled into view and
        /// focused, in that order.
        /// </summary>
        private void MakeFolderSelected(IWObject folder)
        {
            var folderFound = GridPresenter.View.GetItems()
                .FirstOrDefault(item => string.Equals(item.ID, folder.ID, _ignoreCase));

            if (folderFound == null)
                return;

            var view = GridPresenter.View;
            view.SelectedItem = folderFound;
            view.ScrollIntoView(folderFound);
            view.SetFocus(folderFound);
        }

        /// <summary>
        /// Creates the folder under the parent through the REST folder agent. If the agent reports
        /// a failed request, the exception message (or an empty string) is shown and the grid is
        /// not refreshed. An agent that does not expose a status is treated as having succeeded.
        /// </summary>
        private async Task<IWObject> CreateFolder(IWObject parent, string folderName)
        {
            IWRestFolderAgent agent = ActiveServer.RestAgency.FolderAgent;

            IWFolder folder = agent.CreateDocumentFolder(parent, folderName);

            IWRestAgentStatus agentStatus = agent as IWRestAgentStatus;
            if (agentStatus is { Succeeded: false })
            {
                var message = agentStatus.LastRequestException?.Message ?? "";
                iwMessageBox.Show(View.Handle, message, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return folder;
            }

            await Refresh();
            return folder;
        }

        /// <summary>
        /// Reads the flexible-folders key from the server's system configuration. A null server,
        /// missing configuration, or a missing or empty value gives false. Only "Y", "y" or "1"
        /// give true, so "yes" or "N" give false.
        /// </summary>
        private static bool UseFlexibleFolders(IWWeldaVoServer server)
        {
            IWOptionKeys sysOptions = server?.GetSysConfig();
            if (sysOptions == null)
                return false;

            string useFlexibleFolders = sysOptions.ValueByName("im.feature.flexibleFolders")?.ToString();
            if (string.IsNullOrEmpty(useFlexibleFolders))
                return false;

            return useFlexibleFolders == "Y" || useFlexibleFolders == "y" || useFlexibleFolders == "1";
        }

        /// <summary>
        /// Opens the column dialog for the grid's current container. Only when it returns true are
        /// the grid columns updated, the filters and pills reloaded for that container, and the
        /// grid refreshed. The presenter is disposed by the using block, and any exception is
        /// logged rather than rethrown.
        /// </summary>
        private async void MenuToolBarPresenter_OnGridSettingButtonClick(object sender, EventArgs e)
        {
            try
            {
                if (GridPresenter == null)
                {
                    return;
                }
                IFilePickerContainer oCurrent = GridPresenter.DataGridContainer;
                if (oCurrent == null)
                {
                    return;
                }
                IFilePickerAddRemoveColumnDialogView view = FilePickerAddRemoveColumnDialog.CreateInstance();
                using (IFilePickerAddRemoveColumnDialogPresenter presenter = FilePickerAddRemoveColumnDialogPresenter.CreateInstance(view, ActiveServer))
                {
                    presenter.GridConfigurationId = GridPresenter.GridConfigurationId;
                    presenter.ShowDialogEx(oCurrent, ActiveServer, sender);
                    if (presenter.DialogResult is not true)
                    {
                        return;
                    }
                    await GridPresenter.UpdateGridColumns();

                    MenuPillsPresenter.LoadFiltersAndFilterPills(oCurrent);
                    await Refresh();
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, ex.Message, 0);
            }
        }

        /// <summary>
        /// Only the first selected grid item is considered, and only when it is itself a container;
        /// any other selection leaves the dialog where it is.
        /// </summary>
        private void BottomBarPresenter_OpenWorkSpaceFolder(object sender, WAction e)
        {
            if (GridPresenter.SelectedItems.Any() is false || GridPresenter.SelectedItems[0] is not IFilePickerContainer parent)
            {
                return;
            }

            NavigateToContainer(parent);
        }

        #endregion

        #region IFilePickerPresenter

        public IFilePickerContainer Location { get; set; }

        public string BrowseStartingLocation
        {
            get
            {
                return StartingLocation;
            }

            set
            {
                StartingLocation = value;
            }
        }

        public virtual IWFormServerList ServerList
        {
            get
            {
                return BottomBarPresenter.ServerList;
            }

            set
            {
                BottomBarPresenter.ServerList = value;
            }
        }

        public IWEnumSelectionType SelectionType { get; set; }

        /// <summary>
        /// The setter keeps the original list and passes a converted type list to the bottom bar,
        /// which limits what may be selected.
        /// </summary>
        public ArrayList AllowedSelectionTypes
        {
            get
            {
                return _allowedSelectionTypes;
            }

            set
            {
                _allowedSelectionTypes = value;
                BottomBarPresenter.AllowSelectionTypes = FilePickerDataServiceBase.ConvertToWsTypes(value);
            }
        }

        /// <summary>
        /// The getter returns null while the bottom bar has no actions; the setter wraps the list
        /// in WActions and passes it on through SetActions.
        /// </summary>
        public ArrayList Commands
        {
            get
            {
                return BottomBarPresenter.Actions?.ToArrayList();
            }

            set
            {
                SetActions(new WActions(value), false);
            }
        }

        /// <summary>
        /// The getter gives 0 when no action is selected. The setter selects the first bottom-bar
        /// action with a matching ID, and an ID with no match leaves the current selection
        /// unchanged.
        /// </summary>
        public uint SelectedCommand
        {
            get
            {
                return SelectedWAction?.ID ?? 0;
            }
            set
            {
                var selecteAction = BottomBarPresenter.Actions?.Where(action => action.ID == value).ToArray();
                if (selecteAction is { Length: > 0 })
                {
                    SetAction(selecteAction[0]);
                }
            }
        }

        public string FormText
        {
            get
            {
                return ViewModel.FormText;
            }

            set
            {
                ViewModel.FormText = value;
            }
        }

        public virtual IWObjects SelectedWObjects { get; }

        public virtual string ReturnedProfile { get; } = string.Empty;

		/// <summary>
		/// The culture scope stays active until the dialog returns, and the data-service cache is
		/// cleared before showing it. The window size is stored after the dialog closes. An
		/// exception is logged and the method returns false, skipping StoreWindowSize.
		/// </summary>
		public virtual bool? ShowDialog(nint parent)
        {
            try
            {
                using var culture = new CultureInfoAware();
                FilePickerDataServiceBase.ClearCache();
                bool? result = View.ShowDialog(parent);

                StoreWindowSize();

                return result;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, string.Empty, 0);
            }

            return false;
        }

        #endregion

        #region WindowSize
        /// <summary>
        /// Copies the saved window state, position and size into the view model, which the window
        /// binds to.
        /// </summary>
        protected void RestoreWindowSize()
        {
            FilePickerDataServiceBase.ReadWindowSize(out WindowState windowState, out double top, out double left, out double width, out double height);

            ViewModel.WindowState = windowState;
            ViewModel.Top = top;
            ViewModel.Left = left;
            ViewModel.Width = width;
            ViewModel.Height = height;
        }

        /// <summary>
        /// Persists the view model's current window state, position and size so RestoreWindowSize
        /// can reuse them the next time a picker is built.
        /// </summary>
        protected void StoreWindowSize()
        {
            FilePickerDataServiceBase.WriteWindowSize(ViewModel.WindowState, ViewModel.Top, ViewModel.Left, ViewModel.Width, ViewModel.Height);
        }
        #endregion

        public string StartingLocation { get; set; }

        public void SetActions(WActions wActions, bool compactView)
        {
            BottomBarPresenter.Actions = wActions;
        }

        /// <summary>
        /// Keeps the action locally for SelectedCommand and makes it the bottom bar's default
        /// action.
        /// </summary>
        public void SetAction(WAction wAction)
        {
            SelectedWAction = wAction;
            BottomBarPresenter.DefaultAction = wAction;
        }

        private static void ErrorButtonClick(object sender, EventArgs e)
        {
            iwMessageBox.Show("Error button functionality coming soon.", "Error Button Click");
        }

        /// <summary>
        /// Each selection cancels the previous load and starts a new token. Documents inside a
        /// folder that lack a workspace ID are refetched, folders other than shortcuts are
        /// refetched, and the bottom bar gets the selection. After a 500 ms pause the work panel
        /// shows the item. A newer selection cancels the token during that pause, and the resulting
        /// TaskCanceledException is swallowed.
        /// </summary>
        private async void GridPresenter_OnSelected(object sender, IFilePickerItem e)
        {
            try
            {
                _cancellationTokenSource?.Cancel(false);
                _cancellationTokenSource?.Dispose();

                _cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = _cancellationTokenSource.Token;

                // Shows selected item to view file info message while profile being load.
                WorkPanelPresenter.ShowSelectedItemToViewMessage(false);

                IWObject wObject = e.WObject;

                if (e is IFilePickerDocument document)
                {

                    // Only a document whose workspace ID is empty and whose current location is a
                    // folder is fetched again, so its full record, including the workspace, can be
                    // shown.
                    if (document.WObject is IWDocument iwDocument && ToolbarPresenter.Current is IFilePickerFolder && string.IsNullOrEmpty(iwDocument.workspace_id))
                    {
                        var iWorkspaceDocument = await Task.Run(() => iwDocument.Server.RestAgency.DocumentAgent
                            .GetDocument(iwDocument), cancellationToken);

                        if (iWorkspaceDocument != null)
                        {
                            e.WObject = new WObjectWrappers.WDocumentWrapper(iWorkspaceDocument, ActiveServer);
                        }
                    }
                }
                BottomBarPresenter.GridSelectedItem = e;
                BottomBarPresenter.GridSelectedItems = GridPresenter.SelectedItems;

                // Folder shortcuts are excluded; other folders are reloaded by database and ID and
                // wrapped so the work panel shows current folder details.
                if (e is IFilePickerFolder { WObject: not IWFolderShortcut })
                {
                    var folderAgent = e.WObject?.Server.RestAgency.FolderAgent;
                    if (folderAgent != null)
                    {
                        wObject = await Task.Run(() => folderAgent.GetFolder(wObject.Database,
                            wObject.ID), cancellationToken);

                        if (wObject != null)
                        {
                            e.WObject = new WObjectWrappers.WFolderWrapper((wObject as IWFolder)!, ActiveServer);
                        }
                    }
                }
                // This delay is required for CTS Cancel and cancel the folder and document details api call.
                await Task.Delay(500, cancellationToken);
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                // The same token is passed on so a newer selection can also stop the work panel's
                // own loading.
                await WorkPanelPresenter.View(e.WObject, cancellationToken);
            }
            catch (TaskCanceledException)
            {
                // ignored.
            }
            catch (Exception exception)
            {
                Log.PublishException(ExceptionType.Error, exception, string.Empty, 0);
            }
        }

        /// <summary>
        /// Only the selection list is refreshed here; the single selected item kept by the bottom
        /// bar is left as it was.
        /// </summary>
        private void GridPresenter_OnUnSelected(object sender, EventArgs e)
        {
            BottomBarPresenter.GridSelectedItems = GridPresenter.SelectedItems;
        }

        protected virtual void GridPresenter_OnNavigate(object sender, IFilePickerContainer e)
        {
            NavigateToContainer(e);
        }

        /// <summary>
        /// Focusing the grid clears any versions selected in the work panel.
        /// </summary>
        protected virtual void GridPresenter_OnGotFocus(object sender, EventArgs e)
        {
            WorkPanelPresenter.ClearSelectedVersions();
        }

        /// <summary>
        /// Clears errors, selections and the search tab, and syncs the grid parent, bottom bar,
        /// user tabs, new-folder button and navigation menu. A search container then only updates
        /// the breadcrumb and search tab. Offline, the grid opens directly and returns. Online, a
        /// client or workspace view becomes a search; anything else opens in the grid. Analytics
        /// are sent only on the two online paths.
        /// </summary>
        protected async void ToolbarPresenter_OnNavigate(object sender, IFilePickerContainer e)
        {
            e = SetTypeFilters(e);
            ErrorBarPresenter.ErrorText = ""; // Clear previous errors wherever user navigates from.
            GridPresenter.GridPresenterCurrentItemsParent = e;
            BottomBarPresenter.Location = e;
            BottomBarPresenter.GridSelectedItem = null;
            BottomBarPresenter.GridSelectedItems = null;
            WorkPanelPresenter.ShowSelectedItemToViewMessage(true);
            SearchTabPresenter.SearchItem = null;
            UserTabPresenter.Location = e;
            menuToolBarPresenter.EnableDisableNewFolderButton(e, _isOfflineMode);
            NavBarPresenter.SelectMenu(e);

            if (HandleSearchContainers(e))
            {
                return;
            }

            ToolbarPresenter.Location = e;
            ToolbarPresenter.SelectedSearchType = GetDefaultSearchTypeByWorkFlow();
            MenuPillsPresenter.HideFilters(_isOfflineMode);
            if (_isOfflineMode)
            {
                MenuPillsPresenter.LoadFiltersAndFilterPills(e);
                GridPresenter.RowCountModel.LoadMoreClicked = false;
                await GridPresenter.Open(e);
                return;
            }
            else if (GridPresenter.GetClientWorspaceView(e) && !SearchTabPresenter.IsOutlook || (GridPresenter.GetClientWorspaceView(e) && SearchTabPresenter.IsOutlook && SearchTabPresenter.IsAttachment)) // drive search
            {
                 SearchItem searchItem = null;
                 if (e is IFilePickerWorkSpace workSpace)
                 {
                   searchItem = workSpace.SearchItem;
                 }
                 // A workspace's own search item is preferred; any other container gets one built
                 // by the grid presenter.
                 ToolbarPresenter_DoSearch(this, searchItem ?? GridPresenter.BuildSearchItem(e));
            } else
            {
                MenuPillsPresenter.LoadFiltersAndFilterPills(e);
                GridPresenter.RowCountModel.LoadMoreClicked = false;
                await GridPresenter.Open(e);
            }
            SendSegmentAnalysis(sender, e);
        }

        /// <summary>
        /// Returns true only for search containers, after pointing the breadcrumb and search tab at
        /// the container's search item; the caller then stops, leaving the search tab presenter to
        /// drive the grid.
        /// </summary>
        private bool HandleSearchContainers(IFilePickerContainer e)
        {

            switch (e)
            {
                case IFilePickerSearch c:
                    ToolbarPresenter.BreadCrumbSearchData = c.SearchItem;
                    SearchTabPresenter.SearchItem = c.SearchItem;
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Records the container for analytics. A click from a navigation button tracks an arrow
        /// event using its tooltip, and a click from the toolbar tracks a breadcrumb event; any
        /// other sender is not tracked.
        /// </summary>
        private void SendSegmentAnalysis(object sender, IFilePickerContainer e)
        {
            ViewModel.SegmentContainer = e;
            if (sender is weldaVoButton navigationButton)
            {
                ViewModel.ButtonToolTip = navigationButton.ToolTip.ToString();
                Track("Navigation Arrow Clicked");
            }
            else
            {
                if (sender is FilePickerToolBar)
                {
                    ViewModel.BreadCrumbClickedSource = "breadcrumb bar";
                    Track("Breadcrumb Clicked");
                }
            }
        }

        /// <summary>
        /// Navigation-menu clicks start a fresh path. The grid parent is cleared, the breadcrumb is
        /// reset before the container is pushed onto history, and the search text is emptied. The
        /// grid then opens the container without waiting for the load.
        /// </summary>
        protected virtual void NavBarPresenter_SelectContainer(object sender, IFilePickerContainer e)
        {
            e = SetTypeFilters(e);
            /* clear grid presenter current parent */
            GridPresenter.GridPresenterCurrentItemsParent = null;

            ErrorBarPresenter.ErrorText = ""; // Clear previous errors.
            BottomBarPresenter.Location = e;
            BottomBarPresenter.GridSelectedItem = null;
            BottomBarPresenter.GridSelectedItems = null;
            WorkPanelPresenter.ShowSelectedItemToViewMessage(true);
            UserTabPresenter.Location = e;
            SearchTabPresenter.SearchItem = null;
            ToolbarPresenter.ClearBreadCrumb();
            ToolbarPresenter.BreadCrumbSearchData = null;
            ToolbarPresenter.AddHistory(e);
            ToolbarPresenter.Location = e;
            ToolbarPresenter.ViewModel.SearchText = string.Empty;
            ToolbarPresenter.SelectedSearchType = GetDefaultSearchTypeByWorkFlow();
            menuToolBarPresenter.EnableDisableNewFolderButton(e, _isOfflineMode);
			MenuPillsPresenter.LoadFiltersAndFilterPills(e);
            /* Reset load more logic */
            GridPresenter.RowCountModel.LoadMoreClicked = false;

            GridPresenter.Open(e);
            ViewModel.SegmentContainer = e;
            Track("Navigation Menu Clicked");
        }

        /// <summary>
        /// Virtual so a derived picker can default the toolbar search scope to something other than
        /// workspaces.
        /// </summary>
        protected virtual SearchType GetDefaultSearchTypeByWorkFlow()
        {
            return SearchType.Workspaces;
        }

        /// <summary>
        /// Only the My Matters and recent workspaces views react to a user change; in any other
        /// location the event is ignored.
        /// </summary>
        private void UserTabPresenter_SelectUser(object sender, string e)
        {

            var currentContainer = ToolbarPresenter.Current;
            if (currentContainer is IFilePickerMyMatters or IFilePickerRecentWorkSpaces)
            {
                ErrorBarPresenter.ErrorText = ""; // Clear previous error messages every time I navigate.

                // Unless the bottom bar's dropdown button is enabled, its location is cleared.
                if (EnableBottomBarDropdownButton is false)
                {
                    BottomBarPresenter.Location = null;
                }

                // The container is rebuilt for the chosen user ID; offline, recent workspaces come
                // from the portable cache and the user ID is not passed in.
                NavBarPresenter.SelectedUserTabUserId = e;
                IFilePickerContainer container = null;

                if (currentContainer is IFilePickerMyMatters)
                {
                    container = new CFilePickerMyMatters(ActiveServer.RestAgency, ActiveServer, e);

                }
                else if (currentContainer is IFilePickerRecentWorkSpaces) // due to new database based filter changes 
                {
                    container = _isOfflineMode ? new CFilePickerPortableRecentWorkSpaces(ActiveServer, iwPortableCache.GetInstance()) : new CFilePickerRecentWorkSpaces(ActiveServer, e);
                }

                menuToolBarPresenter.EnableDisableNewFolderButton(container, _isOfflineMode);
				MenuPillsPresenter.LoadFiltersAndFilterPills(container);
                GridPresenter.RowCountModel.LoadMoreClicked = false;
                GridPresenter.Open(container);
                ToolbarPresenter.BreadCrumbSearchData = null;
                ToolbarPresenter.AddHistory(container);
                ToolbarPresenter.Location = container;
            }
        }

        /// <summary>
        /// Copies scope, container and advanced-search details from the current search item onto
        /// the result container. In search mode the breadcrumb follows the search item, and only a
        /// search started from the toolbar adds history. The grid load is timed, and the time and
        /// result counts are tracked.
        /// </summary>
        protected virtual async void SearchTabPresenter_SelectSearchContainer(object sender, IFilePickerContainer searchResults)
        {
            searchResults = SetTypeFilters(searchResults);
            WorkPanelPresenter.ShowSelectedItemToViewMessage(true);
            if (searchResults != null)
            {
                // A non-null result assumes the search tab already holds a search item, since
                // every line here reads from it.
                searchResults.SelectedScope = SearchTabPresenter.SearchItem.SearchType;
                searchResults.SelectedContainerName = SearchTabPresenter.SearchItem.ContainerName;
                searchResults.SelectedContainerId = SearchTabPresenter.SearchItem.ContainerId;
                searchResults.SelectedContainerDatabase = SearchTabPresenter.SearchItem.SelectedContainerDatabase;
                searchResults.SelectedContainerWSTypes = SearchTabPresenter.SearchItem.ContainerWSTypes;
                searchResults.AdvancedSearchFilters = ToolbarPresenter.GetAdvancedSearchCriteria(searchResults, ToolbarPresenter.AdvancedSearchCriteria);
                searchResults.AdvancedSearchCriteria = ToolbarPresenter.AdvancedSearchCriteria;
            }

            if (ToolbarPresenter.InSearchMode)
            {
                ToolbarPresenter.BreadCrumbSearchData = SearchTabPresenter.SearchItem;
                if (_basicSearch)
                {
                    ToolbarPresenter.AddHistory(searchResults);
                }
                ToolbarPresenter.SelectedSearchType = SearchTabPresenter.SearchItem.SearchType;
                menuToolBarPresenter.EnableDisableNewFolderButton(searchResults, _isOfflineMode);
            }

            SearchTabPresenter.SetCurrentHistoryRecordSearchType(ToolbarPresenter.Current, searchResults);
            _basicSearch = false;
            // Root-folder results take the object of the toolbar's current container, so they are
            // listed under the workspace being browsed.
            if (searchResults is IFilePickerWorkSpaceRootFolders)
            {
                searchResults.WObject = ToolbarPresenter.Current.WObject;
            }

            MenuPillsPresenter.LoadFiltersAndFilterPills(searchResults);
            GridPresenter.RowCountModel.LoadMoreClicked = false;
            BottomBarPresenter.Location = null;
            
            BottomBarPresenter.GridSelectedItem = null;
            BottomBarPresenter.GridSelectedItems = null;
            // Measures only the awaited grid load; StartNew already starts the timer, and the
            // elapsed milliseconds become the search's execution time.
            var stopwatch = Stopwatch.StartNew();
            stopwatch.Start();
            await GridPresenter.Open(searchResults);
            stopwatch.Stop();
            // The search item may have been cleared while the grid was loading; tracking is then
            // skipped.
            if (SearchTabPresenter.SearchItem == null)
            {
                return;
            }
            SearchTabPresenter.SearchItem.SearchElapsedTime = stopwatch.ElapsedMilliseconds;
            TrackResultCount(GridPresenter.RowCountModel.RowCount);
            TrackCustomContainerViewChange(SearchTabPresenter.SearchItem.SearchItemsSource);
        }

        /// <summary>
        /// Only workspace and client sources produce a view-change event; any other source sends
        /// nothing.
        /// </summary>
        private void TrackCustomContainerViewChange(TabBarSearchItemsSource searchItemsSource)
        {
            switch (searchItemsSource)
            {
                case TabBarSearchItemsSource.WorkSpace:
                    Track("Workspace View Changed");
                    break;
                case TabBarSearchItemsSource.Client:
                    Track("Client View Changed");
                    break;
            }
        }

        /// <summary>
        /// Nothing is sent unless the search has both search text and an event ID; then zero rows
        /// gives "No results" and any other count "Returned Results".
        /// </summary>
        private void TrackResultCount(int rowCount)
        {
            if (string.IsNullOrEmpty(SearchTabPresenter.SearchItem.SearchText) ||
                string.IsNullOrEmpty(SearchTabPresenter.SearchItem.SearchEventId))
            {
                return;
            }
            if (rowCount == 0)
            {
                Track("No results");
            }
            else
            {
                
                Track("Returned Results");
            }
        }

        /// <summary>
        /// Fills the search item with the name, ID and database of the grid's current parent. When
        /// the search stays within that folder or workspace, its source is derived from the
        /// parent's type unless it came from the basic search panel. Setting the search tab's item
        /// happens after the bottom bar and navigation state are cleared.
        /// </summary>
        private void ToolbarPresenter_DoSearch(object sender, SearchItem e)
        {
            _basicSearch = true;
            if (GridPresenter.GridPresenterCurrentItemsParent != null)
            {
                e.ContainerName = GridPresenter.GetContainerName(GridPresenter.GridPresenterCurrentItemsParent.WObject);
                e.ContainerId = GridPresenter.GetContainerId(GridPresenter.GridPresenterCurrentItemsParent.WObject);
                e.SelectedContainerDatabase = GridPresenter.GetContainerDatabase(GridPresenter.GridPresenterCurrentItemsParent.WObject);
                if (GridPresenter.GridPresenterCurrentItemsParent.WObject!=null)
                {
                    e.ContainerWSTypes = GridPresenter.GridPresenterCurrentItemsParent.WObject.ObjectType;
                    if (GridPresenter.InCurrentFolderOrWorkspace(e))
                    {
                        e.SearchItemsSource = e.SearchItemsSource == TabBarSearchItemsSource.BasicSearchPanel ? TabBarSearchItemsSource.BasicSearchPanel : 
                            GridPresenter.GetCurrentFolderOrWorkspaceWSType(GridPresenter.GridPresenterCurrentItemsParent.WObject.ObjectType);
                        // Within the current folder or workspace, the parent object's own database
                        // replaces the value obtained from GetContainerDatabase.
                        e.SelectedContainerDatabase = GridPresenter.GridPresenterCurrentItemsParent.WObject.Database;
                    }
                }
               
            }
            BottomBarPresenter.Location = null;
            BottomBarPresenter.GridSelectedItem = null;
            BottomBarPresenter.GridSelectedItems = null;
            SearchTabPresenter.SearchItem = e;
            UserTabPresenter.Location = null;
            NavBarPresenter.UnSelectMenu();
        }

        /// <summary>
        /// The error bar is handed to the bottom bar as its validator first; if validation reports
        /// errors the dialog stays open. Otherwise the action is tracked, stored and the dialog
        /// closes with a true result.
        /// </summary>
        private void BottomBarPresenter_ActionSelected(object sender, WAction e)
        {
            BottomBarPresenter.Validate = ErrorBarPresenter;
            if (BottomBarPresenter.HasErrors)
            {
                return;
            }
            TrackAction(false);
            SelectedWAction = e;
            View.DialogResult = true;
            View.Close();
        }

        /// <summary>
        /// Cancel tracks with the cancelled flag, so TrackAction sends the cancelled variant of the
        /// save events.
        /// </summary>
        private void BottomBarPresenter_CancelClicked(object sender, EventArgs e)
        {
            TrackAction(true);
            View.DialogResult = false;
            View.Close();
        }

        /// <summary>
        /// Ignored during construction or when the name matches the current server
        /// case-insensitively, or when the server list does not know the name. The active server
        /// changes to the matching entry or stays as it was. The form text, every child presenter
        /// and the history are updated, and the starting location opens through the navigation-menu
        /// path.
        /// </summary>
        private async void BottomBarPresenter_ServerConnectionSelectionChanged(object sender, string e)
        {
            if (_bInitializationInProgress is true ||
                string.Compare(BottomBarPresenter.ServerList.current_server, e, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            var serverFound = ServerList.TryGetServerByName(e, null, out var server);
            if (!serverFound)
            {
                return;
            }

            // Falls back to the current server when no entry in the collection matches the name.
            ActiveServer = FindMatchedServer(e, Servers) ?? ActiveServer;

            var formText = ViewModel.FormText;
            // The old server name inside the title is replaced; with "Open - A" and a switch from
            // A to B, the title becomes "Open - B".
            ViewModel.FormText = formText.Replace(BottomBarPresenter.SelectedServer, e);
            BottomBarPresenter.SelectedServer = e;

            NavBarPresenter.ServerConnectionChanged(ActiveServer);
            UserTabPresenter.ServerConnectionChanged(ActiveServer);
            // Computed after the navigation bar and user tab bar have switched to the new server.
            var parent = GetStartingLocation();            
            GridPresenter.ServerInstance = ActiveServer;
            NavBarPresenter.ServerInstance = ActiveServer;
            ToolbarPresenter.ServerInstance = ActiveServer;
            MenuPillsPresenter.Server = ActiveServer;
            BottomBarPresenter.ServerInstance = ActiveServer;
            SearchTabPresenter.Server = ActiveServer;
            // History is cleared before the new starting location is opened, so back navigation
            // cannot return to containers of the previous server.
            ToolbarPresenter.ClearHistory();
            
            NavBarPresenter.SelectMenu(parent);
            NavBarPresenter_SelectContainer(sender,parent);
            
            if (!_isOfflineMode)
            {
                await GetAndSaveInfoPanelViews(ActiveServer);
            }
        }

        /// <summary>
        /// Looks the name up as an ID first. Failing that, it compares the name case-insensitively
        /// with the relative URL of each server's REST address and returns the first match, or null
        /// when nothing matches.
        /// </summary>
        private static IWWeldaVoServer FindMatchedServer(string name, IWWeldaVoServers servers)
        {
            var server = servers.ItemByID(name);
            if (server != null)
                return server;

            // fixing when server name is aliased
            foreach (IWWeldaVoServer s in servers)
            {
                string connectionName = weldaVo.Utilities.UrlUtil.GetRelativeUrl(s.RestUrl, true);
                if (string.Compare(name, connectionName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    server = s;
                    break;
                }
            }

            return server;
        }

        /// <summary>
        /// Turns a where-used object into a container. A workspace needs a properties call first;
        /// folders and clients are wrapped directly. Any other object type, or a non-object
        /// argument, does nothing. A found location is opened and tracked as a breadcrumb click
        /// from the view-location source.
        /// </summary>
        private void OnWhereUsed(object sender, object e)
        {
            IFilePickerContainer location = null;
            IWObject wObject = e as IWObject;
            if (wObject != null)
            {
                switch (wObject.ObjectType)
                {
                    case WSTypes.WST_WORKSPACE:
                        IWWorkspace wsppsObject = ActiveServer.RestAgency.WorkspaceAgent.GetWorkspaceProperties(wObject);
                        location = new CFilePickerWorkspace(ActiveServer, wsppsObject);
                        break;
                    case WSTypes.WST_FOLDER:
                        location = new CFilePickerFolder(ActiveServer.RestAgency, ActiveServer, wObject);
                        break;
                    case WSTypes.WST_Client:
                        location = new CFilePickerClient(ActiveServer.RestAgency, ActiveServer, wObject);
                        break;
                    default:
                        break;
                }
            }

            if (location != null)
            {
                NavigateToContainer(location);
                ViewModel.BreadCrumbClickedSource = "view location";
                ViewModel.SegmentContainer = location;
                Track("Breadcrumb Clicked");
            }
        }

        /// <summary>
        /// Restores the info panel's visible state, then computes the starting location on a worker
        /// thread and navigates to it. Workspaces and clients pass their own search item along.
        /// Online, the info-panel views are downloaded, and only after that is the analytics
        /// instance created.
        /// </summary>
        private async void OnWindowLoaded(object sender, EventArgs e)
        {
            this.menuToolBarPresenter.PropertiesIsChecked = FilePickerDataServiceBase.ReadInfoPanelVisibleValue();
            this.WorkPanelPresenter.Visible= this.menuToolBarPresenter.PropertiesIsChecked.GetValueOrDefault();
            GridPresenter.RowCountModel.LoadMoreClicked = false;
            this.Location = await Task.Run(this.GetStartingLocation);
            switch (this.Location)
            {
                case IFilePickerWorkSpace each:
                    this.NavigateToContainer(this.Location, each.SearchItem);
                    break;
                case IFilePickerClient each:
                    this.NavigateToContainer(this.Location, each.SearchItem);
                    break;
                default:
                    this.NavigateToContainer(this.Location);
                    break;
            }

            if (!_isOfflineMode)
            {
                await GetAndSaveInfoPanelViews(this.ActiveServer);
            }

            UpdateSegmentCommonProperties();
            FilePickerSegmentHandler.CreateFilePickerAnalyticsInstance(filePickerAnalyticsCommonProperties);
        }

        /// <summary>
        /// Refreshed before each analytics payload so the server, form type and window size reflect
        /// the current state.
        /// </summary>
        private void UpdateSegmentCommonProperties()
        {
            filePickerAnalyticsCommonProperties.Server = ActiveServer;
            filePickerAnalyticsCommonProperties.EnumFormType = _formType;
            filePickerAnalyticsCommonProperties.WindowHeight = ViewModel.Height.ToString();
            filePickerAnalyticsCommonProperties.WindowWidth = ViewModel.Width.ToString();
        }

        public bool EnableBottomBarDropdownButton { get; set; }
        /// <summary>
        /// Read by SetWTypeFilters; a name containing the checked text adds an extra all-files
        /// entry at the start of the type filters.
        /// </summary>
        public string HostApplicationName { get; set; }

        /// <summary>
        /// Raises the limit to 5000 on the grid container, the toolbar's current container and any
        /// search item they carry. It sets the load-more flag, reloads, and then recomputes the
        /// record count text. Refresh clears the load-more flag again before that count is
        /// computed.
        /// </summary>
        private async void MenuToolBarPresenter_OnLoadMoreButtonClick(object sender, EventArgs e)
        {
            if (GridPresenter == null)
            {
                return;
            }
            GridPresenter.RowCountModel.LoadMoreClicked = true;
            GridPresenter.RowCountModel.RowCountText = string.Empty;
            GridPresenter.DataGridContainer.Limit = 5000;
            ToolbarPresenter.Current.Limit = 5000;
            if (ToolbarPresenter.Current is IFilePickerSearch filePickerSearch)
            {
                filePickerSearch.SearchItem.Limit = 5000;
            }
            if (GridPresenter.DataGridContainer is IFilePickerSearch filePickerSearch1)
            {
                filePickerSearch1.SearchItem.Limit = 5000;
            }
            if (ToolbarPresenter.Current is IFilePickerWorkSpace filePickerWorkSpace)
            {
                filePickerWorkSpace.SearchItem.Limit = 5000;
            }

            await Refresh();
            UpdateDataGridRecordCountModel();
        }

        /// <summary>
        /// With 5000 rows the load-more button is hidden; otherwise it shows only when the
        /// container reports overflow. Zero or fewer rows shows the "no items" text. Otherwise, 250
        /// rows with overflow shows "250+" and without overflow "250", each followed by the
        /// item-count label.
        /// </summary>
        private void UpdateDataGridRecordCountModel()
        {
            if (GridPresenter.DataGridContainer == null)
            {
                return;
            }
            if (GridPresenter.RowCountModel.RowCount == 5000)
            {
                GridPresenter.RowCountModel.LoadMoreButtonVisibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                GridPresenter.RowCountModel.LoadMoreButtonVisibility = GridPresenter.DataGridContainer.Overflow
                    ? System.Windows.Visibility.Visible
                    : System.Windows.Visibility.Collapsed;
            }

            if (GridPresenter.RowCountModel.RowCount <= 0)
            {
                GridPresenter.RowCountModel.RowCountText = LocalizableResources.TOOLBAR_NO + " " + LocalizableResources.TOOLBAR_ITEM_COUNTS;
            }
            else
            {
                GridPresenter.RowCountModel.RowCountText = GridPresenter.DataGridContainer.Overflow
                    ? $"{GridPresenter.RowCountModel.RowCount}+ {LocalizableResources.TOOLBAR_ITEM_COUNTS}"
                    : $"{GridPresenter.RowCountModel.RowCount} {LocalizableResources.TOOLBAR_ITEM_COUNTS}";
            }

            menuToolBarPresenter.DataGridRecordCount = GridPresenter.RowCountModel;
        }

        /// <summary>
        /// The toolbar count is updated first, then the column-based filters are recomputed for the
        /// newly loaded rows.
        /// </summary>
        private void GridPresenter_OnRecordCountChange(object sender, EventArgs e)
        {
            if (menuToolBarPresenter == null)
            {
                return;
            }
            if (GridPresenter == null)
            {
                menuToolBarPresenter.DataGridRecordCount = null;
                return;
            }
            UpdateDataGridRecordCountModel();
            MenuPillsPresenter.UpdateColumnBasedFilters();
        }

        private void GridPresenter_OnSelectedRecordCountChange(object sender, int e)
        {
            menuToolBarPresenter.DataGridSelectedRecordCount = e;
        }

        #region protected methods
        /// <summary>
        /// Virtual so a derived picker can choose another start. Here it is the recent workspaces
        /// list, read from the portable cache for the offline open form type, with type filters
        /// applied.
        /// </summary>
        protected virtual IFilePickerContainer GetStartingLocation()
        {
            IFilePickerContainer container = _formType == IWEnumFormType.FormType_Open_Offline
                ? new CFilePickerPortableRecentWorkSpaces(ActiveServer, iwPortableCache.GetInstance())
                : new CFilePickerRecentWorkSpaces(ActiveServer);
            return SetTypeFilters(container);
        }

        /// <summary>
        /// Returns null for an empty or malformed starting location or when building the object
        /// from the ID throws; otherwise it gives the object for that ID on the active server.
        /// </summary>
        protected IWObject GetBrowseStartLocation()
        {
            if (string.IsNullOrEmpty(BrowseStartingLocation))
                return null;

            if (!WFolder.IsWellFormedIdString(BrowseStartingLocation))
                return null;
            try
            {
                return iwObjects.WObject.FromID(BrowseStartingLocation, ActiveServer.Display_name);
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Shortcuts are resolved first; when resolution returns null, an access-unavailable dialog
        /// is shown, owned by the picker window when the view is one, and navigation stops.
        /// Otherwise every region is synced and history is added. The grid then opens the
        /// container, or for client and workspace views a search starts.
        /// </summary>
        private void NavigateToContainer(IFilePickerContainer container, SearchItem searchItem = null)
        {
            container = SetTypeFilters(container);
            if (FilePickerDataServiceBase.IsShortcut(container.WObject)) //check for shortcut
            {
                container.WObject = FilePickerDataServiceBase.ResolveShortcut(container.WObject);
                if (container.WObject == null)
                {
                    var view = new AccessUnavailableDialog()
                    {
                        FilePickerContainer = container
                    };

                    // Preferred to specify the owner window
                    if (this.View is Window parentWindow)
                    {
                        view.Owner = parentWindow;
                    }

                    view.ShowDialog();
                    return;
                }
            }

            GridPresenter.GridPresenterCurrentItemsParent = container;
            ToolbarPresenter.Location = container;
            menuToolBarPresenter.EnableDisableNewFolderButton(container, _isOfflineMode);
            UserTabPresenter.Location = container;
            ErrorBarPresenter.ErrorText = ""; // Clear previous errors.
            BottomBarPresenter.Location = container;
            BottomBarPresenter.GridSelectedItem = null;
            BottomBarPresenter.GridSelectedItems = null;
            ToolbarPresenter.AddHistory(container);
            ToolbarPresenter.SelectedSearchType = GetDefaultSearchTypeByWorkFlow();
            SearchTabPresenter.SearchItem = null;
            WorkPanelPresenter.ShowSelectedItemToViewMessage(true);
            NavBarPresenter.SelectMenu(container);
            MenuPillsPresenter.HideFilters(_isOfflineMode);
            if (_isOfflineMode)
            {
                MenuPillsPresenter.LoadFiltersAndFilterPills(container);
                GridPresenter.RowCountModel.LoadMoreClicked = false;
                GridPresenter.Open(container);
            }
            else if (GridPresenter.GetClientWorspaceView(container) && !SearchTabPresenter.IsOutlook || (GridPresenter.GetClientWorspaceView(container) && SearchTabPresenter.IsOutlook && SearchTabPresenter.IsAttachment)) // drive search
            {
                ToolbarPresenter_DoSearch(this, searchItem ?? GridPresenter.BuildSearchItem(container));
            }
            else
            {
                MenuPillsPresenter.LoadFiltersAndFilterPills(container);
                GridPresenter.RowCountModel.LoadMoreClicked = false;
                GridPresenter.Open(container);
            }
        }
        #endregion

        #region Clean up and dispose

        /// <summary>
        /// Mirrors the subscriptions made in the constructor, including the offline condition for
        /// the error bar. It also removes the switch-popup handler that the filter pills handler
        /// adds.
        /// </summary>
        protected virtual void UnRegisterEventHandlers()
        {
            ToolbarPresenter.DoSearch -= ToolbarPresenter_DoSearch;
            ToolbarPresenter.DoAdvancedSearch -= ToolbarPresenter_DoAdvancedSearch;
            ToolbarPresenter.SelectedLibraryFilters -= ToolbarPresenter_SelectedLibraryFilters;
            ToolbarPresenter.SearchPopUpOpenedClosed -= ToolbarPresenter_SearchPopUpOpenedClosed;

            UserTabPresenter.SelectUser -= UserTabPresenter_SelectUser;
            SearchTabPresenter.SelectSearchContainer -= SearchTabPresenter_SelectSearchContainer;
            BottomBarPresenter.CancelClicked -= BottomBarPresenter_CancelClicked;
            BottomBarPresenter.ActionSelected -= BottomBarPresenter_ActionSelected;
            BottomBarPresenter.OpenWorkSpaceFolder -= BottomBarPresenter_OpenWorkSpaceFolder;
            BottomBarPresenter.ServerConnectionSelectionChanged -= BottomBarPresenter_ServerConnectionSelectionChanged;
            WorkPanelPresenter.WhereUsed -= OnWhereUsed;

            if (!_isOfflineMode)
            {
                ErrorBarPresenter.ErrorButtonClick -= ErrorButtonClick;
            }
            GridPresenter.Selected -= GridPresenter_OnSelected;
            GridPresenter.UnSelected -= GridPresenter_OnUnSelected;
            GridPresenter.Navigate -= GridPresenter_OnNavigate;
            GridPresenter.GotFocus -= GridPresenter_OnGotFocus;
            GridPresenter.RecordCountChange -= GridPresenter_OnRecordCountChange;
            GridPresenter.SelectedRecordCountChange -= GridPresenter_OnSelectedRecordCountChange;

            ToolbarPresenter.Navigate -= ToolbarPresenter_OnNavigate;
            NavBarPresenter.SelectContainer -= NavBarPresenter_SelectContainer;

            menuToolBarPresenter.OnGridSettingButtonClick -= MenuToolBarPresenter_OnGridSettingButtonClick;
            View.WindowLoaded -= OnWindowLoaded;
            menuToolBarPresenter.OnNewFolderButtonClick -= OnNewFolderButtonClick;
            MenuPillsPresenter.UpdatedFilters -= MenuToolBarPresenter_UpdatedFilters;
            MenuPillsPresenter.ApplySelectedFilterValues -= MenuToolBarPresenter_ApplySelectedFilterValues;
            menuToolBarPresenter.OnPropertiesButtonCheckedChanged -= MenuToolBarPresenter_PropertiesButtonCheckedChanged;
            menuToolBarPresenter.OnRefreshButtonClick -= MenuToolBarPresenter_OnRefreshButtonClick;
            menuToolBarPresenter.OnLoadMoreButtonClick -= MenuToolBarPresenter_OnLoadMoreButtonClick;

            WorkPanelPresenter.WhereUsedDatabase -= AddOnWhereUsedDatabaseToLibraries;
            View.ClassicNewSwitchClosed -= OnClassicNewSwitchClosed;
            View.SwitchPopupOpened -= OnSwitchPopupOpened;
            View.SwitchToClassic -= OnSwitchToClassic;
        }

        /// <summary>
        /// Only the disposing path does work. Handlers are removed first so no event reaches a
        /// child presenter after it is disposed, and the pending selection load is cancelled before
        /// its source is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;

            UnRegisterEventHandlers();

            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();

            WorkPanelPresenter.Dispose();
            GridPresenter.Dispose();
            BottomBarPresenter.Dispose();
            MenuPillsPresenter.Dispose();
            ToolbarPresenter.Dispose();
            menuToolBarPresenter.Dispose();
            UserTabPresenter.Dispose();
            SearchTabPresenter.Dispose();
            // Segment: For calling dispose of SegmentActiveView TrackPage logic
            FilePickerSegmentActiveView.Reset();
            CDisplayFormat.Reset();
            ImageConverter.ClearIconCache();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rebuilds the container's type filter list from the given strings. With a null container
        /// or null list, the container is returned unchanged. Indexes run from 0 in the order
        /// added, and an entry is default when its index equals the selected index and the
        /// container does not make email the default. The email entry is added last for the
        /// IsOutlook caller type.
        /// </summary>
        protected IFilePickerContainer SetWTypeFilters(IFilePickerContainer container, ArrayList typeFilters, uint selectedTypeFilterIndex)
        {
            if (container != null && typeFilters != null)
            {
                WOpenTypeFilters wotypefilters = new WOpenTypeFilters(typeFilters);
                container.TypeFilters.Clear();

                uint typeFilterIndex = 0;
                // The host name is compared in lower case. When it contains the checked text and
                // the first filter has a value after '|', an "All" entry takes index 0 and the
                // remaining entries shift up by one.
                if (!string.IsNullOrEmpty(HostApplicationName) && HostApplicationName.ToLower().Contains("visio"))
                {
                    var fileTypeValue = GetTypeFilterValue(typeFilters, (int)typeFilterIndex);
                    if(!string.IsNullOrEmpty(fileTypeValue))
                    {
                        container.TypeFilters.Add(new FilePickerTypeFilter
                        {
                            FilterName = FilePickerConstants.All,
                            FilterProperty = new TypeFilterProperty()
                            {
                                FilterId = "",
                                FilterTypeIndex = typeFilterIndex,
                                IsDefault = typeFilterIndex == selectedTypeFilterIndex && !SetEmailAsDefault(container)
                            }
                        });
                        typeFilterIndex++;
                    }
                }
                // Each filter parsed by WOpenTypeFilters becomes one entry whose ID joins its
                // types with commas; with types "A" and "B", the ID is "A,B".
                foreach (var item in wotypefilters)
                {
                    container.TypeFilters.Add(new FilePickerTypeFilter
                    {
                        FilterName = item.Description,
                        FilterProperty = new TypeFilterProperty()
                        {
                            FilterId = string.Join(",", item.Types),
                            FilterTypeIndex = typeFilterIndex,
                            IsDefault = typeFilterIndex == selectedTypeFilterIndex  && !SetEmailAsDefault(container)
                        }
                    });
                    typeFilterIndex++;
                }
                // The email entry is appended only when the caller is the IsOutlook type and the
                // container allows it. It gets the next free index and is default exactly when
                // SetEmailAsDefault is true.
                if (IsOutlook() && container.IncludeEmailFilter)
                {
                    container.TypeFilters.Add(
                        new FilePickerTypeFilter
                        {
                            FilterName = FilePickerConstants.EmailFilter + " (*.mime,*.gw,*.notes,*.eml, *.msg)",
                            FilterProperty = new TypeFilterProperty()
                            {
                                FilterId = "MIME,GW,NOTES,EML,MSG",
                                FilterTypeIndex = typeFilterIndex,
                                IsDefault = SetEmailAsDefault(container)
                            }
                        });
                }
            }

            return container;
        }

        /// <summary>
        /// Returns the part after the first '|' in the entry at the index, so "Text|*.txt" gives
        /// "*.txt". An entry without '|', or one that is not a string, gives an empty string.
        /// </summary>
        private static string GetTypeFilterValue(ArrayList typeFilters, int index)
        {
            var filters = typeFilters[index] as string;
            return filters is { } && filters.Split('|').Length > 1 ? filters.Split('|')[1] : string.Empty;
        }

        // We need to provide support to set the default container to facet search criteria. 
        // FacetSearch contains Associates_IDs in Search item whereas other types of search have it in WObject(IWD_FACET_ASSOCIATES)
        private static bool SetEmailAsDefault(IFilePickerContainer container)
        {
            // Email is the default for a folder with a non-empty EMail value or for a document
            // search whose search item has the email search type.
            bool emailFacetType = container is IFilePickerSearchDocuments {SearchItem: not null} filePickerSearchDocuments && filePickerSearchDocuments.SearchItem.SearchType == SearchType.Emails;
            return (container is IFilePickerFolder folder && !string.IsNullOrEmpty(folder.EMail)) || emailFacetType;
        }

        /// <summary>
        /// Virtual hook that every navigation path calls; here it returns the container unchanged,
        /// while a derived picker can apply SetWTypeFilters.
        /// </summary>
        protected virtual IFilePickerContainer SetTypeFilters(IFilePickerContainer container)
        {
            return container;
        }

        /// <summary>
        /// Closing the classic/new switch without switching keeps the native picker selected.
        /// </summary>
        private void OnClassicNewSwitchClosed(object sender, EventArgs e)
        {
            Track("Opt-Out of Native File Picker-Cancel");
            ViewModel.UseNativeFilePicker = true;
        }

        /// <summary>
        /// Switching back to the classic picker closes this dialog through the cancel path, so the
        /// result is false.
        /// </summary>
        private void OnSwitchToClassic(object sender, EventArgs e)
        {
            Track("Opt-Out of Native File Picker-Switch back");
            BottomBarPresenter_CancelClicked(sender, e);
        }

        private void OnSwitchPopupOpened(object sender, EventArgs e)
        {
            Track("Opt-Out of Native File Picker");
        }

        /// <summary>
        /// Fetches the visible document attributes, then the workspace attributes, for the user's
        /// preferred database, and writes each under the server's display name on a worker thread.
        /// A failure is logged and stops the remaining steps.
        /// </summary>
        private static async Task GetAndSaveInfoPanelViews(IWWeldaVoServer server)
        {
            try
            {
                var docViews = await FilePickerProfileDataService.Instance.GetDocumentVisibleAttributes(
                    server.RestAgency.FormAgent, FilePickerDataServiceBase.UserPreferredDatabase(server));

                await Task.Run(() => FilePickerDataServiceBase.WriteInfoPanelView(server.Display_name, "Documents", docViews));

                var workspaceViews = await FilePickerProfileDataService.Instance.GetWorkspaceVisibleAttributes(
                    server.RestAgency.FormAgent, FilePickerDataServiceBase.UserPreferredDatabase(server));

                await Task.Run(() => FilePickerDataServiceBase.WriteInfoPanelView(server.Display_name, "Workspaces", workspaceViews));
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, string.Empty, 0);
            }
        }

        #endregion

        /// <summary>
        /// Sends an event only for the save-as-new-document or new-version cases; any other action
        /// or mode tracks nothing.
        /// </summary>
        private void TrackAction(bool isCancelled)
        {
            if (IsSavingNewDocument)
            {
                Track(isCancelled ? "Save As Cancelled" : "Item Saved As New");
            }
            else if (IsSavingNewVersion)
            {
                Track(isCancelled ? "Item Save As New Version of Different Document Cancelled" : "Item Saved as New Version of Different Document");
            }
        }

        /// <summary>
        /// Starts from the active-view name and merges or replaces entries per event ID. Search
        /// result events replace the base entries with search event ID, row count and elapsed time.
        /// View-change events keep the base entries when the search tab item has no search type.
        /// Unknown events return only the base entries.
        /// </summary>
        public virtual Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            UpdateSegmentCommonProperties();
            var searchTabItemType = SearchTabPresenter.SearchItem?.SearchTabSelectedSearchType;
            var filePickerAnalyticInfo = new Dictionary<string, object>
            {
                { "activeView ", ViewModel.SegmentContainer?.Name }
            };
            switch (eventId)
            {
                case "Breadcrumb Clicked":
                    filePickerAnalyticInfo = FilePickerPresenterCommon.MergeDictionaries(filePickerAnalyticInfo, new Dictionary<string, object>
                        {
                            {"breadcrumbText", ViewModel.SegmentContainer?.Name},
                            {"breadcrumbType", GetBreadCrumbType(ViewModel.SegmentContainer?.WObject?.ObjectType)},
                            {"source", ViewModel.BreadCrumbClickedSource}
                        });
                    break;
                case "Navigation Arrow Clicked":
                    filePickerAnalyticInfo = FilePickerPresenterCommon.MergeDictionaries(filePickerAnalyticInfo, new Dictionary<string, object>
                    {
                        {"type", FilePickerSegmentConstants.NavigationArrowKey.ContainsKey(ViewModel.ButtonToolTip)? FilePickerSegmentConstants.NavigationArrowKey[ViewModel.ButtonToolTip]: string.Empty}
                    });
                    break;
                case "Navigation Menu Clicked":
                    filePickerAnalyticInfo = FilePickerPresenterCommon.MergeDictionaries(filePickerAnalyticInfo, new Dictionary<string, object>
                    {
                        {"navigationText",ViewModel.SegmentContainer?.Name},
                        {"navigationTitle",ViewModel.SegmentContainer?.Name}
                    });
                    break;
                case "Opt-Out of Native File Picker-Switch back":
                    filePickerAnalyticInfo = FilePickerPresenterCommon.MergeDictionaries(filePickerAnalyticInfo, new Dictionary<string, object>
                    {
                        {"optOutReason", ViewModel.FilePickerSwitchFeedback.Trim()}
                    });
                    break;
                case "No results":
                    filePickerAnalyticInfo = new Dictionary<string, object>
                    {
                        {"searchEventId", SearchTabPresenter.SearchItem.SearchEventId},
                        {"resultCount ",GridPresenter.RowCountModel.RowCount},
                        {"searchExecTime ",SearchTabPresenter.SearchItem.SearchElapsedTime}
                    };
                    break;
                case "Returned Results":
                    filePickerAnalyticInfo = new Dictionary<string, object>
                    {
                        {"searchEventId", SearchTabPresenter.SearchItem.SearchEventId},
                        {"resultCount ",GridPresenter.RowCountModel.RowCount },
                        {"searchExecTime ",SearchTabPresenter.SearchItem.SearchElapsedTime}
                    };
                    break;
                case "Side Panel Action":
                    filePickerAnalyticInfo = GetSidePanelActionAnalyticInfo();
                    break;
                case "Client View Changed":
                    if (searchTabItemType is SearchType type)
                    {
                        filePickerAnalyticInfo = new Dictionary<string, object>
                        {
                            { "newClientViewTabName", GetCustomViewType(type) }
                        };
                    }
                    break;
                case "Workspace View Changed":
                    if (searchTabItemType is SearchType workspaceViewSearchItemType)
                    {
                        filePickerAnalyticInfo = new Dictionary<string, object>
                        {
                            { "newWorkspaceViewTabName", GetCustomViewType(workspaceViewSearchItemType) }
                        };
                    }

                    break;
            }

            return filePickerAnalyticInfo;
        }

        /// <summary>
        /// Maps a search type to its tab name, or an empty string when the type has no entry.
        /// </summary>
        private static object GetCustomViewType(SearchType type)
        {
            return FilePickerSegmentConstants.TabBarCustomSearchItem.ContainsKey(type)
                ? FilePickerSegmentConstants.TabBarCustomSearchItem[type]
                : string.Empty;
        }

        /// <summary>
        /// Gives the enum name of the object type, or an empty string when there is no object type.
        /// </summary>
        private static string GetBreadCrumbType(WSTypes? objectType)
        {
            return objectType == null ? string.Empty : Enum.GetName(typeof(WSTypes), objectType);
        }

        public virtual void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }

        /// <summary>
        /// Tracking runs before Visible changes, so a hidden panel reports "open" as the new state
        /// and a visible one reports "close". When objects are selected, the first one adds its
        /// type and name.
        /// </summary>
        private Dictionary<string, object> GetSidePanelActionAnalyticInfo()
        {
            var filePickerAnalyticInfo = new Dictionary<string, object>
            {
                ["newState"] = WorkPanelPresenter.Visible == false ? "open" : "close"
            };
            if(SelectedWObjects == null)
            {
                return filePickerAnalyticInfo;
            }
            if (SelectedWObjects.Count > 0)
            {
                string type;
                type = FilePickerSegmentHandler.GetSegmentSelectedObject(SelectedWObjects.Item(0), out var statusMessage);
                filePickerAnalyticInfo["type"] = type;
                filePickerAnalyticInfo["name"] = statusMessage;
            }

            return filePickerAnalyticInfo;
        }

        /// <summary>
        /// Tells the navigation bar whether the toolbar's search popup is open; nothing is done
        /// when the navigation bar is missing.
        /// </summary>
        private void ToolbarPresenter_SearchPopUpOpenedClosed(object sender, bool e)
        {
            if (NavBarPresenter != null)
            {
                NavBarPresenter.IsSearchPopUpOpened = e;
            }
        }

        /// <summary>
        /// The value is stored under a fixed registry key, with the server name in lower case as
        /// the value name, so "SRV" and "srv" share one entry. An empty server name stores nothing.
        /// </summary>
        protected static void WriteLastOpenLocation(string server, string location)
        {
            // Remembers last opened location per App & per Server
            if (string.IsNullOrEmpty(server))
                return;

            RegistryHandler.SetStringValue("Software\\weldaVo\\Work\\10.0\\NativeFilePicker\\LastLocation\\", server.ToLowerInvariant(), location);
        }

        /// <summary>
        /// Reads the value written by WriteLastOpenLocation, with the same lower-case name, and
        /// splits it on the separator. An empty server name, or a missing value, gives an empty
        /// array.
        /// </summary>
        protected static string[] ReadLastOpenLocation(string server)
        {
            var emptyResult = Array.Empty<string>();
            if (string.IsNullOrEmpty(server))
                return emptyResult;

            var result = RegistryHandler.GetStringValue("Software\\weldaVo\\Work\\10.0\\NativeFilePicker\\LastLocation\\", server.ToLowerInvariant(), string.Empty)
                .Split(new[] { LocationFormatSeparator }, StringSplitOptions.RemoveEmptyEntries);

            return result;
        }

        /// <summary>
        /// Returns 1 unless there are at least two filters and the caller is the IsOutlook type.
        /// For example, three filters and index 2 from that caller give 2; from any other caller
        /// they give 1.
        /// </summary>
        public uint GetBrowseFilterIndex(ArrayList typeFilters, uint typeFilterSelectedIndex)
        {
            if(typeFilters == null || typeFilters.Count <= 1 || !IsOutlook())
            {
                return 1;
            }
            return typeFilterSelectedIndex;
        }

        private bool IsOutlook()
        {

            return OpenFormCaller == OpenFormCallerType.Outlook;
        }

        /// <summary>
        /// Settable factory used to create the presenter; replacing it changes what every caller
        /// receives, and the default builds this class with the given form type.
        /// </summary>
        public static Func<IFilePickerView, IWWeldaVoServer, IWWeldaVoServers, IWEnumFormType, IFilePickerPresenter> CreateInstance { get; set; } =
            (IFilePickerView view, IWWeldaVoServer server, IWWeldaVoServers servers, IWEnumFormType formTyp) => new FilePickerPresenter(view, server, servers, formTyp);
    }
}

/*
 * Runs the file picker's toolbar. It listens to the toolbar view and its view model, keeps the
 * navigation history and breadcrumb trail in step with the current location, manages which
 * libraries are selected, and stores the basic search history and analytics. Navigation handlers
 * update the shared IFilePickerHistory, refresh the buttons through UpdateToolBarUi, and set
 * Location; that setter recomputes the search, workspace, client and quick-link flags and rebuilds
 * the breadcrumb. The handlers then raise Navigate. Library filters are rebuilt whenever
 * ServerInstance is assigned, and menu clicks reaching NotifyPresenter change _selectedFilters,
 * which UpdateDisplay turns into the view model's SelectedLibraryFilters. Basic searches leave
 * through DoSearch and dialog searches through DoAdvancedSearch, each followed by a tracking call.
 * Instances come from the replaceable CreateInstance factory, and Dispose detaches the handlers
 * and disposes the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.AdvancedSearch;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.iwFilePicker.ToolBar.Models;
using weldaVo.iwFilePicker.ToolBar.ViewModels;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Besides presenting the toolbar, the class supplies analytics: Track asks
    /// GetFilePickerAnalyticInfo for the properties of an event id and sends them, so any state
    /// those properties read must be set before Track is called.
    /// </summary>
    public class FilePickerToolBarPresenter : IFilePickerToolBarPresenter, IDisposable, IFilePickerAnalytic
    {
        #region "Fields"

        private readonly IFilePickerToolBarView _view;
        private readonly IFilePickerHistory _history;
        private readonly IFilePickerToolBarViewModel _filePickerToolBarViewModel;
        /// <summary>
        /// Caller of the form; its setter also keeps the view model's IsInOutLook flag in step with
        /// it.
        /// </summary>
        private OpenFormCallerType _openFormCaller;
        private IWWeldaVoServer _serverInstance;
        private bool _inWorkSpace;
        private bool _inClient;
        /// <summary>
        /// True while the toolbar shows search results. The Location setter, the navigation
        /// handlers and the search handlers all write it, and SetUpBreadCrumb reads it through
        /// InSearchMode to choose which crumbs to build.
        /// </summary>
        private bool _inSearchMode;
        private bool _inQuickLinks;
        /// <summary>
        /// Last container assigned through Location; only the setter writes it, and the setter
        /// derives every mode flag from it.
        /// </summary>
        private IFilePickerContainer _location;
        /// <summary>
        /// Command object from the view model, passed to every FilterMenuItemViewModel built for
        /// the library menu so that clicks on it reach the view model.
        /// </summary>
        private readonly SelectedItemMessenger _cmd;
        /// <summary>
        /// Current library selection. Normally it maps a filter name to its filter id. While "all
        /// libraries" is active it holds a single entry keyed FILTER_ALL_LIBRARIES whose value
        /// GetSelectedDbs casts to HashSet&lt;string&gt;.
        /// </summary>
        private readonly Dictionary<string, object> _selectedFilters;
        /// <summary>
        /// Upper bound on how many texts per search type WriteSearchHistory persists; the in-memory
        /// history list itself is not trimmed.
        /// </summary>
        private const int MAX_SEARCH_HISTORY_ENTRY = 20;
        private readonly IWEnumFormType _formType;
        /// <summary>
        /// Search type captured when the search pop-up opens; the "Search Type Updated" analytics
        /// event reports it as the previous type.
        /// </summary>
        private SearchType previouslySelectedSearchType;
        /// <summary>
        /// Last basic search built by CreateSearchItem; it is read by the "Search Executed"
        /// analytics and by the search-results breadcrumb for the search box text.
        /// </summary>
        private SearchItem _searchItem;
        /// <summary>
        /// Counts basic searches made since Location was last set; every search click increments it
        /// and the Location setter resets it to zero.
        /// </summary>
        private int searchRefinement;
        /// <summary>
        /// Backing value for SelectedSearchType; the setter may replace the requested type with a
        /// fallback.
        /// </summary>
        private SearchType _searchType;

        #endregion "Fields"

        #region "Properties"

        public IFilePickerToolBarViewModel ViewModel => this._filePickerToolBarViewModel;

        /// <summary>
        /// Current entry of the shared navigation history, which can differ from Location, for
        /// example while Location is null between navigation steps.
        /// </summary>
        public IFilePickerContainer Current => this._history.Current;

        public IFilePickerContainer Location
        {
            get => this._location;
            set
            {
                // Every flag is computed before SetUpBreadCrumb runs, because that method reads
                // them through the In* properties to pick the breadcrumb mode.
                this._inSearchMode = value is IFilePickerSearch || value is IFilePickerAdvancedSearch;
                this._location = value;
                this._inWorkSpace = value is not null && value.WObject is not null &&
                                    (value.WObject.ObjectType == WSTypes.WST_WORKSPACE ||
                                     value.WObject.ObjectType == WSTypes.WST_WORKSPACE_SHORTCUT);
                this._inClient = value is not null && value.WObject is not null &&
                    value.WObject.ObjectType == WSTypes.WST_Client;
                // The pattern binds as value is not null && (value is A or B or ...), so a null
                // value or any other container leaves the quick-link flag false.
                this._inQuickLinks = value is not null && value is IFilePickerRecentDocuments or
                    CFilePickerCheckedoutDocuments or
                    IFilePickerRecentFolders or
                    IFilePickerRecentClients or
                    IFilePickerMyFavorites or
                    IFilePickerRecentWorkSpaces or
                    IFilePickerMyMatters or
                    IFilePickerRecentEMails or
                    IFilePickerMyFiledEMails;
                // Rebuilds the breadcrumb from scratch for the new location; assigning null clears
                // the trail and resets all four flags.
                SetUpBreadCrumb(value, true);

                // A new location starts a new refinement count for the search analytics.
                this.searchRefinement = 0;
            }
        }

        public SearchItem BreadCrumbSearchData
        {
            set
            {
                // Clearing the search data leaves search mode; a non-null item keeps whatever
                // search flag is already set, such as the one View_SearchClick sets.
                if (value == null)
                {
                    this._inSearchMode = false;
                }

                // Rebuilds the breadcrumb for the search item without touching Location or the
                // workspace, client and quick-link flags; a SearchItem yields the disabled "search
                // results" crumb.
                this.SetUpBreadCrumb(value);
            }
        }

        public OpenFormCallerType OpenFormCaller
        {
            get => this._openFormCaller;
            set
            {
                this._openFormCaller = value;

                // The view model is only written when it exists; any caller other than Outlook
                // clears IsInOutLook.
                if (this._filePickerToolBarViewModel != null && value == OpenFormCallerType.Outlook)
                {
                    this._filePickerToolBarViewModel.IsInOutLook = true;
                }
                else
                {
                    if (this._filePickerToolBarViewModel != null)
                    {
                        this._filePickerToolBarViewModel.IsInOutLook = false;
                    }
                }
            }
        }

        public SearchType SelectedSearchType
        {
            get => this._searchType;
            set
            {
                this._searchType = value;
                // Looked up before the None check so that both the found and the fallback branches
                // can use it.
                var searchByTypeItem = this.ViewModel.SearchByTypeData.FirstOrDefault(x => x.Value == value);

                // None always clears the combo selection, even when SearchByTypeData has an entry
                // for it.
                if (this._searchType == SearchType.None)
                {
                    this.ViewModel.SelectedSeachByTypeItem = null;
                    return;
                }

                if (searchByTypeItem != null)
                {
                    this.ViewModel.SelectedSeachByTypeItem = searchByTypeItem;
                    return;
                }

                // An unsupported type falls back to the first available one. For example, if the
                // data offers only Documents and Emails and Clients is requested, _searchType
                // becomes Documents; with no data at all it becomes None.
                if (this.ViewModel.SearchByTypeData.Count > 0)
                {
                    this._searchType = this.ViewModel.SearchByTypeData[0].Value;
                    this.ViewModel.SelectedSeachByTypeItem = this.ViewModel.SearchByTypeData[0];
                }
                else
                {
                    this._searchType = SearchType.None;
                    this.ViewModel.SelectedSeachByTypeItem = null;
                }
            }
        }
        public IWWeldaVoServer ServerInstance
        {
            get => this._serverInstance;
            set
            {
                // Order matters: the view and view model get the server first, then filters are
                // built from its database list, then the saved selection is validated and applied,
                // and finally the display text is derived.
                this._serverInstance = value;

                if (this._view != null)
                {
                    this._view.ServerInstance = value;
                }

                this._filePickerToolBarViewModel.ServerInstance = value;
                this._filePickerToolBarViewModel.ServerInstanceSwitch();
                // BuildLibraryFilters may already mark the preferred library and persist it when
                // nothing is saved; the selection dictionary is cleared just afterwards anyway.
                this._filePickerToolBarViewModel.Filters = this.BuildLibraryFilters();


                // Saved library names that the current server does not list are dropped here, so a
                // library removed from the server cannot stay selected.
                var userSelectedLibraries = GetSelectedLibraryFromRegistry(FilePickerDataServiceBase.ReadUserSelectedLibraries());
                // Clearing the selection makes the selection that follows rely only on the saved
                // libraries or the preferred database.
                this._selectedFilters.Clear();

                this.AddFiltersToSelection(userSelectedLibraries);

                // Listeners of SelectedLibraryFilters receive this dictionary, because the event
                // is raised before UpdateDisplay replaces it with one derived from
                // _selectedFilters.
                this._filePickerToolBarViewModel.SelectedLibraryFilters = AddUserSelectedLibraries(userSelectedLibraries);

                this.InvokeSelectedLibraries();
                this.UpdateDisplay();
            }
        }

        /// <summary>
        /// Keeps only saved names the server lists, in their saved order. Example: saved
        /// ["A","B","X"] with server databases {A, B} gives ["A","B"]; an empty input gives an
        /// empty array.
        /// </summary>
        private string[] GetSelectedLibraryFromRegistry(string[] libs)
        {
            var validatedLibs = new List<string>();
            var dbList = GetServerDataBases();
            for (int i = 0; i < libs.Length; i++)
            {
                if (dbList.Contains(libs[i]))
                    validatedLibs.Add(libs[i]);
            }
            return validatedLibs.ToArray();
        }

        /// <summary>
        /// Wraps the selection as the "libraries" entry the view model and listeners expect. An
        /// empty selection falls back to a one-element array holding the user's preferred database
        /// for this server.
        /// </summary>
        private Dictionary<string, string[]> AddUserSelectedLibraries(string[] userSelLib)
        {
            var dbList = GetServerDataBases();
            var dictSelectedDb = new Dictionary<string, string[]>();
            var orderedList = new List<string>();
            if (userSelLib.Length != 0)
            {
                for (int i = 0; i < userSelLib.Length; i++)
                {
                    if (dbList.Contains(userSelLib[i]))
                        orderedList.Add(userSelLib[i]);
                }
                dictSelectedDb.Add("libraries", orderedList.ToArray());
            }
            else
            {
                // This branch also runs when every saved name was rejected by validation, because
                // the caller passes the already filtered array.
                dictSelectedDb.Add("libraries", new string[] { FilePickerDataServiceBase.UserPreferredDatabase(this.ServerInstance) });
            }
            return dictSelectedDb;
        }

        /// <summary>
        /// The four mode flags are read-only views of state set in the Location setter and the
        /// navigation and search handlers.
        /// </summary>
        public bool InSearchMode => this._inSearchMode;

        public bool InWorkSpace => this._inWorkSpace;

        public bool InClient => this._inClient;

        public bool InQuickLinks => this._inQuickLinks;

        #endregion "Properties"

        #region "Analytics Properties"
        /// <summary>
        /// True until the first basic search click; the "Search Executed" event reports it as
        /// searchAtLogin.
        /// </summary>
        private bool searchAtLogin = true;
        /// <summary>
        /// Never changes, so basic search events always report "simple" complexity; advanced
        /// searches report "advanced" separately.
        /// </summary>
        private readonly bool isSingleSearch = true;
        #endregion "Analytics Properties"

        #region "Constructors"
        /// <summary>
        /// Each initializer reads its own FilePickerConfiguration once per presenter;
        /// SetBreadCrumbClient only adds a client crumb when the flag is true and the profile field
        /// is a WSProfileAttributeID.
        /// </summary>
        private readonly bool _isCustomTabEnabled = new FilePickerConfiguration().IsCustomTabEnabled;
        private readonly object _customTabMetadataFieldWSProfile = new FilePickerConfiguration().CustomTabMetadatFieldWSProfile;
        /// <summary>
        /// Private: instances are made through the CreateInstance delegate. The view and history
        /// are required; a null for either throws ArgumentNullException.
        /// </summary>
        private FilePickerToolBarPresenter(IFilePickerToolBarView view, IFilePickerHistory history, IWEnumFormType formType)
        {
            // _formType is assigned first because UpdateToolBarUi reads IsOfflineMode, which
            // depends on it.
            this._formType = formType;
            this._view = view ?? throw new ArgumentNullException("view");
            this._history = history ?? throw new ArgumentNullException("history");
            this._filePickerToolBarViewModel = FilePickerToolBarViewModel.CreateInstance(formType);
            // The buttons are set from the history's state before any handler is attached, so the
            // toolbar starts consistent with the injected history.
            this.UpdateToolBarUi();

            this._view.BackButtonClick += this.View_BackButtonClick;
            this._view.NextButtonClick += this.View_NextButtonClick;
            this._view.UpButtonClick += this.View_UpButtonClick;
            this._view.ExpandButtonClick += this.View_ExpandButtonClick;
            this._view.PathButtonClick += this.View_PathButtonClick;
            this._view.Select += this.View_Select;
            this._view.CloseSearchHistoryRecordClick += this.View_CloseSearchHistoryRecordClick;
            this._view.SearchClick += this.View_SearchClick;
            this._view.SelectedBreadCrumb += this.View_SelectedBreadCrumb;
            this._view.BreadCrumbEllipseClick += this.View_BreadCrumbEllipseClick;
            this._view.SearchHistorySelectedItem += this.ViewOnSearchHistorySelectedItem;
            this._view.ClearSearchHistoryClick += this.View_ClearSearchHistoryClick;
            this._view.SearchByTypeSelectionChanged += this.View_SearchByTypeSelectionChanged;
            this._view.SearchPopUpOpened += this.View_SearchPopUpOpened;
            this._view.SearchPopUpClosed += View_SearchPopUpClosed;
            this._view.ToggleMenuColor += this.ToggleMenuColor;
            this._view.SubMenuClosed += this.SubMenuClosed;
            // Library menu clicks come from the view model rather than the view; this subscription
            // is what lets FilePickerToolBarViewModel_NotifyPresenter change the selection.
            this._filePickerToolBarViewModel.NotifyPresenter += this.FilePickerToolBarViewModel_NotifyPresenter;
            // _cmd must be taken from the view model before BuildLibraryFilter runs, since every
            // filter item receives it.
            this._cmd = this._filePickerToolBarViewModel.Command;
            this._selectedFilters = new Dictionary<string, object>();
            // Persisted history for all six search types is loaded once here; later changes are
            // written back per type by WriteSearchHistory.
            this._filePickerToolBarViewModel.SearchHistoryData = ReadSearchHistoryData();
            // Binding happens after the history data is set, so the view's first binding pass
            // already sees it.
            this._view.ViewDataContext = this._filePickerToolBarViewModel;
            this._view.ApplyUserSelectedLibraries += ApplyUserSelectedLibraries;
            this._view.UpdateMostRecentSearchText += this.UpdateMostRecentSearchText;
            this._view.AdvanceSearchClick += this.View_AdvanceSearchClick;
            this._view.LoadSearchTips += View_LoadSearchTips;
        }

        /// <summary>
        /// Creates the tips view and presenter through their factories and shows the dialog,
        /// passing the sender through to ShowDialog.
        /// </summary>
        private static void View_LoadSearchTips(object sender, EventArgs e)
        {
            var filePickerSearchTipsView = SearchTips.FilePickerSearchTips.CreateInstance.Invoke();
            var searchTipsPresenter = SearchTips.FilePickerSearchTipsPresenter.CreateInstance.Invoke(filePickerSearchTipsView);
            searchTipsPresenter.ShowDialog(sender);
        }

        /// <summary>
        /// Mirrors the latest search text typed in the view into the view model.
        /// </summary>
        private void UpdateMostRecentSearchText(object sender, string searchTxt)
        {
            this._filePickerToolBarViewModel.MostRecentSearchText = searchTxt;
        }

        /// <summary>
        /// Lets the view push the current library selection to SelectedLibraryFilters listeners
        /// without changing it.
        /// </summary>
        private void ApplyUserSelectedLibraries(object sender, EventArgs e)
        {
            this.InvokeSelectedLibraries();
        }
        #endregion "Constructors"

        #region "Events"

        public event EventHandler<SearchItem> DoSearch;

        public event EventHandler<FilePickerAdvancedSearch> DoAdvancedSearch;

        public event EventHandler<IFilePickerContainer> Navigate;

        public event EventHandler<Dictionary<string, string[]>> SelectedLibraryFilters;

        public event EventHandler<bool> SearchPopUpOpenedClosed;

        #endregion

        #region "Event Handers"


        /// <summary>
        /// Ignores anything that is not a history model. The view model fields are filled before
        /// Track because GetFilePickerAnalyticInfo reads ClickedIndex and SearchEventId for "Result
        /// List Clicked".
        /// </summary>
        private void ViewOnSearchHistorySelectedItem(object sender, object e)
        {
            if (e is not IFilePickerToolBarSearchHistoryModel) return;
            this._filePickerToolBarViewModel.ClickedIndex = ((IFilePickerToolBarSearchHistoryModel)e).ClickedIndex;
            this._filePickerToolBarViewModel.SearchEventId = ((IFilePickerToolBarSearchHistoryModel)e).SearchEventId;
            this._filePickerToolBarViewModel.SearchText = ((IFilePickerToolBarSearchHistoryModel)e).SearchDataModel.SearchText;
            Track("Result List Clicked");
            // Re-runs the stored search through the normal search path; when its model reports
            // FromSearchHistory, CreateSearchItem reuses the SearchEventId set above instead of a
            // new Guid.
            this.View_SearchClick(sender, ((IFilePickerToolBarSearchHistoryModel)e).SearchDataModel);
        }

        /// <summary>
        /// Rebuilds the drop-down tree from the current crumbs each time the ellipsis is clicked;
        /// with no crumbs the helper returns null and the tree stays empty.
        /// </summary>
        private void View_BreadCrumbEllipseClick(object sender, EventArgs e)
        {
            this._filePickerToolBarViewModel.BreadCrumbTreeViewData.Clear();
            var result = AddBreadCrumbTreeViewModeNoe(0, null);

            if (result is not null)
            {
                this._filePickerToolBarViewModel.BreadCrumbTreeViewData.Add(result);
            }
        }

        /// <summary>
        /// Choosing a crumb is treated as fresh navigation: it is pushed onto the history (dropping
        /// any forward entries the history keeps), the buttons refresh, Location rebuilds the
        /// trail, and Navigate is raised last.
        /// </summary>
        private void View_SelectedBreadCrumb(object sender, IFilePickerToolBarBreadCrumbModel e)
        {
            if (e is not null && e.Container is not null)
            {
                this._inSearchMode = false;
                // The `as` cast yields null for a crumb container that is not an
                // IFilePickerContainer.
                this._history.Add(e.Container as IFilePickerContainer);
                UpdateToolBarUi();
                // Location is set after search mode is cleared, so the setter builds the crumbs
                // for normal navigation unless the container itself is a search.
                this.Location = this._history.Current;
                this.Navigate?.Invoke(sender, e.Container as IFilePickerContainer);
            }
        }

        /// <summary>
        /// The refinement counter and searchAtLogin change on every click, including clicks whose
        /// model or SearchItem is null and therefore start no search.
        /// </summary>
        private void View_SearchClick(object sender, IFilePickerToolBarSearchDataModel e)
        {
            this.searchRefinement++;
            this.searchAtLogin = false;
            if (e is not null && e.SearchItem is not null)
            {
                // The history entry is recorded before the search runs, so the text is kept even
                // if the search handler throws.
                this.AddSearchHistory(e);

                if (this._view is not null)
                {
                    this._view.DummySearchBoxText = "";
                }

                // Search mode is set before DoSearch, so breadcrumb work triggered by listeners
                // sees InSearchMode as true.
                this._inSearchMode = true;
                this.CreateSearchItem(e);
                // The presenter, not the view, is the sender, and the payload is the item just
                // built, which Track reads afterwards.
                this.DoSearch?.Invoke(this, this._searchItem);
                // The event name records whether the search came from the history list or from
                // typed text; both read the same _searchItem properties.
                if (e.FromSearchHistory)
                {
                    Track("Recent Search Executed");
                }
                else
                {
                    Track("Search Executed");
                }
            }
        }

        private void CreateSearchItem(IFilePickerToolBarSearchDataModel model)
        {
            // Copies the container scope from the model's SearchItem and tags the search as coming
            // from the basic panel. History reruns keep the event id from the view model; new
            // searches get a fresh Guid string.
            this._searchItem = new SearchItem(model.SearchItem.SearchType, model.SearchText)
            {
                ContainerId = model.SearchItem.ContainerId,
                ContainerWSTypes = model.SearchItem.ContainerWSTypes,
                SearchItemsSource = TabBarSearchItemsSource.BasicSearchPanel,
                SearchEventId = model.FromSearchHistory ? this._filePickerToolBarViewModel.SearchEventId : Guid.NewGuid().ToString()
            };
        }

        /// <summary>
        /// Expects the clicked record under the "SelectedItem" key; a null table, empty history or
        /// a value of another type does nothing.
        /// </summary>
        private void View_CloseSearchHistoryRecordClick(object sender, Hashtable e)
        {
            if (e is null || this._filePickerToolBarViewModel.SearchHistoryData.Count <= 0)
            {
                return;
            }

            if (e["SelectedItem"] is not IFilePickerToolBarSearchHistoryModel eventItem)
            {
                return;
            }

            // After removal the remaining entries of that record's type are persisted, so the
            // deletion survives a restart.
            this._filePickerToolBarViewModel.SearchHistoryData.Remove(eventItem);
            WriteSearchHistory(eventItem.SearchType, this._filePickerToolBarViewModel.SearchHistoryData);
        }

        /// <summary>
        /// Re-raises Navigate for the current history entry without changing the history or
        /// rebuilding the breadcrumb.
        /// </summary>
        private void View_ExpandButtonClick(object sender, EventArgs e)
        {
            this._inSearchMode = false;
            this.Navigate?.Invoke(sender, this._history.Current);
        }

        /// <summary>
        /// With no parent, for example at a root or with nothing in history, the click is ignored
        /// and search mode is left as it was.
        /// </summary>
        private void View_UpButtonClick(object sender, EventArgs e)
        {
            var filePickerContainer = this._history.Current?.Parent;

            if (filePickerContainer == null)
            {
                return;
            }

            // Assigning the current container and then null runs the setter twice; it ends with
            // Location null, the mode flags false and the crumb trail cleared, and this handler
            // does not set Location to the parent.
            this._inSearchMode = false;
            this.Location = this._history.Current;
            this.Location = null;

            // The parent becomes the newest history entry, so Back returns to the child
            // afterwards.
            this._history.Add(filePickerContainer);
            this.UpdateToolBarUi();
            // Listeners receive the parent, since the history's Current was just replaced.
            this.Navigate?.Invoke(sender, this._history.Current);
        }

        /// <summary>
        /// Clearing Location first empties the trail, and setting it again after Next rebuilds the
        /// trail for the new entry.
        /// </summary>
        private void View_NextButtonClick(object sender, EventArgs e)
        {
            this.Location = null;
            this._history.Next();
            this.UpdateToolBarUi();
            this.Location = this._history.Current;
            // The setter counted advanced searches as search mode while it built the crumbs; this
            // line then narrows the flag to IFilePickerSearch, so an advanced-search entry leaves
            // InSearchMode false for later calls.
            this._inSearchMode = this.Location is IFilePickerSearch;

            this.Navigate?.Invoke(sender, this._history.Current);
        }

        /// <summary>
        /// Mirrors the Next handler but moves back one entry; search mode is cleared first so the
        /// clearing step builds no search crumbs.
        /// </summary>
        private void View_BackButtonClick(object sender, EventArgs e)
        {
            this._inSearchMode = false;
            this.Location = null;
            this._history.Previous();
            this.UpdateToolBarUi();
            this.Location = this._history.Current;
            this._inSearchMode = this.Location is IFilePickerSearch;

            this.Navigate?.Invoke(sender, this._history.Current);
        }

        /// <summary>
        /// Fills the view's path list with one entry per element of the current container's Path,
        /// using each element's name and image key; an empty or absent path adds nothing.
        /// </summary>
        private void View_PathButtonClick(object sender, EventArgs e)
        {
            var paths = this._history.Current?.Path;
            if (paths == null || paths.Length == 0)
            {
                return;
            }

            foreach (var path in paths)
            {
                this._view.AddPath(path.Name, path.ImageKey, path);
            }
        }

        /// <summary>
        /// A value that is not a container becomes null, and AddHistory then only clears the
        /// breadcrumb.
        /// </summary>
        private void View_Select(object sender, object e)
        {
            var filePickerContainer = e as IFilePickerContainer;
            this.AddHistory(filePickerContainer);
        }

        /// <summary>
        /// Clears only the history of the search type now selected in the combo; entries of the
        /// other types remain.
        /// </summary>
        private void View_ClearSearchHistoryClick(object sender, RoutedEventArgs e)
        {
            if (this._filePickerToolBarViewModel is not null && this._filePickerToolBarViewModel.SearchHistoryData is not null && this._filePickerToolBarViewModel.SelectedSeachByTypeItem is not null)
            {
                // ToList takes a snapshot, so removing items does not change the collection being
                // enumerated.
                foreach (var item in this._filePickerToolBarViewModel.SearchHistoryData.Where(a => a.SearchType == ((IFilePickerToolBarSearchByTypeModel)this._filePickerToolBarViewModel.SelectedSeachByTypeItem).Value).ToList())
                {
                    this._filePickerToolBarViewModel.SearchHistoryData.Remove(item);
                }

                if (this._filePickerToolBarViewModel.SelectedSeachByTypeItem is IFilePickerToolBarSearchByTypeModel valueModel)
                {
                    // Persists the now empty list for that type, so the cleared history is not
                    // reloaded at the next start.
                    WriteSearchHistory(valueModel.Value, this._filePickerToolBarViewModel.SearchHistoryData);
                }
            }
        }

        /// <summary>
        /// Watermark text is generated for the default search type, which
        /// SetDefaultSelectedSearchType chooses and returns.
        /// </summary>
        private void View_SearchPopUpOpened(object sender, EventArgs e)
        {
            this._view.SearchTextBoxWaterMarkText = this._filePickerToolBarViewModel.GenerateSearchTextBoxWaterMarkText(this._filePickerToolBarViewModel.SetDefaultSelectedSearchType(), this._serverInstance, this.Location);

            // Captures the type shown when the pop-up opens; changing the type inside the same
            // pop-up does not update it, so every change reports the opening type as previous.
            this.previouslySelectedSearchType = ((IFilePickerToolBarSearchByTypeModel)this._filePickerToolBarViewModel.SelectedSeachByTypeItem).Value;
            this._view.FilterSearchHistory(this.previouslySelectedSearchType);
            // Tells listeners the pop-up is open; the closed handler raises the same event with
            // false.
            this.SearchPopUpOpenedClosed?.Invoke(this, true);
        }

        private void View_SearchPopUpClosed(object sender, EventArgs e)
        {
            this.SearchPopUpOpenedClosed?.Invoke(this, false);
        }

        /// <summary>
        /// The watermark uses the type the user chose, while SelectedSearchType may fall back to
        /// another type if the chosen one is not in SearchByTypeData.
        /// </summary>
        private void View_SearchByTypeSelectionChanged(object sender, IFilePickerToolBarSearchByTypeModel e)
        {
            this._view.SearchTextBoxWaterMarkText = this._filePickerToolBarViewModel.GenerateSearchTextBoxWaterMarkText(e.Value, this._serverInstance, this.Location);
            this.SelectedSearchType = e.Value;
            // Tracked after the setter so the event reports the type actually applied next to the
            // one captured when the pop-up opened.
            Track("Search Type Updated");
        }

        /// <summary>
        /// Opens the advanced search dialog seeded from the current state and, unless it is
        /// cancelled, raises DoAdvancedSearch and records the analytics event.
        /// </summary>
        private void View_AdvanceSearchClick(object sender, EventArgs e)
        {
            var filePickerAdvancedSearchView = FilePickerAdvancedSearchWindow.CreateInstance.Invoke();
            // The presenter is disposed when this method returns, so everything needed from it is
            // read before then.
            using var filePickerAdvancedSearchPresenter = FilePickerAdvancedSearchPresenter.CreateInstance.Invoke(filePickerAdvancedSearchView, this.ServerInstance, this._formType, FilePickerDataServiceBase.ReadUseAdvanceSearchValue());
            filePickerAdvancedSearchPresenter.OpenFormCaller = this.OpenFormCaller;

            if (sender is IFilePickerToolBarView toolBarView)
            {
                filePickerAdvancedSearchView.ParentWindow = toolBarView.ParentWindow;
            }

            // Seeding order: an existing advanced search reuses its criteria, a basic search
            // result has its text parsed into criteria, and otherwise any typed text is parsed or
            // an empty criteria object is made.
            switch (this.Current)
            {
                case IFilePickerAdvancedSearch advancedSearch:
                    {
                        filePickerAdvancedSearchPresenter.AdvancedSearchInfo = advancedSearch.AdvancedSearchInfo;
                        break;
                    }
                case IFilePickerSearch search:
                    {
                        // If the stored text yields no recognised fields, InitializeAdvancedSearch
                        // leaves the presenter's AdvancedSearchInfo unchanged.
                        InitializeAdvancedSearch(filePickerAdvancedSearchPresenter, search.SearchItem);
                        break;
                    }
                default:
                    {
                        // Typed but unsubmitted text is still turned into criteria, using the
                        // currently selected search type.
                        if (!string.IsNullOrEmpty(this.ViewModel.SearchText))
                        {
                            var searchItem = new SearchItem(this.SelectedSearchType, this.ViewModel.SearchText);
                            InitializeAdvancedSearch(filePickerAdvancedSearchPresenter, searchItem);
                        }
                        else
                        {
                            // A new empty info object is made so the dialog opens with no
                            // criteria.
                            filePickerAdvancedSearchPresenter.AdvancedSearchInfo = FilePickerAdvancedSearchInfo.CreateInstance.Invoke();
                            filePickerAdvancedSearchPresenter.AdvancedSearchInfo.SearchType = this.SelectedSearchType;
                        }

                        break;
                    }
            }

            // Whatever the seed, the dialog's type is forced to the toolbar's selected type.
            filePickerAdvancedSearchPresenter.AdvancedSearchInfo.SearchType = this.SelectedSearchType;
            this._view.IsAdvancedSearchOpen = true;
            // Only an explicit false cancels; a true or null dialog result both go on to run the
            // search.
            if (filePickerAdvancedSearchPresenter.ShowDialog() is false)
            {
                this._view.IsAdvancedSearchOpen = false;
                return;
            }
            this._view.IsAdvancedSearchOpen = false;

            // Search mode and AdvancedSearchCriteria are set before DoAdvancedSearch so listeners
            // can read them.
            this._inSearchMode = true;
            this.AdvancedSearchCriteria = filePickerAdvancedSearchPresenter.AdvancedSearchInfo.SearchCriteria;

            var searchRefinements = 0;
            var searchEventId = string.Empty;
            // Running again with the same type from an advanced-search result counts as a
            // refinement. For example, a current search with 2 refinements gives 3 and keeps its
            // event id; otherwise the count is 0 with a new Guid.
            if (this.Current is IFilePickerAdvancedSearch internalAdvancedSearch &&
                    internalAdvancedSearch.AdvancedSearchInfo.SearchType == filePickerAdvancedSearchPresenter.AdvancedSearchInfo.SearchType)
            {
                searchRefinements = internalAdvancedSearch.SearchRefinements + 1;
                searchEventId = internalAdvancedSearch.SearchEventId;
            }

            var eventArgs = new FilePickerAdvancedSearch(this.ServerInstance, filePickerAdvancedSearchPresenter.AdvancedSearchInfo)
                            {
                                SearchRefinements = searchRefinements,
                                SearchEventId = string.IsNullOrEmpty(searchEventId) ? Guid.NewGuid().ToString() : searchEventId
                            };
            // Raised with the presenter as sender; the event args carry the server and the
            // dialog's final criteria.
            this.DoAdvancedSearch?.Invoke(this, eventArgs);

            // track advanced search event//
            TrackAdvancedSearchExecuted(eventArgs);
        }
        #endregion

        #region "Methods"

        /// <summary>
        /// Builds the library menu from the database list the current server reports.
        /// </summary>
        private ObservableCollection<FilterMenuItemViewModel> BuildLibraryFilters()
        {
            return this.BuildLibraryFilter(this.GetServerDataBases());
        }

        /// <summary>
        /// Each call creates a new FilePickerFilterMenuService and asks it for the list, so callers
        /// that need the list several times query it several times.
        /// </summary>
        private HashSet<string> GetServerDataBases()
        {
            return new FilePickerFilterMenuService(this.ServerInstance).GetDatabaseList();
        }

        /// <summary>
        /// Produces the library menu items. With two or more databases it yields a disabled
        /// heading, an "all libraries" entry and one multi-select entry per database; with one or
        /// none the result is empty and no menu is offered.
        /// </summary>
        private ObservableCollection<FilterMenuItemViewModel> BuildLibraryFilter(HashSet<string> databases)
        {
            var selectedDbs = FilePickerDataServiceBase.ReadUserSelectedLibraries();
            this._filePickerToolBarViewModel.Filters = new ObservableCollection<FilterMenuItemViewModel>();
            ObservableCollection<FilterMenuItemViewModel> filters = new ObservableCollection<FilterMenuItemViewModel>();
            // The view model's Filters is already reset to an empty collection above, before this
            // check, so it stays empty until the caller assigns the result.
            if (databases.Count > 1)
            {
                // This heading item is disabled, so it can never be chosen as a filter.
                filters.Add(new FilterMenuItemViewModel(new Filter(LocalizableResources.SHOW_LIBRARY_CONTENT, FilterType.MessageOnly, databases), this._cmd) { IsEnabled = false });
                filters.Add(new FilterMenuItemViewModel(new Filter(LocalizableResources.FILTER_ALL_LIBRARIES, FilterType.AllLibraries, databases), this._cmd));
                // The preferred library is labelled with a suffix in the menu;
                // IsUserPreferredLibrary compares trimmed, lower-cased names.
                foreach (string db in databases)
                {
                    Filter filter = new Filter(db, FilterType.ChildOnly, db)
                    {
                        IsSingleSelect = false,
                        FilterLabel = this.IsUserPreferredLibrary(db) ? " (" + LocalizableResources.PREFERRED_LIBRARY + ")" : string.Empty
                    };

                    // The preferred library is pre-selected only when nothing has been saved yet,
                    // and the choice is saved back so the next start finds it.
                    if (this.IsUserPreferredLibrary(db) && selectedDbs.Length == 0)
                    {
                        filter.IsDefault = true;
                        filter.FilterName = db;
                        // Indexer assignment replaces or adds the "libraries" entry instead of
                        // throwing on a duplicate key.
                        this._filePickerToolBarViewModel.SelectedLibraryFilters["libraries"] = new string[1] { db };
                        _selectedFilters[db] = db;
                        FilePickerDataServiceBase.UpdateUserSelectedLibraries(db);
                    }

                    filters.Add(new FilterMenuItemViewModel(filter,this._cmd));
                }
                           
            }
            // The caller assigns this collection to the view model's Filters.
            return filters;
        }

        /// <summary>
        /// Selects the menu entries named in the input. A name counts only when it is non-empty,
        /// listed by the server and matches a menu entry's FilterName exactly; a null or empty
        /// input selects the preferred database instead.
        /// </summary>
        private void AddFiltersToSelection(string[] userSelectedLibraries)
        {
           if(userSelectedLibraries!=null && userSelectedLibraries.Length!=0)
            {
                var dblist = GetServerDataBases();
                for (int index = 0; index < userSelectedLibraries.Length; index++)
                {
                    string db = userSelectedLibraries[index];
                    // With an empty menu (a server with one database) no name can match, so the
                    // preferred-database fallback below always takes over.
                    if (!String.IsNullOrEmpty(db) && this._filePickerToolBarViewModel.Filters.Count > 0 && dblist.Contains(db) && this._filePickerToolBarViewModel.Filters.Any(f => f.FilterName == db))
                    {
                        FilterMenuItemViewModel fi = this._filePickerToolBarViewModel.Filters.First(f => f.FilterName == db);
                        this.AddFilter(fi);
                    }
                }
               
                // Preferred library should be selected if user unchecks the pre-selected libraries
                if (_selectedFilters.Count == 0)
                {
                    // AddFilter leaves existing entries untouched, so this fallback only matters
                    // when no name above was accepted and nothing was selected before.
                    AddUserPreferredDatabase();
                }
            }
            else
            {
                // A null or empty list never leaves the selection empty; the preferred database is
                // used.
                AddUserPreferredDatabase();
            }
        }

        /// <summary>
        /// Selects the user's preferred database, matched case-insensitively by upper-casing both
        /// sides, and saves it as the user's selection.
        /// </summary>
        private void AddUserPreferredDatabase()
        {
            // Null when no preferred database is known; the comparisons below then match nothing
            // and a null name is passed on.
            string db = FilePickerDataServiceBase.UserPreferredDatabase(ServerInstance)?.ToUpper();
            FilterMenuItemViewModel filter;
            // With a populated menu the existing entry is selected. With an empty menu a separate
            // default filter, already selected and with no command, is built so that
            // _selectedFilters still records one library.
            if (this._filePickerToolBarViewModel.Filters.Count > 0)
            {
                filter = this._filePickerToolBarViewModel.Filters.FirstOrDefault(f => f.FilterName.ToUpper() == db);
            }
            else
            {
                Filter dbFilter = new Filter(db, FilterType.ChildOnly, null);
                dbFilter.IsDefault = true;
                filter = new FilterMenuItemViewModel(dbFilter, null, null) { IsSelected = true };
            }
            // If the menu has no entry for the preferred name, the filter is null and AddFilter
            // ignores it, though the name is still saved below.
            this.AddFilter(filter);
            // Saved regardless of whether a matching entry was found.
            FilePickerDataServiceBase.UpdateUserSelectedLibraries(db);
        }

        /// <summary>
        /// Heading text for the library display, plural for more than one selected library and
        /// empty when the "libraries" entry is absent.
        /// </summary>
        private string GetSelectedLibraryTiltle()
        {
            if (this._filePickerToolBarViewModel.SelectedLibraryFilters.ContainsKey("libraries"))
            {
                if (this._filePickerToolBarViewModel.SelectedLibraryFilters["libraries"].Length > 1)
                {
                    return "Selected Libraries";
                }

                return "Selected Library";
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks the preferred database up again on every call, since it depends on the current
        /// ServerInstance.
        /// </summary>
        private bool IsUserPreferredLibrary(string db)
        {
            string preferred_library = FilePickerDataServiceBase.UserPreferredDatabase(this.ServerInstance);
            // Example: " Lib1 " against "LIB1" matches, because both are trimmed and lower-cased;
            // an empty or null preferred value matches nothing.
            return string.IsNullOrEmpty(preferred_library) ? false : db.Trim().ToLower() == preferred_library.Trim().ToLower();
        }

        /// <summary>
        /// Routes one library menu click. A selected library is deselected unless it is the only
        /// one left, the "all libraries" entry replaces the selection with every library, and any
        /// other entry is added.
        /// </summary>
        private void FilePickerToolBarViewModel_NotifyPresenter(object sender, FilterMenuItemViewModel e)
        {
            // Example: with {A, B} selected, clicking A removes A. With only B selected, clicking
            // B fails the third test and falls through to AddFilter, which changes nothing, so the
            // last library cannot be removed.
            if (this.IsSelected(e) && this.ExistsInSelectedLibrary(e) && !this.IsOnlySelectedLibraryOption(e))
            {
                e.IsSelected = false;
                this._selectedFilters.Remove(e.FilterName);
                // Leaving "all libraries" unticks every library entry and falls back to the
                // preferred library, so the selection is never left empty.
                if (e.FilterType == FilterType.AllLibraries)
                {
                    this.SelectUnSelectAllLibraries(false);
                    SelectUserPreferredLibrary();
                }
            }
            else if (this.IsAllLibrary(e))
            {
                // The "all libraries" item itself is shown unticked; its state lives in
                // _selectedFilters under its own key.
                this.PerformAllLibraryOperation(e);
                e.IsSelected = false;
            }
            else
            {
                // Reached for an unselected library and for the last selected library, which
                // AddFilter leaves as it is.
                this.AddFilter(e);
            }

            // Only the display changes here; listeners hear of the new selection when the submenu
            // closes or ApplyUserSelectedLibraries fires.
            this.UpdateDisplay();
        }

        /// <summary>
        /// Derives the "libraries" array from _selectedFilters first, because the tooltip, names
        /// text and title are all computed from that array.
        /// </summary>
        private void UpdateDisplay()
        {
            this._filePickerToolBarViewModel.SelectedLibraryFilters = new Dictionary<string, string[]>
                                                                      { { "libraries", this.GetSelectedDbs() } };
            this._filePickerToolBarViewModel.LibraryToolTip = this.GetLibraryToolTip();
            this._filePickerToolBarViewModel.SelectedLibrariesText = this.GetSelectedLibraryNames();
            this._filePickerToolBarViewModel.SelectedLibraryTitle = this.GetSelectedLibraryTiltle();
        }

        /// <summary>
        /// Adds one library to the selection, or, when "all libraries" is active, switches to an
        /// explicit list of every ticked library except the clicked one.
        /// </summary>
        private void AddFilter(FilterMenuItemViewModel e)
        {
            if (e == null) return;

            // Example: "all libraries" active over A, B and C, and the user clicks B. The
            // selection becomes {A, C} and B is unticked, so clicking a library removes it from
            // the full set.
            if (this.PreviousSelectionIsSelectAll())
            {
                this._selectedFilters.Clear();

                // If no menu entry is ticked the dictionary stays empty and the clicked library is
                // not added.
                if (this._filePickerToolBarViewModel.Filters.Any(f => f.IsSelected))
                {
                    this.SelectSelectedLibraries(e);
                    e.IsSelected = false;
                    return;
                }
            }
            else
            {
                // Adding twice is avoided, which also makes the call a no-op for a library that is
                // already selected.
                if (!this._selectedFilters.ContainsKey(e.FilterName))
                {
                    e.IsSelected = true;
                    this._selectedFilters.Add(e.FilterName, e.FilterId);
                }
            }
        }

        /// <summary>
        /// Copies every ticked menu entry except the clicked one into the selection, keyed by
        /// filter name.
        /// </summary>
        private void SelectSelectedLibraries(FilterMenuItemViewModel e)
        {
            foreach (var filter in this._filePickerToolBarViewModel.Filters.Where(f => f.IsSelected))
            {
                if (e.FilterName != filter.FilterName)
                {
                    this._selectedFilters.Add(filter.FilterName, filter.FilterId);
                }
            }
        }

        /// <summary>
        /// The "all libraries" entry counts as selected whenever its key is in the selection,
        /// because its own IsSelected flag is always kept false.
        /// </summary>
        private bool IsSelected(FilterMenuItemViewModel e)
        {
            if (e.IsSelected)
            {
                return true;
            }
            else if (e.FilterType == FilterType.AllLibraries)
            {
                return this.ExistsInSelectedLibrary(e);
            }

            return false;

        }

        /// <summary>
        /// Only per-library entries are ticked or unticked; the heading and "all libraries" entries
        /// keep their state.
        /// </summary>
        private void SelectUnSelectAllLibraries(bool isSelected)
        {
            foreach (FilterMenuItemViewModel filter in this._filePickerToolBarViewModel.Filters)
            {
                if (filter.FilterType == FilterType.ChildOnly)
                {
                    filter.IsSelected = isSelected;
                }
            }
        }

        /// <summary>
        /// True only for a single selected library; the "all libraries" entry never counts, so it
        /// can always be turned off.
        /// </summary>
        private bool IsOnlySelectedLibraryOption(FilterMenuItemViewModel e)
        {
            return this._selectedFilters.ContainsKey(e.FilterName) && this._selectedFilters.Count == 1 && e.FilterType != FilterType.AllLibraries;
        }

        private bool ExistsInSelectedLibrary(FilterMenuItemViewModel e)
        {
            return this._selectedFilters.ContainsKey(e.FilterName);
        }

        /// <summary>
        /// Returns the database names to report: the whole set stored under the "all libraries"
        /// key, or otherwise the stored value of each selected entry as a string.
        /// </summary>
        private string[] GetSelectedDbs()
        {
            if (this.PreviousSelectionIsSelectAll())
            {
                // This cast relies on the "all libraries" entry storing a HashSet<string> as its
                // value.
                return ((HashSet<string>)this._selectedFilters[LocalizableResources.FILTER_ALL_LIBRARIES]).ToArray();
            }

            var dbs = new List<string>();
            foreach (var filter in this._selectedFilters)
            {
                // The values are filter ids, or database names for entries added as preferred
                // defaults in BuildLibraryFilter.
                dbs.Add(filter.Value.ToString());
            }

            return dbs.ToArray();
        }

        /// <summary>
        /// The "all libraries" key is present only after PerformAllLibraryOperation and only until
        /// a library is clicked or the entry is turned off.
        /// </summary>
        private bool PreviousSelectionIsSelectAll()
        {
            return this._selectedFilters.ContainsKey(LocalizableResources.FILTER_ALL_LIBRARIES);
        }

        private bool IsAllLibrary(FilterMenuItemViewModel e)
        {
            return e.FilterType == FilterType.AllLibraries;
        }

        /// <summary>
        /// Replaces the whole selection with the single "all libraries" entry, then ticks every
        /// library so the menu shows the full set.
        /// </summary>
        private void PerformAllLibraryOperation(FilterMenuItemViewModel filter)
        {
            this._selectedFilters.Clear();
            this._selectedFilters.Add(filter.FilterName, filter.FilterId);
            this.SelectUnSelectAllLibraries(true);
        }

        /// <summary>
        /// Uses the login user's preferred_database here, compared case-insensitively, whereas
        /// other paths use UserPreferredDatabase; if no entry matches, nothing is selected.
        /// </summary>
        private void SelectUserPreferredLibrary()
        {
            var filter = this._filePickerToolBarViewModel.Filters.FirstOrDefault(fi => fi.FilterName.ToUpper() == this.ServerInstance.LoginUser.preferred_database.ToUpper());
            if (filter != null)
            {
                filter.IsSelected = true;
                this._selectedFilters.Add(filter.FilterName, filter.FilterId);
            }
        }

        /// <summary>
        /// Offline form types skip server lookups for workspaces, folders and clients, hide
        /// advanced search and disable the Up button.
        /// </summary>
        public bool IsOfflineMode => this._formType == IWEnumFormType.FormType_Open_Offline ||
                                     this._formType == IWEnumFormType.FormType_Save_Offline;

        /// <summary>
        /// Sets which breadcrumb decorations are visible for the new location; containers and
        /// SearchItems are handled, and any other value, including null, leaves the flags as they
        /// were.
        /// </summary>
        private void ShowHideLibraryMenu(object container)
        {
            if (container is IFilePickerContainer filePickerContainer)
            {
                // The library drop-down on the breadcrumb appears only for quick links or
                // advanced-search results, only online, and only when the server has more than one
                // database.
                var toLoadMenu = (filePickerContainer.IsAQuickLink || filePickerContainer is FilePickerAdvancedSearch)
                                 && !this.IsOfflineMode;
                this._filePickerToolBarViewModel.ShowMenu = false;
                this._filePickerToolBarViewModel.ShowBreadCrumbListBorder = !filePickerContainer.IsAQuickLink && !(filePickerContainer is FilePickerAdvancedSearch);
                this._filePickerToolBarViewModel.ShowBreadCrumbMenu = toLoadMenu && ServerInstance.Databases.Length > 1;
            }
            else if (container is SearchItem)
            {
                // Basic search results always get the library drop-down when there is more than
                // one database, whatever the offline state.
                this._filePickerToolBarViewModel.ShowMenu = false;
                this._filePickerToolBarViewModel.ShowBreadCrumbListBorder = false;
                this._filePickerToolBarViewModel.ShowBreadCrumbMenu = ServerInstance.Databases.Length > 1;
            }
        }

        /// <summary>
        /// Example texts: "1 Library" for one selected name and "3 Libraries" for three; an empty
        /// array gives "0 Libraries", and an absent entry gives "Select Libraries".
        /// </summary>
        private string GetLibraryToolTip()
        {
            if (!this._filePickerToolBarViewModel.SelectedLibraryFilters.TryGetValue("libraries", out string[] libraryFilters))
            {
                return "Select Libraries";
            }

            if (libraryFilters.Length == 1)
            {
                return libraryFilters.Length + " Library";
            }
            else
            {
                return libraryFilters.Length + " Libraries";
            }
        }

        /// <summary>
        /// Closing the library submenu is when the accumulated selection is reported to
        /// SelectedLibraryFilters listeners.
        /// </summary>
        private void SubMenuClosed(object sender, EventArgs e)
        {
            this.InvokeSelectedLibraries();
        }

        /// <summary>
        /// Sends the view model's current dictionary, so callers run UpdateDisplay first when they
        /// want listeners to see a changed selection.
        /// </summary>
        private void InvokeSelectedLibraries()
        {
            this.SelectedLibraryFilters?.Invoke(this, this._filePickerToolBarViewModel.SelectedLibraryFilters);
        }

        /// <summary>
        /// Only the two capture strings change the menu highlight; any other string is ignored.
        /// </summary>
        private void ToggleMenuColor(object sender, string e)
        {
            if (e == "GotMouseCapture")
            {
                this._filePickerToolBarViewModel.ToggleMenuColor = true;
            }
            else if (e == "LostMouseCapture")
            {
                this._filePickerToolBarViewModel.ToggleMenuColor = false;
            }
        }

        private string GetSelectedLibraryNames()
        {
            if (this._filePickerToolBarViewModel.SelectedLibraryFilters.ContainsKey("libraries"))
            {
                // The inner Join already gives "A, B"; the outer Join of a one-element array
                // returns that same string.
                return string.Join(", ", new[] { string.Join(", ", this._filePickerToolBarViewModel.SelectedLibraryFilters["libraries"]) });
            }

            return string.Empty;
        }

        /// <summary>
        /// Turns the flat crumb list into a chain in which each crumb is the only child of the one
        /// before it. Example: crumbs [A, B, C] give A→B→C and return A; an empty list returns
        /// null.
        /// </summary>
        private IFilePickerToolBarBreadCrumbTreeViewItemModel AddBreadCrumbTreeViewModeNoe(int breadCrumbDataIndex, IFilePickerToolBarBreadCrumbTreeViewItemModel parentNode)
        {
            // Once the index passes the last crumb, the node passed in is returned as the leaf.
            if (breadCrumbDataIndex > this._filePickerToolBarViewModel.BreadCrumbData.Count - 1)
            {
                return parentNode;
            }

            if (parentNode == null)
            {
                // The first call creates the root and recurses with it as the parent.
                return AddBreadCrumbTreeViewModeNoe(breadCrumbDataIndex + 1, new FilePickerToolBarBreadCrumbTreeViewItemModel { BreadCrumbModel = this._filePickerToolBarViewModel.BreadCrumbData[breadCrumbDataIndex] });
            }

            // Each level adds the subtree built from the next crumb under its parent, then returns
            // the parent so that the root comes back to the first caller.
            parentNode.BreadCrumbTreeViewItemsChildren.Add(AddBreadCrumbTreeViewModeNoe(breadCrumbDataIndex + 1, new FilePickerToolBarBreadCrumbTreeViewItemModel { BreadCrumbModel = this._filePickerToolBarViewModel.BreadCrumbData[breadCrumbDataIndex] }));
            return parentNode;
        }
        #endregion "Methods"

        #region "BreadCrumbs"
        #region "Methods"
        /// <summary>
        /// A null container clears the breadcrumb and leaves the history as it is; otherwise the
        /// container is pushed and the buttons refresh.
        /// </summary>
        public void AddHistory(IFilePickerContainer container)
        {
            if (container == null)
            {
                this._filePickerToolBarViewModel.BreadCrumbData?.Clear();
                return;
            }

            this._history.Add(container);
            this.UpdateToolBarUi();
        }

        /// <summary>
        /// The trail is cleared before the history, so the toolbar shows no crumbs for the entries
        /// being removed.
        /// </summary>
        public void ClearHistory()
        {
            this.ClearBreadCrumb();
            this._history.Clear();
        }

        public void ClearBreadCrumb()
        {
            this._filePickerToolBarViewModel.BreadCrumbData?.Clear();
        }

        /// <summary>
        /// Rebuilds the breadcrumb for a container or search item, using the mode flags set
        /// beforehand. Callers such as the Location setter set those flags first.
        /// </summary>
        public void SetUpBreadCrumb(object container, bool clearBeforeAdding = true)
        {
            // Decoration visibility is set even when no crumbs are produced below.
            this.ShowHideLibraryMenu(container);

            // fix issue with search text box not clearing
            this._view.DummySearchBoxText = "";

            // Every rebuild starts from an empty trail, so crumbs are never kept from the previous
            // location.
            this._filePickerToolBarViewModel.BreadCrumbData?.Clear();
            var wObject = this.GetBreadCrumbwObject(container);

            //for workspaces and clients
            if ((this.InWorkSpace || this.InClient) && !this.InSearchMode)
            {
                // Workspaces and clients outside search mode are handled only here; the remaining
                // checks are not exclusive, and each one whose condition holds appends its crumbs
                // in turn.
                this.SetBreadCrumbWorkSpaceMode(container, wObject);
                return;
            }

            // Search mode may produce a search-results crumb or the workspace or regular crumbs,
            // depending on the container.
            if (this.InSearchMode)
            {
                this.SetBreadCrumbSearchMode(container, wObject);
            }

            // Quick links add a single disabled crumb with their own name and image.
            if (this.InQuickLinks && container is IFilePickerContainer)
            {
                this.SetBreadCrumbNavigationLinkMode(container as IFilePickerContainer);
            }

            // Any container with an underlying object also gets its database, workspace, client
            // and folder crumbs.
            if (wObject is not null)
            {
                this.SetBreadCrumbOtherMode(container, wObject);
            }
        }

        /// <summary>
        /// Crumb order for a workspace or client: database, client when custom tabs apply, then the
        /// container itself. Nothing is added without an underlying object.
        /// </summary>
        private void SetBreadCrumbWorkSpaceMode(object container, IWObject wObject)
        {
            if (wObject is not null)
            {
                this.SetBreadCrumbDatabases(container);
                var wSpace = this.GetBreadCrumbWorkSpace(wObject);
                this.SetBreadCrumbClient(wObject, wSpace);

                this.AddBreadCrumbRecord(container);
            }
        }

        /// <summary>
        /// Search results show one disabled crumb; other containers reached in search mode are
        /// shown like workspaces or like regular items.
        /// </summary>
        private void SetBreadCrumbSearchMode(object container, IWObject wObject)
        {
            if (container is SearchItem || container is FilePickerAdvancedSearch)
            {
                // Restores the last basic search text into the search box, or null if no basic
                // search has been built.
                this._view.DummySearchBoxText = this._searchItem?.DisplaySearchText;
                // The image path is relative, so it resolves against the base URI of the element
                // that loads it.
                this.AddBreadCrumbRecord(LocalizableResources.NFP_TOOLBAR_SEARCH_RESULTS_TEXT, new Uri("../images/Search_Black.png", UriKind.Relative), false);
            }
            else if (this.InWorkSpace)
            {
                this.SetBreadCrumbWorkSpaceMode(container, wObject);
            }
            else if (wObject is not null)
            {
                this.SetBreadCrumbOtherMode(container, wObject);
            }
        }

        /// <summary>
        /// Crumb order for regular items: database, client, workspace, then the folder chain or the
        /// item itself. Object types outside the switch cases get only the database and client
        /// crumbs.
        /// </summary>
        private void SetBreadCrumbOtherMode(object container, IWObject wObject)
        {
            this.SetBreadCrumbDatabases(container);

            // Folders and wiSPACE items find their workspace through the first element of their
            // Path; other types resolve it from the object.
            var wSpace = this.GetBreadCrumbWorkSpace(container as IFilePickerItem);
            this.SetBreadCrumbClient(wObject, wSpace);
            // A workspace crumb is added only when the workspace resolved to a non-null value, for
            // example never while offline.
            switch (wObject.ObjectType)
            {
                case WSTypes.WST_FOLDER:
                case WSTypes.WSTypes_Document:
                case WSTypes.WST_Email:
                case WSTypes.wiSPACE:
                    {
                        if (wSpace is not null)
                        {
                            this.AddBreadCrumbRecord(new CFilePickerWorkspace(wObject.Server, wSpace));
                        }

                        break;
                    }
            }

            // Folders use their own Path, documents and emails ask the server for their folder
            // path, and wiSPACE items add themselves.
            switch (wObject.ObjectType)
            {
                case WSTypes.WST_FOLDER:
                    {
                        // Path elements that are workspaces are skipped, because the workspace
                        // crumb was already added above.
                        var wFolders = this.GetBreadCrumbWFolders(container as IFilePickerItem);
                        this.AddBreadCrumbFolderPaths(wFolders);
                        break;
                    }
                case WSTypes.WSTypes_Document:
                case WSTypes.WST_Email:
                    {
                        // Only the first path the server returns for a document is shown, since
                        // GetBreadCrumbWFolders takes the first entry.
                        var wFolders = this.GetBreadCrumbWFolders(wObject);
                        this.AddBreadCrumbFolderPaths(wObject, wFolders);
                        break;
                    }
                case WSTypes.wiSPACE:
                    {
                        // The item is added as a container crumb, so choosing it navigates to it.
                        this.AddBreadCrumbRecord(container);
                        break;
                    }
            }
        }

        /// <summary>
        /// The crumb is disabled, so a quick link's crumb cannot be chosen for navigation.
        /// </summary>
        private void SetBreadCrumbNavigationLinkMode(IFilePickerContainer filePickerContainer)
        {
            if (filePickerContainer is not null)
            {
                this.AddBreadCrumbRecord(filePickerContainer.Name, (Uri)ImageConverter.GetFilePickerImage(filePickerContainer.ImageKey, ImageConverter.ImageSourceType.Uri), false);
            }
        }

        /// <summary>
        /// Adds a disabled crumb naming the database. Shortcuts are resolved first so the crumb
        /// names the target's database rather than the shortcut's.
        /// </summary>
        private void SetBreadCrumbDatabases(object container)
        {
            var wObject = this.GetBreadCrumbwObject(container);
            // A non-shortcut object with no database name adds no crumb.
            if (wObject is not null && !string.IsNullOrEmpty(wObject.Database) && wObject.ObjectType != WSTypes.WSTypes_DocumentShortcut
                                    && wObject.ObjectType != WSTypes.WST_FOLDER_SHORTCUT && wObject.ObjectType != WSTypes.WST_WORKSPACE_SHORTCUT)
            {
                this.AddBreadCrumbRecord(wObject.Database, new Uri("../images/Database24.png", UriKind.Relative), false);
            }
            else
            {
                if (wObject is not null && (wObject.ObjectType == WSTypes.WSTypes_DocumentShortcut
                                            || wObject.ObjectType == WSTypes.WST_FOLDER_SHORTCUT || wObject.ObjectType == WSTypes.WST_WORKSPACE_SHORTCUT))
                {
                    // A shortcut that does not resolve, or whose target has only whitespace as its
                    // database, adds no crumb.
                    var resolvedObject = FilePickerDataServiceBase.ResolveShortcut(wObject);
                    if (resolvedObject is not null && !string.IsNullOrEmpty(resolvedObject.Database.Trim()))
                    {
                        this.AddBreadCrumbRecord(resolvedObject.Database, new Uri("../images/Database24.png", UriKind.Relative), false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the underlying object for picker items and null for everything else, such as
        /// SearchItems and quick links that are not items.
        /// </summary>
        private IWObject GetBreadCrumbwObject(object container)
        {
            IWObject wObject = null;
            if (container is IFilePickerItem filePickerItem)
            {
                wObject = filePickerItem.WObject;
            }

            return wObject;
        }

        /// <summary>
        /// Resolves the workspace that holds an object: a workspace is its own, a shortcut is
        /// resolved through the data service, and folders, wiSPACE items, documents and emails ask
        /// their parent objects. Other types and offline modes return null.
        /// </summary>
        private IWWorkspace GetBreadCrumbWorkSpace(IWObject wObject)
        {
            IWWorkspace wSpace = null;

            // not applicable for MAPI
            if (this._formType == IWEnumFormType.FormType_Open_Offline || this._formType == IWEnumFormType.FormType_Save_Offline)
            {
                return wSpace;
            }

            if (wObject != null)
            {
                // A document or email that is not an IWDocument resolves to no workspace.
                switch (wObject.ObjectType)
                {
                    case WSTypes.WST_WORKSPACE:
                        wSpace = wObject as IWWorkspace;
                        break;

                    case WSTypes.WST_WORKSPACE_SHORTCUT:
                        // This cast assumes that a workspace shortcut resolves to an IWWorkspace.
                        wSpace = (IWWorkspace)FilePickerDataServiceBase.ResolveShortcut(wObject);
                        break;

                    case WSTypes.WST_FOLDER:
                    case WSTypes.wiSPACE:
                        // A wiSPACE object that is not an IWFolder resolves to no workspace
                        // through the `as` cast.
                        var wFolder = wObject as IWFolder;
                        wSpace = wFolder?.Workspace;
                        break;

                    case WSTypes.WSTypes_Document:
                    case WSTypes.WST_Email:
                        if (wObject is IWDocument wDocument)
                        {
                            wSpace = wDocument.Workspace;
                        }

                        break;
                }
            }

            return wSpace;
        }

        /// <summary>
        /// For folders and wiSPACE items the workspace is taken from the first Path element, then
        /// refreshed from the server when a server instance is set; other objects go to the
        /// overload that takes an object.
        /// </summary>
        private IWWorkspace GetBreadCrumbWorkSpace(IFilePickerItem filePickerItem)
        {
            // not applicable for MAPI
            if (this._formType == IWEnumFormType.FormType_Open_Offline || this._formType == IWEnumFormType.FormType_Save_Offline ||
                filePickerItem?.WObject == null)
            {
                return null;
            }

            // A null WObject was already rejected, so this second test only excludes the wiSPACE
            // type.
            if (filePickerItem.WObject.ObjectType != WSTypes.WST_FOLDER &&
                filePickerItem.WObject is not { ObjectType: WSTypes.wiSPACE })
            {
                return this.GetBreadCrumbWorkSpace(filePickerItem.WObject);
            }

            var paths = filePickerItem.Path;
            if (paths == null || paths.Length == 0)
            {
                return null;
            }

            // A path that does not start at a workspace, for example a folder outside any
            // workspace, yields no workspace crumb.
            if (paths[0].WObject.ObjectType != WSTypes.WST_WORKSPACE)
            {
                return null;
            }

            var wspace = paths[0].WObject as IWWorkspace;
            // Without a server instance, the workspace object from the path is used as it is.
            return this._serverInstance?.RestAgency.WorkspaceAgent.GetWorkspaceProperties(wspace) ?? wspace;
        }

        /// <summary>
        /// Adds a client crumb built from a workspace profile field that configuration names, only
        /// online and only when that field holds a non-empty value.
        /// </summary>
        private void SetBreadCrumbClient(IWObject wObject, IWWorkspace workspace)
        {

            // not applicable for MAPI
            if (!this._isCustomTabEnabled || this._formType == IWEnumFormType.FormType_Open_Offline ||
                this._formType == IWEnumFormType.FormType_Save_Offline ||
                wObject?.Server?.RestAgency?.SearchAgent == null || workspace == null ||
                this._customTabMetadataFieldWSProfile == null ||
                string.IsNullOrEmpty(GetCustomTabFieldId(workspace, this._customTabMetadataFieldWSProfile)))
            {
                return;
            }
            // The id is read a second time after the guard; the description falls back to the id
            // when it is empty.
            var id = GetCustomTabFieldId(workspace, this._customTabMetadataFieldWSProfile);
            var description = GetCustomTabFieldDescription(workspace, this._customTabMetadataFieldWSProfile);

            // Example: an id "1001" with an empty description gives a client whose ID and
            // Description are both "1001".
            var wClient = new WClient { Database = workspace.Database, ID = id, Description = string.IsNullOrEmpty(description) ? id : description };
            CFilePickerClient filePickerClient = new CFilePickerClient(this.ServerInstance.RestAgency, this.ServerInstance, wClient);
            this.AddBreadCrumbRecord(filePickerClient);
        }

        /// <summary>
        /// Adds a text-only crumb with no container, so choosing it does not navigate. The
        /// AutomationId is the crumb's position, for example "0" for the first.
        /// </summary>
        private void AddBreadCrumbRecord(string breadCrumbText, Uri imageSource, bool isEnabled = true)
        {
            var breadCrumbData = this._filePickerToolBarViewModel.BreadCrumbData;
            if (breadCrumbData == null) { return; }
            var seperator = ':';
            // Everything up to and including the first colon is dropped. Example: "SRV:Lib1"
            // becomes "Lib1" and is shown as "LIB1".
            breadCrumbText = breadCrumbText.Contains(seperator) ? breadCrumbText.Substring(breadCrumbText.IndexOf(seperator) + 1) : breadCrumbText;
            // The header test runs on the already shortened text, so only input with two or more
            // colons gets a header: "a:b:c" gives the text "B:C" and the header "b:".
            var record = new FilePickerToolBarBreadCrumbModel
            {
                Container = null,
                BreadCrumbText = breadCrumbText.ToUpper(),
                BreadCrumbTextHeader = breadCrumbText.Contains(seperator) ? string.Concat(breadCrumbText.Split(seperator)[0], seperator.ToString(), string.Empty) : string.Empty,
                ImageSource = imageSource,
                ChevronRightVisibility = Visibility.Visible,
                IsEnabled = isEnabled,
                AutomationId = breadCrumbData.Count.ToString()
            };
            breadCrumbData.Add(record);
        }

        /// <summary>
        /// Adds a crumb that carries the container itself, which View_SelectedBreadCrumb later
        /// navigates to; values that are not picker items are ignored.
        /// </summary>
        private void AddBreadCrumbRecord(object container)
        {
            var wObject = this.GetBreadCrumbwObject(container);
            var breadCrumbData = this._filePickerToolBarViewModel.BreadCrumbData;
            if (wObject is null || breadCrumbData is null) { return; }
            var record = new FilePickerToolBarBreadCrumbModel
            {
                Container = container,
                ChevronRightVisibility = Visibility.Visible,
                AutomationId = breadCrumbData.Count.ToString()
            };
            breadCrumbData.Add(record);
        }

        /// <summary>
        /// Returns the server-side folder chain for a folder, or the first path of a document or
        /// email; offline modes, null and other types return null.
        /// </summary>
        private IWFolder[] GetBreadCrumbWFolders(IWObject wObject)
        {
            IWFolder[] wFolders = null;

            if (this._formType == IWEnumFormType.FormType_Open_Offline || this._formType == IWEnumFormType.FormType_Save_Offline)
            {
                return wFolders;
            }

            if (wObject != null)
            {
                switch (wObject.ObjectType)
                {
                    case WSTypes.WST_FOLDER:
                        wFolders = wObject.Server.RestAgency.FolderAgent.GetFolderPath(wObject);
                        break;

                    case WSTypes.WSTypes_Document:
                    case WSTypes.WST_Email:
                        // When the server reports several paths for a document, only the first is
                        // used.
                        object[] oPaths = wObject.Server.RestAgency.DocumentAgent.GetDocumentPath(wObject);
                        if (oPaths != null && oPaths.Length != 0)
                        {
                            wFolders = (IWFolder[])oPaths[0];
                        }

                        break;
                }
            }

            return wFolders;
        }

        /// <summary>
        /// Returns the item's own Path, which may be null, for items with an object; offline modes
        /// and items without one get an empty array.
        /// </summary>
        private IFilePickerContainer[] GetBreadCrumbWFolders(IFilePickerItem filterFilePickerItem)
        {
            var result = Array.Empty<IFilePickerContainer>();
            if (this._formType == IWEnumFormType.FormType_Open_Offline || this._formType == IWEnumFormType.FormType_Save_Offline)
            {
                return result;
            }

            if (filterFilePickerItem?.WObject != null)
            {
                return filterFilePickerItem.Path;
            }

            return result;
        }

        /// <summary>
        /// Wraps each folder in a CFilePickerFolder bound to the object's server, so each crumb can
        /// be navigated to.
        /// </summary>
        private void AddBreadCrumbFolderPaths(IWObject wObject, IWFolder[] wFolders)
        {
            if (wFolders != null && wObject != null)
            {
                foreach (var wFolder in wFolders)
                {
                    this.AddBreadCrumbRecord(new CFilePickerFolder(wObject.Server.RestAgency, wObject.Server, wFolder));
                }
            }
        }

        /// <summary>
        /// Adds each path element as a navigable crumb, skipping workspaces because
        /// SetBreadCrumbOtherMode adds the workspace crumb itself.
        /// </summary>
        private void AddBreadCrumbFolderPaths(IFilePickerContainer[] path)
        {
            if (path == null || path.Length == 0)
            {
                return;
            }

            foreach (var filePickerContainer in path)
            {
                // Elements with no object compare as not being workspaces and are added.
                if (filePickerContainer.WObject?.ObjectType != WSTypes.WST_WORKSPACE)
                {
                    this.AddBreadCrumbRecord(filePickerContainer);
                }
            }
        }
        #endregion
        #endregion
        #region "Search History"

        #region "Methods"

        /// <summary>
        /// Next is enabled unless the history is at its last entry, advanced search is hidden
        /// offline, and Up needs both online mode and a parent for the current entry.
        /// </summary>
        private void UpdateToolBarUi()
        {
            this._view.EnableNextButton(!this._history.IsLast());
            this._view.UpdateBackButton(this._history);
            this._view.HideAdvancedSearchButton(this.IsOfflineMode);
            this._view.EnableUpButton(!this.IsOfflineMode && this._history.Current?.Parent != null);
        }

        /// <summary>
        /// Records a basic search at the top of the history; blank or whitespace-only text is not
        /// recorded.
        /// </summary>
        private void AddSearchHistory(IFilePickerToolBarSearchDataModel searchDataModel)
        {
            if (searchDataModel == null || string.IsNullOrEmpty(searchDataModel.SearchText?.Trim()))
                return;
            // The existence test matches both the exact text (ordinal, case-sensitive) and the
            // selected search type; the removal then takes the first entry with that text, so a
            // repeated search moves to the top.
            if (this._filePickerToolBarViewModel is not null && this._filePickerToolBarViewModel.SelectedSeachByTypeItem is not null && this._filePickerToolBarViewModel.SearchHistoryData is not null &&
                this._filePickerToolBarViewModel.SearchHistoryData.Any(item => string.Compare(item.SearchText, searchDataModel.SearchText, StringComparison.Ordinal) == 0
                                                                          && item.SearchType == ((IFilePickerToolBarSearchByTypeModel)this._filePickerToolBarViewModel.SelectedSeachByTypeItem).Value))
            {
                this._filePickerToolBarViewModel.SearchHistoryData.Remove(this._filePickerToolBarViewModel.SearchHistoryData.First(item => string.Compare(item.SearchText, searchDataModel.SearchText, StringComparison.Ordinal) == 0));
            }

            if (this._filePickerToolBarViewModel != null && this._filePickerToolBarViewModel.SearchHistoryData != null)
            {
                var searchHistoryModel = new FilePickerToolBarSearchHistoryModel { SearchDataModel = searchDataModel };
                // Newest first: index 0 is what WriteSearchHistory keeps first when it trims the
                // list.
                this._filePickerToolBarViewModel.SearchHistoryData.Insert(0, searchHistoryModel);
                // Persists the whole list for the new entry's search type; the other types' saved
                // lists are unchanged.
                WriteSearchHistory(searchHistoryModel.SearchType, this._filePickerToolBarViewModel.SearchHistoryData.ToArray());
            }
        }

        /// <summary>
        /// Saves the texts of one search type in list order, newest first, keeping at most
        /// MAX_SEARCH_HISTORY_ENTRY. Example: 25 Documents entries save the first 20.
        /// </summary>
        private static void WriteSearchHistory(SearchType searchType, IEnumerable<IFilePickerToolBarSearchHistoryModel> searchHistoryData)
        {
            var newEntry = searchHistoryData.Where(item => searchType == item.SearchType).Select(item => item.SearchDataModel.SearchText).Take(MAX_SEARCH_HISTORY_ENTRY).ToArray();
            FilePickerDataServiceBase.UpdateSearchHistory(searchType, newEntry);
        }

        /// <summary>
        /// Loads the saved texts of six search types into one collection, wrapping each text in the
        /// search-by-type, search-data and history models the view binds to.
        /// </summary>
        private static ObservableCollection<IFilePickerToolBarSearchHistoryModel> ReadSearchHistoryData()
        {
            // The list is grouped by type in this order, with each type's texts in their saved
            // order.
            var searchTypes = new[]
                              {
                                  SearchType.Documents, SearchType.Workspaces, SearchType.Folders, SearchType.Clients, SearchType.Emails, SearchType.Docs_And_Emails
                              };

            var searchHistoryList = new ObservableCollection<IFilePickerToolBarSearchHistoryModel>();

            foreach (var searchType in searchTypes)
            {
                foreach (var searchText in FilePickerDataServiceBase.ReadSearchHistory(searchType))
                {
                    var searchByTypeModel = new FilePickerToolBarSearchByTypeModel
                                            {
                                                Value = searchType,
                                                DisplayText = searchText
                                            };

                    var searchDataModel = new FilePickerToolBarSearchDataModel
                                          {
                                              SearchText = searchText,
                                              SearchByTypeModel = searchByTypeModel
                                          };
                    var searchHistoryModel = new FilePickerToolBarSearchHistoryModel
                                             {
                                                 SearchDataModel = searchDataModel
                                             };
                    searchHistoryList.Add(searchHistoryModel);
                }
            }

            return searchHistoryList;
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Adds one database to the selection, refreshes the display and notifies listeners at
        /// once. If the name is not accepted and nothing was selected before, the preferred
        /// database is used; a null or empty name does nothing.
        /// </summary>
        public void AddOnWhereUsedDatabaseToLibraries(string db)
        {
            if (!String.IsNullOrEmpty(db))
            {
                var userSelectedLibraries = new string[] { db };
                AddFiltersToSelection(userSelectedLibraries);
                this.UpdateDisplay();
                InvokeSelectedLibraries();
            }
        }

        #endregion

        #endregion
        #region "Analytics"
        #region Utilities
        /// <summary>
        /// Builds the analytics properties for a known event id from state set before Track is
        /// called; an unknown id returns an empty dictionary.
        /// </summary>
        public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            var dict = new Dictionary<string, object>();
            // Search types are reported through the TabBarSearchItem map, and an unmapped type is
            // reported as an empty string.
            switch (eventId)
            {
                case "Search Type Updated":
                    dict = new Dictionary<string, object>
                    {
                        {"previousType " , FilePickerSegmentConstants.TabBarSearchItem.ContainsKey(this.previouslySelectedSearchType) ? FilePickerSegmentConstants.TabBarSearchItem[this.previouslySelectedSearchType] : string.Empty},
                        { "type" , FilePickerSegmentConstants.TabBarSearchItem.ContainsKey(this.SelectedSearchType) ? FilePickerSegmentConstants.TabBarSearchItem[this.SelectedSearchType] : string.Empty}
                    };
                    break;

                case "Result List Clicked":
                    dict = new Dictionary<string, object>
                    {
                        {"clickedIndex", this._filePickerToolBarViewModel.ClickedIndex},
                        {"searchEventId", this._filePickerToolBarViewModel.SearchEventId}
                    };
                    break;
                // searchTermCount splits on single spaces, so "a b" counts 2 and "a  b" counts 3
                // because of the empty token; searchScopeCount is the number of selected
                // libraries.
                case "Search Executed":
                    dict = new Dictionary<string, object>
                    {
                        { "searchEventId", this._searchItem.SearchEventId},
                        { "modifiers", this.GetSearchModifier(this._searchItem.SearchText)},
                        { "searchTermCount" , this._searchItem.SearchText.Split(' ').Length},
                        { "searchRefinements", this.searchRefinement},
                        {"searchFields" , this.GetSearchFields(this._searchItem.SearchText)},
                        { "searchScopeCount" , this._filePickerToolBarViewModel.SelectedLibraryFilters["libraries"].Length},
                        { "searchAtLogin" , this.searchAtLogin},                        
                        { "searchType" , FilePickerSegmentConstants.TabBarSearchItem.ContainsKey(this.SelectedSearchType) ? FilePickerSegmentConstants.TabBarSearchItem[this.SelectedSearchType] : string.Empty},                        
                        { "searchComplexity" , isSingleSearch ? "simple": "advanced"}
                    };
                    break;
            }
            return dict;
        }

        /// <summary>
        /// Reports, through the Terms map, the field name of each known search term that occurs
        /// anywhere in the text as a plain substring.
        /// </summary>
        private string[] GetSearchFields(string searchText)
        {
            List<string> criteria = new List<string>();
            foreach (string term in FilePickerSegmentConstants.SearchTerms)
            {
                if (searchText.Contains(term))
                {
                    criteria.Add(FilePickerSegmentConstants.Terms[term]);
                }
            }
            return criteria.ToArray();
        }

        /// <summary>
        /// Like GetSearchFields but reports the matching terms themselves, in SearchTerms order.
        /// </summary>
        private string[] GetSearchModifier(string searchText)
        {
            List<string> searchTerms = new List<string>();
            foreach (string term in FilePickerSegmentConstants.SearchTerms)
            {
                if (searchText.Contains(term))
                {
                    searchTerms.Add(term);
                }
            }
            return searchTerms.ToArray();
        }

        #endregion
        /// <summary>
        /// Property values are collected at call time, so the state an event reads must already be
        /// updated.
        /// </summary>
        public void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }

        /// <summary>
        /// Sends advanced searches under the same "Search Executed" name as basic ones, with the
        /// criterion count as the term count and a comma-joined list of criterion ids as the
        /// fields.
        /// </summary>
        private void TrackAdvancedSearchExecuted(IFilePickerAdvancedSearch advSearch)
        {
            // Unlike GetFilePickerAnalyticInfo, the search type is looked up with the indexer
            // rather than after a ContainsKey check.
            Dictionary<string, object> properties = new Dictionary<string, object>
            {
                ["searchEventId"] = advSearch.SearchEventId,
                ["searchTermCount"] = advSearch.AdvancedSearchInfo.SearchCriteria.Count,
                ["searchRefinements"] = advSearch.SearchRefinements,                
                ["searchFields"] = string.Join(",", advSearch.AdvancedSearchInfo.SearchCriteria.Select(m => m.Id.ToString()).ToArray<string>()) ,
                ["searchScopeCount"] = this._filePickerToolBarViewModel.SelectedLibraryFilters["libraries"].Length,
                ["searchAtLogin"] = false,                
                ["searchType"] = FilePickerSegmentConstants.TabBarSearchItem[advSearch.AdvancedSearchInfo.SearchType],
                ["searchComplexity"] = "advanced"
            };
           
            FilePickerSegmentHandler.SendDataToSegment("Search Executed", properties);
        }
        #endregion

        #region "Advanced Search"
        /// <summary>
        /// Turns a basic search text into advanced criteria for the dialog; only the keys handled
        /// below are used, and any others are dropped.
        /// </summary>
        private static void InitializeAdvancedSearch(IFilePickerAdvancedSearchPresenter presenter, SearchItem searchItem)
        {
            var searchFields = CFilePickerSearchParser.Parse(searchItem.SearchText);
            // Text with no recognised fields leaves the presenter's current AdvancedSearchInfo in
            // place.
            if (searchFields.Count == 0) { return; }

            var searchInfo = FilePickerAdvancedSearchInfo.CreateInstance.Invoke();
            searchInfo.SearchType = searchItem.SearchType;
            // Each key adds at most one criterion, using the parsed value stored for that key.
            foreach (string key in searchFields.AllKeys)
            {
                switch (key)
                {
                    case "subject":
                    case "name":
                        searchInfo.SearchCriteria.Add(new AdvancedSearchItem { Id = string.Format("{0}", WSProfileAttributeID.imProfileName), Verb = SearchVerb.Contains, Values = new List<object> { searchFields[key] } });
                        break;
                    case "anywhere":
                        {
                            // Free text searches names for clients and folders and the "keyword"
                            // field for the other types.
                            var id = searchItem.SearchType == SearchType.Clients || searchItem.SearchType == SearchType.Folders ?
                                string.Format("{0}", WSProfileAttributeID.imProfileName) :
                                "keyword";

                            searchInfo.SearchCriteria.Add(new AdvancedSearchItem { Id = id, Verb = SearchVerb.Contains, Values = new List<object> { searchFields[key] } });

                            break;
                        }
                    case "document_number":
                        if (searchItem.SearchType == SearchType.Documents || searchItem.SearchType == SearchType.Docs_And_Emails)
                        {
                            var docNumberItem = CreateDocNumberSearchItem(searchFields[key]);
                            // A document number that is not a string yields no item; `continue`
                            // moves on to the next key.
                            if (docNumberItem == null) { continue; }

                            searchInfo.SearchCriteria.Add(docNumberItem);
                        }
                        break;
                    case "owner":
                        // The owner field is the owner attribute for workspaces and folders and
                        // the author attribute otherwise.
                        searchInfo.SearchCriteria.Add(new AdvancedSearchItem
                        {
                            Id = GetOwnerReferenceId(searchInfo.SearchType) ?? "",
                            Verb = SearchVerb.Is,
                            Values = new List<object> { searchFields[key] }
                        });
                        break;
                }
            }

            presenter.AdvancedSearchInfo = searchInfo;
        }

        /// <summary>
        /// Maps a document-number expression to a comparison: "&lt;" or "&lt;=" to LessThan, "&gt;"
        /// or "&gt;=" to GreaterThan, "a-b" to Between, and anything else to Is.
        /// </summary>
        private static AdvancedSearchItem CreateDocNumberSearchItem(object input)
        {
            // Input that is not a string yields null, which the caller skips.
            if (input is not string str) { return null; }

            const int regexTimeoutInMs = 100;
            TimeSpan regexTimeSpan = TimeSpan.FromMilliseconds(regexTimeoutInMs);

            // Not anchored, so the first operator anywhere is found. Both regexes use a 100 ms
            // timeout, after which .NET throws RegexMatchTimeoutException.
            var prefixRegex = new Regex(@"(?<prefix><=|>=|<|>|-)\s*(?<value>.*)", RegexOptions.None, regexTimeSpan);
            var prefixMatch = prefixRegex.Match(str);
            var prefix = prefixMatch.Groups["prefix"].Value?.Trim();
            var value = prefixMatch.Groups["value"].Value?.Trim();
            // Example: "<=100" gives LessThan "100" ("<=" is tried before "<"); "100<200" gives
            // LessThan "200" and drops the text before the operator; "1234" has no operator, so
            // the prefix is empty and the default branch applies.
            switch (prefix)
            {
                case "<":
                case "<=":
                    return new AdvancedSearchItem
                    {
                        Id = string.Format("{0}", WSProfileAttributeID.imProfileDocNum),
                        Verb = SearchVerb.LessThan,
                        Values = new List<object> { value }
                    };

                case ">":
                case ">=":
                    return new AdvancedSearchItem
                    {
                        Id = string.Format("{0}", WSProfileAttributeID.imProfileDocNum),
                        Verb = SearchVerb.GreaterThan,
                        Values = new List<object> { value }
                    };
                // A dash anywhere means a range: "100-200" splits at the first dash into Between
                // "100" and "200", while "-5" gives Between "" and "5".
                case "-":
                    // The lazy first group makes the split happen at the first dash, so "1-2-3"
                    // becomes "1" and "2-3".
                    var rangeRegex = new Regex(@"^(?<before>.*?)\s*-\s*(?<after>.*)$", RegexOptions.None, regexTimeSpan);
                    var rangeMatch = rangeRegex.Match(str);
                    if (rangeMatch.Success)
                    {
                        var before = rangeMatch.Groups["before"].Value?.Trim();
                        var after = rangeMatch.Groups["after"].Value?.Trim();
                        return new AdvancedSearchItem
                        {
                            Id = string.Format("{0}", WSProfileAttributeID.imProfileDocNum),
                            Verb = SearchVerb.Between,
                            Values = new List<object> { before, after }
                        };
                    }

                    break;
                // With no operator the whole untrimmed input is used as an exact match.
                default:
                    return new AdvancedSearchItem
                    {
                        Id = string.Format("{0}", WSProfileAttributeID.imProfileDocNum),
                        Verb = SearchVerb.Is,
                        Values = new List<object> { str }
                    };
            }

            return null;
        }

        /// <summary>
        /// Joins the language codes with commas. Example: ["en","fr"] gives "en,fr"; a null or
        /// empty array gives an empty string.
        /// </summary>
        private string GetAdvancedSearchLanguages(string[] languages)
        {
            if (languages == null || languages.Length == 0)
            {
                return string.Empty;
            }
            string result = string.Empty;
            foreach (var v in languages)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result = v;
                }
                else
                {
                    result = result + "," + v;
                }
            }
            return result;
        }

        /// <summary>
        /// Criteria from the last accepted advanced search dialog, set before DoAdvancedSearch is
        /// raised.
        /// </summary>
        public List<ISearchTerm> AdvancedSearchCriteria { get; set; }

        /// <summary>
        /// Returns the filter dictionary from FilterFunctions, never null, and adds a "language"
        /// entry for advanced-panel searches other than folders and clients when languages are set.
        /// </summary>
        public Dictionary<string, object> GetAdvancedSearchCriteria(IFilePickerContainer container, List<ISearchTerm> searchCriteria)
        {
            Dictionary<string, object> searchDictionary = FilterFunctions.GetAdvancedSearchCriteria(container, searchCriteria);
            // A null result from FilterFunctions becomes an empty dictionary, so the language
            // entry can still be added.
            searchDictionary ??= new Dictionary<string, object>();

            if (container is IFilePickerSearch filePickerSearch && filePickerSearch.SearchItem is not null &&
                filePickerSearch.SearchItem.SearchItemsSource == TabBarSearchItemsSource.AdvancedSearchPanel &&
                filePickerSearch.SearchItem.SearchType != SearchType.Folders && filePickerSearch.SearchItem.SearchType != SearchType.Clients &&
                !string.IsNullOrEmpty(GetAdvancedSearchLanguages(filePickerSearch.SearchItem.Languages)))
            {
                searchDictionary.Add("language", GetAdvancedSearchLanguages(filePickerSearch.SearchItem.Languages));
            }

            return searchDictionary;
        }

        /// <summary>
        /// Workspaces and folders are owned; other search types use the author attribute.
        /// </summary>
        private static string GetOwnerReferenceId(SearchType searchType)
        {
            return searchType == SearchType.Workspaces || searchType == SearchType.Folders ?
                WSProfileAttributeID.imProfileOwner.ToString() :
                WSProfileAttributeID.imProfileAuthor.ToString();
        }
        /// <summary>
        /// Returns the workspace's value for the configured attribute as a string, or null when the
        /// workspace is null or the configured value is not a WSProfileAttributeID.
        /// </summary>
        private static string GetCustomTabFieldId(IWWorkspace workspace, object attritbuteId)
        {
            return workspace is not null && attritbuteId is WSProfileAttributeID id
                ? workspace.GetAttributeValueByID(id)?.ToString()
                : null;
        }

        /// <summary>
        /// Looks for a companion enum member named after the attribute with "Description" appended
        /// and reads that value; when no such member exists it returns null.
        /// </summary>
        private static string GetCustomTabFieldDescription(IWWorkspace workspace, object attritbuteId)
        {

            if (workspace is not null && attritbuteId is WSProfileAttributeID id &&
                Enum.IsDefined(typeof(WSProfileAttributeID), $"{id}Description"))
            {
                return workspace.GetAttributeValueByID((WSProfileAttributeID)Enum.Parse(typeof(WSProfileAttributeID), $"{id}Description"))?.ToString();
            }

            return null;
        }
        #endregion
        #region "Dispose Methods and Constructor"
        /// <summary>
        /// Makes Dispose safe to call more than once: later calls return without detaching or
        /// disposing again.
        /// </summary>
        private bool _disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Unregister the event handlers
        /// </summary>
        private void UnregisterEventHandlers()
        {
            // Removing these subscriptions with the same method groups detaches the presenter from
            // the view and view model events it listens to.
            this._view.BackButtonClick -= this.View_BackButtonClick;
            this._view.NextButtonClick -= this.View_NextButtonClick;
            this._view.UpButtonClick -= this.View_UpButtonClick;
            this._view.ExpandButtonClick -= this.View_ExpandButtonClick;
            this._view.PathButtonClick -= this.View_PathButtonClick;
            this._view.Select -= this.View_Select;
            this._view.CloseSearchHistoryRecordClick -= this.View_CloseSearchHistoryRecordClick;
            this._view.SearchClick -= this.View_SearchClick;
            this._view.SelectedBreadCrumb -= this.View_SelectedBreadCrumb;
            this._view.BreadCrumbEllipseClick -= this.View_BreadCrumbEllipseClick;
            this._view.SearchHistorySelectedItem -= this.ViewOnSearchHistorySelectedItem;
            this._view.ClearSearchHistoryClick -= this.View_ClearSearchHistoryClick;
            this._view.SearchByTypeSelectionChanged -= this.View_SearchByTypeSelectionChanged;
            this._view.SearchPopUpOpened -= this.View_SearchPopUpOpened;
            this._view.ToggleMenuColor -= this.ToggleMenuColor;
            this._view.SubMenuClosed -= this.SubMenuClosed;
            this._filePickerToolBarViewModel.NotifyPresenter -= this.FilePickerToolBarViewModel_NotifyPresenter;
            this._view.ViewDataContext = this._filePickerToolBarViewModel;
            this._view.ApplyUserSelectedLibraries -= ApplyUserSelectedLibraries;
            this._view.UpdateMostRecentSearchText -= this.UpdateMostRecentSearchText;
            this._view.AdvanceSearchClick -= this.View_AdvanceSearchClick;
            this._view.SearchPopUpClosed -= this.View_SearchPopUpClosed;
        }

        /// <summary>
        /// Handlers are detached before the view is disposed, so a view raising events while it
        /// tears down does not call back into the presenter.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(this._disposedValue)
            {
                return;
            }

            // Managed cleanup runs only on the Dispose() path; the flag is set in both cases.
            if (disposing)
            {
                this.UnregisterEventHandlers();
                this._view.Dispose();

            }
            this._disposedValue = true;

        }

        /// <summary>
        /// Finalization is suppressed because all cleanup has already run on this path.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Settable factory, so callers can replace how presenters are created; the default builds
        /// this class through its private constructor.
        /// </summary>
        public static Func<IFilePickerToolBarView, IFilePickerHistory, IWEnumFormType, IFilePickerToolBarPresenter> CreateInstance { get; set; } = (view, history, formType) => new FilePickerToolBarPresenter(view, history, formType);

        #endregion
    }
}

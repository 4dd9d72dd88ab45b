/*
 * Drives the tab bar that splits search results by type. Assigning a search item makes the view
 * model rebuild the tabs, then selects the tab for the item's remembered or default search type.
 * When the view reports a tab change, the chosen tab becomes a file picker container, chosen by
 * search type, items source and OfflineMode. That container is raised through
 * SelectSearchContainer and an analytic event is sent. The constructor wires the view's selection
 * event and data context, and Dispose unhooks that handler and resets the view model's items.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.DataService.ConstructorParameters;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using IWWPF = weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.TabBar
{
    public class SearchTabBarPresenter : IFilePickerSearchTabBarPresenter, IDisposable, IFilePickerAnalytic
    {
        private OpenFormCallerType _openFormCaller;
        private SearchItem _searchItem;
        private IWWeldaVoServer _server;
        /// <summary>
        /// The tab most recently picked in the view; OnTabSelectionChanged and the analytic
        /// dimensions both read it, so it is set before either runs.
        /// </summary>
        private TabBarSearchItem _tabBarSearchItem;
        public SearchTabBarViewModel ViewModel { get; set; }
        /// <summary>
        /// Settable factory; by default it calls the constructor with the same three arguments.
        /// </summary>
        public static Func<IFilePickerSearchTabBarView, IWWeldaVoServer, IWEnumFormType,
             IFilePickerSearchTabBarPresenter> CreateInstance { get; set; } = (view, serverInstance, formType) =>
        {
            return new SearchTabBarPresenter(view, serverInstance, formType);
        };

        public event EventHandler<IFilePickerContainer> SelectSearchContainer;

        public IFilePickerSearchTabBarView SearchTabBarView { get; }

        public TabBarSearchItem TabSearchItemSelected { get; set; }

        public SearchItem SearchItem
        {
            get
            {
                return _searchItem;
            }

            set
            {
                // Every assignment, null included, rebuilds the tabs and resets the selection.
                _searchItem = value;
                SetUpSearchTabBar(_searchItem);
            }
        }

        public object SelectedSearchTabBarItem
        {
            get
            {
                return SearchTabBarView?.SelectedSearchTabBarItem;
            }

            set
            {
                TabBarSearchItem document = null;
                if (SearchTabBarView == null)
                    return;
                // Values other than null are treated as a SearchType, not as a tab object; the
                // first tab with that type is selected. If there are no tabs or none matches, the
                // view's selection becomes null.
                if (value == null)
                {
                    SearchTabBarView.SelectedSearchTabBarItem = null;
                    return;
                }
                if (ViewModel?.ItemsSource != null &&
                    ViewModel.ItemsSource.Count > 0)
                    document = ViewModel.ItemsSource.FirstOrDefault(i => i.SearchType == (SearchType)value);
                SearchTabBarView.SelectedSearchTabBarItem = document;
            }
        }

        public OpenFormCallerType OpenFormCaller
        {
            get
            {
                return _openFormCaller;
            }

            set
            {
                _openFormCaller = value;
                // Assumes ViewModel exists, which the constructor guarantees.
                ViewModel.SearchTabBarOpenFormViewModel(_openFormCaller);
                ViewModel.OpenFormCaller = OpenFormCaller;
            }
        }

        public bool IsOutlook
        {
            get
            {
                return ViewModel.IsOutlook;
            }
        }

        public bool IsAttachment
        {
            get
            {
                return ViewModel.IsAttachment;
            }
        }

        public IWWeldaVoServer Server
        {
            get
            {
                return _server;
            }

            set
            {
                _server = value;
                // The constructor assigns Server before ViewModel is created, so this guard is
                // needed then; the constructor sets ServerInstance on the new view model itself.
                if (ViewModel != null)
                    ViewModel.ServerInstance = value;
            }
        }

        public bool OfflineMode { get; set; }

        public string NavBarSelectedMenuText { get; set; } = string.Empty;

        public SearchTabBarPresenter(IFilePickerSearchTabBarView view,
            IWWeldaVoServer serverInstance, IWEnumFormType formType)
        {
            SearchTabBarView = view ?? throw new ArgumentNullException(nameof(view));
            Server = serverInstance ?? throw new ArgumentNullException(nameof(serverInstance));
            ViewModel = new SearchTabBarViewModel(SearchTabBarView, formType) { ServerInstance = serverInstance };
            // Subscribed before the data context is set, so selection changes caused by binding
            // are already handled.
            SearchTabBarView.UserControlSearchTabSelectionChanged += SearchTabBar_UserControlSearchTabSelectionChanged;
            SearchTabBarView.ViewDataContext = ViewModel;
        }

        public void SearchTabBar_UserControlSearchTabSelectionChanged(object sender, EventArgs e)
        {
            // A cleared selection, as SetUpSearchTabBar makes, runs no search.
            if (SelectedSearchTabBarItem == null)
                return;
            // Assumes the view's selected item is a TabBarSearchItem.
            _tabBarSearchItem = (TabBarSearchItem)SelectedSearchTabBarItem;
            OnTabSelectionChanged();
        }

        protected virtual void OnTabSelectionChanged()
        {
            // DoSearch may return null, and subscribers then receive null; the search runs before
            // the analytic event is tracked.
            SelectSearchContainer?.Invoke(this, DoSearch(_tabBarSearchItem));
            Track("Search Results Tab Updated");
        }

        public IFilePickerContainer DoSearch(TabBarSearchItem tabBarSearchItem)
        {
            IFilePickerContainer filePickerContainer = null;
            // Cleared first so a null tab leaves no stale tab text on the search item.
            SearchItem.SearchTabDisplayText = string.Empty;

            // DoSearch relies on SearchItem being set.
            if (tabBarSearchItem == null)
            {
                SearchItem.SearchTabSelectedSearchType = null;
                return filePickerContainer;
            }

            SearchItem.SearchTabSelectedSearchType = tabBarSearchItem.SearchType;
            SearchItem.SearchTabDisplayText = tabBarSearchItem.Name;

            // Search types not listed here give a null container.
            switch (tabBarSearchItem.SearchType)
            {
                case SearchType.Documents:
                case SearchType.Docs_And_Emails:
                    // Both types share one builder, which passes the tab's type on.
                    return GetDocumentSearchItems(tabBarSearchItem.SearchType);
                case SearchType.Emails:
                    return GetEmailContainer();
                case SearchType.Workspaces:
                    return GetWorkspaceContainer();
                case SearchType.Folders:
                    return GetFolderContainer();
                case SearchType.Clients:
                    return GetClientContainer();
            }

            return filePickerContainer;
        }

        private IFilePickerContainer GetWorkspaceContainer()
        {
            // Offline mode uses the portable workspace search.
            if (!OfflineMode)
                return new CFilePickerSearchWorkspaces(Server, SearchItem);
            else
                return new FilePickerPortableSearchWorkspaces(Server, SearchItem);
        }

        private IFilePickerContainer GetDocumentSearchItems(SearchType searchType)
        {
            // A copy carrying the tab's search type, so the shared SearchItem keeps its own
            // SearchType. The tab type and display text set in DoSearch travel with the copy.
            SearchItem searchitem = new SearchItem(searchType, SearchItem.SearchText)
            {
                ContainerId = SearchItem.ContainerId,
                SearchItemsSource = SearchItem.SearchItemsSource,
                SearchTabSelectedSearchType = SearchItem.SearchTabSelectedSearchType,
                ContainerName = SearchItem.ContainerName,
                ContainerWSTypes = SearchItem.ContainerWSTypes,
                SelectedContainerDatabase = SearchItem.SelectedContainerDatabase,
                Limit = SearchItem.Limit,
                Languages = SearchItem.Languages,
                SearchTabDisplayText = SearchItem.SearchTabDisplayText,
                AdvancedSearchCriterias = SearchItem.AdvancedSearchCriterias
            };

            // A workspace items source wins over offline mode.
            if (ItemSourceIsWorkspace())
                return new CFilePickerDocuments(Server.RestAgency, Server, searchitem);
            else if (!OfflineMode)
                return new CFilePickerSearchDocuments(Server.RestAgency, Server, searchitem);
            else
                return new CFilePickerPortableSearchDocuments(Server.RestAgency, Server, searchitem);
        }

        private bool ItemSourceIsWorkspace()
        {
            return SearchItem.SearchItemsSource == TabBarSearchItemsSource.WorkSpace;
        }

        private IFilePickerContainer GetClientContainer()
        {
            IWWeldaVoServer iWServer = Server;

            IWRestQuery selectedFilterRestQuery = new WRestQuery();
            string searchText = SearchItem.SearchText;
            // Text after a case-insensitive "title:" becomes a starts-with query, and text before
            // it is dropped. Example: "Client title: Acme " finds the key at 7, takes the
            // substring from 13 and trims it to "Acme".
            string searchKey = "title:";
            // With null text the null-conditional comparison is false in every branch, so only the
            // limit is sent.
            if (searchText?.IndexOf(searchKey, 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                int startpos = searchText.IndexOf(searchKey, 0, StringComparison.InvariantCultureIgnoreCase);
                selectedFilterRestQuery.Add("query", searchText.Substring(startpos + searchKey.Length).Trim());
                selectedFilterRestQuery.Add("query_match_type", "starts_with");
            }
            else if (searchText?.IndexOf("keyword:", 0, StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                searchKey = "keyword:";
                int startpos = searchText.IndexOf(searchKey, 0, StringComparison.InvariantCultureIgnoreCase);
                selectedFilterRestQuery.Add("query", searchText.Substring(startpos + searchKey.Length).Trim());
                selectedFilterRestQuery.Add("query_match_type", "contains");
            }
            else if (!string.IsNullOrEmpty(searchText?.Trim()))
            {
                // Plain text is sent as typed, untrimmed, with a contains match.
                selectedFilterRestQuery.Add("query", searchText);
                selectedFilterRestQuery.Add("query_match_type", "contains");
            }
            // The limit is always added, even when there is no query.
            selectedFilterRestQuery.Add("limit", SearchItem.Limit);
            ClientConstructorParameters clientConstructorParameters = new ClientConstructorParameters()
            {
                WeldaVoServer = iWServer,
                Recent = false,
                SearchItem = SearchItem,
                SelectedFilterRestQuery = selectedFilterRestQuery
            };
            return new FilePickerBrowseClients(clientConstructorParameters);
        }

        private IFilePickerContainer GetFolderContainer()
        {
            IWRestQuery browseRestQuery = FilePickerPresenterCommon.BuildFolderQueryParameters(SearchItem);
            IFilePickeBrowseParameters filePickeBrowseParameters = new FilePickeBrowseParameters()
            {
                ServerInstance = Server,
                FolderType = (int)IWEnumFolderType.IW_FT_FOLDER,
                Recent = false,
                ParentId = SearchItem.ContainerId,
                SelectedFilterRestQuery = browseRestQuery,
                SelectedFilters = browseRestQuery.ToDictionary(q1 => q1.Key, q2 => new string[] { q2.Value })
            };
            // Changes the shared SearchItem's ContainerWSTypes before building the workspace root
            // folder view.
            if (ItemSourceIsWorkspace() && SearchItem.SearchType == SearchType.Folders)
            {
                SearchItem.ContainerWSTypes = IWWPF.WSTypes.IW_CTYPE_RECENT;
                return new CFilePickerWorkSpaceRootFolders(filePickeBrowseParameters, SearchItem);
            }
            else
                return new CFilePickerBrowseFolders(filePickeBrowseParameters, SearchItem);
        }

        private IFilePickerContainer GetEmailContainer()
        {
            // Email searches scoped to a client or workspace use their own container; otherwise a
            // general email search is used.
            if (ItemSourceIsClientOrWorkspace())
                return new CFilePickerClientWorkspaceEmails(Server, SearchItem);
            return new FilePickerSearchEMails(Server.RestAgency, Server, SearchItem);
        }

        private bool ItemSourceIsClientOrWorkspace()
        {
            return SearchItem.SearchItemsSource == TabBarSearchItemsSource.WorkSpace ||
                SearchItem.SearchItemsSource == TabBarSearchItemsSource.Client;
        }

        private void SetUpSearchTabBar(SearchItem searchItem)
        {
            // Cleared first so the old tab does not stay selected; the selection-changed handler
            // ignores null.
            SelectedSearchTabBarItem = null;
            if (ViewModel == null)
                return;
            ViewModel.SetUpSearchTabBar(searchItem);
            if (searchItem != null)
                SelectedSearchTabBarItem = SearchItem.SearchTabSelectedSearchType == null ? searchItem.SearchType : (SearchType)searchItem.SearchTabSelectedSearchType;
        }

        /// <summary>
        /// Copies the tab type chosen on new results onto the matching history record's search
        /// item; nothing happens for null or unmatched pairs.
        /// </summary>
        public void SetCurrentHistoryRecordSearchType(IFilePickerContainer currentHistoryRecord, IFilePickerContainer searchResults)
        {
            if (currentHistoryRecord == null || searchResults == null)
                return;
            switch (currentHistoryRecord)
            {
                // A search history record is updated only when the results are also a search.
                case IFilePickerSearch searchHistoryResultsRecord when searchResults is IFilePickerSearch searchResultsRecord:
                    SetCurrentHistoryRecord(searchHistoryResultsRecord.SearchItem, searchResultsRecord.SearchItem);
                    break;
                case IFilePickerWorkSpace workspaceHistoryRecord:
                    if (searchResults is IFilePickerWorkSpaceRootFolders workspaceResults)
                    {
                        // A workspace record with no search item adopts the results' item, so the
                        // copy that follows copies onto that same object.
                        if (workspaceHistoryRecord.SearchItem == null)
                            workspaceHistoryRecord.SearchItem = workspaceResults.SearchItem;
                        SetCurrentHistoryRecord(workspaceHistoryRecord.SearchItem, workspaceResults.SearchItem);
                    }
                    else if (searchResults is IFilePickerSearchDocuments documentsResults)
                    {
                        if (workspaceHistoryRecord.SearchItem == null)
                            workspaceHistoryRecord.SearchItem = documentsResults.SearchItem;
                        SetCurrentHistoryRecord(workspaceHistoryRecord.SearchItem, documentsResults.SearchItem);
                    }
                    break;
            }
        }

        private void SetCurrentHistoryRecord(SearchItem currentHistoryRecord, SearchItem searchResults)
        {
            if (currentHistoryRecord == null || searchResults == null)
                return;
            currentHistoryRecord.SearchTabSelectedSearchType = searchResults.SearchTabSelectedSearchType;
        }

        public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            Dictionary<string, object> customDimensions = new Dictionary<string, object>();
            // Only this event gets a dimension, and it relies on _tabBarSearchItem being set, as
            // it is when OnTabSelectionChanged calls Track.
            if (eventId == "Search Results Tab Updated")
            {
                customDimensions = new Dictionary<string, object>()
                { { "newSearchTab", _tabBarSearchItem.SegmentName } };
            }
            return customDimensions;
        }

        public void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Mirrors the constructor's subscription.
                SearchTabBarView.UserControlSearchTabSelectionChanged -= SearchTabBar_UserControlSearchTabSelectionChanged;
                // Only a disposing call does any work.
                ViewModel?.ResetItemSource();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

/*
 * Runs the advanced search dialog: each search criterion the user picks gets its own row
 * presenter, and a separate "add" row offers only the criteria not already in a row. Assigning
 * AdvancedSearchInfo sets the search type, moves the tab bar to it and rebuilds the rows.
 * Rebuilding, adding and removing rows each refresh every row's data view, so the criterion
 * filters see the current set of rows. The search type is stored in three places kept in step: the
 * info object, the static view-model factory and the dialog's view model. Clicking Search rewrites
 * the info's terms from the rows that hold a value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.AdvancedSearch
{
    /// <summary>
    /// The advanced search dialog: one row per search criterion (a criterion, its verb and its
    /// values), a search-type tab bar and an "add criterion" row. Setting AdvancedSearchInfo fills
    /// the rows from its terms, or with the default criteria of its search type; Search writes
    /// the rows that have a value back into AdvancedSearchInfo. A criterion can be in one row only.
    /// </summary>
    public class FilePickerAdvancedSearchPresenter : IFilePickerAdvancedSearchPresenter
    {
        /// <summary>
        /// Replaceable factory; the constructor is private, so instances are made through this
        /// delegate.
        /// </summary>
        public static Func<IFilePickerAdvancedSearchView, IWWeldaVoServer, IWEnumFormType, bool, IFilePickerAdvancedSearchPresenter> CreateInstance { get; set; } =
            (view, server, formType, useAdvancedSearch) => new FilePickerAdvancedSearchPresenter(view, server, formType);

        private readonly IFilePickerAdvancedSearchView _view;
        private readonly IWWeldaVoServer _server;
        private readonly IFilePickerSearchTabBarPresenter _searchTabBarPresenter;
        private readonly IAdvancedSearchCtrlPresenter _addCtrlPresenter;
        /// <summary>
        /// Row presenters in display order; each criterion id appears at most once, which AddRow
        /// enforces.
        /// </summary>
        private readonly List<IAdvancedSearchCtrlPresenter> _rows = new List<IAdvancedSearchCtrlPresenter>();
        private readonly AdvancedSearchViewModel _viewModel = new AdvancedSearchViewModel();
        /// <summary>
        /// Never null: the setter and the initializer both fall back to a fresh info object.
        /// </summary>
        private IFilePickerAdvancedSearchInfo _advancedSearchInfo = FilePickerAdvancedSearchInfo.CreateInstance();

        private FilePickerAdvancedSearchPresenter(IFilePickerAdvancedSearchView view, IWWeldaVoServer server, IWEnumFormType formType)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _server = server ?? throw new ArgumentNullException(nameof(server));
            // The factory's captions are static and shared by every presenter, so they are
            // replaced only when this server's caption object is a different reference.
            if (AdvancedSearchViewModelFactory.CaptionInfos != server.Captions)
            {
                AdvancedSearchViewModelFactory.CaptionInfos = server.Captions;
            }

            _searchTabBarPresenter = SearchTabBarPresenter.CreateInstance(view.SearchTaleBar, server, formType);
            _addCtrlPresenter = AdvancedSearchAddCtrlPresenter.CreateInstance(string.Empty, view.AdvancedSearchAddCtrl, server);
            _addCtrlPresenter.SearchCriteriaChanged += AddCtrl_SearchCriteriaChanged;
            // The add row offers only criteria with no row yet. A null id is compared as null, so
            // it is hidden while any row has a null Id.
            _addCtrlPresenter.SearchCriteriaFilter = (sender, id) => _rows.All(row => row.Id != id?.ToString());

            _view.WindowLoaded += View_WindowLoaded;
            _view.ClearValuesClicked += View_ClearValuesClicked;
            _view.ResetClicked += View_ResetClicked;
            _view.SearchClicked += View_SearchClicked;
            _view.SearchTabBarSelectionChanged += View_SearchTabBarSelectionChanged;
            _view.ControlParentLoaded += View_ControlParentLoaded;
        }

        public OpenFormCallerType OpenFormCaller
        {
            get => _searchTabBarPresenter.OpenFormCaller;
            set => _searchTabBarPresenter.OpenFormCaller = value;
        }

        public IFilePickerAdvancedSearchInfo AdvancedSearchInfo
        {
            get => _advancedSearchInfo;
            set
            {
                // The order matters: FillRows filters and picks defaults by
                // _advancedSearchInfo.SearchType and the factory's static SearchType, so both must
                // be set before it runs.
                _advancedSearchInfo = value ?? FilePickerAdvancedSearchInfo.CreateInstance();
                SetSearchType(_advancedSearchInfo.SearchType);
                _searchTabBarPresenter.SearchItem = new SearchItem(_advancedSearchInfo.SearchType);
                FillRows(_advancedSearchInfo.SearchCriteria);
            }
        }

        public bool? ShowDialog()
        {
            return _view.ShowDialog();
        }

        private void SetSearchType(SearchType searchType)
        {
            // The three stores must agree, because FillRows and the criterion filters read the
            // factory's static type while the view binds to the view model's.
            _advancedSearchInfo.SearchType = searchType;
            AdvancedSearchViewModelFactory.SearchType = searchType;
            _viewModel.TabSearchType = searchType;
        }

        /// <summary>One row per term whose criterion the search type has; with none, the search type's default criteria.</summary>
        private void FillRows(IEnumerable<ISearchTerm> terms)
        {
            RemoveRows();
            // Terms whose criterion the current search type does not support are dropped silently.
            var supported = terms.Where(term => AdvancedSearchViewModelFactory.IsSupportedAdvancedSearchCriteria(term.Id?.ToString(), _advancedSearchInfo.SearchType)).ToList();
            // With no terms left, including the empty list that Reset and a tab switch pass, the
            // rows come from the default criteria configured for the search type.
            if (supported.Count == 0)
            {
                var criteria = new CAdvancedSearchCriteria(FilePickerDataServiceBase.GetSearchCriteriaConfigName(_advancedSearchInfo.SearchType));
                supported.AddRange(criteria.GetDefaultSearchCriteria().Select(id => (ISearchTerm)new AdvancedSearchItem { Id = id }));
            }

            foreach (ISearchTerm term in supported)
            {
                AddRow(term);
            }

            // The refresh runs only after every row exists, so each row's filter excludes all the
            // other rows' criteria.
            RefreshDataViews();
        }

        private void AddRow(ISearchTerm term)
        {
            // A duplicate id is ignored, so the first term with that id wins.
            if (_rows.Any(row => row.Id == term.Id?.ToString()))
            {
                return;
            }

            IAdvancedSearchCtrlPresenter row = AdvancedSearchCtrlPresenter.CreateInstance(term.Id?.ToString(), _server, null);
            // A criterion the factory cannot build a view for gets no row, and its presenter is
            // disposed straight away.
            if (row.View == null)
            {
                row.Dispose();
                return;
            }

            // Only terms carrying values restore the verb and values; default rows and rows from
            // the add row keep the row's own defaults.
            if (term.Values != null)
            {
                row.Verb = term.Verb;
                row.Values = term.Values.ToArray();
                row.SetMultiSelectItems(term);
            }

            // A row may keep its own criterion or switch to any criterion that no other row uses.
            row.SearchCriteriaFilter = (sender, id) => _rows.All(other => other == sender || other.Id != id?.ToString());
            row.SearchCriteriaChanged += Row_SearchCriteriaChanged;
            row.Removed += Row_Removed;
            _rows.Add(row);
            _view.Add(row.View);
        }

        private void RemoveRow(IAdvancedSearchCtrlPresenter row)
        {
            row.SearchCriteriaChanged -= Row_SearchCriteriaChanged;
            row.Removed -= Row_Removed;
            _rows.Remove(row);
            _view.Remove(row.View);
            row.Dispose();
        }

        private void RemoveRows()
        {
            // The list is copied because RemoveRow removes from _rows while the loop runs.
            foreach (IAdvancedSearchCtrlPresenter row in _rows.ToList())
            {
                RemoveRow(row);
            }

            // Clears any child views the row loop did not remove.
            _view.RemoveAll();
        }

        private void RefreshDataViews()
        {
            _addCtrlPresenter.RefreshDataView();
            foreach (IAdvancedSearchCtrlPresenter row in _rows)
            {
                row.RefreshDataView();
            }
        }

        /// <summary>The rows that have a value (or a verb that needs none, such as Today) become the search's terms.</summary>
        private void ReadRows()
        {
            // Cleared first, so a criterion whose row was emptied or removed drops out of the
            // search.
            _advancedSearchInfo.SearchCriteria.Clear();
            foreach (IAdvancedSearchCtrlPresenter row in _rows)
            {
                object[] values = row.Values ?? Array.Empty<object>();
                // Null, empty or whitespace-only values do not count; for example {" ", null}
                // gives hasValue false.
                bool hasValue = values.Any(value => !string.IsNullOrWhiteSpace(value?.ToString()));
                // A row without text is still kept when it has multi-selected items or a
                // relative-date verb that needs no value.
                if (!hasValue && row.MultiSelectedItems == null && !IsVerbWithoutValue(row.Verb))
                {
                    continue;
                }

                _advancedSearchInfo.SearchCriteria.Add(new AdvancedSearchItem
                {
                    Id = row.Id,
                    Verb = row.Verb,
                    Values = values.ToList(),
                    MultiSelectedItems = row.MultiSelectedItems,
                    CriteriaLabelText = row.CriteriaText
                });
            }

            // The languages are not held in a row, so they are read from the view model.
            _advancedSearchInfo.Languages = _viewModel.SelectedLanguages;
        }

        private static bool IsVerbWithoutValue(SearchVerb verb)
        {
            return verb == SearchVerb.Today || verb == SearchVerb.Yesterday || verb == SearchVerb.Last7Days || verb == SearchVerb.Last30Days;
        }

        private void View_WindowLoaded(object sender, EventArgs e)
        {
            _view.DataContext = _viewModel;
        }

        private void View_ControlParentLoaded(object sender, EventArgs e)
        {
            _view.SetInitialFocus();
        }

        private void View_ClearValuesClicked(object sender, EventArgs e)
        {
            foreach (IAdvancedSearchCtrlPresenter row in _rows)
            {
                row.Reset();
            }
        }

        private void View_ResetClicked(object sender, EventArgs e)
        {
            FillRows(Enumerable.Empty<ISearchTerm>());
        }

        private void View_SearchClicked(object sender, EventArgs e)
        {
            ReadRows();
        }

        private void View_SearchTabBarSelectionChanged(object sender, EventArgs e)
        {
            // Non-search tab items and reselecting the current type are ignored; a real switch
            // throws away the current rows and shows the new type's defaults.
            if (!(_searchTabBarPresenter.SelectedSearchTabBarItem is TabBarSearchItem tabItem) || tabItem.SearchType == _advancedSearchInfo.SearchType)
            {
                return;
            }

            _viewModel.TabSearchItem = tabItem;
            SetSearchType(tabItem.SearchType);
            FillRows(Enumerable.Empty<ISearchTerm>());
        }

        private void AddCtrl_SearchCriteriaChanged(object sender, object e)
        {
            // A null criterion means nothing was chosen, so no row is added.
            if (e == null)
            {
                return;
            }

            // The new row starts with no values; AddRow ignores it if that criterion already has a
            // row.
            AddRow(new AdvancedSearchItem { Id = e.ToString() });
            RefreshDataViews();
        }

        private void Row_SearchCriteriaChanged(object sender, object e)
        {
            RefreshDataViews();
        }

        private void Row_Removed(object sender, object e)
        {
            // Only row presenters are removed; any other sender is ignored.
            if (sender is IAdvancedSearchCtrlPresenter row)
            {
                RemoveRow(row);
                RefreshDataViews();
            }
        }

        public void Dispose()
        {
            _view.WindowLoaded -= View_WindowLoaded;
            _view.ClearValuesClicked -= View_ClearValuesClicked;
            _view.ResetClicked -= View_ResetClicked;
            _view.SearchClicked -= View_SearchClicked;
            _view.SearchTabBarSelectionChanged -= View_SearchTabBarSelectionChanged;
            _view.ControlParentLoaded -= View_ControlParentLoaded;
            _addCtrlPresenter.SearchCriteriaChanged -= AddCtrl_SearchCriteriaChanged;
            // The list is copied because RemoveRow changes _rows; each row is unsubscribed and
            // disposed before the add row and the tab bar.
            foreach (IAdvancedSearchCtrlPresenter row in _rows.ToList())
            {
                RemoveRow(row);
            }

            _addCtrlPresenter.Dispose();
            _searchTabBarPresenter.Dispose();
        }
    }
}

/*
 * Builds and runs a file-picker filter menu: a tree of FilterMenuItemViewModel options is created
 * from the current container's configured filter properties, and the user's picks are kept in the
 * view model's SelectedFilters dictionary, keyed by each option's top-level FilterType. View
 * events reach the presenter: item clicks arrive through NotifyPresenter, and sub-menu closes,
 * combo-box server searches and typed text searches arrive through the view's own events. These
 * mutate the selection state, and RefreshCurrentContainerChildren then turns that selection into a
 * string-keyed dictionary on the container and announces it through the UpdatedFilters and
 * SelectedFilterValues events. Setting CurrentContext rebuilds the whole menu and reseeds default
 * selections, and most handlers dereference it, so it must be set before the view starts raising
 * events. The user's library choice, or else the preferred database, is merged into every computed
 * dictionary under the "libraries" key.
 */
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using weldaVo.IWInterfaces;
using WSProfileAttributeID = weldaVo.IWInterfaces.WSProfileAttributeID;
using lordeTo.ComboBox;
using System.Windows.Controls;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.AddRemoveColumn;
using System.Threading.Tasks;

namespace weldaVo.iwFilePicker.FilterMenu
{
    /// <summary>
    /// The constructor is private, so instances come from the CreateInstance factory;
    /// IFilePickerAnalytic lets Track build event payloads from the current selection.
    /// </summary>
    public class FilePickerFilterMenuPresenter : IFilePickerFilterMenuPresenter, IDisposable, IFilePickerAnalytic
    {
        /// <summary>
        /// The view's DataContext is set to _viewModel in the constructor, and several methods cast
        /// _view.DataContext back to FilePickerFilterMenuViewModel, which relies on that binding
        /// staying in place.
        /// </summary>
        private readonly IFilterPickerFilterMenuView _view;
        /// <summary>
        /// Assigned only through the CurrentContext setter, which also rebuilds the menu items for
        /// the new container.
        /// </summary>
        private IFilePickerContainer _currentContext;
        /// <summary>
        /// Library selection whose "libraries" entry overrides the default library in
        /// MergeSelectedLibraries; GetCustomsFromServer reads the value of its first entry.
        /// </summary>
        private Dictionary<string, string[]> _selectedLibraryFilters;
        /// <summary>
        /// Snapshot of the selection used when computing container filters; UpdateSelectedFilter
        /// stores a copy, while RemoveOptionalFilter stores the view model's live dictionary
        /// itself.
        /// </summary>
        private Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> _updatedViaPills;
        private readonly FilePickerFilterMenuViewModel _viewModel;
        /// <summary>
        /// Messenger taken from the view model and handed to every FilterMenuItemViewModel created
        /// here, so new items share the view model's command.
        /// </summary>
        private readonly SelectedItemMessenger _cmd;
        private IWWeldaVoServer _server;
        /// <summary>
        /// Computed in the SelectedLibraryFilters setter before the new value is stored;
        /// GetScopeFilterOptions uses it to offer the container scope option even when no container
        /// name is set.
        /// </summary>
        private bool _selectedLibraryFiltersChanged;

        /// <summary>
        /// Raised from SubMenuClosed with the view model's live FilterType-keyed selection.
        /// </summary>
        public event EventHandler<Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>> SelectedFilters;
        /// <summary>
        /// Raised after resets, menu rebuilds and refreshes with the FilterType-keyed selection or
        /// its snapshot.
        /// </summary>
        public event EventHandler<Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>> UpdatedFilters;
        /// <summary>
        /// Raised with the container once its string-keyed SelectedFilters has been recomputed.
        /// </summary>
        public event EventHandler<IFilePickerContainer> SelectedFilterValues;

        /// <summary>
        /// Subscribes six handlers that UnregisterEventHandlers detaches again; both arguments are
        /// required and a null either one throws ArgumentNullException.
        /// </summary>
        private FilePickerFilterMenuPresenter(IFilterPickerFilterMenuView view, IWWeldaVoServer server)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _server = server ?? throw new ArgumentNullException(nameof(server));
            // _cmd is read from this view model on the next line, so the view model must exist
            // before any item is built.
            _viewModel = new FilePickerFilterMenuViewModel(LocalizableResources.FILTER_LABEL_FILTER_HEADER);
            _cmd = _viewModel.Command;
            _view.DataContext = _viewModel;
            _viewModel.NotifyPresenter += UpdateSelectedFilter;
            _view.UpdateSourceFilterOptions += UpdateFilterFromSource;
            _view.ToggleMenuColor += OnToggleMenuColor;
            _view.SubMenuClosed += SubMenuClosed;
            _view.SearchOptionFromServer += SearchOptionFromServer;
            _view.TextSourceTextBoxFilter += TextSourceTextBoxFilter;
            // The Server setter replaces this service later, and Dispose disposes whichever one is
            // current.
            FilePickerFilterMenuService = new FilePickerFilterMenuService(server);
        }

        /// <summary>
        /// Wraps the typed search text into a new child-only string option whose parent is the root
        /// of the edited item, then hands it to UpdateFilterFromSource as if it had been picked
        /// from a list.
        /// </summary>
        private void TextSourceTextBoxFilter(object sender, FilterMenuItemViewModel e)
        {
            var parentVm = FilterFunctions.GetRootViewModel(e);
            var filterMenu = new FilterMenuItemViewModel(new Filter(e.TextSourceSearchText,
                FilterType.ChildOnly, null)
            { FilterDataType = FilterDataType.String },
                _cmd, _currentContext)
            { RootFilterViewModel = parentVm };
            UpdateFilterFromSource(sender, filterMenu);
        }

        /// <summary>
        /// Stays null until UpdateSelectedFilter, ResetSelectedFilters or RemoveOptionalFilter
        /// first assigns the snapshot.
        /// </summary>
        public Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> FiltersUpdatedViaPills => _updatedViaPills;

        /// <summary>
        /// Async event handler for server lookups in a combo box; it silently ignores senders that
        /// are not a weldaVoComboBox bound to an item with a parent.
        /// </summary>
        public async void SearchOptionFromServer(object sender, string e)
        {
            if (!(sender is weldaVoComboBox cbBox) || !(cbBox.DataContext is FilterMenuItemViewModel viewModel) ||
                viewModel.RootFilterViewModel == null) return;

            // ItemsSource is cleared before the await, so the box shows no stale entries while the
            // query runs; once results arrive they are bound, and an empty result also sets the
            // no-results message.
            cbBox.ItemsSource = null;
            viewModel.SourceFilters = await GetSourceFilters(viewModel, cbBox.Text);
            cbBox.ItemsSource = viewModel.SourceFilters;
            if (viewModel.SourceFilters.Count == 0)
                cbBox.weldaVoNoRecordsMessage = LocalizableResources.NoResultsFound;
        }

        /// <summary>
        /// Chooses the server query from the top-level filter type: custom fields, user fields,
        /// class and subclass each have their own search, and any other type yields an empty
        /// collection, which shows as no results.
        /// </summary>
        private async Task<ObservableCollection<FilterMenuItemViewModel>> GetSourceFilters(FilterMenuItemViewModel viewModel, string weldaVoComboBoxText)
        {
            ObservableCollection<FilterMenuItemViewModel> filterMenuItemViewModels;
            var filterType = GetRootFilterItemType(viewModel);
            switch (filterType)
            {
                case FilterType.imProfileCustom1:
                case FilterType.imProfileCustom2:
                case FilterType.imProfileCustom3:
                case FilterType.imProfileCustom4:
                case FilterType.imProfileCustom5:
                case FilterType.imProfileCustom6:
                case FilterType.imProfileCustom7:
                case FilterType.imProfileCustom8:
                case FilterType.imProfileCustom9:
                case FilterType.imProfileCustom10:
                case FilterType.imProfileCustom11:
                case FilterType.imProfileCustom12:
                case FilterType.imProfileCustom29:
                case FilterType.imProfileCustom30:
                    // GetCustomName maps the custom filter type to the zone name passed to the
                    // server, and the search starts from the item's root option.
                    filterMenuItemViewModels =  await GetCustomsFromServer(FilterFunctions.GetRootViewModel(viewModel), weldaVoComboBoxText, FilterFunctions.GetCustomName(filterType));
                    break;
                case FilterType.Sender:
                case FilterType.Author:
                case FilterType.Owner:
                case FilterType.User:
                case FilterType.LastUser:
                case FilterType.imProfileOwner:
                case FilterType.imProfileAuthor:
                case FilterType.imProfileOperator:
                case FilterType.imProfileLastUser:
                    // Every user-like filter type, whether sender, author, owner, operator or last
                    // user, uses the same author search.
                    filterMenuItemViewModels = await GetUserFromServer(viewModel, weldaVoComboBoxText); break;
                case FilterType.imProfileClass:
                    filterMenuItemViewModels = await GetClassSourceFromServer(viewModel, weldaVoComboBoxText); break;
                case FilterType.imProfileSubClass:
                    filterMenuItemViewModels = await GetSubclassClassSourceFromServer(viewModel, weldaVoComboBoxText); break;
                default:
                    filterMenuItemViewModels = new ObservableCollection<FilterMenuItemViewModel>(); break;
            }
            return filterMenuItemViewModels;
        }

        /// <summary>
        /// Subclass search needs a parent class. It uses the first value under the container's
        /// "class" key, so a selection of {"A","B"} searches only subclasses of "A". A
        /// search-workspaces container with no class uses the class "WEBDOC", and any other
        /// container gets an empty list.
        /// </summary>
        private async Task<ObservableCollection<FilterMenuItemViewModel>> GetSubclassClassSourceFromServer(FilterMenuItemViewModel viewModel, string weldaVoComboBoxText)
        {
            var filterMenuItemViewModels = new ObservableCollection<FilterMenuItemViewModel>();
            if (CurrentContext.SelectedFilters.ContainsKey("class"))
            {
                var classSelected = CurrentContext.SelectedFilters["class"][0];
                var subClasses = await FilePickerFilterMenuService.SearchSubClass(classSelected, weldaVoComboBoxText);
                filterMenuItemViewModels = GetOptionFromServerFilters(viewModel, subClasses);
            }
            else if (CurrentContext is IFilePickerSearchWorkSpaces)
            {
                var subClasses = await FilePickerFilterMenuService.SearchSubClass("WEBDOC", weldaVoComboBoxText);
                filterMenuItemViewModels = GetOptionFromServerFilters(viewModel, subClasses);
            }
            return filterMenuItemViewModels;
        }

        /// <summary>
        /// Returns matching users as options parented to the root of viewModel, sorted by name.
        /// </summary>
        private async Task<ObservableCollection<FilterMenuItemViewModel>> GetUserFromServer(FilterMenuItemViewModel viewModel, string weldaVoComboBoxText)
        {
            var userLists = await FilePickerFilterMenuService.SearchAuthors(weldaVoComboBoxText);
            return GetOptionFromServerFilters(viewModel, userLists);
        }
        /// <summary>
        /// Class search does not depend on any other selection, unlike the subclass search.
        /// </summary>
        private async Task<ObservableCollection<FilterMenuItemViewModel>> GetClassSourceFromServer(FilterMenuItemViewModel viewModel, string weldaVoComboBoxText)
        {
            var docCategory = await FilePickerFilterMenuService.SearchClass(weldaVoComboBoxText);
            return GetOptionFromServerFilters(viewModel, docCategory);
        }

        /// <summary>
        /// Requires SelectedLibraryFilters to hold at least one entry, because First() throws on an
        /// empty dictionary; the libraries found there limit which custom values the server
        /// returns.
        /// </summary>
        private async Task<ObservableCollection<FilterMenuItemViewModel>> GetCustomsFromServer(FilterMenuItemViewModel filterMenuItemViewModel, string weldaVoComboBoxText, string zoneName)
        {
            var libraries = SelectedLibraryFilters.First().Value;
            var cvList = await FilePickerFilterMenuService.GetCustomFromServer(weldaVoComboBoxText, zoneName, libraries);
            return GetOptionFromServerFilters(filterMenuItemViewModel, cvList);
        }

        /// <summary>
        /// Copies the view's toggle flag straight into the view model; no selection state changes.
        /// </summary>
        private void OnToggleMenuColor(object sender, bool e)
        {
            FilePickerFilterMenuViewModel.ToggleMenuColor = e;
        }

        /// <summary>
        /// Applies an option picked from a source or search list. A null item, or an unnamed
        /// child-only item, is ignored, and typed text is routed through TextSourceTextBoxFilter.
        /// Otherwise the picked item becomes the view model's SelectedItem, and its parent "Find"
        /// entry is marked as chosen.
        /// </summary>
        public void UpdateFilterFromSource(object sender, FilterMenuItemViewModel e)
        {
            if (e == null ||(string.IsNullOrEmpty(e.FilterName) && e.IsChildOnly))
            {
                return;
            }
            if (!string.IsNullOrEmpty(e.TextSourceSearchText))
            {
                TextSourceTextBoxFilter(sender, e);
                return;
            }
            // e.RootFilterViewModel must be non-null from here on. A same-named sibling already
            // listed under the root is flagged as well: radio for a single-select option, check
            // box otherwise.
            if (e.RootFilterViewModel.Filters.Count > 0)
            {
                var option = e.RootFilterViewModel.Filters.FirstOrDefault(f => f.FilterName == e.FilterName);
                if (option != null)
                {
                    // Example: for a single-select option, selected is true, giving
                    // IsRadioButtonSelected true and IsSelected false; a multi-select option gets
                    // the reverse.
                    var selected = option.IsSingleSelect;
                    option.IsRadioButtonSelected = selected;
                    option.IsSelected = !selected;
                }
            }
            e.IsRadioButtonSelected = true;
            _viewModel.SelectedItem = e;

            // The IsSourceSearchParent entry is the "Find <name>" option built by
            // GetSourceFiltersFilterOption; mirroring the flag onto it shows the search branch as
            // the active choice.
            var rootLookupViewModel = e.RootFilterViewModel.Filters.FirstOrDefault(f => f.FilterType == FilterType.IsSourceSearchParent);

            if (rootLookupViewModel != null)
            {
                rootLookupViewModel.IsRadioButtonSelected = e.IsRadioButtonSelected;
            }
        }


        /// <summary>
        /// Does nothing unless the view model's selection or the container's filter state changed;
        /// otherwise it announces the live selection and refreshes, and the refresh itself runs
        /// only when FilterStateChanged is true.
        /// </summary>
        private void SubMenuClosed(object sender, EventArgs e)
        {
            if (!_viewModel.SelectionStateChanged && !CurrentContext.FilterStateChanged)
                return;
            SelectedFilters?.Invoke(sender, ((FilePickerFilterMenuViewModel)_view.DataContext).SelectedFilters);
            RefreshCurrentContainerChildren();
        }


        public FilePickerFilterMenuViewModel FilePickerFilterMenuViewModel => _viewModel;

        /// <summary>
        /// Recurses through the whole subtree. A node is deselected when its name differs from
        /// selectedFilterName and none of its direct children carry that name, so the chosen option
        /// and its immediate parent stay selected while every other branch is cleared.
        /// </summary>
        private void ClearSelectionFromRootFilter(FilterMenuItemViewModel rootViewModel, string selectedFilterName)
        {
            foreach (var filter in rootViewModel.Filters)
            {
                if (filter.FilterName != selectedFilterName)
                {
                    if (!filter.Filters.Any(child => child.FilterName == selectedFilterName))
                    {
                        RemoveItemFromSelectedFilter(filter);
                    }
                }
                ClearSelectionFromRootFilter(filter, selectedFilterName);
            }
        }
        /// <summary>
        /// True only for the default, column-based access-time date filter whose FilterId is the
        /// one-element array {"activity_date"}; a FilterId of any other shape or length returns
        /// false.
        /// </summary>
        private static bool IsNonRemovableFilter(FilterMenuItemViewModel filterItem)
        {
            var filter = filterItem.FilterId as string[];
            if (filter?.Length != 1)
            {
                return false;
            }
            return filterItem.FilterDataType == FilterDataType.Date &&
                filterItem.FilterType == FilterType.imProfileAccessTime &&
                filterItem.IsColumnBased &&
                filterItem.IsDefault &&
                filter[0] == "activity_date";
        }

        /// <summary>
        /// Clears top-level selections. With initialReset true every selected type is cleared; with
        /// false the non-removable access-time filter is kept. UpdatedFilters is raised in both
        /// cases.
        /// </summary>
        private void ResetSelections(bool initialReset)
        {
            if (_viewModel.ConfiguredFilterCount > 0)
            {
                // The loop enumerates FilterMenuItems rather than SelectedFilters, so removing
                // keys from SelectedFilters inside the loop does not disturb the enumeration.
                foreach (var selected in _viewModel.FilterMenuItems.Where(item => _viewModel.SelectedFilters.ContainsKey(item.FilterType)))
                {
                    if (selected == null)
                        continue;
                    // The single | evaluates IsNonRemovableFilter even when initialReset is
                    // already true; the result is the same either way.
                    if (initialReset | !IsNonRemovableFilter(selected))
                    {
                        ClearSelectionFromRootFilter(selected);
                        selected.SelectedLabel = string.Empty;
                        _viewModel.SelectedFilters.Remove(selected.FilterType);
                        // The container key is the first element of the menu item's FilterId
                        // array, as GetFilterKey returns it; an empty key matches nothing and is
                        // skipped.
                        RemoveFilterFromCurrentContext(GetFilterKey(selected.FilterType));
                    }
                }
            }
            if (initialReset)
            {
                // A new dictionary is assigned rather than the old one being cleared, so anyone
                // still holding the previous reference keeps the old contents.
                _viewModel.SelectedFilters = new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>();
            }
            UpdatedFilters?.Invoke(this, _viewModel.SelectedFilters);
        }

        /// <summary>
        /// Tolerates a null dictionary and a missing key, but CurrentContext itself must be set.
        /// </summary>
        private void RemoveFilterFromCurrentContext(string key)
        {
            if (CurrentContext.SelectedFilters != null && CurrentContext.SelectedFilters.ContainsKey(key))
            {
                CurrentContext.SelectedFilters.Remove(key);
            }
        }

        /// <summary>
        /// Depth-first clear: every checked or radio-selected child is removed from the selection
        /// and its own subtree cleared, then the item's own FilterType entry is dropped through
        /// ClearSourceFilters; a null item returns at once.
        /// </summary>
        private void ClearSelectionFromRootFilter(FilterMenuItemViewModel filterItem)
        {
            if (filterItem == null) return;
            foreach (var filter in filterItem.Filters.Where(f => f.IsRadioButtonSelected || f.IsSelected))
            {
                RemoveItemFromSelectedFilter(filter);
                ClearSelectionFromRootFilter(filter);
            }
            ClearSourceFilters(filterItem.FilterType);
        }

        /// <summary>
        /// Empties and removes the selection list stored under filterType, deselecting each listed
        /// option and its subtree; a missing dictionary, an empty dictionary or an absent key each
        /// return without change.
        /// </summary>
        private void ClearSourceFilters(FilterType filterType)
        {
            if (_viewModel.SelectedFilters == null) return;
            if (_viewModel.SelectedFilters.Count <= 0) return;
            if (!_viewModel.SelectedFilters.TryGetValue(filterType, out var menuList)) return;
            // Names are copied first because RemoveItemFromSelectedFilter removes entries from
            // menuList itself; looping over the copy avoids enumerating a collection that shrinks
            // under it.
            var menuListAsStringList = menuList.Select(f => f.FilterName).ToList();
            if (menuList.Count > 0)
            {
                foreach (var item in menuListAsStringList)
                {
                    var itemSelected = menuList.FirstOrDefault(f => f.FilterName == item);
                    if (itemSelected != null)
                    {
                        RemoveItemFromSelectedFilter(itemSelected);
                        ClearSelectionFromRootFilter(itemSelected);
                    }
                }
            }
            // The key is removed even if RemoveItem already dropped it when the list became empty;
            // Remove on a missing key is harmless.
            _viewModel.SelectedFilters.Remove(filterType);
        }

        /// <summary>
        /// Handles "Select all": the root's direct options are cleared, the parent of the command
        /// is marked, and every child-only option under that parent is checked and stored as the
        /// root type's complete selection, replacing any earlier list. With no parent, or a parent
        /// without options, an empty list is stored.
        /// </summary>
        private void SelectAll(FilterMenuItemViewModel menuItem)
        {
            var target = menuItem.RootFilterViewModel;
            var selected = new ObservableCollection<FilterMenuItemViewModel>();
            var root = FilterFunctions.GetRootViewModel(menuItem);
            var id = root.FilterType;

            if (target != null && target.Filters.Count > 0)
            {
                ClearOptionsFromFilter(root);
                // A multi-select parent gets its check box and a single-select parent gets its
                // radio button, never both.
                menuItem.RootFilterViewModel.IsSelected = !menuItem.RootFilterViewModel.IsSingleSelect;
                menuItem.RootFilterViewModel.IsRadioButtonSelected = menuItem.RootFilterViewModel.IsSingleSelect;
                // In the Scope filter, the first other non-child-only branch also has its child
                // options checked, though those are not added to the selection list.
                if (id == FilterType.Scope)
                {
                    SelectAllCandidateItems(
                        root.Filters.FirstOrDefault(f => !f.IsChildOnly && f.FilterName != target.FilterName));
                }
                foreach (var filter in target.Filters)
                {
                    if (filter.IsChildOnly)
                    {
                        filter.IsSelected = true;
                        selected.Add(filter);
                    }
                }
            }
            // Indexer assignment replaces the stored list, so earlier individual picks for this
            // type are discarded.
            AddFilterToSelectedFilter(id, selected);
            UpdateMenuItemSelectedFilters(menuItem);
        }

        /// <summary>
        /// Only sets check flags on the candidate's child-only options; nothing is added to
        /// SelectedFilters, and a null candidate is ignored.
        /// </summary>
        private static void SelectAllCandidateItems(FilterMenuItemViewModel candidate)
        {
            if (candidate == null)
                return;
            foreach (var filter in candidate.Filters)
            {
                if (filter.IsChildOnly)
                    filter.IsSelected = true;
            }
        }

        private void AddFilterToSelectedFilter(FilterType key, ObservableCollection<FilterMenuItemViewModel> selected)
        {
            // Overwrites any existing list for key instead of merging with it.
            _viewModel.SelectedFilters[key] = selected;
        }

        /// <summary>
        /// Clears both flags on the direct options only; deeper levels are left alone and null
        /// entries are skipped.
        /// </summary>
        private static void ClearOptionsFromFilter(FilterMenuItemViewModel filterMenuItemViewModel)
        {
            foreach (var filter in filterMenuItemViewModel.Filters)
            {
                if (filter == null) continue;
                filter.IsSelected = false;
                filter.IsRadioButtonSelected = false;
            }
        }

        private FilterMenuItemViewModel GetMultiSelectTargetFilter(
            ObservableCollection<FilterMenuItemViewModel> filterMenuItems, string filterName)
        {
            return filterMenuItems.Select(filterMenu =>
                    filterMenu.FilterName == filterName
                        ? filterMenu
                        : GetMultiSelectTargetFilter(filterMenu.Filters, filterName))
                .FirstOrDefault();
        }

        /// <summary>
        /// Main handler for item clicks raised through NotifyPresenter. Both change flags are reset
        /// first. An item already in the selection, except Reset and a lone non-removable value, is
        /// toggled off, and RemoveItem marks the state as changed. Otherwise the item's operation
        /// runs and a snapshot of the selection is stored.
        /// </summary>
        private void UpdateSelectedFilter(object sender, EventArgs e)
        {
            CurrentContext.FilterStateChanged = false;
            _viewModel.SelectionStateChanged = false;
            var sm = _viewModel.SelectedItem;
            // SelectedItem must be set before NotifyPresenter fires; sm is dereferenced here with
            // no null check.
            if (!sm.FilterType.Equals(FilterType.Reset)
                && ExistsInSelectedFilters(sm)
                && !IsOnlySelectedOptionNonRemoveableFilter(sm))
            {
                RemoveItemFromSelectedFilter(sm);
                return;
            }

            CurrentContext.FilterStateChanged = PerformFilterOperation(sm);
            // The Dictionary copy constructor gives a new dictionary whose values are the same
            // ObservableCollection instances, so later edits to those lists still show through the
            // snapshot.
            _updatedViaPills = new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>(((FilePickerFilterMenuViewModel)_view.DataContext).SelectedFilters);

            var root = FilterFunctions.GetRootViewModel(sm);

            // Commands, and items with a root that do not stay open while editing, refresh at
            // once. FilterStateChanged is recomputed so the refresh runs only if something ended
            // up selected or the item was a command.
            if (sm.IsCommand || (root != null && !sm.StaysOpenOnEdit))
            {
                CurrentContext.FilterStateChanged = sm.IsCommand || sm.IsSelected || sm.IsRadioButtonSelected || sm.IsSelectAll;
                RefreshCurrentContainerChildren();
            }
            else if (sm.ParentName == LocalizableResources.FILTER_ITEM_DATE_RANGE)
            {
                // Date-range edits only recompute the container's filters, with no events, so the
                // data refresh waits until the sub-menu closes.
                CurrentContext.SelectedFilters = GetSelectedFilters(_updatedViaPills);
            }
        }

        /// <summary>
        /// Adds the container's user query fields that the menu did not already set; an existing
        /// key keeps its menu value.
        /// </summary>
        private void AddUserSelectedQueryToSelectedFilters()
        {
            foreach (var field in CurrentContext.UserQueryFilters)
            {
                var val = GetFilterValue(field.Value);
                if (!CurrentContext.SelectedFilters.ContainsKey(field.Key))
                {
                    CurrentContext.SelectedFilters.Add(field.Key, val);
                }
            }
        }

        /// <summary>
        /// Example: a string[] value passes through unchanged, while an int value 5 becomes {"5"}.
        /// </summary>
        private static string[] GetFilterValue(object value)
        {
            if (value is string[] v)
            {
                return v;
            }
            return new[] { value.ToString() };
        }

        /// <summary>
        /// Runs only when a container exists and either its FilterStateChanged is true or
        /// refreshGrid is true. The container's filters are computed from the snapshot first, then
        /// user query fields fill any gaps. UpdatedFilters fires before SelectedFilterValues, so
        /// listeners of the latter see the finished container state.
        /// </summary>
        private void RefreshCurrentContainerChildren(bool refreshGrid = false)
        {
            if (CurrentContext == null || !(CurrentContext.FilterStateChanged | refreshGrid))
                return;
            CurrentContext.SelectedFilters = GetSelectedFilters(_updatedViaPills);
            AddUserSelectedQueryToSelectedFilters();
            UpdatedFilters?.Invoke(this, UpdatedViaPills(_updatedViaPills));
            SelectedFilterValues?.Invoke(this, CurrentContext);
        }

        /// <summary>
        /// Uses the snapshot when it holds entries; otherwise returns a fresh copy of the view
        /// model's current selection so listeners never receive null.
        /// </summary>
        private Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> UpdatedViaPills(Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> updatedViaPills)
        {
            if (updatedViaPills != null && updatedViaPills.Count > 0)
            {
                return updatedViaPills;
            }
            return new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>(((FilePickerFilterMenuViewModel)_view.DataContext).SelectedFilters);
        }

        /// <summary>
        /// Dispatches a click by item type: Select all, Reset, which rebuilds the whole menu,
        /// Clear, date-range sources, or an ordinary toggle. It then marks dependent parents and
        /// returns true in every case, so UpdateSelectedFilter first sets FilterStateChanged to
        /// true and may narrow it afterwards.
        /// </summary>
        private bool PerformFilterOperation(FilterMenuItemViewModel menuItem)
        {
            switch (menuItem.FilterType)
            {
                case FilterType.SelectAll:
                    SelectAll(menuItem);
                    break;
                case FilterType.Reset:
                    RebuildFilters();
                    Track("Filters Reset");
                    break;
                case FilterType.Clear:
                    ClearSelectionFromRootFilter(menuItem.RootFilterViewModel);
                    break;
                case FilterType.DateSource:
                case FilterType.ExtendedDateSource:
                    AddDateRangeToSelectedFilters(menuItem);
                    break;
                default:
                    UpdateSelectedFilterCount(menuItem);
                    break;
            }

            // Scope changes are tracked separately from the general "Filter Updated" event raised
            // in AddRemoveItemFromSelectedFilter.
            if (GetRootFilterItemType(menuItem) == FilterType.Scope && _viewModel.SelectedItem != null)
            {
                Track("Scope Filter Updated");
            }

            UpdateDependentFilters(menuItem);
            return true;
        }

        /// <summary>
        /// Marks the first direct option of the root whose name appears inside the clicked item's
        /// name, using a case-sensitive Contains. A clicked "Today" marks the root's "Today" entry,
        /// for instance. Single-select roots use the radio button and others the check box, and a
        /// root with no options is left unchanged.
        /// </summary>
        private static void UpdateDependentFilters(FilterMenuItemViewModel menuItem)
        {
            var root = FilterFunctions.GetRootViewModel(menuItem);
            if (root.Filters.Count <= 0) return;
            var rootViewModel = root.Filters.FirstOrDefault(f => menuItem.FilterName.Contains(f.FilterName));
            if (rootViewModel != null)
            {
                rootViewModel.IsSelected = !root.IsSingleSelect;
                rootViewModel.IsRadioButtonSelected = root.IsSingleSelect;
            }
        }

        /// <summary>
        /// Converts the FilterType-keyed selection into the container's string-keyed form. An empty
        /// input keeps the container's current entries, and a null input yields only the library
        /// entry. Otherwise each type's values are stored under its key, and types with no values,
        /// no key or excluded by the service are skipped. Libraries are merged in at every exit.
        /// </summary>
        private Dictionary<string, string[]> GetSelectedFilters(Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> filters)
        {
            var filterDict = new Dictionary<string, string[]>();

            if (filters?.Count == 0)
            {
                return MergeSelectedLibraries(CurrentContext.SelectedFilters);
            }

            if (filters == null)
                return MergeSelectedLibraries(filterDict);
            foreach (var filter in filters)
            {
                var currFilter = filter.Value;
                var key = GetFilterKey(filter.Key);
                var val = GetSelectedFilterValues(currFilter, filter);
                if ((val.Count <= 0 || string.IsNullOrEmpty(key)) || FilePickerFilterMenuService.ExcludedFilters(filter.Key, val))
                    continue;
                // Two filter types sharing the same key are not combined; the later one in
                // enumeration order replaces the earlier values.
                if (filterDict.ContainsKey(key))
                {
                    filterDict[key] = val.ToArray();
                    continue;
                }
                filterDict.Add(key, val.ToArray());
            }
            return MergeSelectedLibraries(filterDict);
        }

        /// <summary>
        /// FileType values are upper-cased with spaces removed, booleans become "true" or "false",
        /// and other ids use ToString; for example, a FileType id "doc x" becomes "DOCX". Null
        /// entries in the list are skipped.
        /// </summary>
        private static List<string> GetSelectedFilterValues(ObservableCollection<FilterMenuItemViewModel> currFilter, KeyValuePair<FilterType, ObservableCollection<FilterMenuItemViewModel>> filter)
        {
            return currFilter
                .Where(cf => cf != null)
                .Select(fvm =>
                {
                    var fvmFilterIdAsString = fvm.FilterId?.ToString();
                    return !string.IsNullOrEmpty(fvmFilterIdAsString) &&
                           filter.Key != FilterType.Scope &&
                           !(fvm.FilterId is bool) &&
                           filter.Key == FilterType.FileType
                        ? fvm.FilterId.ToString().ToUpper().Replace(" ", "")
                        : fvm.FilterId is bool b ? (b ? "true" : "false") : fvm.FilterId.ToString();
                }).ToList();
        }

        /// <summary>
        /// Finds the top-level menu item of that type and returns the first element of its string[]
        /// FilterId; any other case, such as a type with no menu item, gives an empty string, which
        /// GetSelectedFilters treats as having no key.
        /// </summary>
        private string GetFilterKey(FilterType key)
        {
            var val = _viewModel.FilterMenuItems.FirstOrDefault(fi => fi.FilterType == key)?.FilterId;
            if (val is string[] str)
            {
                return str[0];
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds the "libraries" entry to the given filters. The default entry holds the user's
        /// preferred database. userSelected is true when no library selection exists, and in that
        /// case the default is used. An existing selection overwrites the entry instead.
        /// </summary>
        private Dictionary<string, string[]> MergeSelectedLibraries(Dictionary<string, string[]> selectedFilters)
        {
            var libs = new Dictionary<string, string[]>()
            {
                {"libraries", new[] {FilePickerDataServiceBase.UserPreferredDatabase(_server)}}
            };
            var userSelected = SelectedLibraryFilters == null || (SelectedLibraryFilters != null && SelectedLibraryFilters.Count == 0);
            // The single & evaluates both sides; a null input with no library selection returns
            // only the default entry.
            if (selectedFilters == null & userSelected)
            {
                return libs;
            }

            // This adds to and returns the caller's own dictionary. Example: {"class":["X"]}
            // becomes {"class":["X"],"libraries":[preferred database]}. An input already holding
            // "libraries" keeps its value when no library selection exists.
            if (userSelected && (selectedFilters != null && !selectedFilters.ContainsKey("libraries")))
            {
                selectedFilters.Add(libs.First().Key, libs.First().Value);
                return selectedFilters;
            }

            // Example: input {"class":["X"]} with a selection of {"libraries":["L1","L2"]} yields
            // {"class":["X"],"libraries":["L1","L2"]}.
            return SelectedLibraryFilters != null && SelectedLibraryFilters.Count > 0 ? UpdateLibraryFilter(selectedFilters, SelectedLibraryFilters) : selectedFilters;
        }

        /// <summary>
        /// The selection must contain a "libraries" key, or the indexer throws
        /// KeyNotFoundException; for a null input the selection dictionary itself is returned, not
        /// a copy.
        /// </summary>
        private static Dictionary<string, string[]> UpdateLibraryFilter(Dictionary<string, string[]> selectedFilters, Dictionary<string, string[]> selectedLibraryFilters)
        {
            if (selectedFilters == null) return selectedLibraryFilters ?? new Dictionary<string, string[]>();
            selectedFilters["libraries"] = selectedLibraryFilters["libraries"];
            return selectedFilters;
        }

        /// <summary>
        /// Matches by FilterName within the list stored under the item's top-level type, so two
        /// distinct items with the same name count as the same selection.
        /// </summary>
        private bool ExistsInSelectedFilters(FilterMenuItemViewModel menuItem)
        {
            var rootType = GetRootFilterItemType(menuItem);
            return _viewModel.SelectedFilters.Count > 0 && _viewModel.SelectedFilters.TryGetValue(rootType, out var exists) && exists.Any(a => a.FilterName == menuItem.FilterName);
        }

        /// <summary>
        /// Accepts a range only when the from-date is not after the to-date. Each end becomes a
        /// whole-day offset from now, stored as the id "from:tod". Example: at 10:00 with from at
        /// midnight three days ago and to at midnight today, the offsets are -3 and 0, giving
        /// "-3:0d", because TimeSpan.Days truncates toward zero.
        /// </summary>
        private void AddDateRangeToSelectedFilters(FilterMenuItemViewModel menuItem)
        {
            if (menuItem.SelectedToDate == menuItem.SelectedFromDate || menuItem.SelectedFromDate < menuItem.SelectedToDate)
            {
                menuItem.IsRadioButtonSelected = true;
                var from = (menuItem.SelectedFromDate - DateTime.Now).Days;
                var to = (menuItem.SelectedToDate - DateTime.Now).Days;
                var rangeString = $"{from}:{to}d";
                var newFilter = new FilterMenuItemViewModel(new Filter($"{menuItem.SelectedFromDate.ToShortDateString()}-{menuItem.SelectedToDate.ToShortDateString()}",
                    FilterType.ChildOnly, rangeString), _cmd, CurrentContext)
                {
                    RootFilterViewModel = FilterFunctions.GetRootViewModel(menuItem),
                    IsRadioButtonSelected = true
                };
                // The item's children are replaced by the single new range option, so only the
                // latest range is shown and selected.
                menuItem.Filters.Clear();
                menuItem.Filters.Add(newFilter);
                AddItemToSelectedFilter(newFilter);
            }
            // For a reversed range nothing is added, and only the parent's radio button is set.
            if (menuItem.RootFilterViewModel != null)
            {
                menuItem.RootFilterViewModel.IsRadioButtonSelected = true;
            }
        }

        /// <summary>
        /// A click on the lone value of a non-removable filter type is ignored, so such a filter
        /// never ends up with no value.
        /// </summary>
        private void UpdateSelectedFilterCount(FilterMenuItemViewModel menuItem)
        {
            if (IsOnlySelectedOptionNonRemoveableFilter(menuItem) && ExistsInSelectedFilters(menuItem))
                return;
            AddRemoveItemFromSelectedFilter(menuItem);
        }

        /// <summary>
        /// Adds a newly flagged item that is not yet listed and tracks the change; every other
        /// case, whether the item is unflagged or already listed, removes it.
        /// </summary>
        private void AddRemoveItemFromSelectedFilter(FilterMenuItemViewModel menuItem)
        {
            if (menuItem.IsSelected || menuItem.IsRadioButtonSelected)
            {
                if (!ExistsInSelectedFilters(menuItem))
                {
                    AddItemToSelectedFilter(menuItem);
                    Track("Filter Updated");
                    return;
                }
            }
            RemoveItemFromSelectedFilter(menuItem);
        }

        /// <summary>
        /// Single indirection kept for callers; all removal logic lives in RemoveItem.
        /// </summary>
        private void RemoveItemFromSelectedFilter(FilterMenuItemViewModel menuItem)
        {
            RemoveItem(menuItem);
        }

        /// <summary>
        /// Unflags the item and removes its name from its root type's list. When that list becomes
        /// empty, or the name was absent, the item's flagged children are removed too, and the
        /// whole type entry is dropped. Example: removing "Edited" when it is the only Activities
        /// value deletes the Activities key, and the configured count falls by one.
        /// </summary>
        private void RemoveItem(FilterMenuItemViewModel menuItem)
        {
            menuItem.IsRadioButtonSelected = false;
            menuItem.IsSelected = false;
            var rootFilter = GetRootFilterItemType(menuItem);
            if (FilePickerFilterMenuViewModel.SelectedFilters.ContainsKey(rootFilter))
            {
                var selectedFilter = FilePickerFilterMenuViewModel.SelectedFilters[rootFilter];
                var itemToRemove = selectedFilter
                    .FirstOrDefault(i => i.FilterName == menuItem.FilterName);
                if (itemToRemove != null)
                {
                    itemToRemove.IsSelected = false;
                    itemToRemove.IsRadioButtonSelected = false;
                    selectedFilter.Remove(itemToRemove);
                }
                if (selectedFilter.Count.Equals(0) || itemToRemove == null)
                {
                    foreach (var filter in menuItem.Filters)
                    {
                        if (!filter.IsSelected && !filter.IsRadioButtonSelected) continue;
                        RemoveItemFromSelectedFilter(filter);
                    }
                    FilePickerFilterMenuViewModel.SelectedFilters.Remove(rootFilter);
                }
            }
            if (menuItem.RootFilterViewModel != null)
            {
                menuItem.RootFilterViewModel.IsSelected = false;
                menuItem.RootFilterViewModel.IsRadioButtonSelected = false;
            }
            // The container key is removed even when other values of that type remain; a later
            // refresh rebuilds the container's dictionary from the full selection.
            RemoveFilterFromCurrentContext(GetFilterKey(rootFilter));
            UpdateDisplay(menuItem);
            // Set last, so a following SubMenuClosed or refresh sees that the selection changed.
            CurrentContext.FilterStateChanged = true;
        }

        /// <summary>
        /// True only when the service marks the root type as non-removable for this container, and
        /// this exact item instance is the single flagged entry in that type's list.
        /// </summary>
        private bool IsOnlySelectedOptionNonRemoveableFilter(FilterMenuItemViewModel menuItem)
        {
            if (!IsContainerNonRemovableFilter(menuItem)) return false;
            var rootFilter = GetRootFilterItemType(menuItem);
            if (menuItem == null || !FilePickerFilterMenuViewModel.SelectedFilters.ContainsKey(rootFilter))
            {
                return false;
            }
            ObservableCollection<FilterMenuItemViewModel> selectedFilter = FilePickerFilterMenuViewModel.SelectedFilters[rootFilter];
            return selectedFilter.Count > 0 && selectedFilter.Any(s => (s.IsSelected || s.IsRadioButtonSelected) && s == menuItem) &&
                   selectedFilter.Count == 1;
        }

        /// <summary>
        /// A null item returns false; otherwise the decision rests on the root type and the current
        /// container.
        /// </summary>
        private bool IsContainerNonRemovableFilter(FilterMenuItemViewModel menuItem)
        {
            return menuItem != null && FilePickerFilterMenuService.IsContainerNonRemovableFilter(GetRootFilterItemType(menuItem), CurrentContext);
        }

        /// <summary>
        /// Counts filter types, not individual values. Example: two activities plus one file type
        /// give 2, and the menu button content shows because the count is above 0.
        /// </summary>
        private void UpdateDisplayFilterCount()
        {
            var numFilters = FilePickerFilterMenuViewModel.SelectedFilters.Count;
            FilePickerFilterMenuViewModel.ConfiguredFilterCount = numFilters;
            FilePickerFilterMenuViewModel.HideShowMenuButtonContent = numFilters > 0;
        }

        /// <summary>
        /// Adds an item to its root type's selection. For a single-select root, other branches are
        /// cleared, keeping the chosen name and its direct parent. The stored list is then reset to
        /// empty, and "Find" and date-range entries lose their radio button, so the new value
        /// replaces the old one.
        /// </summary>
        private void AddItemToSelectedFilter(FilterMenuItemViewModel menuItem)
        {
            var rootViewModel = FilterFunctions.GetRootViewModel(menuItem);
            if (rootViewModel.IsSingleSelect)
            {
                ClearSelectionFromRootFilter(rootViewModel, menuItem.FilterName);
                FilePickerFilterMenuViewModel.SelectedFilters[rootViewModel.FilterType] =
                    new ObservableCollection<FilterMenuItemViewModel>();
                foreach (var vm in rootViewModel.Filters.Where(v => v.IsSourceSearchParent || v.FilterType == FilterType.DateRange))
                {
                    vm.IsRadioButtonSelected = false;
                }
            }

            var type = rootViewModel.FilterType;
            // A missing type starts a new one-item list; an existing list gets the item only if it
            // is not already contained.
            if (!FilePickerFilterMenuViewModel.SelectedFilters.ContainsKey(type))
            {
                FilePickerFilterMenuViewModel.SelectedFilters.Add(rootViewModel.FilterType, new ObservableCollection<FilterMenuItemViewModel>(new[] { menuItem }));
            }
            else if (FilePickerFilterMenuViewModel.SelectedFilters.ContainsKey(type))
            {
                var filter = FilePickerFilterMenuViewModel.SelectedFilters[type];
                if (!filter.Contains(menuItem))
                    filter.Add(menuItem);
            }

            // Parents of source-search, database-scope, date-source and list options are marked by
            // radio button, so the menu shows which branch supplied the value.
            if (menuItem.RootFilterViewModel != null)
            {
                //Setting the Radio button
                if (menuItem.RootFilterViewModel.IsSourceSearchParent || menuItem.RootFilterViewModel.FilterType == FilterType.ScopeDbSource ||
                    menuItem.RootFilterViewModel.FilterType == FilterType.DateSource ||
                    menuItem.RootFilterViewModel.FilterType == FilterType.List)
                {
                    menuItem.RootFilterViewModel.IsRadioButtonSelected = true;
                }
            }
            UpdateDisplay(menuItem);
        }

        /// <summary>
        /// The count must be refreshed before the label; both read the same SelectedFilters
        /// dictionary.
        /// </summary>
        private void UpdateDisplay(FilterMenuItemViewModel menuItem)
        {
            UpdateDisplayFilterCount();
            UpdateMenuItemSelectedFilters(menuItem);
        }

        /// <summary>
        /// Writes the summary label on the top-level menu item matching the item's root type; with
        /// no selection for that type the label is emptied, and a type without a top-level item is
        /// skipped.
        /// </summary>
        private void UpdateMenuItemSelectedFilters(FilterMenuItemViewModel menuItem)
        {
            var key = GetRootFilterItemType(menuItem);
            var target = FilePickerFilterMenuViewModel.FilterMenuItems.FirstOrDefault(vm => vm.FilterType.Equals(key));
            if (target == null)
                return;
            target.SelectedLabel = FilePickerFilterMenuViewModel.SelectedFilters.Count > 0 && FilePickerFilterMenuViewModel.SelectedFilters.ContainsKey(key)
                ? GetSelectedLabel(target)
                : string.Empty;
        }

        /// <summary>
        /// Non-scope types show the single value's name or "N Selected". Scope shows the
        /// radio-selected option's name, followed by the selection label when that differs
        /// case-insensitively. Example: option "In Recent" with selections "A" and "B" gives "In
        /// Recent( A,B )".
        /// </summary>
        private string GetSelectedLabel(FilterMenuItemViewModel target)
        {
            if (!FilePickerFilterMenuViewModel.SelectedFilters.ContainsKey(target.FilterType)) return string.Empty;
            var selections = FilePickerFilterMenuViewModel.SelectedFilters[target.FilterType];
            var nonScopeLabel = GetNonScopeSelectedLabel(selections);
            var scopeLabel = GetScopeSelectedLabel(selections);

            if (target.FilterType != FilterType.Scope)
                return nonScopeLabel;

            var scopeSettings = target.Filters.FirstOrDefault(ff => ff.IsRadioButtonSelected)?.FilterName;

            return (!string.IsNullOrEmpty(scopeSettings)
                && !string.IsNullOrEmpty(scopeLabel)
                && scopeSettings.ToLower() != scopeLabel.ToLower()) ?
                new StringBuilder(scopeSettings).Append(scopeLabel).ToString() :
                new StringBuilder(scopeSettings).ToString();
        }

        /// <summary>
        /// Example: three values give "3 Selected", one value gives its name, and none gives an
        /// empty string.
        /// </summary>
        private static string GetNonScopeSelectedLabel(ObservableCollection<FilterMenuItemViewModel> selected)
        {
            if (selected.Count > 1)
                return $"{selected.Count} Selected";
            return selected.Count != 1 ? string.Empty : selected[0]?.FilterName;
        }

        /// <summary>
        /// Two or more values are listed by name through GetChildrenNames instead of being counted.
        /// </summary>
        private static string GetScopeSelectedLabel(ObservableCollection<FilterMenuItemViewModel> selected)
        {
            if (selected.Count > 1)
                return GetChildrenNames(selected);
            return selected.Count != 1 ? string.Empty : selected[0]?.FilterName;
        }

        /// <summary>
        /// Example: "A" and "B" give "( A,B )": the opening "( " is written before the first name,
        /// a comma follows each name but the last, and " )" follows the last; fewer than two values
        /// give an empty string.
        /// </summary>
        private static string GetChildrenNames(ObservableCollection<FilterMenuItemViewModel> selected)
        {
            var sb = new StringBuilder();
            var count = selected.Count;
            if (count <= 1) return string.Empty;

            for (int i = 0; i < count; i++)
            {
                if (i == 0)
                    sb.Append("( ");
                sb.Append(selected[i].FilterName);
                sb.Append(i == count - 1 ? " )" : ",");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Walks RootFilterViewModel links up to the topmost ancestor and returns its type; an item
        /// with no parent returns its own type. Example: "Edited" under Activities gives
        /// Activities.
        /// </summary>
        private static FilterType GetRootFilterItemType(FilterMenuItemViewModel menuItem)
        {
            var parentFilter = menuItem.RootFilterViewModel;

            while (parentFilter?.RootFilterViewModel != null)
            {
                parentFilter = parentFilter.RootFilterViewModel;
            }

            return parentFilter?.FilterType ?? menuItem.FilterType;
        }

        /// <summary>
        /// Assigning a container resets the old selection, rebuilds the menu for the new container
        /// and recomputes its filters; it expects a non-null container, since RebuildFilters writes
        /// to CurrentContext.SelectedFilters.
        /// </summary>
        public IFilePickerContainer CurrentContext
        {
            get => _currentContext;
            set
            {
                _currentContext = value;
                RebuildFilters();

                _viewModel.ShowMenu = ShowMenu();

                /*
                 * Disable the filter menu when it holds only one element.
                 */
                _viewModel.DisableFilterMenu = _viewModel.FilterMenuItems.Count == 1;
            }
        }

        /// <summary>
        /// The order matters: old selections are cleared first, building the items reseeds the
        /// defaults into SelectedFilters, and the container's filters are then computed from those
        /// defaults.
        /// </summary>
        private void RebuildFilters()
        {
            ResetSelectedFilters();
            CreateFilterMenuItems(CurrentContext);
            CurrentContext.SelectedFilters = GetSelectedFilters(_viewModel.SelectedFilters);
        }

        private bool ShowMenu()
        {
            return _viewModel.FilterMenuItems.Count > 0;
        }

        /// <summary>
        /// Searches the root's direct options by case-insensitive name first, then descends into
        /// non-child-only options that have options of their own.
        /// </summary>
        private FilterMenuItemViewModel GetFilterOptionFromRootFilter(FilterMenuItemViewModel rootFilter, string childName)
        {
            var viewModel = rootFilter?.Filters.FirstOrDefault(f => childName != null && f.FilterName.ToLower() == childName.ToLower());
            if (rootFilter == null || viewModel != null) return viewModel;
            foreach (var filter in rootFilter.Filters.Where(f => !f.IsChildOnly))
            {
                if (filter.Filters.Count > 0)
                {
                    viewModel = GetFilterOptionFromRootFilter(filter, childName);
                }
            }
            return viewModel;
        }

        /// <summary>
        /// Replacing the server creates a new service and clears selections, but the menu items are
        /// not rebuilt here.
        /// </summary>
        public IWWeldaVoServer Server
        {
            get => _server;
            set
            {
                _server = value;
                UpdateServerItems();
            }
        }

        bool IFilePickerFilterMenuPresenter.ShowMenu => _viewModel.ShowMenu;

        /// <summary>
        /// The change flag is computed before the field is overwritten, because the comparison
        /// needs the old libraries; the selection is then applied at once if a container is set.
        /// </summary>
        public Dictionary<string, string[]> SelectedLibraryFilters
        {
            get => _selectedLibraryFilters;
            set
            {
                _selectedLibraryFiltersChanged = SelectedLibraryFiltersChanged(value);
                _selectedLibraryFilters = value;
                if (CurrentContext != null)
                    ApplySelectedLibraryFilters();
            }
        }

        /// <summary>
        /// A lazily evaluated query, so every enumeration reflects the current FilterMenuItems.
        /// </summary>
        public IEnumerable<FilterMenuItemViewModel> ColumBasedFilters => _viewModel.FilterMenuItems.Where(
            f => f.IsColumnBased && f.FilteredColumnDataTypes == FilteredColumnDataTypes.Lookup);

        public IFilePickerFilterMenuService FilePickerFilterMenuService { get; set; }

        /// <summary>
        /// Compares the first value array of the new and old selections. Example: ["A"] to ["B"] is
        /// a change, and ["A","B"] to ["A"] is one. Arrays of equal length above one count as
        /// unchanged, and an empty new dictionary or a missing old one returns false.
        /// </summary>
        private bool SelectedLibraryFiltersChanged(Dictionary<string, string[]> libs)
        {
            if (libs.Count == 0)
                return false;

            if (SelectedLibraryFilters == null || SelectedLibraryFilters.Count == 0)
                return false;

            var dbSourceChanged = false;

            var newLibraries = libs.Values.First();
            var oldLibraries = SelectedLibraryFilters.Values.First();
            if (oldLibraries.Length != newLibraries.Length)
            {
                dbSourceChanged = true;
            }
            else if (oldLibraries.Length == 1 && newLibraries.Length == 1)
            {
                dbSourceChanged = oldLibraries[0] != newLibraries[0];
            }
            return dbSourceChanged;
        }

        /// <summary>
        /// Always recomputes the container's filters, marks them changed and raises
        /// SelectedFilterValues, without the FilterStateChanged check that
        /// RefreshCurrentContainerChildren makes.
        /// </summary>
        public void ApplySelectedLibraryFilters()
        {
            if (CurrentContext == null)
                return;
            CurrentContext.SelectedFilters = GetSelectedFilters(_viewModel.SelectedFilters);
            CurrentContext.FilterStateChanged = true;
            SelectedFilterValues?.Invoke(this, CurrentContext);
        }

        /// <summary>
        /// Selections are cleared because they were built against the previous server's data.
        /// </summary>
        private void UpdateServerItems()
        {
            FilePickerFilterMenuService = new FilePickerFilterMenuService(_server);
            ResetSelectedFilters();
        }

        /// <summary>
        /// Builds the menu for a container in order: available filters, then transformation and
        /// de-duplication, then removal of an orphaned subclass filter, then the items themselves.
        /// FilterMenuItems is emptied first, so an empty list leaves an empty menu. Items with
        /// preset options then seed the selection.
        /// </summary>
        private void CreateFilterMenuItems(IFilePickerContainer context)
        {
            if (context == null) return;
            var filterList = TransformedFilters(GetFilterType(context));
            RemoveSubClassFilterAsClassFilterNotExist(context, filterList);
            _viewModel.FilterMenuItems = new ObservableCollection<FilterMenuItemViewModel>();
            if (filterList.Count <= 0)
                return;
            _viewModel.FilterMenuItems = GetFilterMenuItems(filterList);
            var filters = _viewModel.FilterMenuItems.Where(f => f.Filters.Any(filter => filter.IsSelected || filter.IsRadioButtonSelected)).ToList();

            foreach (var filter in filters)
            {
                UpdateSelectedDefaultFilters(filter);
            }
            UpdatedFilters?.Invoke(this, _viewModel.SelectedFilters);
        }

        /// <summary>
        /// Applies only to document-list containers. A subclass filter without a class filter is
        /// dropped, because subclass search looks for a chosen class.
        /// </summary>
        private static void RemoveSubClassFilterAsClassFilterNotExist(IFilePickerContainer container, List<IFilterProperty> filterProperties)
        {
            if (!(container is IFilePickerDocuments) && !(container is IFilePickerRecentDocuments)
                && !(container is IFilePickerSearchDocuments)) return;
            var subclassFilter = filterProperties.Find(x => x.ProfileAttributeID == WSProfileAttributeID.imProfileSubClass);
            if(subclassFilter == null) return;
            var classFilter = filterProperties.Find(x => x.ProfileAttributeID == WSProfileAttributeID.imProfileClass);
            if (classFilter != null) return;
            filterProperties.Remove(subclassFilter);
        }

        /// <summary>
        /// Keeps non-ignored properties, each transformed by the container. A property is dropped
        /// when its ControlCenterProperty shares any element with an earlier kept one; for example
        /// ["author"] followed by ["author","x"] keeps only the first.
        /// </summary>
        private List<IFilterProperty> TransformedFilters(List<IFilterProperty> filterProperties)
        {
            var filteredFilters = new List<IFilterProperty>();
            if (filterProperties == null) return filteredFilters;
            foreach (var filter in filterProperties.Where(filter => !IgnoreFilterProperty(filter)))
            {
                var pickerFilter = CurrentContext.TransformFilter(filter);
                if (!ExistsInFilterProperty(pickerFilter.ControlCenterProperty, filteredFilters))
                {
                    filteredFilters.Add(pickerFilter);
                }
            }
            return filteredFilters;
        }

        /// <summary>
        /// A property is kept when its first ControlCenterProperty entry is a filterable column or
        /// its column name is among the container's defaults; ControlCenterProperty must therefore
        /// hold at least one element.
        /// </summary>
        private bool IgnoreFilterProperty(IFilterProperty filter)
        {
            return
                !CurrentContext.FilterableColumns.Contains(filter.ControlCenterProperty[0]) &&
                !CurrentContext.DefaultFilters.Exists(f => f.ColumnName == filter.ColumnName);
        }

        private static bool ExistsInFilterProperty(string[] contrlcenterProp, List<IFilterProperty> filteredFilters)
        {
            return filteredFilters.Exists(f => contrlcenterProp.Intersect(f.ControlCenterProperty).Any());
        }

        /// <summary>
        /// Root-folder and client-browse containers get no filters; others ask the service using
        /// the container's configured column list.
        /// </summary>
        private List<IFilterProperty> GetFilterType(IFilePickerContainer pickerContainer)
        {
            return (pickerContainer is IFilePickerWorkSpaceRootFolders) 
                || (pickerContainer is IFilePickerBrowseClients) 
                ? new List<IFilterProperty>() 
                : FilePickerFilterMenuService.GetAvailableFilters(ColumnSettingsService.CreateInstance(_server).GetConfiguredList(pickerContainer), pickerContainer);
        }

        /// <summary>
        /// Depth-first walk adding every flagged node to the selection, raising UpdatedFilters once
        /// per added node; children are visited only when a node has more than one option.
        /// </summary>
        private void UpdateSelectedDefaultFilters(FilterMenuItemViewModel filterViewModel)
        {
            if (filterViewModel != null)
            {
                if (filterViewModel.IsSelected || filterViewModel.IsRadioButtonSelected)
                {
                    AddItemToSelectedFilter(filterViewModel);
                    UpdatedFilters?.Invoke(this, _viewModel.SelectedFilters);
                }
            }

            if (filterViewModel == null || filterViewModel.Filters.Count <= 1) return;
            foreach (var childViewModel in filterViewModel.Filters)
            {
                UpdateSelectedDefaultFilters(childViewModel);
            }
        }

        /// <summary>
        /// Creates one menu item per configured property and copies its order, data type and
        /// default flags. Duplicates by id or by FilterType are skipped. The result puts the Reset
        /// command first, then default filters, then the rest, each group sorted by name. If
        /// nothing survives, the result is empty, with no Reset item.
        /// </summary>
        private ObservableCollection<FilterMenuItemViewModel> GetFilterMenuItems(List<IFilterProperty> configuredFilters)
        {
            var filteredMenuItems = new List<FilterMenuItemViewModel>();
            var result = new List<FilterMenuItemViewModel>();
            var resetItem = new FilterMenuItemViewModel(
                new Filter(LocalizableResources.FILTER_LABEL_FILTER_COMMAND_RESET, FilterType.Reset, null)
                { IsCommand = true }, _cmd, CurrentContext);
            foreach (var filterType in configuredFilters)
            {
                var item = FetchFilter(filterType);
                item.ColumnBasedFilterJsonValueId = filterType.ColumnBasedFilterJsonValueId;
                // A filter is optional unless the container lists its type as non-removable.
                item.IsOptionalFilterType = !CurrentContext.NonRemovableFilters.Exists(f => f.FilterType == item.FilterType);
                item.Order = filterType.Order;
                item.FilterDataType = filterType.FilterDataType;
                item.IsDefault = CurrentContext.DefaultFilters.Exists(c => c.FilterType == filterType.FilterType);

                if (FilterExistsWithDifferentCaption(filteredMenuItems, item))
                    continue;

                if (filteredMenuItems.Exists(f => f.FilterType == item.FilterType))
                    continue;

                filteredMenuItems.Add(item);
            }

            if (filteredMenuItems.Count <= 0)
                return new ObservableCollection<FilterMenuItemViewModel>();
            result.Add(resetItem);
            result.AddRange(filteredMenuItems.Where(f => f.IsDefault).OrderBy(fc => fc.FilterName));
            result.AddRange(filteredMenuItems.Where(f => !f.IsDefault).OrderBy(fc => fc.FilterName));
            return new ObservableCollection<FilterMenuItemViewModel>(result);
        }

        /// <summary>
        /// Compares the new item's FilterId against the collected ids; ids of different runtime
        /// types count as not matching.
        /// </summary>
        private bool FilterExistsWithDifferentCaption(IList<FilterMenuItemViewModel> values, FilterMenuItemViewModel item)
        {
            if (values == null || values.Count == 0) return false;
            foreach (var filterId in values.Select(f => f.FilterId))
            {
                if (item.FilterId.GetType() != filterId.GetType())
                {
                    return false;
                }
                return FilterIdsAreEqual(filterId, item.FilterId);
            }
            return false;
        }

        /// <summary>
        /// Booleans and integers are compared by value; mixed types fall through to false.
        /// </summary>
        private bool FilterIdsAreEqual(object filterId1, object filterId2)
        {
            if (filterId1 is bool b1 && filterId2 is bool b2)
            {
                return b1.Equals(b2);
            }
            if (filterId1 is int i1 && filterId2 is int i2)
            {
                return i1.Equals(i2);
            }
            if (filterId1 is string[] arr1 && filterId2 is string[] arr2)
            {
                var arrResult = ReturnShortestArray(arr1, arr2);
                for (var i = 0; i < arrResult.Length && i < arr2.Length; i++)
                {
                    if (arr2[i] != arrResult[i])
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// On equal lengths the second array is returned.
        /// </summary>
        private string[] ReturnShortestArray(string[] arr1, string[] arr2)
        {
            return arr1.Length < arr2.Length ? arr1 : arr2;
        }

        /// <summary>
        /// Builds the option tree that matches the property's structural type; any other structural
        /// type yields null.
        /// </summary>
        private FilterMenuItemViewModel FetchFilter(IFilterProperty filterProperty)
        {
            FilterMenuItemViewModel menuItem = null;
            switch (filterProperty.FilterStructuralType)
            {
                case FilteredColumnDataTypes.Multiselect:
                    menuItem = new FilterMenuItemViewModel(BuildMultiSelectFilter(filterProperty), _cmd, CurrentContext);
                    break;
                case FilteredColumnDataTypes.SingleSelect:
                    menuItem = new FilterMenuItemViewModel(BuildSingleSelectFilter(filterProperty), _cmd, CurrentContext);
                    break;
                case FilteredColumnDataTypes.Lookup:
                    menuItem = new FilterMenuItemViewModel(BuildLookUpFilter(filterProperty), _cmd, CurrentContext);
                    break;
                case FilteredColumnDataTypes.Date:
                    menuItem = new FilterMenuItemViewModel(BuildDateFilter(filterProperty), _cmd, CurrentContext);
                    break;
                case FilteredColumnDataTypes.ExtendedDate:
                    menuItem = new FilterMenuItemViewModel(BuildExtendedDateFilter(filterProperty), _cmd, CurrentContext);
                    break;
            }
            return menuItem;
        }

        /// <summary>
        /// Lookup header layout: Top 5 label, Clear command, separator, then the "Find" entry; the
        /// value options are filled in later by UpdateColumnBasedFilters from record data.
        /// </summary>
        private Filter BuildLookUpFilter(IFilterProperty filterProperty)
        {
            var headerFilter = CreateHeaderFilter(filterProperty);
            headerFilter.FilterOptions.Add(new Filter(LocalizableResources.NATIVE_FILE_PICKER_CHECK_TOP5_LABEL, FilterType.TopFive,
                null));
            headerFilter.FilterOptions.Add(new Filter(LocalizableResources.CLEAR, FilterType.Clear,
                null)
            { IsCommand = true });
            headerFilter.FilterOptions.Add(new Filter(string.Empty, FilterType.Separator, null));
            headerFilter.FilterOptions.Add(GetSourceFiltersFilterOption(headerFilter.FilterName, filterProperty.FilterType));
            return headerFilter;
        }

        /// <summary>
        /// The Top 5 entry has no caption here; it is followed by the Clear command and then the
        /// fixed options for the filter type.
        /// </summary>
        private Filter BuildSingleSelectFilter(IFilterProperty filterProperty)
        {
            var headerFilter = CreateHeaderFilter(filterProperty);
            headerFilter.FilterOptions.Add(new Filter(string.Empty, FilterType.TopFive, null));
            headerFilter.FilterOptions.Add(new Filter(LocalizableResources.CLEAR, FilterType.Clear,
                        null)
                    { IsCommand = true });
            headerFilter.FilterOptions = GetFilterOptions(headerFilter.FilterOptions, filterProperty);
            return headerFilter;
        }

        /// <summary>
        /// Lookup filters are single-select as well, so choosing a lookup value replaces the
        /// previous one.
        /// </summary>
        private Filter CreateHeaderFilter(IFilterProperty filterProperty)
        {
            return new Filter(GetColumnName(filterProperty), filterProperty.FilterType, filterProperty.ControlCenterProperty)
            {
                IsSingleSelect = filterProperty.FilterStructuralType == FilteredColumnDataTypes.SingleSelect
                || filterProperty.FilterStructuralType == FilteredColumnDataTypes.Lookup,
                IsColumnBased = filterProperty.IsColumnBased,
                FilterDataType = filterProperty.FilterDataType,
                FilteredColumnDataTypes = filterProperty.FilterStructuralType
            };
        }

        /// <summary>
        /// Select all comes first, followed by the fixed options for the filter type.
        /// </summary>
        private Filter BuildMultiSelectFilter(IFilterProperty filterProperty)
        {
            var headerFilter = CreateHeaderFilter(filterProperty);
            headerFilter.FilterOptions.Add(new Filter(LocalizableResources.FILTER_ITEM_SELECT_ALL,
                FilterType.SelectAll, null));
            headerFilter.FilterOptions = GetFilterOptions(headerFilter.FilterOptions, filterProperty);
            return headerFilter;
        }

        /// <summary>
        /// Appends one child-only option per dictionary entry, skipping any name and type pair
        /// already present; it adds to the collection it was given and returns that same
        /// collection, unchanged when the dictionary is empty.
        /// </summary>
        private ObservableCollection<Filter> GetFilterOptions(ObservableCollection<Filter> filterOptions, IFilterProperty filterProperty)
        {
            var filterDictionary = FilterOptions(filterProperty);
            var isSingleSelect = filterProperty.FilterStructuralType == FilteredColumnDataTypes.SingleSelect;
            if (filterDictionary.Count <= 0)
            {
                return filterOptions;
            }
            foreach (var item in filterDictionary)
            {
                var filter = new Filter(item.Key, FilterType.ChildOnly, item.Value.Option)
                {
                    IsSingleSelect = isSingleSelect,
                    IsDefault = item.Value.IsDefault,
                    FilterContainerType = item.Value.FilterContainerType
                };
                if (!filterOptions.Any(f => f.FilterName == filter.FilterName && f.Type == filter.Type))
                {
                    filterOptions.Add(filter);
                }
            }
            return filterOptions;
        }

        /// <summary>
        /// Boolean data types are checked before the filter type; any type not listed gets no fixed
        /// options.
        /// </summary>
        private Dictionary<string, FilterOption> FilterOptions(IFilterProperty filterProperty)
        {
            if (filterProperty.FilterDataType == FilterDataType.Boolean)
            {
                return BooleanFilterOptions(filterProperty.FilterType);
            }

            return filterProperty.FilterType switch
            {
                FilterType.Activities => GetActivitiesFilterOptions(),
                FilterType.FavoriteTypes => GetMyFavoriteTypesFilterOptions(),
                FilterType.Scope => GetScopeFilterOptions(),
                FilterType.FileType => BuildFileTypeFilters(),
                FilterType.MyMattersTypes => GetMyMattersTypesFilterOptions(),
                _ => new Dictionary<string, FilterOption>()
            };
        }

        /// <summary>
        /// The container option "&lt;in label&gt; &lt;name&gt;" is added only if a container exists
        /// and is named, or the libraries just changed, and the container's database is among the
        /// selected libraries. It carries the container kind and is the default option. The
        /// recent-matters option is always added.
        /// </summary>
        private Dictionary<string, FilterOption> GetScopeFilterOptions()
        {
            var scopeOptions = new Dictionary<string, FilterOption>();
            var scopeNotSet = string.IsNullOrEmpty(CurrentContext?.SelectedContainerName);
            if (CurrentContext != null)
            {
                if (!scopeNotSet || _selectedLibraryFiltersChanged)
                {
                    if (SelectedLibraryContainsContainerDb())
                    {
                        var containerType = CurrentContext.SelectedContainerWSTypes switch
                        {
                            WSTypes.WST_WORKSPACE => FilterContainerType.Workspace,
                            WSTypes.WST_Client => FilterContainerType.Client,
                            WSTypes.WST_FOLDER => FilterContainerType.Folder,
                            _ => FilterContainerType.None
                        };
                        scopeOptions.Add($"{LocalizableResources.NATIVE_FILE_IN_LABEL} {CurrentContext.SelectedContainerName}",
                            GetOption(CurrentContext.SelectedContainerId, containerType, true));
                    }
                }
            }
            // When the server has no caption for the work list, the option reads only the prefix
            // label.
            var recentMatterName = $"{LocalizableResources.NATIVE_FILE_IN_LABEL} {Server.Captions?.GetLabelByID(IWEnumCaptionID.lblWorkList)}";
            scopeOptions.Add(recentMatterName, GetOption(ScopeSearch.InRecentMatters, FilterContainerType.RecentMatters));
            return scopeOptions;
        }

        /// <summary>
        /// The workspace entry uses the server's caption when one exists, otherwise the local
        /// resource label.
        /// </summary>
        private Dictionary<string, FilterOption> GetMyFavoriteTypesFilterOptions()
        {
            return new Dictionary<string, FilterOption>
            {
                {LocalizableResources.NATIVE_FILE_PICKER_CATEGORIES_LABEL, GetOption("categories")},
                {LocalizableResources.NATIVE_FILE_PICKER_DOCUMENTS_LABEL, GetOption("documents")},
                {LocalizableResources.NATIVE_FILE_PICKER_EMAILS_LABEL, GetOption("emails")},
                {LocalizableResources.NATIVE_FILE_PICKER_FOLDERS_LABEL, GetOption("folders")},
                {Server.Captions?.GetLabelByID("WORKSPACEVIEW") ?? LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, GetOption("workspaces")}
            };
        }

        /// <summary>
        /// The second entry uses the server's "custom2" caption when one exists and maps to the
        /// same "workspaces" value as in the favorites list.
        /// </summary>
        private Dictionary<string, FilterOption> GetMyMattersTypesFilterOptions()
        {
            return new Dictionary<string, FilterOption>
            {
                {LocalizableResources.NATIVE_FILE_PICKER_CATEGORIES_LABEL, GetOption("categories")},
                {Server.Captions?.GetLabelByID("custom2") ?? LocalizableResources.NATIVE_FILE_PICKER_WORKSPACES_LABEL, GetOption("workspaces")}
            };
        }

        /// <summary>
        /// The has-attachment filter offers only a "yes" option mapped to true; every other boolean
        /// filter offers true and false.
        /// </summary>
        private static Dictionary<string, FilterOption> BooleanFilterOptions(FilterType filterType)
        {
            if (filterType == FilterType.imProfileHasAttachment)
            {
                return new Dictionary<string, FilterOption>
                {
                    {LocalizableResources.IDS_YES, GetOption(true)}
                };
            }
            return new Dictionary<string, FilterOption>
            {
                {LocalizableResources.NATIVE_FILE_PICKER_TRUE_LABEL, GetOption(true)},
                {LocalizableResources.NATIVE_FILE_PICKER_FALSE_LABEL, GetOption(false)}
            };
        }

        /// <summary>
        /// Defaults to no container type and not default, which is what most fixed options use.
        /// </summary>
        private static FilterOption GetOption(object val, FilterContainerType filterContainerType = FilterContainerType.None, bool isDefault = false)
        {
            return new FilterOption
            {
                Option = val,
                FilterContainerType = filterContainerType,
                IsDefault = isDefault
            };
        }

        /// <summary>
        /// Only the "edit" option is flagged default.
        /// </summary>
        private static Dictionary<string, FilterOption> GetActivitiesFilterOptions()
        {
            return new Dictionary<string, FilterOption>
            {
                { LocalizableResources.FILTER_FILTER_ITEM_COPIED, GetOption("copy")},
                {LocalizableResources.FILTER_FILTER_ITEM_DOWNLOADED, GetOption("download")},
                {LocalizableResources.FILTER_FILTER_ITEM_EDITED, GetOption("edit", FilterContainerType.None, true)},
                {LocalizableResources.FILTER_FILTER_ITEM_EMAILED, GetOption("email")},
                {LocalizableResources.FILTER_FILTER_ITEM_NEW_VERSION, GetOption("version")},
                {LocalizableResources.FILTER_FILTER_ITEM_PRINTED, GetOption("print")},
                {LocalizableResources.FILTER_FILTER_ITEM_VIEWED, GetOption("view")}
            };
        }

        /// <summary>
        /// The service may swap the raw column name for a caption specific to the container and
        /// filter type.
        /// </summary>
        private string GetColumnName(IFilterProperty filterProperty)
        {
            return FilePickerFilterMenuService.CheckForSpecialName(filterProperty.ColumnName,
                CurrentContext, filterProperty.FilterType);
        }

        /// <summary>
        /// Compares database names case-insensitively through ToUpper; SelectedLibraryFilters must
        /// be non-null here, and a container without a database name gives false unless the list
        /// holds null.
        /// </summary>
        private bool SelectedLibraryContainsContainerDb()
        {
            if (!SelectedLibraryFilters.ContainsKey("libraries"))
                return false;
            var selectedLibraries = SelectedLibraryFilters["libraries"].Select(lib => lib.ToUpper()).ToList();
            return selectedLibraries.Contains(CurrentContext?.SelectedContainerDatabase?.ToUpper());
        }

        /// <summary>
        /// Wraps server results as options sorted by name, each parented to the root of the given
        /// item so GetRootFilterItemType resolves them to the right type.
        /// </summary>
        private ObservableCollection<FilterMenuItemViewModel> GetOptionFromServerFilters(FilterMenuItemViewModel rootFilterViewModel, List<Filter> filters)
        {
            var serverOptions = new ObservableCollection<FilterMenuItemViewModel>();
            if (filters.Count <= 0) return serverOptions;
            foreach (var filter in filters.OrderBy(f => f.FilterName))
            {
                serverOptions.Add(new FilterMenuItemViewModel(filter, _cmd, CurrentContext)
                { RootFilterViewModel = FilterFunctions.GetRootViewModel(rootFilterViewModel) });
            }
            return serverOptions;
        }

        /// <summary>
        /// Options are keyed by type name, so a repeated name keeps the last id. An option is
        /// default when it is flagged default itself, or when the container's advanced search has a
        /// "type" entry and the option has type index 0.
        /// </summary>
        private Dictionary<string, FilterOption> BuildFileTypeFilters()
        {
            var filterOptions = new Dictionary<string, FilterOption>();
            var isAdvancedSearch = CurrentContext.AdvancedSearchFilters.ContainsKey("type");
            foreach (var filterType in CurrentContext.TypeFilters)
            {
                filterOptions[filterType.FilterName] = GetOption(filterType.FilterProperty.FilterId,
                    FilterContainerType.None,
                    (isAdvancedSearch && filterType.FilterProperty.FilterTypeIndex == 0U) || filterType.FilterProperty.IsDefault);
            }
            return filterOptions;
        }

        /// <summary>
        /// Fixed ranges use the same "from:to" day-offset ids as AddDateRangeToSelectedFilters; for
        /// example "-6:0d" covers six days back through today. "Last 30 days" is default only for
        /// the access-time filter when the container lists it among its defaults.
        /// </summary>
        private Filter BuildDateFilter(IFilterProperty filterProperty)
        {
            var parentFilter = new Filter(GetColumnName(filterProperty), filterProperty.FilterType, filterProperty.ControlCenterProperty)
            {
                IsColumnBased = filterProperty.IsColumnBased,
                FilterOptions =
                {
                    new Filter(LocalizableResources.FILTER_ITEM_TODAY, FilterType.ChildOnly, "0:0d"),
                    new Filter(LocalizableResources.FILTER_ITEM_YESTERDAY, FilterType.ChildOnly, "-1:-1d"),
                    new Filter(LocalizableResources.FILTER_ITEM_LAST_7_DAYS, FilterType.ChildOnly, "-6:0d")
                }
            };
            var defaultFilter = new Filter(LocalizableResources.FILTER_ITEM_LAST_30_DAYS, FilterType.ChildOnly, "-29:0d");
            if (filterProperty.FilterType == FilterType.imProfileAccessTime && IsContainerDefaultFilter(filterProperty))
            {
                defaultFilter.IsDefault = true;
            }
            parentFilter.FilterOptions.Add(defaultFilter);
            parentFilter.FilterOptions.Add(new Filter(string.Empty, FilterType.Separator, null));
            var dateRangeFilter = new Filter(LocalizableResources.FILTER_ITEM_DATE_RANGE, FilterType.DateRange, null);
            dateRangeFilter.FilterOptions.Add(new Filter(string.Empty, FilterType.DateSource, null));
            parentFilter.FilterOptions.Add(dateRangeFilter);
            return parentFilter;
        }
        /// <summary>
        /// True when the property's ControlCenterProperty shares any element with one of the
        /// container's default filters.
        /// </summary>
        private bool IsContainerDefaultFilter(IFilterProperty filterProperty)
        {
            return ExistsInFilterProperty
                (filterProperty.ControlCenterProperty, CurrentContext.DefaultFilters);
        }

        /// <summary>
        /// Unlike the plain date filter, "Last 30 days" is an ordinary option and "Last 6 months"
        /// is always the default. The range child uses ExtendedDateSource, so
        /// AddDateRangeToSelectedFilters handles it.
        /// </summary>
        private Filter BuildExtendedDateFilter(IFilterProperty filterProperty)
        {
            var parentFilter = new Filter(GetColumnName(filterProperty), filterProperty.FilterType, filterProperty.ControlCenterProperty)
            {
                IsColumnBased = filterProperty.IsColumnBased,
                FilterOptions =
                {
                    new Filter(LocalizableResources.FILTER_ITEM_TODAY, FilterType.ChildOnly, "0:0d"),
                    new Filter(LocalizableResources.FILTER_ITEM_YESTERDAY, FilterType.ChildOnly, "-1:-1d"),
                    new Filter(LocalizableResources.FILTER_ITEM_LAST_7_DAYS, FilterType.ChildOnly, "-6:0d"),
                    new Filter(LocalizableResources.FILTER_ITEM_LAST_30_DAYS, FilterType.ChildOnly, "-29:0d")
                }
            };
            var defaultDateFilter = new Filter(LocalizableResources.FILTER_ITEM_LAST_6_MONTHS, FilterType.ChildOnly, "-5:0m") { IsDefault = true };
            parentFilter.FilterOptions.Add(defaultDateFilter);
            parentFilter.FilterOptions.Add(new Filter(string.Empty, FilterType.Separator, null));
            var dateRangeFilter = new Filter(LocalizableResources.FILTER_ITEM_DATE_RANGE, FilterType.DateRange, null);
            dateRangeFilter.FilterOptions.Add(new Filter(string.Empty, FilterType.ExtendedDateSource, null));
            parentFilter.FilterOptions.Add(dateRangeFilter);
            return parentFilter;
        }

        /// <summary>
        /// Does nothing when nothing is selected, so no events fire. Otherwise selections are
        /// cleared and the snapshot is emptied. Because the snapshot is empty, GetSelectedFilters
        /// keeps the container's remaining entries and only merges libraries.
        /// </summary>
        public void ResetSelectedFilters()
        {
            if (_viewModel.SelectedFilters.Count <= 0) return;
            ResetSelections(true);
            _updatedViaPills = new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>();
            SetUpdates(_updatedViaPills);
        }

        /// <summary>
        /// The container's filters are recomputed before UpdatedFilters is raised, so listeners see
        /// the updated container.
        /// </summary>
        private void SetUpdates(Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> updatedViaPills)
        {
            if (CurrentContext == null) return;
            CurrentContext.SelectedFilters = GetSelectedFilters(updatedViaPills);
            UpdatedFilters?.Invoke(this, updatedViaPills);
        }

        /// <summary>
        /// Removes the values dismissed as pills. Names are collected first and each resolved back
        /// to the first item in e with that name. This keeps the loop valid even when e is a live
        /// selection list that RemoveItem shrinks. The root's matching option, compared by name
        /// ignoring case, is also unflagged.
        /// </summary>
        public void RemoveOptionalFilter(ObservableCollection<FilterMenuItemViewModel> e)
        {
            if (e.Count > 0 && GetRootFilterItemType(e[0]) == FilterType.Scope)
            {
                Track("Scope Filter Removed");
            }
            var removedFilterNames = e.Select(c => c.FilterName).ToList();
            foreach (var filterMenuItem in removedFilterNames.Select(filterName => e.FirstOrDefault(f =>
                f.FilterName == filterName)).Where(filterMenuItem => filterMenuItem != null))
            {
                RemoveItemFromSelectedFilter(filterMenuItem);
                var allFilter = FilterFunctions.GetRootViewModel(filterMenuItem);
                if (allFilter.Filters.Count <= 0) continue;
                var item = allFilter.Filters.FirstOrDefault(f => f.FilterName.Equals(filterMenuItem.FilterName, StringComparison.InvariantCultureIgnoreCase));
                if (item != null)
                {
                    item.IsSelected = false;
                    item.IsRadioButtonSelected = false;
                }
            }
            // The snapshot is set to the live selection dictionary, not a copy, before the
            // container is recomputed and refreshed; the refresh runs only if at least one name
            // was passed.
            CurrentContext.FilterStateChanged = removedFilterNames.Count > 0;
            _updatedViaPills = _viewModel?.SelectedFilters;
            SetUpdates(_updatedViaPills);
            RefreshCurrentContainerChildren();
        }

        /// <summary>
        /// Refreshes only when the view model reports a selection change, for example after pills
        /// were edited.
        /// </summary>
        public void ReFreshGridFromPillsUpdate()
        {
            if (!FilePickerFilterMenuViewModel.SelectionStateChanged)
                return;
            RefreshCurrentContainerChildren();
        }

        /// <summary>
        /// Rebuilds the options of each lookup column filter. A subclass filter gets only its fixed
        /// entries while a class filter exists without a chosen class. Other filters get the five
        /// most frequent values from the loaded records, plus current selections. Lookup filters
        /// whose columns are no longer configured are removed afterwards, not during the loop.
        /// </summary>
        public async Task UpdateColumnBasedFilters()
        {
            foreach (var filter in ColumBasedFilters)
            {
                filter.Filters.Clear();
                if (filter.FilterType == FilterType.imProfileSubClass)
                {
                    if (_viewModel.FilterMenuItems.Any(f => f.FilterType == FilterType.imProfileClass) &&
                        !_viewModel.SelectedFilters.ContainsKey(FilterType.imProfileClass))
                    {
                        ReCreateSubClassFilters(filter);
                        continue;    
                    }
                }
                var values = await GetTopFiveFiltersFromRecord(filter);
                UpdateColumnBasedFilters(filter, values);
            }
            UpdateConfiguredFilters();
        }

        /// <summary>
        /// Same layout as a lookup header, with no value entries; the Clear command and the "Find"
        /// entry carry parents so their clicks resolve to this filter type.
        /// </summary>
        private void ReCreateSubClassFilters(FilterMenuItemViewModel filter)
        {
            filter.Filters.Add(new FilterMenuItemViewModel(
                new Filter(LocalizableResources.NATIVE_FILE_PICKER_CHECK_TOP5_LABEL, FilterType.TopFive, null), _cmd,
                CurrentContext));
            filter.Filters.Add(new FilterMenuItemViewModel(
                    new Filter(LocalizableResources.CLEAR, FilterType.Clear,
                        null)
                    { IsCommand = true }, _cmd, CurrentContext)
            { RootFilterViewModel = FilterFunctions.GetRootViewModel(filter) });
            filter.Filters.Add(new FilterMenuItemViewModel(new Filter(string.Empty, FilterType.Separator, null), _cmd, CurrentContext));
            filter.Filters.Add(new FilterMenuItemViewModel(GetSourceFiltersFilterOption(filter.FilterName, filter.FilterType), _cmd, CurrentContext)
            { RootFilterViewModel = filter });
        }

        private void UpdateColumnBasedFilters(FilterMenuItemViewModel filter, List<Filter> topFiveFiltered)
        {
            var filters = AddSelectedFilterToTop5(filter, topFiveFiltered) ?? new List<Filter>();
            UpdateFilterOptionsFromTopFive(filter, filters);
        }

        /// <summary>
        /// Appends each currently selected value missing from the top-five list, matched by name,
        /// so selections stay visible; it adds to and returns the list it was given.
        /// </summary>
        private List<Filter> AddSelectedFilterToTop5(FilterMenuItemViewModel filter, List<Filter> topFiveFiltered)
        {
            if (_viewModel.SelectedFilters.Count > 0 && _viewModel.SelectedFilters.ContainsKey(filter.FilterType) && _viewModel.SelectedFilters[filter.FilterType].Count > 0)
            {
                foreach (var sFilter in _viewModel.SelectedFilters[filter.FilterType])
                {
                    if (!topFiveFiltered.Any(f => f.FilterName == sFilter.FilterName))
                        topFiveFiltered.Add(sFilter.RootFilter);
                }
            }
            return topFiveFiltered;
        }
        /// <summary>
        /// Layout: Top 5 label, Clear command, the values, a separator, then "Find". A value is
        /// re-flagged when a selected name of this type starts with it, ignoring case. Example: a
        /// selected "Report 2" flags the value "Report". Single-select filters use the radio button
        /// and others the check box.
        /// </summary>
        private void UpdateFilterOptionsFromTopFive(FilterMenuItemViewModel filter, List<Filter> topFiveFiltered)
        {
            filter.Filters.Clear();


            //Add clear command and select top 5
            filter.Filters.Add(new FilterMenuItemViewModel(
                new Filter(LocalizableResources.NATIVE_FILE_PICKER_CHECK_TOP5_LABEL, FilterType.TopFive, null), _cmd,
                CurrentContext));
            filter.Filters.Add(new FilterMenuItemViewModel(
                new Filter(LocalizableResources.CLEAR, FilterType.Clear,
                    null)
                { IsCommand = true }, _cmd, CurrentContext)
            { RootFilterViewModel = FilterFunctions.GetRootViewModel(filter) });

            foreach (var fltr in topFiveFiltered.Where(fltr => filter.Filters.All(f => f.FilterName != fltr.FilterName)))
            {
                var filterMenuItem = new FilterMenuItemViewModel(fltr, _cmd, CurrentContext) { RootFilterViewModel = filter };
                if (_viewModel.SelectedFilters.Any(f => f.Key == filter.FilterType && !string.IsNullOrEmpty(filterMenuItem.FilterName)))
                {
                    var fakeSelected = _viewModel.SelectedFilters[filter.FilterType].Any(f => f.FilterName.ToLower().StartsWith(filterMenuItem.FilterName.ToLower()));
                    filterMenuItem.IsRadioButtonSelected = filter.IsSingleSelect & fakeSelected;
                    filterMenuItem.IsSelected = !filter.IsSingleSelect & fakeSelected;
                }
                filter.Filters.Add(filterMenuItem);
            }

            //Add separator and Show All
            filter.Filters.Add(new FilterMenuItemViewModel(new Filter(string.Empty, FilterType.Separator, null), _cmd, CurrentContext));
            filter.Filters.Add(new FilterMenuItemViewModel(GetSourceFiltersFilterOption(filter.FilterName, filter.FilterType), _cmd, CurrentContext)
            { RootFilterViewModel = filter });
        }

        /// <summary>
        /// Builds the "Find &lt;name&gt;" entry: filters listed in
        /// FilterFunctions.TextSourceFilters get a TextSource child for typed searches, and all
        /// others get a Source child for combo-box server searches.
        /// </summary>
        private static Filter GetSourceFiltersFilterOption(string filterName, FilterType filterType)
        {
            var showAll = new Filter(LocalizableResources.FILTER_ITEM_FIND + " " + filterName,
                            FilterType.IsSourceSearchParent, null);
            if (IsTextSourceFilters(filterType))
            {
                showAll.FilterOptions.Add(new Filter(string.Empty, FilterType.TextSource,
                    null));
            }else
            {
                showAll.FilterOptions.Add(new Filter(string.Empty, FilterType.Source,
                    null));
            }
            return showAll;
        }

        private static bool IsTextSourceFilters(FilterType filterType)
        {
            return FilterFunctions.TextSourceFilters.Contains(filterType);
        }

        /// <summary>
        /// Drops lookup menu items whose FilterType name matches no configured column id, compared
        /// case-insensitively as strings; the column list is fetched again for each filter type.
        /// </summary>
        private void UpdateConfiguredFilters()
        {
            var configuredFilters = _viewModel.FilterMenuItems.Where(f =>
                f.IsColumnBased && f.FilteredColumnDataTypes == FilteredColumnDataTypes.Lookup)
                .Select(c => c.FilterType).ToList();
            foreach (var filterType in configuredFilters)
            {
                var configuredFilter = _viewModel.FilterMenuItems.FirstOrDefault(vm => vm.FilterType == filterType);
                var columns = ColumnSettingsService.CreateInstance(_server).GetConfiguredList(CurrentContext);
                if (configuredFilter != null && columns.All(cc =>
                    cc.ColumnId.ToString().ToLower() != configuredFilter.FilterType.ToString().ToLower()))
                {
                    _viewModel.FilterMenuItems.Remove(configuredFilter);
                }
            }
        }

        /// <summary>
        /// Counts how often each value of the filter's field occurs in the container's raw records.
        /// Each value is formatted with its description field, or with itself when no description
        /// exists. The five highest counts are kept. Example: values A, A, B give A with count 2
        /// then B with count 1. Field values are cast to string, and the result is returned as an
        /// already-completed task.
        /// </summary>
        private Task<List<Filter>> GetTopFiveFiltersFromRecord(FilterMenuItemViewModel filter)
        {
            var filterId = GetFilterId(filter);
            var records = new List<string>();
            if (!string.IsNullOrEmpty(filterId) && CurrentContext.RawObjectFieldData != null)
            {
                var filters = new Dictionary<string, int>();
                foreach (var r in CurrentContext.RawObjectFieldData)
                {
                    if (r.TryGetValue(filterId, out var val))
                    {
                        var description = GetDescription(filterId);
                        r.TryGetValue(description, out var des);
                        var fil = FilePickerDataServiceBase.FormatUserIdFullName((string)val, (string)des ?? (string)val);
                        if (filters.ContainsKey(fil))
                        {
                            filters[fil]++;
                        }
                        else
                        {
                            filters.Add(fil, 1);
                        }
                    }
                }
                // OrderByDescending is stable, so values with equal counts keep the order in which
                // they were first seen.
                records.AddRange(filters.OrderByDescending(c => c.Value).Take(5).Select(s => s.Key));
            }
            return Task.FromResult(FilterFromData(records));
        }

        private static string GetDescription(string val)
        {
            return FilterFunctions.GetLookupFilterDescription(val);
        }

        /// <summary>
        /// Column Value
        /// 1) If a JSON value id is set, return it
        /// else
        /// 2) Values for column
        /// </summary>
        private static string GetFilterId(FilterMenuItemViewModel filter)
        {
            if (!string.IsNullOrEmpty(filter.ColumnBasedFilterJsonValueId))
            {
                return filter.ColumnBasedFilterJsonValueId;
            }
            // Without a JSON value id the first element of a string[] FilterId is used; any other
            // FilterId gives an empty id, and then no records are read.
            return filter.FilterId is string[] v ? v[0] : string.Empty;
        }

        /// <summary>
        /// Each record string becomes the option name, and the part before the first '|' becomes
        /// its id. Example: "u1|User One" gives the id "u1".
        /// </summary>
        private static List<Filter> FilterFromData(List<string> records)
        {
            var filters = new List<Filter>();
            foreach (var record in records)
            {
                filters.Add(new Filter(record, FilterType.ChildOnly, record.Split('|')[0]));
            }
            return filters;
        }

        /// <summary>
        /// Builds the analytics payload for an event id; "Filter Updated" and "Scope Filter
        /// Updated" read SelectedItem, and the first also reads its parent, so both must be set
        /// when those events are tracked.
        /// </summary>
        public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
        {
            switch (eventId)
            {
                case "Filter Updated":
                    var res = new Dictionary<string, object>
                {
                    {"activeView ",FilePickerSegmentHandler.GetActiveView()},
                    {"filtername",_viewModel.SelectedItem.RootFilterViewModel.FilterName},
                    {"filterValue",_viewModel.SelectedItem.FilterName},
                    {"filtersource", _viewModel.SelectedItem.FilterClickSource == FilterClickSource.FilterPills ? "Filter Pill" : "Filter Menu"}
                };
                    return res;
                case "Filters Reset":
                    return new Dictionary<string, object> { { "activeView ", FilePickerSegmentHandler.GetActiveView() } };
                case "Scope Filter Updated":
                    return new Dictionary<string, object> { { "scopeFilterValue", _viewModel.SelectedItem.FilterName } };
            }
            // Unknown event ids send an empty payload.
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Every tracked event is sent to the analytics handler with the payload built for that id.
        /// </summary>
        public void Track(string eventId)
        {
            FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
        }

        /// <summary>
        /// Detaches exactly the six handlers attached in the constructor, so the view and view
        /// model no longer call into this presenter.
        /// </summary>
        private void UnregisterEventHandlers()
        {
            _viewModel.NotifyPresenter -= UpdateSelectedFilter;
            _view.UpdateSourceFilterOptions -= UpdateFilterFromSource;
            _view.ToggleMenuColor -= OnToggleMenuColor;
            _view.SubMenuClosed -= SubMenuClosed;
            _view.SearchOptionFromServer -= SearchOptionFromServer;
            _view.TextSourceTextBoxFilter -= TextSourceTextBoxFilter;
        }

        /// <summary>
        /// Work happens only on the explicit Dispose path; the current service, possibly replaced
        /// through the Server setter, is disposed along with the handlers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            UnregisterEventHandlers();
            FilePickerFilterMenuService.Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Settable factory, so callers can substitute how presenters are created; the default one
        /// calls the private constructor.
        /// </summary>
        public static Func<IFilterPickerFilterMenuView, IWWeldaVoServer, IFilePickerFilterMenuPresenter> CreateInstance { get; set; } = (view, server) =>
        {
            var presenter = new FilePickerFilterMenuPresenter(view, server);
            return presenter;
        };

    }
}

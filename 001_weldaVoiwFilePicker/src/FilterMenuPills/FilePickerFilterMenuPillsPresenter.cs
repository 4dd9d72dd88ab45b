/*
 * Drives a filter bar made of a drop-down filter menu and a row of pills, one pill per filter type
 * that has selected values. The constructor builds an inner filter menu presenter for the view's
 * nested menu, forwards that presenter's events outward as copies, and subscribes to the pills
 * view's events; Dispose removes the same handlers and disposes the inner presenter. Pills are
 * rebuilt from a map of filter type to selected items, taken from the inner presenter's pills map
 * when it has entries and otherwise from the map stored by UpdateSelectedFilters. Closing a pill
 * removes its type from those maps, rebuilds the pills, refreshes the grid and then removes the
 * optional filter.
 */
namespace weldaVo.iwFilePicker.FilterMenuPills
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Text;
  using System.Windows;

  using weldaVo.iwFilePicker.Common;
  using weldaVo.iwFilePicker.FilterMenu;
  using weldaVo.IWInterfaces;

  /// <summary>
  /// Presenter class for file picker filter pills presenter.
  /// </summary>
  public class FilePickerFilterMenuPillsPresenter : IFilePickerFilterMenuPillsPresenter, IDisposable, IFilePickerAnalytic
  {
    /// <summary>
    /// Backing field for <see cref="IFilePickerFilterMenuPills"/>
    /// </summary>
    private readonly IFilePickerFilterMenuPills _view;

    /// <summary>
    /// Inner presenter created in the constructor and owned here: Dispose also disposes it.
    /// </summary>
    private readonly IFilePickerFilterMenuPresenter _filePickerFilterMenuPresenter;
    /// <summary>
    /// Copy made by UpdateSelectedFilters; null until that is called with a non-null map, and used
    /// by UpdatedPillsFilters as its fallback.
    /// </summary>
    private Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> _updatedFilters;
    private IWWeldaVoServer _server;
    #region Event

    /// <summary>
    /// Occurs when [selected filters].
    /// </summary>
    public event EventHandler<Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>> SelectedFilters;

    /// <summary>
    /// Raised with a new dictionary copied from the inner presenter's map, so listeners can add or
    /// remove keys without touching that map; the item collections inside are shared, not copied.
    /// </summary>
    public event EventHandler<Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>> UpdatedFilters;

    /// <summary>
    /// Occurs when [apply selected filter values].
    /// </summary>
    public event EventHandler<IFilePickerContainer> ApplySelectedFilterValues;

    /// <summary>
    /// Raised after the inner presenter has already applied the same item through
    /// UpdateFilterFromSource.
    /// </summary>
    public event EventHandler<FilterMenuItemViewModel> UpdateSourceFilterOptionsViaPills;

    /// <summary>
    /// Raised after the inner presenter refreshes, carrying the current container, which is null if
    /// LoadFiltersAndFilterPills has never been given one.
    /// </summary>
    public event EventHandler<IFilePickerContainer> ReFreshGridFromPillsUpdated;

    public IWWeldaVoServer Server
    {
      get => _server;
      // Setting the server pushes it into the inner presenter and reloads filters for the current
      // container; the constructor writes the field directly, so no reload happens there.
      set
      {
        _server = value;
        UpdateFilterMenuServer();
      }
    }


    /// <summary>
    /// The inner presenter's pills map wins only when it exists and has at least one entry;
    /// otherwise the stored copy is returned, which may be null.
    /// </summary>
    public Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> UpdatedPillsFilters
    {
      get
      {
        if (_filePickerFilterMenuPresenter != null && _filePickerFilterMenuPresenter.FiltersUpdatedViaPills != null && _filePickerFilterMenuPresenter.FiltersUpdatedViaPills.Count > 0)
          return _filePickerFilterMenuPresenter.FiltersUpdatedViaPills;

        return _updatedFilters;
      }
    }

    /// <summary>
    /// Gets or sets the filter menu presenter.
    /// </summary>
    public FilePickerFilterMenuPillsViewModel FilterMenuPillsViewModel { get; private set; }

    #endregion Event

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FilePickerFilterMenuPillsPresenter"/> class.
    /// </summary>
    /// <param name="view">The pills view.</param>
    /// <param name="server">The server.</param>
    /// <exception cref="ArgumentNullException">Thrown when the view or the server is null.</exception>
    private FilePickerFilterMenuPillsPresenter(IFilePickerFilterMenuPills view, IWWeldaVoServer server)
    {
      // The server is checked before the view, so with both null the exception names the server;
      // nothing is subscribed if either check throws.
      _server = server ?? throw new ArgumentNullException(nameof(server));
      _view = view ?? throw new ArgumentNullException(nameof(view));
      // The inner presenter gets the menu nested inside the pills view and the same server.
      _filePickerFilterMenuPresenter = FilePickerFilterMenuPresenter.CreateInstance(view.FilterPickerFilterMenuView, server);
      _filePickerFilterMenuPresenter.UpdatedFilters += FilePickerFilterMenuPresenter_UpdatedFilters;
      _filePickerFilterMenuPresenter.SelectedFilters += FilePickerFilterMenuPresenter_SelectedFilters;
      _filePickerFilterMenuPresenter.SelectedFilterValues += FilePickerFilterMenuPresenter_SelectedFilterValues;
      FilterMenuPillsViewModel = new FilePickerFilterMenuPillsViewModel();
      _view.SubMenuItemClosed += SubMenuItemClosed;
      _view.PillTabItemOnClose += PillTabItemOnClose;
      _view.ToggleMenuColor += OnToggleMenuColor;
      // SubMenuItemClosed later reads this view model back through the view's DataContext.
      _view.DataContext = FilterMenuPillsViewModel;
      _view.SearchOptionFromServerViaPills += View_SearchOptionFromServerViaPills;
      _view.UpdateSourceFilterOptionsViaPills += View_UpdateSourceFilterOptionsViaPills;
    }

    /// <summary>
    /// Hides the filters based on admin settings
    /// </summary>
    /// <param name="hide"></param>
    public void HideFilters(bool hide)
    {
      _view.HideFilters(hide);
    }

    private void FilePickerFilterMenuPresenter_UpdatedFilters(object sender, Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> e)
    {
      UpdatedFilters?.Invoke(sender, new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>(e));
    }

    private void FilePickerFilterMenuPresenter_SelectedFilters(object sender, Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> e)
    {
      // Same copy rule as the UpdatedFilters forwarding above.
      SelectedFilters?.Invoke(sender, new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>(e));
    }

    private void FilePickerFilterMenuPresenter_SelectedFilterValues(object sender, IFilePickerContainer e)
    {
      ApplySelectedFilterValues?.Invoke(sender, e);
    }

    private void View_UpdateSourceFilterOptionsViaPills(object sender, FilterMenuItemViewModel e)
    {
      _filePickerFilterMenuPresenter.UpdateFilterFromSource(sender, e);
      UpdateSourceFilterOptionsViaPills?.Invoke(sender, e);
    }

    #region

    /// <summary>
    /// Loads the file picker container.
    /// Loads the Filters UI Menu and Filter Pills content.
    /// </summary>
    /// <param name="filePickerContainer">The file picker container.</param>
    public void LoadFiltersAndFilterPills(IFilePickerContainer filePickerContainer)
    {
      // A null container is ignored and the previous one stays; this keeps the reload from the
      // Server setter harmless before the first load.
      if (filePickerContainer == null) return;
      FilterMenuPillsViewModel.FilePickerContainer = filePickerContainer;
      _filePickerFilterMenuPresenter.CurrentContext = FilterMenuPillsViewModel.FilePickerContainer;
      // ShowMenu is read after CurrentContext is assigned, so it takes the inner presenter's value
      // for the new container.
      FilterMenuPillsViewModel.ShowMenu = _filePickerFilterMenuPresenter.ShowMenu;         
    }

    /// <summary>
    /// Resets the selected filters.
    /// </summary>
    public void ResetSelectedFilters()
    {
      _filePickerFilterMenuPresenter.ResetSelectedFilters();
    }


    /// <summary>
    /// removes the selected filter menu
    /// </summary>
    public void RemoveOptionalFilter(ObservableCollection<FilterMenuItemViewModel> e)
    {
      // PillTabItemOnClose passes an empty collection when the closed pill's type is in neither
      // map, so that case does nothing here.
      if (e.Count > 0) // Prevent Selected item in the pills not found in the Menu so skip
        _filePickerFilterMenuPresenter.RemoveOptionalFilter(e);       
    }

    public void SelectedLibraryFilters(Dictionary<string, string[]> selectedLibraryFilters)
    {
      _filePickerFilterMenuPresenter.SelectedLibraryFilters = selectedLibraryFilters;
      // Only the "libraries" entry is written back, joined with commas, e.g. ["A", "B"] becomes
      // "A,B"; the event is tracked whether or not that key exists.
      if (selectedLibraryFilters.TryGetValue("libraries", out string[] selectedLibraries))
        FilePickerDataServiceBase.UpdateUserSelectedLibraries(string.Join(",", selectedLibraries));      

      Track("Library Updated");
    }
    #endregion


    private void UpdateFilterMenuServer()
    {
      _filePickerFilterMenuPresenter.Server = Server;
      LoadFiltersAndFilterPills(FilterMenuPillsViewModel.FilePickerContainer);
    }
    /// <summary>
    /// Reload the grid.
    /// </summary>
    public void ReFreshGridFromPillsUpdate()
    {
      _filePickerFilterMenuPresenter.ReFreshGridFromPillsUpdate();
      // The inner presenter refreshes first, then listeners are told with the current container.
      ReFreshGridFromPillsUpdated?.Invoke(this, FilterMenuPillsViewModel.FilePickerContainer);
    }

    public void UpdateColumnBasedFilters()
    {
      _filePickerFilterMenuPresenter.UpdateColumnBasedFilters();
    }

    public void SearchOptionFromServerViaPills(object sender, string e)
    {      
      // Both this public call and the view's search event end in the inner presenter's server
      // search.
      _filePickerFilterMenuPresenter.SearchOptionFromServer(sender, e);
    }

    private void View_SearchOptionFromServerViaPills(object sender, string e)
    {
      SearchOptionFromServerViaPills(sender, e);
    }

    private static void OnToggleMenuColor(object sender, bool e)
    {
      // Only acts when the sender is an element bound to a single pill's view model; any other
      // sender is ignored.
      if (sender is FrameworkElement feSender && feSender.DataContext is FilterMenuPillsViewModel filterMenuViewModel)
        filterMenuViewModel.ToggleMenuColor = e;
    }

    /// <summary>
    /// Pill tab items the on close.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="selectedPill">The SelectedItem.</param>
    private void PillTabItemOnClose(object sender, FilterMenuPillsViewModel selectedPill)
    {
      var filterOption = new ObservableCollection<FilterMenuItemViewModel>();
      // The closed pill's type comes from its first selected item; a null pill or one with no
      // selected items ends the handler with nothing removed and no refresh.
      var item = selectedPill?.SelectedFilters.FirstOrDefault();
      if (item == null) return;

      // Both maps lose the type because once the inner presenter's map becomes empty,
      // UpdatedPillsFilters falls back to the stored copy, which must not still hold this type.
      var type = item.RootFilterViewModel.FilterType;
      if (UpdatedPillsFilters.ContainsKey(type))
      {
        filterOption = UpdatedPillsFilters[type];
        // The entry is removed from the map UpdatedPillsFilters returns and from the stored map, so
        // the pills rebuilt next no longer show this type.
        UpdatedPillsFilters.Remove(type);
        _updatedFilters?.Remove(type);
      }
      // Pills are rebuilt and the grid refreshed before the optional filter is removed from the
      // menu.
      SubMenuItemClosed(sender, EventArgs.Empty);
      RemoveOptionalFilter(filterOption);
    }

    /// <summary>
    /// Handles the <see cref="E:MenuItemClosed" /> event.
    /// </summary>    
    private void SubMenuItemClosed(object sender, EventArgs e)
    {
      // Pills are rebuilt only when a map is available and the view is still bound to a
      // FilePickerFilterMenuPillsViewModel, but the grid is refreshed in every case; unlike
      // DisplayPills, the DisplayPills flag is left as it was.
      if (UpdatedPillsFilters != null)
      {
        var view = _view.DataContext as FilePickerFilterMenuPillsViewModel;
        if (view != null)
          view.FilterMenuPillsViewModel = DisplayConfiguredFilters(UpdatedPillsFilters);
      }
      ReFreshGridFromPillsUpdate();
    }

    public void DisplayPills(Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> selectedFilters)
    {
      FilterMenuPillsViewModel.FilterMenuPillsViewModel = DisplayConfiguredFilters(selectedFilters);
      // True only when at least one pill was built; types whose item lists are empty produce no
      // pill.
      FilterMenuPillsViewModel.DisplayPills = FilterMenuPillsViewModel.FilterMenuPillsViewModel.Count > 0;
    }

    private static ObservableCollection<FilterMenuPillsViewModel>
      DisplayConfiguredFilters(Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> selectedFilters)
    {
      var tempCollection = new ObservableCollection<FilterMenuPillsViewModel>();

      if (selectedFilters.Count <= 0)
        return tempCollection;

      foreach (var filterMenu in selectedFilters)
      {
        var selectedFilter = filterMenu.Value;
        if (selectedFilter.Count > 0)
        {
          // Pill settings come from the topmost root of the first selected item, not from the item
          // itself.
          var rootFilterViewModel = GetOriginalRootFilter(selectedFilter[0]);
          // For items "A" and "B" under a root named "Status" this gives "Status: A, B", split
          // below into title "Status: " and description " A, B" with its leading space kept.
          var configuredFilterDisplayName = BuildDisplayName(filterMenu.Key, selectedFilter);

          // The info button shows only for optional filter types and the close button is always
          // collapsed; FilterContainerType is copied only for a single selection, two or more
          // items give None.
          var pillsVM = new FilterMenuPillsViewModel
          {
            SelectedFilters = selectedFilter,
            iButtonVisible = rootFilterViewModel.IsOptionalFilterType ? Visibility.Visible : Visibility.Collapsed,
            IsOptionalFilterType = rootFilterViewModel.IsOptionalFilterType,
            weldaVoCloseButtonVisible = Visibility.Collapsed,
            ConfiguredFilterDisplayName = configuredFilterDisplayName,
            DisplayNameTitle = GetDisplayText(configuredFilterDisplayName, 0) + ": ",
            DisplayNameDescription = GetDisplayText(configuredFilterDisplayName, 1),
            Filters = GetPillsFilters(rootFilterViewModel.Filters),
            AutomationId = rootFilterViewModel.AutomationId,
            AutomationHelptext = rootFilterViewModel.AutomationHelpText,
            FilterContainerType = selectedFilter.Count == 1 ? selectedFilter[0].FilterContainerType : FilterContainerType.None
          };
          tempCollection.Add(pillsVM);
        }
      }
      return tempCollection;
    }

    private static ObservableCollection<FilterMenuItemViewModel> GetPillsFilters(ObservableCollection<FilterMenuItemViewModel> filters)
    {
      foreach (var filterMenuItemViewModel in filters)
      {
        // Marks every option of the root filter as clicked from the pills, changing the items in
        // place; the same collection is returned, not a copy.
        filterMenuItemViewModel.FilterClickSource = FilterClickSource.FilterPills;
      }
      return filters;
    }

    private static string GetDisplayText(string configuredDisName, int index)
    {
      if (string.IsNullOrEmpty(configuredDisName))
        return string.Empty;

      // Splits on every ':'; with a title free of colons, index 0 is the title and index 1 is
      // everything after it, which BuildDisplayName always supplies.
      return configuredDisName.Split(':')[index];
    }

    private static string BuildDisplayName(FilterType key, ObservableCollection<FilterMenuItemViewModel> filters)
    {
      var filterItems = new List<string>();
      // The title starts as the enum name and is replaced by each item's root FilterName when
      // present, so the last item with a named root decides it.
      var title = key.ToString();
      foreach (var filterMenuItemViewModel in filters)
      {
        if (filterMenuItemViewModel.RootFilterViewModel != null) title = filterMenuItemViewModel.RootFilterViewModel.FilterName ?? title;
        filterItems.Add(filterMenuItemViewModel.FilterName);
      }

      var description = new StringBuilder();
      description.Append(title + ": ");
      description.Append(string.Join(", ", filterItems));
      return description.ToString();
    }

    private static FilterMenuItemViewModel GetOriginalRootFilter(FilterMenuItemViewModel filterMenuItemViewModel)
    {
      var filterMenuItemViewModelValue = filterMenuItemViewModel.RootFilterViewModel;
      // Walks up RootFilterViewModel links from the item's parent: for item → A → B, where B has
      // no root, B is returned; an item with no root gives null.
      while (filterMenuItemViewModelValue?.RootFilterViewModel != null)
      {
        filterMenuItemViewModelValue = filterMenuItemViewModelValue.RootFilterViewModel;
      }

      return filterMenuItemViewModelValue;
    }


    public void UpdateSelectedFilters(Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> configured)
    {
      // A null map is ignored and the previous copy kept; copying means later key changes in the
      // caller's dictionary do not reach the stored map.
      if (configured != null)
        _updatedFilters = new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>(configured);
    }

    #region Analytics

    public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId)
    {      
      // Every event carries the active view; only "Library Updated" adds more entries.
      var info = new Dictionary<string, object>
      {
        {"activeView ", FilePickerSegmentHandler.GetActiveView()},
      };

      switch (eventId)
      {
        case "Library Updated":
          // With no "libraries" entry selectedLibraries stays null and the count is reported as 0;
          // the available count is the length of the server's Databases array.
          _filePickerFilterMenuPresenter.SelectedLibraryFilters.TryGetValue("libraries", out string[] selectedLibraries);
          info = FilePickerPresenterCommon.MergeDictionaries(info, new Dictionary<string, object>()
          {
            {"numLibrariesSelected", selectedLibraries?.Length ?? 0 },
            {"numLibrariesAvailable", _server.Databases.Length},
          });
          break;
      }
      return info;      
    }

    public void Track(string eventId)
    {
      FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));
    }
    #endregion Analytics


    #region IDisposable
    /// <summary>
    /// Mirrors the constructor's subscriptions so the view and the inner presenter stop calling
    /// into this instance.
    /// </summary>
    private void UnregisterEventHandlers()
    {
      _filePickerFilterMenuPresenter.UpdatedFilters -= FilePickerFilterMenuPresenter_UpdatedFilters;
      _filePickerFilterMenuPresenter.SelectedFilters -= FilePickerFilterMenuPresenter_SelectedFilters;
      _filePickerFilterMenuPresenter.SelectedFilterValues -= FilePickerFilterMenuPresenter_SelectedFilterValues;
      _view.SubMenuItemClosed -= SubMenuItemClosed;
      _view.PillTabItemOnClose -= PillTabItemOnClose;
      _view.ToggleMenuColor -= OnToggleMenuColor;
      _view.DataContext = FilterMenuPillsViewModel;
      _view.SearchOptionFromServerViaPills -= View_SearchOptionFromServerViaPills;
      _view.UpdateSourceFilterOptionsViaPills -= View_UpdateSourceFilterOptionsViaPills;
    }

    protected virtual void Dispose(bool disposing)
    {
      // Nothing is released when disposing is false; handlers are removed before the inner
      // presenter is disposed.
      if (!disposing) return;
      UnregisterEventHandlers();
      _filePickerFilterMenuPresenter?.Dispose();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    /// <summary>
    /// The constructor is private, so instances come from this settable factory; assigning a
    /// different delegate changes what every later call returns.
    /// </summary>
    public static Func<IFilePickerFilterMenuPills, IWWeldaVoServer, IFilePickerFilterMenuPillsPresenter>
      CreateInstance { get; set; } = (view, server)
        => new FilePickerFilterMenuPillsPresenter(view, server);

    #endregion
  }
}

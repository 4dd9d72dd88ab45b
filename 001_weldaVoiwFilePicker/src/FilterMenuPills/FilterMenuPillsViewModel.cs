/*
 * State for one pill: the selected items of one filter type, the root filter's options, and title
 * and description text built from "Name: item, item". Most properties pass through
 * BindableSource.SetField; the automation texts, button visibilities and both collections are
 * plain auto-properties set once when the presenter builds the pill.
 */
namespace weldaVo.iwFilePicker.FilterMenuPills
{
  using System.Collections.ObjectModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows;
  using weldaVo.iwFilePicker.Common;
  using weldaVo.iwFilePicker.FilterMenu;

  /// <summary>
  /// FilterMenuPillsViewModel Class
  /// </summary>
  [ExcludeFromCodeCoverage]
  public class FilterMenuPillsViewModel : BindableSource
  {
    private bool _isSelectedItem;
    private string _configuredDisplayName;
    private bool _isOptionalFilter;
    private bool _toggleMenuColor;
    private string _displayNameTitle;
    private string _displayNameDescription;
    private FilterContainerType _filterContainerType;

    public string AutomationId { get; set; }

    public string AutomationHelptext { get; set; }

    public bool IsOptionalFilterType
    {
      get { return _isOptionalFilter; }
      set { SetField(ref _isOptionalFilter, value); }
    }

    /// <summary>
    /// Set by the presenter's toggle handler when the pill's element raises ToggleMenuColor.
    /// </summary>
    public bool ToggleMenuColor
    {
      get { return _toggleMenuColor; }
      set { SetField(ref _toggleMenuColor, value); }
    }

    public bool IsSelectedItem
    {
      get => _isSelectedItem;
      set => SetField(ref _isSelectedItem, value);
    }

    /// <summary>
    /// Gets or sets the selected filters.
    /// </summary>
    /// <value>
    /// The selected filters.
    /// </value>
    public ObservableCollection<FilterMenuItemViewModel> SelectedFilters { get; set; }
    = new ObservableCollection<FilterMenuItemViewModel>();

    /// <summary>
    /// The presenter always collapses the close button and shows iButtonVisible only for optional
    /// filter types.
    /// </summary>
    public Visibility weldaVoCloseButtonVisible { get; set; }
    public Visibility iButtonVisible { get; set; }

    public string ConfiguredFilterDisplayName
    {
      get { return _configuredDisplayName; }
      set { SetField(ref _configuredDisplayName, value); }
    }

    public string DisplayNameTitle
    {
      get { return _displayNameTitle; }
      set { SetField(ref _displayNameTitle, value); }
    }

    public string DisplayNameDescription
    {
      get { return _displayNameDescription; }
      set { SetField(ref _displayNameDescription, value); }
    }
    
    /// <summary>
    /// Holds the selected item's container type only when exactly one item is selected, otherwise
    /// None.
    /// </summary>
    public FilterContainerType FilterContainerType
    {
      get { return _filterContainerType; }
      set { SetField(ref _filterContainerType, value); }
    }

    public ObservableCollection<FilterMenuItemViewModel> Filters { get; set; }
    = new ObservableCollection<FilterMenuItemViewModel>();
  }
}

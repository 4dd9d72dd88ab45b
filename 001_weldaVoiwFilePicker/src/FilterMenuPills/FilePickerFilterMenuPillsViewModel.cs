/*
 * View model bound to the pills view: it holds the current container, whether the menu and the
 * pill row are shown, the selected pill, and the pill collection that
 * FilePickerFilterMenuPillsPresenter replaces on each rebuild.
 */
namespace weldaVo.iwFilePicker.FilterMenuPills
{
  using System.Collections.ObjectModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Windows;
  using weldaVo.iwFilePicker.Common;
  using weldaVo.iwFilePicker.FilterMenu;

  #region FilterPickerViewModel

  /// <summary>
  /// FilterPickerViewModel
  /// </summary>
  [ExcludeFromCodeCoverage]
  public class FilePickerFilterMenuPillsViewModel : BindableSource
  {
    private bool _showMenu;
    private ObservableCollection<FilterMenuPillsViewModel> _currData;
    private FilterMenuPillsViewModel _selectedPill;
    private bool _displayPills;

    #region Constructors

    public FilePickerFilterMenuPillsViewModel()
    {
      // Starts with an empty collection so the binding has a non-null list before any pills are
      // built.
      FilterMenuPillsViewModel = new ObservableCollection<FilterMenuPillsViewModel>();
    }
    #endregion Constructors
    #region Properties

    /// <summary>
    /// Plain auto-property with no SetField call, set by the presenter's LoadFiltersAndFilterPills.
    /// </summary>
    public IFilePickerContainer FilePickerContainer { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [show menu] is visible or not.
    /// </summary>
    public bool ShowMenu
    {
      get { return _showMenu; }
      set { SetField(ref _showMenu, value); }
    }

    public FilterMenuPillsViewModel SelectedPill
    {
      get { return _selectedPill; }
      set { SetField(ref _selectedPill, value); }
    }

    public bool DisplayPills
    {
      get { return _displayPills; }
      set { SetField(ref _displayPills, value); }
    }

    /// <summary>
    /// Gets or sets the filter menu pills view model.
    /// </summary>
    public ObservableCollection<FilterMenuPillsViewModel> FilterMenuPillsViewModel
    {
      get { return _currData; }
      set { SetField(ref _currData, value); }
    }

    #endregion Properties

  }
  #endregion FilterPickerViewModel

}

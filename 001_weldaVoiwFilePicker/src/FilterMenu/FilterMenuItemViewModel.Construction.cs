using System.Collections.ObjectModel;
using System.Linq;

namespace weldaVo.iwFilePicker.FilterMenu
{
    /// <summary>
    /// Builds a filter menu item from its filter: the name, id, label and kind come from the
    /// filter, and each of the filter's options becomes a child item whose root is this item.
    /// </summary>
    public partial class FilterMenuItemViewModel
    {
        public FilterMenuItemViewModel(Filter filter, SelectedItemMessenger cmd, IFilePickerContainer currentContainer, FilterMenuItemViewModel rootFilterViewModel)
        {
            RootFilter = filter;
            _name = filter.FilterName;
            _filterId = filter.FilterId;
            FilterLabel = filter.FilterLabel;
            FilterDataType = filter.FilterDataType;
            _filterContainerType = filter.FilterContainerType;
            IsOptionalFilterType = filter.IsOptionalFilterType;
            IsDefault = filter.IsDefault;
            IsEnabled = true;
            _filterByCmd = cmd;
            _filePickerContainer = currentContainer;
            RootFilterViewModel = rootFilterViewModel;
            Filters = new ObservableCollection<FilterMenuItemViewModel>(
                filter.FilterOptions.Select(option => new FilterMenuItemViewModel(option, cmd, currentContainer) { RootFilterViewModel = this }));
        }
    }
}

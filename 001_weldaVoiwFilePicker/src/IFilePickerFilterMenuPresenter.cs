/*
 * Presents the filter menu using the same FilterType-to-collection map as the pills presenter. It
 * holds a CurrentContext container, a FilePickerFilterMenuService for filter data and a server,
 * and reports selections through events. Here UpdateColumnBasedFilters returns a Task, while the
 * pills presenter's version is void. It is IDisposable.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;

    using FilterMenu;

    using global::weldaVo.IWInterfaces;
    using global::weldaVo.iwFilePicker.FilterMenu;

    public interface IFilePickerFilterMenuPresenter : IDisposable
    {
        event EventHandler<Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>> SelectedFilters;

        event EventHandler<Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>> UpdatedFilters;

        /// <summary>
        /// SelectedFilterValues carries a container rather than the filter map, the same as the
        /// pills presenter's ApplySelectedFilterValues.
        /// </summary>
        event EventHandler<IFilePickerContainer> SelectedFilterValues;

        IFilePickerContainer CurrentContext { get; set; }

        FilePickerFilterMenuViewModel FilePickerFilterMenuViewModel { get; }

        void ResetSelectedFilters();

        void RemoveOptionalFilter(ObservableCollection<FilterMenuItemViewModel> e);

        void ApplySelectedLibraryFilters();

        void ReFreshGridFromPillsUpdate();

        Task UpdateColumnBasedFilters();

        IEnumerable<FilterMenuItemViewModel> ColumBasedFilters { get; }

        /// <summary>
        /// SearchOptionFromServer and UpdateFilterFromSource have event-handler signatures that
        /// match the pills control's SearchOptionFromServerViaPills and
        /// UpdateSourceFilterOptionsViaPills events.
        /// </summary>
        void SearchOptionFromServer(object sender, string e);

        void UpdateFilterFromSource(object sender, FilterMenuItemViewModel e);

        IWWeldaVoServer Server { get; set; }

        bool ShowMenu { get; }

        /// <summary>
        /// Maps library keys to arrays of string values, the same shape as SelectedLibraryFilters
        /// on the pills presenter.
        /// </summary>
        Dictionary<string, string[]> SelectedLibraryFilters { get; set; }

        IFilePickerFilterMenuService FilePickerFilterMenuService { get; set; }

        /// <summary>
        /// Holds the filter changes made through the pills, in the same dictionary shape.
        /// </summary>
        Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> FiltersUpdatedViaPills { get; }
    }
}

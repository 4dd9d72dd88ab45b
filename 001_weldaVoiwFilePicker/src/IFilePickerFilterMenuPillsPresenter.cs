/*
 * Presents filter pills over dictionaries that map each FilterType to an observable collection of
 * menu item view models. Callers load filters and pills for a container, then display, update,
 * reset or remove selections. The presenter reports changes through SelectedFilters and
 * UpdatedFilters, and asks for a grid refresh through ReFreshGridFromPillsUpdated. It is
 * IDisposable, so its owner must dispose it when done.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using FilterMenu;

    using weldaVo.IWInterfaces;
    using weldaVo.iwFilePicker.FilterMenuPills;

    public interface IFilePickerFilterMenuPillsPresenter : IDisposable
    {
        /// <summary>
        /// SelectedFilters and UpdatedFilters carry the whole map, the same shape that DisplayPills
        /// and UpdateSelectedFilters take.
        /// </summary>
        event EventHandler<Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>> SelectedFilters;

        event EventHandler<Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>> UpdatedFilters;

        event EventHandler<FilterMenuItemViewModel> UpdateSourceFilterOptionsViaPills;

        event EventHandler<IFilePickerContainer> ApplySelectedFilterValues;

        event EventHandler<IFilePickerContainer> ReFreshGridFromPillsUpdated;

        FilePickerFilterMenuPillsViewModel FilterMenuPillsViewModel { get; }

        IWWeldaVoServer Server { get; set; }

        void DisplayPills(Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> selectedFilters);

        /// <summary>
        /// This method is to update the Pills selected from Current Selected Filter
        /// </summary>
        /// <param name="configured"></param>
        void UpdateSelectedFilters(Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> configured);

        /// <summary>
        /// Takes the container whose filters back the pills; the container events carry a container
        /// of the same type back out.
        /// </summary>
        void LoadFiltersAndFilterPills(IFilePickerContainer filePickerContainer);

        void ResetSelectedFilters();

        /// <summary>
        /// Takes a single collection, which matches one value of the map rather than the whole
        /// dictionary.
        /// </summary>
        void RemoveOptionalFilter(ObservableCollection<FilterMenuItemViewModel> e);

        void SelectedLibraryFilters(Dictionary<string, string[]> selectedLibraryFilters);

        void ReFreshGridFromPillsUpdate();

        void UpdateColumnBasedFilters();

        /// <summary>
        /// Has the (sender, string) event-handler shape, so it can subscribe directly to
        /// IFilePickerFilterMenuPills.SearchOptionFromServerViaPills.
        /// </summary>
        void SearchOptionFromServerViaPills(object sender, string e);

        /// <summary>
        /// A read-only view of the pill-side filter state, in the same dictionary shape the events
        /// carry.
        /// </summary>
        Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> UpdatedPillsFilters { get; }

        void HideFilters(bool hide);
    }
}

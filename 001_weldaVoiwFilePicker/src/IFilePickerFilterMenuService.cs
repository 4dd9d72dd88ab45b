/*
 * Supplies data for the filter menu. It provides the available filters for grid columns and a
 * container, lists of databases, classes and subclasses, users, facets, and server searches. The
 * list getters are synchronous, while the searches and the top-five update return Tasks. It is
 * IDisposable.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using global::weldaVo.iwFilePicker.FilterMenu;
    using global::weldaVo.iwFilePicker.SearchPanel;

    public interface IFilePickerFilterMenuService : IDisposable
    {
        /// <summary>
        /// Takes the add/remove column dialog's column collection and the current container, and
        /// builds the filter list from both.
        /// </summary>
        List<IFilterProperty> GetAvailableFilters(ObservableCollection<global::weldaVo.iwFilePicker.AddRemoveColumn.FilePickerAddRemoveColumnDialogViewModel.Column> columns, IFilePickerContainer pickerContainer);

        HashSet<string> GetDatabaseList();

        List<Filter> GetClassLists();

        /// <summary>
        /// The subclass list is requested per class name, and the search variant also takes a
        /// search text.
        /// </summary>
        List<Filter> GetSubClassLists(string className);

        Task<List<Filter>> SearchClass(string text);

        Task<List<Filter>> SearchSubClass(string text, string searchText);

        /// <summary>
        /// GetUserMe and GetUsers return IQueryable, so any filtering the caller adds is deferred
        /// until the results are enumerated.
        /// </summary>
        IQueryable<string> GetUserMe();

        Task<List<Filter>> SearchAuthors(string text);

        IQueryable<string> GetUsers();

        List<Filter> GetFacets(Facets facets, int count);

        string CheckForSpecialName(string filterName, IFilePickerContainer currentContext, FilterType filterType);

        /// <summary>
        /// Takes the combo box text, a custom field name and the selected libraries, and resolves
        /// them asynchronously into filter entries.
        /// </summary>
        Task<List<Filter>> GetCustomFromServer(string weldaVoComboBoxText, string custom, string[] selectedLibraries);

        bool IsContainerNonRemovableFilter(FilterType filterType, IFilePickerContainer currentContext);

        /// <summary>
        /// Takes candidate names, a filter type, the current selection map and the selected
        /// libraries, and returns filter entries asynchronously.
        /// </summary>
        Task<List<Filter>> UpdateTopFiveFilterNames(IEnumerable<string> enumerable, FilterType filterType, Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> selectedFilters, string[] selectedLibraries);

        bool ExcludedFilters(FilterType key, List<string> fs);
    }
}

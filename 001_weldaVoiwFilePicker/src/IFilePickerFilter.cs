namespace weldaVo.iwFilePicker
{
    using global::weldaVo.iwFilePicker.FilterMenu;
    using global::weldaVo.iwFilePicker.SearchPanel;
    using System.Collections.Generic;

    /// <summary>
    /// Filter state kept by a container such as a folder; selected filters are keyed by name, each
    /// holding an array of values.
    /// </summary>
    public interface IFilePickerFilter
    {
        #region Properties

        /// <summary>
        /// Flag for callers to tell whether the filter selection differs from what was last
        /// applied.
        /// </summary>
        bool FilterStateChanged { get; set; }

        Dictionary<string, string[]> SelectedFilters { get; set; }

        List<IFilePickerTypeFilter> TypeFilters { get; set; }

        HashSet<string> FilterableColumns { get; set; }

        SearchType SelectedScope { get; set; }

        string SelectedContainerName { get; set; }

        string SelectedContainerDatabase { get; set; }

        string SelectedContainerId { get; set; }

        /// <summary>
        /// apply transform
        /// </summary>
        /// <param name="filter">the origional filter</param>
        /// <returns>the transformed filter</returns>
        IFilterProperty TransformFilter(IFilterProperty filter);

        /// <summary>
        /// Default filters are applied at the start, and non-removable ones stay in place when the
        /// user clears filters.
        /// </summary>
        List<IFilterProperty> DefaultFilters { get; set; }

        List<IFilterProperty> NonRemovableFilters { get; set; }

        HashSet<FilterMenu.FilterType> ExcludedFilters { get; set; }

        Dictionary<FilterMenu.FilterType, string> FilterSpecialNames { get; set; }

        /// <summary>
        /// Read-only set, so callers change the libraries in it rather than replacing it.
        /// </summary>
        HashSet<string> SelectedLibraries { get; }

        Dictionary<string, object> UserQueryFilters { get; set; }

        /// <summary>
        /// this flag shows whether email filter should be inclued or not in the filter group
        /// </summary>
        bool IncludeEmailFilter { get; }
        #endregion

    }
}

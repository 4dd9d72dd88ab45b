/*
 * Builds a browse-folders list by packing the browse parameters and the search item into one
 * FolderConstructorParameters object for the base class, then sets the paging limit, default
 * filters and filterable columns. TransformFilter rewrites an email filter into a column-based
 * string lookup filter before use, and AdvancedSearchKeyMapping translates profile keys into
 * search keys.
 */
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.TabBar
{
    public class CFilePickerBrowseFolders : CFilePickerFolders, IFilePickerBrowseFolders
    {
        public CFilePickerBrowseFolders(IFilePickeBrowseParameters parameters, SearchItem searchItem) : base(
            new FolderConstructorParameters
            {
                WeldaVoServer = parameters.ServerInstance,
                FolderType = parameters.FolderType,
                Recent = parameters.Recent,
                ParentId = parameters.ParentId,
                SearchItem = searchItem,
                SelectedFilterRestQuery = parameters.SelectedFilterRestQuery,
                SelectedFilters = parameters.SelectedFilters
            })
        {
            SearchItem = searchItem;
            Limit = SearchItem.Limit;
            // Default browse filters apply only when the search item names a container; with a
            // null or empty ContainerId the list is empty.
            DefaultFilters = !string.IsNullOrEmpty(searchItem.ContainerId) ? FilterFunctions.GetBrowseFoldersDefaultFilters() : new List<IFilterProperty>();
            // An empty set means no column is treated as filterable for this view.
            FilterableColumns = new HashSet<string>();
        }

        public SearchItem SearchItem { get; }

        /// <summary>
        /// Changes the passed filter in place and returns that same instance; filters of any other
        /// type come back untouched.
        /// </summary>
        public override IFilterProperty TransformFilter(IFilterProperty filter)
        {
            if (filter.FilterType == FilterType.imProfileEmail)
            {
                filter.ControlCenterProperty = new[] { "email" };
                filter.FilterStructuralType = FilteredColumnDataTypes.Lookup;
                filter.FilterDataType = FilterDataType.String;
                filter.IsColumnBased = true;
                filter.ColumnName = FilePickerConstants.EmailFilter;
            }

            return filter;
        }


        /// <summary>
        /// A new dictionary is built on each read, so callers may change it without affecting later
        /// reads.
        /// </summary>
        public override Dictionary<string, string> AdvancedSearchKeyMapping => 
            new Dictionary<string, string>()
            {
                { "imProfileOwner", "owner" },
                { "imProfileName", "name" },
                { "imProfileDescription", "description" }
            };
    }
}

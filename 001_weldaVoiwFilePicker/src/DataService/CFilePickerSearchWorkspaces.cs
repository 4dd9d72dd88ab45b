/*
 * Sets up a workspace search by passing the search item's text to the workspace base class with an
 * empty keyword. It limits which columns can be filtered and picks the default filters from the
 * container type. The constructor first stores the search item, then builds the defaults, then may
 * drop the scope filter. That order matters because RemoveScopeFilter reads SearchItem. Raw field
 * data comes from the base class's no-result variant.
 */
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.SearchPanel;
using System.Collections.Generic;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.FilterMenu;

namespace weldaVo.iwFilePicker.DataService
{
    public class CFilePickerSearchWorkspaces : CFilePickerWorkspaces, IFilePickerSearchWorkSpaces
    {
        /// <summary>
        /// Column keys accepted for filtering a workspace search. The set is assigned to
        /// FilterableColumns in the constructor.
        /// </summary>
        private readonly HashSet<string> _supportedFilterableColumns = new HashSet<string>
        {
            "create_date", "create_date_from", "create_date_to", "edit_date", "edit_date_from", "edit_date_to",
            "owner", "anywhere", "libraries", "custom1", "custom2", "custom3", "custom4", "custom5", "custom6",
            "custom7", "custom8", "custom9", "custom10", "custom11", "custom12", "custom13", "custom14", "custom15",
            "custom16", "custom17", "custom18", "custom19", "custom20", "custom21", "custom21_from", "custom21_to",
            "custom21_relative", "custom22", "custom22_from", "custom22_to", "custom22_relative", "custom23",
            "custom23_from", "custom23_to", "custom23_relative", "custom24", "custom24_from", "custom24_to",
            "custom24_relative", "custom25", "custom26", "custom27", "custom28", "custom29", "custom30",
            "name", "type", "exclude_emails", "email_only", "name_or_description", "document_number",
            "document_version", "has_attachment", "subject", "sender", "recipient", "last_user", "checked_out",
            "in_use_by", "in_use", "exclude_shortcuts", "user", "author", "operator", "comments",
            "container_id", "include_subtree", "personalized", "scope", "subclass"
        };

        public CFilePickerSearchWorkspaces(IWWeldaVoServer serverInstance, SearchItem searchItem)
            :base(new WorkspaceConstructorParameters
            {
                WWeldaVoServer = serverInstance,
                SearchItem = searchItem,
                SearchText = searchItem.SearchText,
                SearchKeyword = string.Empty,
                WRestAgency = serverInstance.RestAgency
            })
        {
            SearchItem = searchItem;
            Limit = searchItem.Limit;
            FilterableColumns = _supportedFilterableColumns;

            // Browse defaults are used only inside a shared container. For example, with
            // ContainerId "abc" and Shared the browse defaults are loaded, while with an empty id
            // or any other type the list starts empty.
            DefaultFilters = !string.IsNullOrEmpty(searchItem.ContainerId) && searchItem.ContainerWSTypes == WSTypes.Shared
                ? FilterFunctions.GetBrowseWorkspaceDefaultFilters()
                : new List<IFilterProperty>();

            if((SearchItem.ContainerWSTypes == WSTypes.Shared || 
                SearchItem.ContainerWSTypes == WSTypes.NotTypedByUser))
            {
                // Find returns null when the defaults contain no scope filter, such as when the
                // list started empty.
                IFilterProperty scopeFilter = DefaultFilters.Find(filter => filter.FilterType == FilterType.Scope);
                if (RemoveScopeFilter(scopeFilter)) { DefaultFilters.Remove(scopeFilter); }
            }
        }

        /// <summary>
        /// Decides whether the scope filter is dropped. It returns true for a Client source;
        /// otherwise it needs a scope filter plus an empty container id or a non-shared type.
        /// Trace: with Shared and ContainerId "abc" from a non-client source, the second clause is
        /// false, so scope stays; the same case from a Client source removes it.
        /// </summary>
        private bool RemoveScopeFilter(IFilterProperty scopeFilter)
        {
            return SearchItem.SearchItemsSource == TabBarSearchItemsSource.Client || (scopeFilter != null && 
                (string.IsNullOrEmpty(SearchItem.ContainerId) || SearchItem.ContainerWSTypes != WSTypes.Shared));
        }

        public SearchItem SearchItem { get; }

        /// <summary>
        /// Maps advanced-search profile keys to workspace query keys. A new dictionary is built on
        /// each read.
        /// </summary>
        public override Dictionary<string, string> AdvancedSearchKeyMapping => new Dictionary<string, string>
        {
            { "imProfileDescription", "description" },
            { "keyword", "file_target" }
        };

        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return base.GetRawObjectFieldDataWithNoResult();
        }
    }
}

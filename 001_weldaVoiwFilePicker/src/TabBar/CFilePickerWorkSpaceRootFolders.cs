/*
 * Lists the children of one workspace container. The constructor keeps the browse parameters and
 * search item, copies the paging limit and fixes the allowed filter columns. GetChildren asks the
 * workspace agent for children in the selected database, records whether the result overflowed the
 * limit, and turns the objects into folder list items.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.SearchPanel;
using System.Collections.Generic;

namespace weldaVo.iwFilePicker.TabBar
{
    public class CFilePickerWorkSpaceRootFolders : CFilePickerContainer, IFilePickerWorkSpaceRootFolders
    {
        private readonly IFilePickeBrowseParameters BrowseParameters;

        /// <summary>
        /// Assigned directly to FilterableColumns, so that property refers to this set.
        /// </summary>
        private readonly HashSet<string> SupportedFilterableColumns = new HashSet<string>()
            { "libraries", "container_id", "email", "include_ids", "description", "name_or_description", "owner", "refernce_database" };

        public CFilePickerWorkSpaceRootFolders(IFilePickeBrowseParameters parameters, SearchItem searchItem)
        {
            BrowseParameters = parameters;
            SearchItem = searchItem;
            Limit = searchItem.Limit;
            FilterableColumns = SupportedFilterableColumns;
        }

        public SearchItem SearchItem { get; }

        public override void GetChildren()
        {
            // Relies on SearchItem and Limit from the constructor; the out flag shows whether more
            // children exist than Limit allowed.
            IWObject[] wObjectList = BrowseParameters.ServerInstance.RestAgency.WorkspaceAgent.GetWorkspaceChildren(SearchItem.SelectedContainerDatabase, SearchItem.ContainerId, Limit, out var overflow);
            Overflow = overflow;
            _listItems = FilePickerContainerCommon.GetFolderListItems(wObjectList, BrowseParameters.ServerInstance);
        }
    }
}

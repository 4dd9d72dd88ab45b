/*
 * A quick-link listing of recently used folders, built on CFilePickerFolders with recent mode on
 * and an empty search item. Its constructor sets recent-folder default and non-removable filters
 * and allows only three filterable properties. UserQueryFilters always reads as a new empty
 * dictionary, and assignments are discarded.
 */
using System.Collections.Generic;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.DataService
{
    /// <summary>
    /// Represents a 'virtual' folder where recently used folders are made available
    /// </summary>
    public class CFilePickerRecentFolders : CFilePickerFolders, IFilePickerRecentFolders
    {
        /// <summary>
        /// Only these three properties can be offered as filters on this listing.
        /// </summary>
        private readonly HashSet<string> _supportedFilterableColumns = new HashSet<string>
        {
            "exclude_emails",
            "email_only",
            "activity_date"
        };

        /// <summary>
        /// The search item has no type and empty text, with ContainerWSTypes set to 0, so the base
        /// class never sees a user query.
        /// </summary>
        public CFilePickerRecentFolders(IWWeldaVoServer serverInstance, int nFolderType, bool bRecent = true, string parentId = null) : 
            base(new FolderConstructorParameters() { WeldaVoServer = serverInstance, FolderType = nFolderType, Recent = bRecent, ParentId = parentId , SearchItem = new SearchItem(SearchType.None, string.Empty){ContainerWSTypes = 0}})
        {
            IsAQuickLink = true;
            DefaultFilters = FilterFunctions.GetRecentFolderDefaultFilters();
            FilterableColumns = _supportedFilterableColumns;
            NonRemovableFilters = FilterFunctions.GetRecentFoldersNonRemovableFilters();
        }

        /// <summary>
        /// Each get returns a new empty dictionary, so changes to it are not kept.
        /// </summary>
        public override Dictionary<string, object> UserQueryFilters
        {
            get => new Dictionary<string, object>();
            set { }
        }
    }
}

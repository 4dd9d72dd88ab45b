/*
 * Represents an advanced search as a picker container that lists no items of its own. It keeps the
 * search info passed in and, on the first read of SearchItem, builds a SearchItem from that info
 * and caches it. GetChildren only resets the item list to empty.
 */
using System;
using System.Collections.Generic;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;

namespace weldaVo.iwFilePicker.DataService
{
    public class FilePickerAdvancedSearch : CFilePickerContainer, IFilePickerAdvancedSearch
    {
        private readonly IFilePickerAdvancedSearchInfo _advancedSearchInfo;

        public FilePickerAdvancedSearch(IWWeldaVoServer server, IFilePickerAdvancedSearchInfo advancedSearchInfo)
        {
            // The server is checked for null but not stored.
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }
            // A null info throws ArgumentException, not ArgumentNullException.
            _advancedSearchInfo = advancedSearchInfo ?? throw new ArgumentException("advancedSearchInfo");
        }

        public IFilePickerAdvancedSearchInfo AdvancedSearchInfo
        {
            get { return _advancedSearchInfo; }
        }

        private SearchItem _searchItem;
        public SearchItem SearchItem
        {
            get
            {
                var advancedSearchTabItem = _searchItem;

                // The item is built from the info only once; every later read returns this same
                // cached instance.
                if (advancedSearchTabItem == null)
                {
                    advancedSearchTabItem = new SearchItem(_advancedSearchInfo.SearchType)
                    {
                        SearchItemsSource = TabBarSearchItemsSource.AdvancedSearchPanel,
                        SearchTabSelectedSearchType = _advancedSearchInfo.SearchType,
                        Languages = _advancedSearchInfo.Languages,
                        AdvancedSearchCriterias = _advancedSearchInfo.SearchCriteria
                    };
                    _searchItem = advancedSearchTabItem;
                }
                return advancedSearchTabItem;
            }
        }

        public int SearchRefinements { get; set; }

        public string SearchEventId { get; set; }

        public override void GetChildren()
        {
            // Any earlier items are discarded by replacing the list with an empty one.
            _listItems = new List<IFilePickerItem>();
        }
    }
}

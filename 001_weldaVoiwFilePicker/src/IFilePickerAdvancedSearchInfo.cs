namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;
    using weldaVo.iwFilePicker.SearchPanel;

    public interface IFilePickerAdvancedSearchInfo
    {
        /// <summary>
        /// gets or sets
        /// Search type
        /// It is use to pass this data to the Browse API
        /// </summary>
        SearchType SearchType { get; set; }

        /// <summary>
        /// Gets
        /// Child Search Criteria CTRLs data
        /// 
        /// This data will be used to build seach criteria for Free Text Search service(FTS) call
        /// </summary>
        List<ISearchTerm> SearchCriteria { get; }

        /// <summary>
        /// gets or sets
        /// Preferred languages
        /// It is use to pass this data to the Browse API
        /// </summary>
        string[] Languages { get; set; }
    }
}

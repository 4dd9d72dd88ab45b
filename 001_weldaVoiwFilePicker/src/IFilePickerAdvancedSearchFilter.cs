namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;

    public interface IFilePickerAdvancedSearchFilter
    {
        /// <summary>
        /// Gets or Sets intialised Advanced search filter object
        /// </summary>
        Dictionary<string, object> AdvancedSearchFilters { get; set; }

        /// <summary>
        /// Gets mapped fields of custom fields with string value
        /// </summary>
        Dictionary<string, string> AdvancedSearchKeyMapping { get; }

        /// <summary>
        /// Gets or Sets collection of Free text search criterias
        /// </summary>
        List<ISearchTerm> AdvancedSearchCriteria { get; set; }
    }
}

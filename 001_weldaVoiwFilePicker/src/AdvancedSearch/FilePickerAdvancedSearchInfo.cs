using System;
using System.Collections.Generic;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.AdvancedSearch
{
    /// <summary>
    /// Holds one advanced search request: the type, the criteria and the languages. Every member
    /// starts non-null, with the Documents type, an empty criteria list and no languages.
    /// </summary>
    public class FilePickerAdvancedSearchInfo : IFilePickerAdvancedSearchInfo
    {
        public string[] Languages { get; set; } = Array.Empty<string>();

        /// <summary>
        ///     Definition of CreateInstance (a Func delegate) points to the default function for creation of IFilePickerAdvancedSearchInfo instances
        ///     If UnitTests need modified behavior then we can over-ride CreateInstance
        /// </summary>
        public static Func<IFilePickerAdvancedSearchInfo> CreateInstance { get; set; } =
            () => new FilePickerAdvancedSearchInfo();

        /// <summary>
        /// Private Constructor
        /// </summary>
        private FilePickerAdvancedSearchInfo()
        {
            SearchType = SearchType.Documents;
            // The setter is private, so callers add and remove terms on this list rather than
            // replacing it.
            SearchCriteria = new List<ISearchTerm>();
        }


        /// <inheritdoc />
        public SearchType SearchType { get; set; }
        /// <inheritdoc />
        public List<ISearchTerm> SearchCriteria { get; private set; }
    }
}

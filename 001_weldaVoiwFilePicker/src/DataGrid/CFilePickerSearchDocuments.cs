/*
 * Runs a document or email search for the file picker grid and turns the results into picker
 * items. The constructor trims the default filters and filterable columns to suit the search type.
 * GetChildren then parses the search text into a profile filter, merges it with the selected and
 * advanced-search filters through GetSearchDocFilters, and calls the document agent. It stores the
 * raw JSON, the overflow flag and the populated items on the base container. GetSearchDocFilters
 * must run before UserQueryFilters is built, because it edits AdvancedSearchFilters, which that
 * merge reads.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.Utilities;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.DataGrid
{
    public class CFilePickerSearchDocuments : CFilePickerDocuments, IFilePickerSearchDocuments
    {
        public CFilePickerSearchDocuments(IWRestAgency agency, IWWeldaVoServer serverInstance, SearchItem searchItem)
            : base(agency, serverInstance)
        {
            // DefaultFilters has to be set before GetSupportedColumns runs, because that method
            // removes the file-type filter from it for email searches.
            DefaultFilters = FilterFunctions.GetSearchDocumentsDefaultFilters();
            FilterableColumns = GetSupportedColumns(searchItem);
            SearchItem = searchItem;
            IsASearchContainer = true;
            Limit = SearchItem.Limit;
            FilterSpecialNames = FilterFunctions.GetSearchDocumentsFilterSpecialNames();
            ExcludedFilters = FilterFunctions.GetSearchDocumentsExcludedFilters();
            //Remove Scope filter if Search workspace documents
            if (SearchItem.ContainerWSTypes == WSTypes.WST_WORKSPACE)
            {
                var scopeFilter = DefaultFilters.Find(filter => filter.FilterType == FilterType.Scope);
                if (scopeFilter != null)
                    DefaultFilters.Remove(scopeFilter);
            }
        }

        /// <summary>
        /// Edits the set FilterableColumns returns, rather than a new one. Every search loses
        /// "subject" and "name"; an email search also loses "type" and its file-type default
        /// filter.
        /// </summary>
        private HashSet<string> GetSupportedColumns(SearchItem searchItem) {
            var nh = FilterableColumns;
            if (searchItem != null && searchItem.SearchType == SearchType.Emails) {
                nh.Remove("type");
                DefaultFilters.Remove(DefaultFilters.FirstOrDefault(t => t.FilterType == FilterType.FileType));
            }
            nh.Remove("subject");
            nh.Remove("name");
            return nh;
        }
        /// <summary>
        /// The setter discards any value, so the name is always "Document Search".
        /// </summary>
        public override string Name { get => "Document Search"; set { } }
        public override string ImageKey { get; set; } = "imSearchDocs";
        public SearchItem SearchItem { get;  }

        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return GetRawObjectFieldDataWithNoResult();
        }

        public override void GetChildren()
        {
            try
            {
                //get search keyowrds
                var nameValueCollection = CFilePickerSearchParser.Parse(SearchItem.SearchText);
                // Only parsed keys with a non-empty value become profile filters, so a parameter
                // with an empty value is dropped rather than sent to the server as a blank.
                Dictionary<string, object> Profile_filter = nameValueCollection.AllKeys.Where(key => !string.IsNullOrEmpty(nameValueCollection[key])).ToDictionary(key=>key,key=>(object)nameValueCollection[key]);
                // Dictionary.Add throws if the parsed text already holds the same key, or if both
                // subtree filters are selected. The catch below logs that, and no items are
                // populated.
                if (SearchItem.SearchType == SearchType.Documents)
                    Profile_filter.Add("exclude_emails", true);
                if (SearchItem.SearchType == SearchType.Emails)
                    Profile_filter.Add("email_only", true);
                if (SelectedFilters.ContainsKey("filter_id_include_subtree"))
                    Profile_filter.Add("include_tree", true);
                if (SelectedFilters.ContainsKey("filter_id_exclude_subtree"))
                    Profile_filter.Add("include_tree", false);

                // The database comes from the selected filters, so it can differ from the
                // container the search item names.
                var database = FilterFunctions.GetDatabaseFromFilters(SelectedFilters, _serverInstance, SearchItem);
                var filters = GetSearchDocFilters(Profile_filter);
                // Its return value is unused, so only its effect on filters matters.
                FilterFunctions.ReplaceInRecentMattersScope(filters);
                UserQueryFilters = FilterFunctions.MergeFilters(AdvancedSearchFilters, Profile_filter);
                var profileFields = FilterFunctions.DocumentProfileFields();

                var documents = _agency.DocumentAgent.SearchDocuments(database, filters, Limit,
                    out var overflow, profileFields);
                // Read from the agent after the call, so it reflects the response to this search.
                ResponseAsJson = _agency.DocumentAgent.ResponseAsJson;
                Overflow = overflow;
                PopulateFilePickerItems(documents);
            }
            catch (Exception ex)
            {
                //handle errors
                Log.PublishException(ExceptionType.Error, ex, string.Empty);
            }
        }

        /// <summary>
        /// This method merge or prioritize the filters as per Search panel type.
        /// </summary>
        /// <param name="filter"> Search panel filters</param>
        /// <returns></returns>
        private Dictionary<string, object> GetSearchDocFilters(Dictionary<string, object> filter)
        {
            //Merging both the filters for Client picker search, Basic Search Panel
            if(SearchItem.SearchItemsSource == TabBarSearchItemsSource.BasicSearchPanel || SearchItem.SearchItemsSource == TabBarSearchItemsSource.Client)
            {
                // Basic and client searches return here, before AdvancedSearchFilters is touched.
                return FilterFunctions.ApplyScopeFilters(FilterFunctions.MergeFilters(SelectedFilters, filter), SearchItem, SelectedFilters);
            }
            //Prioritize the Email filter if it is selected in documents tab for advanced search
            if (SearchItem.SearchType == SearchType.Emails)
            {
                AdvancedSearchFilters["email_only"] = true;
            }
            //Remove Email Filter if selected in the Documents tab
            else if (AdvancedSearchFilters.ContainsKey("email_only")) {
                AdvancedSearchFilters.Remove("email_only");
            }
            //Prioritize the advanced search panel filters
            if (SearchItem.SearchItemsSource == TabBarSearchItemsSource.AdvancedSearchPanel)
            {
                return FilterFunctions.MergeFiltersPrioritizeAdvancedSearchFilters(SelectedFilters,AdvancedSearchFilters,SearchItem, filter);
            }

            return FilterFunctions.MergeFilters(SelectedFilters, filter);
        }
        /// <summary>
        /// Builds a new dictionary on each access, so changing the result has no lasting effect.
        /// </summary>
        public override Dictionary<string, string> AdvancedSearchKeyMapping => new Dictionary<string, string>
        {
            { "imProfileAuthor","author"},
            {"imProfileHasAttachment","has_attachment" },
            {"keyword","anywhere" }
        };
        public bool IncludeEmailFilter { get => AddEmailFilterOption(); }
        private bool AddEmailFilterOption()
        {
            // True for Emails and Docs_And_Emails; Documents gives false.
            return SearchItem.SearchType == SearchType.Emails || SearchItem.SearchType == SearchType.Docs_And_Emails;
        }
    }
}

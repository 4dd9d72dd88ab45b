/*
 * Builds and converts the filter settings of a file picker dialog. Factory methods produce each
 * view's default, non-removable, renamed and excluded filters, with BuildFilterProperty as the
 * shared constructor. Merge, transform and query methods turn selected filters, held as a
 * string-to-string[] dictionary, into object dictionaries and IWRestQuery parameters. Scope rules
 * drop or rewrite container_id and scope entries along the way. A second pipeline turns
 * advanced-search terms into server keys and values: terms are filtered by support, keys are
 * mapped per container, and date terms become _from/_to pairs of UTC timestamps. Most of these
 * methods edit the dictionaries they are passed in place, so the order of calls matters.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.AdvancedSearch.Controls;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using lordeTo.TextBox;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// Wrapper class for filter specific funcitons
    /// </summary>
    public static class FilterFunctions
    {
        /// <summary>
        /// Custom format used by GetISODateFormat; the T and Z letters are not DateTime format
        /// specifiers, so they are copied literally around the date and time parts.
        /// </summary>
        private const string DateFormat = "yyyy-MM-ddTHH:mm:ssZ";
        /// <summary>
        /// Upper bound written as-is into a _to key when an After date term gives no end date; it
        /// is never parsed or converted to UTC.
        /// </summary>
        private const string DefaultMaximumDate = "9999-12-30";
        /// <summary>
        /// Lower bound written as-is into a _from key when a Before date term gives no start date.
        /// </summary>
        private const string DefautMinimumDate = "1753-01-01";

        /// <summary>
        /// Common constructor for every default, non-removable and custom filter list below; each
        /// parameter is copied straight onto a new FilterProperty, and only the control property
        /// string is reshaped.
        /// </summary>
        public static IFilterProperty BuildFilterProperty(FilterType filterType, string columnName, bool isColumBased, string controlCenterProperty, FilteredColumnDataTypes columnDatatype, int order, FilterDataType filterDataType = FilterDataType.Undefined)
        {
            var filterProperty = new FilterProperty();
            filterProperty.FilterType = filterType;
            filterProperty.ColumnName = columnName;
            filterProperty.IsColumnBased = isColumBased;
            // A comma-separated property string becomes a trimmed array, so "a, b" gives
            // ["a","b"]; a string with no comma becomes a one-element array holding the string
            // unchanged, spaces included.
            filterProperty.ControlCenterProperty = controlCenterProperty.IndexOf(',', 0) != -1 ? controlCenterProperty.Split(',').Select(s => s.Trim()).ToArray() : new string[] { controlCenterProperty };
            filterProperty.FilterStructuralType = columnDatatype;
            filterProperty.Order = order;
            filterProperty.FilterDataType = filterDataType;
            return filterProperty;
        }

        /// <summary>
        /// Each Get...DefaultFilters method returns a new list on every call, so callers may add to
        /// or reorder their copy without affecting other views.
        /// </summary>
        internal static List<IFilterProperty> GetBrowseFoldersDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.Scope, FilePickerConstants.ScopeTitle, false, FilterMenuPanel.SCOPE, FilteredColumnDataTypes.SingleSelect, 2, FilterMenu.FilterDataType.String)};
            return items;
        }

        internal static List<IFilterProperty> GetCheckedOutDocumentsDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.FileType, FilePickerConstants.TypeTitle, false, FilterMenuPanel.TYPE, FilteredColumnDataTypes.SingleSelect, 12, FilterMenu.FilterDataType.String)};
            return items;
        }

        /// <summary>
        /// Returns a database to use for the dialog
        /// </summary>
        /// <param name="selectedFilters">The selected filters</param>
        /// <param name="serverInstance">The IWWeldaVoServer we're talking to</param>
        internal static string GetDatabaseFromFilters(Dictionary<string, string[]> selectedFilters, IWWeldaVoServer serverInstance, SearchItem searchItem = null)
        {
            // With a search item and a library filter, the choice is delegated to the
            // container-aware rules in GetDatabaseFromSelectedFilters. Without a search item, two
            // or more libraries yield an empty string, because no single database applies.
            if (searchItem != null && selectedFilters.ContainsKey(FilterMenuPanel.LIBRARIES))
            {
                return GetDatabaseFromSelectedFilters(selectedFilters, searchItem);
            }
            else if (selectedFilters.ContainsKey(FilterMenuPanel.LIBRARIES) && selectedFilters[FilterMenuPanel.LIBRARIES].Length > 1)
            {
                return string.Empty;
            }

            // The container database is used only when nothing at all is selected; any selected
            // filter, even one unrelated to libraries, sends control on to DefaultSelections.
            if (DrillingIntoWorkSpace(searchItem, selectedFilters))
            {
                return searchItem?.SelectedContainerDatabase;
            }

            // Fallback: the first server database when no library is selected, otherwise the first
            // selected library. With selected libraries ["B","C"] and a search item present, "B"
            // is returned.
            return DefaultSelections(selectedFilters, serverInstance);
        }

        private static bool DrillingIntoWorkSpace(SearchItem searchItem, Dictionary<string, string[]> selectedFilters)
        {
            // True only for a search item whose container database is set while the
            // selected-filter dictionary is empty.
            return searchItem != null && !string.IsNullOrEmpty(searchItem.SelectedContainerDatabase) && selectedFilters.Count == 0;
        }

        internal static List<IFilterProperty> GetBrowseWorkspaceDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.Scope, FilePickerConstants.ScopeTitle, false, FilterMenuPanel.SCOPE, FilteredColumnDataTypes.SingleSelect, 2, FilterMenu.FilterDataType.String)};
            return items;
        }

        private static string DefaultSelections(Dictionary<string, string[]> selectedFilters, IWWeldaVoServer serverInstance)
        {
            // Indexes Databases[0] and the first library directly, so the server must list at
            // least one database, and a library entry must hold at least one name.
            return !selectedFilters.ContainsKey(FilterMenuPanel.LIBRARIES) ? serverInstance.Databases[0] : selectedFilters[FilterMenuPanel.LIBRARIES][0];
        }

        /// <summary>
        /// Returns a database to use for the dialog when library filter is selected
        /// </summary>
        /// <param name="selectedFilters">The selected filters</param>
        private static string GetDatabaseFromSelectedFilters(Dictionary<string, string[]> selectedFilters, SearchItem searchItem)
        {
            // A workspace source with a container id always takes the container database, whatever
            // libraries are selected.
            if (searchItem.SearchItemsSource == TabBarSearchItemsSource.WorkSpace && !string.IsNullOrEmpty(searchItem.ContainerId))
            {
                return searchItem.SelectedContainerDatabase;
            }
            else if (selectedFilters[FilterMenuPanel.LIBRARIES].Length > 1 && searchItem.SearchItemsSource != TabBarSearchItemsSource.WorkSpace 
                && !ExcludedContainer(searchItem))
            {
                // Several libraries, a non-workspace source and a non-Clients search keep the
                // container database only when a scope is selected that is not the recent-matter
                // scope. Otherwise the result is empty, which means no single database. Example:
                // libraries ["A","B"], container database "C", scope ["X"] gives "C".
                return SelectedScopeIsNotCurrentWs(selectedFilters, searchItem) ? searchItem.SelectedContainerDatabase : string.Empty;
            }
            else if (!string.IsNullOrEmpty(searchItem.SelectedContainerDatabase) && SingleSelectedLibraryIsNotContainerDataBase(selectedFilters[FilterMenuPanel.LIBRARIES], searchItem.SelectedContainerDatabase))
            {
                // Reached when exactly one library is selected and it differs from a non-empty
                // container database, using a case-sensitive comparison. Example: library ["A"]
                // with container database "B" gives "A".
                return selectedFilters[FilterMenuPanel.LIBRARIES][0];
            }
            // Returns the container database, with null normalised to an empty string.
            return string.IsNullOrEmpty(searchItem.SelectedContainerDatabase) ? string.Empty : searchItem.SelectedContainerDatabase;
        }

        private static bool SelectedScopeIsNotCurrentWs(Dictionary<string, string[]> selectedFilters, SearchItem searchItem)
        {
            // Reads only the first scope value; a scope entry with an empty array would fail on
            // that index.
            return !string.IsNullOrEmpty(searchItem.SelectedContainerDatabase) && selectedFilters.ContainsKey(FilterMenuPanel.SCOPE) && selectedFilters[FilterMenuPanel.SCOPE][0] != FilterMenuPanel.RECENT_MATTER;
        }

        private static bool SingleSelectedLibraryIsNotContainerDataBase(string[] libraries, string selectedContainerDatabase)
        {
            // Callers reach this only after the library key is found; the Length test allows one
            // element, and index 0 is then read.
            return libraries.Length <= 1 && libraries[0] != selectedContainerDatabase;
        }

        private static bool ExcludedContainer(SearchItem searchItem)
        {
            // Clients searches are kept out of the multi-library container rule in
            // GetDatabaseFromSelectedFilters.
            return searchItem != null && searchItem.SearchType == SearchType.Clients;
        }

        /// <summary>
        /// Returnes a new IWRestQuery parse of the selected filters to include paramerters for Grid rest call
        /// </summary>
        /// <param name="selectedFilters">The selected filters</param>
        internal static IWRestQuery GetFilterQuery(Dictionary<string, string[]> selectedFilters)
        {
            // Turns selected filters into REST parameters: several values are joined with commas,
            // a single non-empty value is added as it is, and empty arrays or a lone empty string
            // add nothing. A null dictionary yields an empty query.
            IWRestQuery searchFilters = new WRestQuery();
            if (selectedFilters != null)
            {
                // The keys are copied to a list first, so the loop does not enumerate the
                // dictionary while reading from it.
                foreach (string key in selectedFilters.Select(f => f.Key).ToList())
                {
                    var selectedFilterVal = selectedFilters[key];
                    if (selectedFilterVal.Length > 1)
                    {
                        // Example: ["doc","xls"] becomes "doc,xls"; empty strings inside a
                        // multi-value array are kept, so ["a",""] becomes "a,".
                        searchFilters.Add(key, string.Join(",", selectedFilterVal));
                    }
                    else if (selectedFilterVal.Length == 1 && !string.IsNullOrEmpty(selectedFilterVal[0]))
                    {
                        searchFilters.Add(key, selectedFilterVal[0]);
                    }
                }
            }
            return searchFilters;
        }

      
        /// <summary>
        /// Folder view defaults: author and class are column based, and type is not.
        /// </summary>
        internal static List<IFilterProperty> GetFolderDefaultFilters()
        {
            var items = new List<IFilterProperty> {       
                BuildFilterProperty(FilterType.imProfileAuthor, FilePickerConstants.AuthorTitle, true, FilterMenuPanel.AUTHOR, FilteredColumnDataTypes.Lookup, 13, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.FileType, FilePickerConstants.TypeTitle, false, FilterMenuPanel.TYPE, FilteredColumnDataTypes.SingleSelect, 12, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.imProfileClass, FilePickerConstants.ClassTitle, true, FilterMenuPanel.CLASS, FilteredColumnDataTypes.Lookup, 6, FilterMenu.FilterDataType.String)
            };
            return items;
        }

        /// <summary>
        /// The recent clients, folders and workspaces views share a single activity-date filter of
        /// Date structural type; GetRecentDocumentDefaultFilters adds type and activity to it.
        /// </summary>
        internal static List<IFilterProperty> GetRecentClientDefaultFilters()
        {
            var items = new List<IFilterProperty> {       
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date)               
            };
            return items;
        }
        internal static List<IFilterProperty> GetRecentDocumentDefaultFilters()
        {
            var items = new List<IFilterProperty> {       
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date),            
                BuildFilterProperty(FilterType.FileType, FilePickerConstants.TypeTitle, false, FilterMenuPanel.TYPE, FilteredColumnDataTypes.SingleSelect, 12, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.Activities, FilePickerConstants.ActivityTitle, false, FilterMenuPanel.ACTIVITY, FilteredColumnDataTypes.Multiselect, 1, FilterMenu.FilterDataType.String),
            };
            return items;
        }
        internal static List<IFilterProperty> GetRecentFolderDefaultFilters()
        {
            var items = new List<IFilterProperty> {       
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date)         
            };
            return items;
        }

        /// <summary>
        /// Search documents defaults combine type, author and scope, matching the per-view
        /// factories above with the same order numbers.
        /// </summary>
        internal static List<IFilterProperty> GetSearchDocumentsDefaultFilters()
        {
            var items = new List<IFilterProperty> {       
                BuildFilterProperty(FilterType.FileType, FilePickerConstants.TypeTitle, false, FilterMenuPanel.TYPE, FilteredColumnDataTypes.SingleSelect, 12, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.imProfileAuthor, FilePickerConstants.AuthorTitle, true, FilterMenuPanel.AUTHOR, FilteredColumnDataTypes.Lookup, 13, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.Scope, FilePickerConstants.ScopeTitle, false, FilterMenuPanel.SCOPE, FilteredColumnDataTypes.SingleSelect, 2, FilterMenu.FilterDataType.String)
            };
            return items;
        }

        /// <summary>
        /// Applies scope filters based on the selected container and container contents filter type
        /// </summary>
        /// <param name="dictionary">Key Value pair Dictionary of selectedFilters</param>
        /// <param name="searchItem">The Container for the dialog</param>
        /// <param name="selectedFilters">The Container filters for the dialog</param>
        internal static Dictionary<string, object> ApplyScopeFilters(Dictionary<string, object> dictionary, SearchItem searchItem, Dictionary<string, string[]> selectedFilters)
        {
            // Mutates the caller's dictionary: scope and both subtree switches are removed before
            // the search item's own scope is applied by
            // FilePickerContainerCommon.UpdateScopeWithSearchItem.
            if (dictionary.ContainsKey(FilterMenuPanel.SCOPE))
            {
                dictionary.Remove(FilterMenuPanel.SCOPE);
            }
            if (dictionary.ContainsKey(FilterMenuPanel.FILTER_ID_INCLUDE_SUBTREE))
            {
                dictionary.Remove(FilterMenuPanel.FILTER_ID_INCLUDE_SUBTREE);
            }
            if (dictionary.ContainsKey(FilterMenuPanel.FILTER_ID_EXCLUDE_SUBTREE))
            {
                dictionary.Remove(FilterMenuPanel.FILTER_ID_EXCLUDE_SUBTREE);
            }
            // container_id is dropped only when it holds the same object as custom1; the values
            // are typed as object, so == here compares object references.
            if (dictionary.ContainsKey("container_id") && dictionary.ContainsKey("custom1") && dictionary["container_id"] == dictionary["custom1"])
            {
                dictionary.Remove("container_id");
            }
            return FilePickerContainerCommon.UpdateScopeWithSearchItem(dictionary, searchItem, selectedFilters);
        }

        /// <summary>
        /// Applies scope filters based on the selected container and container contents filter type
        /// </summary>
        /// <param name="dictionary">Key Value pair Dictionary of selectedFilters</param>
        internal static Dictionary<string, string[]> ApplyScopeFilters(Dictionary<string, string[]> dictionary)
        {
            // Mutates the input in place. The recent-matter scope removes container_id. A scope
            // value containing "!" replaces container_id with that scope value, e.g. scope ["X!Y"]
            // gives container_id ["X!Y"]. Exceptions are swallowed, so for example a scope entry
            // with no elements leaves the dictionary as it was.
            try
            {
                if (dictionary.ContainsKey(FilterMenuPanel.SCOPE))
                {
                    var scopeKey = dictionary[FilterMenuPanel.SCOPE][0];
                    // Only the first scope value is inspected; any further scope values are
                    // ignored.
                    if (scopeKey == FilterMenuPanel.RECENT_MATTER)
                    {
                        if (dictionary.ContainsKey("container_id"))
                        {
                            dictionary.Remove("container_id");
                        }
                    }
                    else if (scopeKey != null && scopeKey.Contains("!"))
                    {
                        // The existing key is removed before Add, because Dictionary.Add throws on
                        // a duplicate key.
                        dictionary = RemoveKeyIExistsDictionary(dictionary, "container_id");
                        dictionary.Add("container_id", new string[1] { scopeKey });
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Returns a new dictionary holding the entries whose value string is non-empty; the
            // caller's original dictionary has already been modified by the steps above.
            return dictionary.Where(d => !string.IsNullOrEmpty(d.Value.ToString()))
                             .ToDictionary(c => c.Key, d => d.Value);
        }

        /// <summary>
        /// Appends the key-value pairs of fileter and Dictionary<string, string[]>
        /// Order of Priority: selectedFilters
        /// </summary>
        /// <param name="selectedFilters">Key Value pair Dictionary of selectedFilters</param>
        /// <param name="filter">The Control Center Child Filter required for the view and view like Default, Saved and Plugin Views</param>
        internal static Dictionary<string, object> MergeFilters(Dictionary<string, string[]> selectedFilters, Dictionary<string, object> filter)
        {
            // Starts from a copy of the view filter without its null values, so the caller's
            // filter dictionary is left unchanged.
            var merged = AddFilterToDictionary(filter);
            foreach (var f in selectedFilters)
            {
                // Selected values win over view filter values with the same key, because they are
                // written after the copy. Example: filter type "doc" and selected type ["email"]
                // give type "email".
                var transformedValue = TransformFilterItem(f);
                
                if (transformedValue != null)
                {
                    // A selection whose values all convert to null, such as [""], leaves any
                    // existing view filter value in place rather than clearing it.
                    merged[f.Key] = transformedValue;
                }
            }
            return merged;
            
        }

        /// <summary>
        /// Appends the key-value pairs of basic filter and advanced filter
        /// Order of Priority: advanced Filters, selectedFilters and basicSearchFilters
        /// </summary>
        /// <param name="advancedSearchFilter">advancedSearch filters defined in the the IFilePickerContainer required for the view and view like Default, Saved and Plugin Views</param>
        /// <param name="basicSearchFilters">The Control Center Child Filter required for the view and view like Default, Saved and Plugin Views</param>
        internal static Dictionary<string, object> MergeFilters(Dictionary<string, object> advancedSearchFilter, Dictionary<string, object> basicSearchFilters)
        {
            // Basic filters are copied without their nulls, then every non-null advanced value
            // overwrites the basic value with the same key.
            var merged = AddFilterToDictionary(basicSearchFilters);
            foreach (var f in advancedSearchFilter)
            {
                if (f.Value != null)
                {
                    merged[f.Key] = f.Value;
                }
            }
            return merged;
        }

        /// <summary>
        /// Transforms the selected filters from Dictionary<string, string[]> to Dictionary<string, object>
        /// </summary>
        /// <param name="selectedFilters">Key Value pair Dictionary of selectedFilters</param>
        /// <returns>Dictionary<string, object> of selectedFilters</returns>
        internal static Dictionary<string, object> TransformFilters(Dictionary<string, string[]> selectedFilters)
        {
            // Builds a new dictionary; keys whose single value is empty are left out because
            // TransformFilterItem returns null for them.
            Dictionary<string, object> transformedFilters = new Dictionary<string, object>();

            foreach (var item in selectedFilters)
            {
                object convertedValue = TransformFilterItem(item);
                if (convertedValue != null)
                {
                    transformedFilters[item.Key] = convertedValue;
                }
            }

            return transformedFilters;
        }

        /// <summary>
        /// Converts "true" or "false", in any letter case, to bool, keeps other non-empty strings,
        /// and leaves nulls in place of empty ones. One element returns that object; several are
        /// joined with commas through ToString. Example: ["true","x"] gives "True,x", and ["true"]
        /// gives the bool true.
        /// </summary>
        private static object TransformFilterItem(KeyValuePair<string, string[]> item)
        {
            string[] values = item.Value;
            object[] processedValues = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                string value = values[i];
                if (bool.TryParse(value, out bool result))
                {
                    processedValues[i] = result;
                }
                else if (!string.IsNullOrEmpty(value))
                {
                    processedValues[i] = value;
                }
            }

            // Index 0 is read when exactly one value is present, so a zero-length value array must
            // not reach this method.
            return processedValues.Length > 1 ? string.Join(",",processedValues) : processedValues[0];
        }

        /// <summary>
        /// Appends the key-value pairs of fileter and Dictionary<string, string[]>
        /// Priortize Advanced key filters with selected filters and avoid duplicate keys(note for override if present)
        /// Order of Priority: advancedSearch
        /// </summary>
        /// <param name="selectedFilters">Key Value pair Dictionary of selectedFilters</param>
        /// <param name="advancedSearchFilter">The Control Center Child Filter required for the view and view like Default, Saved and Plugin Views</param>
        internal static Dictionary<string, object> MergeFiltersPrioritizeAdvancedSearchFilters(Dictionary<string, string[]> selectedFilters, Dictionary<string, object> advancedSearchFilters, SearchItem searchItem, Dictionary<string, object> filter)
        {
            // Starts from the non-null advanced filters. A Clients search adds exclude-emails as
            // the bool true through Add, so that key must not already be present in the advanced
            // filters.
            var merged = AddFilterToDictionary(advancedSearchFilters);
            if (searchItem.SearchType == SearchType.Clients)
            {
                merged.Add(FilterMenuPanel.EXCLUDE_EMAILS, true);
            }
            // Selected filters are converted as in TransformFilterItem and written after the
            // advanced ones, so on a shared key the selected value is the one kept.
            merged = AddSelectedFiltersAdvancedSearch(merged, selectedFilters);
            // For combined document and email searches, a non-empty name from the view filter is
            // copied to the subject key unless a subject is already set; the name key itself is
            // left in place.
            if (searchItem.SearchType == SearchType.Docs_And_Emails && filter.ContainsKey(FilterMenuPanel.NAME) && filter[FilterMenuPanel.NAME] is string value
            && !string.IsNullOrEmpty(value) && !merged.ContainsKey(FilterMenuPanel.SUBJECT))
            {
                merged.Add(FilterMenuPanel.SUBJECT, filter[FilterMenuPanel.NAME]);
            }
            return merged;
        }

        /// <summary>
        /// Mutates and returns the same merged dictionary; the value conversion follows
        /// TransformFilterItem, including bool parsing and comma joining.
        /// </summary>
        private static Dictionary<string, object> AddSelectedFiltersAdvancedSearch(Dictionary<string, object> merged, Dictionary<string, string[]> selectedFilters)
        {
            foreach (var f in selectedFilters)
            {
                var values = f.Value;
                var processedValues = new object[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    var value = values[i];
                    if (bool.TryParse(value, out bool result))
                    {
                        processedValues[i] = result;
                    }
                    else if (!string.IsNullOrEmpty(value))
                    {
                        processedValues[i] = value;
                    }
                }

                var transformedValue = processedValues.Length > 1? string.Join(",",processedValues) : processedValues[0];

                if (transformedValue != null)
                {
                    // The ContainsKey branch and the indexer both end with the selected value
                    // stored under f.Key; a null transformed value adds or changes nothing.
                    if (!merged.ContainsKey(f.Key))
                    {
                        merged.Add(f.Key, transformedValue);
                    }
                    else
                    {
                        merged[f.Key] = transformedValue;
                    }
                }
            }
            return merged;
        }

        /// <summary>
        /// Always returns a new dictionary, so each merge method works on a copy without null
        /// values and leaves its input untouched.
        /// </summary>
        private static Dictionary<string, object> AddFilterToDictionary(Dictionary<string, object> filter)
        {
            return filter.Where(f => f.Value != null).ToDictionary(k => k.Key, n => n.Value);
        }

        /// <summary>
        /// Mutates and returns the same dictionary instance; a key that is not present is a no-op.
        /// </summary>
        private static Dictionary<string, string[]> RemoveKeyIExistsDictionary(Dictionary<string, string[]> dictionary, string containerId)
        {
            if (dictionary.ContainsKey(containerId))
            {
                dictionary.Remove(containerId);
            }
            return dictionary;
        }

        /// <summary>
        /// Object-valued variant: a string array whose first element is non-empty is comma-joined.
        /// Any other value, including null, a scalar, or a string array with an empty first
        /// element, is added unchanged.
        /// </summary>
        public static IWRestQuery GetFilterQuery(Dictionary<string, object> filters)
        {
            IWRestQuery searchFilters = new WRestQuery();
            if (filters != null)
            {
                foreach (string key in filters.Select(f => f.Key).ToList())
                {
                    // stringArray[0] is read without a length check, so string-array values need
                    // at least one element.
                    if (filters[key] is string[] stringArray && !string.IsNullOrEmpty(stringArray[0]))
                    {
                        searchFilters.Add(key, string.Join(",", stringArray));
                    }
                    else
                    {
                        searchFilters.Add(key, filters[key]);
                    }
                }
            }
            return searchFilters;
        }

        /// <summary>
        /// Updates the dictionary with searchItem instance and selected filters
        /// </summary>
        /// <param name="selectedFilters">Key Value pair Dictionary of selectedFilters</param>
        /// <param name="searchItem">The Container for the dialog</param>
        internal static Dictionary<string, string[]> UpdateSelectedFiltersFromSearchItem(Dictionary<string, string[]> selectedFilters, SearchItem searchItem)
        {
            // Mutates and returns the caller's dictionary. The container id is added only when the
            // key is absent, so an explicit selection keeps priority over the search item.
            if (searchItem == null)
            {
                return selectedFilters;
            }

            if (!string.IsNullOrEmpty(searchItem.ContainerId) && !selectedFilters.ContainsKey(FilterMenuPanel.CONTAINER_ID))
            {
                selectedFilters[FilterMenuPanel.CONTAINER_ID] = new string[] { searchItem.ContainerId };
            }
            if (searchItem.SearchType == SearchType.Clients)
            {
                // Stored as the string "true"; TransformFilterItem and
                // AddSelectedFiltersAdvancedSearch later turn it into the bool true.
                selectedFilters[FilterMenuPanel.EXCLUDE_EMAILS] = new string[] { "true" };
            }
            // The limit is always overwritten with the search item's value, formatted with the
            // current culture by string.Format.
            selectedFilters[FilterMenuPanel.LIMIT] = new string[] { string.Format("{0}", searchItem.Limit) };

            return selectedFilters;
        }

        /// <summary>
        /// Documents defaults: activity, type and author. GetDocumetnsNonRemovableFilters marks
        /// activity alone as non-removable.
        /// </summary>
        internal static List<IFilterProperty> GetDocumentsDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.Activities, FilePickerConstants.ActivityTitle, false, FilterMenuPanel.ACTIVITY, FilteredColumnDataTypes.Multiselect, 1, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.FileType, FilePickerConstants.TypeTitle, false, FilterMenuPanel.TYPE, FilteredColumnDataTypes.SingleSelect, 12, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.imProfileAuthor, FilePickerConstants.AuthorTitle, true, FilterMenuPanel.AUTHOR, FilteredColumnDataTypes.Lookup, 13, FilterMenu.FilterDataType.String)
                };
            return items;
        }

        /// <summary>
        /// Recent emails defaults combine activity date, sender and attachment filters. The date
        /// entry here passes FilterDataType.String, while the other activity-date entries in this
        /// file pass Date.
        /// </summary>
        internal static List<IFilterProperty> GetRecentEmailsDefaultFilters()
        {
            var items = new List<IFilterProperty> {                
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true,FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.imProfileEmailFrom, FilePickerConstants.FromTitle, true, FilterMenuPanel.SENDER, FilteredColumnDataTypes.Lookup, 200, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.imProfileHasAttachment, FilePickerConstants.HasAttachmentTitle, true, FilterMenuPanel.HAS_ATTACHMENT, FilteredColumnDataTypes.SingleSelect, 200, FilterMenu.FilterDataType.Boolean),
            };
            return items;
        }
        /// <summary>
        /// Search emails defaults leave the sender filter's data type Undefined, for which
        /// ValidFilterDataType returns false.
        /// </summary>
        internal static List<IFilterProperty> GetSearchEmailsDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.imProfileEmailFrom, FilePickerConstants.FromTitle, true, FilterMenuPanel.SENDER, FilteredColumnDataTypes.Lookup, 200, FilterMenu.FilterDataType.Undefined),                
                BuildFilterProperty(FilterType.Scope, FilePickerConstants.ScopeTitle, false, FilterMenuPanel.SCOPE, FilteredColumnDataTypes.SingleSelect, 2, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.imProfileHasAttachment, FilePickerConstants.HasAttachmentTitle, true, FilterMenuPanel.HAS_ATTACHMENT, FilteredColumnDataTypes.SingleSelect, 200, FilterMenu.FilterDataType.Boolean),
            };
            return items;
        }

        /// <summary>
        /// Emails view defaults: sender, with String data type, and has-attachment, with Boolean
        /// data type.
        /// </summary>
        internal static List<IFilterProperty> GetEmailsDefaultFilters()
        {
            var items = new List<IFilterProperty> {                
                BuildFilterProperty(FilterType.imProfileEmailFrom, FilePickerConstants.FromTitle, true,FilterMenuPanel.SENDER, FilteredColumnDataTypes.Lookup, 200, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.imProfileHasAttachment, FilePickerConstants.HasAttachmentTitle, true, FilterMenuPanel.HAS_ATTACHMENT, FilteredColumnDataTypes.SingleSelect, 200, FilterMenu.FilterDataType.Boolean),
            };
            return items;
        }

        /// <summary>
        /// Recent workspace defaults hold the single activity-date filter that
        /// GetRecentWorkspaceNonRemovableFilters also lists.
        /// </summary>
        internal static List<IFilterProperty> GetRecentWorkSpaceDefaultFilters()
        {
            var items = new List<IFilterProperty> {       
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date)     
            };
            return items;
        }

        /// <summary>
        /// Browse clients, browse folders and browse workspace defaults each hold only the scope
        /// filter.
        /// </summary>
        internal static List<IFilterProperty> GetBrowseClientsDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.Scope, FilePickerConstants.ScopeTitle, false, FilterMenuPanel.SCOPE, FilteredColumnDataTypes.SingleSelect, 2, FilterMenu.FilterDataType.String)};
            return items;
        }

        /// <summary>
        /// My Favorites and My Matters each use their own FilterType under the shared type
        /// property, with order 200.
        /// </summary>
        internal static List<IFilterProperty> GetMyFavoritesDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.FavoriteTypes, FilePickerConstants.TypesTitle, true, FilterMenuPanel.TYPE, FilteredColumnDataTypes.SingleSelect, 200, FilterMenu.FilterDataType.String)};
            return items;
        }

        internal static List<IFilterProperty> GetMyMattersDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.MyMattersTypes, FilePickerConstants.TypesTitle, true, FilterMenuPanel.TYPE, FilteredColumnDataTypes.SingleSelect, 200, FilterMenu.FilterDataType.String)};
            return items;
        }
        

        /// <summary>
        /// Non-removable lists name the filters a view keeps. For recent documents they repeat the
        /// three default filters, in a different list order.
        /// </summary>
        internal static List<IFilterProperty> GetRecentDocumentNonRemovableFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date),
                BuildFilterProperty(FilterType.Activities, FilePickerConstants.ActivityTitle, false, FilterMenuPanel.ACTIVITY, FilteredColumnDataTypes.Multiselect, 1, FilterMenu.FilterDataType.String),
                BuildFilterProperty(FilterType.FileType, FilePickerConstants.TypeTitle, false, FilterMenuPanel.TYPE, FilteredColumnDataTypes.SingleSelect, 12, FilterMenu.FilterDataType.String),
            };
            return items;
        }

        internal static List<IFilterProperty> GetDocumetnsNonRemovableFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.Activities, FilePickerConstants.ActivityTitle, false, FilterMenuPanel.ACTIVITY , FilteredColumnDataTypes.Multiselect, 1, FilterMenu.FilterDataType.String),
            };
            return items;
        }

        /// <summary>
        /// Recent emails, workspaces, clients and folders each keep only the activity-date filter
        /// as non-removable.
        /// </summary>
        internal static List<IFilterProperty> GetRecentEmailsNonRemovable()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date),
            };
            return items;
        }

        internal static List<IFilterProperty> GetRecentWorkspaceNonRemovableFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date)
            };
            return items;
        }

        internal static List<IFilterProperty> GetRecentClientNonRemovableFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date),
            };
            return items;
        }

        internal static List<IFilterProperty> GetRecentFoldersNonRemovableFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.imProfileAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.Date, 2, FilterMenu.FilterDataType.Date),
            };
            return items;
        }

        /// <summary>
        /// Maps the name filter to the title caption; each view gets its own new dictionary per
        /// call.
        /// </summary>
        internal static Dictionary<FilterType, string> GetCheckedOutDocumentFilterSpecialName()
        {
            var filterNameMapping = new Dictionary<FilterType, string>
            {
                { FilterType.imProfileName, FilePickerConstants.TitleTitle },
            };
            return filterNameMapping;
        }

        internal static Dictionary<FilterType, string> GetDocumentsFilterSpecialName()
        {
            var filterNameMapping = new Dictionary<FilterType, string>
            {
                { FilterType.imProfileName, FilePickerConstants.TitleTitle },
            };
            return filterNameMapping;
        }

        internal static Dictionary<FilterType, string> GetRecentDocumentsFilterSpecialNames()
        {
            var filterNameMapping = new Dictionary<FilterType, string>
            {
                { FilterType.imProfileName, FilePickerConstants.TitleTitle },
            };
            return filterNameMapping;
        }


        internal static Dictionary<FilterType, string> GetSearchDocumentsFilterSpecialNames()
        {
            var filterNameMapping = new Dictionary<FilterType, string>
            {
                { FilterType.imProfileName, FilePickerConstants.TitleTitle },
            };
            return filterNameMapping;
        }

        /// <summary>
        /// Each excluded-filter getter returns a new set per call, so callers may change their
        /// copy.
        /// </summary>
        internal static HashSet<FilterType> GetMyFavoritesExcludedFilters()
        {
            var filters = new HashSet<FilterType>
            {
                FilterType.FileType
            };
            return filters;
        }

        /// <summary>
        /// Checked-out documents exclude the date, activity and description filters.
        /// </summary>
        internal static HashSet<FilterType> GetCheckedOutDocumentExcludedFilters()
        {
            var filters = new HashSet<FilterType>
            {
                FilterType.Date,
                FilterType.Activities,
                FilterType.imProfileDescription
            };
            return filters;
        }

        internal static HashSet<FilterType> GetMyMattersExcludedFilters()
        {
            var filters = new HashSet<FilterType>()
            {
                FilterType.Date,
                FilterType.Activities
            };
            return filters;
        }

        /// <summary>
        /// My Filed Emails exclude the date, activity and name filters.
        /// </summary>
        internal static HashSet<FilterType> GetMyFiledEmailsExcludedFilters()
        {
            var filters = new HashSet<FilterType>()
            {
                FilterType.Date,
                FilterType.Activities,
                FilterType.imProfileName

            };
            return filters;
        }

        internal static HashSet<FilterType> GetDocumentsExcludedFilters()
        {
            var filters = new HashSet<FilterType>
            {
                FilterType.imProfileDescription,
            };
            return filters;
        }

        internal static HashSet<FilterType> GetRecentDocumentsExcludedFilters()
        {
            var filters = new HashSet<FilterType>
            {
                FilterType.imProfileDescription,
            };
            return filters;
        }

        internal static HashSet<FilterType> GetSearchDocumentsExcludedFilters()
        {
            var filters = new HashSet<FilterType>
            {
                FilterType.imProfileDescription
            };
            return filters;
        }

        /// <summary>
        /// Filter shortcuts if both the library and filters match
        /// </summary>
        /// <param name="_listItems">List of IFilePickerItems to filter the shortcuts</param>
        /// <param name="selectedLibraries">Selected Libraries to filter Shortcuts based on TargetDatabase.</param>
        /// <param name="selectedFilters">Selected Filters like type to filter Shortcuts.</param>
        /// <returns>Array of shortcut IFilePickerItem items</returns>
        internal static IFilePickerItem[] FilterShortCutListItems(List<IFilePickerItem> _listItems, HashSet<string> selectedLibraries, Dictionary<string, string[]> selectedFilters)
        {
            // Keeps only items whose database, or the target database for a shortcut, is among the
            // selected libraries. The database is upper-cased to match the upper-cased set built
            // by GetSelectedLibraries. A null database never matches.
            var filePickerItems = new List<IFilePickerItem>();
            if (_listItems != null && _listItems.Count > 0)
            {
                foreach (IFilePickerItem item in _listItems)
                {
                    string itemDatabase;
                    if (item.WObject is IWObjectShortcut shortcut)
                    {
                        itemDatabase = shortcut.TargetDatabase;
                    }
                    else
                    {
                        itemDatabase = item.WObject.Database;
                    }
                    if (selectedLibraries.Contains(itemDatabase?.ToUpper()))
                    {
                        filePickerItems.Add(item);
                    }
                }
            }
            // The library-filtered list is then narrowed by the type filter in FilterMyFavorites.
            return FilterMyFavorites(filePickerItems, selectedFilters);
        }

        /// <summary>
        /// Filters My Favorites items based on the type filter.
        /// </summary>
        /// <param name="filePickerItems">List of IFilePickerItems to filter based on the type Filter.</param>
        /// <param name="selectedFilters">Selected Filters like type to filter My Favorites.</param>
        /// <returns>Filtered Items of My Favorites.</returns>
        private static IFilePickerItem[] FilterMyFavorites(List<IFilePickerItem> filePickerItems, Dictionary<string, string[]> selectedFilters)
        {
            // An empty selected-filter dictionary returns an empty array, not the unfiltered
            // items, so callers get nothing back unless at least one filter is selected.
            if (filePickerItems.Count == 0 || selectedFilters.Count == 0)
            {
                return new List<IFilePickerItem>().ToArray();
            }
            if (selectedFilters.ContainsKey(FilterMenuPanel.TYPE))
            {
                var selectedItem = selectedFilters[FilterMenuPanel.TYPE];
                // Only a first type value equal to the folders constant narrows the list, to
                // CFilePickerFolder instances; any other type keeps every item.
                if (selectedItem.Length > 0 && selectedItem[0] == FilterMenuPanel.FOLDERS)
                {
                    return filePickerItems.Where(f => f is CFilePickerFolder).ToArray();
                }
            }
            return filePickerItems.ToArray();
        }

        /// <summary>
        /// Library names are upper-cased so FilterShortCutListItems compares them without regard to
        /// case; duplicates collapse in the set.
        /// </summary>
        internal static HashSet<string> GetSelectedLibraries(Dictionary<string, string[]> selectedFilters)
        {
            var selectedLibraries = new HashSet<string>();
            if (selectedFilters.ContainsKey(FilterMenuPanel.LIBRARIES))
            {
                string[] libraries = selectedFilters[FilterMenuPanel.LIBRARIES];
                for (int index = 0; index < libraries.Length; index++)
                {
                    selectedLibraries.Add(libraries[index].ToUpper());
                }
            }
            return selectedLibraries;
        }

        /// <summary>
        /// Merges selected filters and paramerters for Grid rest call
        /// </summary>
        /// <param name="selectedFilters">The selected filters</param>
        /// <param name="wQuery">WRest query</param>
        internal static IWRestQuery AddSelectedFiltersToQuery(
            Dictionary<string, string[]> selectedFilters,
            IWRestQuery wQuery)
        {
            // A null query is replaced with a new one, so callers always receive a query object
            // back.
            if (wQuery is null)
            {
                wQuery = new WRestQuery();
            }

            if (selectedFilters.Count > 0)
            {
                foreach (var filter in selectedFilters)
                {
                    // Existing parameters for a selected key are removed first, so a selection
                    // replaces the query value, and an empty selection clears the parameter rather
                    // than keeping the old one.
                    if (wQuery.ContainsKey(filter.Key))
                    {
                        wQuery.Remove(filter.Key);
                    }

                    var filterItems = filter.Value;
                    if (filterItems != null && filterItems.Length > 1)
                    {
                        // Example: ["A","B"] becomes "A,B"; a single non-empty value is added as
                        // that string.
                        wQuery.Add(filter.Key, string.Join(",", filter.Value));
                    }
                    else if (filterItems != null && filterItems.Length == 1 && !string.IsNullOrEmpty(filter.Value[0]))
                    {
                        wQuery.Add(filter.Key, string.Join("", new string[] { filter.Value[0] }));
                    }
                }
            }
            // Scope clean-up runs after the merge so that it sees the final library, container and
            // scope parameters.
            return ApplyScopeFilter(wQuery);
        }

        /// <summary>
        /// Object-valued variant: arrays longer than one are comma-joined through ToString, while a
        /// one-element or empty array is added as the array object itself. A null value only
        /// removes the key.
        /// </summary>
        public static IWRestQuery AddSelectedFiltersToQuery(
            Dictionary<string, object> selectedFilters,
            IWRestQuery wQuery)
        {
            if (wQuery is null)
            {
                wQuery = new WRestQuery();
            }

            if (selectedFilters.Count > 0)
            {
                foreach (var filter in selectedFilters)
                {
                    if (wQuery.ContainsKey(filter.Key))
                    {
                        wQuery.Remove(filter.Key);
                    }

                    var filterValue = filter.Value;
                    if (filterValue is Array array && array.Length > 1)
                    {
                        wQuery.Add(filter.Key, string.Join(",", array.Cast<object>()));
                    }
                    else if(filterValue != null)
                    {
                        wQuery.Add(filter.Key, filterValue);
                    }
                }
            }
            return ApplyScopeFilter(wQuery);
        }

        /// <summary>
        /// Runs only when both library and container-id parameters are present. The scope parameter
        /// is then always removed, and container id is also dropped when the scope was the
        /// recent-matter scope.
        /// </summary>
        private static IWRestQuery ApplyScopeFilter(IWRestQuery wQuery)
        {
            if (wQuery.ContainsKey(FilterMenuPanel.LIBRARIES) && wQuery.ContainsKey(FilterMenuPanel.CONTAINER_ID))
            {
                // RemoveContainerId must run before the scope parameter is removed, because it
                // reads that parameter.
                if (RemoveContainerId(wQuery))
                {
                    wQuery.Remove(FilterMenuPanel.CONTAINER_ID);
                }

                if (wQuery.ContainsKey(FilterMenuPanel.SCOPE))
                {
                    wQuery.Remove(FilterMenuPanel.SCOPE);
                }
            }
            return wQuery;
        }

        /// <summary>
        /// True only when the scope parameter is a plain string equal to the recent-matter value; a
        /// string-array scope returns false.
        /// </summary>
        private static bool RemoveContainerId(IWRestQuery wQuery)
        {
            if (!wQuery.ContainsKey(FilterMenuPanel.SCOPE))
            {
                return false;
            }
            
            if (wQuery.ContainsKey(FilterMenuPanel.SCOPE) && wQuery.GetValue(FilterMenuPanel.SCOPE) is string wQueryValue)
            {
                return wQueryValue == FilterMenuPanel.RECENT_MATTER;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the library entry holds at least one name, so a single selected
        /// library also counts.
        /// </summary>
        internal static bool MultipleLibrariesSelected(Dictionary<string, string[]> selectedFilters)
        {
            return selectedFilters.ContainsKey(FilterMenuPanel.LIBRARIES) && selectedFilters[FilterMenuPanel.LIBRARIES].Length > 0;
        }

        /// <summary>
        /// Flattens the arrays in order into one array; empty arrays contribute nothing.
        /// </summary>
        internal static IWObject[] MergeArrayObject(List<IWObject[]> wObjects)
        {
            var result = new List<IWObject>();
            foreach (var wObject in wObjects)
            {
                if (wObject.Length != 0)
                {
                    result.AddRange(wObject);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// My Filed Emails have no removable defaults; their only filter is the extended activity
        /// date in GetMyFiledEmailsNonRemovable, with order 0.
        /// </summary>
        internal static List<IFilterProperty> GetMyFiledEmailsDefaultFilters()
        {
            return new List<IFilterProperty>();
        }

        internal static List<IFilterProperty> GetMyFiledEmailsNonRemovable()
        {
            var items = new List<IFilterProperty>
            {
                BuildFilterProperty(FilterType.ExtendedAccessTime, FilePickerConstants.DateTitle, true, FilterMenuPanel.ACTIVITY_DATE, FilteredColumnDataTypes.ExtendedDate, 0, FilterMenu.FilterDataType.Date)
            };
            return items;
        }

        /// <summary>
        /// Builds the key-value params for the AdvancedSearch filters.
        /// </summary>
        /// <param name="container">Picker container</param>
        /// <param name="searchCriteria">Advanced search terms</param>
        public static Dictionary<string, object> GetAdvancedSearchCriteria(IFilePickerContainer container, List<ISearchTerm> searchCriteria)
        {
            // Unsupported terms are dropped first, using the search item's search type; a
            // container that is not an IFilePickerSearch, or has no search item, yields an empty
            // list.
            searchCriteria = GetSupportedAdvancedSearchCriteria(searchCriteria, container);

            var aDvancedSearchCriteria = new Dictionary<string, object>();
            // AdvancedSearchKeyMapping builds a new dictionary on each access, so it is read once
            // here and reused for every term.
            var fnAdvancedSearchKeyMapping = AdvancedSearchKeyMapping;
            var containerAdvancedSearchKeyMapping = GetContainerAdvancedSearchKeyMapping(container);

            // GetSupportedAdvancedSearchCriteria returns a list rather than null, so an empty list
            // flows through the loop and gives the same empty result.
            if (searchCriteria == null)
            {
                return aDvancedSearchCriteria;
            }

            foreach (var searchTerm in searchCriteria)
            {
                // Date ids go through GetAdvancedDateFilterCriteria, which emits _from/_to pairs;
                // every other term becomes one key whose value is built by
                // GetAdvancedSearchFilterValue.
                if (!IsDateFilter(searchTerm))
                {
                    aDvancedSearchCriteria = GetAdvancedSearchKeyValues(aDvancedSearchCriteria, searchTerm, fnAdvancedSearchKeyMapping, containerAdvancedSearchKeyMapping, container);
                }
                else
                {
                    aDvancedSearchCriteria = GetAdvancedDateFilterCriteria(aDvancedSearchCriteria, searchTerm, fnAdvancedSearchKeyMapping, containerAdvancedSearchKeyMapping, container);
                }
            }

            return aDvancedSearchCriteria;
        }

        private static List<ISearchTerm> GetSupportedAdvancedSearchCriteria(List<ISearchTerm> searchCriteria, IFilePickerContainer container)
        {
            var result = new List<ISearchTerm>();
            IFilePickerSearch fpSearch = container as IFilePickerSearch;
            if (fpSearch != null && fpSearch.SearchItem != null && searchCriteria != null)
            {
                result.AddRange(searchCriteria.Where(searchTerm => AdvancedSearchViewModelFactory.IsSupportedAdvancedSearchCriteria(searchTerm.Id.ToString(), fpSearch.SearchItem.SearchType)));
            }
            return result;
        }

        /// <summary>
        /// Email searches in a search-documents container use the email key table. Other containers
        /// use their own table, or an empty table when theirs is null, which leaves only the
        /// general mapping in play.
        /// </summary>
        public static Dictionary<string, string> GetContainerAdvancedSearchKeyMapping(IFilePickerContainer container)
        {
            CFilePickerSearchDocuments cont = container as CFilePickerSearchDocuments;
            if (cont != null)
            {
                if (cont.SearchItem?.SearchType == SearchType.Emails)
                {
                    return EmailAdvancedSearchKeyMapping;
                }
            }
            return container.AdvancedSearchKeyMapping ?? new Dictionary<string, string>();
        }

        private static Dictionary<string, object> GetAdvancedSearchKeyValues(Dictionary<string, object> aDvancedSearchCriteria,
            ISearchTerm searchTerm,
            Dictionary<string, string> fnAdvancedSearchKeyMapping,
            Dictionary<string, string> containerAdvancedSearchKeyMapping,
            IFilePickerContainer container)
        {
            // The key is resolved first through the container table, then the general table, then
            // the raw id. Example: imProfileEmailFrom maps to custom13.
            var key = GetAdvancedSearchFilterKey(searchTerm, fnAdvancedSearchKeyMapping, containerAdvancedSearchKeyMapping);
            var searchVal = GetAdvancedSearchFilterValue(searchTerm, container);

            // Two terms that map to the same server key, such as imProfileCustom13 and
            // imProfileEmailFrom, are combined into one value by GetExistingKeyValues instead of
            // one overwriting the other.
            if (!aDvancedSearchCriteria.ContainsKey(key))
            {
                aDvancedSearchCriteria.Add(key, searchVal);
            }
            else
            {
                aDvancedSearchCriteria[key] = GetExistingKeyValues(aDvancedSearchCriteria, searchVal, key);
            }
            // Runs after each term, so browse-clients containers gain the match-type key once,
            // with any existing value left as it is.
            return UpdateContainerSpecialKeys(aDvancedSearchCriteria, container);
        }

        private static Dictionary<string, object> UpdateContainerSpecialKeys(Dictionary<string, object> aDvancedSearchCriteria, IFilePickerContainer container)
        {
            if (container is IFilePickerBrowseClients)
            {
                if (!aDvancedSearchCriteria.ContainsKey("query_match_type"))
                {
                    aDvancedSearchCriteria.Add("query_match_type", "contains");
                }
            }
            return aDvancedSearchCriteria;
        }

        /// <summary>
        /// Date verbs write a pair of keys: the mapped key plus _from and _to. Example:
        /// imProfileCreateDate becomes create_date_from and create_date_to. Values are parsed with
        /// the invariant culture as local time, and a term that does not parse adds nothing.
        /// </summary>
        private static Dictionary<string, object> GetAdvancedDateFilterCriteria(Dictionary<string, object> aDvancedSearchCriteria, ISearchTerm searchTerm, Dictionary<string,
            string> fnAdvancedSearchKeyMapping,
            Dictionary<string, string> containerAdvancedSearchKeyMapping,
            IFilePickerContainer container)
        {
            var key = GetAdvancedSearchFilterKey(searchTerm, fnAdvancedSearchKeyMapping, containerAdvancedSearchKeyMapping);
            const string From = "_from";
            const string To = "_to";
            switch (searchTerm.Verb)
            {
                // A single day covers the parsed date and the date one day later, so a whole-day
                // term spans local midnight to the next local midnight, both converted to UTC.
                case SearchVerb.On:
                    DateTime selDate;
                    if (DateTime.TryParse(searchTerm.Values[0].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out selDate))
                    {
                        // Dictionary.Add is used for both keys, so each mapped date key can be
                        // written once per criteria dictionary.
                        aDvancedSearchCriteria.Add(key + From, GetISODateFormat(selDate));
                        aDvancedSearchCriteria.Add(key + To, GetISODateFormat(selDate.AddDays(1)));
                    }
                    break;
                // After keeps the parsed date as the start and uses the fixed maximum constant,
                // without conversion, as the end.
                case SearchVerb.After:
                    DateTime toDate;
                    if (DateTime.TryParse(searchTerm.Values[0].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out toDate))
                    {
                        aDvancedSearchCriteria.Add(key + From, GetISODateFormat(toDate));
                        aDvancedSearchCriteria.Add(key + To, DefaultMaximumDate);
                    }
                    break;
                // Before puts the parsed date in _to and the fixed minimum constant in _from.
                case SearchVerb.Before:
                    DateTime fromDate;
                    if (DateTime.TryParse(searchTerm.Values[0].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out fromDate))
                    {
                        aDvancedSearchCriteria.Add(key + To, GetISODateFormat(fromDate));
                        aDvancedSearchCriteria.Add(key + From, DefautMinimumDate);
                    }
                    break;
                case SearchVerb.Between:
                    DateTime fromDateVal, ToDateVal;
                    // Both values must exist and parse; if either fails, no keys are added for
                    // this term.
                    if (searchTerm.Values.Count > 1 && DateTime.TryParse(searchTerm.Values[0].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out fromDateVal) &&
                        DateTime.TryParse(searchTerm.Values[1].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out ToDateVal))
                    {
                        aDvancedSearchCriteria.Add(key + From, GetISODateFormat(fromDateVal));
                        // One day is added to the end date, so the whole last day falls inside the
                        // range.
                        aDvancedSearchCriteria.Add(key + To, GetISODateFormat(ToDateVal.AddDays(1)));
                    }
                    break;
                // Relative verbs such as Today and LastNDays, and any other verb on a date field,
                // fall back to the single-key path.
                default:
                    aDvancedSearchCriteria = GetAdvancedSearchKeyValues(aDvancedSearchCriteria, searchTerm, fnAdvancedSearchKeyMapping, containerAdvancedSearchKeyMapping, container);
                    break;
            }
            return aDvancedSearchCriteria;
        }

        /// <summary>
        /// Converts to UTC before formatting, so a local time parsed with AssumeLocal is shifted by
        /// the local offset.
        /// </summary>
        private static string GetISODateFormat(DateTime selDate)
        {
            return selDate.ToUniversalTime().ToString(DateFormat);
        }

        /// <summary>
        /// Only string ids are checked, and they must match the date set exactly, in letter case
        /// too.
        /// </summary>
        private static bool IsDateFilter(ISearchTerm searchTerm)
        {
            return searchTerm.Id is string id && AdvancedSearchDateFilters.Contains(id);
        }

        /// <summary>
        /// Puts the new value first, then the existing value, or each element of an existing array,
        /// and joins them with spaces. Example: existing "smith" plus new "jones" gives "jones
        /// smith".
        /// </summary>
        private static object GetExistingKeyValues(Dictionary<string, object> aDvancedSearchCriteria, object searchVal, string key)
        {
            var searchValues = new List<object>() { searchVal };
            object val = aDvancedSearchCriteria[key];
            if (val is Array vals)
            {
                foreach (var s in vals)
                {
                    searchValues.Add(s);
                }
            }
            else
            {
                searchValues.Add(val);
            }
            return string.Join(" ", searchValues.ToArray());
        }

        /// <summary>
        /// Builds the server value for one term from its verb and values. None returns the first
        /// value object unchanged, or null when there are no values. A verb without a case returns
        /// an empty string.
        /// </summary>
        private static object GetAdvancedSearchFilterValue(ISearchTerm searchTerm, IFilePickerContainer container)
        {
            const string RangeSeperator = "-";
            const string YesterDayValue = "-1:-1d";
            const string LastSevenDays = "-6:0d";
            const string LastThirtyDaysValue = "-29:0d";
            const string TodayValue = "0:0d";
            var searchPhrase = new StringBuilder();

            const string GreaterThanOperator = ">";
            const string LessThanOperator = "<";
            switch (searchTerm.Verb)
            {
                // This is the only branch that can return a non-string value.
                case SearchVerb.None:
                    return searchTerm.Values.FirstOrDefault();
                case SearchVerb.Contains:
                    searchPhrase = GetContainsFilterValues(searchTerm, container);
                    break;
                case SearchVerb.Is:
                    searchPhrase = GetIsFilterValues(searchTerm);
                    break;
                case SearchVerb.ExactlyMatch:
                    searchPhrase = GetConstainsExactlyFilterValues(searchTerm, container);
                    break;
                // All values are concatenated with no separator inside NOT(...); ["draft"] gives
                // "NOT(draft)".
                case SearchVerb.NotContains:
                    searchPhrase.Append("NOT(");
                    for (int i = 0; i < searchTerm.Values.Count; i++)
                    {
                        searchPhrase.Append(searchTerm.Values[i]);
                    }
                    searchPhrase.Append(")");
                    break;
                // Reads exactly two values and joins them with a hyphen: 10 and 20 give "10-20".
                case SearchVerb.Between:
                    searchPhrase.Append(searchTerm.Values[0]);
                    searchPhrase.Append(RangeSeperator);
                    searchPhrase.Append(searchTerm.Values[1]);
                    break;
                // Only the first value is used, after the operator: ">5" or "<5".
                case SearchVerb.GreaterThan:
                    searchPhrase.Append(GreaterThanOperator);
                    searchPhrase.Append(searchTerm.Values[0]);
                    break;
                case SearchVerb.LessThan:
                    searchPhrase.Append(LessThanOperator);
                    searchPhrase.Append(searchTerm.Values[0]);
                    break;
                // Values are comma-separated: ["a","b","c"] gives "a,b,c".
                case SearchVerb.MultipleValues:
                case SearchVerb.IsOneOf:
                    searchPhrase = GetMultiValueFilterValues(searchTerm);
                    break;
                // The relative-day verbs write fixed tokens chosen by verb; the search values are
                // ignored.
                case SearchVerb.Today:
                    searchPhrase.Append(TodayValue);
                    break;
                case SearchVerb.Yesterday:
                    searchPhrase.Append(YesterDayValue);
                    break;
                case SearchVerb.Last7Days:
                    searchPhrase.Append(LastSevenDays);
                    break;
                case SearchVerb.Last30Days:
                    searchPhrase.Append(LastThirtyDaysValue);
                    break;
            }
            return searchPhrase.ToString();
        }

        /// <summary>
        /// Browse-folders containers get the values as plain text. Other containers get them
        /// concatenated and wrapped in double quotes, e.g. ["memo"] becomes "\"memo\"".
        /// </summary>
        private static StringBuilder GetConstainsExactlyFilterValues(ISearchTerm searchTerm, IFilePickerContainer container)
        {
            var searchPhrase = new StringBuilder();
            if (IsBrowseFolder(container))
            {
                searchPhrase = GetSearchTermValues(searchTerm);
            }
            else
            {
                searchPhrase.Append('"');
                for (int i = 0; i < searchTerm.Values.Count; i++)
                {
                    searchPhrase.Append(searchTerm.Values[i]);
                }
                searchPhrase.Append('"');
            }

            return searchPhrase;
        }

        private static bool IsBrowseFolder(IFilePickerContainer container)
        {
            return container is IFilePickerBrowseFolders;
        }

        /// <summary>
        /// Browse-folders containers wrap the values in asterisks; every other container passes
        /// them through unchanged.
        /// </summary>
        private static StringBuilder GetContainsFilterValues(ISearchTerm searchTerm, IFilePickerContainer container)
        {
            StringBuilder searchPhrase;
            if (IsBrowseFolder(container))
            {
                searchPhrase = GetSearchFoldersSearchTermValues(searchTerm);
            }
            else
            {
                searchPhrase = GetSearchTermValues(searchTerm);
            }
            return searchPhrase;
        }

        /// <summary>
        /// Values are concatenated and surrounded by asterisks: ["plan"] gives "*plan*".
        /// </summary>
        private static StringBuilder GetSearchFoldersSearchTermValues(ISearchTerm searchTerm)
        {
            var searchPhrase = new StringBuilder();
            const string Cross = "*";
            searchPhrase.Append(Cross);
            for (int i = 0; i < searchTerm.Values.Count; i++)
            {
                searchPhrase.Append(searchTerm.Values[i]);
            }
            searchPhrase.Append(Cross);
            return searchPhrase;
        }

        /// <summary>
        /// Adds a comma before every value except the first.
        /// </summary>
        private static StringBuilder GetMultiValueFilterValues(ISearchTerm searchTerm)
        {
            var searchPhrase = new StringBuilder();
            for (int i = 0; i < searchTerm.Values.Count; i++)
            {
                if (i != 0 && i <= searchTerm.Values.Count - 1)
                {
                    searchPhrase.Append(",");
                }
                searchPhrase.Append(searchTerm.Values[i]);
            }
            return searchPhrase;
        }

        private static StringBuilder GetIsFilterValues(ISearchTerm searchTerm)
        {
            return GetSearchTermValues(searchTerm);
        }

        /// <summary>
        /// Concatenates all values with no separator; ["a","b"] gives "ab".
        /// </summary>
        private static StringBuilder GetSearchTermValues(ISearchTerm searchTerm)
        {
            var searchPhrase = new StringBuilder();
            for (int i = 0; i < searchTerm.Values.Count; i++)
            {
                searchPhrase.Append(searchTerm.Values[i]);
            }
            return searchPhrase;
        }

        /// <summary>
        /// The container table takes priority over the general table when both hold the id; a
        /// non-string id, or one in neither table, is used through its ToString.
        /// </summary>
        private static string GetAdvancedSearchFilterKey(ISearchTerm searchTerm, Dictionary<string, string> fnAdvancedSearchKeyMapping, Dictionary<string, string> containerAdvancedSearchKeyMapping)
        {
            if (searchTerm.Id is string key && containerAdvancedSearchKeyMapping.ContainsKey(key))
            {
                return containerAdvancedSearchKeyMapping[key];
            }
            if (searchTerm.Id is string key2 && fnAdvancedSearchKeyMapping.ContainsKey(key2))
            {
                return fnAdvancedSearchKeyMapping[key2];
            }
            return searchTerm.Id.ToString();
        }

        /// <summary>
        /// Ids that IsDateFilter routes to the _from/_to path; a new set is built on each access.
        /// </summary>
        private static HashSet<string> AdvancedSearchDateFilters => new HashSet<string>
        {
            "imProfileCreateDate",
            "imProfileCustom21",
            "imProfileCustom22",
            "imProfileCustom23",
            "imProfileCustom24",
            "imProfileEditDate",
            "imProfileEmailReceivedDate",
            "imProfileEmailSendTime"
        };

        /// <summary>
        /// General table from profile field ids to server keys. Several ids share a target, such as
        /// the email recipient fields and custom13 to custom16, so their terms combine in
        /// GetExistingKeyValues. A new dictionary is built on each access.
        /// </summary>
        private static Dictionary<string, string> AdvancedSearchKeyMapping => new Dictionary<string, string>
        {
            { "imProfileName", "name" },
            { "imProfileDocNum", "document_number" },
            { "imProfileDescription", "name_comments" },
            { "imProfileCheckedOut", "checked_out" },
            { "imProfileCreateDate", "create_date" },
            { "imProfileCustom25", "custom25" },
            { "imProfileCustom26", "custom26" },
            { "imProfileCustom27", "custom27" },
            { "imProfileArchived", "is_archived" },
            { "imProfileDeclared", "is_declared" },
            { "imProfileIsRelated", "is_related" },
            { "imProfileCustom28", "custom28" },
            { "imProfileCustom3", "custom3" },
            { "imProfileCustom17", "custom17" },
            { "imProfileCustom18", "custom18" },
            { "imProfileCustom19", "custom19" },
            { "imProfileCustom20", "custom20" },
            { "imProfileVersion", "document_version" },
            { "imProfileAuthorDescription", "author_description" },
            { "imProfileCustom16", "custom16" },
            { "imProfileEmailBcc", "custom16" },
            { "imProfileCustom15", "custom15" },
            { "imProfileEmailCc", "custom15" },
            { "imProfileSubClassDescription", "subclass_description" },
            { "imProfileCheckoutLocation", "checkout_location" },
            { "imProfileComment", "comments" },
            { "imProfileClassDescription", "class_description" },
            { "imProfileCustom1Description", "custom1_description" },
            { "imProfileCustom2Description", "custom2_description" },
            { "imProfileCustom3Description", "custom3_description" },
            { "imProfileCustom4Description", "custom4_description" },
            { "imProfileCustom5Description", "custom5_description" },
            { "imProfileCustom6Description", "custom6_description" },
            { "imProfileCustom7Description", "custom7_description" },
            { "imProfileCustom8Description", "custom8_description" },
            { "imProfileCustom9Description", "custom9_description" },
            { "imProfileCustom10Description", "custom10_description" },
            { "imProfileCustom11Description", "custom11_description" },
            { "imProfileCustom12Description", "custom12_description" },
            { "imProfileCustom21", "custom21" },
            { "imProfileCustom22", "custom22" },
            { "imProfileCustom23", "custom23" },
            { "imProfileCustom24", "custom24" },
            { "imProfileEditDate", "edit_date" },
            { "imProfileEmailReceivedDate", "received_date" },
            { "imProfileEmailSendTime", "sent_date" },
            { "imProfileCustom14", "custom14" },
            { "imProfileEmailTo", "custom14" },
            { "imProfileCustom13", "custom13" },
            { "imProfileEmailFrom", "custom13" },
            { "imProfileClass", "class" },
            { "imProfileSubClass", "subclass" },
            { "imProfileCustom1", "custom1" },
            { "imProfileCustom2", "custom2" },
            { "imProfileCustom29", "custom29" },
            { "imProfileCustom30", "custom30" },
            { "imProfileCustom4", "custom4" },
            { "imProfileCustom5", "custom5" },
            { "imProfileCustom8", "custom8" },
            { "imProfileCustom9", "custom9" },
            { "imProfileCustom6", "custom6" },
            { "imProfileCustom7", "custom7" },
            { "imProfileCustom10", "custom10" },
            { "imProfileCustom11", "custom11" },
            { "imProfileCustom12", "custom12" },
            { "imProfileType", "type" },
            { "imProfileLastUser", "last_user" },
            { "imProfileOperator", "operator" },
            { "imProfileOwner", "owner" }
        };

        /// <summary>
        /// Used only for email searches in search-documents containers, where the name term maps to
        /// subject. This table replaces the container's own table instead of adding to it.
        /// </summary>
        private static Dictionary<string, string> EmailAdvancedSearchKeyMapping => new Dictionary<string, string>
        {
            { "imProfileAuthor", "author" },
            { "imProfileHasAttachment", "has_attachment" },
            { "imProfileName", "subject" }
        };

        /// <summary>
        /// Returns the keys of the document profile mapping, leaving out the names in
        /// InvalidDocumentColumns; the list is rebuilt on each call.
        /// </summary>
        public static List<string> DocumentProfileFields()
        {
            return weldaVo.iwObjects.MasterProfileMapping.SDocumentProfileMapping.Where(item => !InvalidDocumentColumns.Contains(item.Key)).Select(item => item.Key).ToList();
        }

        /// <summary>
        /// Rebuilt on each access, so the Where lambda in DocumentProfileFields creates one new
        /// list per profile key.
        /// </summary>
        private static List<string> InvalidDocumentColumns => new List<string>()
        {
            "owner"
            , "owner_description"
            , "description"
        };

        /// <summary>
        /// Text-sourced filter types; unlike the getters above, this is one static instance, so
        /// every user sees the same set.
        /// </summary>
        internal static readonly HashSet<FilterType> TextSourceFilters = new HashSet<FilterType>
        {
            FilterType.imProfileCustom13,
            FilterType.imProfileCustom14,
            FilterType.imProfileCustom15,
            FilterType.imProfileCustom16,
            FilterType.imProfileCustom17,
            FilterType.imProfileCustom18,
            FilterType.imProfileCustom19,
            FilterType.imProfileCustom20,
            FilterType.imProfileEmailFrom,
            FilterType.imProfileEmailTo,
            FilterType.imProfileEmailCc,
            FilterType.imProfileEmailBcc,
            FilterType.imProfileDescription
        };

        /// <summary>
        /// Follows RootFilterViewModel links to the top one. Example: C, whose root is B, whose
        /// root is A, gives A. An item with no root returns itself.
        /// </summary>
        public static FilterMenuItemViewModel GetRootViewModel(FilterMenuItemViewModel menuItem)
        {
            FilterMenuItemViewModel rootFilterViewModel = menuItem.RootFilterViewModel;
            while (rootFilterViewModel?.RootFilterViewModel != null)
            {
                rootFilterViewModel = rootFilterViewModel.RootFilterViewModel;
            }
            return rootFilterViewModel ?? menuItem;
        }

        /// <summary>
        /// Boolean accepts "true" or "false" in any letter case; Int uses int.TryParse; Date parses
        /// with the current UI culture. String is always valid, and Undefined or any other type is
        /// invalid.
        /// </summary>
        internal static bool ValidFilterDataType(FilterDataType filterDataType, string weldaVoComboBoxText)
        {
            bool isValid = false;
            try
            {
                switch (filterDataType)
                {
                    case FilterDataType.Boolean:
                        isValid = bool.TryParse(weldaVoComboBoxText, out var _);
                        break;
                    case FilterDataType.String:
                        isValid = true;
                        break;
                    case FilterDataType.Int:
                        isValid = int.TryParse(weldaVoComboBoxText, out var _);
                        break;
                    case FilterDataType.Date:
                        isValid = DateTime.TryParse(weldaVoComboBoxText, CultureInfo.CurrentUICulture, DateTimeStyles.None, out var _);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception x)
            {
                // Any exception is logged and leaves the result false.
                Log.Debug(x.Message, 0);
            }

            return isValid;
        }

        /// <summary>
        /// Client workspace defaults: email and attachment flags with Boolean data type, plus a
        /// sender lookup whose data type is Undefined.
        /// </summary>
        internal static List<IFilterProperty> GetClientWorkspaceDefaultFilters()
        {
            var items = new List<IFilterProperty> {
                BuildFilterProperty(FilterType.imProfileEmail, FilePickerConstants.EmailFilter, true, FilterMenuPanel.EMAIL, FilteredColumnDataTypes.SingleSelect, 200, FilterMenu.FilterDataType.Boolean),
                BuildFilterProperty(FilterType.Sender, FilePickerConstants.SenderTitle, true, FilterMenuPanel.SENDER, FilteredColumnDataTypes.Lookup, 200, FilterMenu.FilterDataType.Undefined),
                BuildFilterProperty(FilterType.imProfileHasAttachment, FilePickerConstants.HasAttachmentTitle, true, FilterMenuPanel.HAS_ATTACHMENT, FilteredColumnDataTypes.SingleSelect, 200, FilterMenu.FilterDataType.Boolean),
            };
            return items;
        }

        /// <summary>
        /// Returns WRestQuery as a dictionary of user queries
        /// </summary>
        /// <param name="filters">The selected filters as WRest Query</param>
        internal static Dictionary<string, object> AddWRestQueryToUserQueryFilters(IWRestQuery filters)
        {
            // Copies the query into a new dictionary; if a key were to appear more than once, the
            // first value seen would be kept.
            Dictionary<string, object> searchFilters = new Dictionary<string, object>();
            foreach (var filter in filters)
            {
                if (!searchFilters.ContainsKey(filter.Key))
                {
                    searchFilters.Add(filter.Key, filter.Value);
                }
            }
            return searchFilters;
        }

        /// <summary>
        /// Empty text is always invalid. For non-Int types any other text passes; Int needs text
        /// that int.TryParse accepts, so "12" passes and "abc" fails.
        /// </summary>
        internal static bool IsValidTextInput(FilterDataType filterDataType, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return filterDataType != FilterDataType.Int || int.TryParse(text, out var _);
        }

        /// <summary>
        /// Returns the box text unchanged, or an empty string when the item has text-source search
        /// text and the text is invalid for its root's data type. Example: a root of type Int with
        /// text "abc" gives "".
        /// </summary>
        internal static string ValidateTextSourceSearchText(weldaVoTextBox textBox)
        {
            var searchString = textBox.Text;
            if (textBox.DataContext is FilterMenuItemViewModel filterMenuItem && !string.IsNullOrEmpty(filterMenuItem.TextSourceSearchText) && !IsValidTextInput(GetRootViewModel(filterMenuItem).FilterDataType, textBox.Text))
            {
                searchString = string.Empty;
            }
            return searchString;
        }

        /// <summary>
        /// Updates filter of recent matters, hence all place controller not required on scope filter.
        /// </summary>        
        internal static void ReplaceInRecentMattersScope(Dictionary<string, object> filters)
        {
            // Checks every value, not only the scope entry, against the recent-matter value; when
            // none matches, the dictionary is left untouched.
            if(!filters.ContainsValue(FilterMenuPanel.RECENT_MATTER)) return;

            // Mutates the caller's dictionary, replacing the scope entry with the personalized
            // flag set to the bool true.
            filters.Remove(FilterMenuPanel.SCOPE);
            filters[FilterMenuPanel.PERSONALIZED] = true;       
        }

        /// <summary>
        /// Lower-cases the enum name and drops its first nine characters, the length of imProfile:
        /// imProfileCustom7 gives "custom7". Names shorter than nine characters make Substring
        /// throw.
        /// </summary>
        public static string GetCustomName(FilterType filterType)
        {
            return filterType.ToString().ToLower().Substring("imProfile".Length);
        }

        /// <summary>
        /// Maps lookup field names to their description fields, case-sensitively with the default
        /// string comparer; GetLookupFilterDescription reads it.
        /// </summary>
        private static readonly Dictionary<string, string> LookupFilterDescriptionMapping = new Dictionary<string, string>
        {
            { "author", "author_description" },
            { "class", "class_description" },
            { "subclass", "subclass_description" },
            { "custom1", "custom1_description" },
            { "custom2", "custom2_description" },
            { "custom3", "custom3_description" },
            { "custom4", "custom4_description" },
            { "custom5", "custom5_description" },
            { "custom6", "custom6_description" },
            { "custom7", "custom7_description" },
            { "custom8", "custom8_description" },
            { "custom9", "custom9_description" },
            { "custom10", "custom10_description" },
            { "custom11", "custom11_description" },
            { "custom12", "custom12_description" },
            { "custom13", "custom13_description" },
            { "custom14", "custom14_description" },
            { "custom15", "custom15_description" },
            { "custom16", "custom16_description" },
            { "custom17", "custom17_description" },
            { "custom18", "custom18_description" },
            { "custom19", "custom19_description" },
            { "custom20", "custom20_description" },
            { "custom21", "custom21_description" },
            { "custom22", "custom22_description" },
            { "custom23", "custom23_description" },
            { "custom24", "custom24_description" },
            { "custom25", "custom25_description" },
            { "custom26", "custom26_description" },
            { "custom27", "custom27_description" },
            { "custom28", "custom28_description" },
            { "custom29", "custom29_description" },
            { "custom30", "custom30_description" },
            { "operator", "operator_description" },
            { "sender", "sender_description" },
            { "last_user", "last_user_description" },
            { "owner", "owner_description" },
            { "user", "user_description" },
        };

        /// <summary>
        /// Gets the lookup filter description mapping associated with a profile field.
        /// </summary>
        /// <param name="val">The profile field name, e.g., "author", "custom1", etc.</param>
        /// <returns>The lookup filter description mapping string, or the original profile field name if no mapping is found.</returns>
        internal static string GetLookupFilterDescription(string val)
        {
            // A name that is not mapped is returned unchanged: "custom7" gives
            // "custom7_description", while "name" stays "name".
            return LookupFilterDescriptionMapping.TryGetValue(val, out string correspondingValue) 
                ? correspondingValue 
                : val;
        }
    }
}

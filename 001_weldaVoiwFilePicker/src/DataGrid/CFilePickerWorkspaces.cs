/*
 * Runs a workspace search for the file picker and stores the resulting workspaces as list items.
 * GetChildren builds a profile filter from the given keyword, from prefixes typed into the search
 * text, or from the client container. GetFiltersForWsSearch then merges it with the selected or
 * advanced-search filters according to where the search came from. SearchWorkspaces is called with
 * every mapped profile field. All inputs come from a WorkspaceConstructorParameters-style object
 * whose reference is kept, so each call to GetChildren reads its current values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.FilterMenu;

namespace weldaVo.iwFilePicker.DataGrid
{
    public class CFilePickerWorkspaces : CFilePickerContainer , IFilePickerWorkspaces
    {

        private readonly IWorkspaceConstructorParameters workspaceConstructorParameters;
        private readonly string _customTable;
        public override string ImageKey { get; set; } = "imSearchWorkspaces";

        public CFilePickerWorkspaces(IWorkspaceConstructorParameters constructorParameters)
        {
            workspaceConstructorParameters = constructorParameters;
            // The custom metadata field is read once, at construction, and becomes the filter key
            // for client searches.
            _customTable = new FilePickerConfiguration().CustomTabMetadataField;
        }
        public override string Name { get { return ""; } set { } }

        /// <summary>
        /// Maps a keyword name to a server filter name. Any other keyword gives "", which is then
        /// added to the profile filter as an empty key.
        /// </summary>
        protected string GetMappedSearchParam(string sKeyword)
        {
            string sMappedParam = "";
            switch (sKeyword)
            {
                case "title":
                    sMappedParam = "name";
                    break;
                case "owner":
                    sMappedParam = "owner";
                    break;
                case "description":
                    sMappedParam = "description";
                    break;
                case "keyword":
                    sMappedParam = "file_target";
                    break;

            }
            return sMappedParam;
        }

        public override void GetChildren()
        {
            try
            {
                var wsAgent = workspaceConstructorParameters.WRestAgency.WorkspaceAgent;
                Dictionary<string, object> profile_filter = new Dictionary<string, object>();
                
                if (!string.IsNullOrEmpty(workspaceConstructorParameters.SearchKeyword))
                {
                    // With a keyword given, the whole SearchText is the value, and no prefix
                    // parsing takes place.
                    profile_filter.Add(GetMappedSearchParam(workspaceConstructorParameters.SearchKeyword), workspaceConstructorParameters.SearchText);
                }
                else if (!string.IsNullOrEmpty(workspaceConstructorParameters.SearchText) 
                    && !string.IsNullOrEmpty(workspaceConstructorParameters.SearchText.Substring(workspaceConstructorParameters.SearchText.IndexOf(':') +1)))
                {
                    Dictionary<string, string> dict = new Dictionary<string, string>();
                    dict.Add("title:", "name");
                    dict.Add("@", "owner");
                    dict.Add("description:", "description");
                    dict.Add("keyword:", "file_target");

                    // Each prefix is found once, case-insensitively, at its first match. Its value
                    // is everything after it, trimmed. For "title:abc @bob", title: at 0 gives
                    // "abc @bob", and @ at 10 gives "bob". Each prefix maps to its own filter
                    // name, so these Adds never collide.
                    foreach(var item in dict)
                    {
                        string searchKey = item.Key;
                        int index = GetIndex(searchKey);
                        if (ValidIndex(index))
                        {
                            profile_filter.Add(item.Value, GetSearchObjectValue(index, searchKey));
                        }
                    }
                    
                    // When no prefix matched, the trimmed text is searched in both description and
                    // name.
                    if (profile_filter.Count == 0)
                    {
                        string searchKey = workspaceConstructorParameters.SearchText.Trim();
                        profile_filter.Add("description", searchKey);
                        profile_filter.Add("name", searchKey);
                    }
                }
                else if (workspaceConstructorParameters.SearchItem.SearchItemsSource == TabBar.TabBarSearchItemsSource.Client)
                {
                    profile_filter.Add(_customTable, workspaceConstructorParameters.SearchItem.ContainerId);
                    profile_filter["libraries"] = workspaceConstructorParameters.SearchItem.SelectedContainerDatabase;
                }
                var filters = GetFiltersForWsSearch(profile_filter);
                FilterFunctions.ReplaceInRecentMattersScope(filters);
                // UserQueryFilters records the profile filter built from the text, even on the
                // advanced path, where GetFiltersForWsSearch leaves it out of the request.
                UserQueryFilters = profile_filter;
                var children = wsAgent.SearchWorkspaces(filters, GetProfileFields(),
                                                        ((IWConnector)workspaceConstructorParameters.WWeldaVoServer).CloudWeldaVo,
                                                        Limit,
                                                        out bool overflow);
                ResponseAsJson = wsAgent.ResponseAsJson;
                Overflow = overflow;
                _listItems = FilePickerContainerCommon.GetWorkspaceListItems(children, workspaceConstructorParameters.WWeldaVoServer);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Client searches send the profile filter as built. Basic searches merge it with
        /// SelectedFilters. Any other source merges SelectedFilters with AdvancedSearchFilters
        /// only.
        /// </summary>
        private Dictionary<string, object> GetFiltersForWsSearch(Dictionary<string, object> filter)
        {
            /*For WorkspaceArea of ClientPicker, filters won't be fetching from backend as it is the request of ClientPicker
            FilePicker will be using the same filters of ClientPicker without any modifications*/
            if (workspaceConstructorParameters.SearchItem.SearchItemsSource == TabBar.TabBarSearchItemsSource.Client)
                return filter;
            if (workspaceConstructorParameters.SearchItem.SearchItemsSource == TabBar.TabBarSearchItemsSource.BasicSearchPanel)
                return FilterFunctions.MergeFilters(SelectedFilters, filter);
            else
                return FilterFunctions.MergeFilters(SelectedFilters, AdvancedSearchFilters);
        }
        private object GetSearchObjectValue(int index, string strSearchKey)
        {
            // The value starts right after the prefix, so it can include later prefixes and their
            // text.
            return workspaceConstructorParameters.SearchText.Substring(index + strSearchKey.Length).Trim();
        }
        private bool ValidIndex(int index)
        {
            return index >= 0;
        }
        private int GetIndex(string strSearchKey)
        {
            return workspaceConstructorParameters.SearchText.IndexOf(strSearchKey, 0, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Requests every field named in the workspace profile mapping, using its keys in the order
        /// that enumeration gives.
        /// </summary>
        private List<string> GetProfileFields()
        {
            List<string> profileFields = new List<string>();
            foreach( var item in MasterProfileMapping.SWorkspaceProfileMapping)
            {
                profileFields.Add(item.Key);
            }
            return profileFields;
        }

        public override IFilePickerGridColumn[] GetColumns()
        {
            // Gives null when CreateInstance returns null.
            return CFilePickerGridColumns.CreateInstance(workspaceConstructorParameters.WWeldaVoServer)?.GetColumns(this);
        }
    }


    /// <summary>
    /// A settable holder for the search inputs. The container keeps a reference to it, so values
    /// set after construction affect the next search.
    /// </summary>
    public class WorkspaceConstructorParameters : IWorkspaceConstructorParameters
    {
        public IWRestAgency WRestAgency { get; set; }
        public IWWeldaVoServer WWeldaVoServer { get; set; }
        public string SearchText { get; set; }
        public string SearchKeyword { get; set; }
        public SearchItem SearchItem { get; set; }
    }
}

/*
 * Lists clients, either the recent clients or a search result, and wraps each in a
 * CFilePickerClient. The constructor copies the server, recent flag, starting query and search
 * item from the parameters and reads the custom-tab field name. GetChildren works on a copy of the
 * starting query. For a search, GetQuery merges in the selected or advanced filters, keys are
 * renamed to what the client search expects, and HandleMultiClientFilterValSel with
 * GetClientsFromServer runs one search per comma-separated value and per selected library.
 * TransformFilter points custom1 filters at the client id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService;
using weldaVo.iwFilePicker.DataService.ConstructorParameters;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.TabBar;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwFilePicker.DataGrid
{
    public class CFilePickerClients : CFilePickerContainer, IFilePickerClients
    {
        #region { Constructors }
        private readonly IWRestAgency _agency;
        private readonly IWWeldaVoServer _serverInstance;
        private readonly IWRestQuery _wQuery;
        private readonly bool _bRecent;
        /// <summary>
        /// Decides in GetQuery whether the advanced or the basic query is built; when it is null
        /// the basic form is used.
        /// </summary>
        private readonly SearchItem searchItem;
        private readonly string _customTable;
        #endregion
        public override string ImageKey { get; set; } = "imClients";

        /// <summary>
        /// Assigned to FilterableColumns in the constructor, so only these three columns can be
        /// filtered in the client list.
        /// </summary>
        private readonly HashSet<string> SupportedFilterableColumns = new HashSet<string>{
                    "activity_date",
                    "custom1",
                    "description"
                };
        public CFilePickerClients(ClientConstructorParameters constructorParameters)
        {
            _agency = constructorParameters.WeldaVoServer.RestAgency;
            _serverInstance = constructorParameters.WeldaVoServer;
            _bRecent = constructorParameters.Recent;
            _wQuery = constructorParameters.SelectedFilterRestQuery;
            searchItem = constructorParameters.SearchItem;
            FilterableColumns = SupportedFilterableColumns;

            //do not use common _customTabField because the custom tab name is not a constant, it is the account property
            FilePickerConfiguration filePickerConfiguration = new FilePickerConfiguration();
            _customTable = filePickerConfiguration.CustomTabMetadataField;
        }
        #region {IFilePickerFilterableItem}
        public override string Name
        {
            // Uses the server's clients caption when captions exist, otherwise the recent-clients
            // resource string; the setter discards values.
            get => _serverInstance.Captions?.GetLabelByID(IWEnumCaptionID.lblClients) ?? LocalizableResources.IDS_FILTER_RECENT_CLIENTS;
            set { }
        }
        public override List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            return GetRawObjectFieldDataWithNoResult(null);
        }
        #endregion

        #region { IFilePickerContainer }
        public override void GetChildren()
        {
            // Works on a copy because keys are removed and added below, while _wQuery is reused on
            // every call.
            IWRestQuery queryCopy = CopyQueryParameters();
            try
            {
                var miscAgent = _agency.MiscAgent;
                IWObject[] objChildObjects = null;
                // User query filters are taken from the copy before any selected filters or key
                // renames are applied.
                UserQueryFilters = FilterFunctions.AddWRestQueryToUserQueryFilters(queryCopy);
                if (_bRecent)
                {
                    // The recent path ignores the query and the database; only the custom-tab
                    // field name and the selected filters are passed.
                    objChildObjects = miscAgent.GetRecentClients(_customTable, SelectedFilters);
                    ResponseAsJson = miscAgent.ResponseAsJson;
                }
                else
                {
                    // The database comes from the filters. An empty result makes
                    // GetClientsFromServer fall back to the user's preferred database.
                    string db = FilterFunctions.GetDatabaseFromFilters(SelectedFilters,
                        _serverInstance, new SearchItem(SearchType.Clients));
                    IWRestQuery query = GetQuery(queryCopy);
                    // Libraries are handled through the database argument or the per-library loop
                    // in GetClientsFromServer, so the key is dropped from the query itself.
                    if (query.ContainsKey("libraries"))
                    {
                        query.Remove("libraries");
                    }
                    // An "id" key is sent as "alias". Removing alias first makes the id value
                    // replace any alias already present, and the id key is removed afterwards.
                    if (query.ContainsKey("id"))
                    {
                        query.Remove("alias");
                        query.Add("alias", query.GetValue("id"));
                        query.Remove("id");
                    }

                    objChildObjects = HandleMultiClientFilterValSel(query, db);
                }
                // A null result adds nothing; otherwise items are appended to _listItems in server
                // order.
                if (objChildObjects != null)
                {
                    for (int i = 0; i < objChildObjects.Length; i++)
                    {
                        CFilePickerClient oItem = new CFilePickerClient(_agency, _serverInstance, objChildObjects[i]);
                        _listItems.Add(oItem);
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }
        /// <summary>
        /// Example: a "query" value of "Acme,Beta" runs two searches, first with "Acme" and then
        /// with "Beta", and concatenates the results in that order without removing duplicates. The
        /// query object is left holding the last value. A single value, or no "query" key, gives
        /// one search with the query unchanged.
        /// </summary>
        private IWObject[] HandleMultiClientFilterValSel(IWRestQuery query, string db)
        {
            IWObject[] objChildObjects = null;
            List<IWObject> valueList = new List<IWObject>();
            if (query.ContainsKey("query"))
            {
                string strQueryval = query.GetValue("query") as string;
                if (strQueryval != null && strQueryval.Split(',').Length > 1)
                {
                    string[] vals = strQueryval.Split(',');
                    for (int i = 0; i < vals.Length; i++)
                    {
                        query.Remove("query");
                        query.Add("query", vals[i]);
                        IWObject[] searchVals = GetClientsFromServer(SelectedFilters, query, db);
                        for (int index = 0; index < searchVals.Length; index++)
                        {
                            valueList.Add(searchVals[index]);
                        }
                    }

                    objChildObjects = valueList.ToArray();
                }
                else
                {
                    objChildObjects = GetClientsFromServer(SelectedFilters, query, db);
                }
            }
            else
            {
                objChildObjects = GetClientsFromServer(SelectedFilters, query, db);
            }

            return objChildObjects;
        }
        private IWRestQuery GetQuery(IWRestQuery wRestQ)
        {
            // Advanced search merges the selected filters with AdvancedSearchFilters into a fresh
            // query and ignores wRestQ. Basic search adds the selected filters to wRestQ.
            IWRestQuery restQ = searchItem?.SearchItemsSource == TabBarSearchItemsSource.AdvancedSearchPanel ?
                                //for advanced search
                                FilterFunctions.AddSelectedFiltersToQuery(FilterFunctions.MergeFilters(SelectedFilters, AdvancedSearchFilters), new WRestQuery()) :
                                //for basic search
                                FilterFunctions.AddSelectedFiltersToQuery(SelectedFilters, wRestQ);
            // A filter on the custom-tab field keeps its value but is moved to "alias" for
            // advanced search or to "query" for basic search.
            if (restQ.ContainsKey(_customTable))
            {
                var value = restQ.GetValue(_customTable);
                restQ.Remove(_customTable);
                restQ.Add(searchItem?.SearchItemsSource == TabBarSearchItemsSource.AdvancedSearchPanel ? "alias" : "query", value);
            }
            return restQ;
        }
        private IWRestQuery CopyQueryParameters()
        {
            IWRestQuery wRestQ = new WRestQuery();
            foreach (var pair in _wQuery)
            {
                wRestQ.Add(pair.Key, pair.Value);
            }
            return wRestQ;
        }
        /// <summary>
        /// With at most one library selected, one search runs against db or, when db is empty, the
        /// preferred database, and Overflow and ResponseAsJson come from that call. With several
        /// libraries, one search runs per name in the "libraries" filter and the results are merged
        /// by MergeArrayObject. Without a "libraries" entry the method returns null.
        /// </summary>
        private IWObject[] GetClientsFromServer(Dictionary<string, string[]> selectedFilters, IWRestQuery query, string db)
        {
            IWObject[] objChildObjects = null;
            bool overFlow = false;
            if (!FilterFunctions.MultipleLibrariesSelected(selectedFilters))
            {
                objChildObjects = _agency.MiscAgent.SearchClients(!string.IsNullOrEmpty(db) ? db : FilePickerDataServiceBase.UserPreferredDatabase(_serverInstance),
                    _customTable, query, out overFlow);

                ResponseAsJson = _agency.MiscAgent.ResponseAsJson;
                Overflow = overFlow;
            }
            else
            {
                List<IWObject[]> multipleValList = new List<IWObject[]>();
                string[] libNames = selectedFilters.ContainsKey("libraries") ? selectedFilters["libraries"] : new string[0];
                if (libNames.Length != 0)
                {
                    for (int i = 0; i < libNames.Length; i++)
                    {
                        string libname = libNames[i];
                        multipleValList.Add(_agency.MiscAgent.SearchClients(libname, _customTable, query, out overFlow));
                        ResponseAsJson = _agency.MiscAgent.ResponseAsJson;
                    }
                    // Holds the overflow flag of the last library searched; ResponseAsJson
                    // likewise keeps only the last response.
                    Overflow = overFlow;
                }

                if (multipleValList.Count > 0)
                {
                    return FilterFunctions.MergeArrayObject(multipleValList);
                }
            }
            return objChildObjects;
        }

        public override IFilePickerGridColumn[] GetColumns()
        {
            // Columns come from the shared grid column provider for this container. The result is
            // null when CreateInstance returns null.
            return CFilePickerGridColumns.CreateInstance(_serverInstance)?.GetColumns(this);
        }
        #endregion

        #region { IFilePickerConfigurable }

        /// <summary>
        /// Only custom1 filters are changed: they are pointed at the "id" property and the "ID"
        /// column name. The same filter object is modified in place and returned, and all other
        /// filter types pass through untouched.
        /// </summary>
        public override IFilterProperty TransformFilter(IFilterProperty filter)
        {
            if (filter.FilterType == FilterType.imProfileCustom1)
            {
                //as the tab is an account property we do not use the metadata property name
                filter.ControlCenterProperty = new[] { "id" };
                //although CUSTOM1 is the actual column name we use the clicenters custom1 property description as we use it to display the filter.
                //the description will always be the same as the CUSTOM1 column name.
                filter.ColumnName = "ID";
            }
            return filter;
        }
        #endregion

    }
}

/*
 * Models a grid item that holds child items and builds them lazily. Reading Children rebuilds the
 * list through the subclass's GetChildren whenever no list exists yet, the filter state has
 * changed, or a refresh is required. The class also carries the filter, scope and search settings
 * that subclasses read while loading. It can turn the stored JSON response into one dictionary per
 * row, holding each row's non-null properties. Assigning SelectedFilters passes the value through
 * the scope filter logic, and SelectedLibraries is derived from the result on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.DataService.FilePickerDataContracts;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Newtonsoft.Json;

namespace weldaVo.iwFilePicker.DataGrid
{
    /// <summary>
    /// FilePickerContainer, holds children
    /// </summary>
    public abstract class CFilePickerContainer : CFilePickerItem, IFilePickerContainer
    {
        /// <summary>
        /// Backing list for Children, which replaces it with a fresh empty list before each
        /// GetChildren call, so GetChildren is expected to fill this field.
        /// </summary>
        protected List<IFilePickerItem> _listItems;

        /// <summary>
        /// Defaults to 500 until a caller or subclass assigns another value.
        /// </summary>
        public int Limit { get; set; } = 500;

        public HashSet<string> FilterableColumns { get; set; } = new HashSet<string>();
        public List<IFilterProperty> DefaultFilters { get; set; } = new List<IFilterProperty>();
        public List<IFilterProperty> NonRemovableFilters { get; set; } = new List<IFilterProperty>();
        public HashSet<FilterType> ExcludedFilters { get; set; } = new HashSet<FilterType>();
        public Dictionary<FilterType, string> FilterSpecialNames { get; set; } = new Dictionary<FilterType, string>();

        /// <summary>
        /// Holds the dictionary as returned by FilterFunctions.ApplyScopeFilters, not the one
        /// passed to the SelectedFilters setter.
        /// </summary>
        private Dictionary<string, string[]> _selectedFilters = new Dictionary<string, string[]>();

        public Dictionary<string, object> AdvancedSearchFilters { get; set; } = new Dictionary<string, object>();

        public virtual Dictionary<string, string> AdvancedSearchKeyMapping { get; } =
            new Dictionary<string, string>();

        public virtual Dictionary<string, object> UserQueryFilters { get; set; } = new Dictionary<string, object>();
        public virtual List<IFilePickerTypeFilter> TypeFilters { get; set; } = new List<IFilePickerTypeFilter>();

        public abstract void GetChildren();

        protected CFilePickerContainer() { }

        public List<string> InvalidDocumentColumns {
            // A new list is built on every read, so callers that change it do not affect later
            // reads.
            get { return new List<string>() {"owner", "owner_description", "description" }; }
        }

        #region IFilePickerItem members

        public virtual IFilePickerItem[] Children
        {
            get {
                // RefreshRequired is not reset here, so while it stays true every read of Children
                // calls GetChildren again.
                if (_listItems == null || FilterStateChanged || RefreshRequired) {
                    _listItems = new List<IFilePickerItem>();
                    GetChildren();
                }

                // Cleared on every read, so a filter change triggers only one rebuild.
                FilterStateChanged = false;
                return _listItems?.ToArray();
            }
        }

        #endregion IFilePickerItem members

        #region IFilePickerContainer members

        public bool IsOpenMode { get; set; }
        public WSTypes SelectedContainerWSTypes { get; set; }
        public bool RefreshRequired { get; set; }
        public bool IsAQuickLink { get; set; }
        public bool IsASearchContainer { get; set; }
        public bool Overflow { get; protected set; }

        public List<Dictionary<string, object>> RawObjectFieldData {
            // Parses ResponseAsJson again on every read rather than caching the result.
            get { return GetRawObjectFieldData(); }
        }
        public string ResponseAsJson { get; set; }

        
        public virtual List<Dictionary<string, object>> GetRawObjectFieldData()
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            try
            {
                // A null or empty response skips parsing and returns an empty list.
                if (!string.IsNullOrEmpty(ResponseAsJson))
                {
                    // A missing Data or ColumnData in the response throws inside the try block, so
                    // the caller gets an empty list and only the message is logged.
                    var suggestedRequest =
                                JsonConvert.DeserializeObject<FilePickerContainerResponse>(ResponseAsJson);
                    result = GetDeserializedData(suggestedRequest.Data.ColumnData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return result;
        }

        public virtual List<Dictionary<string,object>> GetRawObjectFieldDataWithNoResult(string json = null)
        {
            // An explicit json argument takes priority, and ResponseAsJson is used only when the
            // argument is null.
            string response = json ?? ResponseAsJson;
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            try
            {
               
                if (!string.IsNullOrEmpty(response))
                {
                    //As HasMoreResults response is not having attribute Result
                    var suggestedRequest =
                                JsonConvert.DeserializeObject<FilePickerContainerResponseDataOnly>(response);
                    // Here ColumnData sits at the top level of the payload, unlike
                    // GetRawObjectFieldData, which reads it under Data.
                    result = GetDeserializedData(suggestedRequest.ColumnData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Turns each row object into a dictionary keyed by property name, using reflection over
        /// its public properties.
        /// </summary>
        private List<Dictionary<string, object>> GetDeserializedData(ColumnData[] columnData)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
            foreach (var data in columnData)
            {
                PropertyInfo[] myPropertyInfo = data.GetType().GetProperties();
                Dictionary<string, object> keyValues = new Dictionary<string, object>();
                foreach (var info in myPropertyInfo)
                {
                    object value = info.GetValue(data, null);
                    // Properties whose value is null are left out, so different rows can have
                    // different key sets; a row with only two non-null properties yields a
                    // two-entry dictionary.
                    if (value != null)
                    {
                        keyValues.Add(info.Name, value);
                    }
                }
                result.Add(keyValues);
            }
            return result;
        }

        public virtual IFilePickerGridColumn[] GetColumns()
        {
            return Array.Empty<IFilePickerGridColumn>();
        }

        public virtual void UpdateConfiguredFields(WSProfileAttributeID[] listIDS)
        {
            //Won't be required for all models, overriding and implementing for the model which needs it. 
            
        }

        public bool FilterStateChanged { get; set; }
        public SearchType SelectedScope { get; set; }
        public string SelectedContainerName { get; set; }
        public string SelectedContainerDatabase { get; set; }
        public string SelectedContainerId { get; set; }
        /// <summary>
        /// By default the filter passes through unchanged; subclasses can override this to rewrite
        /// it.
        /// </summary>
        public virtual IFilterProperty TransformFilter(IFilterProperty filter) { return filter; }
        public HashSet<string> SelectedLibraries { get { return FilterFunctions.GetSelectedLibraries(SelectedFilters); } }

        public virtual Dictionary<string, string[]> SelectedFilters
        {
            get { return _selectedFilters; }
            // The stored value is whatever ApplyScopeFilters returns, so the getter may not give
            // back the same dictionary that was assigned.
            set { _selectedFilters = FilterFunctions.ApplyScopeFilters(value); }
        }

        #endregion IFilePickerContainer members

        #region Search

        public List<ISearchTerm> AdvancedSearchCriteria { get; set; }

        public bool IncludeEmailFilter { get; }

        #endregion
    }
}

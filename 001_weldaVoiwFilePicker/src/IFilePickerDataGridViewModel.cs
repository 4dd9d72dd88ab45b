namespace weldaVo.iwFilePicker
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using weldaVo.iwFilePicker.SearchPanel;
    using weldaVo.IWInterfaces;

    /// <summary>
    /// FilePicker data grid view model
    /// </summary>
    public interface IFilePickerDataGridViewModel
    {
        /// <summary>
        /// Gets or sets
        /// FilePicker data grids configuration model
        /// </summary>
        IFilePickerDataGridsConfigurationModel DataGridsConfiguration { get; set; }

        /// <summary>
        /// Gets or sets
        /// Current weldaVo server instance
        /// </summary>
        IWWeldaVoServer ServerInstance { get; set; }

        /// <summary>
        /// Gets or sets
        /// FilePicker data grids configuration model
        /// Hashtable key=gridConfigurationId (also known as WSTypesField.MemberPath)
        /// Hashtable value=IFilePickerDataGridConfigurationModel
        /// </summary>
        Hashtable GridsConfiguration { get; set; }

        /// <summary>
        /// Gets or sets
        /// Visibility of NoRecords UI
        /// </summary>
        Visibility NoRecordsVisibility { get; set; }

        /// <summary>
        /// Gets or sets
        /// Visibility of Spinner UI
        /// </summary>
        Visibility SpinnerVisibility { get; set; }

        /// <summary>
        /// Gets or sets
        /// Visibility of DataGridRecords UI
        /// </summary>
        Visibility DataGridRecordsVisibility { get; set; }

        /// <summary>
        /// Gets or sets
        /// Visibility of NoResultsNonSearch UI
        /// </summary>
        Visibility NoResultsNonSearchVisibility { get; set; }

        /// <summary>
        /// Gets or sets
        /// Visibility of NoResultsSearch UI
        /// </summary>
        Visibility NoResultsSearchVisibility { get; set; }

        /// <summary>
        /// Gets or sets
        /// Search Panel value
        /// </summary>
        SearchItem SearchItem { get; set; }

        /// <summary>
        /// Gets or sets
        /// NoResultSearchTitleText value
        /// </summary>
        string NoResultSearchTitleText { get; set; }

        /// <summary>
        /// Gets or sets
        /// NoResultSearchScopeText value
        /// </summary>
        string NoResultSearchScopeText { get; set; }

        /// <summary>
        /// Gets or sets
        /// NoResultSearchTextSearchText value
        /// </summary>
        string NoResultSearchTextSearchText { get; set; }

        /// <summary>
        /// Gets or sets
        /// NoResultSearchTextScopeVisbility value
        /// </summary>
        Visibility NoResultSearchTextScopeVisbility { get; set; }

        /// <summary>
        /// Gets or sets
        /// Current container
        /// </summary>
        IFilePickerContainer CurrentContainer { get; set; }

        /// <summary>
        /// Used to determine if FilePicker data grid configuration contains a master data grid configuration
        /// </summary>
        /// <returns> True if FilePicker data grids configuration contains a master data grid configuration </returns>
        bool ContainsMasterGridColumnsConfiguration();

        /// <summary>
        /// It is used to determine if a data grid record exists in FilePicker data grids configuration
        /// </summary>
        /// <param name="gridConfigurationId"> Data grid configuration id</param>
        /// <returns> True if FilePicker data grids configuration contains a grid configuration with gridConfigurationId </returns>
        bool ContainsGridConfiguration(string gridConfigurationId);

        /// <summary>
        /// It is used to determine if a data grid configuration defaults column orders exist
        /// </summary>
        /// <param name="gridConfigurationId"> Data grid configuration id</param>
        /// <returns> True if the data grid configuartion exists</returns>
        bool ContainsGridDefaultColumnsOrder(string gridConfigurationId);

        /// <summary>
        /// It is used to set the data grid column order based in the data grid master column configuration list order
        /// </summary>
        /// <param name="gridConfigurationId"> Data grid configuration id</param>
        void SetGridColumnsOrder(string gridConfigurationId);

        /// <summary>
        /// It is used to create a collection of data grid columns based on a data grid configuration(if it doesn't exist a grid configuration,it is created based on the data grid data)
        /// </summary>
        /// <param name="gridConfigurationId"> Data grid configuration id</param>
        /// <param name="dataGridData"> Data grid data(record list)</param>
        /// <param name="elementResource"> Reference element to access to the Data Grid Template Resources</param>
        /// <returns> A collection of DataGridColumn</returns>
        ObservableCollection<DataGridColumn> GetDataGridColumns(string gridConfigurationId, IEnumerable dataGridData, FrameworkElement elementResource);

        /// <summary>
        /// It is used to get the data grid element's properties
        /// </summary>
        /// <param name="T"> Type of data grid element's</param>
        /// <returns> A collection of PropertyInfo</returns>
        PropertyInfo[] IEnumerableElementProperties(Type T);

        /// <summary>
        /// It is used to know if a property exists in the data grid element
        /// </summary>
        /// <param name="propertyInfos"> Data grid element's properties collection</param>
        /// <param name="propertyName"> Property name</param>
        /// <returns> True if data grid element has the property</returns>
        bool ContainsProperty(PropertyInfo[] propertyInfos, string propertyName);

        /// <summary>
        /// It is used to get the property's information from a data grid element's properties collection
        /// </summary>
        /// <param name="propertyInfos"> Data grid element's properties collection</param>
        /// <param name="propertyName"> Property name</param>
        /// <returns> Proper info or null</returns>
        PropertyInfo GetPropertyInfo(PropertyInfo[] propertyInfos, string propertyName);

        /// <summary>
        /// It is used to create a data grid column
        /// </summary>
        /// <param name="gridConfigurationId"> Data grid configuration id</param>
        /// <param name="dataGridColumnConfiguration"> Data grid column configuration</param>
        /// <param name="propertyInfos"> Data grid element's properties collection</param>
        /// <param name="elementResource"> Reference element to access to the Data Grid Template Resources</param>
        /// <returns> Data grid column</returns>
        DataGridColumn CreateDataGridColumn(string gridConfigurationId, IFilePickerDataGridColumnModel dataGridColumnConfiguration, PropertyInfo[] propertyInfos, FrameworkElement elementResource);

        /// <summary>
        /// It is used to determine if a styles exists in the available resources to access to resources
        /// </summary>
        /// <param name="styleKey"> Key of the style</param>
        /// <param name="elementResource"> Reference element to access to the resources</param>
        /// <returns> A style</returns>
        Style GetStyleInResource(string styleKey, FrameworkElement elementResource);

        /// <summary>
        /// It is used to know if a styles exists in the accessible resource list
        /// </summary>
        /// <param name="styleKey"> Key of the style</param>
        /// <param name="elementResource"> Reference element to access to the resources</param>
        /// <returns> True if style key exists in accessible resources</returns>
        bool IsStyleInResource(string styleKey, FrameworkElement elementResource);

        /// <summary>
        /// It is used to generate the WSTypes columns configuration to display in the grid and to refresh the client grid
        /// </summary>
        /// <param name="gridConfigurationId"> Master data grid configuration id</param>
        /// <param name="dataGridColumns"> Data grids columns</param>
        /// <returns> The WSTypes columns configuration to display in the grids</returns>
        IWGridViewField[] GenerateWsTypesColumns(string gridConfigurationId, System.Collections.Generic.List<DataGridColumn> dataGridColumns);

        /// <summary>
        /// It is used to generate the WSTypes columns widths to display in the grid and to refresh the client grid
        /// </summary>
        /// <param name="gridConfigurationId"> Master data grid configuration id</param>
        /// <param name="dataGridColumns"> Data grids columns</param>
        /// <returns> The WSTypes columns widths to display in the grids</returns>
        string[] GenerateWsTypesWidthColumns(string gridConfigurationId, System.Collections.Generic.List<DataGridColumn> dataGridColumns);

        /// <summary>
        /// Gets of sets the search criteria including the free text search status. 
        /// </summary>
        System.Collections.Generic.List<string> SearchCriteria { get; set; }
    }
}

namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;
    using weldaVo.IWInterfaces;

    /// <summary>
    /// interface for FilePicker's container
    /// </summary>
    public interface IFilePickerContainer : IFilePickerItem, IFilePickerFilter, IFilePickerAdvancedSearchFilter
    {
        /// <summary>
        /// Gets
        /// Container Children
        /// </summary>
        IFilePickerItem[] Children { get; }

        /// <summary>
        /// Gets columns of the container
        /// </summary>
        /// <returns> An array of the configured columns.</returns>
        IFilePickerGridColumn[] GetColumns();

        /// <summary>
        /// Gets or sets the OpenMode
        /// </summary>
        bool IsOpenMode { get; set; }

        /// <summary>
        /// Update FilePicker configured field
        /// it is used to update the server's columns configuration
        /// </summary>
        /// <param name="listIDS"> ProfileAttributeId collection to update server's configuration</param>
        void UpdateConfiguredFields(WSProfileAttributeID[] listIDS);

        /// <summary>
        /// It gets the invalid column configured
        /// It is used get the columns configured return it could not be fetched and which was  not a valid column
        /// </summary>
        List<string> InvalidDocumentColumns { get; }

        /// <summary>
        /// Gets or sets the current WSTypes
        /// </summary>
        WSTypes SelectedContainerWSTypes { get; set; }

        /// <summary>
        /// Gets or Sets flag to indicate that the grid has to be refreashed to fetch latest data.For example-after navigation
        /// </summary>
        bool RefreshRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this node is a quick link node
        /// </summary>
        bool IsAQuickLink { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this node is a intermediate search container
        /// this will  be used to refine search
        /// </summary>
        bool IsASearchContainer { get; set; }

        /// <summary>
        /// It is used to get the server items updated
        /// </summary>
        void GetChildren();

        /// <summary>
        /// Gets or sets the limit or number of children fetched on a browse call
        /// </summary>
        int Limit { get; set; }

        /// <summary>
        /// Gets a value indicating whether the overflow occured in a browse call
        /// </summary>
        bool Overflow { get; }

        /// <summary>
        /// Gets the Json of the browse call response
        /// </summary>
        List<Dictionary<string, object>> RawObjectFieldData { get; }

        /// <summary>
        /// Gets or sets the Json saved in the database
        /// </summary>
        string ResponseAsJson { get; set; }
    }
}

namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;

    /// <summary>
    /// Master column settings shared by every grid, plus per-grid settings.
    /// </summary>
    public interface IFilePickerDataGridsConfigurationModel
    {
        /// <summary>
        /// Gets or sets
        /// Master columns configuration
        /// Dictionary key=column id
        /// Dictionary value= IFilePickerDataGridColumnModel
        /// </summary>
        Dictionary<string, IFilePickerDataGridColumnModel> MasterColumnsConfiguration { get; set; }

        /// <summary>
        /// Gets or sets
        /// Data grid configurations
        /// Dictionary key=grid id
        /// Dictionary value=IFilePickerDataGridConfigurationModel
        /// </summary>
        Dictionary<string, IFilePickerDataGridConfigurationModel> DataGrids { get; set; }

        /// <summary>
        /// It is used to add data grid's configuration data
        /// </summary>
        /// <param name="record"> Data grid configuration</param>
        void AddDataGridsRecord(IFilePickerDataGridConfigurationModel record);
    }
}

/*
 * Column configuration for one grid id: a master dictionary of column models, a default order kept
 * as string-to-string pairs, and a current order of column models. Methods add to each order, run
 * AddDefaultColumnsOrderToColumnsOrder with no arguments or result, and look up or test a column
 * id.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections.Generic;

    public interface IFilePickerDataGridConfigurationModel
    {
        string GridId { get; set; }

        Dictionary<string, IFilePickerDataGridColumnModel> MasterColumnsConfiguration { get; set; }

        /// <summary>
        /// Values are strings here, whereas ColumnsOrder maps to full column models.
        /// </summary>
        Dictionary<string, string> DefaultColumnsOrder { get; set; }

        Dictionary<string, IFilePickerDataGridColumnModel> ColumnsOrder { get; set; }

        void AddDefaultColumnsOrderRecord(string columnId);

        void AddColumnsOrderRecord(IFilePickerDataGridColumnModel record);

        void AddDefaultColumnsOrderToColumnsOrder();

        IFilePickerDataGridColumnModel GetColumnConfigurationRecord(string columnId);

        bool ColumnInMasterConfiguration(string columnId);
    }
}

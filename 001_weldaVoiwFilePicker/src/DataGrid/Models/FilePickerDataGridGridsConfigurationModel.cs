/*
 * Groups the configurations of several grids, keyed by grid id, with a master map of column models
 * keyed by column id; the constructor starts both maps empty. AddDataGridsRecord recreates a null
 * map, ignores null records and ignores grid ids already present, so the first configuration added
 * for an id is kept.
 */
using System.Collections.Generic;

namespace weldaVo.iwFilePicker.DataGrid.Models
{
    public class FilePickerDataGridGridsConfigurationModel : IFilePickerDataGridsConfigurationModel
    {
        public Dictionary<string, IFilePickerDataGridColumnModel> MasterColumnsConfiguration { get; set; }
        public Dictionary<string, IFilePickerDataGridConfigurationModel> DataGrids { get; set; }

        public FilePickerDataGridGridsConfigurationModel()
        {
            MasterColumnsConfiguration = new Dictionary<string, IFilePickerDataGridColumnModel>();
            DataGrids = new Dictionary<string, IFilePickerDataGridConfigurationModel>();
        }

        public void AddDataGridsRecord(IFilePickerDataGridConfigurationModel record)
        {
            if (DataGrids == null)
                DataGrids = new Dictionary<string, IFilePickerDataGridConfigurationModel>();
            if ((record != null) && (!DataGrids.ContainsKey(record.GridId)))
            {
                DataGrids.Add(record.GridId, record);
            }
        }
    }
}

/*
 * Holds the column setup for one grid. It keeps a master map of column models keyed by column id,
 * a set of default column ids and a map of ordered column models. Records taken from the master
 * map come out through CreateCopy rather than as the stored objects.
 * AddDefaultColumnsOrderToColumnsOrder turns the collected default ids into master-record copies
 * inside ColumnsOrder. Ids with no master entry are left out.
 */
using System.Collections.Generic;

namespace weldaVo.iwFilePicker.DataGrid.Models
{
    public class FilePickerDataGridConfigurationModel : IFilePickerDataGridConfigurationModel
    {
        public string GridId { get; set; }
        public Dictionary<string, IFilePickerDataGridColumnModel> MasterColumnsConfiguration { get; set; }
        public Dictionary<string, string> DefaultColumnsOrder { get; set; }
        public Dictionary<string, IFilePickerDataGridColumnModel> ColumnsOrder { get; set; }

        public FilePickerDataGridConfigurationModel(string gridId, Dictionary<string, IFilePickerDataGridColumnModel> masterColumnsConfiguration)
        {
            GridId = gridId;
            MasterColumnsConfiguration = masterColumnsConfiguration;
            DefaultColumnsOrder = new Dictionary<string, string>();
            ColumnsOrder = new Dictionary<string, IFilePickerDataGridColumnModel>();            
        }

        public IFilePickerDataGridColumnModel GetColumnConfigurationRecord(string columnId)
        {
            IFilePickerDataGridColumnModel record = null;
            // A null master map and an unknown id both yield null.
            if ((MasterColumnsConfiguration != null) && (MasterColumnsConfiguration.ContainsKey(columnId)))
            {
                record = MasterColumnsConfiguration[columnId].CreateCopy();
            }
            return record;
        }

        public bool ColumnInMasterConfiguration(string columnId)
        {
            bool result = false;
            if (MasterColumnsConfiguration != null)
            {
                result = MasterColumnsConfiguration.ContainsKey(columnId);
            }
            return result;
        }

        public void AddDefaultColumnsOrderRecord(string columnId)
        {
            if (DefaultColumnsOrder == null)
                DefaultColumnsOrder = new Dictionary<string, string>();
            if ((!DefaultColumnsOrder.ContainsKey(columnId)))
            {
                // Key and value are the same id, so the dictionary works as a duplicate-free set
                // of ids, and adding an id twice has no effect.
                DefaultColumnsOrder.Add(columnId, columnId);
            }
        }
     
        public void AddColumnsOrderRecord(IFilePickerDataGridColumnModel record)
        {
            if (ColumnsOrder == null)
                ColumnsOrder = new Dictionary<string, IFilePickerDataGridColumnModel>();
            // Null records and ids already present are ignored, so the first record stored for an
            // id wins.
            if ((record != null) && (!ColumnsOrder.ContainsKey(record.ColumnId)))
            {
                ColumnsOrder.Add(record.ColumnId, record);
            }
        }

        public void AddDefaultColumnsOrderToColumnsOrder()
        {
            if (DefaultColumnsOrder != null)
            { 
                foreach (KeyValuePair<string,string> kvp in DefaultColumnsOrder)
                {
                    // Default ids missing from the master map give null here and are skipped.
                    IFilePickerDataGridColumnModel record = GetColumnConfigurationRecord(kvp.Value);
                    if (record != null)
                    {
                        // Entries are added without the null and duplicate checks that
                        // AddColumnsOrderRecord makes. ColumnsOrder must therefore exist and must
                        // not yet hold any of these ids.
                        ColumnsOrder.Add(record.ColumnId, record);
                    }
                }
            }
        }
    }
}

/*
 * Maps one file-picker grid column to a column id in a work-options grid configuration. Each
 * constructor stores the configuration id and loads that configuration's required, default and
 * available column ids into one list. It then keeps one column source: a data-grid column model or
 * an add/remove-dialog column. columnId converts the source's id into candidate ids and returns
 * the first one the loaded list contains, and IsInWorkOptionsData reports whether such a match
 * exists. Only the list is stored, so each read of columnId repeats the conversion and the search.
 */
using System.Collections.Generic;
using System.Linq;
using weldaVo.iwFilePicker.AddRemoveColumn;
using weldaVo.iwFilePicker.DataGrid.Models;
using weldaVo.iwFilePicker.DataGrid;

namespace weldaVo.iwFilePicker.Common
{
    public class SegmentGridColumnModel
    {
        #region Fields

        /// <summary>
        /// Set only by the second constructor, just as the next field is set only by the first, so
        /// the unused one of the two stays null.
        /// </summary>
        private readonly FilePickerAddRemoveColumnDialogViewModel.Column _addRemoveColumn;
        private readonly IFilePickerDataGridColumnModel _filePickerDataGridColumnModel;
        private readonly string _gridConfigurationId;
        /// <summary>
        /// Filled during construction only. An id present in several groups appears more than once,
        /// which the Contains checks tolerate.
        /// </summary>
        private readonly List<string> _workOptionsGridColumns = new List<string>();
               #endregion Fields

        #region Properties

        public string columnId
        {
            get { return GetWorkOptionsColumnId(); }
        }

        /// <summary>
        /// Property for Column Header Text
        /// </summary>
        public string headerText
        {
            // The grid column model wins over the dialog column. Empty text means neither source
            // was supplied.
            get
            {
                if (_filePickerDataGridColumnModel != null)
                {
                    return _filePickerDataGridColumnModel.HeaderText;
                }
                if (_addRemoveColumn != null)
                {
                    return _addRemoveColumn.ColumnDisplayName;
                }
                return string.Empty;
            }
        }

        #endregion Properties

        #region Constructor

        public SegmentGridColumnModel(IFilePickerDataGridColumnModel _filePickerDataGridColumnMode, string gridConfigurationId)
        {
            _gridConfigurationId = gridConfigurationId;
            // Loading before the column source is stored causes no problem, because the loader
            // reads only the configuration id.
            GetWorkOptionsDataGridData();
            _filePickerDataGridColumnModel = _filePickerDataGridColumnMode;
        }

        public SegmentGridColumnModel(
            FilePickerAddRemoveColumnDialogViewModel.Column addRemoveColumn, string gridConfigurationId)
        {
            _gridConfigurationId = gridConfigurationId;
            GetWorkOptionsDataGridData();
            _addRemoveColumn = addRemoveColumn;
        }

        #endregion Constructor

        #region Methods

        private void GetWorkOptionsDataGridData()
        {
            // Without a configuration id the list stays empty, so columnId is empty and
            // IsInWorkOptionsData is false.
            if (string.IsNullOrEmpty(_gridConfigurationId))
            {
                return;
            }

            var workOptionsDataGridColumns = new CDefaulConfigGridColumns(_gridConfigurationId, false);
            workOptionsDataGridColumns.GetGridColumns(false);

            // Null or empty groups are skipped. The rest are appended required first, then
            // default, then available.
            if (workOptionsDataGridColumns.GetRequiredColumns() != null &&
                workOptionsDataGridColumns.GetRequiredColumns().Count > 0)
            {
                _workOptionsGridColumns.AddRange(workOptionsDataGridColumns.GetRequiredColumns());
            }

            if (workOptionsDataGridColumns.GetDefaultColumns() != null &&
                workOptionsDataGridColumns.GetDefaultColumns().Count > 0)
            {
                _workOptionsGridColumns.AddRange(workOptionsDataGridColumns.GetDefaultColumns());
            }

            if (workOptionsDataGridColumns.GetAvailableColumns() != null &&
                workOptionsDataGridColumns.GetAvailableColumns().Count > 0)
            {
                _workOptionsGridColumns.AddRange(workOptionsDataGridColumns.GetAvailableColumns());
            }
        }

        private string GetWorkOptionsColumnId()
        {
            string[] columnIds = null;
            if (_workOptionsGridColumns.Count == 0)
            {
                return string.Empty;
            }

            if (_filePickerDataGridColumnModel != null)
            {
                columnIds =
                    FilePickerDataServiceBase.ProfAttrIdToCntrlCenterProp(_filePickerDataGridColumnModel
                        .ColumnId);
            }
            else if (_addRemoveColumn != null)
            {
                columnIds = FilePickerDataServiceBase.ProfAttrIdToCntrlCenterProp(_addRemoveColumn.ColumnId.ToString());
            }

            if (columnIds == null || columnIds.Length == 0)
            {
                return string.Empty;
            }

            // Candidates are tested in the order the conversion returned them. With candidates
            // ["A", "B"] and only "B" loaded the result is "B"; with both loaded it is "A".
            var columns = columnIds.Where(_workOptionsGridColumns.Contains);
            if (columns.Any())
                return columns.ToList()[0];

            return string.Empty;
        }

        public bool IsInWorkOptionsData()
        {
            return _workOptionsGridColumns.Count > 0 && !string.IsNullOrEmpty(columnId);
        }

        #endregion Methods
    }
}

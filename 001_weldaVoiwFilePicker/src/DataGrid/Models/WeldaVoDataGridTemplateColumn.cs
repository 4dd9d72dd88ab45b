/*
 * Template column that adds a settable Name to the WPF DataGridTemplateColumn. Its second
 * constructor builds a new column from an existing template column by copying that column's
 * settings one by one.
 */
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.DataGrid.Models
{
    public class WeldaVoDataGridTemplateColumn : DataGridTemplateColumn, IweldaVoDataGridColumnBase
    {
        public string Name { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public WeldaVoDataGridTemplateColumn() : base()
        {

        }

        /// <summary>
        /// CellTemplate, the styles and HeaderTemplate are assigned by reference, so both columns
        /// share those objects. Settings not listed here, such as CellEditingTemplate,
        /// SortMemberPath and DisplayIndex, keep their defaults, as does Name.
        /// </summary>
        public WeldaVoDataGridTemplateColumn(DataGridTemplateColumn dataGridTemplateColumn) : base()
        {
            CanUserReorder = dataGridTemplateColumn.CanUserReorder;
            CanUserResize = dataGridTemplateColumn.CanUserResize;
            CanUserSort = dataGridTemplateColumn.CanUserSort;
            CellTemplate = dataGridTemplateColumn.CellTemplate;
            ClipboardContentBinding = dataGridTemplateColumn.ClipboardContentBinding;
            DragIndicatorStyle = dataGridTemplateColumn.DragIndicatorStyle;
            Header = dataGridTemplateColumn.Header;
            HeaderStringFormat = dataGridTemplateColumn.HeaderStringFormat;
            HeaderStyle = dataGridTemplateColumn.HeaderStyle;
            HeaderTemplate = dataGridTemplateColumn.HeaderTemplate;
            IsReadOnly = dataGridTemplateColumn.IsReadOnly;
            MaxWidth = dataGridTemplateColumn.MaxWidth;
            MinWidth = dataGridTemplateColumn.MinWidth;
            SortDirection = dataGridTemplateColumn.SortDirection;
            Visibility = dataGridTemplateColumn.Visibility;
            Width = dataGridTemplateColumn.Width;
        }
    }
}

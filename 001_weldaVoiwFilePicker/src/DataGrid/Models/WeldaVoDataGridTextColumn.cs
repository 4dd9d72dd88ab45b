/*
 * Text column that adds a settable Name to the WPF DataGridTextColumn and otherwise keeps its
 * behaviour and defaults.
 */
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.DataGrid.Models
{
    public class WeldaVoDataGridTextColumn : DataGridTextColumn, IweldaVoDataGridColumnBase
    {
        public string Name { get; set; }
     
        /// <summary>
        /// Constructor
        /// </summary>
        public WeldaVoDataGridTextColumn() : base()
        {

        }  
    }
}

/*
 * Code-behind whose constructor only builds the control from its XAML markup.
 */
using System.Windows.Controls;
using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.DataGrid
{
    public partial class FilePickerDataGridSearchNoResults
    {
        public FilePickerDataGridSearchNoResults()
        {
            InitializeComponent();
        }
    }
}

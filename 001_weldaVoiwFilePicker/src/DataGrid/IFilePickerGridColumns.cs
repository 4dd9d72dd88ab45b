/*
 * Contract for building the grid columns for a container, and for updating which profile attribute
 * fields are configured, with an optional reset flag.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.DataGrid
{
    public interface IFilePickerGridColumns
    {
        IFilePickerGridColumn[] GetColumns(IFilePickerContainer oContainer);

        void UpdateConfiguredFields(IFilePickerContainer oContainer,
            WSProfileAttributeID[] listIDS, bool resetClicked = false);
    }
}

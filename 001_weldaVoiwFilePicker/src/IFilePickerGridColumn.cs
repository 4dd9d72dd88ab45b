/*
 * Describes one grid column: an optional profile attribute ID, header text, a name and a column
 * type.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using global::weldaVo.IWInterfaces;

    public interface IFilePickerGridColumn
    {
        /// <summary>
        /// ID is nullable, so a column can exist without a profile attribute behind it.
        /// </summary>
        WSProfileAttributeID? ID
        {
            get; set;
        }

        string Header
        {
            get; set;
        }

        string Name
        {
            get; set;
        }

        DataGridColumnType Type
        {
            get; set;
        }
    }
}

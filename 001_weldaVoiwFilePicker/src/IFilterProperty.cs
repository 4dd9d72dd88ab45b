/*
 * Describes one filter: its FilterType, column name and column-based flag, control properties,
 * structural and value types, display order, a JSON value id and the profile attribute it maps to.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.FilterMenu;

namespace weldaVo.iwFilePicker
{
    public interface IFilterProperty
    {
        // ID
        FilterType FilterType { get; set; }

        // Name
        string ColumnName { get; set; }
        bool IsColumnBased { get; set; }

        string[] ControlCenterProperty { get; set; }

        // FilteredColumn specific
        FilteredColumnDataTypes FilterStructuralType { get; set; }

        FilterDataType FilterDataType { get; set; }
        int Order { get; set; }
        string ColumnBasedFilterJsonValueId { get; set; }

        WSProfileAttributeID ProfileAttributeID { get; set; }
    }
}

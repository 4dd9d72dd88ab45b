/*
 * One bottom-bar attribute: its profile attribute id, a required flag, three flags for combo box,
 * date and boolean kinds, and two object-typed members for a custom type and a description id.
 */
namespace weldaVo.iwFilePicker
{
    using weldaVo.IWInterfaces;

    public interface IFilePickerBottomBarAttributeModel
    {
        WSProfileAttributeID ProfileAttributeId { get; set; }

        bool IsRequired { get; set; }

        bool IsComboBoxAttribute { get; set; }

        bool IsDateAttribute { get; set; }

        bool IsBooleanAttribute { get; set; }

        object CustomAttributeType { get; set; }

        object DescriptionProfileAttributeId { get; set; }
    }
}

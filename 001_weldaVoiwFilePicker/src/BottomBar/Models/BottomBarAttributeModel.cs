/*
 * Plain data holder describing one profile attribute shown in the bottom bar, with flags for
 * whether it is required and whether it is edited as a combo box, date or boolean value.
 */
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.BottomBar.Models
{
    public class BottomBarAttributeModel : IFilePickerBottomBarAttributeModel
    {
        #region Properties
        public WSProfileAttributeID ProfileAttributeId { get; set; }
        public bool IsRequired { get; set; }
        public bool IsComboBoxAttribute { get; set; }
        public bool IsDateAttribute { get; set; }
        public bool IsBooleanAttribute { get; set; }
        public object CustomAttributeType { get; set; }
        public object DescriptionProfileAttributeId { get; set; }
        #endregion
    }
}

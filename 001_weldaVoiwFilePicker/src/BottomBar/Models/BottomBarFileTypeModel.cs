/*
 * Pairs a numeric file type value with its display name for the bottom bar.
 */
namespace weldaVo.iwFilePicker.BottomBar.Models
{
    public class BottomBarFileTypeModel : IFilePickerBottomBarFileTypeModel
    {
        #region Properties
        public uint Value { get; set; }
        public string Name { get; set; }
        #endregion
    }
}

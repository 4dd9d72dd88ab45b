/*
 * Bindable pair of numeric value and display name for one bottom-bar open option.
 */
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.BottomBar.Models
{
    public class BottomBarOpenOptionModel : BindableSource, IFilePickerBottomBarOpenOptionModel
    {
        public uint Value { get; set; }
        public string Name { get; set; }
    }
}

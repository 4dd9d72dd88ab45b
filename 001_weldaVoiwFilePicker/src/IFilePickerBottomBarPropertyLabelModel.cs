/*
 * Label model pairing label text with the Visibility of an asterisk shown with it.
 */
namespace weldaVo.iwFilePicker
{
    using System.Windows;

    public interface IFilePickerBottomBarPropertyLabelModel
    {
        string LabelText { get; set; }

        Visibility DisplayLabelTextAsterisk { get; set; }
    }
}

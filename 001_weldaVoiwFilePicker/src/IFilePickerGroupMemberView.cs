/*
 * Adds a settable parent window object and an owner-less ShowDialog to IFilePickerCtrl.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerGroupMemberView : IFilePickerCtrl
    {
        object ParentWindow
        {
            get; set;
        }

        bool? ShowDialog();
    }
}

/*
 * Describes the search tips view with an open flag and an owner-taking ShowDialog.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerSearchTipsView : IFilePickerCtrl
    {
        bool IsSearchTipsOpen { get; set; }
        bool? ShowDialog(object owner);
    }
}

/*
 * Shows the search tips dialog for an owner.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerSearchTipsPresenter
    {
        bool? ShowDialog(object owner);
    }
}

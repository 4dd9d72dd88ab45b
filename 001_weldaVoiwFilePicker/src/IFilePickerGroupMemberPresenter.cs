/*
 * Shows a dialog for a TrusteeViewModel group and returns a nullable bool.
 */
namespace weldaVo.iwFilePicker
{
    using global::weldaVo.iwFilePicker.ProfilePanel;
    public interface IFilePickerGroupMemberPresenter
    {
        bool? ShowDialog(TrusteeViewModel group);
    }
}

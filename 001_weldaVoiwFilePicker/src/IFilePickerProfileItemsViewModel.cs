/*
 * Extends the profile field view model with a settable SelectedValue object.
 */
namespace weldaVo.iwFilePicker
{
    using weldaVo.iwFilePicker.ProfilePanel;

    public interface IFilePickerProfileItemsViewModel : IFilePickerProfileViewModel
    {
        object SelectedValue
        {
            get; set;
        }
    }
}

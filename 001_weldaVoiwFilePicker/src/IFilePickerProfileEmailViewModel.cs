/*
 * Extends the profile field view model with a settable Domain string.
 */
namespace weldaVo.iwFilePicker
{
    using weldaVo.iwFilePicker.ProfilePanel;

    public interface IFilePickerProfileEmailViewModel : IFilePickerProfileViewModel
    {
        string Domain
        {
            get; set;
        }
    }
}

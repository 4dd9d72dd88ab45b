/*
 * Adds a settable hyperlink text to the profile view model it extends.
 */
namespace weldaVo.iwFilePicker
{
    public interface IFilePickerDefaultSecurityViewModel : IFilePickerProfileViewModel
    {
        string HyperLinkText { get; set; }
    }
}

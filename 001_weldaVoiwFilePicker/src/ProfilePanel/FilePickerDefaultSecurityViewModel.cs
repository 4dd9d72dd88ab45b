/*
 * View model for the default-security profile entry, adding a settable hyperlink caption to the
 * inherited profile-list field behaviour.
 */
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class FilePickerDefaultSecurityViewModel : FilePickerProfilesViewModel, IFilePickerDefaultSecurityViewModel
    {
        public string HyperLinkText { get; set; }
    }
}

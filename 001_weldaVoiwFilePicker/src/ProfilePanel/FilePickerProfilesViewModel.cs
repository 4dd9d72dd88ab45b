/*
 * Adds a SelectedValue for list-style profile fields; like Value, assigning it clears the shared
 * error flag and raises ErrorsChanged.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class FilePickerProfilesViewModel : FilePickerProfileViewModel, IFilePickerProfileItemsViewModel
    {
        object _selectedValue;
        public object SelectedValue
        {
            get => _selectedValue;
            set
            {
                SetField(ref _selectedValue, value);
                HasErrors = false;
            }
        }
    }
}

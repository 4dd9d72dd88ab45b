/*
 * Data for a user tab: id, initials, full name and close button visibility.
 */
using System.Windows;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerTabBarUserItem
    {
        string UserId { get; set; }
        string Initials { get; set; }
        string FullName { get; set; }
        Visibility weldaVoCloseButtonVisible { get; set; }
    }
}

/*
 * Holds one user's tab data for the user tab bar: the id, a display name that falls back to the id
 * when the given name is null or empty, and initials derived from that display name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.TabBar
{
    [ExcludeFromCodeCoverage]
    public class TabBarUserItem : BindableSource, IFilePickerTabBarUserItem
    {
        public string UserId { get; set; }
        public string Initials { get; set; }
        public string FullName { get; set; }
        public Visibility weldaVoCloseButtonVisible { get; set; }
        public string AutomationId { get; set; }
        public string AutomationHelpText => FullName;

        public TabBarUserItem(string userId, string initials, string fullname)
        {
            UserId = userId;
            Initials = initials;
            FullName = string.IsNullOrEmpty(fullname) ? userId : fullname;
            weldaVoCloseButtonVisible = Visibility.Visible;

            // Overwrites the initials argument, so the initials shown always come from FullName.
            Initials = FilePickerDataServiceBase.GetInitials(FullName);

        }
    }
}

/*
 * Holds the data the group-member dialog binds to: the title, the group being shown, a display
 * string for the member count, and the member list, which starts empty until the presenter fills
 * it.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.ProfilePanel;

namespace weldaVo.iwFilePicker.GroupMember
{
    /// <summary>
    /// Group  members dialog box (view model)
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GroupMemberDlgViewModel : BindableSource
    {
        public string DialogTitle { get; set; }

        public TrusteeViewModel Group { get; set; }

        public string UserCount { get; set; }

        public ObservableCollection<TrusteeViewModel> Users { get; set; } = new ObservableCollection<TrusteeViewModel>(); 
    }
}

/*
 * Shows the list of a group's members in a WPF window that a presenter fills through its
 * DataContext and opens modally. The caller supplies a parent, which may be a Window or any
 * Control. A Control is mapped to the window that hosts it, and the owner link is dropped again
 * once the window closes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.GroupMember
{
    /// <summary>
    /// Interaction logic for GroupMemberDialog.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class GroupMemberDialog : Window, IFilePickerGroupMemberView, IFilePickerCtrl
    {
        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";

        public GroupMemberDialog()
        {
            InitializeComponent();
        }

        #region IFilePickerGroupMemberView implementation

        /// <summary>
        /// Static factory that callers use instead of the constructor; assigning another delegate
        /// changes what every later call creates.
        /// </summary>
        public static Func<IFilePickerGroupMemberView> CreateInstance { get; set; } = () => new GroupMemberDialog();

        public object ParentWindow
        {
            get => Owner;
            set
            {
                if (value is Window window)
                {
                    Owner = window;
                    return;
                }

                // A value that is neither a Window nor a Control is ignored, and any previous
                // Owner stays in place.
                if (!(value is Control ctrl))
                    return;

                // Window.GetWindow returns null when the control is not hosted in a window, which
                // leaves the dialog without an owner.
                Owner = System.Windows.Window.GetWindow(ctrl);
            }
        }

        #endregion

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clearing Owner after the window closes drops this window's link to its owner window.
            Owner = null;
        }
    }
}

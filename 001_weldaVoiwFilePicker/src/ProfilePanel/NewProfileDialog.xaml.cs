using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.ErrorBar;
using weldaVo.iwFilePicker.SecurityPanel;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    /// This is a new profile dialog, for creation of profile workspaces.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class NewProfileDialog : INewProfileDialogView
    {
        /// <summary>
        /// Used for automation.
        /// </summary>
        public string AutomationId { get; set; } = "";

        /// <summary>
        /// Used for automation.
        /// </summary>
        public string AutomationHelpText { get; set; } = "";

        /// <summary>
        /// True if the user cannot push the dialog to any of the declared push locations.
        /// </summary>
        public bool DisplayUnableToAccessView { get; set; }

        /// <summary>
        /// Delegate for creating new instance of dialog.
        /// </summary>
        public static Func<INewProfileDialogView> CreateInstance { get; set; } = () =>
        {
            NewProfileDialog dialog = new();
            return dialog;
        };

        /// <summary>
        /// The constructor is private, so instances come only through CreateInstance, which can be
        /// reassigned to return another INewProfileDialogView.
        /// </summary>
        private NewProfileDialog()
        {
            InitializeComponent();

            ProfilesPanel.OnViewSecurityDetails += ProfilesPanel_OnViewSecurityDetails;

            SecurityPanel.RemoveUserGroup += SecurityPanel_OnRemoveUserGroup;
            SecurityPanel.AddUserGroup += SecurityPanel_OnAddUserGroup;
            SecurityPanel.LookUp += SecurityPanel_LookUp;
            SecurityPanel.ViewGroupMembers += SecurityPanel_ViewGroupMembers;
        }

        /// <summary>
        /// View details.
        /// </summary>
        public event EventHandler OnViewSecurityDetails;

        /// <summary>
        /// View a location.
        /// </summary>
        public event EventHandler OnViewLocation;

        /// <summary>
        /// Lookup an object.
        /// </summary>
        public event EventHandler<LookupEventArgs> LookUp;

        /// <summary>
        /// A user/group should be removed from a securable object.
        /// </summary>
        public event EventHandler<object> RemoveUserGroup;

        /// <summary>
        /// User/Goup(s) should be added to securable object.
        /// </summary>
        public event EventHandler<object[]> AddUserGroup;

        /// <summary>
        /// View the members of a netgroup.
        /// </summary>
        public event EventHandler<object> ViewGroupMembers;

        /// <summary>
        /// Add a FilePickerCtrl object.
        /// </summary>
        /// <param name="ctrl">Control to add.</param>
        public void Add(IFilePickerCtrl ctrl)
        {
            ProfilesPanel.Add(ctrl);
        }

        /// <summary>
        /// Clear the property list.
        /// </summary>
        public void Clear()
        {
            ProfilesPanel.Clear();
        }

        /// <summary>
        /// On closing the dialog.
        /// </summary>
        /// <param name="e">Cancel event args.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            PartErrorBar.Visibility = Visibility.Collapsed;
            // Only a close started by OK reaches the base Closing handling, so only then can
            // Closing subscribers cancel it. A close from the X button or Close() is never
            // cancelled here. The error bar is hidden on every close attempt.
            if (DialogResult != null && DialogResult.Value)
            {
                base.OnClosing(e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown modally also closes it, which leads to
            // OnClosing with a true result.
            DialogResult = true;
        }

        private void SecurityPanel_LookUp(object sender, LookupEventArgs e)
        {
            LookUp?.Invoke(sender, e);
        }

        private void SecurityPanel_OnRemoveUserGroup(object sender, object e)
        {
            RemoveUserGroup?.Invoke(sender, e);
        }

        private void SecurityPanel_OnAddUserGroup(object sender, object[] e)
        {
            AddUserGroup?.Invoke(sender, e);
        }

        private void ProfilesPanel_OnViewSecurityDetails(object sender, EventArgs e)
        {
            // Index 1 is the Security tab, second in the XAML order.
            NewProfileTabControl.SelectedIndex = 1;
        }

        private void SecurityPanel_ViewGroupMembers(object sender, object e)
        {
            // The sender passed on is the security panel itself, not the original sender.
            ViewGroupMembers?.Invoke(SecurityPanel, e);
        }

        private void OnWindowBorderMouseMove(object sender, MouseEventArgs e)
        {
            // DragMove only works while the left button is down, so plain mouse movement is
            // ignored.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            DragMove();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public bool? ShowDialog(Object owner)
        {
            // An owner that is neither a Window nor a Control leaves Owner unchanged. A control
            // not yet in a window gives a null owner.
            if (owner is Window)
                Owner = owner as Window;
            else if (owner is Control)
                Owner = System.Windows.Window.GetWindow(owner as Control);
            return ShowDialog();
        }

        /// <summary>
        /// Tell the dialog it has errors, and so it must highlight this.
        /// </summary>
        public void SetDialogToErrorState()
        {
            // Without property errors the bar stays hidden and the tab is not changed.
            if (!ProfilesPanel.HasPropertyErrors)
                return;

            PartErrorBar.Visibility = Visibility.Visible;
            PartErrorBar.ErrorText = ProfilesPanel.GeneratePropertyErrorText();

            // Switch tab.
            NewProfileTabControl.SelectedIndex = 0;

            // Bring property into view
            ProfilesPanel.BringPropertyIntoView();
        }

        /// <summary>
        /// On dialog closed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The owner reference is cleared once the dialog has closed.
            this.Owner = null;
        }
    }
}

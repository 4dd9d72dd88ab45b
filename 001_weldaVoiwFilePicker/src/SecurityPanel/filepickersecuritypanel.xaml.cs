/*
 * WPF code-behind for the security panel. It switches between the security content and an
 * access-unavailable notice, and it forwards hyperlink clicks as requests to view group members.
 */
using System;
using System.Windows;
using weldaVo.iwFilePicker.Common.AccessMessage;

namespace weldaVo.iwFilePicker.SecurityPanel
{
    using System.Diagnostics.CodeAnalysis;

    [ExcludeFromCodeCoverage]
    public partial class FilePickerSecurityPanel : IFilePickerSecurityView
    {
        public event EventHandler<object> ViewGroupMembers;
        private bool displayUnableToAccessView;

        /// <summary>
        /// True collapses the security row and shows the unavailable notice; false does the
        /// reverse. The presenter sets it before each load.
        /// </summary>
        public bool DisplayUnableToAccessView
        {
            get => displayUnableToAccessView;
            set
            {
                displayUnableToAccessView = value;

                if (!displayUnableToAccessView)
                {
                    SecurityViewRow.Visibility = Visibility.Visible;
                    AccessUnavailableViewRow.Visibility = Visibility.Collapsed;
                    return;
                }

                SecurityViewRow.Visibility = Visibility.Collapsed;
                AccessUnavailableViewRow.Visibility = Visibility.Visible;
            }
        }

        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";

        public FilePickerSecurityPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passes the clicked hyperlink's Tag as event data. The sender must be a Hyperlink, or the
        /// cast throws.
        /// </summary>
        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            ViewGroupMembers?.Invoke(this, ((System.Windows.Documents.Hyperlink)sender).Tag);
        }
    }
}

/*
 * A window shown modally through its ShowDialog(owner), which first resolves the owner argument to
 * a window.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace weldaVo.iwFilePicker.SearchTips
{
    /// <summary>The search tips dialog, opened from the search box's help button.</summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerSearchTips : Window, IFilePickerSearchTipsView
    {
        /// <summary>
        /// The constructor is private, so this assignable factory is the only way to create the
        /// window.
        /// </summary>
        public static Func<IFilePickerSearchTipsView> CreateInstance { get; set; } = () => new FilePickerSearchTips();

        private FilePickerSearchTips()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A plain flag with no effect on the window itself; the presenter sets and clears it.
        /// </summary>
        public bool IsSearchTipsOpen { get; set; }

        public string AutomationId { get; set; } = "";

        public string AutomationHelpText { get; set; } = "";

        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }

        public bool? ShowDialog(object owner)
        {
            // A Window owner is used as it is and a control is replaced by its containing window;
            // any other owner, null included, leaves the dialog without one.
            switch (owner)
            {
                case Window ownerWindow:
                    Owner = ownerWindow;
                    break;
                case Control ownerControl:
                    Owner = GetWindow(ownerControl);
                    break;
            }

            return ShowDialog();
        }

        private void OnHelpLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link opens through the shell in its default handler, and Handled stops the
            // hyperlink from navigating on its own.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Clearing Owner after close drops the reference to the owner window.
            Owner = null;
        }
    }
}

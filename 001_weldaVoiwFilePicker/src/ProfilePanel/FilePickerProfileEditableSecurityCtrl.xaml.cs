/*
 * A WPF user control that implements IFilePickerCtrl. Its behaviour matches the location control:
 * it loads its XAML, mirrors its automation id into WPF's automation property and re-raises
 * hyperlink clicks. The one difference is that it passes the original sender to HyperlinkClick
 * instead of itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    ///     Interaction logic for FilePickerProfileEditableSecurityCtrl.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [ExcludeFromCodeCoverage]
    public partial class FilePickerProfileEditableSecurityCtrl : UserControl, IFilePickerCtrl
    {
        /// <summary>
        /// The default factory constructs this control. Because the setter is public, callers can
        /// substitute another IFilePickerCtrl source.
        /// </summary>
        public static System.Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerProfileEditableSecurityCtrl();
        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }
        public string AutomationHelpText { get; set; } = "";

        private string _automationId = "";
        public string AutomationId
        {
            get => _automationId;
            set
            {
                _automationId = value;
                // The id is pushed into the attached AutomationProperties.AutomationId on every
                // set, so UI Automation sees each new value.
                SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public event EventHandler HyperlinkClick;

        public FilePickerProfileEditableSecurityCtrl()
        {
            InitializeComponent();
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike FilePickerLocationCtrl, this passes the original sender, so subscribers
            // receive the clicked element rather than this control.
            HyperlinkClick?.Invoke(sender, e);
        }
    }
}

/*
 * A WPF user control that implements IFilePickerCtrl. It loads its XAML, copies its automation id
 * into the WPF automation property, and raises hyperlink clicks as a public HyperlinkClick event
 * with this control as the sender.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    ///     Interaction logic for FilePickerLocationCtrl.xaml
    /// </summary>
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    [ExcludeFromCodeCoverage]
    public partial class FilePickerLocationCtrl : UserControl, IFilePickerCtrl
    {
        public static System.Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerLocationCtrl();
        /// <summary>
        /// This explicit implementation forwards to the WPF DataContext, so bindings in the XAML
        /// see whatever value is set through the interface.
        /// </summary>
        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }
        public string AutomationHelpText { get; set; } = "";

        private string _automationId = "";
        public string AutomationId
        {
            get => _automationId;
            set
            {
                _automationId = value;
                // The backing field alone is not visible to UI Automation clients; writing the
                // attached AutomationId property is what exposes the id.
                SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public event EventHandler HyperlinkClick;

        public FilePickerLocationCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender becomes this control, not the clicked element. With no subscribers, the
        /// null-conditional call does nothing.
        /// </summary>
        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            HyperlinkClick?.Invoke(this, e);
        }
    }
}

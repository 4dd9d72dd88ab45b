/*
 * A check box control for the profile panel that sets its own state when clicked and copies that
 * state into the automation help text, so UI automation can read the value: "True" when checked,
 * and "False" or empty when unchecked. CreateInstance is a replaceable factory that returns a new
 * instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerBooleanCtrlEx : UserControl, IFilePickerCtrl
    {
        private string _automationId = string.Empty;
        public string AutomationId
        {
            get => _automationId;
            set
            {
                _automationId = value;
                SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
        }

        public string AutomationHelpText { get; set; } = "";

        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerBooleanCtrlEx();

        public FilePickerBooleanCtrlEx()
        {
            this.InitializeComponent();
        }

        private void Checkbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox?.SetValue(AutomationProperties.HelpTextProperty, bool.TrueString);
        }

        private void Checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox?.SetValue(AutomationProperties.HelpTextProperty, CheckBox.IsChecked == null ? string.Empty : bool.FalseString);
        }

        private void CheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // Moves from the state read here to the next one: null becomes false, true becomes
            // null, and false becomes true.
            switch (CheckBox.IsChecked)
            {
                case null:
                    CheckBox.IsChecked = false;
                    break;
                case true:
                    CheckBox.IsChecked = null;
                    break;
                default:
                    CheckBox.IsChecked = true;
                    break;
            }

            // Marking the click handled keeps handlers further along the route from processing it.
            e.Handled = true;
        }

        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }
    }
}

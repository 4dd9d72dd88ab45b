/*
 * Wraps a check box as a profile panel control and keeps its UI Automation data in step with it.
 * The AutomationId setter copies the id onto the attached property, and the check handlers write
 * the current state as automation help text.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerBooleanCtrl : UserControl, IFilePickerCtrl
    {
        private string _automationId = "";
        public string AutomationId
        {
            set
            {
                _automationId = value;
                // The id is stored in the field and also set on the attached property, so
                // automation clients read the same id that the getter returns.
                SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
            get => _automationId;
        }

        public string AutomationHelpText { get; set; } = "";

        public FilePickerBooleanCtrl()
        {
            InitializeComponent();
        }

        private void Checkbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox?.SetValue(AutomationProperties.HelpTextProperty, "True");
        }

        private void Checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Writes "False" when IsChecked holds a value and an empty string when it is null.
            CheckBox?.SetValue(AutomationProperties.HelpTextProperty, CheckBox.IsChecked != null ? "False" : ""); 
        }

        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerBooleanCtrl();

        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
    }

}

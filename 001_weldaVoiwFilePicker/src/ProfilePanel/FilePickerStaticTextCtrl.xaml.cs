/*
 * A WPF user control that implements IFilePickerCtrl and is created through a replaceable
 * CreateInstance factory. The interface's DataContext maps to the control's own DataContext, and
 * setting AutomationId also applies it to the UI Automation ID property.
 */
using System;
using System.Windows.Automation;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class FilePickerStaticTextCtrl : UserControl, IFilePickerCtrl
    {
        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerStaticTextCtrl();

        public FilePickerStaticTextCtrl()
        {
            InitializeComponent();
        }

        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }

        public string AutomationId
        {
            get
            {
                return _automationId;
            }
            set
            {
                _automationId = value;
                // The ID is pushed into AutomationProperties so automation clients can see it. The
                // field only backs the getter, and AutomationHelpText is stored without being
                // applied here.
                SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
        }

        private string _automationId = "";

        public string AutomationHelpText { get; set; } = "";
    }
}

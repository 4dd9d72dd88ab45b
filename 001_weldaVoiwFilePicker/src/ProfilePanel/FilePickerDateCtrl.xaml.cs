/*
 * Wraps a date picker whose validation rules on the SelectedDate binding stay off until the user
 * first focuses it by keyboard or presses a mouse button on it. After that, the rules also run
 * whenever the binding updates the picker.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    /// Interaction logic for FilePickerProfileDateCtrl.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerDateCtrl : UserControl, IFilePickerCtrl
    {
        private string _automationId = "";
        private bool _validationOn;
        public string AutomationHelpText { get; set; } = "";

        public string AutomationId
        {
            get => _automationId;
            set
            {
                _automationId = value;
                SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
        }

        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerDateCtrl();

        public FilePickerDateCtrl()
        {
            InitializeComponent();
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Validation is switched on before the base handler runs, so the rules are active by
            // the time focus arrives.
            TurnOnValidation(true);
            base.OnPreviewGotKeyboardFocus(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            TurnOnValidation(true);
            base.OnPreviewMouseDown(e);
        }

        private void TurnOnValidation(bool bFlag)
        {
            // Repeated calls with the same flag return here, so the binding's rules are walked
            // only when the state actually changes. In this control, only the first focus or mouse
            // press does any work.
            if (_validationOn == bFlag)
                return;

            _validationOn = bFlag;

            var binding = BindingOperations.GetBinding(DatePicker, DatePicker.SelectedDateProperty);
            if (binding == null)
                return;

            foreach (ValidationRule vr in binding.ValidationRules)
            {
                vr.ValidatesOnTargetUpdated = bFlag;
            }
        }

        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }
    }
}

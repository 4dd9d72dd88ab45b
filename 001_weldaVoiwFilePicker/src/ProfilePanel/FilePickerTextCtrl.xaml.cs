/*
 * Code-behind for a profile text box that passes its input events to subscribers, sending the
 * control's DataContext rather than the control. It also sets an error state on the inner text
 * box. On the first keyboard focus or mouse press, the validation rules on the Text binding are
 * switched to also run on source updates. Instances come from the replaceable CreateInstance
 * factory, and the AutomationId setter copies the value into the WPF automation property.
 */
using System;
using lordeTo.TextBox;

#pragma warning disable IDE1006 // Naming Styles

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    /// Interaction logic for FilePickerProfileTextCtrl.xaml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class FilePickerTextCtrl : System.Windows.Controls.UserControl, IFilePickerTextCtrl
    {
        /// <summary>
        /// Automation Id for the Ctrl
        /// </summary>
        string _automationId = "";

        public FilePickerTextCtrl()
        {
            InitializeComponent();
        }

        public string AutomationId
        {
            get => _automationId;
            set
            {
                _automationId = value;
                // Writing the attached AutomationProperties.AutomationId makes the value visible
                // to UI automation; the backing field alone would not be.
                SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, _automationId);
            }
        }

        /// <summary>
        /// AutomationHelpText for the profile control.
        /// </summary>
        public string AutomationHelpText { get; set; } = "";

        public string ErrorIndicatorText { get; set; } = string.Empty;

        /// <summary>
        /// Delegate to create an Instance of this control.
        /// </summary>
        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () =>
        {
            // The factory is static and settable, so callers can replace it; by default each call
            // builds a new control.
            return new FilePickerTextCtrl();
        };

        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }

        public bool IsIntegerInput { get; set; }

        public Int64? IntegerInputMin { get; set; }

        public Int64? IntegerInputMax { get; set; }

        public event Action<object,string> TextBoxTextChanged;

        public event Action<object, System.Windows.Input.TextCompositionEventArgs> TextBoxPreviewTextChanged;

        public event Action<object, System.Windows.DataObjectPastingEventArgs> TextBoxPasting;

        bool _isValidationEnabled = false;

        protected override void OnPreviewGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);
            EnableValidationRules();
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            EnableValidationRules();
        }

        /// <summary>
        /// Runs at most once per control: the flag is set before the binding lookup, so a Text
        /// binding missing at first focus is never looked up again.
        /// </summary>
        void EnableValidationRules()
        {
            if (_isValidationEnabled == true)
            {
                return;
            }
            _isValidationEnabled = true;

            var binding = System.Windows.Data.BindingOperations.GetBinding(TextBox, System.Windows.Controls.TextBox.TextProperty);
            if (binding == null)
            {
                return;
            }

            foreach (var rule in binding.ValidationRules)
            {
                // ValidatesOnTargetUpdated makes each rule also run when the source value is
                // pushed into the text box, so values set from the view model are checked too, not
                // only typed text.
                rule.ValidatesOnTargetUpdated = true;
            }
        }


        private void TextBox_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Subscribers get the DataContext and the event args, so they can set e.Handled to
            // keep typed characters out of the text box.
            TextBoxPreviewTextChanged?.Invoke(DataContext, e);
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The error state is cleared first, so a DataContext that is not a profile view model
            // never keeps a stale error.
            TextBox.weldaVoTextBoxHasError = false;
            TextBoxTextChanged?.Invoke(DataContext, TextBox.Text);

            if (!(DataContext is IFilePickerProfileViewModel ctx))
            {
                return;
            }

            // ValidIntegerInput is read after the TextBoxTextChanged handlers have run, so any
            // update they make shows at once; false turns the error state on.
            TextBox.weldaVoTextBoxHasError = !ctx.ValidIntegerInput;
        }

        private void TextBox_Pasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            // Pasted data also goes to subscribers, so they can cancel a paste that the
            // typed-input event would not see.
            TextBoxPasting?.Invoke(DataContext, e);
        }
    }
}

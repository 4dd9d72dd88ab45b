/*
 * Wraps a searchable combo box whose typed text, button click and focus each raise a LookUp
 * request. It forwards selection and drop-down-closed events to subscribers, with the combo box's
 * DataContext as the sender. A lookup shows a loading message, hands the current text and
 * selection to the LookUp subscriber, and waits on the args' CompletionSource before switching to
 * the no-records message. Flags set during loading and during focus handling stop text and
 * selection changes from starting lookups or notifications while the control itself is changing
 * them. Validation rules on the selected-value binding stay dormant until the first keyboard
 * focus.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using weldaVo.iwFilePicker.Common;
using weldaVo.Common.Properties;
using System.Windows.Interop;

namespace weldaVo.iwFilePicker.ProfilePanel
{
    /// <summary>
    /// Interaction logic for FilePickerProfileComboBox.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerComboBox : UserControl, IFilePickerComboBoxCtrl
    {
        private string _automationId = "";
        public event EventHandler<LookupEventArgs> LookUp;
        public event Action<object, object> SelectionChanged;
        public event EventHandler<RoutedEventArgs> DropDownClosed;
        /// <summary>
        /// Stays true until Loaded, so text changes during initialization do not start lookups.
        /// </summary>
        private bool loadingControl = true;
        private bool _isValidationEnabled;
        public string AutomationHelpText { get; set; } = "";
        private bool gotFocusInProgress;
        private bool lostFocusInProgress;

        public string AutomationId
        {
            get => _automationId;
            set
            {
                _automationId = value;
                SetValue(AutomationProperties.AutomationIdProperty, _automationId);
            }
        }

        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new FilePickerComboBox();
        public FilePickerComboBox()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ComboBox.SelectionChanged += OnComboBoxSelectionChanged;
            ComboBox.WeldaVoDropDownClosed += OnComboBoxDropDownClosed;
            loadingControl = false;
        }

        private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections made while a focus lookup or a lost-focus notification is running are not
            // reported.
            if (gotFocusInProgress || lostFocusInProgress) return;
            SelectionChanged?.Invoke(ComboBox.DataContext, ComboBox.SelectedItem);
        }

        private void OnComboBoxDropDownClosed(object sender, RoutedEventArgs e)
        {
            DropDownClosed?.Invoke(ComboBox.DataContext, e);
        }

        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnPreviewGotKeyboardFocus(e);

            EnableValidationRules();
        }

        private async void Button_OnClick(object sender, RoutedEventArgs e)
        {
            await PerformLookup();
        }

        private async void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (gotFocusInProgress || loadingControl || lostFocusInProgress) return;
            await PerformLookup();
        }

        /// <summary>
        /// The await completes only when a LookUp subscriber completes args.CompletionSource; until
        /// then the drop-down keeps showing the loading label.
        /// </summary>
        private async Task PerformLookup(bool gotFocus = false)
        {
            ComboBox.weldaVoNoRecordsMessage = LocalizableResources.COMMON_LOADING_LABEL;
            var args = new LookupEventArgs(ComboBox.Text)
            {
                IsGotFocus = gotFocus,
                SelectedItem = ComboBox.SelectedItem
            };
            LookUp?.Invoke(this, args);
            await args.CompletionSource.Task;
            ComboBox.weldaVoNoRecordsMessage = LocalizableResources.COMMON_NO_RECORDS_FOUND_LABEL;
        }

        private void EnableValidationRules()
        {
            // This runs once: the flag is set before the binding check, so a missing binding is
            // not looked up again on a later focus.
            if (_isValidationEnabled)
                return;

            _isValidationEnabled = true;

            var binding = BindingOperations.GetBinding(ComboBox, Selector.SelectedValueProperty);
            if (binding == null)
                return;

            foreach (ValidationRule vr in binding.ValidationRules)
            {
                vr.ValidatesOnTargetUpdated = true;
            }
        }

        private async void ComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles up from child elements, so only focus landing on the combo box
            // itself starts a lookup.
            if (!(e.OriginalSource is lordeTo.ComboBox.weldaVoComboBox))
            {
                return;
            }
            gotFocusInProgress = true;
            await PerformLookup(true);
            gotFocusInProgress = false;
        }

        private void ComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus moving between parts of the combo box, such as into its drop-down, does not
            // count as leaving it.
            if (ComboBox.IsKeyboardFocusWithin || lostFocusInProgress || gotFocusInProgress)
                return;
            lostFocusInProgress = true;
            // Leaving the control is reported through the same DropDownClosed event as closing the
            // drop-down.
            DropDownClosed?.Invoke(ComboBox.DataContext, e);
            lostFocusInProgress = false;
        }

        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }
    }
}

/*
 * Code-behind for a numeric advanced search control with a verb combo box and two text boxes.
 * Every edit to either box goes through the Validation event. Typed text, key presses and pasted
 * text are wrapped in AdvancedSearchValidationEventArgs, the subscriber sets Valid, and the edit
 * is blocked when Valid is false. Verb changes are raised as SearchVerbChanged carrying the
 * selected value, and text changes as ValueChanged. CreateInstance lets callers replace how the
 * control is built.
 */
using weldaVo.iwFilePicker.SearchPanel;
using System;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    #region Background worker helper class
    /// <summary>
    /// Pairs a work result with a control result, both held as untyped objects.
    /// </summary>
    internal sealed class BackGroundWorkResult
    {
        public object WorkResult { get; set; }
        public object ControlResult { get; set; }
    }
    #endregion

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class AdvancedSearchNumericCtrl : System.Windows.Controls.UserControl, IAdvancedSearchVerbCtrl, IFilePickerCtrl, IAdvancedSearchValidation, IAdvancedSearchCtrlView
    {
        public event EventHandler<object> SearchVerbChanged;
        public event EventHandler ValueChanged;
        public event EventHandler<AdvancedSearchValidationEventArgs> Validation;

        public AdvancedSearchNumericCtrl()
        {
            InitializeComponent();
        }

        public string AutomationId { get; set; }
        public string AutomationHelpText { get; set; }


        /// <summary>
        /// Passes the combo box's SelectedValue rather than the selected item, with this control as
        /// sender. The cast assumes the handler is attached only to a ComboBox.
        /// </summary>
        private void SearchVerbSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox rdlist = (System.Windows.Controls.ComboBox)sender;
            SearchVerbChanged?.Invoke(this, rdlist.SelectedValue);
        }

        private void OnTextBoxPreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Windows.Controls.TextBox txt = (System.Windows.Controls.TextBox)sender;
            // Builds the text as it would look after the input replaces the selection. For
            // example, with Text "123", SelectionStart 1, SelectionLength 1 and input "9",
            // removing gives "13" and inserting gives "193".
            AdvancedSearchValidationEventArgs searchArgs = new AdvancedSearchValidationEventArgs { Value = txt.Text.Remove(txt.SelectionStart, txt.SelectionLength).Insert(txt.SelectionStart, e.Text), PreviewKey = System.Windows.Input.Key.None };
            this.Validation?.Invoke(sender, searchArgs);
            // Handling the preview event swallows the character. Valid defaults to false, so with
            // no Validation subscriber every typed character is rejected.
            e.Handled = !searchArgs.Valid;
        }

        private void OnTextBoxPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            System.Windows.Controls.TextBox txt = (System.Windows.Controls.TextBox)sender;
            switch (e.Key)
            {
                case System.Windows.Input.Key.Space:
                case System.Windows.Input.Key.D0:
                case System.Windows.Input.Key.D1:
                case System.Windows.Input.Key.D2:
                case System.Windows.Input.Key.D3:
                case System.Windows.Input.Key.D4:
                case System.Windows.Input.Key.D5:
                case System.Windows.Input.Key.D6:
                case System.Windows.Input.Key.D7:
                case System.Windows.Input.Key.D8:
                case System.Windows.Input.Key.D9:
                case System.Windows.Input.Key.OemComma:
                    e.Handled = false;
                    break;

                default:
                    e.Handled = true;
                    break;
            }

            // The validator receives the key and the text as it was before the key. Its Valid flag
            // sets the final Handled value, so the validator decides whether the key reaches the
            // text box.
            AdvancedSearchValidationEventArgs searchArgs = new AdvancedSearchValidationEventArgs { Value = txt.Text, PreviewKey = e.Key };
            this.Validation?.Invoke(sender, searchArgs);
            e.Handled = !searchArgs.Valid;
        }

        private void OnTextBoxPasting(object sender, System.Windows.DataObjectPastingEventArgs e)
        {
            // Only string data can be pasted; any other format is cancelled outright. The
            // validator receives only the pasted text, not the combined result, and a rejection
            // cancels the paste.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                AdvancedSearchValidationEventArgs searchArgs = new AdvancedSearchValidationEventArgs { Value = text, PreviewKey = System.Windows.Input.Key.None };
                this.Validation?.Invoke(sender, searchArgs);

                if (!searchArgs.Valid)
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }


        private void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.ValueChanged?.Invoke(sender, e);
        }


        /// <summary>
        /// Focuses the first box that can take input, then tries the second. If neither is visible,
        /// enabled and writable, focus stays where it was.
        /// </summary>
        public void SetInitialFocus()
        {
            if (this.NumericTextBox1.IsVisible && this.NumericTextBox1.IsEnabled && !this.NumericTextBox1.IsReadOnly)
            {
                this.NumericTextBox1.Focus();
            }
            else if (this.NumericTextBox2.IsVisible && this.NumericTextBox2.IsEnabled && !this.NumericTextBox2.IsReadOnly)
            {
                this.NumericTextBox2.Focus();
            }
        }

        /// <summary>
        /// Static and settable, so replacing it changes how every later instance is created.
        /// </summary>
        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new AdvancedSearchNumericCtrl();

        object IFilePickerCtrl.DataContext
        {
            get => this.DataContext;
            set => this.DataContext = value;
        }
    }
}

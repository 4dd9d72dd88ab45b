/*
 * Code-behind for the date criterion's verb and date inputs. It reports a verb picked in the combo
 * box and any date selection change as events, and moves the initial focus to the first usable
 * date box.
 */
using System;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class AdvancedSearchDateCtrl : UserControl, IAdvancedSearchVerbCtrl
    {
        public AdvancedSearchDateCtrl()
        {
            InitializeComponent();
        }

        public string AutomationId { get; set; }
        public string AutomationHelpText { get; set; }

        public event EventHandler<object> SearchVerbChanged;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Passes the combo box's SelectedValue as the new verb, with this control as sender.
        /// </summary>
        private void SearchVerbSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            SearchVerbChanged?.Invoke(this, comboBox.SelectedValue);
        }

        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () =>
            {
                return new AdvancedSearchDateCtrl();
            };

        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Forwards the date picker itself as sender rather than this control.
        /// </summary>
        private void OnSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ValueChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Focuses the first date when it is visible and enabled, otherwise the second. If neither
        /// qualifies, focus is not moved.
        /// </summary>
        public void SetInitialFocus()
        {
            if (FirstDate.IsVisible && FirstDate.IsEnabled)
            {
                FirstDate.Focus();
            }

            else if (SecondDate.IsVisible && SecondDate.IsEnabled)
            {
                SecondDate.Focus();
            }
        }
    }
}

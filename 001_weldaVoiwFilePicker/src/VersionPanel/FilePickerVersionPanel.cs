/*
 * A WPF user control that shows either the version list or, in its place, a row saying access is
 * unavailable. It exposes its data context through the control interface and turns list selection
 * changes and checkbox clicks into one SelectionChanged event. The presenter answers that event by
 * re-reading the data context, not the event arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;
using Control = System.Windows.Controls.Control;
using UserControl = System.Windows.Controls.UserControl;

namespace weldaVo.iwFilePicker.VersionPanel
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerVersionPanel : UserControl, IFilePickerVersionView, IFilePickerCtrl
    {
        private bool displayUnableToAccessView = false;
        
        public event EventHandler SelectionChanged;

        public FilePickerVersionPanel()
        {
            InitializeComponent();
        }
        
        public bool DisplayUnableToAccessView
        {
            get => displayUnableToAccessView;
            // Both elements are updated on every assignment, even an unchanged one, so exactly one
            // of the list and the unavailable row is visible.
            set
            {
                displayUnableToAccessView = value;
                
                if (!displayUnableToAccessView)
                {
                    ListBox.Visibility = Visibility.Visible;
                    AccessUnavailableViewRow.Visibility = Visibility.Collapsed;
                }
                else
                {
                    ListBox.Visibility = Visibility.Collapsed;
                    AccessUnavailableViewRow.Visibility = Visibility.Visible;
                }
            }
        }

        public string AutomationId { get; set; } = "";

        public string AutomationHelpText { get; set; } = "";

        /// <summary>
        /// An explicit interface member that forwards to the element's own DataContext, so setting
        /// it through the interface rebinds the control.
        /// </summary>
        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }
        
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Checkbox clicks raise the same event as list selection, because in multiple-selection
        /// mode the checked rows decide the result.
        /// </summary>
        private void CheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            SelectionChanged?.Invoke(sender, e);
        }
    }
}

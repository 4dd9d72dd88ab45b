/*
 * Code-behind for a radio-button control used for boolean advanced search criteria. Each radio
 * button click is forwarded as ValueChanged, with the clicked button as sender. CreateInstance is
 * a static, settable factory, so callers can swap in another IFilePickerCtrl.
 */
using weldaVo.iwFilePicker.Common;
using weldaVo.iwObjects;
using System;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    /// <summary>
    /// Interaction logic for AdvancedSearchBooleanCtrl.xaml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public partial class AdvancedSearchBooleanCtrl : System.Windows.Controls.UserControl, IAdvancedSearchBooleanCtrl, IFilePickerCtrl
    {
        public AdvancedSearchBooleanCtrl()
        {
            InitializeComponent();
        }

        public string AutomationId { get; set; }
        public string AutomationHelpText { get; set; }
        public event EventHandler ValueChanged;

        private void OnRadioButtonClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ValueChanged?.Invoke(sender, e);
        }

        public static Func<IFilePickerCtrl> CreateInstance { get; set; } = () => new AdvancedSearchBooleanCtrl();

        /// <summary>
        /// Explicit interface member that maps IFilePickerCtrl.DataContext onto the WPF
        /// DataContext, so binding through the interface reaches the XAML.
        /// </summary>
        object IFilePickerCtrl.DataContext
        {
            get => this.DataContext;
            set => this.DataContext = value;
        }
    }
}

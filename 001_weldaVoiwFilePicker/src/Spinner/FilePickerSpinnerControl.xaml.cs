/*
 * Shows a spinner animation inside a WPF user control and hides the control when it is stopped.
 * The storyboard is looked up from the Spinner element's resources once the template is applied,
 * so Begin and Stop called before then only toggle visibility.
 */
using weldaVo.iwFilePicker.Common;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace weldaVo.iwFilePicker.Spinner
{
    /// <summary>
    /// Interaction logic for FilePickerSpinnerControl.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerSpinnerControl : UserControl, IFilePickerSpinner
    {
        /// <summary>
        /// Explicit interface member that forwards to the control's own WPF DataContext, so setting
        /// it through IFilePickerCtrl rebinds the XAML.
        /// </summary>
        object IFilePickerCtrl.DataContext 
        { 
            get=> DataContext;
            set => DataContext = value;
        }
        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";
        public FilePickerSpinnerControl()
        {
            InitializeComponent();
        }

        private Storyboard Storyboard { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Storyboard = (Storyboard)Spinner.Resources["SpinnerStoryBoard"];
        }

        public void Begin()
        {
            Storyboard?.Begin();
            Visibility = Visibility.Visible;
        }

        public void Stop()
        {
            Storyboard?.Stop();
            Visibility = Visibility.Collapsed;
        }
    }
}

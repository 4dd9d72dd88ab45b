/*
 * Code-behind for a user control that shows a caption and a data value. It declares three WPF
 * dependency properties, Caption, Data and DataMaxWidth, for the markup to bind to, and the
 * constructor loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// Interaction logic for FilePickerSimpleProfileDataRow.xaml
    /// </summary>
    public partial class FilePickerSimpleProfileDataRow : UserControl
    {
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public string Data
        {
            get { return (string)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public double DataMaxWidth
        {
            get { return (double)GetValue(DataMaxWidthProperty); }
            set { SetValue(DataMaxWidthProperty, value); }
        }

        /// <summary>
        /// Bindings and styles set these values through the property system without calling the CLR
        /// wrappers above, so logic added to those wrappers would be skipped. The defaults are
        /// empty strings and double.MaxValue.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(FilePickerSimpleProfileDataRow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(string), typeof(FilePickerSimpleProfileDataRow), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty DataMaxWidthProperty = DependencyProperty.Register("DataMaxWidth", typeof(double), typeof(FilePickerSimpleProfileDataRow), new PropertyMetadata(double.MaxValue));

        public FilePickerSimpleProfileDataRow()
        {
            this.InitializeComponent();
        }
    }
}

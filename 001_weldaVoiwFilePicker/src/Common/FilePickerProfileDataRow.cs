using System.Windows;
using System.Windows.Controls;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// Additional properties used to present a common Caption / Data view pattern
    /// </summary>
    public class FilePickerProfileDataRow : ContentControl
    {
        /// <summary>
        /// Caption for the row of data
        /// </summary>
        public object Caption
        {
            get { return (object)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }


        /// <summary>
        /// Registered as object rather than string, so a caption can be text or any other content
        /// such as an element; the default is null, which shows nothing.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(object), typeof(FilePickerProfileDataRow), new PropertyMetadata(null));


        /// <summary>
        /// Data value to show in the right of the data view
        /// </summary>
        public object Data
        {
            get { return (object)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }


        /// <summary>
        /// Also typed as object with a null default, so the data side can hold any content, like
        /// Caption.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(FilePickerProfileDataRow), new PropertyMetadata(null));


        /// <summary>
        /// Suggested maximum width for the data view. Is ignored if data is truncated.
        /// </summary>
        public double DataMaxWidth
        {
            get { return (double)GetValue(DataMaxWidthProperty); }
            set { SetValue(DataMaxWidthProperty, value); }
        }


        /// <summary>
        /// The default is double.MaxValue, so the data view is not limited unless a caller sets a
        /// smaller width.
        /// </summary>
        public static readonly DependencyProperty DataMaxWidthProperty =
            DependencyProperty.Register("DataMaxWidth", typeof(double), typeof(FilePickerProfileDataRow), new PropertyMetadata(double.MaxValue));
    }
}

/*
 * Gives a checked-out document its red lock image and any other value no image; the binding is
 * one-way, so ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.ES_ImageSourceConverter
{
    /// <summary>The lock image of a checked-out document; none for other objects.</summary>
    public class ESTF_LockImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each call decodes a new BitmapImage from the picker assembly's pack resource;
            // nothing is cached.
            return value is IWDocument document && document.IsCheckedOut
                ? new BitmapImage(new Uri("pack://application:,,,/iwFilePicker;component/images/LockRed.png"))
                : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

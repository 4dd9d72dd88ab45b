using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace weldaVo.iwFilePicker.Common.Converters
{
    /// <summary>
    /// NullableBooleanToImageConverter.
    /// Maps true to the success image and false or null to the error image, for use as an image element source.
    /// </summary>
    public class NullableBooleanToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Image Pack Uri
        /// </summary>
        private const string ERROR_IMAGE_PACK_URI = "pack://application:,,,/iwFilePicker;component/images/Error.png";
        /// <summary>
        /// Both images are pack URIs into this assembly, so they resolve only while the
        /// iwFilePicker assembly is loaded.
        /// </summary>
        private const string SUCCESS_IMAGE_PACK_URI = "pack://application:,,,/iwFilePicker;component/images/circlegreencheckmark.png";

        #region Convert method

        /// <summary>
        /// Convert method for NullableBooleanToImageSourceConverter.
        /// </summary>
        /// <param name="value">Object to be converted.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">To be specified in XAML</param>
        /// <param name="culture">To specify the culture in which this will be converted.</param>
        /// <returns>Converted Image path</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path;
            // Only a boxed bool true gives success; null, false and any non-bool value give the
            // error image.
            if (value is bool)
                path = (bool)value == true ? SUCCESS_IMAGE_PACK_URI : ERROR_IMAGE_PACK_URI;
            else
                path = ERROR_IMAGE_PACK_URI;
            
            // A new BitmapImage is created on every conversion; nothing is cached.
            return new BitmapImage(new Uri(path));
        }
        #endregion

        #region ConvertBack method

        /// <summary>
        /// ConvertBack method for NullableBooleanToImageSourceConverter. Not supported.
        /// </summary>
        /// <param name="value">Object to be converted.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">To be specified in XAML</param>
        /// <param name="culture">To specify the culture in which this will be converted.</param>
        /// <returns>Nothing; always throws.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}

using System;
using System.Globalization;
using System.Windows.Data;
using weldaVo.Utilities;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>Shows a size in bytes the way the rest of the picker does (e.g. "12 KB").</summary>
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IConvertible size && !(value is string) ? FileUtil.DeriveFileSizeString(System.Convert.ToInt64(size)) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

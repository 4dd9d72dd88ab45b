/*
 * Maps a bound value to a Visibility for WPF bindings. The element is shown only when the value's
 * text equals the converter parameter's text, ignoring case, and is collapsed otherwise;
 * converting back is not supported.
 */
using weldaVo.Utilities;
using System;
using System.Dynamic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Log = weldaVo.Utilities.Log;

namespace weldaVo.iwFilePicker.Common.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing value or a missing parameter always collapses the element, so an unset
            // binding keeps it hidden.
            if (value == null || parameter == null)
                return Visibility.Collapsed;

            string currentValue = value.ToString();
            string expectedValue = parameter.ToString();
            return string.Equals(currentValue, expectedValue, StringComparison.InvariantCultureIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

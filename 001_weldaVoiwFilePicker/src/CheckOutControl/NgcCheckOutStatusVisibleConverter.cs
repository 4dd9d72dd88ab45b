/*
 * Converts a bound value into the visibility of the lock for a document checked out by this user
 * on this device, the opposite case to CheckOutStatusVisibleConverter; anything else is collapsed,
 * and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.CheckOutControl
{
    /// <summary>Shows the lock of a document the user checked out on this device.</summary>
    public class NgcCheckOutStatusVisibleConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance that markup can reference by static member.
        /// </summary>
        public static readonly NgcCheckOutStatusVisibleConverter Default = new NgcCheckOutStatusVisibleConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IWDocument document && document.IsCheckedOut && document.IsDocumentCheckedOutByMeAtThisDevice
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

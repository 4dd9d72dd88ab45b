/*
 * Converts a bound value into the visibility of the lock for a document that is checked out but
 * not by this user on this device; nulls and non-documents are collapsed, and ConvertBack throws
 * because the binding is one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.CheckOutControl
{
    /// <summary>Shows the lock of a document checked out by someone else, or elsewhere.</summary>
    public class CheckOutStatusVisibleConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance that markup can reference by static member instead of declaring a
        /// resource.
        /// </summary>
        public static readonly CheckOutStatusVisibleConverter Default = new CheckOutStatusVisibleConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IWDocument document && document.IsCheckedOut && !document.IsDocumentCheckedOutByMeAtThisDevice
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

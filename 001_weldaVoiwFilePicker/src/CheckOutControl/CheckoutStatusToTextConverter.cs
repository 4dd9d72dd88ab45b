/*
 * Builds the tooltip text for a check-out lock from a bound document, and does not support
 * converting back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.CheckOutControl
{
    /// <summary>The tooltip of a check-out lock: who has the document checked out.</summary>
    public class CheckoutStatusToTextConverter : IValueConverter
    {
        public static readonly CheckoutStatusToTextConverter Default = new CheckoutStatusToTextConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The result is the localized checked-out label, a space, then the profile's in-use-by
            // description; a document that is not checked out, or a non-document, gives null, so
            // no tooltip is shown.
            return value is IWDocument document && document.IsCheckedOut
                ? $"{LocalizableResources.NATIVE_FILE_PICKER_CHECKED_OUT_BY_LABEL} {document.GetAttributeValueByID(WSProfileAttributeID.imProfileInUseByDescription)}"
                : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

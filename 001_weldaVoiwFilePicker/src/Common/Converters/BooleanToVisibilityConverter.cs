using System;
using System.Windows;
using System.Windows.Data;

namespace weldaVo.iwFilePicker.Common.Converters
{
    /// <summary>
    /// Two-way converter between boolean value and visibility enumeration.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : IValueConverter
    {
        #region Constants

        /// <summary>
        /// Invert parameter constant.
        /// </summary>
        private const string INVERT_PARAMETER = "invert";

        /// <summary>
        /// Collapsed parameter constant.
        /// </summary>
        private const string COLLAPSED_PARAMETER = "Collapsed";

        /// <summary>
        /// Invert collapsed parameter constant.
        /// </summary>
        private const string INVERT_COLLAPSED_PARAMETER = "invertCollapsed";
        #endregion Constants
        #region Implementation of IValueConverter

        /// <summary>
        /// Convert method for BooleanToVisibilityConverter.
        /// Without a recognised parameter, values return hidden or visible.
        /// </summary>
        /// <param name="value">Boolean value.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Optional: "invert", "invertCollapsed" or "Collapsed".</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Return Visibility.Visible if val is true. Visibility.Hidden if false, unless the parameter says otherwise.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null shows as Hidden, even with the collapsed parameters.
            if (value == null)
                return Visibility.Hidden;

            // The parameter match is case-sensitive; an unknown string falls through to Visible or
            // Hidden.
            if (parameter is string)
            {
                switch (parameter as string)
                {
                    case INVERT_PARAMETER:
                        // A non-bool value throws InvalidCastException here and in the other
                        // casts.
                        return ((bool)value) ? Visibility.Hidden : Visibility.Visible;
                    case INVERT_COLLAPSED_PARAMETER:
                        return ((bool)value) ? Visibility.Collapsed : Visibility.Visible;
                    case COLLAPSED_PARAMETER:
                        return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            return ((bool)value) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Convert back for BooleanToVisibilityConverter.
        /// Did not implement the parameters. All values will return hidden or visible.
        /// </summary>
        /// <param name="value">Visibility value.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Return true if value is Visibility.Visible.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null converts back to false.
            if (value == null)
                return false;

            // Both Hidden and Collapsed convert back to false.
            return ((Visibility)value == Visibility.Visible);
        }
        #endregion
    }
}

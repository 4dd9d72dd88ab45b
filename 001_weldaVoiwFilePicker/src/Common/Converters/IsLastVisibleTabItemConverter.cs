using System;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace weldaVo.iwFilePicker.Common.Converters
{
    /// <summary>
    /// This class serves as a converter for the TabItem Visibility. It takes the TabItem
    /// as its first input value.
    /// </summary>
    public class IsLastVisibleTabItemConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts by checking whether the passed TabItem is the last Visible TabItem or not.
        /// </summary>
        /// <param name="values">Collection whose first item is the TabItem.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>True if provided TabItem is the last Visible TabItem else false</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first value is read; any other bound values serve only to make the binding
            // re-evaluate.
            var tabItem = values[0] as TabItem;
            if (tabItem == null)
                return false;

            // Only a TabItem whose logical parent is a TabControl is checked; a TabItem hosted any
            // other way returns false.
            var tabParent = tabItem.Parent as TabControl;
            if (tabParent == null)
                return false;

            // IsVisible also needs the control to be shown on screen, so while the TabControl is
            // not displayed no tab counts as last.
            var lastVisibleTab = tabParent.Items.OfType<TabItem>().LastOrDefault(t => t.IsVisible);
            return lastVisibleTab != null && lastVisibleTab == tabItem;
        }

        /// <summary>
        /// Method is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Data;

namespace weldaVo.iwFilePicker.Common.Converters
{
    using weldaVo.iwFilePicker.FilterMenu;

    /// <summary>
    /// This converter provides the relative image Uri for the value of the ContainerType.
    /// <list type="">
    /// <item>RecentMatters: the recent matter image.</item>
    /// <item>Workspace: the matter image.</item>
    /// <item>Folder: the folder image.</item>
    /// <item>Client: the client image.</item>
    /// </list>
    /// </summary>
    public class FilterContainerTypeToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Determines the image for the passed container type.
        /// </summary>
        /// <param name="value">
        ///     The container type value.
        ///     In the XAML, it is always passed as ContainerType.
        /// </param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>
        ///     The image Uri, or null if the value is not a known container type.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {            
            // None, null and any non-FilterContainerType value all return null.
            if (!(value is FilterContainerType && ((FilterContainerType)value!=FilterContainerType.None)))
                return null;
            Uri result = null;
            FilterContainerType curContainerType = (FilterContainerType)value;
            // Container types without a case here also return null.
            switch (curContainerType)
            {
                case FilterContainerType.RecentMatters:
                    // The URIs are relative, so they resolve against the location of the XAML that
                    // uses this converter.
                    result = new Uri("../images/RecentMatter.png", UriKind.Relative);
                    break;
                case FilterContainerType.Workspace:
                    result = new Uri("../images/Matter.png", UriKind.Relative);
                    break;
                case FilterContainerType.Folder:
                    result = new Uri("../images/Folder.png", UriKind.Relative);
                    break;
                case FilterContainerType.Client:
                    result = new Uri("../images/Client.png", UriKind.Relative);
                    break;
            }
            return result;
        }

        /// <summary>
        /// This method is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

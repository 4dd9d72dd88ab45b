using weldaVo.iwFilePicker.SearchPanel;
using weldaVo.iwFilePicker.FilterMenu;
using weldaVo.IWInterfaces;
using System.Windows.Controls;
using System.Windows;

namespace weldaVo.iwFilePicker.Analytics
{
    /// <summary>
    /// FilePickerAnalyticsCommonProperties implements class IFilePickerAnalyticsCommonProperties
    /// Fetch and save values retrieved from FilePicker instance instead of fetching this information multiple times.
    /// </summary>
    public class FilePickerAnalyticsCommonProperties : IFilePickerAnalyticsCommonProperties
    {
        /// <summary>
        /// This only holds values; it makes no server calls.
        /// </summary>
        public IWWeldaVoServer Server { get; set; }

        public string Locale { get; set; }

        public IWEnumFormType EnumFormType { get; set; }

        /// <summary>
        /// Height and width are stored as strings rather than numbers.
        /// </summary>
        public string WindowHeight { get; set; }

        public string WindowWidth { get; set; }
    }
}

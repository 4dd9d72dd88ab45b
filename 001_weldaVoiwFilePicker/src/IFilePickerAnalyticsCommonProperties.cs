/*
 * Common analytics properties, all settable: server, locale, form type enum, and window height and
 * width held as strings.
 */
namespace weldaVo.iwFilePicker
{
    using weldaVo.IWInterfaces;

    public interface IFilePickerAnalyticsCommonProperties
    {
        IWWeldaVoServer Server { get; set; }

        string Locale { get; set; }

        IWEnumFormType EnumFormType { get; set; }

        string WindowHeight { get; set; }

        string WindowWidth { get; set; }
    }
}

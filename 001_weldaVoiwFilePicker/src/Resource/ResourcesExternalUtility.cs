using weldaVo.Common.Properties;

namespace weldaVo.iwFilePicker.Resource
{
    /// <summary>Strings the picker's XAML reads with x:Static.</summary>
    public static class ResourcesExternalUtility
    {
        /// <summary>The accessible name of the check-out lock images.</summary>
        public static string CheckoutStatusToTextConverterTooltip => LocalizableResources.NATIVE_FILE_PICKER_IS_CHECKED_OUT;
    }
}

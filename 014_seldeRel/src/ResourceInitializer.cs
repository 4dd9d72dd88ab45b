/*
 * Makes the localized resource strings use the application's custom UI culture.
 */
using weldaVo.Common.Properties;
using weldaVo.Utilities;

namespace seldeRel
{
    public static class ResourceInitializer
    {
        public static void InitializeLocale()
        {
            LocalizableResources.Culture = Locale.CustomUICulture;
        }
    }
}

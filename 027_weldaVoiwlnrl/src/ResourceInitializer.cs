/*
 * Applies the configured custom UI culture as the process-wide default thread UI culture; null
 * leaves it unchanged.
 */
using System.Globalization;
using weldaVo.Utilities;

namespace weldaVo.iwlnrl
{
    public static class ResourceInitializer
    {
        public static void InitializeLocale()
        {
            if (Locale.CustomUICulture != null)
            {
                CultureInfo.DefaultThreadCurrentUICulture = Locale.CustomUICulture;
            }
        }
    }
}

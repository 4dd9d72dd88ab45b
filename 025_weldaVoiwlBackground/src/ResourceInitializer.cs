using System.Globalization;
using weldaVo.Utilities;

namespace weldaVo.iwlBackground
{
    /// <summary>
    /// Class to help initialize the resources used in iwlBackground process
    /// </summary>
    public static class ResourceInitializer
    {
        /// <summary>
        /// initialize the locales of the application based on the app.config
        /// </summary>
        public static void InitializeLocale()
        {
            // Without a custom UI culture, the default thread UI culture is left unchanged. It
            // applies to threads that have no culture set explicitly.
            if (Locale.CustomUICulture != null)
            {
                CultureInfo.DefaultThreadCurrentUICulture = Locale.CustomUICulture;
            }

            // all weldaVo assemblies
            iwCommands.ResourceInitializer.InitializeLocale();
        }
    }
}

using weldaVo.Common.Properties;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>Sets the culture of the commands' messages to the one the settings ask for.</summary>
    public static class ResourceInitializer
    {
        public static void InitializeLocale()
        {
            if (Locale.CustomUICulture != null)
            {
                LocalizableResources.Culture = Locale.CustomUICulture;
            }
        }
    }
}

/*
 * Sets the resource strings' culture to the configured custom UI culture for later lookups.
 */
using weldaVo.Utilities;
using System.Runtime;

namespace dalveMex
{
    public static class ResourceInitializer
    {
        public static void InitializeLocale()
        {
            Properties.Resources.Culture = Locale.CustomUICulture;
        }
    }
}

/*
 * Sets the UI culture for localized text: it first runs the shared command library's locale setup,
 * then points two resource sets at Locale.CustomUICulture.
 */
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using IwCmds = weldaVo.iwCommands;
using IwAddinExtension = Com.weldaVo.iwAddinExtension;

namespace Com.weldaVo.WorkOfficeAddIn
{
    public static class ResourceInitializer
    {
        public static void InitializeLocale()
        {
            IwCmds.ResourceInitializer.InitializeLocale();
            IwAddinExtension.Properties.Resources.Culture = Locale.CustomUICulture;
            Properties.Resources.Culture = Locale.CustomUICulture;
        }
    }
}

/*
 * Shows one information box with the add-in assembly's version, the host application's name and
 * the preferred server's display name. With no preferred server the last line is left empty
 * instead of failing.
 */
using System.Windows.Forms;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;

namespace Com.weldaVo.iwAddinExtension
{
    /// <summary>About ("weldaVo.AboutWorkSiteIntegration"): the add-in's version and the server it works with.</summary>
    public class WAddinAbout : WAddinCommand
    {
        protected override int ExecuteCommand()
        {
            string server = WServerMgr.Instance.PreferredServer?.Display_name;
            iwMessageBox.Show($"{LocalizableResources._WELDAVO_NORMAL} {typeof(WAddinAbout).Assembly.GetName().Version}\n{ApplicationName}\n{server}",
                LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return 0;
        }
    }
}

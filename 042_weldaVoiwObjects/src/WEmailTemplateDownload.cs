/*
 * Sets up a config download into the server's EmailTemplates folder under the config folder; the
 * base class runs the download.
 */
using System.IO;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>Downloads the server's e-mail templates (Configs\&lt;server&gt;\EmailTemplates).</summary>
    public class WEmailTemplateDownload : WConfigFileDownload
    {
        /// <summary>
        /// A null server name becomes "", which Path.Combine skips, giving
        /// ConfigFolder\EmailTemplates.
        /// </summary>
        private WEmailTemplateDownload(IiClientV2 restService, string serverDisplayName, bool forceDownload)
            : base(restService, Path.Combine(ConfigFolder, serverDisplayName ?? string.Empty, "EmailTemplates"), forceDownload)
        {
        }

        /// <summary>
        /// The constructor is private, so this is the only way to get one.
        /// </summary>
        public static IWConfigDownload GetInstance(IiClientV2 restService, string serverDisplayName, bool forceDownload)
        {
            return new WEmailTemplateDownload(restService, serverDisplayName, forceDownload);
        }
    }
}

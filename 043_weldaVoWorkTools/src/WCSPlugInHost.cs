using System;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// The plug-in host of the e-mail filing service: besides the document notifications it tells the
    /// plug-ins about e-mails it files, which they may stop. Making one makes it the host of the process.
    /// </summary>
    public class WCSPlugInHost : WPlugInHost
    {
        /// <summary>What this host tells its plug-ins about e-mails.</summary>
        public new enum SupportedNotifications
        {
            BeforeEMailUpload
        }

        /// <summary>Raised for every e-mail notification.</summary>
        public event Action<SupportedNotifications, WNotificationArgs> EMailNotified;

        public WCSPlugInHost()
        {
            ThisHost = this;
        }

        public virtual void OnNotify(SupportedNotifications notification, WNotificationArgs args)
        {
            EMailNotified?.Invoke(notification, args);
        }
    }
}

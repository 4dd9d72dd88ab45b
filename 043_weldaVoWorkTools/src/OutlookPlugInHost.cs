using System;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// The plug-in host of the mail client's add-in: besides the document notifications it tells the
    /// plug-ins about e-mails it files, which they may stop. Making one makes it the host of the process.
    /// </summary>
    public class OutlookPlugInHost : WPlugInHost
    {
        /// <summary>What this host tells its plug-ins about e-mails.</summary>
        public new enum SupportedNotifications
        {
            BeforeEMailUpload
        }

        /// <summary>Raised for every e-mail notification.</summary>
        public event Action<SupportedNotifications, WNotificationArgs> EMailNotified;

        public OutlookPlugInHost()
        {
            ThisHost = this;
        }

        public virtual void OnNotify(SupportedNotifications notification, WNotificationArgs args)
        {
            EMailNotified?.Invoke(notification, args);
        }
    }
}

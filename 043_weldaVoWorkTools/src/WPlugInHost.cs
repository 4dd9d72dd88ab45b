using System;

namespace weldaVo.Work.Tools
{
    /// <summary>
    /// The host of the plug-ins in one application: the client's components tell it what
    /// happens to documents, and it passes each notification to the plug-ins that subscribed.
    /// There is one host per process, <see cref="ThisHost"/>, or none when no host was made.
    /// </summary>
    public class WPlugInHost
    {
        /// <summary>What the host tells its plug-ins about.</summary>
        public enum SupportedNotifications
        {
            PreWeldaVoFileGet,
            PostWeldaVoFileGet,
            TransferStarted,
            TransferCompleted,
            eFileUploadStarting,
            eFileUploadComplete,
            FileUploadBegin,
            FileUploadEnd,
            DocumentProfileChanged
        }

        /// <summary>The host of this process, or null.</summary>
        public static WPlugInHost ThisHost { get; protected set; }

        /// <summary>Raised for every notification, with what it is about.</summary>
        public event Action<SupportedNotifications, WNotificationArgs> Notified;

        public virtual void OnNotify(SupportedNotifications notification, WNotificationArgs args)
        {
            Notified?.Invoke(notification, args);
        }
    }
}

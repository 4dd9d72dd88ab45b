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
            DocumentProfileChanged,
            DMSProfileUpdate
        }

        /// <summary>The host of this process, or null.</summary>
        public static WPlugInHost ThisHost { get; protected set; }

        /// <summary>Raised for every notification, with what it is about.</summary>
        public event Action<SupportedNotifications, WNotificationArgs> Notified;

        public virtual void OnNotify(SupportedNotifications notification, WNotificationArgs args)
        {
            Notified?.Invoke(notification, args);
        }

        /// <summary>Raised for every action of a host application (its SupportedActions value), which plug-ins may cancel.</summary>
        public event Action<object, WNotificationArgs> Acted;

        /// <summary>Tells the plug-ins what the host application does; they may set the args' Cancel.</summary>
        public virtual void OnAction(object action, WNotificationArgs args)
        {
            Acted?.Invoke(action, args);
        }

        /// <summary>Raised when the host application has started, with the application.</summary>
        public event Action<object> StartedUp;

        public virtual void OnStartup(object application)
        {
            StartedUp?.Invoke(application);
        }

        /// <summary>Raised when the host application shuts down.</summary>
        public event EventHandler ShuttingDown;

        public virtual void OnShutdown()
        {
            ShuttingDown?.Invoke(this, EventArgs.Empty);
        }
    }
}

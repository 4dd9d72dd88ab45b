/*
 * Provides event argument types that carry messages from a background service, and an abstract
 * base for services that can be started, stopped and disposed. Subclasses set Name, implement
 * Start and Stop, keep Running current, and raise DisplayMessage or RestartService through the
 * protected Invoke helpers so that listeners receive the manager as sender. The request, info and
 * error argument types add an activity type, result details or error details to the shared message
 * and message id.
 */
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;

namespace weldaVo.iwlBackground
{
    public class WServiceEventArgs : EventArgs
    {
        public string Message { get; set; }

        /// <summary>
        /// Names the notification a message belongs to, so that later messages of the same
        /// activity (an end after a begin) find it in the agent's panel.
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>The id of the notification of an activity: one per activity type.</summary>
        public static string IdFromMessage(WIPCActivity activity)
        {
            // Returns null when activity is null; otherwise the ToString text of its activity
            // type.
            return activity?.ActivityType.ToString();
        }
    }
    public class WServiceRequestEventArgs : WServiceEventArgs
    {
        public WIPCActivityType ActivityType { get; set; }
    }
    public class WServiceInfoEventArgs : WServiceEventArgs
    {
        public WIPCActivityResultDetail[] Details { get; set; }
    }

    public class WServiceErrorEventArgs : WServiceEventArgs
    {
        public WIPCActivityErrorDetail[] Details { get; set; }
    }

    public abstract class WServiceManager : IDisposable
    {
        public delegate void DelegateMessage(WServiceManager sender, WServiceEventArgs e);
        /// <summary>
        /// Set by the first Dispose(bool) call; the base holds nothing else to release, so later
        /// calls do nothing.
        /// </summary>
        private bool disposedValue;

        protected WServiceManager()
        {
            Running = false;
        }

        public bool Running { get; protected set; }

        public string Name { get; protected set; }

        public abstract bool Start();

        public abstract bool Stop();

        public virtual event DelegateMessage DisplayMessage;

        protected void InvokeDisplayMessage(WServiceEventArgs e)
        {
            DisplayMessage?.Invoke(this, e);
        }

        /// <summary>
        /// Reports the feature as enabled unless a subclass overrides it.
        /// </summary>
        public virtual bool IsFeatureEnabled => true;

        public virtual event EventHandler RestartService;

        protected void InvokeRestartService()
        {
            RestartService?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subclasses override this to release their own resources and then call the base.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

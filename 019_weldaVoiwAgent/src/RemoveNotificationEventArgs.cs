using System;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// event args for removed notification
    /// </summary>
    public class RemoveNotificationEventArgs : EventArgs
    {
        /// <summary>
        /// Typed as object, so any control instance can be carried.
        /// </summary>
        public object NotificationControl { get; set; }
    }
}

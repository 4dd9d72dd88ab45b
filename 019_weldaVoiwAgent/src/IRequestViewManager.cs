using System.Collections.Generic;
using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Interface for managing a list of request notifications.
    /// Allows overwrite and aggregation of the requests.
    /// </summary>
    public interface IRequestViewManager
    {
        /// <summary>
        /// Add a new notification message.
        /// </summary>
        /// <param name="e">Information about the new message.</param>
        /// <returns>A control which represents the message.</returns>
        IViewUserControlRequest Add(WServiceRequestEventArgs e);

        /// <summary>
        /// Update existing notifications.
        /// </summary>
        /// <param name="e">Info about the new notification</param>
        void Update(WServiceCountingEventArgs e);

        /// <summary>
        /// Clear all messages
        /// </summary>
        void Clear();

        /// <summary>
        /// Retrieve a list of existing notifications.
        /// </summary>
        WServiceEventArgs[] Messages { get; }

        /// <summary>
        /// Remove notification messages.
        /// </summary>
        /// <param name="messages">List of surviving messages.</param>
        /// <returns>list of messages to be removed.</returns>
        object[] RemoveMessages(WServiceEventArgs[] messages);
    }
}

using System.Collections.Generic;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Interface for managing a list of result notifications.
    /// Allows overwrite and aggregation of the notifications.
    /// </summary>
    public interface IResultViewManager
    {
        /// <summary>
        /// Add a new notification message.
        /// </summary>
        /// <param name="e">Information about the new message.</param>
        /// <returns>A control which represents the message.</returns>
        IViewUserControlResult Add(WServiceResultEventArgs e);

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
        /// <param name="messages">List of surviving notification ID's.</param>
        /// <param name="cFailures">Number of surviving messages that are failures.</param>
        /// <returns>list of messages to be removed.</returns>
        object[] RemoveMessages(WServiceEventArgs[] messages, out int cFailures);
    }
}

using System.Linq;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// View lifetime management for message box controls.
    /// </summary>
    public interface IMessageBoxViewManager
    {
        /// <summary>
        /// Create a new message box from the event args.
        /// </summary>
        /// <param name="e">Message requests information.</param>
        /// <returns>Control containing message box.</returns>
        IViewUserControlMessageBox Add(WMessageBoxEventArgs e);

        /// <summary>
        /// Clear message box from the list
        /// </summary>
        void Clear();

        /// <summary>
        /// Retrieve a list of all the displayed messages.
        /// </summary>
        WServiceEventArgs[] Messages { get; }

        /// <summary>
        /// Delete messages from the view.
        /// </summary>
        /// <param name="messages">Updated message set</param>
        /// <returns>Specific message box controls to be removed.</returns>
        object[] RemoveMessages(WServiceEventArgs[] messages);

        /// <summary>
        /// Something added removed a notification
        /// </summary>
        event RemoveViewNotificationEventHandler RemoveNotification;
    }
}

using System.Linq;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Handle notification queues.
    /// </summary>
    public interface IWNotificationManager
    {
        /// <summary>
        /// Remove all notifications from all queues.
        /// </summary>
        void ClearAllNotifications();

        /// <summary>
        /// Handle a message from an ITW
        /// </summary>
        /// <param name="e">Message event</param>
        /// <param name="isFailure">Did this messages indicate failure that usually needs attention.</param>
        void DisplayMessage(WServiceEventArgs e, out bool isFailure);
    }
}

using System;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// External view control interface for IW agent request messages.
    /// </summary>
    public interface IViewUserControlRequest
    {
        /// <summary>
        /// Return a pointer to the actual object. Needed for forms to callbacks.
        /// </summary>
        object Object { get; }

        /// <summary>
        /// Display the in progress message.
        /// </summary>
        /// <param name="s">Message text</param>
        void SetMessage(string s);

        /// <summary>
        /// Update the counter information.
        /// </summary>
        /// <param name="s">current count (as plain text)</param>
        void SetCounter(string s);

        /// <summary>
        /// Set the correct icon for an in progress activity.
        /// </summary>
        /// <param name="activity">What kind of activity is in progress.</param>
        void SetImage(weldaVo.iwObjects.WIPCActivityType activity);

        /// <summary>
        /// The control is loaded
        /// </summary>
        event EventHandler ViewLoad;
    }
}

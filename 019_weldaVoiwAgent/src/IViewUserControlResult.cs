using System;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Represents an result notification to the view agent.
    /// </summary>
    public interface IViewUserControlResult
    {
        /// <summary>
        /// Return a pointer to the actual object. Needed for forms to callbacks.
        /// </summary>
        object Object { get; }

        /// <summary>
        /// Set event data.
        /// </summary>
        /// <param name="result">Data of the event</param>
        void DataBinding(WServiceResultEventArgs result);

        /// <summary>
        /// Set an updated message.
        /// </summary>
        /// <param name="s">New message</param>
        void SetMessage(string s);

        /// <summary>
        /// Mark the item as Failed.
        /// </summary>
        void ShowAsFailure();

        /// <summary>
        /// Mark the item as Succeeded.
        /// </summary>
        void ShowAsSucceeded();

        /// <summary>
        /// Mark the item as Offline.
        /// </summary>
        void ShowAsOffline();

        /// <summary>
        /// Display only part of the detail links.
        /// </summary>
        /// <param name="threshold">Limitiation of links to be displayed.</param>
        void ShowPartialDetails(int threshold);

        /// <summary>
        /// Show all the links.
        /// </summary>
        void ShowAllDetails();

        /// <summary>
        /// Change the icon based on the reported activity.
        /// </summary>
        /// <param name="activity">Activity to be represented.</param>
        void SetImage(weldaVo.iwObjects.WIPCActivityType activity);

        /// <summary>
        /// Add details link to the message.
        /// </summary>
        /// <param name="url">URI of the file to open when clicked.</param>
        /// <param name="altText">Text of the link</param>
        /// <param name="tooltip">Tool tip of the link.</param>
        void AddDetailItem(string url, string altText, string tooltip);

        /// <summary>
        /// Turn on the show details link for multiple links.
        /// </summary>
        void EnableViewAll();

        /// <summary>
        /// Turn off the show details link for multiple links.
        /// </summary>
        void DisableViewAll();

        /// <summary>
        /// The control is loaded
        /// </summary>
        event EventHandler ViewLoad;

        /// <summary>
        /// Clicking on the notificatin control (but not on a link).
        /// </summary>
        event EventHandler ToggleDetails;

        /// <summary>
        /// Clicking on a details link in the notification
        /// </summary>
        event ResultLinkEventHandler LinkClicked;
    }
}

using System;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// External interface for messages that present OK/Cancel options.
    /// </summary>
    public interface IViewUserControlMessageBox
    {
        /// <summary>
        /// Return a pointer to the actual object. Needed for forms to callbacks.
        /// </summary>
        object Object { get; }

        /// <summary>
        /// Set the message string.
        /// </summary>
        /// <param name="s"></param>
        void SetMessage(string s);

        /// <summary>
        /// Set the Yes / No buttons
        /// </summary>
        void ShowYesNoButtons();
        /// <summary>
        /// Set the Retry / Cancel buttons.
        /// </summary>
        void ShowRetryCancelButtons();

        /// <summary>
        /// User selected OK/YES/RETRY
        /// </summary>
        event EventHandler ButtonOKClicked;
        /// <summary>
        /// User selected NO / CANCEL
        /// </summary>
        event EventHandler ButtonCancelClicked;

    }
}

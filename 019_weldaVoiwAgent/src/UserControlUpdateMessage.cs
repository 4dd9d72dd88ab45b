/*
 * Reuses one banner for several update outcomes: each public Display method swaps the icon and the
 * message through the private Display, while the Close link is added once in the constructor and
 * re-raised as ButtonCloseClicked.
 */
using System;

namespace weldaVo.iwAgent
{
    /// <summary>The banner of an update's outcome: installed, up to date, or the check failed.</summary>
    public class UserControlUpdateMessage : NotificationControl
    {
        /// <summary>
        /// No icon or message is set here, so the banner stays blank until one of the Display
        /// methods is called.
        /// </summary>
        public UserControlUpdateMessage()
        {
            Rows.Controls.Add(NewLink("Close", (sender, e) => ButtonCloseClicked?.Invoke(this, EventArgs.Empty)));
        }

        public event EventHandler ButtonCloseClicked;

        public void DisplayUpdateSucceeded() => Display(LoadedImages.EWorkImages.Updated, "The update was installed.");

        public void DisplayWdwUpdateSucceeded() => Display(LoadedImages.EWorkImages.Updated, "weldaVo Work Desktop was updated. Open your Office programs again to use it.");

        public void DisplayUpToDate() => Display(LoadedImages.EWorkImages.Succeeded, "You're up to date.");

        public void DisplayCheckUpdatesFailed() => Display(LoadedImages.EWorkImages.Error, "Updates could not be checked. Try again later.");

        /// <summary>
        /// Sets the icon and the message together, so a later outcome fully replaces an earlier one
        /// on the same instance.
        /// </summary>
        private void Display(LoadedImages.EWorkImages image, string text)
        {
            Icon.Image = LoadedImages.GetImage(image);
            MessageLabel.Text = text;
        }
    }
}

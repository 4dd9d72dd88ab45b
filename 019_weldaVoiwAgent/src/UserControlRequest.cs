/*
 * A notification row for a pending request, showing an icon for the activity type, the message and
 * a counter label appended to the first row. All three are set through the UI-thread helper.
 */
using System;
using System.Windows.Forms;
using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
    /// <summary>A pending request in the panel: what is being done and how many are under way.</summary>
    public class UserControlRequest : NotificationControl, IViewUserControlRequest
    {
        private readonly Label _counter = NewLabel(string.Empty, 60);

        public UserControlRequest()
        {
            ((FlowLayoutPanel)Rows.Controls[0]).Controls.Add(_counter);
            Load += (sender, e) => ViewLoad?.Invoke(this, e);
        }

        public event EventHandler ViewLoad;

        public void SetMessage(string s) => Ui(() => MessageLabel.Text = s);

        /// <summary>
        /// "3" shows as "(3)"; an empty string clears the label.
        /// </summary>
        public void SetCounter(string s) => Ui(() => _counter.Text = string.IsNullOrEmpty(s) ? string.Empty : "(" + s + ")");

        public void SetImage(WIPCActivityType activity) => Ui(() => Icon.Image = LoadedImages.GetImage(activity));
    }
}

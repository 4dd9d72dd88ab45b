/*
 * Holds notification controls in a scrolling top-down list whose first child is shown on top. Each
 * Display method turns a view's Object into a control and moves it to index 0, adding it first if
 * it is new. The "No notifications" label stays in the list as its last remaining child and is
 * shown whenever nothing else is.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>The notification panel: the newest notification on top; a note when there is none.</summary>
    public class UserControlStatusReport : UserControl
    {
        private readonly FlowLayoutPanel _list = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, BackColor = Color.White };
        private readonly Label _empty = new Label { Text = "No notifications", AutoSize = true, ForeColor = Color.Gray, Margin = new Padding(12) };

        public UserControlStatusReport()
        {
            BackColor = Color.White;
            _list.Controls.Add(_empty);
            Controls.Add(_list);
        }

        public void DisplayRequest(IViewUserControlRequest req) => Show(req.Object as Control);

        public void DisplayResult(IViewUserControlResult res) => Show(res.Object as Control);

        public void DisplaySyncCheckin(IViewUserControlSyncCheckin sync) => Show(sync.Object as Control);

        public void DisplayMessageBox(IViewUserControlMessageBox msgbox) => Show(msgbox.Object as Control);

        public void ClearNotifications()
        {
            // Copied with ToArray because disposing a control takes it out of the collection being
            // enumerated; the empty label is kept.
            foreach (Control control in _list.Controls.Cast<Control>().Where(c => c != _empty).ToArray())
            {
                control.Dispose();
            }
            _empty.Visible = true;
        }

        public void RemoveNotifications(object[] controls)
        {
            foreach (Control control in controls.OfType<Control>())
            {
                _list.Controls.Remove(control);
                control.Dispose();
            }
            // A count of one means only the empty label is left.
            _empty.Visible = _list.Controls.Count == 1;
        }

        private void Show(Control control)
        {
            // A view whose Object is not a Control is ignored.
            if (control == null)
            {
                return;
            }
            if (!_list.Controls.Contains(control))
            {
                _list.Controls.Add(control);
            }
            // A control already shown, such as a reused sync/check-in list, moves back to the top
            // instead of being added twice.
            _list.Controls.SetChildIndex(control, 0);
            _empty.Visible = false;
        }
    }
}

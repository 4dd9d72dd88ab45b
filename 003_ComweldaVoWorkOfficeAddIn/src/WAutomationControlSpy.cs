using System;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// For the automation API: a snapshot, as JSON, of the visible controls under a window of
    /// this process (type, name, text, bounds, enabled, children).
    /// </summary>
    public class WAutomationControlSpy
    {
        private readonly Control _root;

        private WAutomationControlSpy(Control root)
        {
            _root = root;
        }

        /// <summary>A spy on the control with the handle; null when the handle is no control of this process.</summary>
        public static WAutomationControlSpy CreateInstance(IntPtr windowHandle)
        {
            Control root = Control.FromHandle(windowHandle);
            return root == null ? null : new WAutomationControlSpy(root);
        }

        public string TakeSnapshot()
        {
            return Snapshot(_root).ToString();
        }

        private static JObject Snapshot(Control control)
        {
            var children = new JArray();
            foreach (Control child in control.Controls)
            {
                if (child.Visible)
                {
                    children.Add(Snapshot(child));
                }
            }
            return new JObject
            {
                ["type"] = control.GetType().Name,
                ["name"] = control.Name,
                ["text"] = control.Text,
                ["bounds"] = new JArray(control.Left, control.Top, control.Width, control.Height),
                ["enabled"] = control.Enabled,
                ["children"] = children
            };
        }
    }
}

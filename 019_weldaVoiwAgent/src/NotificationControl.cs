using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// The layout the agent's notifications and panels share: a column of rows, the first an icon
    /// and a message; and the helpers that make their labels, links and buttons. Calls from
    /// other threads are carried over to the window's thread.
    /// </summary>
    public abstract class NotificationControl : UserControl
    {
        protected readonly FlowLayoutPanel Rows = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = Point.Empty };
        protected readonly PictureBox Icon = new PictureBox { Size = new Size(20, 20), SizeMode = PictureBoxSizeMode.CenterImage, Margin = new Padding(4) };
        protected readonly Label MessageLabel = NewLabel(string.Empty, 280);

        protected NotificationControl()
        {
            BackColor = Color.White;
            Width = 330;
            // The rows size themselves; the control takes their height.
            Rows.SizeChanged += (sender, e) => Height = Rows.Height + 4;
            var header = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
            header.Controls.Add(Icon);
            header.Controls.Add(MessageLabel);
            Rows.Controls.Add(header);
            Controls.Add(Rows);
        }

        public object Object => this;

        /// <summary>Runs on the window's thread once the control has a window; right away before.</summary>
        protected void Ui(Action action)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        public static Label NewLabel(string text, int width)
        {
            return new Label { Text = text, AutoSize = true, MaximumSize = new Size(width, 0), Margin = new Padding(4, 6, 4, 4) };
        }

        public static LinkLabel NewLink(string text, EventHandler click)
        {
            var link = new LinkLabel { Text = text, AutoSize = true, Margin = new Padding(4) };
            link.LinkClicked += (sender, e) => click(sender, EventArgs.Empty);
            return link;
        }

        public static Button NewButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, BackColor = Color.FromArgb(59, 105, 242), ForeColor = Color.White, Margin = new Padding(4) };
            button.FlatAppearance.BorderSize = 0;
            button.Click += click;
            return button;
        }

        /// <summary>A row of the given controls.</summary>
        public static FlowLayoutPanel NewRow(params Control[] controls)
        {
            var row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
            row.Controls.AddRange(controls);
            return row;
        }
    }
}

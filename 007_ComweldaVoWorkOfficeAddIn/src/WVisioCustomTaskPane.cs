using System;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// A pane of the Visio add-in seen as a task pane: Visio has none of the add-in runtime, so
    /// the pane is an anchor window of Visio's (its caption the title) with one of the ribbon's
    /// controls set into it. The ribbon owns the control and the window; disposing the pane only
    /// lets them go.
    /// </summary>
    public class WVisioCustomTaskPane : CustomTaskPane
    {
        private Microsoft.Office.Interop.Visio.Window _window;

        public WVisioCustomTaskPane(Microsoft.Office.Interop.Visio.Window window, UserControl control)
        {
            _window = window;
            Control = control;
            Title = window?.Caption;
        }

        public UserControl Control { get; private set; }

        public string Title { get; }

        public dynamic Window => _window;

        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public event EventHandler VisibleChanged;

        public bool Visible
        {
            get { return _window != null && _window.Visible; }
            set
            {
                if (_window == null || _window.Visible == value)
                {
                    return;
                }
                _window.Visible = value;
                VisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            _window = null;
            Control = null;
        }
    }
}

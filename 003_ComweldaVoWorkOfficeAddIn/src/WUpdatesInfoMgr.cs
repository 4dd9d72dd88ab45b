/*
 * Shows an updates banner as an Office custom task pane docked at the top whenever the shared
 * update monitor reports an update, and removes it when the pane is hidden. The constructor
 * subscribes to the monitor and starts it. Each notification stores the link text it carries and
 * runs ShowTaskPane on the dispatcher captured at construction. ShowTaskPane discards any existing
 * pane before building a fresh one, then wires its VisibleChanged and the hosted control's
 * HyperLinkClick back to this object. Pane lookup, creation and removal go through overridable
 * members that use the ribbon and a fixed pane name.
 */
using Com.weldaVo.iwAddinExtension;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using System;
using System.Windows.Forms;
namespace Com.weldaVo.WorkOfficeAddIn
{
    public class WUpdatesInfoMgr : IDisposable
    {
        #region Private Fields

        private readonly WRibbonBase _wsRibbon;
        /// <summary>
        /// Captured on the thread that runs the constructor, so monitor callbacks from any thread
        /// are run there before they touch the task pane.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _dispatcher;
        private readonly WUpdateAvailableMonitor _updatesMonitor;
        private bool disposedValue;
        private string _hyperLink;
        #endregion

        #region Private Constructrors

        /// <summary>
        /// Leaves the ribbon null, so a subclass built only through this constructor has to
        /// override the pane lookup, add and remove members, which otherwise dereference it.
        /// </summary>
        protected WUpdatesInfoMgr()
        {
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _updatesMonitor = WUpdateAvailableMonitor.Instance;
            _updatesMonitor.UpdateAvailableChanged += OnUpdatesAvailableChanged;
            _updatesMonitor.Start();
        }

        private WUpdatesInfoMgr(WRibbonBase wsRibbon): this()
        {
            _wsRibbon = wsRibbon ?? throw new ArgumentNullException(nameof(wsRibbon));
        }
        #endregion

        #region Public Methods

        public static WUpdatesInfoMgr CreateInstance(WRibbonBase ribbon)
        {
            return new WUpdatesInfoMgr(ribbon);
        }

        public void ShowTaskPane(bool bShow)
        {
            try
            {
                // Any pane already present is detached and removed first, so a repeated show
                // leaves one pane with one set of handlers, and a hide stops after this step.
                var taskPane = GetCustomTaskPane();
                if (taskPane != null)
                {
                    UnHook(taskPane);
                    RemoveCutomTaskPane();
                }

                if (bShow)
                {
                    // After the ribbon adds the pane, it is fetched again by name; any failure in
                    // this block is logged below rather than thrown.
                    taskPane = (CustomTaskPane)AddCustomTaskPane();
                    Hook(taskPane);
                    SetPaneLayout(taskPane);
                    taskPane.Visible = true;
                }

            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, $@"failed to show/hide ({bShow}) updates info bar");
            }
        }
        #endregion

        #region Protected Methods

        protected virtual IWUpdatesInfoControl GetControl(CustomTaskPane taskPane)
        {
            if (taskPane == null)
            {
                return null;
            }

            // Only the direct children of the pane's hosted control are searched, and the first
            // that implements the interface is returned; null means no link handler gets wired.
            foreach (var ctrl in taskPane.Control.Controls)
            {
                if(ctrl is IWUpdatesInfoControl customCtrl)
                {
                    return customCtrl;
                }
            }

            return null;
        }

        protected virtual CustomTaskPane GetCustomTaskPane()
        {
            return _wsRibbon.GetCustomTaskPane("weldaVo.AddinUpdatesInfo");
        }

        protected virtual object AddCustomTaskPane()
        {
            _wsRibbon.AddUpdatesInfoCustomTaskPane();
            return GetCustomTaskPane();
        }

        protected virtual void RemoveCutomTaskPane()
        {
            _wsRibbon.HideCustomTaskPane("weldaVo.AddinUpdatesInfo");
        }

        #endregion

        #region Private Methods

        private void Hook(IWUpdatesInfoControl ctrl)
        {
            if (ctrl == null)
            {
                return;
            }

            ctrl.HyperLinkClick += OnHyperLinkClick;
        }

        private void Hook(CustomTaskPane taskPane)
        {
            if(taskPane == null)
            {
                return;
            }

            taskPane.VisibleChanged += OnVisibleChanged;
            Hook(GetControl(taskPane));
        }

        private void UnHook(IWUpdatesInfoControl ctrl)
        {
            if (ctrl == null)
            {
                return;
            }

            ctrl.HyperLinkClick -= OnHyperLinkClick;
        }

        private void UnHook(CustomTaskPane taskPane)
        {
            if (taskPane == null)
            {
                return;
            }

            taskPane.VisibleChanged -= OnVisibleChanged;
            UnHook(GetControl(taskPane));
        }

        /// <summary>
        /// When the pane raises this with Visible false, it is torn down through
        /// ShowTaskPane(false).
        /// </summary>
        private void OnVisibleChanged(object sender, EventArgs e)
        {
            var myPane = sender as CustomTaskPane;
            if(myPane != null && !myPane.Visible)
            {
                OnClose(sender, e);
            }
        }

        private void OnClose(object sender, EventArgs e)
        {
            ShowTaskPane(false);
        }

        private void OnHyperLinkClick(object sender, EventArgs e)
        {
            Help.ShowHelp(null, _hyperLink);
        }

        private void OnUpdatesAvailableChanged(object sender, string e)
        {
            _hyperLink = e;
            // Invoke blocks the monitor's calling thread until the pane has been rebuilt on the
            // captured dispatcher.
            _dispatcher.Invoke(() =>
            {
                ShowTaskPane(true);
            });
        }

        private static void SetPaneLayout(CustomTaskPane pane)
        {
            // The 72-unit height is scaled by icon size: 32-pixel icons give a scale of 1.0 and a
            // height of 72, while 48-pixel icons give 1.5 and 108.
            float scale = SystemInformation.IconSize.Height / 32f;
            pane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionTop;
            pane.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoVertical;
            pane.Height = (int)(72 * scale);
        }
        #endregion

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the managed path detaches from the monitor and disposes it; once the
                    // flag is set, further calls do nothing.
                    _updatesMonitor.UpdateAvailableChanged -= OnUpdatesAvailableChanged;
                    _updatesMonitor.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

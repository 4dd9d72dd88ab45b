/*
 * Runs the agent's tray window. It builds a caption panel, an auto-update banner panel and a
 * work-area panel, then turns most user actions into events of the view interface. Those actions
 * come from tray icon clicks, the two context menus, and buttons on the child controls. Display
 * calls from other threads are moved onto the UI thread with Invoke before any control is touched.
 * The window starts off-screen and hidden. It is shown by setting Opacity to 1 and hidden again on
 * close, on Escape or when the auto-hide timer fires. A real close happens only after CanClose has
 * been set by a session-end query or a restart.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using weldaVo.iwObjects;
using weldaVo.IWInterfaces;

using Microsoft.Win32;

using weldaVo.Utilities;
using weldaVo.Common.LocalizableRes;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Form behind IViewAgentForm. Its state is CanClose, which gates closing, AutoUpdateEnabled,
    /// which gates the update controls, and the child controls. Those controls are created once in
    /// InitializePanels and, for settings and about, may later be disposed by HideAutoUpdateMenu.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FormAgent : LocalizableFormAgent, IViewAgentForm
    {
        /// <summary>
        /// Draws the configure context menu. It is hooked to contextMenuStripConfigure in
        /// InitializePanels with a size scaled from AutoScaleDimensions.
        /// </summary>
        private OwnerDrawConfigureMenu _menuConfigure;

        /// <summary>
        /// Fills panelCaption. Its close button hides the view and its configure button opens the
        /// configure menu at a computed position.
        /// </summary>
        private UserControlCaption _userControlCaption;
        /// <summary>
        /// Banner control shown when the InstallUpdate flag is set. Like the other banner controls,
        /// it lives in panelAutoupdate and is toggled only by UpdateAutoUpdateBanner.
        /// </summary>
        private UserControlInstallUpdate _userControlInstallUpdate;
        /// <summary>
        /// Hosts the notification list in the work area. DisplayRequest, DisplayResult,
        /// DisplaySyncCheckin, DisplayMessageBox, ClearNotifications and RemoveNotifications all
        /// hand their work to it.
        /// </summary>
        private UserControlStatusReport _userControlStatusReport;
        private UserControlUpdateAvailable _userControlUpdateAvailable;
        private UserControlUpdateFailed _userControlUpdateFailed;
        private UserControlRestartAfterUpdate _userControlRestartAfterUpdate;
        private UserControlUpdateDownloadFailed _userControlUpdateDownloadFailed;
        /// <summary>
        /// Becomes null after HideAutoUpdateMenu disposes it, which is why later code tests it
        /// before use.
        /// </summary>
        private UserControlUpdateSettings _userControlUpdateSettings;
        /// <summary>
        /// Like the settings control, this is disposed and set to null by HideAutoUpdateMenu, so
        /// every later access goes through a null check.
        /// </summary>
        private UserControlAboutUpdate _userControlAboutUpdate;
        private UserControlUpdateInProgress _userControlUpdateInProgress;
        /// <summary>
        /// Single banner control that shows one of four messages, chosen by UpdateAutoUpdateBanner
        /// from the update result flags.
        /// </summary>
        private UserControlUpdateMessage _userControlUpdateMessage;
        /// <summary>
        /// Set on the first Dispose call; it does nothing else in this class.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Windows message id of the end-session query, handled in WndProc to let the form really
        /// close during logoff or shutdown.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x11;

        /// <summary>
        /// Events the view raises towards its listeners. Every raise uses ?. so an event with no
        /// subscriber is skipped silently.
        /// </summary>
        public event FormClosingEventHandler ViewClosing;
        public event EventHandler ViewLoad;
        public event EventHandler ShowViewClick;
        public event EventHandler HideViewClick;
        public event EventHandler ClearAllNotificationsClick;
        public event DisplayedOptionChangedEventHandler DisplayedOptionChanged;
        public event EventHandler UpdateSettingsClick;
        public event EventHandler AboutUpdateClick;
        public event EventHandler ViewNavigateBack;
        public event EventHandler WhatIsNewClick;
        public event EventHandler InstallUpdateClick;
        public event EventHandler CheckUpdatesClick;
        public event EventHandler CancelUpdateClick;
        public event EventHandler RestartMachineClick;
        /// <summary>
        /// Carries the selfOnly flag given to RestartAgent. It is raised on the UI thread just
        /// before the tray icon is removed and the application restarts.
        /// </summary>
        public event EventHandler<bool> BeforeRestart;
        public event EventHandler DismissClick;

        /// <summary>
        /// The view counts as visible only at full opacity. HideView sets Opacity to 0 and
        /// MakeViewVisible sets it to 1, so the threshold separates those two states.
        /// </summary>
        public bool IsViewVisible => Opacity >= 0.99;
        /// <summary>
        /// Returns the form itself, so code holding only the interface can reach the underlying
        /// Form object.
        /// </summary>
        public object Object => this;

        /// <summary>
        /// Set to true in the constructor and not changed elsewhere in this class. When false,
        /// UpdateDisplayedBlocks leaves the update controls alone and the banner is not updated.
        /// </summary>
        private bool AutoUpdateEnabled { get; set; }
        /// <summary>
        /// Stays false while the agent runs, so FormClosing turns a close into a hide. Only
        /// WndProc, on session end, and InternalRestartAgent set it to true.
        /// </summary>
        private bool CanClose { get; set; }
        /// <summary>
        /// Created with this form once the controls and handlers exist, so it receives a fully
        /// built view.
        /// </summary>
        private FormAgentPresenter Presenter { get; set; }

        /// <summary>
        /// May be null when CreateInstance returns nothing. It is started in FormAgent_Load and
        /// stopped in FormClosing only when the form really closes.
        /// </summary>
        private IWDotMemoryProfiler Profiler { get; set; }
        /// <summary>
        /// The order matters. Panels come first because RegisterEventHandlers subscribes to the
        /// child controls they create, and the presenter is built only after both steps.
        /// </summary>
        public FormAgent()
        {
            InitializePanels();
            RegisterEventHandlers();
            Presenter = new FormAgentPresenter(this);
            CanClose = false;
            AutoUpdateEnabled = true;

            // The flag is set by the tray restart menu item before the previous process restarted.
            // It is logged here once and reset, so later starts are not counted as user restarts.
            if (WAgentOptions.UserInitiatedRestart)
            {
                WProdCloudLog.TrackEvent(EventType.UserRestart);

                // Here means the previous work agent was restarted by the user.
                Log.Info("User restarted previous work agent");
                WAgentOptions.UserInitiatedRestart = false;
            }
        }
        /// <summary>
        /// Records that disposal ran and then always passes on to the base form, which disposes the
        /// components and child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }

            base.Dispose(disposing);
        }

        // Windows messages
        protected override void WndProc(ref Message m)
        {
            // Setting CanClose lets the FormClosing that follows the end-session query go through,
            // instead of being cancelled and blocking logoff or shutdown. A result of 1 tells
            // Windows the application agrees to end the session.
            if (m.Msg == WM_QUERYENDSESSION)
            {
                CanClose = true;
                m.Result = new IntPtr(1);
            }

            // The base window procedure still handles every message, including the end-session
            // query after it has been marked.
            base.WndProc(ref m);
        }
        /// <summary>
        /// Builds every child control and places it in one of three panels. Update controls start
        /// hidden, and their visibility is then driven entirely by UpdateDisplayedBlocks and
        /// UpdateAutoUpdateBanner.
        /// </summary>
        protected virtual void InitializePanels()
        {
            Log.TraceEnter();

            // Images must be loaded before SetImages asks LoadedImages for the tray icon and menu
            // images during Load.
            LoadedImages.Load();
            _menuConfigure = new OwnerDrawConfigureMenu();
            // Scale factors come from the form's AutoScaleDimensions divided by 6 and 13. For
            // example, dimensions of 12 by 26 give a factor of 2 by 2, and 6 by 13 gives 1 by 1.
            _menuConfigure.Hook(contextMenuStripConfigure, new SizeF(AutoScaleDimensions.Width / 6F, AutoScaleDimensions.Height / 13F), true);

            // Layout is suspended on all three panels and the form while the controls are added,
            // so docking is worked out once at the end rather than after every Add.
            panelCaption.SuspendLayout();
            panelAutoupdate.SuspendLayout();
            panelWorkarea.SuspendLayout();
            SuspendLayout();

            _userControlCaption = new UserControlCaption();
            _userControlCaption.Name = "UserControlCaption1";
            _userControlCaption.Dock = DockStyle.Fill;
            panelCaption.Controls.Add(_userControlCaption);

            // Banner controls dock to the top of panelAutoupdate and start hidden. The panel's
            // height is later set to match the banner chosen in UpdateAutoUpdateBanner.
            _userControlInstallUpdate = new UserControlInstallUpdate();
            _userControlInstallUpdate.Name = "UserControlInstallUpdate1";
            _userControlInstallUpdate.Dock = DockStyle.Top;
            _userControlInstallUpdate.Visible = false;

            _userControlUpdateMessage = new UserControlUpdateMessage();
            _userControlUpdateMessage.Name = "UserControlUpdateMessage1";
            // Unlike the other banner controls this one is not docked, so it keeps its own size
            // and position inside panelAutoupdate.
            _userControlUpdateMessage.Dock = DockStyle.None;
            _userControlUpdateMessage.Visible = false;

            _userControlUpdateFailed = new UserControlUpdateFailed();
            _userControlUpdateFailed.Name = "UserControlUpdateFailed1";
            _userControlUpdateFailed.Dock = DockStyle.Top;
            _userControlUpdateFailed.Visible = false;

            _userControlRestartAfterUpdate = new UserControlRestartAfterUpdate();
            _userControlRestartAfterUpdate.Name = "UserControlRestartAfterUpdate1";
            _userControlRestartAfterUpdate.Dock = DockStyle.Top;
            _userControlRestartAfterUpdate.Visible = false;

            _userControlUpdateDownloadFailed = new UserControlUpdateDownloadFailed();
            _userControlUpdateDownloadFailed.Name = "UserControlUpdateDownloadFailed1";
            _userControlUpdateDownloadFailed.Dock = DockStyle.Top;
            _userControlUpdateDownloadFailed.Visible = false;

            _userControlUpdateInProgress = new UserControlUpdateInProgress();
            _userControlUpdateInProgress.Name = "UserControlUpdateInProgress1";
            _userControlUpdateInProgress.Dock = DockStyle.Top;
            _userControlUpdateInProgress.Visible = false;

            panelAutoupdate.Controls.Add(_userControlInstallUpdate);
            panelAutoupdate.Controls.Add(_userControlUpdateMessage);
            panelAutoupdate.Controls.Add(_userControlUpdateFailed);
            panelAutoupdate.Controls.Add(_userControlRestartAfterUpdate);
            panelAutoupdate.Controls.Add(_userControlUpdateDownloadFailed);
            panelAutoupdate.Controls.Add(_userControlUpdateInProgress);

            // Work-area controls each fill panelWorkarea. UpdateDisplayedBlocks sets which ones
            // are visible from the block flags.
            _userControlStatusReport = new UserControlStatusReport();
            _userControlStatusReport.Name = "UserControlStatusReport1";
            _userControlStatusReport.Dock = DockStyle.Fill;
            _userControlStatusReport.Visible = false;

            _userControlUpdateAvailable = new UserControlUpdateAvailable();
            _userControlUpdateAvailable.Name = "UserControlUpdateAvailable1";
            _userControlUpdateAvailable.Dock = DockStyle.Fill;
            _userControlUpdateAvailable.Visible = false;

            _userControlUpdateSettings = new UserControlUpdateSettings();
            _userControlUpdateSettings.Name = "UserControlUpdateSettings1";
            _userControlUpdateSettings.Dock = DockStyle.Fill;
            _userControlUpdateSettings.Visible = false;

            _userControlAboutUpdate = new UserControlAboutUpdate();
            _userControlAboutUpdate.Name = "UserControlAboutUpdate1";
            _userControlAboutUpdate.Dock = DockStyle.Fill;
            _userControlAboutUpdate.Visible = false;

            panelWorkarea.Controls.Add(_userControlStatusReport);
            panelWorkarea.Controls.Add(_userControlUpdateAvailable);
            panelWorkarea.Controls.Add(_userControlAboutUpdate);
            panelWorkarea.Controls.Add(_userControlUpdateSettings);

            // Passing false resumes layout without forcing an immediate pass; the pending layout
            // runs when the form next lays out.
            panelCaption.ResumeLayout(false);
            panelAutoupdate.ResumeLayout(false);
            panelWorkarea.ResumeLayout(false);
            ResumeLayout(false);
            Log.TraceExit();
        }

        /// <summary>
        /// Must run after InitializePanels, because it subscribes to events of the child controls
        /// and would throw on null fields otherwise. It wires form lifetime, tray icon, both menus,
        /// the auto-hide timer and every child control button.
        /// </summary>
        protected virtual void RegisterEventHandlers()
        {
            Load += new EventHandler(FormAgent_Load);
            FormClosing += new FormClosingEventHandler(FormAgent_FormClosing);

            notifyIconAgent.MouseClick += new MouseEventHandler(NotifyIconAgent_MouseClick);

            // Caption configure menu items. Each one raises a view event or changes the
            // notification option.
            toolStripMenuItemOptionAllNotifications.Click += new EventHandler(ToolStripMenuItemOptionAllNotifications_Click);
            toolStripMenuItemOptionAttentionOnly.Click += new EventHandler(ToolStripMenuItemOptionAttentionOnly_Click);
            toolStripMenuItemOptionNoNotifications.Click += new EventHandler(ToolStripMenuItemOptionNoNotifications_Click);
            toolStripMenuItemClearAll.Click += new EventHandler(ToolStripMenuItemClearAll_Click);
            toolStripMenuItemUpdateSettings.Click += new EventHandler(ToolStripMenuItemUpdateSettings_Click);
            toolStripMenuItemAboutUpdate.Click += new EventHandler(ToolStripMenuItemAboutUpdate_Click);
            toolStripMenuItemCheckUpdates.Click += new EventHandler(ToolStripMenuItemCheckUpdates_Click);
            toolStripMenuItemWhatIsNew.Click += new EventHandler(ToolStripMenuItemWhatIsNew_Click);
            // The caption menu's Debug item uses the tray Debug handler too. Either item therefore
            // turns on debug logging and updates its own check mark from LogSettings.
            toolStripMenuItemDebug.Click += new EventHandler(ToolStripMenuItemTrayDebug_Click);
            toolStripMenuItemDump.Click += new EventHandler(ToolStripMenuItemDump_Click);
            toolStripMenuItemCloudRole.Click += new EventHandler(ToolStripMenuItemCloudRole_Click);

            // Tray context menu items. Most raise the same events as their counterparts in the
            // configure menu.
            toolStripMenuItemTrayOpen.Click += new EventHandler(ToolStripMenuItemTrayOpen_Click);
            toolStripMenuItemTrayUpdateSettings.Click += new EventHandler(ToolStripMenuItemTrayUpdateSettings_Click);
            toolStripMenuItemTrayCheckUpdates.Click += new EventHandler(ToolStripMenuItemTrayCheckUpdates_Click);
            toolStripMenuItemTrayAbout.Click += new EventHandler(ToolStripMenuItemTrayAbout_Click);
            toolStripMenuItemTrayRestart.Click += new EventHandler(ToolStripMenuItemTrayRestart_Click);
            toolStripMenuItemTrayDebug.Click += new EventHandler(ToolStripMenuItemTrayDebug_Click);
            toolStripMenuItemTrayDump.Click += new EventHandler(ToolStripMenuItemDump_Click);
            toolStripMenuItemTrayCloudRole.Click += new EventHandler(ToolStripMenuItemTrayCloudRole_Click);

            // Tick handler used by EnableViewAutoHide and DisableViewAutoHide to hide the view
            // after a delay.
            timerAgent.Tick += new EventHandler(TimerAgent_Tick);

            _userControlCaption.ButtonCloseClicked += new EventHandler(UserControlCaption_ButtonCloseClicked);
            _userControlCaption.ButtonConfigureClicked += new EventHandler(UserControlCaption_ButtonConfigureClicked);

            _userControlAboutUpdate.ButtonCloseClicked += new EventHandler(UserControlAboutUpdate_ButtonCloseClicked);
            _userControlAboutUpdate.ButtonCheckUpdatesClicked += new EventHandler(UserControlAboutUpdate_ButtonCheckUpdatesClicked);

            _userControlUpdateSettings.ButtonCloseClicked += new EventHandler(UserControlUpdateSettings_ButtonCloseClicked);
            _userControlUpdateSettings.AutodownloadOptionChanged += new DisplayedOptionChangedEventHandler(UserControlUpdateSettings_AutodownloadOptionChanged);
            _userControlUpdateSettings.UpdateChannelSelectionChanged += new DisplayedOptionChangedEventHandler(UserControlUpdateSettings_UpdateChannelSelectionChanged);

            _userControlUpdateAvailable.ButtonCloseClicked += new EventHandler(UserControlUpdateAvailable_ButtonCloseClicked);
            _userControlUpdateAvailable.ButtonInstallClicked += new EventHandler(UserControlUpdateAvailable_ButtonInstallClicked);
            _userControlUpdateAvailable.WhatIsNewClicked += new EventHandler(UserControlUpdateAvailable_WhatIsNewClicked);
            _userControlUpdateAvailable.LinkLabelUpdateSettingsClicked += new EventHandler(UserControlUpdateAvailable_LinkLabelUpdateSettingsClicked);

            _userControlInstallUpdate.ButtonInstallClicked += new EventHandler(UserControlInstallUpdate_ButtonInstallClicked);
            _userControlInstallUpdate.WhatIsNewClicked += new EventHandler(UserControlInstallUpdate_WhatIsNewClicked);

            _userControlUpdateDownloadFailed.ButtonRetryClicked += new EventHandler(UserControlUpdateDownloadFailed_ButtonRetryClicked);

            _userControlUpdateMessage.ButtonCloseClicked += new EventHandler(UserControlUpdateMessage_ButtonCloseClicked);

            _userControlUpdateFailed.ButtonTryAgainClicked += new EventHandler(UserControlUpdateFailed_ButtonTryAgainClicked);

            _userControlRestartAfterUpdate.ButtonRestartClicked += new EventHandler(UserControlRestartAfterUpdate_ButtonRestartClicked);

            _userControlUpdateInProgress.ButtonCancelClicked += new EventHandler(UserControlUpdateInProgress_ButtonCancelClicked);
        }

        /// <summary>
        /// Like the other forwarders below, this catches any exception thrown by a subscriber and
        /// publishes it as a warning, so a failing listener does not escape the click handler.
        /// </summary>
        private void UserControlRestartAfterUpdate_ButtonRestartClicked(object sender, EventArgs e)
        {
            try
            {
                RestartMachineClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlUpdateFailed_ButtonTryAgainClicked(object sender, EventArgs e)
        {
            try
            {
                // Try again after a failed install reuses InstallUpdateClick, the same event as
                // the install buttons and download retry.
                InstallUpdateClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlUpdateInProgress_ButtonCancelClicked(object sender, EventArgs e)
        {
            try
            {
                // This and several other forwarders pass on the child control's sender and args
                // rather than the form. Listeners cannot assume the sender is the view.
                CancelUpdateClick?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        protected void ToolStripMenuItemTrayRestart_Click(object sender, EventArgs e)
        {
            try
            {
                Log.Debug("RestartAgent called in ToolStripMenuItemTrayRestart_Click");
                // The flag is set before restarting, so the next process's constructor sees it,
                // tracks a user restart event and clears it.
                WAgentOptions.UserInitiatedRestart = true;
                RestartAgent(false);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Restarting the agent from the context menu works inconsistently this way: the agent
        /// doesn't close, invoking still missing. Using Task.Run with closed (lambda expression
        /// capturing only selfOnly) stateless closure resolves the inconsistency.
        /// </summary>
        public virtual void RestartAgent(bool selfOnly)
        {
            // Off the UI thread, the restart is delayed 100 ms on a thread-pool task, and
            // InternalRestartAgent then moves it to the UI thread. On the UI thread it runs
            // straight away.
            if (InvokeRequired)
            {
                Log.Debug("RestartAgent called with InvokeRequired");
                _ = System.Threading.Tasks.Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(100);
                    InternalRestartAgent(selfOnly);
                });
            }
            else
            {
                InternalRestartAgent(selfOnly);
            }
        }

        /// <summary>
        /// Does the real restart, always on the UI thread. If called from another thread it
        /// re-enters itself through Invoke, which blocks until the UI thread has run it, then
        /// returns so nothing runs twice.
        /// </summary>
        private void InternalRestartAgent(bool selfOnly)
        {
            if (InvokeRequired)
            {
                Log.Debug("InternalRestartAgent called with InvokeRequired");
                Invoke(new Action(() =>
                {
                    InternalRestartAgent(selfOnly);
                }));
                return;
            }

            Log.Debug("InternalRestartAgent called without InvokeRequired");
            // Must come before Application.Restart. The restart closes the forms, and with
            // CanClose still false FormAgent_FormClosing would cancel the close and only hide the
            // window.
            CanClose = true;
            // Listeners are told whether the restart is self-only before the tray icon is torn
            // down.
            BeforeRestart?.Invoke(this, selfOnly);

            // so the tray icon doesn't remain after the restart
            notifyIconAgent.MouseClick -= new MouseEventHandler(NotifyIconAgent_MouseClick);
            notifyIconAgent.Dispose();

            // Application.Restart closes the application and starts a new instance.
            // Environment.Exit then ends this process with code 0 if it is still alive.
            Application.Restart();
            Environment.Exit(0);        // just in case
        }

        private void ToolStripMenuItemTrayAbout_Click(object sender, EventArgs e)
        {
            try
            {
                AboutUpdateClick?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void ToolStripMenuItemTrayCheckUpdates_Click(object sender, EventArgs e)
        {
            try
            {
                CheckUpdatesClick?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void ToolStripMenuItemTrayUpdateSettings_Click(object sender, EventArgs e)
        {
            try
            {
                UpdateSettingsClick?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void ToolStripMenuItemTrayOpen_Click(object sender, EventArgs e)
        {
            try
            {
                ShowViewClick?.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Close on the update message banner leads back to the previous view, not to a hide.
        /// </summary>
        private void UserControlUpdateMessage_ButtonCloseClicked(object sender, EventArgs e)
        {
            try
            {
                ViewNavigateBack?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlAboutUpdate_ButtonCheckUpdatesClicked(object sender, EventArgs e)
        {
            try
            {
                CheckUpdatesClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void ToolStripMenuItemCheckUpdates_Click(object sender, EventArgs e)
        {
            try
            {
                CheckUpdatesClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// The settings control builds the args. The channel change and the auto-download change
        /// leave through the same DisplayedOptionChanged event, told apart by the args' OptionType.
        /// </summary>
        private void UserControlUpdateSettings_UpdateChannelSelectionChanged(object sender, DisplayedOptionChangedEventArgs e)
        {
            try
            {
                DisplayedOptionChanged?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlUpdateSettings_AutodownloadOptionChanged(object sender, DisplayedOptionChangedEventArgs e)
        {
            try
            {
                DisplayedOptionChanged?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Download retry reuses InstallUpdateClick, forwarding the banner control as sender.
        /// </summary>
        private void UserControlUpdateDownloadFailed_ButtonRetryClicked(object sender, EventArgs e)
        {
            try
            {
                InstallUpdateClick?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlInstallUpdate_WhatIsNewClicked(object sender, EventArgs e)
        {
            try
            {
                WhatIsNewClick?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlInstallUpdate_ButtonInstallClicked(object sender, EventArgs e)
        {
            try
            {
                InstallUpdateClick?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlUpdateAvailable_WhatIsNewClicked(object sender, EventArgs e)
        {
            try
            {
                WhatIsNewClick?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlUpdateAvailable_ButtonInstallClicked(object sender, EventArgs e)
        {
            try
            {
                InstallUpdateClick?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Closing the update-available panel raises DismissClick. The settings and about panels
        /// raise ViewNavigateBack instead.
        /// </summary>
        private void UserControlUpdateAvailable_ButtonCloseClicked(object sender, EventArgs e)
        {
            try
            {
                DismissClick?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// The settings link inside the update-available panel opens settings through the same
        /// event as the menu items.
        /// </summary>
        private void UserControlUpdateAvailable_LinkLabelUpdateSettingsClicked(object sender, EventArgs e)
        {
            try
            {
                UpdateSettingsClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlUpdateSettings_ButtonCloseClicked(object sender, EventArgs e)
        {
            try
            {
                ViewNavigateBack?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void UserControlAboutUpdate_ButtonCloseClicked(object sender, EventArgs e)
        {
            try
            {
                ViewNavigateBack?.Invoke(sender, e);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void ToolStripMenuItemAboutUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                AboutUpdateClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void ToolStripMenuItemWhatIsNew_Click(object sender, EventArgs e)
        {
            try
            {
                WhatIsNewClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void ToolStripMenuItemDebug_Click(object sender, EventArgs e)
        {
            try
            {
                LogSettings.SetDebug();

                // toggle 
                var dispOption = new DisplayedOptionChangedEventArgs()
                {
                    OptionType = EDisplayedOption.Debug
                };
                DisplayedOptionChanged?.Invoke(this, dispOption);

            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Shared by the tray and caption Debug items. It calls SetDebug and raises a Debug option
        /// change that carries only the option type. It then sets the clicked item's check mark
        /// from IsDebugEnabled, where a null value shows as unchecked.
        /// </summary>
        private void ToolStripMenuItemTrayDebug_Click(object sender, EventArgs e)
        {
            try
            {
                LogSettings.SetDebug();

                // toggle 
                var dispOption = new DisplayedOptionChangedEventArgs()
                {
                    OptionType = EDisplayedOption.Debug
                };
                // The sender is cast to ToolStripMenuItem, which holds for both items wired here.
                // The other debug item is brought in line only when SetDisplayedOption receives a
                // Debug value.
                DisplayedOptionChanged?.Invoke(this, dispOption);
                ((ToolStripMenuItem)sender).Checked = LogSettings.IsDebugEnabled.GetValueOrDefault();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void ToolStripMenuItemDump_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Reads the logger's role instance string from the current user's registry. If it is
        /// missing or empty, a warning is logged and the clipboard is left as it was; otherwise the
        /// string is copied as plain text.
        /// </summary>
        private void CopyCloudLoggingRoleIdToClipboard()
        {
            string roleId = RegistryHandler.GetStringValue(RegistryHive.CurrentUser, "SOFTWARE\\weldaVo\\Work\\10.0\\Client\\Logger", "CloudRoleInstance");
            if (string.IsNullOrEmpty(roleId))
            {
                WProdCloudLog.Warn("Failed to retrieve the cloud logging role GUID");
            }
            else
            {
                Clipboard.SetText(roleId, TextDataFormat.Text);
            }
        }

        /// <summary>
        /// Caption and tray cloud role items do the same clipboard copy and raise no view event.
        /// </summary>
        private void ToolStripMenuItemCloudRole_Click(object sender, EventArgs e)
        {
            CopyCloudLoggingRoleIdToClipboard();
        }

        private void ToolStripMenuItemTrayCloudRole_Click(object sender, EventArgs e)
        {
            CopyCloudLoggingRoleIdToClipboard();
        }

        private void ToolStripMenuItemUpdateSettings_Click(object sender, EventArgs e)
        {
            try
            {
                UpdateSettingsClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Centres the configure menu under panelView and lifts it 3 pixels. Example: panelView at
        /// screen (1000, 500), 400 wide, menu 200 wide gives X = 1000 + (400 - 200) / 2 = 1100 and
        /// Y = 497. With a menu 300 high and a working-area bottom of 700, 797 is past the bottom,
        /// so Y becomes 400.
        /// </summary>
        private void UserControlCaption_ButtonConfigureClicked(object sender, EventArgs e)
        {
            try
            {
                // enhance the usability - when clicking on the hamburger icon causes the context menu to be displayed somewhere under the icon
                // the 3 pixels is the difference in the design from the hamburger icon left corner to the icon button left corner

                // while the context menu typically appears on the left side on the control, for the status report view
                // it has to appear from the center since the control is wider than the items in the menu 

                // for centering we need to know the width of the panel from where we invoke it, which is the panelView
                // but x zero == position of the panelView

                Point locationToDisplayConfigureMenu = panelView.PointToScreen(new Point(0, 0));
                // now move to the middle of the panelView's width
                locationToDisplayConfigureMenu.X = locationToDisplayConfigureMenu.X + (panelView.Width - contextMenuStripConfigure.Width) / 2;


                locationToDisplayConfigureMenu.Y = locationToDisplayConfigureMenu.Y - 3;

                // now if this (x,y) is near the edge of the screen, better to move into a little
                if (locationToDisplayConfigureMenu.Y + contextMenuStripConfigure.Height > Screen.PrimaryScreen.WorkingArea.Bottom)
                {
                    locationToDisplayConfigureMenu.Y = Screen.PrimaryScreen.WorkingArea.Bottom - contextMenuStripConfigure.Height;
                }

                contextMenuStripConfigure.Show(locationToDisplayConfigureMenu);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, "ButtonConfigure_Click");
            }
        }

        /// <summary>
        /// Shares OnHideView with the Escape key, so both hide paths raise HideViewClick rather
        /// than hiding the form directly.
        /// </summary>
        private void UserControlCaption_ButtonCloseClicked(object sender, EventArgs e)
        {
            OnHideView();
        }

        private void OnHideView()
        {
            try
            {
                HideViewClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        private void FormAgent_Load(object sender, EventArgs e)
        {
            try
            {
                // Moves the form fully above and left of the screen origin; for example a 300 by
                // 400 form goes to (-301, -401). It stays unseen until RelocateForm moves it into
                // a screen corner.
                Location = new Point(-Width - 1, -Height - 1);
                Log.Debug($"form: screen rectangle={RectangleToScreen(ClientRectangle)}, opacity={Opacity}, visible={Visible}");

                panelAutoupdate.Visible = false;
                // The banner panel and the form start hidden. Nothing is visible until
                // UpdateDisplayedBlocks calls MakeViewVisible.
                HideView();
                Log.Debug($"form visibility after HideView: opacity={Opacity}, visible={Visible}");

                SetImages();

                // ViewLoad is raised after the images are set, so listeners see a fully prepared
                // form.
                ViewLoad?.Invoke(this, e);
                // SystemEvents.DisplaySettingsChanged is a static event, so the form stays
                // subscribed for the life of the process.
                SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

                // CreateInstance may return null, in which case no profiling starts and the later
                // Stop call is skipped.
                Profiler = WDotMemoryProfiler.CreateInstance();
                Profiler?.Start();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Display settings changed.
        /// </summary>
        /// <remarks>
        /// https://docs.microsoft.com/en-us/windows/win32/gdi/wm-displaychange
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Relocates the form after a resolution or taskbar change so it stays in the corner
            // chosen by RelocateForm.
            try
            {
                RelocateForm();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Tray refresh failures are caught separately, so the icon and menu images are still
        /// assigned. An exception from the image assignments instead reaches the catch in
        /// FormAgent_Load.
        /// </summary>
        private void SetImages()
        {
            try
            {
                SysTrayHelper.RefreshTrayArea();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, "RefreshTrayArea");
            }

            notifyIconAgent.Icon = LoadedImages.GetIcon(LoadedImages.EWorkImages.Systray);

            toolStripMenuItemClearAll.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Delete);
            toolStripMenuItemAboutUpdate.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Information);
            toolStripMenuItemWhatIsNew.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Beamer);
        }

        // stick to timer because Thread.Sleep blocks event processing and mouse hovering doesn't work,
        // also Application.DoEvents() doesn't help
        private void TimerAgent_Tick(object sender, EventArgs e)
        {
            // The timer keeps running while the view is visible and the configure menu is open.
            // Otherwise the tick stops the timer and hides the view, so the timer acts as a
            // one-shot once the menu closes.
            if (IsViewVisible && contextMenuStripConfigure.Visible)
            {
                return;
            }
            timerAgent.Stop();
            HideView();
        }

        private void ToolStripMenuItemClearAll_Click(object sender, EventArgs e)
        {
            try
            {
                ClearAllNotificationsClick?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Each of the three notification options raises DisplayedOptionChanged with only the
        /// option type. The check marks are set later, through SetDisplayedOption.
        /// </summary>
        private void ToolStripMenuItemOptionNoNotifications_Click(object sender, EventArgs e)
        {
            try
            {
                var dispOption = new DisplayedOptionChangedEventArgs()
                {
                    OptionType = EDisplayedOption.ShowNoNotifications
                };
                DisplayedOptionChanged?.Invoke(this, dispOption);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }
        private void ToolStripMenuItemOptionAttentionOnly_Click(object sender, EventArgs e)
        {
            try
            {
                var dispOption = new DisplayedOptionChangedEventArgs()
                {
                    OptionType = EDisplayedOption.ShowAttentionsOnly
                };
                DisplayedOptionChanged?.Invoke(this, dispOption);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }
        private void ToolStripMenuItemOptionAllNotifications_Click(object sender, EventArgs e)
        {
            try
            {
                var dispOption = new DisplayedOptionChangedEventArgs()
                {
                    OptionType = EDisplayedOption.ShowAllNotifications
                };
                DisplayedOptionChanged?.Invoke(this, dispOption);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }
        private void NotifyIconAgent_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                // Only buttons that FormUtils.IsMouseClick accepts open the view; other tray icon
                // clicks are ignored.
                if (FormUtils.IsMouseClick(e.Button))
                {
                    ShowViewClick?.Invoke(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Does nothing when the view already counts as visible. Otherwise it restores full
        /// opacity, puts the form on top and shows it.
        /// </summary>
        private void MakeViewVisible()
        {
            if (!IsViewVisible)
            {
                Opacity = 1;
                TopMost = true;
                Show();
            }
        }

        /// <summary>
        /// Pins the form to a corner of the primary screen's working area. If the working area is
        /// as wide as the screen, the taskbar is horizontal or hidden: a positive Top means it is
        /// at the top, so the form goes top-right, and otherwise bottom-right. If the width
        /// differs, a positive Left puts the form bottom-left, otherwise bottom-right. Example: a
        /// 1920 by 1080 screen with a 40-pixel bottom taskbar gives Location (1920 - Width, 1040 -
        /// Height).
        /// </summary>
        private void RelocateForm()
        {
            // set location
            if (Screen.PrimaryScreen.WorkingArea.Width == Screen.PrimaryScreen.Bounds.Width)
            {
                // e.g. resolution: 1600x900 => taskbar on the bottom
                if (Screen.PrimaryScreen.WorkingArea.Top > 0)
                {
                    Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - Width,
                                     Screen.PrimaryScreen.WorkingArea.Top);
                }
                else
                {
                    Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - Width,
                                     Screen.PrimaryScreen.WorkingArea.Bottom - Height);
                }
            }
            else
            {
                // e.g. resolution: 900x1600 => taskbar on the left
                if (Screen.PrimaryScreen.WorkingArea.Left > 0)
                {
                    Location = new Point(Screen.PrimaryScreen.WorkingArea.Left,
                                     Screen.PrimaryScreen.WorkingArea.Bottom - Height);
                }
                else
                {
                    Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - Width,
                                     Screen.PrimaryScreen.WorkingArea.Bottom - Height);
                }
            }
        }

        /// <summary>
        /// Sets menu check marks from the presenter's option values, on the UI thread; Invoke
        /// blocks the caller until that is done. For the three notification options, value must be
        /// a boxed bool, since null or any other type throws out of this method. Dump and Debug
        /// treat null as false and publish their own exceptions. The remaining options, and any
        /// other value, change nothing.
        /// </summary>
        public void SetDisplayedOption(EDisplayedOption option, object value)
        {
            Log.Debug("starts");
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => SetDisplayedOption(option, value)));
            }
            else
            {
                Log.Debug("before switch");
                switch (option)
                {
                    case EDisplayedOption.ShowAllNotifications:
                        toolStripMenuItemOptionAllNotifications.Checked = (bool)value;
                        break;
                    case EDisplayedOption.ShowAttentionsOnly:
                        toolStripMenuItemOptionAttentionOnly.Checked = (bool)value;
                        break;
                    case EDisplayedOption.ShowNoNotifications:
                        toolStripMenuItemOptionNoNotifications.Checked = (bool)value;
                        break;
                    case EDisplayedOption.Dump:
                        try
                        {
                            if (toolStripMenuItemDump != null)
                            {
                                if (value != null)
                                {
                                    toolStripMenuItemDump.Checked = (bool)value;
                                }
                                else
                                {
                                    toolStripMenuItemDump.Checked = false;
                                    Log.Debug("Dump value is null.");
                                }
                            }
                            else
                            {
                                Log.Debug("toolStripMenuItemDump is null.");
                            }
                        }
                        catch (Exception ex)
                        {
                            WProdCloudLog.PublishException(ExceptionType.Warning, ex, "SetDisplayedOption toolStripMenuItemDump ");
                        }

                        break;
                    case EDisplayedOption.Debug:
                        // A single Debug value updates both the caption and the tray Debug items,
                        // so their check marks agree.
                        try
                        {
                            bool debugState = false;
                            if (value != null)
                            {
                                debugState = (bool)value;
                            }
                            else
                            {
                                Log.Debug("Debug value is null, setting off - false as default");
                            }

                            if (toolStripMenuItemDebug != null)
                            {
                                toolStripMenuItemDebug.Checked = debugState;
                            }
                            else
                            {
                                Log.Debug("toolStripMenuItemDebug is null");
                            }

                            if (toolStripMenuItemTrayDebug != null)
                            {
                                toolStripMenuItemTrayDebug.Checked = debugState;
                            }
                            else
                            {
                                Log.Debug("toolStripMenuItemTrayDebug is null");
                            }
                        }
                        catch (Exception ex)
                        {
                            WProdCloudLog.PublishException(ExceptionType.Warning, ex, "SetDisplayedOption toolStripMenuItemDebug ");
                        }

                        break;
                    case EDisplayedOption.AutoDownloadUpdate:
                        break;
                    case EDisplayedOption.SelectedUpdateChannel:
                        break;
                    case EDisplayedOption.CloudRole:
                        break;
                }
            }
        }

        /// <summary>
        /// Unless CanClose is set, every close, including the user's, becomes a hide and is
        /// cancelled. When closing is allowed, listeners get the same args, so one setting Cancel
        /// can still stop the close, and the profiler is stopped with an argument of 5000.
        /// </summary>
        private void FormAgent_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (!CanClose)
                {
                    HideView();
                    e.Cancel = true;
                }
                else
                {
                    ViewClosing?.Invoke(this, e);

                    Profiler?.Stop(5000);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex);
            }
        }

        /// <summary>
        /// Prevent form from showing on task bar and (mouse over) ALT-TAB.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                // Takes the base parameters and ORs in the extended style bit, so every other
                // style the base form sets is kept.
                CreateParams createParams = base.CreateParams;
                createParams.ExStyle |= 0x80;
                return createParams;
            }
        }
        /// <summary>
        /// Can be called from any thread. Opacity is zeroed before Hide so that IsViewVisible turns
        /// false even while the window is still shown.
        /// </summary>
        public void HideView()
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => HideView()));
            }
            else
            {
                Opacity = 0;
                Hide();
            }
        }
        /// <summary>
        /// Starts the auto-hide timer only while the view is visible; on a hidden view it does
        /// nothing. The tick handler stops the timer again.
        /// </summary>
        public void EnableViewAutoHide()
        {
            if (IsViewVisible)
            {
                timerAgent.Start();
            }
        }
        public void DisableViewAutoHide() => timerAgent.Stop();
        /// <summary>
        /// Like the other Display methods, this marshals onto the UI thread with a blocking Invoke
        /// and then hands the object to the status report control.
        /// </summary>
        public void DisplayRequest(IViewUserControlRequest req)
        {
            Log.TraceEnter();

            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => DisplayRequest(req)));
            }
            else
            {
                _userControlStatusReport.DisplayRequest(req);
            }

            Log.TraceExit();
        }
        public void DisplayResult(IViewUserControlResult res)
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => DisplayResult(res)));
            }
            else
            {
                _userControlStatusReport.DisplayResult(res);
            }
        }
        public void DisplaySyncCheckin(IViewUserControlSyncCheckin sync)
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => DisplaySyncCheckin(sync)));
            }
            else
            {
                _userControlStatusReport.DisplaySyncCheckin(sync);
            }
        }

        /// <summary>
        /// Applies a set of visibility flags, then positions, shows and focuses the view. Example:
        /// StatusReport with InstallUpdate shows the notification list, hides the update-available,
        /// settings and about panels, and shows the install banner with the panel sized to it.
        /// Focus then goes to the install banner.
        /// </summary>
        public void UpdateDisplayedBlocks(EAgentVisibleBlocks blocks)
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => UpdateDisplayedBlocks(blocks)));
            }
            else
            {
                SuspendLayout();
                // Each work-area control is visible exactly when its flag is set. The settings and
                // about controls are checked for null because HideAutoUpdateMenu may already have
                // removed them.
                _userControlStatusReport.Visible = (blocks & EAgentVisibleBlocks.StatusReport) != 0;
                if (AutoUpdateEnabled)
                {
                    _userControlUpdateAvailable.Visible = (blocks & EAgentVisibleBlocks.UpdateAvailable) != 0;
                    if (_userControlUpdateSettings != null)
                    {
                        _userControlUpdateSettings.Visible = (blocks & EAgentVisibleBlocks.UpdateSettings) != 0;
                    }

                    if (_userControlAboutUpdate != null)
                    {
                        _userControlAboutUpdate.Visible = (blocks & EAgentVisibleBlocks.AboutUpdate) != 0;
                    }
                }

                UpdateAutoUpdateBanner(blocks);

                // The form is positioned after layout resumes and shown before focus is set, since
                // controls in a hidden window report Visible as false and cannot take focus.
                ResumeLayout();
                RelocateForm();
                MakeViewVisible();

                // focus
                if (_userControlUpdateAvailable.Visible)
                {
                    _userControlUpdateAvailable.Focus();
                }
                else if (_userControlInstallUpdate.Visible)
                {
                    _userControlInstallUpdate.Focus();
                }
                else if (_userControlUpdateFailed.Visible)
                {
                    _userControlUpdateFailed.Focus();
                }
                else if (_userControlRestartAfterUpdate.Visible)
                {
                    _userControlRestartAfterUpdate.Focus();
                }
                else if (_userControlUpdateDownloadFailed.Visible)
                {
                    _userControlUpdateDownloadFailed.Focus();
                }
                else if (_userControlUpdateInProgress.Visible)
                {
                    _userControlUpdateInProgress.Focus();
                }
                else if (_userControlUpdateMessage.Visible)
                {
                    _userControlUpdateMessage.Focus();
                }
                else if (_userControlUpdateSettings != null && _userControlUpdateSettings.Visible)
                {
                    _userControlUpdateSettings.Focus();
                }
                else if (_userControlAboutUpdate != null && _userControlAboutUpdate.Visible)
                {
                    _userControlAboutUpdate.Focus();
                }
            }
        }

        /// <summary>
        /// Each banner flag is handled on its own, so several banners can be visible together.
        /// focusedControl ends up as the last visible one in the order install, failed, restart,
        /// download failed, in progress, message, and it is used only to set the panel height.
        /// </summary>
        private void UpdateAutoUpdateBanner(EAgentVisibleBlocks blocks)
        {
            // suppress the auto update banner if autoupdate is disabled
            // when is autoupdate toggled for the next time, all visibility rows will be correctly resolved
            if (!AutoUpdateEnabled)
            {
                return;
            }

            UserControl focusedControl = null;
            if ((blocks & EAgentVisibleBlocks.InstallUpdate) != 0)
            {
                _userControlInstallUpdate.Visible = true;
                focusedControl = _userControlInstallUpdate;
            }
            else
            {
                _userControlInstallUpdate.Visible = false;
            }

            if ((blocks & EAgentVisibleBlocks.UpdateFailed) != 0)
            {
                _userControlUpdateFailed.Visible = true;
                focusedControl = _userControlUpdateFailed;
            }
            else
            {
                _userControlUpdateFailed.Visible = false;
            }

            if ((blocks & EAgentVisibleBlocks.RestartAfterUpdate) != 0)
            {
                _userControlRestartAfterUpdate.Visible = true;
                focusedControl = _userControlRestartAfterUpdate;
            }
            else
            {
                _userControlRestartAfterUpdate.Visible = false;
            }

            if ((blocks & EAgentVisibleBlocks.UpdateDownloadFailed) != 0)
            {
                _userControlUpdateDownloadFailed.Visible = true;
                focusedControl = _userControlUpdateDownloadFailed;
            }
            else
            {
                _userControlUpdateDownloadFailed.Visible = false;
            }

            if ((blocks & EAgentVisibleBlocks.UpdateInProgress) != 0)
            {
                _userControlUpdateInProgress.Visible = true;
                focusedControl = _userControlUpdateInProgress;
            }
            else
            {
                _userControlUpdateInProgress.Visible = false;
            }

            // The message banner shows one text at a time, with priority UpdateSucceeded, then
            // WdwUpdateSucceeded, then UpToDate, then CheckUpdatesFailed. Example: UpToDate
            // together with CheckUpdatesFailed shows only the up-to-date message.
            if ((blocks & EAgentVisibleBlocks.UpdateSucceeded) != 0)
            {
                _userControlUpdateMessage.DisplayUpdateSucceeded();
                _userControlUpdateMessage.Visible = true;
                focusedControl = _userControlUpdateMessage;
            }
            else if ((blocks & EAgentVisibleBlocks.WdwUpdateSucceeded) != 0)
            {
                _userControlUpdateMessage.DisplayWdwUpdateSucceeded();
                _userControlUpdateMessage.Visible = true;
                focusedControl = _userControlUpdateMessage;
            }
            else if ((blocks & EAgentVisibleBlocks.UpToDate) != 0)
            {
                _userControlUpdateMessage.DisplayUpToDate();
                _userControlUpdateMessage.Visible = true;
                focusedControl = _userControlUpdateMessage;
            }
            else if ((blocks & EAgentVisibleBlocks.CheckUpdatesFailed) != 0)
            {
                _userControlUpdateMessage.DisplayCheckUpdatesFailed();
                _userControlUpdateMessage.Visible = true;
                focusedControl = _userControlUpdateMessage;
            }
            else
            {
                _userControlUpdateMessage.Visible = false;
            }

            // The panel is shown only when some banner is visible. Its height matches the chosen
            // control, so with InstallUpdate and UpToDate both set it takes the message banner's
            // height.
            if (focusedControl != null)
            {
                panelAutoupdate.Visible = true;
                panelAutoupdate.Height = focusedControl.Height;
            }
            else
            {
                panelAutoupdate.Visible = false;
            }
        }

        public void ClearNotifications()
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => ClearNotifications()));
            }
            else
            {
                _userControlStatusReport.ClearNotifications();
            }
        }
        /// <summary>
        /// After removal, focus goes back to the status report control.
        /// </summary>
        public void RemoveNotifications(object[] controls)  //removes notification from the display
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => RemoveNotifications(controls)));
            }
            else
            {
                _userControlStatusReport.RemoveNotifications(controls);
                _userControlStatusReport.Focus();
            }
        }

        public void SetUpdateDownloadFailure(string error)
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => SetUpdateDownloadFailure(error)));
            }
            else
            {
                // The error text is passed to the download-failed banner; whether the banner shows
                // is still decided by the flags in UpdateAutoUpdateBanner.
                _userControlUpdateDownloadFailed?.SetError(error);
            }
        }

        public void SetUpdateChannels(WUpdateChannels channels)
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => SetUpdateChannels(channels)));
            }
            else
            {
                // Settings and about may have been removed by HideAutoUpdateMenu, and channels may
                // be null. In both cases the null-conditional calls skip work or pass a null
                // selected channel.
                _userControlUpdateSettings?.SetUpdateChannels(channels);
                _userControlAboutUpdate?.SetUpdatedChannel(channels?.SelectedChannel);
            }
        }

        public void SetUpdateInProgressText(string text)
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => SetUpdateInProgressText(text)));
            }
            else
            {
                _userControlUpdateInProgress?.SetProgressText(text);
            }
        }

        /// <summary>
        /// Removes auto-update options from the form. It hides the update items in both menus and
        /// shrinks the configure menu by two separators and four items, measured before hiding. For
        /// example, a 6-pixel separator and 22-pixel items take off 100 pixels. Must run at most
        /// once, because it then disposes and nulls the settings and about controls that it
        /// dereferences.
        /// </summary>
        public void HideAutoUpdateMenu()
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => HideAutoUpdateMenu()));
            }
            else
            {
                SuspendLayout();

                int separatorsHeight = toolStripSeparator2.Height;
                int menuItemsHeight = toolStripMenuItemAboutUpdate.Height;

                toolStripSeparator2.Visible = false;
                toolStripMenuItemUpdateSettings.Visible = false;
                toolStripMenuItemCheckUpdates.Visible = false;
                toolStripSeparator3.Visible = false;
                toolStripMenuItemAboutUpdate.Visible = false;
                toolStripMenuItemWhatIsNew.Visible = false;
                contextMenuStripConfigure.Height -= (separatorsHeight * 2 + menuItemsHeight * 4);

                toolStripSeparator4.Visible = false;
                toolStripMenuItemTrayCheckUpdates.Visible = false;
                toolStripMenuItemTrayUpdateSettings.Visible = false;
                toolStripSeparator5.Visible = false;
                toolStripMenuItemTrayAbout.Visible = false;

                // The controls are removed from the panel before disposal, and the fields are
                // nulled so that every later access takes its null-checked path.
                panelWorkarea.Controls.Remove(_userControlAboutUpdate);
                panelWorkarea.Controls.Remove(_userControlUpdateSettings);
                _userControlAboutUpdate.Dispose();
                _userControlUpdateSettings.Dispose();
                _userControlAboutUpdate = null;
                _userControlUpdateSettings = null;

                ResumeLayout(false);
            }
        }
        public void DisplayMessageBox(IViewUserControlMessageBox msgbox)
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => DisplayMessageBox(msgbox)));
            }
            else
            {
                _userControlStatusReport.DisplayMessageBox(msgbox);
            }
        }
        /// <summary>
        /// Can be called from any thread; it gives keyboard focus to the form itself on the UI
        /// thread.
        /// </summary>
        public void FocusView()
        {
            if (InvokeRequired)
            {
                _ = Invoke(new Action(() => FocusView()));
            }
            else
            {
                Focus();
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape takes the same hide path as the caption close button. The key is still passed
            // to base processing, and the base result is returned.
            if (keyData == Keys.Escape)
            {
                OnHideView();
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
    }
}

/*
 * Connects the agent form's view events to a view manager, a notification manager and an update
 * manager, and runs a set of service managers for the life of the form. The constructor builds the
 * three managers from the view and then subscribes its handlers. The view's load event restores
 * the saved display options, removes stale same-session processes, starts the service managers and
 * background starters, and begins a silent update check. Messages from service managers arrive
 * under a lock and go to the update manager if they are update events, and to the notification
 * manager otherwise. Closing the view stops and disposes each service manager and saves the
 * options.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Presenter class for the agent form.
    /// </summary>
    public class FormAgentPresenter
    {
        /// <summary>
        /// StartServices fills this list and StopServices empties it. Each entry is subscribed to
        /// Mgr_DisplayMessage when AddManager adds it.
        /// </summary>
        protected List<WServiceManager> ServiceManagers { get; set; }
        protected IWNotificationManager NotificationManager { get; set; }
        protected IWUpdateManager UpdateManager { get; set; }
        protected IWViewManager ViewManager { get; set; }

        /// <summary>
        /// Guards Mgr_DisplayMessage so that messages raised by several service managers are
        /// handled one at a time.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Constructor for derived types. It assigns nothing, so View and all managers stay null
        /// until a subclass sets them.
        /// </summary>
        protected FormAgentPresenter() { }

        public FormAgentPresenter(IViewAgentForm v)
        {
            // A null view is rejected before anything is built, because every manager and handler
            // below depends on it.
            if (null == v)
            {
                throw new ArgumentNullException("v", "null IViewAgentForm object");
            }
            View = v;
            ServiceManagers = new List<WServiceManager>();
            // The view manager is created first because the notification and update managers both
            // take it as their argument.
            ViewManager = WViewManager.CreateInstance(v);
            NotificationManager = WNotificationManager.CreateInstance(ViewManager);
            UpdateManager = WUpdateManager.CreateInstance(ViewManager);

            // Subscriptions come last, once View and all managers exist, because the handlers call
            // into them as soon as events fire.
            RegisterEventHandlers();
        }

        private void RegisterEventHandlers()
        {
            // navigation ui events
            View.ViewLoad += new EventHandler(View_ViewLoad);
            View.ViewClosing += new FormClosingEventHandler(View_ViewClosing);
            View.HideViewClick += new EventHandler(View_HideViewClick);
            View.ShowViewClick += new EventHandler(View_ShowViewClick);

            // notificationdisplay event
            View.ClearAllNotificationsClick += new EventHandler(View_ClearAllNotificationsClick);
        
            View.DisplayedOptionChanged += new DisplayedOptionChangedEventHandler(View_DisplayedOptionChanged);

            View.UpdateSettingsClick += new EventHandler(View_UpdateSettingsClick);
            View.AboutUpdateClick += new EventHandler(View_AboutUpdateClick);

            View.ViewNavigateBack += new EventHandler(View_ViewNavigateBack);

            View.WhatIsNewClick += new EventHandler(View_WhatIsNewClick);
            View.InstallUpdateClick += new EventHandler(View_InstallUpdateClick);
            View.CheckUpdatesClick += new EventHandler(View_CheckUpdatesClick);
            View.CancelUpdateClick += new EventHandler(View_CancelUpdateClick);
            View.RestartMachineClick += new EventHandler(View_RestartMachineClick);
            View.BeforeRestart += new EventHandler<bool>(View_BeforeRestart);
            View.DismissClick += new EventHandler(View_DismissClick);

            // Notifications raised by the view manager reach the same DisplayNotification path as
            // service-manager messages, but with a null sender and without taking _lock.
            ViewManager.DisplayNotification += ViewManager_DisplayNotification;
        }

        /// <summary>
        /// Handles the view's restart request. When selfOnly is true, only this agent restarts and
        /// nothing else is touched. Otherwise both background starters are stopped first, and then
        /// every same-session process named iwsingleton is killed through StopProcess.
        /// </summary>
        private void View_BeforeRestart(object sender, bool selfOnly)
        {
            Log.Info($"restart iwagent, self-only: {selfOnly}");
            if (!selfOnly)
            {
                Log.Info("stop iwagentbackground if running");
                WBackgroundAgentStarter.StopIfRunning();
                Log.Info("stop iwlbackground if running");
                WBackgroundIwlStarter.StopIfRunning();
                Log.Info("stop iwsingleton if running");
                StopProcess("iwsingleton");
            }
        }

        private void ViewManager_DisplayNotification(object sender, WServiceEventArgs e)
        {
            DisplayNotification(null, e);
        }

        private void View_RestartMachineClick(object sender, EventArgs e)
        {
            UpdateManager.RestartMachine();
        }

        private void View_CancelUpdateClick(object sender, EventArgs e)
        {
            UpdateManager.OnCancelUpdate();
        }

        private void View_CheckUpdatesClick(object sender, EventArgs e)
        {
            UpdateManager.CheckUpdates();
        }

        private void View_InstallUpdateClick(object sender, EventArgs e)
        {
            UpdateManager.InstallUpdate();
        }

        private void View_WhatIsNewClick(object sender, EventArgs e)
        {
            UpdateManager.ShowWhatIsNew();
        }

        /// <summary>
        /// Flips the stored debug switch; LogSettings.SetDebug does the registry writes.
        /// </summary>
        private void View_DebugClick(object sender, EventArgs e)
        {
            LogSettings.SetDebug();
        }

        /// <summary>
        /// Does nothing; the Dump option is likewise ignored in View_DisplayedOptionChanged.
        /// </summary>
        private void View_DumpClick(object sender, EventArgs e)
        {
        }

        private void View_ViewNavigateBack(object sender, EventArgs e)
        {
            ViewManager.NavigateBack();
        }

        private void View_AboutUpdateClick(object sender, EventArgs e)
        {
            UpdateManager.ShowAboutUpdate();
        }

        private void View_UpdateSettingsClick(object sender, EventArgs e)
        {
            UpdateManager.ShowUpdateSettings();
        }

        private void View_DismissClick(object sender, EventArgs e)
        {
            UpdateManager.ShowDismis();
        }

        /// <summary>
        /// Maps an option changed in the view onto stored options or the update manager. The three
        /// notification choices act as a group: choosing one that is not already set turns its flag
        /// on, saves the options, checks it in the view and unchecks the other two there. Choosing
        /// the one already set does nothing. Only the chosen flag is written to WAgentOptions here.
        /// </summary>
        protected void View_DisplayedOptionChanged(object sender, DisplayedOptionChangedEventArgs e)
        {
            switch (e.OptionType)
            {
                case EDisplayedOption.ShowAllNotifications:
                    if (false == WAgentOptions.Instance.ShowAllNotifications)
                    {
                        WAgentOptions.Instance.ShowAllNotifications = true;
                        WAgentOptions.Instance.Persist();
                        View.SetDisplayedOption(EDisplayedOption.ShowAllNotifications, true);
                        View.SetDisplayedOption(EDisplayedOption.ShowAttentionsOnly, false);
                        View.SetDisplayedOption(EDisplayedOption.ShowNoNotifications, false);
                    }
                    break;

                case EDisplayedOption.ShowAttentionsOnly:
                    if (false == WAgentOptions.Instance.ShowAttentionsOnly)
                    {
                        WAgentOptions.Instance.ShowAttentionsOnly = true;
                        WAgentOptions.Instance.Persist();
                        View.SetDisplayedOption(EDisplayedOption.ShowAttentionsOnly, true);
                        View.SetDisplayedOption(EDisplayedOption.ShowAllNotifications, false);
                        View.SetDisplayedOption(EDisplayedOption.ShowNoNotifications, false);
                    }
                    break;

                case EDisplayedOption.ShowNoNotifications:
                    if (false == WAgentOptions.Instance.ShowNoNotifications)
                    {
                        WAgentOptions.Instance.ShowNoNotifications = true;
                        WAgentOptions.Instance.Persist();
                        View.SetDisplayedOption(EDisplayedOption.ShowNoNotifications, true);
                        View.SetDisplayedOption(EDisplayedOption.ShowAllNotifications, false);
                        View.SetDisplayedOption(EDisplayedOption.ShowAttentionsOnly, false);
                    }
                    break;

                // OptionValue must be a bool for this case and a string for the channel case. A
                // value of another type makes the cast throw.
                case EDisplayedOption.AutoDownloadUpdate:
                    UpdateManager.OnAutoDownloadOptionChanged((bool)e.OptionValue);
                    break;

                case EDisplayedOption.SelectedUpdateChannel:
                    UpdateManager.OnUpdateChannelSelectionChanged((string)e.OptionValue);
                    break;

                // Debug and CloudRole change no state here. They only push a value back to the
                // view: the current debug flag, which is null when no log level was found, or null
                // for CloudRole.
                case EDisplayedOption.Debug:
                    View.SetDisplayedOption(EDisplayedOption.Debug, LogSettings.IsDebugEnabled);
                    break;

                case EDisplayedOption.CloudRole:
                    View.SetDisplayedOption(EDisplayedOption.CloudRole, null);
                    break;

                case EDisplayedOption.Dump:
                default:
                    break;
            }
        }

        protected void View_ClearAllNotificationsClick(object sender, EventArgs e)
        {
            NotificationManager.ClearAllNotifications();
        }

        protected void View_ShowViewClick(object sender, EventArgs e)
        {
            ViewManager.Show();
        }

        protected void View_HideViewClick(object sender, EventArgs e)
        {
            ViewManager.Hide();
        }

        /// <summary>
        /// Services are stopped and disposed before the options are saved. The closing arguments
        /// are not inspected, so this runs on every closing event.
        /// </summary>
        protected void View_ViewClosing(object sender, FormClosingEventArgs e)
        {
            Log.TraceEnter();
            StopServices();
            WAgentOptions.Instance.Persist();
            Log.TraceExit();
        }

        /// <summary>
        /// Kills every process with the given name in the current session, whatever its age, and
        /// returns early on a null result. Any exception, including one from a single Kill, is
        /// published and ends the loop, so any later processes in the list are not visited.
        /// </summary>
        protected void StopProcess(string procName)
        {
            try
            {
                var procs = VelveMexProcess.GetProcessesByName(procName);
                if (procs == null) return;
                var current = VelveMexProcess.GetCurrentProcess();
                var session = current.SessionId;
                // kill other currently running process
                foreach (var p in procs)
                {
                    // Comparing session ids leaves processes of other logged-on sessions running.
                    if (p.SessionId == session)
                    {
                        p.Kill();
                    }
                }
                Log.Debug($"stopped process {procName}");
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, $"{nameof(StopProcess)}");
            }
        }

        /// <summary>
        /// Kills only same-session processes with this name that are stale: they started more than
        /// 30 seconds before this process and also before the help folder beside the executing
        /// assembly was created. Example: this process started at 10:00:40 and another at 10:00:05,
        /// a difference of 35 seconds. That one is killed only if the help folder exists and was
        /// created after 10:00:05.
        /// </summary>
        protected void StopStaleProcess(string procName)
        {
            try
            {
                var procs = VelveMexProcess.GetProcessesByName(procName);
                if (procs == null) return;
                var current = VelveMexProcess.GetCurrentProcess();
                var session = current.SessionId;
                // kill other currently running process
                foreach (var p in procs)
                {
                    var procStartTime = p.StartTime;
                    if (p.SessionId == session)
                    {
                        // A process that started less than 30 seconds before this one, or after it
                        // (a negative difference), is left alone.
                        if ((current.StartTime - procStartTime).TotalSeconds > 30)
                        {
                            // The help folder's creation time serves as the reference point. A
                            // process started before it is older than that folder.
                            var helpDir = VelveMexDirectoryInfo.CreateInstance(System.IO.Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().GetDirectoryName(), "help"));
                            if (helpDir.Exists && procStartTime < helpDir.CreationTime)
                            {
                                Log.Info($"stop stale process {procName}, pid: {p.Id}, start time: {procStartTime}, compared installation time: {helpDir.CreationTime}");
                                p.Kill();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, $"{nameof(StopStaleProcess)}");
            }
        }

        /// <summary>
        /// Runs when the view loads. Displayed options are restored before anything starts. The
        /// debug lookup is wrapped on its own, so a failure there does not keep the services from
        /// starting. After that the order is: stale-process cleanup, service managers, the three
        /// background starters, then the silent update check.
        /// </summary>
        protected void View_ViewLoad(object sender, EventArgs e)
        {
            Log.TraceEnter();
            // load displayed options
            View.SetDisplayedOption(EDisplayedOption.ShowAttentionsOnly, WAgentOptions.Instance.ShowAttentionsOnly);
            View.SetDisplayedOption(EDisplayedOption.ShowAllNotifications, WAgentOptions.Instance.ShowAllNotifications);
            View.SetDisplayedOption(EDisplayedOption.ShowNoNotifications, WAgentOptions.Instance.ShowNoNotifications);
            try
            {
                View.SetDisplayedOption(EDisplayedOption.Debug, LogSettings.IsDebugEnabled);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, $"{nameof(View.SetDisplayedOption)} Debug");
            }

            // hide auto update menu if product can not self-update
            if (UpdateManager.ShouldHideAutoUpdateMenu())
                View.HideAutoUpdateMenu();

            // stop stale singleton just in case
            StopStaleProcess("iwsingleton");

            // Runs after the stale-process cleanup and before the background starters.
            StartServices();

            // start background agent process, no singleton check
            WBackgroundAgentStarter.StartIfNotRunning();

            // start background iwl process, no singleton check
            WBackgroundIwlStarter.StartIfNotRunning();

            // start iwhelp process, no singleton check
            WweldaVoStayexecStarter.StartIfNotRunning();

            // silent checking update
            UpdateManager.SilentCheckUpdates();
            Log.TraceExit();
        }

        /// <summary>
        /// Builds the three service managers only when the list is empty. After StopServices a call
        /// rebuilds them; two calls in a row just call Start again on the same ones. Each manager
        /// is started on its own: a false result is logged and an exception is published, and
        /// neither keeps the next manager from starting.
        /// </summary>
        protected void StartServices()
        {
            if (ServiceManagers.Count == 0)
            {
                AddManager(WServiceManagerFactory.CreateStatusReportServiceManager());
                AddManager(WServiceManagerFactory.CreateAutoupdateServiceManager());
                AddManager(WServiceManagerFactory.CreateSyncCheckinServiceManager());
            }

            foreach (var mgr in ServiceManagers)
            {
                try
                {
                    if (mgr.Start())
                    {
                        Log.Info($"started service manager: {mgr.Name}");
                    }
                    else
                    {
                        Log.Error($"failed to start service manager: {mgr.Name}");
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, $"service manager: {mgr.Name}");
                }
            }
        }

        /// <summary>
        /// Null managers from the factory are skipped, so the list can hold fewer than three
        /// entries.
        /// </summary>
        protected void AddManager(WServiceManager mgr)
        {
            if (null != mgr)
            {
                mgr.DisplayMessage += Mgr_DisplayMessage;
                ServiceManagers.Add(mgr);
            }
        }

        /// <summary>
        /// Update events go to ProcessAutoUpdateMessage and all other events to
        /// DisplayNotification, one message at a time under _lock.
        /// </summary>
        protected void Mgr_DisplayMessage(WServiceManager sender, WServiceEventArgs e)
        {
            lock (_lock)
            {
                if (e is WUpdateEventArgs)
                {
                    ProcessAutoUpdateMessage(sender, e as WUpdateEventArgs);
                }
                else
                {
                    DisplayNotification(sender, e);
                }
            }
        }

        /// <summary>
        /// Dispatches on the activity type. Most cases cast e with as, so an argument of a
        /// different subtype reaches the update manager as null. Activity types not listed are
        /// dropped.
        /// </summary>
        private void ProcessAutoUpdateMessage(WServiceManager sender, WUpdateEventArgs e)
        {
            switch (e.ActivityType)
            {
                case WIPCActivityType.UPDATEAVAILABLE:
                    UpdateManager.OnUpdateAvailable(e as WUpdateAvailableEventArgs);
                    break;

                case WIPCActivityType.UPDATEDOWNLOADED:
                    UpdateManager.OnUpdateDownloaded(e as WUpdateDownloadedEventArgs);
                    break;

                case WIPCActivityType.UPDATEINSTALLED:
                    UpdateManager.OnUpdateInstalled(e as WUpdateInstalledEventArgs);
                    break;

                case WIPCActivityType.UPDATECHECKED:
                    UpdateManager.OnUpdateChecked(e as WUpdateCheckedEventArgs);
                    break;

                case WIPCActivityType.DOWNLOADINGUPDATE:
                    UpdateManager.OnDownloadingUpdate();
                    break;

                case WIPCActivityType.INSTALLINGUPDATE:
                    UpdateManager.OnInstallingUpdate();
                    break;

                case WIPCActivityType.UNATTENDEDUPDATEINSTALLED:
                    UpdateManager.OnUnattendedUpdateInstalled(e as WUnattendedUpdateInstalledEventArgs);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Exceptions from the notification manager are published here instead of reaching the code
        /// that raised the event.
        /// </summary>
        private void DisplayNotification(object sender, WServiceEventArgs e)
        {
            Log.Debug($"display message: {e.MessageId}");
            try
            {
                bool blOverflow;
                NotificationManager.DisplayMessage(e, out blOverflow);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, $"{nameof(DisplayNotification)}");
            }
        }

        #region stop services
        /// <summary>
        /// Stops each manager, logging a false result and publishing any exception, and disposes it
        /// in finally whatever happened. Clearing the list afterwards lets a later StartServices
        /// build fresh managers.
        /// </summary>
        protected void StopServices()
        {
            foreach (WServiceManager mgr in ServiceManagers)
            {
                try
                {
                    if (mgr.Stop())
                    {
                        Log.Info($"stopped service manager: {mgr.Name}");
                    }
                    else
                    {
                        Log.Error($"failed to stop service manager: {mgr.Name}");
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, $"service manager: {mgr.Name}");
                }
                finally
                {
                    mgr.Dispose();
                }
            }
            // clean up
            ServiceManagers.Clear();
        }
        #endregion

        /// <summary>
        /// Set only by the public constructor. All event subscriptions and option pushes go through
        /// it.
        /// </summary>
        protected IViewAgentForm View { get; set; }
    }
}

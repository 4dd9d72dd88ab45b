/*
 * Builds the agent in a fixed order in the constructor and takes it down in Stop, which the
 * ApplicationExit handler calls. Each piece comes from a settable static factory, so the set that
 * runs can be replaced before the context is built. Managers report through their DisplayMessage
 * event, which Mgr_DisplayMessage turns into activity calls on the agent communicator. Recurring
 * tasks run on one-shot thread-pool timers kept in _timers, and a timer's presence in that list
 * decides whether it is armed again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.iwAgentService;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVoAgentCommunicator = Com.weldaVo.iwCommandUtilities.WAgentCommunicator;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Main driver of the background agent: starts its service managers (add-in re-enable,
    /// downloads), the recurring tasks (update check) and the loopback broker on port 17871,
    /// makes sure the background link service runs, passes the managers' messages to the agent's
    /// window, and stops everything when the application exits.
    /// </summary>
    public class AgentAppContext : ApplicationContext
    {
        /// <summary>The background agent's services; settable so that another set can run.</summary>
        public static Func<IEnumerable<WServiceManager>> CreateServiceManagers { get; set; } =
            () => new WServiceManager[] { new WAddinEnableServiceManager(), new WDownloadServiceManager() };

        /// <summary>
        /// StartRecurringTasks gives each task its own one-shot timer; the default list holds only
        /// the update check.
        /// </summary>
        public static Func<IEnumerable<IWAgentBackgroundRecurringTask>> CreateRecurringTasks { get; set; } =
            () => new[] { WAgentBackgroundCheckAutoupdateTask.CreateCheckAutoupdateTask() };

        /// <summary>The loopback broker; null when it is not to run.</summary>
        public static Func<WebClientServiceManager> CreateWebClientServiceManager { get; set; } = () => new WebClientServiceManager();

        /// <summary>
        /// Serializes Mgr_DisplayMessage, since managers may raise their events on different
        /// threads.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Holds one timer per recurring task and is also their lock object; a timer no longer in
        /// the list is not armed again after its run.
        /// </summary>
        private readonly List<System.Threading.Timer> _timers = new List<System.Threading.Timer>();

        protected List<WServiceManager> ServiceManagers { get; } = new List<WServiceManager>();

        protected WebClientServiceManager WebClientService { get; set; }

        public AgentAppContext()
        {
            // This is subscribed before anything starts, so exit stops whatever did start. One try
            // covers all four steps: an exception escaping one step skips the steps after it and
            // is only logged.
            Application.ApplicationExit += Application_ApplicationExit;
            try
            {
                Log.Debug("start background agent services");
                StartServices();
                StartRecurringTasks();
                StartWebClientService();
                WBackgroundIwlStarter.StartIfNotRunning();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(AgentAppContext));
            }
        }

        protected void Application_ApplicationExit(object sender, EventArgs e)
        {
            // Unsubscribing first makes sure the handler runs Stop only once.
            Application.ApplicationExit -= Application_ApplicationExit;
            try
            {
                Log.Debug("stop background agent services");
                Stop();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(AgentAppContext));
            }
        }

        /// <summary>Stops the tasks, the broker and the service managers.</summary>
        public void Stop()
        {
            // The timers are disposed and cleared under the lock, so a callback running now finds
            // its timer gone and does not re-arm it.
            lock (_timers)
            {
                _timers.ForEach(t => t.Dispose());
                _timers.Clear();
            }
            if (WebClientService != null)
            {
                WebClientService.Stop();
                WebClientService.Dispose();
                WebClientService = null;
            }
            // If one manager fails to stop, the others still stop. Each is disposed in finally
            // even when Stop throws, and the list is then emptied, so a second Stop finds no
            // managers.
            foreach (WServiceManager mgr in ServiceManagers)
            {
                try
                {
                    Log.Info($"{(mgr.Stop() ? "stopped" : "failed to stop")} service manager: {mgr.Name}");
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
            ServiceManagers.Clear();
        }

        private void StartServices()
        {
            foreach (WServiceManager mgr in CreateServiceManagers())
            {
                // Each manager is subscribed and listed before Start. Messages raised during Start
                // then reach the window, and a manager whose Start fails or throws is still
                // stopped and disposed later.
                mgr.DisplayMessage += Mgr_DisplayMessage;
                ServiceManagers.Add(mgr);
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

        /// <summary>Each task runs every RecurrenceInSeconds (read again after each run) while it should continue.</summary>
        private void StartRecurringTasks()
        {
            foreach (IWAgentBackgroundRecurringTask task in CreateRecurringTasks())
            {
                // Declared first so the callback can refer to its own timer.
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(_ =>
                {
                    // Returns without re-arming, so once ShouldContinue is false the task never
                    // runs again.
                    if (!task.ShouldContinue)
                    {
                        return;
                    }
                    try
                    {
                        Log.Debug($"run recurring task: {task.Name}");
                        task.Execute();
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, ex, task.Name);
                    }
                    lock (_timers)
                    {
                        if (_timers.Contains(timer))
                        {
                            // The timer is re-armed as one-shot only after a run ends, so runs
                            // never overlap and a changed RecurrenceInSeconds applies next time.
                            // For 3600 seconds the delay is 3,600,000 ms, and the 1000L keeps the
                            // product in long.
                            timer.Change(task.RecurrenceInSeconds * 1000L, Timeout.Infinite);
                        }
                    }
                }, null, task.RecurrenceInSeconds * 1000L, Timeout.Infinite);
                lock (_timers)
                {
                    _timers.Add(timer);
                }
            }
        }

        private void StartWebClientService()
        {
            // The factory may return null, hence the null-conditional Start. A Start that throws
            // is only logged, and the manager stays in WebClientService so Stop still stops and
            // disposes it.
            WebClientService = CreateWebClientServiceManager();
            try
            {
                WebClientService?.Start();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "loopback broker");
            }
        }

        /// <summary>The managers' messages go to the agent's window as activities.</summary>
        protected void Mgr_DisplayMessage(WServiceManager sender, WServiceEventArgs e)
        {
            lock (_lock)
            {
                // The first matching type decides the call. Request args keep their own activity
                // type, while info and error args take theirs from the sender; any other args are
                // dropped here.
                if (e is WServiceInfoEventArgs info)
                {
                    weldaVoAgentCommunicator.ActivityEnd(ActivityOf(sender), e.Message, info.Details);
                }
                else if (e is WServiceErrorEventArgs error)
                {
                    weldaVoAgentCommunicator.ActivityError(ActivityOf(sender), e.Message, error.Details);
                }
                else if (e is WServiceRequestEventArgs request)
                {
                    weldaVoAgentCommunicator.ActivityBegin(request.ActivityType, e.Message);
                }
            }
        }

        private static WIPCActivityType ActivityOf(WServiceManager sender)
        {
            // Every sender other than the add-in enable manager, the download manager among them,
            // is reported under ConfigDownload.
            return sender is WAddinEnableServiceManager ? WIPCActivityType.AddinEnable : WIPCActivityType.ConfigDownload;
        }
    }
}

/*
 * Keeps the process alive as a Windows Forms application context while background service managers
 * run. The constructor subscribes to application exit, builds and starts the manager list and may
 * start a memory profiler. On exit, each manager is stopped and disposed. Managers raise two
 * events: a restart request, which runs stop then start on a background task, and a display
 * message, which is forwarded to the agent communicator one at a time under a lock as an activity
 * begin, end or error.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using weldaVo.Work.Link;
using weldaVo.Utilities;
using weldaVoAgentCommunicator=Com.weldaVo.iwCommandUtilities.WAgentCommunicator;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;

namespace weldaVo.iwlBackground
{
    /// <summary>
    /// main driver of the iwlBackground application
    /// </summary>
    public class WAppContext : ApplicationContext
    {
        /// <summary>
        /// Holds only the enabled managers. AddManager fills it, StartServices starts its entries
        /// and StopServices disposes them and then empties it.
        /// </summary>
        protected List<WServiceManager> ServiceManagers { get; set; }

        /// <summary>
        /// Serializes DisplayMessage, because managers may raise events from different threads.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Stays null when WDotMemoryProfiler.CreateInstance returns null, which is why the exit
        /// handler uses a null-conditional call.
        /// </summary>
        protected IWDotMemoryProfiler Profiler { get; set; }

        public WAppContext()
        {
            // Subscribed before the try block, so the exit handler also runs when startup throws
            // and can stop any managers that did start.
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

            try
            {
                Log.Debug("start background iwl services");
                
                // The list must exist before StartServices, which reads its Count and adds to it.
                ServiceManagers = new List<WServiceManager>();
                StartServices();

                // The assignment inside the condition stores the instance. Start is called only
                // when the instance is non-null.
                if (null != (Profiler = WDotMemoryProfiler.CreateInstance()))
                {
                    Profiler.Start();
                }

            }
            catch (Exception ex)
            {
                // Startup exceptions are published and not rethrown, so the context is still
                // created and the message loop runs.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "WAppContext");
            }
        }
 
        protected void Application_ApplicationExit(Object sender, EventArgs e)
        {
           try
           {
               Log.Debug("stop background iwl services");
               
               StopServices();

               Profiler?.Stop(5000);

               WProdCloudLog.Info("iwlBackground process shutdown", true);
           }
           catch (Exception ex)
           {
               WProdCloudLog.PublishException(ExceptionType.Error, ex, "WAppContext");
           }
        }

        private void StartServices()
        {
            WProdCloudLog.Info("iwlBackground process started", true);

            // create webclient service
            if (0 == ServiceManagers.Count)
            {
                // The default manager is added only when no manager is registered. If AddManager
                // disposes it as disabled, the list stays empty and the loop below starts nothing.
                AddManager(WServiceManagerFactory.CreateWebClientServiceManager());
            }

            foreach (WServiceManager mgr in ServiceManagers)
            {
                // Each manager has its own try block, so one that throws does not keep the rest
                // from starting.
                try
                {
                    if (mgr.Start())
                    {
                        Log.Info(string.Format("started service manager: {0}", mgr.Name));
                    }
                    else
                    {
                        Log.Error(string.Format("failed to start service manager: {0}", mgr.Name));
                    }
                }
                catch (Exception ex)
                {
                     WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Format("service manager: {0}", mgr.Name));
                }
            }
        }

        protected void AddManager(WServiceManager mgr)
        {
            // A disabled manager never gets event handlers or a list entry, and it is disposed at
            // once.
            if (mgr.IsFeatureEnabled)
            {
                mgr.RestartService += Mgr_RestartService;

                mgr.DisplayMessage += Mgr_DisplayMessage;

                ServiceManagers.Add(mgr);
            }
            else
            {
                Log.Info("ignore disabled service manager: " + mgr.Name);
                mgr.Dispose();
            }
        }

        protected void Mgr_RestartService(object sender, EventArgs e)
        {
            // The restart runs on a background task, so the raising manager's event call returns
            // before the stop and start finish.
            VelveMexTask.Run_Async(() =>
            {
                // A sender that is not a WServiceManager becomes null here, and RestartService
                // rejects it.
                RestartService(sender as WServiceManager);
            });
        }

        protected void RestartService(WServiceManager mgr)
        {
            if (null == mgr)
            {
                Log.Error("handler works only for WServiceManager object");
                return;
            }

            // Start is attempted even when Stop reports false, and both outcomes are only logged.
            try
            {
                // stop
                if (mgr.Stop())
                {
                    Log.Debug(string.Format("stopped service manager: {0}", mgr.Name));
                }
                else
                {
                    Log.Error(string.Format("failed to stop service manager: {0}", mgr.Name));
                }

                if (mgr.Start())
                {
                    Log.Debug(string.Format("re-started service manager: {0}", mgr.Name));
                }
                else
                {
                    Log.Error(string.Format("failed to re-start service manager: {0}", mgr.Name));
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Format("service manager: {0}", mgr.Name));
            }

        }

        protected void Mgr_DisplayMessage(WServiceManager sender, WServiceEventArgs e)
        {
            lock (_lock)
            {
               DisplayMessage(e);
            }
        }

        /// <summary>
        /// The event argument types are tested in order, and any other type is ignored. A request
        /// uses its own ActivityType, while info and error always report as the web client service.
        /// </summary>
        private void DisplayMessage(WServiceEventArgs  e)
        {
           // on demand communication
           if (e is WServiceInfoEventArgs)
           {
              weldaVoAgentCommunicator.ActivityEnd(WIPCActivityType.WCC_WebClientService, e.Message, ((WServiceInfoEventArgs)e).Details);              
           }
           else if (e is WServiceErrorEventArgs)
           {
              weldaVoAgentCommunicator.ActivityError(WIPCActivityType.WCC_WebClientService, e.Message, ((WServiceErrorEventArgs)e).Details);
           }
           else if (e is WServiceRequestEventArgs)
           {
              weldaVoAgentCommunicator.ActivityBegin(((WServiceRequestEventArgs)e).ActivityType, e.Message); 
           }
        }

        /// <summary>
        /// stop each service manager
        /// </summary>
        protected void StopServices()
        {
            // Dispose runs in the finally block, so each manager is disposed even when Stop
            // returns false or throws.
            foreach (WServiceManager mgr in ServiceManagers)
            {
                try
                {
                    if (mgr.Stop())
                    {
                        Log.Info(string.Format("stopped service manager: {0}", mgr.Name));
                    }
                    else
                    {
                        Log.Error(string.Format("failed to stop service manager: {0}", mgr.Name));
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Format("service manager: {0}", mgr.Name));
                }
                finally
                {
                    mgr.Dispose();
                }
            }

            // The list is cleared after the loop, because a List cannot be modified during its own
            // foreach.
            ServiceManagers.Clear();
        }
    }
}

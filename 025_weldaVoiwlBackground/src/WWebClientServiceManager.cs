/*
 * Runs an HTTP server on the loopback address and keeps it alive. Start picks a free port from the
 * configured range, creates the server, subscribes to its request events and applies the allowed
 * origins, then launches a background monitor loop and an IPC pipe server. Requests are dispatched
 * to the link service or to the REST SDK service. The monitor first probes after 5 seconds and
 * then every 300 seconds. It restarts the server when the options changed, when the port is no
 * longer held by this process, or when an IPC message asked for a restart. _queuedHandle wakes the
 * monitor early, _stopHandle ends it, and _exitHandle tells Stop that it has finished.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using iwZipHttpServer;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace weldaVo.iwlBackground
{
    public class WWebClientServiceManager : WServiceManager
    {
        private const int PROBE_INTERVAL_IN_SECONDS = 300;
        private const int QUICK_PROBE_INTERVAL_IN_SECONDS = 5;
        private const string LISTENING_ADDRESS_UNSECURED = @"http://127.0.0.1";
        /// <summary>
        /// Minimum gap, 600 seconds, between the last restart and an honored restart request; it
        /// applies only to requests that arrive over IPC.
        /// </summary>
        private const int HTTP_SERVER_RESTART_THRESHOLD = 10 * 60;

        /// <summary>
        /// Signalled by Stop to end the monitor loop.
        /// </summary>
        protected AutoResetEvent _stopHandle;
        /// <summary>
        /// Signalled when the monitor loop finishes, so Stop can wait up to 5 seconds for it.
        /// </summary>
        protected AutoResetEvent _exitHandle;
        /// <summary>
        /// Signalled on an IPC restart request to wake the monitor before its interval elapses.
        /// </summary>
        protected AutoResetEvent _queuedHandle;
        private bool disposedValue;
        /// <summary>
        /// Guards HttpServerRestartRequired and LastHttpServerRestart, which the IPC callback, the
        /// monitor thread and restarts all touch.
        /// </summary>
        private readonly object _lock = new object();
        protected IHttpServer HttpServer { get; set; }
        protected TcpPortSniffer PortSniffer { get; set; }
        protected int ListeningPort { get; set; }
        private WWebClientServiceOptions ServiceOptions { get; set; }
        private ILinkService LinkService { get; set; }
        private IRestSdkService RestSdkService { get; set; }
        private WIPCServer Server { get; set; }
        /// <summary>
        /// Starts at MinValue, so the first external request always clears the restart threshold.
        /// </summary>
        protected DateTime LastHttpServerRestart { get; set; }
        protected bool HttpServerRestartRequired {get;set;}

        public WWebClientServiceManager()
        {
            Name = "web client service manager";
            Server = new WIPCServer("weldaVo Work background service pipe");

            Server.ReceivedMessage += Server_ReceivedMessage;
            _stopHandle = new AutoResetEvent(false);
            _exitHandle = new AutoResetEvent(false);
            _queuedHandle = new AutoResetEvent(false);
            PortSniffer = new TcpPortSniffer();
            ListeningPort = 0;
            ServiceOptions = new WWebClientServiceOptions();
            LinkService = WLinkService.CreateInstance();
            RestSdkService = WRestSdkService.CreateInstance();
            LastHttpServerRestart = DateTime.MinValue;
            // Sets the process-wide ServicePointManager security protocol, which applies to
            // outgoing connections made through it anywhere in this process.
            ServicePointManager.SecurityProtocol = ReadRegCustom.GetSecurityProtocolType();
        }

        /// <summary>
        /// Releases the HTTP server and the three wait handles and clears their fields before the
        /// base marks itself disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (HttpServer != null)
                    {
                        HttpServer.Dispose();
                        HttpServer = null;
                    }

                    _queuedHandle.Dispose();
                    _exitHandle.Dispose();
                    _stopHandle.Dispose();

                    _queuedHandle = null;
                    _exitHandle = null;
                    _stopHandle = null;
                }
                disposedValue = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// IPC callback: restart requests are acted on, and any other message type is logged as an
        /// error and dropped.
        /// </summary>
        protected void Server_ReceivedMessage(WIPCMessageBase message)
        {
            if (message is WIPCRestartHttpServerRequest)
            {
                OnReceivedMessage(message as WIPCRestartHttpServerRequest);
            }
            else
            {
                Log.Error($"received un-supported message: {message.TypeFullName}");
            }
        }

        /// <summary>
        /// Only sets a flag and wakes the monitor; the restart itself runs on the monitor thread
        /// and is subject to the time threshold.
        /// </summary>
        private void OnReceivedMessage(WIPCRestartHttpServerRequest message)
        {
            Log.Info($"Received {message.TypeFullName} request to restart http server");
            lock (_lock)
            {
                HttpServerRestartRequired = true;
            }

            _queuedHandle.Set();
        }

        /// <summary>
        /// A call while already running does nothing and returns true; Start does not await the
        /// monitor task.
        /// </summary>
        public override bool Start()
        {
            Log.TraceEnter();

            if (!Running)
            {
                StartHttpServer();
                StartMonitor();
                Server.Start();
                Running = true;
            }
            Log.TraceExit(Running.ToString());

            return Running;
        }

        /// <summary>
        /// The handles are reset first so that a signal left over from an earlier run neither ends
        /// nor wakes the new loop at once; the loop then runs on a thread-pool task, and its
        /// exceptions are swallowed here.
        /// </summary>
        private async Task StartMonitor()
        {
            try
            {
                _stopHandle.Reset();
                _exitHandle.Reset();
                _queuedHandle.Reset();
                await Task.Run(() => MonitorProc(PROBE_INTERVAL_IN_SECONDS));

            }
            catch
            { }
        }

        /// <summary>
        /// The port is chosen before the server is created, so the server binds to whatever port
        /// PrepareRunningContext found.
        /// </summary>
        protected virtual void StartHttpServer()
        {
            PrepareRunningContext();
            HttpServer = HttpServerFactory.GetInstance(HttpServerType.IWLServer, ListeningAddress, ListeningPort);
            Log.Debug($"started iwZipHttpServer on port {ListeningPort}");

            if (HttpServer is IHttpServerNotify)
            {
                (HttpServer as IHttpServerNotify).Request += HttpServerNotify_Request;
            }

            RestrictHttpServerOrigins();
        }

        /// <summary>
        /// Link requests pass the Context of an IWL request argument, or null when e is another
        /// type, and the handler's result becomes e.Handled; unlisted request types leave Handled
        /// as it was.
        /// </summary>
        private void HttpServerNotify_Request(Object sender, WHttpServerRequestEventArgs e)
        {
            switch (e.RequestType)
            {
                case EHttpServerRequest.LaunchIWL:
                    e.Handled = LinkService.ExecuteLink(EWorkLinkType.Iwl, (e as WHttpServerIwlRequestEventArgs)?.Context);
                    break;
                case EHttpServerRequest.LaunchPostIWL:
                    e.Handled = LinkService.ExecuteLink(EWorkLinkType.PostIwl, (e as WHttpServerIwlRequestEventArgs)?.Context);
                    break;
                case EHttpServerRequest.CheckTaskStatus:
                    e.Handled = LinkService.CheckExecutionStatus((e as WHttpServerIwlRequestEventArgs)?.Context);
                    break;
                case EHttpServerRequest.RestSdk:
                    e.Handled = RestSdkService.Execute(e as WHttpServerRestSdkRequestEventArgs);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unsubscribes before stopping so no further requests reach the handlers; failures are
        /// swallowed, and the property is cleared in every case, so a restart always begins with no
        /// server.
        /// </summary>
        private void StopHttpServer()
        {
            try
            {
                if (HttpServer != null)
                {
                    if (HttpServer is IHttpServerNotify)
                    {
                        (HttpServer as IHttpServerNotify).Request -= HttpServerNotify_Request;
                    }

                    HttpServer.Stop();
                    HttpServer.Dispose();
                }
            }
            catch
            { }
            finally
            {
                HttpServer = null;
            }
        }

        protected string ListeningAddress => LISTENING_ADDRESS_UNSECURED;

        /// <summary>
        /// Copies the current options into the server's shared configuration, applying the option
        /// list first and then each hard-coded origin that is not yet present.
        /// </summary>
        protected virtual void RestrictHttpServerOrigins()
        {
            ConfigParameters.RestrictOriginsToRegisteredServers = ServiceOptions.RestrictOriginsToRegisteredServers;
            Log.Debug($"RestrictOriginsToRegisteredServers: {ConfigParameters.RestrictOriginsToRegisteredServers}");

            // Configure allowed server origins
            ConfigParameters.AllowedOrigins?.Clear();
            foreach (string origin in ServiceOptions.AllowedOrigins)
            {
                ConfigParameters.AllowedOrigins?.Add(origin);
                Log.Debug("allow origin: " + origin);
            }

            // Add hard-coded origins that are always trusted
            foreach (string origin in WWebClientServiceOptions.HardcodedAllowedOrigins)
            {
                if (!ConfigParameters.AllowedOrigins.Contains(origin))
                {
                    ConfigParameters.AllowedOrigins?.Add(origin);
                    Log.Debug("allow hard-coded origin: " + origin);
                }
            }
        }

        /// <summary>
        /// A failed start is published rather than rethrown, and the next probe then finds no
        /// listener and restarts again; the restart time is recorded either way, so external
        /// requests in the next 600 seconds are ignored even after a failure.
        /// </summary>
        protected virtual void RestartHttpServer()
        {
            StopHttpServer();

            try
            {
                StartHttpServer();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, "restart iwZipHttpServer failed");
            }
            finally
            {
                lock (_lock)
                {
                    LastHttpServerRestart = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Reading ListeningPortRange also stores it as the baseline for later change checks; with
        /// the default range the port lies between 17872 and 22871.
        /// </summary>
        private void PrepareRunningContext()
        {
            // Find out a port available for both http and https
            WWebClientServiceOptions.PortRange portRange = ServiceOptions.ListeningPortRange;
            ListeningPort = PortSniffer.GetAvailablePort(portRange.Min, portRange.Max);
        }

        /// <summary>
        /// Stops the HTTP server before signalling the monitor, then waits up to 5 seconds for the
        /// monitor's exit signal; it returns true once Running is false, even if that wait timed
        /// out.
        /// </summary>
        public override bool Stop()
        {
            Log.TraceEnter();

            if (Running)
            {
                StopHttpServer();
                _stopHandle.Set();
                _exitHandle.WaitOne(5000);
                Server.Stop();
                Running = false;
            }
            Log.TraceExit((!Running).ToString());

            return !Running;
        }

        /// <summary>
        /// Trace: the first wait is 5000 ms, and once a probe needs no restart, t becomes
        /// intervalInSeconds * 1000 (300000 ms for the default) for every later wait. While
        /// restarts keep being needed, probes stay 5 seconds apart, and a queued signal cuts a wait
        /// short and leads straight to a probe.
        /// </summary>
        protected void MonitorProc(int intervalInSeconds)
        {
            Log.TraceEnter();
            int t = QUICK_PROBE_INTERVAL_IN_SECONDS * 1000;
            bool quick = true;
            try
            {
                // WaitForStop is true only for the stop handle; a timeout or a queued request
                // falls through to a probe.
                while (!WaitForStop(t))
                {
                    try
                    {
                        if (ShouldRestartHttpServer())
                        {
                            // Checks for a stop signalled during the probe so no restart begins
                            // after Stop; being a wait on auto-reset handles, it also consumes a
                            // pending queued signal.
                            if (WaitForStop(1))
                            {
                                break;
                            }

                            RestartHttpServer();
                        }
                        else if (quick)
                        {
                            quick = false;
                            t = intervalInSeconds * 1000;
                            Log.Debug($"adjusted monitoring interval in service {Name} to {intervalInSeconds} seconds");
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error in one probe is published and the loop goes on.
                        WProdCloudLog.PublishException(ExceptionType.Unknown, ex, nameof(MonitorProc));
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, ex, nameof(MonitorProc));
            }
            finally
            {
                // Set on every way out of the loop, so the wait in Stop ends.
                _exitHandle.Set();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Reasons are checked in order: changed options, a lost listener, then a queued external
        /// request. Calling IsThereAnyOptionChanged also refreshes the stored values, so one change
        /// triggers only one restart.
        /// </summary>
        protected virtual bool ShouldRestartHttpServer()
        {
            // Check options first
            if (ServiceOptions.IsThereAnyOptionChanged())
            {
                Log.Warn($"Restart http server in service {Name}, reason: setting changed");
                return true;
            }

            // Check listening port
            if (!IsServerListening())
            {
                Log.Warn($"Restart http server in service {Name}, reason: not listening");
                return true;
            }

            // Check restart required
            bool restart = false;
            // The flag is cleared even when the threshold below rejects the request, so a request
            // that comes too early is dropped, not deferred; for example, one arriving 120 seconds
            // after the last restart is discarded.
            lock (_lock)
            {
                if (HttpServerRestartRequired)
                {
                    restart = true;
                    HttpServerRestartRequired = false;
                }
            }

            if (restart)
            {
                // Ignore external restart requests that come too soon after the last restart
                if ((DateTime.Now - LastHttpServerRestart).TotalSeconds > HTTP_SERVER_RESTART_THRESHOLD)
                {
                    Log.Warn($"Restart http server in service {Name}, reason: external request");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts as listening only if the port is in use by this process's id, so a port held by
        /// another process counts as not listening.
        /// </summary>
        protected virtual bool IsServerListening()
        {
            IfVelveMexProcess currentProcess = VelveMexProcess.GetCurrentProcess();
            bool listening = PortSniffer.IsPortInUseByProc(currentProcess.Id, ListeningPort);
            Log.Debug($"{Name} is{(listening? "": " not")} listening to port {ListeningPort}");
            return listening;
        }

        /// <summary>
        /// Index 0 is the stop handle; a queued signal (index 1) or a timeout yields false. Both
        /// handles are auto-reset, so a signal is consumed by this wait.
        /// </summary>
        protected virtual bool WaitForStop(int interval)
        {
            WaitHandle[] handles = new WaitHandle[] { _stopHandle, _queuedHandle };
            int index = WaitHandle.WaitAny(handles, interval);

            return (index == 0);
        }
    }
}

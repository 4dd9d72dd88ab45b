/*
 * Runs a loopback HTTP endpoint on a fixed default port that answers ping requests itself and
 * redirects other requests to a background agent listening on another loopback port in the
 * caller's session. Start opens the listener and launches a monitor loop. Each accepted request
 * goes to the thread pool, where ProcessRequest routes it by path. For ping and redirect requests,
 * GetRedirectPort maps the caller's TCP connection to its process and session, then scans loopback
 * listeners for a matching agent process. The monitor wakes on a timer or on a queued restart
 * request and rebuilds the listener when it has stopped, or when a throttled restart was
 * requested. Stop and Dispose coordinate with the accept callback and the monitor thread through
 * auto-reset events, and WMonoHttpListener is a thin wrapper that reports not listening once
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using Mono.Net;
using HttpListenerContext = Mono.Net.HttpListenerContext;

namespace weldaVo.iwAgentService
{
    public class WebClientServiceManager : IDisposable
    {
        /// <summary>
        /// GetRedirectPort uses it to turn the caller's connection into a process id and to list
        /// listening sockets with their owning process ids; it is protected, so a subclass can
        /// replace it.
        /// </summary>
        protected TcpPortSniffer PortSniffer { get; set; } // listening port on current user session

        /// <summary>
        /// Access right passed to OpenProcess in GetRedirectPort; the handle is only used to read
        /// the process image path.
        /// </summary>
        private const int PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        /// <summary>
        /// Native import reached only through the OpenProcess wrapper below, and only when
        /// IsWindows is true.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", SetLastError = true)]
        static extern IntPtr NativeOpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        static extern bool NativeCloseHandle(IntPtr hObject);

        /// <summary>
        /// Checked on every call, so OpenProcess and CloseHandle pick the native or /proc path at
        /// run time rather than at build time.
        /// </summary>
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>Without kernel32 (Linux) a process's handle is its id, while /proc has it.</summary>
        static IntPtr OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId)
        {
            // For example, on Linux pid 4242 gives handle 4242 if /proc/4242 exists, else
            // IntPtr.Zero, which GetRedirectPort treats as a process it cannot resolve and skips.
            return IsWindows ? NativeOpenProcess(dwDesiredAccess, bInheritHandle, dwProcessId)
                : Directory.Exists("/proc/" + dwProcessId) ? new IntPtr(dwProcessId) : IntPtr.Zero;
        }

        /// <summary>
        /// Off Windows the "handle" is only the pid, so there is nothing to release and true is
        /// returned without a native call.
        /// </summary>
        static bool CloseHandle(IntPtr hObject)
        {
            return !IsWindows || NativeCloseHandle(hObject);
        }

        
        /// <summary>
        /// Together with MAX_LISTENING_PORT this allows 5000 ports (17872 through 22871); the
        /// default port 17871 lies just below the range, so this service's own listener can never
        /// be picked as a redirect target.
        /// </summary>
        private static int MIN_LISTENING_PORT = 17872; // inclusive
        private static int MAX_LISTENING_PORT = 22871; // inclusive
        /// <summary>
        /// Port this service binds; ProcessRequest also requires ":17871/" in the request URL
        /// before it rewrites the URL for a redirect.
        /// </summary>
        private static int DEFAULT_LISTENING_PORT_UNSECURED = 17871;
        /// <summary>
        /// Loopback-only prefix, so only local processes can connect; this is what lets
        /// GetRedirectPort look up the caller's process by its TCP connection.
        /// </summary>
        private static string LISTENING_ADDRESS_UNSECURED = "http://127.0.0.1";
        /// <summary>
        /// Matched case-insensitively as a substring of the full process image path, not as an
        /// exact executable name.
        /// </summary>
        private static string PROCNAME_WORKAGENT = "iwlBackground";
        /// <summary>
        /// Converted to milliseconds in MonitorProc: 180 becomes a 180000 ms wait between health
        /// checks.
        /// </summary>
        private static int MONITOR_INTERVAL = 180; // in seconds
        /// <summary>
        /// ReadyToRestartHttpListener requires strictly more than this many seconds since
        /// LastHttpListenerRestart, so exactly 600 seconds is still too soon.
        /// </summary>
        private const int HTTP_LISTENER_RESTART_THRESHOLD = 600; // restart is allowed in next 10 mins

        /// <summary>
        /// Set by Stop; it is index 0 in WaitForStop's WaitAny, so a stop wins over a queued
        /// restart when both are signalled.
        /// </summary>
        protected AutoResetEvent _stopHandle;
        /// <summary>
        /// Set in MonitorProc's finally block when the loop ends; Stop waits on it for up to 10
        /// seconds.
        /// </summary>
        protected AutoResetEvent _exitHandle;
        /// <summary>
        /// Set by RequestHttpListnerRestart to wake the monitor before its interval ends; WaitAny
        /// consumes the signal because the event auto-resets.
        /// </summary>
        protected AutoResetEvent _queuedHandle;
        /// <summary>
        /// Set by the accept callback once it sees the listener stopped, disposed or unable to
        /// re-arm; Stop waits on it so that teardown follows the last callback.
        /// </summary>
        protected AutoResetEvent _unsecuredStoppedHandle;
        /// <summary>
        /// Replaced with a new instance on each restart; callbacks use the instance they were
        /// started with (their AsyncState), not this property.
        /// </summary>
        protected WMonoHttpListener UnsecuredHttpListener { get; set; }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first restart request always passes the 600-second
        /// throttle.
        /// </summary>
        protected DateTime LastHttpListenerRestart { get; set; }
        /// <summary>
        /// Read and cleared only under _lock; set by RequestHttpListnerRestart and consumed by
        /// ShouldRestartHttpListener.
        /// </summary>
        protected bool HttpListenerRestartRequired { get; set; }
        /// <summary>
        /// Guards HttpListenerRestartRequired between the caller thread of
        /// RequestHttpListnerRestart and the monitor thread.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Fixed body for the "selfping" path; unlike the ping response it needs no agent lookup.
        /// </summary>
        private const string OK_RESPONSE = "{ \"data\":{ \"response\":\"OK\"}}";

        // "{0}" -> version number, "{1}" -> port, "{2}" -> scheme
        private const string PING_RESPONSE = "{ \"data\":{ \"response\":\"OK\", \"version\":\"{0}\"," +
            "\"actions\": {\r\n                " +
                "\"checkin\": { \"command\":\"weldaVo.iwCommands.WFileCheckinCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"checkout\": { \"command\":\"weldaVo.iwCommands.WFileCheckoutCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"open-protected\": { \"command\":\"weldaVo.iwCommands.WProtectedFileOpenCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"open\": { \"command\":\"weldaVo.iwCommands.WShellFileOpenCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"open-read-only\": { \"command\":\"weldaVo.iwCommands.WFileOpenReadonlyCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"print\": { \"command\":\"weldaVo.iwCommands.WShellFilePrintCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"webdownload\": { \"command\":\"weldaVo.iwCommands.WWebDownloadCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"download\": { \"command\":\"weldaVo.iwCommands.WFileDownloadCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"forward\": { \"command\":\"weldaVo.iwCommands.WForwardCmd\", \"multiselect\": false, \"callback\": false },\r\n                " +
                "\"reply-all\": { \"command\":\"weldaVo.iwCommands.WReplyAllCmd\", \"multiselect\": false, \"callback\": false },\r\n                " +
                "\"reply\": { \"command\": \"weldaVo.iwCommands.WReplyCmd\", \"multiselect\": false, \"callback\": false },\r\n                " +
                "\"send-copy-and-link\": { \"command\":\"weldaVo.iwCommands.WSendCopyAndLinkCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"compare\": { \"command\":\"weldaVo.iwCommands.WDocCompareCmd\", \"multiselect\": false, \"callback\": false },\r\n                " +
                "\"send-copy\": { \"command\":\"weldaVo.iwCommands.WSendCopyCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"send-link\": { \"command\":\"weldaVo.iwCommands.WSendLinkCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"convert-to-pdf-and-zip\": { \"command\":\"weldaVo.iwCommands.WConvertToPDFAndZIPCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
                "\"drag-and-drop-email-attachment\": { \"command\":\"weldaVo.iwCommands.WDragAndDropEmailAttachmentCmd\", \"multiselect\": true, \"callback\": false }\r\n                }, " +
            "\"capabilities\":{ \r\n                " +
                "\"web-extensions\": { \"enabled\": true }, \r\n                " +
                "\"document-statuses\": { \"enabled\": true }, \r\n                " +
                "\"web-extensions-internal-window\": { \"enabled\": true },\r\n                " +
                "\"iwl-post-method\": { \"enabled\": true },\r\n                " +
                "\"open-file-picker\": { \"enabled\": true },\r\n                " +
                "\"rest-sdk\": { \"enabled\": true },\r\n                " +
                "\"convert-to-pdf-and-zip\": { \"enabled\": true }\r\n               }, " +
            "\"port\": {1}, \"scheme\": \"{2}\"" + "}}";

        // common json constants
        private const string CAPABILITIES = "{ \r\n                " +
            "\"web-extensions\": { \"enabled\": true }, \r\n                " +
            "\"document-statuses\": { \"enabled\": true }, \r\n                " +
            "\"web-extensions-internal-window\": { \"enabled\": true },\r\n                " +
            "\"iwl-post-method\": { \"enabled\": true },\r\n                " +
            "\"open-file-picker\": { \"enabled\": true },\r\n                " +
            "\"rest-sdk\": { \"enabled\": true },\r\n                " +
            "\"convert-to-pdf-and-zip\": { \"enabled\": true }\r\n               }";

        private const string ACTIONS = "{\r\n                " +
            "\"checkin\": { \"command\":\"weldaVo.iwCommands.WFileCheckinCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"checkout\": { \"command\":\"weldaVo.iwCommands.WFileCheckoutCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"open-protected\": { \"command\":\"weldaVo.iwCommands.WProtectedFileOpenCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"open\": { \"command\":\"weldaVo.iwCommands.WShellFileOpenCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"open-read-only\": { \"command\":\"weldaVo.iwCommands.WFileOpenReadonlyCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"print\": { \"command\":\"weldaVo.iwCommands.WShellFilePrintCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"webdownload\": { \"command\":\"weldaVo.iwCommands.WWebDownloadCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"download\": { \"command\":\"weldaVo.iwCommands.WFileDownloadCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"forward\": { \"command\":\"weldaVo.iwCommands.WForwardCmd\", \"multiselect\": false, \"callback\": false },\r\n                " +
            "\"reply-all\": { \"command\":\"weldaVo.iwCommands.WReplyAllCmd\", \"multiselect\": false, \"callback\": false },\r\n                " +
            "\"reply\": { \"command\": \"weldaVo.iwCommands.WReplyCmd\", \"multiselect\": false, \"callback\": false },\r\n                " +
            "\"send-copy-and-link\": { \"command\":\"weldaVo.iwCommands.WSendCopyAndLinkCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"compare\": { \"command\":\"weldaVo.iwCommands.WDocCompareCmd\", \"multiselect\": false, \"callback\": false },\r\n                " +
            "\"send-copy\": { \"command\":\"weldaVo.iwCommands.WSendCopyCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"send-link\": { \"command\":\"weldaVo.iwCommands.WSendLinkCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"convert-to-pdf-and-zip\": { \"command\":\"weldaVo.iwCommands.WConvertToPDFAndZIPCmd\", \"multiselect\": true, \"callback\": false },\r\n                " +
            "\"drag-and-drop-email-attachment\": { \"command\":\"weldaVo.iwCommands.WDragAndDropEmailAttachmentCmd\", \"multiselect\": true, \"callback\": false }\r\n                }";

        /// <summary>
        /// Only creates the state; no socket is opened until Start is called.
        /// </summary>
        public WebClientServiceManager()
        {
            PortSniffer = new TcpPortSniffer();

            _stopHandle = new AutoResetEvent(false);
            _exitHandle = new AutoResetEvent(false);
            _queuedHandle = new AutoResetEvent(false);
            _unsecuredStoppedHandle = new AutoResetEvent(false);
            LastHttpListenerRestart = DateTime.MinValue;

            // ServicePointManager.SecurityProtocol is process-wide, so this setting also applies
            // to outgoing TLS connections made elsewhere in the process.
            ServicePointManager.SecurityProtocol = ReadRegCustom.GetSecurityProtocolType();
        }

        /// <summary>
        /// The listener is started before the monitor, because the monitor's first health check
        /// reads UnsecuredHttpListener.IsListening.
        /// </summary>
        public void Start()
        {
            StartListener();
            StartMonitor();
        }

        private void StartListener()
        {
            // Clears a stopped signal left by an earlier listener, so Stop does not return early
            // on a stale event.
            _unsecuredStoppedHandle.Reset();

            UnsecuredHttpListener = new WMonoHttpListener();
            UnsecuredHttpListener.PrefixesAdd($"{LISTENING_ADDRESS_UNSECURED}:{DEFAULT_LISTENING_PORT_UNSECURED}/");
            UnsecuredHttpListener.Start();
            // The listener is passed as AsyncState so that the callback re-arms and checks the
            // exact instance it was started on, even after a restart swaps the property.
            UnsecuredHttpListener.BeginGetContext(UnsecuredAsyncListen, UnsecuredHttpListener);

            Log.Info($"started unsecured HttpListener on port {DEFAULT_LISTENING_PORT_UNSECURED}");
        }

        /// <summary>
        /// Called only from the monitor thread; it tears down the current listener and builds a new
        /// one on the same port.
        /// </summary>
        private void RestartListener()
        {
            if (UnsecuredHttpListener != null)
            {
                // Abort and then Stop end pending accepts; each helper swallows its own exception,
                // so a failure in one step does not block the next step or the dispose.
                SafeAbort(UnsecuredHttpListener);
                SafeStop(UnsecuredHttpListener);

                SafeDispose(UnsecuredHttpListener);
                // Nulled before StartListener, so if the new listener fails to start, the property
                // stays null instead of pointing at a disposed instance.
                UnsecuredHttpListener = null;
            }

            try
            {
                StartListener();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");
            }
            finally
            {
                // The timestamp is recorded even when StartListener throws, so a failed attempt
                // also starts the 600-second throttle window.
                LastHttpListenerRestart = DateTime.Now;
            }
        }

        /// <summary>
        /// Resets the three monitor events and then runs MonitorProc on a pool thread; Start does
        /// not await the returned task, so Start returns at once.
        /// </summary>
        private async Task StartMonitor()
        {
            try
            {
                _stopHandle.Reset();
                _exitHandle.Reset();
                _queuedHandle.Reset();

                await Task.Run(() => MonitorProc(MONITOR_INTERVAL));
            }
            catch { }

        }

        /// <summary>
        /// Accept callback: it finishes one accept, dispatches the request and immediately starts
        /// the next accept, so exactly one accept is pending per live listener.
        /// </summary>
        protected void UnsecuredAsyncListen(IAsyncResult result)
        {
            try
            {
                WMonoHttpListener listener = (WMonoHttpListener)result.AsyncState;
                // A listener that was stopped or aborted still completes its pending accept; this
                // check ends the chain and signals Stop instead of calling EndGetContext.
                if (listener == null || !listener.IsListening)
                {
                    _unsecuredStoppedHandle.Set();
                    return;
                }

                HttpListenerContext context = listener.EndGetContext(result);
                // ProcessRequestAsync queues the work to the thread pool, so the re-arm on the
                // next line is not delayed by redirect lookups.
                ProcessRequestAsync(context);
                listener.BeginGetContext(UnsecuredAsyncListen, listener);
            }
            catch (ObjectDisposedException)
            {
                // Disposal during a pending accept ends the chain the same way as a stopped
                // listener.
                _unsecuredStoppedHandle.Set();
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");

                // Any other failure handles only one request: if the listener is still live,
                // accepting is re-armed so the service keeps answering.
                WMonoHttpListener listener = result.AsyncState as WMonoHttpListener;
                if (listener != null && listener.IsListening)
                {
                    try
                    {
                        listener.BeginGetContext(UnsecuredAsyncListen, listener);
                        return;
                    }
                    catch (Exception rearmEx)
                    {
                        Log.Exception(rearmEx, "");
                    }
                }

                // Reached when re-arming was impossible; the monitor will then see IsListening
                // false on its next pass and restart the listener.
                _unsecuredStoppedHandle.Set();
            }
        }

        /// <summary>
        /// Wraps ProcessRequest in Task.Run so the work leaves the accept callback's thread;
        /// exceptions are already caught inside ProcessRequest.
        /// </summary>
        private async Task ProcessRequestAsync(HttpListenerContext context)
        {
            await Task.Run(() => ProcessRequest(context));
        }

        /// <summary>
        /// Routes by path: "selfping" and "ping" are answered here, and every other path becomes a
        /// 302 redirect to the caller's agent port, or a 404 if no agent or default port is found.
        /// </summary>
        protected virtual void ProcessRequest(HttpListenerContext context)
        {
            try
            {
                // Responds 404 to any scheme other than http and ends the request.
                if (!context.Request.Url.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warn($"'{context.Request.Url.Scheme}' scheme is not support, ignored: {context.Request.Url.AbsoluteUri}");
                    FailureResponse(context, HttpStatusCode.NotFound);
                    return;
                }

                // drop the starting '/' of the absolute path
                string reqAction = context.Request.Url.AbsolutePath.Substring(1);
                Log.Info($"request name: {reqAction}");

                // For example "/SelfPing" gives "SelfPing", which matches case-insensitively; a
                // bare "/" gives an empty name and falls through to the redirect branch.
                if (String.Compare(reqAction, "selfping", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    SelfPingResponse(context);
                }
                else if (String.Compare(reqAction, "ping", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // iwl always ping from default unsecured port to get info of the 'real' listening port
                    PingResponse(context);
                }
                else
                {
                    // Zero is the only failure value GetRedirectPort returns, covering both "no
                    // agent found" and "lookup threw".
                    int port = GetRedirectPort(context);
                    if (port == 0)
                    {
                        Log.Warn("failed to find listening work agent, respond failure");
                        FailureResponse(context, HttpStatusCode.NotFound);
                    }
                    else
                    {
                        string toReplace = $":{DEFAULT_LISTENING_PORT_UNSECURED}/";
                        if (!context.Request.Url.AbsoluteUri.Contains(toReplace))
                        {
                            Log.Warn($"url does not contain default listening port, ignored: {context.Request.Url.AbsoluteUri}");
                            FailureResponse(context, HttpStatusCode.NotFound);
                            return;
                        }

                        string redirectUrl = context.Request.Url.AbsoluteUri.Replace(toReplace, $":{port}/");
                        Log.Info($"redirect request to {redirectUrl}");
                        RedirectResponse(context, redirectUrl);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");
            }
        }

        /// <summary>
        /// Sends a bodyless 302 whose Location comes from Response.Redirect, adding the same CORS
        /// headers as the other responses so browser callers can follow it.
        /// </summary>
        private void RedirectResponse(HttpListenerContext context, string redirectUrl)
        {
            context.Response.Redirect(redirectUrl);
            context.Response.StatusCode = 302;
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
            context.Response.AddHeader("Access-Control-Allow-Headers", "origin, content-type, accept, x-requested-with");
            context.Response.AddHeader("Access-Control-Max-Age", "3600");
            // Closing the output stream is what sends the response; without it the client would
            // wait until it timed out.
            context.Response.OutputStream.Flush();
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Ping reports this service's file version and the caller's agent port, so a client can
        /// then talk to the agent directly; if no agent is found it answers 404 instead.
        /// </summary>
        private void PingResponse(HttpListenerContext context)
        {
            int redirectPort = GetRedirectPort(context);
            if (redirectPort == 0)
            {
                Log.Warn("failed to find listening work agent, respond failure");
                FailureResponse(context, HttpStatusCode.NotFound);
                return;
            }

            // Replace is used rather than string.Format, because the JSON's literal braces would
            // make Format throw unless each brace were doubled.
            string str = PING_RESPONSE.Replace("{0}", GetExecutingAssemblyVersion()).Replace("{1}", redirectPort.ToString()).Replace("{2}", "http");

            using (Stream data = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                context.Response.StatusCode = 200;
                context.Response.ContentEncoding = Encoding.UTF8;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = data.Length;
                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                context.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
                context.Response.AddHeader("Access-Control-Allow-Headers", "origin, content-type, accept, x-requested-with");
                context.Response.AddHeader("Access-Control-Max-Age", "3600");
                context.Response.AddHeader("Date", DateTime.Now.ToString("r"));
                context.Response.AddHeader("Last-Modified", DateTime.Now.ToString("r"));
                // The private-network header is added only for OPTIONS (preflight) requests; a
                // plain GET ping does not carry it.
                if (context.Request.HttpMethod?.ToLowerInvariant() == "options")
                {
                    context.Response.AddHeader("Access-Control-Allow-Private-Network", "true");
                }

                // ContentLength64 was set from the same buffer, so the body length matches the
                // header exactly.
                data.CopyTo(context.Response.OutputStream);

                context.Response.OutputStream.Flush();
                context.Response.OutputStream.Close();
            }

        }

        /// <summary>
        /// Liveness check for the service itself: no agent lookup and no CORS headers, so it always
        /// answers 200 while the request thread runs.
        /// </summary>
        private void SelfPingResponse(HttpListenerContext context)
        {
            using (Stream data = new MemoryStream(Encoding.UTF8.GetBytes(OK_RESPONSE)))
            {
                context.Response.StatusCode = 200;
                context.Response.ContentEncoding = Encoding.UTF8;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = data.Length;

                data.CopyTo(context.Response.OutputStream);

                context.Response.OutputStream.Flush();
                context.Response.OutputStream.Close();
            }
        }

        /// <summary>
        /// Reads the file version resource of the executing assembly; if that throws, it logs the
        /// error and falls back to the fixed string returned below.
        /// </summary>
        private string GetExecutingAssemblyVersion()
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");
                return "10.2";
            }
        }

        /// <summary>
        /// Status-only reply with an empty body; the CORS headers still let a browser caller read
        /// the status code.
        /// </summary>
        private void FailureResponse(HttpListenerContext context, HttpStatusCode retCode)
        {
            context.Response.StatusCode = (int)retCode;
            context.Response.ContentEncoding = Encoding.UTF8;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = 0;

            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
            context.Response.AddHeader("Access-Control-Allow-Headers", "origin, content-type, accept, x-requested-with");
            context.Response.AddHeader("Access-Control-Max-Age", "3600");

            context.Response.OutputStream.Flush();
            context.Response.OutputStream.Close();
        }

        /// <summary>
        /// Finds the agent port for a caller in three steps: caller port to process, process to
        /// session, then the first loopback listener in the allowed port range whose process shares
        /// that session and whose image path contains PROCNAME_WORKAGENT.
        /// </summary>
        protected virtual int GetRedirectPort(HttpListenerContext context)
        {
            Stopwatch timer = Stopwatch.StartNew();

            int ret = 0;
            try
            {
                string url = context.Request.Url.AbsoluteUri;
                // This is the caller's own side of the connection, and the sniffer pairs it with
                // DEFAULT_LISTENING_PORT_UNSECURED to find the client process.
                int reqPort = context.Request.RemoteEndPoint.Port;
                var reqIPBytes = context.Request.RemoteEndPoint.Address.GetAddressBytes();
                string reqIP = string.Join(".", reqIPBytes);
                if (reqPort <= 0)
                {
                    Log.Warn("remote end point has no accessible port");
                    return 0;
                }

                Log.Info($"remote end point: {reqIP}:{reqPort}, url: {url}");

                // get remote process
                int reqProcId = PortSniffer.GetConnectedProcOnPort(reqPort, DEFAULT_LISTENING_PORT_UNSECURED, BitConverter.ToUInt32(reqIPBytes, 0));
                // A result of zero or below ends the lookup; because this return sits inside the
                // try block, the timing log at the end is skipped.
                if (reqProcId <= 0)
                {
                    Log.Warn("remote end point proc not accessible, abort");
                    return 0;
                }

                // get remote session
                uint reqSessionId;
                // The caller's session id is what ties the request to an agent running in the same
                // user session.
                TcpPortSniffer.ProcessIdToSessionId((uint)reqProcId, out reqSessionId);
                Log.Info($"remote process: <{reqProcId}>, session: {reqSessionId}");

                // go through all listenning port on 127.0.0.1
                var listeners = PortSniffer.GetListenersOnAddress(16777343u); // 127.0.0.1

                // Item1 is used as the owning process id and Item2 as the port; the first tuple
                // that matches wins, so the order the sniffer lists them in decides any ties.
                foreach (Tuple<int, int> pair in listeners)
                {
                    // For example, a listener on 17871 or 22872 is skipped, while one on 17872 or
                    // 22871 is examined.
                    if (pair.Item2 < MIN_LISTENING_PORT || pair.Item2 > MAX_LISTENING_PORT)
                    {
                        continue;
                    }

                    IntPtr procHandle = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, pair.Item1);
                    if (procHandle == IntPtr.Zero)
                    {
                        Log.Warn($"cannot resolve listening proc: {pair.Item1}, ignored");
                        continue;
                    }

                    // The buffer size is passed by reference, so the query can report how many
                    // characters it wrote; if it writes nothing, the builder stays empty and the
                    // name test below fails.
                    var sb = new StringBuilder(1024);
                    int size = sb.Capacity;
                    TcpPortSniffer.QueryFullProcessImageName(procHandle, 0, sb, ref size);
                    uint svrSessionId;
                    TcpPortSniffer.ProcessIdToSessionId((uint)pair.Item1, out svrSessionId);
                    // The handle is released before the comparison, so every opened handle is
                    // closed whether or not this listener matches.
                    CloseHandle(procHandle);
                    Log.Info($"listening proc: {sb.ToString()}, session: {svrSessionId}");

                    // Both tests are required: an agent in another user's session, or an unrelated
                    // process in the same session, is not a match.
                    if (svrSessionId == reqSessionId && sb.ToString().IndexOf(PROCNAME_WORKAGENT, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        Log.Info($"found listening work agent: {pair.Item1}, redirect port: {pair.Item2}");
                        ret = pair.Item2;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");
            }

            // Reached after the scan or after a caught exception, but not after the two early
            // returns above.
            timer.Stop();
            Log.Info($"GetRedirectPort executed in {timer.ElapsedMilliseconds} milliseconds for for request: {context?.Request?.Url?.AbsoluteUri}");
            return ret;
        }

        /// <summary>
        /// Loop on the monitor thread: each pass waits up to the interval, or until a queued
        /// restart wakes it, and ends only when WaitForStop reports the stop event.
        /// </summary>
        protected virtual void MonitorProc(int intervalInSeconds)
        {
            int waitHandleInterval = intervalInSeconds * 1000; // seconds to milliseconds

            try
            {
                // A wake from _queuedHandle returns false, so the body runs at once instead of
                // after the full 180 seconds.
                while (!WaitForStop(waitHandleInterval))
                {
                    try
                    {
                        if (ShouldRestartHttpListener())
                        {
                            // A 1 ms poll catches a stop that arrived while the restart decision
                            // was being made, so the listener is not rebuilt during shutdown.
                            if (WaitForStop(1))
                            {
                                // detect stop request, no need to restart
                                break;
                            }

                            // do it after the monitor interval to avoid frequent restart
                            RestartListener();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");
            }
            finally
            {
                // Signalled on every exit path, including unexpected exceptions, so Stop's wait on
                // _exitHandle does not always run into its 10-second timeout.
                _exitHandle.Set();
            }
        }

        /// <summary>
        /// A listener that is not listening triggers a restart with no throttle; a queued request
        /// triggers one only when the 600-second window has passed.
        /// </summary>
        protected virtual bool ShouldRestartHttpListener()
        {
            if (!UnsecuredHttpListener.IsListening)
            {
                Log.Warn("unsecured http listener stopped working, restart http listener");
                return true;
            }

            bool queued = false;
            // The flag is cleared before the throttle check, so a request consumed here while the
            // window is still open is dropped rather than carried to the next pass.
            lock (_lock)
            {
                if (HttpListenerRestartRequired)
                {
                    queued = true;
                    HttpListenerRestartRequired = false;
                }
            }

            if (queued && ReadyToRestartHttpListener())
            {
                Log.Warn("Restart http listener per request");
                return true;
            }

            return false;
        }

        /// <summary>
        /// For example, a last restart at 10:00:00 rejects 10:05:00 (300 s) and accepts 10:10:01
        /// (601 s).
        /// </summary>
        private bool ReadyToRestartHttpListener()
        {
            return (DateTime.Now - LastHttpListenerRestart).TotalSeconds > HTTP_LISTENER_RESTART_THRESHOLD;
        }

        /// <summary>
        /// Returns true only when the stop event is the one signalled; a timeout
        /// (WaitHandle.WaitTimeout) or the queued event (index 1) both return false.
        /// </summary>
        protected virtual bool WaitForStop(int interval)
        {
            WaitHandle[] waitHandles = new WaitHandle[] { _stopHandle, _queuedHandle };
            int idx = WaitHandle.WaitAny(waitHandles, interval);

            return (idx == 0);
        }

        /// <summary>
        /// Does nothing when no listener exists, so it is safe to call again after a previous Stop,
        /// which nulls the property.
        /// </summary>
        public void Stop()
        {
            if (UnsecuredHttpListener != null)
            {
                try
                {
                    // The stop event is set before the listener is aborted, so the monitor cannot
                    // see the dead listener and restart it during shutdown.
                    _stopHandle.Set();

                    try
                    {
                        UnsecuredHttpListener.Abort();
                        UnsecuredHttpListener.Stop();
                    }
                    catch { }

                    // Each wait is capped at 10 seconds, so Stop blocks for at most about 20
                    // seconds even if the callback or the monitor never signals.
                    _unsecuredStoppedHandle.WaitOne(10000);
                    _exitHandle.WaitOne(10000);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "");
                }
                finally
                {
                    try
                    {
                        // Disposal and nulling run in finally blocks, so the listener is released
                        // even when the waits above throw.
                        UnsecuredHttpListener?.Dispose();
                    }
                    catch { }
                    finally
                    {
                        UnsecuredHttpListener = null;
                    }
                }
            }
        }

        /// <summary>
        /// May be called from any thread; a request made within 600 seconds of the last restart is
        /// ignored, and no flag or signal is set.
        /// </summary>
        public void RequestHttpListnerRestart()
        {
            bool raiseQueuedHandle = false;

            lock (_lock)
            {
                // The throttle is checked under the lock, so two concurrent callers can raise the
                // flag for the same window but never queue a stale request.
                if (ReadyToRestartHttpListener())
                {
                    Log.Info("Request to restart http listener");
                    HttpListenerRestartRequired = true;
                    raiseQueuedHandle = true;
                }
            }

            if (raiseQueuedHandle)
            {
                // Signalled outside the lock; the monitor wakes, takes the lock itself, and clears
                // the flag.
                _queuedHandle.Set();
            }
        }

        /// <summary>
        /// Releases the listener and the four events once; later calls do nothing because
        /// disposedValue is set. It does not wait for the monitor or the callback, so Stop is the
        /// call that coordinates with them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Close and then Dispose, each behind a helper that ignores nulls and
                    // exceptions, so a listener that is already torn down does not stop the events
                    // from being released.
                    SafeClose(UnsecuredHttpListener);
                    SafeDispose(UnsecuredHttpListener);

                    _queuedHandle.Dispose();
                    _exitHandle.Dispose();
                    _stopHandle.Dispose();
                    _unsecuredStoppedHandle.Dispose();

                    // The fields are nulled after disposal, so any later use fails with a
                    // NullReferenceException rather than an ObjectDisposedException.
                    _queuedHandle = null;
                    _exitHandle = null;
                    _stopHandle = null;
                    _unsecuredStoppedHandle = null;
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// The four Safe helpers call one listener method each, ignore a null listener and swallow
        /// any exception, so teardown sequences always run to the end.
        /// </summary>
        private void SafeDispose(WMonoHttpListener listener)
        {
            try
            {
                listener?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Used only by Dispose(bool) before SafeDispose.
        /// </summary>
        private void SafeClose(WMonoHttpListener listener)
        {
            try
            {
                listener?.Close();
            }
            catch { }
        }

        /// <summary>
        /// Used by RestartListener to end a pending accept before stopping.
        /// </summary>
        private void SafeAbort(WMonoHttpListener listener)
        {
            try
            {
                listener?.Abort();
            }
            catch { }
        }

        /// <summary>
        /// Used by RestartListener between abort and dispose.
        /// </summary>
        private void SafeStop(WMonoHttpListener listener)
        {
            try
            {
                listener?.Stop();
            }
            catch { }
        }

        #region IDisposable Support
        /// <summary>
        /// Flag checked and set only in Dispose(bool).
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The class has no finalizer, so this call only keeps the standard pattern in place
            // for subclasses.
            GC.SuppressFinalize(this);
        }
        #endregion
    }


    /// <summary>
    /// Adapter that wraps Mono.Net.HttpListener
    /// </summary>
    public class WMonoHttpListener : IDisposable
    {
        /// <summary>
        /// Set to null by Dispose; after that, every member except IsListening and Dispose throws a
        /// NullReferenceException.
        /// </summary>
        private Mono.Net.HttpListener _listener;

        public WMonoHttpListener()
        {
            _listener = new Mono.Net.HttpListener();
        }

        public void PrefixesAdd(string value)
        {
            _listener.Prefixes.Add(value);
        }

        public void Start()
        {
            _listener.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public void Close()
        {
            _listener.Close();
        }

        public void Abort()
        {
            _listener.Abort();
        }

        /// <summary>
        /// Pass-through; the callback receives the given state unchanged as AsyncState, which is
        /// how UnsecuredAsyncListen gets its listener back.
        /// </summary>
        public IAsyncResult BeginGetContext(AsyncCallback callback, object state)
        {
            return _listener.BeginGetContext(callback, state);
        }

        public HttpListenerContext EndGetContext(IAsyncResult asyncResult)
        {
            return _listener.EndGetContext(asyncResult);
        }

        /// <summary>
        /// Reports false after Dispose instead of throwing, which lets the accept callback and the
        /// monitor treat a disposed wrapper as a stopped one.
        /// </summary>
        public bool IsListening
        {
            get { return _listener != null && _listener.IsListening; }
        }

        /// <summary>
        /// Casts to IDisposable to reach the wrapped listener's Dispose; a second call only runs
        /// the null-conditional on the already-null field and does nothing.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_listener)?.Dispose();
            _listener = null;
        }
    }
}

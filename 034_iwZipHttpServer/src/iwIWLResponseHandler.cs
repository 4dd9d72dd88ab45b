/*
 * Answers the local HTTP endpoints for launching IWL links and following their progress: ping,
 * task, document_statuses, iwl, auth-complete, iwl/iwl: paths and api REST SDK calls.
 * ProcessRequest checks that the caller is a local process and then routes by path. Each route
 * either builds a response stream itself or raises the Request event with a context and reads the
 * result back from it. Launches go to the process cache or to the event depending on
 * _shellLaunchIwl, and the cookie a launch returns is what a later task call looks up.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using IManObj = weldaVo.iwObjects;
using IManUtils = weldaVo.Utilities;
using iwZipHttpServer.Properties;

using Microsoft.Win32;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using System.Diagnostics;
using weldaVo.Common.Properties;

namespace iwZipHttpServer
{
    public class iwIWLResponseHandler : baseResponseHandler, IResponseHandler, IResponseHandlerNotify
    {
        /// <summary>
        /// Tracks processes started for shell launches; it is consulted only when _shellLaunchIwl
        /// is true.
        /// </summary>
        private readonly IIWLProcessCache _processCache;

        private readonly ILogWrapper logger;

        /// <summary>
        /// OK_RESPONSE and TASK_EVENT_STREAM_RESPONSE are filled with Replace on %0% and %1%
        /// because their JSON braces are unescaped. The two TASK_RESPONSE strings double their
        /// braces so that String.Format can fill them.
        /// </summary>
        private static string OK_RESPONSE = "{ \"data\":{ \"response\":\"OK\", \"task_id\":\"%0%\"}}";
        private static string TASK_RESPONSE = "{{ \"data\": {{ \"status\": {{ \"is_running\": {0}, \"result\": {1} }} }} }}";
        private static string TASK_RESPONSE_EX = "{{ \"data\": {{ \"status\": {{ \"is_running\": {0}, \"result\": {1} }} }}, \"extended_data\": {2} }}";
        private static string TASK_EVENT_STREAM_RESPONSE = "data: { \"data\":{ \"status\": { \"is_running\":%0%, \"result\":%1% }}}";

        /// <summary>
        /// JSON objects embedded in the ping reply: the enabled capabilities, and the command class
        /// mapped to each action name.
        /// </summary>
        private static readonly string CAPABILITIES = "{\r\n                \"web-extensions\": { \"enabled\": true }, \r\n                \"document-statuses\": { \"enabled\": true }, \r\n                \"web-extensions-internal-window\": { \"enabled\": true },\r\n                \"iwl-post-method\": { \"enabled\": true },\r\n                \"open-file-picker\": { \"enabled\": true },\r\n                \"rest-sdk\": { \"enabled\": true },\r\n                \"convert-to-pdf-and-zip\": { \"enabled\": true }\r\n                }";
        private static readonly string ACTIONS = "{\r\n                \"checkin\": { \"command\":\"weldaVo.iwCommands.WFileCheckinCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"checkout\": { \"command\":\"weldaVo.iwCommands.WFileCheckoutCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"open-protected\": { \"command\":\"weldaVo.iwCommands.WProtectedFileOpenCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"open\": { \"command\":\"weldaVo.iwCommands.WShellFileOpenCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"open-read-only\": { \"command\":\"weldaVo.iwCommands.WFileOpenReadonlyCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"print\": { \"command\":\"weldaVo.iwCommands.WShellFilePrintCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"webdownload\": { \"command\":\"weldaVo.iwCommands.WWebDownloadCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"download\": { \"command\":\"weldaVo.iwCommands.WFileDownloadCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"forward\": { \"command\":\"weldaVo.iwCommands.WForwardCmd\", \"multiselect\": false, \"callback\": false },\r\n                \"reply-all\": { \"command\":\"weldaVo.iwCommands.WReplyAllCmd\", \"multiselect\": false, \"callback\": false },\r\n                \"reply\": { \"command\": \"weldaVo.iwCommands.WReplyCmd\", \"multiselect\": false, \"callback\": false },\r\n                \"send-copy-and-link\": { \"command\":\"weldaVo.iwCommands.WSendCopyAndLinkCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"compare\": { \"command\":\"weldaVo.iwCommands.WDocCompareCmd\", \"multiselect\": false, \"callback\": false },\r\n                \"send-copy\": { \"command\":\"weldaVo.iwCommands.WSendCopyCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"send-link\": { \"command\":\"weldaVo.iwCommands.WSendLinkCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"convert-pdf-zip\": { \"command\":\"weldaVo.iwCommands.WConvertToPDFAndZIPCmd\", \"multiselect\": true, \"callback\": false },\r\n                \"drag-and-drop-email-attachment\": { \"command\":\"weldaVo.iwCommands.WDragAndDropEmailAttachmentCmd\", \"multiselect\": true, \"callback\": false }\r\n                }";

        /// <summary>
        /// Initialize replaces the version placeholder with Replace, because the single braces in
        /// ACTIONS and CAPABILITIES would break String.Format.
        /// </summary>
        private static string PING_RESPONSE = "{ \"data\":{ \"response\":\"OK\", \"version\":\"{0}\",\"actions\": " + ACTIONS + ", \"capabilities\":" + CAPABILITIES + " }}";

        private string sPingResponse;

        /// <summary>
        /// Chooses between starting IWL through the process cache and raising the Request event.
        /// The value comes from the registry, or from the second constructor.
        /// </summary>
        private bool _shellLaunchIwl = false;

        public iwIWLResponseHandler()
        {
            _processCache = new iwIWLProcessCache();
            logger = new LogWrapper();
            Initialize();
        }

        /// <summary>
        /// Initialize reads the registry first and the assignment below then overrides it, so
        /// passing a process cache turns on shell launch and passing null turns it off.
        /// </summary>
        public iwIWLResponseHandler(IIWLProcessCache p, ILogWrapper log)
        {
            _processCache = p;
            logger = log;
            Initialize();
            _shellLaunchIwl = (p != null);
        }

        private void Initialize()
        {
            sPingResponse = PING_RESPONSE.Replace("{0}", WAssemblyWrapper.GetExecutingAssembly_Version());
            // The ShellLaunchIWL value under the current user's client key defaults to "0" when
            // absent; ToBoolean writes the parsed value into the field.
            RegistryHandler.GetStringValue(Registry.CurrentUser, @"Software\weldaVo\Work\10.0\Client\", "ShellLaunchIWL", "0").ToBoolean(out _shellLaunchIwl);
        }

        /// <summary>
        /// Matching here is case-sensitive after trailing slashes are dropped; ProcessRequest
        /// lower-cases the path before its switch.
        /// </summary>
        public bool IsHandledCall(string filename)
        {
            filename = filename.TrimEnd('/');
            return (IsIwlUrl(filename) || "iwl" == filename || "ping" == filename || "task" == filename || "document_statuses" == filename || IsRestSdkUrl(filename) || "auth-complete" == filename);
        }

        /// <summary>
        /// Accepts the iwl: scheme after the iwl/ prefix, either with a literal colon or with the
        /// colon percent-encoded in upper or lower case, as in iwl/iwl%3A.
        /// </summary>
        private bool IsIwlUrl(string filename)
        {
            return (filename.StartsWith("iwl/iwl:") || filename.StartsWith("iwl/iwl%3A") || filename.StartsWith("iwl/iwl%3a"));
        }

        private bool IsRestSdkUrl(string filename)
        {
            return (filename.Equals("api") || filename.StartsWith("api/") || filename.StartsWith("api?"));
        }

        /// <summary>
        /// A request with no Origin header is decided by Origins.AllOriginsAllowed; otherwise the
        /// named origin is checked by Origins.IsOriginAllowed.
        /// </summary>
        private bool IsAllowedOrigin(IHttpListenerRequest request)
        {
            string origin = request.Headers["Origin"];
            if (String.IsNullOrEmpty(origin))
                return Origins.AllOriginsAllowed();
            else
                return Origins.IsOriginAllowed(origin);
        }

        /// <summary>
        /// Returns ProcessResponse's result: true when a body was sent or a non-OK status was set,
        /// false when a route produced nothing and a 404 went out. Non-local callers fall straight
        /// through to that 404.
        /// </summary>
        public bool ProcessRequest(string filename, IHttpListenerContext context)
        {
            logger.TraceEnter();
            System.IO.Stream response = null;
            string cookie = string.Empty;
            string contenttype = "application/json";
            HttpStatusCode statusCode = HttpStatusCode.OK;
            long Length;

            // IsLocalCall also resolves the calling process, so every route below runs only for a
            // loopback caller whose process could be found.
            if (IsLocalCall(context))
            {
                IManUtils.Log.Debug("Processing request for '" + filename + "' from '" + (context?.Request?.RemoteEndPointAddress) + "'httpmethod:" + (context?.Request?.HttpMethod));
                // Preflight OPTIONS requests go to HandleCORSRequest for any path, before the
                // route switch.
                if (context.Request.HttpMethod?.ToLowerInvariant() == "options")
                {
                    statusCode = HandleCORSRequest(filename, context, out response);
                }
                else
                {
                    // Routes are matched lower-cased with trailing slashes removed; the default
                    // branch still tests the original filename.
                    switch (filename.ToLowerInvariant().TrimEnd('/'))
                    {
                        case "ping":
                            response = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(sPingResponse));
                            break;

                        case "task":
                            bool bRunning;
                            int result;
                            string extendedData;
                            // A missing or unknown id makes CheckTaskStatus return false, which
                            // leaves response null and produces a 404.
                            if (CheckTaskStatus(context.Request.QueryString.Get("id"), out bRunning, out result, out extendedData))
                            {
                                var eventStream = false;
                                try
                                {
                                    // With no Accept header, acceptTypes is null and Array.Find
                                    // throws; the empty catch then leaves eventStream false, so
                                    // plain JSON is sent. Entries are compared exactly after the
                                    // comma split, without trimming.
                                    var acceptTypes = context.Request.Headers["Accept"]?.Split(',');
                                    if (Array.Find(acceptTypes, (item) => item.Equals("text/event-stream")) != null)
                                    {
                                        eventStream = true;
                                    }
                                }
                                catch { }

                                var data = string.Empty;
                                if (eventStream)
                                {
                                    // Uses the server-sent event format, in which a blank line
                                    // ends the data line. Example: running with result 2 gives
                                    // data: { "data":{ "status": { "is_running":true, "result":2
                                    // }}} followed by two newlines.
                                    data = TASK_EVENT_STREAM_RESPONSE.Replace("%0%", bRunning.ToString().ToLowerInvariant()).Replace("%1%", result.ToString()) + Environment.NewLine + Environment.NewLine;
                                    contenttype = "text/event-stream";
                                    context.Response.AddHeader("Cache-Control", "no-cache");
                                }
                                else // try to return json object
                                {
                                    data = string.Empty;
                                    try
                                    {
                                        // Extended data is inserted as raw JSON under
                                        // extended_data. Example: not running, result 0 and no
                                        // extended data give { "data": { "status": { "is_running":
                                        // false, "result": 0 } } }.
                                        if (string.IsNullOrEmpty(extendedData))
                                            data = String.Format(TASK_RESPONSE, bRunning.ToString().ToLowerInvariant(), result);
                                        else
                                            data = String.Format(TASK_RESPONSE_EX, bRunning.ToString().ToLowerInvariant(), result, extendedData);
                                    }
                                    catch (Exception e)
                                    {
                                        IManUtils.Log.Error("iwIWLResponseHandle.ProcessRequest - error formatting the response", e);
                                    }
                                }
                                response = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(data));
                            }
                            break;

                        case "document_statuses":
                            string documentsArray = Convert.GetDocumentsArrayFromBody(context.Request.InputStream);
                            // A request with no Origin header passes without consulting Origins,
                            // while any origin it names must be allowed. An empty documents array
                            // from the body leaves response null, which sends a 404.
                            if ((string.IsNullOrEmpty(context.Request.Headers["Origin"]) || IsAllowedOrigin(context.Request)) && !string.IsNullOrEmpty(documentsArray))
                            {
                                string documentStatusesResponse = iwPortable.DocumentStatuses.GetDocumentStatuses(documentsArray);
                                response = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(documentStatusesResponse));
                            }
                            break;

                        case "iwl":
                            // Needs an allowed origin and the POST method before the body is read
                            // and handed to the Request event; an unhandled event gives a 404.
                            if (IsAllowedOrigin(context.Request) && context.Request.HttpMethod.ToLowerInvariant() == "post" && LaunchIwl(context.Request, out cookie))
                            {
                                response = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(OK_RESPONSE.Replace("%0%", cookie)));
                            }
                            else
                            {
                                IManUtils.Log.Debug("Request for '" + filename + "' is not allowed and won't be processed");
                            }
                            break;

                        case "auth-complete":
                            contenttype = "text/html";
                            statusCode = HandleAuthCompleteRequest(context, out response);
                            break;

                        default:
                            // Path-style launches need an allowed origin but, unlike the iwl
                            // route, accept any HTTP method.
                            if (IsIwlUrl(filename) && IsAllowedOrigin(context.Request))
                            {
                                // Substring(4) strips the iwl/ prefix. Example: iwl/iwl%3A...
                                // becomes iwl%3A..., which UrlDecode turns into iwl:..., the form
                                // LaunchIwl requires.
                                string iwl = filename.Substring(4);
                                if (iwl.StartsWith("iwl%3A") || iwl.StartsWith("iwl%3a"))
                                {
                                    iwl = System.Net.WebUtility.UrlDecode(iwl);
                                }

                                if (LaunchIwl(iwl, out cookie))
                                {
                                    response = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(OK_RESPONSE.Replace("%0%", cookie)));
                                }
                            }
                            else if (IsRestSdkUrl(filename))
                            {
                                string jsonResponseData;
                                // A non-OK status, such as 403 for a browser caller, leaves
                                // response null, so ProcessResponse sends that status with no
                                // body; OK with no data sends {}.
                                statusCode = ProcessRestSdkRequest(filename, context, out jsonResponseData);
                                if (statusCode == HttpStatusCode.OK)
                                {
                                    response = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(string.IsNullOrEmpty(jsonResponseData) ? "{}" : jsonResponseData));
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                IManUtils.Log.Debug("Request is not local and won't be processed");
            }

            // CORS headers are added only when a body exists, and that includes the empty stream
            // of an allowed preflight.
            if (response != null)
            {
                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                context.Response.AddHeader("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
                context.Response.AddHeader("Access-Control-Allow-Headers", "origin, content-type, accept, x-requested-with");
                context.Response.AddHeader("Access-Control-Max-Age", "3600");
            }

            // Length must be read before ProcessResponse, which closes the stream after copying
            // it.
            Length = (response != null) ? response.Length : 0;
            var bHandled = ProcessResponse(response, contenttype, DateTime.Now, Length, context, filename, statusCode);

            // The stream is closed and disposed on every path; both helpers do nothing for null.
            TryStreamClose(response);
            TryDispose(response);
            
            logger.TraceExit();

            return bHandled;
        }

        /// <summary>
        /// Fills the placeholders of the AuthComplete HTML resource with localized text; the caller
        /// sets the content type to text/html.
        /// </summary>
        private System.Net.HttpStatusCode HandleAuthCompleteRequest(IHttpListenerContext context, out System.IO.Stream s)
        {
            (context.Response as IHttpListenerResponseEx).ContentEncoding = System.Text.Encoding.UTF8;
            var completed = Resources.AuthComplete.Replace("%auth_succeeded%", LocalizableResources.IDS_AUTH_SUCCEEDED)
                .Replace("%close_window%", LocalizableResources.IDS_CLOSE_WINDOW);
            s = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(completed));
            return HttpStatusCode.OK;
        }

        /// <summary>
        /// An iwl launch path is refused for an origin that is not allowed; every other path gets
        /// the allowed methods and headers. The Private-Network header is written either way. An
        /// empty stream yields a 200, while null with 403 yields a 403 from ProcessResponse.
        /// </summary>
        protected System.Net.HttpStatusCode HandleCORSRequest(string filename, IHttpListenerContext context, out System.IO.Stream s)
        {
            IHttpListenerResponse response = context.Response;
            // filename arrives here as received, without lower-casing or trimming, so IsIwlCall
            // compares it exactly.
            bool allowed = !IsIwlCall(filename) || IsAllowedOrigin(context.Request);

            if (allowed)
            {
                response.AddHeader("Access-Control-Allow-Methods", "GET");
                response.AppendHeader("Access-Control-Allow-Methods", "POST");
                response.AppendHeader("Access-Control-Allow-Methods", "OPTIONS");
                response.AddHeader("Access-Control-Allow-Headers", "Content-Type");
                response.AppendHeader("Access-Control-Allow-Headers", "Authorization");
                response.AppendHeader("Access-Control-Allow-Headers", "Accept");
                response.AppendHeader("Access-Control-Allow-Headers", "Cookie");
            }

            response.AddHeader("Access-Control-Allow-Private-Network", allowed ? "true" : "false");
            s = allowed ? new System.IO.MemoryStream() : null;

            return allowed ? HttpStatusCode.OK : HttpStatusCode.Forbidden;
        }

        private bool IsIwlCall(string sFilename)
        {
            return (sFilename == "iwl" || IsIwlUrl(sFilename));
        }

        private bool IsLocalCall(IHttpListenerContext context)
        {
            string remoteProcName;
            bool bSecureCall = (context.Request.IsLocal && context.Request.RemoteEndPointAddress.Contains("127.0.0.1"))
                            && (GetRemoteEndPointProcessId(context, out remoteProcName) != 0);

            if (!bSecureCall)
            {
                logger.Debug("Warning: request is not local '" + context.Request.Url.AbsoluteUri + "'");
            }

            return bSecureCall;
        }

        /// <summary>
        /// Only strings starting with iwl: are launched. In shell mode the process cache starts the
        /// link and returns the cookie; otherwise a Request handler must set Handled and store the
        /// cookie under weldaVo.TaskCookie. With no subscriber the result is false, and exceptions
        /// are published as warnings and also give false.
        /// </summary>
        private bool LaunchIwl(string iwl, out string cookie)
        {
            logger.TraceEnter();

            bool iwlProcInformation = false;

            cookie = string.Empty;

            if (iwl.StartsWith("iwl:"))
            {
                try
                {
                    if (_shellLaunchIwl)
                    {
                        cookie = _processCache.Start(iwl);
                        iwlProcInformation = true;
                    } 
                    else
                    {
                        WContextItems c = new WContextItems();
                        c.Add("weldaVo.iwl", iwl);
                        WHttpServerIwlRequestEventArgs args = new WHttpServerIwlRequestEventArgs { 
                            RequestType = EHttpServerRequest.LaunchIWL, Context = c, Handled = false 
                        };

                        this.Request?.Invoke(this, args);

                        if (args.Handled)
                        {
                            cookie = c.ObjectByName("weldaVo.TaskCookie")?.ToString();
                            iwlProcInformation = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, e, e.Message);
                }
            }

            logger.TraceExit();
            return iwlProcInformation;
        }

        /// <summary>
        /// Serves the POST iwl route: the raw body and the request time go to the Request event as
        /// LaunchPostIWL, and the cookie comes back the same way as for path launches. This path
        /// ignores _shellLaunchIwl. Any failure, including failure to read the body, yields false
        /// without logging.
        /// </summary>
        private bool LaunchIwl(IHttpListenerRequest request, out string cookie)
        {
            logger.TraceEnter();

            bool iwlProcInformation = false;

            cookie = string.Empty;

            try
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    string body = reader.ReadToEnd();

                    WContextItems c = new WContextItems();
                    c.Add("weldaVo.iwl.Body", body);
                    c.Add("weldaVo.RequestTime", DateTime.Now);

                    WHttpServerIwlRequestEventArgs args = new WHttpServerIwlRequestEventArgs
                    {
                        RequestType = EHttpServerRequest.LaunchPostIWL,
                        Context = c,
                        Handled = false 
                    };

                    this.Request?.Invoke(this, args);

                    if (args.Handled)
                    {
                        cookie = c.ObjectByName("weldaVo.TaskCookie")?.ToString();
                        iwlProcInformation = true;
                    }
                }
            }
            catch
            {
                // silent failure
            }

            logger.TraceExit();
            return iwlProcInformation;
        }

        /// <summary>
        /// The outputs default to not running with the Fail status, so a false return leaves them
        /// that way. In shell mode only cookies the cache knows are valid, and result stays Fail.
        /// Otherwise the handler must set Handled and store a status that converts to an integer,
        /// and running means that status equals Executing.
        /// </summary>
        private bool CheckTaskStatus(string cookie, out bool running, out int result, out string extendedData)
        {
            running = false;
            result = (int)WTaskStatus.Fail;
            extendedData = null;

            if (String.IsNullOrEmpty(cookie))
            {
                IManUtils.Log.Warn("task cookie is empty");

                return false;
            }

            bool bValidRequest = false;

            if (_shellLaunchIwl)
            {
                if (_processCache.ContainsProcess(cookie))
                {
                    running = _processCache.IsProcessRunning(cookie);
                    bValidRequest = true;
                }
            }
            else
            {
                try
                {
                    WContextItems c = new WContextItems();
                    c.Add("weldaVo.TaskCookie", cookie);

                    WHttpServerIwlRequestEventArgs args = new WHttpServerIwlRequestEventArgs
                    {
                        RequestType = EHttpServerRequest.CheckTaskStatus,
                        Context = c,
                        Handled = false
                    };

                    this.Request?.Invoke(this, args);

                    // ExtendedData is read only after a valid status, and it is kept only if it is
                    // a string.
                    if (args.Handled && c.ObjectByName("weldaVo.TaskStatus").ToInteger(out result))
                    {
                        running = (result == (int)WTaskStatus.Executing);
                        bValidRequest = true;
                        extendedData = c.ObjectByName("weldaVo.ExtendedData") as string;
                    }
                }
                catch (Exception e)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, e, e.Message);

                }
            }
            return bValidRequest;
        }

        /// <summary>
        /// Raised for launches, task checks and REST SDK calls; the subscriber answers by setting
        /// Handled and filling the context or the event fields.
        /// </summary>
        public event WHttpServerRequestEventHandler Request;

        /// <summary>
        /// The status starts at NotFound and is also sent as the default ReturnCode, so an
        /// unhandled event gives 404. Callers without a resolvable process name get 403, and so do
        /// callers whose process name matches a listed browser, compared case-insensitively.
        /// Exceptions give 500.
        /// </summary>
        private HttpStatusCode ProcessRestSdkRequest(string endpoint, IHttpListenerContext context, out string jsonResponseData)
        {
            logger.TraceEnter();

            HttpStatusCode responseStatus = HttpStatusCode.NotFound;

            jsonResponseData = string.Empty;

            try
            {
                string remoteProcName;
                int pid = GetRemoteEndPointProcessId(context, out remoteProcName);
                if (pid == 0 || String.IsNullOrEmpty(remoteProcName))
                {
                    IManUtils.Log.TraceExit();
                    return HttpStatusCode.Forbidden;
                }

                var browsers = new string[] { "chrome", "edge", "iexplorer", "opera", "firefox" };
                if (Array.FindIndex(browsers, s => s.Equals(remoteProcName, StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    logger.Warn($"request rejected, reason: remote endpoint process is a browser ({remoteProcName})");
                    IManUtils.Log.TraceExit();
                    return HttpStatusCode.Forbidden;
                }

                string body = string.Empty;

                // An unreadable body is passed on as empty instead of failing the call.
                try
                {
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                }
                catch { }

                // The handler receives the raw endpoint path, the method, the body, and the
                // caller's process id and name, and it answers through ReturnCode and Response.
                WHttpServerRestSdkRequestEventArgs args = new WHttpServerRestSdkRequestEventArgs
                {
                    ExtensionId = context.Request.Headers.Get("X-Extension-Id"),
                    RequestType = EHttpServerRequest.RestSdk,
                    HttpEndPoint = endpoint,
                    HttpMethod = context.Request.HttpMethod,
                    HttpBody = body,
                    RemoteEndPointProcessId = pid,
                    RemoteEndPointProcessName = remoteProcName,
                    ReturnCode = responseStatus
                };

                this.Request?.Invoke(this, args);

                if (args.Handled)
                {
                    responseStatus = args.ReturnCode;
                    jsonResponseData = args.Response;
                }
            }
            catch (Exception e)
            {
                logger.Warn(e.ToString());
                responseStatus = HttpStatusCode.InternalServerError;
            }

            logger.TraceExit();
            return responseStatus;
        }

        /// <summary>
        /// Returns the id of the process on the client side of the TCP connection, or 0 when the
        /// request wrapper lacks IHttpListenerRequestEx, when no process is found, or when that
        /// process runs in another session. Processes in session 0 are accepted from any session.
        /// The name output is set only on success.
        /// </summary>
        private int GetRemoteEndPointProcessId(IHttpListenerContext context, out string remoteProcName)
        {
            remoteProcName = String.Empty;

            var request = context.Request as IHttpListenerRequestEx;
            if (request == null)
            {
                logger.Warn("request rejected, reason: interface IHttpListenerRequestEx is not supported");
                return 0;
            }

            var sniffer = new IManObj.TcpPortSniffer();
            // The sniffer looks up the connection by the request's remote and local port pair.
            int procId = sniffer.GetConnectedProcOnPort(request.RemoteEndPoint.Port, request.LocalEndPoint.Port, 0x0100007Fu);
            if (procId <= 0)
            {
                logger.Warn("request rejected, reason: remote endpoint process not accessible");
                return 0;
            }

            Process otherProc = Process.GetProcessById(procId);
            if (otherProc == null)
            {
                logger.Warn("request rejected, reason: remote endpoint process not resolvable");
                return 0;
            }

            Process thisProc = Process.GetCurrentProcess();
            if (otherProc.SessionId != 0 && thisProc.SessionId != otherProc.SessionId)
            {
                logger.Warn("request rejected, reason: remote endpoint process is out of session");
                return 0;
            }

            remoteProcName = otherProc.ProcessName;
            logger.Debug($"remote endpoint proc: {remoteProcName} ({procId}), session id: {otherProc.SessionId}");

            return procId;
        }
    }
}

/*
 * Serves local REST SDK requests that ask the desktop agent to resume monitoring a file or to
 * save-sync it. Execute checks the request arguments and maps the endpoint path to one of two
 * services, ignoring case, a trailing slash and a query string. Both services end in
 * OnFileRequest, differing only in the activity type passed. That method accepts only POST, reads
 * the file path from the JSON body, answers 400 for unsafe or unsupported paths, and forwards the
 * request to the agent over IPC, turning the agent's answer into 200 or 500. Rejected requests set
 * a status code and return true, while malformed input throws.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using iwZipHttpServer;
using System;
using System.Net;

namespace weldaVo.iwlBackground
{
    public class WRestSdkService : IRestSdkService
    {
        private const string ENDPOINT_RESUME_MONITOR = @"api/file/resume-monitor";
        private const string ENDPOINT_SAVE_SYNC = @"api/file/save-sync";

        private enum EnumSdkService { Unknown, ResumeMonitor, SaveSync }

        /// <summary>
        /// Replaceable creation hook; the web client service manager calls it once in its
        /// constructor, so a factory assigned before that changes the implementation used.
        /// </summary>
        public static Func<IRestSdkService> CreateInstance { get; set; } = () => { return new WRestSdkService(); };

        /// <summary>
        /// Returns true whenever a status code has been set on e; missing arguments and unknown
        /// endpoints throw instead of producing a status.
        /// </summary>
        public bool Execute(WHttpServerRestSdkRequestEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (String.IsNullOrEmpty(e.HttpEndPoint))
            {
                throw new ArgumentException("null EndPoint", "e");
            }

            if (String.IsNullOrEmpty(e.HttpMethod))
            {
                throw new ArgumentException("null HttpMethod", "e");
            }

            if (e.RemoteEndPointProcessId <= 0)
            {
                throw new ArgumentException($"invalid remote endpoint process Id: {e.RemoteEndPointProcessId}", "e");
            }

            if (String.IsNullOrEmpty(e.RemoteEndPointProcessName))
            {
                throw new ArgumentException($"null remote endpoint process name", "e");
            }

            switch (ParseHttpEndPoint(e.HttpEndPoint))
            {
                case EnumSdkService.ResumeMonitor:
                    return OnResumeMonitorFile(e);
                case EnumSdkService.SaveSync:
                    return OnSaveSyncFile(e);
                default:
                    throw new NotImplementedException($"endpoint '{e.HttpEndPoint}' is not supported");
            }
        }

        /// <summary>
        /// Example: "API/File/Save-Sync/" loses its trailing slash and matches SaveSync because
        /// case is ignored; "api/file/resume-monitor?id=3" is cut at '?' and matches ResumeMonitor.
        /// </summary>
        private EnumSdkService ParseHttpEndPoint(String endpoint)
        {
            // Truncate the '/' at the end of endpoint, if any
            endpoint = endpoint.TrimEnd('/');

            // Exclude parameters in endpoint
            int i = endpoint.IndexOf('?');
            if (i >= 0)
            {
                endpoint = endpoint.Substring(0, i);
            }

            // An endpoint made only of slashes, or only of a query string, is empty at this point
            // and throws rather than returning Unknown.
            if (String.IsNullOrEmpty(endpoint))
            {
                throw new ArgumentException("null endpoint", "endpoint");
            }

            if (endpoint.Equals(ENDPOINT_RESUME_MONITOR, StringComparison.OrdinalIgnoreCase))
            {
                return EnumSdkService.ResumeMonitor;
            }

            if (endpoint.Equals(ENDPOINT_SAVE_SYNC, StringComparison.OrdinalIgnoreCase))
            {
                return EnumSdkService.SaveSync;
            }

            return EnumSdkService.Unknown;
        }

        private bool OnResumeMonitorFile(WHttpServerRestSdkRequestEventArgs e)
        {
            return this.OnFileRequest(e, WIPCActivityType.ResumeMonitorRequest);
        }

        private bool OnSaveSyncFile(WHttpServerRestSdkRequestEventArgs e)
        {
            return this.OnFileRequest(e, WIPCActivityType.SaveSyncRequest);
        }

        /// <summary>
        /// Shared handler for both file endpoints; t is the only difference between them and is
        /// passed to the agent as the requested activity.
        /// </summary>
        private bool OnFileRequest(WHttpServerRestSdkRequestEventArgs e, WIPCActivityType t)
        {
            // Any method other than POST, compared without case, gets 405 and still counts as
            // handled, so no exception reaches the HTTP server.
            if (!e.HttpMethod.Equals("post", StringComparison.OrdinalIgnoreCase))
            {
                Log.Warn($"request rejected, method '{e.HttpMethod}' is not allowed");
                e.ReturnCode = HttpStatusCode.MethodNotAllowed;
                return true;
            }

            if (String.IsNullOrEmpty(e.HttpBody))
            {
                throw new ArgumentException($"null Body", "e");
            }

            // A null deserialization result and an empty FilePath both lead to the exception
            // below.
            var postData = WJsonConvert.FromJsonString<WorkRestSdkFileRequestData>(e.HttpBody);
            if (String.IsNullOrEmpty(postData?.FilePath))
            {
                throw new ArgumentException($"missing path field in Http body '{e.HttpBody}'", "e");
            }

            // The path check runs before the document lookup, so the profile manager only ever
            // receives paths that passed it.
            if (!FileUtil.IsPathSafe(postData.FilePath))
            {
                Log.Error($"Request rejected, file path is not safe");
                e.ReturnCode = HttpStatusCode.BadRequest;
                return true;
            }

            // Only files for which a document profile resolves are forwarded; any other file gets
            // 400.
            if (WDocProfileManager.GetWDocumentFromPath(postData.FilePath) == null)
            {
                Log.Warn($"request rejected, file is not supported by Work desktop client, file path: {postData.FilePath}");

                e.ReturnCode = HttpStatusCode.BadRequest;
                return true;
            }

            // The opening process name falls back to the name of the remote process on the
            // connection when the body supplies none.
            var handled = WAgentCommunicator.SendNonIntegratedRequest(new WIPCNonIntegratedRequest
            {
                FilePath = postData.FilePath,
                OpenProcName = String.IsNullOrEmpty(postData.OpenProcessName) ? e.RemoteEndPointProcessName : postData.OpenProcessName,
                RequestActivity = t,
                ExtensionId = e.ExtensionId
            });

            // The agent's answer picks 200 or 500; in both cases the request counts as handled.
            e.ReturnCode = handled ? HttpStatusCode.OK : HttpStatusCode.InternalServerError;
            return true;
        }
    }
}

/*
 * Holds one session per instance in two fields: GetAuthToken fills them from the sessions answer
 * and CreateRequest stamps them on each later request, so the calls must come in the order
 * CreateInstance, GetAuthToken, then everything else. JSON calls send a compact UTF-8 body and
 * parse the answer's body through Read. The two upload methods share UploadAsync and differ only
 * in verb, path format and result type. UploadAttachmentAsync, CreateEmail and
 * DeleteAttachmentAsync each put an email id first in their path format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace weldaVo.Share.Rest
{
    /// <summary>
    /// The secure-share REST client on HttpWebRequest. Paths of <see cref="RESTAPI"/> are relative
    /// to the base address given to <see cref="CreateInstance"/> (ending in api/v2/). A session is
    /// opened by <see cref="GetAuthToken"/>, which trades the single sign-on token for the
    /// X-Auth-Token and X-Client-Id sent with every later request; without one a request throws
    /// ArgumentException with ParamName "xAuthToken", and an expired one answers 401, so the caller
    /// refreshes the token and tries again. Uploads stream the file with progress reports and are
    /// aborted on cancellation (WebException with status RequestCanceled). Members no caller uses
    /// throw NotSupportedException.
    /// </summary>
    public class iwRestClient : IRestClient
    {
        /// <summary>
        /// <para>Session Operation.</para>
        /// <para>Method: POST, header X-SSO-Token; the answer's headers carry X-Auth-Token and X-Client-Id.</para>
        /// </summary>
        const string API_SESSIONS = "sessions";

        /// <summary>
        /// <para>Draft Email Operation.</para>
        /// <para>Method: POST; answers the new draft email's id.</para>
        /// </summary>
        const string API_DRAFT_EMAIL = "emails";

        /// <summary>
        /// Each read and write of an upload moves at most 64 KB, and progress is reported once per
        /// chunk: a 150,000-byte file reports 43, 87 and then 100 percent.
        /// </summary>
        const int BUFFER_SIZE = 64 * 1024;

        /// <summary>
        /// Always ends with a slash (see the constructor), so paths are appended without a
        /// separator.
        /// </summary>
        readonly string baseUrl;
        /// <summary>
        /// Session state stays null until GetAuthToken; CreateRequest refuses to build a request
        /// while xAuthToken is null or empty, and it sends xClientId only when that is set.
        /// </summary>
        string xAuthToken;
        string xClientId;

        iwRestClient(string baseUrl)
        {
            // Adds a missing slash: a base ending in "api/v2" becomes "api/v2/", and the session
            // path then reads "api/v2/sessions".
            this.baseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
        }

        public static IRestClient CreateInstance(string baseUrl)
        {
            // Null, empty and whitespace-only bases are rejected here with UriFormatException; any
            // other malformed string surfaces only when the first request is created.
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new UriFormatException("baseUrl cannot be null or empty");
            }
            return new iwRestClient(baseUrl);
        }

        /// <summary>
        /// Builds its request directly rather than through CreateRequest, because no auth token
        /// exists yet; calling it again replaces an expired token.
        /// </summary>
        public string GetAuthToken(string smalToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(baseUrl + API_SESSIONS);
            request.Method = "POST";
            request.ContentLength = 0;
            request.Headers[RESTAPI.X_SSO_TOKEN_NAME] = smalToken;
            // GetResponse throws WebException on an error status, which leaves both fields as they
            // were.
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // Overwritten even when the header is absent; xAuthToken then becomes null, and
                // later requests throw the ArgumentException until a new token is fetched.
                xAuthToken = response.Headers[RESTAPI.X_AUTH_TOKEN_NAME];
                // Keeps the previous client id when the answer omits the header.
                xClientId = response.Headers[RESTAPI.X_CLIENT_ID_NAME] ?? xClientId;
            }
            return xAuthToken;
        }

        public Task<Document> UploadFileAsync(string folderID, string file, IProgress<FileUploadEventArgs> progress, CancellationToken token)
        {
            return UploadAsync<Document>("POST", RESTAPI.API_UPLOAD_DOCUMENT, folderID, file, progress, token);
        }

        public Task<Attachment> UploadAttachmentAsync(string emailID, string file, IProgress<FileUploadEventArgs> progress, CancellationToken token)
        {
            return UploadAsync<Attachment>("PUT", RESTAPI.API_UPLOAD_ATTACHMENT, emailID, file, progress, token);
        }

        /// <summary>
        /// Sends the message fields for the draft's attachments; expirationTime is in epoch
        /// milliseconds. Returns the message's web link.
        /// </summary>
        public string CreateEmail(string emailID, string subject, string to, string cc, string bcc, string body, long expirationTime, bool resharing, bool watermark)
        {
            var request = CreateRequest("PUT", string.Format(RESTAPI.API_CREATE_EMAIL, emailID));
            var content = new JObject
            {
                ["subject"] = subject, ["to"] = to, ["cc"] = cc, ["bcc"] = bcc, ["body"] = body,
                ["expirationTime"] = expirationTime, ["resharing"] = resharing, ["watermark"] = watermark
            };
            // ContentLength has to count bytes, not characters: a subject of "é" is one character
            // but two UTF-8 bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(content.ToString(Formatting.None));
            request.ContentType = "application/json; charset=utf-8";
            request.ContentLength = bytes.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // Returns null when the answer's JSON has no link property.
                return (string)Read<JObject>(response)["link"];
            }
        }

        public async Task<string> CreateDraftEmailAsync()
        {
            var request = CreateRequest("POST", API_DRAFT_EMAIL);
            // Sent with an explicit zero length and no body; the new draft's id is read from the
            // answer's id property.
            request.ContentLength = 0;
            using (var response = (HttpWebResponse)await request.GetResponseAsync())
            {
                return (string)Read<JObject>(response)["id"];
            }
        }

        public async Task DeleteAttachmentAsync(string emailId, string attachmentId)
        {
            var request = CreateRequest("DELETE", string.Format(RESTAPI.API_EMAIL_ATTACHMENT, emailId, attachmentId));
            // Nothing is read from the answer: the using only disposes the response, and an error
            // status surfaces as WebException from GetResponseAsync.
            using (await request.GetResponseAsync())
            {
            }
        }

        /// <summary>
        /// A request of this session; throws ArgumentException "xAuthToken" when no session is open.
        /// </summary>
        HttpWebRequest CreateRequest(string method, string path)
        {
            if (string.IsNullOrEmpty(xAuthToken))
            {
                throw new ArgumentException("no Share session: get an auth token first", "xAuthToken");
            }
            var request = (HttpWebRequest)WebRequest.Create(baseUrl + path);
            request.Method = method;
            // Every call asks for JSON answers, which Read then parses.
            request.Accept = "application/json";
            request.Headers[RESTAPI.X_AUTH_TOKEN_NAME] = xAuthToken;
            if (xClientId != null)
            {
                request.Headers[RESTAPI.X_CLIENT_ID_NAME] = xClientId;
            }
            return request;
        }

        /// <summary>
        /// Streams the file as the request body, named by its Content-Disposition, reporting the
        /// percentage sent. A Location header in the answer is the item's sharing link.
        /// </summary>
        async Task<T> UploadAsync<T>(string method, string pathFormat, string parentID, string file, IProgress<FileUploadEventArgs> progress, CancellationToken token) where T : Document
        {
            using (var source = File.OpenRead(file))
            {
                long length = source.Length;
                // The path format receives the parent id and the file's byte length, which is read
                // before any byte is sent.
                var request = CreateRequest(method, string.Format(pathFormat, parentID, length));
                request.ContentType = "application/octet-stream";
                request.ContentLength = length;
                // With buffering off and ContentLength set, the body is streamed as it is written
                // rather than collected in memory first, so a large file doesn't have to fit in
                // memory.
                request.AllowWriteStreamBuffering = false;
                // The file name is percent-encoded UTF-8 in the filename* form, so names with
                // spaces or non-ASCII characters can pass through a header.
                request.Headers["Content-Disposition"] = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(Path.GetFileName(file));
                // Cancellation aborts the request from the token's callback; disposing the
                // registration when this block ends keeps that callback from running after the
                // upload is over.
                using (token.Register(request.Abort))
                {
                    try
                    {
                        using (var body = await request.GetRequestStreamAsync())
                        {
                            var buffer = new byte[BUFFER_SIZE];
                            long sent = 0;
                            int read;
                            // The loop ends when ReadAsync returns 0, so an empty file sends no
                            // body, reports no progress and never divides by its zero length.
                            while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                await body.WriteAsync(buffer, 0, read);
                                sent += read;
                                // sent is a long, so sent * 100 doesn't overflow for large files;
                                // the percentage is rounded down.
                                progress?.Report(new FileUploadEventArgs(file, (int)(sent * 100 / length)));
                            }
                        }
                        using (var response = (HttpWebResponse)await request.GetResponseAsync())
                        {
                            var result = Read<T>(response);
                            // Link stays null when the answer has no Location header.
                            result.Link = response.Headers[HttpResponseHeader.Location];
                            return result;
                        }
                    }
                    catch (Exception e) when (token.IsCancellationRequested && !(e is WebException w && w.Status == WebExceptionStatus.RequestCanceled))
                    {
                        // Reached only after cancellation: whatever the abort caused is wrapped in
                        // a WebException with status RequestCanceled, so callers test one status.
                        // An exception that already has that status passes through unchanged, as
                        // do all failures that happen without cancellation.
                        throw new WebException("the upload of " + file + " was canceled", e, WebExceptionStatus.RequestCanceled, null);
                    }
                }
            }
        }

        static T Read<T>(WebResponse response)
        {
            // Reads the whole body as UTF-8 text before deserializing; disposing the reader also
            // closes the response stream.
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }

        #region not used by any caller

        public string GetSSOToken(string url, string user, string password) => throw new NotSupportedException();

        public string GetMaxShareExpiryTime(string smalToken) => throw new NotSupportedException();

        public void DownloadDocument(string documentID, string path, IProgress<FileDownloadEventArgs> progress) => throw new NotSupportedException();

        public void DeleteDocument(string documentID) => throw new NotSupportedException();

        public void AddDocumentWatermark(string documentID) => throw new NotSupportedException();

        public T UploadFile<T>(string folderID, string file, IProgress<FileUploadEventArgs> progress) => throw new NotSupportedException();

        public string PublishDocument(string documentID, string password, long expirationTime, int downloadCount) => throw new NotSupportedException();

        public void UnpubishDocument(string documentID) => throw new NotSupportedException();

        public IDictionary<string, string> GetPreferencies(string smalToken) => throw new NotSupportedException();

        /// <summary>
        /// These are expression-bodied and not async, so the Task-returning members throw at the
        /// call itself rather than returning a faulted task.
        /// </summary>
        public Task<string> GetAuthTokenAsync(string smalToken) => throw new NotSupportedException();

        public Task<string> CreateEmailAsync(string emailID, string subject, string to, string cc, string bcc, string body, long expirationTime, bool resharing, bool watermark, IProgress<FileUploadEventArgs> progress, CancellationToken token) => throw new NotSupportedException();

        public Task DownloadAtatchmentAsync(string emailId, string attachmentId, string path, IProgress<FileDownloadEventArgs> progress, CancellationToken token) => throw new NotSupportedException();

        public Task<bool> WaterMarkEnabledAsync() => throw new NotSupportedException();

        #endregion
    }
}

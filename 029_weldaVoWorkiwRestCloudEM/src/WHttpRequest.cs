using System;
using System.IO;
using System.Net;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.Utilities;

namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// Base of the request kinds: builds an HttpWebRequest with the common settings and the extra
    /// headers, writes a body, and reads the reply into a string, keeping the HTTP status (1 for a
    /// local failure) in LastReturnCode.
    /// </summary>
    public abstract class WHttpRequest
    {
        protected WHttpRequest()
        {
            Headers = new WebHeaderCollection();
            AuthTokenRequired = true;
            Method = "GET";
        }

        /// <summary>Extra headers sent with each request.</summary>
        public WebHeaderCollection Headers { get; }

        public string AuthToken { get; set; }

        /// <summary>When set, a request without a token is not sent (see IsTokenInvalid).</summary>
        public bool AuthTokenRequired { get; set; }

        /// <summary>Milliseconds; 0 keeps the HttpWebRequest default.</summary>
        public int Timeout { get; set; }

        public string OpId { get; set; }

        public int LastReturnCode { get; protected set; }

        public Exception LastException { get; protected set; }

        /// <summary>The HTTP verb of the requests this object builds.</summary>
        protected string Method { get; set; }

        protected virtual HttpWebRequest CreateHttpWebRequest(string requestUriString)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);
            httpWebRequest.Proxy = imWebRequest.GetSystemWebProxy();
            httpWebRequest.Method = Method;
            httpWebRequest.ContentType = "application/json; charset=utf8";
            ApplyCommonRequestSettings(httpWebRequest);
            return httpWebRequest;
        }

        protected void ApplyCommonRequestSettings(HttpWebRequest request)
        {
            request.UserAgent = imWebRequest.GetUserAgentInfo();
            request.Accept = "application/json";
            if (Timeout > 0)
            {
                request.Timeout = Timeout;
            }
            foreach (string name in Headers.AllKeys)
            {
                request.Headers[name] = Headers[name];
            }
        }

        protected static void AddCookie(HttpWebRequest request, Cookie cookie)
        {
            if (string.IsNullOrEmpty(cookie.Domain))
            {
                cookie.Domain = request.RequestUri.Host;
            }
            if (request.CookieContainer == null)
            {
                request.CookieContainer = new CookieContainer();
            }
            request.CookieContainer.Add(cookie);
        }

        /// <summary>True when a token is required and there is none.</summary>
        protected bool IsTokenInvalid()
        {
            return AuthTokenRequired && string.IsNullOrWhiteSpace(AuthToken);
        }

        protected HttpWebResponse GetWebResponse(HttpWebRequest request, bool async)
        {
            return (HttpWebResponse)(async ? request.GetResponseAsync().Result : request.GetResponse());
        }

        /// <summary>Reads the status and the body of the reply.</summary>
        protected virtual void GetHttpWebResponse(HttpWebRequest request, ref string responseAsJson, bool async = false)
        {
            using (HttpWebResponse response = GetWebResponse(request, async))
            {
                if (response == null)
                {
                    LastReturnCode = 1;
                    Log.Error("request.GetResponse() is null");
                    return;
                }
                LastReturnCode = (int)response.StatusCode;
                responseAsJson = ReadBody(response);
            }
        }

        /// <summary>An HTTP error keeps its status and body; a failure to connect gives 1 and the message.</summary>
        protected void HandleWebException(WebException webex, string source, ref string responseAsJson)
        {
            LastException = webex;
            if (webex.Response is HttpWebResponse response)
            {
                using (response)
                {
                    LastReturnCode = (int)response.StatusCode;
                    responseAsJson = ReadBody(response);
                }
                Log.Warn($"{source}: {LastReturnCode} {responseAsJson}");
            }
            else
            {
                LastReturnCode = 1;
                responseAsJson = webex.Message;
                Log.PublishException(ExceptionType.Error, webex, source);
            }
        }

        protected void RequestWrite(HttpWebRequest request, string input)
        {
            byte[] body = Encoding.UTF8.GetBytes(input ?? string.Empty);
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
        }

        /// <summary>
        /// Sends a multipart body (the boundary of the request's content type): the JSON input as
        /// part "json", then the file as part "file".
        /// </summary>
        protected void HttpUpload(HttpWebRequest request, string localFilePath, string inputJsonString, ref string responseAsJson)
        {
            string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9);
            using (var body = new MemoryStream())
            {
                byte[] head = Encoding.UTF8.GetBytes($"{boundary}\r\nContent-Disposition: form-data; name=\"json\"\r\nContent-Type: application/json\r\n\r\n{inputJsonString}\r\n"
                    + $"{boundary}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{Path.GetFileName(localFilePath)}\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(head, 0, head.Length);
                using (FileStream file = File.OpenRead(localFilePath))
                {
                    file.CopyTo(body);
                }
                byte[] tail = Encoding.UTF8.GetBytes($"\r\n{boundary}--\r\n");
                body.Write(tail, 0, tail.Length);
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    body.WriteTo(stream);
                }
            }
            GetHttpWebResponse(request, ref responseAsJson, true);
        }

        /// <summary>The JSON indented for the log; other text as it is.</summary>
        protected static string GetFormattedJsonString(string json)
        {
            try
            {
                return string.IsNullOrWhiteSpace(json) ? json : JToken.Parse(json).ToString(Formatting.Indented);
            }
            catch (JsonException)
            {
                return json;
            }
        }

        private static string ReadBody(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

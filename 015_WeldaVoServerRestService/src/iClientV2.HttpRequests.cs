/*
 * Sends the client's JSON REST calls through WebRequest and maps a server document onto a client
 * object. The GET, POST and DELETE helpers each build a request with the auth-token cookie and an
 * OP-ID header. They read the body into the caller's ref string and parse it into a JObject. They
 * record the outcome in m_iLastHttpReturnCode, m_lastError and _lastE, which ClearErrorInfo resets
 * on entry. On a 401, these three helpers drop m_strToken, call Relogin and resend while Relogin
 * yields a token, with s_reloginCount capping the retries. The stream helper writes a response
 * body to a file under a 90-second wait, and the cookie helpers rebuild the auth-token cookie from
 * raw Set-Cookie header text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WeldaVo.Server.Rest.Service
{
    public partial class iClientV2 : weldaVo.IWInterfaces.IiClientV2
    {
        /// <summary>
        /// Returns the parsed body, or null when no request can be built, the stream is null, the
        /// body is empty, or the call fails. On success strjson gets the raw body. On failure it
        /// gets any error body the server sent, if one can be read, so callers can inspect it even
        /// when null is returned.
        /// </summary>
        protected internal virtual JObject ExecuteHttpGetRequest(string strurl, ref string strjson, string sourceTag = null)
        {
            Log.TraceEnter(LogLevel.INFO);
            DateTime dtStart = DateTime.Now;
            ClearErrorInfo();
            // Reset on every call so the relogin cap counts only this request's retries; the timer
            // started above spans all retries, so the logged time includes them.
            s_reloginCount = 0;
            // Each pass builds a fresh request carrying the current m_strToken, so a token
            // obtained by Relogin is sent on the retry; the loop ends by returning, or by break
            // after a non-401 failure or when relogin gives up.
            while (true)
            {
                var request = createHttpWebRequest(strurl);
                if (request == null)
                {
                    return null;
                }
                request.Method = "GET";
                AddCookie(request, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));
                request.ContentType = CONTENT_TYPE_APPLICATION_JSON;
                request.Headers.Add("OP-ID: " + m_strOpId);

                if (!string.IsNullOrEmpty(sourceTag))
                {
                    // The tag is appended after a space to whatever user agent
                    // createHttpWebRequest set.
                    request.UserAgent += " " + sourceTag;
                }

                try
                {
                    // The using blocks dispose the response and its stream on every return path,
                    // including the early null return below.
                    using (WebResponse response = request.GetResponse())
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            // Called before the null-stream check so cookies in the response are
                            // handled even when there is no body.
                            GetTokenFromCookie(response);

                            if (stream == null)
                            {
                                Log.TraceExit($"GetResponseStream is null, url : {strurl}", LogLevel.INFO);
                                return null;
                            }
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                strjson = reader.ReadToEnd();
                            }
                            // Only statuses that GetResponse accepts reach here; statuses it
                            // treats as errors raise WebException and are recorded in the catch
                            // block instead.
                            m_iLastHttpReturnCode = (int)((HttpWebResponse)response).StatusCode;
                            // An empty body yields null rather than an empty object, so a null
                            // result does not by itself mean failure; callers must check
                            // m_iLastHttpReturnCode.
                            JObject retObj = !string.IsNullOrEmpty(strjson)
                                ? JObject.Parse(strjson)
                                : null;

                            Log.Debug($"url : {strurl}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
                            Log.TraceExit("return : " + JsonConvert.SerializeObject(retObj, Newtonsoft.Json.Formatting.Indented), LogLevel.INFO);
                            return retObj;
                        }
                    }
                }
                catch (WebException e)
                {
                    _lastE = e;
                    Log.PublishException(ExceptionType.Warning, e, $"Get request : url : {strurl}, op-id : {m_strOpId}", LogLevel.INFO);
                    // Reads the server's error body into strjson. Any exception here is swallowed,
                    // including the one raised when e.Response is null after a connection failure,
                    // so the status and message below are still recorded.
                    try
                    {
                        using (Stream stream = e.Response.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    strjson = reader.ReadToEnd();
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Zero stands for no HTTP response at all, such as a name-resolution or
                    // connection failure.
                    m_iLastHttpReturnCode = e.Response != null ? (int)((HttpWebResponse)e.Response).StatusCode : 0;
                    m_lastError = e.Message;
                    // Only 401 takes the relogin path; every other failure breaks out and returns
                    // null.
                    if (m_iLastHttpReturnCode == 401)
                    {
                        // Aborts the failed request and forgets both the token and the login type,
                        // so Relogin starts from an unknown login state.
                        request.Abort();
                        m_strToken = null;
                        _loginType = IWEnumLoginType.IWLOGIN_TYPE_UNKNOWN;
                        // Starting at 0, each 401 adds one and calls Relogin, so after six
                        // relogins the count is 6 and the seventh 401 resets it and gives up. At
                        // most seven requests go out per call.
                        if (s_reloginCount > 5)
                        {
                            // give up on re-login attempt and let it error out
                            s_reloginCount = 0;
                            break;
                        }
                        s_reloginCount++;
                        Relogin();
                        // Retries only if Relogin produced a token; otherwise control falls
                        // through to break.
                        if (m_strToken != null)
                        {
                            continue;
                        }
                    }
                    break;
                }
            }
            Log.TraceExit($"no result : url : {strurl}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
            return null;
        }

        /// <summary>
        /// Sends a logout GET only while a token exists and has not expired; otherwise no request
        /// is made. Nothing is returned: the outcome is left in m_iLastHttpReturnCode, m_lastError
        /// and _lastE, and any response body is parsed only so it can be logged.
        /// </summary>
        protected internal virtual void ExecuteLogoutHttpRequest(string baseURL)
        {
            Log.TraceEnter(LogLevel.INFO);
            DateTime dtStart = DateTime.Now;
            ClearErrorInfo();

            if (TokenExpired() == false && TokenExists())
            {
                string strurl = baseURL + REST_LOGOUT;
                WebRequest request = createHttpWebRequest(strurl);
                if (request == null)
                {
                    return;
                }
                request.Method = "GET";
                AddCookie(request, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));
                request.ContentType = CONTENT_TYPE_APPLICATION_JSON;
                request.Headers.Add("OP-ID: " + m_strOpId);

                try
                {
                    using (WebResponse response = request.GetResponse())
                    {
                        Log.Debug($"url : {strurl}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
                        // Unlike the other helpers, the status is recorded before the body is
                        // read.
                        m_iLastHttpReturnCode = (int)((HttpWebResponse)response).StatusCode;
                        Stream stream = null;
                        try
                        {
                            stream = response.GetResponseStream();
                            if (stream == null)
                            {
                                Log.Debug($"GetResponseStream is null, url : {strurl}", LogLevel.INFO);
                            }
                            else
                            {
                                using (StreamReader reader = new StreamReader(stream))
                                {
                                    if (reader != null)
                                    {
                                        string strResponse = reader.ReadToEnd();
                                        if (!string.IsNullOrEmpty(strResponse))
                                        {
                                            // The body is parsed only to log it indented, so it
                                            // must be a JSON object for JObject.Parse to accept
                                            // it.
                                            string strjson = JsonConvert.SerializeObject(JObject.Parse(strResponse), Newtonsoft.Json.Formatting.Indented);
                                            Log.Debug("parsed response : " + strjson, LogLevel.INFO);
                                        }
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // Disposes the stream on every exit from the try, including when
                            // parsing throws.
                            stream?.Dispose();
                        }
                    }
                }
                catch (WebException e)
                {
                    _lastE = e;
                    Log.PublishException(ExceptionType.Warning, e, $"Get request : baseURL : {baseURL}", LogLevel.INFO);
                    LogResponseErrorMsg(e);
                    m_lastError = e.Message;
                    m_iLastHttpReturnCode = e.Response != null ? (int)((HttpWebResponse)e.Response).StatusCode : 0;
                }
            }
            // Logged on every path except the early return when no request can be built.
            Log.TraceExit($"returning no result : baseURL : {baseURL}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
        }

        /// <summary>
        /// Follows ExecuteHttpGetRequest but sends no auth-token cookie and makes one attempt with
        /// no relogin. A 401 therefore simply returns null with 401 left in m_iLastHttpReturnCode.
        /// </summary>
        protected internal virtual JObject ExecuteHttpGetRequestWithoutToken(string strurl, ref string strjson, HTTPParameters httpParameters = null)
        {
            Log.TraceEnter(LogLevel.INFO);
            DateTime dtStart = DateTime.Now;
            ClearErrorInfo();

            WebRequest request = createHttpWebRequest(strurl);
            request.Method = "GET";
            request.ContentType = CONTENT_TYPE_APPLICATION_JSON;
            request.Headers.Add("OP-ID: " + m_strOpId);
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        // The response still goes to GetTokenFromCookie, just as in the
                        // token-bearing calls.
                        GetTokenFromCookie(response);

                        if (stream == null)
                        {
                            Log.TraceExit($"GetResponseStream is null, url : {strurl}", LogLevel.INFO);
                            return null;
                        }
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            strjson = reader.ReadToEnd();
                        }
                        m_iLastHttpReturnCode = (int)((HttpWebResponse)response).StatusCode;
                        JObject retObj = !string.IsNullOrEmpty(strjson)
                            ? JObject.Parse(strjson)
                            : null;
                        Log.Debug($"url : {strurl}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
                        Log.TraceExit("return : " + JsonConvert.SerializeObject(retObj, Newtonsoft.Json.Formatting.Indented), LogLevel.INFO);
                        return retObj;
                    }
                }
            }
            catch (WebException e)
            {
                _lastE = e;
                Log.PublishException(ExceptionType.Warning, e, $"Get request : url : {strurl}, op-id : {m_strOpId}", LogLevel.INFO);
                LogResponseErrorMsg(e);
                m_lastError = e.Message;
                m_iLastHttpReturnCode = e.Response != null ? (int)((HttpWebResponse)e.Response).StatusCode : 0;
            }
            Log.TraceExit($"no result : url : {strurl}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
            return null;
        }

        /// <summary>
        /// Follows the retry flow of ExecuteHttpGetRequest but adds a JSON body. strInputjson is
        /// re-sent as UTF-8 on every attempt, including retries after relogin, and a null or empty
        /// input sends no body and sets no ContentLength. Unlike the GET helper, a 401 here does
        /// not reset _loginType.
        /// </summary>
        protected internal virtual JObject ExecuteHttpPostRequest(string strurl, string strInputjson, ref string strjson)
        {
            Log.TraceEnter(LogLevel.INFO);
            DateTime dtStart = DateTime.Now;
            ClearErrorInfo();
            s_reloginCount = 0;
            while (true) {
                WebRequest request = createHttpWebRequest(strurl);
                request.Method = "POST";
                AddCookie(request, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));
                request.ContentType = CONTENT_TYPE_APPLICATION_JSON;
                request.Headers.Add("OP-ID: " + m_strOpId);
                try
                {
                    if (!string.IsNullOrEmpty(strInputjson))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(strInputjson);
                        // ContentLength must be the UTF-8 byte count, not the character count; a
                        // string holding one accented letter, for example, has one char but two
                        // bytes.
                        request.ContentLength = bytes.Length;
                        // GetRequestStream is inside the try, so a connection failure while sending
                        // the body is handled below and the method returns null.
                        using (Stream stream = request.GetRequestStream())
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    using (WebResponse response = request.GetResponse())
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            GetTokenFromCookie(response);

                            if (stream == null)
                            {
                                Log.TraceExit("Response stream is null", LogLevel.INFO);
                                return null;
                            }
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                strjson = reader.ReadToEnd();
                            }
                            m_iLastHttpReturnCode = (int)((HttpWebResponse)response).StatusCode;
                            response.Close();
                            JObject retObj = !string.IsNullOrEmpty(strjson)
                                ? JObject.Parse(strjson)
                                : null;
                            Log.Debug($"url : {strurl}, inputJson : {strInputjson}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
                            Log.TraceExit("return : " + JsonConvert.SerializeObject(retObj, Newtonsoft.Json.Formatting.Indented), LogLevel.INFO);
                            return retObj;
                        }
                    }
                }
                catch (WebException e)
                {
                    _lastE = e;
                    // Nothing on the failure path assigns strjson, so the response shown in this
                    // message is the caller's value on entry.
                    Log.PublishException(ExceptionType.Warning, e, $"Post request : url : {strurl}, json : {strInputjson}, response : {strjson}, op-id : {m_strOpId}", LogLevel.INFO);
                    LogResponseErrorMsg(e);
                    m_lastError = e.Message;
                    m_iLastHttpReturnCode = e.Response != null ? (int)((HttpWebResponse)e.Response).StatusCode : 0;
                    // Relogin handling matches ExecuteHttpGetRequest, with at most six relogins
                    // per call.
                    if (m_iLastHttpReturnCode == 401)
                    {
                        request.Abort();
                        m_strToken = null;
                        if (s_reloginCount > 5)
                        {
                            s_reloginCount = 0;
                            break;
                        }
                        s_reloginCount++;
                        Relogin();
                        if (m_strToken != null) {
                            continue;
                        }
                    }
                    break;
                }
            }
            Log.TraceExit($"no result : url : {strurl}, inputJson : {strInputjson}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
            return null;
        }

        /// <summary>
        /// Works like ExecuteHttpPostRequest for DELETE, with REST_OP_DELETE as the method. It uses
        /// the same optional UTF-8 body, auth cookie and OP-ID header, and the same 401 relogin
        /// loop with its cap and return rules.
        /// </summary>
        protected internal virtual JObject ExecuteHttpDeleteRequest(string strurl, string strInputjson, ref string strjson)
        {
            Log.TraceEnter(LogLevel.INFO);
            DateTime dtStart = DateTime.Now;
            ClearErrorInfo();
            s_reloginCount = 0;
            while (true)
            {
                WebRequest request = createHttpWebRequest(strurl);
                request.Method = REST_OP_DELETE;
                AddCookie(request, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));
                request.ContentType = CONTENT_TYPE_APPLICATION_JSON;
                request.Headers.Add("OP-ID: " + m_strOpId);
                try
                {
                    if (!string.IsNullOrEmpty(strInputjson))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(strInputjson);
                        request.ContentLength = bytes.Length;
                        using (Stream stream = request.GetRequestStream())
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    using (WebResponse response = request.GetResponse())
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            GetTokenFromCookie(response);
                            if (stream == null)
                            {
                                Log.TraceExit("ResponseStream is null", LogLevel.INFO);
                                return null;
                            }
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                strjson = reader.ReadToEnd();
                            }
                            m_iLastHttpReturnCode = (int)((HttpWebResponse)response).StatusCode;
                            JObject retObj = null;
                            if (!string.IsNullOrEmpty(strjson))
                            {
                                retObj = JObject.Parse(strjson);
                            }
                            Log.Debug($"url : {strurl}, inputJson : {strInputjson}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
                            // Only the exit trace differs for an empty body; the method returns
                            // null in that case as the other helpers do.
                            if (retObj != null)
                            {
                                Log.TraceExit("return : " + JsonConvert.SerializeObject(retObj, Newtonsoft.Json.Formatting.Indented), LogLevel.INFO);
                            }
                            else
                            {
                                Log.TraceExit("return : no result", LogLevel.INFO);
                            }
                            return retObj;
                        }
                    }
                }
                catch (WebException e)
                {
                    _lastE = e;

                    Log.PublishException(ExceptionType.Warning, e, $"Delete request : url : {strurl}, json : {strInputjson}, op-id : {m_strOpId}", LogLevel.INFO);
                    LogResponseErrorMsg(e);
                    m_lastError = e.Message;
                    m_iLastHttpReturnCode = e.Response != null ? (int)((HttpWebResponse)e.Response).StatusCode : 0;
                    if (m_iLastHttpReturnCode == 401)
                    {
                        request.Abort();
                        m_strToken = null;
                        if (s_reloginCount > 5)
                        {
                            s_reloginCount = 0;
                            break;
                        }
                        s_reloginCount++;
                        Relogin();
                        if (m_strToken != null) {
                            continue; 
                        }
                    }
                    break;
                }
            }
            Log.TraceExit($"no result: url : {strurl}, inputJson : {strInputjson}, time : {(DateTime.Now - dtStart).TotalMilliseconds} ms, op-id : {m_strOpId}.", LogLevel.INFO);
            return null;
        }

        /// <summary>
        /// Downloads the response of a caller-built request into the file at path, returning true
        /// on success and false on any exception. The caller sets the URL and method, and this
        /// method adds the auth cookie, content type and OP-ID header. There is no 401 relogin
        /// here.
        /// </summary>
        protected internal virtual bool ExecuteHttpGetStreamRequest(WebRequest request, string path)
        {
            Log.TraceEnter(LogLevel.INFO);
            ClearErrorInfo();
            AddCookie(request, new Cookie(REST_X_AUTH_TOKEN, m_strToken?.ToString()));
            request.ContentType = CONTENT_TYPE_APPLICATION_JSON;
            request.Headers.Add("OP-ID: " + m_strOpId);

            try
            {
                // Waiting on the async call caps the time to receive the response at 90000 ms,
                // which is 90 seconds; copying the body into the file below runs after the wait
                // and is not bounded by it.
                Task<WebResponse> tr = request.GetResponseAsync();
                if (!tr.Wait(90000))
                {
                    // Caught below like any other failure, so a timeout returns false with status
                    // 0, since it carries no response.
                    throw new TimeoutException("Getting response times out!");
                }
                // Wait has already returned true, so reading Result here does not block.
                using (WebResponse response = tr.Result)
                {
                    GetTokenFromCookie(response);
                    // Both branches create or truncate the file at path. The second one covers a
                    // ContentLength of 0 or -1 (length not given), and an absent stream then
                    // leaves an empty file.
                    if (response.ContentLength > 0)
                    {
                        // File.Create truncates an existing file, so no stale trailing bytes from
                        // the old content remain.
                        using (Stream fileStream = File.Create(path))
                        {
                            using (Stream responseStream = response.GetResponseStream())
                            {
                                responseStream.CopyTo(fileStream);
                            }
                        }
                    }
                    else
                    {
                        using (Stream fileStream = File.Create(path))
                        {
                            using (Stream responseStream = response.GetResponseStream())
                            {
                                responseStream?.CopyTo(fileStream);
                            }
                        }
                    }
                    // The status is recorded only after the whole body has been copied.
                    m_iLastHttpReturnCode = (int)((HttpWebResponse)response).StatusCode;
                }
                Log.TraceExit(LogLevel.INFO);
                return true;
            }
            catch (Exception e)
            {
                _lastE = e;
                // Failures surfacing through Wait or Result arrive wrapped in AggregateException;
                // the inner exception is kept so the log, message and status describe the
                // underlying error.
                if (e is AggregateException)
                {
                    _lastE = e.InnerException;
                }
                Log.PublishException(ExceptionType.Warning, _lastE, $"GetStream request : path : {path}", LogLevel.INFO);
                WebException webEx = _lastE as WebException;
                LogResponseErrorMsg(webEx);
                m_lastError = _lastE.Message;
                // The status is taken from the innermost exception only when that is a
                // WebException carrying an HttpWebResponse; a timeout or file error gives 0.
                WebException baseEx = _lastE.GetBaseException() as WebException;
                m_iLastHttpReturnCode = (baseEx?.Response is HttpWebResponse) ? (int)((baseEx?.Response as HttpWebResponse).StatusCode) : 0;
                return false;
            }
        }

        /// <summary>
        /// HttpWebResponse.Cookies is parsed incorrectly when multiple headers are present, 
        /// expires is using "," but parsed using parser and
        /// hence content after a "," is lost.
        /// this method goes through the http response headers and fixes the cookies issue.
        /// </summary>
        private static void fixCookies(HttpWebResponse response, ref Cookie ck)
        {
            // Handle multiple set-cookies in response headers
            for (int i = 0; i < response.Headers.Count; i++)
            {
                // Header names are compared exactly with "Set-Cookie". Each matching header that
                // contains the token name overwrites ck, so the last one wins, and ck is left
                // untouched when none matches.
                if (response.Headers.GetKey(i) == "Set-Cookie")
                {
                    string strCookie = response.Headers.Get(i);
                    if (strCookie.IndexOf(REST_X_AUTH_TOKEN) >= 0)
                    {
                        // set-cookie might contain weldaVoWorkContext data as well as the auth token.
                        // we need just the auth token
                        int start = strCookie.IndexOf(REST_X_AUTH_TOKEN);
                        // The slice runs from the token name through the first "Path=/" after it,
                        // inclusive; adding the length of "Path=/" keeps the six characters of
                        // that attribute. If the header holds another cookie before the token and
                        // HttpOnly after Path=/, both are dropped.
                        int end = strCookie.IndexOf("Path=/", start);
                        string strUse = strCookie.Substring(start, (end - start) + "Path=/".Length);
                        ck = StringToCookies(strUse);
                    }
                }
            }
        }

        /// <summary>
        /// Parses one Set-Cookie string into a Cookie. The first ';' segment is the name and value,
        /// and each later segment is an attribute, matched case-insensitively after trimming. Path
        /// defaults to "/" when the string names none, and unknown attributes are ignored.
        /// </summary>
        private static Cookie StringToCookies(string strCookie)
        {
            int x, xEq;
            string[] strs = strCookie.Split(';');
            string name, value;
            Cookie ret = new Cookie();
            ret.Path = "/";
            for (x = 0; x < strs.Length; x++)
            {
                // Splits at the first '=' only, so a value that itself contains '=' stays whole; a
                // segment without '=' gets a null value.
                xEq = strs[x].IndexOf('=');
                if (xEq == -1)
                {
                    name = strs[x];
                    value = null;
                }
                else
                {
                    name = strs[x].Substring(0, xEq);
                    value = strs[x].Substring(xEq + 1);
                }
                if (x == 0)
                {
                    // The first segment is neither trimmed nor lowercased, so the cookie name
                    // keeps its exact case.
                    ret.Name = name;
                    ret.Value = value;
                }
                else
                {
                    name = name.ToLower();
                    name = name.Trim();
                    // An attribute with an empty or whitespace value is treated as a flag, so only
                    // HttpOnly, Discard and Secure take effect this way.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        switch (name)
                        {
                            case "httponly":
                                ret.HttpOnly = true;
                                break;
                            case "discard":
                                ret.Discard = true;
                                break;
                            case "secure":
                                ret.Secure = true;
                                break;
                        }
                    }
                    else
                    {
                        switch (name)
                        {
                            case "expires":
                                // Only the first of Expires and Max-Age to appear sets Expires.
                                // For example, "Max-Age=3600" followed by an Expires attribute
                                // gives TimeStamp plus 3600 seconds, and the later Expires is
                                // skipped.
                                if (ret.Expires == DateTime.MinValue)
                                {
                                    ret.Expires = DateTime.Parse(value);
                                }
                                break;
                            case "max-age":
                                if (ret.Expires == DateTime.MinValue)
                                {
                                    ret.Expires = ret.TimeStamp.AddSeconds(Int32.Parse(value));
                                }
                                break;
                            case "path":
                                ret.Path = value;
                                break;
                            case "domain":
                                ret.Domain = value;
                                break;
                            case "port":
                                ret.Port = value;
                                break;
                            case "comment":
                                ret.Comment = value;
                                break;
                            case "commenturl":
                                // A CommentURL or Version value that cannot be parsed is ignored,
                                // leaving that property at its default.
                                try
                                {
                                    ret.CommentUri = new Uri(value);
                                }
                                catch
                                {
                                }
                                break;
                            case "version":
                                try
                                {
                                    ret.Version = Int32.Parse(value);
                                }
                                catch
                                {
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// True only when the supported-activity collection has been set and contains enumType; a
        /// null collection means nothing is supported.
        /// </summary>
        private bool IsSupportedActivityType(IWDocumentHistoryType enumType)
        {
            if (_supportedHistoryActivity != null && _supportedHistoryActivity.Contains(enumType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a WEmail from a document's JSON token, or returns null for a null or empty token.
        /// Most fields pass the raw token to SetAttributeByID, and that token is null when the key
        /// is absent; the properties assigned directly are each guarded by a null check.
        /// </summary>
        private WEmail CreateEmailObjectFromJToken(JToken docobj)
        {
            if (docobj == null || !docobj.HasValues)
            {
                return null;
            }
            WEmail email = new WEmail();

            email.SetAttributeByID(WSProfileAttributeID.imProfileAuthor, docobj["author"]);
            if (docobj["conversation_count"] != null)
            {
                // ChangeType converts the JSON value to long through its IConvertible
                // implementation.
                email.ConversationCount = (long)Convert.ChangeType(docobj["conversation_count"], typeof(long));
            }
            email.SetAttributeByID(WSProfileAttributeID.imProfileClass, docobj["class"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileCreateDate, docobj["create_date"]);

            int index = 1;
            // index runs alongside the enum, pairing imProfileCustom1 with "custom1", the next id
            // with "custom2" and so on. This relies on the ids from imProfileCustom1 to
            // imProfileCustom30 being consecutive.
            for (WSProfileAttributeID i = WSProfileAttributeID.imProfileCustom1; i <= WSProfileAttributeID.imProfileCustom30; i++)
            {
                string key = string.Format("custom{0}", index++);
                email.SetAttributeByID(i, docobj[key]);
            }

            email.SetAttributeByID(WSProfileAttributeID.imProfileDatabase, docobj["database"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileDefaultSecurity, docobj["default_security"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileDocNum, docobj["document_number"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileEditDate, docobj.SelectToken("edit_date"));
            email.SetAttributeByID(WSProfileAttributeID.imProfileExtension, docobj["extension"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileHasAttachment, docobj["has_attachment"]);
            if (docobj[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID] != null)
            {
                // InternalID is derived from m_strBaseUrl and this ID, so both are set together or
                // not at all.
                email.ID = docobj[JSON_FIELD_LABEL_RELATED_DOCUMENTS_ID].ToString();
                email.InternalID = WServerUrlManager.GetInternalID(m_strBaseUrl, email.ID);
            }
            email.SetAttributeByID(WSProfileAttributeID.imProfileInUse, docobj["is_in_use"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileInUseBy, docobj["in_use_by"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileCheckedOut, docobj["is_checked_out"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileIsHipaa, docobj["is_hipaa"]);
            if (docobj["iwl"] != null)
            {
                email.IWL = docobj["iwl"].ToString();
            }
            email.SetAttributeByID(WSProfileAttributeID.imProfileLastUser, docobj["last_user"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileName, docobj["name"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileOperator, docobj["operator"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileType, docobj["type"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileSize, docobj["size"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileVersion, docobj["version"]);
            // Only a case-insensitive "email" sets WST_Email; any other wstype leaves WSType at
            // its default.
            if (docobj.SelectToken("wstype") != null)
            {
                if (string.Compare(docobj.SelectToken("wstype")?.ToString(), "email", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    email.WSType = WSTypes.WST_Email;
                }
            }
            email.SetAttributeByID(WSProfileAttributeID.imProfileEmailCc, docobj["cc"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileEmailTo, docobj["to"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileEmailFrom, docobj["from"]);
            if (docobj["subject"] != null)
            {
                email.Subject = docobj["subject"].ToString();
            }
            if (docobj["conversation_id"] != null)
            {
                email.ConversationID = docobj["conversation_id"].ToString();
            }
            if (docobj["conversation_name"] != null)
            {
                email.ConversationName = docobj["conversation_name"].ToString();
            }
            email.SetAttributeByID(WSProfileAttributeID.imProfileEmailReceivedDate, docobj["received_date"]);
            email.SetAttributeByID(WSProfileAttributeID.imProfileEmailSendTime, docobj["sent_date"]);

            // ServerName comes from ServerUrl through GetRelativeUrl, not from the JSON.
            email.ServerName = UrlUtil.GetRelativeUrl(ServerUrl, true);
            return email;
        }
    }
}

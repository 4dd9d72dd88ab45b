/*
 * Base for REST API wrappers that call a cloud service through a connector. Each verb helper
 * creates a typed request, adds the work, Graph and correlation headers from the connector, and
 * sends it to a URI under the connector's LocalRestUrl. On a 401 it forces a token refresh and
 * sends once more. After that, OnPostExecute copies the final outcome into the Last* properties,
 * and on success the JSON reply is turned into the caller's type. Connector must be set before
 * calling the verb helpers.
 */
using System;

using weldaVo.Utilities;
using dalveMex;


namespace weldaVo.Work
{
    namespace iwRestCloudEM
    {
        public abstract class WRestCloudEMApiBase:WApiBase
        {
            /// <summary>
            /// AddAuthTokens removes and re-adds these three header names before every send.
            /// </summary>
            private const string CEM_WORK_AUTH_HEADER = "Cem-Work-Auth";
            private const string CEM_GRAPH_AUTH_HEADER = "Cem-Graph-Auth";
            private const string CEM_X_CORRELATION_ID = "X-Correlation-Id";

            #region core_function

            public IWCloudEMConnector Connector { get; set; }
            /// <summary>
            /// A value of 0 or less leaves each request's own timeout unchanged.
            /// </summary>
            protected int Timeout { get; set; }
            protected WRestCloudEMApiBase()
            {
            }

            protected bool CanExecute()
            {
                return Connector != null;
            }

            /// <summary>
            /// Forces a token refresh and stores the result on the connector; a failure is only
            /// logged, so the resend goes out with the old token.
            /// </summary>
            protected void GetRefreshToken()
            {
                try
                {
                    if (Connector != null)
                        Connector.AuthToken = ConnectionMgr.GetToken(true /*Force Refresh*/);
                }
                catch (Exception ex)
                {
                    Log.PublishException(ExceptionType.Error, ex, ex.Message);
                }
            }

            /// <summary>
            /// The same request object is reused for the retry, and CreateRequest has already added
            /// the work header, so removing each header first keeps it to a single current value
            /// instead of appending a second one.
            /// </summary>
            protected void AddAuthTokens(WHttpRequest req)
            {
                req.Headers.Remove(CEM_WORK_AUTH_HEADER);
                req.Headers.Remove(CEM_GRAPH_AUTH_HEADER);
                req.Headers.Remove(CEM_X_CORRELATION_ID);
                req.Headers.Add(CEM_WORK_AUTH_HEADER, Connector.AuthToken);
                req.Headers.Add(CEM_GRAPH_AUTH_HEADER, Connector.GraphAuthToken);
                req.Headers.Add(CEM_X_CORRELATION_ID, Connector.CorrelationID);
            }   
            #endregion


            #region Get verb support
            protected T Get<T>(string op) where T:class
            {
                return Get<T>(op, null);
            }

            /// <summary>
            /// retry starts at 1, so the first pass tests 1 &gt;= 2, which is false, and a 401
            /// leads to a refresh and a second pass; there 2 &gt;= 2 ends the loop whatever the
            /// code was. At most two sends happen.
            /// </summary>
            protected T Get<T>(string op, WHttpRequestQuery query) where T:class
            {
                int retry = 1;
                T ret = null;
                if (!CanExecute())
                {
                    LastReturnCode = 1;
                    return null;
                }

                string responseAsJson = String.Empty;
                // Created once and reused across attempts; only the headers are refreshed each
                // pass.
                WHttpGetRequest req = CreateRequest<WHttpGetRequest>(); ;
                do
                {
                    AddAuthTokens(req);                    
                    // The query text is appended directly after op, with no separator added here.
                    string requestUri = FormRequestUri(op, ( query != null ) ? query.ToString() : null);
                    req.Execute(requestUri, ref responseAsJson);
                    if (retry++ >= 2 || (req.LastReturnCode != 401))
                    {
                        break;
                    }
                    GetRefreshToken();
                }
                while (true);

                // This runs after the loop, so only the last attempt's outcome is recorded.
                OnPostExecute(req, responseAsJson);
                if (IsReturnCodeOK(req.LastReturnCode))
                {
                    try
                    {
                        // If deserialization fails, LastReturnCode becomes 1 and null is returned,
                        // while req.LastReturnCode still shows the HTTP success.
                        ret = WRestJsonConvert.FromJsonString<T>(responseAsJson);
                    }
                    catch (Exception ex2)
                    {
                        Log.PublishException(ExceptionType.Error, ex2, ex2.Message);
                        LastReturnCode = 1;
                        LastRequestError = ex2.Message;
                        LastRequestException = ex2;
                    }
                }
                // Null comes back for any code outside 200 to 202, as well as when the connector
                // is missing.
                return ret;
            }

            /// <summary>
            /// T must be a WHttpRequest type; otherwise the cast yields null and the next line
            /// throws. The work-auth header added here is replaced later by AddAuthTokens.
            /// </summary>
            protected T CreateRequest<T>()where T:class
            {
                WHttpRequest req = weldaVo.Utilities.VelveMexActivator.CreateInstance(typeof(T)) as WHttpRequest;
                req.AuthTokenRequired = false;
                req.Headers.Add(CEM_WORK_AUTH_HEADER, Connector.AuthToken);
                if (Timeout > 0)
                {
                    req.Timeout = Timeout;
                }
                return req as T;
            }
            #endregion

            #region core_verb_support_functions

            protected virtual string FormRequestUri(string op)
            {
                return FormRequestUri(op, null);
            }

            /// <summary>
            /// Example: a LocalRestUrl of "base/" is trimmed to "base", so op "items" with query
            /// "?a=1" gives "base/items?a=1".
            /// </summary>
            protected virtual string FormRequestUri(string op, string query)
            {
                return string.Format("{0}/{1}{2}", Connector.LocalRestUrl.TrimEnd('/'), op, query);
            }

            /// <summary>
            /// On success the error fields are cleared; otherwise the raw response text becomes
            /// LastRequestError. LastResponse is set in both cases.
            /// </summary>
            protected virtual void OnPostExecute(WHttpRequest request, string responseAsJson)
            {
                LastReturnCode = request.LastReturnCode;
                if (IsReturnCodeOK(LastReturnCode))
                {
                    LastRequestError = string.Empty;
                    LastRequestException = null;
                }
                else
                {
                    LastRequestError = responseAsJson;
                    LastRequestException = request.LastException;
                }
                LastResponse = responseAsJson;
            }
            #endregion

            #region Write verb support functions            

            /// <summary>
            /// Uses the same two-send retry as Get and returns the request's own code, not the
            /// class's LastReturnCode.
            /// </summary>
            protected int Write(string op, string input, WHttpWriteRequest req)
            {
                int retry = 1;
                if (!CanExecute())
                {
                    LastReturnCode = 1;
                    return LastReturnCode;
                }

                string responseAsJson = string.Empty;
                do
                {
                    AddAuthTokens(req);                    
                    string requestUri = FormRequestUri(op);
                    req.Execute(requestUri, input, ref responseAsJson);
                    if (retry++ >= 2 || ( req.LastReturnCode != 401 ))
                    {
                        break;
                    }
                    GetRefreshToken();
                }
                while (true);

                OnPostExecute(req, responseAsJson);
                return req.LastReturnCode;
            }

            /// <summary>
            /// There is no connector check here, and the URI is formed once before the loop because
            /// only the headers change between attempts.
            /// </summary>
            protected T Write<T>(string op, string input, WHttpWriteRequest req) where T:class
            {
                int retry = 1;
                T ret = null;                

                string requestUri = FormRequestUri(op);
                string responseAsJson = string.Empty;
                do
                {
                    AddAuthTokens(req);
                    req.Execute(requestUri, input, ref responseAsJson);
                    if (retry++ >= 2 || (req.LastReturnCode != 401))
                    {
                        break;
                    }
                    GetRefreshToken();
                }
                while (true);

                OnPostExecute(req, responseAsJson);
                if (IsReturnCodeOK(req.LastReturnCode))
                {
                    try
                    {
                        ret = WRestJsonConvert.FromJsonString<T>(responseAsJson);
                    }
                    catch (Exception ex2)
                    {
                        Log.PublishException(ExceptionType.Error, ex2, ex2.Message);
                        LastReturnCode = 1;
                        LastRequestError = ex2.Message;
                        LastRequestException = ex2;
                    }
                }
                return ret;
            }

            /// <summary>
            /// Serializes the input to JSON and delegates to the string overload.
            /// </summary>
            protected int Write<T>(string op, T input, WHttpWriteRequest req) where T:class
            {
                return Write(op, WRestJsonConvert.ToJsonString(input), req);
            }

            /// <summary>
            /// Serializes the input, then deserializes the reply into Tret through the string
            /// overload.
            /// </summary>
            protected Tret Write<Tin, Tret>(string op, Tin input, WHttpWriteRequest req) where Tin:class where Tret:class
            {
                return Write<Tret>(op, WRestJsonConvert.ToJsonString(input), req);
            }
            #endregion

            #region Put verb support
            /// <summary>
            /// Each Put, Post and Patch helper only picks the request type; the retry, header and
            /// result handling are all in Write.
            /// </summary>
            protected int Put<T>(string op, T input) where T:class
            {                
                return Write(op, input, CreateRequest<WHttpPutRequest>());
            }

            protected Tret Put<Tin, Tret>(string op, Tin input) where Tin:class where Tret:class
            {                
                return Write<Tin, Tret>(op, input, CreateRequest<WHttpPutRequest>());
            }

            #endregion

            #region Delete verb support
            protected T Delete<T>(string op) where T:class
            {
                return Delete<T>(op, null);
            }

            /// <summary>
            /// Same flow as Get, but it sends a delete request, and the URI is built once outside
            /// the loop.
            /// </summary>
            protected T Delete<T>(string op, WHttpRequestQuery query) where T:class
            {
                int retry = 1;
                T ret = null;
                if (!CanExecute())
                {
                    LastReturnCode = 1;
                    return (T)null;
                }

                WHttpDeleteRequest req = CreateRequest<WHttpDeleteRequest>();
                string requestUri = FormRequestUri(op, ( query != null ) ? query.ToString() : null);
                string responseAsJson = String.Empty;
                do
                {
                    AddAuthTokens(req);                    
                    req.Execute(requestUri, ref responseAsJson);
                    if (retry++ >= 2 || (req.LastReturnCode != 401))
                    {
                        break;
                    }
                    GetRefreshToken();
                }
                while (true);

                // The deserialization below needs a 2xx reply whose body parses as T; an empty
                // body may not parse.
                OnPostExecute(req, responseAsJson);
                if (IsReturnCodeOK(req.LastReturnCode))
                {
                    try
                    {
                        ret = WRestJsonConvert.FromJsonString<T>(responseAsJson);
                    }
                    catch (Exception ex2)
                    {
                        Log.PublishException(ExceptionType.Error, ex2, ex2.Message);
                        LastReturnCode = 1;
                        LastRequestError = ex2.Message;
                        LastRequestException = ex2;
                    }
                }
                return ret;
            }
            #endregion

            #region Post and Patch verb support

            protected int Post<T>(string op, T input) where T:class
            {
                return Write(op, input, CreateRequest<WHttpPostRequest>());
            }

            protected Tret Post<Tin, Tret>(string op, Tin input) where Tin:class where Tret:class
            {
                return Write<Tin, Tret>(op, input, CreateRequest<WHttpPostRequest>());
            }

            protected Tret Patch<Tin, Tret>(string op, Tin input) where Tin:class where Tret:class
            {
                return Write<Tin, Tret>(op, input, CreateRequest<WHttpPatchRequest>());
            }

            protected int Patch<T>(string op, T input) where T:class
            {
                return Write(op, input, CreateRequest<WHttpPatchRequest>());
            }
            #endregion
        }
    }
}

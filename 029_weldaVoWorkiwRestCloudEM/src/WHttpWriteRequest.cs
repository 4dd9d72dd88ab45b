/*
 * Base for requests that send a JSON body. Execute checks the token, builds the request through
 * the overridable CreateHttpWebRequest, writes the body with RequestWrite and then reads the reply
 * with GetHttpWebResponse, timing and logging the call. Failures are not thrown to the caller: a
 * missing token gives 401, web errors go to HandleWebException, and anything else gives code 1
 * with the message as the response. The upload request derives from this class and reuses the same
 * token check and error handling.
 */
using System;
using System.Net;
using System.Reflection;

using weldaVo.Utilities;


namespace weldaVo.Work.iwRestCloudEM
{
    public abstract class WHttpWriteRequest : WHttpRequest
    {
        public virtual void Execute(string requestUriString, string inputJsonString, ref string responseAsJson)
        {
            Log.TraceEnter();
            Log.Debug(String.Format("request: {0}{1}", requestUriString, String.IsNullOrEmpty(OpId) ? "" : ", op-id: " + OpId));
            Log.Debug("input: " + GetFormattedJsonString(inputJsonString));

            LastReturnCode = 0;
            // An invalid or missing token returns 401 without building a request, which matches
            // the code the API base class looks for before it refreshes the token and retries.
            if (IsTokenInvalid())
            {
                LastReturnCode = 401;
                Log.TraceExit("auth-token does not exist or has expired");
                return;   // nothing to do
            }

            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            try
            {
                HttpWebRequest request = CreateHttpWebRequest(requestUriString);
                if (request == null)
                {
                    throw new Exception("CreateHttpWebRequest failed");
                }

                // The body must be written before the response is requested, because
                // HttpWebRequest sends the request when the response is fetched.
                RequestWrite(request, inputJsonString);
                GetHttpWebResponse(request, ref responseAsJson);
            }
            catch (WebException webex)
            {
                HandleWebException(webex, String.Format("{0}::{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name), ref responseAsJson);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, String.Format("{0}::{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
                responseAsJson = ex.Message;
                LastReturnCode = 1;
                LastException = ex;
            }

            stopWatch.Stop();
            Log.Debug(String.Format("request execution time: {0} ms", stopWatch.ElapsedMilliseconds));
            Log.TraceExit();
        }
    }
}

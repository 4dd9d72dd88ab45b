/*
 * Performs a GET request with a JSON content type through the system proxy, timing and logging it.
 * If the first attempt fails to set up a secure channel, it forces TLS 1.2 or 1.3 on the
 * process-wide ServicePointManager and sends once more with a newly built request. The previous
 * protocol setting is saved first and restored in finally, so the change lasts only for this call.
 * Errors are not thrown to the caller but turned into LastReturnCode, LastException and the
 * response string.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;


using weldaVo.Utilities;


namespace weldaVo.Work.iwRestCloudEM
{
    public class WHttpWebRequest : WHttpRequest
    {       
        /// <summary>
        /// Unlike the write path, this method does not check the token before sending.
        /// </summary>
        public virtual void Execute(string requestUriString, ref string responseAsJson)
        {
            Log.TraceEnter();
            Log.Debug(String.Format("get request: {0}{1}", requestUriString, String.IsNullOrEmpty(OpId) ? "" : ", op-id: " + OpId));

            LastReturnCode = 0;
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            // SecurityProtocol is a global setting, so its value is kept here to be put back in
            // finally whatever happens.
            SecurityProtocolType protocolCache = ServicePointManager.SecurityProtocol;

            try
            {               
                HttpWebRequest request = CreateHttpWebRequest(requestUriString);
                if (request == null)
                {
                    throw new Exception("CreateHttpWebRequest failed");
                }

                try
                {
                      GetHttpWebResponse(request, ref responseAsJson);
                }
                catch(WebException wex)
                {
                    // Only a secure-channel failure triggers the retry; if the retry throws a
                    // WebException too, it leaves this inner catch and is handled by the outer
                    // one.
                    if (wex.Status == WebExceptionStatus.SecureChannelFailure)
                    {
                        //switch protocol and try again..
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
                        request = CreateHttpWebRequest(requestUriString);
                        GetHttpWebResponse(request, ref responseAsJson);
                    }
                    else
                    {
                        // Other web errors are handled here, while the outer catch deals with
                        // failures from request creation or from the retry.
                        HandleWebException(wex, String.Format("{0}::{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name), ref responseAsJson);
                    }
                }               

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
            finally
            {
                // Runs on success and on every caught failure, so the forced TLS setting never
                // stays in effect after the call.
                ServicePointManager.SecurityProtocol = protocolCache;
            }
           
            stopWatch.Stop();
            Log.Debug(String.Format("request execution time: {0} ms", stopWatch.ElapsedMilliseconds));
            Log.TraceExit();
        }

        /// <summary>
        /// The method is set to GET explicitly, and the common settings are applied after the
        /// content type.
        /// </summary>
        protected override HttpWebRequest CreateHttpWebRequest(string requestUriString)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);

            httpWebRequest.Proxy = imWebRequest.GetSystemWebProxy();
            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "application/json; charset=utf8";
            ApplyCommonRequestSettings(httpWebRequest);

            return httpWebRequest;
        }
    }
}

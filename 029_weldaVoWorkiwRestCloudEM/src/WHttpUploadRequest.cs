/*
 * Sends a multipart upload of a local file together with JSON input, and reports the outcome
 * through LastReturnCode, LastException and the ref response string instead of throwing. The
 * method checks the token, builds the request through the overridable CreateHttpWebRequest, sets
 * the multipart content type and hands the rest to HttpUpload, timing the whole call for the debug
 * log.
 */
using System;
using System.Net;
using System.Reflection;

using weldaVo.Utilities;


namespace weldaVo.Work.iwRestCloudEM
{
    public class WHttpUploadRequest : WHttpWriteRequest
    {
        public virtual void Upload(string requestUriString, string localFilePath, string inputJsonString, ref string responseAsJson)
        {
            Log.TraceEnter();
            Log.Debug(String.Format("upload request: {0}{1}", requestUriString, String.IsNullOrEmpty(OpId) ? "" : ", op-id: " + OpId));
            Log.Debug("input: " + GetFormattedJsonString(inputJsonString));

            LastReturnCode = 0;
            // Without a valid token the method stops before any network work and reports 401, so a
            // caller checking the return code sees it as an authorization failure.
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
                // Under multipart/form-data rules, the separators between body parts must use this
                // same boundary string, so it has to match whatever HttpUpload writes.
                request.ContentType = "multipart/form-data; boundary=----------e782bfb09c444ec0af47af8ceac32fb1";
                
                HttpUpload(request, localFilePath, inputJsonString, ref responseAsJson);
            }
            catch (WebException webex)
            {
                HandleWebException(webex, String.Format("{0}::{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name), ref responseAsJson);
            }
            catch (AggregateException aggex) when (aggex.InnerException is WebException)
            {
                WebException webex = (WebException)aggex.InnerException;
                HandleWebException(webex, String.Format("{0}::{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name), ref responseAsJson);
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Error, ex, String.Format("{0}::{1}", MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name));
                responseAsJson = ex.Message;
                LastReturnCode = 1;
                LastException = ex;
            }

            // The catches do not rethrow, so the time is logged on failure too, though not after
            // the early token return.
            stopWatch.Stop();
            Log.Debug(String.Format("request execution time: {0} ms", stopWatch.ElapsedMilliseconds));
            Log.TraceExit();
        }
    }
}

/*
 * Builds a request that does not follow redirects and reads only the status code and the Location
 * header of the reply, exposing that header as RedirectUrl; the response body is never read.
 */
using System.Net;
using System.IO;

using weldaVo.Utilities;

namespace weldaVo.Work.iwRestCloudEM
{
    public class WHttpWebExtensionAuthorizeRequest : WHttpGetRequest
    {
        public string RedirectUrl { get; private set; }

        protected override HttpWebRequest CreateHttpWebRequest(string requestUriString)
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestUriString);

            httpWebRequest.Proxy = imWebRequest.GetSystemWebProxy();
            // Here the auth token goes in a cookie, not a header, and only when AuthTokenRequired
            // is set.
            if (AuthTokenRequired)
            {
                AddCookie(httpWebRequest, new Cookie("imUserDesktopIdentity", AuthToken));
            }
            httpWebRequest.ContentType = "application/json; charset=utf8";
            ApplyCommonRequestSettings(httpWebRequest);
            // This is set last, after the common settings, so that a 3xx reply comes back as the
            // response itself, which is what lets its Location header be read.
            httpWebRequest.AllowAutoRedirect = false;            
            
            return httpWebRequest;
        }

        protected override void GetHttpWebResponse(HttpWebRequest request, ref string responseAsJson, bool async = false)
        {
            using (HttpWebResponse response = GetWebResponse(request, async))
            {
                // A null response gives code 1 and leaves RedirectUrl as the previous call left
                // it.
                if (response == null)
                {
                    LastReturnCode = 1;
                    Log.Error("request.GetResponse() is null");
                    return;
                }
                // A reply without Location yields null; responseAsJson is not touched in either
                // case.
                RedirectUrl = response.Headers["Location"]?.ToString();
                LastReturnCode = (int)response.StatusCode;
            }
        }
    }
}

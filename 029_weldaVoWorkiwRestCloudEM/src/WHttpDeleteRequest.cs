using System.Net;

namespace weldaVo.Work.iwRestCloudEM
{
    /// <summary>
    /// DELETE request: the GET request with the other verb.
    /// </summary>
    public class WHttpDeleteRequest : WHttpWebRequest
    {
        protected override HttpWebRequest CreateHttpWebRequest(string requestUriString)
        {
            HttpWebRequest httpWebRequest = base.CreateHttpWebRequest(requestUriString);
            httpWebRequest.Method = "DELETE";
            return httpWebRequest;
        }
    }
}

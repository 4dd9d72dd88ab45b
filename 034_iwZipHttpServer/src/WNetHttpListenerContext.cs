using System.Net;

namespace iwZipHttpServer
{
    /// <summary>
    /// IHttpListenerContext over a System.Net.HttpListener context.
    /// </summary>
    public class WNetHttpListenerContext : IHttpListenerContext
    {
        /// <summary>
        /// Request and response are wrapped once here, so every access gives back the same wrapper
        /// objects.
        /// </summary>
        public WNetHttpListenerContext(HttpListenerContext context)
        {
            Request = new WNetHttpListenerRequest(context.Request);
            Response = new WNetHttpListenerResponse(context.Response);
        }

        public IHttpListenerRequest Request { get; }
        public IHttpListenerResponse Response { get; }
    }
}

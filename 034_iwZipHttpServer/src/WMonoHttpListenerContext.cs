namespace iwZipHttpServer
{
    /// <summary>
    /// IHttpListenerContext over a Mono.Net.HttpListener context.
    /// </summary>
    public class WMonoHttpListenerContext : IHttpListenerContext
    {
        /// <summary>
        /// Request and response are wrapped once here, so every access gives back the same wrapper
        /// objects.
        /// </summary>
        public WMonoHttpListenerContext(Mono.Net.HttpListenerContext context)
        {
            Request = new WNetHttpListenerRequest(context.Request);
            Response = new WNetHttpListenerResponse(context.Response);
        }

        public IHttpListenerRequest Request { get; }
        public IHttpListenerResponse Response { get; }
    }
}

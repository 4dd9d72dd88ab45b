namespace iwZipHttpServer
{
    /// <summary>
    /// One received request and its response.
    /// </summary>
    public interface IHttpListenerContext
    {
        IHttpListenerRequest Request { get; }
        IHttpListenerResponse Response { get; }
    }
}

namespace iwZipHttpServer
{
    /// <summary>
    /// Answers the requests whose path (after the host, without the leading '/') it recognises.
    /// </summary>
    public interface IResponseHandler
    {
        bool IsHandledCall(string filename);
        bool ProcessRequest(string filename, IHttpListenerContext context);
    }
}

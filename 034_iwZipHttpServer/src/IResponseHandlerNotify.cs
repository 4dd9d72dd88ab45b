namespace iwZipHttpServer
{
    /// <summary>
    /// A handler that asks the server's owner to do work for a request.
    /// </summary>
    public interface IResponseHandlerNotify
    {
        event WHttpServerRequestEventHandler Request;
    }
}

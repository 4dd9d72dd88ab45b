namespace iwZipHttpServer
{
    /// <summary>
    /// A server that passes its handlers' requests (launch an iwl, task status, REST SDK) to its owner.
    /// </summary>
    public interface IHttpServerNotify
    {
        event WHttpServerRequestEventHandler Request;
    }
}

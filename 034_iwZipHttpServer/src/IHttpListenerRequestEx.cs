using System.Net;

namespace iwZipHttpServer
{
    /// <summary>
    /// A request that also tells both ends of its TCP connection, so the calling process can be found.
    /// </summary>
    public interface IHttpListenerRequestEx : IHttpListenerRequest
    {
        IPEndPoint RemoteEndPoint { get; }
        IPEndPoint LocalEndPoint { get; }
    }
}

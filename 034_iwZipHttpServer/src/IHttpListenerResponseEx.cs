using System.Text;

namespace iwZipHttpServer
{
    /// <summary>
    /// A response whose text encoding can be set.
    /// </summary>
    public interface IHttpListenerResponseEx : IHttpListenerResponse
    {
        Encoding ContentEncoding { get; set; }
    }
}

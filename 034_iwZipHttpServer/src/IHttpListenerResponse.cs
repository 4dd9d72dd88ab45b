using System.IO;

namespace iwZipHttpServer
{
    /// <summary>
    /// The parts of a response the handlers write.
    /// </summary>
    public interface IHttpListenerResponse
    {
        int StatusCode { get; set; }
        string ContentType { get; set; }
        long ContentLength64 { get; set; }
        Stream OutputStream { get; }
        void AddHeader(string name, string value);
        void AppendHeader(string name, string value);
        void Redirect(string url);
    }
}

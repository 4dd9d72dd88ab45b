using System;
using System.Collections.Specialized;
using System.IO;

namespace iwZipHttpServer
{
    /// <summary>
    /// The parts of a received request the handlers read.
    /// </summary>
    public interface IHttpListenerRequest
    {
        NameValueCollection Headers { get; }
        string HttpMethod { get; }
        NameValueCollection QueryString { get; }
        Stream InputStream { get; }
        bool IsLocal { get; }
        string RemoteEndPointAddress { get; }
        Uri Url { get; }
    }
}

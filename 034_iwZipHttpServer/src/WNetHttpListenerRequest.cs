using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace iwZipHttpServer
{
    /// <summary>
    /// IHttpListenerRequestEx over a System.Net request (also what the Mono.Net listener hands out).
    /// </summary>
    public class WNetHttpListenerRequest : IHttpListenerRequestEx
    {
        private readonly HttpListenerRequest _request;

        public WNetHttpListenerRequest(HttpListenerRequest request)
        {
            _request = request;
        }

        public NameValueCollection Headers => _request.Headers;
        public string HttpMethod => _request.HttpMethod;
        public NameValueCollection QueryString => _request.QueryString;
        public Stream InputStream => _request.InputStream;
        public bool IsLocal => _request.IsLocal;
        /// <summary>
        /// This is empty rather than null when the request has no remote endpoint, so callers can
        /// log or compare it directly.
        /// </summary>
        public string RemoteEndPointAddress => _request.RemoteEndPoint?.Address.ToString() ?? string.Empty;
        public Uri Url => _request.Url;
        /// <summary>
        /// Unlike RemoteEndPointAddress, this can be null.
        /// </summary>
        public IPEndPoint RemoteEndPoint => _request.RemoteEndPoint;
        public IPEndPoint LocalEndPoint => _request.LocalEndPoint;
    }
}

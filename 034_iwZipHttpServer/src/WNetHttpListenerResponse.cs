using System.IO;
using System.Net;
using System.Text;

namespace iwZipHttpServer
{
    /// <summary>
    /// IHttpListenerResponseEx over a System.Net response (also what the Mono.Net listener hands out).
    /// </summary>
    public class WNetHttpListenerResponse : IHttpListenerResponseEx
    {
        private readonly HttpListenerResponse _response;

        public WNetHttpListenerResponse(HttpListenerResponse response)
        {
            _response = response;
        }

        public int StatusCode
        {
            get { return _response.StatusCode; }
            set { _response.StatusCode = value; }
        }

        public string ContentType
        {
            get { return _response.ContentType; }
            set { _response.ContentType = value; }
        }

        /// <summary>
        /// It must be set before anything is written to OutputStream for the length to be sent.
        /// </summary>
        public long ContentLength64
        {
            get { return _response.ContentLength64; }
            set { _response.ContentLength64 = value; }
        }

        public Encoding ContentEncoding
        {
            get { return _response.ContentEncoding; }
            set { _response.ContentEncoding = value; }
        }

        public Stream OutputStream => _response.OutputStream;

        /// <summary>
        /// This sets the header and replaces any earlier value of that name.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            _response.AddHeader(name, value);
        }

        /// <summary>
        /// This adds a value to any the header already has.
        /// </summary>
        public void AppendHeader(string name, string value)
        {
            _response.AppendHeader(name, value);
        }

        /// <summary>
        /// This sets the redirect status and the Location header; the response still has to be
        /// closed.
        /// </summary>
        public void Redirect(string url)
        {
            _response.Redirect(url);
        }
    }
}

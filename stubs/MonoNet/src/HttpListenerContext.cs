// Stand-in for Mono.Net.HttpListenerContext: the request and response are System.Net's own, which
// carry every member the callers use (URL, headers, end points, body; status, headers, body).
namespace Mono.Net
{
    /// <summary>
    /// One request received by <see cref="HttpListener"/> and the response to it.
    /// </summary>
    public sealed class HttpListenerContext
    {
        private readonly System.Net.HttpListenerContext _context;

        internal HttpListenerContext(System.Net.HttpListenerContext context)
        {
            _context = context;
        }

        public System.Net.HttpListenerRequest Request
        {
            get { return _context.Request; }
        }

        public System.Net.HttpListenerResponse Response
        {
            get { return _context.Response; }
        }
    }
}

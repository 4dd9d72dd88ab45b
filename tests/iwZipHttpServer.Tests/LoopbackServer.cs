using System;
using System.Net.Http;
using System.Text;
using iwZipHttpServer;
using weldaVo.iwObjects;

namespace iwZipHttpServer.Tests
{
    /// <summary>
    /// The loopback server as the background link service starts it: a free port from
    /// TcpPortSniffer, HttpServerFactory with the iwl server type on http://127.0.0.1, and a
    /// subscriber to its requests (set per test).
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        public const string Collection = "loopback server";
        public int Port { get; }
        public IHttpServer Server { get; }
        public Action<WHttpServerRequestEventArgs> OnRequest { get; set; } = e => { };
        private readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false });

        public LoopbackServer()
        {
            Port = new TcpPortSniffer().GetAvailablePort(17872, 22871);
            Server = HttpServerFactory.GetInstance(HttpServerType.IWLServer, "http://127.0.0.1", Port);
            ((IHttpServerNotify)Server).Request += (sender, e) => OnRequest(e);
        }

        public HttpResponseMessage Send(string method, string path, string origin = null, string body = null, string accept = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), "http://127.0.0.1:" + Port + "/" + path);
            if (origin != null)
            {
                request.Headers.Add("Origin", origin);
            }
            if (accept != null)
            {
                request.Headers.Add("Accept", accept);
            }
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            return _client.SendAsync(request).Result;
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        public void Dispose()
        {
            _client.Dispose();
            Server.Stop();
            Server.Dispose();
        }
    }

    /// <summary>One server for all the tests: they share its port and the static origin settings.</summary>
    [Xunit.CollectionDefinition(LoopbackServer.Collection)]
    public class LoopbackServerCollection : Xunit.ICollectionFixture<LoopbackServer>
    {
    }
}

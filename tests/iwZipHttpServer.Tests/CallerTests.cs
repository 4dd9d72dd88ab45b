using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using iwZipHttpServer;
using weldaVo.iwObjects;
using Xunit;

namespace iwZipHttpServer.Tests
{
    /// <summary>
    /// The caller check: a request is served only when the process at the other end of its TCP
    /// connection is found; the port checks the background service's monitor relies on.
    /// </summary>
    [Collection(LoopbackServer.Collection)]
    public class CallerTests
    {
        private readonly LoopbackServer _server;

        public CallerTests(LoopbackServer server)
        {
            _server = server;
        }

        [Fact]
        public void RequestFromAConnectionWithNoProcessIsRefusedEmpty()
        {
            // A port reported free has no listener and no connection, so no process owns this
            // remote end.
            int freePort = new TcpPortSniffer().GetAvailablePort(40000, 41000);
            var context = new Context(new IPEndPoint(IPAddress.Loopback, freePort), new IPEndPoint(IPAddress.Loopback, _server.Port));

            // The handler is called with the fake context, with no socket behind it.
            new iwIWLResponseHandler().ProcessRequest("ping", context);

            Assert.Equal(404, context.Response.StatusCode);
            Assert.Equal(0, ((MemoryStream)context.Response.OutputStream).ToArray().Length);
            // The ping answer in RouteTests carries "*" here; a refused caller gets no
            // Access-Control-Allow-Origin at all.
            Assert.Null(((Response)context.Response).Headers["Access-Control-Allow-Origin"]);
        }

        [Fact]
        public void ConnectionsAndListenersAreFoundWithTheirProcess()
        {
            var sniffer = new TcpPortSniffer();
            int self = Process.GetCurrentProcess().Id;

            // The fixture's server runs in this process, so its listening port belongs to this
            // process id.
            Assert.True(sniffer.IsPortInUseByProc(self, _server.Port));
            Assert.False(sniffer.IsPortInUseByProc(self + 100000, _server.Port));
            // A range holding only the taken server port has no free port, which GetAvailablePort
            // gives as 0.
            Assert.Equal(0, sniffer.GetAvailablePort(_server.Port, _server.Port));
            Assert.Contains(Tuple.Create(self, _server.Port), sniffer.GetListenersOnAddress(0x0100007Fu));

            using (var client = new TcpClient("127.0.0.1", _server.Port))
            {
                // The client's local port tells this connection apart from any other connection to
                // the server.
                int clientPort = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                Assert.Equal(self, sniffer.GetConnectedProcOnPort(clientPort, _server.Port, 0x0100007Fu));
                // The same client port with the wrong server port matches no connection and gives
                // 0.
                Assert.Equal(0, sniffer.GetConnectedProcOnPort(clientPort, _server.Port + 1, 0x0100007Fu));
            }
        }

        private class Context : IHttpListenerContext
        {
            public Context(IPEndPoint remote, IPEndPoint local)
            {
                // The Url uses the local port so the request looks addressed to the server it came
                // in on.
                Request = new Request { RemoteEndPoint = remote, LocalEndPoint = local, Url = new Uri("http://127.0.0.1:" + local.Port + "/ping") };
            }

            public IHttpListenerRequest Request { get; }
            public IHttpListenerResponse Response { get; } = new Response();
        }

        private class Request : IHttpListenerRequestEx
        {
            public NameValueCollection Headers { get; } = new NameValueCollection();
            public string HttpMethod => "GET";
            public NameValueCollection QueryString { get; } = new NameValueCollection();
            public Stream InputStream => Stream.Null;
            public bool IsLocal => true;
            public string RemoteEndPointAddress => RemoteEndPoint.Address.ToString();
            public Uri Url { get; set; }
            public IPEndPoint RemoteEndPoint { get; set; }
            public IPEndPoint LocalEndPoint { get; set; }
        }

        private class Response : IHttpListenerResponseEx
        {
            public NameValueCollection Headers { get; } = new NameValueCollection();
            /// <summary>
            /// Defaults to 200, so a 404 can only come from the handler setting it.
            /// </summary>
            public int StatusCode { get; set; } = 200;
            public string ContentType { get; set; }
            public long ContentLength64 { get; set; }
            public Encoding ContentEncoding { get; set; }
            public Stream OutputStream { get; } = new MemoryStream();
            public void AddHeader(string name, string value) => Headers.Set(name, value);
            /// <summary>
            /// AddHeader replaces a header's value while AppendHeader adds another value beside it.
            /// </summary>
            public void AppendHeader(string name, string value) => Headers.Add(name, value);
            public void Redirect(string url) => Headers.Set("Location", url);
        }
    }
}

using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using iwZipHttpServer;
using weldaVo.iwObjects;
using Xunit;

namespace iwZipHttpServer.Tests
{
    /// <summary>
    /// The offline drive handler over HTTP on 127.0.0.1 (behind the Mono listener: Mono's
    /// HttpListener has no TimeoutManager for the .NET one), with the local drive service played
    /// by a listener on its fixed address.
    /// </summary>
    public class DriveRouteTests
    {
        private const string Answer = "{\"data\":[{\"id\":\"DB1!1\",\"name\":\"Example Matter\"}]}";

        [Fact]
        public void SearchWithoutALibraryIsAnsweredByTheDrive()
        {
            // The listener task and the test thread both touch this list, so each access takes a
            // lock on it.
            var asked = new List<string>();
            var drive = new HttpListener();
            drive.Prefixes.Add("http://127.0.0.1:8010/");
            drive.Start();
            Task.Run(() =>
            {
                while (drive.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        // GetContext blocks until a request arrives. drive.Close in the finally
                        // block makes it throw, which ends the loop.
                        context = drive.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        break;
                    }
                    lock (asked)
                    {
                        asked.Add(context.Request.RawUrl);
                    }
                    byte[] body = Encoding.UTF8.GetBytes(Answer);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });

            int port = new TcpPortSniffer().GetAvailablePort(17872, 22871);
            IHttpServer server = new global::iwZipHttpServer.iwZipHttpServer(new IResponseHandler[] { new iwDriveResponseHandler() }, new WMonoHttpListener(), "http://127.0.0.1", port, false);
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
                {
                    foreach (string kind in new[] { "workspaces", "documents" })
                    {
                        HttpResponseMessage response = client.GetAsync("http://127.0.0.1:" + port + "/work/api/v2/customers/1/" + kind + "/search?name=Plan").Result;
                        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                        Assert.Equal(Answer, response.Content.ReadAsStringAsync().Result);
                    }
                }
                // The drive sees each path without "/work". For example,
                // /work/api/v2/customers/1/workspaces/search?name=Plan arrives as
                // /api/v2/customers/1/workspaces/search?name=Plan. The two paths arrive in the
                // order the searches were sent.
                Assert.Equal(new[] { "/api/v2/customers/1/workspaces/search?name=Plan", "/api/v2/customers/1/documents/search?name=Plan" }, asked);
            }
            finally
            {
                server.Stop();
                server.Dispose();
                drive.Close();
            }
        }
    }
}

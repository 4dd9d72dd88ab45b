/*
 * Sends real HTTP to the shared LoopbackServer and checks each route's status, headers and JSON.
 * The server raises a Request event per request; the OnRequest hook plays the background service,
 * setting context values, marking the event handled and recording it in _raised. The constructor
 * turns on origin checking with one allowed origin, and Dispose turns it off, because these
 * settings are static and shared with every test of the collection. xUnit makes a new instance per
 * test, so each test starts with the default recording hook and can replace it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using iwZipHttpServer;
using Newtonsoft.Json.Linq;
using weldaVo.iwObjects;
using Xunit;

namespace iwZipHttpServer.Tests
{
    /// <summary>
    /// Each route of the iwl server over HTTP on 127.0.0.1, with its refusals: origins outside the
    /// allowed list, callers whose process cannot be found, paths no handler knows.
    /// </summary>
    [Collection(LoopbackServer.Collection)]
    public class RouteTests : System.IDisposable
    {
        /// <summary>
        /// The only listed origin; the iwl launch routes are served only when the request carries
        /// it.
        /// </summary>
        private const string Allowed = "https://portal.example";
        private readonly LoopbackServer _server;
        /// <summary>
        /// Event arguments the hooks record, so a test can check what reached the service, or that
        /// nothing did.
        /// </summary>
        private readonly List<WHttpServerRequestEventArgs> _raised = new List<WHttpServerRequestEventArgs>();

        public RouteTests(LoopbackServer server)
        {
            _server = server;
            // The fixture outlives each test, so a hook left by an earlier test is replaced here.
            _server.OnRequest = e => _raised.Add(e);
            ConfigParameters.RestrictOriginsToRegisteredServers = true;
            // Cleared first so the list holds just this one origin.
            ConfigParameters.AllowedOrigins.Clear();
            ConfigParameters.AllowedOrigins.Add(Allowed);
        }

        public void Dispose()
        {
            // Restores the static settings so the other test classes in the collection see no
            // origin check.
            ConfigParameters.RestrictOriginsToRegisteredServers = false;
            ConfigParameters.AllowedOrigins.Clear();
        }

        private static JObject Json(HttpResponseMessage response)
        {
            return JObject.Parse(LoopbackServer.Text(response));
        }

        [Fact]
        public void PingAnswersVersionActionsAndCapabilities()
        {
            // Sent with no Origin header; ping still answers, with "*" as the allowed origin.
            HttpResponseMessage response = _server.Send("GET", "ping");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            JObject data = (JObject)Json(response)["data"];
            Assert.Equal("OK", (string)data["response"]);
            // The version reported is the assembly version of the server library itself.
            Assert.Equal(typeof(HttpServerFactory).Assembly.GetName().Version.ToString(), (string)data["version"]);
            Assert.Equal("weldaVo.iwCommands.WShellFileOpenCmd", (string)data["actions"]["open"]["command"]);
            Assert.True((bool)data["capabilities"]["document-statuses"]["enabled"]);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public void TaskStatusComesFromTheServiceAsJsonOrEventStream()
        {
            // Answers only CheckTaskStatus for cookie "42"; any other id is left unhandled, which
            // the server turns into a 404 further down.
            _server.OnRequest = e =>
            {
                var context = ((WHttpServerIwlRequestEventArgs)e).Context;
                if (e.RequestType == EHttpServerRequest.CheckTaskStatus && (string)context.ObjectByName("weldaVo.TaskCookie") == "42")
                {
                    // Executing becomes is_running true with result 0 in the answer.
                    context.Add("weldaVo.TaskStatus", (int)WTaskStatus.Executing);
                    context.Add("weldaVo.ExtendedData", "{\"step\":2}");
                    e.Handled = true;
                }
            };

            JObject json = Json(_server.Send("GET", "task?id=42"));
            Assert.True((bool)json["data"]["status"]["is_running"]);
            Assert.Equal(0, (int)json["data"]["status"]["result"]);
            // The extended data string is parsed and returned as an object under extended_data,
            // beside data.
            Assert.Equal(2, (int)json["extended_data"]["step"]);

            // Asking for text/event-stream gives the same status as a "data: " event line instead
            // of plain JSON.
            HttpResponseMessage stream = _server.Send("GET", "task?id=42", accept: "text/event-stream");
            Assert.Equal("text/event-stream", stream.Content.Headers.ContentType.MediaType);
            Assert.StartsWith("data: { \"data\":{ \"status\": { \"is_running\":true, \"result\":0 }}}", LoopbackServer.Text(stream));

            Assert.Equal(HttpStatusCode.NotFound, _server.Send("GET", "task?id=7").StatusCode);
            // A task request with no id at all is not found either.
            Assert.Equal(HttpStatusCode.NotFound, _server.Send("GET", "task").StatusCode);
        }

        [Fact]
        public void DocumentStatusesAnswerEachDocumentWithoutALocalCopyAsUnknown()
        {
            // The second document has no document_number or version; neither has a local copy, so
            // each must come back with is_status_known false.
            string body = "{\"documents\":[{\"database\":\"DB1\",\"id\":\"DB1!5.1\",\"wstype\":\"document\",\"document_number\":5,\"version\":1}," +
                "{\"database\":\"DB1\",\"id\":\"DB1!9.1\",\"wstype\":\"email\"}]}";

            JObject json = Json(_server.Send("POST", "document_statuses", body: body));

            JArray statuses = (JArray)json["data"]["statuses"];
            Assert.Equal(new[] { "DB1!5.1", "DB1!9.1" }, statuses.Select(s => (string)s["id"]));
            Assert.Equal(new[] { "document", "email" }, statuses.Select(s => (string)s["wstype"]));
            Assert.All(statuses, s => Assert.Equal("DB1", (string)s["database"]));
            Assert.All(statuses, s => Assert.False((bool)s["status"]["is_status_known"]));
            // A body without a documents array is answered 404.
            Assert.Equal(HttpStatusCode.NotFound, _server.Send("POST", "document_statuses", body: "{}").StatusCode);
        }

        [Fact]
        public void PostedIwlGoesToTheServiceWithItsBodyAndAnswersItsTask()
        {
            // The cookie put in the context comes back to the caller as task_id; the hook records
            // itself since it replaces the default one.
            _server.OnRequest = e =>
            {
                ((WHttpServerIwlRequestEventArgs)e).Context.Add("weldaVo.TaskCookie", "1001");
                e.Handled = true;
                _raised.Add(e);
            };
            string iwl = "{\"Server\":\"https://dms.example\",\"Verb\":\"WShellFileOpenCmd\"}";

            // Sent from the allowed origin, the raw iwl JSON as the body.
            JObject json = Json(_server.Send("POST", "iwl", Allowed, iwl));

            Assert.Equal("OK", (string)json["data"]["response"]);
            Assert.Equal("1001", (string)json["data"]["task_id"]);
            var raised = (WHttpServerIwlRequestEventArgs)_raised.Single();
            Assert.Equal(EHttpServerRequest.LaunchPostIWL, raised.RequestType);
            // The body reaches the service unchanged under weldaVo.iwl.Body.
            Assert.Equal(iwl, raised.Context.ObjectByName("weldaVo.iwl.Body"));
        }

        [Fact]
        public void IwlLinkInThePathIsDecodedAndGoesToTheService()
        {
            _server.OnRequest = e =>
            {
                ((WHttpServerIwlRequestEventArgs)e).Context.Add("weldaVo.TaskCookie", "1002");
                e.Handled = true;
                _raised.Add(e);
            };

            // The iwl link is percent-encoded into the path; the service must get it decoded,
            // under weldaVo.iwl, as a LaunchIWL request.
            JObject json = Json(_server.Send("GET", "iwl/iwl%3Adms%3Ddms.example%26lib%3DDB1%26num%3D5%26verb%3DWShellFileOpenCmd", Allowed));

            Assert.Equal("1002", (string)json["data"]["task_id"]);
            var raised = (WHttpServerIwlRequestEventArgs)_raised.Single();
            Assert.Equal(EHttpServerRequest.LaunchIWL, raised.RequestType);
            Assert.Equal("iwl:dms=dms.example&lib=DB1&num=5&verb=WShellFileOpenCmd", raised.Context.ObjectByName("weldaVo.iwl"));
        }

        [Fact]
        public void RestSdkRequestCarriesTheCallingProcessAndAnswersTheServiceStatus()
        {
            // The hook reads this local at each request, so changing it between the two sends
            // changes the second answer.
            HttpStatusCode answer = HttpStatusCode.OK;
            _server.OnRequest = e =>
            {
                ((WHttpServerRestSdkRequestEventArgs)e).ReturnCode = answer;
                e.Handled = true;
                _raised.Add(e);
            };
            string body = "{\"file_path\":\"/tmp/a.docx\"}";

            // REST SDK routes are served without an Origin header.
            HttpResponseMessage ok = _server.Send("POST", "api/file/save-sync", body: body);
            answer = HttpStatusCode.BadRequest;
            HttpResponseMessage refused = _server.Send("POST", "api/file/resume-monitor", body: body);

            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            // With no Response set by the service, the body is an empty JSON object.
            Assert.Equal("{}", LoopbackServer.Text(ok));
            Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
            var first = (WHttpServerRestSdkRequestEventArgs)_raised[0];
            Assert.Equal(EHttpServerRequest.RestSdk, first.RequestType);
            Assert.Equal("api/file/save-sync", first.HttpEndPoint);
            Assert.Equal("POST", first.HttpMethod);
            Assert.Equal(body, first.HttpBody);
            // HttpClient runs in this process, so the caller found through the TCP connection is
            // this test process, by id and name.
            Assert.Equal(Process.GetCurrentProcess().Id, first.RemoteEndPointProcessId);
            Assert.Equal(Process.GetCurrentProcess().ProcessName, first.RemoteEndPointProcessName);
        }

        [Fact]
        public void RestSdkAnswerCarriesTheServiceResponse()
        {
            _server.OnRequest = e =>
            {
                ((WHttpServerRestSdkRequestEventArgs)e).ReturnCode = HttpStatusCode.OK;
                ((WHttpServerRestSdkRequestEventArgs)e).Response = "{\"saved\":true}";
                e.Handled = true;
            };
            // A Response string set by the service is returned as the body verbatim.
            Assert.Equal("{\"saved\":true}", LoopbackServer.Text(_server.Send("POST", "api/file/save-sync", body: "{}")));
        }

        [Fact]
        public void AuthCompleteShowsTheLocalizedPage()
        {
            HttpResponseMessage response = _server.Send("GET", "auth-complete");

            Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            string page = LoopbackServer.Text(response);
            Assert.Contains("Authentication succeeded.", page);
            Assert.Contains("You can close this window.", page);
            // No '%' may be left in the page, so any %-marked placeholder in its text has to have
            // been filled.
            Assert.DoesNotContain("%", page);
        }

        [Fact]
        public void PreflightFromAnAllowedOriginGrantsMethodsAndPrivateNetwork()
        {
            // A preflight from the listed origin for the iwl route.
            HttpResponseMessage response = _server.Send("OPTIONS", "iwl", Allowed);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("true", response.Headers.GetValues("Access-Control-Allow-Private-Network").Single());
            // The methods may arrive as one comma-separated value or as several values, so both
            // forms are split and trimmed.
            string[] methods = response.Headers.GetValues("Access-Control-Allow-Methods").SelectMany(v => v.Split(',')).Select(v => v.Trim()).ToArray();
            Assert.Contains("POST", methods);
            Assert.Contains("OPTIONS", methods);
            Assert.Equal("*", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public void DisallowedOriginIsRefusedAndNothingIsLaunched()
        {
            // Marks each event handled and records it, so any launch from a refused origin would
            // show up in _raised.
            _server.OnRequest = e => { e.Handled = true; _raised.Add(e); };
            const string other = "https://other.example";

            HttpResponseMessage preflight = _server.Send("OPTIONS", "iwl", other);
            Assert.Equal(HttpStatusCode.Forbidden, preflight.StatusCode);
            // The refusal also states false for private network access.
            Assert.Equal("false", preflight.Headers.GetValues("Access-Control-Allow-Private-Network").Single());
            // Launches from an unlisted origin are answered like an unknown path, not with 403.
            Assert.Equal(HttpStatusCode.NotFound, _server.Send("POST", "iwl", other, "{}").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, _server.Send("GET", "iwl/iwl:dms=dms.example&lib=DB1&num=5", other).StatusCode);
            // A launch with no Origin header at all is refused the same way.
            Assert.Equal(HttpStatusCode.NotFound, _server.Send("POST", "iwl", body: "{}").StatusCode);
            // None of the refused requests raised an event to the service.
            Assert.Empty(_raised);

            // A subdomain of a trusted host is allowed without being listed.
            Assert.Equal(HttpStatusCode.OK, _server.Send("OPTIONS", "iwl", "https://eu.docs-cloud.example").StatusCode);
        }

        [Fact]
        public void PathNoHandlerKnowsIsNotFound()
        {
            Assert.Equal(HttpStatusCode.NotFound, _server.Send("GET", "nothing/here").StatusCode);
            // A path under iwl/ that is not an iwl link matches no handler.
            Assert.Equal(HttpStatusCode.NotFound, _server.Send("GET", "iwl/other").StatusCode);
        }
    }
}

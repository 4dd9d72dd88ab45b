using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json.Linq;
using weldaVo.iwCommands.Tests;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace weldaVo.iwlBackground.Tests
{
    /// <summary>
    /// The background link service as its application context runs it: the loopback server on
    /// 127.0.0.1 runs posted and URL links against the document-server stand-in and reports their
    /// tasks, hands the REST SDK's file requests to the agent, restarts on an IPC request, and
    /// tells the agent about activities (or goes on when no agent runs).
    /// </summary>
    public class BackgroundServiceTests : IClassFixture<LinkStandIn>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture: it holds the host, library and
        /// server name and records the processes that opening a document starts.
        /// </summary>
        private readonly LinkStandIn _s;

        public BackgroundServiceTests(LinkStandIn stand)
        {
            _s = stand;
            // TakeStarted drains the record, so a later Assert.Single counts only starts made by
            // the current test.
            _s.TakeStarted();
        }

        /// <summary>The web client service manager, with its port and its restarts in view.</summary>
        private class Manager : WWebClientServiceManager
        {
            /// <summary>
            /// Exposes the protected ListeningPort, so tests can build URLs for whatever port the
            /// server bound.
            /// </summary>
            public int Port => ListeningPort;
            /// <summary>
            /// Read from the test thread while the restart may run on the pipe's thread, so it is
            /// only ever changed through Interlocked.
            /// </summary>
            public int Restarts;

            /// <summary>
            /// The count goes up only after the base restart returns, so a restart that throws is
            /// never counted.
            /// </summary>
            protected override void RestartHttpServer()
            {
                base.RestartHttpServer();
                Interlocked.Increment(ref Restarts);
            }
        }

        /// <summary>The agent's status report pipe, recording what it receives.</summary>
        private sealed class Agent : IDisposable
        {
            /// <summary>
            /// The service sends its activities to this pipe name, so an Agent must exist before
            /// the call that should be reported.
            /// </summary>
            private readonly WIPCServer _pipe = new WIPCServer("weldaVo Work status report service pipe");
            public readonly List<WIPCMessageBase> Received = new List<WIPCMessageBase>();

            public Agent()
            {
                // Received is locked in the handler so that messages raised at the same time are
                // not lost.
                _pipe.ReceivedMessage += m => { lock (Received) Received.Add(m); };
                _pipe.Start();
            }

            /// <summary>
            /// Stopping the pipe means a later test, or a later part of the same test, finds no
            /// agent.
            /// </summary>
            public void Dispose() => _pipe.Stop();
        }

        /// <summary>
        /// WebClient.UploadString posts by default, so a null body gives a GET and any other body
        /// gives a POST. A non-success status throws a WebException.
        /// </summary>
        private static string Call(string url, string body = null)
        {
            using (var web = new WebClient())
            {
                return body == null ? web.DownloadString(url) : web.UploadString(url, body);
            }
        }

        /// <summary>
        /// Unlike Call, this returns the status for error answers too: GetResponse throws a
        /// WebException that carries the HttpWebResponse, and the filter pulls the code from it.
        /// For example, a 405 comes back as 405 and not as an exception.
        /// </summary>
        private static int Status(string url, string method, string body = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            if (body != null)
            {
                // The body must be written before GetResponse. Disposing the writer closes the
                // request stream.
                using (var writer = new StreamWriter(request.GetRequestStream()))
                {
                    writer.Write(body);
                }
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse failed)
            {
                return (int)failed.StatusCode;
            }
        }

        /// <summary>Waits for the task of a launch answer to finish; its result (1 done, -1 failed).</summary>
        private static int TaskResult(string root, string launchAnswer)
        {
            // A launch answer carries the id of the task it started in data.task_id, and the task
            // endpoint is queried with that id.
            string task = (string)JObject.Parse(launchAnswer)["data"]["task_id"];
            // 200 polls of 100 ms each allow about 20 seconds before a TimeoutException.
            for (int i = 0; i < 200; i++)
            {
                JObject status = JObject.Parse(Call($"{root}task?id={task}"));
                if (!(bool)status["data"]["status"]["is_running"])
                {
                    return (int)status["data"]["status"]["result"];
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("task " + task);
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms intervals, then evaluates value once more and returns
        /// that result. A value that never appears comes back as null for the caller's assertion to
        /// catch.
        /// </summary>
        private static T WaitFor<T>(Func<T> value) where T : class
        {
            for (int i = 0; i < 100 && value() == null; i++)
            {
                Thread.Sleep(100);
            }
            return value();
        }

        [Fact]
        public void LoopbackServerRunsPostedAndUrlLinksAndReportsTheirTasks()
        {
            using (var manager = new Manager())
            {
                Assert.True(manager.Start());
                try
                {
                    // The manager must have bound a port within 17872 to 22871 inclusive.
                    Assert.InRange(manager.Port, 17872, 22871);
                    string root = $"http://127.0.0.1:{manager.Port}/";

                    // The posted form names the server, one selected item with id "library!1.1"
                    // and its database, and the verb to run.
                    string posted = Call(root + "iwl", $"{{\"server\":\"{_s.Host}\",\"selected\":[{{\"id\":\"{_s.Library}!1.1\",\"database\":\"{_s.Library}\"}}],\"verb\":\"WProtectedFileOpenCmd\"}}");
                    Assert.Equal(1, TaskResult(root, posted));
                    // Opening starts exactly one process, whose argument is the local path.
                    // WDocumentManager maps that path back to document 1, version 1.
                    string path = Assert.Single(_s.TakeStarted());
                    Assert.Equal(_s.Library + "!1.1", WDocumentManager.GetWObjectFromPath(path).ID);

                    // The URL form puts the whole link after /iwl/. A download finishes with
                    // result 1 but starts no process.
                    string linked = Call($"{root}iwl/iwl:dms={_s.Host}&lib={_s.Library}&num=5&ver=1&verb=WFileDownloadCmd");
                    Assert.Equal(1, TaskResult(root, linked));
                    Assert.Empty(_s.TakeStarted());

                    // An unknown verb, document number 99 and a posted link with no selected item
                    // each end in task result -1, and none of them starts a process.
                    Assert.Equal(-1, TaskResult(root, Call($"{root}iwl/iwl:dms={_s.Host}&lib={_s.Library}&num=1&ver=1&verb=WNoSuchCmd")));
                    Assert.Equal(-1, TaskResult(root, Call($"{root}iwl/iwl:dms={_s.Host}&lib={_s.Library}&num=99&ver=1")));
                    Assert.Equal(-1, TaskResult(root, Call(root + "iwl", $"{{\"server\":\"{_s.Host}\",\"verb\":\"WProtectedFileOpenCmd\"}}")));
                    Assert.Empty(_s.TakeStarted());
                }
                finally
                {
                    // The server is stopped in finally so that its port and pipe are freed even
                    // when an assertion fails.
                    manager.Stop();
                }
            }
        }

        [Fact]
        public void FinishedTasksAreForgottenOnceQueried()
        {
            // Here the link service is called directly instead of through HTTP.
            ILinkService service = WLinkService.CreateInstance();
            var launch = new weldaVo.iwObjects.WContextItems();
            launch.Add("weldaVo.iwl", $"iwl:dms={_s.Host}&lib={_s.Library}&num=1&ver=1&verb=WGetAvailableServers");
            // ExecuteLink writes a TaskCookie into the same launch items; Query reads it back from
            // there.
            Assert.True(service.ExecuteLink(EWorkLinkType.Iwl, launch));

            // Each query copies the cookie into fresh items. It returns null when
            // CheckExecutionStatus no longer knows the task.
            IWContextItems Query()
            {
                var query = new weldaVo.iwObjects.WContextItems();
                query.Add("weldaVo.TaskCookie", launch.ObjectByName("weldaVo.TaskCookie"));
                return service.CheckExecutionStatus(query) ? query : null;
            }
            IWContextItems done = Query();
            // A TaskStatus of 0 means the task is still running. Polling stops after 100 tries of
            // 100 ms each.
            for (int i = 0; i < 100 && (int)done.ObjectByName("weldaVo.TaskStatus") == 0; i++)
            {
                Thread.Sleep(100);
                done = Query();
            }
            Assert.Equal(1, done.ObjectByName("weldaVo.TaskStatus"));
            // The ExtendedData of the finished task must contain the fixture's server name,
            // ignoring case.
            Assert.Contains(_s.ServerName, (string)done.ObjectByName("weldaVo.ExtendedData"), StringComparison.OrdinalIgnoreCase);
            // Once a finished status has been read, a second query for the same cookie fails.
            Assert.Null(Query());
        }

        [Fact]
        public void UnknownServerIsReportedToTheAgentAndNeedsNoAgent()
        {
            // With no agent listening, an unknown server still returns -1 instead of throwing.
            Assert.Equal(-1, HttpIwlHandler.CreateInstance().Execute("iwl:dms=nowhere.example&lib=NOLIB&num=1&ver=1"));
            using (var agent = new Agent())
            {
                // With an agent listening, the same failure arrives as exactly one Open activity
                // in the Error state whose first error detail names the server.
                Assert.Equal(-1, HttpIwlHandler.CreateInstance().Execute("iwl:dms=nowhere.example&lib=NOLIB&num=1&ver=1"));
                var activity = Assert.IsType<WIPCActivity>(Assert.Single(agent.Received));
                Assert.Equal(WIPCActivityType.Open, activity.ActivityType);
                Assert.Equal(WIPCActivity.EState.Error, activity.State);
                Assert.Contains("nowhere.example", activity.ErrorDetails[0].ErrorDescription);
            }
            Assert.Empty(_s.TakeStarted());
        }

        [Fact]
        public void RestSdkFileRequestsGoToTheAgent()
        {
            // The download command writes a JSON array of local paths into ExtendedData. Its first
            // entry is a copy the service knows, used as file_path below.
            var download = _s.Select("!1.1");
            var command = new weldaVo.iwCommands.WFileDownloadCmd();
            command.Initialize(download);
            Assert.Equal(0, command.Execute());
            string copy = JArray.Parse((string)download.ObjectByName("weldaVo.ExtendedData"))[0].ToString();
            string body = new JObject { ["file_path"] = copy }.ToString();

            using (var manager = new Manager())
            {
                manager.Start();
                try
                {
                    string root = $"http://127.0.0.1:{manager.Port}/api/file/";
                    // With no agent to forward to, a valid request gives 500.
                    Assert.Equal(500, Status(root + "resume-monitor", "POST", body));
                    using (var agent = new Agent())
                    {
                        // With an agent listening, save-sync gives 200 and exactly one request
                        // that carries the path, the activity and a non-empty process name.
                        Assert.Equal(200, Status(root + "save-sync", "POST", body));
                        var request = Assert.IsType<WIPCNonIntegratedRequest>(Assert.Single(agent.Received));
                        Assert.Equal(copy, request.FilePath);
                        Assert.Equal(WIPCActivityType.SaveSyncRequest, request.RequestActivity);
                        Assert.False(string.IsNullOrEmpty(request.OpenProcName));

                        // A file the download did not produce gives 400, and GET gives 405.
                        // Neither one reaches the agent, which still holds one message.
                        Assert.Equal(400, Status(root + "resume-monitor", "POST", new JObject { ["file_path"] = Path.GetTempFileName() }.ToString()));
                        Assert.Equal(405, Status(root + "resume-monitor", "GET"));
                        Assert.Single(agent.Received);
                    }
                }
                finally
                {
                    manager.Stop();
                }
            }
        }

        [Fact]
        public void RestartRequestOverIpcRestartsTheServerOnceInTenMinutes()
        {
            using (var manager = new Manager())
            {
                manager.Start();
                try
                {
                    // Send returns true once the background service pipe has taken the request.
                    Assert.True(WIPCClient<WIPCRestartHttpServerRequest>.Send("weldaVo Work background service pipe", new WIPCRestartHttpServerRequest()));
                    WaitFor(() => manager.Restarts == 1 ? "restarted" : null);
                    Assert.Equal(1, manager.Restarts);
                    // A 200 from /ping on the same port shows that the restarted server is serving
                    // again.
                    Assert.Equal(200, Status($"http://127.0.0.1:{manager.Port}/ping", "GET"));

                    // A second request soon after the first causes no restart. The one-second
                    // pause gives it time to act before the count is checked.
                    Assert.True(WIPCClient<WIPCRestartHttpServerRequest>.Send("weldaVo Work background service pipe", new WIPCRestartHttpServerRequest()));
                    Thread.Sleep(1000);
                    Assert.Equal(1, manager.Restarts);
                }
                finally
                {
                    manager.Stop();
                }
            }
            // Once the manager has stopped, no one listens on the pipe and Send returns false.
            Assert.False(WIPCClient<WIPCRestartHttpServerRequest>.Send("weldaVo Work background service pipe", new WIPCRestartHttpServerRequest()));
        }

        /// <summary>A service manager that only reports a message when it starts.</summary>
        private class Reporting : WServiceManager
        {
            public override bool Start()
            {
                // The message and its single error detail are what the test below expects the
                // agent to receive.
                InvokeDisplayMessage(new WServiceErrorEventArgs { Message = "port taken", Details = new[] { new WIPCActivityErrorDetail { ErrorDescription = "17872" } } });
                return Running = true;
            }

            /// <summary>
            /// Sets Running to false and returns true, the negation of that false.
            /// </summary>
            public override bool Stop() => !(Running = false);
        }

        [Fact]
        public void ApplicationContextStartsItsServicesAndPassesTheirMessagesToTheAgent()
        {
            // The real factory is saved so that finally can restore it; otherwise later tests
            // would get Reporting instead of the web client manager.
            Func<WServiceManager> factory = WServiceManagerFactory.CreateWebClientServiceManager;
            WServiceManagerFactory.CreateWebClientServiceManager = () => new Reporting();
            try
            {
                // Constructing the context starts its services. With no agent listening, the
                // message raised by Reporting must not break construction.
                new WAppContext();
                using (var agent = new Agent())
                {
                    // With an agent listening, the manager's message is forwarded as one
                    // WCC_WebClientService activity that keeps its text and its error detail.
                    new WAppContext();
                    var activity = Assert.IsType<WIPCActivity>(Assert.Single(agent.Received));
                    Assert.Equal(WIPCActivityType.WCC_WebClientService, activity.ActivityType);
                    Assert.Equal("port taken", activity.Message);
                    Assert.Equal("17872", activity.ErrorDetails[0].ErrorDescription);
                }
            }
            finally
            {
                WServiceManagerFactory.CreateWebClientServiceManager = factory;
            }
        }
    }
}

/*
 * Runs AgentAppContext with the service managers each test chooses and checks the effects from
 * outside: Word's add-in registry values, configuration files written under
 * SysWorkFolder.ConfigureFolder, update-check launches recorded by the AgentStandIn fixture, and
 * HTTP answers on the loopback port. Start assigns the static factory delegates of AgentAppContext
 * before it constructs the context, so each test decides which managers, recurring tasks and
 * broker run. Dispose stops the context and removes the Office and settings registry trees, so the
 * next test does not see this test's values. The agent reacts on its own threads, so results are
 * polled with Wait.Until instead of being read at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using weldaVo.iwAgentService;
using weldaVo.iwlBackground;
using weldaVo.iwObjects;
using weldaVo.TestSupport;
using weldaVo.Utilities;
using Xunit;

namespace weldaVo.iwAgent.Tests
{
    /// <summary>
    /// The background agent as its application context runs it: Office add-ins are enabled again,
    /// a server's configuration is downloaded on request, the update check recurs, and the
    /// loopback broker answers on 127.0.0.1:17871; what the services report reaches the agent's
    /// window through the status report pipe.
    /// </summary>
    public class BackgroundAgentTests : IClassFixture<AgentStandIn>, IDisposable
    {
        /// <summary>
        /// Per-user key of the Word add-in; the tests write LoadBehavior here and read it back to
        /// see whether the agent reset it.
        /// </summary>
        private const string WordAddin = @"Software\Microsoft\Office\Word\Addins\weldaVo.WordVstoAddIn.15";
        /// <summary>
        /// Word's disabled-items key; the add-in test puts two binary entries here and expects only
        /// the one naming this add-in's .vsto file to be removed.
        /// </summary>
        private const string WordDisabledItems = @"Software\Microsoft\Office\16.0\Word\Resiliency\DisabledItems";
        /// <summary>
        /// Pipe of WDownloadServiceManager; a WIPCDownloadRequest sent here with DownloadNow set
        /// asks for a server's configuration.
        /// </summary>
        private const string DownloadPipe = "weldaVo Work download service pipe";

        private readonly AgentStandIn _s;
        /// <summary>
        /// Null until Start runs; the broker test stops the context itself and sets this back to
        /// null, so Dispose does not stop it a second time.
        /// </summary>
        private AgentAppContext _context;

        public BackgroundAgentTests(AgentStandIn stand)
        {
            // xUnit builds a new instance for every test but shares one AgentStandIn among them
            // all.
            _s = stand;
            _s.TakeStarted();
        }

        /// <summary>The agent's status report pipe, recording what it receives.</summary>
        private sealed class AgentWindow : IDisposable
        {
            /// <summary>
            /// Listens on the status report pipe name, so activities the agent sends there arrive
            /// in this object instead of in the agent's window.
            /// </summary>
            private readonly WIPCServer _pipe = new WIPCServer("weldaVo Work status report service pipe");
            public readonly List<WIPCMessageBase> Received = new List<WIPCMessageBase>();

            public AgentWindow()
            {
                // ReceivedMessage can run off the test thread, so Received is locked here and in
                // Activities.
                _pipe.ReceivedMessage += m => { lock (Received) Received.Add(m); };
                _pipe.Start();
            }

            /// <summary>
            /// Returns a copy, so the test can index and count it while more messages keep
            /// arriving.
            /// </summary>
            public WIPCActivity[] Activities
            {
                get
                {
                    lock (Received)
                    {
                        return Received.OfType<WIPCActivity>().ToArray();
                    }
                }
            }

            public void Dispose() => _pipe.Stop();
        }

        /// <summary>
        /// The delegates are static, so they stay set after this test ends; every test calls Start
        /// again and replaces all three before it builds a new context.
        /// </summary>
        private void Start(Func<IEnumerable<WServiceManager>> managers, bool updateCheck = false, bool broker = false)
        {
            AgentAppContext.CreateServiceManagers = managers;
            // The cast on the second branch gives the conditional operator a delegate type, which
            // two lambdas alone do not have.
            AgentAppContext.CreateRecurringTasks = updateCheck
                ? () => new[] { WAgentBackgroundCheckAutoupdateTask.CreateCheckAutoupdateTask() }
                : (Func<IEnumerable<IWAgentBackgroundRecurringTask>>)(() => new IWAgentBackgroundRecurringTask[0]);
            // The context is given null when the broker is not wanted, and then nothing answers on
            // the loopback port.
            AgentAppContext.CreateWebClientServiceManager = () => broker ? new WebClientServiceManager() : null;
            _context = new AgentAppContext();
        }

        /// <summary>
        /// The false argument keeps DeleteSubKeyTree from throwing when a test never created the
        /// key.
        /// </summary>
        public void Dispose()
        {
            _context?.Stop();
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office", false);
            Registry.CurrentUser.DeleteSubKeyTree(WSettings.Key, false);
        }

        /// <summary>
        /// Deletes the whole configuration folder, so a file found there afterwards must come from
        /// a new download; the returned path may not exist yet.
        /// </summary>
        private static string ClearConfigs()
        {
            string configs = SysWorkFolder.ConfigureFolder;
            if (Directory.Exists(configs))
            {
                Directory.Delete(configs, true);
            }
            return configs;
        }

        /// <summary>
        /// Returns null when the key is missing and a boxed int otherwise, so the tests compare
        /// values with Equals.
        /// </summary>
        private static object LoadBehavior() => Registry.CurrentUser.OpenSubKey(WordAddin)?.GetValue("LoadBehavior");

        /// <summary>
        /// Writing a DWord makes the value read back as an int, which is the type the asserts
        /// compare with 3.
        /// </summary>
        private static void SetLoadBehavior(int value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WordAddin))
            {
                key.SetValue("LoadBehavior", value, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void DisabledAddinIsEnabledAgainAtStartAndWhileTheAgentRuns()
        {
            // Two is written before the agent starts; the test then expects 3. Office itself reads
            // 3 as "load at startup".
            SetLoadBehavior(2);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WordDisabledItems))
            {
                // Only the first entry names this add-in's .vsto file; the second names another
                // add-in and has to stay.
                key.SetValue("5F3A", new byte[12].Concat(Encoding.Unicode.GetBytes(@"c:\addins\weldaVo.WordVstoAddIn.15.vsto")).ToArray(), RegistryValueKind.Binary);
                key.SetValue("7C01", new byte[12].Concat(Encoding.Unicode.GetBytes(@"c:\addins\other.vsto")).ToArray(), RegistryValueKind.Binary);
            }
            using (var window = new AgentWindow())
            {
                Start(() => new WServiceManager[] { new WAddinEnableServiceManager() });

                // Checked straight after Start with no wait, so the first re-enable has to be
                // finished when the constructor returns.
                Assert.Equal(3, LoadBehavior());
                // The status report reaches the pipe later than the registry change, so it is
                // polled for.
                Assert.True(Wait.Until(() => window.Activities.Length > 0));
                WIPCActivity told = window.Activities[0];
                Assert.Equal(WIPCActivityType.AddinEnable, told.ActivityType);
                Assert.Equal(WIPCActivity.EState.End, told.State);
                Assert.Contains("weldaVo Work Addin for Word", told.Message);
                Assert.True(Wait.Until(() => Registry.CurrentUser.OpenSubKey(WordDisabledItems).GetValueNames().SequenceEqual(new[] { "7C01" })));

                // Disabling the add-in again while the agent runs should bring the value back to 3
                // and a second activity, which shows the service keeps watching after startup.
                SetLoadBehavior(2);
                Assert.True(Wait.Until(() => 3.Equals(LoadBehavior())));
                Assert.True(Wait.Until(() => window.Activities.Length == 2));
            }
        }

        [Fact]
        public void DownloadRequestFetchesTheServersConfigurationFiles()
        {
            string configs = ClearConfigs();
            Start(() => new WServiceManager[] { new WDownloadServiceManager() });

            // Send returns true once the message is delivered to the pipe; the download itself
            // happens later, on the agent's side.
            Assert.True(WIPCClient<WIPCDownloadRequest>.Send(DownloadPipe, new WIPCDownloadRequest { HostUrl = _s.Url, SenderProcId = 1, DownloadNow = true }));

            // The server's configuration folder is named by the display name WServerMgr holds for
            // that URL.
            string server = Path.Combine(configs, WServerMgr.Instance.GetServerByUrl(_s.Url).Display_name);
            Assert.True(Wait.Until(() => File.Exists(Path.Combine(server, "typesmapping.json"))));
            // UpdateCountdownInDays is read from the options WServerMgr holds after the download.
            Assert.Equal("7", WOptionsManager.GetOptionValue(WServerMgr.Instance.Options, "workagent", "UpdateCountdownInDays", null));
            Assert.Equal("<p>filed</p>", File.ReadAllText(Path.Combine(server, "EmailTemplates", "reply.htm")));
            Assert.Contains("session_timeout_minutes", File.ReadAllText(Path.Combine(server, "sysconfig.json")));
            Assert.True(File.Exists(Path.Combine(server, "captions.json")));
        }

        [Fact]
        public void UnreachableServerAndBadMessagesLeaveTheDownloadServiceWorking()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WServerMgr.ServersKey + @"\Unreachable"))
            {
                key.SetValue("Url", "http://127.0.0.1:9/");
            }
            WServerMgr.Instance.Clear();
            string configs = ClearConfigs();
            try
            {
                Start(() => new WServiceManager[] { new WDownloadServiceManager() });

                // A plain string is refused by the pipe, and Send returns false; an activity is
                // delivered but is not a download request; both must leave the service still
                // answering requests.
                Assert.False(WIPCClient<string>.Send(DownloadPipe, "download everything"));
                Assert.True(WIPCClient<WIPCActivity>.Send(DownloadPipe, new WIPCActivity { Message = "not a download request" }));
                Assert.True(WIPCClient<WIPCDownloadRequest>.Send(DownloadPipe, new WIPCDownloadRequest { HostUrl = "http://127.0.0.1:9/", SenderProcId = 1, DownloadNow = true }));
                Assert.True(WIPCClient<WIPCDownloadRequest>.Send(DownloadPipe, new WIPCDownloadRequest { HostUrl = _s.Url, SenderProcId = 1, DownloadNow = true }));

                string server = WServerMgr.Instance.GetServerByUrl(_s.Url).Display_name;
                // The longer 30 second wait leaves time for the request to the unreachable server,
                // sent just before this one, to fail first.
                Assert.True(Wait.Until(() => File.Exists(Path.Combine(configs, server, "typesmapping.json")), 30000));
                // Nothing is written for the unreachable server: not even an empty folder.
                Assert.False(Directory.Exists(Path.Combine(configs, WServerMgr.Instance.GetServerByUrl("http://127.0.0.1:9/").Display_name)));
            }
            finally
            {
                // Removed in finally, so a failed assert does not leave the extra server
                // registered for later tests.
                Registry.CurrentUser.DeleteSubKeyTree(WServerMgr.ServersKey + @"\Unreachable", false);
                WServerMgr.Instance.Clear();
            }
        }

        [Fact]
        public void UpdateCheckRecursAtTheSettingsInterval()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WSettings.Key))
            {
                // With the interval set to 1, at least two launches of the check link have to
                // appear within 5 seconds.
                key.SetValue("AutoUpdateCheckInterval", 1, RegistryValueKind.DWord);
            }
            string options = Path.Combine(ClearConfigs(), "OfficeIntegration");
            Start(() => new WServiceManager[0], updateCheck: true);

            const string check = "iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:check_update_interval";
            Assert.True(Wait.Until(() => _s.Started.Count(s => s == check) >= 2, 5000));
            // The check is run by launching iwlBackground.exe, which the fixture records along
            // with the link.
            Assert.Contains(_s.Started, s => s.EndsWith("iwlBackground.exe"));

            // The server's option HideAgentAutoUpdateMenu, once downloaded, stops the checks.
            Directory.CreateDirectory(options);
            // Writing the option file takes the place of a downloaded server option that hides the
            // update menu.
            File.WriteAllText(Path.Combine(options, "officeintegration.xml"), "<options><option name=\"workagent\"><key name=\"HideAgentAutoUpdateMenu\">Y</key></option></options>");
            // The first pause lets a check already under way finish before the count is taken; the
            // count must then stay the same for the next 2.5 seconds.
            Thread.Sleep(1500);
            int checks = _s.Started.Count(s => s == check);
            Thread.Sleep(2500);
            Assert.Equal(checks, _s.Started.Count(s => s == check));
        }

        [Fact]
        public void BrokerAnswersOnTheLoopbackPortWhileTheAgentRuns()
        {
            // Only the broker is started: no service managers and no recurring tasks.
            Start(() => new WServiceManager[0], broker: true);

            using (var web = new WebClient())
            {
                Assert.Equal("{ \"data\":{ \"response\":\"OK\"}}", web.DownloadString("http://127.0.0.1:17871/selfping"));
            }
            // No background link service listens in this session: nothing to redirect to.
            var ping = Assert.Throws<WebException>(() => new WebClient().DownloadString("http://127.0.0.1:17871/ping"));
            // The 404 comes from the broker itself, as the Response of the WebException.
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)ping.Response).StatusCode);

            // After Stop, a request to selfping has to fail, so the port is no longer answered
            // once the context is stopped.
            _context.Stop();
            _context = null;
            Assert.Throws<WebException>(() => new WebClient().DownloadString("http://127.0.0.1:17871/selfping"));
        }
    }
}

/*
 * Drives FormAgentPresenter through FakeAgentView and the shared AgentStandIn fixture, and checks
 * what the agent does with activities, prompts, display options, updates, changed local copies and
 * background programs. The constructor does several things before it creates the presenter and
 * raises the view's load: it writes the agent's intervals and update URL to the registry, clears
 * update information, points each view manager at a test view, and routes recorded iwl links with
 * the WUpdaterRxCmd verb to the update service's pipe. Dispose closes the view, drops that route
 * and deletes the uninstall key. Results arrive after the calls that cause them return, so the
 * tests poll the view's lists and the fixture's Started list with Wait.Until.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Win32;
using weldaVo.iwObjects;
using weldaVo.TestSupport;
using weldaVo.Utilities;
using Xunit;

namespace weldaVo.iwAgent.Tests
{
    /// <summary>
    /// The agent as its window's presenter joins it: on load it starts its services and the
    /// background programs; what the client's processes report shows in the panel as the display
    /// option allows; questions open their link; the update flow runs through the update service
    /// against the stand-in's update folder; changed local copies are listed for upload.
    /// </summary>
    public class AgentTests : IClassFixture<AgentStandIn>, IDisposable
    {
        /// <summary>
        /// Name of the status report pipe; the tests send raw messages to it directly.
        /// </summary>
        private const string StatusPipe = "weldaVo Work status report service pipe";
        /// <summary>
        /// The installed version is kept under this key as DisplayVersion; the update tests compare
        /// it with the 10.2.0 offered in the fixture's updateinfo.json.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + AgentStandIn.Product;
        /// <summary>
        /// Link started both by the silent check on load and by Check for updates; the OnLink
        /// handler turns its param "message:check_update" into an update request.
        /// </summary>
        private const string CheckLink = "iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:check_update";

        private readonly AgentStandIn _s;
        private readonly FakeAgentView _view = new FakeAgentView();
        private readonly FormAgentPresenter _presenter;

        public AgentTests(AgentStandIn stand)
        {
            _s = stand;
            // These values are written before the presenter is created and loaded, so the agent
            // started below sees them.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(WSettings.Key))
            {
                key.SetValue("DelayInterval", 200, RegistryValueKind.DWord);
                key.SetValue("ResponseInterval", 20000, RegistryValueKind.DWord);
                key.SetValue("SyncCheckinInterval", 300, RegistryValueKind.DWord);
            }
            // Points update checks at the fixture's updates folder; one test overrides this value,
            // and every constructor writes it back.
            RegistryHandler.SetStringValue(WOptionsSettings.AutoUpdate.Key, "UpdateUrl", _s.Url + "updates/");
            // Each test starts as a new agent: no update information in memory or in its file.
            WAgentOptions.Instance.UpdateChannels = null;
            // File.Delete does nothing when the file is absent, so a first run doesn't throw here.
            File.Delete(WBeamerWhatIsNew.UpdateInfoFile);
            // Each notification the presenter creates is one of these test views, so it ends up in
            // _view's Shown list with the data bound to it.
            RequestViewManager.CreateView = () => new FakeRequestView();
            ResultViewManager.CreateView = () => new FakeResultView();
            MessageBoxViewManager.CreateView = () => new FakeMessageBoxView();
            SyncCheckinViewManager.CreateView = () => new FakeSyncView();
            // An iwl link of the agent reaches the update service as the link program, started a moment later, hands it on.
            _s.OnLink = link => System.Threading.Tasks.Task.Delay(100).ContinueWith(_ =>
            {
                // Only links with a "&param=" after their first character are handed on; links
                // without the verb or the param are just recorded.
                int param = link.IndexOf("&param=", StringComparison.Ordinal);
                if (link.Contains("verb=WUpdaterRxCmd") && param > 0)
                {
                    // Takes the text after "&param=" (7 characters) as comma-separated key:value
                    // pairs, splitting at the first colon only. For CheckLink this gives {message:
                    // check_update}, so the message is "check_update" and the parameters are
                    // empty.
                    var values = link.Substring(param + 7).Split(',').Select(p => p.Split(new[] { ':' }, 2)).ToDictionary(p => p[0], p => p[1]);
                    string message = values["message"];
                    values.Remove("message");
                    // Delivers the request to the update service's own pipe, as the link program
                    // would.
                    WIPCClient<WIPCUpdaterRequest>.Send(WAutoupdateServiceManager.PipeName, new WIPCUpdaterRequest { Message = message, Parameters = values });
                }
            });
            // Discards what earlier tests recorded, so Started holds only what this test's agent
            // starts.
            _s.TakeStarted();
            // The presenter must exist before Load, or no handler would answer the ViewLoad event.
            _presenter = new FormAgentPresenter(_view);
            _view.Load();
        }

        public void Dispose()
        {
            // Closing stops the agent's services; the first test shows that ActivityBegin fails
            // after this.
            _view.Close();
            _s.OnLink = null;
            // With throwOnMissingSubKey false, tests that never called Installed don't fail here.
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
        }

        private static void Installed(string version)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayVersion", version);
            }
        }

        /// <summary>
        /// Polls until the lambda returns a non-null value and hands back the last value read;
        /// callers assert on that object rather than on Wait.Until's own result.
        /// </summary>
        private static T WaitFor<T>(Func<T> value) where T : class
        {
            T result = null;
            Wait.Until(() => (result = value()) != null);
            return result;
        }

        [Fact]
        public void LoadShowsTheOptionsAndStartsTheServicesTheBackgroundProgramsAndTheSilentCheck()
        {
            // The presenter reports the saved display option on load, and each test leaves it at
            // ShowAllNotifications.
            Assert.Equal(true, _view.Options[EDisplayedOption.ShowAllNotifications]);
            Assert.Equal(false, _view.Options[EDisplayedOption.ShowNoNotifications]);
            // The silent check starts a moment after load, so this waits for it instead of
            // checking at once.
            Assert.True(Wait.Until(() => _s.Started.Contains(CheckLink)));
            Assert.Contains(_s.Started, s => s.EndsWith("iwAgentBackground.exe"));
            Assert.Contains(_s.Started, s => s.EndsWith("iwlBackground.exe"));
            // The communicator returns true while the agent's status service accepts messages, and
            // false once the view has closed.
            Assert.True(WAgentCommunicator.ActivityBegin(WIPCActivityType.Open, "Opening"));

            _view.Close();
            Assert.False(WAgentCommunicator.ActivityBegin(WIPCActivityType.Open, "Opening"));
        }

        [Fact]
        public void ActivitiesShowAsRequestsThenAsResultsAndBadMessagesAreRefused()
        {
            // Two begins of the same activity type: the request view whose counter reads "2" shows
            // the later message.
            WAgentCommunicator.ActivityBegin(WIPCActivityType.Open, "Opening Budget");
            WAgentCommunicator.ActivityBegin(WIPCActivityType.Open, "Opening Memo");
            FakeRequestView request = WaitFor(() => _view.Shown<FakeRequestView>().SingleOrDefault(r => r.Counter == "2"));
            Assert.Equal("Opening Memo", request.Message);

            // A message that isn't an agent message is refused, and Send returns false.
            Assert.False(WIPCClient<string>.Send(StatusPipe, "not a message"));
            var budget = new WIPCActivityResultDetail { Url = "iwl:dms=127.0.0.1&lib=DB1&num=1&ver=1", Description = "Budget" };
            // Ending the activity replaces its request with a success result, removes the request
            // view and switches the panel to the status report.
            WAgentCommunicator.ActivityEnd(WIPCActivityType.Open, "Opened Budget", new[] { budget });
            FakeResultView result = WaitFor(() => _view.Shown<FakeResultView>().SingleOrDefault());
            Assert.Equal("Opened Budget", result.Result.Message);
            Assert.Equal(WServiceResultColorCode.Success, result.Result.ColorCode);
            Assert.Contains(request, _view.Removed);
            Assert.Equal(EAgentVisibleBlocks.StatusReport, _view.LastBlocks);
            // Clicking a detail link of the result starts its URL.
            result.Click(budget.Url);
            Assert.Contains(budget.Url, _s.Started);

            WAgentCommunicator.ActivityError(WIPCActivityType.WCC_WebClientService, "Link failed", new[] { new WIPCActivityErrorDetail { ErrorDescription = "no such server" } });
            FakeResultView failure = WaitFor(() => _view.Shown<FakeResultView>().FirstOrDefault(r => r.Result.ColorCode == WServiceResultColorCode.Failure));
            // The error message is the activity message and each detail's description joined by a
            // space.
            Assert.Equal("Link failed no such server", failure.Result.Message);

            // Clear all raises the view event, which makes the presenter call ClearNotifications
            // exactly once.
            _view.ClearAll();
            Assert.Equal(1, _view.Cleared);
        }

        [Fact]
        public void DisplayOptionDecidesWhichResultsOpenTheWindow()
        {
            // The option is saved in the registry, so the finally block puts back
            // ShowAllNotifications for later tests.
            try
            {
                _view.Choose(EDisplayedOption.ShowAttentionsOnly);
                // ShowAttentionsOnly is stored as DWORD 1.
                Assert.Equal(1, RegistryHandler.GetDWORDValue(WAgentOptions.Key, "DisplayedOption", -1));
                Assert.Equal(false, _view.Options[EDisplayedOption.ShowAllNotifications]);
                // UpdateDisplayedBlocks sets IsViewVisible, so after HideView it shows whether the
                // presenter opened the panel: with this option a success result is listed without
                // opening it, but a failure opens it.
                _view.HideView();
                WAgentCommunicator.ActivityEnd(WIPCActivityType.Open, "Opened", null);
                Assert.NotNull(WaitFor(() => _view.Shown<FakeResultView>().SingleOrDefault()));
                Assert.False(_view.IsViewVisible);
                WAgentCommunicator.ActivityError(WIPCActivityType.Open, "Open failed", null);
                Assert.True(Wait.Until(() => _view.IsViewVisible));

                // With ShowNoNotifications even a failure is listed but leaves the panel hidden.
                _view.Choose(EDisplayedOption.ShowNoNotifications);
                _view.HideView();
                WAgentCommunicator.ActivityError(WIPCActivityType.Open, "Open failed again", null);
                Assert.NotNull(WaitFor(() => _view.Shown<FakeResultView>().FirstOrDefault(r => r.Result.Message == "Open failed again")));
                Assert.False(_view.IsViewVisible);
            }
            finally
            {
                _view.Choose(EDisplayedOption.ShowAllNotifications);
            }
        }

        [Fact]
        public void QuestionOpensItsLinkOnOkAndLeavesThePanel()
        {
            // %5C in the param is a percent-encoded backslash.
            const string reenable = @"iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WAddinReenableCmd&param=Software%5CMicrosoft";
            // An Ok_Cancel prompt comes up with yes/no buttons, as the assertion below shows.
            Assert.True(WIPCClient<WIPCPromptRequest>.Send(StatusPipe, new WIPCPromptRequest { MessageText = "Enable the add-in again?", Buttons = WIPCPromptRequest.EResponse.Ok_Cancel, IWLOnOK = reenable }));
            FakeMessageBoxView question = WaitFor(() => _view.Shown<FakeMessageBoxView>().SingleOrDefault());
            Assert.Equal("Enable the add-in again?", question.Message);
            Assert.True(question.YesNo);

            // OK starts the prompt's IWLOnOK link and removes the prompt from the panel.
            question.Ok();
            Assert.Contains(reenable, _s.Started);
            Assert.Contains(question, _view.Removed);
        }

        [Fact]
        public void PipeOfAnotherUsersAgentDoesNotBlockThisSessionsAgent()
        {
            // No update check reaches the update service: one still on its way when the test ends would reach the next test's agent.
            _s.OnLink = null;
            // This test's agent is closed so the other user's server takes the pipe first; it is
            // loaded again further down.
            _view.Close();
            // Kept so the process lookup can be restored right after the other server is
            // constructed.
            Func<IfVelveMexProcess> current = VelveMexProcess.GetCurrentProcess;
            var other = OtherUsersProcess();
            // Another user's agent, started first, listens on the status pipe of its session.
            VelveMexProcess.GetCurrentProcess = () => VelveMexProcess.CreateInstance(other);
            // Whatever the server reads about the current process while being constructed comes
            // from the other user's process.
            var othersPipe = new WIPCServer(StatusPipe);
            VelveMexProcess.GetCurrentProcess = current;
            try
            {
                othersPipe.Start();
                // On Unix a .NET named pipe is a socket file in the temp folder named CoreFxPipe_
                // plus the pipe name, so this waits until the other server listens.
                Assert.True(Wait.Until(() => File.Exists(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + othersPipe.PipeName))));
                _view.Load();
                WAgentCommunicator.ActivityBegin(WIPCActivityType.Open, "Opening Budget");
                // The agent still receives this session's activity even though the other user's
                // pipe exists.
                Assert.NotNull(WaitFor(() => _view.Shown<FakeRequestView>().FirstOrDefault(r => r.Message == "Opening Budget")));
            }
            finally
            {
                // Runs even when an assertion fails, so no server or sleeping process outlives the
                // test.
                othersPipe.Stop();
                other.Kill();
            }
        }

        [Fact]
        public void UpdateIsCheckedDownloadedAndInstalledThroughTheUpdateService()
        {
            // 10.1.0 is older than the offered 10.2.0, so the check finds an update.
            Installed("10.1.0");
            // Replaces the installer run: it checks that the downloaded file holds the fixture's
            // installer content, then records the new version and reports exit code 0.
            WAutoupdateServiceManager.RunInstaller = path =>
            {
                Assert.Equal("installer", File.ReadAllText(path));
                Installed("10.2.0");
                return 0;
            };

            _view.CheckUpdates();
            // The check shows the in-progress flag and then settles on UpdateAvailable; if the
            // wait fails, its message lists every block state seen.
            Assert.Contains(_view.Blocks, b => (b & EAgentVisibleBlocks.UpdateInProgress) != 0);
            Assert.True(Wait.Until(() => _view.LastBlocks == EAgentVisibleBlocks.UpdateAvailable), string.Join(",", _view.Blocks));
            // The channel and its availability come from the fixture's updateinfo.json.
            Assert.Equal("stable", _view.Channels.SelectedChannelID);
            Assert.True(_view.Channels.SelectedChannel.IsUpdateAvailable);

            // Installing downloads, runs the installer, clears the update flag, opens the
            // what's-new page and saves its URL in the installer settings.
            _view.InstallUpdate();
            Assert.True(Wait.Until(() => (_view.LastBlocks & EAgentVisibleBlocks.WdwUpdateSucceeded) != 0));
            Assert.Equal("10.2.0", Registry.LocalMachine.OpenSubKey(UninstallKey).GetValue("DisplayVersion"));
            Assert.False(_view.Channels.SelectedChannel.IsUpdateAvailable);
            Assert.Contains(_s.Url + "updates/whatsnew.html", _s.Started);
            Assert.Equal(_s.Url + "updates/whatsnew.html", WOptionsSettings.Installer.WhatIsNew);
        }

        [Fact]
        public void CheckForUpdatesHandsItsLinkToTheDesktopsLinkProgram()
        {
            // The desktop's opener on the path stands for the program registered for iwl links: it writes each link down (the agent's silent check may start one meanwhile).
            string bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "opener")).FullName;
            string opened = Path.Combine(bin, "opened");
            File.Delete(opened);
            // The script appends its first argument to the "opened" file, one link per line.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting bin first on the Unix PATH (':' separated) makes this xdg-open the one that
            // is found.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            // Real starts are needed here; the finally block goes back to recording them.
            _s.StartForReal = true;
            try
            {
                _view.CheckUpdates();
                // The file is searched for the link rather than compared whole, since the silent
                // check may add a line of its own.
                Assert.True(Wait.Until(() => File.Exists(opened) && File.ReadAllLines(opened).Contains(CheckLink)));
            }
            finally
            {
                _s.StartForReal = false;
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void FailedDownloadFailedCheckAndUpToDateAreShown()
        {
            Installed("10.1.0");
            string installer = Path.Combine(_s.Updates, "wdw-setup.exe");
            // Without the installer the download fails, and the view is given a failure text
            // containing 404; the finally block puts the file back for the tests that follow.
            File.Move(installer, installer + ".away");
            try
            {
                _view.CheckUpdates();
                Assert.True(Wait.Until(() => _view.LastBlocks == EAgentVisibleBlocks.UpdateAvailable));
                _view.InstallUpdate();
                Assert.True(Wait.Until(() => (_view.LastBlocks & EAgentVisibleBlocks.UpdateDownloadFailed) != 0));
                Assert.Contains("404", _view.DownloadFailure);
            }
            finally
            {
                File.Move(installer + ".away", installer);
            }

            // The installed version equals the offered one, so the check reports UpToDate.
            Installed("10.2.0");
            _view.CheckUpdates();
            Assert.True(Wait.Until(() => (_view.LastBlocks & EAgentVisibleBlocks.UpToDate) != 0));

            // A loopback URL the check cannot load, so it ends in CheckUpdatesFailed; the next
            // constructor restores the fixture URL.
            RegistryHandler.SetStringValue(WOptionsSettings.AutoUpdate.Key, "UpdateUrl", "http://127.0.0.1:9/updates/");
            _view.CheckUpdates();
            Assert.True(Wait.Until(() => (_view.LastBlocks & EAgentVisibleBlocks.CheckUpdatesFailed) != 0));
        }

        [Fact]
        public void ChangedLocalCopyIsListedForUploadUntilUploadedOrDiscarded()
        {
            // The local copy lives in a "<server> <library>" folder and is named "<description>
            // (<number>.<version>).<extension>", matching the profile written below.
            string path = Path.Combine(SysWorkFolder.DocumentRoot, "127.0.0.1 DB1", "Notes (5.1).txt");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "first draft");
            // The profile is written after the first draft, so the second write below counts as a
            // change to the copy.
            new WDocument { ID = "DB1!5.1", Database = "DB1", DocNum = 5, VersionNumber = 1, Description = "Notes", DocExtension = "txt", ServerName = "127.0.0.1" }.WriteDocumentProfile(path);
            try
            {
                File.WriteAllText(path, "second draft");
                FakeSyncView list = WaitFor(() => _view.Shown<FakeSyncView>().FirstOrDefault(v => v.Items.Count > 0));
                DetailItemData item = list.Items.Single();
                Assert.Equal("Notes (5.1).txt", item.Text);
                // The list item's action is a check-in link built from the profile: server,
                // library, number 5, version 1.
                Assert.Equal("iwl:dms=127.0.0.1&lib=DB1&num=5&ver=1&verb=WFileCheckinCmd", item.ActionIWL);

                // Uploading starts the item's link and disables the item; discarding it then
                // removes the whole list view.
                list.Upload(item);
                Assert.Contains(item.ActionIWL, _s.Started);
                Assert.Contains(item, list.Disabled);

                list.Discard(item);
                Assert.True(Wait.Until(() => _view.Removed.Contains(list)));

                // A save-sync request for a non-integrated file starts a WFileSaveCmd link for the
                // same document.
                WAgentCommunicator.SendNonIntegratedRequest(new WIPCNonIntegratedRequest { FilePath = path, OpenProcName = "gedit", RequestActivity = WIPCActivityType.SaveSyncRequest });
                Assert.Contains("iwl:dms=127.0.0.1&lib=DB1&num=5&ver=1&verb=WFileSaveCmd", _s.Started);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }

        [Fact]
        public void BackgroundProgramsStartOnlyWhenNotRunningInTheSession()
        {
            // Kept so the finally block can put back the real process lookup.
            Func<string, IfVelveMexProcess[]> byName = VelveMexProcess.GetProcessesByName;
            var running = new RunningProcess();
            // Another user's link service runs: not this session's.
            var other = OtherUsersProcess();
            // The background agent is reported running in this session through RunningProcess,
            // while the link service is found only as the other user's process, so only the link
            // service has to start.
            VelveMexProcess.GetProcessesByName = name => name == WBackgroundAgentStarter.ProcessName ? new IfVelveMexProcess[] { running }
                : name == WBackgroundIwlStarter.ProcessName ? new[] { VelveMexProcess.CreateInstance(other) } : new IfVelveMexProcess[0];
            try
            {
                _s.TakeStarted();
                // The agent starter returns true here and starts nothing, as the assertion on
                // Started shows.
                Assert.True(WBackgroundAgentStarter.StartIfNotRunning());
                WBackgroundIwlStarter.StartIfNotRunning();
                Assert.Equal(new[] { "iwlBackground.exe" }, _s.TakeStarted().Select(Path.GetFileName));

                // Stopping kills the running process found in this session.
                WBackgroundAgentStarter.StopIfRunning();
                Assert.True(running.Killed);
            }
            finally
            {
                VelveMexProcess.GetProcessesByName = byName;
                other.Kill();
            }
        }

        /// <summary>A process of another user (nobody), once it runs as that user.</summary>
        private static System.Diagnostics.Process OtherUsersProcess()
        {
            // setpriv runs sleep as uid and gid 65534 with no groups, and sleep 60 keeps the
            // process alive for the test.
            var other = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("setpriv", "--reuid=65534 --regid=65534 --clear-groups sleep 60") { UseShellExecute = false });
            // The Uid line of /proc/<pid>/status is tab-separated, so "\t65534\t" appears once the
            // process has switched user.
            Assert.True(Wait.Until(() => File.ReadAllText("/proc/" + other.Id + "/status").Contains("\t65534\t")), "the other user's process did not take its user");
            return other;
        }

        /// <summary>A background agent already running in this session.</summary>
        private sealed class RunningProcess : IfVelveMexProcess
        {
            public bool Killed;
            public int Id => -2;
            /// <summary>
            /// Same session as the test process, so the starter treats it as this session's agent.
            /// </summary>
            public int SessionId => VelveMexProcess.GetCurrentProcess().SessionId;
            public string ProcessName => WBackgroundAgentStarter.ProcessName;
            public DateTime StartTime => DateTime.Now;
            /// <summary>
            /// Kill only records the call, which the test then asserts.
            /// </summary>
            public void Kill() => Killed = true;
            public void WaitForExit() { }
            public void Dispose() { }
        }
    }
}

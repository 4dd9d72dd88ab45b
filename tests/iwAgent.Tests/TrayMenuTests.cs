/*
 * Runs a real FormAgent subclass to check the tray menu's entries and actions, window visibility,
 * the debug log toggle and the shutdown of the agent's services. The subclass exposes the context
 * menu's item texts and finds items by text. EndSession passes message 0x11 to WndProc and then
 * closes the form. Pumping runs a blocking call on a worker thread while this thread keeps
 * processing the window's messages, which the call's answer may depend on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Xunit;

namespace weldaVo.iwAgent.Tests
{
    /// <summary>The agent's window and tray menu as the program runs them (needs a display: Xvfb).</summary>
    public class TrayMenuTests : IClassFixture<AgentStandIn>
    {
        private readonly AgentStandIn _s;

        public TrayMenuTests(AgentStandIn stand)
        {
            _s = stand;
        }

        private sealed class Agent : FormAgent
        {
            /// <summary>
            /// Only top-level menu items; drop-down entries are reached through Item.
            /// </summary>
            public string[] Menu => contextMenuStripAgent.Items.OfType<ToolStripMenuItem>().Select(i => i.Text).ToArray();

            /// <summary>
            /// Searches the top-level items and their direct drop-down items; Single throws when no
            /// item or more than one item has this text.
            /// </summary>
            public ToolStripMenuItem Item(string text) => contextMenuStripAgent.Items.OfType<ToolStripMenuItem>()
                .SelectMany(i => new[] { i }.Concat(i.DropDownItems.OfType<ToolStripMenuItem>())).Single(i => i.Text == text);

            /// <summary>The session ends: the agent may close and stops its services.</summary>
            public void EndSession()
            {
                // The message goes straight to WndProc, and Close follows it, as the summary
                // describes.
                Message m = Message.Create(Handle, 0x11, IntPtr.Zero, IntPtr.Zero);
                WndProc(ref m);
                Close();
            }
        }

        /// <summary>Runs the work on another thread while this one, the window's, handles its messages.</summary>
        private static T Pumping<T>(Func<T> work)
        {
            Task<T> task = Task.Run(work);
            // Calling the work on this thread would leave the window's messages unprocessed while
            // it waits.
            while (!task.IsCompleted)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return task.Result;
        }

        /// <summary>
        /// Reads the DWORD as a uint and yields null when the value is absent.
        /// </summary>
        private static int? LogLevel() => RegistryHandler.GetDWORDValueEx(Microsoft.Win32.Registry.CurrentUser, @"Software\weldaVo\Work\10.0\Client\Common", "LogLevel") is uint level ? (int?)level : null;

        [Fact]
        public void TrayMenuOpensTheWindowChecksForUpdatesAndSwitchesTheDebugLog()
        {
            using (var agent = new Agent())
            {
                Assert.Equal(new[] { "Open", "Update settings", "Check for updates", "Troubleshoot", "About", "Restart" }, agent.Menu);
                Assert.Equal(new[] { "Debug log level", "Dump", "Copy cloud role" }, agent.Item("Troubleshoot").DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

                agent.Show();
                Application.DoEvents();
                // Showing the form leaves the notification panel hidden until Open is clicked.
                Assert.False(agent.IsViewVisible);
                Assert.Contains(_s.Started, s => s.EndsWith("iwAgentBackground.exe"));

                agent.Item("Open").PerformClick();
                Assert.True(agent.IsViewVisible);

                _s.TakeStarted();
                agent.Item("Check for updates").PerformClick();
                Assert.Contains("iwl:dms=dummy&lib=dummy&num=1&ver=1&verb=WUpdaterRxCmd&param=message:check_update", _s.Started);

                // The toggle is checked against the starting value, so the test works whatever
                // level was set; the second click puts that value back.
                bool before = LogLevel() == 4;
                agent.Item("Debug log level").PerformClick();
                Assert.Equal(!before, LogLevel() == 4);
                Assert.Equal(!before, agent.Item("Debug log level").Checked);
                agent.Item("Debug log level").PerformClick();
                Assert.Equal(before, LogLevel() == 4);

                Assert.True(Pumping(() => WAgentCommunicator.ActivityBegin(WIPCActivityType.Open, "Opening")));
                agent.EndSession();
                // After the session ends, the agent's status service no longer accepts activities.
                Assert.False(Pumping(() => WAgentCommunicator.ActivityBegin(WIPCActivityType.Open, "Opening")));
            }
        }
    }
}

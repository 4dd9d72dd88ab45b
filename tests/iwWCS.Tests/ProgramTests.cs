/*
 * Starts the built service executable under Mono twice with the same private home. The second
 * process must exit with code 0 within 20000 ms while the first keeps running. The first is killed
 * in finally whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace iwWCS.Tests
{
    /// <summary>The filing service as it is started: one instance per user session.</summary>
    public class ProgramTests
    {
        [Fact]
        public void SecondStartInTheSessionEndsAtOnceAndTheFirstKeepsRunning()
        {
            // A home of their own, without the other tests' settings and mailbox.
            string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "second-start", Guid.NewGuid().ToString("N"))).FullName;
            using (Process first = Start(home))
            {
                try
                {
                    using (Process second = Start(home))
                    {
                        // A second process that hasn't ended is killed before the assertion, so it
                        // doesn't outlive the test.
                        bool ended = second.WaitForExit(20000);
                        if (!ended)
                        {
                            second.Kill();
                        }
                        Assert.True(ended);
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    first.Kill();
                }
            }
        }

        private static Process Start(string home)
        {
            // Each start uses the given home as HOME with a registry folder below it. It drops
            // WELDAVO_MAILBOX, so the child doesn't inherit the test's mailbox.
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iwWCS.exe") + "\"") { UseShellExecute = false };
            startInfo.EnvironmentVariables["HOME"] = home;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
            startInfo.EnvironmentVariables.Remove("WELDAVO_MAILBOX");
            return Process.Start(startInfo);
        }
    }
}

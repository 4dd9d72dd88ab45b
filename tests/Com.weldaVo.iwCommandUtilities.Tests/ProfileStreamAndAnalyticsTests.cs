/*
 * Checks WDesktopInweldaVor, which keeps named text values in a folder's desktop.ini, and
 * CommandAnalytics, which writes mapped command events to the process log under local application
 * data. The desktop.ini tests show that a second write under the same name replaces the first, an
 * unknown name reads as null and writing another name keeps the first value. The analytics test
 * reads only what the log gained during the test.
 */
using System;
using System.Diagnostics;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    /// <summary>
    /// A folder's profile kept in its desktop.ini, and command analytics written to the local log.
    /// </summary>
    public class ProfileStreamAndAnalyticsTests
    {
        [Fact]
        public void FolderProfileIsWrittenToDesktopIniAndReadBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // Before any write the folder holds no value under this name.
                Assert.Null(WDesktopInweldaVor.ReadAlternateStream(folder, "weldaVo"));
                WDesktopInweldaVor.WriteAlternateStream(folder, "weldaVo", "{\"id\":\"DB!7\"}");
                WDesktopInweldaVor.WriteAlternateStream(folder, "weldaVo", "{\"id\":\"DB!8\"}");
                Assert.Equal("{\"id\":\"DB!8\"}", WDesktopInweldaVor.ReadAlternateStream(folder, "weldaVo").ToString());
                Assert.Null(WDesktopInweldaVor.ReadAlternateStream(folder, "other"));
            }
            finally
            {
                // The writer leaves attributes on desktop.ini; resetting them to Normal lets
                // Directory.Delete remove the folder.
                File.SetAttributes(Path.Combine(folder, "desktop.ini"), FileAttributes.Normal);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AStreamOfAnotherNameKeepsTheFirst()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                WDesktopInweldaVor.WriteAlternateStream(folder, "weldaVo", "first");
                WDesktopInweldaVor.WriteAlternateStream(folder, "other", "second");
                Assert.Equal("first", WDesktopInweldaVor.ReadAlternateStream(folder, "weldaVo")?.ToString());
            }
            finally
            {
                File.SetAttributes(Path.Combine(folder, "desktop.ini"), FileAttributes.Normal);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OnlyMappedCommandsAreLoggedWithTheirSource()
        {
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "weldaVo", "Logs", Process.GetCurrentProcess().ProcessName + ".log");
            // Remembers the log length so the read below can seek past earlier content.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;

            // The backstage save-as-version command is mapped and logged; the other id is not
            // mapped.
            CommandAnalytics.SendCommandEventToSegment(null, "weldaVo.BSWorkSiteSaveAsVersion");
            CommandAnalytics.SendCommandEventToSegment(null, "weldaVo.SomethingElse");

            string added;
            // FileShare.ReadWrite lets the log be opened even while the logger holds it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Seek(before, SeekOrigin.Begin);
                added = reader.ReadToEnd();
            }
            // The event carries a readable name, where the command was pressed and the cloud
            // integration setting.
            Assert.Contains("analytics event \"save as new version\"", added);
            Assert.Contains("source=backstage button", added);
            Assert.Contains("ngc_integrationConfig=disabled", added);
            // Splitting on the marker gives two parts only when exactly one event was written, so
            // the unmapped command wrote nothing.
            Assert.Equal(2, added.Split(new[] { "analytics event" }, StringSplitOptions.None).Length);
        }
    }
}

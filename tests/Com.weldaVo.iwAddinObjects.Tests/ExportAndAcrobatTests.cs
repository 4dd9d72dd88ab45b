/*
 * Tests PersistParams, which keeps PDF/XPS export choices under a per-user registry key, and
 * WAddinAcrobatApp, which hands a PDF to the system to start. The registry test clears the key
 * before and after, reads defaults and round-trips four flags. It then overwrites one flag with
 * text that is not a boolean, which reads as false while BitmapMissingFonts keeps the false just
 * saved rather than its default of true. The opening test uses an executable script named
 * report.pdf whose marker file shows the system really ran it, and counts Open to show it fires
 * only on a successful start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Com.weldaVo.iwAddinObjects;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using Xunit;

namespace Com.weldaVo.iwAddinObjects.Tests
{
    /// <summary>
    /// The PDF/XPS export options kept in the user's registry, and PDF files handed to the
    /// system to open.
    /// </summary>
    public class ExportAndAcrobatTests
    {
        /// <summary>
        /// Export options live under HKEY_CURRENT_USER at this key, with the PDF flags in its PDF
        /// subkey.
        /// </summary>
        private const string ExportKey = @"Software\weldaVo\Work\10.0\Client\Office\ExportAsFixedFormat";

        [Fact]
        public void ExportOptionsArePersistedAndLoadedBack()
        {
            // With throwOnMissingSubKey false the delete does nothing when the key is absent, so
            // the test starts from defaults either way.
            Registry.CurrentUser.DeleteSubKeyTree(ExportKey, false);
            try
            {
                var defaults = new PersistParams();
                // Load returns true even when nothing is stored and fills in the defaults.
                Assert.True(defaults.Load());
                Assert.True(defaults.BitmapMissingFonts && defaults.KeepIRM && !defaults.UseISO19005_1);
                Assert.Equal(IWEnumSaveDisposition.iwOverwrite, defaults.SaveDisposition);

                new PersistParams { UseISO19005_1 = true, BitmapMissingFonts = false, KeepIRM = false, OpenAfterExport = false }.Persist();
                var loaded = new PersistParams();
                loaded.Load();
                Assert.True(loaded.UseISO19005_1);
                Assert.False(loaded.BitmapMissingFonts);
                Assert.False(loaded.KeepIRM);
                Assert.False(loaded.OpenAfterExport);

                using (RegistryKey pdf = Registry.CurrentUser.OpenSubKey(ExportKey + @"\PDF", true))
                {
                    // Overwrites the saved flag with a string that does not parse as a boolean.
                    pdf.SetValue("UseISO19005_1", "yes");
                }
                var unreadable = new PersistParams();
                unreadable.Load();
                Assert.False(unreadable.UseISO19005_1);
                Assert.False(unreadable.BitmapMissingFonts);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(ExportKey, false);
            }
        }

        [Fact]
        public void OpeningStartsTheFileAndRaisesOpenWhileAMissingFileThrows()
        {
            string folder = Path.Combine(Path.GetTempPath(), "acrobat-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string pdf = Path.Combine(folder, "report.pdf");
                string marker = Path.Combine(folder, "opened");
                // The .pdf is a shell script; once chmod marks it executable, starting it through
                // the system runs it and creates the marker.
                File.WriteAllText(pdf, "#!/bin/sh\ntouch '" + marker + "'\n");
                Process.Start("chmod", "+x '" + pdf + "'").WaitForExit();
                var app = new WAddinAcrobatApp();
                int opened = 0;
                app.Open += (s, e) => opened++;
                bool cancel = false;

                // A missing file throws and does not raise Open.
                Assert.ThrowsAny<Exception>(() => app.OpenDocument(Path.Combine(folder, "missing.pdf"), IWEnumAttemptFileOperation.kActionOpen, ref cancel));
                Assert.Equal(0, opened);

                // A started file returns 0, raises Open once and leaves cancel false.
                Assert.Equal(0, app.OpenDocument(pdf, IWEnumAttemptFileOperation.kActionOpen, ref cancel));
                Assert.Equal(1, opened);
                Assert.False(cancel);
                // The script runs in its own process, so the test polls up to 50 times at 100 ms,
                // five seconds in all, for the marker.
                for (int i = 0; i < 50 && !File.Exists(marker); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(File.Exists(marker));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

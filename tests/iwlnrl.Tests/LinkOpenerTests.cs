/*
 * Drives WProgram.Execute with the switches the shell passes: /F with an .nrl file, /L with an iwl
 * link, and optionally /T with a command name. The result is 0 on success and -1 on failure. Each
 * test instance gets its own temporary folder for .nrl and translation files, and Dispose deletes
 * it. The translation tests swap NrlTranslator.CreateInstance for a subclass that reads a
 * configuration from that folder, and Dispose restores the default factory so later tests use the
 * standard translator. Opened documents are checked through the paths the fixture records as
 * started.
 */
using System;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using weldaVo.iwCommands.Tests;
using weldaVo.TestSupport;
using Xunit;

namespace weldaVo.iwlnrl.Tests
{
    /// <summary>
    /// The link opener as the shell starts it: "/F file.nrl" opens the document the file names,
    /// through nrl_translation.xml when the link is of an old library, and "/L iwl:…" runs the
    /// link's command, against the document-server stand-in; bad input gives -1.
    /// </summary>
    public class LinkOpenerTests : IClassFixture<LinkStandIn>, IDisposable
    {
        private readonly LinkStandIn _s;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a distinct folder; the "N"
        /// format leaves the GUID without dashes.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "nrl-" + Guid.NewGuid().ToString("N"));

        public LinkOpenerTests(LinkStandIn stand)
        {
            _s = stand;
            _s.TakeStarted();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The factory is restored before the folder is deleted, so no translator keeps
            // pointing at a configuration that no longer exists.
            NrlTranslator.CreateInstance = () => new NrlTranslator();
            Directory.Delete(_folder, true);
        }

        /// <summary>An .nrl file: the server, the moniker of the document, then INI sections.</summary>
        private string Nrl(string name, string database, string document, string sections = "")
        {
            string path = Path.Combine(_folder, name + ".nrl");
            // Line one holds the server and line two the moniker, whose colon-separated fields
            // name the session, database and document. Any sections follow unchanged. A document
            // written "1,1" means number 1, version 1, which is ID "library!1.1".
            File.WriteAllText(path, $"{_s.ServerName}\r\n!nrtdms:0:!session:{_s.ServerName}:!database:{database}:!document:{document}:\r\n{sections}");
            return path;
        }

        [Fact]
        public void NrlFileOpensTheDocumentItNames()
        {
            // A [Version] section with Latest=N asks for the version the moniker names.
            Assert.Equal(0, WProgram.Execute(new[] { "/F", Nrl("welcome", _s.Library, "1,1", "[Version]\r\nLatest=N\r\n") }));

            string path = Assert.Single(_s.TakeStarted());
            Assert.Equal(_s.Library + "!1.1", WDocumentManager.GetWObjectFromPath(path).ID);
            // After opening, the server connection is closed and the document is not left checked
            // out.
            Assert.False(_s.Server.Connected);
            Assert.False(_s.Document("!1.1").IsCheckedOut);
        }

        [Fact]
        public void IwlLinkRunsItsCommand()
        {
            // num=3 and ver=2 give ID "!3.2". The read-only verb marks the local copy ReadOnly.
            Assert.Equal(0, WProgram.Execute(new[] { "/L", $"iwl:dms={_s.Host}&lib={_s.Library}&num=3&ver=2&verb=WFileOpenReadonlyCmd" }));

            string path = Assert.Single(_s.TakeStarted());
            Assert.Equal(_s.Library + "!3.2", WDocumentManager.GetWObjectFromPath(path).ID);
            Assert.True((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0);
        }

        /// <summary>A translator that reads its configuration from the test's own file.</summary>
        private class Translator : NrlTranslator
        {
            private readonly string _config;

            public Translator(string config)
            {
                _config = config;
            }

            /// <summary>
            /// Points the translator at the test's configuration file instead of the one it would
            /// look up itself.
            /// </summary>
            protected override string GetExistingConfigureFile() => _config;
        }

        [Fact]
        public void OldLinksAreTranslatedByNumberRangeOrFoundByProfileSearch()
        {
            string config = Path.Combine(_folder, "nrl_translation.xml");
            // OLDLIB numbers 100 to 199 move to the fixture's library with offset -99, so 100,1
            // becomes !1.1. ARCHIVE has no range and relies on a profile search in the same
            // library: document 1 is found that way, and document 7 is not, which gives -1.
            File.WriteAllText(config, $@"<databases>
  <database name=""OLDLIB""><conversion start=""100"" end=""199"" offset=""-99""><database name=""{_s.Library}"" /></conversion></database>
  <database name=""ARCHIVE""><conversion><database name=""{_s.Library}"" /><search><profile id=""25"" format=""C00{{1}}"" /></search></conversion></database>
</databases>");
            NrlTranslator.CreateInstance = () => new Translator(config);

            Assert.Equal(0, WProgram.Execute(new[] { "/F", Nrl("ranged", "OLDLIB", "100,1") }));
            Assert.Equal(_s.Library + "!1.1", WDocumentManager.GetWObjectFromPath(Assert.Single(_s.TakeStarted())).ID);

            Assert.Equal(0, WProgram.Execute(new[] { "/F", Nrl("searched", "ARCHIVE", "1,1") }));
            Assert.Equal(_s.Library + "!1.1", WDocumentManager.GetWObjectFromPath(Assert.Single(_s.TakeStarted())).ID);

            Assert.Equal(-1, WProgram.Execute(new[] { "/F", Nrl("unfound", "ARCHIVE", "7,1") }));
        }

        [Fact]
        public void ATranslationNamingAServerOpensTheDocumentThere()
        {
            // The seed's library name is replaced and its documents are cleared, so during the
            // using block a second server holds the library but not the document. Success then
            // shows that the document came from the server the translation names.
            JObject seed = JObject.Parse(File.ReadAllText(StandInServer.SeedFile).Replace("DB1", _s.Library));
            ((JArray)seed["documents"]).Clear();
            using (new WorkServerStandIn("A" + _s.ServerName, seed))
            {
                string config = Path.Combine(_folder, "nrl_translation.xml");
                // The range 1 to 9 has no offset, so the number stays 1, and the dms attribute
                // sends the link to the fixture's server instead of the one in the file.
                File.WriteAllText(config, $@"<databases><database name=""OLDLIB""><conversion start=""1"" end=""9"">
  <database name=""{_s.Library}"" dms=""{_s.ServerName}"" /></conversion></database></databases>");
                NrlTranslator.CreateInstance = () => new Translator(config);
                string nrl = Path.Combine(_folder, "moved.nrl");
                // The file names oldserver, which exists nowhere, so only the translation can make
                // this open succeed.
                File.WriteAllText(nrl, "oldserver\r\n!nrtdms:0:!session:oldserver:!database:OLDLIB:!document:1,1:\r\n");

                Assert.Equal(0, WProgram.Execute(new[] { "/F", nrl }));
                Assert.Equal(_s.Library + "!1.1", WDocumentManager.GetWObjectFromPath(Assert.Single(_s.TakeStarted())).ID);
            }
        }

        [Fact]
        public void InConservativeModeTheNrlFileHandedToNrlExeKeepsServerAndMoniker()
        {
            // Registering an open command for .nrl makes the opener write an .nrl file and start
            // that command with it, instead of opening the document itself.
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(".nrl")) { key.SetValue(null, "LegacyNrl"); }
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"LegacyNrl\shell\open\command")) { key.SetValue(null, "\"/opt/legacy/nrl.exe\" \"%1\""); }
            try
            {
                WProgram.Execute(new[] { "/L", $"iwl:dms={_s.Host}&lib={_s.Library}&num=1&ver=1&latest=Y" });

                // The command quotes the file path, so splitting on '"' puts the path at index 1.
                // For example, "\"/tmp/x.nrl\"" gives "", "/tmp/x.nrl", "".
                string nrl = Assert.Single(_s.Started).Arguments.Split('"')[1];
                // The written file keeps the link's host as server and in the moniker, and
                // latest=Y becomes a [Version] section with Latest=Y.
                Assert.Equal(new[] { _s.Host, $"!nrtdms:0:!session:{_s.Host}:!database:{_s.Library}:!document:1,1:", "[Version]", "Latest=Y" }, File.ReadAllLines(nrl));
                File.Delete(nrl);
            }
            finally
            {
                // Passing false means a key that was never created does not throw, so the cleanup
                // runs even when the test failed early.
                Registry.ClassesRoot.DeleteSubKeyTree(".nrl", false);
                Registry.ClassesRoot.DeleteSubKeyTree("LegacyNrl", false);
            }
        }

        [Fact]
        public void BadInputGivesMinusOneAndOpensNothing()
        {
            string oneLine = Path.Combine(_folder, "oneline.nrl");
            File.WriteAllText(oneLine, _s.ServerName);
            string noMoniker = Path.Combine(_folder, "nomoniker.nrl");
            File.WriteAllText(noMoniker, $"{_s.ServerName}\r\nnot a moniker\r\n");

            // Each input fails on its own ground: only one line, no moniker on line two, a
            // document without a version, number 99, an unknown /T command, an unknown server, and
            // an unknown switch. None of them starts a process.
            Assert.Equal(-1, WProgram.Execute(new[] { "/F", oneLine }));
            Assert.Equal(-1, WProgram.Execute(new[] { "/F", noMoniker }));
            Assert.Equal(-1, WProgram.Execute(new[] { "/F", Nrl("nodoc", _s.Library, "1") }));
            Assert.Equal(-1, WProgram.Execute(new[] { "/F", Nrl("missing", _s.Library, "99,1") }));
            Assert.Equal(-1, WProgram.Execute(new[] { "/F", Nrl("unknowncmd", _s.Library, "1,1"), "/T", "WNoSuchCmd" }));
            Assert.Equal(-1, WProgram.Execute(new[] { "/L", "iwl:dms=nowhere.example&lib=NOLIB&num=1&ver=1" }));
            Assert.Equal(-1, WProgram.Execute(new[] { "/EDIT" }));
            Assert.Empty(_s.TakeStarted());
        }
    }
}

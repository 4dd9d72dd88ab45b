/*
 * Checks the on-disk local-copy store. A WDocument built from profile JSON is given a path under
 * SysWorkFolder.DocumentRoot. The test writes the file there with its profile record, then finds
 * it again by path, by id and by its workspace folder. Files outside the store, or without a
 * record, resolve to nothing. The second test removes a record and restores it from a backup, and
 * shows that a restore leaves a record that is present untouched. xUnit builds a new instance per
 * test, so each test gets its own random library name, and Dispose deletes that test's folders by
 * prefix.
 */
using System;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Xunit;

namespace weldaVo.iwObjects.Tests
{
    /// <summary>
    /// The local-copy store: a document written as a local copy maps back from its path and from
    /// its id to the same document, and its workspace folder to the workspace; other files map to
    /// nothing; a record lost while Office rewrites the file comes back from its backup.
    /// </summary>
    public class LocalCopyStoreTests : IDisposable
    {
        /// <summary>
        /// T plus eight hex digits, new for each test. It is used in the document ids and in the
        /// folder names that Dispose removes.
        /// </summary>
        private readonly string _library = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string _outside = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");

        public void Dispose()
        {
            // Matches "srv.example <library>" with anything after it, so folders from either test
            // are removed whatever follows the library name.
            foreach (string folder in Directory.GetDirectories(SysWorkFolder.DocumentRoot, "srv.example " + _library + "*"))
            {
                Directory.Delete(folder, true);
            }
            // File.Delete does nothing when the file is missing, as in the second test, which
            // never writes it.
            File.Delete(_outside);
        }

        private WDocument Document(string workspace)
        {
            // The id library!12.3 agrees with document_number 12 and version 3. Workspace fields
            // are added only when workspace is non-null, so Document(null) gives a document
            // outside any workspace.
            string json = "{\"id\":\"" + _library + "!12.3\",\"database\":\"" + _library + "\",\"name\":\"Brief: draft\",\"extension\":\"docx\"," +
                "\"document_number\":12,\"version\":3,\"is_checked_out\":true" +
                (workspace == null ? "" : ",\"workspace_id\":\"" + _library + "!" + workspace + "\",\"workspace_name\":\"Smith v Jones\"") + "}";
            return new WDocument(json, "https://srv.example/");
        }

        [Fact]
        public void LocalCopyMapsBackFromItsPathAndIdWhileOtherFilesMapToNothing()
        {
            WDocument doc = Document("7");
            // Traced from the assertion: the folder is "srv.example <library>!7" under
            // DocumentRoot. The ':' in the name becomes '_', and "(12.3)" goes before the
            // extension: Brief_ draft (12.3).docx.
            string path = WDocumentManager.GetDocumentFullPath(doc, null);
            string folder = Path.Combine(SysWorkFolder.DocumentRoot, "srv.example " + _library + "!7");
            Assert.Equal(Path.Combine(folder, "Brief_ draft (12.3).docx"), path);

            // GetDocumentFullPath only computes the path. The folder and the file are made here,
            // and WriteDocumentProfile then records the profile against that file, which the
            // lookups below read.
            Directory.CreateDirectory(folder);
            File.WriteAllText(path, "version 3");
            doc.WriteDocumentProfile(path);

            IWDocument back = WDocumentManager.GetWObjectFromPath(path);
            Assert.Equal(doc.ID, back.ID);
            Assert.Equal("srv.example", back.ServerName);
            Assert.Equal("Brief: draft", back.Description);
            Assert.True(back.IsCheckedOut);
            Assert.Equal(path, back.FilePath);
            // The copy is found by id alone, with no path given.
            Assert.Equal(path, WDocumentManager.GetWDocumentFromID(_library + "!12.3", null).FilePath);
            Assert.Equal(_library + "!7", WWorkspaceProfileManager.GetWWorkspaceFromPath(folder).ID);

            // A newly profiled copy counts as unmodified; rewriting its content turns
            // IsWorkSiteFileModified true.
            Assert.False(WDocumentManager.IsWorkSiteFileModified(path, null));
            File.WriteAllText(path, "edited offline");
            Assert.True(WDocumentManager.IsWorkSiteFileModified(path, null));

            File.WriteAllText(_outside, "not a copy");
            string unprofiled = Path.Combine(folder, "notes.txt");
            File.WriteAllText(unprofiled, "no record");
            // Three misses follow: a file outside DocumentRoot, a file in the workspace folder
            // with no profile, and version 12.4, when the only copy is 12.3.
            Assert.Null(WDocumentManager.GetWObjectFromPath(_outside));
            Assert.False(WDocumentManager.IsWorkSiteDocument(unprofiled, out IWDocument none));
            Assert.Null(WDocumentManager.GetWDocumentFromID(_library + "!12.4", null));
        }

        [Fact]
        public void LostRecordComesBackFromItsBackupAndAPresentOneStays()
        {
            WDocument doc = Document(null);
            string path = WDocumentManager.GetDocumentFullPath(doc, null);
            // With no workspace, the folder comes only from the computed path and is created from
            // it.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "version 3");
            doc.WriteDocumentProfile(path);

            // Backup, then remove: lookup by path gives null until RestoreDocumentProfile puts the
            // backed-up record back.
            WDocProfileManager.BackupDocumentProfile(path);
            WDocProfileManager.RemoveDocumentProfile(path);
            Assert.Null(WDocProfileManager.GetWDocumentFromPath(path));
            WDocProfileManager.RestoreDocumentProfile(path);
            Assert.Equal(doc.ID, WDocProfileManager.GetWDocumentFromPath(path).ID);

            // A backup written for another id, 99.1, does not displace a record that is present:
            // the restore keeps 12.3.
            WDocProfileManager.WriteBackupDocumentProfile(new WDocument { ID = _library + "!99.1" }, path);
            WDocProfileManager.RestoreDocumentProfile(path);
            Assert.Equal(doc.ID, WDocProfileManager.GetWDocumentFromPath(path).ID);
            // Once the record is removed again, restoring brings back neither record, and the
            // lookup gives null.
            WDocProfileManager.RemoveDocumentProfile(path);
            WDocProfileManager.RestoreDocumentProfile(path);
            Assert.Null(WDocProfileManager.GetWDocumentFromPath(path));
        }
    }
}

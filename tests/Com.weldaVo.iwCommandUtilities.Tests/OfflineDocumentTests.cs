/*
 * Tests WPortableManager. GetPortableDocumentType sorts documents by id and database into offline
 * new document, offline new version, online or unknown, and HasUnloadedDocument and
 * FindFirstOfflineNewVersion scan the local document root. The scan test writes a local copy and
 * its profile where WDocumentManager places them and edits it. It then adds a sibling named with
 * version 0, which is taken as a version made offline. A random library and extension keep the
 * scan from matching other runs' files, and Dispose removes this run's folders.
 */
using System;
using System.IO;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    /// <summary>
    /// Offline documents: which ids are documents made or versioned offline, and the scan of the
    /// document root for local copies still to upload.
    /// </summary>
    public class OfflineDocumentTests : IDisposable
    {
        private readonly string _library = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Random extension used as the scan filter, so only this run's files can match.
        /// </summary>
        private readonly string _extension = ".o" + Guid.NewGuid().ToString("N").Substring(0, 6);

        public void Dispose()
        {
            foreach (string folder in Directory.GetDirectories(SysWorkFolder.DocumentRoot, "srv.example " + _library + "*"))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OfflineIdsTellNewDocumentsFromNewVersions()
        {
            // A virtual document whose virtual id has version 0 is a new document. In the offline
            // database, version 0 is a new version and any other version is unknown, while an
            // ordinary database gives online.
            Assert.Equal(WPortableManager.PortableDocumentType.OfflineNewDocument,
                WPortableManager.GetPortableDocumentType(new WDocument { IsVirtual = true, VirtualID = "OFFLINE!0.0" }));
            Assert.Equal(WPortableManager.PortableDocumentType.OfflineNewVersion,
                WPortableManager.GetPortableDocumentType(new WDocument { Database = "offline", ID = "offline!42.0" }));
            Assert.Equal(WPortableManager.PortableDocumentType.Unknown,
                WPortableManager.GetPortableDocumentType(new WDocument { Database = "offline", ID = "offline!42.3" }));
            Assert.Equal(WPortableManager.PortableDocumentType.OnlineDocument,
                WPortableManager.GetPortableDocumentType(new WDocument { Database = "DB", ID = "DB!42.3" }));
            // A null document is not portable, while a workspace id in the Offline library is.
            Assert.False(WPortableManager.IsPortableDocument(null));
            Assert.True(WPortableManager.IsPortableWorkspace("Offline!0"));
        }

        [Fact]
        public void ScanFindsAnEditedLocalCopyAndTheFirstOfflineNewVersion()
        {
            var doc = new WDocument("{\"id\":\"" + _library + "!77.2\",\"database\":\"" + _library + "\",\"name\":\"Memo\",\"extension\":\"" + _extension.Substring(1) +
                "\",\"document_number\":77,\"version\":2,\"workspace_id\":\"" + _library + "!5\"}", "https://srv.example/");
            string path = WDocumentManager.GetDocumentFullPath(doc, null);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "as downloaded");
            doc.WriteDocumentProfile(path);
            string[] filter = { _extension };

            // The untouched copy does not count as unloaded, but rewriting its content makes it
            // count.
            Assert.False(WPortableManager.HasUnloadedDocument(null, filter, new string[0]));
            File.WriteAllText(path, "edited offline");
            Assert.True(WPortableManager.HasUnloadedDocument(null, filter, new string[0]));
            // The last argument lists paths to skip, matched ignoring case, so the edited copy is
            // excluded.
            Assert.False(WPortableManager.HasUnloadedDocument(null, filter, new[] { path.ToUpperInvariant() }));

            // No version-0 sibling exists yet, so the result is empty.
            Assert.Equal(string.Empty, WPortableManager.FindFirstOfflineNewVersion(doc, null));
            // A sibling named after the document with its number and version 0 is returned as the
            // first offline new version.
            string offlineVersion = Path.Combine(Path.GetDirectoryName(path), "Memo (77.0)" + _extension);
            File.WriteAllText(offlineVersion, "new version made offline");
            Assert.Equal(offlineVersion, WPortableManager.FindFirstOfflineNewVersion(doc, null));
        }
    }
}

/*
 * Tests the link manager against real files: each test builds a .docx package with
 * System.IO.Packaging or a .doc compound file with OpenMcdf, hands WOLELinkManager a WDocument
 * that carries the Link text, then checks what ShouldUpdateLinks writes and what the read methods
 * give back. xUnit makes a new instance for each test, so every test gets its own temp folder, and
 * Dispose removes it. AssertLinkedDocuments is the shared check that both entries of Link come
 * back parsed.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using OfficeStandIn;
using OpenMcdf;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Xunit;

namespace Com.weldaVo.iwCommandUtilities.Tests
{
    /// <summary>
    /// The link stream inside Office files: written to and read back from an OpenXML package and
    /// a compound file, parsed into the linked documents; a read-only file is left alone and a
    /// file of another format has no links.
    /// </summary>
    public class LinkStreamTests : IDisposable
    {
        /// <summary>
        /// Two entries, each closed by '*'. The asserts expect the first to come back as DB!12.3
        /// with AlwaysLatest true (it ends in Y) and the second as DB!15.1 with AlwaysLatest false
        /// (N), both on srv.example.
        /// </summary>
        private const string Link = "Exhibit A NetRight?!nrtdms:0:!session:srv.example:!database:DB:!document:12,3:?Y*" +
            "Exhibit B NetRight?!nrtdms:0:!session:srv.example:!database:DB:!document:15,1:?N*";

        /// <summary>
        /// The GUID gives each test instance a folder of its own, so files never clash between
        /// tests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "links-" + Guid.NewGuid().ToString("N"));

        public LinkStreamTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Attributes are reset first because a recursive Directory.Delete fails on a read-only
            // file, and the read-only test leaves one behind.
            foreach (string file in Directory.GetFiles(_folder))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// compound is set to match the file the test builds: true for the .doc compound files,
        /// false for the .docx package. The asserts show that the text the manager writes is the
        /// weldaVoLink property set here.
        /// </summary>
        private static WDocument LinkedDocument(bool compound)
        {
            var doc = new WDocument("{\"id\":\"DB!20.1\",\"database\":\"DB\",\"name\":\"Brief\",\"extension\":\"docx\"}", "https://srv.example/") { IsCompoundFile = compound };
            doc.AdditionalProperties.AddItem("weldaVoLink", Link);
            doc.SetAsWorkOleLinkDocument();
            return doc;
        }

        private static void AssertLinkedDocuments(WOLELinkManager manager)
        {
            // The raw text comes back through the out parameter, and the parsed entries come back
            // in the order they appear in it.
            IWObjects parts = manager.GetLinkedPartialDocuments(out string links);
            Assert.Equal(Link, links);
            IWPartialDocument[] docs = parts.Cast<IWPartialDocument>().ToArray();
            Assert.Equal(new[] { "DB!12.3", "DB!15.1" }, docs.Select(d => d.ID));
            Assert.All(docs, d => Assert.Equal("srv.example", d.ServerName));
            Assert.True(((WPartialDocument)docs[0]).AlwaysLatest);
            Assert.False(((WPartialDocument)docs[1]).AlwaysLatest);
        }

        [Fact]
        public void LinkIsWrittenIntoAnOpenXmlPackageAndReadBackWhileTheFileIsOpen()
        {
            string path = Path.Combine(_folder, "brief.docx");
            // A minimal package holds one main part and the officeDocument relationship, and no
            // link yet, so the first read gives an empty string.
            using (Package package = Package.Open(path, FileMode.Create))
            {
                PackagePart main = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative), "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
                using (var writer = new StreamWriter(main.GetStream()))
                {
                    writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"/>");
                }
                package.CreateRelationship(main.Uri, TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
            }
            var manager = new WOLELinkManager(LinkedDocument(false), path);
            Assert.Equal(string.Empty, manager.GetLinksFromFile());

            // The result is not asserted for the package; the read-back below is what shows the
            // link was written.
            manager.ShouldUpdateLinks();

            AssertLinkedDocuments(manager);
            // A second handle opened with FileShare.ReadWrite keeps the file busy, to show that
            // the opened-file reader still gets the link.
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                Assert.Equal(Link, manager.GetLinksFromOpenedWordFile());
            }
        }

        [Fact]
        public void LinkIsWrittenIntoACompoundFileOnceAndReadBack()
        {
            string path = Path.Combine(_folder, "brief.doc");
            // The file holds only a three-byte WordDocument stream, so it starts with no links.
            using (RootStorage root = RootStorage.Create(path, OpenMcdf.Version.V3, StorageModeFlags.None))
            using (CfbStream body = root.CreateStream("WordDocument"))
            {
                body.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
            var manager = new WOLELinkManager(LinkedDocument(true), path);
            Assert.Equal(string.Empty, manager.GetLinksFromFile());

            // This returns true because the file had no link before the call.
            Assert.True(manager.ShouldUpdateLinks());

            AssertLinkedDocuments(manager);
            Assert.Equal(Link, manager.GetLinksFromOpenedExcelFile());
            // Reopening the file shows that writing the link kept the existing WordDocument
            // stream.
            using (RootStorage root = RootStorage.OpenRead(path, StorageModeFlags.None))
            {
                Assert.True(root.ContainsEntry("WordDocument"));
            }
        }

        [Fact]
        public void AChangedLinkIsWrittenOverTheOldLinkOfACompoundFile()
        {
            string path = Path.Combine(_folder, "relinked.doc");
            using (RootStorage root = RootStorage.Create(path, OpenMcdf.Version.V3, StorageModeFlags.None))
            using (CfbStream links = root.CreateStream("weldaVo_FileLinks"))
            {
                // The old stream holds Link plus a third entry, in UTF-16, so it is longer than
                // the new text.
                byte[] old = System.Text.Encoding.Unicode.GetBytes(Link + "Exhibit C NetRight?!nrtdms:0:!session:srv.example:!database:DB:!document:16,1:?N*");
                links.Write(old, 0, old.Length);
            }

            var manager = new WOLELinkManager(LinkedDocument(true), path);
            Assert.True(manager.ShouldUpdateLinks());

            // Only the two current entries come back, so the longer old stream was overwritten
            // with nothing left over from the third entry.
            AssertLinkedDocuments(manager);
        }

        [Fact]
        public void ReadOnlyFileIsNotWrittenAndOtherFormatsHaveNoLinks()
        {
            string path = Path.Combine(_folder, "readonly.doc");
            RootStorage.Create(path, OpenMcdf.Version.V3, StorageModeFlags.None).Dispose();
            File.SetAttributes(path, FileAttributes.ReadOnly);
            byte[] before = File.ReadAllBytes(path);
            // With the read-only attribute set, ShouldUpdateLinks returns false and the byte
            // comparison shows the file is untouched.
            Assert.False(new WOLELinkManager(LinkedDocument(true), path).ShouldUpdateLinks());
            Assert.Equal(before, File.ReadAllBytes(path));

            var word = new WordApplication();
            string saved = Path.Combine(_folder, "standin.docx");
            word.Documents.Add().SaveAs2(saved);
            // A file saved by WordApplication gives an empty string whether the document is marked
            // compound or not.
            Assert.Equal(string.Empty, new WOLELinkManager(LinkedDocument(false), saved).GetLinksFromFile());
            Assert.Equal(string.Empty, new WOLELinkManager(LinkedDocument(true), saved).GetLinksFromFile());
            // A path where no file exists gives null, not an empty collection.
            Assert.Null(new WOLELinkManager(LinkedDocument(false), Path.Combine(_folder, "missing.docx")).GetLinkedPartialDocuments(out _));
        }
    }
}

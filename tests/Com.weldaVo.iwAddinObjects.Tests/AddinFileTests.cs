/*
 * Checks the add-in's file objects. One test writes a local copy and its profile where
 * WDocumentManager expects them and opens the copy in the test Word application. It then checks
 * that the file's WDocument comes from that profile, is read again only once the file is saved and
 * looks newer, is copied by CreateInstance, and is also found through a protected-view window. The
 * other test shows that WAddinFiles keys entries by trimmed, case-insensitive name, skips
 * duplicates and unnamed files, and throws RangeException on a bad index.
 */
using System;
using System.IO;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.IWAddinInterfaces;
using Microsoft.Office.Interop.Word;
using OfficeStandIn;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Xunit;

namespace Com.weldaVo.iwAddinObjects.Tests
{
    /// <summary>
    /// The add-in's file objects: a file open in the host (also in protected view) finds the
    /// profile of its local copy and reads it again once the host saved the file; the collection
    /// keys files by name.
    /// </summary>
    public class AddinFileTests : IDisposable
    {
        /// <summary>
        /// Random library name, so the folders this instance creates under the shared document root
        /// can be found and removed by prefix.
        /// </summary>
        private readonly string _library = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public void Dispose()
        {
            // Local copies sit in folders named after the server host and the library, so this
            // prefix matches only this instance's folders.
            foreach (string folder in Directory.GetDirectories(SysWorkFolder.DocumentRoot, "srv.example " + _library + "*"))
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FileOpenInTheHostFindsItsProfileAndRereadsItAfterASave()
        {
            var doc = new WDocument("{\"id\":\"" + _library + "!31.2\",\"database\":\"" + _library + "\",\"name\":\"Lease\",\"extension\":\"docx\",\"document_number\":31,\"version\":2}", "https://srv.example/");
            // GetDocumentFullPath gives the local path for the profile, so the folder and file
            // must exist there before WriteDocumentProfile is called.
            string path = WDocumentManager.GetDocumentFullPath(doc, null);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "first draft");
            doc.WriteDocumentProfile(path);

            var word = new WordApplication();
            Document opened = word.Documents.Open(path);
            var file = new WAddinFile { FullName = opened.FullName, Object = opened };
            Assert.Equal(Path.GetFileName(path), file.Name);
            Assert.Equal(".docx", file.Extension);
            Assert.Equal(path, file.FullName);
            Assert.Same(opened, file.Object);
            Assert.Equal(doc.ID, file.WDocument.ID);

            // Changing the profile on disk alone leaves the cached description at Lease.
            doc.Description = "Lease, signed";
            doc.WriteDocumentProfile(path);
            Assert.Equal("Lease", file.WDocument.Description);
            opened.Save();
            // Moving the write time five seconds ahead makes the file look newer than when its
            // profile was read, even if the save lands in the same clock tick, after which the new
            // description is read.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow.AddSeconds(5));
            Assert.Equal("Lease, signed", file.WDocument.Description);

            // CreateInstance gives the copy its own WDocument with the same id.
            IWAddinFile copy = WAddinFile.CreateInstance(file);
            Assert.NotSame(file.WDocument, copy.WDocument);
            Assert.Equal(file.WDocument.ID, copy.WDocument.ID);

            // A file reached through a protected-view window finds its profile from FullName
            // alone, with no Object set, while a bare name such as Document1 has no profile and
            // gives null.
            ProtectedViewWindow view = word.ProtectedViewWindows.Open(path);
            Assert.Equal(doc.ID, new WAddinFile { FullName = view.Document.FullName }.WDocument.ID);
            Assert.Null(new WAddinFile { FullName = "Document1" }.WDocument);
        }

        [Fact]
        public void FilesAreKeyedByNameIgnoringCase()
        {
            var files = new WAddinFiles();
            // This path differs from the first only in folder and case, so it counts as the same
            // name; it and the unnamed file are not added, leaving a count of two.
            files.Add(new WAddinFile { FullName = "/tmp/a/Brief.docx" });
            files.Add(new WAddinFile { FullName = "/tmp/b/BRIEF.DOCX" });
            files.Add(new WAddinFile());
            files.Add(new WAddinFile { FullName = "/tmp/a/Memo.docx" });
            Assert.Equal(2, files.Count);
            // Lookup trims spaces, ignores case and returns the entry added first.
            Assert.Equal("/tmp/a/Brief.docx", files.ItemByName(" brief.docx ").FullName);
            // Indexes are zero-based, so with two entries index 2 is out of range.
            Assert.Throws<RangeException>(() => files.ItemByIndex(2));

            files.RemoveByName("BRIEF.docx");
            Assert.Null(files.ItemByName("Brief.docx"));
            // Removing Brief shifts Memo to index 0.
            Assert.Equal("Memo.docx", files.ItemByIndex(0).Name);
            files.RemoveByIndex(0);
            Assert.Equal(0, files.Count);
            // Removing from an empty collection also throws RangeException.
            Assert.Throws<RangeException>(() => files.RemoveByIndex(0));
        }
    }
}

/*
 * Tests the application wrappers that WIntegratedAppFactory builds over the OfficeStandIn Excel,
 * Word and PowerPoint objects. Files open either normally or in protected view, and the tests
 * check that counts, lookups, the active document, the recently used list and closing tell the two
 * apart. Each instance works in its own temp folder, which Dispose deletes.
 */
using System;
using System.IO;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using OfficeStandIn;
using weldaVo.IWInterfaces;
using weldaVo.Work.Integration.Objects;
using Xunit;

namespace weldaVo.Work.Integration.Objects.Tests
{
    /// <summary>The application wrappers' file lookups over normal and protected-view documents, for each host.</summary>
    public class OfficeApplicationTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "officeapps-" + Guid.NewGuid().ToString("N"));

        public OfficeApplicationTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string NewFile(string name)
        {
            string path = Path.Combine(_root, name);
            File.WriteAllText(path, "content of " + name);
            return path;
        }

        [Fact]
        public void ExcelFilesAreFoundInNormalAndProtectedViewAndClosed()
        {
            var excel = new ExcelApplication();
            string book = NewFile("book.xlsx"), mail = NewFile("attachment.xlsx");
            // AddToMru puts the book on the recently used list, which RemoveFromFileMRU later
            // relies on.
            excel.Workbooks.Open(book, AddToMru: true);
            excel.ProtectedViewWindows.Open(mail, null, null, null);
            using (IWOfficeApplication app = WIntegratedAppFactory.CreateOfficeApplication(excel))
            {
                // true counts protected-view files too: 2 files with true against 1 without.
                Assert.Equal(2, app.GetFileCount(true));
                Assert.Equal(1, app.GetFileCount(false));
                Assert.True(app.IsFileProtected(mail));
                Assert.False(app.IsFileProtected(book));
                Assert.True(app.IsFileOpened(mail, out IWIntegratedDocument doc));
                Assert.True(((IWExcelDocument)doc).IsProtected());
                // The flag works the same way here: a protected file is found only when true is
                // passed.
                Assert.Null(app.GetOfficeDocument(mail, false));
                Assert.Equal(mail, app.GetOfficeDocument(mail, true).FullName);
                // The file opened last, here the protected one, is the active document.
                Assert.Equal(mail, app.ActiveDocument.FullName);
                // The lookup by name ignores case: "BOOK.xlsx" finds book.xlsx.
                Assert.Equal(book, ((WOfficeApplication)app).GetOpenedFullNameByName("BOOK.xlsx"));

                Assert.True(app.RemoveFromFileMRU(book, false));
                // After a successful removal, a second removal of the same file reports false.
                Assert.False(app.RemoveFromFileMRU(book, false));
                Assert.True(app.CloseFile(book));
                Assert.False(app.IsFileOpened(book));
                Assert.True(app.CloseFile(mail));
                Assert.Equal(0, app.GetFileCount(true));
            }
        }

        [Fact]
        public void WordAndPowerPointWrappersFindTheirDocuments()
        {
            var word = new WordApplication();
            string letter = NewFile("letter.docx"), draft = NewFile("draft.docx");
            word.Documents.Open(letter);
            word.ProtectedViewWindows.Open(draft);
            using (IWOfficeApplication app = WIntegratedAppFactory.CreateOfficeApplication(word))
            {
                // Word reports OLE linking support, and the PowerPoint wrapper below does not.
                Assert.True(app.CanSupportOleLinking());
                Assert.True(app.IsFileProtected(draft));
                Assert.Equal(draft, app.ActiveDocument.FullName);
                Assert.True(((IWWordDocument)app.GetOfficeDocument(draft, true)).IsProtected());
                Assert.False(((IWWordDocument)app.GetOfficeDocument(letter, true)).IsProtected());
                Assert.True(app.CloseFile(letter));
                // Only the protected draft is still open after letter is closed.
                Assert.Equal(1, app.GetFileCount(true));
            }

            var ppt = new PowerPointApplication();
            string deck = NewFile("deck.pptx");
            ppt.Presentations.Open(deck);
            using (IWOfficeApplication app = WIntegratedAppFactory.CreateOfficeApplication(ppt))
            {
                Assert.False(app.CanSupportOleLinking());
                Assert.Equal(deck, app.ActiveDocument.FullName);
                Assert.False(((WOfficeApplication)app).IsFileInUseForCoAuthoring(deck));
                // Two different files can be compared, but a file cannot be compared with itself.
                Assert.True(((WPowerPointApplication)app).CanCompare(deck, NewFile("deck2.pptx")));
                Assert.False(((WPowerPointApplication)app).CanCompare(deck, deck));
                Assert.True(app.CloseFile(deck));
            }
        }

        [Fact]
        public void ObjectsOfNoOfficeHostGetNoWrapper()
        {
            // An object that is not an Office application gives null and does not throw.
            Assert.Null(WIntegratedAppFactory.CreateOfficeApplication(new object()));
            // A document name that the application has not opened gives no wrapper.
            Assert.Null(WOfficeDocumentFactory.CreateOfficeDocument("report.docx", new WordApplication()));
            // The test expects no OLE link handler for an Excel wrapper.
            Assert.Null(WOfficeDocumentFactory.CreateOleLinkHandler(WIntegratedAppFactory.CreateOfficeApplication(new ExcelApplication()), NewFile("book.xlsx")));
        }
    }
}

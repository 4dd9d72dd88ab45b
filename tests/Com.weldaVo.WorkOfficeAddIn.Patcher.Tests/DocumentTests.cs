using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using Microsoft.Office.Interop.Word;
using OfficeStandIn;
using weldaVo.IWInterfaces;
using Xunit;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher.Tests
{
    /// <summary>Opening, saving and inserting through the patchers, on documents kept in files.</summary>
    public class DocumentTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "patcher-" + Guid.NewGuid().ToString("N"));

        public DocumentTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string NewFile(string name, string text)
        {
            string path = Path.Combine(_root, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void DocumentsOpenReadOnlyOrInProtectedViewAndAMissingOneFails()
        {
            var word = new WordApplication();
            string memo = NewFile("memo.docx", "Hello"), mail = NewFile("mail.docx", "From outside");
            bool cancel = false;

            Assert.Equal(0, BaseOfficeAppPatcher.OpenDocument(word, memo, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, ref cancel));
            Assert.Equal(0, BaseOfficeAppPatcher.OpenDocument(word, memo, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, ref cancel));
            Assert.Equal(1, BaseOfficeAppPatcher.GetDocumentCount(word, true));
            Assert.True(BaseOfficeAppPatcher.IsSaveAllowed(word, false));

            Assert.Equal(0, BaseOfficeAppPatcher.OpenDocument(word, mail, IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_OPEN_PROTECTEDMODE, ref cancel));
            Assert.Equal(2, BaseOfficeAppPatcher.GetDocumentCount(word, true));
            Assert.True(BaseOfficeAppPatcher.IsProtectedViewActivated(word, null));
            using (var dialogs = new DialogCloser())
            {
                Assert.False(BaseOfficeAppPatcher.IsAllowedinProtectedView(word, "not in protected view"));
                Assert.Equal(-1, BaseOfficeAppPatcher.OpenDocument(word, Path.Combine(_root, "gone.docx"), IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, ref cancel));
                Assert.Equal(2, dialogs.Captions.Count);
            }

            var excel = new ExcelApplication();
            string book = NewFile("book.xlsx", "1");
            Assert.Equal(0, BaseOfficeAppPatcher.OpenDocument(excel, book, IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY, ref cancel));
            Assert.True(BaseOfficeAppPatcher.IsFileReadOnly(excel, book));

            var ppt = new PowerPointApplication();
            Assert.Equal(0, BaseOfficeAppPatcher.OpenDocument(ppt, NewFile("deck.pptx", "One"), IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_OPEN_PROTECTEDMODE, ref cancel));
            Assert.True(BaseOfficeAppPatcher.IsProtectedViewActivated(ppt, null));
            Assert.False(BaseOfficeAppPatcher.IsSaveAllowed(ppt, false));
        }

        [Fact]
        public void SaveAsWritesTheFormatOfTheChosenType()
        {
            var word = new WordApplication();
            string memo = NewFile("memo.docx", "Hello");
            Document doc = word.Documents.Open(memo);
            object format = null;
            int rtf = BaseOfficeAppPatcher.GetFileSaveAsType(word, -1, "rtf", ref format);

            Assert.Equal((int)WdSaveFormat.wdFormatRTF, rtf);
            Assert.True(BaseOfficeAppPatcher.SaveDocumentWatchFormatInstalled(word, doc, Path.Combine(_root, "out", "memo.rtf"), rtf, format));
            Assert.Equal(Path.Combine(_root, "out", "memo.rtf"), doc.FullName);
            Assert.True(BaseOfficeAppPatcher.HasFormatChanged(word, new WAddinFile { FullName = memo, Object = doc }));
            Assert.Equal(-1, BaseOfficeAppPatcher.GetFileSaveAsType(word, -1, "exe", ref format));

            var excel = new ExcelApplication();
            var book = excel.Workbooks.Open(NewFile("book.xlsx", "1"));
            Assert.True(BaseOfficeAppPatcher.SaveDocumentWatchFormatInstalled(excel, book, Path.Combine(_root, "book.csv"), BaseOfficeAppPatcher.GetFileSaveAsType(excel, -1, "csv", ref format), format));
            Assert.True(BaseOfficeAppPatcher.CancelNoneNativeFileTypeSave(excel, (int)book.FileFormat, book.FullName));
            Assert.False(BaseOfficeAppPatcher.CancelNoneNativeFileTypeSave(excel, 51, Path.Combine(_root, "book.xlsx")));
            Assert.False(BaseOfficeAppPatcher.CancelNoneNativeFileTypeSave(new PowerPointApplication(), 0, "deck.pptx"));
            Assert.True(BaseOfficeAppPatcher.CancelNoneNativeFileTypeSave(new PowerPointApplication(), 0, "deck.odp"));
        }

        [Fact]
        public void ASaveThatFailsOverAnExistingFileIsNoSuccess()
        {
            var word = new WordApplication();
            string memo = NewFile("memo.docx", "Hello"), book = NewFile("book.xlsx", "1");
            Document doc = word.Documents.Open(memo, ReadOnly: true);
            var excel = new ExcelApplication();
            var workbook = excel.Workbooks.Open(book, ReadOnly: true);
            string tooLong = Path.Combine(_root, new string('d', 200), new string('f', 60) + ".docx");
            Directory.CreateDirectory(Path.GetDirectoryName(tooLong));
            File.WriteAllText(tooLong, "Kept");

            using (var dialogs = new DialogCloser())
            {
                Assert.False(BaseOfficeAppPatcher.SaveDocumentWatchFormatInstalled(word, doc, memo, -1, null));
                Assert.False(BaseOfficeAppPatcher.SaveDocumentWatchFormatInstalled(excel, workbook, book, -1, null));
                Assert.Equal(2, dialogs.Captions.Count);
            }
            Assert.False(BaseOfficeAppPatcher.SaveDocumentWatchFormatInstalled(word, doc, tooLong, -1, null));
        }

        [Fact]
        public void ResettingANamedDocumentReopensItAndLeavesTheActiveOneOpen()
        {
            var word = new WordApplication();
            string memo = NewFile("memo.docx", "Hello");
            Document doc = word.Documents.Open(memo), other = word.Documents.Open(NewFile("other.docx", "Other"));
            var reset = (Func<Application, string, bool>)Delegate.CreateDelegate(typeof(Func<Application, string, bool>),
                typeof(BaseOfficeAppPatcher).Assembly.GetType("Com.weldaVo.WorkOfficeAddIn.Patcher.WordO15Patcher").GetMethod("RequestResetClipboardOnFileClose", BindingFlags.NonPublic | BindingFlags.Static));

            Assert.True(reset(word, memo));
            Assert.Equal(2, word.Documents.Count);
            Assert.Contains(other, word.Documents.Cast<Document>());
            Assert.DoesNotContain(doc, word.Documents.Cast<Document>());
        }

        [Fact]
        public void FilesAndLinksAreInsertedAtTheSelection()
        {
            var word = new WordApplication();
            Document doc = word.Documents.Open(NewFile("memo.docx", "Intro"));
            string clause = NewFile("clause.docx", "Clause text");

            Assert.True(BaseOfficeAppPatcher.InsertFile(word, new WAddinFile { FullName = clause }, IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE));
            Assert.Contains("Clause text", doc.StoryRanges[WdStoryType.wdMainTextStory].Text);
            var link = new WAddinFile { FullName = clause, LinkedTarget = "https://server.example/doc/1", LinkDisplayText = "Document 1\r" };
            Assert.True(BaseOfficeAppPatcher.InsertHyperLink(word, new MergeEvents(), link, IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTHYPERLINK));
            Assert.Equal(1, doc.Hyperlinks.Count);
            Assert.Contains("Document 1", doc.StoryRanges[WdStoryType.wdMainTextStory].Text);
            Assert.False(BaseOfficeAppPatcher.InsertFile(new ExcelApplication(), new WAddinFile { FullName = clause }, IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE));
        }

        [Fact]
        public void LinkEntriesStayForTheFilesAnIncludeFieldStillLinks()
        {
            var word = new WordApplication();
            Document doc = word.Documents.Open(NewFile("memo.docx", "Intro"));
            string exhibit = NewFile("Exhibit A.docx", "Exhibit text"), gone = Path.Combine(_root, "Exhibit B.docx");
            word.Selection.InsertFile(exhibit, Link: true);
            string kept = exhibit + "?!nrtdms:0:!session:srv.example:!database:DB1:!document:12,3:?Y*";

            Assert.Equal(kept, BaseOfficeAppPatcher.BuildweldaVoStream(word, doc, doc.FullName, kept + gone + "?!nrtdms:0:!session:srv.example:!database:DB1:!document:15,1:?N*"));
        }

        [Fact]
        public void PrintRangesCountAPageOfASectionAndPagesToTheEnd()
        {
            var word = new WordApplication();
            string lines = string.Join("\n", Enumerable.Repeat("Clause", 200));
            Document doc = word.Documents.Open(NewFile("brief.docx", "<document><text>" + lines + "</text><section /><section /></document>"));
            var count = (Func<Application, string, int, int>)Delegate.CreateDelegate(typeof(Func<Application, string, int, int>),
                typeof(BaseOfficeAppPatcher).Assembly.GetType("Com.weldaVo.WorkOfficeAddIn.Patcher.WordO15Patcher").GetMethod("GetPrintedPages", BindingFlags.NonPublic | BindingFlags.Static));

            Assert.Equal(4, BaseOfficeAppPatcher.GetTotalPrintedPages(word, doc));
            Assert.Equal(1, count(word, "p3s2", 0));
            Assert.Equal(3, count(word, "2-", 0));
            Assert.Equal(4, count(word, "1,2-", 0));
        }
    }
}

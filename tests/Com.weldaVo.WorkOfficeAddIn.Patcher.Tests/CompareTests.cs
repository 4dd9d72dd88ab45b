using System;
using System.IO;
using System.Linq;
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using Microsoft.Office.Interop.Word;
using OfficeStandIn;
using weldaVo.IWInterfaces;
using Xunit;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher.Tests
{
    /// <summary>Comparing, combining and merging Word documents kept in files.</summary>
    public class CompareTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "compare-" + Guid.NewGuid().ToString("N"));
        private readonly WordApplication _word = new WordApplication();
        private readonly string _original, _revised;

        public CompareTests()
        {
            Directory.CreateDirectory(_root);
            _original = NewFile("v1.docx", "Alpha\nBeta\nGamma");
            _revised = NewFile("v2.docx", "Alpha\nGamma\nDelta");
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

        private CompareOptions Options() => new CompareOptions
        {
            OriginalDocument = new WAddinFile { FullName = _original },
            RevisedDocument = new WAddinFile { FullName = _revised }
        };

        private static string Text(object doc) => ((Document)doc).StoryRanges[WdStoryType.wdMainTextStory].Text;

        [Fact]
        public void CompareMarksTheChangesInANewDocumentAndClosesTheFilesItOpened()
        {
            var events = new MergeEvents();
            object result = BaseOfficeAppPatcher.CompareDocument(_word, events, Options());

            Assert.Equal("Alpha\r[-Beta-]\rGamma\r[+Delta+]\r", Text(result));
            Assert.Equal(new[] { IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_COMPARE }, events.Fired);
            Assert.Null(BaseOfficeAppPatcher.GetOfficeObjectByFileName(_word, _original));
            Assert.Null(BaseOfficeAppPatcher.GetOfficeObjectByFileName(_word, _revised));

            events.Cancel = true;
            Assert.Null(BaseOfficeAppPatcher.CompareDocument(_word, events, Options()));
            Assert.Equal(2, events.Fired.Count);
        }

        [Fact]
        public void CombineKeepsTheParagraphsOfBoth()
        {
            object result = BaseOfficeAppPatcher.CombineDocument(_word, new MergeEvents(), Options());

            Assert.Equal("Alpha\rBeta\rGamma\rDelta\r", Text(result));
            var cancelled = new MergeEvents { Cancel = true };
            Assert.Equal(false, BaseOfficeAppPatcher.CombineDocument(_word, cancelled, Options()));
            Assert.Equal(new[] { IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_COMBINE }, cancelled.Fired);
        }

        [Fact]
        public void MergeBringsTheFileIntoTheActiveDocumentOrTellsItIsMissing()
        {
            Document active = _word.Documents.Open(_original);
            var events = new MergeEvents();

            Assert.True(BaseOfficeAppPatcher.CompareMergeDocument(_word, events, new WAddinFile { FullName = _revised }, IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGECURRENT));
            Assert.Equal("Alpha\rBeta\rGamma\rDelta\r", Text(active));
            Assert.Equal(new[] { IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_MERGE_CURRENT }, events.Fired);

            using (var dialogs = new DialogCloser())
            {
                Assert.False(BaseOfficeAppPatcher.CompareMergeDocument(_word, events, new WAddinFile { FullName = Path.Combine(_root, "gone.docx") },
                    IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGECURRENT));
                Assert.Single(dialogs.Captions);
            }
            Assert.False(BaseOfficeAppPatcher.CompareMergeDocument(new ExcelApplication(), events, new WAddinFile { FullName = _revised },
                IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGECURRENT));
        }
    }
}

/*
 * Tests the Word document wrapper on documents written to temp files and opened in the
 * OfficeStandIn WordApplication. The tests cover inserting and updating the weldaVo footer, the
 * fields in it, and custom document properties built from a profile and named with a firm ID.
 * FirmWordDocument supplies that ID, while the factory-made wrapper is expected to write no
 * property. Dispose clears file attributes before deleting the folder.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Word;
using OfficeStandIn;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Work.Integration.Objects;
using Xunit;

namespace weldaVo.Work.Integration.Objects.Tests
{
    /// <summary>The Word document wrapper on stand-in documents kept in files: footer, its fields, profile properties.</summary>
    public class WordDocumentTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "integration-" + Guid.NewGuid().ToString("N"));

        public WordDocumentTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // The read-only test leaves a file with the ReadOnly attribute set, and that attribute
            // would block the recursive delete.
            foreach (string file in Directory.GetFiles(_root))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(_root, true);
        }

        /// <summary>The wrapper as the add-in makes it, with the firm ID the options would give.</summary>
        private class FirmWordDocument : WWordDocument
        {
            /// <summary>
            /// Passes the document and application through unchanged; only the firm ID differs from
            /// the base wrapper.
            /// </summary>
            public FirmWordDocument(Document doc, Microsoft.Office.Interop.Word.Application app) : base(doc, app) { }

            /// <summary>
            /// Property names become this ID, a dot and the attribute name, for example
            /// "ACME.author".
            /// </summary>
            protected override string GetFirmID() => "ACME";
        }

        private Document Open(WordApplication app, string name, string text)
        {
            string path = Path.Combine(_root, name);
            File.WriteAllText(path, text);
            return app.Documents.Open(path);
        }

        /// <summary>
        /// Word collections are 1-based, so Sections[1] is the first section; only its primary
        /// footer is read.
        /// </summary>
        private static string Footer(Document doc) => doc.Sections[1].Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].Range.Text;

        [Fact]
        public void FooterIsInsertedOnceThenUpdatedAndSavedWithTheDocument()
        {
            var app = new WordApplication();
            Document doc = Open(app, "memo.docx", "Hello");
            var wdoc = (WOfficeDocument)WWordDocument.CreateInstance(doc, app);

            Assert.True(wdoc.InsertOrUpdateFooter("DB1-123.1", false));
            // The second call also returns true and replaces the value, and the checks after the
            // reload confirm this.
            Assert.True(wdoc.InsertOrUpdateFooter("DB1-123.2", false));
            doc.Save();

            // Reopening from the file in a new application shows that the footer was saved, not
            // just held in memory.
            Document reopened = new WordApplication().Documents.Open(doc.FullName);
            Assert.Contains("DB1-123.2", Footer(reopened));
            Assert.DoesNotContain("DB1-123.1", Footer(reopened));
            // Exactly one field in the footer shows that the update reused the existing field
            // instead of adding one.
            Assert.Single(reopened.StoryRanges[WdStoryType.wdPrimaryFooterStory].Fields.Cast<Field>());
            // An empty footer value is refused.
            Assert.False(wdoc.InsertOrUpdateFooter("", false));
        }

        [Fact]
        public void FooterFieldsFollowTheNewFooterValueOnlyWhereTheyExist()
        {
            var app = new WordApplication();
            Document doc = Open(app, "memo.docx", "Hello");
            var wdoc = (IWWordDocument)WWordDocument.CreateInstance(doc, app);
            // With no footer yet, updating the fields adds nothing; they change only where they
            // already exist.
            wdoc.UpdateweldaVoFooterFields("DB1-5.1");
            Assert.DoesNotContain("DB1-5.1", Footer(doc));

            wdoc.InsertOrUpdateFooter("DB1-5.1", false);
            wdoc.UpdateweldaVoFooterFields("DB1-5.2");
            Assert.Contains("DB1-5.2", Footer(doc));
            // Passing true here also succeeds and writes the new value.
            Assert.True(wdoc.InsertOrUpdateFooter("DB1-5.3", true));
            Assert.Contains("DB1-5.3", Footer(doc));
        }

        [Fact]
        public void ProfileAttributesBecomeTypedCustomPropertiesShownInTheFooter()
        {
            var app = new WordApplication();
            Document doc = Open(app, "memo.docx", "Hello");
            var wdoc = new FirmWordDocument(doc, app);
            var profile = new WDocument();
            profile.SetAttributeByID(WSProfileAttributeID.author, "ALICE");
            profile.SetAttributeByID(WSProfileAttributeID.imProfileDocNum, 123L);

            Assert.Equal("ACME.author", wdoc.AddOrUpdateCustomDocumentProperty(WSProfileAttributeID.author, profile).PropertyName);
            // The long 123L is stored and read back as the string "123".
            wdoc.AddOrUpdateCustomDocumentProperty(WSProfileAttributeID.imProfileDocNum, profile);
            // comment was never set on the profile, and the test expects its property value to be
            // "_".
            wdoc.AddOrUpdateCustomDocumentProperty(WSProfileAttributeID.comment, profile);
            Assert.False(doc.Saved);
            Assert.Equal("123", wdoc.GetExistingCustomDocumentProperty(WSProfileAttributeID.imProfileDocNum).PropertyValue);
            Assert.Equal("_", wdoc.GetExistingCustomDocumentProperty(WSProfileAttributeID.comment).PropertyValue);
            Assert.Equal(3, wdoc.GetExistingCustomDocumentProperties().Count());

            profile.SetAttributeByID(WSProfileAttributeID.author, "BOB");
            // After the profile changes, this call returns true and the stored author becomes
            // "BOB".
            Assert.True(wdoc.UpdateCustomDocumentProperties(profile));
            Assert.Equal("BOB", wdoc.GetExistingCustomDocumentProperty(WSProfileAttributeID.author).PropertyValue);
            Assert.NotNull(wdoc.InsertCustomDocumentPropertyInFooter(WSProfileAttributeID.author, profile));
            Assert.Contains("BOB", Footer(doc));

            Assert.True(wdoc.RemoveCustomDocumentProperty(WSProfileAttributeID.author));
            Assert.Null(wdoc.GetExistingCustomDocumentProperty(WSProfileAttributeID.author));
            // A second removal of the same property returns false.
            Assert.False(wdoc.RemoveCustomDocumentProperty(WSProfileAttributeID.author));
        }

        [Fact]
        public void WithoutAFirmIdNoProfilePropertyIsWritten()
        {
            var app = new WordApplication();
            Document doc = Open(app, "memo.docx", "Hello");
            var wdoc = (IWWordDocument)WWordDocument.CreateInstance(doc, app);
            var profile = new WDocument();
            profile.SetAttributeByID(WSProfileAttributeID.author, "ALICE");

            // Without a firm ID from the subclass, no property is made and null is returned.
            Assert.Null(((WWordDocument)wdoc).AddOrUpdateCustomDocumentProperty(WSProfileAttributeID.author, profile));
            Assert.False(wdoc.UpdateCustomDocumentProperties(profile));
            Assert.Empty(doc.CustomDocumentProperties.Cast<object>());
        }

        [Fact]
        public void AChangedReadOnlyDocumentCannotBeClosedWithItsChanges()
        {
            var app = new WordApplication();
            string path = Path.Combine(_root, "locked.docx");
            File.WriteAllText(path, "Hello");
            // The ReadOnly attribute is set before opening, so the wrapper reports IsReadOnly.
            File.SetAttributes(path, FileAttributes.ReadOnly);
            Document doc = app.Documents.Open(path);
            var wdoc = (WOfficeDocument)WWordDocument.CreateInstance(doc, app);

            Assert.True(wdoc.IsReadOnly);
            wdoc.InsertOrUpdateFooter("DB1-9.1", false);
            // After a change, closing returns false with either argument, and the document stays
            // open.
            Assert.False(wdoc.Close(false));
            Assert.Equal(1, app.Documents.Count);
            Assert.False(wdoc.Close(true));
        }
    }
}

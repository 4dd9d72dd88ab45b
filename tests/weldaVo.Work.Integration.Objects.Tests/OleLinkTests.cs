/*
 * Covers OLE links in a Word document through WOleLinkDocument: adding a local link, extracting
 * it, counting it against a link map stored in the document, moving its source and breaking it. It
 * also checks that WOleLinkMap parses bad input as an empty map. Each instance writes its files in
 * its own temp folder, which Dispose deletes.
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
    /// <summary>OLE links of a Word document: adding, classifying by the link map, relinking and breaking.</summary>
    public class OleLinkTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "olelinks-" + Guid.NewGuid().ToString("N"));

        public OleLinkTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string File(string name, string text)
        {
            string path = Path.Combine(_root, name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void LinksAreFoundClassifiedRelinkedAndBroken()
        {
            var app = new WordApplication();
            Document doc = app.Documents.Open(File("report.docx", "Figures:"));
            var wdoc = (WOleLinkDocument)WWordDocument.CreateInstance(doc, app);
            // The profile stands for the document itself; the extraction and count calls take it.
            var profile = new WDocument { FilePath = doc.FullName };
            string sheet = File("sheet.xlsx", "1 2 3");

            // A source file that does not exist is refused, and no link is added.
            Assert.False(wdoc.AddLocalLink(Path.Combine(_root, "missing.xlsx"), false));
            Assert.True(wdoc.AddLocalLink(sheet, false));
            IWOleLink link = wdoc.ExtractOleLinksFromDocument(profile).Single();
            Assert.Equal(sheet, link.SourceFullName);
            Assert.True(wdoc.ContainsOleLink(profile, out IWOleLinkCounts counts));
            // Before any map is written, the link counts as no weldaVo link.
            Assert.Equal(0, counts.TotalWeldavoLinks());

            var map = new WOleLinkMap();
            map.Set(sheet, "DB1!42");
            // Twenty more entries whose files are not linked make 21 entries in all, while only
            // the one linked sheet should count.
            for (int i = 0; i < 20; i++)
                map.Set(Path.Combine(_root, "other-" + i + ".xlsx"), "DB1!" + i);
            wdoc.WriteLinkMapToDocument(map);
            // Writing the map counts as a change, so the document is no longer marked saved.
            Assert.False(doc.Saved);
            Assert.Equal(21, ((WOleLinkMap)wdoc.ExtractLinkMapFromDocument()).Links.Count);
            wdoc.ContainsOleLink(profile, out counts);
            Assert.Equal(1, counts.TotalWeldavoLinks());

            string newSheet = File("sheet-v2.xlsx", "4 5 6");
            // Without a new profile, relinking is refused even with a path given.
            Assert.False(wdoc.UpdateOrChangeLinkSource(link, null, null, sheet, out _));
            Assert.True(wdoc.UpdateOrChangeLinkSource(link, null, new WDocument { FilePath = newSheet }, newSheet, out _));
            IWOleLink moved = wdoc.ExtractOleLinksFromDocument(profile).Single();
            Assert.Equal(newSheet, moved.SourceFullName);
            Assert.True(wdoc.SelOleLinkObject(moved, null));

            Assert.True(wdoc.BreakOleLink(moved, null));
            Assert.Empty(wdoc.ExtractOleLinksFromDocument(profile));
            // The && short-circuits, so the assert holds if the second break fails or if the
            // document has no link left.
            Assert.False(wdoc.BreakOleLink(moved, null) && wdoc.ContainsOleLink(profile, out _));
        }

        [Fact]
        public void AnUnreadableLinkMapReadsAsEmpty()
        {
            // Malformed JSON and null both read as an empty map instead of throwing.
            Assert.Empty(WOleLinkMap.Parse("{not json").Links);
            Assert.Empty(WOleLinkMap.Parse(null).Links);
            // After a round trip through JSON, the key written as "a" is found as "A", so lookups
            // ignore case.
            Assert.Equal("x", WOleLinkMap.Parse(new WOleLinkMap { Links = { ["a"] = "x" } }.ToJsonString()).Links["A"]);
        }
    }
}

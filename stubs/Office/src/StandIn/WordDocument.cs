// Stand-in helper: a Word document (Microsoft.Office.Interop.Word.Document) kept in its file, with sections, footers and properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
	/// <summary>
	/// A document of a WordApplication. Its body, sections (page setup, headers, footers),
	/// properties and custom XML parts are saved as XML; text formats are saved as plain text.
	/// </summary>
	public class WordDocument : HostDocument, Document
	{
		private static readonly Dictionary<string, string> BuiltInNames = new Dictionary<string, string> { { "wdPropertyTimeLastSaved", "Last Save Time" } };
		private readonly WordApplication _app;
		internal readonly WordStory Body;
		internal readonly List<WordSection> SectionList = new List<WordSection>();
		internal readonly WordWindow Window;
		private readonly MergeState _mailMerge;

		internal WordDocument(WordApplication app, string fullName, bool readOnly, bool visible)
			: base(fullName, "Document", readOnly)
		{
			_app = app;
			Body = new WordStory(this, WdStoryType.wdMainTextStory, null, BodyOf(Root));
			foreach (XElement section in Root.Elements("section"))
				SectionList.Add(new WordSection(this, SectionList.Count + 1, section));
			if (SectionList.Count == 0)
				SectionList.Add(new WordSection(this, 1, null));
			SaveFormat = (int?)Root.Attribute("format") ?? FormatOf(FullName);
			CompatibilityMode = (int?)Root.Attribute("compatibility") ?? (SaveFormat == (int)WdSaveFormat.wdFormatDocument ? (int)WdCompatibilityMode.wdWord2003 : (int)WdCompatibilityMode.wdWord2013);
			Final = (bool?)Root.Attribute("final") ?? false;
			ReadOnlyRecommended = (bool?)Root.Attribute("readOnlyRecommended") ?? false;
			ProtectionType = HostDocument.Arg((string)Root.Attribute("protection"), WdProtectionType.wdNoProtection);
			_mailMerge = new MergeState(this);
			Window = new WordWindow(this) { Visible = visible };
			Saved = true;
		}

		/// <summary>The body story of a document's XML, or its text as paragraphs when the file was plain text.</summary>
		internal static XElement BodyOf(XElement root)
		{
			return root.Element("body") ?? new XElement("body", (root.Element("text")?.Value ?? "").Replace("\r\n", "\n").Split('\n').Select(l => new XElement("p", new XElement("t", l))));
		}

		internal static int FormatOf(string fullName)
		{
			switch (System.IO.Path.GetExtension(fullName).ToLowerInvariant())
			{
				case ".doc": return (int)WdSaveFormat.wdFormatDocument;
				case ".dot": return (int)WdSaveFormat.wdFormatTemplate;
				case ".txt": return (int)WdSaveFormat.wdFormatText;
				case ".rtf": return (int)WdSaveFormat.wdFormatRTF;
				case ".htm": case ".html": return (int)WdSaveFormat.wdFormatFilteredHTML;
				case ".mht": return (int)WdSaveFormat.wdFormatWebArchive;
				case ".dotx": return (int)WdSaveFormat.wdFormatXMLTemplate;
				case ".pdf": return (int)WdSaveFormat.wdFormatPDF;
				case ".xps": return (int)WdSaveFormat.wdFormatXPS;
				default: return (int)WdSaveFormat.wdFormatXMLDocument;
			}
		}

		internal static int Statistics(IEnumerable<string> paragraphs, WdStatistic statistic)
		{
			List<string> paras = paragraphs.ToList();
			switch (statistic)
			{
				case WdStatistic.wdStatisticPages: return FixedFormat.Paginate(paras).Count;
				case WdStatistic.wdStatisticLines: return FixedFormat.Paginate(paras).Sum(p => p.Count);
				default: return paras.Sum(p => p.Length);
			}
		}

		public override string[] TextLines => Body.Paras.Select(p => p.Text).ToArray();

		protected override void Store()
		{
			Root.Elements().Where(e => e.Name == "body" || e.Name == "section" || e.Name == "text").Remove();
			Root.Add(Body.Save("body"), SectionList.Select(s => s.Save()));
			Root.SetAttributeValue("format", SaveFormat);
			Root.SetAttributeValue("compatibility", CompatibilityMode);
			Root.SetAttributeValue("final", Final);
			Root.SetAttributeValue("readOnlyRecommended", ReadOnlyRecommended);
			Root.SetAttributeValue("protection", ProtectionType);
		}

		private XElement Part(string name)
		{
			XElement part = Root.Element(name);
			if (part == null)
				Root.Add(part = new XElement(name));
			return part;
		}

		/// <summary>The value a DOCPROPERTY field shows: a custom property, else a built-in one; null if neither exists.</summary>
		internal string PropertyText(string name)
		{
			foreach (PropertyList list in new[] { (PropertyList)CustomDocumentProperties, (PropertyList)BuiltInDocumentProperties })
				foreach (DocumentProperty property in list)
					if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
						return System.Convert.ToString(property.Value);
			return null;
		}

		internal List<Field> AllFields(WordStory story)
		{
			return new FieldList(story.Range).Cast<Field>().ToList();
		}

		internal WordStory StoryOf(WdStoryType type)
		{
			return type == WdStoryType.wdMainTextStory ? Body : SectionList[0].StoryOf(type);
		}

		public bool ReadOnly => IsReadOnly;
		public Application Application => _app;
		public Window ActiveWindow => Window;
		public DocumentProperties BuiltInDocumentProperties => new PropertyList(Part("builtin"), BuiltInNames);
		public DocumentProperties CustomDocumentProperties => new PropertyList(Part("custom"));
		public CustomXMLParts CustomXMLParts => new XmlPartList(Part("parts"));
		public int CompatibilityMode { get; private set; }
		public object Container => null;
		public Fields Fields => new FieldList(Body.Range);
		public bool Final { get; set; }
		public InlineShapes InlineShapes => new ShapeList(Body.Range);
		public Hyperlinks Hyperlinks => new LinkList(Body);
		public bool IsMasterDocument => false;
		public bool IsSubdocument => false;
		public MailMerge MailMerge => _mailMerge;
		public Paragraphs Paragraphs => new ParaList(Body.Range);
		public WdProtectionType ProtectionType { get; private set; }
		public bool ReadOnlyRecommended { get; set; }
		public int SaveFormat { get; private set; }
		public Sections Sections => new SectionCollection(SectionList);
		/// <summary>
		/// Always empty; Word lists the document's floating shapes.
		/// </summary>
		public Shapes Shapes => new NoShapes();
		public StoryRanges StoryRanges => new StoryCollection(this);

		public void Activate()
		{
			_app.SetActive(this);
		}

		public void Close(in object SaveChanges = null, in object OriginalFormat = null, in object RouteDocument = null)
		{
			// Only -1 or 1 saves: -2 (prompt) and a missing argument close without saving and
			// without asking, whereas Word asks the user on -2.
			_app.CloseDocument(this, Arg(SaveChanges, 0) == -1 || Arg(SaveChanges, 0) == 1);
		}

		public int ComputeStatistics(WdStatistic Statistic, in object IncludeFootnotesAndEndnotes = null)
		{
			// Pages and lines come from the stub's own pagination, and every other statistic
			// (words, paragraphs, characters with spaces) gives the total character count.
			// IncludeFootnotesAndEndnotes is ignored; Word counts each statistic as named.
			return Statistics(TextLines, Statistic);
		}

		/// <summary>Upgrades the document to the current file format and compatibility mode.</summary>
		public void Convert()
		{
			CompatibilityMode = (int)WdCompatibilityMode.wdWord2013;
			SaveFormat = FormatOf(FullName) == (int)WdSaveFormat.wdFormatTemplate ? (int)WdSaveFormat.wdFormatXMLTemplate : (int)WdSaveFormat.wdFormatXMLDocument;
			Saved = false;
		}

		/// <summary>Compares this document with a file: the marked-up result goes into a new document (target 2, the default) or into this one.</summary>
		public void Compare(string Name, in object AuthorName = null, in object CompareTarget = null, in object DetectFormatChanges = null,
			in object IgnoreAllComparisonWarnings = null, in object AddToRecentFiles = null, in object RemovePersonalInformation = null, in object RemoveDateAndTime = null)
		{
			WordDocument revised = _app.Load(Name);
			// Target 0 also gives a new document here, whereas Word puts the marked differences
			// into the named document.
			_app.Combine(this, revised, Arg(CompareTarget, 2) == 1 ? this : null, true);
		}

		/// <summary>Merges a file into this document (target 1 or 0) or into a new document (target 2).</summary>
		public void Merge(string FileName, in object MergeTarget = null, in object DetectFormatChanges = null, in object UseFormattingFrom = null, in object AddToRecentFiles = null)
		{
			WordDocument revised = _app.Load(FileName);
			// Target 0 merges into this document here, whereas Word merges into the named
			// document.
			_app.Combine(this, revised, Arg(MergeTarget, 1) == 2 ? null : this, false);
		}

		public void Save()
		{
			_app.SaveDocument(this, FullName, SaveFormat, IsUntitled);
		}

		public void SaveAs(in object FileName = null, in object FileFormat = null, in object LockComments = null, in object Password = null,
			in object AddToRecentFiles = null, in object WritePassword = null, in object ReadOnlyRecommended = null, in object EmbedTrueTypeFonts = null,
			in object SaveNativePictureFormat = null, in object SaveFormsData = null, in object SaveAsAOCELetter = null, in object Encoding = null,
			in object InsertLineBreaks = null, in object AllowSubstitutions = null, in object LineEnding = null, in object AddBiDiMarks = null)
		{
			SaveAs2(FileName, FileFormat, LockComments, Password, AddToRecentFiles);
		}

		public void SaveAs2(in object FileName = null, in object FileFormat = null, in object LockComments = null, in object Password = null,
			in object AddToRecentFiles = null, in object WritePassword = null, in object ReadOnlyRecommended = null, in object EmbedTrueTypeFonts = null,
			in object SaveNativePictureFormat = null, in object SaveFormsData = null, in object SaveAsAOCELetter = null, in object Encoding = null,
			in object InsertLineBreaks = null, in object AllowSubstitutions = null, in object LineEnding = null, in object AddBiDiMarks = null,
			in object CompatibilityMode = null)
		{
			// Passwords, ReadOnlyRecommended, encoding, line-ending and font options are ignored,
			// both here and when SaveAs passes its arguments on; Word applies them to the saved
			// file.
			string path = System.IO.Path.GetFullPath(Arg(FileName, FullName));
			if (CompatibilityMode != null && !(CompatibilityMode is System.Reflection.Missing))
				this.CompatibilityMode = Arg(CompatibilityMode, this.CompatibilityMode);
			if (_app.SaveDocument(this, path, Arg(FileFormat, FormatOf(path)), false) && Arg(AddToRecentFiles, true))
				_app.AddRecent(path);
		}

		/// <summary>Writes the file in a format: PDF and XPS are exports that leave the document as it is.</summary>
		internal void Write(string path, int format)
		{
			if (format == (int)WdSaveFormat.wdFormatPDF || format == (int)WdSaveFormat.wdFormatXPS)
			{
				ExportAsFixedFormat(path, (WdExportFormat)format);
				return;
			}
			((PropertyList)BuiltInDocumentProperties).Set("Last Save Time", MsoDocProperties.msoPropertyTypeDate, DateTime.Now);
			SaveFormat = format;
			WriteTo(path, format == (int)WdSaveFormat.wdFormatText || format == (int)WdSaveFormat.wdFormatDOSText
				|| format == (int)WdSaveFormat.wdFormatDOSTextLineBreaks || format == (int)WdSaveFormat.wdFormatUnicodeText);
		}

		/// <summary>Writes the body, paginated, with the first section's primary footer at the foot of every page.</summary>
		public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport = false,
			WdExportOptimizeFor OptimizeFor = WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange Range = WdExportRange.wdExportAllDocument,
			int From = 1, int To = 1, WdExportItem Item = WdExportItem.wdExportDocumentContent, bool IncludeDocProps = false, bool KeepIRM = true,
			WdExportCreateBookmarks CreateBookmarks = WdExportCreateBookmarks.wdExportCreateNoBookmarks, bool DocStructureTags = true,
			bool BitmapMissingFonts = true, bool UseISO19005_1 = false, in object FixedFormatExtClassPtr = null)
		{
			// Only the body text is written, with the first section's primary footer text on every
			// page. First-page, even-page and later-section footers, headers, images, bookmarks
			// and document properties are left out; Word renders the full layout.
			List<List<string>> pages = FixedFormat.Paginate(TextLines);
			if (Range == WdExportRange.wdExportFromTo)
				pages = pages.Skip(From - 1).Take(To - From + 1).ToList();
			string footer = SectionList[0].StoryOf(WdStoryType.wdPrimaryFooterStory).Range.Text;
			if (ExportFormat == WdExportFormat.wdExportFormatXPS)
				FixedFormat.WriteXps(OutputFileName, pages, footer);
			else
				FixedFormat.WritePdf(OutputFileName, pages, footer);
		}

		/// <summary>The mail-merge state of the document; ShowWizard raises the wizard's state change.</summary>
		private class MergeState : MailMerge, MailMergeDataSource
		{
			private readonly WordDocument _doc;

			public MergeState(WordDocument doc)
			{
				_doc = doc;
				MainDocumentType = HostDocument.Arg((string)doc.Root.Attribute("mergeType"), WdMailMergeMainDocType.wdNotAMergeDocument);
				Name = (string)doc.Root.Attribute("mergeSource") ?? "";
			}

			public MailMergeDataSource DataSource => this;
			public string Name { get; private set; }

			public WdMailMergeMainDocType MainDocumentType
			{
				get => HostDocument.Arg((string)_doc.Root.Attribute("mergeType"), WdMailMergeMainDocType.wdNotAMergeDocument);
				set => _doc.Root.SetAttributeValue("mergeType", value);
			}

			public void OpenDataSource(string Name)
			{
				this.Name = Name;
				_doc.Root.SetAttributeValue("mergeSource", Name);
				if (MainDocumentType == WdMailMergeMainDocType.wdNotAMergeDocument)
					MainDocumentType = WdMailMergeMainDocType.wdFormLetters;
			}

			public void Close()
			{
				Name = "";
				_doc.Root.SetAttributeValue("mergeSource", null);
			}

			public void ShowWizard(in object InitialState, in object ShowDocumentStep = null, in object ShowTemplateStep = null, in object ShowDataStep = null,
				in object ShowWriteStep = null, in object ShowPreviewStep = null, in object ShowMergeStep = null)
			{
				_doc._app.RaiseMailMergeWizardStateChange(_doc, 0, HostDocument.Arg(InitialState, 1));
			}
		}

		private class NoShapes : Shapes
		{
			public int Count => 0;
			public IEnumerator GetEnumerator() => Enumerable.Empty<Shape>().GetEnumerator();
		}
	}

	/// <summary>A section: page setup, page numbering, and its header and footer stories.</summary>
	internal class WordSection : Section, PageSetup, PageNumbers
	{
		private readonly WordDocument _doc;
		private readonly Dictionary<WdStoryType, WordStory> _stories = new Dictionary<WdStoryType, WordStory>();
		public bool DifferentFirstPage, OddAndEven, LinkToPrevious;

		public WordSection(WordDocument doc, int index, XElement xml)
		{
			_doc = doc;
			Index = index;
			TopMargin = (float?)xml?.Attribute("top") ?? 72;
			BottomMargin = (float?)xml?.Attribute("bottom") ?? 72;
			HeaderDistance = (float?)xml?.Attribute("header") ?? 36;
			FooterDistance = (float?)xml?.Attribute("footer") ?? 36;
			StartingNumber = (int?)xml?.Attribute("start") ?? 0;
			DifferentFirstPage = (bool?)xml?.Attribute("firstPage") ?? false;
			OddAndEven = (bool?)xml?.Attribute("oddEven") ?? false;
			LinkToPrevious = (bool?)xml?.Attribute("linked") ?? index > 1;
			foreach (XElement story in xml?.Elements("story") ?? Enumerable.Empty<XElement>())
			{
				var type = HostDocument.Arg((string)story.Attribute("type"), WdStoryType.wdPrimaryFooterStory);
				_stories[type] = new WordStory(doc, type, this, story);
			}
		}

		public XElement Save()
		{
			return new XElement("section", new XAttribute("top", TopMargin), new XAttribute("bottom", BottomMargin), new XAttribute("header", HeaderDistance),
				new XAttribute("footer", FooterDistance), new XAttribute("start", StartingNumber), new XAttribute("firstPage", DifferentFirstPage),
				new XAttribute("oddEven", OddAndEven), new XAttribute("linked", LinkToPrevious), _stories.Values.Select(s => s.Save("story")));
		}

		public WordStory StoryOf(WdStoryType type)
		{
			if (!_stories.TryGetValue(type, out WordStory story))
				_stories[type] = story = new WordStory(_doc, type, this, null);
			return story;
		}

		public bool Exists(WdStoryType type) => type == WdStoryType.wdPrimaryFooterStory || type == WdStoryType.wdPrimaryHeaderStory
			|| ((type == WdStoryType.wdFirstPageFooterStory || type == WdStoryType.wdFirstPageHeaderStory) && DifferentFirstPage)
			|| ((type == WdStoryType.wdEvenPagesFooterStory || type == WdStoryType.wdEvenPagesHeaderStory) && OddAndEven);

		public int Index { get; }
		public float TopMargin { get; set; }
		public float BottomMargin { get; set; }
		public float HeaderDistance { get; set; }
		public float FooterDistance { get; set; }
		public int StartingNumber { get; set; }
		public PageSetup PageSetup => this;
		/// <summary>
		/// Each section's Range is the whole body here; in Word it spans only that section's text.
		/// </summary>
		public Range Range => _doc.Body.Range;
		public HeadersFooters Footers => new HeaderFooterSet(this, true);
		public HeadersFooters Headers => new HeaderFooterSet(this, false);
	}

	internal class HeaderFooterSet : HeadersFooters
	{
		private readonly WordSection _section;
		private readonly bool _footer;

		public HeaderFooterSet(WordSection section, bool footer)
		{
			_section = section;
			_footer = footer;
		}

		public int Count => 3;
		public HeaderFooter this[WdHeaderFooterIndex Index] => new Part(_section, Index, _footer);
		public IEnumerator GetEnumerator() => new[] { this[WdHeaderFooterIndex.wdHeaderFooterPrimary], this[WdHeaderFooterIndex.wdHeaderFooterFirstPage], this[WdHeaderFooterIndex.wdHeaderFooterEvenPages] }.GetEnumerator();

		private class Part : HeaderFooter
		{
			private readonly WordSection _section;
			private readonly WdStoryType _type;

			public Part(WordSection section, WdHeaderFooterIndex index, bool footer)
			{
				_section = section;
				Index = index;
				_type = index == WdHeaderFooterIndex.wdHeaderFooterPrimary ? (footer ? WdStoryType.wdPrimaryFooterStory : WdStoryType.wdPrimaryHeaderStory)
					: index == WdHeaderFooterIndex.wdHeaderFooterFirstPage ? (footer ? WdStoryType.wdFirstPageFooterStory : WdStoryType.wdFirstPageHeaderStory)
					: (footer ? WdStoryType.wdEvenPagesFooterStory : WdStoryType.wdEvenPagesHeaderStory);
			}

			public WdHeaderFooterIndex Index { get; }
			public PageNumbers PageNumbers => _section;
			public Range Range => _section.StoryOf(_type).Range;

			public bool Exists
			{
				get => _section.Exists(_type);
				set
				{
					if (Index == WdHeaderFooterIndex.wdHeaderFooterFirstPage)
						_section.DifferentFirstPage = value;
					else if (Index == WdHeaderFooterIndex.wdHeaderFooterEvenPages)
						_section.OddAndEven = value;
				}
			}

			public bool LinkToPrevious
			{
				get => _section.LinkToPrevious;
				// One flag is shared by every header and footer of the section. In Word, each
				// header and footer has its own LinkToPrevious.
				set => _section.LinkToPrevious = value && _section.Index > 1;
			}
		}
	}

	internal class SectionCollection : Sections
	{
		private readonly List<WordSection> _sections;

		public SectionCollection(List<WordSection> sections)
		{
			_sections = sections;
		}

		public int Count => _sections.Count;
		public Section this[int Index] => _sections[Index - 1];
		public IEnumerator GetEnumerator() => _sections.GetEnumerator();
	}

	/// <summary>The main story and the first section's header and footer stories that exist.</summary>
	internal class StoryCollection : StoryRanges
	{
		private readonly WordDocument _doc;

		public StoryCollection(WordDocument doc)
		{
			_doc = doc;
		}

		private List<Range> Items => new[] { _doc.Body.Range }.Concat(Enum.GetValues(typeof(WdStoryType)).Cast<WdStoryType>()
			.Where(t => t != WdStoryType.wdMainTextStory && _doc.SectionList[0].Exists(t)).Select(t => _doc.StoryOf(t).Range)).Cast<Range>().ToList();

		public int Count => Items.Count;
		public IEnumerator GetEnumerator() => Items.GetEnumerator();

		public Range this[WdStoryType Index]
		{
			get
			{
				if (Index != WdStoryType.wdMainTextStory && !_doc.SectionList[0].Exists(Index))
					throw new COMException("The requested member of the collection does not exist.", unchecked((int)0x800A1745));
				return _doc.StoryOf(Index).Range;
			}
		}
	}
}

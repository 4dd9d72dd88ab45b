// Stand-in helper: the text model of a Word document (stories, paragraphs, fields, inline shapes, hyperlinks) and its ranges.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
	/// <summary>One story: the body, or a header or footer of a section.</summary>
	internal class WordStory
	{
		public readonly WordDocument Doc;
		public readonly WdStoryType Type;
		public readonly WordSection Section;
		public readonly List<WordPara> Paras = new List<WordPara>();

		public WordStory(WordDocument doc, WdStoryType type, WordSection section, XElement xml)
		{
			Doc = doc;
			Type = type;
			Section = section;
			foreach (XElement p in xml?.Elements("p") ?? Enumerable.Empty<XElement>())
				Paras.Add(WordPara.Load(this, p));
			if (Paras.Count == 0)
				Paras.Add(new WordPara(this));
		}

		public XElement Save(string name)
		{
			return new XElement(name, new XAttribute("type", Type), Paras.Select(p => p.Save()));
		}

		public WordRange Range => new WordRange(this, null, null);

		/// <summary>Text set on a story or range replaces its paragraph marks too: a final mark is not a new paragraph.</summary>
		public static string TrimMark(string text)
		{
			return (text ?? "").EndsWith("\r") ? text.Substring(0, text.Length - 1) : text ?? "";
		}

		public void SetText(string text)
		{
			Paras.Clear();
			foreach (string line in TrimMark(text).Split('\r'))
				Paras.Add(new WordPara(this, line));
			Doc.Saved = false;
		}
	}

	/// <summary>A paragraph: a list of runs (text, fields, inline shapes, hyperlinks).</summary>
	internal class WordPara : Paragraph
	{
		public readonly WordStory Story;
		public readonly List<Run> Runs = new List<Run>();
		public WdParagraphAlignment Alignment;
		public string FontName = "Calibri";
		public float FontSize = 11;

		public WordPara(WordStory story, string text = "")
		{
			Story = story;
			if (text.Length > 0)
				Runs.Add(new TextRun(text));
		}

		public string Text => string.Concat(Runs.Select(r => r.Text));

		public Range Range => new WordRange(Story, this, this);

		public static WordPara Load(WordStory story, XElement xml)
		{
			var para = new WordPara(story)
			{
				Alignment = HostDocument.Arg((string)xml.Attribute("align"), WdParagraphAlignment.wdAlignParagraphLeft),
				FontName = (string)xml.Attribute("font") ?? "Calibri",
				FontSize = (float?)xml.Attribute("size") ?? 11
			};
			foreach (XElement r in xml.Elements())
			{
				if (r.Name == "field")
					para.Runs.Add(new FieldRun(para, HostDocument.Arg((string)r.Attribute("type"), WdFieldType.wdFieldEmpty), (string)r.Attribute("code"), r.Value));
				else if (r.Name == "shape")
					para.Runs.Add(ShapeRun.Load(para, r));
				else if (r.Name == "link")
					para.Runs.Add(new LinkRun { Address = (string)r.Attribute("address"), SubAddress = (string)r.Attribute("sub"), Text = r.Value });
				else
					para.Runs.Add(new TextRun(r.Value));
			}
			return para;
		}

		public XElement Save()
		{
			return new XElement("p", new XAttribute("align", Alignment), new XAttribute("font", FontName), new XAttribute("size", FontSize), Runs.Select(r => r.Save()));
		}

		/// <summary>Removes the text between two offsets; fields, shapes and links inside it go whole.</summary>
		public int Delete(int start, int end)
		{
			int pos = 0, removed = 0;
			foreach (Run run in Runs.ToList())
			{
				int len = run.Text.Length, from = Math.Max(start, pos), to = Math.Min(end, pos + len);
				if (to > from)
				{
					if (run is TextRun text && (from > pos || to < pos + len))
						text.Text = text.Text.Remove(from - pos, to - from);
					else
						Runs.Remove(run);
					removed += to - from;
				}
				pos += len;
			}
			Story.Doc.Saved = false;
			return removed;
		}

		/// <summary>Inserts a run at an offset (-1: at the end), splitting a text run if needed.</summary>
		public void Insert(int at, Run run)
		{
			int pos = 0, index = Runs.Count;
			if (at >= 0)
			{
				for (int i = 0; i < Runs.Count; i++)
				{
					int len = Runs[i].Text.Length;
					if (at <= pos)
					{
						index = i;
						break;
					}
					if (at < pos + len && Runs[i] is TextRun text)
					{
						Runs.Insert(i + 1, new TextRun(text.Text.Substring(at - pos)));
						text.Text = text.Text.Substring(0, at - pos);
						index = i + 1;
						break;
					}
					pos += len;
				}
			}
			Runs.Insert(index, run);
			if (run is FieldRun field)
				field.Para = this;
			if (run is ShapeRun shape)
				shape.Para = this;
			Story.Doc.Saved = false;
		}

		public int OffsetOf(Run run)
		{
			return Runs.TakeWhile(r => r != run).Sum(r => r.Text.Length);
		}
	}

	internal abstract class Run
	{
		public virtual string Text { get; set; } = "";
		public abstract XElement Save();
	}

	internal class TextRun : Run
	{
		public TextRun(string text)
		{
			Text = text;
		}

		public override XElement Save() => new XElement("t", Text);
	}

	/// <summary>A field: its code (keyword and arguments) and its last computed result.</summary>
	internal class FieldRun : Run, Field
	{
		private static readonly Dictionary<WdFieldType, string> Keywords = new Dictionary<WdFieldType, string>
		{
			{ WdFieldType.wdFieldDocProperty, "DOCPROPERTY" }, { WdFieldType.wdFieldIncludeText, "INCLUDETEXT" },
			{ WdFieldType.wdFieldIncludePicture, "INCLUDEPICTURE" }, { WdFieldType.wdFieldLink, "LINK" }, { WdFieldType.wdFieldHyperlink, "HYPERLINK" }
		};
		public WordPara Para;
		public ShapeRun Shape;
		public string CodeText;

		public FieldRun(WordPara para, WdFieldType type, string code, string result)
		{
			Para = para;
			CodeText = code ?? "";
			if (type == WdFieldType.wdFieldEmpty)
				type = Keywords.FirstOrDefault(k => CodeText.TrimStart().StartsWith(k.Value + " ", StringComparison.OrdinalIgnoreCase)).Key;
			Type = type == 0 ? WdFieldType.wdFieldEmpty : type;
			Text = result ?? "";
		}

		public static FieldRun Create(WordPara para, WdFieldType type, string text, bool preserveFormatting)
		{
			string code = (Keywords.TryGetValue(type, out string keyword) ? keyword + " " : "") + text + (preserveFormatting ? " \\* MERGEFORMAT" : "");
			var field = new FieldRun(para, type, code, "");
			field.Update();
			return field;
		}

		public override string Text => Shape != null ? "" : base.Text;
		public WdFieldType Type { get; }
		public Range Code => new WordRange(this, true);
		public Range Result => new WordRange(this, false);
		public int Index => Para.Story.Doc.AllFields(Para.Story).IndexOf(this) + 1;
		public bool IsLink => Type == WdFieldType.wdFieldLink || Type == WdFieldType.wdFieldIncludeText || Type == WdFieldType.wdFieldIncludePicture;
		public LinkFormat LinkFormat => IsLink ? new LinkInfo(this) : null;
		public OLEFormat OLEFormat => Type == WdFieldType.wdFieldLink ? new OleInfo(this) : null;

		/// <summary>The file a link field points at: the first quoted argument of its code.</summary>
		public string Source
		{
			get
			{
				Match m = Regex.Match(CodeText, "\"([^\"]*)\"");
				return m.Success ? m.Groups[1].Value : null;
			}
			set
			{
				Match m = Regex.Match(CodeText, "\"([^\"]*)\"");
				CodeText = m.Success ? CodeText.Remove(m.Index, m.Length).Insert(m.Index, "\"" + value + "\"") : CodeText + " \"" + value + "\"";
			}
		}

		public bool Update()
		{
			if (Type == WdFieldType.wdFieldDocProperty)
			{
				string name = CodeText.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).FirstOrDefault()?.Trim('"');
				base.Text = Para.Story.Doc.PropertyText(name) ?? "Error! Unknown document property name.";
			}
			else if (Type == WdFieldType.wdFieldLink || Type == WdFieldType.wdFieldIncludeText)
			{
				string source = Source;
				base.Text = source != null && System.IO.File.Exists(source)
					? string.Join("\r", new WordStory(Para.Story.Doc, WdStoryType.wdMainTextStory, null, WordDocument.BodyOf(HostDocument.Read(source))).Paras.Select(p => p.Text))
					: "Error! Not a valid filename.";
			}
			Para.Story.Doc.Saved = false;
			// This stub returns true even when the result has just been set to an error text;
			// Word's Field.Update returns false when the field cannot be updated.
			return true;
		}

		public void Unlink()
		{
			if (Shape != null)
				Shape.Linked = false;
			else
				Para.Runs[Para.Runs.IndexOf(this)] = new TextRun(Text);
			Para.Story.Doc.Saved = false;
		}

		public void Select()
		{
			Run run = (Run)Shape ?? this;
			int at = Para.OffsetOf(run);
			Para.Story.Doc.Window.Sel.Set(Para, at, at + run.Text.Length);
		}

		public override XElement Save() => new XElement("field", new XAttribute("type", Type), new XAttribute("code", CodeText), base.Text);
	}

	/// <summary>An inline picture or OLE object, linked to its source file or embedded.</summary>
	internal class ShapeRun : Run, InlineShape
	{
		private WordPara _para;
		public bool Picture;
		public bool Linked;
		public bool Icon;
		public string ClassType = "";
		public string IconLabel = "";
		private FieldRun _field;

		public ShapeRun(WordPara para, bool picture, bool linked, string source)
		{
			Para = para;
			Picture = picture;
			Linked = linked;
			_field = new FieldRun(para, picture ? WdFieldType.wdFieldIncludePicture : WdFieldType.wdFieldLink, "", "") { Shape = this };
			_field.Source = source;
		}

		public static ShapeRun Load(WordPara para, XElement xml)
		{
			return new ShapeRun(para, (bool)xml.Attribute("picture"), (bool)xml.Attribute("linked"), (string)xml.Attribute("source"))
			{
				Icon = (bool)xml.Attribute("icon"),
				ClassType = (string)xml.Attribute("class"),
				IconLabel = (string)xml.Attribute("label")
			};
		}

		/// <summary>The paragraph of the shape, which is also that of its link field.</summary>
		public WordPara Para
		{
			get => _para;
			set
			{
				_para = value;
				if (_field != null)
					_field.Para = value;
			}
		}

		public override string Text => "/";
		public string Source => _field.Source;
		public Field Field => Linked ? _field : null;
		public LinkFormat LinkFormat => Linked ? new LinkInfo(_field) : null;
		public OLEFormat OLEFormat => Picture ? null : new OleInfo(_field);
		public Range Range => new WordRange(Para.Story, Para, Para);

		public WdInlineShapeType Type => Picture
			? (Linked ? WdInlineShapeType.wdInlineShapeLinkedPicture : WdInlineShapeType.wdInlineShapePicture)
			: (Linked ? WdInlineShapeType.wdInlineShapeLinkedOLEObject : WdInlineShapeType.wdInlineShapeEmbeddedOLEObject);

		public void Delete()
		{
			Para.Runs.Remove(this);
			Para.Story.Doc.Saved = false;
		}

		public void Select()
		{
			_field.Select();
		}

		public override XElement Save() => new XElement("shape", new XAttribute("picture", Picture), new XAttribute("linked", Linked), new XAttribute("icon", Icon),
			new XAttribute("class", ClassType ?? ""), new XAttribute("label", IconLabel ?? ""), new XAttribute("source", Source ?? ""));
	}

	internal class LinkRun : Run, Hyperlink
	{
		public string Address { get; set; }
		public string SubAddress;

		public string TextToDisplay
		{
			get => Text;
			set => Text = value;
		}

		public override XElement Save() => new XElement("link", new XAttribute("address", Address ?? ""), new XAttribute("sub", SubAddress ?? ""), Text);
	}

	internal class LinkInfo : LinkFormat
	{
		private readonly FieldRun _field;

		public LinkInfo(FieldRun field)
		{
			_field = field;
		}

		public string SourceFullName
		{
			get => _field.Source;
			set
			{
				_field.Source = value;
				_field.Update();
			}
		}

		public WdLinkType Type => _field.Type == WdFieldType.wdFieldIncludeText ? WdLinkType.wdLinkTypeText
			: _field.Type == WdFieldType.wdFieldIncludePicture ? WdLinkType.wdLinkTypePicture : WdLinkType.wdLinkTypeOLE;

		public void BreakLink()
		{
			_field.Unlink();
		}
	}

	/// <summary>The OLE side of a linked or embedded object; there is no OLE server here, so Object is null.</summary>
	internal class OleInfo : OLEFormat
	{
		private readonly FieldRun _field;

		public OleInfo(FieldRun field)
		{
			_field = field;
		}

		public bool DisplayAsIcon
		{
			get => _field.Shape?.Icon ?? _field.CodeText.Contains("\\a");
			set
			{
				if (_field.Shape != null)
					_field.Shape.Icon = value;
			}
		}

		/// <summary>The item linked inside the source: the stand-in links whole files, so there is none.</summary>
		public string Label => "";

		public object Object => null;
	}

	/// <summary>
	/// A range: a whole story, a run of paragraphs in it, or the code or result of one field. An
	/// insertion point (Caret) inside the first paragraph is where new fields and shapes go.
	/// </summary>
	internal class WordRange : Range, RangeInformation
	{
		private readonly WordStory _story;
		private readonly WordPara _first;
		private WordPara _last;
		private readonly FieldRun _field;
		private readonly bool _code;
		public int Caret = -1;
		private int _endTrim;

		public WordRange(WordStory story, WordPara first, WordPara last)
		{
			_story = story;
			_first = first;
			_last = last;
		}

		public WordRange(FieldRun field, bool code)
			: this(field.Para.Story, field.Para, field.Para)
		{
			_field = field;
			_code = code;
		}

		public List<WordPara> Paras => _first == null ? _story.Paras
			: _story.Paras.Skip(_story.Paras.IndexOf(_first)).Take(_story.Paras.IndexOf(_last) - _story.Paras.IndexOf(_first) + 1).ToList();

		public WordPara Target => Caret >= 0 ? _first : Paras[Paras.Count - 1];
		public Document Document => _story.Doc;
		public WdStoryType StoryType => _story.Type;
		public int Start => _story.Paras.TakeWhile(p => p != Paras[0]).Sum(p => p.Text.Length + 1) + (_field != null ? _field.Para.OffsetOf(_field) : Math.Max(Caret, 0));
		public int End => Start + Text.Length;
		public Fields Fields => new FieldList(this);
		public InlineShapes InlineShapes => new ShapeList(this);
		public Paragraphs Paragraphs => new ParaList(this);
		public Font Font => new ParaFormat(Paras[0]);
		public ParagraphFormat ParagraphFormat => new ParaFormat(Paras[0]);
		public RangeInformation Information => this;

		/// <summary>
		/// This stub ignores which WdInformation is asked for and always returns a page count, from
		/// FixedFormat.Paginate over the story's paragraphs up to the range's last one; Word gives
		/// a different answer for each kind of information.
		/// </summary>
		public object this[WdInformation Type] => FixedFormat.Paginate(_story.Paras.Take(_story.Paras.IndexOf(Paras[Paras.Count - 1]) + 1).Select(p => p.Text)).Count;

		public Range NextStoryRange
		{
			get
			{
				List<WordSection> sections = _story.Doc.SectionList;
				int next = _story.Section == null ? -1 : sections.IndexOf(_story.Section) + 1;
				return next > 0 && next < sections.Count ? sections[next].StoryOf(_story.Type)?.Range : null;
			}
		}

		public string Text
		{
			get
			{
				string text = _field != null ? (_code ? _field.CodeText : _field.Text) : string.Concat(Paras.Select(p => p.Text + "\r"));
				return text.Substring(0, text.Length - Math.Min(_endTrim, text.Length));
			}
			set
			{
				if (_field != null && _code)
					_field.CodeText = value;
				else if (_field != null)
					_field.Text = value;
				else if (_first == null)
					_story.SetText(value);
				else
				{
					int at = _story.Paras.IndexOf(_first);
					_story.Paras.RemoveAll(Paras.Contains);
					string[] lines = WordStory.TrimMark(value).Split('\r');
					_story.Paras.InsertRange(at, lines.Select(l => new WordPara(_story, l)));
					_last = _story.Paras[at + lines.Length - 1];
				}
				_story.Doc.Saved = false;
			}
		}

		public int ComputeStatistics(WdStatistic Statistic)
		{
			return WordDocument.Statistics(Paras.Select(p => p.Text), Statistic);
		}

		/// <summary>Moves the end back by characters (a negative count) or forward again; the number moved.</summary>
		public int MoveEnd(in object Unit = null, in object Count = null)
		{
			int before = _endTrim;
			// Unit is ignored here, so every count is in characters, while Word also moves by
			// words, paragraphs and other units. The end can move forward only as far as it was
			// moved back, down to no trim.
			_endTrim = Math.Max(0, _endTrim - HostDocument.Arg(Count, 1));
			_endTrim = Math.Min(_endTrim, Text.Length + _endTrim);
			return before - _endTrim;
		}

		public void InsertParagraphAfter()
		{
			var para = new WordPara(_story);
			_story.Paras.Insert(_story.Paras.IndexOf(Paras[Paras.Count - 1]) + 1, para);
			if (_first != null)
				_last = para;
			_story.Doc.Saved = false;
		}

		public void Select()
		{
			if (_field != null)
				_field.Select();
			else
				_story.Doc.Window.Sel.Set(Paras[0], 0, Paras[0].Text.Length);
		}
	}

	/// <summary>Font and alignment, kept per paragraph.</summary>
	internal class ParaFormat : Font, ParagraphFormat
	{
		private readonly WordPara _para;

		public ParaFormat(WordPara para)
		{
			_para = para;
		}

		public string Name { get => _para.FontName; set => _para.FontName = value; }
		public float Size { get => _para.FontSize; set => _para.FontSize = value; }
		public WdParagraphAlignment Alignment { get => _para.Alignment; set => _para.Alignment = value; }
	}

	internal class FieldList : Fields
	{
		private readonly WordRange _range;

		public FieldList(WordRange range)
		{
			_range = range;
		}

		private List<Field> Items => _range.Paras.SelectMany(p => p.Runs)
			.Select(r => r as FieldRun ?? (r as ShapeRun)?.Field as FieldRun).Where(f => f != null).Cast<Field>().ToList();

		public int Count => Items.Count;
		public IEnumerator GetEnumerator() => Items.GetEnumerator();

		public Field Add(Range Range, in object Type = null, in object Text = null, in object PreserveFormatting = null)
		{
			var range = (WordRange)Range;
			FieldRun field = FieldRun.Create(range.Target, HostDocument.Arg(Type, WdFieldType.wdFieldEmpty), HostDocument.Arg(Text, ""), HostDocument.Arg(PreserveFormatting, false));
			range.Target.Insert(range.Caret, field);
			return field;
		}

		/// <summary>Updates every field; 0 as none failed.</summary>
		public int Update()
		{
			Items.ForEach(f => f.Update());
			// This stub returns 0 even when some results became error texts; Word returns the
			// index of the first field that failed to update.
			return 0;
		}
	}

	internal class ShapeList : InlineShapes
	{
		private readonly WordRange _range;

		public ShapeList(WordRange range)
		{
			_range = range;
		}

		private List<ShapeRun> Items => _range.Paras.SelectMany(p => p.Runs).OfType<ShapeRun>().ToList();
		public int Count => Items.Count;
		public IEnumerator GetEnumerator() => Items.GetEnumerator();

		public InlineShape AddPicture(string FileName, in object LinkToFile = null, in object SaveWithDocument = null, in object Range = null)
		{
			// SaveWithDocument is ignored in this stub; in Word it decides whether a linked
			// picture is also stored in the document.
			return Place(new ShapeRun(null, true, HostDocument.Arg(LinkToFile, false), FileName), Range);
		}

		public InlineShape AddOLEObject(in object ClassType = null, in object FileName = null, in object LinkToFile = null, in object DisplayAsIcon = null,
			in object IconFileName = null, in object IconIndex = null, in object IconLabel = null, in object Range = null)
		{
			string file = HostDocument.Arg(FileName, "");
			// Word creates a new object of ClassType when no FileName is given, but this stub
			// needs an existing file and throws otherwise. It ignores IconFileName and IconIndex.
			if (!System.IO.File.Exists(file))
				throw new COMException("The file could not be found: " + file, HostDocument.HostErrorCode);
			return Place(new ShapeRun(null, false, HostDocument.Arg(LinkToFile, false), file)
			{
				ClassType = HostDocument.Arg(ClassType, ""),
				Icon = HostDocument.Arg(DisplayAsIcon, false),
				IconLabel = HostDocument.Arg(IconLabel, System.IO.Path.GetFileName(file))
			}, Range);
		}

		private InlineShape Place(ShapeRun shape, object range)
		{
			WordRange at = range as WordRange ?? _range;
			at.Target.Insert(at.Caret, shape);
			return shape;
		}
	}

	internal class ParaList : Paragraphs
	{
		private readonly WordRange _range;

		public ParaList(WordRange range)
		{
			_range = range;
		}

		public int Count => _range.Paras.Count;
		public Paragraph First => _range.Paras[0];
		public Paragraph Last => _range.Paras[_range.Paras.Count - 1];
		public Paragraph this[int Index] => _range.Paras[Index - 1];
		public IEnumerator GetEnumerator() => _range.Paras.GetEnumerator();
	}

	internal class LinkList : Hyperlinks
	{
		private readonly WordStory _story;

		public LinkList(WordStory story)
		{
			_story = story;
		}

		private List<LinkRun> Items => _story.Paras.SelectMany(p => p.Runs).OfType<LinkRun>().ToList();
		public int Count => Items.Count;
		public IEnumerator GetEnumerator() => Items.GetEnumerator();

		public Hyperlink Add(object Anchor, in object Address = null, in object SubAddress = null, in object ScreenTip = null, in object TextToDisplay = null, in object Target = null)
		{
			var range = (WordRange)Anchor;
			string address = HostDocument.Arg(Address, "");
			// ScreenTip and Target are ignored here. This stub puts a new link run at the range's
			// caret, or at the end of its last paragraph, and does not turn the anchor's own text
			// into the link as Word does.
			var link = new LinkRun { Address = address, SubAddress = HostDocument.Arg(SubAddress, "") };
			link.Text = HostDocument.Arg(TextToDisplay, address);
			range.Target.Insert(range.Caret, link);
			return link;
		}
	}

	/// <summary>The selection of a window: an insertion point or a span inside one paragraph, or a whole story.</summary>
	public class WordSelection : Selection
	{
		private readonly WordDocument _doc;
		internal WordPara Para;
		private int _start, _end;
		private bool _whole;

		internal WordSelection(WordDocument doc)
		{
			_doc = doc;
			Para = doc.Body.Paras[0];
		}

		internal void Set(WordPara para, int start, int end)
		{
			_whole = false;
			Para = para;
			_start = Math.Min(start, para.Text.Length);
			_end = Math.Min(Math.Max(end, _start), para.Text.Length);
		}

		private int ParaStart => Para.Story.Paras.TakeWhile(p => p != Para).Sum(p => p.Text.Length + 1);
		public int Start => _whole ? 0 : ParaStart + _start;
		public int End => _whole ? Para.Story.Range.Text.Length : ParaStart + _end;
		public Range Range => _whole ? Para.Story.Range : new WordRange(Para.Story, Para, Para) { Caret = _start };

		public void WholeStory()
		{
			Set(Para.Story.Paras[0], 0, 0);
			_whole = true;
		}
		public Fields Fields => new FieldList((WordRange)Range);
		public InlineShapes InlineShapes => new ShapeList((WordRange)Range);
		public Sections Sections => new SectionCollection(new List<WordSection> { Para.Story.Section ?? _doc.SectionList[0] });
		public WdSelectionType Type => _start == _end ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;

		public string Text
		{
			get => _whole ? Para.Story.Range.Text : Para.Text.Substring(_start, _end - _start);
			set
			{
				if (_whole)
				{
					Para.Story.SetText(value);
					Set(Para.Story.Paras[0], 0, 0);
					return;
				}
				Para.Delete(_start, _end);
				Para.Insert(_start, new TextRun(value ?? ""));
				_end = _start + (value ?? "").Length;
			}
		}

		public int Delete(in object Unit = null, in object Count = null)
		{
			if (_whole)
			{
				int length = End;
				Text = "";
				return length;
			}
			// Unit and Count are ignored in this stub. A collapsed selection loses exactly one
			// character after it, where Word deletes Count units.
			int removed = Para.Delete(_start, _start == _end ? _start + 1 : _end);
			_end = _start;
			return removed;
		}

		/// <summary>Puts the paragraphs of a file after the selection's paragraph, or an INCLUDETEXT field linking it.</summary>
		public void InsertFile(string FileName, in object Range = null, in object ConfirmConversions = null, in object Link = null, in object Attachment = null)
		{
			if (!System.IO.File.Exists(FileName))
				throw new COMException("The file could not be found: " + FileName, HostDocument.HostErrorCode);
			if (HostDocument.Arg(Link, false))
			{
				Para.Insert(_start, FieldRun.Create(Para, WdFieldType.wdFieldIncludeText, "\"" + FileName + "\"", false));
				return;
			}
			// Range, ConfirmConversions and Attachment are ignored in this stub. Unlike Word,
			// which inserts at the selection, it adds the file's paragraphs after the selection's
			// whole paragraph and then collapses the selection to the end of the last one.
			var inserted = new WordStory(_doc, Para.Story.Type, Para.Story.Section, WordDocument.BodyOf(HostDocument.Read(FileName)));
			int at = Para.Story.Paras.IndexOf(Para) + 1;
			Para.Story.Paras.InsertRange(at, inserted.Paras.Select(p => WordPara.Load(Para.Story, p.Save())));
			Set(Para.Story.Paras[at + inserted.Paras.Count - 1], int.MaxValue, int.MaxValue);
			_doc.Saved = false;
		}
	}
}

// Stand-in for the PowerPoint host (Microsoft.Office.Interop.PowerPoint.Application): presentations on disk, slides, protected view, events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace OfficeStandIn
{
	/// <summary>
	/// PowerPoint as the add-in sees it. Opening, saving and closing presentations raise the events
	/// PowerPoint raises, in its order; a host program or test drives it through the same calls.
	/// </summary>
	public class PowerPointApplication : Microsoft.Office.Interop.PowerPoint.Application
	{
		/// <summary>
		/// Keeps the open presentations and protected views in lists and tracks the active
		/// presentation. It raises the host's events around opening, saving, closing, activation
		/// and protected-view edits, and honours the cancel flag where the event has one.
		/// </summary>
		private readonly List<PowerPointPresentation> _presentations = new List<PowerPointPresentation>();
		private readonly List<ProtectedView> _protectedViews = new List<ProtectedView>();
		private PowerPointPresentation _active;

		public PowerPointApplication()
		{
			CommandBars = new CommandBarSet(Execute);
		}

		public event EApplication_WindowActivateEventHandler WindowActivate;
		public event EApplication_WindowDeactivateEventHandler WindowDeactivate;
		public event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;
		public event EApplication_PresentationOpenEventHandler PresentationOpen;
		public event EApplication_PresentationPrintEventHandler PresentationPrint;
		public event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;
		public event EApplication_PresentationSaveEventHandler PresentationSave;
		public event EApplication_PresentationBeforeCloseEventHandler PresentationBeforeClose;
		public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
		public event EApplication_PresentationCloseEventHandler PresentationClose;
		public event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;
		public event EApplication_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;
		public event EApplication_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;
		public event EApplication_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;

		public string Name => "Microsoft PowerPoint";
		public string Version => "16.0";
		public string Caption { get; set; } = "PowerPoint";
		/// <summary>
		/// The window handle is a fixed number, unlike PowerPoint, which gives the handle of its
		/// real main window.
		/// </summary>
		public int HWND { get; } = 0x30000;
		public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
		public COMAddIns COMAddIns { get; } = new AddInList();
		public CommandBars CommandBars { get; }
		public Presentations Presentations => new PresentationList(this);
		public ProtectedViewWindows ProtectedViewWindows => new ProtectedViewList(this);
		public Presentation ActivePresentation => _active ?? throw new COMException("No presentation is open.", HostDocument.HostErrorCode);
		public DocumentWindow ActiveWindow => _active?.Window;
		public DocumentWindows Windows => new WindowList(_presentations.Select(p => p.Window).ToList());

		/// <summary>
		/// Activate only makes the application visible, unlike PowerPoint, which also brings its
		/// window to the front.
		/// </summary>
		public void Activate()
		{
			Visible = MsoTriState.msoTrue;
		}

		/// <summary>Raises PresentationPrint as printing a presentation does.</summary>
		public void RaisePresentationPrint(Presentation pres)
		{
			PresentationPrint?.Invoke(pres);
		}

		internal void Selected(Selection selection)
		{
			WindowSelectionChange?.Invoke(selection);
		}

		/// <summary>
		/// Only the UpgradePresentation control is known, and it just marks the active presentation
		/// unsaved. Every other control throws, unlike PowerPoint's ExecuteMso, which runs any
		/// built-in control.
		/// </summary>
		private void Execute(string idMso)
		{
			if (idMso != "UpgradePresentation" || _active == null)
				throw new COMException("Unknown command: " + idMso, unchecked((int)0x80070057));
			_active.Saved = false;
		}

		internal void SetActive(PowerPointPresentation pres)
		{
			if (_active == pres)
				return;
			PowerPointPresentation previous = _active;
			_active = pres;
			if (previous != null)
				WindowDeactivate?.Invoke(previous, previous.Window);
			if (pres != null)
				WindowActivate?.Invoke(pres, pres.Window);
		}

		internal PowerPointPresentation Open(string fileName, bool readOnly)
		{
			string fullName = System.IO.Path.GetFullPath(fileName);
			PowerPointPresentation pres = _presentations.FirstOrDefault(p => string.Equals(p.FullName, fullName, StringComparison.OrdinalIgnoreCase));
			if (pres == null)
			{
				pres = new PowerPointPresentation(this, fullName, readOnly);
				_presentations.Add(pres);
				PresentationOpen?.Invoke(pres);
			}
			SetActive(pres);
			return pres;
		}

		internal void Save(PowerPointPresentation pres, string path = null)
		{
			bool cancel = false;
			PresentationBeforeSave?.Invoke(pres, ref cancel);
			if (cancel)
				return;
			pres.WriteTo(path ?? pres.FullName);
			PresentationSave?.Invoke(pres);
		}

		internal void Close(PowerPointPresentation pres)
		{
			bool cancel = false;
			PresentationBeforeClose?.Invoke(pres, ref cancel);
			if (cancel || !_presentations.Contains(pres))
				return;
			PresentationClose?.Invoke(pres);
			_presentations.Remove(pres);
			if (_active == pres)
			{
				_active = null;
				SetActive(_presentations.LastOrDefault());
			}
			PresentationCloseFinal?.Invoke(pres);
		}

		private class PresentationList : Presentations
		{
			private readonly PowerPointApplication _app;

			public PresentationList(PowerPointApplication app)
			{
				_app = app;
			}

			public int Count => _app._presentations.Count;
			public IEnumerator GetEnumerator() => _app._presentations.ToList().GetEnumerator();

			public Presentation this[object Index] => Index is string name
				? _app._presentations.First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
				: _app._presentations[HostDocument.Arg(Index, 1) - 1];

			/// <summary>
			/// WithWindow is ignored, so every new presentation gets a window, unlike PowerPoint,
			/// which creates none for msoFalse.
			/// </summary>
			public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
			{
				var pres = new PowerPointPresentation(_app, null, false);
				_app._presentations.Add(pres);
				_app.AfterNewPresentation?.Invoke(pres);
				_app.SetActive(pres);
				return pres;
			}

			/// <summary>
			/// Untitled and WithWindow are ignored, so the file opens under its own name with a
			/// window, unlike PowerPoint, which opens an untitled copy or a windowless presentation
			/// when asked.
			/// </summary>
			public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
			{
				return _app.Open(FileName, ReadOnly != MsoTriState.msoFalse);
			}
		}

		/// <summary>A presentation opened read-only in protected view; Edit opens it for editing.</summary>
		private class ProtectedView : Microsoft.Office.Interop.PowerPoint.ProtectedViewWindow
		{
			private readonly PowerPointApplication _app;
			private readonly PowerPointPresentation _pres;

			public ProtectedView(PowerPointApplication app, string fileName)
			{
				_app = app;
				_pres = new PowerPointPresentation(app, fileName, true);
			}

			public MsoTriState Active => _app._protectedViews.LastOrDefault() == this ? MsoTriState.msoTrue : MsoTriState.msoFalse;
			public Microsoft.Office.Interop.PowerPoint.Application Application => _app;
			public Presentation Presentation => _pres;

			public void Close()
			{
				Close(PpProtectedViewCloseReason.ppProtectedViewCloseNormal);
			}

			private bool Close(PpProtectedViewCloseReason reason)
			{
				bool cancel = false;
				_app.ProtectedViewWindowBeforeClose?.Invoke(this, reason, ref cancel);
				if (!cancel)
					_app._protectedViews.Remove(this);
				return !cancel;
			}

			public Presentation Edit(object ModifyPassword = null)
			{
				bool cancel = false;
				_app.ProtectedViewWindowBeforeEdit?.Invoke(this, ref cancel);
				if (cancel || !Close(PpProtectedViewCloseReason.ppProtectedViewCloseEdit))
					return null;
				return _app.Open(_pres.FullName, false);
			}

			public static ProtectedView Open(PowerPointApplication app, string fileName)
			{
				var view = new ProtectedView(app, fileName);
				app._protectedViews.Add(view);
				app.ProtectedViewWindowOpen?.Invoke(view);
				return view;
			}
		}

		private class ProtectedViewList : ProtectedViewWindows
		{
			private readonly PowerPointApplication _app;

			public ProtectedViewList(PowerPointApplication app)
			{
				_app = app;
			}

			public int Count => _app._protectedViews.Count;
			public IEnumerator GetEnumerator() => _app._protectedViews.ToList().GetEnumerator();

			/// <summary>
			/// The passwords and the repair flag are ignored, and the file is read as it is.
			/// </summary>
			public Microsoft.Office.Interop.PowerPoint.ProtectedViewWindow Open(string FileName, object ReadPassword = null, object OpenAndRepair = null)
			{
				return ProtectedView.Open(_app, FileName);
			}
		}
	}

	internal class WindowList : DocumentWindows
	{
		private readonly List<PowerPointWindow> _windows;

		public WindowList(List<PowerPointWindow> windows)
		{
			_windows = windows;
		}

		public int Count => _windows.Count;
		public DocumentWindow this[int Index] => _windows[Index - 1];
		public IEnumerator GetEnumerator() => _windows.GetEnumerator();
	}

	/// <summary>A presentation: its slides (text and hyperlinks) are saved as XML.</summary>
	public class PowerPointPresentation : HostDocument, Presentation
	{
		private readonly PowerPointApplication _app;
		internal readonly PowerPointWindow Window;
		private readonly Options _printOptions = new Options();

		internal PowerPointPresentation(PowerPointApplication app, string fullName, bool readOnly)
			: base(fullName, "Presentation", readOnly)
		{
			_app = app;
			Window = new PowerPointWindow(this);
			if (!Root.Elements("slide").Any())
				Root.Add(new XElement("slide", new XElement("text", Root.Element("text")?.Value ?? "")));
		}

		public override string[] TextLines => Root.Elements("slide").Select(s => (string)s.Element("text")).ToArray();
		internal List<XElement> SlideXml => Root.Elements("slide").ToList();

		public Microsoft.Office.Interop.PowerPoint.Application Application => _app;
		/// <summary>Only this user edits a stand-in presentation.</summary>
		public Coauthoring Coauthoring => new Authors();
		public bool InMergeMode { get; private set; }
		public PrintOptions PrintOptions => _printOptions;
		public DocumentWindows Windows => new WindowList(new List<PowerPointWindow> { Window });
		public Slides Slides => new SlideList(this, SlideXml.Select((s, i) => i + 1));
		MsoTriState _Presentation.ReadOnly => IsReadOnly ? MsoTriState.msoTrue : MsoTriState.msoFalse;

		MsoTriState _Presentation.Saved
		{
			get => Saved ? MsoTriState.msoTrue : MsoTriState.msoFalse;
			set => Saved = value != MsoTriState.msoFalse;
		}

		public void Save()
		{
			_app.Save(this);
		}

		public void Close()
		{
			_app.Close(this);
		}

		/// <summary>Saves under another name (PDF and XPS are exports that leave the presentation as it is).</summary>
		public void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed)
		{
			string path = System.IO.Path.GetFullPath(FileName);
			if (FileFormat == PpSaveAsFileType.ppSaveAsPDF || FileFormat == PpSaveAsFileType.ppSaveAsXPS)
				ExportAsFixedFormat(path, FileFormat == PpSaveAsFileType.ppSaveAsPDF ? PpFixedFormatType.ppFixedFormatTypePDF : PpFixedFormatType.ppFixedFormatTypeXPS);
			else
				_app.Save(this, path);
		}

		/// <summary>
		/// Writes one page per slide of the range (all, the current or selected slides, a slide
		/// range), or the outline (slide texts) paginated.
		/// </summary>
		public void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType, PpFixedFormatIntent Intent = PpFixedFormatIntent.ppFixedFormatIntentScreen,
			MsoTriState FrameSlides = MsoTriState.msoFalse, PpPrintHandoutOrder HandoutOrder = PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
			PpPrintOutputType OutputType = PpPrintOutputType.ppPrintOutputSlides, MsoTriState PrintHiddenSlides = MsoTriState.msoFalse, PrintRange PrintRange = null,
			PpPrintRangeType RangeType = PpPrintRangeType.ppPrintAll, string SlideShowName = "", bool IncludeDocProperties = false, bool KeepIRM = true,
			bool DocStructureTags = true, bool BitmapMissingFonts = true, bool UseISO19005_1 = false, object ExternalExporter = null)
		{
			// Besides the path, only the range, the output type and the fixed format type are
			// used. Intent, framing, hidden slides, handout order and the other options are
			// ignored. Handout output gives one slide per page, unlike PowerPoint, which lays
			// several slides on each handout page. The current slide is the first selected one, or
			// slide 1 when none is selected.
			List<int> slides = Enumerable.Range(1, SlideXml.Count).ToList();
			if (RangeType == PpPrintRangeType.ppPrintSlideRange && PrintRange != null)
				slides = slides.Where(i => i >= PrintRange.Start && i <= PrintRange.End).ToList();
			else if (RangeType == PpPrintRangeType.ppPrintSelection || RangeType == PpPrintRangeType.ppPrintCurrent)
				slides = Window.SlideRange.Cast<Slide>().Select(s => s.SlideIndex).DefaultIfEmpty(1).Take(RangeType == PpPrintRangeType.ppPrintCurrent ? 1 : int.MaxValue).ToList();
			List<string> texts = slides.Select(i => TextLines[i - 1] ?? "").ToList();
			List<List<string>> pages = OutputType == PpPrintOutputType.ppPrintOutputOutline ? FixedFormat.Paginate(texts) : texts.Select(t => new List<string> { t }).ToList();
			if (FixedFormatType == PpFixedFormatType.ppFixedFormatTypeXPS)
				FixedFormat.WriteXps(Path, pages, null);
			else
				FixedFormat.WritePdf(Path, pages, null);
		}

		/// <summary>Adds the slides of another presentation that this one lacks, and enters review (merge) mode.</summary>
		public void Merge(string Path)
		{
			List<string> texts = TextLines.ToList();
			foreach (XElement slide in HostDocument.Read(Path).Elements("slide").Where(s => !texts.Contains((string)s.Element("text"))))
				Root.Add(new XElement(slide));
			InMergeMode = true;
			Saved = false;
		}

		public void EndReview()
		{
			InMergeMode = false;
		}

		private class Authors : Coauthoring
		{
			public int CoauthorCount => 1;
		}

		internal class SlideList : Slides, SlideRange
		{
			private readonly PowerPointPresentation _pres;
			private readonly List<int> _indexes;

			public SlideList(PowerPointPresentation pres, IEnumerable<int> indexes)
			{
				_pres = pres;
				_indexes = indexes.ToList();
			}

			public int Count => _indexes.Count;
			public Slide this[object Index] => new SlideItem(_pres, _indexes[HostDocument.Arg(Index, 1) - 1]);
			public IEnumerator GetEnumerator() => _indexes.Select(i => new SlideItem(_pres, i)).ToList().GetEnumerator();
		}

		private class SlideItem : Slide, Hyperlinks, Shapes
		{
			private readonly PowerPointPresentation _pres;

			public SlideItem(PowerPointPresentation pres, int index)
			{
				_pres = pres;
				SlideIndex = index;
			}

			public int SlideIndex { get; }
			private XElement Xml => _pres.SlideXml[SlideIndex - 1];
			public Hyperlinks Hyperlinks => this;
			public Shapes Shapes => this;
			int Hyperlinks.Count => Xml.Elements("link").Count();
			int Shapes.Count => Xml.Elements("shape").Count();
			IEnumerator IEnumerable.GetEnumerator() => Xml.Elements().ToList().GetEnumerator();
		}

		private class Options : PrintOptions, PrintRanges
		{
			private readonly List<PrintRange> _ranges = new List<PrintRange>();

			public PpPrintRangeType RangeType { get; set; } = PpPrintRangeType.ppPrintAll;
			public PrintRanges Ranges => this;
			public int Count => _ranges.Count;
			public IEnumerator GetEnumerator() => _ranges.GetEnumerator();

			public PrintRange Add(int Start, int End)
			{
				if (Start < 1 || End < Start)
					throw new COMException("Invalid print range.", unchecked((int)0x80070057));
				var range = new Range { Start = Start, End = End };
				_ranges.Add(range);
				return range;
			}

			private class Range : PrintRange
			{
				public int Start { get; set; }
				public int End { get; set; }
			}
		}
	}

	/// <summary>The document window of a presentation; Select chooses slides and raises WindowSelectionChange.</summary>
	public class PowerPointWindow : DocumentWindow, Selection
	{
		private static int _handles = 0x30000;
		private readonly PowerPointPresentation _pres;
		private List<int> _selected = new List<int>();

		internal PowerPointWindow(PowerPointPresentation pres)
		{
			_pres = pres;
		}

		public int HWND { get; } = ++_handles;
		public MsoTriState Active => _pres.Application.ActiveWindow == this ? MsoTriState.msoTrue : MsoTriState.msoFalse;
		public Presentation Presentation => _pres;
		public Selection Selection => this;
		public PpSelectionType Type => _selected.Count == 0 ? PpSelectionType.ppSelectionNone : PpSelectionType.ppSelectionSlides;
		public SlideRange SlideRange => new PowerPointPresentation.SlideList(_pres, _selected);

		public void Activate()
		{
			((PowerPointApplication)_pres.Application).SetActive(_pres);
		}

		public void Select(params int[] slideIndexes)
		{
			_selected = slideIndexes.OrderBy(i => i).ToList();
			((PowerPointApplication)_pres.Application).Selected(this);
		}
	}
}

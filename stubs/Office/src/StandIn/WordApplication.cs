// Stand-in for the Word host (Microsoft.Office.Interop.Word.Application): documents on disk, windows, protected view, events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
	/// <summary>
	/// Word as the add-in sees it. Opening, saving, printing and closing documents raise the events
	/// Word raises, in Word's order; a host program or test drives it through the same calls.
	/// </summary>
	public class WordApplication : Microsoft.Office.Interop.Word.Application
	{
		private readonly List<WordDocument> _documents = new List<WordDocument>();
		private readonly List<ProtectedView> _protectedViews = new List<ProtectedView>();
		private readonly List<string> _recent = new List<string>();
		private readonly Template _normal = new Template();
		private WordDocument _active;

		public WordApplication()
		{
			CommandBars = new CommandBarSet(Execute);
		}

		public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
		public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
		public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
		public event ApplicationEvents4_DocumentBeforePrintEventHandler DocumentBeforePrint;
		public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
		public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
		public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
		public event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
		public event ApplicationEvents4_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;
		public event ApplicationEvents4_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;
		public event ApplicationEvents4_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;
		public event ApplicationEvents4_MailMergeWizardStateChangeEventHandler MailMergeWizardStateChange;

		public string Name => "Microsoft Word";
		/// <summary>
		/// Fixed here, whereas Word reports the version that is installed.
		/// </summary>
		public string Version => "16.0";
		public bool Visible { get; set; } = true;
		public bool ScreenUpdating { get; set; } = true;
		public bool DisplayAlerts { get; set; } = true;
		public COMAddIns COMAddIns { get; } = new AddInList();
		public CommandBars CommandBars { get; }
		public Options Options { get; } = new WordOptions();
		public Microsoft.Office.Interop.Word.Template NormalTemplate => _normal;
		/// <summary>
		/// Starts null in this stub; Word starts with the Normal template as the customization
		/// context.
		/// </summary>
		public object CustomizationContext { get; set; }
		public KeyBindings KeyBindings => new KeyBindingList(this);

		/// <summary>The key code of a key with its modifiers (their sum, as Word makes it).</summary>
		public int BuildKeyCode(WdKey Arg1, object Arg2 = null, object Arg3 = null, object Arg4 = null)
		{
			return new[] { Arg1, Arg2, Arg3, Arg4 }.Where(k => k != null).Sum(k => (int)k);
		}
		public Templates Templates => new TemplateList(_normal);
		public Documents Documents => new DocumentList(this);
		public ProtectedViewWindows ProtectedViewWindows => new ProtectedViewList(this);
		public RecentFiles RecentFiles => new RecentList(_recent);

		public Document ActiveDocument => _active ?? throw new COMException("This command is not available because no document is open.", unchecked((int)0x800A1098));
		public Microsoft.Office.Interop.Word.ProtectedViewWindow ActiveProtectedViewWindow => _protectedViews.LastOrDefault(v => v.Active);
		public Microsoft.Office.Interop.Word.Window ActiveWindow => ((WordDocument)ActiveDocument).Window;
		public Selection Selection => _active?.Window.Sel;

		public void Activate()
		{
			Visible = true;
		}

		/// <summary>Raises DocumentBeforePrint as printing a document does; true when no handler cancelled it.</summary>
		public bool RaiseDocumentBeforePrint(Document doc)
		{
			bool cancel = false;
			DocumentBeforePrint?.Invoke(doc, ref cancel);
			return !cancel;
		}

		internal void RaiseMailMergeWizardStateChange(Document doc, int fromState, int toState)
		{
			bool handled = false;
			MailMergeWizardStateChange?.Invoke(doc, ref fromState, ref toState, ref handled);
		}

		private void Execute(string idMso)
		{
			if (idMso == "FileSave")
				ActiveDocument.Save();
			else if (idMso == "UpgradeDocument")
				ActiveDocument.Convert();
			else
				throw new COMException("Unknown command: " + idMso, unchecked((int)0x80070057));
		}

		internal WordDocument Load(string fileName)
		{
			return new WordDocument(this, fileName, true, false);
		}

		internal void SetActive(WordDocument doc)
		{
			if (_active == doc)
				return;
			WordDocument previous = _active;
			_active = doc;
			if (previous != null)
				WindowDeactivate?.Invoke(previous, previous.Window);
			if (doc != null)
				WindowActivate?.Invoke(doc, doc.Window);
			DocumentChange?.Invoke();
		}

		internal WordDocument OpenDocument(string fileName, bool readOnly, bool visible, bool addToRecent)
		{
			string fullName = System.IO.Path.GetFullPath(fileName);
			WordDocument doc = _documents.FirstOrDefault(d => string.Equals(d.FullName, fullName, StringComparison.OrdinalIgnoreCase));
			if (doc == null)
			{
				doc = new WordDocument(this, fullName, readOnly, visible);
				_documents.Add(doc);
				if (addToRecent)
					AddRecent(fullName);
				DocumentOpen?.Invoke(doc);
			}
			SetActive(doc);
			return doc;
		}

		internal WordDocument AddDocument(bool visible)
		{
			var doc = new WordDocument(this, null, false, visible);
			_documents.Add(doc);
			NewDocument?.Invoke(doc);
			SetActive(doc);
			return doc;
		}

		/// <summary>Saves as Word does: DocumentBeforeSave first, then the file unless a handler cancelled.</summary>
		internal bool SaveDocument(WordDocument doc, string path, int format, bool saveAsUI)
		{
			bool cancel = false;
			DocumentBeforeSave?.Invoke(doc, ref saveAsUI, ref cancel);
			if (cancel)
				return false;
			doc.Write(path, format);
			return true;
		}

		internal void CloseDocument(WordDocument doc, bool saveChanges)
		{
			if (!_documents.Contains(doc))
				throw new COMException("The object has been deleted.", unchecked((int)0x800A16E5));
			bool cancel = false;
			DocumentBeforeClose?.Invoke(doc, ref cancel);
			if (cancel)
				return;
			if (saveChanges && !doc.Saved)
				doc.Save();
			_documents.Remove(doc);
			if (_active == doc)
			{
				_active = null;
				SetActive(_documents.LastOrDefault());
			}
		}

		internal void AddRecent(string path)
		{
			_recent.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
			_recent.Insert(0, path);
		}

		/// <summary>
		/// Compares (marked: deleted paragraphs as [-...-], inserted ones as [+...+]) or merges
		/// (every paragraph of both, once) two documents into target, or a new document when null.
		/// </summary>
		internal Document Combine(WordDocument original, WordDocument revised, WordDocument target, bool mark)
		{
			// Word compares word by word and records the differences as tracked revisions. This
			// stub ignores granularity and every compare option, and diffs whole paragraphs with a
			// longest-common-subsequence table. With mark set, the differences become inline text
			// markers in the body.
			List<string> a = original.Body.Paras.Select(p => p.Text).ToList(), b = revised.Body.Paras.Select(p => p.Text).ToList();
			var lcs = new int[a.Count + 1, b.Count + 1];
			for (int i = a.Count - 1; i >= 0; i--)
				for (int j = b.Count - 1; j >= 0; j--)
					lcs[i, j] = a[i] == b[j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
			var result = new List<string>();
			int x = 0, y = 0;
			while (x < a.Count || y < b.Count)
			{
				if (x < a.Count && y < b.Count && a[x] == b[y])
				{
					result.Add(a[x++]);
					y++;
				}
				else if (y < b.Count && (x == a.Count || lcs[x, y + 1] >= lcs[x + 1, y]))
					result.Add(mark ? "[+" + b[y++] + "+]" : b[y++]);
				else
					result.Add(mark ? "[-" + a[x++] + "-]" : a[x++]);
			}
			WordDocument doc = target ?? AddDocument(true);
			doc.Body.SetText(string.Join("\r", result));
			SetActive(doc);
			return doc;
		}

		public Document CompareDocuments(Document OriginalDocument, Document RevisedDocument, WdCompareDestination Destination = WdCompareDestination.wdCompareDestinationNew,
			WdGranularity Granularity = WdGranularity.wdGranularityWordLevel, bool CompareFormatting = true, bool CompareCaseChanges = true, bool CompareWhitespace = true,
			bool CompareTables = true, bool CompareHeaders = true, bool CompareFootnotes = true, bool CompareTextboxes = true, bool CompareFields = true,
			bool CompareComments = true, bool CompareMoves = true, string RevisedAuthor = "", bool IgnoreAllComparisonWarnings = false)
		{
			return Combine((WordDocument)OriginalDocument, (WordDocument)RevisedDocument, Target(OriginalDocument, RevisedDocument, Destination), true);
		}

		public Document MergeDocuments(Document OriginalDocument, Document RevisedDocument, WdCompareDestination Destination = WdCompareDestination.wdCompareDestinationNew,
			WdGranularity Granularity = WdGranularity.wdGranularityWordLevel, bool CompareFormatting = true, bool CompareCaseChanges = true, bool CompareWhitespace = true,
			bool CompareTables = true, bool CompareHeaders = true, bool CompareFootnotes = true, bool CompareTextboxes = true, bool CompareFields = true,
			bool CompareComments = true, bool CompareMoves = true, string OriginalAuthor = "", string RevisedAuthor = "", WdMergeFormatFrom FormatFrom = WdMergeFormatFrom.wdMergeFormatFromPrompt)
		{
			return Combine((WordDocument)OriginalDocument, (WordDocument)RevisedDocument, Target(OriginalDocument, RevisedDocument, Destination), false);
		}

		private static WordDocument Target(Document original, Document revised, WdCompareDestination destination)
		{
			return (WordDocument)(destination == WdCompareDestination.wdCompareDestinationOriginal ? original
				: destination == WdCompareDestination.wdCompareDestinationRevised ? revised : null);
		}

		private class DocumentList : Documents
		{
			private readonly WordApplication _app;

			public DocumentList(WordApplication app)
			{
				_app = app;
			}

			public int Count => _app._documents.Count;
			public IEnumerator GetEnumerator() => _app._documents.ToList().GetEnumerator();

			public Document Add(in object Template = null, in object NewTemplate = null, in object DocumentType = null, in object Visible = null)
			{
				// Template, NewTemplate and DocumentType are ignored, so the document always
				// starts empty; Word bases the new document on the named template.
				return _app.AddDocument(Arg(Visible, true));
			}

			public Document Open(in object FileName, in object ConfirmConversions = null, in object ReadOnly = null, in object AddToRecentFiles = null,
				in object PasswordDocument = null, in object PasswordTemplate = null, in object Revert = null, in object WritePasswordDocument = null,
				in object WritePasswordTemplate = null, in object Format = null, in object Encoding = null, in object Visible = null,
				in object OpenAndRepair = null, in object DocumentDirection = null, in object NoEncodingDialog = null, in object XMLTransform = null)
			{
				return _app.OpenDocument(Arg(FileName, ""), Arg(ReadOnly, false), Arg(Visible, true), Arg(AddToRecentFiles, true));
			}

			private static T Arg<T>(object value, T fallback) => HostDocument.Arg(value, fallback);
		}

		/// <summary>A document opened read-only in protected view; Edit opens it for editing.</summary>
		private class ProtectedView : Microsoft.Office.Interop.Word.ProtectedViewWindow
		{
			private readonly WordApplication _app;
			private readonly WordDocument _doc;

			public ProtectedView(WordApplication app, string fileName, bool visible)
			{
				_app = app;
				_doc = new WordDocument(app, fileName, true, visible);
				Visible = visible;
				Caption = _doc.Name;
			}

			public bool Active => _app._protectedViews.Contains(this) && _app._protectedViews.Last() == this;
			public string Caption { get; set; }
			public Document Document => _doc;
			public bool Visible { get; set; }

			public void Close()
			{
				Close(0);
			}

			private bool Close(int reason)
			{
				bool cancel = false;
				_app.ProtectedViewWindowBeforeClose?.Invoke(this, reason, ref cancel);
				if (!cancel)
					_app._protectedViews.Remove(this);
				return !cancel;
			}

			public Document Edit(in object PasswordTemplate = null, in object WritePasswordDocument = null, in object WritePasswordTemplate = null)
			{
				bool cancel = false;
				_app.ProtectedViewWindowBeforeEdit?.Invoke(this, ref cancel);
				if (cancel || !Close(1))
					return null;
				return _app.OpenDocument(_doc.FullName, false, true, false);
			}

			public static ProtectedView Open(WordApplication app, string fileName, bool visible)
			{
				var view = new ProtectedView(app, fileName, visible);
				app._protectedViews.Add(view);
				app.ProtectedViewWindowOpen?.Invoke(view);
				return view;
			}
		}

		private class ProtectedViewList : ProtectedViewWindows
		{
			private readonly WordApplication _app;

			public ProtectedViewList(WordApplication app)
			{
				_app = app;
			}

			public int Count => _app._protectedViews.Count;
			public IEnumerator GetEnumerator() => _app._protectedViews.ToList().GetEnumerator();

			public Microsoft.Office.Interop.Word.ProtectedViewWindow Open(in object FileName, in object AddToRecentFiles = null, in object PasswordDocument = null, in object Visible = null, in object OpenAndRepair = null)
			{
				return ProtectedView.Open(_app, HostDocument.Arg(FileName, ""), HostDocument.Arg(Visible, true));
			}
		}

		private class RecentList : RecentFiles
		{
			private readonly List<string> _paths;

			public RecentList(List<string> paths)
			{
				_paths = paths;
			}

			public int Count => _paths.Count;
			public RecentFile this[int Index] => new Recent(_paths, _paths[Index - 1]);
			public IEnumerator GetEnumerator() => _paths.Select(p => new Recent(_paths, p)).ToList().GetEnumerator();

			private class Recent : RecentFile
			{
				private readonly List<string> _paths;
				private readonly string _path;

				public Recent(List<string> paths, string path)
				{
					_paths = paths;
					_path = path;
				}

				public string Name => System.IO.Path.GetFileName(_path);
				public string Path => System.IO.Path.GetDirectoryName(_path);

				public void Delete()
				{
					_paths.Remove(_path);
				}
			}
		}

		private class Template : Microsoft.Office.Interop.Word.Template
		{
			public bool Saved { get; set; } = true;
		}

		private readonly List<Binding> _bindings = new List<Binding>();

		private class Binding : KeyBinding
		{
			public string Command { get; set; }
			public int KeyCode { get; set; }
		}

		/// <summary>The key bindings; adding one changes the customization context's template.</summary>
		private class KeyBindingList : KeyBindings
		{
			private readonly WordApplication _app;

			public KeyBindingList(WordApplication app)
			{
				_app = app;
			}

			public int Count => _app._bindings.Count;
			public IEnumerator GetEnumerator() => _app._bindings.ToList().GetEnumerator();

			public KeyBinding Add(WdKeyCategory KeyCategory, string Command, int KeyCode, object KeyCode2 = null, object CommandParameter = null)
			{
				// KeyCategory, KeyCode2 and CommandParameter are ignored. All bindings go into one
				// list, whatever the customization context; Word stores each binding in the
				// context's template.
				var binding = new Binding { Command = Command, KeyCode = KeyCode };
				_app._bindings.Add(binding);
				if (_app.CustomizationContext is Microsoft.Office.Interop.Word.Template template)
					template.Saved = false;
				return binding;
			}
		}

		private class TemplateList : Templates
		{
			private readonly Template _normal;

			public TemplateList(Template normal)
			{
				_normal = normal;
			}

			/// <summary>
			/// Always only the Normal template; Word also lists templates that are attached to open
			/// documents or loaded as global templates.
			/// </summary>
			public int Count => 1;
			public IEnumerator GetEnumerator() => new[] { _normal }.GetEnumerator();
		}

		private class WordOptions : Options
		{
			public bool ConfirmConversions { get; set; }
		}
	}

	/// <summary>The window of a document, with one pane, its view and its selection.</summary>
	public class WordWindow : Microsoft.Office.Interop.Word.Window, Pane, View, Zoom, Panes
	{
		private static int _handles = 0x10000;
		private readonly WordDocument _doc;
		private WdSeekView _seekView;
		internal readonly WordSelection Sel;

		internal WordWindow(WordDocument doc)
		{
			_doc = doc;
			Sel = new WordSelection(doc);
			// A counter value, not a real window handle as Word returns.
			Hwnd = ++_handles;
			Caption = doc.Name;
		}

		public string Caption { get; set; }
		public Document Document => _doc;
		public int Hwnd { get; }
		public bool Visible { get; set; }
		public WdShowSourceDocuments ShowSourceDocuments { get; set; }
		public int HorizontalPercentScrolled { get; set; }
		public int VerticalPercentScrolled { get; set; }
		public Selection Selection => Sel;
		public Pane ActivePane => this;
		public Panes Panes => this;
		public View View => this;
		public Zoom Zoom => this;
		public int Percentage { get; set; } = 100;
		public WdViewType Type { get; set; } = WdViewType.wdPrintView;
		public WdSpecialPane SplitSpecial { get; set; }
		public bool MailMergeDataView { get; set; }
		public int Count => SplitSpecial == WdSpecialPane.wdPaneNone ? 1 : 2;
		/// <summary>
		/// Every index gives this same object, so both panes of a split window are one pane here;
		/// Word gives each pane its own selection and view.
		/// </summary>
		public Pane this[int Index] => this;
		public IEnumerator GetEnumerator() => Enumerable.Repeat(this, Count).GetEnumerator();

		public void Close()
		{
			// Window and Pane share this object, so Close only removes the split, as Pane.Close
			// does; Word's Window.Close closes the window itself.
			SplitSpecial = WdSpecialPane.wdPaneNone;
		}

		public void SetFocus()
		{
			_doc.Activate();
		}

		/// <summary>Moving to a header or footer puts the selection at the end of that story of the first section.</summary>
		public WdSeekView SeekView
		{
			get => _seekView;
			set
			{
				_seekView = value;
				// Only the first section is used, and any value not listed (footnotes, endnotes,
				// current page header or footer) falls through to the primary footer; Word moves
				// to the matching story of the current section.
				WdStoryType story = value == WdSeekView.wdSeekMainDocument ? WdStoryType.wdMainTextStory
					: value == WdSeekView.wdSeekFirstPageFooter ? WdStoryType.wdFirstPageFooterStory
					: value == WdSeekView.wdSeekEvenPagesFooter ? WdStoryType.wdEvenPagesFooterStory
					: value == WdSeekView.wdSeekPrimaryHeader ? WdStoryType.wdPrimaryHeaderStory
					: value == WdSeekView.wdSeekFirstPageHeader ? WdStoryType.wdFirstPageHeaderStory
					: value == WdSeekView.wdSeekEvenPagesHeader ? WdStoryType.wdEvenPagesHeaderStory : WdStoryType.wdPrimaryFooterStory;
				List<WordPara> paras = _doc.StoryOf(story).Paras;
				Sel.Set(paras[paras.Count - 1], int.MaxValue, int.MaxValue);
			}
		}
	}
}

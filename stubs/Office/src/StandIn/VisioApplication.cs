// Stand-in for the Visio host (Microsoft.Office.Interop.Visio.Application): drawings on disk, windows and anchor panes, events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Visio;

namespace OfficeStandIn
{
	/// <summary>
	/// Visio as the add-in sees it. Creating, opening, saving and closing drawings raise the events
	/// Visio raises; a host program or test drives it through the same calls.
	/// </summary>
	public class VisioApplication : Microsoft.Office.Interop.Visio.Application
	{
		private readonly List<VisioDocument> _documents = new List<VisioDocument>();
		private VisioDocument _active;

		public VisioApplication()
		{
			CommandBars = new CommandBarSet(Execute);
		}

		public event EApplication_DocumentCreatedEventHandler DocumentCreated;
		public event EApplication_DocumentOpenedEventHandler DocumentOpened;
		public event EApplication_BeforeDocumentSaveAsEventHandler BeforeDocumentSaveAs;
		public event EApplication_BeforeDocumentSaveEventHandler BeforeDocumentSave;
		public event EApplication_BeforeDocumentCloseEventHandler BeforeDocumentClose;
		public event EApplication_DocumentCloseCanceledEventHandler DocumentCloseCanceled;
		public event EApplication_WindowChangedEventHandler WindowChanged;
		public event EApplication_WindowActivatedEventHandler WindowActivated;
		public event EApplication_SelectionChangedEventHandler SelectionChanged;

		public string Name => "Microsoft Visio";
		public string Version => "16.0";
		public bool Visible { get; set; } = true;
		public CommandBars CommandBars { get; }
		public Documents Documents => new DocumentList(this);
		public Document ActiveDocument => _active;
		public Microsoft.Office.Interop.Visio.Window ActiveWindow => _active?.Window;

		/// <summary>Raises WindowChanged as moving or resizing a window does.</summary>
		public void RaiseWindowChanged(Microsoft.Office.Interop.Visio.Window window) => WindowChanged?.Invoke(window);

		/// <summary>Raises SelectionChanged as selecting shapes in a window does.</summary>
		public void RaiseSelectionChanged(Microsoft.Office.Interop.Visio.Window window) => SelectionChanged?.Invoke(window);

		/// <summary>Raises DocumentCloseCanceled as a close the user or an add-in vetoed does.</summary>
		public void RaiseDocumentCloseCanceled(Document doc) => DocumentCloseCanceled?.Invoke(doc);

		private void Execute(string idMso)
		{
			string ext = idMso == "SaveAsVSDX" ? ".vsdx" : idMso == "SaveAsVSTX" ? ".vstx" : null;
			if (ext == null || _active == null || _active.IsUntitled)
				throw new COMException("Unknown command: " + idMso, unchecked((int)0x80070057));
			_active.SaveAs(System.IO.Path.ChangeExtension(_active.FullName, ext));
		}

		internal void SetActive(VisioDocument doc)
		{
			_active = doc;
			if (doc != null)
				WindowActivated?.Invoke(doc.Window);
		}

		internal void Save(VisioDocument doc, string path)
		{
			if (string.Equals(path, doc.FullName, StringComparison.OrdinalIgnoreCase))
				BeforeDocumentSave?.Invoke(doc);
			else
				BeforeDocumentSaveAs?.Invoke(doc);
			doc.Write(path);
		}

		internal void Close(VisioDocument doc)
		{
			BeforeDocumentClose?.Invoke(doc);
			_documents.Remove(doc);
			if (_active == doc)
				SetActive(_documents.LastOrDefault());
		}

		private class DocumentList : Documents
		{
			private readonly VisioApplication _app;

			public DocumentList(VisioApplication app)
			{
				_app = app;
			}

			public int Count => _app._documents.Count;
			public IEnumerator GetEnumerator() => _app._documents.ToList().GetEnumerator();

			/// <summary>A new drawing; FileName names a template whose content it starts from, or is empty.</summary>
			public Document Add(string FileName)
			{
				var doc = new VisioDocument(_app, null);
				if (!string.IsNullOrEmpty(FileName))
					doc.CopyFrom(new VisioDocument(_app, FileName));
				_app._documents.Add(doc);
				_app.DocumentCreated?.Invoke(doc);
				_app.SetActive(doc);
				return doc;
			}

			public Document Open(string FileName)
			{
				string fullName = System.IO.Path.GetFullPath(FileName);
				VisioDocument doc = _app._documents.FirstOrDefault(d => string.Equals(d.FullName, fullName, StringComparison.OrdinalIgnoreCase));
				if (doc == null)
				{
					doc = new VisioDocument(_app, fullName);
					_app._documents.Add(doc);
					_app.DocumentOpened?.Invoke(doc);
				}
				_app.SetActive(doc);
				return doc;
			}
		}
	}

	/// <summary>A drawing kept in its file.</summary>
	public class VisioDocument : HostDocument, Document
	{
		private readonly VisioApplication _app;
		internal readonly VisioWindow Window;

		internal VisioDocument(VisioApplication app, string fullName)
			: base(fullName, "Drawing", false)
		{
			_app = app;
			Window = new VisioWindow(this, "Drawing");
		}

		internal void CopyFrom(VisioDocument template)
		{
			Root = new System.Xml.Linq.XElement(template.Root);
		}

		internal void Write(string path)
		{
			WriteTo(path);
		}

		public Microsoft.Office.Interop.Visio.Application Application => _app;
		public bool CompatibilityMode => string.Equals(System.IO.Path.GetExtension(FullName), ".vsd", StringComparison.OrdinalIgnoreCase);
		public short ReadOnly => (short)(IsReadOnly ? -1 : 0);
		public void Close() => _app.Close(this);
		public void Save() => _app.Save(this, FullName);

		/// <summary>Writes the drawing's text (pages FromPage..ToPage, or all) as PDF or XPS.</summary>
		public void ExportAsFixedFormat(VisFixedFormatTypes FixedFormat, string OutputFileName, VisDocExIntent Intent, VisPrintOutRange PrintRange, int FromPage = 1, int ToPage = -1,
			bool ColorAsBlack = false, bool IncludeBackground = true, bool IncludeDocumentProperties = true, bool IncludeStructureTags = true, bool UseISO19005_1 = false,
			object FixedFormatExtClass = null)
		{
			// Only the format, output file, print range and page numbers are used, and the pages
			// hold just the drawing's text lines; Visio renders the shapes themselves and honours
			// the colour, background, property and tagging options, which this stub ignores.
			List<List<string>> pages = OfficeStandIn.FixedFormat.Paginate(TextLines);
			if (PrintRange == VisPrintOutRange.visPrintFromTo)
				pages = pages.Skip(FromPage - 1).Take((ToPage < 0 ? pages.Count : ToPage) - FromPage + 1).ToList();
			if (FixedFormat == VisFixedFormatTypes.visFixedFormatXPS)
				OfficeStandIn.FixedFormat.WriteXps(OutputFileName, pages, null);
			else
				OfficeStandIn.FixedFormat.WritePdf(OutputFileName, pages, null);
		}
		public void SaveAs(string FileName) => _app.Save(this, System.IO.Path.GetFullPath(FileName));
	}

	/// <summary>A drawing window, or an anchor window (add-on pane) inside one.</summary>
	public class VisioWindow : Microsoft.Office.Interop.Visio.Window, Windows
	{
		private static int _handles = 0x40000;
		private readonly List<VisioWindow> _children = new List<VisioWindow>();
		private VisioWindow _parent;

		internal VisioWindow(Document doc, string caption)
		{
			Document = doc;
			Caption = caption;
		}

		public string Caption { get; }
		public Document Document { get; }
		public bool Visible { get; set; } = true;
		/// <summary>
		/// The handle comes from a counter, so it names no real window; Visio reports the window's
		/// actual system handle.
		/// </summary>
		public int WindowHandle32 { get; } = ++_handles;
		public Windows Windows => this;
		public int Count => _children.Count;
		public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

		public Microsoft.Office.Interop.Visio.Window this[object Index] => Index is string caption
			? _children.FirstOrDefault(w => w.Caption == caption) ?? throw new COMException("No window with caption " + caption, HostDocument.HostErrorCode)
			: _children[HostDocument.Arg(Index, 1) - 1];

		public Microsoft.Office.Interop.Visio.Window Add(object Caption, object nFlags = null, object nType = null, object nLeft = null, object nTop = null,
			object nWidth = null, object nHeight = null, object MergeID = null, object MergeClass = null, object MergePosition = null)
		{
			var window = new VisioWindow(Document, HostDocument.Arg(Caption, ""))
			{
				_parent = this,
				Visible = (HostDocument.Arg(nFlags, VisWindowStates.visWSVisible) & VisWindowStates.visWSVisible) != 0
			};
			_children.Add(window);
			return window;
		}

		/// <summary>Closes the window: an anchor window leaves the window it was added to.</summary>
		public void Close()
		{
			_parent?._children.Remove(this);
			Visible = false;
		}
	}
}

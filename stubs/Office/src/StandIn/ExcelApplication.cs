// Stand-in for the Excel host (Microsoft.Office.Interop.Excel.Application): workbooks on disk, cells, protected view, events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace OfficeStandIn
{
	/// <summary>
	/// Excel as the add-in sees it. Opening, saving, printing and closing workbooks raise the events
	/// Excel raises, in Excel's order; a host program or test drives it through the same calls.
	/// </summary>
	public class ExcelApplication : Microsoft.Office.Interop.Excel.Application
	{
		private readonly List<ExcelWorkbook> _workbooks = new List<ExcelWorkbook>();
		private readonly List<ProtectedView> _protectedViews = new List<ProtectedView>();
		private readonly List<string> _recent = new List<string>();
		private ExcelWorkbook _active;

		public ExcelApplication()
		{
			CommandBars = new CommandBarSet(Execute);
		}

		public event AppEvents_WindowActivateEventHandler WindowActivate;
		public event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
		public event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
		public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
		public event AppEvents_NewWorkbookEventHandler NewWorkbook;
		public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
		public event AppEvents_WorkbookBeforePrintEventHandler WorkbookBeforePrint;
		public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
		public event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
		public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
		public event AppEvents_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;
		public event AppEvents_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;
		public event AppEvents_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;

		public string Name => "Microsoft Excel";
		public string Version => "16.0";
		/// <summary>
		/// A fixed number here; Excel gives the handle of its real main window.
		/// </summary>
		public int Hwnd { get; } = 0x20000;
		public bool Visible { get; set; } = true;
		public bool DisplayAlerts { get; set; } = true;
		public bool Interactive { get; set; } = true;
		public bool AskToUpdateLinks { get; set; } = true;
		public COMAddIns COMAddIns { get; } = new AddInList();
		public CommandBars CommandBars { get; }
		public Workbooks Workbooks => new WorkbookList(this);
		public Workbook ActiveWorkbook => _active;
		public Microsoft.Office.Interop.Excel.Window ActiveWindow => _active?.Window;
		public object Selection => _active?.Selected;
		public ProtectedViewWindows ProtectedViewWindows => new ProtectedViewList(this);
		public Microsoft.Office.Interop.Excel.ProtectedViewWindow ActiveProtectedViewWindow => _protectedViews.LastOrDefault();
		public RecentFiles RecentFiles => new RecentList(_recent);

		/// <summary>Only GET.DOCUMENT(50), the number of pages the active sheet prints on, is known.</summary>
		public object ExecuteExcel4Macro(string String)
		{
			if (_active != null && String.Replace(" ", "").Equals("GET.DOCUMENT(50)", StringComparison.OrdinalIgnoreCase))
				return (double)FixedFormat.Paginate(_active.TextLines).Count;
			throw new COMException("The macro cannot be run: " + String, HostDocument.HostErrorCode);
		}

		/// <summary>Raises SheetBeforeDoubleClick as a double click on a cell does; true when no handler cancelled it.</summary>
		public bool RaiseSheetBeforeDoubleClick(Range target)
		{
			bool cancel = false;
			// Sh is the active workbook here, where Excel passes the worksheet that was
			// double-clicked.
			SheetBeforeDoubleClick?.Invoke(_active, target, ref cancel);
			return !cancel;
		}

		private void Execute(string idMso)
		{
			// Any idMso other than UpgradeWorkbook throws here, whereas Excel's ExecuteMso runs
			// any enabled built-in control.
			if (idMso != "UpgradeWorkbook" || _active == null)
				throw new COMException("Unknown command: " + idMso, unchecked((int)0x80070057));
			_active.FileFormat = XlFileFormat.xlWorkbookDefault;
			_active.Saved = false;
		}

		internal void SetActive(ExcelWorkbook wb)
		{
			if (_active == wb)
				return;
			ExcelWorkbook previous = _active;
			_active = wb;
			if (previous != null)
				WindowDeactivate?.Invoke(previous, previous.Window);
			if (wb != null)
				WindowActivate?.Invoke(wb, wb.Window);
		}

		internal void Selected(ExcelWorkbook wb, Range range)
		{
			// Sh is the workbook here; Excel passes the worksheet whose selection changed.
			SheetSelectionChange?.Invoke(wb, range);
		}

		internal ExcelWorkbook Open(string fileName, bool readOnly, bool addToRecent)
		{
			string fullName = System.IO.Path.GetFullPath(fileName);
			ExcelWorkbook wb = _workbooks.FirstOrDefault(w => string.Equals(w.FullName, fullName, StringComparison.OrdinalIgnoreCase));
			if (wb == null)
			{
				wb = new ExcelWorkbook(this, fullName, readOnly);
				_workbooks.Add(wb);
				if (addToRecent)
					AddRecent(fullName);
				// While WorkbookOpen runs the workbook's window is Excel's active one (a task pane
				// added then belongs to it); the activation events follow the open.
				ExcelWorkbook previous = _active;
				_active = wb;
				WorkbookOpen?.Invoke(wb);
				_active = previous;
			}
			SetActive(wb);
			return wb;
		}

		internal void AddRecent(string path)
		{
			_recent.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
			_recent.Insert(0, path);
		}

		/// <summary>Saves as Excel does: WorkbookBeforeSave, the file unless cancelled, then WorkbookAfterSave.</summary>
		internal void Save(ExcelWorkbook wb, string path, XlFileFormat format, bool addToRecent)
		{
			bool cancel = false;
			WorkbookBeforeSave?.Invoke(wb, false, ref cancel);
			if (cancel)
				return;
			wb.FileFormat = format;
			wb.Write(path);
			if (addToRecent)
				AddRecent(wb.FullName);
			WorkbookAfterSave?.Invoke(wb, true);
		}

		internal bool Print(ExcelWorkbook wb)
		{
			bool cancel = false;
			WorkbookBeforePrint?.Invoke(wb, ref cancel);
			return !cancel;
		}

		internal void Close(ExcelWorkbook wb, bool save, string fileName)
		{
			bool cancel = false;
			WorkbookBeforeClose?.Invoke(wb, ref cancel);
			if (cancel || !_workbooks.Contains(wb))
				return;
			if (save && (!wb.Saved || fileName != null))
				wb.SaveAs(fileName ?? wb.FullName);
			_workbooks.Remove(wb);
			if (_active == wb)
			{
				_active = null;
				SetActive(_workbooks.LastOrDefault());
			}
		}

		private class WorkbookList : Workbooks
		{
			private readonly ExcelApplication _app;

			public WorkbookList(ExcelApplication app)
			{
				_app = app;
			}

			public int Count => _app._workbooks.Count;
			public IEnumerator GetEnumerator() => _app._workbooks.ToList().GetEnumerator();

			public Workbook Add(object Template = null)
			{
				var wb = new ExcelWorkbook(_app, null, false);
				_app._workbooks.Add(wb);
				_app.NewWorkbook?.Invoke(wb);
				_app.SetActive(wb);
				return wb;
			}

			public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
				object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
				object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
			{
				// Only ReadOnly and AddToMru are used; passwords, UpdateLinks, Format and the
				// other arguments are ignored here, though Excel acts on them.
				return _app.Open(Filename, HostDocument.Arg(ReadOnly, false), HostDocument.Arg(AddToMru, false));
			}
		}

		/// <summary>A workbook opened read-only in protected view; Edit opens it for editing.</summary>
		private class ProtectedView : Microsoft.Office.Interop.Excel.ProtectedViewWindow
		{
			private readonly ExcelApplication _app;
			private readonly ExcelWorkbook _wb;

			public ProtectedView(ExcelApplication app, string fileName)
			{
				_app = app;
				_wb = new ExcelWorkbook(app, fileName, true);
				Caption = _wb.Name;
			}

			public string _Default => Caption;
			public string Caption { get; set; }
			public bool Visible { get; set; } = true;
			public Workbook Workbook => _wb;

			public bool Close()
			{
				return Close(XlProtectedViewCloseReason.xlProtectedViewCloseNormal);
			}

			private bool Close(XlProtectedViewCloseReason reason)
			{
				bool cancel = false;
				_app.ProtectedViewWindowBeforeClose?.Invoke(this, reason, ref cancel);
				if (!cancel)
					_app._protectedViews.Remove(this);
				return !cancel;
			}

			public Workbook Edit(object WriteResPassword = null, object UpdateLinks = null)
			{
				bool cancel = false;
				_app.ProtectedViewWindowBeforeEdit?.Invoke(this, ref cancel);
				if (cancel || !Close(XlProtectedViewCloseReason.xlProtectedViewCloseEdit))
					return null;
				return _app.Open(_wb.FullName, false, false);
			}

			public static ProtectedView Open(ExcelApplication app, string fileName)
			{
				var view = new ProtectedView(app, fileName);
				app._protectedViews.Add(view);
				app.ProtectedViewWindowOpen?.Invoke(view);
				return view;
			}
		}

		private class ProtectedViewList : ProtectedViewWindows
		{
			private readonly ExcelApplication _app;

			public ProtectedViewList(ExcelApplication app)
			{
				_app = app;
			}

			public int Count => _app._protectedViews.Count;
			public IEnumerator GetEnumerator() => _app._protectedViews.ToList().GetEnumerator();

			public Microsoft.Office.Interop.Excel.ProtectedViewWindow Open(string Filename, object Password, object AddToMru, object RepairMode)
			{
				// Password, AddToMru and RepairMode are ignored here, though Excel uses them when
				// opening the file.
				return ProtectedView.Open(_app, Filename);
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

				public Recent(List<string> paths, string path)
				{
					_paths = paths;
					Path = path;
				}

				public string Path { get; }

				public void Delete()
				{
					_paths.Remove(Path);
				}
			}
		}
	}

	/// <summary>A workbook: its cells (reference and formula or value) are saved as XML.</summary>
	public class ExcelWorkbook : HostDocument, Workbook
	{
		private readonly ExcelApplication _app;
		internal readonly ExcelWindow Window = new ExcelWindow();
		internal Range Selected;

		internal ExcelWorkbook(ExcelApplication app, string fullName, bool readOnly)
			: base(fullName, "Book", readOnly)
		{
			_app = app;
			Selected = new Cell(this, "A1");
			string ext = System.IO.Path.GetExtension(FullName).ToLowerInvariant();
			FileFormat = ext == ".xls" ? XlFileFormat.xlExcel8 : ext == ".xlsm" ? XlFileFormat.xlOpenXMLWorkbookMacroEnabled
				: ext == ".csv" ? XlFileFormat.xlCSV : XlFileFormat.xlWorkbookDefault;
		}

		public override string[] TextLines => Root.Elements("cell").Select(c => (string)c.Attribute("ref") + "\t" + c.Value).ToArray();

		public Microsoft.Office.Interop.Excel.Application Application => _app;
		public bool EnableAutoRecover { get; set; } = true;
		public XlFileFormat FileFormat { get; internal set; }
		public bool IsAddin { get; set; }
		public bool ReadOnly => IsReadOnly;
		public Windows Windows => Window;

		/// <summary>The cell with a reference such as "B3"; selecting it raises SheetSelectionChange.</summary>
		public Range Cells(string reference) => new Cell(this, reference.ToUpperInvariant());

		internal void Write(string path)
		{
			WriteTo(path, FileFormat == XlFileFormat.xlCSV);
		}

		public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
		{
			// An omitted SaveChanges counts as false here, so changes are dropped without asking;
			// Excel asks the user whether to save them.
			_app.Close(this, Arg(SaveChanges, false), Filename as string);
		}

		public void PrintOutEx(object From = null, object To = null, object Copies = null, object Preview = null, object ActivePrinter = null,
			object PrintToFile = null, object Collate = null, object PrToFileName = null, object IgnorePrintAreas = null)
		{
			// Nothing reaches a printer here. Without PrintToFile only WorkbookBeforePrint is
			// raised, and with it the cells are written as a PDF; From, To, Copies, Preview and
			// ActivePrinter are ignored.
			if (_app.Print(this) && Arg(PrintToFile, false))
				FixedFormat.WritePdf(Arg(PrToFileName, System.IO.Path.ChangeExtension(FullName, ".pdf")), FixedFormat.Paginate(TextLines), null);
		}

		public void Save()
		{
			_app.Save(this, FullName, FileFormat, false);
		}

		/// <summary>Writes the cells (pages From..To) as PDF or XPS.</summary>
		public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename = null, object Quality = null, object IncludeDocProperties = null, object IgnorePrintAreas = null,
			object From = null, object To = null, object OpenAfterPublish = null, object FixedFormatExtClassPtr = null)
		{
			List<List<string>> pages = FixedFormat.Paginate(TextLines);
			// Quality, IncludeDocProperties, IgnorePrintAreas and OpenAfterPublish are ignored
			// here, whereas Excel honours them, for example by opening the file after publishing.
			int from = Arg(From, 1), to = Arg(To, pages.Count);
			pages = pages.Skip(from - 1).Take(to - from + 1).ToList();
			string path = System.IO.Path.GetFullPath(Arg(Filename, System.IO.Path.ChangeExtension(FullName, Type == XlFixedFormatType.xlTypePDF ? ".pdf" : ".xps")));
			if (Type == XlFixedFormatType.xlTypeXPS)
				FixedFormat.WriteXps(path, pages, null);
			else
				FixedFormat.WritePdf(path, pages, null);
		}

		public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
			object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
			object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
		{
			string path = System.IO.Path.GetFullPath(Arg(Filename, FullName));
			string ext = System.IO.Path.GetExtension(path).ToLowerInvariant();
			// An omitted FileFormat is taken from the extension here (".csv" gives xlCSV), whereas
			// Excel keeps an existing workbook's last file format; Password, CreateBackup and
			// AccessMode are ignored.
			_app.Save(this, path, Arg(FileFormat, ext == ".xls" ? XlFileFormat.xlExcel8 : ext == ".csv" ? XlFileFormat.xlCSV
				: ext == ".xlsm" ? XlFileFormat.xlOpenXMLWorkbookMacroEnabled : XlFileFormat.xlWorkbookDefault), Arg(AddToMru, false));
		}

		private class Cell : Range
		{
			private readonly ExcelWorkbook _wb;
			private readonly string _ref;

			public Cell(ExcelWorkbook wb, string reference)
			{
				_wb = wb;
				_ref = reference;
			}

			private XElement Item => _wb.Root.Elements("cell").FirstOrDefault(c => (string)c.Attribute("ref") == _ref);
			public int Column => _ref.TakeWhile(char.IsLetter).Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);
			public object HasFormula => Formula is string text && text.StartsWith("=");
			public bool AllowEdit => !_wb.IsReadOnly;
			public IEnumerator GetEnumerator() => new[] { this }.GetEnumerator();

			public object Formula
			{
				get => Item?.Value ?? "";
				set
				{
					Item?.Remove();
					if (!string.IsNullOrEmpty(value as string))
						_wb.Root.Add(new XElement("cell", new XAttribute("ref", _ref), value));
					_wb.Saved = false;
				}
			}

			public object Select()
			{
				_wb.Selected = this;
				_wb._app.Selected(_wb, this);
				return true;
			}
		}
	}

	/// <summary>The one window of a workbook.</summary>
	public class ExcelWindow : Microsoft.Office.Interop.Excel.Window, Windows
	{
		/// <summary>
		/// Handles are counted up from this number and name no real window, unlike the handles
		/// Excel returns.
		/// </summary>
		private static int _handles = 0x20000;

		public int Hwnd { get; } = ++_handles;
		public bool Visible { get; set; } = true;
		/// <summary>
		/// Always one window here; in Excel a workbook can have several, for example after New
		/// Window.
		/// </summary>
		public int Count => 1;
		public IEnumerator GetEnumerator() => new[] { this }.GetEnumerator();
	}
}

// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel): the interfaces, enums and events the add-in calls.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
	public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
	public delegate void AppEvents_WindowDeactivateEventHandler(Workbook Wb, Window Wn);
	public delegate void AppEvents_SheetBeforeDoubleClickEventHandler(object Sh, Range Target, ref bool Cancel);
	public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
	public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
	public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
	public delegate void AppEvents_WorkbookBeforePrintEventHandler(Workbook Wb, ref bool Cancel);
	public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
	public delegate void AppEvents_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);
	public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
	public delegate void AppEvents_ProtectedViewWindowOpenEventHandler(ProtectedViewWindow Pvw);
	public delegate void AppEvents_ProtectedViewWindowBeforeEditEventHandler(ProtectedViewWindow Pvw, ref bool Cancel);
	public delegate void AppEvents_ProtectedViewWindowBeforeCloseEventHandler(ProtectedViewWindow Pvw, XlProtectedViewCloseReason Reason, ref bool Cancel);

	/// <summary>
	/// The events Excel raises to an add-in; the Connect class handles them with these signatures.
	/// </summary>
	public interface AppEvents_Event
	{
		/// <summary>
		/// Only these thirteen of Excel's application events exist here; handlers for others, such
		/// as SheetChange or WorkbookActivate, have nothing to attach to in this stub.
		/// </summary>
		event AppEvents_WindowActivateEventHandler WindowActivate;
		event AppEvents_WindowDeactivateEventHandler WindowDeactivate;
		event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
		event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
		event AppEvents_NewWorkbookEventHandler NewWorkbook;
		event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
		event AppEvents_WorkbookBeforePrintEventHandler WorkbookBeforePrint;
		event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
		event AppEvents_WorkbookAfterSaveEventHandler WorkbookAfterSave;
		event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
		event AppEvents_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;
		event AppEvents_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;
		event AppEvents_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;
	}

	public interface _Application
	{
		ProtectedViewWindow ActiveProtectedViewWindow { get; }
		Workbook ActiveWorkbook { get; }
		Window ActiveWindow { get; }
		COMAddIns COMAddIns { get; }
		bool AskToUpdateLinks { get; set; }
		CommandBars CommandBars { get; }
		bool DisplayAlerts { get; set; }
		int Hwnd { get; }
		bool Interactive { get; set; }
		string Name { get; }
		ProtectedViewWindows ProtectedViewWindows { get; }
		RecentFiles RecentFiles { get; }
		object Selection { get; }
		string Version { get; }
		bool Visible { get; set; }
		Workbooks Workbooks { get; }
		object ExecuteExcel4Macro(string String);
	}

	public interface Application : _Application, AppEvents_Event { }

	public interface _Workbook
	{
		Application Application { get; }
		bool EnableAutoRecover { get; set; }
		XlFileFormat FileFormat { get; }
		string FullName { get; }
		bool IsAddin { get; set; }
		string Name { get; }
		string Path { get; }
		bool ReadOnly { get; }
		bool Saved { get; set; }
		Windows Windows { get; }
		void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null);
		void PrintOutEx(object From = null, object To = null, object Copies = null, object Preview = null, object ActivePrinter = null,
			object PrintToFile = null, object Collate = null, object PrToFileName = null, object IgnorePrintAreas = null);
		void ExportAsFixedFormat(XlFixedFormatType Type, object Filename = null, object Quality = null, object IncludeDocProperties = null, object IgnorePrintAreas = null,
			object From = null, object To = null, object OpenAfterPublish = null, object FixedFormatExtClassPtr = null);
		void Save();
		void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
			object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
			object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null);
	}

	public interface Workbook : _Workbook { }

	public interface Workbooks : IEnumerable
	{
		int Count { get; }
		Workbook Add(object Template = null);
		Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
			object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
			object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null);
	}

	public interface Window
	{
		int Hwnd { get; }
		bool Visible { get; set; }
	}

	public interface Windows : IEnumerable
	{
		int Count { get; }
	}

	public enum XlCorruptLoad { xlNormalLoad }
	public enum XlFixedFormatType { xlTypePDF, xlTypeXPS }
	public enum XlFileFormat { xlCSV = 6, xlWorkbookDefault = 51, xlOpenXMLWorkbookMacroEnabled = 52, xlExcel8 = 56 }
	/// <summary>
	/// Excel also defines xlProtectedViewCloseForced, which this stub leaves out, so a forced close
	/// cannot be reported through it.
	/// </summary>
	public enum XlProtectedViewCloseReason { xlProtectedViewCloseNormal, xlProtectedViewCloseEdit }
	/// <summary>
	/// Only xlNoChange is defined here; Excel's xlShared and xlExclusive access modes are not.
	/// </summary>
	public enum XlSaveAsAccessMode { xlNoChange = 1 }
}

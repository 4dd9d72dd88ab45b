// Stand-in for the Visio object model (Microsoft.Office.Interop.Visio): the interfaces, enums and events the add-in calls.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Visio
{
	public delegate void EApplication_DocumentCreatedEventHandler(Document doc);
	public delegate void EApplication_DocumentOpenedEventHandler(Document doc);
	public delegate void EApplication_BeforeDocumentSaveAsEventHandler(Document doc);
	public delegate void EApplication_BeforeDocumentSaveEventHandler(Document doc);
	public delegate void EApplication_BeforeDocumentCloseEventHandler(Document doc);
	public delegate void EApplication_DocumentCloseCanceledEventHandler(Document doc);
	public delegate void EApplication_WindowChangedEventHandler(Window Window);
	public delegate void EApplication_WindowActivatedEventHandler(Window Window);
	public delegate void EApplication_SelectionChangedEventHandler(Window Window);

	/// <summary>
	/// The events Visio raises to an add-in; the Connect class handles them with these signatures.
	/// </summary>
	public interface EApplication_Event
	{
		event EApplication_DocumentCreatedEventHandler DocumentCreated;
		event EApplication_DocumentOpenedEventHandler DocumentOpened;
		event EApplication_BeforeDocumentSaveAsEventHandler BeforeDocumentSaveAs;
		event EApplication_BeforeDocumentSaveEventHandler BeforeDocumentSave;
		event EApplication_BeforeDocumentCloseEventHandler BeforeDocumentClose;
		event EApplication_DocumentCloseCanceledEventHandler DocumentCloseCanceled;
		event EApplication_WindowChangedEventHandler WindowChanged;
		event EApplication_WindowActivatedEventHandler WindowActivated;
		event EApplication_SelectionChangedEventHandler SelectionChanged;
	}

	public interface IVApplication
	{
		Document ActiveDocument { get; }
		Window ActiveWindow { get; }
		CommandBars CommandBars { get; }
		Documents Documents { get; }
		string Name { get; }
		string Version { get; }
		bool Visible { get; set; }
	}

	public interface Application : IVApplication, EApplication_Event { }

	public interface Document
	{
		Application Application { get; }
		bool CompatibilityMode { get; }
		string FullName { get; }
		string Name { get; }
		string Path { get; }
		short ReadOnly { get; }
		bool Saved { get; set; }
		void Close();
		void ExportAsFixedFormat(VisFixedFormatTypes FixedFormat, string OutputFileName, VisDocExIntent Intent, VisPrintOutRange PrintRange, int FromPage = 1, int ToPage = -1,
			bool ColorAsBlack = false, bool IncludeBackground = true, bool IncludeDocumentProperties = true, bool IncludeStructureTags = true, bool UseISO19005_1 = false,
			object FixedFormatExtClass = null);
		void Save();
		void SaveAs(string FileName);
	}

	public interface Documents : IEnumerable
	{
		int Count { get; }
		Document Add(string FileName);
		Document Open(string FileName);
	}

	public interface Window
	{
		string Caption { get; }
		Document Document { get; }
		bool Visible { get; set; }
		int WindowHandle32 { get; }
		Windows Windows { get; }
		void Close();
	}

	public interface Windows : IEnumerable
	{
		int Count { get; }
		Window this[object Index] { get; }
		Window Add(object Caption, object nFlags = null, object nType = null, object nLeft = null, object nTop = null,
			object nWidth = null, object nHeight = null, object MergeID = null, object MergeClass = null, object MergePosition = null);
	}

	[System.Flags]
	public enum VisWindowStates { visWSVisible = 1, visWSDockedLeft = 4, visWSDockedRight = 16 }
	/// <summary>
	/// This enum holds only the anchor-bar add-on value of Visio's many window types.
	/// </summary>
	public enum VisWinTypes { visAnchorBarAddon = 10 }
	public enum VisFixedFormatTypes { visFixedFormatPDF = 1, visFixedFormatXPS }
	public enum VisDocExIntent { visDocExIntentScreen, visDocExIntentPrint }
	/// <summary>
	/// This enum holds only three of Visio's print ranges; the library's enum also has
	/// visPrintSelection and visPrintCurrentView, which this stub cannot express.
	/// </summary>
	public enum VisPrintOutRange { visPrintAll, visPrintFromTo, visPrintCurrentPage }
}

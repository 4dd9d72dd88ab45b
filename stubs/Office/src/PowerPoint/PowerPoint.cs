// Stand-in for the PowerPoint object model (Microsoft.Office.Interop.PowerPoint): the interfaces, enums and events the add-in calls.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
	public delegate void EApplication_WindowDeactivateEventHandler(Presentation Pres, DocumentWindow Wn);
	public delegate void EApplication_AfterNewPresentationEventHandler(Presentation Pres);
	public delegate void EApplication_PresentationOpenEventHandler(Presentation Pres);
	public delegate void EApplication_PresentationPrintEventHandler(Presentation Pres);
	public delegate void EApplication_PresentationBeforeSaveEventHandler(Presentation Pres, ref bool Cancel);
	public delegate void EApplication_PresentationSaveEventHandler(Presentation Pres);
	public delegate void EApplication_PresentationBeforeCloseEventHandler(Presentation Pres, ref bool Cancel);
	public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);
	public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);
	public delegate void EApplication_PresentationCloseFinalEventHandler(Presentation Pres);
	public delegate void EApplication_ProtectedViewWindowOpenEventHandler(ProtectedViewWindow ProtViewWindow);
	public delegate void EApplication_ProtectedViewWindowBeforeEditEventHandler(ProtectedViewWindow ProtViewWindow, ref bool Cancel);
	public delegate void EApplication_ProtectedViewWindowBeforeCloseEventHandler(ProtectedViewWindow ProtViewWindow, PpProtectedViewCloseReason ProtectedViewCloseReason, ref bool Cancel);

	/// <summary>
	/// The events PowerPoint raises to an add-in; the Connect class handles them with these signatures.
	/// </summary>
	public interface EApplication_Event
	{
		/// <summary>
		/// Only these fourteen of PowerPoint's application events exist here; others, such as
		/// SlideShowBegin, cannot be handled through this stub.
		/// </summary>
		event EApplication_WindowActivateEventHandler WindowActivate;
		event EApplication_WindowDeactivateEventHandler WindowDeactivate;
		event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;
		event EApplication_PresentationOpenEventHandler PresentationOpen;
		event EApplication_PresentationPrintEventHandler PresentationPrint;
		event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;
		event EApplication_PresentationSaveEventHandler PresentationSave;
		event EApplication_PresentationBeforeCloseEventHandler PresentationBeforeClose;
		event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
		event EApplication_PresentationCloseEventHandler PresentationClose;
		event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;
		event EApplication_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;
		event EApplication_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;
		event EApplication_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;
	}

	public interface _Application
	{
		Presentation ActivePresentation { get; }
		string Caption { get; set; }
		DocumentWindow ActiveWindow { get; }
		COMAddIns COMAddIns { get; }
		CommandBars CommandBars { get; }
		int HWND { get; }
		string Name { get; }
		Presentations Presentations { get; }
		ProtectedViewWindows ProtectedViewWindows { get; }
		string Version { get; }
		MsoTriState Visible { get; set; }
		DocumentWindows Windows { get; }
		void Activate();
	}

	public interface Application : _Application, EApplication_Event { }

	public interface _Presentation
	{
		Application Application { get; }
		Coauthoring Coauthoring { get; }
		string FullName { get; }
		bool InMergeMode { get; }
		string Name { get; }
		string Path { get; }
		PrintOptions PrintOptions { get; }
		MsoTriState ReadOnly { get; }
		MsoTriState Saved { get; set; }
		Slides Slides { get; }
		DocumentWindows Windows { get; }
		void Close();
		void EndReview();
		void Merge(string Path);
		void Save();
		void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed);
		void ExportAsFixedFormat(string Path, PpFixedFormatType FixedFormatType, PpFixedFormatIntent Intent = PpFixedFormatIntent.ppFixedFormatIntentScreen,
			MsoTriState FrameSlides = MsoTriState.msoFalse, PpPrintHandoutOrder HandoutOrder = PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
			PpPrintOutputType OutputType = PpPrintOutputType.ppPrintOutputSlides, MsoTriState PrintHiddenSlides = MsoTriState.msoFalse, PrintRange PrintRange = null,
			PpPrintRangeType RangeType = PpPrintRangeType.ppPrintAll, string SlideShowName = "", bool IncludeDocProperties = false, bool KeepIRM = true,
			bool DocStructureTags = true, bool BitmapMissingFonts = true, bool UseISO19005_1 = false, object ExternalExporter = null);
	}

	public interface Presentation : _Presentation { }

	public interface Coauthoring
	{
		int CoauthorCount { get; }
	}

	public interface Presentations : IEnumerable
	{
		int Count { get; }
		Presentation this[object Index] { get; }
		Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue);
		Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue);
	}

	public interface DocumentWindow
	{
		MsoTriState Active { get; }
		int HWND { get; }
		Selection Selection { get; }
		void Activate();
	}

	public interface DocumentWindows : IEnumerable
	{
		int Count { get; }
		DocumentWindow this[int Index] { get; }
	}

	public interface Selection
	{
		SlideRange SlideRange { get; }
		PpSelectionType Type { get; }
	}

	public interface SlideRange : IEnumerable
	{
		int Count { get; }
		Slide this[object Index] { get; }
	}

	public interface Slides : IEnumerable
	{
		int Count { get; }
		Slide this[object Index] { get; }
	}

	public interface Slide
	{
		Hyperlinks Hyperlinks { get; }
		Shapes Shapes { get; }
		int SlideIndex { get; }
	}

	public interface Hyperlinks : IEnumerable
	{
		int Count { get; }
	}

	public interface Shapes : IEnumerable
	{
		int Count { get; }
	}

	public interface PrintOptions
	{
		PpPrintRangeType RangeType { get; set; }
		PrintRanges Ranges { get; }
	}

	public interface PrintRanges : IEnumerable
	{
		int Count { get; }
		PrintRange Add(int Start, int End);
	}

	public interface PrintRange
	{
		int Start { get; }
		int End { get; }
	}

	public interface ProtectedViewWindows : IEnumerable
	{
		int Count { get; }
		ProtectedViewWindow Open(string FileName, object ReadPassword = null, object OpenAndRepair = null);
	}

	public interface ProtectedViewWindow
	{
		MsoTriState Active { get; }
		Application Application { get; }
		Presentation Presentation { get; }
		void Close();
		Presentation Edit(object ModifyPassword = null);
	}

	public enum PpFixedFormatIntent { ppFixedFormatIntentScreen = 1, ppFixedFormatIntentPrint }
	public enum PpFixedFormatType { ppFixedFormatTypeXPS = 1, ppFixedFormatTypePDF }
	public enum PpPrintHandoutOrder { ppPrintHandoutVerticalFirst = 1, ppPrintHandoutHorizontalFirst }
	public enum PpPrintOutputType { ppPrintOutputSlides = 1, ppPrintOutputTwoSlideHandouts, ppPrintOutputThreeSlideHandouts, ppPrintOutputSixSlideHandouts, ppPrintOutputNotesPages, ppPrintOutputOutline, ppPrintOutputBuildSlides, ppPrintOutputFourSlideHandouts, ppPrintOutputNineSlideHandouts, ppPrintOutputOneSlideHandouts }
	/// <summary>
	/// PowerPoint also defines ppPrintRangeMixed, which this stub leaves out.
	/// </summary>
	public enum PpPrintRangeType { ppPrintAll = 1, ppPrintSelection, ppPrintCurrent, ppPrintSlideRange, ppPrintNamedSlideShow }
	/// <summary>
	/// PowerPoint also defines ppProtectedViewCloseForced, which is not defined here.
	/// </summary>
	public enum PpProtectedViewCloseReason { ppProtectedViewCloseNormal, ppProtectedViewCloseEdit }
	public enum PpSaveAsFileType { ppSaveAsPresentation = 1, ppSaveAsDefault = 11, ppSaveAsOpenXMLPresentation = 24, ppSaveAsPDF = 32, ppSaveAsXPS = 33 }
	/// <summary>
	/// Only none and slides are defined; PowerPoint also reports ppSelectionShapes and
	/// ppSelectionText, which code built on this stub cannot compare against.
	/// </summary>
	public enum PpSelectionType { ppSelectionNone, ppSelectionSlides }
}

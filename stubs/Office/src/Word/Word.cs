// Stand-in for the Word object model (Microsoft.Office.Interop.Word): the interfaces, enums and events the add-in calls.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
	public interface _Application
	{
		void Activate();
		Document ActiveDocument { get; }
		ProtectedViewWindow ActiveProtectedViewWindow { get; }
		Window ActiveWindow { get; }
		COMAddIns COMAddIns { get; }
		CommandBars CommandBars { get; }
		Documents Documents { get; }
		Template NormalTemplate { get; }
		object CustomizationContext { get; set; }
		KeyBindings KeyBindings { get; }
		Options Options { get; }
		ProtectedViewWindows ProtectedViewWindows { get; }
		RecentFiles RecentFiles { get; }
		bool ScreenUpdating { get; set; }
		Selection Selection { get; }
		Templates Templates { get; }
		bool Visible { get; set; }
		string Name { get; }
		string Version { get; }
		int BuildKeyCode(WdKey Arg1, object Arg2 = null, object Arg3 = null, object Arg4 = null);
		Document CompareDocuments(Document OriginalDocument, Document RevisedDocument, WdCompareDestination Destination = WdCompareDestination.wdCompareDestinationNew,
			WdGranularity Granularity = WdGranularity.wdGranularityWordLevel, bool CompareFormatting = true, bool CompareCaseChanges = true, bool CompareWhitespace = true,
			bool CompareTables = true, bool CompareHeaders = true, bool CompareFootnotes = true, bool CompareTextboxes = true, bool CompareFields = true,
			bool CompareComments = true, bool CompareMoves = true, string RevisedAuthor = "", bool IgnoreAllComparisonWarnings = false);
		Document MergeDocuments(Document OriginalDocument, Document RevisedDocument, WdCompareDestination Destination = WdCompareDestination.wdCompareDestinationNew,
			WdGranularity Granularity = WdGranularity.wdGranularityWordLevel, bool CompareFormatting = true, bool CompareCaseChanges = true, bool CompareWhitespace = true,
			bool CompareTables = true, bool CompareHeaders = true, bool CompareFootnotes = true, bool CompareTextboxes = true, bool CompareFields = true,
			bool CompareComments = true, bool CompareMoves = true, string OriginalAuthor = "", string RevisedAuthor = "", WdMergeFormatFrom FormatFrom = WdMergeFormatFrom.wdMergeFormatFromPrompt);
	}

	public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
	public delegate void ApplicationEvents4_DocumentChangeEventHandler();
	public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
	public delegate void ApplicationEvents4_DocumentBeforePrintEventHandler(Document Doc, ref bool Cancel);
	public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
	public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
	public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);
	public delegate void ApplicationEvents4_WindowDeactivateEventHandler(Document Doc, Window Wn);
	public delegate void ApplicationEvents4_ProtectedViewWindowOpenEventHandler(ProtectedViewWindow PvWindow);
	public delegate void ApplicationEvents4_ProtectedViewWindowBeforeEditEventHandler(ProtectedViewWindow PvWindow, ref bool Cancel);
	public delegate void ApplicationEvents4_ProtectedViewWindowBeforeCloseEventHandler(ProtectedViewWindow PvWindow, int CloseReason, ref bool Cancel);
	public delegate void ApplicationEvents4_MailMergeWizardStateChangeEventHandler(Document Doc, ref int FromState, ref int ToState, ref bool Handled);

	/// <summary>
	/// The events Word raises to an add-in; the Connect class handles them with these signatures.
	/// </summary>
	public interface ApplicationEvents4_Event
	{
		event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
		event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
		event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
		event ApplicationEvents4_DocumentBeforePrintEventHandler DocumentBeforePrint;
		event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
		event ApplicationEvents4_NewDocumentEventHandler NewDocument;
		event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
		event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
		event ApplicationEvents4_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;
		event ApplicationEvents4_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;
		event ApplicationEvents4_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;
		event ApplicationEvents4_MailMergeWizardStateChangeEventHandler MailMergeWizardStateChange;
	}

	public interface Application : _Application, ApplicationEvents4_Event { }

	public interface _Document
	{
		void Activate();
		Window ActiveWindow { get; }
		Application Application { get; }
		DocumentProperties BuiltInDocumentProperties { get; }
		DocumentProperties CustomDocumentProperties { get; }
		CustomXMLParts CustomXMLParts { get; }
		int CompatibilityMode { get; }
		object Container { get; }
		Fields Fields { get; }
		bool Final { get; set; }
		string FullName { get; }
		InlineShapes InlineShapes { get; }
		Hyperlinks Hyperlinks { get; }
		bool IsMasterDocument { get; }
		bool IsSubdocument { get; }
		MailMerge MailMerge { get; }
		string Name { get; }
		Paragraphs Paragraphs { get; }
		string Path { get; }
		WdProtectionType ProtectionType { get; }
		bool ReadOnly { get; }
		bool ReadOnlyRecommended { get; set; }
		bool Saved { get; set; }
		int SaveFormat { get; }
		Sections Sections { get; }
		Shapes Shapes { get; }
		StoryRanges StoryRanges { get; }
		/// <summary>
		/// Optional object arguments here are in parameters that default to null. Word's interop
		/// assembly declares them as ref object, and one that a C# caller leaves out reaches Word
		/// as Type.Missing, not as null.
		/// </summary>
		void Close(in object SaveChanges = null, in object OriginalFormat = null, in object RouteDocument = null);
		void Compare(string Name, in object AuthorName = null, in object CompareTarget = null, in object DetectFormatChanges = null,
			in object IgnoreAllComparisonWarnings = null, in object AddToRecentFiles = null, in object RemovePersonalInformation = null, in object RemoveDateAndTime = null);
		int ComputeStatistics(WdStatistic Statistic, in object IncludeFootnotesAndEndnotes = null);
		void Convert();
		void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport = false,
			WdExportOptimizeFor OptimizeFor = WdExportOptimizeFor.wdExportOptimizeForPrint, WdExportRange Range = WdExportRange.wdExportAllDocument,
			int From = 1, int To = 1, WdExportItem Item = WdExportItem.wdExportDocumentContent, bool IncludeDocProps = false, bool KeepIRM = true,
			WdExportCreateBookmarks CreateBookmarks = WdExportCreateBookmarks.wdExportCreateNoBookmarks, bool DocStructureTags = true,
			bool BitmapMissingFonts = true, bool UseISO19005_1 = false, in object FixedFormatExtClassPtr = null);
		void Merge(string FileName, in object MergeTarget = null, in object DetectFormatChanges = null, in object UseFormattingFrom = null, in object AddToRecentFiles = null);
		void Save();
		void SaveAs(in object FileName = null, in object FileFormat = null, in object LockComments = null, in object Password = null,
			in object AddToRecentFiles = null, in object WritePassword = null, in object ReadOnlyRecommended = null, in object EmbedTrueTypeFonts = null,
			in object SaveNativePictureFormat = null, in object SaveFormsData = null, in object SaveAsAOCELetter = null, in object Encoding = null,
			in object InsertLineBreaks = null, in object AllowSubstitutions = null, in object LineEnding = null, in object AddBiDiMarks = null);
		void SaveAs2(in object FileName = null, in object FileFormat = null, in object LockComments = null, in object Password = null,
			in object AddToRecentFiles = null, in object WritePassword = null, in object ReadOnlyRecommended = null, in object EmbedTrueTypeFonts = null,
			in object SaveNativePictureFormat = null, in object SaveFormsData = null, in object SaveAsAOCELetter = null, in object Encoding = null,
			in object InsertLineBreaks = null, in object AllowSubstitutions = null, in object LineEnding = null, in object AddBiDiMarks = null,
			in object CompatibilityMode = null);
	}

	public interface Document : _Document { }

	public interface Documents : IEnumerable
	{
		int Count { get; }
		Document Add(in object Template = null, in object NewTemplate = null, in object DocumentType = null, in object Visible = null);
		Document Open(in object FileName, in object ConfirmConversions = null, in object ReadOnly = null, in object AddToRecentFiles = null,
			in object PasswordDocument = null, in object PasswordTemplate = null, in object Revert = null, in object WritePasswordDocument = null,
			in object WritePasswordTemplate = null, in object Format = null, in object Encoding = null, in object Visible = null,
			in object OpenAndRepair = null, in object DocumentDirection = null, in object NoEncodingDialog = null, in object XMLTransform = null);
	}

	public interface Window
	{
		Pane ActivePane { get; }
		string Caption { get; set; }
		int Hwnd { get; }
		Panes Panes { get; }
		Selection Selection { get; }
		WdShowSourceDocuments ShowSourceDocuments { get; set; }
		View View { get; }
		bool Visible { get; set; }
		int HorizontalPercentScrolled { get; set; }
		int VerticalPercentScrolled { get; set; }
		void SetFocus();
	}

	public interface Panes : IEnumerable
	{
		int Count { get; }
		Pane this[int Index] { get; }
	}

	public interface Pane
	{
		Selection Selection { get; }
		View View { get; }
		void Close();
	}

	public interface View
	{
		bool MailMergeDataView { get; set; }
		WdSeekView SeekView { get; set; }
		WdSpecialPane SplitSpecial { get; set; }
		WdViewType Type { get; set; }
		Zoom Zoom { get; }
	}

	public interface Zoom
	{
		int Percentage { get; set; }
	}

	public interface Selection
	{
		int End { get; }
		Fields Fields { get; }
		InlineShapes InlineShapes { get; }
		Range Range { get; }
		Sections Sections { get; }
		int Start { get; }
		string Text { get; set; }
		WdSelectionType Type { get; }
		int Delete(in object Unit = null, in object Count = null);
		void WholeStory();
		void InsertFile(string FileName, in object Range = null, in object ConfirmConversions = null, in object Link = null, in object Attachment = null);
	}

	public interface Range
	{
		int Start { get; }
		int End { get; }
		Fields Fields { get; }
		Font Font { get; }
		InlineShapes InlineShapes { get; }
		ParagraphFormat ParagraphFormat { get; }
		Paragraphs Paragraphs { get; }
		WdStoryType StoryType { get; }
		string Text { get; set; }
		Document Document { get; }
		RangeInformation Information { get; }
		Range NextStoryRange { get; }
		int ComputeStatistics(WdStatistic Statistic);
		void InsertParagraphAfter();
		int MoveEnd(in object Unit = null, in object Count = null);
		void Select();
	}

	/// <summary>
	/// What Word tells about a range, read as range.Information[WdInformation].
	/// </summary>
	public interface RangeInformation
	{
		object this[WdInformation Type] { get; }
	}

	public interface Font
	{
		string Name { get; set; }
		float Size { get; set; }
	}

	public interface ParagraphFormat
	{
		WdParagraphAlignment Alignment { get; set; }
	}

	public interface Paragraphs : IEnumerable
	{
		int Count { get; }
		Paragraph Last { get; }
		Paragraph this[int Index] { get; }
	}

	public interface Paragraph
	{
		Range Range { get; }
	}

	public interface Sections : IEnumerable
	{
		int Count { get; }
		Section this[int Index] { get; }
	}

	public interface Section
	{
		HeadersFooters Footers { get; }
		HeadersFooters Headers { get; }
		int Index { get; }
		PageSetup PageSetup { get; }
		Range Range { get; }
	}

	public interface PageSetup
	{
		float TopMargin { get; set; }
		float BottomMargin { get; set; }
		float HeaderDistance { get; set; }
		float FooterDistance { get; set; }
	}

	public interface HeadersFooters : IEnumerable
	{
		int Count { get; }
		HeaderFooter this[WdHeaderFooterIndex Index] { get; }
	}

	public interface HeaderFooter
	{
		bool Exists { get; set; }
		WdHeaderFooterIndex Index { get; }
		bool LinkToPrevious { get; set; }
		PageNumbers PageNumbers { get; }
		Range Range { get; }
	}

	public interface PageNumbers
	{
		int StartingNumber { get; set; }
	}

	public interface StoryRanges : IEnumerable
	{
		int Count { get; }
		Range this[WdStoryType Index] { get; }
	}

	public interface Fields : IEnumerable
	{
		int Count { get; }
		Field Add(Range Range, in object Type = null, in object Text = null, in object PreserveFormatting = null);
		int Update();
	}

	public interface Field
	{
		Range Code { get; }
		int Index { get; }
		LinkFormat LinkFormat { get; }
		OLEFormat OLEFormat { get; }
		Range Result { get; }
		WdFieldType Type { get; }
		void Select();
		void Unlink();
		bool Update();
	}

	public interface InlineShapes : IEnumerable
	{
		int Count { get; }
		InlineShape AddOLEObject(in object ClassType = null, in object FileName = null, in object LinkToFile = null, in object DisplayAsIcon = null,
			in object IconFileName = null, in object IconIndex = null, in object IconLabel = null, in object Range = null);
		InlineShape AddPicture(string FileName, in object LinkToFile = null, in object SaveWithDocument = null, in object Range = null);
	}

	public interface InlineShape
	{
		Field Field { get; }
		LinkFormat LinkFormat { get; }
		OLEFormat OLEFormat { get; }
		Range Range { get; }
		WdInlineShapeType Type { get; }
		void Delete();
		void Select();
	}

	public interface Shapes : IEnumerable
	{
		/// <summary>
		/// This gives only Count and enumeration, while Word's Shapes collection also has an Item
		/// accessor and methods such as AddPicture.
		/// </summary>
		int Count { get; }
	}

	public interface Shape
	{
		LinkFormat LinkFormat { get; }
		OLEFormat OLEFormat { get; }
		MsoShapeType Type { get; }
		void Select(in object Replace = null);
	}

	public interface LinkFormat
	{
		string SourceFullName { get; set; }
		WdLinkType Type { get; }
		void BreakLink();
	}

	public interface OLEFormat
	{
		bool DisplayAsIcon { get; set; }
		string Label { get; }
		object Object { get; }
	}

	public interface Hyperlinks : IEnumerable
	{
		int Count { get; }
		Hyperlink Add(object Anchor, in object Address = null, in object SubAddress = null, in object ScreenTip = null, in object TextToDisplay = null, in object Target = null);
	}

	public interface Hyperlink
	{
		string TextToDisplay { get; set; }
	}

	public interface Template
	{
		bool Saved { get; set; }
	}

	public interface KeyBinding
	{
		string Command { get; }
		int KeyCode { get; }
	}

	public interface KeyBindings : IEnumerable
	{
		int Count { get; }
		KeyBinding Add(WdKeyCategory KeyCategory, string Command, int KeyCode, object KeyCode2 = null, object CommandParameter = null);
	}

	public interface Templates : IEnumerable
	{
		int Count { get; }
	}

	public interface Options
	{
		bool ConfirmConversions { get; set; }
	}

	public interface ProtectedViewWindows : IEnumerable
	{
		int Count { get; }
		ProtectedViewWindow Open(in object FileName, in object AddToRecentFiles = null, in object PasswordDocument = null, in object Visible = null, in object OpenAndRepair = null);
	}

	public interface ProtectedViewWindow
	{
		bool Active { get; }
		string Caption { get; set; }
		Document Document { get; }
		bool Visible { get; set; }
		void Close();
		Document Edit(in object PasswordTemplate = null, in object WritePasswordDocument = null, in object WritePasswordTemplate = null);
	}

	public interface RecentFiles : IEnumerable
	{
		int Count { get; }
		RecentFile this[int Index] { get; }
	}

	public interface RecentFile
	{
		string Name { get; }
		string Path { get; }
		void Delete();
	}

	public interface MailMerge
	{
		MailMergeDataSource DataSource { get; }
		WdMailMergeMainDocType MainDocumentType { get; set; }
		/// <summary>
		/// This takes only the data source name, while Word's OpenDataSource also has a long list
		/// of optional arguments, such as format, read-only and password settings, that this stub
		/// cannot receive.
		/// </summary>
		void OpenDataSource(string Name);
		void ShowWizard(in object InitialState, in object ShowDocumentStep = null, in object ShowTemplateStep = null, in object ShowDataStep = null,
			in object ShowWriteStep = null, in object ShowPreviewStep = null, in object ShowMergeStep = null);
	}

	public interface MailMergeDataSource
	{
		string Name { get; }
		void Close();
	}

	/// <summary>
	/// The enums below hold only some of Word's members. A value that Word returns outside them
	/// still casts, but it has no name here.
	/// </summary>
	public enum WdBuiltInProperty { wdPropertyTimeLastSaved = 12 }
	public enum WdCompareDestination { wdCompareDestinationOriginal, wdCompareDestinationRevised, wdCompareDestinationNew }
	/// <summary>
	/// This enum lacks Word's wdCurrent, so a mode equal to that value has no name here.
	/// </summary>
	public enum WdCompatibilityMode { wdWord2003 = 11, wdWord2007 = 12, wdWord2010 = 14, wdWord2013 = 15 }
	public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks, wdExportCreateHeadingBookmarks, wdExportCreateWordBookmarks }
	public enum WdExportFormat { wdExportFormatPDF = 17, wdExportFormatXPS = 18 }
	public enum WdExportItem { wdExportDocumentContent }
	public enum WdExportOptimizeFor { wdExportOptimizeForPrint, wdExportOptimizeForOnScreen }
	/// <summary>
	/// This enum lacks wdExportSelection and wdExportCurrentPage, which Word places before
	/// wdExportFromTo.
	/// </summary>
	public enum WdExportRange { wdExportAllDocument, wdExportFromTo = 3 }
	public enum WdFieldType { wdFieldEmpty = -1, wdFieldIncludeText = 68, wdFieldIncludePicture = 67, wdFieldLink = 56, wdFieldDocProperty = 85, wdFieldHyperlink = 88 }
	/// <summary>
	/// This enum lacks wdGranularityCharLevel.
	/// </summary>
	public enum WdGranularity { wdGranularityWordLevel = 1 }
	public enum WdHeaderFooterIndex { wdHeaderFooterPrimary = 1, wdHeaderFooterFirstPage, wdHeaderFooterEvenPages }
	public enum WdInformation { wdActiveEndPageNumber = 3 }
	/// <summary>
	/// This enum lacks Word's further inline shape types, such as OLE controls and horizontal
	/// lines.
	/// </summary>
	public enum WdInlineShapeType { wdInlineShapeEmbeddedOLEObject = 1, wdInlineShapeLinkedOLEObject, wdInlineShapePicture, wdInlineShapeLinkedPicture }
	public enum WdLinkType { wdLinkTypeOLE, wdLinkTypePicture, wdLinkTypeText }
	/// <summary>
	/// This enum lacks the other main document types, such as mailing labels, envelopes and
	/// catalogs.
	/// </summary>
	public enum WdMailMergeMainDocType { wdNotAMergeDocument = -1, wdFormLetters }
	public enum WdMergeFormatFrom { wdMergeFormatFromPrompt = 2 }
	public enum WdMergeTarget { wdMergeTargetSelected, wdMergeTargetCurrent, wdMergeTargetNew }
	public enum WdParagraphAlignment { wdAlignParagraphLeft, wdAlignParagraphCenter, wdAlignParagraphRight, wdAlignParagraphJustify, wdAlignParagraphDistribute, wdAlignParagraphJustifyMed, wdAlignParagraphJustifyHi = 7, wdAlignParagraphJustifyLow, wdAlignParagraphThaiJustify }
	/// <summary>
	/// This enum lacks wdPrintFromTo, which Word places between wdPrintCurrentPage and
	/// wdPrintRangeOfPages.
	/// </summary>
	public enum WdPrintOutRange { wdPrintAllDocument, wdPrintSelection, wdPrintCurrentPage, wdPrintRangeOfPages = 4 }
	public enum WdProtectedViewCloseReason { wdProtectedViewCloseNormal, wdProtectedViewCloseEdit, wdProtectedViewCloseForced }
	/// <summary>
	/// Word also has the wdAllowOnly protection types, and here any of them is just a number.
	/// </summary>
	public enum WdProtectionType { wdNoProtection = -1 }
	public enum WdKey { wdKeyO = 79, wdKeyS = 83, wdKeyControl = 512 }
	public enum WdKeyCategory { wdKeyCategoryCommand = 1 }
	/// <summary>
	/// This enum lacks, among others, wdFormatDocumentDefault and the macro-enabled formats.
	/// </summary>
	public enum WdSaveFormat { wdFormatDocument, wdFormatTemplate, wdFormatText, wdFormatDOSText = 4, wdFormatDOSTextLineBreaks, wdFormatRTF, wdFormatUnicodeText, wdFormatWebArchive = 9, wdFormatFilteredHTML, wdFormatXMLDocument = 12, wdFormatXMLTemplate = 14, wdFormatPDF = 17, wdFormatXPS }
	/// <summary>
	/// This enum lacks the footnote, endnote and current-page-header seek views.
	/// </summary>
	public enum WdSeekView { wdSeekMainDocument, wdSeekPrimaryHeader, wdSeekFirstPageHeader, wdSeekEvenPagesHeader, wdSeekPrimaryFooter, wdSeekFirstPageFooter, wdSeekEvenPagesFooter, wdSeekCurrentPageFooter = 10 }
	/// <summary>
	/// This enum lacks the frame, column, row, block, inline-shape and shape selection types.
	/// </summary>
	public enum WdSelectionType { wdNoSelection, wdSelectionIP, wdSelectionNormal }
	public enum WdShowSourceDocuments { wdShowSourceDocumentsNone }
	public enum WdSpecialPane { wdPaneNone }
	/// <summary>
	/// This enum lacks wdStatisticWords, Word's zero value, so a word count cannot be asked for by
	/// name.
	/// </summary>
	public enum WdStatistic { wdStatisticLines = 1, wdStatisticPages, wdStatisticCharacters }
	/// <summary>
	/// This enum lacks the footnote, endnote, comment and text-frame stories, so StoryRanges or
	/// StoryType read from Word can give story types that have no name here.
	/// </summary>
	public enum WdStoryType { wdMainTextStory = 1, wdPrimaryHeaderStory = 7, wdEvenPagesFooterStory, wdPrimaryFooterStory, wdFirstPageHeaderStory, wdFirstPageFooterStory, wdEvenPagesHeaderStory = 6 }
	public enum WdUseFormattingFrom { wdFormattingFromPrompt = 2 }
	/// <summary>
	/// This enum lacks wdPrintPreview, wdMasterView and wdWebView.
	/// </summary>
	public enum WdViewType { wdNormalView = 1, wdOutlineView, wdPrintView, wdReadingView = 7 }
}

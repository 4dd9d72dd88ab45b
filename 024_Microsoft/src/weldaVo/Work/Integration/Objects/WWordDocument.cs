/*
 * Wraps a Word Interop document for the integration layer. It inserts and refreshes a DOCPROPERTY
 * footer field backed by a custom document property, and maps profile attributes to firm-prefixed
 * custom properties. It builds a display name for unsaved documents, and it finds, relinks, breaks
 * and selects OLE links held in shapes, inline shapes and fields. Footer edits first call
 * PrepareFooterInsertion, which switches the window to print layout, then work through the active
 * window, selection and story ranges. The option "WordLegacyFooterDetection" decides whether
 * footer fields are read from each footer's Range or from the active document's story ranges.
 * Native COM objects taken in loops are released with ComRelease unless they are kept for later
 * use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using SWLink = weldaVo.IWInterfaces.IWOleLink;
using WO = Microsoft.Office.Interop.Word;


#pragma warning disable CA1416
namespace weldaVo.Work.Integration.Objects
{
    // Donot add COM-visible Attribute to this class
    public class WWordDocument : WOleLinkDocument, IWWordDocument
    {
        #region constants
        private const float _defaultMargin = 72f;
        /// <summary>
        /// Points subtracted from the top and bottom margins to cap header and footer distances in
        /// IsFooterEmpty_Range and TryInsertingweldaVoFooter. For example, a bottom margin of 72
        /// caps the footer distance at 58.
        /// </summary>
        private const float _defaultHeight = 14f;

        /// <summary>
        /// Value stored for a null attribute whose profile data type is not bool, int, double or
        /// DateTime. A custom property then always receives a non-null value.
        /// </summary>
        private const string MISSING_TEXT = "_";
        /// <summary>
        /// GetFirmID cuts longer firm IDs to this length, so a 20-character ID keeps only its first
        /// 15 characters.
        /// </summary>
        private const int MAXLEN_FIRM_ID = 15;

        /// <summary>
        /// Compared with COMException.ErrorCode in AddOleObject and AddOleObjectAsIcon to decide
        /// when to show the missing-converter message.
        /// </summary>
        private const int ERR_COMMAND_FAILED = unchecked((int)0x800A1066); // Command failed
        #endregion

        #region fields
        /// <summary>
        /// Wrapper for the hosting application. OfficeApplication creates it on first use and
        /// caches it.
        /// </summary>
        private IWOfficeApplication _wOfficeApplication;
        #endregion

        /// <summary>
        /// The wrapped Word document that nearly every member reads. Dispose sets it to null when
        /// ReleaseComObjectOnDispose is set.
        /// </summary>
        protected Microsoft.Office.Interop.Word.Document NativeDocument { get; set; }

        /// <summary>
        /// Source of Selection, ActiveWindow and ActiveDocument for the footer and link code.
        /// Several footer helpers read ActiveDocument through it rather than NativeDocument.
        /// </summary>
        protected Microsoft.Office.Interop.Word.Application NativeApplication { get; set; }

        /// <summary>
        /// Keeps the given document and falls back to the document's own Application when no
        /// application is passed. If both are null, NativeApplication stays null.
        /// </summary>
        protected WWordDocument(Microsoft.Office.Interop.Word.Document o, Microsoft.Office.Interop.Word.Application app)
        {
            NativeDocument = o;
            // The assignment happens inside the test, so a non-null app is stored and the fallback
            // is skipped.
            if((NativeApplication = app) == null)
                NativeApplication = o?.Application;
        }


        /// <summary>
        /// Returns null for a null document. The wrapper it returns leaves
        /// ReleaseComObjectOnDispose unset, so disposing it does not release the document.
        /// </summary>
        public static IWWordDocument CreateInstance(WO.Document o, WO.Application app)
        {
            return o == null ? null : new WWordDocument(o, app);
        }

        /// <summary>
        /// Builds a wrapper that owns the native document. A null document is logged and yields
        /// null instead of a wrapper.
        /// </summary>
        public static IWWordDocument CreateComReleaseInstance(WO.Document o, WO.Application app)
        {
            if (o == null)
            {
                Log.Warn("abort, reason: null native document object");
                return null;
            }
            // Setting this flag makes Dispose pass NativeObject to DisposeComInstance and clear
            // NativeDocument.
            var doc = new WWordDocument(o, app) {ReleaseComObjectOnDispose = true};
            doc.OnCreateComInstance();
            return doc;
        }

        #region COM release and dispose
        #region IDisposable Support
        /// <summary>
        /// Ensures the COM release and clearing run at most once, even when Dispose is called
        /// repeatedly. base.Dispose is still called on every call.
        /// </summary>
        private bool disposedValue; // To detect redundant calls

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (ReleaseComObjectOnDispose)
                {
                    // NativeObject is read here, before NativeDocument is cleared, so the document
                    // that is still held is the one released.
                    DisposeComInstance(NativeObject);
                    NativeDocument = null;
                }

                disposedValue = true;
            }
            base.Dispose(disposing);
        }
        #endregion
        #endregion

        #region base class overrides
        #region properties
        /// <summary>
        /// Exposes NativeDocument as an object. If reading it throws, the failure is logged as a
        /// warning and null is returned.
        /// </summary>
        public override object NativeObject
        {
            get
            {
                object o = null;
                try
                {
                    o = NativeDocument;
                }
                catch (Exception ex)
                {
                    Log.Warn("cannot access native Office object", ex);
                }
                return o;
            }
        }

        /// <summary>
        /// The factory runs only while the cached field is null. Later calls reuse the first
        /// wrapper, even if NativeApplication has changed since.
        /// </summary>
        public override IWOfficeApplication OfficeApplication
        {
            get
            {
                if (_wOfficeApplication == null)
                    _wOfficeApplication = WIntegratedAppFactory.CreateOfficeApplication(NativeApplication);
                return _wOfficeApplication;
            }
        }
        #endregion

        #region custom methods
        /// <summary>
        /// Append the Footer
        /// </summary>
        /// <param name="sFooter">Footer string </param>
        /// <returns>TRUE is Successful else FALSE</returns>
        public override bool AutoFooter(string sFooter)
        {
            // Inserts the footer field where it is missing and refreshes it where it exists. Any
            // exception is published as a warning, and the method then returns false.
            Log.TraceEnter(0);
            bool bReturn = false;
            try
            {
                // InsertOrUpdateFooter works through NativeApplication.ActiveWindow and Selection,
                // so the document is activated first to make those refer to it.
                if (!IsActive)
                    NativeDocument.Activate();

                // With updateOnly false and userAction false, InsertOrUpdateFooter writes the
                // property, then updates or inserts a field in every existing footer.
                bReturn = InsertOrUpdateFooter(sFooter, false, false);
                if (bReturn)
                    Log.Info($"Inserted/updated weldaVo footer in '{NativeDocument.FullName}' to '{sFooter}'");
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(AutoFooter));
            }
            Log.TraceExit($"Return: {bReturn}", 0);
            return bReturn;
        }

        /// <summary>
        /// Fetches ActiveDocument, compares it by reference with NativeDocument, and releases the
        /// fetched wrapper before returning the result.
        /// </summary>
        private bool IsActive
        {
            get
            {
                var activeDoc = NativeApplication.ActiveDocument;
                var res = ReferenceEquals(NativeDocument, activeDoc);
                activeDoc.ComRelease();
                return res;
            }
        }

        /// <summary>
        /// Returned as dynamic so callers can chain into ActivePane and View. Any exception, such
        /// as a document without a window, yields null.
        /// </summary>
        public override dynamic ActiveWindow
        {
            get
            {
                try
                {
                    return NativeDocument.ActiveWindow;
                }
                catch
                { }
                return null;
            }
        }

        /// <summary>
        /// Evaluates to 0 when ActiveWindow is null.
        /// </summary>
        public override int ActiveWindowHwnd => ActiveWindow?.Hwnd ?? 0;

        public override bool UpdateFooter(string sFooter)
        {
            Log.TraceEnter(0);
            bool bReturn = false;
            try
            {
                if (!IsActive)
                    NativeDocument.Activate();

                // With updateOnly true, only fields that already exist in the primary, first-page
                // and even-page footers are refreshed. No new field is inserted.
                bReturn = InsertOrUpdateFooter(sFooter, true, false);
                if (bReturn)
                    Log.Info($"Updated weldaVo footer in '{NativeDocument.FullName}' to '{sFooter}'");
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(UpdateFooter));
            }
            Log.TraceExit($"Return: {bReturn}", 0);
            return bReturn;
        }

        /// <summary>
        /// Reports whether a footer counts as empty: it does not exist, its Range is null, or its
        /// text is empty or a lone paragraph mark. In the text-empty case it also lowers the header
        /// and footer distances.
        /// </summary>
        protected static bool IsFooterEmpty_Range(WO.Section currentSection, WO.HeaderFooter currentFooter)
        {
            Log.TraceEnter(0);
            try
            {
                if (!currentFooter.Exists)
                {
                    Log.TraceExit("true", 0);
                    return true;
                }

                WO.PageSetup pageSetup = currentSection.PageSetup;
                // Caps the header distance at TopMargin minus 14, never below 0. With TopMargin 40
                // and HeaderDistance 36 the cap is min(36, 26) = 26; with TopMargin 72 it is
                // min(36, 58) = 36. The footer uses BottomMargin and FooterDistance the same way.
                var height = Math.Max(0, pageSetup.TopMargin - _defaultHeight);
                height = Math.Min(pageSetup.HeaderDistance, height);
                var height1 = Math.Max(0, pageSetup.BottomMargin - _defaultHeight);
                height1 = Math.Min(pageSetup.FooterDistance, height1);

                Log.Debug("Accessing the Word.HeaderFooter.Range property");
                if (currentFooter.Range == null)
                {
                    Log.TraceExit("true; it should not happen");
                    return true;
                }
                var footerText = currentFooter.Range.Text;
                // An empty Word story reports its text as a single "\r". That value, or null or
                // empty text, counts as empty.
                if (string.IsNullOrEmpty(footerText) || footerText.Equals("\r", StringComparison.OrdinalIgnoreCase))
                {
                    // The lowered distances are written only when the footer is empty and the
                    // current distance exceeds the cap. A non-empty footer leaves the page setup
                    // untouched.
                    if (pageSetup.HeaderDistance > height)
                        pageSetup.HeaderDistance = height;
                    if (pageSetup.FooterDistance > height1)
                        pageSetup.FooterDistance = height1;
                    Log.TraceExit("true");
                    return true;
                }
            }
            catch (Exception ex) 
            {
                // Any failure, including reading Exists or PageSetup, is published as a warning,
                // and the footer is reported as not empty.
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex , ex.Message);
            }
            Log.TraceExit("false");
            return false;
        }

        /// <summary>
        /// Tests emptiness by moving the active pane's seek view into the footer and reading its
        /// selected text. If that throws, it falls back to the footer Range text. Both tests treat
        /// only a lone "\r" as empty.
        /// </summary>
        protected bool IsFooterEmpty_SeekView(WO.HeaderFooter currentFooter)
        {
            Log.TraceEnter(0);
            try
            {
                try
                {
                    Log.Debug("Checking if footer is CRLF-only using ActivePane");
                    // The current seek view is saved before switching so it can be written back.
                    WO.WdSeekView seekView = (WO.WdSeekView)ActiveWindow.ActivePane.View.SeekView;

                    // ToSeekView turns the footer's header/footer index into the matching seek
                    // view, so the pane opens the footer being checked.
                    ActiveWindow.ActivePane.View.SeekView = currentFooter.Index.ToSeekView();
                    ActiveWindow.ActivePane.Selection.WholeStory();
                    var activePane = ActiveWindow.ActivePane;
                    string paneText = activePane.Selection.Text;

                    // Null or empty pane text gives false here, unlike IsFooterEmpty_Range, which
                    // treats empty text as empty.
                    if (!string.IsNullOrEmpty(paneText) && paneText.Equals("\r", StringComparison.OrdinalIgnoreCase))
                    {
                        // The saved seek view is written back before true is returned.
                        ActiveWindow.ActivePane.View.SeekView = seekView;
                        Log.TraceExit("true");
                        return true;
                    }
                    Log.TraceExit("false");
                    return false;
                }
                catch (Exception ex)
                {
                    // A failure in the seek-view path is only logged, and control falls through to
                    // the Range-based test below.
                    Log.Error(ex.Message, ex);
                    // Logic may fail in some complex multi-window screenshare use cases
                    // Fall back to current legacy behavior
                }

                Log.Debug("Checking if footer is CRLF-only using footer.Range");
                // A null Range or Text throws here and lands in the outer catch, which returns
                // false.
                if(currentFooter.Range.Text.Equals("\r", StringComparison.OrdinalIgnoreCase))
                {
                    Log.TraceExit("true");
                    return true;
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
            }
            Log.TraceExit("false");
            return false;
        }

        /// <summary>
        /// Walks every story of the footer's type in the active document through NextStoryRange and
        /// returns false at the first one with non-whitespace text. It therefore looks at that
        /// footer type across all sections, not just one.
        /// </summary>
        protected bool IsFooterEmpty(WO.WdHeaderFooterIndex footerIndex)
        {
            Log.TraceEnter(0);
            // Starts as true, so a missing story type or an exception both report the footer as
            // empty.
            bool bReturn = true;
            try
            {
                var storyType = footerIndex.ToStoryType();
                // Story types absent from the document are skipped, because indexing StoryRanges
                // with them is not attempted.
                if (!NativeApplication.ActiveDocument.StoryRanges.Contains(storyType))
                {
                    Log.TraceExit($"{bReturn}");
                    return bReturn;
                }

                for (var range = NativeApplication.ActiveDocument.StoryRanges[storyType]; range != null; range = range.NextStoryRange)
                {
                    if (! string.IsNullOrWhiteSpace(range.Text))
                    {
                        bReturn = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and the current value of bReturn is returned. That value
                // is true unless a non-empty story was already found.
                Log.Warn($"Failed to check if footer {footerIndex} is empty: {ex.Message}");
            }

            Log.TraceExit($"{bReturn}");
            return bReturn;
        }

        /// <summary>
        /// Stores the footer value in the "weldaVoFooter" property, then refreshes the footer
        /// fields in each section's existing footers. In legacy mode every unlinked footer goes
        /// through an emptiness test while window state is saved and restored. Otherwise only
        /// footer types with non-whitespace story text are refreshed.
        /// </summary>
        public void UpdateweldaVoFooterFields(string sFooterValue)
        {
            try
            {
                CreateOrUpdateDocumentProperty(NativeDocument.CustomDocumentProperties, "weldaVoFooter", sFooterValue, true);

                var options = WServerMgr.Instance.Options;
                // The same option is read again inside UpdateweldaVoFieldsInFooter and
                // InsertOrUpdateFooterFields, so all three use the same source of fields.
                var bWordFootnoteCheck = WOptionsManager.GetOptionValueAsBoolean(options, "footer", "WordLegacyFooterDetection", false);
                
                foreach (WO.Section objSec in NativeDocument.Sections)
                {
                    Log.Debug($"Processing section #{objSec.Index}...");
                    foreach (WO.HeaderFooter objFooter in objSec.Footers)
                    {
                        if (objFooter.Exists)
                        {
                            WO.WdHeaderFooterIndex documentFooterType = objFooter.Index;
                            Log.Debug($"Processing footer #{documentFooterType}...");
                            // In legacy mode every existing footer continues past this test.
                            // Otherwise the footer type must have some non-whitespace text
                            // somewhere in the document.
                            if (bWordFootnoteCheck || !IsFooterEmpty(documentFooterType))
                            {
                                // A footer linked to the previous section shares that section's
                                // content, so it is skipped here.
                                if (objFooter.LinkToPrevious)
                                {
                                    Log.Debug($"Footer #{documentFooterType} has LinkToPrevious = true. Skipping update.");
                                    continue;
                                }
                                if (bWordFootnoteCheck)
                                {
                                    // Saves the selection range, view type, zoom and scroll
                                    // positions, because the emptiness tests can change the pane's
                                    // seek view and selection.
                                    var range = NativeApplication.Selection.Range;
                                    var window = NativeApplication.ActiveWindow;
                                    var currentViewType = window.View.Type;
                                    var zoomPercentage = window.View.Zoom.Percentage;
                                    var verticalPercentScrolled = window.VerticalPercentScrolled;
                                    var horizontalPercentScrolled = window.HorizontalPercentScrolled;

                                    // Screen updating is turned off across the emptiness test and
                                    // restored below, once the view has been put back.
                                    NativeApplication.ScreenUpdating = false;

                                    // Chooses between the seek-view test, which changes the pane,
                                    // and the Range test, which can also adjust header and footer
                                    // distances.
                                    bool seekAccess = WOptionsManager.GetOptionValueAsBoolean(options, "footer", "SeekAccess", false);
                                    bool empty = false;
                                    if (seekAccess)
                                    {
                                        // Use SeekView logic
                                        empty = IsFooterEmpty_SeekView(objFooter);
                                    }
                                    else
                                    {
                                        // Use range logic
                                        empty = IsFooterEmpty_Range(objSec, objFooter);
                                    }
                                    // Only a footer judged not empty has its fields refreshed.
                                    if (!empty)
                                        UpdateweldaVoFieldsInFooter(objFooter);

                                    Log.Debug($"Finished processing footer #{documentFooterType}. Selecting range...");
                                    // Selecting the saved range returns the cursor to where it was
                                    // before the check.
                                    range.Select();
                                    // If the check left the window in a different view type, the
                                    // type and zoom are restored, every pane in the window is
                                    // closed, and the scroll positions are written back.
                                    if (window.View.Type != currentViewType)
                                    {
                                        window.View.Type = currentViewType;
                                        window.View.Zoom.Percentage = zoomPercentage;
                                        
                                        foreach(var o in window.Panes)
                                        {
                                            ((WO.Pane)o).Close();
                                        }

                                        window.VerticalPercentScrolled = verticalPercentScrolled;
                                        window.HorizontalPercentScrolled = horizontalPercentScrolled;
                                    }
                                    NativeApplication.ScreenUpdating = true;
                                }
                                else
                                {
                                    Log.Debug($"Footer #{documentFooterType} is not empty, updating weldaVo fields in footer");
                                    UpdateweldaVoFieldsInFooter(objFooter);
                                }
                                
                            }
                        }
                    }
                    Log.Debug($"Finished processing section #{objSec.Index}.");
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
            }
        }

        /// <summary>
        /// True when the field code text contains DOCP_NAME_FOOTER, or when it starts with
        /// "&lt;firm ID&gt;." case-insensitively and has at least one more character. With firm ID
        /// ABC, "ABC.X" matches, while "ABC." alone and empty text do not.
        /// </summary>
        protected bool IsWeldavoFieldID(string sFieldCodeText)
        {
            var fid = GetFirmID();
            return !string.IsNullOrEmpty(sFieldCodeText) &&
                   (sFieldCodeText.Contains(DOCPROP_NAME_FOOTER) ||
                    (!string.IsNullOrEmpty(fid) && sFieldCodeText.StartsWith(fid + ".", StringComparison.InvariantCultureIgnoreCase) &&
                    sFieldCodeText.Length > fid.Length + 1));
        }

        protected bool IsWeldaVoField(object wordField)
        {
            // Only DOCPROPERTY fields are examined. A null Code yields null text, which
            // IsWeldavoFieldID rejects.
            if (wordField is WO.Field fld && fld.Type == WO.WdFieldType.wdFieldDocProperty)
            {
                var strCodeText = fld.Code?.Text;
                return IsWeldavoFieldID(strCodeText);
            }

            return false;
        }

        /// <summary>
        /// Calls Update on every DOCPROPERTY field in the footer that IsWeldaVoField accepts. A
        /// non-HeaderFooter argument does nothing, and errors are published as warnings.
        /// </summary>
        protected virtual void UpdateweldaVoFieldsInFooter(object wordFooter)
        {
            try
            {
                if (!(wordFooter is WO.HeaderFooter objFooter))
                    return;

                var options = WServerMgr.Instance.Options;
                var bWordFootnoteCheck = WOptionsManager.GetOptionValueAsBoolean(options, "footer", "WordLegacyFooterDetection", false);
                WO.Fields fields = null;
                // In legacy mode the footer's own Range fields are used when they are available.
                if (bWordFootnoteCheck)
                {
                    var rngField = objFooter.Range?.Fields;
                    if (rngField != null)
                        fields = rngField;
                }
                // When not in legacy mode, or when the Range gives no fields, the fields come from
                // the active document's story range for the footer's type. That range may belong
                // to a different section than this footer.
                if (fields == null)
                { 
                    var storyType = objFooter.Index.ToStoryType();
                    if (!NativeApplication.ActiveDocument.StoryRanges.Contains(storyType))
                        return;
                    fields = NativeApplication.ActiveDocument.StoryRanges[storyType].Fields;
                }
                if(fields == null)
                {
                    Log.Debug("No fields found in the footer");
                    return;
                }

                foreach (WO.Field objField in fields)
                {
                    if (IsWeldaVoField(objField))
                    {
                        var fieldIndex = objField.Index;
                        Log.Debug($"Starting update of field #{fieldIndex}");
                        objField.Update();
                        Log.Debug($"Finished update of field #{fieldIndex}");
                    }
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
            }
        }

        /// <summary>
        /// Adds a DOCPROPERTY field for DOCP_NAME_FOOTER at the current selection, with formatting
        /// preserved. On failure it sets errorCode to the exception's HResult and reports false. It
        /// does nothing when there is no application or selection.
        /// </summary>
        protected bool TryAddweldaVoFooterField(out object wordField, out int errorCode)
        {
            wordField = null;
            errorCode = 0;
            var sel = NativeApplication?.Selection;
            if(sel != null)
            {
                var fld = sel.Fields;
                try
                { 
                    wordField = fld.Add(sel.Range, WO.WdFieldType.wdFieldDocProperty, DOCPROP_NAME_FOOTER, true);
                }
                catch(Exception ex)
                {
                    errorCode = ex.HResult;
                }   
            }
            return wordField != null;
        }
        /// <summary>
        /// Inserts the footer field at the selection. If the first attempt fails with this specific
        /// HResult and the selection is collapsed, it types a space at the insertion point and
        /// tries once more. Returns the field, or null.
        /// </summary>
        protected object AddweldaVoFooterField()
        {
            object wordField = null;
            var sel = NativeApplication?.Selection;
            if(sel != null && !TryAddweldaVoFooterField(out wordField, out int ecode))
            {
                if(ecode == unchecked((int)0x800A11FD)) // -2146823683
                {
                    // try to insert a space first
                    var rng = sel.Range;
                    // The space is inserted only for a collapsed range (Start equals End). Any
                    // other failure, or a non-empty selection, is not retried.
                    if(rng != null && rng.Start == rng.End)
                    {
                        rng.Text = " ";
                        TryAddweldaVoFooterField(out wordField, out ecode);
                    }
                }
            }
            return wordField;
        }

        /// <summary>
        /// Writes the footer into the document along one of three paths. If the user is editing a
        /// footer, the selection is replaced by the field. If updateOnly is set, existing fields
        /// are refreshed in three footer types per section. Otherwise the property is written and
        /// every existing footer is updated or given a new field. An empty footer string returns
        /// false without changes.
        /// </summary>
        public override bool InsertOrUpdateFooter(string sFooter, bool updateOnly, bool userAction = false)
        {
            Log.TraceEnter(0);

            if (string.IsNullOrEmpty(sFooter))
            {
                Log.Debug("Empty footer string, do nothing");
                bool res = false;
                Log.TraceExit(res.ToString());
                return res;
            }

            bool bReturn = false;

            try
            {
                Log.Debug("Insert footer : \"" + sFooter + "\" in \"" + NativeDocument.Name + "\".");
                // PrepareFooterInsertion can change the view type and close a pane. It returns
                // false only when the document has no sections.
                if (!PrepareFooterInsertion())
                {
                    bool res = false;
                    Log.TraceExit(res.ToString());
                    return res;
                }

                WO.View view = NativeApplication.ActiveWindow.ActivePane.View;
                // if called by user and in editing mode, insert footer value into document property and replace selected text with.
                if (userAction)
                {
                    // The selection is replaced only when the active pane is already in a
                    // first-page, even-page or primary footer seek view. In any other view,
                    // userAction falls through to the paths below.
                    if (view.SeekView == WO.WdSeekView.wdSeekFirstPageFooter ||
                        view.SeekView == WO.WdSeekView.wdSeekEvenPagesFooter ||
                        view.SeekView == WO.WdSeekView.wdSeekPrimaryFooter)
                    {
                        WO.Selection selection = NativeApplication.Selection;
                        // A non-empty selection is deleted so the field takes its place. A
                        // collapsed selection simply gets the field at the cursor.
                        if (selection != null && selection.Start != selection.End)
                        {
                            // delete the selection text if any.
                            selection.Delete(Type.Missing, Type.Missing);
                        }
                        CreateOrUpdateDocumentProperty(NativeDocument.CustomDocumentProperties, "weldaVoFooter", sFooter);
                        // AddweldaVoFooterField may return null. SetFooterFontAndSize ignores
                        // anything that is not a Field.
                        SetFooterFontAndSize(AddweldaVoFooterField());
                        Log.Debug("Replace selected text in footer with [" + DOCPROP_NAME_FOOTER + "]: \"" + sFooter + "\"");

                        if (!userAction)
                        {
                            // return to document from editing mode if not called by user.
                            view.SeekView = WO.WdSeekView.wdSeekMainDocument;
                        }

                        bool res = true;
                        Log.TraceExit(res.ToString());
                        return res;
                    }
                }

                // update existing weldaVo footer fields only
                if (updateOnly)
                {
                    // For each section, fields are refreshed in the primary, first-page and
                    // even-page footers. This path returns true whether or not any field was
                    // found.
                    foreach (WO.Section objSec in NativeDocument.Sections)
                    {
                        // Populate primary footer
                        WO.HeadersFooters footers = objSec.Footers;
                        WO.WdHeaderFooterIndex documentFooterTypeP = WO.WdHeaderFooterIndex.wdHeaderFooterPrimary;
                        WO.WdHeaderFooterIndex documentFooterTypeF = WO.WdHeaderFooterIndex.wdHeaderFooterFirstPage;
                        WO.WdHeaderFooterIndex documentFooterTypeE = WO.WdHeaderFooterIndex.wdHeaderFooterEvenPages;
                        InsertOrUpdateFooterFields(objSec, footers[documentFooterTypeP], sFooter);
                        InsertOrUpdateFooterFields(objSec, footers[documentFooterTypeF], sFooter);
                        InsertOrUpdateFooterFields(objSec, footers[documentFooterTypeE], sFooter);
                    }
                    bool res = true;
                    Log.TraceExit(res.ToString());
                    return res;
                }

                // If called by user and document is not in footer editing mode,
                // OR if called by program: Insert/update weldaVo
                CreateOrUpdateDocumentProperty(NativeDocument.CustomDocumentProperties, "weldaVoFooter", sFooter);

                // Only footers whose Exists is true are touched. A footer where a matching field
                // is updated skips insertion.
                foreach (WO.Section objSec in NativeDocument.Sections)
                {
                    foreach (WO.HeaderFooter objFooter in objSec.Footers)
                    {
                        if (objFooter.Exists)
                        {
                            if (InsertOrUpdateFooterFields(objSec, objFooter, sFooter))
                                continue;

                            // Insert new fields if footer doe not already contain weldaVo fields
                            if (TryInsertingweldaVoFooter(objSec, objFooter.Range, NativeDocument.Fields))
                                Log.Debug($"Inserted footer [{objFooter.Index}]: '{DOCPROP_NAME_FOOTER}' "+
                                          $"for section [{objSec.Index}] footer-value '{sFooter}'");
                        }
                    }
                }

                bReturn = true;
            }
            catch (Exception ex)
            {
                // Failures are published as errors and also shown to the user in a themed error
                // box, and the method then returns false.
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(WWordDocument) + "." + nameof(InsertOrUpdateFooter));
                using (new Utilities.EnableThemingInScope())
                    iwErrorBox.Show(ex, nameof(InsertOrUpdateFooter));
            }
            Log.TraceExit($"Return: {bReturn}", 0);
            return bReturn;
        }

        /// <summary>
        /// Appends a paragraph to the footer, puts a formatted DOCPROPERTY field for
        /// DOCP_NAME_FOOTER in it, then lowers the header and footer distances. With BottomMargin
        /// 50 and FooterDistance 40, the cap is min(40, 36) = 36, so FooterDistance becomes 36. A
        /// margin under 14 turns off the adjustment for that side.
        /// </summary>
        private static bool TryInsertingweldaVoFooter(WO.Section section, WO.Range footerRange, WO.Fields documentFields)
        {
            try
            {
                WO.PageSetup pageSetup = section.PageSetup;

                // A margin below _defaultHeight leaves that side's distance unchanged, even when
                // it exceeds the computed cap.
                var bDoHeader = pageSetup.TopMargin >= _defaultHeight;
                var bDoFooter = pageSetup.BottomMargin >= _defaultHeight;

                var height = Math.Max(0, pageSetup.TopMargin - _defaultHeight);
                height = Math.Min(pageSetup.HeaderDistance, height);
                var height1 = Math.Max(0, pageSetup.BottomMargin - _defaultHeight);
                height1 = Math.Min(pageSetup.FooterDistance, height1);

                // The paragraph collection of the footer range is used to find the last paragraph
                // both before and after the new paragraph mark is added.
                var para = footerRange.Paragraphs;
                para.Last.Range.InsertParagraphAfter();
                var paraR = para.Last;
                SetFooterFontAndSize(documentFields.Add(paraR.Range, WO.WdFieldType.wdFieldDocProperty, DOCPROP_NAME_FOOTER, true));

                if (bDoHeader && pageSetup.HeaderDistance > height)
                    pageSetup.HeaderDistance = height;
                if (bDoFooter && pageSetup.FooterDistance > height1)
                    pageSetup.FooterDistance = height1;
                return true;
            }
            catch (COMException cex)
            {
                Log.Warn("Failed to insert weldaVo footer: " + cex.Message);
            }
            return false;
        }

        /// <summary>
        /// Update the Font Name, Font size and Font alignment properties
        /// </summary>
        /// <param name="Wordfield"></param>
        protected static void SetFooterFontAndSize(object Wordfield)
        {
            // Applies the option font name, size and alignment to the field's result range. Each
            // setting is applied only when it is set: a non-empty name, a size above 0, a
            // non-empty alignment. Anything that is not a Word Field is ignored.
            try
            {
                if (Wordfield is WO.Field objField)
                {
                    string sFootertypeface = iwObjects.WOptionsSettings.Footer.FontName;
                    int iFootersize = iwObjects.WOptionsSettings.Footer.FontSize;
                    string sFooteralignment = iwObjects.WOptionsSettings.Footer.Alignment;

                    WO.Range rg = objField.Result;
                    WO.Font ft = rg.Font;
                    if (!string.IsNullOrEmpty(sFootertypeface))
                        ft.Name = sFootertypeface;
                    if(iFootersize > 0)
                        ft.Size = iFootersize;
                    if (!string.IsNullOrEmpty(sFooteralignment))
                        rg.ParagraphFormat.Alignment = GetAlignment(sFooteralignment);
                }
            }
            catch (Exception ex)
            {
                // quietly ignore any error
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
            }
        }

        /// <summary>
        /// Maps an alignment name case-insensitively, so "Center" and "CENTER" both give centered.
        /// Unrecognized names give left alignment. The caller passes only non-empty strings, since
        /// a null value would throw at ToLowerInvariant.
        /// </summary>
        private static WO.WdParagraphAlignment GetAlignment(string sValue)
        {
            switch (sValue.ToLowerInvariant())
            {
                case "right": return WO.WdParagraphAlignment.wdAlignParagraphRight;
                case "left": return WO.WdParagraphAlignment.wdAlignParagraphLeft;
                case "center": return WO.WdParagraphAlignment.wdAlignParagraphCenter;
                case "distribute": return WO.WdParagraphAlignment.wdAlignParagraphDistribute;
                case "justify": return WO.WdParagraphAlignment.wdAlignParagraphJustify;
                case "justifyhi": return WO.WdParagraphAlignment.wdAlignParagraphJustifyHi;
                case "justifylow": return WO.WdParagraphAlignment.wdAlignParagraphJustifyLow;
                case "justifymed": return WO.WdParagraphAlignment.wdAlignParagraphJustifyMed;
                case "thaijustify": return WO.WdParagraphAlignment.wdAlignParagraphThaiJustify;
                default: return WO.WdParagraphAlignment.wdAlignParagraphLeft;
            }
        }



        /// <summary>
        /// Custom function for preparing footer
        /// </summary>
        /// <returns></returns>
        private bool PrepareFooterInsertion()
        {
            // Word 2003 wants primary pane to be active, if its not
            // it cannot start editing footers
            var wnd = NativeApplication.ActiveWindow;
            // Readies the active window for footer editing and checks that the document has a
            // section. It returns false only when the section count is below 1.
            var view = wnd.View;
            var panes = wnd.Panes;
            // Pane index 2 is closed only when the view has a special split pane and more than two
            // panes exist.
            if (view.SplitSpecial != WO.WdSpecialPane.wdPaneNone && panes.Count > 2)
            {
                panes[2].Close();
            }
            // Reading, normal and outline views are switched to print layout. Any other view type
            // is left as it is.
            if (view.Type == WO.WdViewType.wdReadingView || view.Type == WO.WdViewType.wdNormalView || view.Type == WO.WdViewType.wdOutlineView)
            {
                view.Type = WO.WdViewType.wdPrintView;
            }

            if (NativeDocument.Sections.Count < 1)
            {
                Log.Warn("there is no section in document " + NativeDocument.Name + ", abort footer insertion operation");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the first DOCPROPERTY field whose code contains DOCP_NAME_FOOTER, writes sFooter
        /// to that property and updates the field. It returns true only when both the write and the
        /// update succeed. In legacy mode it may also pull HeaderDistance back to at most
        /// TopMargin.
        /// </summary>
        private bool InsertOrUpdateFooterFields(WO.Section section, WO.HeaderFooter footer, string sFooter)
        {
            Log.TraceEnter(0);
            bool bReturn = false;
            float headerDistance = 0;
            WO.WdProtectionType protectionType = WO.WdProtectionType.wdNoProtection;

            WO.Fields fields;
            var options = WServerMgr.Instance.Options;
            var bWordFootnoteCheck = WOptionsManager.GetOptionValueAsBoolean(options, "footer", "WordLegacyFooterDetection", false);
            if (bWordFootnoteCheck)
            {
                // The allowed header distance is the smaller of HeaderDistance and TopMargin,
                // floored at 0. With TopMargin 30 and HeaderDistance 36 it is 30, so the distance
                // is later lowered to 30.
                headerDistance = Math.Max(0, Math.Min(section.PageSetup.HeaderDistance, section.PageSetup.TopMargin));
                Log.Debug($"Header distance = {headerDistance}");
                // The header distance is changed only while the document is unprotected.
                protectionType = section.Range.Document.ProtectionType;

                var fieldRng = footer?.Range?.Fields;
                if(fieldRng == null)
                {
                    if (protectionType == WO.WdProtectionType.wdNoProtection && section.PageSetup.HeaderDistance > headerDistance)
                    {
                        section.PageSetup.HeaderDistance = headerDistance;
                    }
                    Log.TraceExit($"{bReturn}");
                    return bReturn;
                }
                fields = fieldRng;
            }
            else
            {
                // In non-legacy mode the fields come from the active document's story range of the
                // footer's type, not from this section's footer object.
                var storyType = footer.Index.ToStoryType();

                if (!NativeApplication.ActiveDocument.StoryRanges.Contains(storyType))
                {
                    Log.TraceExit($"{bReturn}");
                    return bReturn;
                }

                fields = NativeApplication.ActiveDocument.StoryRanges[storyType].Fields;
            }

            foreach (WO.Field field in fields)
            {
                var fldCode = field.Code;
                if ((field.Type == WO.WdFieldType.wdFieldDocProperty) && 
                    (!string.IsNullOrEmpty(fldCode?.Text)) && fldCode.Text.Contains(DOCPROP_NAME_FOOTER))
                {
                    var fldStatus = CreateOrUpdateDocumentProperty(NativeDocument.CustomDocumentProperties, DOCPROP_NAME_FOOTER,
                                                                sFooter) != WOfficeDocument.ECreateOrUpdateStatus.Failed;
                    // The loop stops at the first matching field, whether or not it succeeds.
                    // Field.Update returning false, or a Failed property write, leaves bReturn
                    // false.
                    if(!(fldStatus && field.Update()))
                        break;

                    Log.Debug($"updated footer in {footer.Index} with [{DOCPROP_NAME_FOOTER}]: \"{sFooter}\"");
                    bReturn = true;
                    break;
                }
            }

            // The same clamp runs after the search, so in legacy mode it applies whether or not a
            // field was updated.
            if (bWordFootnoteCheck && protectionType == WO.WdProtectionType.wdNoProtection && section.PageSetup.HeaderDistance > headerDistance)
            {
                section.PageSetup.HeaderDistance = headerDistance;
            }

            Log.TraceExit($"{bReturn}");
            return bReturn;
        }
        
        /// <summary>
        /// Leaves any first-page, even-page or primary footer seek view as it is. Any other view is
        /// moved to the current page's footer. It reads ActiveWindow.View, not the active pane's
        /// view.
        /// </summary>
        public override void EditFooter()
        {
            WO.View view = NativeApplication.ActiveWindow.View;
            if (view.SeekView == WO.WdSeekView.wdSeekFirstPageFooter ||
                view.SeekView == WO.WdSeekView.wdSeekEvenPagesFooter ||
                view.SeekView == WO.WdSeekView.wdSeekPrimaryFooter)
            {
                Log.Debug("The document is already in footer editing mode");
            }
            else
            {
                Log.Debug("Switching the seek view to footer editing mode");
                view.SeekView = WO.WdSeekView.wdSeekCurrentPageFooter;
            }
        }

        /// <summary>
        /// Stores one attribute of wDoc as the custom property "&lt;firm ID&gt;.&lt;attribute&gt;"
        /// and returns a descriptor for it. It returns null when no firm ID is set or the write
        /// fails. A conversion error from AttributeValue2CustomDocumentPropertyValue is not caught
        /// here.
        /// </summary>
        public IWCustomDocumentProperty AddOrUpdateCustomDocumentProperty(WSProfileAttributeID wAttrID, IWDocument wDoc)
        {
            Log.TraceEnter(0);
            IWCustomDocumentProperty result = null;

            // get custom property name
            string sCDPName = AttributeID2CustomDocumentPropertyName(wAttrID);
            if (!string.IsNullOrEmpty(sCDPName))
            {
                // A null wDoc gives a null value, which is turned into the type's default or
                // MISSING_TEXT.
                object sCDPValue = AttributeValue2CustomDocumentPropertyValue(wAttrID, wDoc?.GetAttributeValueByID(wAttrID));
                var saveResult = CreateOrUpdateDocumentProperty(NativeDocument.CustomDocumentProperties, sCDPName, sCDPValue);
                if (saveResult is WOfficeDocument.ECreateOrUpdateStatus createOrUpdateStatus)
                {
                    switch (createOrUpdateStatus)
                    {
                        case WOfficeDocument.ECreateOrUpdateStatus.Added:
                        case WOfficeDocument.ECreateOrUpdateStatus.Updated:
                            // Added or Updated clears Saved so Word treats the document as
                            // changed. NoChange returns the same descriptor without touching
                            // Saved.
                            if (NativeDocument.Saved) NativeDocument.Saved = false;
                            result = new WCustomDocumentProperty()
                            {
                                AttributeID = wAttrID, PropertyName = sCDPName, PropertyValue = sCDPValue
                            };
                            break;
                        case WOfficeDocument.ECreateOrUpdateStatus.NoChange:
                            result = new WCustomDocumentProperty()
                            {
                                AttributeID = wAttrID, PropertyName = sCDPName, PropertyValue = sCDPValue
                            };
                            break;
                        case WOfficeDocument.ECreateOrUpdateStatus.Failed:
                            Log.Error($"failed to add or update custom document property {sCDPName} in document");
                            break;
                    }
                }
            }

            Log.TraceExit(result?.PropertyName ?? "");
            return result;
        }

        /// <summary>
        /// A null value becomes false, 0, 0.0, default(DateTime) or MISSING_TEXT, according to the
        /// attribute's data type. Any other value goes through Convert.ChangeType, so an int
        /// attribute holding "12" becomes 12, and a value that cannot be converted throws.
        /// </summary>
        private static object AttributeValue2CustomDocumentPropertyValue(WSProfileAttributeID wAttrID, object v)
        {
            Type t = WProfileUtil.GetProfileAttributeDataType(wAttrID);

            if (v == null)
            {
                if (t == typeof(bool)) v = false;
                else if (t == typeof(int)) v = 0;
                else if (t == typeof(double)) v = 0.0;
                else if (t == typeof(DateTime)) v = new DateTime();
                else v = MISSING_TEXT;
            }
            else v = Convert.ChangeType(v, t);

            return v;
        }

        /// <summary>
        /// Builds the property name "&lt;firm ID&gt;.&lt;attribute ID&gt;", so firm ID ABC and
        /// attribute X give "ABC.X". A missing or whitespace firm ID is logged and gives an empty
        /// string, which callers treat as "no property".
        /// </summary>
        private string AttributeID2CustomDocumentPropertyName(WSProfileAttributeID wAttrID)
        {
            var prefix = GetFirmID();
            if (string.IsNullOrWhiteSpace(prefix))
            {
                Log.Warn("No firm ID is specified in the option file.");
                return string.Empty;
            }
            return $"{prefix}.{wAttrID}";
        }

        /// <summary>
        /// Reads the common option "iwFirmID", removes every space, trims dots from both ends and
        /// cuts the result to 15 characters. For example " my firm.." becomes "myfirm". A missing
        /// option yields null.
        /// </summary>
        protected virtual string GetFirmID()
        {
            var prefix = WOfficeUtil.GetCommonOptionValue("iwFirmID")?.Replace(" ", "")?.Trim('.');
            if (!string.IsNullOrEmpty(prefix) && prefix.Length > MAXLEN_FIRM_ID)
                prefix = prefix.Substring(0, MAXLEN_FIRM_ID);
            return prefix;
        }

        public bool RemoveCustomDocumentProperty(WSProfileAttributeID wAttrID)
        {
            bool bReturn;
            string sCDPName = AttributeID2CustomDocumentPropertyName(wAttrID);
            if (string.IsNullOrEmpty(sCDPName))
                return false;

            // Removal is attempted only when a property name could be built. Otherwise false is
            // returned above.
            bReturn = RemoveDocumentProperty(NativeDocument.CustomDocumentProperties, sCDPName);

            return bReturn;
        }

        /// <summary>
        /// Rewrites every firm-prefixed custom property from wDoc's current attribute values.
        /// Unless every write reports NoChange, it then updates the document's fields and every
        /// unlinked header and footer. Returns false when wDoc is null, when no such property
        /// exists, or when any write reports Failed.
        /// </summary>
        public bool UpdateCustomDocumentProperties(IWDocument wDoc)
        {
            Log.TraceEnter(0);

            if (wDoc == null)
            {
                Log.TraceExit("not an weldaVo document");
                return false;
            }

            IWCustomDocumentProperty[] arrExistingCDProperties = GetExistingCustomDocumentProperties();
            if (arrExistingCDProperties is null || !arrExistingCDProperties.Any())
            {
                Log.TraceExit("custom document property not found");
                return false;
            }

            bool result = true;
            List<WOfficeDocument.ECreateOrUpdateStatus> updateStates = new List<WOfficeDocument.ECreateOrUpdateStatus>();
            // Each property is handled in its own try block. A conversion or write exception is
            // published, and its status is not added to updateStates.
            foreach (IWCustomDocumentProperty CDProp in arrExistingCDProperties)
            {
                try
                {
                    Log.Debug($"Converting attribute value to custom property value for {CDProp.PropertyName}");
                    object v = AttributeValue2CustomDocumentPropertyValue(CDProp.AttributeID, wDoc.GetAttributeValueByID(CDProp.AttributeID));
                    Log.Debug($"Converting finished. Creating or updating custom property value for {CDProp.PropertyName}");
                    var updateStatus = CreateOrUpdateDocumentProperty(NativeDocument.CustomDocumentProperties, CDProp.PropertyName, v,
                                                                    true);
                    Log.Debug($"Update status for property {CDProp.PropertyName}: {updateStatus}");
                    updateStates.Add(updateStatus);
                    if (updateStatus is WOfficeDocument.ECreateOrUpdateStatus createOrUpdateStatus)
                    {
                        switch (createOrUpdateStatus)
                        {
                            case WOfficeDocument.ECreateOrUpdateStatus.Failed:
                                Log.Error($"Failed to update custom document property {CDProp.PropertyName} with value {v}");
                                result = false;
                                break;
                            case WOfficeDocument.ECreateOrUpdateStatus.Updated:
                                Log.Debug($"Updated custom document property {CDProp.PropertyName} with value {v}");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(UpdateCustomDocumentProperties) + " - " + CDProp.PropertyName);
                }
            }

            // When every property threw, updateStates is empty and TrueForAll returns true, so the
            // field refresh is skipped as well.
            if (updateStates.TrueForAll(status => status == WOfficeDocument.ECreateOrUpdateStatus.NoChange))
            {
                Log.Debug("No need to update fields - no change in custom properties");
                Log.TraceExit($"{result}");
                return result;
            }

            // Fields do not get updated automatically by the CreateOrUpdateDocumentProperty method. Need to call Update method on the Fields collection.
            // The Field.Update method, when called for a field with a DOCPROPERTY field code, does NOT do anything when called against an empty footer (which also implies the field exists)
            // This is bad because we would like the custom fields to appear in the footer after saving.
            // So another way is to explicitly call Update the Fields object against each Header or Footer range (as opposed to against the entire document range)
            // Field.Update will now silently fail when called against  an empty footer
            // So now we first create or update the field in the footer. The field does not get created anyway if the footer is empty.
            // And then we call Update on the Fields objects of the entire document +  the Fields object of each Header or Footer + the Fields object of each Range.
            // This way the fields get created correctly in the footer and also gets updated soon after that to the latest values.
            try
            {
                // Document-level fields are updated first, then each section's three header types,
                // then its three footer types.
                Log.Debug("Update fields in Word document");
                NativeDocument.Fields?.Update();
                Log.Debug("Fields updated.");

                // update in footer and header
                foreach (WO.Section objSec in NativeDocument.Sections)
                {
                    // first update in header, so that the footers are pristine
                    UpdateFieldsInSectionHeaderOrFooter(objSec, WO.WdHeaderFooterIndex.wdHeaderFooterPrimary, true);
                    UpdateFieldsInSectionHeaderOrFooter(objSec, WO.WdHeaderFooterIndex.wdHeaderFooterFirstPage, true);
                    UpdateFieldsInSectionHeaderOrFooter(objSec, WO.WdHeaderFooterIndex.wdHeaderFooterEvenPages, true);

                    // then update in footer
                    UpdateFieldsInSectionHeaderOrFooter(objSec, WO.WdHeaderFooterIndex.wdHeaderFooterPrimary, false);
                    UpdateFieldsInSectionHeaderOrFooter(objSec, WO.WdHeaderFooterIndex.wdHeaderFooterFirstPage, false);
                    UpdateFieldsInSectionHeaderOrFooter(objSec, WO.WdHeaderFooterIndex.wdHeaderFooterEvenPages, false);
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(UpdateCustomDocumentProperties) + " - fields update");
            }

            Log.TraceExit($"{result}");
            return result;
        }

        /// <summary>
        /// Calls Update on the fields of one header or footer of a section. A footer linked to the
        /// previous section is skipped. A missing collection, footer, range or fields object makes
        /// the update a no-op rather than an error.
        /// </summary>
        private static void UpdateFieldsInSectionHeaderOrFooter(WO.Section section, WO.WdHeaderFooterIndex headerFooterIndex, bool isHeader)
        {
            var sectionIndex = section.Index;
            var propName = isHeader ? "Header" : "Footer";
            Log.TraceEnter($"Updating {headerFooterIndex} {propName} in section {sectionIndex}");

            var obj = isHeader ? section.Headers?[headerFooterIndex] : section.Footers?[headerFooterIndex];
            if (obj != null && obj.LinkToPrevious)
            {
                Log.TraceExit($"{propName} in section #{sectionIndex} has LinkToPrevious = true. Skipping update");
                return;
            }

            obj?.Range?.Fields?.Update();
            Log.TraceExit($"Finished update of {propName} in section #{sectionIndex}");
        }

        /// <summary>
        /// Returns the stored value of one attribute's custom property. The result is null when
        /// there is no firm ID or no property with that name exists.
        /// </summary>
        public IWCustomDocumentProperty GetExistingCustomDocumentProperty(WSProfileAttributeID wAttrID)
        {
            // get custom property name
            string sCDPName = AttributeID2CustomDocumentPropertyName(wAttrID);
            if (string.IsNullOrEmpty(sCDPName))
                return null;

            object v = ReadDocumentProperty(NativeDocument.CustomDocumentProperties, sCDPName);

            if (v == null)  // doesn't exist
                return null;

            return new WCustomDocumentProperty() 
            { 
                AttributeID = wAttrID, PropertyName = sCDPName, PropertyValue = v 
            };
        }

        /// <summary>
        /// True when at least one custom property carries the firm prefix and its remainder names a
        /// known profile attribute.
        /// </summary>
        public bool CustomDocumentPropertyExists
        {
            get
            {
                var arrExistingCDProperties = GetExistingCustomDocumentProperties();
                return (arrExistingCDProperties != null && arrExistingCDProperties.Any());
            }
        }

        /// <summary>
        /// Lists custom properties named "&lt;firm ID&gt;.&lt;attribute name&gt;" whose attribute
        /// name parses to a known profile attribute. Other properties are skipped. It returns an
        /// empty array, never null, when there is no firm ID or nothing matches.
        /// </summary>
        public IWCustomDocumentProperty[] GetExistingCustomDocumentProperties()
        {
            var sCDPPrefix = GetFirmID();
            if(string.IsNullOrEmpty(sCDPPrefix))
            {
                Log.Warn("No firm ID is specified in the option file.");
                return Array.Empty<IWCustomDocumentProperty>();
            }

            Tuple<string, object>[] objs = ReadDocumentProperties(NativeDocument.CustomDocumentProperties);

            if (objs == null || !objs.Any())
                return Array.Empty<IWCustomDocumentProperty>();

            var matchedProps = new List<IWCustomDocumentProperty>();
            // The dot is added so that firm ID ABC matches "ABC.X" but not "ABCD.X". The match
            // ignores case.
            sCDPPrefix += '.';
            foreach (var nameAndValue in objs)
            {
                if (nameAndValue.Item1.StartsWith(sCDPPrefix, StringComparison.InvariantCultureIgnoreCase))
                {
                    // The prefix is removed by its length, so "abc.X" with firm ID ABC looks up
                    // "X".
                    var eAttrID = WProfileUtil.GetProfileAttributeValueByName(nameAndValue.Item1.Remove(0, sCDPPrefix.Length));
                    if (eAttrID != null)
                    {
                        matchedProps.Add(new WCustomDocumentProperty()
                                            {
                                                AttributeID = eAttrID.Value,
                                                PropertyName = nameAndValue.Item1,
                                                PropertyValue = nameAndValue.Item2
                                            });
                    }
                }
            }

            return matchedProps.ToArray<IWCustomDocumentProperty>();
        }

        /// <summary>
        /// Writes the attribute's custom property, puts the document into footer editing and
        /// replaces the selection with a DOCPROPERTY field for that property. The property write
        /// happens first and is kept even if the later insertion fails and null is returned.
        /// </summary>
        public IWCustomDocumentProperty InsertCustomDocumentPropertyInFooter(WSProfileAttributeID wAttrID, IWDocument wDoc)
        {
            Log.TraceEnter(0);
            IWCustomDocumentProperty result = AddOrUpdateCustomDocumentProperty(wAttrID, wDoc);
            if (result == null)
            {
                Log.TraceExit("Cannot get property");
                return null;
            }

            try
            {
                Log.Debug($"insert custom document property in document footer - {result.PropertyName}, {result.PropertyValue}, {result.AttributeID}");
                if (!PrepareFooterInsertion())
                {
                    Log.TraceExit("Cannot prepare the footer insertion");
                    return null;
                }

                EditFooter();

                WO.Selection sel = NativeApplication.Selection;

                // A selection without Sections gets no field, but the descriptor is still
                // returned.
                if(sel?.Sections != null)
                {
                    if (sel.Start != sel.End) // delete the selection text
                        sel.Delete(Type.Missing, Type.Missing);
                    WO.Fields fld = sel.Fields;
                    fld.Add(sel.Range, WO.WdFieldType.wdFieldDocProperty, result.PropertyName, true);
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(InsertCustomDocumentPropertyInFooter));
                result = null;
            }

            Log.TraceExit(result?.PropertyName ?? "");
            return result;
        }

        /// <summary>
        /// Returns an empty string when the application reports no open files. With nativeName
        /// true, or for a saved document whose file exists, it returns FullName. For an unsaved
        /// document it derives a name from the first paragraph, and if that yields nothing, from
        /// FullName itself. An empty result becomes "Doc".
        /// </summary>
        public override string GetFullName(bool nativeName)
        {
            Log.TraceEnter(0);
            string sRet = string.Empty;

            if (OfficeApplication.GetFileCount(true) == 0)
            {
                Log.TraceExit("return: ''; file count = 0");
                return string.Empty;
            }

            try
            {
                sRet = NativeDocument.FullName;
                if (!nativeName)
                {
                    // document unsaved?
                    if (string.IsNullOrEmpty(NativeDocument.Path) || FileUtil.FileExists(sRet) == 0)
                    {
                        string wsd = SysWorkFolder.DocumentRoot;

                        WO.Paragraph wPara;
                        WO.Range wRange;
                        string temp = string.Empty;
                        if (NativeDocument.Paragraphs.Count > 0)
                        {
                            wPara = NativeDocument.Paragraphs[1];
                            if (wPara != null)
                            {
                                wRange = wPara.Range;
                                if (wRange != null)
                                {
                                    try
                                    {
                                        temp = wRange.Text.Trim();

                                        // Keeps the leading run of letters, digits, spaces,
                                        // brackets, braces and apostrophes, at most (220 minus the
                                        // document root length) characters. "Quarterly report:
                                        // draft" becomes "Quarterly report", and a root longer
                                        // than 220 characters gives an empty result.
                                        int i;
                                        for (i = 0; i < temp.Length &&
                                                i < 220 - wsd.Length; i++)
                                        {
                                            if (temp[i] != ' ' && temp[i] != '(' && temp[i] != ')' && temp[i] != '[' &&
                                               temp[i] != ']' && temp[i] != '{' && temp[i] != '}' && temp[i] != '\'' &&
                                               !Char.IsLetterOrDigit(temp, i))
                                            {
                                                break;
                                            }
                                        }

                                        temp = temp.Substring(0, i).Trim();
                                    }
                                    catch { }

                                    if (string.IsNullOrEmpty(temp))
                                    {
                                        var length = sRet.Length;
                                        try
                                        {
                                            // Rebuilds the name from FullName: spaces are skipped,
                                            // the scan stops at the first non-letter, and reaching
                                            // index 3 on a letter keeps the first three
                                            // characters. "Document1" keeps "Doc", stops at '1'
                                            // (index 8) and appends "1", giving "Doc1". "Document"
                                            // gives "Doc".
                                            int i = 0;
                                            for (i = 0; i < length; i++)
                                            {
                                                if (sRet[i] != ' ')
                                                {
                                                    if (!Char.IsLetter(sRet, i))
                                                    {
                                                        break;
                                                    }
                                                    else if (i == 3)
                                                    {
                                                        temp = sRet.Substring(0, i);
                                                    }
                                                }
                                            }
                                            temp += sRet.Substring(i, length - i);
                                        }
                                        catch
                                        {
                                            // If the rebuild throws, the unmodified full name is
                                            // used.
                                            temp = sRet;
                                        }
                                    }

                                    sRet = temp;
                                }

                                wPara.ComRelease();
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(sRet))
                    sRet = "Doc";
            }
            catch (Exception ex)
            {
                // An exception is published as an error, and whatever sRet held at that moment is
                // returned.
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
            }

            Log.TraceExit("return : " + sRet);
            return sRet;
        }

        public override string GetWMailFileProperties(string matchingEmail)
        {
            // A wrapper without a native document yields an empty string. Otherwise the document's
            // CustomXMLParts are passed to the base implementation.
            if (NativeDocument is null) 
                return string.Empty;
            return GetWMailFileProperties(NativeDocument.CustomXMLParts, matchingEmail);
        }

        public override string RemoveWMailFileProperties(string matchingEmail)
        {
            // Same null guard as GetWMailFileProperties, with the removal delegated to the base
            // implementation.
            if (NativeDocument is null)
                return string.Empty;
            return RemoveWMailFileProperties(NativeDocument.CustomXMLParts, matchingEmail);
        }


        /// <summary>
        /// Check if document is open in another container (Container not null)
        /// </summary>
        /// <returns>true if the document is open inside another container, otherwise false</returns>
        public override bool IsOperatingInsideOtherContainer()
        {
            // Any exception from reading Container is swallowed, and the document is reported as
            // not being inside another container.
            try
            {
                // Word throws an exception if document initially opened by browser
                if (NativeDocument.Container != null)
                {
                    return true;
                }
            }
            catch { };
            return false;
        }
        #endregion

        #region IWDocument interface members

        #region Properties
        #region Saved
        /// <summary>
        /// Sets or gets the saved property of a document.  Calls the document's
        /// COM object Saved property getter and setter.
        /// </summary>
        /// <returns>True if Saved, false if new or not Saved</returns>
        public override bool Saved
        {
            get
            {
                return NativeDocument.Saved;
            }
            set
            {
                // The flag is written, and the old and new values logged, only when it actually
                // changes.
                if (NativeDocument.Saved != value)
                {
                    Log.Debug($"Saved: filename : {NativeDocument.FullName}, pre-set saved : {NativeDocument.Saved}, saved flag = {value}.");
                    NativeDocument.Saved = value;
                }
            }
        }
        #endregion
        #region IsReadOnly
        /// <summary>
        /// Is the document read only.
        /// </summary>
        /// <returns>True if is read only</returns>
        public override bool IsReadOnly
        {
            get
            {
                return NativeDocument.ReadOnly;
            }
        }

        #endregion
        #region IsVisible
        /// <summary>
        /// (Word) Is the document visible.
        /// </summary>
        /// <returns>True if is visible</returns>
        public override bool IsVisible
        {
            get
            {
                // Reports the visibility of the document's active window and releases that window
                // afterwards. A missing window or any exception gives false.
                try
                {
                    WO.Window wndActive = NativeDocument.ActiveWindow;
                    if (wndActive == null) return false;
                    var res = wndActive.Visible; 
                    wndActive.ComRelease();
                    return res;
                }
                catch { }

                return false;
            }
        }
        #endregion
        #endregion

        #region Methods
        # region Activate
        /// <summary>
        /// Activate a document (make it active)
        /// </summary>
        public override void Activate()
        {
            NativeDocument.Activate();
        }
        #endregion
        # region Close
        /// <summary>
        /// Close the document, closing the window to the outside, if hidden
        /// </summary>
        public override bool Close(bool closeHiddenFile)
        {
            // Closes the document and returns true. It returns false without closing when there is
            // no native document, or when closeHiddenFile is true but the document is visible. The
            // SaveChanges argument is !closeHiddenFile, so closing a hidden file discards its
            // changes.
            try
            {
                if (NativeDocument == null)
                    return false;
                if (closeHiddenFile && IsVisible)
                    return false;
                NativeDocument.Close(!closeHiddenFile, Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(Close));
                return false;
            }

            return true;
        }
        #endregion
        #region IsProtected
        public bool IsProtected()
        {
            // Delegates to IsInProtectedViewMode, which asks the application whether the file at
            // FullName is protected.
            return IsInProtectedViewMode;
        }
        #endregion
        #region IsCompatibilityMode
        public override bool IsCompatibilityMode
        {
            get
            {
                // Note: (int)NativeDocument.CompatibilityMode got a COM error on some documents (Bug fixed for 17891,18114)
                var mode = (WO.WdCompatibilityMode)NativeDocument.CompatibilityMode;

                // Only the three listed modes report true. Every other compatibility mode,
                // including the current one, gives false.
                switch (mode)
                {
                    case WO.WdCompatibilityMode.wdWord2003:  //11
                    case WO.WdCompatibilityMode.wdWord2007:  //12
                    case WO.WdCompatibilityMode.wdWord2010: //14
                        return true;
                    default:
                        break;
                }
                return false;
            }
        }
        #endregion
        #endregion
        #endregion

        #region IWOleLinkDocument interface members
        /// <summary>
        /// Based on the current document, search to see how many and what kind of supported OLE attachments it has
        /// </summary>
        /// <param name="linkManager">the link manager used to read the links of the opened file</param>
        /// <returns>set of ole links</returns>
        protected override string GetLegacyLinksFromOpenedFile(Com.weldaVo.iwCommandUtilities.WOLELinkManager linkManager)
        {
            return linkManager.GetLinksFromOpenedWordFile();
        }

        /// <summary>
        /// Extract all the OLE links of shapes, inline shapes and fields within this word doc
        /// </summary>
        /// <param name="wdoc">the document the links are extracted for</param>
        /// <returns>array of OLE links</returns>
        public override IWOleLink[] ExtractOleLinksFromDocument(IWDocument wdoc)
        {
            // Collects every OLE link found in the document's shapes, inline shapes and fields. A
            // new link whose type is still UNKNOWN is typed with SetOleLinkType, using the stored
            // link map and the legacy link string. Per-item errors are published and scanning goes
            // on. Every scanned item is released afterwards.
            var links = WOleLinks.CreateInstance();
            try
            {
                var map = ExtractLinkMapFromDocument();
                string linkStr = GetLegacyLinks(wdoc);

                // search for shapes
                foreach (WO.Shape shape in NativeDocument.Shapes)
                {
                    try
                    {
                        var link = WWordOleLinkFactory.CreateInstance(shape);
                        if (link is not null)
                        {
                            // AddLinkInstance is keyed by LinkId, so the same source reached from
                            // several objects goes into one link entry.
                            var tempLink = links.AddLinkInstance(link.LinkId);
                            if (tempLink.LinkType == EnumOleLinkType.UNKNOWN)
                                SetOleLinkType(wdoc, tempLink, map, linkStr);
                        }
                    }
                    catch (Exception ex)
                    {
                        iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(ExtractOleLinksFromDocument) + " - scan shapes");
                    }
                    shape.ComRelease();
                }

                // search for inline shapes
                foreach (WO.InlineShape inlineShape in NativeDocument.InlineShapes)
                {
                    try
                    {
                        var link = WWordOleLinkFactory.CreateInstance(inlineShape);
                        if (link is not null)
                        {
                            var tempLink = links.AddLinkInstance(link.LinkId);
                            if (tempLink.LinkType == EnumOleLinkType.UNKNOWN)
                                SetOleLinkType(wdoc, tempLink, map, linkStr);
                        }
                    }
                    catch (Exception ex)
                    {
                        iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(ExtractOleLinksFromDocument) + " - scan inline shapes");
                    }
                    inlineShape.ComRelease();
                }


                // search for fields
                foreach (WO.Field field in NativeDocument.Fields)
                {
                    try
                    {
                        var link = WWordOleLinkFactory.CreateInstance(field);
                        if (link is not null)
                        {
                            var tempLink = links.AddLinkInstance(link.LinkId);
                            if (tempLink.LinkType == EnumOleLinkType.UNKNOWN)
                                SetOleLinkType(wdoc, tempLink, map, linkStr);
                        }
                    }
                    catch (Exception ex)
                    {
                        iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(ExtractOleLinksFromDocument) + " - scan fields");
                    }
                    field.ComRelease();
                }
            }
            catch(Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(ExtractOleLinksFromDocument));
            }

            return links.ToArray();
        }

        /// <summary>
        /// Parses the link map from the multi-part custom property named DOCP_NAME_LINK_MAP.
        /// </summary>
        public override IWOleLinkMap ExtractLinkMapFromDocument() => WOleLinkMap.Parse(ReadMultiPartDocumentProperty(NativeDocument.CustomDocumentProperties, DOCPROP_NAME_LINK_MAP));

        /// <summary>
        /// Stores the map as JSON in the multi-part link-map property, marks the map saved and
        /// clears the document's Saved flag so the change is kept. A null map throws
        /// ArgumentNullException.
        /// </summary>
        public override void WriteLinkMapToDocument(IWOleLinkMap map)
        {
            if (map == null)
                throw new ArgumentNullException(nameof(map));
            WriteMultiPartDocumentProperty(NativeDocument.CustomDocumentProperties, DOCPROP_NAME_LINK_MAP, map.ToJsonString());
            map.Saved = true;
            if (NativeDocument.Saved) NativeDocument.Saved = false;
        }

        /// <summary>
        /// Inserts a linked OLE object for a source document, either as content or as an icon, and
        /// reports whether the insertion succeeded.
        /// </summary>
        public override bool AddOleLink(IWDocument wLinkSourceFile, bool displayAsIcon)
        {
            if (!displayAsIcon)
            {
                if (!AddOleObject(wLinkSourceFile, null, null))
                    return false;
            }
            else
            {
                if (!AddOleObjectAsIcon(wLinkSourceFile, null, null))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Same as AddOleLink, but the source is given only as a file path.
        /// </summary>
        public override bool AddLocalLink(string linkSourceFile, bool displayAsIcon)
        {
            if (!displayAsIcon)
            {
                if (!AddOleObject(null, linkSourceFile, null))
                    return false;
            }
            else
            {
                if (!AddOleObjectAsIcon(null, linkSourceFile, null))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts a linked OLE object, shown as content, for a document or file path. The target
        /// defaults to the active window selection's inline shapes. The path must exist (FileExists
        /// returns 1). A COMException with ERR_COMMAND_FAILED shows the missing-converter message;
        /// other COMExceptions return false without a message.
        /// </summary>
        private bool AddOleObject(IWDocument wSourceDoc, string sourceFileName, WO.InlineShapes shapes)
        {
            if (wSourceDoc == null && string.IsNullOrEmpty(sourceFileName))
                return false;

            if (shapes is null)
                shapes = NativeDocument.ActiveWindow.Selection.InlineShapes;
            if (shapes is null)
            {
                Log.Warn("Unable to get the selected inlineShapes to add ole object.");
                return false;
            }

            if (string.IsNullOrEmpty(sourceFileName))
                sourceFileName = wSourceDoc.FilePath;

            if (string.IsNullOrEmpty(sourceFileName) || FileUtil.FileExists(sourceFileName) != 1)
            {
                Log.Info($"Unable to add link to {sourceFileName}, file can't be found.");
                return false;
            }

            try
            {
                Log.Debug($"AddOLEObject '{sourceFileName}' to file '{FullName}' as link.");
                // The arguments are: class type omitted, the file name, LinkToFile true and
                // DisplayAsIcon false, with the remaining options omitted.
                shapes.AddOLEObject(Type.Missing,
                                    sourceFileName,
                                    true,
                                    false,
                                    Type.Missing,
                                    Type.Missing,
                                    Type.Missing,
                                    Type.Missing);
                Log.Debug($"AddOLEObject '{sourceFileName}' as link succeeded.");
                return true;
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == ERR_COMMAND_FAILED)
                {
                    // With ConfirmConversions off, the error is published and shown in a themed
                    // error box. With it on, the user sees a plain warning message box.
                    if (!NativeApplication.Options.ConfirmConversions)
                    {
                        iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                        using (new Utilities.EnableThemingInScope())
                        {
                            iwErrorBox.Show(Common.Properties.LocalizableResources.IDS_MISSING_CONVERTER.Replace("\\r\\n", Environment.NewLine),
                                            ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                        }
                    }
                    else
                    {
                        iwMessageBox.Show(Common.Properties.LocalizableResources.IDS_MISSING_CONVERTER.Replace("\\r\\n", Environment.NewLine),
                                            Common.Properties.LocalizableResources._WORKSITE, 
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                using (new Utilities.EnableThemingInScope())
                {
                    iwErrorBox.Show(Common.Properties.LocalizableResources.ERROR_INSERTLINK, ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                }
            }

            return false;
        }

        /// <summary>
        /// Same flow as AddOleObject, but the object is shown as an icon, whose file, index and
        /// label come from GetIconLabel. Here the source path is resolved before the target shapes
        /// are chosen.
        /// </summary>
        private bool AddOleObjectAsIcon(IWDocument wSourceDoc, string sourceFileName, WO.InlineShapes shapes)
        {
            if (wSourceDoc is null && string.IsNullOrEmpty(sourceFileName))
                return false;

            if (string.IsNullOrEmpty(sourceFileName))
                sourceFileName = wSourceDoc.FilePath;

            if (shapes is null)
                shapes = NativeDocument.ActiveWindow.Selection.InlineShapes;

            if (shapes is null)
            {
                Log.Warn("Unable to get the selected inlineShapes to add ole object.");
                return false;
            }

            if (string.IsNullOrEmpty(sourceFileName) || FileUtil.FileExists(sourceFileName) != 1)
            {
                Log.Warn($"Unable to add link to {sourceFileName}, file can't be found.");
                return false;
            }

            try
            {
                Log.Debug($"AddOLEObject '{sourceFileName}' to word file {FullName} as icon.");

                string sIconLabel = GetIconLabel(wSourceDoc, sourceFileName, out string sLabelIcon, out int sLabelindex);
                // DisplayAsIcon is true here. The new inline shape is released right after
                // insertion.
                var w = shapes.AddOLEObject(Type.Missing, sourceFileName, true, true, sLabelIcon, sLabelindex, sIconLabel, Type.Missing);
                Log.Debug($"AddOLEObject '{sourceFileName}' as icon succeeded.");
                w.ComRelease();
                return true;
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode == ERR_COMMAND_FAILED)
                {
                    if (!NativeApplication.Options.ConfirmConversions)
                    {
                        iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                        using (new Utilities.EnableThemingInScope())
                        {
                            iwErrorBox.Show(Common.Properties.LocalizableResources.IDS_MISSING_CONVERTER.Replace("\\r\\n", Environment.NewLine),
                                            ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                        }
                    }
                    else
                    {
                        iwMessageBox.Show(Common.Properties.LocalizableResources.IDS_MISSING_CONVERTER.Replace("\\r\\n", Environment.NewLine),
                                            Common.Properties.LocalizableResources._WORKSITE, 
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                using (new Utilities.EnableThemingInScope())
                {
                    iwErrorBox.Show(Common.Properties.LocalizableResources.ERROR_INSERTLINK, ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the path the link should now point to and changes the link source to it. An empty
        /// path means nothing is updated, and false is returned.
        /// </summary>
        public override bool UpdateOrChangeLinkSource(SWLink oleLink, string linkId, IWDocument newLinkSourceFile, string newLinkSourcePath, out string newLinkId)
        {
            newLinkId = string.Empty;
            var updatedPath = GetNeedUpdatedLinkSourcePath(oleLink, newLinkSourceFile, newLinkSourcePath);
            if (string.IsNullOrEmpty(updatedPath))
                return false;

            var res = ChangeLinkSource(oleLink, linkId, newLinkSourceFile, updatedPath, out newLinkId);
            Log.Debug($"link source {oleLink?.SourceFullName} changed to {updatedPath}, and updated is {res}.");
            return res;
        }

        /// <summary>
        /// change the linked OLE source
        /// </summary>
        /// <param name="oldLink">old link</param>
        /// <param name="oldLinkId">old link id</param>
        /// <param name="newLinkSourceFile">new link source file</param>
        /// <param name="newLinkPath">new link source path</param>
        /// <param name="newLinkId">new link id</param>
        /// <returns>if the link is updated</returns>
        private bool ChangeLinkSource(SWLink oldLink, string oldLinkId, IWDocument newLinkSourceFile, string newLinkPath, out string newLinkId)
        {
            // Repoints matching links in shapes, then inline shapes, then fields, and returns
            // whether any was changed. A link without instances, or an empty path, returns false
            // at once. Afterwards CloseHiddenWordFile is called for the new source's file path.
            bool changed = false;
            newLinkId = string.Empty;

            if (oldLink?.LinkInstances is null || !oldLink.LinkInstances.Any() || string.IsNullOrEmpty(newLinkPath))
                return false;

            try
            {
                // search for shapes
                UpdateShapes(oldLink, oldLinkId, newLinkPath, ref newLinkId, ref changed);

                // search for inline shapes
                UpdateInlineShapes(oldLink, oldLinkId, newLinkSourceFile, newLinkPath, ref newLinkId, ref changed);

                // search for fields
                UpdateFields(oldLink, oldLinkId, newLinkSourceFile, ref newLinkId, ref changed);
            }
            catch(COMException cex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, cex);
                using (new Utilities.EnableThemingInScope())
                {
                    iwErrorBox.Show(string.Format(Common.Properties.LocalizableResources.ERROR_CHANGE_LINKSOURCE, oldLink.SourceFullName),
                                    cex, ToString(), ExceptionHelper.GetCompleteStackTrace(cex));
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                using (new Utilities.EnableThemingInScope())
                {
                    iwErrorBox.Show(string.Format(Common.Properties.LocalizableResources.ERROR_CHANGE_LINKSOURCE, oldLink.SourceFullName),
                                    ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                }
            }

            // in case there's an empty word instance
            WOleLinkDocument.CloseHiddenWordFile(newLinkSourceFile.FilePath);

            return changed;
        }

        /// <summary>
        /// Collects every shape whose link FoundMatchedLink accepts, then updates each from the old
        /// source to newLinkPath. Non-matching shapes are released during the scan. newLinkId ends
        /// as the LinkId of the last link popped, which is the first one found, and is set only
        /// when oldLinkId is non-empty.
        /// </summary>
        private void UpdateShapes(SWLink oldLink, string oldLinkId, string newLinkPath, ref string newLinkId, ref bool changed)
        {
            Stack<WWordOleLink> links = new();
            foreach (WO.Shape shape in NativeDocument.Shapes)
            {
                var link = WWordOleLinkFactory.CreateInstance(shape);
                if (link != null && FoundMatchedLink(oldLink, oldLinkId, link.LinkId))
                {
                    links.Push(link);
                }
                else
                {
                    shape.ComRelease();
                }
            }

            while (links.Any())
            {
                var link = links.Pop();
                link.Update(oldLink.SourceFullName, newLinkPath);
                newLinkId = !string.IsNullOrEmpty(oldLinkId) ? link.LinkId : string.Empty;
                changed = true;

                link.DisposeNativeObject();
            }
        }

        /// <summary>
        /// Matching inline shapes are deleted and re-inserted at their own ranges as links to
        /// newLinkPath, keeping whether each was shown as an icon. Deleting is deferred until the
        /// InlineShapes enumeration has finished. newLinkId becomes newLinkPath, not a LinkId.
        /// </summary>
        private void UpdateInlineShapes(SWLink oldLink, string oldLinkId, IWDocument newLinkSourceFile, string newLinkPath, ref string newLinkId, ref bool changed)
        {
            Stack<WO.InlineShape> inlineShapes = new();
            foreach (WO.InlineShape inlineShape in NativeDocument.InlineShapes)
            {
                var link = WWordOleLinkFactory.CreateInstance(inlineShape);
                if (link is not null && FoundMatchedLink(oldLink, oldLinkId, link.LinkId))
                {
                    inlineShapes.Push(inlineShape);
                }
                else
                {
                    inlineShape.ComRelease();
                }
            }

            List<WO.Range> inlineShapeRanges = new();
            List<bool> inlineIsIcon = new();
            while (inlineShapes.Any())
            {
                WO.InlineShape inlineShape = inlineShapes.Pop();
                // below properties are expected to be failed to get for frame type ole objects,
                // and the display as icon attribute will be set as true
                bool displayAsIcon = false;
                // If DisplayAsIcon cannot be read, the flag stays false, so that object is
                // re-added as plain linked content.
                try
                {
                    displayAsIcon = inlineShape.OLEFormat.DisplayAsIcon;
                }
                catch { }

                // Bug fixed for 9095. use inline shape's range to re-add link
                inlineShapeRanges.Add(inlineShape.Range);
                inlineIsIcon.Add(displayAsIcon);
                inlineShape.Delete();
                inlineShape.ComRelease();
            }

            // re-add links to word
            int inlineShapeRangesCount = inlineShapeRanges.Count;
            // changed is set as soon as any range was collected, before the re-insertions run and
            // whether or not they succeed.
            if (inlineShapeRangesCount > 0)
            {
                changed = true;
                int inlineIsIconIndex = 0;
                for (int i = 0; i < inlineShapeRangesCount; i++)
                {
                    var inlineShapeRange = inlineShapeRanges[i]; 
                    if (inlineIsIcon.Count > inlineIsIconIndex && !inlineIsIcon[inlineIsIconIndex++])
                    {
                        AddOleObject(newLinkSourceFile, newLinkPath, inlineShapeRange.InlineShapes);
                        newLinkId = !string.IsNullOrEmpty(oldLinkId) ? newLinkPath : string.Empty;
                    }
                    else
                    {
                        // fall back to icon as legacy code does
                        AddOleObjectAsIcon(newLinkSourceFile, newLinkPath, inlineShapeRange.InlineShapes);
                        newLinkId = !string.IsNullOrEmpty(oldLinkId) ? newLinkPath : string.Empty;
                    }

                    inlineShapeRange.ComRelease();
                }
            }
        }

        /// <summary>
        /// Updates matching field links to the new source document's FilePath. If an update throws
        /// and the old source file is in use, the warning is shown and the remaining links are left
        /// unprocessed. Any other failure is rethrown to ChangeLinkSource's handlers.
        /// </summary>
        private void UpdateFields(SWLink oldLink, string oldLinkId, IWDocument newLinkSourceFile, ref string newLinkId, ref bool changed)
        {
            Stack<WWordOleLink> links = new();
            foreach (WO.Field field in NativeDocument.Fields)
            {
                var link = WWordOleLinkFactory.CreateInstance(field);
                if (link != null && FoundMatchedLink(oldLink, oldLinkId, link.LinkId))
                {
                    links.Push(link);
                }
                else
                {
                    field.ComRelease();
                }
            }

            while (links.Any())
            {
                var link = links.Pop();
                var sourceFullName = link.SourceFullName;
                try
                {
                    link.Update(oldLink.SourceFullName, newLinkSourceFile.FilePath);
                }
                catch(Exception) // COMException or any derived Exception
                {
                    // Bug fixed for 16860
                    Log.Debug($"Cannot update link source {sourceFullName}, due to it's currently in use. ");
                    if(FileUtil.IsInUse(sourceFullName))
                    {
                        CannotUpdateLinkWarning(oldLink, sourceFullName);
                        break;
                    }
                    throw; // rethrow
                }
                newLinkId = !string.IsNullOrEmpty(oldLinkId) ? link.LinkId : string.Empty;
                changed = true;

                link.DisposeNativeObject();
            }
        }

        /// <summary>
        /// The message box appears only when the link state is neither IsNormal nor OK_NORMAL. The
        /// in-use case is logged either way.
        /// </summary>
        private static void CannotUpdateLinkWarning(SWLink oldLink, string sNewLinkSourceFileName)
        {
            if (!oldLink.LinkState.IsNormal && oldLink.LinkState.Value != EnumOleLinkState.OK_NORMAL)
            {
                // display a warning message.
                using(new Utilities.EnableThemingInScope())
                {
                    iwMessageBox.Show(String.Format(Common.Properties.LocalizableResources.IDS_WD_UPDATE_LINK_FAILED_FILEINUSE, sNewLinkSourceFileName),
                                    Common.Properties.LocalizableResources._WELDAVO_NORMAL, 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Warning);
                }
            }
            Log.Debug("Cannot update link source " + sNewLinkSourceFileName + ", due to it's currently in use. ");
        }

        /// <summary>
        /// break the OLE links so they are link source
        /// </summary>
        /// <param name="oleLink">the link source to break off</param>
        /// <param name="linkId">the id of the link to break off</param>
        /// <returns>if the link way broken or not</returns>
        public override bool BreakOleLink(SWLink oleLink, string linkId)
        {
            // Breaks every link to the source, searching shapes, then inline shapes, then fields.
            // Each group is broken before the next is scanned, and the method returns true if any
            // break succeeded. The one stack is reused for all three groups because BreakLinks
            // empties it.
            if ((oleLink?.LinkInstances is null) || !oleLink.LinkInstances.Any())
                return false;

            bool bReturn = false;
            try
            {
                Stack<WWordOleLink> candidateLinkedInWord = new();
                // search for shapes first
                foreach (WO.Shape shape in NativeDocument.Shapes)
                {
                    var link = WWordOleLinkFactory.CreateInstance(shape);
                    if (link is not null && FoundMatchedLink(oleLink, linkId, link.LinkId))
                    {
                        candidateLinkedInWord.Push(link);
                    }
                    else
                    {
                        shape.ComRelease();
                    }
                }
                if (BreakLinks(candidateLinkedInWord))
                    bReturn = true;

                // then, search for inline shapes
                foreach (WO.InlineShape inlineShape in NativeDocument.InlineShapes)
                {
                    var link = WWordOleLinkFactory.CreateInstance(inlineShape);
                    if (link is not null && FoundMatchedLink(oleLink, linkId, link.LinkId))
                    {
                        candidateLinkedInWord.Push(link);
                    }
                    else
                    {
                        inlineShape.ComRelease();
                    }
                }
                if (BreakLinks(candidateLinkedInWord))
                    bReturn = true;

                // finally, search for fields.
                foreach (WO.Field field in NativeDocument.Fields)
                {
                    var link = WWordOleLinkFactory.CreateInstance(field);
                    if (link is not null && FoundMatchedLink(oleLink, linkId, link.LinkId))
                        candidateLinkedInWord.Push(link);
                    else
                        field.ComRelease();
                }
                if (BreakLinks(candidateLinkedInWord))
                    bReturn = true;
            }
            catch (COMException cex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, cex);
                using (new Utilities.EnableThemingInScope())
                {
                    iwErrorBox.Show(Common.Properties.LocalizableResources.ERROR_BREAK_LINKSOURCE,
                                    cex, ToString(), ExceptionHelper.GetCompleteStackTrace(cex));
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                using (new Utilities.EnableThemingInScope())
                {
                    iwErrorBox.Show(Common.Properties.LocalizableResources.ERROR_BREAK_LINKSOURCE,
                                    ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Given a Stack of link nodes, break them all
        /// </summary>
        /// <param name="candidates">The candidate link nodes to break</param>
        /// <returns>bool</returns>
        private bool BreakLinks(Stack<WWordOleLink> candidates)
        {
            // Pops and breaks every candidate. A failure is published, shown to the user, and does
            // not stop the rest. Each link's native object is disposed whether or not its break
            // succeeded.
            bool bReturn = false;
            while (candidates.Any())
            {
                WWordOleLink link = candidates.Pop();
                try
                {
                    link.Break();
                    bReturn = true;
                }
                catch (Exception ex)
                {
                    iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(BreakLinks));
                    using (new Utilities.EnableThemingInScope())
                    {
                        iwErrorBox.Show(Common.Properties.LocalizableResources.ERROR_BREAK_LINKSOURCE,
                                        ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                    }
                }
                link.DisposeNativeObject();
            }
            return bReturn;
        }

        /// <summary>
        /// Select an OLE object
        /// </summary>
        /// <param name="oleLink">the OLE source file</param>
        /// <param name="linkId">the id of the link to select</param>
        public override bool SelOleLinkObject(SWLink oleLink, string linkId)
        {
            // Selects the first shape, inline shape or field, searched in that order, whose LinkId
            // equals linkId ignoring case. An empty linkId falls back to the source's full name.
            // It returns true whenever a match is found, even if the selection itself fails.
            if (oleLink is null)
                return false;
            try
            {
                if (string.IsNullOrEmpty(linkId))
                {
                    linkId = oleLink.SourceFullName;
                }
                WWordOleLink link = null;
                foreach (WO.Shape shape in NativeDocument.Shapes)
                {
                    var swLink = WWordOleLinkFactory.CreateInstance(shape);
                    // This is an exact, case-insensitive LinkId comparison, unlike the
                    // FoundMatchedLink test used for updating and breaking links.
                    if (swLink != null && swLink.LinkId.Equals(linkId, StringComparison.OrdinalIgnoreCase))
                    {
                        link = swLink;
                        break;
                    }
                    else
                    {
                        shape.ComRelease();
                    }
                }

                if (link is null)
                {
                    // then, search for inline shapes
                    foreach (WO.InlineShape inlineShape in NativeDocument.InlineShapes)
                    {
                        var swLink = WWordOleLinkFactory.CreateInstance(inlineShape);
                        if (swLink != null && swLink.LinkId.Equals(linkId, StringComparison.OrdinalIgnoreCase))
                        {
                            link = swLink;
                            break;
                        }
                        else
                        {
                            inlineShape.ComRelease();
                        }
                    }
                }

                if (link is null)
                {
                    // finally, search for fields.
                    foreach (WO.Field field in NativeDocument.Fields)
                    {
                        var swLink = WWordOleLinkFactory.CreateInstance(field);
                        if (swLink != null && swLink.LinkId.Equals(linkId, StringComparison.OrdinalIgnoreCase))
                        {
                            link = swLink;
                            break;
                        }
                        else
                        {
                            field.ComRelease();
                        }
                    }
                }

                if (link != null)
                {
                    try
                    {
                        link.Select();
                    }
                    catch (Exception ex)
                    {
                        iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordDocument) + "." + nameof(SelOleLinkObject));
                        using (new Utilities.EnableThemingInScope())
                        {
                            iwErrorBox.Show(Common.Properties.LocalizableResources.IDS_SELECT_OLE_SOURCE,
                                            ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                        }
                    }
                    // The matched link's native object is disposed after the selection attempt.
                    // Non-matching objects were released during the scan.
                    link.DisposeNativeObject();
                    return true;
                }
            }
            catch (COMException cex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, cex);
                using (new Utilities.EnableThemingInScope())
                {
                    iwErrorBox.Show(Common.Properties.LocalizableResources.ERROR_SELECT_OLE_SOURCE,
                                    cex, ToString(), ExceptionHelper.GetCompleteStackTrace(cex));
                }
            }
            catch (Exception ex)
            {
                iwObjects.WProdCloudLog.PublishException(ExceptionType.Warning, ex);
                using (new Utilities.EnableThemingInScope())
                {
                    iwErrorBox.Show(Common.Properties.LocalizableResources.ERROR_SELECT_OLE_SOURCE,
                                    ex, ToString(), ExceptionHelper.GetCompleteStackTrace(ex));
                }
            }

            return false;
        }

        #endregion
        #endregion

        #region Protected ProfileView properties
        /// <summary>
        /// Protection is decided by the application wrapper from the document's full name.
        /// </summary>
        protected override bool IsInProtectedViewMode => OfficeApplication.IsFileProtected(FullName);
        #endregion

        #region Explicit Interface implementations
        /// <summary>
        /// Explicit interface members expose the native document's Path and SaveFormat directly.
        /// </summary>
        string IWWordDocument.Path => NativeDocument.Path;

        int IWWordDocument.SaveFormat => NativeDocument.SaveFormat;
        #endregion
    }
}
#pragma warning restore CA1416

/*
 * Sends the add-in's document operations to the right Office host by checking the runtime type of
 * the application object. Word calls go to WordO15Patcher. Steps specific to Excel, PowerPoint,
 * Visio or Project go to their patchers or straight to interop. The rest go through wrappers from
 * WIntegratedAppFactory and WOfficeDocumentFactory, which are disposed after each call. No state
 * is kept between calls, so each method works out the host again from the object it is given. The
 * file-type tables of the per-host patchers feed the open and save-as lists, the save-format
 * lookups and the native-type check. Most failures are logged through WProdCloudLog and turned
 * into null, false, -1 or an error box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using Microsoft.Office.Core;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.Work.Integration.Objects;
using Excel = Microsoft.Office.Interop.Excel;
using MSProject = Microsoft.Office.Interop.MSProject;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Visio = Microsoft.Office.Interop.Visio;
using Word = Microsoft.Office.Interop.Word;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// The add-in's document operations for any Office host: each call goes to the patcher of the
    /// host the application object belongs to (Word, Excel, PowerPoint, Visio, Project). What
    /// every host does alike goes through the host wrappers of the integration library; what only
    /// Word does (inserting, comparing, footers' link streams, print pages) is nothing elsewhere.
    /// </summary>
    public static class BaseOfficeAppPatcher
    {
        /// <summary>
        /// The hosts this class knows. None covers any other object, including null, and most
        /// methods then return an empty, zero or false result.
        /// </summary>
        private enum Host { None, Word, Excel, PowerPoint, Visio, Project }

        /// <summary>
        /// Maps the application object to a Host by interop type test. A type pattern never matches
        /// null, so a null application gives None.
        /// </summary>
        private static Host HostOf(object app)
        {
            switch (app)
            {
                case Word.Application _: return Host.Word;
                case Excel.Application _: return Host.Excel;
                case PowerPoint.Application _: return Host.PowerPoint;
                case Visio.Application _: return Host.Visio;
                case MSProject.Application _: return Host.Project;
                default: return Host.None;
            }
        }

        /// <summary>
        /// Callers put the wrapper in a using block so it is released after each call, and they
        /// treat a null wrapper as "no host" through ?. with a default.
        /// </summary>
        private static IWOfficeApplication Wrap(object app) => WIntegratedAppFactory.CreateOfficeApplication(app);

        /// <summary>
        /// A null document gives a null wrapper without calling the factory, so callers can write
        /// wrapped?.X ?? fallback and skip a separate null check.
        /// </summary>
        private static IWOfficeDocument WrapDocument(object app, object doc) => doc == null ? null : WOfficeDocumentFactory.CreateOfficeDocument(doc, app);

        /// <summary>The host's file types and their save formats: its own ones first (the default first), then the others it saves to.</summary>
        private static Tuple<string, int>[] FileTypes(Host host, bool nativeOnly)
        {
            // Each pair is an extension without its dot and the host's save-format number. Native
            // types come first so positions line up with the save-as list built in
            // GetDocumentSaveAsTypes and with the index lookups in GetFileSaveAsType. Concat
            // builds a new array on each call, so callers may change the result.
            switch (host)
            {
                case Host.Excel: return nativeOnly ? ExcelO15Patcher.NativeTypes : ExcelO15Patcher.NativeTypes.Concat(ExcelO15Patcher.OtherTypes).ToArray();
                case Host.PowerPoint: return nativeOnly ? PowerPointO15Patcher.NativeTypes : PowerPointO15Patcher.NativeTypes.Concat(PowerPointO15Patcher.OtherTypes).ToArray();
                case Host.Visio: return nativeOnly ? VisioO15Patcher.NativeTypes : VisioO15Patcher.NativeTypes.Concat(VisioO15Patcher.OtherTypes).ToArray();
                case Host.Project: return nativeOnly ? ProjectO15Patcher.NativeTypes : ProjectO15Patcher.NativeTypes.Concat(ProjectO15Patcher.OtherTypes).ToArray();
                case Host.Word:
                    // Word has no pair table here: its extensions come from WordO15Patcher, and
                    // the format of each is asked by its position. Only the first six count as
                    // native, so with ten extensions and nativeOnly true, indexes 0 to 5 are
                    // paired and the rest are dropped.
                    string[] extensions = WordO15Patcher.GetWordExtensions(true);
                    return extensions.Take(nativeOnly ? 6 : extensions.Length).Select((e, i) => Tuple.Create(e, WordO15Patcher.GetFileSaveAsType(i, e))).ToArray();
                // An unknown host gets an empty table, so extension lookups find nothing and
                // format lookups give -1.
                default: return new Tuple<string, int>[0];
            }
        }

        private static string ExtensionOf(string fileName)
        {
            try
            {
                // Gives the extension without its dot and in its own case. "C:\a\Report.DOCX"
                // gives "DOCX", a name with no extension gives an empty string, and null counts as
                // empty.
                return Path.GetExtension(fileName ?? string.Empty).TrimStart('.');
            }
            catch (ArgumentException)
            {
                // An ArgumentException from Path.GetExtension, such as one for invalid path
                // characters, gives an empty extension instead of an error.
                return string.Empty;
            }
        }

        private static IEnumerable<object> NativeDocuments(object app)
        {
            switch (app)
            {
                // ToList copies the COM collection first, so CloseAllFiles can close documents
                // while looping without the collection changing under it.
                case Word.Application word: return word.Documents.Cast<object>().ToList();
                case Excel.Application excel: return excel.Workbooks.Cast<object>().ToList();
                case PowerPoint.Application ppt: return ppt.Presentations.Cast<object>().ToList();
                case Visio.Application visio: return visio.Documents.Cast<object>().ToList();
                case MSProject.Application project: return project.Projects.Cast<object>().ToList();
                default: return Enumerable.Empty<object>();
            }
        }

        private static string Version(object app)
        {
            switch (app)
            {
                case Word.Application word: return word.Version;
                case Excel.Application excel: return excel.Version;
                case PowerPoint.Application ppt: return ppt.Version;
                case Visio.Application visio: return visio.Version;
                case MSProject.Application project: return project.Version;
                // An unknown host has no version, which MajorVersion turns into 0.
                default: return string.Empty;
            }
        }

        private static int MajorVersion(object app)
        {
            // Takes the text before the first dot: "16.0" gives 16. An empty or non-numeric
            // version gives 0, which is below any positive minimum in IsAddinSupported.
            return int.TryParse(Version(app).Split('.')[0], out int major) ? major : 0;
        }

        #region documents and names
        public static string GetDocumentFullName(object app, IWOptions options, object doc)
        {
            // Word needs the options for its own name lookup. Other hosts ignore them and ask the
            // document wrapper, so for those hosts a null document or a null name comes back as an
            // empty string.
            if (app is Word.Application word)
                return WordO15Patcher.GetDocumentFullName(word, options, doc);
            using (IWOfficeDocument wrapped = WrapDocument(app, doc))
                return wrapped?.GetFullName(false) ?? string.Empty;
        }

        /// <summary>The open document with this full name (protected view included), or null; errors give null.</summary>
        public static object GetOfficeObjectByFileName(object app, string fileName)
        {
            try
            {
                // The NoCatch variant lets the exception through for callers that handle it. This
                // one logs it with the file name and returns null.
                return GetOfficeObjectByFileNameNoCatch(app, fileName);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(GetOfficeObjectByFileName) + ": " + fileName);
                return null;
            }
        }

        public static object GetOfficeObjectByFileNameNoCatch(object app, string fileName)
        {
            // Word has its own lookup.
            if (app is Word.Application word)
                return WordO15Patcher.GetOfficeObjectByFileName(word, fileName);
            // An empty or null name returns null without asking the host. Otherwise the result is
            // the native COM object behind the found wrapper, or null when nothing is found.
            using (IWOfficeApplication wrapped = Wrap(app))
                return string.IsNullOrEmpty(fileName) ? null : wrapped?.GetOfficeDocument(fileName, true)?.NativeObject;
        }

        /// <summary>How many documents are open (protected view included when asked); showUI tells the user when none is.</summary>
        public static int GetDocumentCount(object app, bool includeProtectedFile, bool showUI = false)
        {
            // Word's patcher gets the message template and shows its own prompt.
            if (app is Word.Application word)
                return WordO15Patcher.GetDocumentCount(word, includeProtectedFile, showUI, LocalizableResources.IDS_NO_ACTIVE_DOCUMENT);
            // A missing wrapper counts as zero documents, so showUI still warns in that case.
            int count;
            using (IWOfficeApplication wrapped = Wrap(app))
                count = wrapped?.GetFileCount(includeProtectedFile) ?? 0;
            // The template is filled with the generic word for a document, not a host-specific
            // name.
            if (count == 0 && showUI)
                iwMessageBox.Show(string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT, LocalizableResources.IDS_DOCUMENT), LocalizableResources._WELDAVO_NORMAL,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return count;
        }

        /// <summary>The active document (that of the active protected view first), or null.</summary>
        public static object GetActiveDocument(object app)
        {
            // Any COM error while reading windows or documents is logged at debug level and gives
            // null, as does an unknown host.
            try
            {
                switch (app)
                {
                    case Word.Application word: return WordO15Patcher.GetActiveDocument(word);
                    // An active protected view window wins. Its workbook is used when it has one;
                    // otherwise ActiveWorkbook is used.
                    case Excel.Application excel: return (object)excel.ActiveProtectedViewWindow?.Workbook ?? excel.ActiveWorkbook;
                    case PowerPoint.Application ppt:
                        // PowerPoint lists its protected view windows without marking one as
                        // active, so they are scanned for the one whose Active is msoTrue.
                        // ActivePresentation is read only when at least one presentation is open.
                        return (object)ppt.ProtectedViewWindows.Cast<PowerPoint.ProtectedViewWindow>().FirstOrDefault(w => w.Active == MsoTriState.msoTrue)?.Presentation
                            ?? (ppt.Presentations.Count > 0 ? ppt.ActivePresentation : null);
                    case Visio.Application visio: return visio.ActiveDocument;
                    case MSProject.Application project: return project.ActiveProject;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("no active document: " + ex.Message);
            }
            return null;
        }

        public static bool IsActiveDocument(object app, object doc)
        {
            if (app is Word.Application word)
                return WordO15Patcher.IsActiveDocument(word, doc);
            // Compares by reference with the active document. A null document never counts as
            // active.
            return doc != null && ReferenceEquals(GetActiveDocument(app), doc);
        }

        /// <summary>The name a Save As proposes for the active document: its name without the extension.</summary>
        public static string GetActiveDocumentDefaultDescription(object app)
        {
            if (app is Word.Application word)
                return WordO15Patcher.GetActiveDocumentNameWithoutExtension(word);
            // Other hosts pass no options. "C:\docs\plan.xlsx" gives "plan", and no active
            // document gives an empty string.
            return Path.GetFileNameWithoutExtension(GetDocumentFullName(app, null, GetActiveDocument(app)) ?? string.Empty);
        }

        /// <summary>A document never saved has a name without a folder.</summary>
        public static bool IsDocumentNew(string fileName)
        {
            try
            {
                // A null or empty name, or one with no folder part such as "Presentation1", counts
                // as new. "C:\x\a.pptx" does not.
                return string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(Path.GetDirectoryName(fileName));
            }
            catch (ArgumentException)
            {
                // A name that Path rejects is treated as already saved somewhere, not as new.
                return false;
            }
        }

        /// <summary>A new document with changes, or a repository document's local copy open for editing.</summary>
        public static bool IsNewOrCheckedoutiManFile(string fullName, bool readOnly, bool saved)
        {
            // A new document counts only while it has unsaved changes. A saved file counts only
            // when it is writable and WDocumentManager recognises it as a repository document; the
            // document it returns is discarded.
            if (IsDocumentNew(fullName))
                return !saved;
            return !readOnly && WDocumentManager.IsWorkSiteDocument(fullName, out IWDocument _);
        }

        /// <summary>
        /// Returns each host's executable name without ".exe", the form that lookups of processes
        /// by name use; an unknown host gives an empty string.
        /// </summary>
        public static string GetOfficeProcessName(object app)
        {
            switch (HostOf(app))
            {
                case Host.Word: return "WINWORD";
                case Host.Excel: return "EXCEL";
                case Host.PowerPoint: return "POWERPNT";
                case Host.Visio: return "VISIO";
                case Host.Project: return "WINPROJ";
                default: return string.Empty;
            }
        }
        #endregion

        #region state
        public static bool IsApplicationVisible(object app)
        {
            // No wrapper counts as not visible.
            using (IWOfficeApplication wrapped = Wrap(app))
                return wrapped?.Visible ?? false;
        }

        /// <summary>Runs on hosts of the given version (such as 15) or later.</summary>
        public static bool IsAddinSupported(object app, int minVersion)
        {
            // Both conditions must hold. Version "15.0" with minVersion 15 gives true, "14.0"
            // gives false, and an unknown host gives false whatever its version.
            return HostOf(app) != Host.None && MajorVersion(app) >= minVersion;
        }

        /// <summary>Whether the document (the active one when null) is shown in protected view.</summary>
        public static bool IsProtectedViewActivated(object app, object doc)
        {
            // With no document, Word only checks whether any protected view window is active. With
            // a document, it asks the patcher about that document.
            if (app is Word.Application word)
                return doc == null ? word.ActiveProtectedViewWindow != null : WordO15Patcher.IsDocumentProtected(word, doc);
            // Other hosts check by full name, using the given document or else the active one.
            // With no document at all, an empty name is passed to IsFileProtected.
            using (IWOfficeApplication wrapped = Wrap(app))
                return wrapped != null && wrapped.IsFileProtected(GetDocumentFullName(app, null, doc ?? GetActiveDocument(app)));
        }

        /// <summary>False, telling the user why, when the active document is in protected view.</summary>
        public static bool IsAllowedinProtectedView(object app, string message)
        {
            // Only the active document is checked, because the document argument is null.
            if (!IsProtectedViewActivated(app, null))
                return true;
            iwMessageBox.Show(message, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        public static bool IsDocumentReadOnly(object app, object doc)
        {
            // Word's check takes only the document, not the application.
            if (app is Word.Application)
                return WordO15Patcher.IsFileReadOnly(doc);
            using (IWOfficeDocument wrapped = WrapDocument(app, doc))
                return wrapped?.IsReadOnly ?? false;
        }

        /// <summary>Whether the open file with this name is read-only; a file not open is not.</summary>
        public static bool IsFileReadOnly(object app, string filePath)
        {
            if (app is Word.Application word)
                return WordO15Patcher.IsFileReadOnly(word, filePath);
            // The document is looked up among open files by path. Both wrappers are disposed at
            // the end, in reverse order of creation.
            using (IWOfficeApplication wrapped = Wrap(app))
            using (IWOfficeDocument doc = wrapped?.GetOfficeDocument(filePath, true))
                return doc?.IsReadOnly ?? false;
        }

        /// <summary>No document, or no changes since the last save.</summary>
        public static bool IsFileSaved(object app, object doc)
        {
            if (app is Word.Application word)
                return WordO15Patcher.IsFileSaved(word, doc);
            // A null document or wrapper reports saved, so callers do not prompt to save something
            // that is not there.
            using (IWOfficeDocument wrapped = WrapDocument(app, doc))
                return wrapped?.Saved ?? true;
        }

        /// <summary>A document shown inside another program (an embedded object).</summary>
        public static bool IsEmbedded(object app, object doc)
        {
            // Without a wrapper the document is treated as not embedded.
            using (IWOfficeDocument wrapped = WrapDocument(app, doc))
                return wrapped?.IsOperatingInsideOtherContainer() ?? false;
        }

        /// <summary>Saving needs an open document outside protected view; ui tells the user why not.</summary>
        public static bool IsSaveAllowed(object app, bool ui = false)
        {
            if (app is Word.Application word)
                return WordO15Patcher.IsSaveAllowed(word, ui);
            // Protected view is read first because it decides which message is shown when saving
            // is refused.
            bool isProtected = IsProtectedViewActivated(app, null);
            // Protected view documents are left out of the count, so a host showing only a
            // protected view document has nothing it can save.
            if (GetDocumentCount(app, false) > 0 && !isProtected)
                return true;
            // When both apply, the protected view message is shown, not the no-document one.
            if (ui)
                iwMessageBox.Show(isProtected ? LocalizableResources.IDS_PROTECTEDVIEW_COMMAND : string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT_SAVE, LocalizableResources.IDS_DOCUMENT),
                    LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return false;
        }

        /// <summary>A link goes into an open, editable Word, Excel or PowerPoint document.</summary>
        public static bool CanInsertLink(object app)
        {
            Host host = HostOf(app);
            // Visio and Project never take links.
            if (host != Host.Word && host != Host.Excel && host != Host.PowerPoint)
                return false;
            // The checks run in order and stop at the first failure: there must be a document, it
            // must not be in protected view, and it must not be read-only. A null document never
            // reaches the later lookups.
            object doc = GetActiveDocument(app);
            return doc != null && !IsProtectedViewActivated(app, doc) && !IsDocumentReadOnly(app, doc);
        }

        public static string GetDocumentDefaultLinkText(object app, out bool showDefaultLinkText)
        {
            if (app is Word.Application word)
                return WordO15Patcher.GetDocumentDefaultLinkText(word, out showDefaultLinkText);
            // Other hosts give an empty text and ask for the default to be shown.
            showDefaultLinkText = true;
            return string.Empty;
        }
        #endregion

        #region file formats
        /// <summary>The extensions the host opens.</summary>
        public static void GetDocumentOpenTypes(object app, out string[] documentExtensions)
        {
            Host host = HostOf(app);
            // Word's list, asked with false, has null entries removed and duplicates dropped.
            // Other hosts use their full table minus pdf and xps, which stay save targets only;
            // that comparison is case-sensitive.
            documentExtensions = host == Host.Word
                ? WordO15Patcher.GetWordExtensions(false).Where(e => e != null).Distinct().ToArray()
                : FileTypes(host, false).Where(t => t.Item1 != "pdf" && t.Item1 != "xps").Select(t => t.Item1).ToArray();
        }

        /// <summary>
        /// The extensions the host saves to (for a mail merge, Word's documents only), and the
        /// position of the document's (the active one's) own type, which sameCollaboration tells
        /// was found.
        /// </summary>
        public static void GetDocumentSaveAsTypes(object app, object doc, bool forMailMerge, ref string[] saveAsTypes, ref int defaultSaveAsTypePos, ref bool sameCollaboration)
        {
            Host host = HostOf(app);
            // Only Word's mail merge is limited, to the first three save types. Other hosts ignore
            // forMailMerge.
            saveAsTypes = FileTypes(host, false).Select(t => t.Item1).Take(forMailMerge && host == Host.Word ? 3 : int.MaxValue).ToArray();
            // Uses the given document, or the active one when none is given.
            string ext = ExtensionOf(GetDocumentFullName(app, null, doc ?? GetActiveDocument(app)));
            // The match ignores case. With save types xlsx, xlsm, csv and a document named
            // Book.CSV, pos is 2; for Book.txt, pos is -1.
            int pos = Array.FindIndex(saveAsTypes, t => string.Equals(t, ext, StringComparison.OrdinalIgnoreCase));
            sameCollaboration = pos >= 0;
            // A miss still gives a usable position: pos -1 becomes 0, the first (default) type,
            // while sameCollaboration reports false.
            defaultSaveAsTypePos = Math.Max(pos, 0);
        }

        /// <summary>The host's save format for a document type (its position in the save-as types, else its extension); -1 when unknown.</summary>
        public static int GetFileSaveAsType(object app, int nativeTypeIndex, string nativeType, ref object fileFormat)
        {
            Host host = HostOf(app);
            int format;
            // Word works out the format by position and extension in its patcher.
            if (host == Host.Word)
                format = WordO15Patcher.GetFileSaveAsType(nativeTypeIndex, nativeType);
            else
            {
                Tuple<string, int>[] types = FileTypes(host, false);
                string ext = nativeType?.TrimStart('.');
                // An index within the table wins; otherwise the extension is matched ignoring
                // case, with a leading dot stripped. Index -1 and ".pptx" therefore look up
                // "pptx", and no match leaves type null.
                Tuple<string, int> type = nativeTypeIndex >= 0 && nativeTypeIndex < types.Length ? types[nativeTypeIndex]
                    : types.FirstOrDefault(t => string.Equals(t.Item1, ext, StringComparison.OrdinalIgnoreCase));
                format = type?.Item2 ?? -1;
            }
            // The caller always gets the boxed result through fileFormat, including -1.
            fileFormat = format;
            return format;
        }

        /// <summary>The format the document is saved in (its extension's for hosts that do not tell); -1 when unknown.</summary>
        public static int GetFileSavedFormat(object app, object doc)
        {
            if (app is Word.Application word)
                return WordO15Patcher.GetDocumentSavedFormat(word, doc);
            // Excel reports the workbook's real format, so it may differ from what the extension
            // stands for.
            if (doc is Excel.Workbook wb)
                return (int)wb.FileFormat;
            object none = null;
            // Other hosts derive the format from the extension through GetFileSaveAsType with
            // index -1. A null document gives -1.
            return doc == null ? -1 : GetFileSaveAsType(app, -1, ExtensionOf(GetDocumentFullName(app, null, doc)), ref none);
        }

        public static int GetActiveDocumentFileFormat(object app)
        {
            if (app is Word.Application word)
                return WordO15Patcher.GetActiveDocumentFileFormat(word);
            return GetFileSavedFormat(app, GetActiveDocument(app));
        }

        /// <summary>Whether the document is now saved in another format than its file's extension stands for.</summary>
        public static bool HasFormatChanged(object app, IWAddinFile wsFile)
        {
            // A null file gives a null document and so -1, which makes the result false.
            int saved = GetFileSavedFormat(app, wsFile?.Object);
            object none = null;
            int expected = GetFileSaveAsType(app, -1, ExtensionOf(wsFile?.FullName), ref none);
            // Both formats must be known. A workbook saved in a format whose number differs from
            // the one its name's extension maps to gives true; any -1 gives false.
            return saved >= 0 && expected >= 0 && saved != expected;
        }

        /// <summary>A file of a type that is not the host's own (such as a CSV workbook) is not saved back on close.</summary>
        public static bool CancelNoneNativeFileTypeSave(object app, int fileFormat, string fullName)
        {
            // Uses only the native part of the table, so extensions the host can save to but does
            // not own count as foreign.
            Tuple<string, int>[] native = FileTypes(HostOf(app), true);
            string ext = ExtensionOf(fullName);
            // A name with no extension, such as an unsaved "Book1", falls back to comparing the
            // format number with the native formats.
            bool isNative = native.Any(t => string.Equals(t.Item1, ext, StringComparison.OrdinalIgnoreCase))
                || (string.IsNullOrEmpty(ext) && native.Any(t => t.Item2 == fileFormat));
            // True means the file is foreign, so its save is cancelled.
            return !isNative;
        }
        #endregion

        #region opening, saving, closing
        /// <summary>Opens a file (read-only, for editing or in protected view): 0 when it is open, 1 when cancelled, -1 on failure.</summary>
        public static int OpenDocument(object app, string fileName, IWEnumAttemptFileOperation openType, ref bool Cancel)
        {
            // Word handles every open type itself and may set Cancel.
            if (app is Word.Application word)
                return WordO15Patcher.OpenDocument(word, fileName, openType, ref Cancel);
            // Any open type other than read-only or protected view opens the file for editing.
            bool readOnly = openType == IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY;
            bool protectedView = openType == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_OPEN_PROTECTEDMODE;
            try
            {
                using (IWOfficeApplication wrapped = Wrap(app))
                {
                    // No wrapper is a failure.
                    if (wrapped == null)
                        return -1;
                    // A file already open, normally or in protected view, counts as opened and is
                    // not opened a second time.
                    if (wrapped.IsFileOpened(fileName) || wrapped.IsFileProtected(fileName))
                        return 0;
                    switch (app)
                    {
                        case Excel.Application _:
                            // The cast expects the wrapper made for an Excel application to be a
                            // WExcelApplication. That wrapper handles the open type itself and may
                            // set Cancel. Cancelled gives 1; opened, or now open in protected
                            // view, gives 0; anything else gives -1.
                            bool opened = ((WExcelApplication)wrapped).OpenFile(fileName, openType, ref Cancel);
                            return Cancel ? 1 : opened || wrapped.IsFileProtected(fileName) ? 0 : -1;
                        case PowerPoint.Application ppt:
                            // Protected view goes through ProtectedViewWindows. Otherwise the
                            // presentation is opened with ReadOnly given as a tri-state value.
                            if (protectedView)
                                ppt.ProtectedViewWindows.Open(fileName);
                            else
                                ppt.Presentations.Open(fileName, readOnly ? MsoTriState.msoTrue : MsoTriState.msoFalse);
                            break;
                        case Visio.Application visio:
                            // Visio and Project are opened with their defaults, so the read-only
                            // and protected view choices are not passed to them.
                            visio.Documents.Open(fileName);
                            break;
                        case MSProject.Application project:
                            project.Projects.Open(fileName);
                            break;
                    }
                }
                // For PowerPoint, Visio and Project, Cancel is not changed here, so a true coming
                // in from the caller gives 1 even after the open.
                return Cancel ? 1 : 0;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(OpenDocument));
                // The error box is shown with visual styles turned on for its scope only.
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, fileName), ex);
                return -1;
            }
        }

        /// <summary>The host's open dialog, in a folder; the chosen file is opened for editing.</summary>
        public static void NativeFileOpen(object app, string folder)
        {
            // The dialog only offers extensions this host opens.
            GetDocumentOpenTypes(app, out string[] extensions);
            // The filter is an empty description, a bar, then the patterns joined by semicolons:
            // extensions xlsx and xls give "|*.xlsx;*.xls".
            using (var dialog = new OpenFileDialog { InitialDirectory = folder, Filter = "|" + string.Join(";", extensions.Select(e => "*." + e)) })
            {
                // Cancelling the dialog does nothing.
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
                bool cancel = false;
                // The result is not checked here; OpenDocument already logs failures and shows
                // their error box.
                OpenDocument(app, dialog.FileName, IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT, ref cancel);
            }
        }

        /// <summary>Saves the file's document where it is; Cancel is set when it is still unsaved after.</summary>
        public static bool SavingDocument(object app, IWAddinFile file, ref bool Cancel)
        {
            // A null file gives a null document. No case then matches, and ret stays false.
            object doc = file?.Object;
            bool ret = false;
            try
            {
                switch (app)
                {
                    case Word.Application word:
                        ret = WordO15Patcher.SavingDocument(word, doc);
                        break;
                    // Each host saves only when the document has that host's type. A mismatch
                    // matches no case and returns false.
                    case Excel.Application _ when doc is Excel.Workbook wb:
                        wb.Save();
                        ret = true;
                        break;
                    case PowerPoint.Application _ when doc is PowerPoint.Presentation pres:
                        pres.Save();
                        ret = true;
                        break;
                    case Visio.Application _ when doc is Visio.Document drawing:
                        drawing.Save();
                        ret = true;
                        break;
                    case MSProject.Application project when doc is MSProject.Project pj:
                        // The project is opened by its full name before FileSave, which works on
                        // the active project, so that this project is the one saved.
                        project.Projects.Open(pj.FullName);
                        project.FileSave();
                        ret = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the saved-state check below still runs.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(SavingDocument));
            }
            // Cancel is set whenever the document still reports unsaved changes, whether or not
            // the save threw. It is never reset to false here.
            if (doc != null && !IsFileSaved(app, doc))
                Cancel = true;
            return ret;
        }

        /// <summary>
        /// Saves the document (the active one when null) as a file of the given save format
        /// (-1: its own, else fileFormat when that is one); true when it saved and the file exists after.
        /// </summary>
        public static bool SaveDocumentWatchFormatInstalled(object app, object doc, string newFileName, int fileSaveAsType, object fileFormat)
        {
            // A negative save type falls back to fileFormat when that holds a boxed int: (-1, 51)
            // becomes 51, while (-1, null) stays -1.
            if (fileSaveAsType < 0 && fileFormat is int format)
                fileSaveAsType = format;
            // Word gets the resolved save type. The active-document fallback below applies only to
            // the other hosts.
            if (app is Word.Application word)
                return WordO15Patcher.SaveWordDocumentWatchFormatInstalled(word, doc, newFileName, fileSaveAsType);
            doc = doc ?? GetActiveDocument(app);
            try
            {
                // The target folder is created before the host's SaveAs, so saving into a folder
                // that does not exist yet does not fail.
                FileUtil.EnsureDirectoryExists(newFileName, true);
                switch (app)
                {
                    case Excel.Application _ when doc is Excel.Workbook wb: ExcelO15Patcher.SaveAs(wb, newFileName, fileSaveAsType); break;
                    case PowerPoint.Application _ when doc is PowerPoint.Presentation pres: PowerPointO15Patcher.SaveAs(pres, newFileName, fileSaveAsType); break;
                    // Visio and Project are not given the save type.
                    case Visio.Application _ when doc is Visio.Document drawing: VisioO15Patcher.SaveAs(drawing, newFileName); break;
                    case MSProject.Application project when doc is MSProject.Project pj: ProjectO15Patcher.SaveAs(project, pj, newFileName); break;
                    // A document of the wrong type or an unknown host returns false without an
                    // error box.
                    default: return false;
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(SaveDocumentWatchFormatInstalled));
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCSAVE, newFileName), ex);
                return false;
            }
            // Success is judged by the file being on disk afterwards, not by SaveAs returning.
            return FileUtil.FileExists(newFileName) == 1;
        }

        /// <summary>Exports the document (the active one when null) as PDF or XPS to the options' output file.</summary>
        public static bool SaveAsFixedFormatDocument(object app, object doc, IExportAsFixedFormatParams exportParameters)
        {
            doc = doc ?? GetActiveDocument(app);
            // Both a document and a non-empty output name are required before any host is called.
            if (doc == null || string.IsNullOrEmpty(exportParameters?.OutputFileName))
                return false;
            try
            {
                switch (app)
                {
                    // Each host's exporter decides the result. A document of the wrong type falls
                    // through to false.
                    case Word.Application word: return WordO15Patcher.SaveAsFixedFormat(word, doc, exportParameters);
                    case Excel.Application _ when doc is Excel.Workbook wb: return ExcelO15Patcher.SaveAsFixedFormat(wb, exportParameters);
                    case PowerPoint.Application _ when doc is PowerPoint.Presentation pres: return PowerPointO15Patcher.SaveAsFixedFormat(pres, exportParameters);
                    case Visio.Application _ when doc is Visio.Document drawing: return VisioO15Patcher.SaveAsFixedFormat(drawing, exportParameters);
                    case MSProject.Application project when doc is MSProject.Project pj: return ProjectO15Patcher.SaveAsFixedFormat(project, pj, exportParameters);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(SaveAsFixedFormatDocument));
                using (new EnableThemingInScope(true))
                    iwErrorBox.Show(LocalizableResources.IDS_CANNOT_SAVE_PDF, ex);
            }
            return false;
        }

        /// <summary>The host's PDF/XPS options UI (Word's control, PowerPoint's form); null for other hosts.</summary>
        public static IExportOptionsControl GetExportOptionsControl(object app)
        {
            switch (app)
            {
                case Word.Application _: return WordO15Patcher.GetWordExportOptionsControl();
                // The form gets the active presentation, or null when there is no active document
                // or it is not a presentation.
                case PowerPoint.Application _: return new PPOptionsForm { Doc2Convert = GetActiveDocument(app) as PowerPoint.Presentation };
                default: return null;
            }
        }

        public static bool RemoveFromFileMRU(object app, string fileName, bool deleteLocal)
        {
            if (app is Word.Application word)
            {
                // For Word, only the list removal decides the result. The local file is deleted
                // only when deleteLocal is set and FileExists reports 1.
                bool removed = WordO15Patcher.RemoveFromFileMRU(word, fileName);
                if (deleteLocal && FileUtil.FileExists(fileName) == 1)
                    FileUtil.DeleteFile(fileName);
                return removed;
            }
            using (IWOfficeApplication wrapped = Wrap(app))
                return wrapped?.RemoveFromFileMRU(fileName, deleteLocal) ?? false;
        }

        /// <summary>Closes every open document, saving their changes (on the host's shutdown).</summary>
        public static void CloseAllFiles(object app)
        {
            // Project closes its files through its own patcher.
            if (app is MSProject.Application project)
            {
                ProjectO15Patcher.CloseAllFiles(project);
                return;
            }
            // Each document from the copied list is wrapped and closed with false, in the meaning
            // the wrapper's Close gives that argument.
            foreach (object doc in NativeDocuments(app))
            {
                using (IWOfficeDocument wrapped = WrapDocument(app, doc))
                    wrapped?.Close(false);
            }
        }

        /// <summary>The host's compare action that plug-ins are told about (Word, PowerPoint); null for the other hosts.</summary>
        public static object CompareSupportedAction(object app)
        {
            switch (app)
            {
                // The global:: prefix makes weldaVo resolve from the root namespace, not as
                // Com.weldaVo, which the enclosing namespace would find first.
                case Word.Application _: return global::weldaVo.Work.Tools.WordPlugInHost.SupportedActions.Compare;
                case PowerPoint.Application _: return global::weldaVo.Work.Tools.PowerPointPlugInHost.SupportedActions.Compare;
                default: return null;
            }
        }

        /// <summary>Hides the source documents Word shows beside a compare's result.</summary>
        public static void CloseCompareSourceDocuments(object app)
        {
            // The as-cast gives null for anything that is not a Word document, so other hosts do
            // nothing.
            Word.Window window = (GetActiveDocument(app) as Word.Document)?.ActiveWindow;
            // The window is written only when source documents are showing.
            if (window != null && window.ShowSourceDocuments != Word.WdShowSourceDocuments.wdShowSourceDocumentsNone)
                window.ShowSourceDocuments = Word.WdShowSourceDocuments.wdShowSourceDocumentsNone;
        }

        /// <summary>Ends PowerPoint's review of merged presentations.</summary>
        public static void OnEndReview(object app)
        {
            if (app is PowerPoint.Application ppt)
                PowerPointO15Patcher.OnEndReview(ppt);
        }
        #endregion

        #region Word's document content
        public static bool UpdateWindowCaption(object app, object doc, string fileName, string caption, bool bClose)
        {
            // Only Word, and only when not closing; the && stops before the patcher is called
            // otherwise.
            return !bClose && app is Word.Application word && WordO15Patcher.UpdateWindowCaption(word, doc, fileName, caption);
        }

        public static string BuildweldaVoStream(object app, object doc, string fileName, string oldStream)
        {
            // Other hosts, or an empty old stream, get the old stream back unchanged.
            return app is Word.Application word && !string.IsNullOrEmpty(oldStream) ? WordO15Patcher.BuildweldaVoStream(word, doc, fileName, oldStream) : oldStream;
        }

        public static bool ReplaceSelectedContents(object app, string clauses)
        {
            // Other hosts give false.
            return app is Word.Application word && WordO15Patcher.ReplaceSelectedContents(word, clauses);
        }

        public static int GetTotalPrintedPages(object app, object doc)
        {
            // Other hosts report no pages.
            return app is Word.Application word ? WordO15Patcher.GetTotalPrintedPages(word, doc) : 0;
        }

        public static string GetWMailFileProperties(object app, object doc, string matchingEmail)
        {
            return app is Word.Application word ? WordO15Patcher.GetWMailFileProperties(word, doc, matchingEmail) : string.Empty;
        }

        public static string RemoveWMailFileProperties(object app, object doc, string matchingEmail)
        {
            return app is Word.Application word ? WordO15Patcher.RemoveWMailFileProperties(word, doc, matchingEmail) : string.Empty;
        }

        /// <summary>
        /// Works on a custom XML part collection directly, so it applies to any host's document.
        /// </summary>
        public static string GetWMailFileProperties(CustomXMLParts parts, string matchingEmail) => WOfficeDocument.GetWMailFileProperties(parts, matchingEmail);

        public static string RemoveWMailFileProperties(CustomXMLParts parts, string matchingEmail) => WOfficeDocument.RemoveWMailFileProperties(parts, matchingEmail);

        public static bool InsertFile(object app, IWAddinFile wsFile, IWEnumAttemptFileOperation operation)
        {
            // Inserting is Word-only; other hosts give false.
            return app is Word.Application word && WordO15Patcher.InsertFile(word, wsFile, operation);
        }

        public static bool InsertPicture(object app, IWAddinFile wsFile, IWEnumAttemptFileOperation operation)
        {
            return app is Word.Application word && WordO15Patcher.InsertPicture(word, wsFile, operation);
        }

        public static bool InsertHyperLink(object app, IWAddinCommandRaiseEventExtension raiseEventExtension, IWAddinFile wsFile, IWEnumAttemptFileOperation operation)
        {
            return app is Word.Application word && WordO15Patcher.InsertHyperLink(word, wsFile, operation);
        }

        /// <summary>Word's compare gives the result document; PowerPoint merges the revised file into the original, which it gives.</summary>
        public static object CompareDocument(object app, IWAddinCommandRaiseEventExtension raiseEventExtension, IWAddinCompareOptions options)
        {
            if (app is Word.Application word)
                return WordO15Patcher.CompareDocument(word, raiseEventExtension, options);
            // PowerPoint needs both documents. The as-cast below gives null when the wrapper is
            // not a PowerPoint wrapper.
            if (app is PowerPoint.Application ppt && options?.OriginalDocument != null && options.RevisedDocument != null)
            {
                using (var wrapped = Wrap(app) as WPowerPointApplication)
                {
                    string original = options.OriginalDocument.FullName, revised = options.RevisedDocument.FullName;
                    // Compare runs only after CanCompare agrees. The result is the original
                    // presentation found again by its name, or null when that lookup fails.
                    if (wrapped != null && wrapped.CanCompare(original, revised) && wrapped.Compare(original, revised))
                        return GetOfficeObjectByFileName(ppt, original);
                }
            }
            // Any other host, or any failed step, gives null.
            return null;
        }

        public static object CombineDocument(object app, IWAddinCommandRaiseEventExtension raiseEventExtension, IWAddinCompareOptions options)
        {
            // Combining is Word-only.
            return app is Word.Application word ? WordO15Patcher.CombineDocument(word, raiseEventExtension, options) : null;
        }

        public static bool CompareMergeDocument(object app, IWAddinCommandRaiseEventExtension raiseEventExtension, IWAddinFile wsFile, IWEnumAttemptFileOperation operation)
        {
            return app is Word.Application word && WordO15Patcher.CompareMergeDocument(word, raiseEventExtension, wsFile, operation);
        }
        #endregion

        #region windows and registry
        /// <summary>The caption and process of the window in front.</summary>
        public static void GetActiveWindowInfo(out string caption, out int processId)
        {
            caption = NativeMethods.GetForegroundWindowCaption(out processId);
        }

        /// <summary>Brings the host's window to the front, unless the window in front is one of the given (dialog) captions.</summary>
        public static void BringOfficeWindowToFront(object app, string[] captionsToCheck = null)
        {
            GetActiveWindowInfo(out string caption, out int _);
            // The check is a case-sensitive substring match, and empty entries are skipped. When a
            // listed dialog is in front, the host is left behind it.
            if (captionsToCheck != null && captionsToCheck.Any(c => !string.IsNullOrEmpty(c) && caption.Contains(c)))
                return;
            using (IWOfficeApplication wrapped = Wrap(app))
            {
                IntPtr hWnd = wrapped?.GetActiveWindowHandle() ?? IntPtr.Zero;
                // A host without an active window handle is not brought forward.
                if (hWnd == IntPtr.Zero)
                    return;
                // The process id of the window's owner is looked up first, because foreground
                // permission is granted to a process.
                VelveMexNativeMethods.GetWindowThreadProcessId(hWnd, out uint processId);
                // The owning process is allowed to take the foreground before its window is
                // brought forward.
                VelveMexNativeMethods.AllowSetForegroundWindow(processId);
                VelveMexNativeMethods.SetForegroundWindow(hWnd);
            }
        }

        /// <summary>Puts the host's add-in on Office's list of add-ins never to disable for being slow (HKCU Resiliency).</summary>
        public static void AddDoNotDisableLlst(object app)
        {
            string[] names;
            // names[0] is the host's registry folder and names[1] goes into the add-in's value
            // name. They differ only for Project ("MS Project" and "Project").
            switch (HostOf(app))
            {
                case Host.Word: names = new[] { "Word", "Word" }; break;
                case Host.Excel: names = new[] { "Excel", "Excel" }; break;
                case Host.PowerPoint: names = new[] { "PowerPoint", "PowerPoint" }; break;
                case Host.Visio: names = new[] { "Visio", "Visio" }; break;
                case Host.Project: names = new[] { "MS Project", "Project" }; break;
                default: return;
            }
            try
            {
                // Excel with version "16.0" gives
                // Software\Microsoft\Office\16.0\Excel\Resiliency\DoNotDisableAddinList, and the
                // value weldaVo.ExcelVstoAddIn.15 is set to 1.
                string key = $@"Software\Microsoft\Office\{MajorVersion(app)}.0\{names[0]}\Resiliency\DoNotDisableAddinList";
                // CreateSubKey opens the key or creates it when missing, so running this twice
                // only rewrites the same value.
                using (IfVelveMexRegistryKey list = VelveMexRegistry.CurrentUser.Invoke().CreateSubKey(key))
                    list?.SetValue($"weldaVo.{names[1]}VstoAddIn.15", 1);
            }
            catch (Exception ex)
            {
                // A registry failure is logged as a warning and not shown to the user.
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(AddDoNotDisableLlst));
            }
        }
        #endregion
    }
}

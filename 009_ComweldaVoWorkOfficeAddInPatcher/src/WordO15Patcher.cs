/*
 * Static helpers that drive Word through its interop object model on behalf of an add-in. They
 * find documents by being active, by full name or by protected view window. They derive a name for
 * a new document from its first paragraph and count printed pages from a print-range string such
 * as "1,3-5,p2s1". They also save, copy, open, reopen, upgrade, export, insert, link, compare and
 * merge documents, and set window captions and the recent-file list. The methods share only the
 * static missing value and call one another. Most start by checking GetDocumentCount and then get
 * a document from GetActiveDocument or a name lookup. Each COM object a method fetches for itself
 * is handed to ComUtil.ComRelease when done, while matched objects are returned to the caller
 * unreleased.
 */
using Com.weldaVo.iwAddinObjects;
using Com.weldaVo.IWAddinInterfaces;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Word = Microsoft.Office.Interop.Word;
using Info = System.Runtime.InteropServices.ComTypes.IPersistFile;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    internal static partial class WordO15Patcher
    {
        /// <summary>
        /// Plays two parts below: it is the "pdf" slot in the save-time extension array, and it is
        /// the value compared with Document.CompatibilityMode and passed as the last SaveAs2
        /// argument in CompatibleModeMatched, SaveWordDocumentWatchFormatInstalled and
        /// UpgradeDocument, so changing it changes all of those paths at once.
        /// </summary>
        private const int WORD2007SAVEFORMATINDEX_PDF = 15;
        /// <summary>
        /// Length of the extension array built for saving, so indexes 0 to 15 are valid there and
        /// the PDF slot is the highest one.
        /// </summary>
        private const int NUMBER_OF_WORD_FORMATS = 16;

        //Word file formats
        private const int WORD2007SAVEFORMATINDEX_DOCX = 0;
        private const int WORD2007SAVEFORMATINDEX_DOCM = 1;
        private const int WORD2007SAVEFORMATINDEX_972003DOC = 2;
        private const int WORD2007SAVEFORMATINDEX_DOTX = 3;
        private const int WORD2007SAVEFORMATINDEX_DOTM = 4;
        private const int WORD2007SAVEFORMATINDEX_972003DOT = 5;
        private const int WORD2007SAVEFORMATINDEX_SINGLEFILEWEB = 6;
        private const int WORD2007SAVEFORMATINDEX_HTML = 7;
        private const int WORD2007SAVEFORMATINDEX_FILTEREDHTML = 8;
        private const int WORD2007SAVEFORMATINDEX_RTF = 9;
        private const int WORD2007SAVEFORMATINDEX_TEXT = 10;
        private const int WORD2007SAVEFORMATINDEX_WORDXML = 11;
        private const int WORD2007SAVEFORMATINDEX_WORD2003XML = 12;
        /// <summary>
        /// The 2016 indexes carry on after the 2007 ones; GetWordExtensions fills index 13 with the
        /// docx extension again and index 14 with odt.
        /// </summary>
        private const int WORD2016SAVEFORMATINDEX_WORDSTRICTOPENXML = 13;
        private const int WORD2016SAVEFORMATINDEX_OPENDOC_TEXT = 14;

        //Word extensions
        private const string WORD2007EXTENSION_DOCX = "docx";
        private const string WORD2007EXTENSION_DOCM = "docm";
        private const string WORD2007EXTENSION_972003DOC = "doc";
        private const string WORD2007EXTENSION_DOTX = "dotx";
        private const string WORD2007EXTENSION_DOTM = "dotm";
        private const string WORD2007EXTENSION_972003DOT = "dot";
        private const string WORD2007EXTENSION_SINGLEFILEWEB = "mhtml";
        private const string WORD2007EXTENSION_HTML = "html";
        /// <summary>
        /// HTML and filtered HTML share "html", and both XML formats share "xml", so one extension
        /// can map back to more than one format index.
        /// </summary>
        private const string WORD2007EXTENSION_FILTEREDHTML = "html";
        private const string WORD2007EXTENSION_RTF = "rtf";
        private const string WORD2007EXTENSION_TEXT = "txt";
        private const string WORD2007EXTENSION_WORDXML = "xml";
        private const string WORD2007EXTENSION_WORD2003XML = "xml";
        /// <summary>
        /// Used only for the save array's PDF slot and for matching an output file's extension in
        /// ConvertWORDDocument, as is the XPS value below.
        /// </summary>
        private const string WORD2007EXTENSION_PDF = "pdf";
        private const string WORD2007EXTENSION_XPS = "xps";
        private const string WORD2007EXTENSION_ODT = "odt";

        /// <summary>
        /// The unchecked cast lets the HRESULT, which is above int.MaxValue, be stored as a
        /// negative int so it can be compared with COMException.ErrorCode in OpenDocument,
        /// InsertFile and InsertHyperLink, where it selects the missing-converter message.
        /// </summary>
        private const int ERR_COMMAND_FAILED = unchecked((int)0x800A1066);
        private const string WORD_WINDOW_CLASS_NAME = "OpusApp";
        /// <summary>
        /// Passed by ref for every optional COM argument that is left out; several methods declare
        /// a local named missing that hides this field inside their bodies.
        /// </summary>
        private static object missing = Type.Missing;

        #region Common methods

        /// <summary>
        /// Get the active document full name.
        /// </summary>
        /// <param name="wdApp">Word Application object.</param>
        /// <param name="e">A <see cref="IWOptions"/> object that provides 
        /// miscellaneous attributes associated with the object being saved.</param>
        /// <param name="isReadOnly">A flag indicating whether the document is read-only, as a Boolean.</param>
        /// <param name="fileObject">A instance of the document.</param>
        /// <returns>The full name of the active document, as a String.</returns>
        internal static String GetActiveDocumentFullName(Word.Application wdApp, IWOptions e, out bool isReadOnly, out object fileObject)
        {
            // Returns the saved full name of the active document, or, for a new or missing-on-disk
            // document, a short title built from its first paragraph or from its default name;
            // with no documents it returns an empty string and both out values stay at their
            // defaults.
            Log.TraceEnter();
            String docFullName = String.Empty;
            fileObject = null;
            isReadOnly = false;
            // The count includes protected view windows, so a lone protected view window passes
            // this check even though GetActiveDocument can still return null.
            if (GetDocumentCount(wdApp, true, false, string.Empty) > 0)
            {
                Word.Document activeDoc = GetActiveDocument(wdApp);
                if (activeDoc == null)
                {
                    Log.TraceExit(docFullName + "; no active document");
                    return docFullName;
                }
                #region Try to determin the file name when the file is not saved yet
                try
                {
                    // fileObject is the same reference as activeDoc and is set before any property
                    // is read, so it is filled even when a later read throws and is caught below.
                    fileObject = activeDoc;
                    docFullName = activeDoc.FullName;
                    isReadOnly = activeDoc.ReadOnly;
                    if (string.IsNullOrEmpty(docFullName))
                    {
                        // A document without a full name gets the localized blank-document name,
                        // so the fallback loop further down always has text to work on.
                        docFullName = LocalizableResources.IDS_BLANK_DOCUMENT_NAME;
                    }
                    // The document counts as new when it has no folder path or when FileExists
                    // reports 0 for the name, for example a file deleted from disk after it was
                    // opened.
                    if (string.IsNullOrEmpty(activeDoc.Path) ||
                        FileUtil.FileExists(docFullName) == 0)
                    {
                        // means the document is new, try to get the name from the first line.
                        string sFirstLine = SysWorkFolder.DocumentRoot;
                        Word.Paragraphs xp = activeDoc.Paragraphs;
                        if (xp != null)
                        {
                            if (xp.Count > 0)
                            {
                                Word.Paragraph p = xp[1];
                                if (p != null)
                                {
                                    Word.Range r = p.Range;
                                    if (r != null)
                                    {
                                        string strPara = string.Empty;
                                        try
                                        {
                                            strPara = r.Text.Trim();
                                            int k = 0;
                                            // Scans the first paragraph until the first character
                                            // that is not a letter, digit, space, parenthesis,
                                            // bracket, brace or apostrophe, and never past 220
                                            // minus the length of the document root path; for
                                            // "Memo: Q3 plan" the scan stops at the colon with k =
                                            // 4.
                                            for (k = 0; k < strPara.Length && k < 220 - sFirstLine.Length; k++)
                                            {
                                                if (' ' != strPara[k] &&
                                                    '(' != strPara[k] &&
                                                    ')' != strPara[k] &&
                                                    '[' != strPara[k] &&
                                                    ']' != strPara[k] &&
                                                    '{' != strPara[k] &&
                                                    '}' != strPara[k] &&
                                                    '\'' != strPara[k] &&
                                                    !Char.IsLetterOrDigit(strPara, k))
                                                {
                                                    break;
                                                }
                                            }
                                            // Keeps only the accepted prefix and trims trailing
                                            // spaces, so "Memo: Q3 plan" becomes "Memo"; when the
                                            // very first character is rejected, k is 0 and the
                                            // result is empty, which leads to the fallback below.
                                            strPara = strPara.Substring(0, k).Trim();
                                        }
                                        catch { }
                                        // to workaround the <space>\n which IWLinkFileName does not substitute with \n
                                        if (string.IsNullOrEmpty(strPara))
                                        {
                                            // Fallback when the paragraph yields nothing: rebuilds
                                            // a title from docFullName. Spaces are skipped, the
                                            // first non-letter stops the walk, and reaching index
                                            // 3 on a letter keeps the first three characters. For
                                            // "Document1" this keeps "Doc", stops at '1' with j =
                                            // 8, and the append below gives "Doc1".
                                            int iLen = docFullName.Length;
                                            try
                                            {
                                                int j = 0;
                                                for (j = 0; j < iLen; j++)
                                                {
                                                    if (' ' != docFullName[j])
                                                    {
                                                        if (!Char.IsLetter(docFullName, j))
                                                        {
                                                            break;
                                                        }
                                                        if (j == 3)
                                                        {
                                                            strPara = docFullName.Substring(0, j);
                                                        }
                                                    }
                                                }
                                                // Appends everything from the stop index on; a name
                                                // made only of letters, such as "Memo", ends with j
                                                // equal to its length and yields "Mem", while a name
                                                // of three letters or fewer yields an empty string.
                                                strPara = strPara + docFullName.Substring(j, iLen - j);
                                            }
                                            catch
                                            {
                                                // Any failure while building the title falls back to
                                                // the full name unchanged.
                                                strPara = docFullName;
                                            }
                                        }
                                        // From here on the return value for a new document is a
                                        // bare title, not a path, and callers such as
                                        // GetDocumentFullName pass it on as the document's name.
                                        docFullName = strPara;
                                    }
                                }
                            }
                        }
                    }
                    ComUtil.ComRelease(activeDoc);
                }
                catch (Exception ex)
                {
                    // Errors are published and swallowed; the method returns whatever docFullName
                    // held when the failure happened, which may be the real full name or the
                    // localized blank name.
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                }
                #endregion
            }
            Log.TraceExit("return : " + docFullName);
            return docFullName;
        }

        /// <summary>
        /// Determines if the active document is in compabitlity mode.
        /// </summary>
        /// <returns>true if backward compatible mode, false if native mode</returns>
        private static bool IsCompatibilityMode(Word.Application wdApp, IWAddinFile currentFile)
        {
            // Prefers the COM object carried by the add-in file; when it has none, the document is
            // looked up by full name, which also searches protected view windows and turns any
            // lookup error into null.
            var currentDoc = currentFile?.Object as Word.Document;
            if (currentDoc == null)
            {
                currentDoc = GetOfficeObjectByFileNameTryCatch(wdApp, currentFile?.FullName) as Word.Document;
            }
            if (currentDoc == null)
            {
                return false;
            }
            // Only the 2003, 2007 and 2010 compatibility modes count as compatibility mode; any
            // other value, including the current native mode, returns false, and UpgradeDocument
            // uses this as its first gate.
            WdCompatibilityMode compatibilityMode = (WdCompatibilityMode)currentDoc.CompatibilityMode;
            if (compatibilityMode == WdCompatibilityMode.wdWord2003
                || compatibilityMode == WdCompatibilityMode.wdWord2007
                || compatibilityMode == WdCompatibilityMode.wdWord2010)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get the name of the active document.
        /// </summary>
        /// <param name="wordApplication">A <see cref="Microsoft.Office.Interop.Word.Application"/> object.</param>
        /// <returns>A <see cref="System.String"/> containing the name of the active document
        /// or a <see cref="System.String"/> <see cref="System.String.Empty"/>" if no documents are
        /// loaded.</returns>
        public static String GetActiveDocumentName(Word.Application wordApplication)
        {
            Log.TraceEnter();
            String strName = String.Empty;
            Word.Document document = null;
            try
            {
                document = GetActiveDocument(wordApplication);
                // Yields null, not the initial empty string, when there is no active document; the
                // empty string survives only if GetActiveDocument throws.
                strName = document == null ? null : document.Name;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetActiveDocumentName");
            }
            finally
            {
                // Runs even after an exception, so the document reference fetched here is always
                // released.
                ComUtil.ComRelease(document);
            }
            Log.TraceExit();
            return strName;
        }

        /// <summary>
        /// Get the full name of the active document untill it is saved.
        /// </summary>
        /// <param name="wdApp">A <see cref="Word.Application"/> object.</param>
        /// <returns>A <see cref="string"/> indicating the name of the active document</returns>
        internal static String GetActiveDocumentNameWithoutExtension(Word.Application wdApp)
        {
            Log.TraceEnter();
            // Stays null when there are no documents, when there is no active document or when an
            // error is caught, so callers must handle a null result.
            String docNameWithoutExtension = null;
            try
            {
                if (GetDocumentCount(wdApp, true, false, string.Empty) > 0)
                {
                    Word.Document doc = GetActiveDocument(wdApp);
                    if (doc != null)
                    {
                        // A document with a folder path has been saved, so its Name, extension
                        // included, is used and the extension is cut off below.
                        if (!string.IsNullOrEmpty(doc.Path))
                        {
                            docNameWithoutExtension = doc.Name;
                        }
                        else
                        {
                            // means the document is new, try to get the name from the first line.
                            string name = "";
                            Word.Paragraphs paras = doc.Paragraphs;
                            if (paras != null)
                            {
                                if (paras.Count > 0)
                                {
                                    Word.Paragraph para = paras[1];
                                    if (para != null)
                                    {
                                        Word.Range paraRange = para.Range;
                                        if (paraRange != null)
                                        {
                                            // Takes the first run of word characters and spaces in
                                            // the first paragraph; "Draft Letter - v2" gives
                                            // "Draft Letter " before Trim and "Draft Letter" after
                                            // it.
                                            name = Regex.Match(paraRange.Text, @"[\w\d ]+").Value.Trim();
                                        }
                                    }
                                }
                            }
                            // An empty first paragraph, or one that starts with a run of
                            // punctuation only, falls back to the default name Word gave the
                            // document.
                            if (name.Length > 0)
                            {
                                docNameWithoutExtension = name;
                            }
                            else
                            {
                                docNameWithoutExtension = doc.Name;
                            }
                        }
                        // Cuts at the last dot only when the dot is not the first character, so
                        // "Report.v2.docx" becomes "Report.v2" and ".docx" is kept whole.
                        int extIndex = docNameWithoutExtension.LastIndexOf(".");
                        if (extIndex > 0)
                        {
                            docNameWithoutExtension = docNameWithoutExtension.Substring(0, extIndex);
                        }
                        ComUtil.ComRelease(doc);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetActiveDocumentNameWithoutExtension");
            }
            Log.TraceExit();
            return docNameWithoutExtension;
        }

        /// <summary>
        /// Returns the value that indicates the document format.
        /// </summary>
        /// <param name="wdApp">A <see cref="Word.Application"/> object.</param>
        /// <returns>The value that indicates the document format.</returns>
        internal static int GetActiveDocumentFileFormat(Word.Application wdApp)
        {
            // A null active document is passed straight on; GetDocumentSavedFormat then returns
            // -1, as it also does when no documents are open.
            Word.Document wdActiveDoc = GetActiveDocument(wdApp);
            int nFormat = GetDocumentSavedFormat(wdApp, wdActiveDoc);
            ComUtil.ComRelease(wdActiveDoc);
            return nFormat;
        }

        /// <summary>
        /// Get the available pages to print.
        /// </summary>
        /// <param name="pageNum">The page number of the print range.</param>
        /// <param name="TotalPages">The total pages.</param>
        /// <param name="pageFrom">Indicates which range defined to print.</param>
        /// <returns>The available pages to print.</returns>
        private static int GetAvailablePages(Word.Application wdApp, int pageNum, int TotalPages, int pageFrom, int sectionNum)
        {
            // Clamps a requested page number against the page numbering of one section. It returns
            // a page number, not a count, and 0 when the number is out of range in the mode used;
            // callers then pass it as both ends of GetRealPrintedPages to count 0 or 1 pages by
            // parity.
            Log.TraceEnter();
            //the min pages which had been printed.
            int pagesPrinted = 0;

            int startNumber = 0;
            // Section 0 is treated as section 1, which is what GetPrintPageFrom passes for an
            // unsectioned start page.
            if (sectionNum == 0)
            {
                sectionNum = 1;
            }
            Word.Document activeDoc = GetActiveDocument(wdApp);
            if (activeDoc == null)
            {
                Log.TraceExit("0; it is not a Word document");
                return 0;
            }
            // The starting number is read from the section's primary footer only when the document
            // is unprotected; a protected document keeps 0, which becomes 1 just below.
            if (activeDoc.ProtectionType == WdProtectionType.wdNoProtection)
            {
                //The start page number
                startNumber = activeDoc.Sections[sectionNum].Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].PageNumbers.StartingNumber;
            }
            // A starting number of 0 means the numbering continues, so the first page is treated
            // as page 1.
            if (startNumber == 0)
            {
                startNumber = 1;
            }

            //check the related print pages.
            switch (pageFrom)
            {
                // The valid numbers run from startNumber to TotalPages + startNumber - 1, and
                // TotalPages is the page count of the whole document. With 10 pages numbered from
                // 5 the range is 5 to 14, and mode 0 returns pageNum inside it and 0 outside it,
                // so 20 gives 0.
                case 0:
                    if (pageNum >= startNumber && pageNum <= TotalPages + startNumber - 1)
                    {
                        pagesPrinted = pageNum;
                    }
                    break;
                // Mode 1 is used for the start of a range: an out-of-range number snaps to the
                // first page number, so with 10 pages from 5 a request for 20 gives 5.
                case 1:
                    if (pageNum >= startNumber && pageNum <= TotalPages + startNumber - 1)
                    {
                        pagesPrinted = pageNum;
                    }
                    else
                    {
                        pagesPrinted = startNumber;
                    }
                    break;
                // Any other mode, used for the end of a range, gives 0 below the first number and
                // the last page number above it; with 10 pages from 5, a request for 20 gives 14
                // and a request for 3 gives 0.
                default:
                    if (pageNum >= startNumber)
                    {
                        if (pageNum > (TotalPages + startNumber - 1))
                        {
                            pagesPrinted = TotalPages + startNumber - 1;
                        }
                        else
                        {
                            pagesPrinted = pageNum;
                        }
                    }
                    break;
            }
            ComUtil.ComRelease(activeDoc);
            Log.TraceExit(string.Format("return : {0}", pagesPrinted));
            return pagesPrinted;
        }

        /// <summary>
        /// Gets the count of opened documents
        /// </summary>
        /// <param name="wdApp">Word application instance</param>
        /// <param name="includeProtectedFile">Flag that indicates whether we need to calculate in-proctected mode open files or not.</param>
        /// <param name="showUI">Flag that indicates whether to show UI message regarding "no document found"</param>
        /// <param name = "NoDocumentOpenedMeg" > Message to show to user</param>
        /// <returns>Count of opened documents</returns>
        internal static int GetDocumentCount(Word.Application wdApp, bool includeProtectedFile, bool showUI, string NoDocumentOpenedMeg)
        {
            Log.TraceEnter();
            int iRet = 0;
            try
            {
                // Counts documents open for editing; protected view windows are added only when
                // requested, because they are not members of Documents.
                iRet = wdApp.Documents.Count;
                if (includeProtectedFile)
                {
                    ProtectedViewWindows protectWindows = wdApp.ProtectedViewWindows;
                    iRet += protectWindows.Count;
                }
                // The single & is evaluated after ==, so this reads as "count is zero and showUI
                // is set", plus a non-empty message; the message gets the localized word for
                // document in its placeholder.
                if (0 == iRet & showUI && !string.IsNullOrEmpty(NoDocumentOpenedMeg))
                {
                    iwMessageBox.Show(String.Format(NoDocumentOpenedMeg, LocalizableResources.IDS_DOCUMENT), LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                // On failure the count reached so far is returned, for example the Documents count
                // alone if reading ProtectedViewWindows threw, or 0 if the first read failed.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetDocumentCount");
            }
            Log.TraceExit(string.Format("return : {0}", iRet));
            return iRet;
        }

        /// <summary>
        /// Get the default link text before opening the default link dialog
        /// </summary>
        /// <param name="wdApp">A <see cref="Word.Application"/> object.</param>
        /// <param name="boolShowDefaultLinkText">Flag to indicate if default link text should
        /// be shown.</param>
        /// <returns>Default link text</returns>
        internal static string GetDocumentDefaultLinkText(Word.Application wdApp, out bool boolShowDefaultLinkText)
        {
            Log.TraceEnter();
            string defaultText = string.Empty;
            boolShowDefaultLinkText = false;
            try
            {
                Selection sel = wdApp.Selection;
                // A normal text selection offers its own text as the default link text, an
                // insertion point or no selection offers an empty text, and every other selection
                // type, such as a selected shape, returns empty text with the flag false so the
                // caller can hide the text box.
                if (sel.Type == WdSelectionType.wdSelectionNormal)
                {
                    defaultText = sel.Text;
                    boolShowDefaultLinkText = true;
                }
                else if (sel.Type == WdSelectionType.wdNoSelection || sel.Type == WdSelectionType.wdSelectionIP)
                {
                    defaultText = "";
                    boolShowDefaultLinkText = true;
                }
                else
                {
                    //For other selection types, it's a non-editable text
                    boolShowDefaultLinkText = false;
                }
                ComUtil.ComRelease(sel);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetDocumentDefaultLinkText");
            }
            Log.TraceExit(string.Format("return : {0}, shoeLinkText : {1}", defaultText,
                boolShowDefaultLinkText));
            return defaultText;
        }

        /// <summary>
        /// Gets the export options control.
        /// </summary>
        /// <returns>IExportOptions control instance.</returns>
        internal static IExportOptionsControl GetWordExportOptionsControl()
        {
            // Builds a new control around fresh default parameters on every call; nothing is
            // cached between calls.
            IExportOptionsControl parametersControl = new WordExportOptionsControl(new ExportWordParameters());
            return parametersControl;
        }

        /// <summary>
        /// Get the name of the active document or the full name if the file has been saved.
        /// </summary>
        /// <param name="wdApp">Word application instance.</param>
        /// <param name="wOptions">Plugin options.</param>
        /// <param name="oFile">The word file object.</param>
        /// <returns>document name.</returns>
        internal static string GetDocumentFullName(Word.Application wdApp, IWOptions wOptions, object oFile)
        {
            Log.TraceEnter();
            // Returns an empty string at once when neither documents nor protected view windows
            // are open.
            if (GetDocumentCount(wdApp, true, false, string.Empty) == 0)
            {
                Log.TraceExit("''; no documents");
                return string.Empty;
            }
            string docFullName = string.Empty;
            try
            {
                // Anything that is not a Word Document, such as a protected view window object,
                // leaves the result empty.
                Word.Document doc = oFile as Word.Document;
                if (doc != null)
                {
                    // An unsaved document has no path, so the name is delegated to
                    // GetActiveDocumentFullName, which reads the active document and may return a
                    // title derived from the first paragraph; its out values are discarded here.
                    if (string.IsNullOrEmpty(doc.Path))
                    {
                        // the document has not saved yet.
                        bool b;
                        object file;
                        docFullName = GetActiveDocumentFullName(wdApp, wOptions, out b, out file);
                    }
                    else
                    {
                        docFullName = doc.FullName;
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetDocumentFullName");
            }
            Log.TraceExit(docFullName ?? "");
            return docFullName;
        }

        /// <summary>
        /// Get word document object by name.
        /// </summary>
        /// <param name="wdApp">Word Application instance. <see cref="Word.Application"/> object.</param>
        /// <param name="fileName">The file name, as a String.</param>
        /// <returns>Word Document Object.</returns>
        private static Word.Document GetDocumentObjectByName(Word.Application wdApp, string fileName)
        {
            Log.TraceEnter();
            if (wdApp == null || string.IsNullOrEmpty(fileName))
            {
                Log.TraceExit("null; no document");
                return null;
            }
            // The count includes protected view windows, but only Documents is searched, so a file
            // shown in protected view is not found here; GetOfficeObjectByFileName searches both.
            if (GetDocumentCount(wdApp, true, false, String.Empty) > 0)
            {
                foreach (Word.Document d in wdApp.Documents)
                {
                    // Matches the full path ignoring case and returns the first match unreleased,
                    // so the caller owns it; every document that does not match is released before
                    // the next one is read.
                    if (d != null && String.Compare(d.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Log.TraceExit();
                        return d;
                    }
                    ComUtil.ComRelease(d);
                }
            }
            Log.TraceExit("null");
            return null;
        }

        /// <summary>
        /// Get the value that indicates the saved format of the document.
        /// </summary>
        /// <param name="wdApp">Word application instance. <see cref="Word.Application"/> object.</param>
        /// <param name="oFile">Word file object.</param>
        /// <returns>The value that indicates the saved format of the document.</returns>
        internal static int GetDocumentSavedFormat(Word.Application wdApp, object oFile)
        {
            Log.TraceEnter();
            if (wdApp == null || oFile == null)
            {
                Log.TraceExit("-1; application or file is empty");
                return -1;
            }
            // Returns -1 when no documents are open or when oFile is not a Word Document,
            // otherwise the WdSaveFormat value Word reports for it.
            Word.Documents docs = wdApp.Documents;
            if (docs != null && docs.Count > 0)
            {
                Word.Document doc = oFile as Word.Document;
                if (doc != null)
                {
                    Log.TraceExit(string.Format("{0}", doc.SaveFormat));
                    return doc.SaveFormat;
                }
            }
            Log.TraceExit("-1");
            return -1;
        }

        /// <summary>
        /// Returns an array of file extensions for which the Work Integration
        /// is applicable for Microsoft Word Documents.
        /// </summary>
        /// <param name="b4Save">True if array is to be used for save, else false.</param>
        /// <returns>An array of Word file extensions.</returns>
        internal static string[] GetWordExtensions(bool b4Save)
        {
            string[] extensions = null;
            // The save array has 16 slots ending with PDF. The other array has 17 slots, of which
            // 15 and 16 are never filled and stay null, so callers walking it must allow null
            // entries.
            if (b4Save)
            {
                extensions = new string[NUMBER_OF_WORD_FORMATS];
            }
            else
            {
                extensions = new string[17];
            }

            extensions[WORD2007SAVEFORMATINDEX_DOCX] = WORD2007EXTENSION_DOCX;
            extensions[WORD2007SAVEFORMATINDEX_DOCM] = WORD2007EXTENSION_DOCM;
            extensions[WORD2007SAVEFORMATINDEX_972003DOC] = WORD2007EXTENSION_972003DOC;
            extensions[WORD2007SAVEFORMATINDEX_DOTX] = WORD2007EXTENSION_DOTX;
            extensions[WORD2007SAVEFORMATINDEX_DOTM] = WORD2007EXTENSION_DOTM;
            extensions[WORD2007SAVEFORMATINDEX_972003DOT] = WORD2007EXTENSION_972003DOT;
            extensions[WORD2007SAVEFORMATINDEX_SINGLEFILEWEB] = WORD2007EXTENSION_SINGLEFILEWEB;
            extensions[WORD2007SAVEFORMATINDEX_HTML] = WORD2007EXTENSION_HTML;
            extensions[WORD2007SAVEFORMATINDEX_FILTEREDHTML] = WORD2007EXTENSION_FILTEREDHTML;
            extensions[WORD2007SAVEFORMATINDEX_RTF] = WORD2007EXTENSION_RTF;
            extensions[WORD2007SAVEFORMATINDEX_TEXT] = WORD2007EXTENSION_TEXT;
            extensions[WORD2007SAVEFORMATINDEX_WORDXML] = WORD2007EXTENSION_WORDXML;
            extensions[WORD2007SAVEFORMATINDEX_WORD2003XML] = WORD2007EXTENSION_WORD2003XML;
            // Strict Open XML shares the docx extension, so "docx" appears at both index 0 and
            // index 13.
            extensions[WORD2016SAVEFORMATINDEX_WORDSTRICTOPENXML] = WORD2007EXTENSION_DOCX;

            if (b4Save)
            {
                extensions[WORD2007SAVEFORMATINDEX_PDF] = WORD2007EXTENSION_PDF;
            }

            // The odt slot is filled for both arrays, after the save-only PDF slot.
            extensions[WORD2016SAVEFORMATINDEX_OPENDOC_TEXT] = WORD2007EXTENSION_ODT;
            return extensions;
        }

        /// <summary>
        /// Gets the reference to currently opened Word document using the file name.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="fileName">Path to the input file.</param>
        /// <returns>COM pointer to the Document.</returns>
        internal static object GetOfficeObjectByFileName(Word.Application wdApp, string fileName)
        {
            Log.TraceEnter();
            // An empty name yields string.Empty, which is not a Document, so callers that cast
            // with "as Word.Document" get null from it.
            if (string.IsNullOrEmpty(fileName))
            {
                Log.TraceExit("null; as file name is empty");
                return string.Empty;
            }
            // Open documents are searched first, ignoring case; the match is returned unreleased
            // and every non-match is released.
            foreach (Word.Document d in wdApp.Documents)
            {
                if (String.Compare(d.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Log.TraceExit("fileName : " + fileName + ", return : valid object");
                    return d;
                }
                ComUtil.ComRelease(d);
            }
            // Protected view windows are searched next through their Document; for a window that
            // does not match, both the window and its document are released.
            foreach (ProtectedViewWindow pWindow in wdApp.ProtectedViewWindows)
            {
                Word.Document doc = pWindow.Document;
                if (String.Compare(doc.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    Log.TraceExit("fileName : " + fileName + ", return : valid object");
                    return doc;
                }
                ComUtil.ComRelease(pWindow);
                ComUtil.ComRelease(doc);
            }
            Log.TraceExit("null");
            return null;
        }

        /// <summary>
        /// Try to get the office document, and catch any exception.
        /// </summary>
        /// <param name="app"> an object of Word.Application</param>
        /// <param name="fileName">a string indicating the file path</param>
        /// <returns>the refernce of file object</returns>
        private static object GetOfficeObjectByFileNameTryCatch(Word.Application app, string fileName)
        {
            // Used where a failed lookup should simply mean "not open": any exception, for example
            // from a null application, is published and turned into null.
            try
            {
                return WordO15Patcher.GetOfficeObjectByFileName(app, fileName);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetOfficeObjectByFileNameTryCatch: "
                    + fileName);
            }
            return null;
        }

        /// <summary>
        /// Get the printed pages when print about to occur.
        /// </summary>
        /// <param name="wdApp">A <see cref="Word.Application"/> object.</param>
        /// <param name="PageRange">The range pages to print.</param>
        /// <param name="CopiesPrinted">The copies count to print.</param>
        /// <param name="PagesPrinted">The pages printed.</param>
        /// <param name="printOrder">The print order Normal(0), Odd(1), Even(2).</param>
        private static void GetPagesPrinted(Word.Application wdApp, int PageRange, int CopiesPrinted, ref int PagesPrinted, int printOrder)
        {
            Log.TraceEnter();
            Word.Document doc = GetActiveDocument(wdApp);
            if (doc == null)
            {
                Log.TraceExit("is not valid Word document");
                return;
            }
            // Saved is read first and written back only when it was true, so computing page
            // statistics leaves a clean document clean; a document with unsaved changes is left as
            // it is.
            bool flag = doc.Saved;
            //To compute statistics for the whole document that containing the specified range.
            int iPages = doc.ComputeStatistics(WdStatistic.wdStatisticPages, ref missing);
            // For the whole document every page from 1 to the page count is counted against the
            // odd/even order, so 9 pages give 9 normal, 5 odd or 4 even.
            if (PageRange == (int)WdPrintOutRange.wdPrintAllDocument)
            {
                PagesPrinted = GetRealPrintedPages(1, iPages, printOrder);
            }
            else if (PageRange == (int)WdPrintOutRange.wdPrintSelection)
            {
                // For a selection, the end page comes from the selection's active end and the
                // start is derived from the selection's page count; a selection of 3 pages ending
                // on page 7 counts pages 5 to 7, which is 3 normal, 2 odd or 1 even.
                Range rRange = wdApp.Selection.Range;
                iPages = rRange.ComputeStatistics(WdStatistic.wdStatisticPages);
                int nEndPage = (int)Convert.ChangeType(rRange.Information[WdInformation.wdActiveEndPageNumber], typeof(int));
                int nStartPage = nEndPage - iPages + 1;
                PagesPrinted = GetRealPrintedPages(nStartPage, nEndPage, printOrder);

                // r.e. CQ-I10000730
                // Microsoft.Office.Interop.Word.WdStatistic.wdStatisticPages can return 0 sometimes when a buggy add-in refreshes selected text incorrectly.
                // In this case, default the printed pages 1 to resolve the issue.
                if (PagesPrinted == 0)
                    PagesPrinted = 1;
            }
            else if (PageRange == (int)WdPrintOutRange.wdPrintCurrentPage)
            {
                // The current page always counts as one page, whatever the order.
                PagesPrinted = 1;
            }
            else if (PageRange != (int)WdPrintOutRange.wdPrintRangeOfPages)
            {
                // Any other range except a range of pages counts as one page; for a range of pages
                // the value the caller passed in through PagesPrinted is kept, so the caller must
                // have computed it first, for example with GetPrintedPages.
                PagesPrinted = 1;
            }
            if (flag)
            {
                doc.Saved = flag;
            }
            // Copies multiply the result, so 3 pages and 2 copies give 6; the early return above
            // leaves PagesPrinted unchanged and unmultiplied.
            PagesPrinted = PagesPrinted * CopiesPrinted;
            ComUtil.ComRelease(doc);
            Log.TraceExit();
        }

        /// <summary>
        /// Get the print dash position pages.
        /// </summary>
        /// <param name="dashPos">The position of dash.</param>
        /// <param name="sPrintRestPagesRange">The range of pages to print.</param>
        /// <param name="totalPages">The total pages.</param>
        /// <param name="order">The print order Normal(0), Odd(1), Even(2).</param>
        /// <returns>The print dash portion pages.</returns>
        private static int GetPrintDashPortionPages(Word.Application wdApp, int dashPos, string sPrintRestPagesRange, int totalPages, int order)
        {
            // Counts one comma-free piece that contains a dash, such as "2-5", "p1s2-p3s2" or
            // "s1-s3"; a negative dash position, an empty piece or a document with no pages counts
            // nothing.
            if (dashPos < 0 || string.IsNullOrEmpty(sPrintRestPagesRange) || 0 == totalPages)
            {
                return 0;
            }
            int iPrintPages = 0;
            // A piece with 's' and no 'p' is a range of whole sections; anything else is a page
            // range whose two ends are resolved separately.
            int iFPos = sPrintRestPagesRange.ToLowerInvariant().IndexOf("s");
            int iBPos = sPrintRestPagesRange.ToLowerInvariant().IndexOf("p");
            //This means the range may be section range.
            if (iFPos >= 0 && iBPos < 0)
            {
                iPrintPages += GetPrintSessionRangePages(wdApp, sPrintRestPagesRange, order);
            }
            else
            {
                // The start is resolved first, and a start that resolves to 0 makes the whole
                // piece count nothing.
                int nStartPage = GetPrintPageFrom(wdApp, dashPos, sPrintRestPagesRange, totalPages, true);
                if (nStartPage > 0)
                {
                    int nEndPage = GetPrintPageFrom(wdApp, dashPos, sPrintRestPagesRange, totalPages, false);
                    //For Print Normal;And the pageNum from dialog is not pdf page but document page.
                    if (nStartPage < nEndPage)
                    {
                        // With start and end in ascending order, or equal, the pages between them
                        // are counted against the order; an equal pair counts one page or none,
                        // depending on its parity.
                        iPrintPages += GetRealPrintedPages(nStartPage, nEndPage, order);
                    }
                    else if (nStartPage == nEndPage)
                    {
                        iPrintPages += GetRealPrintedPages(nStartPage, nEndPage, order);
                    }
                    else
                    {
                        // A reversed range such as "7-3" is swapped and counted as 3 to 7, so it
                        // gives the same result as "3-7".
                        iPrintPages += GetRealPrintedPages(nEndPage, nStartPage, order);
                    }
                }
            }
            return iPrintPages;
        }

        /// <summary>
        /// Get the print pages of P,S pos.
        /// </summary>
        /// <param name="pagesRange">Range of pages to print.</param>
        /// <param name="TotalPages">The total pages that the document contain.</param>
        /// <param name="printOrder">The print order Normal(0), Odd(1), Even(2).</param>
        /// <returns>The print pages of P,S pos.</returns>
        private static int GetPrintPagesOnPSRange(Word.Application wdApp, string pagesRange, int TotalPages, int printOrder)
        {
            if (string.IsNullOrEmpty(pagesRange))
            {
                return 0;
            }
            // 'p' takes priority over 's', so "p3s2" is read as page 3 of section 2 while "s2"
            // alone is read as the whole of section 2.
            int iPPos = pagesRange.ToLowerInvariant().IndexOf("p");
            int iSPos = pagesRange.ToLowerInvariant().IndexOf("s");
            //print P range
            if (iPPos >= 0)
            {
                return GetPrintPPosPages(wdApp, iPPos, iSPos, pagesRange, TotalPages, 0, printOrder);
            }
            //print S range
            else if (iSPos >= 0)
            {
                // For normal order the section count is taken raw by passing -1; for odd or even
                // order it is counted again against that order.
                return GetPrintSPosPages(wdApp, iSPos, pagesRange, printOrder == 0 ? -1 : printOrder);
            }
            return 0;
        }

        /// <summary>
        /// Get the print pages of P pos.
        /// </summary>
        /// <param name="pPos">The P position.</param>
        /// <param name="sPos">The S position.</param>
        /// <param name="pagesRange">Range of pages to print.</param>
        /// <param name="printOrder">The print order Normal(0), Odd(1), Even(2).</param>
        /// <returns>The print pages of P range.</returns>
        private static int GetPrintPPosPages(Word.Application wdApp, int pPos, int sPos, string pagesRange, int TotalPages, int pageFrom, int printOrder)
        {
            if (pPos < 0)
            {
                return 0;
            }
            string sPrintRange;
            // The page number runs from after 'p' up to a following 's', or to the end; "p3s2" and
            // "p3" both give "3".
            if (sPos > pPos)
            {
                sPrintRange = pagesRange.Substring(pPos + 1, sPos - pPos - 1);
            }
            else
            {
                sPrintRange = pagesRange.Substring(pPos + 1);
            }
            if (FileUtil.IsNumeric(sPrintRange))
            {
                int iRealTotalPages;
                if (sPos >= 0)
                {
                    // The section number is the text after 's', and the page is clamped within
                    // that section's numbering with the mode passed as pageFrom; "p3s2" checks
                    // page 3 against section 2's starting number.
                    iRealTotalPages = GetAvailablePages(wdApp, (int)Convert.ChangeType(sPrintRange, typeof(int)), TotalPages, pageFrom, (int)Convert.ChangeType(pagesRange.Substring(sPos + 1), typeof(int)));
                }
                else //default section:1
                {
                    // Without an 's' the page is checked against section 1's numbering.
                    iRealTotalPages = GetAvailablePages(wdApp, (int)Convert.ChangeType(sPrintRange, typeof(int)), TotalPages, pageFrom, 1);
                }
                // printOrder -1, as GetPrintPageFrom passes it, returns the page number itself;
                // any other order returns a count of 0 or 1, so "p4" counts 1 for normal or even
                // order and 0 for odd.
                if (iRealTotalPages > 0 && printOrder >= 0)
                {
                    return GetRealPrintedPages(iRealTotalPages, iRealTotalPages, printOrder);
                }
                else
                {
                    return iRealTotalPages;
                }
            }
            return 0;
        }

        /// <summary>
        /// Get the print pages of S pos.
        /// </summary>
        /// <param name="pos">The S pos.</param>
        /// <param name="pagesRange">Range of pages to print.</param>
        /// <param name="printOrder">The print order Normal(0), Odd(1), Even(2), -1 no need to calculate afterwards.</param>
        /// <returns>The print pages of S range.</returns>
        private static int GetPrintSPosPages(Word.Application wdApp, int pos, string pagesRange, int printOrder)
        {
            if (pos < 0)
            {
                return 0;
            }
            // Everything after the first 's' must be numeric, so "s2" is accepted and "s2p1"
            // counts nothing.
            string sPrintRange = pagesRange.Substring(pos + 1);
            if (FileUtil.IsNumeric(sPrintRange))
            {
                // Gets the page count of that section, clamping a number past the last section to
                // the last section.
                int iSComputedPages = GetPrintSessionPages(wdApp, (int)Convert.ChangeType(sPrintRange, typeof(int)), true);
                // With -1 the raw section page count is returned; otherwise the pages 1 to n are
                // counted against the order, so a section of 5 counted pages gives 3 for odd
                // order.
                if (printOrder == -1)
                {
                    return iSComputedPages;
                }
                return GetRealPrintedPages(1, iSComputedPages, printOrder);
            }
            return 0;
        }

        /// <summary>
        /// Get the pages from or to.
        /// </summary>
        /// <param name="dashPos">The position of dash.</param>
        /// <param name="strRange">The range string.</param>
        /// <param name="TotalPages">The total pages in print range.</param>
        /// <param name="pageFrom">To calculate range from or end.</param>
        /// <returns>Pages count from or to.</returns>
        private static int GetPrintPageFrom(Word.Application wdApp, int dashPos, string strRange, int TotalPages, bool pageFrom)
        {
            Log.TraceEnter();
            int pageNum = 0;
            try
            {
                // With pageFrom true the text left of the dash is resolved to a start page number;
                // otherwise the text right of it is resolved to an end page number.
                if (pageFrom)
                {
                    //pages from
                    if (dashPos >= 0)
                    {
                        //1-2;1-P2
                        string sStart = strRange.Substring(0, dashPos).ToLowerInvariant();
                        //4-;
                        if (FileUtil.IsNumeric(sStart))
                        {
                            // A numeric start uses mode 1, so a start before or after the numbered
                            // range snaps to the first page number of section 1.
                            pageNum = GetAvailablePages(wdApp, (int)Convert.ChangeType(sStart, typeof(int)), TotalPages, 1, 0);
                        }
                        else
                        {
                            // A non-numeric start such as "p2s3" or "s3" goes through the P and S
                            // helpers with order -1, so they return a page number or a section
                            // page count instead of a parity count.
                            int iBPos = sStart.IndexOf("p");
                            int iFPos = sStart.IndexOf("s");
                            if (iBPos >= 0)
                            {
                                pageNum = GetPrintPPosPages(wdApp, iBPos, iFPos, sStart, TotalPages, 1, -1);
                            }
                            else if (iFPos >= 0)
                            {
                                pageNum = GetPrintSPosPages(wdApp, iFPos, sStart, -1);
                            }
                            else
                            {
                                // A start containing neither 'p' nor 's' cannot be read and yields
                                // 0, which makes the caller skip the whole piece.
                                Log.TraceExit(string.Format("{0}", pageNum));
                                return pageNum;
                            }
                        }
                    }
                    else if (dashPos == 0)
                    {
                        //;4-10
                        pageNum = GetAvailablePages(wdApp, 0, TotalPages, 1, 1);
                    }
                }
                else
                {
                    // When text follows the dash, that text is the end of the range; a dash as the
                    // last character is handled in the branch further down.
                    if (dashPos < strRange.Length - 1)
                    {

                        //calculate end pages
                        string sEnd = strRange.Substring(dashPos + 1).ToLowerInvariant();
                        //pos is not the last index of the range string.
                        if (FileUtil.IsNumeric(sEnd)) //1-4;p1-4;s1p1-4
                        {
                            // A numeric end uses mode 2, so an end beyond the numbered range is
                            // clamped to the last page number and an end before it gives 0.
                            pageNum = GetAvailablePages(wdApp, (int)Convert.ChangeType(sEnd, typeof(int)), TotalPages, 2, 1);
                        }
                        else
                        {
                            int iBPos = sEnd.IndexOf("p"); //1-p4
                            int iFPos = sEnd.IndexOf("s"); //1-s4
                            if (iBPos >= 0)
                            {
                                pageNum = GetPrintPPosPages(wdApp, iBPos, iFPos, sEnd, TotalPages, 1, -1);
                            }
                            else if (iFPos >= 0)
                            {
                                pageNum = GetPrintSPosPages(wdApp, iFPos, sEnd, -1);
                            }
                            else
                            {
                                Log.TraceExit(string.Format("{0}", pageNum));
                                return pageNum;
                            }
                        }
                    }
                    else if (dashPos == strRange.Length - 1)
                    {// Page2- : begin from page2
                        // A trailing dash, as in "4-", means "to the end of the document", so the
                        // end is the last page number rather than a parsed value.
                        int nSPos = strRange.ToLowerInvariant().IndexOf("s");
                        int nPPos = strRange.ToLowerInvariant().IndexOf("p");
                        int nStartingNumber = 0;
                        // Only a trailing dash without a section marker gets an end computed here;
                        // with an 's' in the text pageNum stays 0.
                        if (nSPos < 0)
                        {
                            // For an unprotected active document, the starting number comes from
                            // section 1's primary footer page numbering.
                            Word.Document Doc = GetActiveDocument(wdApp);
                            if (Doc != null && Doc.ProtectionType == WdProtectionType.wdNoProtection)
                            {
                                nStartingNumber = Doc.Sections[1].Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].PageNumbers.StartingNumber;
                                ComUtil.ComRelease(Doc);
                            }
                            else
                            {
                                string strStartPage = "";
                                if (nPPos >= 0)
                                {
                                    if (nSPos > nPPos)
                                    {
                                        strStartPage = strRange.Substring(nSPos + 1, strRange.Length - nSPos - 1);
                                    }
                                    else
                                    {
                                        strStartPage = strRange.Substring(nSPos + 1, nPPos - nSPos - 1);
                                    }
                                }
                                else
                                {
                                    strStartPage = strRange.Substring(nSPos + 1, strRange.Length - nSPos - 1);
                                }

                                Word.Document sectionDoc = GetActiveDocument(wdApp);
                                if (sectionDoc != null
                                    && FileUtil.IsNumeric(strStartPage)
                                    && sectionDoc.ProtectionType == WdProtectionType.wdNoProtection)
                                {
                                    nStartingNumber = sectionDoc.Sections[(int)Convert.ChangeType(strStartPage, typeof(int))].Footers[WdHeaderFooterIndex.wdHeaderFooterPrimary].PageNumbers.StartingNumber;
                                    ComUtil.ComRelease(sectionDoc);
                                }
                            }
                            // Example: 10 pages numbered from 5 gives an end of 14. A starting
                            // number of 0 continues the numbering, so the first page is 1.
                            pageNum = TotalPages + Math.Max(nStartingNumber, 1) - 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as text that Convert.ChangeType cannot turn into a number,
                // shows an error box, and the value of pageNum at that point, usually 0, is
                // returned.
                using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(LocalizableResources.ERROR_GETPAGEFROM, ex);
                }
            }

            Log.TraceExit(string.Format("{0}", pageNum));
            return pageNum;
        }

        /// <summary>
        /// Get the pages calculated by the session range.
        /// </summary>
        /// <param name="strRestRange">The range string.</param>
        /// <param name="order">The print order (Normal, Odd, Even).</param>
        /// <returns>The pages calculated by the session range.</returns>
        private static int GetPrintSessionRangePages(Word.Application wdApp, string strRestRange, int order)
        {
            Log.TraceEnter();
            int dashPos = strRestRange.IndexOf("-");
            int printPagePos = strRestRange.ToLowerInvariant().IndexOf("p");
            int printSessionPos = strRestRange.ToLowerInvariant().IndexOf("s");
            int printPages = 0;
            // Handles only pure section ranges such as "s1-s3" or "s1-3"; a range containing 'p'
            // counts nothing here.
            if (printSessionPos >= 0 && printPagePos < 0)
            {
                //part of the range partial:s1-s3;partial:s-s3;
                string startRange = strRestRange.Substring(0, dashPos).ToLowerInvariant();
                // The start section is the text after the first 's' on the left of the dash, so
                // "s1-s3" starts at section 1.
                string substrEnd = startRange.Substring(startRange.IndexOf("s") + 1);
                if (FileUtil.IsNumeric(substrEnd))
                {
                    int nStart = (int)Convert.ChangeType(substrEnd, typeof(int));

                    //sS;s1-S
                    string substrStart = strRestRange.Substring(dashPos + 1).ToLowerInvariant();
                    // The right side may or may not repeat the 's': both "s3" and "3" give section
                    // 3.
                    printSessionPos = substrStart.IndexOf("s");
                    if (printSessionPos >= 0)
                    {
                        substrStart = substrStart.Substring(printSessionPos + 1);
                    }
                    //s1-2;s1-s3
                    if (FileUtil.IsNumeric(substrStart))
                    {
                        int nEnd = (int)Convert.ChangeType(substrStart, typeof(int));
                        Word.Document document = GetActiveDocument(wdApp);
                        if (document != null)
                        {
                            Sections secs = document.Sections;
                            // An end past the last section is clamped, so "s2-s9" in a
                            // four-section document covers sections 2 to 4.
                            if (secs != null && nEnd > secs.Count)
                            {
                                nEnd = secs.Count;
                                ComUtil.ComRelease(document);
                            }
                        }
                        if (nEnd >= nStart)
                        {
                            int i = 0;
                            // Each section is counted on its own from the end down to the start,
                            // with odd or even applied to page positions 1 to n inside that
                            // section. Two sections with 4 and 3 counted pages give 2 + 2 = 4
                            // pages for odd order.
                            for (i = nEnd; i >= nStart; i--)
                            {
                                printPages += GetRealPrintedPages(1, GetPrintSessionPages(wdApp, i, true), order);
                            }
                        }
                    }
                }
            }
            Log.TraceExit(string.Format("range : {0}, order : {1}, return : {2}", strRestRange, order, printPages));
            return printPages;
        }

        /// <summary>
        /// Get the pages by the session.
        /// </summary>
        /// <param name="pageNum">The page number to print.</param>
        /// <param name="checkBound">Flag indicating whether need to check the boundary.</param>
        /// <returns>The pages by the session.</returns>
        private static int GetPrintSessionPages(Word.Application wdApp, int pageNum, bool checkBound)
        {
            Word.Document document = null;
            try
            {
                document = GetActiveDocument(wdApp);
                if (document == null)
                {
                    return 0;
                }
                Sections secs = document.Sections;
                // With checkBound set, a section number past the end is clamped to the last
                // section; 0 or a negative number still returns 0.
                if (checkBound && pageNum > secs.Count)
                {
                    pageNum = secs.Count;
                }
                if (pageNum > 0 && pageNum <= secs.Count)
                {
                    // Counts the pages covered by the section's range as Word lays it out.
                    int pagesCount = secs[pageNum].Range.ComputeStatistics(WdStatistic.wdStatisticPages);
                    //sectionpages should minus 1 except last section
                    if (pageNum < secs.Count && pagesCount > 1)
                    {
                        // A middle section spanning 4 pages counts 3, a middle section of one page
                        // stays 1, and the last section keeps its full count.
                        pagesCount = pagesCount - 1;
                    }
                    return pagesCount;
                }
            }
            finally
            {
                // Runs on every path, including the early return for a missing document, so the
                // document fetched here is always released.
                ComUtil.ComRelease(document);
            }
            return 0;
        }

        /// <summary>
        /// Get the true printed pages.
        /// </summary>
        /// <param name="pagesStart">The pages started.</param>
        /// <param name="pagesEnd">The pages to end.</param>
        /// <param name="pageOrder">The page sequence(Normal, Odd, Even).</param>
        /// <returns>The true pages printed.</returns>
        private static int GetRealPrintedPages(int pagesStart, int pagesEnd, int pageOrder)
        {
            int pagesPrinted = 0;
            switch (pageOrder)
            {
                // Order 1 counts odd page numbers in the inclusive range; 4 to 9 gives 5, 7 and 9,
                // which is 3.
                case 1:
                    for (int j = pagesStart; j <= pagesEnd; j++)
                    {
                        if (j % 2 != 0)
                        {
                            pagesPrinted += 1;
                        }
                    }
                    break;
                // Order 2 counts even page numbers; 4 to 9 gives 4, 6 and 8, which is 3.
                case 2:
                    for (int k = pagesStart; k <= pagesEnd; k++)
                    {
                        if (k % 2 == 0)
                        {
                            pagesPrinted += 1;
                        }
                    }
                    break;
                // Order 0 counts every page, for example 3 to 7 gives 5. A start of 0, the value
                // GetAvailablePages returns for an out-of-range page, counts nothing.
                case 0:
                    if (pagesStart != 0)
                    {
                        pagesPrinted += pagesEnd - pagesStart + 1;
                    }
                    break;
            }
            // Any other order, including -1, counts 0.
            return pagesPrinted;
        }

        /// <summary>
        /// Get the printed pages.
        /// </summary>
        /// <param name="Pages">The target pages to print.</param>
        /// <param name="nOrder">The print order (Normal, Odd, Even).</param>
        /// <returns>The printed pages.</returns>
        internal static int GetPrintedPages(Word.Application wdApp, string Pages, int nOrder)
        {
            // Turns a print-range string like Word's print dialog accepts into the number of pages
            // it covers for the given order, without copies. Pieces are split at commas and each
            // one is dispatched by its shape: a plain number, a 'p' piece, an 's' piece, or a
            // piece with a dash.
            Log.TraceEnter();
            // Only documents open for editing are counted here, not protected view windows.
            if (0 == GetDocumentCount(wdApp, false, false, string.Empty) || string.IsNullOrEmpty(Pages))
            {
                Log.TraceExit("0; can't find active document.");
                return 0;
            }
            Word.Document doc = GetActiveDocument(wdApp);
            if (doc == null)
            {
                Log.TraceExit("0; can't find active document.");
                return 0;
            }
            // The page count of the whole document is what all clamping below works against.
            int iPages = doc.ComputeStatistics(WdStatistic.wdStatisticPages, ref missing);
            ComUtil.ComRelease(doc);
            if (0 == iPages)
            {
                Log.TraceExit("0; no pages");
                return 0;
            }
            // A range starting with a comma counts nothing.
            int nCommaPos = Pages.IndexOf(",");
            int nDashPos = Pages.IndexOf("-");
            //13; 12, ,; 1-; -3
            if (0 == nCommaPos || nCommaPos == Pages.Length)
            {
                Log.TraceExit("0; no comma");
                return 0;
            }
            //-1 means no (,) no (-)
            if ((0 > nCommaPos) && (0 > nDashPos))
            {
                //just one page : 1 or AAA?
                if (FileUtil.IsNumeric(Pages))
                {
                    // A single page number is checked in mode 0, so an out-of-range page gives 0
                    // and is counted as nothing; with 10 pages, "4" counts 1 for normal or even
                    // order and 0 for odd.
                    int iRealTotalPages = GetAvailablePages(wdApp, (int)Convert.ChangeType(Pages, typeof(int)), iPages, 0, 1);
                    if (iRealTotalPages > 0)
                    {
                        int iPageCount = GetRealPrintedPages(iRealTotalPages, iRealTotalPages, nOrder);

                        Log.TraceExit(string.Format("{0}", iPageCount));
                        return iPageCount;
                    }
                }
                else
                {
                    // A piece without comma, dash or digits-only text is read as a 'p' or 's'
                    // piece, such as "p2s1" or "s2".
                    int iPageCount = GetPrintPagesOnPSRange(wdApp, Pages, iPages, nOrder);
                    Log.TraceExit(string.Format("{0}", iPageCount));
                    return iPageCount;
                }
            }
            string printRange = Pages;
            int nPages = 0;
            // A dash without any comma is a single range, such as "3-5".
            if (0 > nCommaPos && 0 <= nDashPos)
            {
                nPages += GetPrintDashPortionPages(wdApp, nDashPos, printRange, iPages, nOrder);
            }
            else
            {
                // Each pass takes the text before the next comma as the current piece and keeps
                // the rest; when the rest holds no more commas it is handled as the last piece
                // inside the same pass and the loop then ends.
                while (0 <= nCommaPos)
                {
                    // Pieces and the rest are lowercased so that "P" and "S" match as well as "p"
                    // and "s".
                    string strRange = printRange.Substring(0, nCommaPos).ToLowerInvariant();
                    printRange = printRange.Substring(nCommaPos + 1).ToLowerInvariant();
                    //Substring: end-left=resultLen, start: start position.
                    nDashPos = strRange.IndexOf("-");
                    // A plain page number is clamped in mode 0 and counted as 0 or 1 by parity.
                    if (FileUtil.IsNumeric(strRange) && 0 != nDashPos && nDashPos != strRange.Length)
                    {
                        int iRealTotalPages = GetAvailablePages(wdApp, (int)Convert.ChangeType(strRange, typeof(int)), iPages, 0, 1);
                        if (iRealTotalPages > 0)
                        {
                            nPages += GetRealPrintedPages(iRealTotalPages, iRealTotalPages, nOrder);
                        }
                    }
                    //just print one part of currentdoc:P1, P1-S2, S1, S1-2, etc, we have get total page point above.
                    //But if it is 13-p AND(OR) S13-P2;P1-S3;S1-2 S1
                    else if (strRange.Substring(0, 2).IndexOf("p") >= 0 && 0 > nDashPos)
                    {
                        // A piece with a 'p' in its first two characters and no dash, such as
                        // "p2s1", is counted as that single page.
                        nPages += GetPrintPPosPages(wdApp, strRange.IndexOf("p"), strRange.IndexOf("s"), strRange, iPages, 0, nOrder);
                    }
                    else if (strRange.Substring(0, 2).IndexOf("s") >= 0 && 0 > nDashPos)
                    {
                        //s to s
                        nPages += GetPrintSPosPages(wdApp, strRange.IndexOf("s"), strRange, nOrder == 0 ? -1 : nOrder);
                    }
                    //pagenum: part of (1-end)
                    else if (0 <= nDashPos)
                    {
                        //from , to , length is the double chars, but the index is the first char's index.
                        nPages += GetPrintDashPortionPages(wdApp, nDashPos, strRange, iPages, nOrder);
                    }
                    else
                    {
                        // An unrecognized piece stops the parse and returns only what was counted
                        // so far, so "1,x,3" counts page 1 alone.
                        Log.TraceExit(string.Format("{0}", nPages));
                        return nPages;
                    }
                    // The rest is trimmed, so spaces after commas, as in "1, 3", are accepted.
                    printRange = printRange.ToLowerInvariant().Trim();
                    nCommaPos = printRange.IndexOf(",");
                    nDashPos = printRange.IndexOf("-");
                    // When the rest is a plain number it is the last piece and is counted here.
                    if (FileUtil.IsNumeric(printRange) && 0 != nDashPos && nDashPos != printRange.Length)
                    {
                        //1000 and ,,,,2
                        nCommaPos = printRange.IndexOf(",");
                        if (0 > nCommaPos)
                        {
                            if (FileUtil.IsNumeric(printRange))
                            {
                                int iRealTotalPages = GetAvailablePages(wdApp, (int)Convert.ChangeType(printRange, typeof(int)), iPages, 0, 1);
                                if (iRealTotalPages > 0)
                                {
                                    nPages += GetRealPrintedPages(iRealTotalPages, iRealTotalPages, nOrder);
                                }
                            }
                            //just print one part of currentdoc:P1, P1-S2, S1, S1-2, etc, we have get total page point above.
                            else if (printRange.IndexOf("p") >= 0)
                            {
                                nPages += GetPrintPPosPages(wdApp, printRange.IndexOf("p"), printRange.IndexOf("s"), printRange, iPages, 0, nOrder);
                            }
                            else
                            {
                                Log.TraceExit(string.Format("{0}", nPages));
                                return nPages;
                            }
                        }
                    }
                    else
                    {
                        //pagenum: part of (1-end)
                        nCommaPos = printRange.IndexOf(",");
                        // When the rest is not a plain number, it is either handled here as the
                        // last piece, when it has no comma, or left for the next pass. For "1,3-5"
                        // with normal order, page 1 counts 1 and "3-5" counts 3, a total of 4.
                        nDashPos = printRange.IndexOf("-");
                        if (0 > nCommaPos)
                        {
                            if (0 <= nDashPos)
                            {
                                nPages += GetPrintDashPortionPages(wdApp, nDashPos, printRange, iPages, nOrder);
                            }
                            //if s* p* is invalid, so nothing happen in the loop.
                            else if (printRange.IndexOf("p") >= 0)
                            {
                                nPages += GetPrintPPosPages(wdApp, printRange.IndexOf("p"), printRange.IndexOf("s"), printRange, iPages, 0, nOrder);
                            }
                            else if (printRange.IndexOf("s") >= 0)
                            {
                                //last range: p to END
                                nPages += GetPrintSPosPages(wdApp, printRange.IndexOf("s"), printRange, nOrder == 0 ? -1 : nOrder);
                            }
                            else
                            {
                                Log.TraceExit(string.Format("{0}", nPages));
                                return nPages;
                            }
                        }
                    }
                }
            }
            Log.TraceExit(string.Format("{0}", nPages));
            return nPages;
        }

        /// <summary>
        /// Get the Total printed pages.
        /// </summary>
        /// <param name="wdApp">Word Application instance. <see cref="Word.Application"/> object.</param>
        /// <param name="oDoc">Word document object.</param>
        /// <returns>The number of total pages printed.</returns>
        internal static int GetTotalPrintedPages(Word.Application wdApp, object oDoc)
        {
            // Counts only documents open for editing; a null document or no open documents gives
            // 0.
            if (0 == GetDocumentCount(wdApp, false, false, String.Empty) || null == oDoc)
            {
                return 0;
            }
            bool isActiveDoc = false;
            // A non-Document argument falls back to the active document, which is released at the
            // end; a Document passed in is left for the caller to release.
            Word.Document doc = oDoc as Word.Document;
            if (doc == null)
            {
                doc = GetActiveDocument(wdApp);
                isActiveDoc = true;
            }
            if (doc == null)
            {
                return 0;
            }
            //this operation will not refreh the doc status.
            bool flag = IsFileSaved(wdApp, doc);
            // Saved is read before the page statistics are computed and restored after them in
            // either direction, so counting pages never changes the document's saved state.
            int iPages = doc.ComputeStatistics(WdStatistic.wdStatisticPages, ref missing);
            if (doc.Saved != flag)
            {
                doc.Saved = flag;
            }
            if (isActiveDoc)
            {
                ComUtil.ComRelease(doc);
            }
            return iPages;
        }

        /// <summary>
        /// Saves as a copy of the document.
        /// </summary>
        /// <remarks>After this function execute, the active document will still be the document without any change.
        /// </remarks>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="objDocument">Document Object.</param>
        /// <param name="newFileName">New save as file name.</param>
        /// <returns>True if copy is successful else false.</returns>
        internal static bool SaveDocumentCopyAs(Word.Application wdApp, object objDocument, string newFileName)
        {
            Log.TraceEnter();
            bool ret = false;
            Log.Debug(String.Format("new file name: {0}", newFileName));
            try
            {
                // A non-Document argument raises ArgumentNullException, which the catch below
                // reports, so the method returns false.
                Word.Document doc = objDocument as Word.Document;
                if (doc == null)
                {
                    throw new ArgumentNullException("objDocument");
                }
                // An unchanged document is copied from its file on disk, overwriting the target. A
                // changed one is written through IPersistFile.Save with fRemember false, so the
                // current contents reach newFileName while the document keeps its own name.
                if (doc.Saved)
                {
                    // if there is no changes, use this method
                    // if there is change, use the below operation. The algorithm will be diffferent.
                    FileUtil.FileCopy(doc.FullName, newFileName, true);
                }
                else
                {
                    // The target folder is made to exist before Word writes the file into it.
                    FileUtil.EnsureDirectoryExists(newFileName, true);
                    ((Info)doc).Save(newFileName, false);
                }
                ret = true;
            }
            catch (COMException ex)
            {
                // A COM error shows Word's own message, while any other exception shows the
                // generic error box; in both cases false is returned.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "SaveDocumentAsCopy");
                using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(ex.Message, ex, "WordO15Patcher::SaveDocumentAsCopy");
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "SaveDocumentAsCopy");
                using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(ex, "WordO15Patcher::SaveDocumentAsCopy");
                }
            }
            Log.TraceExit(String.Format("{0}", ret));
            return ret;
        }

        /// <summary>
        /// Gets the last save time of the document; if the last save time is not available, returns <see cref="DateTime.MinValue"/>.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="oDocument">Word document object.</param>
        /// <returns>Last save time.</returns>
        internal static DateTime GetLastSaveTime(Word.Application wdApp, object oDocument)
        {
            DateTime stReturn = DateTime.MinValue;
            Word.Document oDoc = oDocument as Word.Document;
            // The saved flag is captured here and restored in the finally block if reading the
            // properties changed it.
            bool bFlag = oDoc.Saved;
            // Declared dynamic so that the built-in property collection can be indexed through
            // late binding.
            dynamic builtInDocuments = null;
            try
            {
                builtInDocuments = oDoc.BuiltInDocumentProperties;
                if (builtInDocuments != null)
                {
                    // Reads the last-saved time property and parses its text with the current
                    // culture; if the text cannot be parsed, TryParse leaves stReturn at
                    // DateTime.MinValue.
                    DateTime.TryParse(builtInDocuments[Word.WdBuiltInProperty.wdPropertyTimeLastSaved]?.Value.ToString(), out stReturn);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetLastSaveTime");
            }
            finally
            {
                if (oDoc.Saved != bFlag)
                {
                    oDoc.Saved = bFlag;
                }
            }
            return stReturn;
        }

        /// <summary>
        /// Gets the default wrap command manager.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <returns>Wrap command manager instance.</returns>
        internal static object GetWrapCommandManager(Word.Application wdApp)
        {
            // Returns the Object exposed by the first COM add-in whose ProgId equals the fixed
            // value, or null if no add-in matches.
            object wrapCommandManager = null;
            foreach (Microsoft.Office.Core.COMAddIn addIn in wdApp.COMAddIns)
            {
                if (addIn.ProgId == "weldaVo.WordVstoAddIn.15")
                {
                    wrapCommandManager = addIn.Object;
                    break;
                }
                // Add-ins that do not match are released; the matching one is left alive because
                // its Object is returned.
                ComUtil.ComRelease(addIn);
            }
            return wrapCommandManager;
        }

        /// <summary>
        /// Determines whether a document is the active document
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="objDocument">A Word document object.</param>
        /// <returns>True if the document is active document, else false.</returns>
        internal static bool IsActiveDocument(Word.Application wdApp, object objDocument)
        {
            Log.TraceEnter();
            bool bRet = false;
            try
            {
                if (GetDocumentCount(wdApp, true, false, string.Empty) > 0)
                {
                    Word.Document doc = objDocument as Word.Document;
                    if (doc != null)
                    {
                        Word.Document actDoc = GetActiveDocument(wdApp);
                        // Uses reference equality between the two managed wrappers.
                        if (actDoc == doc)
                            bRet = true;
                        ComUtil.ComRelease(actDoc);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "IsActiveDocument");
            }
            Log.TraceExit(string.Format("{0}", bRet));
            return bRet;
        }

        /// <summary>
        /// Check if there is any weldaVo files in Word.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <returns>True if any weldaVo files, else false.</returns>
        internal static bool IsAnyCheckedoutweldaVoFiles(Word.Application wdApp)
        {
            Log.TraceEnter();
            bool bRet = false;
            try
            {
                // Only documents open for editing are checked, not protected view windows.
                if (GetDocumentCount(wdApp, false, false, String.Empty) > 0)
                {
                    foreach (Word.Document d in wdApp.Documents)
                    {
                        // Stops at the first document that the base patcher's check accepts for
                        // its full name, read-only flag and saved flag.
                        if (BaseOfficeAppPatcher.IsNewOrCheckedoutiManFile(d.FullName, d.ReadOnly, d.Saved))
                        {
                            bRet = true;
                            ComUtil.ComRelease(d);
                            break;
                        }
                        ComUtil.ComRelease(d);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "IsAnyweldaVoFiles");
            }
            Log.TraceExit(string.Format("return : {0}", bRet));
            return bRet;
        }

        /// <summary>
        /// Gets the status whether the document will be opened as read-only.
        /// </summary>
        /// <param name="objDocument">Word document object.</param>
        /// <returns>True if the document will be opened as readonly; else false.</returns>
        internal static bool IsFileReadOnly(object objDocument)
        {
            Word.Document doc = objDocument as Word.Document;
            // Anything that is not a Word Document is reported as not read-only.
            return doc == null ? false : doc.ReadOnly;
        }

        /// <summary>
        /// Gets the read only status of the file.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="filePathToCheck">file path.</param>
        /// <returns>True if the file is readonly; else false.</returns>
        internal static bool IsFileReadOnly(Word.Application wdApp, string filePathToCheck)
        {
            Log.TraceEnter();
            if (0 == GetDocumentCount(wdApp, true, false, string.Empty))
            {
                Log.TraceExit("false; no document");
                return false;
            }
            try
            {
                // Open documents are searched first, then protected view windows, both by full
                // name ignoring case; a name that matches nothing, or an error, returns false.
                foreach (Word.Document d in wdApp.Documents)
                {
                    if (String.Compare(d.FullName, filePathToCheck, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bool ret = d.ReadOnly;
                        ComUtil.ComRelease(d);
                        Log.TraceExit(string.Format("{0}", ret));
                        return ret;
                    }
                    ComUtil.ComRelease(d);
                }
                foreach (ProtectedViewWindow pWindow in wdApp.ProtectedViewWindows)
                {
                    Word.Document doc = pWindow.Document;
                    if (doc != null)
                    {
                        if (String.Compare(doc.FullName, filePathToCheck, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            bool ret = doc.ReadOnly;
                            ComUtil.ComRelease(doc);
                            ComUtil.ComRelease(pWindow);
                            Log.TraceExit(string.Format("fileName : {0}, return : valid object", filePathToCheck));
                            return ret;
                        }
                        ComUtil.ComRelease(doc);
                    }
                    ComUtil.ComRelease(pWindow);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "IsFileReadOnly");
            }
            Log.TraceExit("false");
            return false;
        }

        /// <summary>
        /// Returns true if the document has been saved since the last modification. false if
        /// unsaved modifications to the document.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="oFile">Document object.</param>
        /// <returns>True if no changes after save, else false.</returns>
        internal static bool IsFileSaved(Word.Application wdApp, object oFile)
        {
            // With no documents, or a null object, there is nothing to save, so the file counts as
            // saved.
            if (0 == GetDocumentCount(wdApp, true, false, string.Empty) || null == oFile)
            {
                return true;
            }
            Word.Document doc = oFile as Word.Document;
            // An object that is not a Word Document, such as a protected view window, counts as
            // not saved.
            return doc == null ? false : doc.Saved;
        }

        /// <summary>
        /// Determines whether the saving operation is available
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="UI">Display the User interface</param>
        /// <returns>True if saving is possible, else false.</returns>
        internal static bool IsSaveAllowed(Word.Application wdApp, bool UI)
        {
            Log.TraceEnter();
            bool bRet = false;
            Word.Documents docs = wdApp.Documents;
            // With documents open, saving is allowed outright unless a protected view window is
            // active. In that case the user is asked, and saving is allowed only if they choose OK
            // and EnableSaving turns the window into an editable document.
            if (docs != null && docs.Count > 0)
            {
                if (!IsProtectedViewActivated(wdApp))
                {
                    bRet = true;
                }
                if (!bRet)
                {
                    if (DialogResult.OK == iwMessageBox.Show(LocalizableResources.IDS_PROTECTEDVIEW_SAVE,
                        LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation))
                    {
                        //the user choose OK
                        if (EnableSaving(wdApp))
                        {
                            bRet = true;
                        }
                    }
                }
                ComUtil.ComRelease(docs);
            }
            else
            {
                // With no documents open, false is returned; the no-document message is shown only
                // when UI is set and no protected view window is active either.
                if (!IsProtectedViewActivated(wdApp))
                {
                    if (UI)
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.IDS_NO_ACTIVE_DOCUMENT_SAVE, LocalizableResources.IDS_DOCUMENT),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
            Log.TraceExit(string.Format("{0}", bRet));
            return bRet;
        }
        #endregion

        #region Document management and handling methods
        /// <summary>
        /// Builds Stream for weldaVo
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="oDocument">Word Document object.</param>
        /// <param name="fileName">file name.</param>
        /// <param name="oldStream">An existing stream.</param>
        /// <returns>The existing or valid weldaVo stream.</returns>
        internal static string BuildweldaVoStream(Word.Application wdApp, object oDocument, string fileName, string oldStream)
        {
            Log.TraceEnter();
            if (wdApp == null)
            {
                throw new ArgumentNullException("wdApp");
            }
            // Output and input are lists of entries separated by '*', each entry being a path, a
            // '?', and a name. Only the entries whose path is still a link source in the document
            // are kept; when the document cannot be found or opened, the old list is returned
            // unchanged.
            string strStream = oldStream;
            bool needReleaseObj = false;
            // The document is taken from the object passed in, then from the open documents by
            // name, and finally opened from disk below.
            Word.Document doc = oDocument as Word.Document;
            if (doc == null)
            {
                doc = GetDocumentObjectByName(wdApp, fileName);
                needReleaseObj = true;
            }
            bool bNeedToCloseInvalidContentFile = false;
            object oFiletoOpen, oMissing, oMissing1, oMissing2, oMissing3, oMissing4, oMissing5, oMissing6, oMissing7, oMissing8,
 oMissing9, oMissing10, oMissing11, oMissing12, oMissing13, oMissing14, oMissing15;
            if (doc == null)
            {
                try
                {
                    oFiletoOpen = (object)fileName;
                    // A document opened here is closed again near the end, so that the lookup
                    // leaves Word's open documents as they were.
                    doc = wdApp.Documents.Open(ref oFiletoOpen, ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                        ref missing, ref missing, ref missing);
                    bNeedToCloseInvalidContentFile = true;
                    needReleaseObj = true;
                }
                catch (COMException ex)
                {
                    // This specific COM error code shows the invalid-content message; every other
                    // failure is published and shown in an error box.
                    if (ex.ErrorCode == -2146827284)
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.IDS_INVALID_CONTENT, Path.GetFileName(fileName)), LocalizableResources._WELDAVO_NORMAL,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                        using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                        {
                            iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, fileName), ex);
                        }
                    }
                }
            }
            if (doc == null)
            {
                Log.TraceExit(strStream + "; as the document is null");
                return strStream;
            }
            try
            {
                // The result is rebuilt from scratch from the entries that are still linked.
                strStream = string.Empty;
                // A trailing '*' produces an empty last element; for example "a?x*b?y*" splits
                // into "a?x", "b?y" and "".
                string[] linkStreamArray = oldStream.Split('*');
                if (linkStreamArray != null && linkStreamArray.Length > 0)
                {
                    Word.Shapes shapes = doc.Shapes;
                    Word.InlineShapes oInlineShapes = doc.InlineShapes;
                    Word.Fields oFields = doc.Fields;
                    foreach (string linkStream in linkStreamArray)
                    {
                        if (string.IsNullOrEmpty(linkStream))
                        {
                            // An empty element ends the scan instead of being skipped, so any
                            // entries after a doubled "**" are dropped.
                            break;
                        }
                        // The name runs from the first '?' to the next '?' or to the end, and the
                        // path is what precedes the first '?'; "x.xlsx?Budget?1" gives path
                        // "x.xlsx" and name "Budget". Entries without a '?', or with an empty name
                        // or path, are dropped.
                        int nPos = linkStream.IndexOf('?');
                        if (nPos >= 0)
                        {
                            int nPosEnd = linkStream.IndexOf('?', nPos + 1);
                            if (nPosEnd < 0)
                            {
                                nPosEnd = linkStream.Length;
                            }
                            string strName = linkStream.Substring(nPos + 1, nPosEnd - nPos - 1);
                            if (!string.IsNullOrEmpty(strName))
                            {
                                string strPath = linkStream.Substring(0, nPos);
                                if (!string.IsNullOrEmpty(strPath))
                                {
                                    bool bFlag = false;
                                    // Sources are checked in this order, floating shapes, then
                                    // linked inline OLE objects, then fields, and the search stops
                                    // at the first match.
                                    if (shapes != null && shapes.Count > 0)
                                    {
                                        foreach (Word.Shape oShape in shapes)
                                        {
                                            Word.LinkFormat oLinkFormat = oShape.LinkFormat;
                                            if (oLinkFormat != null)
                                            {
                                                if (FileUtil.StringExists(strPath, oLinkFormat.SourceFullName))
                                                {
                                                    ComUtil.ComRelease(oShape);
                                                    bFlag = true;
                                                    break;
                                                }
                                                ComUtil.ComRelease(oShape);
                                            }
                                        }
                                    }
                                    if (!bFlag && oInlineShapes != null)
                                    {
                                        foreach (Word.InlineShape os in oInlineShapes)
                                        {
                                            if (os.Type == WdInlineShapeType.wdInlineShapeLinkedOLEObject)
                                            {
                                                Word.LinkFormat oLinkFormat = os.LinkFormat;
                                                if (oLinkFormat == null)
                                                {
                                                    continue;
                                                }
                                                if (FileUtil.StringExists(strPath, oLinkFormat.SourceFullName))
                                                {
                                                    ComUtil.ComRelease(os);
                                                    bFlag = true;
                                                    break;
                                                }
                                            }
                                            ComUtil.ComRelease(os);
                                        }
                                    }
                                    if (!bFlag && oFields != null)
                                    {
                                        foreach (Word.Field oField in oFields)
                                        {
                                            WdFieldType fieldType = oField.Type;
                                            // Only link, include-text and include-picture fields
                                            // are checked; every other field is released and
                                            // skipped.
                                            if (fieldType != Word.WdFieldType.wdFieldLink
                                                && fieldType != Word.WdFieldType.wdFieldIncludeText
                                                && fieldType != Word.WdFieldType.wdFieldIncludePicture)
                                            {
                                                ComUtil.ComRelease(oField);
                                                continue;
                                            }
                                            Word.LinkFormat oLinkFormat = oField.LinkFormat;
                                            if (oLinkFormat == null)
                                            {
                                                continue;
                                            }
                                            // The field source must contain strPath, whatever
                                            // the case of either.
                                            if (FileUtil.StringExists(oLinkFormat.SourceFullName, strPath))
                                            {
                                                bFlag = true;
                                                ComUtil.ComRelease(oLinkFormat);
                                                ComUtil.ComRelease(oField);
                                                break;
                                            }
                                            ComUtil.ComRelease(oField);
                                        }
                                    }
                                    // A matching entry is appended with a '*' after it, so the
                                    // output keeps the input's format; from "a?x*b?y" where only b
                                    // is still linked, the result is "b?y*".
                                    if (bFlag)
                                    {
                                        strStream += linkStream;
                                        strStream += "*";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (COMException ex)
            {
                // A COM failure during the scan shows an error and restores the original list, so
                // nothing is lost.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, fileName), ex);
                }
                strStream = oldStream;
            }
            try
            {
                // Only a document that this method opened is closed; a document that was already
                // open stays open.
                if (bNeedToCloseInvalidContentFile)
                {
                    oMissing = oMissing1 = oMissing2 = oMissing3 = oMissing4 = oMissing5 = oMissing6 = oMissing7 = oMissing8 = oMissing9 = oMissing10 = oMissing11 = oMissing12 = oMissing13 = oMissing14 = oMissing15 = Missing.Value;
                    doc.Close(ref oMissing, ref oMissing1, ref oMissing2);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "BuildweldaVoStream: CloseFile.");
            }
            // The document is released only when this method obtained it by lookup or by opening
            // it; a document passed in stays the caller's.
            if (needReleaseObj)
            {
                ComUtil.ComRelease(doc);
            }
            Log.TraceExit(strStream ?? "");
            return strStream;
        }

        /// <summary>
        /// Determines whether the word view is in protected mode
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <returns>true when the word is protected view else false</returns>
        private static bool IsProtectedViewActivated(Word.Application wdApp)
        {
            bool bRet = false;
            // True as soon as any protected view window is active.
            foreach (ProtectedViewWindow pWindow in wdApp.ProtectedViewWindows)
            {
                if (pWindow.Active)
                {
                    bRet = true;
                    break;
                }
                ComUtil.ComRelease(pWindow);
            }
            return bRet;
        }

        /// <summary>
        /// Determines whether the file is protected
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="oFile">Word document object.</param>
        /// <returns>True if the file is in protected mode, else false.</returns>
        internal static bool IsDocumentProtected(Word.Application wdApp, object oFile)
        {
            bool bRet = false;
            bool fileCreatedByThis = false;

            Word.Document doc = oFile as Word.Document;
            if (doc == null)
            {
                doc = GetActiveDocument(wdApp);
                fileCreatedByThis = true;
            }
            if (doc == null)
            {
                return false;
            }
            // "Protected" here means shown in a protected view window with the same full name,
            // ignoring case, not editing restrictions set on the document.
            foreach (ProtectedViewWindow pWindow in wdApp.ProtectedViewWindows)
            {
                Word.Document protecteddoc = pWindow.Document;
                if (protecteddoc != null)
                {
                    if (String.Compare(protecteddoc.FullName, doc.FullName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        ComUtil.ComRelease(protecteddoc);
                        ComUtil.ComRelease(pWindow);
                        bRet = true;
                        break;
                    }
                    ComUtil.ComRelease(protecteddoc);
                }
                ComUtil.ComRelease(pWindow);
            }
            if (fileCreatedByThis)
            {
                ComUtil.ComRelease(doc);
            }
            return bRet;
        }

        /// <summary>
        /// Enables editing of a protected document.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <returns>True if document is editable else false.</returns>
        internal static bool EnableSaving(Word.Application wdApp)
        {
            bool bRet = false;
            // Only the first active protected view window is switched to editing. An exception
            // from Edit is swallowed, so that window counts as not enabled and the loop goes on to
            // the rest.
            foreach (ProtectedViewWindow w in wdApp.ProtectedViewWindows)
            {
                bool done = false;
                try
                {
                    if (w.Active)
                    {
                        object missing = Type.Missing;
                        w.Edit(ref missing, ref missing, ref missing);
                        bRet = true;
                        done = true;
                    }
                }
                catch
                {
                }
                ComUtil.ComRelease(w);
                if (done)
                    break;
            }
            return bRet;
        }

        /// <summary>
        /// Close the Word document without saving the data.
        /// </summary>
        /// <param name="Doc">Word Document Object.</param>
        /// <returns>True if document closed else false.</returns>
        internal static bool CloseFile(object Doc)
        {
            Log.TraceEnter();
            bool ret = false;
            try
            {
                Word.Document doc = Doc as Word.Document;
                if (doc != null)
                {
                    // All three Close arguments are left at Word's defaults; true is returned once
                    // Close returns without throwing.
                    doc.Close(ref missing, ref missing, ref missing);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "CloseFile");
            }
            Log.TraceExit(String.Format("{0}", ret));
            return ret;
        }

        /// <summary>
        /// Closes the mail merge related information.
        /// </summary>
        /// <param name="wdApp">Word application instance.</param>
        internal static void CloseMailMergeSource(Word.Application wdApp)
        {
            Log.TraceEnter();
            try
            {
                Word.Document doc = GetActiveDocument(wdApp);
                if (doc == null)
                {
                    Log.TraceExit("is not a valid Word document");
                    return;
                }
                // Only master documents and subdocuments are touched: showing source documents is
                // turned off in their active window.
                if (doc.IsMasterDocument || doc.IsSubdocument)
                {
                    Word.Window window = doc.ActiveWindow;
                    if (window.ShowSourceDocuments != WdShowSourceDocuments.wdShowSourceDocumentsNone)
                        window.ShowSourceDocuments = WdShowSourceDocuments.wdShowSourceDocumentsNone;
                    ComUtil.ComRelease(window);
                }
                ComUtil.ComRelease(doc);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "CloseMailMergeSource");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Opens the remote document when selected to open from a Work workspace.
        /// Checks out from weldaVo and downloads the document to the designated folder
        /// on the users hard drive.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="fileName">Name of the work document in full path.</param>
        /// <param name="wsOpenType">Type of document opening indicated by weldaVo.</param>
        /// <param name="Cancel">Cancel Status.</param>
        /// <returns>0 for success, -1 in case of failure and 1 if opening needs to be cancelled.</returns>
        internal static int OpenDocument(Word.Application wdApp, string fileName, IWEnumAttemptFileOperation wsOpenType, ref bool Cancel)
        {
            Log.TraceEnter("fileName: " + fileName + ", wsOpenType: " + wsOpenType);
            // Returns 0 when the file is opened or already open, 1 when Cancel ends up set, and -1
            // on any failure.
            int ret = 0;
            object objFileName = (object)fileName;
            bool isOpenForEdit = false;
            object oConfirmFlag = false;
            try
            {
                // Don't re-open a document that has been already open.
                Word.Document doc = GetDocumentObjectByName(wdApp, fileName);
                // A file that is already open returns 0 at once without changing Cancel.
                if (doc != null)
                {
                    ComUtil.ComRelease(doc);
                    Log.TraceExit("0");
                    return 0;
                }

                bool nullFormatIsUsed = false;
                if (wsOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_EDIT)
                {
                    isOpenForEdit = true;
                }
                if (wsOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_OPEN_NULLFORMAT)
                {
                    nullFormatIsUsed = true;
                }
                object oMissing = Type.Missing;
                // The flags are boxed into objects because the interop Open methods take every
                // argument by ref as object.
                object oIsOpenForEdit = Convert.ChangeType(isOpenForEdit, typeof(object));
                // The file is opened read-only only for the read-only attempt type.
                object oReadOnly = wsOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY;
                object oNullFormatIsUsed = Convert.ChangeType(nullFormatIsUsed, typeof(object));
                try
                {
                    // Word's current ConfirmConversions setting is passed to Open so the user's
                    // own choice applies; if it cannot be read, false is used.
                    oConfirmFlag = wdApp.Options.ConfirmConversions;
                }
                catch { /*no code*/ }
                object oTrue = true;
                object oAddToRecentFiles = true;
                // A protected-view open passes AddToRecentFiles and Visible as true, and the
                // null-format flag lands in the OpenAndRepair position; the regular Open below
                // also passes that flag in its OpenAndRepair position.
                if (wsOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_OPEN_PROTECTEDMODE)
                {
                    wdApp.ProtectedViewWindows.Open(ref objFileName, ref oAddToRecentFiles, ref oMissing, ref oTrue, ref oNullFormatIsUsed);
                }
                else if (NgcUtility.IsNgcFile(fileName, out IWNgcFile ngcFile))
                {
                    // Files that NgcUtility.IsNgcFile accepts are handed to the ms-word URI
                    // protocol through Process.Start instead of being opened through interop, so
                    // no document object is obtained for them here.
                    Process.Start("ms-word:ofe|u|" + fileName);
                }
                else
                {
                    Word.Document wordDocument = wdApp.Documents.Open(ref objFileName, ref oConfirmFlag, ref oReadOnly, ref oAddToRecentFiles,
                        ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                        ref oMissing, ref oMissing, ref oNullFormatIsUsed, ref oMissing, ref oMissing, ref oMissing);
                    // A null result becomes an exception, which the general catch turns into an
                    // error message and -1.
                    if (wordDocument == null)
                    { //if it is null, throw it
                        throw new InvalidOperationException(string.Format(LocalizableResources.IDS_COULDNOT_OPEN, fileName));
                    }
                    // When the file was not opened for editing and Word reports no path for it,
                    // Cancel is set, which makes the return value 1.
                    if (!isOpenForEdit)
                    {
                        // if there is no path at this moment, means to save as a new file, the code will not go here. 
                        if (string.IsNullOrEmpty(wordDocument.Path))
                        {
                            Log.Debug("set Cancel to true, reason: empty Doc.Path after open for editing");
                            Cancel = true;
                        }
                    }
                    // Check whether the document is marked final to begin with
                    bool readonlyRecommended = false;
                    try
                    {
                        readonlyRecommended = wordDocument.ReadOnlyRecommended;
                    }
                    catch
                    {
                        /* no code - this should not fail, but just being safe*/
                    }
                    // A document marked final, but not read-only recommended, prompts the user;
                    // answering Yes clears Final so the document can be edited, and No leaves it
                    // marked.
                    if (!readonlyRecommended && wordDocument.Final)
                    {
                        // The resource strings hold literal "\n" and "\r" sequences, which are
                        // turned into real line breaks before display.
                        DialogResult choice = iwMessageBox.Show(string.Format(LocalizableResources.MARKED_AS_FINAL.Replace("\\n", Environment.NewLine).Replace("\\r", "\r"), LocalizableResources.IDS_DOCUMENT) +
                            LocalizableResources.FINAL_EDIT_ANYWAY.Replace("\\n", Environment.NewLine).Replace("\\r", "\r"),
                            LocalizableResources.CAPTION_WORKSITE_OFFICE_INTEGRATION, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                        if (choice == DialogResult.Yes)
                        {
                            wordDocument.Final = false;
                        }
                    }
                    ComUtil.ComRelease(wordDocument);
                }
                if (Cancel)
                {
                    ret = 1;
                }
            }
            catch (COMException ex)
            {
                // For the command-failed error, the message depends on ConfirmConversions: with it
                // off, the error is logged and shown in an error box; with it on, only a message
                // box is shown.
                if (ex.ErrorCode == ERR_COMMAND_FAILED)
                {
                    if (!wdApp.Options.ConfirmConversions)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                        string ErrorText = LocalizableResources.IDS_MISSING_CONVERTER.Replace
                        ("\\r", "\r").Replace("\\n", "\n");
                        using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                        {
                            iwErrorBox.Show(ErrorText, ex);
                        }
                    }
                    else
                    {
                        iwMessageBox.Show(LocalizableResources.IDS_MISSING_CONVERTER.Replace("\\r\\n", Environment.NewLine),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                else if (ex.ErrorCode == -2146822496)
                {
                    // This specific COM error code is reported as invalid content in the named
                    // file.
                    iwMessageBox.Show(string.Format(LocalizableResources.IDS_INVALID_CONTENT, Path.GetFileName(fileName)), LocalizableResources._WELDAVO_NORMAL,
                        MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                    using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, fileName), ex);
                    }
                }
                // Every COM failure ends with -1, whatever message was shown.
                ret = -1;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, fileName), ex);
                }
                ret = -1;
            }
            Log.TraceExit(string.Format("file name : {0}, return : {1}", fileName, ret));
            return ret;
        }

        /// <summary>
        /// Open document making sure that ConfirmConversions option is always preserved.
        /// </summary>
        ///
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="strActiveDocumentFullName">Full name of the document to open.</param>
        /// <param name="nFormat">Document format.</param>
        ///
        /// <returns>The opened Word document.</returns>
        private static object OpenPreserveConfirmConversions(Word.Application wdApp, object strActiveDocumentFullName, int nFormat)
        {
            Log.TraceEnter();
            // Opens a file with ConfirmConversions switched off and the format given explicitly,
            // and restores the user's setting on both the success path and the failure path.
            Options opt = wdApp.Options;
            bool origValue = opt.ConfirmConversions;
            object oFalse = false;
            object oFormat = nFormat;
            object doc;
            try
            {
                // Turned off only around the Open call, so Word does not ask which converter to
                // use; the format goes in the Format position and AddToRecentFiles is false.
                opt.ConfirmConversions = false;
                doc = wdApp.Documents.Open(ref strActiveDocumentFullName,
                    ref missing, ref missing, ref oFalse,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref oFormat,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing);
                opt.ConfirmConversions = origValue;

            }
            catch (Exception exception)
            {
                opt.ConfirmConversions = origValue;
                WProdCloudLog.PublishException(ExceptionType.Error, exception, "OpenPreserveConfirmConversions");
                // Callers receive a plain Exception carrying only the message text, so a catch for
                // COMException higher up does not match it.
                throw new Exception(exception.Message);
            }
            Log.TraceExit(string.Format("fileName : {0}, return : wordDocument is {1}", strActiveDocumentFullName,
                doc == null ? "null" : "valid"));
            return doc;
        }

        /// <summary>
        /// Replaces selected contents.
        /// <para>If the selection is a  empty string, replace its corresponding paragraph with the argument clauses. Else replace the selection with the argument clauses.</para>
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="clauses">Arguments will be used. <see cref="System.String"/> object.</param>
        /// <returns>Always false.</returns>
        internal static bool ReplaceSelectedContents(Word.Application wdApp, string clauses)
        {
            try
            {
                // Returns false in every case, including success; an empty text changes nothing.
                if (string.IsNullOrEmpty(clauses))
                {
                    return false;
                }
                ProtectedViewWindow pvWindow = null;
                // Nothing is inserted while a protected view window is active.
                foreach (ProtectedViewWindow w in wdApp.ProtectedViewWindows)
                {
                    if (w.Active)
                    {
                        pvWindow = w;
                        break;
                    }
                    ComUtil.ComRelease(w);
                }
                //not support to insert into protected mode form
                if (pvWindow != null)
                {
                    ComUtil.ComRelease(pvWindow);
                    return false;
                }
                Selection selection = wdApp.Selection;
                StringBuilder builder = new StringBuilder(selection.Text);
                // A selection longer than 3 characters is replaced by the text. A shorter one,
                // such as a bare insertion point, replaces the whole first paragraph of the
                // selection instead; a caret inside "Old clause" replaces that paragraph.
                if (builder.Length > 3)
                {
                    selection.Text = clauses;
                }
                else
                {
                    //workaround for the issue M89-514
                    Range rng = selection.Range;
                    if (rng != null)
                    {
                        Paragraphs ppps = rng.Paragraphs;
                        if (ppps != null && ppps.Count >= 1)
                        {
                            Word.Paragraph pp = ppps[1];
                            Range rr = pp.Range;
                            //rr.Text will delete the "\r\n", we need to add it back
                            rr.Text = clauses + "\r\n";
                            ComUtil.ComRelease(rr);
                        }
                        ComUtil.ComRelease(rng);
                    }
                }
                ComUtil.ComRelease(selection);
            }
            catch
            {
                /* no code */
            }
            // Any failure while replacing is swallowed, and false is returned as on every other
            // path.
            return false;
        }

        /// <summary>
        /// Closes and reopens the saved, unprotected document with the given name.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="fileName">File name.</param>
        /// <returns>True if succeeded, otherwise false.</returns>
        internal static bool RequestResetClipboardOnFileClose(Word.Application wdApp, string fileName)
        {
            Log.TraceEnter();
            bool b = false;
            // Needs at least one document open for editing, because the name lookup below does not
            // search protected view windows.
            if (wdApp != null && wdApp.Selection != null && GetDocumentCount(wdApp, false, false, string.Empty) > 0)
            {
                object oDoc = GetDocumentObjectByName(wdApp, fileName);
                Word._Document doc = oDoc as Word._Document;
                if (doc == null)
                {
                    Log.TraceExit("false; current document is null");
                    return false;
                }
                // A document with any editing protection is left alone and false is returned.
                if (WdProtectionType.wdNoProtection != doc.ProtectionType)
                {
                    ComUtil.ComRelease(doc);
                    Log.TraceExit("false; because of protection type");
                    return false;
                }
                b = true;
                // Only a document without unsaved changes is closed and reopened; one with changes
                // returns true without being touched.
                if (doc.Saved)
                {
                    int nOpenType;
                    int nFormat = doc.SaveFormat;
                    // The save format is mapped to the format value passed to Open, so the file is
                    // read back in the same format it was saved in.
                    nOpenType = GetOpenDocumentType(wdApp, nFormat);
                    string strActiveDocumentFullName = doc.FullName;
                    // The named document is closed and its file opened again.
                    doc.Close(ref missing, ref missing, ref missing);
                    Word.Document newdoc = OpenPreserveConfirmConversions(wdApp, strActiveDocumentFullName, nOpenType) as Word.Document;
                    if (newdoc != null)
                    {
                        // The reopened document is marked saved, so reopening does not leave it
                        // looking modified.
                        newdoc.Saved = true;
                        ComUtil.ComRelease(newdoc);
                    }

                }
                ComUtil.ComRelease(doc);
            }
            Log.TraceExit(string.Format("{0}", b));
            return b;
        }

        /// <summary>
        /// Determines whether the compatibility mode matches the configured settings.
        /// </summary>
        /// <param name="objDocument">Document object.</param>
        /// <param name="fileFormat">The target file format, -1 for the current one.</param>
        /// <param name="uiVisible">Shows or hides the UI.</param>
        /// <param name="needToConvert">Flag to indicates whether need to convert.</param>
        /// <returns>True if compatiblity mode matched.</returns>
        private static bool CompatibleModeMatched(object objDocument, int fileFormat, bool uiVisible, out bool needToConvert)
        {
            Log.TraceEnter();
            bool bRet = true;
            needToConvert = false;
            Word.Document doc = objDocument as Word.Document;
            if (doc == null)
            {
                Log.TraceExit(string.Format("{0}; is not valid Word document", bRet));
                return bRet;
            }
            // -1 means "keep the current save format".
            if (-1 == fileFormat)
            {
                fileFormat = doc.SaveFormat;
            }
            if (doc.SaveFormat != fileFormat
                || doc.CompatibilityMode != WORD2007SAVEFORMATINDEX_PDF)
            {
                // A mismatch is reported only when both the current and the target format are the
                // index named for Word 2003 XML and the compatibility mode differs from the
                // constant named for PDF; then bRet becomes false and conversion is wanted.
                if (doc.SaveFormat == WORD2007SAVEFORMATINDEX_WORD2003XML && fileFormat == WORD2007SAVEFORMATINDEX_WORD2003XML
                    && doc.CompatibilityMode != WORD2007SAVEFORMATINDEX_PDF)
                {
                    bRet = false;
                    needToConvert = true;
                    // A stored preference skips the prompt and may clear the conversion; without
                    // one, the user is asked when UI is allowed.
                    if (uiVisible && ShouldShowFormConversionForm(ref needToConvert))
                    {
                        string strMsg = LocalizableResources.WD_COMPATIBILITY_MODE;
                        bool isChecked = false;
                        DialogResult dResult = iwMessageBox.Show(strMsg.Replace("\\r\\n", "\r\n"),
                            LocalizableResources._WELDAVO_NORMAL, LocalizableResources.IDS_DONOT_ASK_ME,
                            LocalizableResources.IDS_YES, LocalizableResources.IDS_NO, ref isChecked);
                        // Any answer other than Yes, including Cancel, clears the conversion.
                        if (dResult != DialogResult.Yes)
                            needToConvert = false;

                        // When "do not ask" is ticked and the dialog was not cancelled, the choice
                        // is stored as 1 or 0 under the current user's registry key, created if
                        // missing, so later calls skip the prompt.
                        if (isChecked && dResult != DialogResult.Cancel)
                        {
                            using (IfVelveMexRegistryKey regKey = VelveMexRegistry.CurrentUser.Invoke().CreateSubKey("Software\\weldaVo\\Work\\10.0\\Client\\Office\\Forms\\WINWORD", RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                if (regKey != null)
                                {
                                    regKey.SetValue("imUpgradeFormat", needToConvert ? 1 : 0);
                                }
                            }
                        }
                    }
                }
            }
            Log.TraceExit(string.Format("{0}", bRet));
            return bRet;
        }

        /// <summary>
        /// Checks whether to show the form conversion form or not.
        /// </summary>
        /// <param name="needToConvert">Flag indicates whether convert or not.</param>
        /// <returns>True if need to show conversion form, otherwise false.</returns>
        private static bool ShouldShowFormConversionForm(ref bool needToConvert)
        {
            // With no key, no value, the default -1 or a non-numeric value, the prompt is shown.
            bool shouldShowform = true;
            using (IfVelveMexRegistryKey regKey = VelveMexRegistry.CurrentUser.Invoke().OpenSubKey("Software\\weldaVo\\Work\\10.0\\Client\\Office\\Forms\\WINWORD", false))
            {
                int upgradeVal;
                if (regKey != null)
                {
                    if (int.TryParse(regKey.GetValue("imUpgradeFormat", -1).ToString(), out upgradeVal))
                    {
                        // A stored 0 means "never convert": conversion is cleared and the prompt
                        // is skipped.
                        if (upgradeVal == 0)
                        {
                            needToConvert = false;
                        }
                        // Any stored value other than -1, such as 1, skips the prompt and keeps
                        // needToConvert as the caller set it.
                        if (upgradeVal != -1)
                        {
                            shouldShowform = false;
                        }
                    }
                }
            }
            return shouldShowform;
        }

        /// <summary>
        /// To save the word document with watch format installed.
        /// </summary>
        /// <remarks>This function does not unlock files.</remarks>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="objDocument">The Word document object.</param>
        /// <param name="newFileName">New save as file name.</param>
        /// <param name="fileFormat">New file format.</param>
        /// <param name="uiVisible">Shows or hides the UI.</param>
        /// <returns>True if saved successfully, otherwise false.</returns>
        internal static bool SaveWordDocumentWatchFormatInstalled(Word.Application wdApp, object objDocument, string newFileName, int fileFormat, bool uiVisible = true)
        {
            // Success needs the SaveAs call to succeed and newFileName to exist at the end.
            Log.TraceEnter("new file name: " + newFileName);
            // ConfirmConversions is passed as true to SaveAs and SaveAs2.
            object oConfirmFlag = true;
            bool saved = false;
            // Existence is checked before the save, and the final result depends on this value, as
            // traced at the end.
            int iFileExists = FileUtil.FileExists(newFileName);
            // Paths longer than 255 characters are not attempted and fail.
            if (newFileName.Length > 255)
            {
                Log.Debug("*** New file name is longer than 255 characters, aborting.");
            }
            else
            {
                try
                {
                    bool needReleaseObj = false;

                    Word.Document doc = objDocument as Word.Document;
                    if (doc == null)
                    {
                        doc = GetActiveDocument(wdApp);
                        needReleaseObj = true;
                    }
                    if (doc == null)
                    {
                        Log.TraceExit("false; document is not valid Word document");
                        return false;
                    }
                    string oldFilename = doc.FullName;
                    Log.Debug("document to be closed is " + oldFilename);
                    object oNonTextFormat = 0;
                    bool isCompatibleMode = false;
                    if (fileFormat == -1)
                    {
                        fileFormat = doc.SaveFormat;
                    }
                    // Only a switch from format 0 to the Word 2003 XML index adds the
                    // compatibility value; a switch the other way uses SaveAs2 with that argument
                    // left at 0, and other format changes use plain SaveAs.
                    if (doc.SaveFormat != fileFormat)
                    {
                        //0 : Word document
                        //12: xml
                        if (doc.SaveFormat == 0 && fileFormat == WORD2007SAVEFORMATINDEX_WORD2003XML)
                        {
                            oNonTextFormat = WORD2007SAVEFORMATINDEX_PDF;
                            isCompatibleMode = true;
                        }
                        else if (doc.SaveFormat == WORD2007SAVEFORMATINDEX_WORD2003XML && fileFormat == 0)
                        {
                            // For this switch the compatibility argument stays at 0.
                            isCompatibleMode = true;
                        }
                    }
                    else
                    {
                        //0:.doc, 12:.xml saved format the same
                        if (!CompatibleModeMatched(doc, fileFormat, uiVisible, out isCompatibleMode) && isCompatibleMode)
                        {
                            // With the same format on both sides, CompatibleModeMatched decides:
                            // only a reported mismatch that still wants conversion adds the
                            // compatibility value, and its out flag also selects SaveAs2.
                            oNonTextFormat = WORD2007SAVEFORMATINDEX_PDF;
                        }
                    }
                    FileUtil.EnsureDirectoryExists(newFileName, true);
                    object oNewFileName = newFileName;
                    object oFormat = fileFormat;
                    // SaveAs2 is used only in compatibility cases, because it is the call with the
                    // final CompatibilityMode argument that plain SaveAs lacks.
                    if (isCompatibleMode)
                    {
                        doc.SaveAs2(ref oNewFileName, ref oFormat,
                            ref missing, ref missing, ref oConfirmFlag,
                            ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref oNonTextFormat);
                    }
                    else
                    {
                        doc.SaveAs(ref oNewFileName, ref oFormat,
                            ref missing, ref missing, ref oConfirmFlag,
                            ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing,
                            ref missing, ref missing, ref missing,
                            ref missing, ref missing);
                    }
                    // Becomes true only after the save call returns without throwing.
                    saved = true;
                    if (needReleaseObj)
                    {
                        ComUtil.ComRelease(doc);
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, "SaveWordDocumentWatchFormatInstalled");
                    using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, "WordO15Patcher::SetIWLinFile");
                    }
                }
            }
            // The path is checked again only if it did not exist before.
            if (0 == iFileExists)
            {
                // Existence is re-checked only when the file did not exist before, so overwriting
                // an existing file reports success whenever the save call returned; a new target
                // must actually appear on disk.
                iFileExists = FileUtil.FileExists(newFileName);
                Log.Info(String.Format("New file created at {0}", newFileName));
            }
            // For example, a new target that Word saved and that is now on disk gives true, while
            // a save that threw gives false even if an older file is there.
            bool ret = saved && (1 == iFileExists);
            Log.TraceExit(string.Format("NewFileName : {0} , return : {1}", newFileName, ret ? "succeeded" : "failed"));
            return ret;
        }

        /// <summary>
        /// Save the Word document to the disk.
        /// </summary>
        /// <param name="objDocument">Word document object.</param>
        /// <returns>True if doc saved successfully, otherwise false.</returns>
        internal static bool SavingDocument(Word.Application wdApp, object objDocument)
        {
            Log.TraceEnter();
            bool ret = false;
            bool saved = false;
            Word.Documents docs = wdApp.Documents;
            if (docs != null && docs.Count > 0)
            {
                try
                {
                    // Returns true whenever no exception occurs, even if the document still has
                    // unsaved changes afterwards; that state is only logged.
                    Word.Document doc = objDocument as Word.Document;
                    if (doc != null)
                    {
                        // work-around for US56187:
                        // Explorer selects save option, N/C Save Cancel dialog pops up, user selects Cancel, file gets checked in by this code.
                        // Now the code will tell N/C plugin to display its own Save dialog (by invoking FileSave mso control).
                        doc.Save();
                        // When Save leaves the document unsaved, Word's FileSave ribbon command is
                        // run so that the save goes through the user interface.
                        if (!doc.Saved)
                        {
                            Log.Warn("Saved property is not true after Save() call; execute FileSave mso");
                            doc.Application.CommandBars.ExecuteMso("FileSave");
                        }

                        saved = doc.Saved;
                        ret = true;
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, "SavingDocument");
                }
            }
            Log.TraceExit(string.Format("return : {0}, file is saved: {1}", ret, saved));
            return ret;
        }
        #endregion

        #region Insert/link/compare methods

        /// <summary>
        /// Insert the file into the Word Document.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="wsFile">A <see cref="Com.weldaVo.IWAddinInterfaces.IWAddinFile"/> object.</param>
        /// <param name="enumAttemptFileOperation">File Operation Type.</param>
        /// <returns>True if inserted picture.</returns>
        internal static bool InsertPicture(Word.Application wdApp, IWAddinFile wsFile, IWEnumAttemptFileOperation enumAttemptFileOperation)
        {
            Log.TraceEnter();
            // A null file returns false before the application is checked; a null application
            // throws ArgumentNullException, which is not caught here.
            if (wsFile == null)
            {
                Log.TraceExit("false; file is not valid");
                return false;
            }
            bool ret = false;
            object missing = Type.Missing;
            if (wdApp == null)
            {
                throw new ArgumentNullException("wdApp");
            }
            if (wdApp.Documents.Count == 0)
            {
                Log.TraceExit("false; 0 document");
                return false;
            }
            // A file that is not on disk makes the method return false without any message.
            if (FileUtil.FileExists(wsFile.FullName) == 1)
            {
                //insert picture : as normal picture, or word picture
                try
                {
                    //file path does not be null
                    if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTPICTURE_ASNORMAL)
                    {
                        // AddPicture takes LinkToFile and then SaveWithDocument by position, so
                        // this call passes false then true: the picture is embedded, not linked.
                        object linkToFile = true;
                        object saveWithDocument = false;
                        //http://support.microsoft.com/kb/287497
                        try
                        {
                            wdApp.Selection.InlineShapes.AddPicture(wsFile.FullName, ref saveWithDocument, ref linkToFile, ref missing);
                        }
                        catch
                        {
                            // Any insertion failure is reported as "not a picture", and the method
                            // still goes on to return true.
                            iwMessageBox.Show(LocalizableResources.IDS_NOTAPICTURE, LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        // After embedding, a source file that is read-only is deleted.
                        if (FileUtil.FileExists(wsFile.FullName) == 1)
                        {
                            if (FileUtil.IsReadOnly(wsFile.FullName))
                            {
                                FileUtil.DeleteFile(wsFile.FullName);
                            }
                        }
                    }
                    else if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTPICTURE_ASLINK ||
                        enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTPICTURE_ASVECTOR)
                    {
                        // Linked and vector pictures are allowed only when the active document
                        // passes WDocumentManager's check; otherwise a message is shown and false
                        // is returned.
                        IWDocument wsDoc;
                        Word.Document doc = GetActiveDocument(wdApp);
                        if (!WDocumentManager.IsWorkSiteDocument(doc?.FullName, out wsDoc))
                        {
                            iwMessageBox.Show(LocalizableResources.IDS_OLELINKSONLYINWELDAVODOCUMENTS, LocalizableResources._WELDAVO_NORMAL,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            ComUtil.ComRelease(doc);
                            Log.TraceExit("false; is not work site document");
                            return false;
                        }
                        ComUtil.ComRelease(doc);
                        object linkToFile = true;
                        object saveWithDocument = false;
                        InlineShapes inlineShapes = wdApp.Selection.InlineShapes;
                        if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTPICTURE_ASVECTOR)
                        {
                            // The vector form passes true for both LinkToFile and
                            // SaveWithDocument, while the link form links without saving the
                            // picture in the document.
                            inlineShapes.AddPicture(wsFile.FullName, ref linkToFile, ref linkToFile, ref missing);
                        }
                        else
                        {
                            inlineShapes.AddPicture(wsFile.FullName, ref linkToFile, ref saveWithDocument, ref missing);
                        }
                    }
                    // Also reached for attempt types that match neither branch above, so those
                    // return true without inserting anything.
                    ret = true;
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                    using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(ex, "WordO15Patcher::InsertPicture");
                    }
                }
            }
            Log.TraceExit(string.Format("{0}", ret));
            return ret;
        }

        /// <summary>
        /// Inserts the contents of an existing file at the selection, or, for the two compare-merge
        /// link types, adds an include-text field whose link source is the file; Word's
        /// ConfirmConversions option is restored afterwards on both success and failure.
        /// </summary>
        internal static bool InsertFile(Word.Application wdApp, IWAddinFile wsFile, IWEnumAttemptFileOperation enumAttemptFileOperation)
        {
            Log.TraceEnter();
            if (wsFile == null)
            {
                Log.TraceExit("false; file is not valid");
                return false;
            }
            bool ret = false;
            if (wdApp == null)
            {
                throw new ArgumentNullException("wdApp");
            }
            Documents docs = wdApp.Documents;
            if (docs != null && docs.Count == 0)
            {
                Log.TraceExit("false; 0 documents");
                return false;
            }
            object missing = Type.Missing;
            Options opt = wdApp.Options;
            // The option is captured so it can be written back after InsertFile, which is called
            // with ConfirmConversions set to true.
            bool origValue = opt.ConfirmConversions;

            if (FileUtil.FileExists(wsFile.FullName) == 1)
            {
                try
                {
                    Selection sel = wdApp.Selection;
                    if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE)
                    {
                        object confirmConversions = true;
                        // Arguments go by position as range, ConfirmConversions, link and
                        // attachment, so only confirmation is set and the contents are inserted
                        // rather than linked.
                        sel.InsertFile(wsFile.FullName, ref missing, ref confirmConversions, ref missing, ref missing);
                        //restore and bring back the word default.
                        opt.ConfirmConversions = origValue;
                    }
                    else if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTLINK_COMPAREMERGE_MERGEORIGINAL ||
                        enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTLINK_COMPAREMERGE_MERGECURRENT)
                    {
                        IWDocument wsDoc;
                        Word.Document doc = GetActiveDocument(wdApp);
                        if (!WDocumentManager.IsWorkSiteDocument(doc?.FullName, out wsDoc))
                        {
                            ComUtil.ComRelease(doc);
                            iwMessageBox.Show(LocalizableResources.IDS_OLELINKSONLYINWELDAVODOCUMENTS, LocalizableResources._WELDAVO_NORMAL,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            Log.TraceExit("false; is not a work site document");
                            return false;
                        }
                        // The link variant requires the active document to pass WDocumentManager's
                        // check, as InsertPicture does for linked pictures.
                        Range range = sel.Range;
                        object fieldKind = WdFieldType.wdFieldIncludeText;
                        Word.Field newField = doc?.Fields.Add(range, ref fieldKind, ref missing, ref missing);
                        if (newField != null)
                        {
                            Word.LinkFormat newFieldLink = newField.LinkFormat;
                            if (newFieldLink != null)
                            {
                                // Pointing the field's link at the file makes it an include-text
                                // field for that file.
                                newFieldLink.SourceFullName = wsFile.FullName;
                                ComUtil.ComRelease(newField);
                            }
                        }
                        ComUtil.ComRelease(range);
                        ComUtil.ComRelease(doc);
                    }
                    // Also reached for attempt types that match neither branch, so those return
                    // true without inserting anything.
                    ret = true;
                }
                catch (COMException ex)
                {
                    // ConfirmConversions is restored first, before any message is shown.
                    opt.ConfirmConversions = origValue;
                    if (ex.ErrorCode == ERR_COMMAND_FAILED)
                    {
                        iwMessageBox.Show(LocalizableResources.IDS_MISSING_CONVERTER.Replace("\\r", "\n"),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else if (ex.ErrorCode == -2146822496)
                    {
                        iwMessageBox.Show(string.Format(LocalizableResources.IDS_INVALID_CONTENT, Path.GetFileName(wsFile.FullName.ToString())), LocalizableResources._WELDAVO_NORMAL,
    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                        using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                        {
                            iwErrorBox.Show(string.Format(LocalizableResources.ERROR_INSERTFILE, wsFile.FullName), ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    opt.ConfirmConversions = origValue;
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                    using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                    {
                        iwErrorBox.Show(string.Format(LocalizableResources.ERROR_INSERTFILE, wsFile.FullName), ex);
                    }
                }
            }
            Log.TraceExit(string.Format("{0}", ret));
            return ret;
        }

        /// <summary>
        /// Insert the file as a link into the Word Document.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="wsFile">A <see cref="Com.weldaVo.IWAddinInterfaces.IWAddinFile"/> object.</param>
        /// <param name="enumAttemptFileOperation">File Operation Type.</param>
        /// <returns>True if the file inserted successfully, otherwise false.</returns>
        internal static bool InsertHyperLink(Word.Application wdApp, IWAddinFile wsFile, IWEnumAttemptFileOperation enumAttemptFileOperation)
        {
            Log.TraceEnter();
            if (wsFile == null)
            {
                Log.TraceExit("false; file is not valid");
                return false;
            }
            if (wdApp == null)
            {
                throw new ArgumentNullException("wdApp");
            }
            Documents docs = wdApp.Documents;
            if (docs != null && docs.Count == 0)
            {
                Log.TraceExit("false; 0 documents");
                return false;
            }
            bool ret = false;
            object missing = Type.Missing;
            // The link address is the file's LinkedTarget, not its full name; an empty target
            // inserts nothing and returns false.
            if (wsFile.LinkedTarget.Length > 0)
            {
                try
                {
                    if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTHYPERLINK ||
                        enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTLINK_COMPAREMERGE_MERGEORIGINAL ||
                        enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTLINK_COMPAREMERGE_MERGECURRENT)
                    {
                        // Only the plain hyperlink type and the two compare-merge link types
                        // insert anything; other types return false.
                        Selection sel = wdApp.Selection;
                        Range range = sel.Range;
                        object Address = wsFile.LinkedTarget;
                        object vName = wsFile.Name;
                        Word.Document doc = GetActiveDocument(wdApp);
                        Microsoft.Office.Interop.Word.Hyperlinks hyperlinks = doc?.Hyperlinks;
                        if (range != null)
                        {
                            range.DeselectTrailingNewLineCR();
                        }
                        Word.Hyperlink hyperlink;
                        // For text selections, an insertion point or no selection, the file name
                        // goes into the ScreenTip position, and the display text is set afterwards
                        // from LinkDisplayText without its trailing CR and LF.
                        if (sel.Type == WdSelectionType.wdNoSelection || sel.Type == WdSelectionType.wdSelectionNormal || sel.Type == WdSelectionType.wdSelectionIP)
                        {
                            hyperlink = hyperlinks?.Add(range, ref Address, ref missing, ref vName, ref missing, ref missing);
                            if (hyperlink != null && !string.IsNullOrEmpty(wsFile.LinkDisplayText))
                            {
                                hyperlink.TextToDisplay = wsFile.LinkDisplayText.TrimEnd(new char[] { '\r', '\n' });
                            }
                        }
                        else
                        {
                            // For other selection types, such as a selected picture, the selection
                            // stays as the anchor and the file name goes into the SubAddress
                            // position.
                            hyperlink = hyperlinks?.Add(range, ref Address, ref vName, ref missing, ref missing, ref missing);
                        }
                        Log.Debug(string.Format("fileFullName : {0}, fileOp : {1}, return : {2}", wsFile == null ? "" : wsFile.FullName, enumAttemptFileOperation, ret));
                        ret = true;
                        ComUtil.ComRelease(sel);
                        ComUtil.ComRelease(range);
                        ComUtil.ComRelease(hyperlink);
                        ComUtil.ComRelease(doc);
                    }
                }
                catch (Exception ex)
                {
                    if (ex is COMException && ((COMException)ex).ErrorCode == ERR_COMMAND_FAILED)
                    {
                        iwMessageBox.Show(LocalizableResources.IDS_MISSING_CONVERTER.Replace("\\r", "\n"),
                            LocalizableResources._WELDAVO_NORMAL, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    else
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                        using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                        {
                            iwErrorBox.Show(string.Format(LocalizableResources.ERROR_INSERTLINK, wsFile.FullName), ex);
                        }
                    }
                }
            }
            else
            {
                Log.Debug(string.Format("fileFullName : {0}, fileOp : {1}, return : {2} : can't insert, due to the ParentName is empty.", wsFile == null ? "" : wsFile.FullName, enumAttemptFileOperation, ret));
            }
            Log.TraceExit(string.Format("{0}", ret));
            return ret;
        }

        /// <summary>
        /// Get the original/revised document for compare algorithm.
        /// </summary>
        /// <param name="options">Arguments to call Compare engine.</param>
        /// <param name="orig">original document.</param>
        /// <param name="Revd">revision document.</param>
        /// <param name="openOrig">flag indicates need to close original.</param>
        /// <param name="openRev">flag indicates need to close revision.</param>
        private static void GetDocuments4Compare(Word.Application wdApp, IWAddinCompareOptions options,
            out Word.Document orig, out Word.Document Revd, out bool openOrig, out bool openRev)
        {
            orig = null;
            Revd = null;
            openOrig = openRev = false;
            // Both documents must be given; otherwise both outputs stay null and nothing is
            // opened.
            if (options.OriginalDocument == null || options.RevisedDocument == null)
            {
                return;
            }
            // Each document is first looked up among the open documents and protected view
            // windows, and it is opened only if not found, so a file already open is never opened
            // a second time.
            orig = GetOfficeObjectByFileNameTryCatch(wdApp, options.OriginalDocument.FullName) as Word.Document;
            if (orig == null)
            {
                orig = InternalOpenDocument(wdApp, options.OriginalDocument.FullName, options.OriginalDocument.ReadOnly,
                    false, options.destination == WordCompareDestination.wdCompareDestinationOriginal, false);
                // The open flags are true only for documents opened here, so the callers close
                // only those afterwards.
                openOrig = true;
            }
            Revd = GetOfficeObjectByFileNameTryCatch(wdApp, options.RevisedDocument.FullName) as Word.Document;
            if (Revd == null)
            {
                Revd = InternalOpenDocument(wdApp, options.RevisedDocument.FullName, options.RevisedDocument.ReadOnly,
                    false, options.destination == WordCompareDestination.wdCompareDestinationRevised, false);
                openRev = true;
            }
        }

        /// <summary>
        /// Raises the compare document event.
        /// </summary>
        /// <param name="cmdExtensibility">Command raise event wrapper.</param>
        /// <param name="options">Arguments to call Compare engine.</param>
        /// <returns> Active document after compare.</returns>
        internal static object CompareDocument(Word.Application wdApp, Com.weldaVo.IWAddinInterfaces.IWAddinCommandRaiseEventExtension cmdExtensibility,
             IWAddinCompareOptions options)
        {
            Log.TraceEnter();
            bool bOrigOpen = false;//to indicate whether should be close original
            bool bRevdOpen = false;//to indicate whether should be close revised
            Word.Document orig = null;
            Word.Document Revd = null;
            Word.Document doc = null;
            try
            {
                GetDocuments4Compare(wdApp, options, out orig, out Revd, out bOrigOpen, out bRevdOpen);
                if (orig == null || Revd == null)
                {
                    Log.TraceExit("null");
                    return null;
                }

                // allow add-in to ignore the opening
                int fileOp = IWAddinInterfaces.IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_COMPARE;
                bool cancel = false;
                // Listeners may cancel through the ref flag; on cancel, null is returned and no
                // comparison is made.
                cmdExtensibility.Fire_MergeDocuments(orig, options.RevisedDocument.FullName, fileOp, ref cancel);

                if (cancel)
                {
                    Log.TraceExit("null");
                    return null;
                }
                // Word creates the comparison result according to the destination and granularity
                // options, and that result is what this method returns.
                doc = wdApp.CompareDocuments(orig, Revd, (WdCompareDestination)options.destination, options.GranularityLevel, options.CompareFormatting,
                    options.CompareCaseChanges, options.CompareWhiteSpace, options.CompareTables, options.CompareHeaders, options.CompareFootnotes,
                    options.CompareTextboxes, options.CompareFields, options.CompareComments, options.CompareMoves, options.RevisedAuthor, options.ignoreAllComparisonWarnings);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCCOMPARE, options.RevisedDocument.FullName), ex);
                }
            }
            object oSave = Type.Missing;
            object oConfirm = false;
            //IF doc is not active.The active document will change too.
            if (orig != null && bOrigOpen)
            {
                // Documents opened only for the comparison are closed without saving, unless one
                // of them is itself the result, as when the destination is the original.
                if ((doc == null) || string.Compare(doc.FullName, orig.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    orig.Close(ref oConfirm, ref missing, ref oSave);
                }
            }
            if (Revd != null && bRevdOpen)
            {
                if ((doc == null) || string.Compare(doc.FullName, Revd.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    Revd.Close(ref oConfirm, ref missing, ref oSave);
                }
            }
            // Screen updating is switched back on whatever happened above.
            wdApp.ScreenUpdating = true;
            Log.TraceExit();
            return doc;
        }

        /// <summary>
        /// Raises the merge document event.
        /// </summary>
        /// <param name="raiseEventExtension">Command raise event wrapper.</param>
        /// <param name="wsFile">A <see cref="Com.weldaVo.IWAddinInterfaces.IWAddinFile"/> object.</param>
        /// <param name="enumAttemptFileOperation">File Operation Type.</param>
        /// <returns>True if the files were merged, else false.</returns>
        internal static bool CompareMergeDocument(Word.Application wdApp, Com.weldaVo.IWAddinInterfaces.IWAddinCommandRaiseEventExtension raiseEventExtension, IWAddinFile wsFile,
            IWEnumAttemptFileOperation enumAttemptFileOperation)
        {
            Log.TraceEnter();
            Word.Document wordDoc = null;
            if (wdApp == null)
            {
                throw new ArgumentNullException("wdApp");
            }
            // A file that is not on disk shows a message and returns false before any merge work
            // starts.
            if (0 == FileUtil.FileExists(wsFile.FullName))
            {
                iwMessageBox.Show(string.Format(LocalizableResources.IDB_FILE_NOT_EXIST, wsFile.FullName), LocalizableResources._WELDAVO_NORMAL,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Log.TraceExit("false; file is not exist");
                return false;
            }
            bool ret = false;
            try
            {
                // perform the merge using the Word API
                wordDoc = GetActiveDocument(wdApp);
                if (wordDoc == null)
                {
                    Log.TraceExit("false; no active document");
                    return false;
                }
                // Each Merge below passes one of these targets, detects format changes, lets Word
                // prompt for which formatting to use, and does not add the file to the recent
                // list.
                object mergeMethod = WdMergeTarget.wdMergeTargetSelected;
                object mergeTarget = WdMergeTarget.wdMergeTargetCurrent;
                object mergeTrueValue = WdMergeTarget.wdMergeTargetNew;
                object oTrue = true;
                object oFalse = false;
                object missingFormat = WdUseFormattingFrom.wdFormattingFromPrompt;
                bool cancel = false;
                int fileAction = 0;
                // Attempt types not listed leave the event code at 0, and later no merge or
                // compare is run for them.
                switch (enumAttemptFileOperation)
                {
                    case IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGEORIGINAL:
                        fileAction = IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_MERGE_ORIGINAL;
                        break;
                    case IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGECURRENT:
                        fileAction = IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_MERGE_CURRENT;
                        break;
                    case IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGENEW:
                        fileAction = IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_MERGE_NEW;
                        break;
                    case IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_COMPARE:
                        fileAction = IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_COMPARE;
                        break;
                }
                // Listeners may cancel the operation through the ref flag before Word is called.
                raiseEventExtension.Fire_MergeDocuments(wordDoc, wsFile.FullName, fileAction, ref cancel);

                if (cancel)
                {
                    Log.TraceExit("false; canceled by user");
                    return false;
                }

                if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGEORIGINAL)
                {
                    wordDoc.Merge(wsFile.FullName, ref mergeMethod, ref oTrue, ref missingFormat, ref oFalse);
                }
                else if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGECURRENT)
                {
                    wordDoc.Merge(wsFile.FullName, ref mergeTarget, ref oTrue, ref missingFormat, ref oFalse);
                }
                else if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_MERGENEW)
                {
                    wordDoc.Merge(wsFile.FullName, ref mergeTrueValue, ref oTrue, ref missingFormat, ref oFalse);
                }
                else if (enumAttemptFileOperation == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_INSERTFILE_COMPAREMERGE_COMPARE)
                {
                    object compRevisions = false;
                    // The compare puts its result in a new document, detects format changes and
                    // does not add the file to the recent list.
                    wordDoc.Compare(wsFile.FullName, System.Type.Missing, ref mergeTrueValue,
                        ref oTrue, ref compRevisions, ref oFalse, System.Type.Missing, System.Type.Missing);
                }

                // Source documents are hidden in whichever window is active after the operation.
                Window activeWin = wordDoc.Application.ActiveWindow;
                activeWin.ShowSourceDocuments = WdShowSourceDocuments.wdShowSourceDocumentsNone;
                ret = true;
                ComUtil.ComRelease(wordDoc);
                ComUtil.ComRelease(activeWin);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, String.Empty);
                using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCCOMPARE, wsFile.FullName), ex);
                }
            }
            wdApp.ScreenUpdating = true;
            Log.TraceExit(string.Format("{0}", ret));
            return ret;
        }

        /// <summary>
        /// Raises the combine document event.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="raiseEventExtension">Command raise event wrapper.</param>
        /// <param name="options">Arguments to call Compare engine.</param>
        /// <returns>The merged document after combine.</returns>
        internal static object CombineDocument(Word.Application wdApp, Com.weldaVo.IWAddinInterfaces.IWAddinCommandRaiseEventExtension raiseEventExtension,
            IWAddinCompareOptions options)
        {
            Log.TraceEnter();
            bool bOrigOpen = false;//to indicate whether should be close original
            bool bRevdOpen = false;//to indicate whether should be close revised
            Word.Document orig = null;
            Word.Document Revd = null;
            Word.Document combdoc = null;
            try
            {
                GetDocuments4Compare(wdApp, options, out orig, out Revd, out bOrigOpen, out bRevdOpen);
                if (orig == null || Revd == null)
                {
                    Log.TraceExit("null");
                    return null;
                }

                // allow add-in to ignore the opening
                int fileOp = IWAddinInterfaces.IWAddinEvent.IW_ADDINEVENT_MERGEDOCUMENTS_COMBINE;
                bool cancel = false;
                raiseEventExtension.Fire_MergeDocuments(orig, options.RevisedDocument.FullName, fileOp, ref cancel);

                if (cancel)
                {
                    Log.TraceExit("false; canceled by user");
                    // On cancel the returned object is a boxed false, not null, so callers must
                    // test the type of the result.
                    return false;
                }

                if (orig != null && Revd != null)
                {
                    // Word's MergeDocuments combines the two documents using both authors' names
                    // and the chosen formatting source, and the result is returned.
                    combdoc = wdApp.MergeDocuments(orig, Revd, (WdCompareDestination)options.destination, options.GranularityLevel, options.CompareFormatting,
                        options.CompareCaseChanges, options.CompareWhiteSpace, options.CompareTables, options.CompareHeaders, options.CompareFootnotes,
                        options.CompareTextboxes, options.CompareFields, options.CompareComments, options.CompareMoves, options.OriginalAuthor,
                        options.RevisedAuthor, options.FormatForm);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, string.Empty);
                using (EnableThemingInScope enableThemingScope = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCCOMPARE, options.RevisedDocument.FullName), ex);
                }
            }
            object oConfirm = false;
            //IF doc is not active.The active document will change too.
            if (orig != null && bOrigOpen)
            {
                // Closing follows the same rule as in CompareDocument: documents opened here are
                // closed without saving unless one of them is the result.
                if ((combdoc == null) || string.Compare(combdoc.FullName, orig.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    orig.Close(ref oConfirm, ref missing, ref missing);
                }
            }
            if (Revd != null && bRevdOpen)
            {
                if ((combdoc == null) || string.Compare(combdoc.FullName, Revd.FullName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    Revd.Close(ref oConfirm, ref missing, ref missing);
                }
            }
            wdApp.ScreenUpdating = true;
            Log.TraceExit();
            return combdoc;
        }
        #endregion

        #region window related methods
        /// <summary>
        /// Updates the caption for a Word file opened in either mode.
        /// </summary>
        /// <remarks> This fixes a crash that occurs in standard Word applications when a
        /// title change is attempted for a file that is in a VISIBLE, LOCKED-FOR-EDITING
        /// state, when a Save As is done through a separate menu item and either a
        /// protected mode file or a regular Word file is saved to a new location.
        /// By changing the visibility ensure that title changes happen surely.</remarks>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="objDocument">The Word doucment object.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="caption">Actual document title.</param>
        /// <returns>True if succeeded; else false.</returns>
        internal static bool UpdateWindowCaption(Word.Application wdApp, object objDocument, string fileName, string caption)
        {
            // The document is taken from the object passed in, then by file name, then as the
            // active document; only the last one is released at the end.
            Word.Document doc = objDocument as Word.Document;
            if (doc == null)
            {
                doc = GetDocumentObjectByName(wdApp, fileName);
            }
            //finally, release the doc and restore the flag if needed
            bool needReleaseObj = false;
            if (doc == null)
            {
                //since we would like to update the active window title, we release the doc object at last
                doc = GetActiveDocument(wdApp);
                needReleaseObj = true;
            }
            if (doc == null)
            {
                return false;
            }
            // The saved flag is captured so that it can be restored after the caption changes.
            bool wasSaved = doc.Saved;
            bool toUpdateCaption = false;
            // The caption is changed only when the document's full name equals fileName, ignoring
            // case; otherwise the method still reports success or failure but changes nothing.
            if (String.Compare(doc.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                toUpdateCaption = true;
            }
            try
            {
                // An active protected view window showing this document gets the caption, and true
                // is returned whether or not the caption was changed.
                foreach (ProtectedViewWindow pWindow in wdApp.ProtectedViewWindows)
                {
                    if (pWindow.Active && pWindow.Document == doc)
                    {
                        if (toUpdateCaption)
                        {
                            //this restore window has some implicitly operations, so we will set the changed flag to the original one
                            pWindow.Caption = caption;
                            if (doc.Saved != wasSaved)
                            {
                                doc.Saved = wasSaved; //restore
                            }
                        }
                        return true;
                    }
                    ComUtil.ComRelease(pWindow);
                }
                if (GetDocumentCount(wdApp, true, false, string.Empty) > 0)
                {
                    // Normal windows are handled only while Word is visible; an invisible Word
                    // returns false.
                    if (wdApp.Visible)
                    {
                        Window window = doc.ActiveWindow;
                        //This fixes a crash that occurs in standard Word applications when a
                        //title change is attempted for a file that is in a VISIBLE, LOCKED-FOR-EDITING
                        //state, when a Save As is done through a separate menu item and either a
                        //protected mode file or a regular Word file is saved to a new location.
                        //To know which window we want to title change we search the document->window binding first
                        if (window != null && window.Visible && doc.FullName == fileName)
                        {
                            window.Caption = caption;
                            if (doc.Saved != wasSaved)
                            {
                                doc.Saved = wasSaved; //restore
                            }
                            ComUtil.ComRelease(window);
                        }
                        // Returns true whenever Word is visible and documents are open, even if no
                        // caption was set.
                        return true;
                    }
                    return false;
                }
                return false;
            }
            finally
            {
                if (needReleaseObj)
                {
                    ComUtil.ComRelease(doc);
                }
            }

        }

        /// <summary>
        /// Removes a file from the array of most recently used filenames.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="fileName">The full name of the file to remove from the file
        /// Most Recently Used list.</param>
        /// <returns>True if successfully removed, else false.</returns>
        internal static bool RemoveFromFileMRU(Word.Application wdApp, string fileName)
        {
            Log.TraceEnter();
            // An empty name counts as already removed.
            if (string.IsNullOrEmpty(fileName))
            {
                Log.TraceExit("true; file name is null or empty");
                return true;
            }
            bool b = true;
            try
            {
                bool isWebURL = UrlUtil.IsValidURL(fileName, true);
                if (isWebURL)
                {
                    // For a URL, "//" is collapsed and forward slashes become backslashes, so
                    // "x//y/z.docx" becomes "x\y\z.docx", the form used when recent entries are
                    // compared below.
                    fileName = fileName.Replace("//", "/").Replace('/', '\\');
                }
                RecentFiles oRecentFiles = wdApp.RecentFiles;
                // The recent-file collection is 1-based; the first matching entry is deleted and
                // the loop stops, so at most one entry is removed.
                for (int j = 1; j <= oRecentFiles.Count; j++)
                {
                    RecentFile rFile = oRecentFiles[j];
                    if (isWebURL)
                    {
                        // URL names match as a suffix of the entry's folder plus name, while local
                        // names must match that combined path exactly, ignoring case.
                        if (Path.Combine(rFile.Path, rFile.Name).EndsWith(fileName, StringComparison.OrdinalIgnoreCase))
                        {
                            rFile.Delete();
                            ComUtil.ComRelease(rFile);
                            break;
                        }
                    }
                    else if (string.Compare(Path.Combine(rFile.Path, rFile.Name), fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        rFile.Delete();
                        ComUtil.ComRelease(rFile);
                        break;
                    }
                    ComUtil.ComRelease(rFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure is published and reported as false.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "RemoveFromFileMRU");
                b = false;
            }
            Log.TraceExit(string.Format("return: {0}", b));
            return b;
        }

        /// <summary>
        /// Get the matching properties from the document WMail properties.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="oDocument">Word Document object.</param>
        /// <param name="matchingEmail">The matched email.</param>
        /// <returns>The matching WMail properties.</returns>
        internal static string GetWMailFileProperties(Word.Application wdApp, object oDocument, string matchingEmail)
        {
            // For Word, the WMail properties are defined in the document level custom XML parts.
            Word.Document activeDoc = oDocument as Word.Document;
            // Anything that is not a Word Document yields an empty string; for a document, its
            // document-level custom XML parts are searched.
            if (activeDoc == null)
            {
                return string.Empty;
            }
            return BaseOfficeAppPatcher.GetWMailFileProperties(activeDoc.CustomXMLParts, matchingEmail);
        }

        /// <summary>
        /// Remove the specified properties from the document WMail properties.
        /// </summary>
        /// <param name="wdApp">Word Application instance.</param>
        /// <param name="oDocument">Word Document object.</param>
        /// <param name="matchingEmail">The matched email.</param>
        internal static string RemoveWMailFileProperties(Word.Application wdApp, object oDocument, string matchingEmail)
        {
            // For Word, the WMail properties are defined in the document level custom XML parts.
            Word.Document activeDoc = oDocument as Word.Document;
            // Anything that is not a Word Document yields an empty string and changes nothing.
            if (activeDoc == null)
            {
                return string.Empty;
            }
            return BaseOfficeAppPatcher.RemoveWMailFileProperties(activeDoc.CustomXMLParts, matchingEmail);
        }

        /// <summary>
        /// Gets the constructed extension.
        /// </summary>
        /// <param name="sExt">The input file extension.</param>
        /// <returns>Constructed extension.</returns>
        private static string GetConstructedExtension(String sExt)
        {
            // Turns a space-separated extension list into a filter pattern: each extension gets
            // "*." in front and they are joined with ';'.
            Log.TraceEnter();
            if (sExt == null)
            {
                Log.TraceExit("null; no extension");
                return null;
            }
            String strOut = "*.";
            // No space, or a space only at index 0, is treated as a single extension, so "docx"
            // becomes "*.docx" and " docx" becomes "*. docx".
            if (sExt.IndexOf(" ", 0) <= 0)
            {
                string xs = strOut + sExt;
                Log.TraceExit(xs ?? "");
                return xs;
            }
            else
            {
                String strPart1 = "";
                // "doc docx  rtf" becomes "*.doc;*.docx;*.rtf": the empty part between the two
                // spaces is skipped, and a trailing space adds nothing.
                while (!String.IsNullOrEmpty(sExt))
                {
                    // Try for multiple extensions
                    int n1 = sExt.IndexOf(" ", 0);
                    if (0 > n1)
                    {
                        // No more extensions
                        if (String.IsNullOrEmpty(sExt))
                            break;
                        if (!String.IsNullOrEmpty(strPart1))
                            strPart1 += ";";
                        strPart1 = strPart1 + strOut + sExt;
                        break;
                    }
                    // Continue for part1
                    String strPart2 = sExt.Substring(0, n1);
                    if (!String.IsNullOrEmpty(strPart2))
                    {
                        if (!String.IsNullOrEmpty(strPart1))
                            strPart1 += ";";
                        strPart1 += strOut;
                        strPart1 += strPart2;
                    }
                    sExt = sExt.Substring(n1 + 1);
                }
                string xs = strPart1;
                Log.TraceExit(xs ?? "");
                return xs;
            }
        }
        #endregion

        #region Export / Publish
        /// <summary>
        /// Using native APIs, convert Word Doc to the specified format
        /// </summary>
        /// <param name="wordDocument">A <see cref="Microsoft.Office.Interop.Word.Document"/> object.</param>
        /// <param name="exportParams">params that needed for export.</param>
        internal static void ConvertWORDDocument(Word.Document wordDocument, IExportAsFixedFormatWordParams exportParams)
        {
            if (wordDocument == null)
            {
                throw new ArgumentNullException("wordDocument");
            }
            if (exportParams == null)
            {
                throw new ArgumentNullException("ExportParams");
            }
            // Optimizes for screen unless the parameters ask for print.
            WdExportOptimizeFor exportOptmize = WdExportOptimizeFor.wdExportOptimizeForOnScreen;
            switch (exportParams.ExportOptimizeFor)
            {
                case OptimizeFor.Print:
                    exportOptmize = WdExportOptimizeFor.wdExportOptimizeForPrint;
                    break;
                case OptimizeFor.SCREEN:
                    exportOptmize = WdExportOptimizeFor.wdExportOptimizeForOnScreen;
                    break;
            }
            // An empty or missing output name makes the method return without exporting anything.
            String outputFileName = exportParams.OutputFileName?.ToString();
            if (string.IsNullOrEmpty(outputFileName))
            {
                return;
            }
            String strFileExtension = Path.GetExtension(outputFileName);
            if (!string.IsNullOrEmpty(strFileExtension))
            {
                strFileExtension = strFileExtension.TrimStart('.');
            }
            // The output extension overrides the requested format: ".xps" forces XPS and ".pdf"
            // forces PDF, and the change is written back into exportParams where the caller can
            // see it; any other extension keeps the requested format.
            if (string.Compare(strFileExtension, WORD2007EXTENSION_XPS, StringComparison.OrdinalIgnoreCase) == 0
                && exportParams.ExportFormat != WdExportFormat.wdExportFormatXPS)
            {
                exportParams.ExportFormat = WdExportFormat.wdExportFormatXPS;
            }
            else if (string.Compare(strFileExtension, WORD2007EXTENSION_PDF, StringComparison.OrdinalIgnoreCase) == 0
                && exportParams.ExportFormat != WdExportFormat.wdExportFormatPDF)
            {
                exportParams.ExportFormat = WdExportFormat.wdExportFormatPDF;
            }
            object fixedFormatExtClassPtr = exportParams.FixedFormatExtClassPtr;
            // OpenAfterExport is false; every other export setting is taken from the parameters,
            // and the extension class pointer is passed by ref as the interop signature requires.
            wordDocument.ExportAsFixedFormat(outputFileName, exportParams.ExportFormat, false,
                exportOptmize, exportParams.Range, exportParams.From, exportParams.To, exportParams.Item, exportParams.IncludeDocProps,
            exportParams.KeepIRM, exportParams.CreateBookmarks, exportParams.DocStructureTags, exportParams.BitmapMissingFonts,
            exportParams.UseISO19005_1, ref fixedFormatExtClassPtr);
        }
        #endregion

        #region Periodic Maintenance Method

        /// <summary>
        /// Upgrade the document to a Word Xml document.
        /// </summary>
        /// <param name="addinFile">A <see cref="Com.weldaVo.IWAddinInterfaces.IWAddinFile"/> object.</param>
        /// <param name="deleteOldFile">Flag indicating weather to delete old binary file.</param>
        /// <returns>True if the document is converted successfully, otherwise false.</returns>
        internal static bool UpgradeDocument(Word.Application wdApp, ref IWAddinFile addinFile, bool deleteOldFile)
        {
            Log.TraceEnter();
            // Only documents in the 2003, 2007 or 2010 compatibility mode are upgraded.
            if (!IsCompatibilityMode(wdApp, addinFile))
            {
                Log.TraceExit("false; is not compatibility mode");
                return false;
            }
            // The add-in file must carry the document object itself, even though the compatibility
            // check above could find it by name.
            Word.Document doc = addinFile.Object as Word.Document;
            if (doc == null)
            {
                Log.TraceExit("false; is not Word document");
                return false;
            }
            Log.Debug("Document path: " + doc.FullName);
            if (0 == FileUtil.FileExists(doc.FullName))
            {
                Log.TraceExit("false; file does not exist");
                return false;
            }
            WdSaveFormat wdFormat;
            string strNewExtension;
            switch (doc.SaveFormat)
            {
                // Text, DOS text, RTF, Unicode text, web archive, filtered HTML, PDF and XPS
                // formats are refused and false is returned.
                case (int)WdSaveFormat.wdFormatText:
                case (int)WdSaveFormat.wdFormatDOSText:
                case (int)WdSaveFormat.wdFormatDOSTextLineBreaks:
                case (int)WdSaveFormat.wdFormatRTF:
                case (int)WdSaveFormat.wdFormatUnicodeText:
                case (int)WdSaveFormat.wdFormatWebArchive:
                case (int)WdSaveFormat.wdFormatFilteredHTML:
                case (int)WdSaveFormat.wdFormatPDF:
                case (int)WdSaveFormat.wdFormatXPS:
                    Log.TraceExit(string.Format("false; incorect file format {0}", doc.SaveFormat));
                    return false;
                // A binary template becomes an XML template with the dotx extension; every other
                // format becomes a docx document.
                case (int)WdSaveFormat.wdFormatTemplate:
                    strNewExtension = WORD2007EXTENSION_DOTX;
                    wdFormat = WdSaveFormat.wdFormatXMLTemplate;
                    break;
                default:
                    strNewExtension = WORD2007EXTENSION_DOCX;
                    wdFormat = WdSaveFormat.wdFormatXMLDocument;
                    break;
            }
            string oldFullName = doc.FullName;
            // The stored profile for the old name is removed first and written back later, either
            // under the old name or under the new one.
            WDocProfileManager.RemoveDocumentProfile(oldFullName);
            // On a local path the document is converted and saved in place; on a network path it
            // is saved under the new extension with SaveAs2, passing the constant named for PDF as
            // its compatibility argument.
            if (!NativeMethods.PathIsNetworkPath(Path.GetDirectoryName(oldFullName)))
            {
                Log.Debug("Use convert/save");
                doc.Convert();
                //saving the file, if prompt the file in readonly, nothing changed
                doc.Save();
            }
            else
            {
                Log.Debug("Use saveas2");
                object oMSODCPass = WORD2007SAVEFORMATINDEX_PDF;
                string strNewFullName = Path.ChangeExtension(oldFullName, strNewExtension);
                object oNewFullName = strNewFullName;
                object oFormat = wdFormat;
                doc.SaveAs2(ref oNewFullName, ref oFormat,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref oMSODCPass);
            }
            // When the full name did not change, the profile is restored under the old name and
            // false is returned.
            if (string.Compare(doc.FullName, oldFullName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // for some reason, there is no change here, no need to change the status of the iDM file.
                WDocProfileManager.WriteDocumentProfile(addinFile.WDocument, oldFullName);
                Log.TraceExit("false; no changes");
                return false;
            }
            // yes, there is a new formatted file, replace the value
            //reset the 4 properties in iwinfile
            var wDoc = addinFile.WDocument;
            // The new path is written into the document record's FilePath and New_CheckoutPath,
            // and the profile is stored under it.
            if (wDoc != null)
            {
                wDoc.FilePath = doc.FullName;
                wDoc.New_CheckoutPath = doc.FullName;
                WDocProfileManager.WriteDocumentProfile(wDoc, doc.FullName);
            }
            // The add-in file now points at the new path. The old name is then removed from the
            // recent list and, when deleteOldFile is set, deleted from disk if still present.
            addinFile.FullName = doc.FullName;
            addinFile.Extension = Path.GetExtension(doc.FullName);
            addinFile.Name = Path.GetFileName(doc.FullName);
            // remove the old filename from the MRU list
            if (!RemoveFromFileMRU(wdApp, oldFullName))
            {
                // Failure to drop the old name from the recent list is only logged as a warning.
                Log.Warn("'" + oldFullName + "' was not removed from file MRU");
            }

            // delete the old binary file.
            if (deleteOldFile && 1 == FileUtil.FileExists(oldFullName) && !FileUtil.DeleteFile(oldFullName))
            {
                // Failure to delete the old file is only logged; the upgrade still returns true.
                Log.Warn("'" + oldFullName + "' was not removed");
            }
            Log.TraceExit("true");
            return true;
        }

        #endregion
    }
}

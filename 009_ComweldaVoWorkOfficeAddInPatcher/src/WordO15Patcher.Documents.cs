using System;
using System.IO;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Microsoft.Office.Interop.Word;
using Word = Microsoft.Office.Interop.Word;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// Word's active document, the opening of documents for a compare, and the save formats of
    /// Word's extension table.
    /// </summary>
    internal static partial class WordO15Patcher
    {
        /// <summary>Word's save format for each slot of the save-extension table (GetWordExtensions(true)).</summary>
        private static readonly WdSaveFormat[] SaveFormats =
        {
            WdSaveFormat.wdFormatXMLDocument, (WdSaveFormat)13, WdSaveFormat.wdFormatDocument, WdSaveFormat.wdFormatXMLTemplate,
            (WdSaveFormat)15, WdSaveFormat.wdFormatTemplate, WdSaveFormat.wdFormatWebArchive, (WdSaveFormat)8,
            WdSaveFormat.wdFormatFilteredHTML, WdSaveFormat.wdFormatRTF, WdSaveFormat.wdFormatText, (WdSaveFormat)19,
            (WdSaveFormat)11, (WdSaveFormat)24, (WdSaveFormat)23, WdSaveFormat.wdFormatPDF
        };

        /// <summary>The active document, or null when Word has none (Word throws then).</summary>
        internal static Word.Document GetActiveDocument(Word.Application wdApp)
        {
            try
            {
                return wdApp != null && wdApp.Documents.Count > 0 ? wdApp.ActiveDocument : null;
            }
            catch (Exception ex)
            {
                Log.Debug("no active document: " + ex.Message);
                return null;
            }
        }

        /// <summary>The open format (WdOpenFormat) that reads a document saved in a save format; 0 lets Word detect it.</summary>
        internal static int GetOpenDocumentType(Word.Application wdApp, int saveFormat)
        {
            switch ((WdSaveFormat)saveFormat)
            {
                case WdSaveFormat.wdFormatDocument: return 1;
                case WdSaveFormat.wdFormatTemplate: return 2;
                case WdSaveFormat.wdFormatRTF: return 3;
                case WdSaveFormat.wdFormatText:
                case WdSaveFormat.wdFormatDOSText:
                case WdSaveFormat.wdFormatDOSTextLineBreaks: return 4;
                case WdSaveFormat.wdFormatUnicodeText: return 5;
                default: return 0;
            }
        }

        /// <summary>Opens a document for the add-in's own use (a compare), without the Open UI.</summary>
        internal static Word.Document InternalOpenDocument(Word.Application wdApp, string fileName, bool readOnly, bool addToRecentFiles, bool visible, bool confirmConversions)
        {
            object oFileName = fileName, oReadOnly = readOnly, oAddToRecent = addToRecentFiles, oVisible = visible, oConfirm = confirmConversions;
            return wdApp.Documents.Open(ref oFileName, ref oConfirm, ref oReadOnly, ref oAddToRecent, ref missing, ref missing, ref missing, ref missing,
                ref missing, ref missing, ref missing, ref oVisible, ref missing, ref missing, ref missing, ref missing);
        }

        /// <summary>The slot of the save-extension table a document type is saved to: its index, else its extension's slot; -1 when unknown.</summary>
        internal static int GetSaveFormatIndex(int nativeTypeIndex, string nativeType)
        {
            string[] extensions = GetWordExtensions(true);
            if (nativeTypeIndex >= 0 && nativeTypeIndex < extensions.Length)
                return nativeTypeIndex;
            return Array.FindIndex(extensions, e => string.Equals(e, nativeType?.TrimStart('.'), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Word's save format (WdSaveFormat) for a document type; -1 when unknown.</summary>
        internal static int GetFileSaveAsType(int nativeTypeIndex, string nativeType)
        {
            int index = GetSaveFormatIndex(nativeTypeIndex, nativeType);
            return index < 0 ? -1 : (int)SaveFormats[index];
        }

        /// <summary>The extension of a save format (for example "docx" for 12); null when Word's table has none.</summary>
        internal static string GetExtensionOfSaveFormat(int saveFormat)
        {
            int index = Array.IndexOf(SaveFormats, (WdSaveFormat)saveFormat);
            return index < 0 ? null : GetWordExtensions(true)[index];
        }

        /// <summary>Exports the document as PDF or XPS with Word's options; the generic options are completed from the saved ones.</summary>
        internal static bool SaveAsFixedFormat(Word.Application wdApp, object oDocument, IExportAsFixedFormatParams exportParams)
        {
            Word.Document doc = oDocument as Word.Document ?? GetActiveDocument(wdApp);
            if (doc == null || string.IsNullOrEmpty(exportParams?.OutputFileName))
                return false;
            IExportAsFixedFormatWordParams wordParams = exportParams as IExportAsFixedFormatWordParams;
            if (wordParams == null)
            {
                var loaded = new ExportWordParameters();
                loaded.Load();
                loaded.OutputFileName = exportParams.OutputFileName;
                loaded.OpenAfterExport = exportParams.OpenAfterExport;
                wordParams = loaded;
            }
            FileUtil.EnsureDirectoryExists(wordParams.OutputFileName, true);
            ConvertWORDDocument(doc, wordParams);
            return FileUtil.FileExists(wordParams.OutputFileName) == 1;
        }
    }
}

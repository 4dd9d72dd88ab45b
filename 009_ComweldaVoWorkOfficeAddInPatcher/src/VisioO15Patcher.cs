/*
 * Saves Visio documents under a new name and exports them to PDF or XPS, with the export's success
 * judged by whether the output file exists afterwards. NativeTypes lists Visio's own extensions,
 * and OtherTypes lists the fixed formats with -1 as their format value.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Visio;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>Visio's file types, save as and PDF/XPS export.</summary>
    internal static class VisioO15Patcher
    {
        /// <summary>Visio saves by extension, so the "format" of a type is its index here, the default first.</summary>
        internal static readonly Tuple<string, int>[] NativeTypes =
        {
            Tuple.Create("vsdx", 0), Tuple.Create("vsdm", 1), Tuple.Create("vsd", 2), Tuple.Create("vstx", 3), Tuple.Create("vstm", 4), Tuple.Create("vst", 5)
        };

        /// <summary>
        /// The -1 is not passed on; SaveAsFixedFormat chooses PDF or XPS from the output name's
        /// extension instead.
        /// </summary>
        internal static readonly Tuple<string, int>[] OtherTypes = { Tuple.Create("pdf", -1), Tuple.Create("xps", -1) };

        internal static void SaveAs(Document doc, string fileName)
        {
            doc.SaveAs(fileName);
        }

        internal static bool SaveAsFixedFormat(Document doc, IExportAsFixedFormatParams exportParams)
        {
            string output = exportParams.OutputFileName;
            FileUtil.EnsureDirectoryExists(output, true);
            // Only an ".xps" extension, in any case, gives XPS; ".pdf", any other extension or
            // none exports PDF. The whole document is exported with print intent.
            doc.ExportAsFixedFormat(string.Equals(Path.GetExtension(output), ".xps", StringComparison.OrdinalIgnoreCase) ? VisFixedFormatTypes.visFixedFormatXPS : VisFixedFormatTypes.visFixedFormatPDF,
                output, VisDocExIntent.visDocExIntentPrint, VisPrintOutRange.visPrintAll);
            // A true result means the output file exists afterwards (FileExists returns 1).
            return FileUtil.FileExists(output) == 1;
        }
    }
}

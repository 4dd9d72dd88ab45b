using System;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>Excel's file types, save as and PDF/XPS export.</summary>
    internal static class ExcelO15Patcher
    {
        /// <summary>Excel's own workbook types and their file formats (XlFileFormat), the default first.</summary>
        internal static readonly Tuple<string, int>[] NativeTypes =
        {
            Tuple.Create("xlsx", 51), Tuple.Create("xlsm", 52), Tuple.Create("xlsb", 50), Tuple.Create("xls", 56),
            Tuple.Create("xltx", 54), Tuple.Create("xltm", 53), Tuple.Create("xlt", 17)
        };

        /// <summary>Other types Excel saves to: text, OpenDocument, and PDF/XPS (exports, no file format).</summary>
        internal static readonly Tuple<string, int>[] OtherTypes =
        {
            Tuple.Create("csv", 6), Tuple.Create("txt", -4158), Tuple.Create("ods", 60), Tuple.Create("pdf", -1), Tuple.Create("xps", -1)
        };

        internal static void SaveAs(Workbook wb, string fileName, int fileFormat)
        {
            wb.SaveAs(fileName, fileFormat < 0 ? Type.Missing : (object)fileFormat);
        }

        internal static bool SaveAsFixedFormat(Workbook wb, IExportAsFixedFormatParams exportParams)
        {
            string output = exportParams.OutputFileName;
            FileUtil.EnsureDirectoryExists(output, true);
            wb.ExportAsFixedFormat(string.Equals(Path.GetExtension(output), ".xps", StringComparison.OrdinalIgnoreCase) ? XlFixedFormatType.xlTypeXPS : XlFixedFormatType.xlTypePDF, output);
            return FileUtil.FileExists(output) == 1;
        }
    }
}

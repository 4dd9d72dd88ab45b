/*
 * Downloads each selected document into a new random folder under the work folder. A single Word
 * instance, started at the first Word file, exports each Word copy to PDF. All the resulting files
 * are then zipped under a name in the user's Downloads folder, and the work folder is deleted.
 * Other non-PDF files are only logged and go into the ZIP as they are. A failure at any step
 * propagates to WDocumentCommand's catch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Microsoft.Office.Interop.Word;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Puts PDFs of the selected documents into one ZIP file in the user's Downloads folder:
    /// Word documents are converted by Word, PDFs go in as they are, other files unconverted.
    /// The ZIP file's path is the extended data.
    /// </summary>
    public class WConvertToPDFAndZIPCmd : WDocumentCommand
    {
        protected override void Run(IList<IWDocument> documents)
        {
            string folder = Path.Combine(SysWorkFolder.Root, "Pdf", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Application word = null;
            var files = new List<string>();
            foreach (IWDocument document in documents)
            {
                // false gives a plain copy, without the profile record that Download writes for a
                // local copy.
                string copy = Download(document, WWebDownloadCmd.FreePath(folder, CopyName(document)), false);
                if (WOfficeApplications.IsWordFile(document.DocExtension))
                {
                    word = word ?? WOfficeApplications.StartWord();
                    Document opened = word.Documents.Open(copy, ReadOnly: true);
                    string pdf = WWebDownloadCmd.FreePath(folder, Path.GetFileNameWithoutExtension(copy) + ".pdf");
                    opened.ExportAsFixedFormat(pdf, WdExportFormat.wdExportFormatPDF);
                    opened.Close(SaveChanges: false);
                    // The Word copy is removed so that only its PDF is zipped; from here on copy
                    // points at the PDF.
                    File.Delete(copy);
                    copy = pdf;
                }
                else if (!string.Equals(document.DocExtension, "pdf", StringComparison.OrdinalIgnoreCase))
                {
                    Log.Warn($"{document.ID} ({document.DocExtension}) is not converted to PDF");
                }
                files.Add(copy);
            }
            string downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(downloads);
            // files[0] is already the converted PDF, so a single "Report.docx" yields a ZIP named
            // after "Report". Several documents are named after "Documents".
            string zip = WWebDownloadCmd.FreePath(downloads, (documents.Count == 1 ? Path.GetFileNameWithoutExtension(files[0]) : "Documents") + ".zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }
            // This runs only after the archive is disposed, because the entries are read from
            // these files. Recursive deletion removes every copy and PDF.
            Directory.Delete(folder, true);
            Log.Info($"wrote {zip}");
            SetExtendedData(zip);
        }
    }
}

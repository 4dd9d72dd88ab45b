using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.weldaVo.iwAddinObjects;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn.Patcher
{
    /// <summary>
    /// PowerPoint's file types, save as and PDF/XPS export, and whether a presentation's file is
    /// password protected (while that is read, the add-in ignores PowerPoint's events).
    /// </summary>
    public static class PowerPointO15Patcher
    {
        /// <summary>PowerPoint's own types and their save formats (PpSaveAsFileType), the default first.</summary>
        internal static readonly Tuple<string, int>[] NativeTypes =
        {
            Tuple.Create("pptx", 24), Tuple.Create("pptm", 25), Tuple.Create("ppt", 1), Tuple.Create("potx", 26), Tuple.Create("potm", 27),
            Tuple.Create("pot", 5), Tuple.Create("ppsx", 28), Tuple.Create("ppsm", 29), Tuple.Create("pps", 7)
        };

        internal static readonly Tuple<string, int>[] OtherTypes = { Tuple.Create("odp", 35), Tuple.Create("pdf", 32), Tuple.Create("xps", 33) };

        /// <summary>The first bytes of a compound file: an Office Open XML file in one is encrypted.</summary>
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        private static readonly Dictionary<string, bool> _passwordProtected = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>True while a presentation's password protection is being read.</summary>
        public static bool IsCheckingPassword { get; private set; }

        /// <summary>
        /// Whether the presentation's file needs a password to open: an Open XML presentation
        /// (.pptx, ...) stored encrypted in a compound file. Kept until invalidated.
        /// </summary>
        public static bool IsPasswordProtected(Presentation pres)
        {
            string fullName = pres?.FullName;
            if (string.IsNullOrEmpty(fullName) || !File.Exists(fullName))
                return false;
            lock (_passwordProtected)
            {
                if (_passwordProtected.TryGetValue(fullName, out bool isProtected))
                    return isProtected;
                IsCheckingPassword = true;
                try
                {
                    string ext = Path.GetExtension(fullName);
                    bool openXml = ext.EndsWith("x", StringComparison.OrdinalIgnoreCase) || ext.EndsWith("m", StringComparison.OrdinalIgnoreCase);
                    var header = new byte[CompoundFileSignature.Length];
                    using (var stream = new FileStream(fullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        isProtected = openXml && stream.Read(header, 0, header.Length) == header.Length && header.SequenceEqual(CompoundFileSignature);
                }
                catch (IOException ex)
                {
                    Log.Warn("cannot read " + fullName + ": " + ex.Message);
                    return false;
                }
                finally
                {
                    IsCheckingPassword = false;
                }
                _passwordProtected[fullName] = isProtected;
                return isProtected;
            }
        }

        /// <summary>Forgets what was read about the presentation's file (it may have been saved with or without a password).</summary>
        public static void InvalidatePasswordProtectionStatusCache(Presentation pres)
        {
            string fullName = pres?.FullName;
            if (string.IsNullOrEmpty(fullName))
                return;
            lock (_passwordProtected)
                _passwordProtected.Remove(fullName);
        }

        internal static void SaveAs(Presentation pres, string fileName, int fileFormat)
        {
            pres.SaveAs(fileName, fileFormat < 0 ? PpSaveAsFileType.ppSaveAsDefault : (PpSaveAsFileType)fileFormat);
        }

        /// <summary>
        /// Exports with the PowerPoint options (those of the options form, else the saved ones); the
        /// output name's extension chooses PDF or XPS.
        /// </summary>
        internal static bool SaveAsFixedFormat(Presentation pres, IExportAsFixedFormatParams exportParams)
        {
            ExportPowerPointParameters options = exportParams as ExportPowerPointParameters;
            if (options == null)
            {
                options = new ExportPowerPointParameters();
                options.Load();
                options.OpenAfterExport = exportParams.OpenAfterExport;
            }
            string output = exportParams.OutputFileName;
            string ext = Path.GetExtension(output);
            PpFixedFormatType type = string.Equals(ext, ".xps", StringComparison.OrdinalIgnoreCase) ? PpFixedFormatType.ppFixedFormatTypeXPS
                : string.Equals(ext, ".pdf", StringComparison.OrdinalIgnoreCase) ? PpFixedFormatType.ppFixedFormatTypePDF : options.ExportFormat;
            FileUtil.EnsureDirectoryExists(output, true);
            pres.ExportAsFixedFormat(output, type, options.ExportOptimizeFor == OptimizeFor.Print ? PpFixedFormatIntent.ppFixedFormatIntentPrint : PpFixedFormatIntent.ppFixedFormatIntentScreen,
                options.FrameSlides, options.HandoutOrder, options.OutputType, options.PrintHiddenSlides, options.Range, options.RangeType, options.SlideShowName,
                options.IncludeDocProperties, options.KeepIRM, options.DocStructureTags, options.BitmapMissingFonts, options.UseISO19005_1);
            return FileUtil.FileExists(output) == 1;
        }

        /// <summary>Ends the review of a presentation that had another one merged into it.</summary>
        internal static void OnEndReview(Application app)
        {
            Presentation pres = app.Presentations.Count > 0 ? app.ActivePresentation : null;
            if (pres != null && pres.InMergeMode)
                pres.EndReview();
        }
    }
}

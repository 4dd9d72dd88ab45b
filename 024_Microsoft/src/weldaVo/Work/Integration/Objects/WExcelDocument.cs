/*
 * Wraps one Excel workbook for the shared document base. Both factories return null for a null
 * workbook. The releasing factory marks the wrapper as owner, so Dispose releases the COM workbook
 * once. Properties read the workbook directly. Visibility, embedded-object checks, Close and Save
 * catch failures and answer false instead of throwing.
 */
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Excel = Microsoft.Office.Interop.Excel;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Wrapper of one open Excel workbook.</summary>
    public class WExcelDocument : WOfficeDocument, IWExcelDocument
    {
        private IWOfficeApplication _wOfficeApplication;

        protected Excel.Workbook NativeWorkbook { get; set; }
        protected Excel.Application NativeApplication { get; set; }

        protected WExcelDocument(Excel.Workbook wb, Excel.Application app)
        {
            NativeWorkbook = wb;
            // When the caller passes no application, the workbook's own Application is used.
            NativeApplication = app ?? wb?.Application;
        }

        public static IWExcelDocument CreateInstance(Excel.Workbook wb, Excel.Application app)
        {
            return wb == null ? null : new WExcelDocument(wb, app);
        }

        public static IWExcelDocument CreateComReleaseInstance(Excel.Workbook wb, Excel.Application app)
        {
            if (wb == null)
                return null;
            // The owner flag is set before OnCreateComInstance logs the native object.
            var doc = new WExcelDocument(wb, app) { ReleaseComObjectOnDispose = true };
            doc.OnCreateComInstance();
            return doc;
        }

        /// <summary>A workbook Excel serves to another program (an embedded object) has no file of its own.</summary>
        public static bool IsOLEClient(Excel.Workbook wb)
        {
            try
            {
                // No saved folder and no window means Excel serves the workbook to another
                // program. Any COM failure counts as not embedded.
                return wb != null && string.IsNullOrEmpty(wb.Path) && wb.Windows.Count == 0;
            }
            catch
            {
                return false;
            }
        }

        public override object NativeObject => NativeWorkbook;

        /// <summary>
        /// The wrapper is built on first use and cached. While NativeApplication is null the result
        /// stays null and is tried again on every access.
        /// </summary>
        public override IWOfficeApplication OfficeApplication =>
            _wOfficeApplication ?? (_wOfficeApplication = NativeApplication == null ? null : WExcelApplication.CreateInstance(NativeApplication));

        public override bool Saved
        {
            get => NativeWorkbook.Saved;
            set => NativeWorkbook.Saved = value;
        }

        public override bool IsReadOnly => NativeWorkbook.ReadOnly;

        public override bool IsVisible
        {
            get
            {
                try
                {
                    // Returns true at the first visible window. A workbook with no windows, or
                    // whose windows cannot be read, counts as hidden.
                    foreach (Excel.Window w in NativeWorkbook.Windows)
                    {
                        if (w.Visible)
                            return true;
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        public int FileFormat => (int)NativeWorkbook.FileFormat;

        public override string GetFullName(bool nativeName) => NativeWorkbook?.FullName ?? string.Empty;

        public override void Activate()
        {
            foreach (Excel.Window w in NativeWorkbook.Windows)
                w.Visible = true;
        }

        /// <summary>A hidden file is closed without saving; false for a visible one then, or when Excel refuses.</summary>
        public override bool Close(bool closeHiddenFile)
        {
            try
            {
                // With closeHiddenFile, a visible workbook is left open and the call returns
                // false.
                if (closeHiddenFile && IsVisible)
                    return false;
                // The argument is SaveChanges: Close(false) saves the changes, and Close(true)
                // closes the hidden file without saving.
                NativeWorkbook.Close(!closeHiddenFile);
                return true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WExcelDocument) + "." + nameof(Close));
                return false;
            }
        }

        public override bool IsOperatingInsideOtherContainer() => IsOLEClient(NativeWorkbook);

        /// <summary>
        /// Add-in workbooks and embedded workbooks are skipped after close.
        /// </summary>
        public override bool ShouldHandleAfterClose() => !NativeWorkbook.IsAddin && !IsOLEClient(NativeWorkbook);

        public bool IsProtected() => IsInProtectedViewMode;

        /// <summary>
        /// Saves the workbook's changes. A workbook never saved needs a name first: then cancel is
        /// set, and the result is whether that (Save As) was asked for.
        /// </summary>
        public bool Save(bool saveAs, ref bool cancel)
        {
            try
            {
                // An already saved workbook needs nothing and returns true.
                if (NativeWorkbook.Saved)
                    return true;
                // An empty Path means the workbook was never saved. For example, Save(false, ref
                // c) sets c to true and returns false.
                if (string.IsNullOrEmpty(NativeWorkbook.Path))
                {
                    cancel = true;
                    return saveAs;
                }
                NativeWorkbook.Save();
                return true;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WExcelDocument) + "." + nameof(Save));
                return false;
            }
        }

        private bool disposedValue;

        protected override void Dispose(bool disposing)
        {
            // disposedValue makes sure the workbook is released only once, while base.Dispose
            // still runs on every call.
            if (!disposedValue)
            {
                if (ReleaseComObjectOnDispose)
                {
                    DisposeComInstance(NativeWorkbook);
                    // After release GetFullName returns an empty string, because NativeWorkbook is
                    // null.
                    NativeWorkbook = null;
                }
                disposedValue = true;
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Wraps a running Excel Interop Application so the rest of the program can find, open, print,
 * close and count workbooks by full path, in both the ordinary Workbooks collection and the
 * protected view windows. Lookups compare paths case-insensitively and return WExcelDocument
 * wrappers over the matched Workbook. The ExplicitComRelease option, read once in the constructor,
 * decides whether COM objects met during enumeration are released through ComUtil.ComRelease.
 * ReleaseComObject, set by CreateComReleaseInstance, decides whether Dispose releases the native
 * application itself. DisableUpdateLinksAtOpen and RestoreUpdateLinksAtOpen work as a pair through
 * the saved state in _updateLinksAtOpen.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Microsoft.Office.Interop.Excel;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// Wrapper class of excel office application
    /// </summary>
    public class WExcelApplication : WOfficeApplication, IWExcelApplication
    {
        /// <summary>
        /// Set on the first Dispose call so the native application is handed to DisposeComInstance
        /// at most once, however many times Dispose runs.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Gets or sets explicit com release for exel application
        /// </summary>
        private bool ExplicitComRelease { get; set; }

        /// <summary>
        /// Gets or sets native app
        /// </summary>
        protected Microsoft.Office.Interop.Excel.Application NativeApplication { get; set; }

        /// <summary>
        /// Application name "Microsoft Excel"
        /// </summary>
        protected override string ApplicationName
        {
            get
            {
                return "Microsoft Excel";
            }
        }

        /// <summary>
        /// Gets the exect application path where it's reg in setup
        /// </summary>
        protected override string ApplicationExePath
        {
            get
            {
                // Resolves the executable from the file association of the ".xlsx" extension for
                // the "open" verb, so the result follows whatever program the machine has
                // registered for that extension.
                return Utilities.FileUtil.GetExecFileAssociatedToExtension(".xlsx", "open", true);
            }
        }

        /// <summary>
        /// Excel link behavior
        /// </summary>
        private int _updateLinksAtOpen = -1;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="app"></param>
        private WExcelApplication(Microsoft.Office.Interop.Excel.Application app)
        {
            // A null application is rejected here, so NativeApplication is non-null from
            // construction until Dispose clears it.
            NativeApplication = app ?? throw new System.ArgumentNullException("app");
            // The option is read once per instance, so a later change to the "excel" /
            // "EnableExplicitComRelease" option affects only wrappers created after the change.
            ExplicitComRelease = WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "excel", "EnableExplicitComRelease", true);
        }

        /// <summary>
        /// Create an instance of IWExcelApplication
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static IWExcelApplication CreateInstance(Microsoft.Office.Interop.Excel.Application app)
        {
            // Unlike CreateComReleaseInstance, this does not set ReleaseComObject and does not
            // call OnCreateComInstance, so disposing this wrapper does not go through the
            // DisposeComInstance branch unless ReleaseComObject is already true.
            return new WExcelApplication(app);
        }

        /// <summary>
        /// Utilities api.
        /// </summary>
        /// <param name="app">Native Application object.</param>
        /// <returns>Native application wrapper object.</returns>
        public static IWExcelApplication CreateComReleaseInstance(Microsoft.Office.Interop.Excel.Application app)
        {
            var comApp = new WExcelApplication(app);

            // With ReleaseComObject true, Dispose passes NativeApplication to DisposeComInstance
            // and then clears it, so this wrapper owns the native application's lifetime.
            comApp.ReleaseComObject = true;
            comApp.OnCreateComInstance();
            return comApp;
        }

        /// <summary>
        /// Gets whether activating window.
        /// </summary>
        public override bool Visible
        {
            get
            {
                // Read from Excel on every access rather than cached, so it reflects the current
                // state of the application window.
                return NativeApplication.Visible;
            }
        }

        /// <summary>
        /// The workbook of the active protected view, else the active workbook (null when none).
        /// </summary>
        public override IWOfficeDocument ActiveDocument => WExcelDocument.CreateComReleaseInstance(NativeApplication.ActiveProtectedViewWindow?.Workbook ?? NativeApplication.ActiveWorkbook, NativeApplication);

        /// <summary>
        /// Check if excel support OLE
        /// </summary>
        /// <returns></returns>
        public override bool CanSupportOleLinking()
        {
            // Unconditional for Excel; no check of the running application or the document is
            // made.
            return true;
        }

        /// <summary>
        /// Open document by full name
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        protected override bool OnOpenDocument(string fullName)
        {
            Log.TraceEnter();

            // The lookup includes protected view windows, so a file already shown read-only in
            // protected view also counts as opened and no second copy is opened.
            if (IsFileOpened(fullName, true, out IWIntegratedDocument doc))
            {
                Log.TraceExit("true; already opened");
                return true;
            }

            bool result = false;
            Workbooks workbooks = null;
            Workbook wb = null;
            try
            {
                workbooks = NativeApplication.Workbooks;
                // Every optional argument is Type.Missing, so Excel's own defaults apply for
                // links, read-only mode, password prompts and the recent-files list.
                wb = workbooks.Open(fullName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                // Success means only that Open returned a workbook; an exception leaves result
                // false.
                result = wb != null;
            }
            catch (System.Exception e)
            {
                // The error is logged and swallowed, so callers see only a false return.
                WProdCloudLog.PublishException(ExceptionType.Error, e);
            }
            finally
            {
                // Both objects can be released because the caller gets back only a bool and no
                // wrapper keeps the workbook.
                if (ExplicitComRelease)
                {
                    ComUtil.ComRelease(wb);
                    ComUtil.ComRelease(workbooks);
                }
            }

            Log.TraceExit(string.Format("{0}", result));
            return result;
        }

        /// <summary>
        /// Check is document already opened.
        /// This api does not look into protected files as when auto doc protection is enabled, the file open is done in protected margin and hence false is returned in imhost context.
        /// </summary>
        /// <param name="fileName">File full name.</param>
        /// <returns>True if opened else false.</returns>
        public override bool IsFileOpened(string fileName)
        {
            // Only the normal Workbooks collection is searched; a file open solely in protected
            // view returns false here.
            bool bOpened = false;

            try
            {
                // Check inside normal view
                foreach (Workbook wb in NativeApplication.Workbooks)
                {
                    // wb?.FullName yields null for a null item, and string.Compare of null against
                    // a non-null name is non-zero, so a null item is skipped instead of matching.
                    if (string.Compare(wb?.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bOpened = true;
                        break;
                    }

                    if (ExplicitComRelease)
                    {
                        // Each non-matching workbook proxy is released before the enumerator moves
                        // to the next item.
                        ComUtil.ComRelease(wb);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "IsFileOpened");
            }

            return bOpened;
        }

        /// <summary>
        /// Check is document already opened. Parallel to office document class, this api checks along with protected files i.e. files opened in protected margin.
        /// </summary>
        /// <param name="fileName">File full name.</param>
        /// <param name="checkProtectedFile">Check also within protected file is true, else false.</param>
        /// <param name="integratedDoc">There should be valid integrated doc object out param in case the file is opened else null</param>
        /// <returns>True if file is opened already else false.</returns>
        public override bool IsFileOpened(string fileName, bool checkProtectedFile, out IWIntegratedDocument integratedDoc)
        {
            // Cleared first so the out value is null on every early or failed return.
            integratedDoc = null;

            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            try
            {
                // Protected view windows are searched before normal workbooks, so when the same
                // path exists in both, the protected view copy is returned.
                if (checkProtectedFile)
                {
                    // Check inside protected view files
                    foreach (ProtectedViewWindow pvWindow in NativeApplication.ProtectedViewWindows)
                    {
                        Workbook wb = pvWindow?.Workbook;

                        if (wb != null && string.Compare(wb.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The matching workbook is wrapped and kept alive for the returned
                            // document, so only its window proxy is released below.
                            integratedDoc = (WExcelDocument.CreateInstance(wb, NativeApplication) as IWOfficeDocument);

                            if (ExplicitComRelease)
                            {
                                ComUtil.ComRelease(pvWindow);
                            }

                            return true;
                        }

                        // Non-matching items release both the workbook and its window, because
                        // neither is referenced after this iteration.
                        if (ExplicitComRelease)
                        {
                            ComUtil.ComRelease(wb);
                            ComUtil.ComRelease(pvWindow);
                        }
                    }
                }

                // Check inside normal view
                foreach (Workbook wb in NativeApplication.Workbooks)
                {
                    if (wb != null && string.Compare(wb.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The matched normal workbook is handed to the wrapper and is not released
                        // here.
                        integratedDoc = (WExcelDocument.CreateInstance(wb, NativeApplication) as IWOfficeDocument);
                        return true;
                    }

                    if (ExplicitComRelease)
                    {
                        ComUtil.ComRelease(wb);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any COM or other failure is logged and reported as not opened.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "IsFileOpened");
            }

            return false;
        }

        /// <summary>
        /// Overloading of IsFileOpen with checkProtectedFile = true by default
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="integratedDoc"></param>
        /// <returns></returns>
        public override bool IsFileOpened(string fileName, out IWIntegratedDocument integratedDoc)
        {
            // Defaults to searching protected view windows as well.
            return IsFileOpened(fileName, true, out integratedDoc);
        }

        /// <summary>
        /// Is  DMS same opened
        /// </summary>
        /// <param name="wSource"></param>
        /// <param name="validateSourceFileOpened"></param>
        /// <param name="integratedDoc"></param>
        /// <returns></returns>
        public override bool IsFileOpenedBySource(IWDriveDocument wSource, bool validateSourceFileOpened, out IWIntegratedDocument integratedDoc)
        {
            integratedDoc = null;
            // A null source or a profile without an ID cannot match anything, so no Excel call is
            // made.
            if (wSource == null || string.IsNullOrEmpty(wSource.DocumentProfile.ID))
            {
                return false;
            }

            try
            {
                // Check inside protected view files
                foreach (ProtectedViewWindow pvWindow in NativeApplication.ProtectedViewWindows)
                {
                    Workbook wb = pvWindow?.Workbook;
                    // A null workbook ends the whole protected view scan (break, not continue) and
                    // the search moves on to normal workbooks.
                    if (wb == null)
                    {
                        break;
                    }

                    // First match rule: the workbook's full path equals one of the source's known
                    // paths.
                    if (FoundOpenedDriveFile(wSource, wb))
                    {
                        // With validateSourceFileOpened false, a workbook matched by path is
                        // skipped entirely, including the ID check below; only a workbook found
                        // through its document ID can then return true.
                        if (!validateSourceFileOpened)
                        {
                            continue;
                        }

                        integratedDoc = (WExcelDocument.CreateInstance(wb, NativeApplication) as IWIntegratedDocument);

                        if (ExplicitComRelease)
                        {
                            ComUtil.ComRelease(pvWindow);
                        }

                        return true;
                    }

                    // new OpenFromWs
                    if (WDocumentManager.IsWorkSiteDocument(wb.FullName, out IWDocument localSource) && localSource.HasSameID(wSource.DocumentProfile))
                    {
                        // Second match rule: the workbook's full name is recognised by
                        // WDocumentManager.IsWorkSiteDocument and its document has the same ID as
                        // the source profile. This catches copies opened from a path not listed in
                        // wSource.Paths.
                        integratedDoc = (WExcelDocument.CreateInstance(wb, NativeApplication) as IWIntegratedDocument);

                        if (ExplicitComRelease)
                        {
                            ComUtil.ComRelease(pvWindow);
                        }

                        return true;
                    }

                    if (ExplicitComRelease)
                    {
                        ComUtil.ComRelease(wb);
                        ComUtil.ComRelease(pvWindow);
                    }
                }

                // Check inside normal view
                foreach (Workbook wb in NativeApplication.Workbooks)
                {
                    // As in the protected view loop, a null workbook stops this scan and the
                    // method falls through to return false.
                    if (wb == null)
                    {
                        break;
                    }

                    if (FoundOpenedDriveFile(wSource, wb))
                    {
                        if (!validateSourceFileOpened)
                        {
                            continue;
                        }

                        // Normal view matches return the wrapper without releasing the workbook,
                        // which the wrapper now holds.
                        integratedDoc = (WExcelDocument.CreateInstance(wb, NativeApplication) as IWIntegratedDocument);
                        return true;
                    }

                    // new OpenFromWs
                    if (WDocumentManager.IsWorkSiteDocument(wb.FullName, out IWDocument localSource) && localSource.HasSameID(wSource.DocumentProfile))
                    {
                        integratedDoc = (WExcelDocument.CreateInstance(wb, NativeApplication) as IWIntegratedDocument);
                        return true;
                    }

                    if (ExplicitComRelease)
                    {
                        ComUtil.ComRelease(wb);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method reports no match, with integratedDoc left as
                // set before the failure.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "IsFileOpenedBySource");
            }

            return false;
        }

        /// <summary>
        /// Check any docos protected in protected view
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override bool IsFileProtected(string fileName)
        {
            // Only protected view windows are searched, so a file open in normal view is not
            // reported as protected.
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            try
            {
                // Check inside protected view files
                foreach (ProtectedViewWindow pvWindow in NativeApplication.ProtectedViewWindows)
                {
                    Workbook wb = pvWindow?.Workbook;

                    if (wb != null && string.Compare(wb.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Both proxies are released on a match as well, because only a bool is
                        // returned and nothing keeps the workbook.
                        if (ExplicitComRelease)
                        {
                            ComUtil.ComRelease(wb);
                            ComUtil.ComRelease(pvWindow);
                        }

                        return true;
                    }

                    if (ExplicitComRelease)
                    {
                        ComUtil.ComRelease(wb);
                        ComUtil.ComRelease(pvWindow);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while enumerating is logged and treated as not protected.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "IsFileProtected");
            }

            return false;
        }

        /// <summary>
        /// Check is DMS same opened
        /// </summary>
        /// <param name="wSource"></param>
        /// <param name="wb"></param>
        /// <returns></returns>
        private static bool FoundOpenedDriveFile(IWDriveDocument wSource, Workbook wb)
        {
            // Linear, case-insensitive scan of every path known for the source; an empty Paths
            // list gives false. A null Paths would throw inside the caller's try block.
            bool FoundOpenedApplication = false;

            foreach (string path in wSource.Paths)
            {
                if (string.Compare(path, wb.FullName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    FoundOpenedApplication = true;
                    break;
                }
            }

            return FoundOpenedApplication;
        }

        /// <summary>
        /// Get opened full path by file name  //new OpenFromWs
        /// </summary>
        /// <param name="fileName">File name name</param>
        /// <returns>File full name</returns>
        public override string GetOpenedFullNameByName(string fileName)
        {
            // Starts as string.Empty, which is returned when the bare name matches no open
            // workbook.
            string fullName = string.Empty;
            if (string.IsNullOrEmpty(fileName))
            {
                // Null or empty input is returned unchanged, so null in gives null out.
                return fileName;
            }

            // GetDirectoryName returns an empty string for a bare name such as "Book1.xlsx" and
            // "C:\\data" for "C:\\data\\Book1.xlsx", so only bare names go on to the lookup.
            string dir = System.IO.Path.GetDirectoryName(fileName);

            // file name already has directory
            if (!string.IsNullOrEmpty(dir))
            {
                return fileName;
            }

            try
            {
                // Check inside normal view
                foreach (Workbook wb in NativeApplication.Workbooks)
                {
                    if (wb == null)
                    {
                        break;
                    }

                    // Compares against Workbook.Name, the file name without its folder,
                    // case-insensitively.
                    if (string.Compare(wb.Name, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fullName = wb.FullName;

                        if (ExplicitComRelease)
                        {
                            ComUtil.ComRelease(wb);
                        }

                        break;
                    }

                    if (ExplicitComRelease)
                    {
                        ComUtil.ComRelease(wb);
                    }
                }

                // Check inside protected view files
                foreach (ProtectedViewWindow pvWindow in NativeApplication.ProtectedViewWindows)
                {
                    // The protected view loop runs even after a normal view match, so if a
                    // protected view window has the same name its full path overwrites the earlier
                    // result.
                    Workbook wb = pvWindow?.Workbook;
                    if (wb == null)
                    {
                        break;
                    }

                    // Same name comparison as the normal view loop; the first protected view match
                    // ends this loop.
                    if (string.Compare(wb.Name, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        fullName = wb.FullName;

                        if (ExplicitComRelease)
                        {
                            ComUtil.ComRelease(wb);
                            ComUtil.ComRelease(pvWindow);
                        }

                        break;
                    }

                    if (ExplicitComRelease)
                    {
                        ComUtil.ComRelease(wb);
                        ComUtil.ComRelease(pvWindow);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // On failure the value gathered before the exception is returned, which may still
                // be string.Empty.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetOpenedFullNameByName");
            }

            return fullName;
        }

        /// <summary>
        /// Enable excel
        /// </summary>
        public override void EnableFileOpenOrInsert()
        {
            // remove cell focus
            RemoveCellFocus();
        }

        private void RemoveCellFocus()
        {
            // Only sends a key when IsFocusInCell detects Excel is in cell edit mode; otherwise
            // nothing is sent.
            if (IsFocusInCell())
            {
                // SendWait sends Enter to the active window and waits until it has been processed,
                // which commits the pending cell entry.
                SendKeys.SendWait("{ENTER}");
            }
        }

        /// <summary>
        /// Check open file within other container
        /// </summary>
        /// <returns></returns>
        public override bool IsOperatingInsideOtherContainer()
        {
            // Reports whether the active workbook is hosted inside another container, with false
            // for no workbooks or any failure.
            Log.TraceEnter();
            bool operatingInOtherContainer = false;

            try
            {
                // Counts only normal workbooks, so with nothing but protected view windows open
                // the active document is never queried.
                if (GetFileCount(false) > 0)
                {
                    // The using block disposes the wrapper returned by ActiveDocument; a null
                    // wrapper is skipped by the check inside.
                    using (IWOfficeDocument doc = ActiveDocument)
                    {
                        if (doc != null)
                        {
                            operatingInOtherContainer = doc.IsOperatingInsideOtherContainer();
                        }
                    }
                }
            }
            catch
            {
            }

            Log.TraceExit(string.Format("return : {0}", operatingInOtherContainer));
            return operatingInOtherContainer;
        }

        /// <summary>
        /// Printout file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override bool PrintoutOpenedFile(string fileName)
        {
            // Prints the first normal workbook whose full path matches; protected view windows are
            // not searched.
            bool result = false;

            try
            {
                foreach (Workbook wb in NativeApplication.Workbooks)
                {
                    if (wb != null && string.Compare(wb.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // PrintOutEx is called with no arguments, so Excel's defaults decide
                        // copies, printer and page range.
                        wb.PrintOutEx();
                        result = true;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "PrintoutOpenedFile");
            }

            return result;
        }

        /// <summary>
        /// Open API
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="includeProtectedFile"></param>
        /// <returns></returns>
        public override IWOfficeDocument GetOfficeDocument(string fileName, bool includeProtectedFile)
        {
            // Normal view is searched first, then protected view windows when includeProtectedFile
            // is true, so a normal view copy wins when both exist.
            Log.TraceEnter();

            Workbooks workbooks = null;
            ProtectedViewWindows pvWindows = null;

            try
            {
                workbooks = NativeApplication.Workbooks;

                // Check inside normal view
                foreach (Workbook wb in workbooks)
                {
                    // Unlike the other lookups this loop does not test wb for null; a failure here
                    // lands in the catch and returns null.
                    if (string.Compare(wb.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        Log.TraceExit("fileName : " + fileName + ", return : valid object");
                        // The finally block still runs after this return, releasing the collection
                        // proxies while the matched workbook stays owned by the returned wrapper.
                        return (WExcelDocument.CreateInstance(wb, NativeApplication) as IWOfficeDocument);
                    }

                    if (ExplicitComRelease)
                    {
                        ComUtil.ComRelease(wb);
                    }
                }

                if (includeProtectedFile)
                {
                    // Check inside protected view files
                    pvWindows = NativeApplication.ProtectedViewWindows;

                    if (pvWindows != null)
                    {
                        foreach (ProtectedViewWindow pvWindow in pvWindows)
                        {
                            Workbook wb = pvWindow?.Workbook;

                            if (wb != null && string.Compare(wb.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                Log.TraceExit(string.Format("fileName : {0}, return : valid object", fileName));
                                return (WExcelDocument.CreateInstance(wb, NativeApplication) as IWOfficeDocument);
                            }

                            if (ExplicitComRelease)
                            {
                                ComUtil.ComRelease(wb);
                                ComUtil.ComRelease(pvWindow);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetOfficeDocument");

                // Any exception is logged and reported as no document.
                return null;
            }
            finally
            {
                if (ExplicitComRelease)
                {
                    ComUtil.ComRelease(workbooks);
                    ComUtil.ComRelease(pvWindows);
                }
                Log.TraceExit();
            }

            // Reached when no workbook in the searched views has the given full path.
            return null;            
        }

        /// <summary>
        /// Get known file count within application
        /// </summary>
        /// <returns></returns>
        public override int GetFileCount(bool includeProtectedFile)
        {
            // The result is the number of normal workbooks plus, when requested, protected view
            // windows; for example 3 workbooks and 2 protected windows give 5 with
            // includeProtectedFile true and 3 with false.
            Log.TraceEnter();
            int count = 0;
            Workbooks workbooks = null;
            ProtectedViewWindows pvWindows = null;

            try
            {
                workbooks = NativeApplication.Workbooks;

                // A null collection leaves the count at zero instead of throwing.
                if (workbooks != null)
                {
                    count = workbooks.Count;
                }

                if (includeProtectedFile)
                {
                    pvWindows = NativeApplication.ProtectedViewWindows;

                    if (pvWindows != null)
                    {
                        count += pvWindows.Count;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                // A "retry later" COM error from a busy Excel is not logged; the method still
                // returns whatever was counted before the failure, such as only the workbook
                // count.
                if (comEx.ErrorCode != RPC_E_SERVERCALL_RETRYLATER)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, comEx, "GetWorkbookCount");
                }
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetWorkbookCount");
            }
            finally
            {
                if (ExplicitComRelease)
                {
                    // Collection proxies are released in the finally block so they go even when
                    // counting fails.
                    ComUtil.ComRelease(pvWindows);
                    ComUtil.ComRelease(workbooks);
                }
            }

            Log.TraceExit(string.Format("return : {0}", count));
            return count;
        }

        /// <summary>
        /// Get active window handle
        /// </summary>
        /// <returns></returns>
        public override IntPtr GetActiveWindowHandle()
        {
            // Returns IntPtr.Zero if Excel cannot be reached.
            IntPtr hwnd = IntPtr.Zero;
            try
            {
                // Excel reports its main window handle as an int, which is widened into an IntPtr.
                hwnd = new IntPtr(NativeApplication.Hwnd);
            }
            catch
            {
            }
            return hwnd;
        }

        /// <summary>
        /// Close doc
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public override bool CloseFile(string fileName)
        {
            // Closes the named file, searching protected view windows first, then normal
            // workbooks. It returns false if nothing matches, the save step fails, or an error
            // occurs.
            Log.TraceEnter();
            bool doneClosing = false;

            try
            {
                // The protected count is included so a file open only in protected view still
                // passes this guard.
                if (GetFileCount(true) > 0)
                {
                    // check protected view
                    foreach (ProtectedViewWindow pvWindow in NativeApplication.ProtectedViewWindows)
                    {
                        Workbook wb = pvWindow?.Workbook;

                        bool found = false;
                        if (wb != null && string.Compare(wb.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            found = true;
                            // ProtectedViewWindow.Close reports its own success, and that value is
                            // returned for the match whether true or false.
                            doneClosing = pvWindow.Close();
                        }

                        if (ExplicitComRelease)
                        {
                            ComUtil.ComRelease(wb);
                            ComUtil.ComRelease(pvWindow);
                        }

                        // Release happens before returning so the matched window proxy is freed as
                        // well.
                        if (found)
                        {
                            Log.TraceExit(string.Format("{0}", doneClosing));
                            return doneClosing;
                        }
                    }

                    // check normal view
                    Workbooks allWB = NativeApplication.Workbooks;
                    if (allWB != null)
                    {
                        foreach (Workbook wb in allWB)
                        {
                            bool found = false;

                            if (wb != null && string.Compare(wb.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                found = true;
                                // The factory picks the document wrapper for the workbook; only an
                                // IWExcelDocument is saved and closed below.
                                IWExcelDocument excelDoc = WOfficeDocumentFactory.CreateOfficeDocument(wb, NativeApplication) as IWExcelDocument;
                                // Inside this block the workbook is closed through the _Workbook
                                // interface because Workbook exposes both a Close method and a
                                // Close event, which makes a plain wb.Close ambiguous in C#; the
                                // wrapper is disposed afterwards.
                                if (excelDoc != null)
                                {
                                    bool saved = false;

                                    // The workbook is closed only when Save returns true and
                                    // leaves saved false; any other outcome returns false with the
                                    // workbook still open.
                                    if (!excelDoc.Save(true, ref saved) || saved)
                                    {
                                        Log.TraceExit("false");
                                        return false;
                                    }

                                    ((_Workbook)wb).Close(Type.Missing, Type.Missing, Type.Missing);
                                    (excelDoc as System.IDisposable)?.Dispose();
                                }
                            }

                            if (ExplicitComRelease)
                            {
                                ComUtil.ComRelease(wb);
                            }

                            if (found)
                            {
                                Log.TraceExit("true");
                                return true;
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException comEx)
            {
                // COM and other exceptions are logged the same way and both end in a false return.
                WProdCloudLog.PublishException(ExceptionType.Error, comEx, "CloseFile");
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "CloseFile");
            }

            Log.TraceExit("false");
            return false;
        }


        /// <summary>
        /// Remove file from app mru
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="deleteLocal"></param>
        /// <returns></returns>
        public override bool RemoveFromFileMRU(string fileName, bool deleteLocal)
        {
            Log.TraceEnter();
            // An empty name returns false before the recent files list is touched.
            if (string.IsNullOrEmpty(fileName))
            {
                Log.TraceExit("false; as file name is empty");
                return false;
            }

            bool removed = false;
            RecentFiles recentFiles = null;

            try
            {
                recentFiles = NativeApplication.RecentFiles;
                if (recentFiles != null)
                {
                    // The Interop RecentFiles collection is 1-based, so the loop runs from 1
                    // through Count inclusive.
                    for (int i = 1; i <= recentFiles.Count; i++)
                    {
                        RecentFile recentFile = recentFiles[i];

                        if (string.Compare(recentFile.Path, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // Only the first entry whose path matches is deleted, after which the
                            // loop ends.
                            recentFile.Delete();
                            removed = true;

                            if (ExplicitComRelease)
                            {
                                ComUtil.ComRelease(recentFile);
                            }

                            break;
                        }

                        if (ExplicitComRelease)
                        {
                            ComUtil.ComRelease(recentFile);
                        }
                    }
                }

                // delete the local file if specified
                if (deleteLocal && FileUtil.FileExists(fileName) == 1)
                {
                    try
                    {
                        Log.Debug("Attempt to delete local file: " + fileName + ".");
                        FileUtil.DeleteFile(fileName);
                    }
                    catch (System.Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Warning, ex, "RemoveFromFileMRU");
                        // A failed local delete turns the result false even if the MRU entry was
                        // already removed.
                        removed = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, "RemoveFromFileMRU");
                removed = false;
            }
            finally
            {
                // The collection proxy is released in finally, covering the failure paths too.
                if (ExplicitComRelease)
                {
                    ComUtil.ComRelease(recentFiles);
                }
            }

            Log.TraceExit(string.Format("return: {0}", removed));
            return removed;
        }

        /// <summary>
        /// open the specified file. After this method completes,
        /// the file will be opened and active, as well as the application
        /// window will be activated
        /// </summary>
        /// <param name="fileName">the file to open</param>
        /// <param name="wsOpenType">iw open type eg. read only, etc</param>
        /// <param name="Cancel">set to true when the open was cancelled</param>
        /// <returns>True if the file was opened else false</returns>
        public bool OpenFile(string fileName, IWEnumAttemptFileOperation wsOpenType, ref bool Cancel)
        {
            // Unlike OnOpenDocument, a file that is already open returns false here, and the
            // wrapper found for it is disposed without reuse.
            Log.TraceEnter();
            bool readOnly = false;
            bool opened = false;

            // native com objects
            Workbook window = null;
            ProtectedViewWindows pvWindows = null;
            Workbooks workbooks = null;
            Workbook wb = null;

            IWIntegratedDocument doc;

            // if already open, activate the already open document.
            try
            {
                if (IsFileOpened(fileName, out doc) && doc != null)
                {
                    (doc as System.IDisposable)?.Dispose();                    
                    Log.TraceExit("false");
                    return false;
                }

                // Only the explicit read-only attempt opens the workbook read-only; every other
                // open type, including protected mode, leaves readOnly false.
                if (wsOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_READONLY)
                {
                    readOnly = true;
                }

                // Values go into object locals because the Interop Open methods take their
                // optional parameters as object.
                object officeReadOnly = readOnly;
                object loadOption = XlCorruptLoad.xlNormalLoad;
                object openReadWrite = Type.Missing;

                // Protected mode opens through ProtectedViewWindows and never touches Workbooks,
                // so Cancel is not set in this branch.
                if (wsOpenType == IWEnumAttemptFileOperation.IW_ATTEMPT_FILE_OPEN_PROTECTEDMODE)
                {
                    pvWindows = NativeApplication.ProtectedViewWindows;

                    // Do not use pvWindows.Open overloaded method with update links false -OLE will assume we have cancelled and hence urls will not update even we set it to update
                    pvWindows?.Open(fileName, Type.Missing, true, loadOption);
                    opened = pvWindows != null;
                }
                else
                {                    
                    // Editable is requested only for a read-write attempt on a file that is not
                    // read-only on disk; otherwise it stays Type.Missing.
                    if (!readOnly && !FileUtil.IsReadOnly(fileName))
                    {
                        openReadWrite = true;
                    }

                    // all files should be saved
                    if (IsFocusInCell())
                    {
                        // A pending cell edit is committed first so that Excel accepts the Open
                        // call.
                        SendKeys.SendWait("{ENTER}");                        
                    }

                    workbooks = NativeApplication.Workbooks;
                    // Workbooks.Open receives ReadOnly as the third argument, Editable as the
                    // tenth, AddToMru true as the thirteenth and CorruptLoad as the fifteenth;
                    // every other argument uses Excel's default.
                    wb = workbooks?.Open(fileName, Type.Missing, officeReadOnly, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, openReadWrite, Type.Missing, Type.Missing, true, Type.Missing, loadOption);

                    opened = true;
                    // Cancel is raised when no workbook came back or, for a read-write open, the
                    // workbook has no saved path. A read-only open with an empty path is not
                    // cancelled.
                    if (wb == null || !readOnly && string.IsNullOrEmpty(wb.Path))
                    {
                        Cancel = true;
                    }
                }

                // opened is set to true before the Cancel check, so Cancel is the only thing that
                // turns a completed Workbooks.Open into false. The protected-view branch sets
                // opened once the open call completes without an exception.
                if (Cancel)
                {
                    opened = false;
                }
            }
            catch (COMException comEx) when (comEx.ErrorCode == -2146827284)
            {
                // This specific COM error code shows a warning naming the file and is not logged;
                // opened stays false.
                iwMessageBox.Show(string.Format(LocalizableResources.IDS_INVALID_CONTENT, Path.GetFileName(fileName)),
                                LocalizableResources._WELDAVO_NORMAL,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
            }
            catch (COMException comEx)
            {
                // Other COM failures are logged and shown in an error box with the exception,
                // inside a theming scope that ends with the using block.
                WProdCloudLog.PublishException(ExceptionType.Error, comEx);
                using (var thm = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, fileName),
                            comEx);
                }
            }
            catch (System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex);
                using (var thm = new EnableThemingInScope(true))
                {
                    iwErrorBox.Show(string.Format(LocalizableResources.ERROR_DOCOPEN, fileName),
                            ex);
                }
            }
            finally
            {
                // Every native proxy held by this method is released, since only a bool is
                // returned.
                if (ExplicitComRelease)
                {
                    ComUtil.ComRelease(window);
                    ComUtil.ComRelease(pvWindows);
                    ComUtil.ComRelease(wb);
                    ComUtil.ComRelease(workbooks);
                }
            }
            Log.TraceExit(string.Format("{0}", opened));
            return opened;
        }

        /// <summary>
        /// Disable blocking update links message
        /// </summary>
        /// <returns></returns>
        public override bool DisableUpdateLinksAtOpen()
        {
            // Gated by the base class setting; when blocking is not allowed the Excel option is
            // never changed.
            if (!AllowBlockUpdateLinkAtOpen())
            {
                return false;
            }

            // -1 means nothing is saved. The setting is switched off only while it is currently on
            // and nothing is saved yet, so a second call, or a call while it is already off,
            // returns false.
            if (_updateLinksAtOpen == -1 && NativeApplication.AskToUpdateLinks)
            {
                NativeApplication.AskToUpdateLinks = false;
                // Only the value 1 is ever stored, recording that AskToUpdateLinks was on before
                // this class turned it off.
                _updateLinksAtOpen = 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Restore update link at open
        /// </summary>
        /// <returns></returns>
        public override bool RestoreUpdateLinksAtOpen()
        {
            if (!AllowBlockUpdateLinkAtOpen())
            {
                return false;
            }

            // Acts only when a matching DisableUpdateLinksAtOpen changed the setting; otherwise
            // Excel's value stays as it is.
            if (_updateLinksAtOpen != -1)
            {
                // Since only 1 is stored, this turns AskToUpdateLinks back on and clears the saved
                // state so the pair can run again.
                NativeApplication.AskToUpdateLinks = (_updateLinksAtOpen == 1);
                _updateLinksAtOpen = -1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the probe below throws; every early return yields false, for a
        /// missing application, an active protected view, no active Excel document, or a protected
        /// document.
        /// </summary>
        private bool IsFocusInCell()
        {
            Log.TraceEnter();
            bool focusInCell = false;

            Range range = null;
            IWExcelDocument excelDoc = null;

            try
            {
                if (NativeApplication == null)
                {
                    return focusInCell;
                }

                // A protected view window does not allow cell editing, so the probe is skipped.
                if (IsProtectedViewActivated())
                {
                    return focusInCell;
                }

                excelDoc = ActiveDocument as IWExcelDocument;
                if (excelDoc == null)
                {
                    return focusInCell;
                }

                if (excelDoc.IsProtected())
                {
                    return focusInCell;
                }

                // Only an editable Range selection is probed; a selected chart or shape fails the
                // cast and the result stays false.
                range = NativeApplication.Selection as Range;
                if (range != null && range.AllowEdit)
                {
                    try
                    {
                        // Check if Excel is in edit mode
                        if (NativeApplication.Interactive)
                        {
                            // Setting Interactive off and on has no lasting effect when it
                            // succeeds; any exception it raises is taken to mean Excel is in cell
                            // edit mode. When Interactive is already false the probe is skipped.
                            NativeApplication.Interactive = false;
                            NativeApplication.Interactive = true;
                        }
                    }
                    catch
                    {
                        focusInCell = true;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // The finally block also runs on the early returns, so the range proxy and the
                // ActiveDocument wrapper are cleaned up on every path.
                if (ExplicitComRelease)
                {
                    ComUtil.ComRelease(range);
                }

                (excelDoc as WOfficeDocument)?.Dispose();
                Log.TraceExit(string.Format("{0}", focusInCell));
            }
            return focusInCell;
        }

        /// <summary>
        /// Check if there is an active window in protected view. Returns false in case of any error
        /// </summary>
        /// <returns></returns>
        public bool IsProtectedViewActivated()
        {
            // Returns true exactly when Excel reports an active protected view window; a null
            // NativeApplication also yields false through the null-conditional access.
            Log.TraceEnter();
            bool activated = false;

            ProtectedViewWindow activeProtectedWindow = null;
            try
            {
                activeProtectedWindow = NativeApplication?.ActiveProtectedViewWindow;

                if (activeProtectedWindow != null)
                {
                    activated = true;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and the method returns false.
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, "IsProtectedViewActivated");
            }
            finally
            {
                if (ExplicitComRelease)
                {
                    // The window proxy is only needed for the null test, so it is released at
                    // once.
                    ComUtil.ComRelease(activeProtectedWindow);
                }
            }

            Log.TraceExit(string.Format("return : {0}", activated));
            return activated;
        }

        /// <summary>
        /// Release unmanaged resources and perform other cleanup operations before release
        /// the managed resource.
        /// </summary>
        /// <param name="disposing">TRUE if managed object needs to be released as part of dispose operation.</param>
        protected override void Dispose(bool disposing)
        {
            // Allow dispose code be called multiple times from foreground/background thread to make sure
            // no code path is missed to release the unmanaged resources.
            if (!disposedValue)
            {
                // Only wrappers marked with ReleaseComObject hand the native application to
                // DisposeComInstance; others leave the application to whoever created it.
                if (ReleaseComObject)
                {
                    DisposeComInstance(NativeApplication);
                    // Cleared so a later Dispose call cannot pass the released application on
                    // again.
                    NativeApplication = null;
                }

                // indicate it's cleaned up to avoid dispose multiple times
                disposedValue = true;
            }

            // Release the base object
            base.Dispose(disposing);
        }
    }
}

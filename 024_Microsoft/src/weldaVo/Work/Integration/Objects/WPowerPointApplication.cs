/*
 * Wraps a PowerPoint interop Application and answers questions about the presentations it holds:
 * whether a file is open, protected or coauthored, how many are open, which one is active. It can
 * also open, close and merge them, and can clean up MRU entries. Most lookups compare a
 * presentation's FullName with the given path, ignoring case. They scan both the normal
 * Presentations collection and the ProtectedViewWindows collection, and the order of those scans
 * differs from method to method. Matches are wrapped through WPowerPointDocument factories, and
 * COM failures are published to WProdCloudLog instead of thrown, so callers see false, null or 0.
 * Instances come only from the two static factories, and only the COM-release one makes Dispose
 * release the native application.
 */
using System;
using System.IO;
using Microsoft.Office.Core;
using System.Runtime.InteropServices;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using Com.weldaVo.iwCommandUtilities;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using VelveMexRegistry = weldaVo.Utilities.VelveMexRegistry;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// Adds the PowerPoint-specific side of WOfficeApplication; every member below works through
    /// NativeApplication, so all of them depend on that interop object staying alive.
    /// </summary>
    public class WPowerPointApplication : WOfficeApplication, IWPowerPointApplication
    {
        protected override string ApplicationName
        {
            get { return "Microsoft PowerPoint"; }
        }

        /// <summary>
        /// Resolved on each read by asking FileUtil for the executable tied to the ".pptx"
        /// extension under the "open" verb, so it follows the machine's file association rather
        /// than a fixed install path.
        /// </summary>
        protected override string ApplicationExePath
        {
            get { return FileUtil.GetExecFileAssociatedToExtension(".pptx", "open", true); }
        }

        /// <summary>
        /// Set once by the constructor to a non-null value; Dispose clears it only when
        /// ReleaseComObject is set.
        /// </summary>
        protected PowerPoint.Application NativeApplication { get; set; }

        /// <summary>
        /// Private so that instances come only through the factories; a null application is
        /// rejected at once, which lets the members below call into it without null checks.
        /// </summary>
        private WPowerPointApplication(Microsoft.Office.Interop.PowerPoint.Application app)
        {
            this.NativeApplication = app ?? throw new ArgumentNullException(nameof(app));
        }

        /// <summary>
        /// Wraps the given application without touching ReleaseComObject and without calling
        /// OnCreateComInstance, unlike CreateComReleaseInstance.
        /// </summary>
        public static IWPowerPointApplication CreateInstance(PowerPoint.Application app)
        {
            return new WPowerPointApplication(app);
        }

        /// <summary>
        /// ReleaseComObject is set by the object initializer before OnCreateComInstance runs, and
        /// it later makes Dispose pass the native application to DisposeComInstance.
        /// </summary>
        public static IWPowerPointApplication CreateComReleaseInstance(Microsoft.Office.Interop.PowerPoint.Application app)
        {
            var o = new WPowerPointApplication(app) { ReleaseComObject = true };
            o.OnCreateComInstance();
            return o;
        }
        /// <summary>
        /// Only msoTrue maps to true; any other tri-state value PowerPoint reports reads as not
        /// visible.
        /// </summary>
        public override bool Visible
        {
            get { return this.NativeApplication.Visible == MsoTriState.msoTrue; }
        }

        /// <summary>
        /// PowerPoint is always reported as unable to take part in OLE linking.
        /// </summary>
        public override bool CanSupportOleLinking()
        {
            return false;
        }

        /// <summary>
        /// Opens with ReadOnly and Untitled set to msoFalse and WithWindow set to msoTrue. Success
        /// means Open returned a non-null presentation. The finally block drops this method's COM
        /// reference whether Open succeeded or threw; releasing the reference does not close the
        /// presentation in PowerPoint. Any exception is published and the method returns false.
        /// </summary>
        protected override bool OnOpenDocument(string fullName)
        {
            Log.TraceEnter();
            var opened = false;
            PowerPoint.Presentation presentation = null;
            try
            {
                presentation = this.NativeApplication.Presentations.Open(fullName, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                opened = (presentation != null);
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e);
            }
            finally
            {
                ComUtil.ComRelease(presentation);
                presentation = null;
            }

            Log.TraceExit($"{opened}");
            return opened;
        }

        /// <summary>
        /// Delegates straight to the base class check; nothing PowerPoint-specific is added here.
        /// </summary>
        public bool CanCompare(string filePathOriginal, string filePathRevised)
        {
            return CanCompareFiles(filePathOriginal, filePathRevised);
        }


		/// <summary>
		/// Registers the OLE message filter, opens the original with a window, then merges the
		/// revised file into it through Presentation.Merge. It then brings PowerPoint to the front.
		/// The result is true only when every one of those calls returned without throwing; any
		/// exception is published under the method's name and false is returned.
		/// </summary>
		public bool Compare(string filePathOriginal, string filePathRevised)
        {
            var ret = false;
            try
            {
                OleMessageFilter.Register();
                Log.Debug($"open (visible): {filePathOriginal}");
                var openDoc = this.NativeApplication.Presentations.Open(filePathOriginal,
                    MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);

                Log.Debug("compare powerpoint documents");
                openDoc.Merge(filePathRevised);

                Log.Debug("make powerpoint application foreground");
                SetWindowForeground(openDoc);
                OleMessageFilter.Revoke();
                ret = true;
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(Compare));
            }
            return ret;
        }

        /// <summary>
        /// Reads the HWND of the application's active window. The out value of
        /// GetWindowThreadProcessId is passed to AllowSetForegroundWindow before Activate is
        /// called, so the foreground grant is in place by the time PowerPoint tries to come
        /// forward.
        /// </summary>
        protected void SetWindowForeground(PowerPoint.Presentation pres)
        {
            uint hWnd;
            VelveMexNativeMethods.GetWindowThreadProcessId(new IntPtr(pres.Application.ActiveWindow.HWND), out hWnd);
            VelveMexNativeMethods.AllowSetForegroundWindow(hWnd);
            pres.Application.Activate();
        }

        /// <summary>
        /// Looks only at normal presentations, not protected view windows; for example
        /// "C:\Docs\A.PPTX" matches an open "c:\docs\a.pptx". Null entries are skipped, and any
        /// exception leaves the result false.
        /// </summary>
        public override bool IsFileOpened(string fileName)
        {
            var bRet = false;
            try
            {
                foreach (PowerPoint.Presentation p in this.NativeApplication.Presentations)
                {
                    if (p == null)
                    {
                        continue;
                    }

                    if (string.Compare(p.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        bRet = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(IsFileOpened));
            }

            return bRet;
        }

        /// <summary>
        /// Protected view windows are searched before normal presentations when checkProtectedFile
        /// is true, and the first FullName match wins. A null or empty name returns false with
        /// integratedDoc null. On a match the wrapper is built with CreateInstance, not the
        /// COM-release variant.
        /// </summary>
        public override bool IsFileOpened(string fileName, bool checkProtectedFile, out IWIntegratedDocument integratedDoc)
        {
            Log.TraceEnter();
            integratedDoc = null;
            if (string.IsNullOrEmpty(fileName))
            {
                Log.TraceExit("fileName is null or empty");
                return false;
            }

            try
            {
                Log.Debug("Requested presentation: " + fileName);

                #region Check Protected presentations
                if (checkProtectedFile)
                {
                    foreach (PowerPoint.ProtectedViewWindow w in this.NativeApplication.ProtectedViewWindows)
                    {
                        var p = w?.Presentation;
                        if (p == null)
                        {
                            Log.Debug("Protected: Presentation is null");
                            continue;
                        }

                        var presName = p.FullName;
                        Log.Debug("Protected: Presentation found in application: " + presName);
                        if (string.Compare(presName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // The as-cast can yield null, yet the method still returns true; the
                            // trace records whether the wrapper was actually created.
                            integratedDoc = WPowerPointDocument.CreateInstance(p, this.NativeApplication) as IWIntegratedDocument;
                            Log.TraceExit($"{fileName} found in ProtectedViewWindows. IntegratedDoc is created: {integratedDoc != null}");
                            return true;
                        }
                    }
                }
                #endregion

                #region Check Normal opened presentations
                foreach (PowerPoint.Presentation p in this.NativeApplication.Presentations)
                {
                    if (p == null)
                    {
                        Log.Debug("Presentation is null");
                        continue;
                    }

                    var presName = p.FullName;
                    Log.Debug("Presentation found in application: " + presName);
                    if (string.Compare(presName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        integratedDoc = WPowerPointDocument.CreateInstance(p, this.NativeApplication) as IWIntegratedDocument;
                        Log.TraceExit($"{fileName} found in Presentations. IntegratedDoc is created: {integratedDoc != null}");
                        return true;
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(IsFileOpened));
            }
            Log.TraceExit("File is not opened.");
            return false;
        }
        /// <summary>
        /// Convenience overload that always includes protected view presentations in the search.
        /// </summary>
        public override bool IsFileOpened(string fileName, out IWIntegratedDocument integratedDoc)
        {
            return IsFileOpened(fileName, true, out integratedDoc);
        }

        /// <summary>
        /// Needs a non-null source whose DocumentProfile.ID is not empty, otherwise it returns
        /// false. Each presentation, protected view ones first, is tested in two ways: first
        /// against the source's drive paths through FoundOpenedDriveFile, then as a work site
        /// document whose ID matches the source profile. The first presentation that passes returns
        /// true with a wrapper in integratedDoc.
        /// </summary>
        public override bool IsFileOpenedBySource(IWDriveDocument wSource, bool validateSourceFileOpened, out IWIntegratedDocument integratedDoc)
        {
            integratedDoc = null;
            if (wSource == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(wSource.DocumentProfile.ID))
            {
                return false;
            }

            try
            {
                #region check opened files in Protected View
                foreach (PowerPoint.ProtectedViewWindow w in this.NativeApplication.ProtectedViewWindows)
                {
                    var p = w?.Presentation;
                    // A null presentation ends the scan of protected windows altogether (break,
                    // not continue); the normal presentations are still checked afterwards.
                    if (p == null)
                    {
                        break;
                    }

                    // try to get opened drive file
                    if (FoundOpenedDriveFile(wSource, p))
                    {
                        // When validateSourceFileOpened is false, a drive path match does not
                        // count: the presentation is skipped, including its work site ID test, so
                        // only an ID match on some other presentation can return true.
                        if (validateSourceFileOpened == false)
                        {
                            continue;
                        }
                        integratedDoc = WPowerPointDocument.CreateInstance(p, this.NativeApplication) as IWIntegratedDocument;
                        return true;
                    }

                    // get opened work site file
                    if (WDocumentManager.IsWorkSiteDocument(p.FullName, out var targetWSDoc) && targetWSDoc.HasSameID(wSource.DocumentProfile))
                    {
                        integratedDoc = WPowerPointDocument.CreateInstance(p, this.NativeApplication) as IWIntegratedDocument;
                        return true;
                    }
                }
                #endregion

                #region Check Normal opened presentations
                foreach (PowerPoint.Presentation p in this.NativeApplication.Presentations)
                {
                    // As above, a null entry ends this loop; since it is the last scan, the method
                    // then returns false.
                    if (p == null)
                    {
                        break;
                    }

                    // try to get opened drive file
                    if (FoundOpenedDriveFile(wSource, p))
                    {
                        if (validateSourceFileOpened == false)
                        {
                            continue;
                        }
                        integratedDoc = WPowerPointDocument.CreateInstance(p, this.NativeApplication) as IWIntegratedDocument;
                        return true;
                    }

                    // get opened work site file
                    if (WDocumentManager.IsWorkSiteDocument(p.FullName, out var targetWSDoc) && targetWSDoc.HasSameID(wSource.DocumentProfile))
                    {
                        integratedDoc = WPowerPointDocument.CreateInstance(p, this.NativeApplication) as IWIntegratedDocument;
                        return true;
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(IsFileOpenedBySource));
            }

            return false;
        }


        /// <summary>
        /// Checks only protected view windows. A busy-server COM error is swallowed without logging
        /// and other errors are published, but every failure path ends in false, so a busy
        /// PowerPoint reads as "not protected".
        /// </summary>
        public override bool IsFileProtected(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            try
            {
                foreach (PowerPoint.ProtectedViewWindow w in this.NativeApplication.ProtectedViewWindows)
                {
                    var p = w?.Presentation;
                    if (p != null && string.Compare(p.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            catch (COMException e)
            {
                if (e.ErrorCode == RPC_E_SERVERCALL_RETRYLATER)
                {
                    // The COM call return a message "Microsoft PowerPoint is busy, try again later".
                    // If we get this exception all we can do is to retry
                }
                else
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, e, "IsPresentationProtected");
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, "IsPresentationProtected");
            }
            return false;
        }

        /// <summary>
        /// True when any of the source's Paths equals the presentation's FullName, ignoring case.
        /// An empty Paths collection gives false, and pres.FullName is read again for each path.
        /// </summary>
        private static bool FoundOpenedDriveFile(IWDriveDocument wSource, PowerPoint.Presentation pres)
        {
            var BFound = false;

            var driveFilePaths = wSource.Paths;
            foreach (var path in driveFilePaths)
            {
                if (string.Compare(path, pres.FullName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    BFound = true;
                    break;
                }
            }
            return BFound;
        }

        /// <summary>
        /// Searches normal presentations first and protected view windows only when
        /// includeProtectedFile is true, which is the reverse of the order used by IsFileOpened. A
        /// null or empty name, no match or an exception all give null.
        /// </summary>
        public override IWOfficeDocument GetOfficeDocument(string fileName, bool includeProtectedFile)
        {
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }

                foreach (PowerPoint.Presentation p in this.NativeApplication.Presentations)
                {
                    if (p == null)
                    {
                        continue;
                    }

                    if (string.Compare(p.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return WPowerPointDocument.CreateInstance(p, this.NativeApplication) as IWOfficeDocument;
                    }
                }

                if (includeProtectedFile)
                {
                    foreach (PowerPoint.ProtectedViewWindow w in this.NativeApplication.ProtectedViewWindows)
                    {
                        var p = w?.Presentation;
                        if (p == null)
                        {
                            continue;
                        }

                        if (string.Compare(p.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return WPowerPointDocument.CreateInstance(p, this.NativeApplication) as IWOfficeDocument;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(GetOfficeDocument));
                return null;
            }
            return null;
        }

        /// <summary>
        /// Works in three stages. First comes the protected view window whose Active flag is
        /// msoTrue. Next is ActivePresentation, used when there is at least one presentation and
        /// one window. Last comes a fallback to the final item of Presentations. The first two
        /// stages return COM-release wrappers, while the fallback uses CreateInstance.
        /// </summary>
        public override IWOfficeDocument ActiveDocument
        {
            get
            {
                try
                {
                    if ((this.NativeApplication.ProtectedViewWindows != null) && (this.NativeApplication.ProtectedViewWindows.Count > 0))
                    {
                        foreach (Microsoft.Office.Interop.PowerPoint.ProtectedViewWindow win in this.NativeApplication.ProtectedViewWindows)
                        {
                            // The first protected window reporting msoTrue wins, and its
                            // presentation is returned ahead of any normal one.
                            if (win.Active == MsoTriState.msoTrue)
                            {
                                return WPowerPointDocument.CreateComReleaseInstance(win.Presentation, this.NativeApplication) as IWOfficeDocument;
                            }
                        }
                    }

                    if ((this.NativeApplication.Presentations != null) && (this.NativeApplication.Presentations.Count > 0) && // Windows.Count <= 0 if the protected doc is the only opened presentation.
                        (this.NativeApplication?.Windows.Count > 0))
                    {
                        return WPowerPointDocument.CreateComReleaseInstance(this.NativeApplication.ActivePresentation, this.NativeApplication) as IWOfficeDocument;
                    }
                }
                catch (COMException e)
                {
                    if (e.ErrorCode == RPC_E_SERVERCALL_RETRYLATER)
                    {
                        // PowerPoint is busy, try again later
                    }
                    else
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, e, "GetActivePresentation");
                    }
                }
                catch (Exception e)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, e, "GetActivePresentation");
                }

                // Fallback: take the last presentation of the collection
                try
                {
                    var presentations = this.NativeApplication?.Presentations;
                    var windows = this.NativeApplication?.Windows;
                    if (presentations != null && presentations.Count > 0 && windows != null && windows.Count > 0)
                    {
                        // COM collections are 1-based, so index Count is the last item; with three
                        // open presentations this reads presentations[3]. Its condition matches
                        // the one above, so this can only return when that block threw or the
                        // collections changed in between.
                        return WPowerPointDocument.CreateInstance(presentations[presentations.Count], this.NativeApplication) as IWOfficeDocument;
                    }
                }
                catch (COMException e1)
                {
                    if (e1.ErrorCode == RPC_E_SERVERCALL_RETRYLATER)
                    {
                        // PowerPoint is busy, try again later
                    }
                    else
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, e1, "GetActivePresentation2");
                    }
                }
                catch (Exception e2)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, e2, "GetActivePresentation" + " from collection");
                }

                Log.Debug("Found no active presentation.");
                return null;
            }
        }

        /// <param name="fileName">This should be an opened file name without location.</param>
        public override string GetOpenedFullNameByName(string fileName)
        {
            // An empty name is returned as is, and so is any name with a directory part, so
            // "C:\x\a.pptx" comes back unchanged. Only a bare name such as "a.pptx" is resolved.
            // The search looks at normal presentations first, then protected view ones, and
            // returns the FullName of the first match, or null when nothing matches or an
            // exception occurs.
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
            {
                return fileName;
            }

            try
            {
                foreach (PowerPoint.Presentation book in this.NativeApplication.Presentations)
                {
                    if (book == null)
                    {
                        continue;
                    }

                    // Matches on Name, the file name without folder, so when two open files share
                    // a name in different folders, the one earlier in the collection is returned.
                    if (string.Compare(book.Name, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return book.FullName;
                    }
                }

                foreach (PowerPoint.ProtectedViewWindow w in this.NativeApplication.ProtectedViewWindows)
                {
                    var p = w?.Presentation;
                    if (p == null)
                    {
                        continue;
                    }

                    if (string.Compare(p.Name, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return p.FullName;
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(GetOpenedFullNameByName));
                return null;
            }
            return null;
        }

        /// <summary>
        /// Returns false without looking further when GetFileCount(true) reports nothing open.
        /// Protected view windows are checked before normal presentations, and only the first
        /// FullName match is closed. COM errors are published as errors and other exceptions as
        /// warnings; both return false.
        /// </summary>
        public override bool CloseFile(string fileName)
        {
            Log.TraceEnter("Close file '" + fileName + "'.");
            try
            {
                if (GetFileCount(true) > 0)
                {
                    // close protected view presentation
                    foreach (PowerPoint.ProtectedViewWindow w in this.NativeApplication.ProtectedViewWindows)
                    {
                        if ((w != null) &&
                            (w.Presentation != null))
                        {
                            if (string.Compare(w.Presentation.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // not to ask for save
                                w.Close();
                                Log.TraceExit();
                                return true;
                            }
                        }
                    }

                    // close normal opened presentations
                    foreach (PowerPoint.Presentation book in this.NativeApplication.Presentations)
                    {
                        if (book == null)
                        {
                            continue;
                        }

                        if (string.Compare(book.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            // not to ask for save
                            book.Close();
                            Log.TraceExit();
                            return true;
                        }
                    }
                }
            }
            catch (COMException e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(CloseFile));
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, e, nameof(CloseFile));
            }
            Log.TraceExit();
            return false;
        }

        /// <summary>
        /// Adds Presentations.Count and, if requested, ProtectedViewWindows.Count. If the second
        /// call fails, the count already gathered is returned. For example, two normal
        /// presentations followed by a busy error on the protected windows gives 2. A busy-server
        /// error is not logged.
        /// </summary>
        public override int GetFileCount(bool includeProtectedFile)
        {
            Log.TraceEnter();
            var count = 0;
            try
            {
                var presentations = this.NativeApplication.Presentations;
                if (presentations != null)
                {
                    count = presentations.Count;
                }

                if (includeProtectedFile)
                {
                    var protectedViewWindows = this.NativeApplication.ProtectedViewWindows;
                    if (protectedViewWindows != null)
                    {
                        count += protectedViewWindows.Count;
                    }
                }
            }
            catch (COMException e)
            {
                if (e.ErrorCode == RPC_E_SERVERCALL_RETRYLATER)
                {
                    // PowerPoint is busy, try again later
                }
                else
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(GetFileCount));
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(GetFileCount));
            }
            Log.TraceExit($"return : {count}");
            return count;
        }

        /// <summary>
        /// Returns the application's own HWND, not that of a presentation window. Any exception, of
        /// whatever type, is swallowed and IntPtr.Zero is returned.
        /// </summary>
        public override nint GetActiveWindowHandle()
        {
            var ptr = IntPtr.Zero;
            try
            {
                ptr = new IntPtr(this.NativeApplication.HWND);
            }
            catch
            {
            }
            return ptr;
        }

        /// <summary>
        /// Remove the file from MRU
        /// </summary>
        /// <param name="fileName">The local file full name.</param>
        /// <param name="deleteLocal">Indicates whether to remove the local file.</param>
        /// <returns></returns>
        public override bool RemoveFromFileMRU(string fileName, bool deleteLocal)
        {
            bool bResult = false;
            Log.TraceEnter();
            try
            {
                // The key is built from the running application's Version; a Version of "16.0"
                // gives Software\Microsoft\Office\16.0\PowerPoint\User MRU. The base helper is
                // also given the display limit read from the separate File MRU key.
                string sMruPath = @"Software\Microsoft\Office\" + this.NativeApplication.Version + @"\PowerPoint\User MRU";
                bResult = BaseRemoveFileMRU(fileName, sMruPath, GetMaxRecentDisplay());

                // The local delete depends only on deleteLocal and on FileUtil.FileExists
                // returning 1, not on whether the MRU removal succeeded. An exception from either
                // step makes the result false and is published as a warning.
                if (deleteLocal && FileUtil.FileExists(fileName) == 1)
                {
                    Log.Debug($"Attempt to delete local file: {fileName}.");
                    FileUtil.DeleteFile(fileName);
                }
            }
            catch (Exception e)
            {
                bResult = false;
                WProdCloudLog.PublishException(ExceptionType.Warning, e, "DeleteLocalFile");
            }

            Log.TraceExit($"{bResult}");
            return (bResult);
        }

        /// <summary>
        /// Stops at the first presentation whose FullName matches, ignoring case. It returns true
        /// only when that presentation reports more than one coauthor; no match or an exception
        /// gives false.
        /// </summary>
        public override bool IsFileInUseForCoAuthoring(string fileName)
        {
            Log.TraceEnter();
            var b = false;
            try
            {
                foreach (PowerPoint.Presentation docq in this.NativeApplication.Presentations)
                {
                    if (string.Compare(docq?.FullName, fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (docq.Coauthoring.CoauthorCount > 1)
                        {
                            b = true;
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, nameof(IsFileInUseForCoAuthoring));
            }
            Log.TraceExit($"{b}");
            return b;
        }

        /// <summary>
        /// Read the PowerPoint setting for the max recent file displayed in Recent Document.
        /// </summary>
        private int GetMaxRecentDisplay()
        {
            // Opens the PowerPoint File MRU key for the running version read-only. The value
            // defaults to 50 when the key is missing, when "Max Display" is absent (GetValue's
            // default), or when the value does not parse as an int. A stored "25" yields 25.
            string key = @"Software\Microsoft\Office\" + this.NativeApplication.Version + @"\PowerPoint\File MRU";
            using (var rk = VelveMexRegistry.CurrentUser.Invoke().OpenSubKey(key, false))
            {
                int num;
                if (rk != null
                    && int.TryParse(rk.GetValue("Max Display", 50)!.ToString(), out num))
                {
                    return num;
                }
            }
            return 50;
        }

        #region IDisposable
        /// <summary>
        /// Makes the COM release below run at most once, even if Dispose is called repeatedly.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// The native application is handed to DisposeComInstance only for instances made by
        /// CreateComReleaseInstance. The base Dispose is called on every call, including repeated
        /// ones, so it must tolerate being called again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (ReleaseComObject)
                {
                    DisposeComInstance(this.NativeApplication);
                    this.NativeApplication = null;
                }
                disposedValue = true;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}

/*
 * Adapts a Word interop Application to the shared office-application interface. It lists open and
 * protected-view documents, finds the active document, opens files, gives the active window's
 * handle and removes entries from Word's recent-file list. Instances come only from the two
 * factories. The COM-release factory marks the object so that Dispose releases the native
 * application and clears the reference. Document wrappers are built anew from the native objects
 * on each call. Failures in ActiveDocument, opening, the window handle and the recent-file removal
 * are logged or swallowed and turned into null, false or zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Word = Microsoft.Office.Interop.Word;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Wrapper of the Word application: its documents, protected views and recent files.</summary>
    public class WWordApplication : WOfficeApplication
    {
        /// <summary>
        /// Set once by the constructor, which rejects null. Dispose sets it to null only for
        /// instances made by CreateComReleaseInstance.
        /// </summary>
        protected Word.Application NativeApplication { get; set; }

        protected override string ApplicationName => "Microsoft Word";

        /// <summary>
        /// Looked up again on each read: the program associated with the .docx "open" verb, not a
        /// fixed install path.
        /// </summary>
        protected override string ApplicationExePath => FileUtil.GetExecFileAssociatedToExtension(".docx", "open", true);

        /// <summary>
        /// Private, so instances are made only through the factories below. A null app throws
        /// ArgumentNullException at once.
        /// </summary>
        private WWordApplication(Word.Application app)
        {
            NativeApplication = app ?? throw new ArgumentNullException(nameof(app));
        }

        public static IWOfficeApplication CreateInstance(Word.Application app)
        {
            return new WWordApplication(app);
        }

        /// <summary>
        /// Unlike CreateInstance, this sets ReleaseComObject before OnCreateComInstance runs, so
        /// the flag is already set then. Dispose later acts on it too.
        /// </summary>
        public static IWOfficeApplication CreateComReleaseInstance(Word.Application app)
        {
            var o = new WWordApplication(app) { ReleaseComObject = true };
            o.OnCreateComInstance();
            return o;
        }

        public override bool Visible => NativeApplication.Visible;

        /// <summary>Word documents hold OLE links.</summary>
        public override bool CanSupportOleLinking() => true;

        /// <summary>
        /// Lazy iterator: nothing touches Word until enumeration starts. Each step wraps one native
        /// document with CreateInstance, not the COM-release factory. Protected-view documents are
        /// reached through each window's Document.
        /// </summary>
        protected override IEnumerable<IWOfficeDocument> GetDocuments(bool protectedView)
        {
            if (protectedView)
            {
                foreach (Word.ProtectedViewWindow pvw in NativeApplication.ProtectedViewWindows)
                    yield return WWordDocument.CreateInstance(pvw.Document, NativeApplication);
            }
            else
            {
                foreach (Word.Document doc in NativeApplication.Documents)
                    yield return WWordDocument.CreateInstance(doc, NativeApplication);
            }
        }

        /// <summary>The document of the active protected view, else the active document; null when none is open.</summary>
        public override IWOfficeDocument ActiveDocument
        {
            get
            {
                // The protected view is checked first, so it wins over the ordinary active
                // document. The Count guard keeps ActiveDocument from being read when no document
                // is open. Both results use the COM-release factory, unlike the wrappers from
                // GetDocuments.
                try
                {
                    Word.ProtectedViewWindow pvw = NativeApplication.ActiveProtectedViewWindow;
                    if (pvw != null)
                        return WWordDocument.CreateComReleaseInstance(pvw.Document, NativeApplication);
                    if (NativeApplication.Documents.Count > 0)
                        return WWordDocument.CreateComReleaseInstance(NativeApplication.ActiveDocument, NativeApplication);
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WWordApplication) + "." + nameof(ActiveDocument));
                }
                // Reached both when nothing is open and after a logged failure, so callers see
                // null in either case.
                return null;
            }
        }

        protected override bool OnOpenDocument(string fullName)
        {
            // A file that is already open counts as success without another Open call.
            if (IsFileOpened(fullName))
                return true;
            try
            {
                // Success means Word returned a document object. Any exception is logged as an
                // error and gives false.
                return NativeApplication.Documents.Open(fullName) != null;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(OnOpenDocument));
                return false;
            }
        }

        public override IntPtr GetActiveWindowHandle()
        {
            try
            {
                // Word gives Hwnd as an int, which is widened to IntPtr. Any exception gives
                // IntPtr.Zero.
                return new IntPtr(NativeApplication.ActiveWindow.Hwnd);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>Removes the file from Word's recent files; deleteLocal also deletes the file.</summary>
        public override bool RemoveFromFileMRU(string fileName, bool deleteLocal)
        {
            // Null or empty names return false before Word is touched.
            if (string.IsNullOrEmpty(fileName))
                return false;
            bool removed = false;
            try
            {
                Word.RecentFiles recentFiles = NativeApplication.RecentFiles;
                // Word's collections are 1-based, so i runs from 1 to Count inclusive. Each
                // entry's full path is rebuilt from Path and Name and compared ordinally, ignoring
                // case. For example, Path "C:\Docs" and Name "a.docx" give "C:\Docs\a.docx", which
                // matches "c:\docs\A.DOCX".
                for (int i = 1; i <= recentFiles.Count; i++)
                {
                    Word.RecentFile recentFile = recentFiles[i];
                    if (string.Compare(Path.Combine(recentFile.Path, recentFile.Name), fileName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        recentFile.Delete();
                        removed = true;
                        // Only the first matching entry is removed.
                        break;
                    }
                }
                // The local file is deleted whether or not a recent entry matched, but only when
                // FileExists returns 1. The return value still reports only the recent-file
                // removal.
                if (deleteLocal && FileUtil.FileExists(fileName) == 1)
                    FileUtil.DeleteFile(fileName);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(RemoveFromFileMRU));
                // An exception, even one after a successful Delete, makes the method report false.
                removed = false;
            }
            return removed;
        }

        private bool disposedValue;

        /// <summary>
        /// disposedValue makes the release happen at most once. The base Dispose runs on every call
        /// either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Only instances from CreateComReleaseInstance release the native application.
                if (ReleaseComObject)
                {
                    DisposeComInstance(NativeApplication);
                    NativeApplication = null;
                }
                disposedValue = true;
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Adapts Visio's Application object to the integration's application base: its display name, its
 * program path, its open drawings as document wrappers, file opening, the active window handle,
 * and removal from the recent-file list. Protected view is not offered, and OLE linking is
 * reported as unsupported.
 */
using System;
using System.Collections.Generic;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Visio = Microsoft.Office.Interop.Visio;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Wrapper of the Visio application: its drawings and recent files.</summary>
    public class WVisioApplication : WOfficeApplication
    {
        protected Visio.Application NativeApplication { get; set; }

        protected override string ApplicationName => "Microsoft Visio";

        /// <summary>
        /// The executable is the program registered for the open verb of .vsdx files.
        /// </summary>
        protected override string ApplicationExePath => FileUtil.GetExecFileAssociatedToExtension(".vsdx", "open", true);

        private WVisioApplication(Visio.Application app)
        {
            // A null application throws, so the other members use NativeApplication without
            // checks.
            NativeApplication = app ?? throw new ArgumentNullException(nameof(app));
        }

        public static IWOfficeApplication CreateInstance(Visio.Application app)
        {
            return new WVisioApplication(app);
        }

        public override bool Visible => NativeApplication.Visible;

        public override bool CanSupportOleLinking() => false;

        protected override IEnumerable<IWOfficeDocument> GetDocuments(bool protectedView)
        {
            // A request for protected-view documents yields nothing.
            if (protectedView)
                yield break;
            foreach (Visio.Document doc in NativeApplication.Documents)
                yield return WVisioDocument.CreateInstance(doc, NativeApplication);
        }

        /// <summary>
        /// Null when there is no active document, since CreateInstance returns null for null.
        /// </summary>
        public override IWOfficeDocument ActiveDocument => WVisioDocument.CreateInstance(NativeApplication.ActiveDocument, NativeApplication);

        protected override bool OnOpenDocument(string fullName)
        {
            try
            {
                // Success means Open returned a document; exceptions are logged and give false.
                return NativeApplication.Documents.Open(fullName) != null;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(OnOpenDocument));
                return false;
            }
        }

        /// <summary>
        /// Zero when Visio has no active window.
        /// </summary>
        public override IntPtr GetActiveWindowHandle() => new IntPtr(NativeApplication.ActiveWindow?.WindowHandle32 ?? 0);

        public override bool RemoveFromFileMRU(string fileName, bool deleteLocal)
        {
            bool removed = false;
            try
            {
                // For example, Version "16.0" gives the key
                // Software\Microsoft\Office\16.0\Visio\User MRU.
                removed = BaseRemoveFileMRU(fileName, @"Software\Microsoft\Office\" + NativeApplication.Version + @"\Visio\User MRU", 50);
                // The file is deleted only on request and when FileExists returns 1; a later
                // failure is logged and does not undo an earlier successful removal.
                if (deleteLocal && FileUtil.FileExists(fileName) == 1)
                    FileUtil.DeleteFile(fileName);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(RemoveFromFileMRU));
            }
            return removed;
        }
    }
}

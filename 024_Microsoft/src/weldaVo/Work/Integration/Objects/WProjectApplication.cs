/*
 * Adapts Microsoft Project's Application object to the integration's application base: its display
 * name, its program path, its open projects as document wrappers, file opening, and removal from
 * the recent-file list. Protected view is not offered, OLE linking is reported as unsupported, and
 * the window handle is always zero.
 */
using System;
using System.Collections.Generic;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Wrapper of the Project application: its open files and recent files.</summary>
    public class WProjectApplication : WOfficeApplication
    {
        protected MSProject.Application NativeApplication { get; set; }

        protected override string ApplicationName => "Microsoft Project";

        /// <summary>
        /// The executable is the program registered for the open verb of .mpp files.
        /// </summary>
        protected override string ApplicationExePath => FileUtil.GetExecFileAssociatedToExtension(".mpp", "open", true);

        private WProjectApplication(MSProject.Application app)
        {
            // A null application throws here, so no other member needs a null check on
            // NativeApplication.
            NativeApplication = app ?? throw new ArgumentNullException(nameof(app));
        }

        public static IWOfficeApplication CreateInstance(MSProject.Application app)
        {
            return new WProjectApplication(app);
        }

        public override bool Visible => NativeApplication.Visible;

        public override bool CanSupportOleLinking() => false;

        protected override IEnumerable<IWOfficeDocument> GetDocuments(bool protectedView)
        {
            // Asking for protected-view documents gives an empty sequence.
            if (protectedView)
                yield break;
            foreach (MSProject.Project project in NativeApplication.Projects)
                yield return WProjectDocument.CreateInstance(project, NativeApplication);
        }

        /// <summary>
        /// Null when Project has no active project, because CreateInstance returns null for a null
        /// project.
        /// </summary>
        public override IWOfficeDocument ActiveDocument => WProjectDocument.CreateInstance(NativeApplication.ActiveProject, NativeApplication);

        protected override bool OnOpenDocument(string fullName)
        {
            try
            {
                // Success means Open returned an object; errors are logged and reported as false.
                return NativeApplication.Projects.Open(fullName) != null;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(OnOpenDocument));
                return false;
            }
        }

        /// <summary>Project's window handle is not exposed by its object model.</summary>
        public override IntPtr GetActiveWindowHandle() => IntPtr.Zero;

        public override bool RemoveFromFileMRU(string fileName, bool deleteLocal)
        {
            bool removed = false;
            try
            {
                // The key is built from the running version, e.g. Version "16.0" gives
                // Software\Microsoft\Office\16.0\MS Project\User MRU.
                removed = BaseRemoveFileMRU(fileName, @"Software\Microsoft\Office\" + NativeApplication.Version + @"\MS Project\User MRU", 50);
                // The local file is deleted only on request and when FileExists returns 1; if
                // deletion throws after removal succeeded, the method still returns true.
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

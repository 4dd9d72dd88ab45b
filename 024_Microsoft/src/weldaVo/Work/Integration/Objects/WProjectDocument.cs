/*
 * Wraps one open Project file. Project has no per-file window here, so visibility follows the
 * application. Activate and Close both call Projects.Open with the file's full name to bring this
 * project forward. The factory returns null for a null project. The application wrapper is built
 * lazily from the given application or else the project's own Application.
 */
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using MSProject = Microsoft.Office.Interop.MSProject;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Wrapper of one open Project file.</summary>
    public class WProjectDocument : WOfficeDocument
    {
        /// <summary>
        /// Application wrapper cache, created on the first read of OfficeApplication.
        /// </summary>
        private IWOfficeApplication _wOfficeApplication;

        protected MSProject.Project NativeProject { get; set; }
        protected MSProject.Application NativeApplication { get; set; }

        protected WProjectDocument(MSProject.Project project, MSProject.Application app)
        {
            NativeProject = project;
            // Falls back to the project's own Application when none is passed.
            NativeApplication = app ?? project?.Application;
        }

        public static IWOfficeDocument CreateInstance(MSProject.Project project, MSProject.Application app)
        {
            return project == null ? null : new WProjectDocument(project, app);
        }

        public override object NativeObject => NativeProject;

        public override IWOfficeApplication OfficeApplication =>
            _wOfficeApplication ?? (_wOfficeApplication = NativeApplication == null ? null : WProjectApplication.CreateInstance(NativeApplication));

        public override bool Saved
        {
            // Project's Saved and ReadOnly are plain booleans, so no tri-state mapping is needed.
            get => NativeProject.Saved;
            set => NativeProject.Saved = value;
        }

        public override bool IsReadOnly => NativeProject.ReadOnly;

        /// <summary>Project shows every open file in its own window: visible when the application is.</summary>
        public override bool IsVisible => NativeApplication?.Visible ?? false;

        public override string GetFullName(bool nativeName) => NativeProject?.FullName ?? string.Empty;

        public override void Activate()
        {
            // Activation depends on reopening the already open file by its full name.
            NativeApplication.Projects.Open(NativeProject.FullName);
        }

        /// <summary>Project closes the active project: this one is made active, then closed (saving its changes unless hidden).</summary>
        public override bool Close(bool closeHiddenFile)
        {
            try
            {
                // Because IsVisible follows the application, a hidden-only close never closes
                // anything while Project is visible.
                if (closeHiddenFile && IsVisible)
                    return false;
                // The reopen is skipped when this project is already the active one.
                if (!ReferenceEquals(NativeApplication.ActiveProject, NativeProject))
                    NativeApplication.Projects.Open(NativeProject.FullName);
                // Passes the negation of closeHiddenFile: true on a normal close, false on a
                // hidden one.
                NativeApplication.FileClose(!closeHiddenFile);
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and give false, leaving the file possibly open.
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WProjectDocument) + "." + nameof(Close));
                return false;
            }
        }
    }
}

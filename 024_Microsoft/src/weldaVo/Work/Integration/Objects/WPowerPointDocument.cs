/*
 * Wraps one PowerPoint presentation and the application it belongs to behind the integration's
 * document interface. PowerPoint's tri-state flags are turned into booleans, and visibility and
 * the window handle are read from the presentation's window collection. Both factories return null
 * for a null presentation. The COM-release factory marks the wrapper so that Dispose passes the
 * presentation to DisposeComInstance once and then drops it. The application wrapper is built
 * lazily, from the passed application or else the presentation's own Application.
 */
using System;
using Microsoft.Office.Core;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Wrapper of one open PowerPoint presentation.</summary>
    public class WPowerPointDocument : WOfficeDocument, IWPowerPointDocument
    {
        /// <summary>
        /// Application wrapper cache, filled on the first read of OfficeApplication and reused
        /// after that.
        /// </summary>
        private IWOfficeApplication _wOfficeApplication;

        protected PowerPoint.Presentation NativePresentation { get; set; }
        protected PowerPoint.Application NativeApplication { get; set; }

        protected WPowerPointDocument(PowerPoint.Presentation pres, PowerPoint.Application app)
        {
            NativePresentation = pres;
            // When no application is passed, the presentation's own Application is used.
            NativeApplication = app ?? pres?.Application;
        }

        public static IWPowerPointDocument CreateInstance(PowerPoint.Presentation pres, PowerPoint.Application app)
        {
            return pres == null ? null : new WPowerPointDocument(pres, app);
        }

        public static IWPowerPointDocument CreateComReleaseInstance(PowerPoint.Presentation pres, PowerPoint.Application app)
        {
            if (pres == null)
                return null;
            // The flag is set in the initializer, so it is already in place when
            // OnCreateComInstance runs and when Dispose later checks it.
            var doc = new WPowerPointDocument(pres, app) { ReleaseComObjectOnDispose = true };
            doc.OnCreateComInstance();
            return doc;
        }

        public override object NativeObject => NativePresentation;

        /// <summary>
        /// Built once and kept; while NativeApplication is null this returns null, and it tries
        /// again on the next read.
        /// </summary>
        public override IWOfficeApplication OfficeApplication =>
            _wOfficeApplication ?? (_wOfficeApplication = NativeApplication == null ? null : WPowerPointApplication.CreateInstance(NativeApplication));

        public override bool Saved
        {
            // Only msoTrue reads as saved; every other tri-state value reads as unsaved.
            get => NativePresentation.Saved == MsoTriState.msoTrue;
            set => NativePresentation.Saved = value ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        }

        public override bool IsReadOnly => NativePresentation.ReadOnly == MsoTriState.msoTrue;

        /// <summary>A presentation opened without a window (or only in protected view) is not visible.</summary>
        public override bool IsVisible
        {
            get
            {
                try
                {
                    // A count of zero means the presentation has no window; any COM failure while
                    // reading is reported as not visible.
                    return NativePresentation.Windows.Count > 0 && !IsInProtectedViewMode;
                }
                catch
                {
                    return false;
                }
            }
        }

        public override int ActiveWindowHwnd
        {
            get
            {
                try
                {
                    // PowerPoint collections start at 1, so Windows[1] is the first window; the
                    // result is 0 when there is no window or the read fails.
                    return NativePresentation.Windows.Count > 0 ? NativePresentation.Windows[1].HWND : 0;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The nativeName flag is not used; the result is empty once the presentation has been
        /// released on dispose.
        /// </summary>
        public override string GetFullName(bool nativeName) => NativePresentation?.FullName ?? string.Empty;

        public override void Activate()
        {
            // Does nothing for a presentation that has no window.
            if (NativePresentation.Windows.Count > 0)
                NativePresentation.Windows[1].Activate();
        }

        /// <summary>Saves visible presentations that have a file first; a hidden one is closed as it is.</summary>
        public override bool Close(bool closeHiddenFile)
        {
            try
            {
                // A hidden-only close leaves a visible presentation open and returns false.
                if (closeHiddenFile && IsVisible)
                    return false;
                // A presentation never saved to disk has an empty Path, so it is closed without a
                // Save call, which would otherwise need a file name.
                if (!closeHiddenFile && !Saved && !string.IsNullOrEmpty(NativePresentation.Path))
                    NativePresentation.Save();
                NativePresentation.Close();
                return true;
            }
            catch (Exception ex)
            {
                // A failure is logged as a warning and reported as false, so callers see that the
                // presentation may still be open.
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WPowerPointDocument) + "." + nameof(Close));
                return false;
            }
        }

        public bool IsProtected() => IsInProtectedViewMode;

        /// <summary>
        /// Guards the COM release so it runs once even when Dispose is called again.
        /// </summary>
        private bool disposedValue;

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (ReleaseComObjectOnDispose)
                {
                    DisposeComInstance(NativePresentation);
                    NativePresentation = null;
                }
                disposedValue = true;
            }
            // The base Dispose still runs on every call, after the release.
            base.Dispose(disposing);
        }
    }
}

/*
 * Wraps one open Visio drawing. Visibility and the window handle come from the application's
 * active window when it shows this drawing; otherwise visibility falls back to the application's
 * own visibility. Activate reopens the drawing by its full name. Close can save it first, or close
 * it only when hidden. The factory returns null for a null document, and the application wrapper
 * is built lazily.
 */
using System;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Visio = Microsoft.Office.Interop.Visio;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>Wrapper of one open Visio drawing.</summary>
    public class WVisioDocument : WOfficeDocument
    {
        /// <summary>
        /// Application wrapper cache, built on first use.
        /// </summary>
        private IWOfficeApplication _wOfficeApplication;

        protected Visio.Document NativeDocument { get; set; }
        protected Visio.Application NativeApplication { get; set; }

        protected WVisioDocument(Visio.Document doc, Visio.Application app)
        {
            NativeDocument = doc;
            // Falls back to the drawing's own Application when none is passed.
            NativeApplication = app ?? doc?.Application;
        }

        public static IWOfficeDocument CreateInstance(Visio.Document doc, Visio.Application app)
        {
            return doc == null ? null : new WVisioDocument(doc, app);
        }

        public override object NativeObject => NativeDocument;

        public override IWOfficeApplication OfficeApplication =>
            _wOfficeApplication ?? (_wOfficeApplication = NativeApplication == null ? null : WVisioApplication.CreateInstance(NativeApplication));

        public override bool Saved
        {
            get => NativeDocument.Saved;
            set => NativeDocument.Saved = value;
        }

        /// <summary>
        /// Visio gives ReadOnly as a number; any non-zero value counts as read-only.
        /// </summary>
        public override bool IsReadOnly => NativeDocument.ReadOnly != 0;

        public override bool IsCompatibilityMode => NativeDocument.CompatibilityMode;

        /// <summary>The active drawing shows as its window does; the others as the application does.</summary>
        public override bool IsVisible
        {
            get
            {
                try
                {
                    Visio.Window window = NativeApplication.ActiveWindow;
                    // If the active window shows this drawing, the window's Visible is used;
                    // otherwise the application's Visible. Any COM error reads as not visible.
                    return window != null && ReferenceEquals(window.Document, NativeDocument) ? window.Visible : NativeApplication.Visible;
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
                Visio.Window window = NativeApplication?.ActiveWindow;
                // A drawing that is not in the active window reports 0, even if it has a window of
                // its own.
                return window != null && ReferenceEquals(window.Document, NativeDocument) ? window.WindowHandle32 : 0;
            }
        }

        public override string GetFullName(bool nativeName) => NativeDocument?.FullName ?? string.Empty;

        public override void Activate()
        {
            // Activation reopens the open drawing by its full name.
            NativeApplication.Documents.Open(NativeDocument.FullName);
        }

        public override bool Close(bool closeHiddenFile)
        {
            try
            {
                // A hidden-only close leaves a visible drawing open and returns false.
                if (closeHiddenFile && IsVisible)
                    return false;
                // Saves only unsaved drawings that already have a file path; new drawings are
                // closed without a Save call.
                if (!closeHiddenFile && !Saved && !string.IsNullOrEmpty(NativeDocument.Path))
                    NativeDocument.Save();
                NativeDocument.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and give false.
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(WVisioDocument) + "." + nameof(Close));
                return false;
            }
        }
    }
}

using System;
using System.Windows.Forms;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.Utilities;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// The control of a document task pane that shows one of the server's web pages (timeline,
    /// profile, versions…) for a document. Here it keeps the page it is given (address, or the
    /// HTML of an error page) instead of rendering it; <see cref="GetHtmlDocument"/> gives what
    /// the pane shows.
    /// </summary>
    public class DocWebControl : UserControl, IWDocWebControl, IWAddinTaskPaneHost
    {
        private readonly CommandsManager _cmdMgr;
        private string _html;

        public DocWebControl(CommandsManager cmdMgr)
        {
            _cmdMgr = cmdMgr;
        }

        public string LoginUserId { get; set; }

        public string CustomerId { get; set; }

        public bool PatchKeyboardFocus { get; set; }

        /// <summary>The ribbon button the pane was opened for.</summary>
        public string RibbonID { get; set; }

        /// <summary>The document the pane shows.</summary>
        public string DocumentFullName { get; set; }

        /// <summary>The clauses found in the document, which the page may offer to replace.</summary>
        public string DocumentClause { get; set; }

        /// <summary>The page's route on the server, with the document's id.</summary>
        public string RoutePath { get; private set; }

        /// <summary>The address of the page shown; empty when an HTML page was given instead.</summary>
        public string Url { get; private set; }

        /// <summary>Raised when a page was given to the pane, with the control.</summary>
        public event Action<object> OnDocumentLoaded;

        public void NavigateToString(string htmlToShow)
        {
            Url = string.Empty;
            _html = htmlToShow;
            RaiseDocumentLoaded();
        }

        public void InitDocumentUrl(string urlBasePath, string routeUrlPath, object token)
        {
            RoutePath = routeUrlPath;
            Url = (urlBasePath ?? string.Empty) + routeUrlPath;
            // The page is asked for with the session's token; it is not part of what is shown.
            _html = $"<html><body><iframe src=\"{Url}\"></iframe></body></html>";
            Log.Debug($"task pane page {Url}");
            RaiseDocumentLoaded();
        }

        public void InitDocumentUrl(string urlBasePath, string routeUrlPath, object token, string documentFullName)
        {
            DocumentFullName = documentFullName;
            InitDocumentUrl(urlBasePath, routeUrlPath, token);
        }

        /// <summary>The HTML the pane shows.</summary>
        public string GetHtmlDocument()
        {
            return _html ?? string.Empty;
        }

        protected virtual void RaiseDocumentLoaded()
        {
            OnDocumentLoaded?.Invoke(this);
        }
    }
}

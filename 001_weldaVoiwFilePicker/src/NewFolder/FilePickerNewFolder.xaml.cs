/*
 * Hosts a WebView2 page as a modal new-folder dialog. Once the browser core is ready, a script is
 * injected that posts the inner HTML of each clicked element back to the host. The presenter is
 * then told through NotifyPresenter, and it calls LoadModal to set an auth cookie and navigate.
 * Clicks matching the localized Close or Cancel labels go out through NotifyGrid, set DialogResult
 * and close the window, which then disposes the browser.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.NewFolder
{
    [ExcludeFromCodeCoverage]
    public partial class FilePickerNewFolder : Window, IFilePickerNewFolderView, IFilePickerCtrl
    {
        /// <summary>
        /// Replaceable factory, so callers obtain the view through this delegate and can swap in
        /// another IFilePickerNewFolderView.
        /// </summary>
        public static Func<IFilePickerNewFolderView> CreateInstance { get; set; } = () => new FilePickerNewFolder();

        public event EventHandler NotifyPresenter;

        public event EventHandler<string> NotifyGrid;

        public event EventHandler DisplayErrorMessage;

        public object ParentWindow
        {
            get { return Owner; }
            // A value that is not a Window clears Owner, since the as cast yields null.
            set { Owner = value as Window; }
        }

        object IFilePickerCtrl.DataContext { get => this.DataContext; set => this.DataContext = value; }
        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";

        public FilePickerNewFolder()
        {
            // Set before InitializeComponent so the WebView2 control created there keeps its user
            // data under the temp folder.
            Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", Path.GetTempPath());
            this.InitializeComponent();
            webView.CoreWebView2InitializationCompleted += CoreWebView2InitializationCompleted;

            webView.WebMessageReceived += WebMessageReceived;
        }

        private async void CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                // Registered for every document created afterwards, so each page the view
                // navigates to reports its clicks; the posted text is what WebMessageReceived
                // compares.
                await webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("document.addEventListener('click', function (event) {" +
                    "window.chrome.webview.postMessage(event.target.innerHTML); });");
                NotifyPresenter?.Invoke(sender, EventArgs.Empty);
            }
            else
            {
                DisplayErrorMessage.Invoke(sender, EventArgs.Empty);
            }
        }


        private void WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var close = LocalizableResources.labelClose;
            var cancel = LocalizableResources.labelCancel;
            var message = e.TryGetWebMessageAsString();

            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // An empty message or any other click is ignored; Close yields DialogResult true and
            // Cancel yields false.
            if (message == close || message == cancel)
            {
                NotifyGrid?.Invoke(sender, message);
                DialogResult = message != cancel;
                Close();
            }
        }

        public void LoadModal(FilePickerNewFolderViewModel newFolderViewModel)
        {
            if (webView != null && webView.CoreWebView2 != null)
            {
                var domain = newFolderViewModel.Domain;
                var tokenName = "imToken";
                var tokenValue = newFolderViewModel.AccessToken?.ToString();
                // The cookie is added before Navigate so the first request to the domain carries
                // the token; tokenValue is null when AccessToken is null.
                var weldaVoToken = webView.CoreWebView2.CookieManager.CreateCookie(tokenName, tokenValue, domain, string.Empty);
                webView.CoreWebView2.CookieManager.AddOrUpdateCookie(weldaVoToken);
                var url = GetUrlString(newFolderViewModel);
                webView.CoreWebView2.Navigate(url);
            }
        }

        public bool? ShowDialog(object owner)
        {
            switch (owner)
            {
                // An owner that is neither a Window nor a Control leaves Owner unchanged.
                case Window ownerWindow:
                    Owner = ownerWindow;
                    break;

                case Control ownerControl:
                    Owner = Window.GetWindow(ownerControl);
                    break;
            }
            return base.ShowDialog();
        }

        private string GetUrlString(FilePickerNewFolderViewModel newFolderViewModel)
        {
            // With a Uri ending in a slash, ContainerId 42 and Locale en-US, the result ends in
            // applyTemplate.html#/ApplyTemplates/Apply?id=42&protocol=postmessage&locale=en-US;
            // parts are appended as they are, and the query sits after the hash.
            var sb = new StringBuilder();
            sb.Append(newFolderViewModel.Uri);
            sb.Append("work/web/dialogs/flexible-folders/applyTemplate.html#/ApplyTemplates/Apply?id=");
            sb.Append(newFolderViewModel.ContainerId);
            sb.Append("&protocol=postmessage&locale=");
            sb.Append(newFolderViewModel.Locale);
            return sb.ToString();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Releases the browser and detaches from the owner window once closed.
            webView.Dispose();
            Owner = null;
        }
    }
}

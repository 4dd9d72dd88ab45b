using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;

namespace weldaVo.iwFilePicker.PreviewPanel
{
    /// <summary>
    /// The preview tab: a WebView2 browser showing the document's content, or the access message
    /// when there is nothing to show. The browser is made on the first EnableControl and raises
    /// LoadBrowserControl once it is ready.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerPreviewPanel : UserControl, IFilePickerPreviewView
    {
        public FilePickerPreviewPanel()
        {
            InitializeComponent();
            webView.CoreWebView2InitializationCompleted += CoreWebView2InitializationCompleted;
        }

        public event EventHandler LoadBrowserControl;

        public string AutomationId { get; set; } = "";

        public string AutomationHelpText { get; set; } = "";

        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }

        public bool DisplayUnableToAccessView
        {
            get => AccessUnavailableView.Visibility == Visibility.Visible;
            set
            {
                AccessUnavailableView.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                webView.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public async void EnableControl()
        {
            if (webView.CoreWebView2 != null)
            {
                LoadBrowserControl?.Invoke(this, EventArgs.Empty);
                return;
            }

            // The browser keeps its data in the temp folder, as the new-folder page does.
            var environment = await CoreWebView2Environment.CreateAsync(null, Path.GetTempPath());
            await webView.EnsureCoreWebView2Async(environment);
        }

        private void CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                LoadBrowserControl?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                DisplayUnableToAccessView = true;
            }
        }

        public void LoadWebBrowerControl(FilePickerPreviewViewModel previewViewModel)
        {
            // The token travels as the "imToken" cookie on the server's domain, set before the
            // request so that it is signed in.
            var cookie = webView.CoreWebView2.CookieManager.CreateCookie("imToken", previewViewModel.AccessToken?.ToString(), previewViewModel.Domain, string.Empty);
            webView.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);
            webView.CoreWebView2.Navigate(previewViewModel.Uri.ToString());
        }

        public void Dispose()
        {
            webView.Dispose();
        }
    }
}

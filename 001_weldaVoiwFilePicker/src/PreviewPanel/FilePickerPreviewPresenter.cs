using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.PreviewPanel
{
    /// <summary>
    /// Shows the selected document in the preview panel: it builds the document's content address
    /// on its server, asks the view to enable its browser, and hands the address over when the
    /// view reports the browser ready. A missing document shows the access message instead.
    /// </summary>
    public class FilePickerPreviewPresenter : IFilePickerPreviewPresenter
    {
        public static Func<IFilePickerPreviewView, IFilePickerPreviewPresenter> CreateInstance { get; set; } =
            view => new FilePickerPreviewPresenter(view);

        private readonly IFilePickerPreviewView _view;
        private FilePickerPreviewViewModel _viewModel;

        private FilePickerPreviewPresenter(IFilePickerPreviewView view)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _view.LoadBrowserControl += View_LoadBrowserControl;
        }

        public void PreviewIwDocument(IWDocument wDocument)
        {
            _viewModel = wDocument?.Server == null ? null : BuildViewModel(wDocument);
            _view.DataContext = _viewModel;
            _view.DisplayUnableToAccessView = _viewModel == null;
            if (_viewModel != null)
            {
                _view.EnableControl();
            }
        }

        private static FilePickerPreviewViewModel BuildViewModel(IWDocument document)
        {
            IWWeldaVoServer server = document.Server;
            return new FilePickerPreviewViewModel
            {
                Uri = new Uri($"{server.RestUrl}customers/{server.CustomerID}/libraries/{document.Database}/documents/{document.ID}/download"),
                AccessToken = server.Token,
                Domain = server.Domain
            };
        }

        private void View_LoadBrowserControl(object sender, EventArgs e)
        {
            if (_viewModel != null)
            {
                _view.LoadWebBrowerControl(_viewModel);
            }
        }

        public void Dispose()
        {
            _view.LoadBrowserControl -= View_LoadBrowserControl;
        }
    }
}

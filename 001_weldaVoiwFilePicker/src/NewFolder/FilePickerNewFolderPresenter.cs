/*
 * Drives the new-folder dialog: the constructor builds one view model from the server and selected
 * object and subscribes to the view's three events. AddNewFolder binds that view model to the view
 * and ShowDialog shows it. When the view reports that its browser is ready, the presenter clears
 * the error flag and asks the view to load the page if a container ID was found. A close from the
 * view is passed on through RefreshGrid unless the message is the literal Cancel, and an
 * initialization failure sets the view model's error flag.
 */
using System;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.NewFolder
{
    public class FilePickerNewFolderPresenter : IFilePickerNewFolderPresenter
    {
        public static Func<IFilePickerNewFolderView, IWWeldaVoServer,IWObject, IFilePickerNewFolderPresenter> CreateInstance { get; set; } = (view, server, wObject) => new FilePickerNewFolderPresenter(view, server,wObject);

        public event EventHandler<string> RefreshGrid;

        private readonly IFilePickerNewFolderView _view;
        private readonly IWWeldaVoServer _wServer;
        private readonly IWObject _wObject;
        private readonly FilePickerNewFolderViewModel _viewModel;

        public FilePickerNewFolderPresenter(IFilePickerNewFolderView view, IWWeldaVoServer server, IWObject wObject)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _wServer = server ?? throw new ArgumentNullException(nameof(server));
            _wObject = wObject ?? throw new ArgumentNullException(nameof(wObject));
            // Built after the fields are set, since it reads the server and object; new Uri throws
            // if RestHostUrl is null or malformed, which fails construction.
            _viewModel = BuildViewModel();
            
            _view.NotifyPresenter += NotifyPresenter;
            _view.NotifyGrid += NotifyGrid;
            _view.DisplayErrorMessage += DisplayErrorMessage;
        }

        public string FolderName
        {
            get { return _viewModel.FolderName; }
            set { _viewModel.FolderName = value; }
        }

        private void DisplayErrorMessage(object sender, EventArgs e)
        {
            _viewModel.DisplayErrorMessage = true;
        }

        private FilePickerNewFolderViewModel BuildViewModel()
        {
            var viewModel = new FilePickerNewFolderViewModel
            {
                ContainerId = GetContainerId(_wObject),
                Locale = Locale.GetUserDefaultUILanguageName(),
                AccessToken = _wServer.Token,
                Uri = new Uri(_wServer.RestHostUrl),
                Domain = _wServer.Domain,
                Title = LocalizableResources.TOOLBAR_NEW_FOLDER
            };
            return viewModel;
        }

        private string GetContainerId(IWObject wObject)
        {
            // Shortcuts resolve to the ID of their target, so a workspace or folder shortcut
            // yields TargetID; any other object gives its own ID.
            if (IsWorkSpace(wObject))
            {
                if (wObject is WWorkspaceShortcut)
                    return (wObject as WWorkspaceShortcut).TargetID;
                return wObject.ID;
            }
            else
            {
                if (wObject is WFolderShortcut)
                    return (wObject as WFolderShortcut).TargetID;
                return wObject.ID;
            }
        }

        private bool IsWorkSpace(IWObject wObject)
        {
            return wObject is WWorkspace || wObject is WWorkspaceShortcut;
        }

        private void NotifyGrid(object sender, string e)
        {
            if (e == "Cancel")
            {
                return;
            }
            RefreshGrid?.Invoke(sender, e);
        }

        private void NotifyPresenter(object sender, EventArgs e)
        {
            _viewModel.DisplayErrorMessage = false;
            // An empty or null ContainerId skips loading, so no cookie is set and no navigation
            // happens.
            if (!string.IsNullOrEmpty(_viewModel.ContainerId))
            {
                _view.LoadModal(_viewModel);
            }
        }

        public void AddNewFolder()
        {
            // Only binds the view model; the dialog is shown separately through ShowDialog.
            _view.DataContext = _viewModel;
           
        }

        public bool? ShowDialog(object owner)
        {
            return _view?.ShowDialog(owner);
        }
    }
}

/*
 * Loads a security view model for the selected object and sets it as the view's DataContext.
 * ViewSecurity resolves shortcuts and picks the document, workspace or folder overload. Each
 * overload gets the matching REST agent from the object's server and calls the data service off
 * the UI thread. CurrentObject records the last loaded object, so selecting it again does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using weldaVo.iwFilePicker.Common;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.SecurityPanel
{
    public class FilePickerSecurityPresenter : IFilePickerSecurityPresenter
    {
        private readonly IFilePickerSecurityView _view;
        private readonly IFilePickerSecurityDataService _service;

        /// <summary>
        /// Replaceable factory; because the constructor is private, instances come only through
        /// this delegate.
        /// </summary>
        public static Func<IFilePickerSecurityView, IFilePickerSecurityDataService, IFilePickerSecurityPresenter>
            CreateInstance { get; set; } = (view, service) => new FilePickerSecurityPresenter(view, service);

        private FilePickerSecurityPresenter(
            IFilePickerSecurityView view,
            IFilePickerSecurityDataService service)
        {
            _view = view ?? throw new ArgumentNullException("view");
            _service = service ?? throw new ArgumentNullException("service");
        }

        public IWObject CurrentObject { get; set; }

        public async Task ViewSecurity(IWObject iWObject, CancellationToken token)
        {
            // The same ID as the last load means no reload. Two nulls also compare equal, so a
            // null selection with nothing loaded returns here.
            if (iWObject?.ID == CurrentObject?.ID)
            {
                return;
            }

            IWObject resolvedObject = iWObject;
            if (FilePickerDataServiceBase.IsShortcut(iWObject))
            {
                resolvedObject = FilePickerDataServiceBase.ResolveShortcut(iWObject);

                // An unresolved shortcut clears the data and shows the notice. CurrentObject is
                // cleared, so selecting the same shortcut or any other object again will load.
                if (resolvedObject == null)
                {
                    _view.DataContext = null;
                    _view.DisplayUnableToAccessView = true;
                    CurrentObject = null;
                    return;
                }
            }

            // The notice may still be showing from an earlier unresolved shortcut, so it is hidden
            // before loading.
            _view.DisplayUnableToAccessView = false;

            switch (resolvedObject)
            {
                case IWDocument doc:
                    await ViewSecurity(doc, token);
                    break;
                case IWWorkspace workspace:
                    await ViewSecurity(workspace, token);
                    break;
                case IWFolder folder:
                    await ViewSecurity(folder, token);
                    break;
            }

            // Records the object as given, the shortcut rather than its target. If the awaited
            // load throws, for example because the token was cancelled before the work started,
            // this line is skipped and CurrentObject keeps its previous value.
            CurrentObject = iWObject;
        }

        private async Task ViewSecurity(IWDocument document, CancellationToken token)
        {
            IWRestDocumentAgent agent = document.Server.RestAgency.DocumentAgent;
            // Task.Run unwraps the service's task, so the await yields the view model itself. A
            // null result clears the view.
            FilePickerSecurityViewModel securityModel = await Task.Run(() =>
            {
                return _service.CreateDocumentSecurityViewModel(agent, document, token);
            }, token);

            _view.DataContext = securityModel;
        }

        private async Task ViewSecurity(IWWorkspace workspace, CancellationToken token)
        {
            IWRestWorkspaceAgent agent = workspace.Server.RestAgency.WorkspaceAgent;
            FilePickerSecurityViewModel securityModel = await Task.Run(() =>
            {
                return _service.CreateWorkspaceSecurityViewModel(agent, workspace, token);
            }, token);

            _view.DataContext = securityModel;
        }

        private async Task ViewSecurity(IWFolder folder, CancellationToken token)
        {
            IWRestFolderAgent agent = folder.Server.RestAgency.FolderAgent;
            FilePickerSecurityViewModel securityModel = await Task.Run(() =>
            {
                return _service.CreateFolderSecurityViewModel(agent, folder, token);
            }, token);

            _view.DataContext = securityModel;
        }
    }
}

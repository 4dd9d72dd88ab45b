/*
 * Connects the version view with the data service. ViewVersion loads a document's versions into
 * the view's data context. Each selection event from the view becomes an array of selected items,
 * which is stored in SelectedVersions and also sent through SelectionChanged. The constructor
 * subscribes to the view's event and Dispose unsubscribes.
 */
using weldaVo.Common.Properties;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.WObjectWrappers;
using weldaVo.IWInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace weldaVo.iwFilePicker.VersionPanel
{
    public class FilePickerVersionPresenter : IFilePickerVersionPresenter, IDisposable
    {
        private readonly IFilePickerVersionView _view;
        
        private readonly IFilePickerVersionDataService _service;

        public object[] SelectedVersions { get; set; } = Array.Empty<object>();

        /// <summary>
        /// A settable factory; because the constructor is private, replacing it changes which
        /// presenter every caller gets.
        /// </summary>
        public static Func<IFilePickerVersionView, IFilePickerVersionDataService, IFilePickerVersionPresenter> CreateInstance { get; set; } = (view, service) => new FilePickerVersionPresenter(view, service);

        public event EventHandler<object[]> SelectionChanged;

        private FilePickerVersionPresenter(IFilePickerVersionView view, IFilePickerVersionDataService service)
        {
            _view = view ?? throw new ArgumentNullException(nameof(view));
            _service = service ?? throw new ArgumentNullException(nameof(service));
           
            view.SelectionChanged += View_SelectionChanged;
        }

        public bool MultipleSelection { get; set; } = default;

        /// <summary>
        /// The stored result is emptied first, so it is cleared even when no version list is bound;
        /// then the selected row and every checkbox are reset.
        /// </summary>
        public void ClearSelectedVersions()
        {
            SelectedVersions = Array.Empty<object>();

            FilePickerVersionsViewModel viewModel = _view.DataContext as FilePickerVersionsViewModel;
            if (viewModel == null)
            {
                return;
            }

            viewModel.SelectedValue = null;

            foreach (FilePickerVersionViewModel version in viewModel)
            {
                version.IsChecked = false;
            }
        }

        public async Task ViewVersion(IWObject iWObject, CancellationToken token)
        {
            if (!(iWObject is IWDocument document))
            {
                return;
            }

            // A document with the same ID as the last one requested is not reloaded. CurrentObject
            // is set before shortcut resolution, so it holds the shortcut rather than its target.
            if (document.ID == CurrentObject?.ID)
            {
                return;
            }
            CurrentObject = iWObject;

            if (FilePickerDataServiceBase.IsShortcut(iWObject))
            {
                IWObject resolvedObject = FilePickerDataServiceBase.ResolveShortcut(iWObject);
                if (resolvedObject == null)
                {
                    // A shortcut that cannot be resolved clears the list and shows the unavailable
                    // view instead of loading anything.
                    _view.DataContext = null;
                    _view.DisplayUnableToAccessView = true;
                    return;
                }
                document = resolvedObject as IWDocument;
            }

            FilePickerVersionsViewModel viewModel = await _service.DocumentVersionViewModel(document.Server.RestAgency.DocumentAgent, document, token);

            // The selection mode is copied onto the new list before it is bound, because
            // View_SelectionChanged reads the mode from the data context.
            viewModel.MultipleSelection = MultipleSelection;
            _view.DisplayUnableToAccessView = false;
            _view.DataContext = viewModel;
        }

        public IWObject CurrentObject { get; set; }

        private void View_SelectionChanged(object sender, EventArgs e)
        {
            List<object> list = new List<object>();
            FilePickerVersionsViewModel dataContext = (FilePickerVersionsViewModel)_view.DataContext;
            if (dataContext == null)
            {
                return;
            }

            // In single-selection mode the selected row wins; otherwise the wrapped objects of all
            // checked rows are collected.
            if (!dataContext.MultipleSelection && dataContext.SelectedValue != null)
            {
                list.Add(dataContext.SelectedValue);
            }
            else
            {
                list.AddRange(dataContext.Where(versionViewModel => versionViewModel.IsChecked).Select(versionViewModel => versionViewModel.WObject));
            }

            // Fall back to the selected version when nothing is checked
            if (list.Count == 0 && dataContext.SelectedValue != null)
            {
                list.Add(dataContext.SelectedValue);
            }

            // Two separate arrays are built, so a handler that changes the event's array does not
            // alter SelectedVersions. For example, with three of five rows checked in multiple
            // mode, both arrays hold those three objects.
            SelectedVersions = list.ToArray();
            SelectionChanged?.Invoke(sender, list.ToArray());
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _view.SelectionChanged -= View_SelectionChanged;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

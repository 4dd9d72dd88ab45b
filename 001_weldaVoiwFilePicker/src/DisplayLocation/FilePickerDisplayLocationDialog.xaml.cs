/*
 * Shows the folder paths where a document, workspace or folder lives, as a horizontal breadcrumb
 * row and as a vertical tree that the chevron and ellipsis handlers swap between. The presenter
 * builds one IwFolderViewModel tree per path, puts the same instances into both collections of the
 * dialog view model, and makes that the view's DataContext. A location click raises the view's
 * SelectedItemChanged with the button's Tag as sender. The presenter marks the routed args handled
 * only for a non-database folder, and the view closes only when they come back handled.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using lordeTo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace weldaVo.iwFilePicker.DisplayLocation
{
	[ExcludeFromCodeCoverage]
	public partial class FilePickerDisplayLocationDialog : IFilePickerDisplayLocationDialogView, IFilePickerCtrl
	{
		#region Private members
		/// <summary>
		/// Raised with the clicked button's Tag as sender and the original RoutedEventArgs, so a
		/// handler can veto closing by leaving Handled false.
		/// </summary>
		public event EventHandler SelectedItemChanged;

		object IFilePickerCtrl.DataContext
		{
			get => DataContext;
			set => DataContext = value;
		}

		#endregion

		#region Constructor
		public string AutomationId { get; set; } = "";
		public string AutomationHelpText { get; set; } = "";
		public FilePickerDisplayLocationDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Replaceable factory, so callers can supply a different view implementation.
		/// </summary>
		public static Func<IFilePickerDisplayLocationDialogView> CreateInstance { get; set; } = () => new FilePickerDisplayLocationDialog();
		#endregion

		/// <summary>
		/// This method is used to show the FilePickerDialog
		/// </summary>
		/// <returns>returns dialog result as bool?</returns>
		public bool? ShowDialog(object owner)
		{
			// A Window becomes the owner directly, and a Control's owner is its containing window.
			// Any other owner, including null, leaves Owner as it was.
			switch (owner)
			{
				case Window ownerWindow:
					Owner = ownerWindow;
					break;
				case Control ownerControl:
					Owner = Window.GetWindow(ownerControl);
					break;
			}
			return base.ShowDialog();
		}

		private void OnHorizontalChevronButtonClick(object sender, RoutedEventArgs e)
		{
			DisplayVerticalTreeView();
		}

		private void Horizontal_Ellipsis_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DisplayVerticalTreeView();
		}

		/// <summary>
		/// Hiding the horizontal tree rather than collapsing it keeps its layout space, so the
		/// vertical tree appears in the same area.
		/// </summary>
		private void DisplayVerticalTreeView()
		{
			VerticalTreeView.Visibility = Visibility.Visible;
			HorizontalTreeView.Visibility = Visibility.Hidden;
		}

		private void OnVerticalChevronButtonClick(object sender, RoutedEventArgs e)
		{
			VerticalTreeView.Visibility = Visibility.Hidden;
			HorizontalTreeView.Visibility = Visibility.Visible;
		}

		private void OnLocationButtonClick(object sender, RoutedEventArgs e)
		{
			// The Tag carries the folder view model bound to the button. Clicks from anything
			// other than a Button are ignored.
			if (!(sender is Button {Tag: var selectedValue})) 
				return;

			SelectedItemChanged?.Invoke(selectedValue, e);
			// Handled is set by the presenter. A database entry or a non-folder Tag comes back
			// unhandled, and the dialog stays open.
			if (e.Handled)
				Close();
		}

		private void CloseWindow(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void OnHorizontalTreeViewLoaded(object sender, RoutedEventArgs e)
		{
			AdjustItemsVisibility();
		}

		private void AdjustItemsVisibility()
		{
			// Width comes from the tree's parent, because the row is measured against the space
			// that holds it.
			if (!(HorizontalTreeView.Parent is FrameworkElement parent)) 
				return;

			var availableWidth = parent.ActualWidth;
			// Finds the StackPanel inside the ItemsPresenter, whose children are the rendered
			// rows, one per top-level location.
			var stackPanel = HorizontalTreeView.FindVisualChild<ItemsPresenter>()?.FindVisualChild<StackPanel>();
			var items = HorizontalTreeView.ItemsSource as ObservableCollection<IwFolderViewModel>;
			if (stackPanel?.Children == null || stackPanel.Children.Count == 0 || items == null || items.Count == 0) 
				return;

			AdjustItemsVisibility(stackPanel, items, availableWidth);
		}

		private static void AdjustItemsVisibility(StackPanel stackPanel, ObservableCollection<IwFolderViewModel> items, double availableWidth)
		{
			// Row i is paired with items[i]. Shortening stops at the first location that has no
			// subfolders or whose first subfolder has none, so trees only two levels deep are
			// never shortened.
			for (var i = 0; i < stackPanel.Children.Count; i++)
			{
				if (!items[i].HasSubfolders) 
					break;

				var currentItemsRow = stackPanel.Children[i];
				var itemToHide = items[i].SubFolders[0];
				
				if (!itemToHide.HasSubfolders)
					break;

				CollapseItemsExceedingWidth(currentItemsRow, availableWidth, itemToHide, stackPanel);
			}
		}

		private static void CollapseItemsExceedingWidth(UIElement currentItemsRow, double availableWidth, IwFolderViewModel itemToHide,
																									StackPanel stackPanel)
		{
			// Walks down the first-child chain while the row is still wider than the space. For
			// A→B→C: A is marked ellipsis, then B is hidden, then B is marked ellipsis, then C is
			// hidden, then C is marked ellipsis, and the loop stops when C has no children.
			while (currentItemsRow.DesiredSize.Width > availableWidth)
			{
				if (!itemToHide.IsEllipsis)
					itemToHide.IsEllipsis = true;
				else if (itemToHide.HasSubfolders)
				{
					itemToHide = itemToHide.SubFolders[0];
					itemToHide.IsVisible = false;
				}
				else
					break;

				// Remeasures the layout so that DesiredSize reflects the change just made. Without
				// it, the width test would keep reading the old size.
				stackPanel.UpdateLayout();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			// Clears the owner link once the dialog has closed, so the closed dialog no longer
			// references the owner window.
			Owner = null;
		}
	}

	/// <summary>
	/// Connects a view to a view model that is filled once, in the constructor, from the given
	/// object. It forwards the chosen folder through LocationSelected, and the object's upper-cased
	/// database name through UpdateSelectedDatabaseWithWherUsedDb.
	/// </summary>
	public class FilePickerDisplayLocationDialogPresenter : IFilePickerDisplayLocationDialogPresenter, IFilePickerAnalytic
	{
		public event EventHandler<object> LocationSelected;
		private readonly IFilePickerDisplayLocationDialogView _view;
		private readonly FilePickerDisplayLocationDialogViewModel _viewModel;
		public event EventHandler<string> UpdateSelectedDatabaseWithWherUsedDb;
		public static Func<IFilePickerDisplayLocationDialogView, IWObject, IFilePickerDisplayLocationDialogPresenter> CreateInstance { get; set; } =
				(view, wObject) => new FilePickerDisplayLocationDialogPresenter(view, wObject);

		private FilePickerDisplayLocationDialogPresenter(IFilePickerDisplayLocationDialogView view, IWObject wObject)
		{
			_view = view ?? throw new ArgumentNullException(nameof(view));
			// Both arguments are required. A null throws before any state is built.
			var obj = wObject ?? throw new ArgumentNullException(nameof(wObject));
			_viewModel = new FilePickerDisplayLocationDialogViewModel
			{
				HorizontalLocations = new ObservableCollection<IwFolderViewModel>(),
				VerticalLocations = new ObservableCollection<IwFolderViewModel>(),
				FileName = null,
				SelectedValue = null,
				ObjectDatabase = obj.Database?.ToUpper()
			};
			// The DataContext is set before the locations are added. The collections are
			// observable, so the bound trees still pick up the items added afterwards.
			_view.DataContext = _viewModel;
			PopulateLocations(obj);
			_view.SelectedItemChanged += SelectedItemChanged;
		}

		private void PopulateLocations(IWObject iwObject)
		{
			// Object types other than documents, workspaces and folders add no locations and leave
			// FileName null.
			switch (iwObject)
			{
				case IWDocument document:
					PopulateDocumentLocations(document);
					break;
				case IWWorkspace _:
				case IWFolder _:
					PopulateFolderLocations(iwObject);
					break;
			}
		}

		private void PopulateFolderLocations(IWObject wObject)
		{
			IWFolder[] folders;
			var folderName = string.Empty;
			switch (wObject)
			{
				// A workspace is its own single-entry path.
				case IWWorkspace workspace:
					folders = new IWFolder[] {workspace};
					folderName = workspace.Name;
					break;
				case IWFolder folder:
				{
					// The last entry of the returned path is dropped. An empty path yields no
					// locations.
					var path = folder.Server.RestAgency.FolderAgent.GetFolderPath(folder);
					if (path.Length == 0)
						folders = Array.Empty<IWFolder>();
					else
					{
						folders = new IWFolder[path.Length - 1];
						Array.Copy(path, folders, path.Length - 1);
					}
					folderName = folder.Name;
					break;
				}
				default:
					folders = Array.Empty<IWFolder>();
					break;
			}

			foreach (var location in GetLocations(folders))
			{
				_viewModel.HorizontalLocations.Add(location);
				// The same instances go into both collections, so IsEllipsis and IsVisible changes
				// made while fitting the horizontal row also apply to the items in the vertical
				// tree.
				_viewModel.VerticalLocations.Add(location);
			}				
			_viewModel.FileName = FormatLocationName(folderName);
		}

		private static string FormatLocationName(string name)
		{
			// For example, the name "Report.docx" gives the localized label followed by "
			// [Report.docx]".
			return weldaVo.Common.Properties.LocalizableResources.VIEW_LOCATIONS + " [" + name + "]";
		}

		private void PopulateDocumentLocations(IWDocument wDocument)
		{
			// The document path is an array of paths. Each entry becomes its own root, so a
			// document filed in two places shows two trees.
			foreach (var location in GetLocations((object[])wDocument.Server.RestAgency.DocumentAgent.GetDocumentPath(wDocument)))
			{
				_viewModel.HorizontalLocations.Add(location);
				_viewModel.VerticalLocations.Add(location);
			}
			_viewModel.FileName = FormatLocationName(wDocument.Description + "." + wDocument.DocExtension);
		}

		/// <summary>
		/// Handled is set to true first and reset to false on rejection. The view reads that flag
		/// to decide whether to close.
		/// </summary>
		private void SelectedItemChanged(object sender, EventArgs e)
		{
			var routedEventArgs = e as RoutedEventArgs;
			if (routedEventArgs != null)
				routedEventArgs.Handled = true;

			if (!(_view.DataContext is FilePickerDisplayLocationDialogViewModel vm))
				return;

			Track("Navigated via View Locations");
			// The analytics event above is sent even when the click is then rejected here.
			if (!(sender is IwFolderViewModel folderViewModel) || folderViewModel.IsDataBase)
			{
				if (routedEventArgs != null)
					routedEventArgs.Handled = false;
				return;
			}
			LocationSelected?.Invoke(sender, folderViewModel.FolderId);
			UpdateSelectedDatabaseWithWherUsedDb?.Invoke(sender, vm.ObjectDatabase);
		}

        private static List<IwFolderViewModel> GetLocations(object[] iwObject)
		{
			var locations = new List<IwFolderViewModel>();
			if (iwObject == null || iwObject.Length == 0)
			{
				return locations;
			}
			// Each element must be an IWFolder[]; any other element type makes Cast throw
			// InvalidCastException.
			locations.AddRange(iwObject.Cast<IWFolder[]>().Select(path => BuildFolderRelationship(path)));
			return locations;
		}

		private static List<IwFolderViewModel> GetLocations(IWFolder[] iwObject)
		{
			var locations = new List<IwFolderViewModel>();
			if (iwObject == null || iwObject.Length == 0)
			{
				return locations;
			}
			locations.Add(BuildFolderRelationship(iwObject));
			return locations;
		}

		private static IwFolderViewModel BuildFolderRelationship(IWFolder[] iwObject)
		{
			var folder = new Folder(); 
			foreach (var ancestor in iwObject)
			{
				// Ancestors whose Database is null are skipped and are not added to the tree.
				if (ancestor.Database == null) continue;
				folder.AddFolder(ancestor);
			}
			return new IwFolderViewModel(folder.RootFolder);
		}

		/// <summary>
		/// Sends an empty property set with every event.
		/// </summary>
		public Dictionary<string, object> GetFilePickerAnalyticInfo(string eventId) => new Dictionary<string, object>();

		public void Track(string eventId) => FilePickerSegmentHandler.SendDataToSegment(eventId, GetFilePickerAnalyticInfo(eventId));

		public bool? ShowDialog(object owner)
		{
			// Tracks the click before the dialog opens. The call blocks until the dialog closes.
			Track("View location Clicked");
			return _view?.ShowDialog(owner);
		}
	}
}

/*
 * Wraps a Folder as a bindable tree node. The constructor builds the whole subtree recursively and
 * links each child to its parent, so one call on the root yields the full tree. The read-only
 * properties pass through to the Folder. IsVisible and IsEllipsis are set by the dialog's width
 * fitting, and expanding any node also expands every node above it.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace weldaVo.iwFilePicker.DisplayLocation
{
	[ExcludeFromCodeCoverage]
	public class IwFolderViewModel : BindableSource
	{
		private readonly Folder _folder;
		private bool _isSelected;
		private bool _isExpanded;
		/// <summary>
		/// Nodes start visible. Only the dialog's width fitting hides them.
		/// </summary>
		private bool _isVisible = true;
		private bool _isEllipsis;

		public IwFolderViewModel(Folder folder) : this(folder, null)
		{

		}

		private IwFolderViewModel(Folder folder, IwFolderViewModel parent)
		{
			_folder = folder;
			ParentFolder = parent;

			// Without a Folder, SubFolders stays null, and HasSubfolders then reports false.
			if (_folder != null)
				SubFolders = new ObservableCollection<IwFolderViewModel>(_folder.SubFolders
						.Select(child => new IwFolderViewModel(child, this))
						.ToList());
		}

		public ObservableCollection<IwFolderViewModel> SubFolders { get; }

		/// <summary>
		/// Head nodes split on name: a head with an empty name is IsHead, and a head with a name is
		/// IsDataBase. The two are never both true.
		/// </summary>
		public bool IsHead => _folder.IsHead && string.IsNullOrEmpty(_folder.FolderName);

		public string FolderName => _folder.FolderName;

		public bool IsDataBase => _folder.IsHead && !string.IsNullOrEmpty(_folder.FolderName);

		public IWObject FolderId => _folder.FolderId;

		public bool IsToggleHorizontalChevron => !string.IsNullOrEmpty(_folder.ToggleHorizontalDisplay);

		public string ImagePath => _folder.ImagePath;

		public bool HasSubfolders => SubFolders != null && SubFolders.Count > 0;

		public string ToggleHorizontalDisplay => _folder.ToggleHorizontalDisplay;

		public string ToggleVerticalDisplay => _folder.ToggleVerticalDisplay;

		public string NodeSeparator => _folder.NodeSeparator;

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set
			{
				SetField(ref _isExpanded, value);
				// Setting true on a leaf cascades up the ParentFolder chain to the root. Setting
				// false does not propagate.
				if (_isExpanded && ParentFolder != null) ParentFolder.IsExpanded = true;
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetField(ref _isSelected, value); }
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set { SetField(ref _isVisible, value); }
		}

		public bool IsEllipsis
		{
			get { return _isEllipsis; }
			set { SetField(ref _isEllipsis, value); }
		}

		public IwFolderViewModel ParentFolder { get; }
	}
}

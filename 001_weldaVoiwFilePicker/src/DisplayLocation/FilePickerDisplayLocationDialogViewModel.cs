/*
 * Holds the state the location dialog binds to: the two location collections, the heading text, a
 * selected value and the object's database name, each scalar raising change notification through
 * SetField.
 */
using weldaVo.iwFilePicker.Common;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.iwFilePicker.DisplayLocation
{
	[ExcludeFromCodeCoverage]
	public class FilePickerDisplayLocationDialogViewModel : BindableSource
	{
		private string _fileName;
		private object _selectedValue;
		private string _objectDatabase;

		/// <summary>
		/// Plain auto-properties. Replacing the collection raises no notification, so it is set
		/// once and then filled in place.
		/// </summary>
		public ObservableCollection<IwFolderViewModel> HorizontalLocations { get; set; }

		public ObservableCollection<IwFolderViewModel> VerticalLocations { get; set; }

		public string FileName
		{
			get { return _fileName; }
			set { SetField(ref _fileName, value); }
		}

		public object SelectedValue
		{
			get { return _selectedValue; }
			set { SetField(ref _selectedValue, value); }
		}

		public string ObjectDatabase
		{
			get { return _objectDatabase; }
			set { SetField(ref _objectDatabase, value); }
		}
	}
}

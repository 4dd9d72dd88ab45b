/*
 * The list of version rows plus two bindable values, the selection mode and the selected item,
 * both announced through the collection's PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace weldaVo.iwFilePicker.VersionPanel
{
    public class FilePickerVersionsViewModel : ObservableCollection<FilePickerVersionViewModel>
    {
        private bool _multipleSelection;

        public bool MultipleSelection
        {
            get => _multipleSelection;
            set
            {
                if (value == _multipleSelection) return;
                _multipleSelection = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(MultipleSelection)));
            }
        }

        private object _selectedValue;

        public object SelectedValue
        {
            get => _selectedValue;
            set
            {
                // Unlike MultipleSelection, every assignment raises the notification, even when
                // the value is the same.
                _selectedValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedValue)));
            }
        }
    }
}

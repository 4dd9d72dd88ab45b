/*
 * Holds the search panel view models: a combo box list of items with a selected value, and a
 * history of search strings that skips duplicates and carries label and hyperlink text.
 * FilePickerSearchViewModel creates one of each once and exposes them read-only.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace weldaVo.iwFilePicker.SearchPanel
{
    public class FilePickerSearchViewModel
    {
        public SearchComboBoxViewModel SearchComboBoxViewModel { get; } = new SearchComboBoxViewModel();
        public SearchHistoryViewModel SearchHistoryViewModel { get; } = new SearchHistoryViewModel();
    }
    public class SearchHistoryViewModel : ObservableCollection<string>
    {
        public string Label
        {
            get => _label;

            set
            {
                // Equal values return early, so the collection's PropertyChanged is raised only on
                // a real change.
                if (_label == value) return;
                _label = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Label)));
            }
        }

        public string Hyperlink
        {
            get => _hyperlink;
            set
            {
                if (_hyperlink == value) return;
                _hyperlink = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Hyperlink)));
            }
        }

        /// <summary>
        /// Hides the base Add rather than overriding it, so an existing string is skipped only when
        /// Add is called through this type.
        /// </summary>
        public new void Add(string item)
        {
            if (Contains(item)) return;
            base.Add(item);
        }
        private string _label = string.Empty;
        private string _hyperlink = string.Empty;
    }

    public class SearchComboBoxItemViewModel
    {
        public object Id { get; set; }
        public string ImageKey { get; set; }
        public string Text { get; set; }
    }
    public class SearchComboBoxViewModel : ObservableCollection<SearchComboBoxItemViewModel>
    {
        public object SelectedValue { get; set; }
    }
}

/*
 * Holds the data the user picker binds to: the list of UserItem entries, the search text, and the
 * title and watermark labels. SearchText and IsSelected set their values through SetField, while
 * the other setters are plain. Initial, Description and Comment are recomputed from Name, Id and
 * IsCurrentUser on every read.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.Common;

namespace weldaVo.iwFilePicker.SelectUsers
{
    [ExcludeFromCodeCoverage]
    public class FilePickerUserSelectionViewModel : BindableSource
    {
        public ObservableCollection<UserItem> Users { get; set; } = new();
        private string _searchText = string.Empty;

        public string SearchText
        {
            get => _searchText;
            set => SetField(ref _searchText, value);
        }

        public string Title { get; set; }
        public string Watermark { get; set; }
    }
    [ExcludeFromCodeCoverage]
    public class UserItem : BindableSource
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetField(ref _isSelected, value);
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsCurrentUser { get; set; }
        public string Initial => FilePickerDataServiceBase.GetInitials(Name);
        public string Description => FilePickerDataServiceBase.FormatUserIdFullName(Id, Name);
        /// <summary>
        /// Gives the localized current-user label for the current user and an empty string for
        /// everyone else.
        /// </summary>
        public string Comment => IsCurrentUser ? weldaVo.Common.Properties.LocalizableResources.NATIVE_FILE_PICKER_CURRENT_USER_LABEL : string.Empty;
    }
}

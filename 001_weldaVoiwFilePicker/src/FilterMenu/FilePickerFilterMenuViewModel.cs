/*
 * Menu-level view model that tracks the selected filter item and the display flags of a filter
 * menu, and reports changes through PropertyChanged and NotifyPresenter. Items report a selection
 * by calling Execute on the shared SelectedItemMessenger held in Command. Command_SelectedItem
 * then adjusts the item's selection flags, stores the item and raises NotifyPresenter. Setting
 * SelectedItem directly also raises NotifyPresenter, so a presenter listening to that event sees
 * selections from both paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;

namespace weldaVo.iwFilePicker.FilterMenu
{
    [ExcludeFromCodeCoverage]
    public class FilePickerFilterMenuViewModel : DependencyObject, IFilePickerFilterMenuViewModel, INotifyPropertyChanged
    {
        #region private members
        int selectedFilterCount;
        bool _hideShowMenuButtonContent;
        bool _toggleMenuColor;
        bool _hideShowMenu;
        bool _disableFilterMenu;
        FilterMenuItemViewModel _selectedItem;
        ObservableCollection<FilterMenuItemViewModel> filterMenuItems;
        #endregion

        #region public event
        public event EventHandler NotifyPresenter;
        #endregion

        #region Constructor/Destructor
        public FilePickerFilterMenuViewModel(string menuLabel)
        {
            MenuLabel = menuLabel;
            Command = new SelectedItemMessenger();
            SelectedFilters = new Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>>();
            FilterMenuItems = new ObservableCollection<FilterMenuItemViewModel>();
            // SelectedFilters was just created empty, so the count starts at 0 and
            // HideShowMenuButtonContent starts false.
            selectedFilterCount = SelectedFilters.Count;
            _hideShowMenuButtonContent = selectedFilterCount > 0;
            // Subscribed once here, so an item holding this messenger reports its selection
            // through this handler.
            Command.SelectedItem += Command_SelectedItem;
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Child-only items are marked by kind: a multi-select item gets IsSelected, while a
        /// single-select item gets its radio button set and IsSelected cleared. Other items keep
        /// their flags. A null item changes nothing, but NotifyPresenter is still raised.
        /// </summary>
        void Command_SelectedItem(object sender, FilterMenuItemViewModel e)
        {
            if (e != null)
            {
                if (e.IsChildOnly && !e.IsSingleSelect)
                    e.IsSelected = true;
                else if (e.IsChildOnly && e.IsSingleSelect)
                {
                    e.IsRadioButtonSelected = true;
                    e.IsSelected = false;
                }

                // Writes the field instead of going through the SelectedItem setter, so
                // NotifyPresenter is raised once, below, rather than twice.
                _selectedItem = e;
                SelectionStateChanged = true;
                // Raised with the name SelectedItem so bindings to SelectedItem are refreshed by this path.
                OnPropertyChanged(nameof(SelectedItem));
            }

            NotifyPresenter?.Invoke(sender, EventArgs.Empty);
        }
        #endregion

        #region Interface properties
        public SelectedItemMessenger Command { get; }
        public bool SelectionStateChanged { get; set; }

        /// <summary>
        /// Gets or sets the currently selected filter menu item.
        /// </summary>
        public FilterMenuItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                OnPropertyChanged();
                // Raised with a new object as sender, so the sender tells listeners nothing about
                // where the change came from.
                NotifyPresenter?.Invoke(new object(), EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the filter menu items.
        /// </summary>
        public ObservableCollection<FilterMenuItemViewModel> FilterMenuItems
        {
            get
            {
                return filterMenuItems;
            }
            set
            {
                filterMenuItems = value;
                OnPropertyChanged();
            }
        }

        public Dictionary<FilterType, ObservableCollection<FilterMenuItemViewModel>> SelectedFilters { get; set; }
        public ObservableCollection<FilterMenuItemViewModel> ConfiguredDefaultFilters { get; set; }

        public string MenuLabel { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shares its backing field with the count taken in the constructor; setting it does not
        /// update HideShowMenuButtonContent.
        /// </summary>
        public int ConfiguredFilterCount
        {
            get => selectedFilterCount;
            set
            {
                selectedFilterCount = value;
                OnPropertyChanged();
            }
        }

        public bool HideShowMenuButtonContent
        {
            get => _hideShowMenuButtonContent;
            set
            {
                _hideShowMenuButtonContent = value;
                OnPropertyChanged();
            }
        }
        public bool ShowMenu
        {
            get => _hideShowMenu;
            set
            {
                _hideShowMenu = value;
                OnPropertyChanged();
            }
        }
        public bool DisableFilterMenu
        {
            get => _disableFilterMenu;
            set
            {
                _disableFilterMenu = value;
                OnPropertyChanged();
            }
        }
        public bool ToggleMenuColor
        {
            get => _toggleMenuColor;
            set
            {
                _toggleMenuColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion
    }
}

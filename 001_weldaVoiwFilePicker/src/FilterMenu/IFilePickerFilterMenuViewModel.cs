using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace weldaVo.iwFilePicker.FilterMenu
{
    public interface IFilePickerFilterMenuViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Command to use to notify that a single item has been selected from menu
        /// </summary>
        SelectedItemMessenger Command { get; }

        /// <summary>
        /// Filter Items including multi-level headers.
        /// </summary>
        ObservableCollection<FilterMenuItemViewModel> FilterMenuItems { get; set; }

        /// <summary>
        /// Get or set currently selected single item in menu
        /// </summary>
        FilterMenuItemViewModel SelectedItem { get; set; }

        /// <summary>
        /// True if some selection has been made to the menu
        /// </summary>
        bool SelectionStateChanged { get; set; }

        event EventHandler NotifyPresenter;
    }

    [ExcludeFromCodeCoverage]
    public class SelectedItemMessenger
    {
        //constructor
        public SelectedItemMessenger()
        {

        }
        #region Class funcations
        public event EventHandler<FilterMenuItemViewModel> SelectedItem;
        public void Execute(object parameter)
        {
            // The parameter is cast directly, so anything that is not null or a
            // FilterMenuItemViewModel throws InvalidCastException.
            SelectedItem?.Invoke(this, (FilterMenuItemViewModel)parameter);
        }
        #endregion
    }
}

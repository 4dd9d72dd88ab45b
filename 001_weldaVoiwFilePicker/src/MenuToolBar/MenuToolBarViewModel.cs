/*
 * Holds the toolbar's bindable state: tooltips, the properties toggle state, and whether the new
 * folder button is enabled and visible. Setters go through SetField, so bindings get change
 * notifications. The properties tooltip is computed from the toggle state rather than stored.
 */
#region

using System.Diagnostics.CodeAnalysis;
using weldaVo.iwFilePicker.Common;

#endregion

namespace weldaVo.iwFilePicker.MenuToolBar
{
    /// <summary>
    /// MenuToolBar ViewModel
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class MenuToolBarViewModel : BindableSource
    {
        #region Properties

        /// <summary>
        /// Both new-folder flags start false, so the button stays off until the presenter's
        /// EnableDisableNewFolderButton turns them on.
        /// </summary>
        private bool _enableDisableNewFolderButton ;
        public bool EnableDisableNewFolderButton
        {
            get => _enableDisableNewFolderButton;
            set => SetField(ref _enableDisableNewFolderButton, value, nameof(EnableDisableNewFolderButton));
        }

        private string _refreshButtonToolTip;
        public string RefreshButtonToolTip
        {
            get => _refreshButtonToolTip;
            set => SetField(ref _refreshButtonToolTip, value, nameof(RefreshButtonToolTip));
        }

        private string _gridSettingsButtonToolTip;
        public string GridSettingsButtonToolTip
        {
            get => _gridSettingsButtonToolTip;
            set => SetField(ref _gridSettingsButtonToolTip, value, nameof(GridSettingsButtonToolTip));
        }

        /// <summary>
        /// Shows the close text while the panel toggle is checked, and the open text when it is
        /// unchecked or null.
        /// </summary>
        public string PropertiesButtonToolTip
        {
            get
            {
                if (_propertiesButtonIsChecked.GetValueOrDefault())
                    return weldaVo.Common.Properties.LocalizableResources.TOOLTIP_INFO_PANEL_CLOSE;
                return weldaVo.Common.Properties.LocalizableResources.TOOLTIP_INFO_PANEL_OPEN;
            }
        }

        private string _newFolderButtonToolTip;
        public string NewFolderButtonToolTip
        {
            get => _newFolderButtonToolTip;
            set => SetField(ref _newFolderButtonToolTip, value, nameof(NewFolderButtonToolTip));
        }

        private bool? _propertiesButtonIsChecked;
        public bool? PropertiesButtonIsChecked
        {
            get => _propertiesButtonIsChecked;
            set
            {
                SetField(ref _propertiesButtonIsChecked, value, nameof(PropertiesButtonIsChecked));
                // Raised by hand because PropertiesButtonToolTip has no setter of its own. Without
                // this, a bound tooltip would keep its old text after the toggle changes.
                OnPropertyChanged("PropertiesButtonToolTip");
            }
        }

        private bool _isNewFolderButtonVisible;

        public bool IsNewFolderButtonVisible
        {
            get => _isNewFolderButtonVisible;
            set => SetField(ref _isNewFolderButtonVisible, value, nameof(IsNewFolderButtonVisible));
        }

        #endregion

        #region Constructor

        public MenuToolBarViewModel()
        {
            // Starting at null makes the tooltip read the open text.
            PropertiesButtonIsChecked = null;
            RefreshButtonToolTip = weldaVo.Common.Properties.LocalizableResources.TOOLBAR_REFRESH;
            GridSettingsButtonToolTip = weldaVo.Common.Properties.LocalizableResources.TOOLBAR_GRID_SETTINGS;
            NewFolderButtonToolTip = weldaVo.Common.Properties.LocalizableResources.TOOLBAR_NEW_FOLDER;
        }

        #endregion
    }
}

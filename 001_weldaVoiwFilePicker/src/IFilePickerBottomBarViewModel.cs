/*
 * Binding surface of the bottom bar: document title and dialog mode, file type, server connection
 * and action lists as ObservableCollections with display member paths and selection members,
 * property editors, button and label texts, an error message, and Visibility values for rows,
 * labels and drop-down parts.
 */
namespace weldaVo.iwFilePicker
{
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Windows;
    using weldaVo.iwFilePicker.BottomBar.Models;

    public interface IFilePickerBottomBarViewModel
    {
        string DocumentTitle { get; set; }

        DialogMode FilePickerMode { get; set; }

        ObservableCollection<BottomBarFileTypeModel> FileTypeData { get; set; }

        /// <summary>
        /// FileTypeSelectedIndex and FileTypeSelectedItem are separate settable members; the
        /// interface does not tie one to the other.
        /// </summary>
        int FileTypeSelectedIndex { get; set; }

        /// <summary>
        /// A WPF display member path string naming the BottomBarFileTypeModel property a list
        /// control shows.
        /// </summary>
        string FileTypeDisplayMemberPath { get; set; }

        BottomBarFileTypeModel FileTypeSelectedItem { get; set; }

        /// <summary>
        /// Same element type as the presenter's read-only PropertyData, but settable here.
        /// </summary>
        ObservableCollection<IFilePickerBottomBarPropertyModel> PropertiesData { get; set; }

        ObservableCollection<BottomBarServerModel> ServerConnectionData { get; set; }

        string ServerConnectionDisplayMemberPath { get; set; }

        int ServerConnectionSelectedIndex { get; set; }

        /// <summary>
        /// Typed object, unlike the BottomBarServerModel elements of ServerConnectionData.
        /// </summary>
        object ServerConnectionSelectedItem { get; set; }

        ObservableCollection<BottomBarOpenOptionModel> ActionsData { get; set; }

        string ActionsDisplayMemberPath { get; set; }

        string OpenButtonText { get; set; }

        string SaveButtonText { get; set; }

        string SaveOpenDropDownButtonText { get; set; }

        Visibility TitleFileTypePropertiesRowVisibility { get; set; }

        Visibility EditAllPropertiesButtonVisibility { get; set; }

        Visibility DropDownButtonSeparatorVisibility { get; set; }

        Visibility DropDownButtonToggleButtonVisibility { get; set; }

        bool DropDownButtonEnable { get; set; }

        /// <summary>
        /// Nullable bool as in the presenter, leaving null as a third state.
        /// </summary>
        bool? IsServerConnected { get; set; }

        /// <summary>
        /// Read-only non-generic Hashtable, so its keys and values are untyped.
        /// </summary>
        Hashtable SupportedAttributes { get; }

        string ErrorBarMessage { get; set; }

        Visibility DocTitleweldaVoTextBoxVisibility { get; set; }

        Visibility DocTitleLabelVisibility { get; set; }

        Visibility weldaVoLabelTitleVisibility { get; set; }

        Visibility weldaVoLabelFileTypeVisibility { get; set; }

        Visibility FileTypeweldaVoComboBoxVisibility { get; set; }

        string NoFileSelectedText { get; set; }

        string CancelweldaVoButtonText { get; set; }

        string SelectButtonText { get; set; }
    }
}

/*
 * Presenter contract for the file picker bottom bar. The host gives it a server list and selected
 * server, actions and a default action, a location container, allowed selection types, a save file
 * name, file type filters and a document, and passes in the grid's selected item or items. It
 * exposes derived read-only state such as HasErrors, IsGridRecordSelected and the save/open button
 * text and enabled flag, raises events for load, server change, chosen action, cancel and
 * workspace folder, and fills its property controls from an IFilePickerItem either directly or as
 * an awaitable Task. It is IDisposable.
 */
namespace weldaVo.iwFilePicker
{
    using System;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using weldaVo.Work.Tools;
    using weldaVo.IWInterfaces;

    public interface IFilePickerBottomBarPresenter : IDisposable
    {
        IWFormServerList ServerList
        {
            get;
            set;
        }

        string SelectedServer
        {
            get;
            set;
        }

        WPickerData.WActions Actions
        {
            get;
            set;
        }

        WPickerData.WAction DefaultAction
        {
            get;
            set;
        }

        /// <summary>
        /// Holds an IFilePickerErrorBarPresenter, not a bool or method, and is settable by the
        /// host.
        /// </summary>
        IFilePickerErrorBarPresenter Validate
        {
            get;
            set;
        }

        IFilePickerContainer Location
        {
            get;
            set;
        }

        WSTypes[] AllowSelectionTypes
        {
            get;
            set;
        }

        bool HasErrors
        {
            get;
        }

        string SaveFileName
        {
            get;
            set;
        }

        WPickerData.WSaveTypeFilters FileTypeFilters
        {
            get;
            set;
        }

        int SelectedFileTypeFilterIndex
        {
            get;
            set;
        }

        IWDocument Document
        {
            get;
            set;
        }

        IFilePickerItem GridSelectedItem
        {
            get;
            set;
        }

        DialogMode FilePickerMode
        {
            get;
            set;
        }

        string ActionButtonText
        {
            get;
            set;
        }

        /// <summary>
        /// Read-only observable collection of the same element type as the bottom-bar view model's
        /// PropertiesData, so additions and removals notify bound UI.
        /// </summary>
        ObservableCollection<IFilePickerBottomBarPropertyModel> PropertyData { get; }

        /// <summary>
        /// Nullable, so null is a third state beside true and false.
        /// </summary>
        bool? IsServerConnected { get; set; }

        bool IsGridRecordSelected { get; }

        IWObject SelectedGridRecordIWObject { get; }

        bool AreInsideLocation { get; }

        IWWeldaVoServer ServerInstance { get; set; }

        bool IsSaveOpenButtonEnabled { get; }

        string SaveOpenButtonText { get; }

        /// <summary>
        /// Array form next to the single GridSelectedItem, so a multi-row selection can be passed
        /// in one assignment.
        /// </summary>
        IFilePickerItem[] GridSelectedItems { get; set; }

        string PresenterDocumentTitle { get; set; }

        event EventHandler BottomBarLoaded;

        event EventHandler<string> ServerConnectionSelectionChanged;

        /// <summary>
        /// Carries a WPickerData.WAction, the same type as DefaultAction and as the
        /// OpenWorkSpaceFolder payload.
        /// </summary>
        event EventHandler<WPickerData.WAction> ActionSelected;

        event EventHandler CancelClicked;

        event EventHandler<WPickerData.WAction> OpenWorkSpaceFolder;

        /// <summary>
        /// Task-returning counterpart of SetPropertiesControls, taking the same IFilePickerItem so
        /// callers can await it.
        /// </summary>
        Task TaskSetPropertiesControls(IFilePickerItem filePickerItem);

        void SetPropertiesControls(IFilePickerItem filePickerItem);
    }
}

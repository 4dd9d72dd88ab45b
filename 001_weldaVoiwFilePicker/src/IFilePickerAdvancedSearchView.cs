/*
 * View contract for the advanced search dialog: it manages IAdvancedSearchCtrl entries through
 * Add, InsertAfter, InsertAt, Remove and RemoveAll, raises payload-free events for load, clear,
 * reset, search and tab-bar changes, and shows itself through ShowDialog, which returns a nullable
 * bool.
 */
namespace weldaVo.iwFilePicker
{
    using System;

    public interface IFilePickerAdvancedSearchView : IFilePickerCtrl
    {
        event EventHandler WindowLoaded;

        event EventHandler ClearValuesClicked;

        event EventHandler ResetClicked;

        event EventHandler SearchClicked;

        event EventHandler SearchTabBarSelectionChanged;

        event EventHandler ControlParentLoaded;

        object ParentWindow { get; set; }

        IFilePickerSearchTabBarView SearchTaleBar { get; }

        IAdvancedSearchCtrl AdvancedSearchAddCtrl { get; }

        void Add(IAdvancedSearchCtrl ctrl);

        /// <summary>
        /// Places newCtrl relative to an existing refCtrl instead of by position, the alternative
        /// to InsertAt's integer index.
        /// </summary>
        void InsertAfter(IAdvancedSearchCtrl newCtrl, IAdvancedSearchCtrl refCtrl);

        void InsertAt(int index, IAdvancedSearchCtrl newCtrl);

        void Remove(IAdvancedSearchCtrl ctrl);

        void RemoveAll();

        Nullable<bool> ShowDialog();

        void SetInitialFocus();
    }
}

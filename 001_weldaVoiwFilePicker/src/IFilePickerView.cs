/*
 * Contract for the top-level picker window, composed of the toolbar, navigation bar, grid, work
 * pane, tab bars, grid toolbar, bottom bar, error bar and filter pills. It also exposes a Windows
 * Forms window handle, modal show and close, the dialog result, and events for switching between
 * the classic and new layouts.
 */
using System;
using System.Windows.Forms;
using weldaVo.IWInterfaces;
using weldaVo.iwFilePicker.DataGrid;
using weldaVo.iwFilePicker.MenuToolBar;

namespace weldaVo.iwFilePicker
{
    public interface IFilePickerView : IFilePickerCtrl
    {
        // Control events
        event EventHandler WindowLoaded;

        IFilePickerToolBarView ToolBar { get; }

        IFilePickerNavigationBarView NavigationBar { get; }

        IFilePickerGridView DataGrid { get; }

        IFilePickerWorkPaneView WorkPane { get; }

        IFilePickerUserTabBarView GridUserTabBar { get; }

        IFilePickerSearchTabBarView GridSearchTabBar { get; }

        IMenuToolBarView GridToolBar { get; }

        IFilePickerBottomBarView BottomBar { get; }

        IFilePickerErrorBarView ErrorBar { get; }

        IFilePickerFilterMenuPills FilterMenuPills { get; }

        // Methods
        IWin32Window Handle { get; }

        /// <summary>
        /// The parent is passed as a native IntPtr handle, and the nullable result matches the
        /// nullable DialogResult.
        /// </summary>
        bool? ShowDialog(System.IntPtr parent);

        void Close();

        bool?  DialogResult { get; set; }

        event EventHandler ClassicNewSwitchClosed; 

        event EventHandler SwitchToClassic;

        event EventHandler SwitchPopupOpened;

    }
}

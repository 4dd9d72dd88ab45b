/*
 * Hosts the file picker dialog as a WPF window with its own title bar. Named child controls
 * (toolbars, grid, work pane, tab, bottom and error bars) are exposed through view interfaces for
 * a controlling class. The window manages a work-pane column next to the main content column: it
 * caps the pane's maximum width whenever sizes change and saves the pane width after splitter
 * drags. Unchecking the opt-in switch either switches to the classic interface at once or opens a
 * confirmation popup taken from the template in OnApplyTemplate. That popup captures the mouse and
 * closes on outside clicks, lost capture or lost keyboard focus, while a preview key handler moves
 * focus between the filter menu pills and the grid toolbar buttons.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using weldaVo.Utilities;
using weldaVo.iwFilePicker.Common;
using weldaVo.iwFilePicker.ErrorBar;
using weldaVo.iwFilePicker.FilterMenuPills;
using weldaVo.iwFilePicker.MenuToolBar;
using weldaVo.iwFilePicker.TabBar;
using weldaVo.iwFilePicker.WorkPanel;
using lordeTo.Buttons;
using Forms = System.Windows.Forms;

namespace weldaVo.iwFilePicker
{
    /// <summary>
    /// Interaction logic for FilePickerWindow.xaml.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerWindow : Window, IFilePickerView,IFilePickerCtrl
    {
        /// <summary>
        /// Minimum width, in device-independent units, kept for the main content column and used as
        /// the work pane's minimum. It is also the threshold at which the window's MinWidth gets
        /// locked.
        /// </summary>
        private const double MinimumContentColumnWidth = 409;
        /// <summary>
        /// These names are looked up in the window template, so they must match the element names
        /// in the XAML.
        /// </summary>
        private const string SwitchClassicInterfacePopupElementName = "SwitchClassicInterfacePopup";
        private const string SwitchClassicInterfaceBackgroundElementName = "SwitchClassicInterfaceBackground";
        private const string SwitchClassicInterfaceNeverShowAgainCheckBoxElementName = "SwitchClassicInterfaceNeverShowAgainCheckBox";
        private const string FeedbackTextElementName = "FeedbackText";

        /// <summary>
        /// Filled lazily, either from the maximize button's click sender or by searching the title
        /// panel on a double-click. While it is null, ConfigureMaxButton leaves the glyph and
        /// tooltip unchanged.
        /// </summary>
        private Button _maxButton;

        /// <summary>
        /// Set by the switch-back button just before the popup closes, and reset each time the
        /// popup opens. The Closed handler reads it to choose between cancel and switch.
        /// </summary>
        private bool _switchToClassicClicked;
        private Popup _switchClassicInterfacePopup;
        private Grid _switchClassicInterfaceBackground;
        private lordeTo.CheckBoxes.weldaVoCheckBox _switchClassicInterfaceNeverShowAgainCheckBox;
        /// <summary>
        /// Border around the popup content; mouse-capture loss coming from inside it must not close
        /// the popup.
        /// </summary>
        private Border _switchClassicPopupMainBorder;

        /// <summary>
        /// Gets the automation Id.
        /// </summary>
        public string AutomationId { get; set; } = "";

        /// <summary>
        /// Gets the automation help text.
        /// </summary>
        public string AutomationHelpText { get; set; } = "";

        /// <summary>
        /// Initializes a new instance of the FilePickerWindow class.
        /// </summary>
        private FilePickerWindow() { InitializeComponent(); }

        /// <summary>
        /// Gets or sets the function to create an instance of the FilePickerWindow.
        /// </summary>
        public static Func<IFilePickerView> CreateInstance { get; set; } = () => new FilePickerWindow();

        /// <summary>
        /// Occurs when the window is loaded.
        /// </summary>
        public event EventHandler WindowLoaded;

        /// <summary>
        /// Gets the tool bar view interface.
        /// </summary>
        public IFilePickerToolBarView ToolBar { get { return PartToolBar; } }

        /// <summary>
        /// Gets the navigation bar view interface.
        /// </summary>
        public IFilePickerNavigationBarView NavigationBar { get { return PartNavigationBar; } }

        /// <summary>
        /// Gets the data grid view interface.
        /// </summary>
        public IFilePickerGridView DataGrid { get { return PartDataGrid; } }

        ///<summary>
        ///Gets the work pane view interface
        ///</summary>
        public IFilePickerWorkPaneView WorkPane { get { return PartWorkPane; } }

        /// <summary>
        /// Gets the tool bar for the grid.
        /// </summary>
        public IMenuToolBarView GridToolBar { get { return PartGridToolBar; } }

        /// <summary>
        /// Gets the user tab
        /// </summary>
        public IFilePickerUserTabBarView GridUserTabBar { get { return PartUserTabBar; } }

        /// <summary>
        /// Gets the grid SearchTab view interface.
        /// </summary>
        public IFilePickerSearchTabBarView GridSearchTabBar { get { return PartGridSearchTabBar; } }

        /// <summary>
        /// Gets the bottom bar view interface.
        /// </summary>
        public IFilePickerBottomBarView BottomBar { get { return PartBottomBar; } }

        /// <summary>
        /// Gets the error bar view interface.
        /// </summary>
        public IFilePickerErrorBarView ErrorBar { get { return PartErrorBar; } }

        /// <summary>
        /// Gets the filter menu pills.
        /// </summary>
        public IFilePickerFilterMenuPills FilterMenuPills { get { return PartFilterMenuPills; } }

        /// <summary>
        /// Gets the handle to the window.
        /// </summary>
        public Forms.IWin32Window Handle
        {
            // Reads the HWND on every call and wraps it for Windows Forms APIs that take an
            // IWin32Window. Before the native window exists, WindowInteropHelper yields
            // IntPtr.Zero.
            get
            {
                var handle = new WindowInteropHelper(this).Handle;

                return new WindowWrapper(handle);
            }
        }

        public event EventHandler ClassicNewSwitchClosed;
        public event EventHandler SwitchToClassic;
        public event EventHandler SwitchPopupOpened;

        /// <summary>
        /// Explicit interface members forward to the Window's own Close, DialogResult and
        /// DataContext, so interface callers and XAML bindings see the same state.
        /// </summary>
        void IFilePickerView.Close() { Close(); }

        bool? IFilePickerView.DialogResult { get { return DialogResult; } set { DialogResult = value; } }

        object IFilePickerCtrl.DataContext { get { return DataContext; } set { DataContext = value; } }

        /// <summary>
        /// Shows the file picker dialog with the specified parent window handle.
        /// </summary>
        /// <param name="parent">The parent window handle.</param>
        /// <returns>The dialog result.</returns>
        public virtual bool? ShowDialog(IntPtr parent)
        {
            // Setting Owner through the interop helper lets a native, non-WPF window own this
            // dialog; it has to be assigned before ShowDialog starts the modal loop.
            var helper = new WindowInteropHelper(this) { Owner = parent };
            return ShowDialog();
        }

        /// <summary>
        /// A private wrapper class for WPF Window and Forms HWND.
        /// </summary>
        private class WindowWrapper : Forms.IWin32Window
        {
            /// <summary>
            /// Initializes a new instance of the WindowWrapper class with the HWND to wrap.
            /// </summary>
            /// <param name="handle">HWND to wrap.</param>
            public WindowWrapper(IntPtr handle)
            {
                Handle = handle;
            }

            /// <summary>
            /// Gets the handle to the wrapped window.
            /// </summary>
            public IntPtr Handle { get; }
        }

        /// <summary>
        /// Resolves the popup parts from the applied template and wires the handlers that close the
        /// popup. The background grid is subscribed to without a null check, and the checkbox is
        /// used later without one, so the template must supply both. A found element of a different
        /// type makes its cast throw.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _switchClassicInterfacePopup = (Popup)Template.FindName(SwitchClassicInterfacePopupElementName, this);
            _switchClassicInterfaceBackground = (Grid)Template.FindName(SwitchClassicInterfaceBackgroundElementName, this);
            _switchClassicInterfaceNeverShowAgainCheckBox = (lordeTo.CheckBoxes.weldaVoCheckBox)Template.FindName(SwitchClassicInterfaceNeverShowAgainCheckBoxElementName, this);
            _switchClassicPopupMainBorder = (Border)Template.FindName("SwitchClassicMainBorder", this);

            // Close popup when clicking outside of popup area
            _switchClassicInterfaceBackground.PreviewMouseLeftButtonUp += (sender, args) => { ClosedCanceledClassicNewSwitch(); };

            //Close Popup when switching windows
            this.LostMouseCapture += FilePickerWindow_LostMouseCapture;
            this.IsKeyboardFocusWithinChanged += FilePickerWindow_IsKeyboardFocusWithinChanged;
        }

        /// <summary>
        /// Cancel path: it clears never-show-again so that no choice is remembered, then closes the
        /// popup. Closing raises the popup's Closed handler, which decides the outcome from
        /// _switchToClassicClicked.
        /// </summary>
        private void ClosedCanceledClassicNewSwitch()
        {
            _switchClassicInterfaceNeverShowAgainCheckBox.IsChecked = false;
            CloseSwitchToClassicPopUp();
        }

        /// <summary>
        /// Caps the pane width before notifying listeners, so handlers of WindowLoaded already work
        /// within the limit.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EnsureWorkPaneColumnMaxWidth();
            WindowLoaded?.Invoke(sender, EventArgs.Empty);
        }
        /// <summary>
        /// Expects the title DockPanel to have exactly two children, the second a Grid whose name
        /// scope holds MainWindowMaximizeButton. For any other layout _maxButton stays null:
        /// maximize still toggles, but the button's glyph is not updated.
        /// </summary>
        private void GetMaximizeButton(object topPanel)
        {
            if (_maxButton is null)                
            {
                if (topPanel is DockPanel panel && panel.Children != null && panel.Children.Count == 2)
                {
                    if (panel.Children[1] is Grid grid)
                    {
                        var foundButton = grid.FindName("MainWindowMaximizeButton");
                        _maxButton = foundButton as Button;
                    }
                }
            }            
        }

        private void FilePickerMainWindowTitleDockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click toggles maximize. Marking it handled stops the click from
            // bubbling further up.
            if (e.ClickCount == 2)
            {
                GetMaximizeButton(sender);                
                SwitchMaximizedState();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Drags the window by its title panel. A maximized window is first restored and placed so
        /// that the cursor sits at the top and horizontal middle. For example, with the cursor at
        /// (800, 10) relative to the window and a restored Width of 600, Top becomes 10 and Left
        /// becomes 500. DragMove needs the left button down, which the early return guarantees.
        /// </summary>
        private void FilePickerMainWindowTitleDockPanel_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                var position = e.GetPosition(null);
                this.Top = position.Y;
                this.Left = position.X - this.Width/2;
            }

            DragMove();
        }

        private void MainWindowCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MainWindowMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void MainWindowMaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Caching the sender spares later double-clicks the title panel search.
            if (_maxButton is null)
            {
                _maxButton = sender as Button;
            }

            SwitchMaximizedState();
            e.Handled = true;
        }

        /// <summary>
        /// When the stored suppression setting is set, it switches without asking. Otherwise the
        /// popup opens only if the template supplied it, and the feedback text box, if present,
        /// gets focus.
        /// </summary>
        private void OptInOutNativeFilePickerSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FilePickerDataServiceBase.ReadSuppressOptOutConfirmation())
            {
                SwitchToClassicInterface();
                return;
            }

            if (_switchClassicInterfacePopup is null)
            {
                return;
            }

            OpenSwitchToClassicPopUp();

            if (Template.FindName(FeedbackTextElementName, this) is lordeTo.TextBox.weldaVoTextBox feedback)
            {
                feedback.Focus();
            }
        }

        private void SwitchClassicInterfaceCloseButton_Click(object sender, RoutedEventArgs e)
        {
            ClosedCanceledClassicNewSwitch();            
        }

        private void SwitchClassicInterfaceSwitchBackButton_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox must be read before ClosedCanceledClassicNewSwitch clears it. The flag
            // is set before closing so that the Closed handler performs the switch instead of
            // reporting a cancel.
            if (_switchClassicInterfaceNeverShowAgainCheckBox.IsChecked.GetValueOrDefault())
                FilePickerDataServiceBase.UpdateSuppressOptOutConfirmation(true);

            _switchToClassicClicked = true;
            ClosedCanceledClassicNewSwitch();
        }

        private void SwitchClassicInterfacePopup_Opened(object sender, EventArgs e)
        {
            // Resetting the flag on every open means a switch-back click from an earlier opening
            // cannot trigger a switch now.
            SwitchPopupOpened?.Invoke(this, e);
            _switchToClassicClicked = false;
        }

        /// <summary>
        /// Every way of closing the popup ends here: the close button, background click, lost
        /// capture, lost focus or switch-back. Only switch-back leaves the flag true.
        /// </summary>
        private void SwitchClassicInterfacePopup_Closed(object sender, EventArgs e)
        {
            if (!_switchToClassicClicked)
            {
                ClassicNewSwitchClosed?.Invoke(sender, e); // User cancelled the switch                
            }
            else
            {
                SwitchToClassicInterface();
            }
        }

        private void SwitchToClassicInterface()
        {
            // Writes 0 to the OptIn value through RegistryHandler, then raises SwitchToClassic so
            // listeners can change interfaces.
            RegistryHandler.SetDWORDValue("Software\\weldaVo\\Work\\10.0\\NativeFilePicker", "OptIn", 0);
            SwitchToClassic?.Invoke(EventArgs.Empty, EventArgs.Empty);
        }

        private void SwitchMaximizedState()
        {
            // Here isMaximized means the target state: it is true when the window is not maximized
            // now.
            bool isMaximized = !(WindowState == WindowState.Maximized);
            WindowState = isMaximized ? WindowState.Maximized : WindowState.Normal;
            ConfigureMaxButton();
        }

        /// <summary>
        /// Chooses the tooltip and glyph content from the window's current state, so it must run
        /// after WindowState has been assigned.
        /// </summary>
        private void ConfigureMaxButton()
        {
            // png resources are not accessible as either images or button content.
            bool isMaximized = WindowState == WindowState.Maximized;
            string tooltip = isMaximized ? "Restore" : "Maximize";
            string content = isMaximized ? "\uE923" : "\uE922";

            if (!(_maxButton is null))
            {
                _maxButton.ToolTip = tooltip;
                _maxButton.Content = content;
            }
        }
        /// <summary>
        /// The bool argument says whether the pane is now visible. Visible: content keeps the star
        /// share, and the pane gets the saved width with a minimum. Hidden: the minimum drops to 0
        /// first, so that the zero width is not clamped back up.
        /// </summary>
        private void OnPartWorkPaneVisibleChanged(object sender , bool e)
        {
            if(PartMainContentColumn == null)
            {
                return;
            }
            if (e)
            {
                PartMainContentColumn.Width = new GridLength(1, GridUnitType.Star);
                PartWorkPaneColumn.Width = new GridLength(FilePickerDataServiceBase.ReadInfoPanelWidth());
                PartWorkPaneColumn.MinWidth = MinimumContentColumnWidth;
            }
            else
            {
                PartMainContentColumn.Width = new GridLength(1, GridUnitType.Star);
                PartWorkPaneColumn.MinWidth = 0;
                PartWorkPaneColumn.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Cell focus is suspended while the splitter is dragged, then resumed on completion. The
        /// pane's final actual width is saved for the next time it is shown.
        /// </summary>
        private void OnPartGridSplitterDragStarted(object sender, DragStartedEventArgs e)
        {
            DataGrid.SuspendCellFocus = true;
        }

        private void OnPartGridSplitterDragCompleted(object sender , DragCompletedEventArgs e)
        {
            DataGrid.SuspendCellFocus = false;
            FilePickerDataServiceBase.UpdateInfoPanelWidth(PartWorkPaneColumn.ActualWidth);
        }

        /// <summary>
        /// Reacts only to width changes. After re-capping the pane, it checks whether the content
        /// column has shrunk to its minimum while the pane is hidden or also at its minimum. In
        /// that case the current width becomes MinWidth, so the window cannot get narrower. For
        /// example, content at 409, pane hidden and window at 900 gives MinWidth 900.
        /// </summary>
        private void OnFilePickerWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!e.WidthChanged)
            {
                return;
            }
            EnsureWorkPaneColumnMaxWidth();
            if (PartMainContentColumn.ActualWidth <= MinimumContentColumnWidth)
            {
                if (!PartWorkPane.IsVisible || (PartWorkPaneColumn.ActualWidth <= MinimumContentColumnWidth))
                {
                    MinWidth = ActualWidth;
                }
            }
        }

        private void OnCombinedGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            EnsureWorkPaneColumnMaxWidth();
        }

        /// <summary>
        /// Pane maximum equals the combined grid width minus the navigation bar, the splitter and
        /// the content minimum, floored at 0. For example, 1200 - 250 - 5 - 409 gives 536, so the
        /// content column can never be squeezed below 409.
        /// </summary>
        private void EnsureWorkPaneColumnMaxWidth()
        {
            PartWorkPaneColumn.MaxWidth = Math.Max(0, CombinedGrid.ActualWidth - PartNavigationBar.ActualWidth - PartGridSplitter.Width - MinimumContentColumnWidth);
        }

        /// <summary>
        /// Looks up the filter menu and toolbar buttons by name on each key press. The name strings
        /// are also passed on so that handlers can compare them with the key's source. Keys
        /// matching no case pass through untouched.
        /// </summary>
        private void FilePickerMainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            const string filterMenuMenuControl = "FilterMenuMenuControl";
            const string newFolderButton = "NewFolderButton";
            const string refreshButton = "RefreshButton";
            const string propertiesButton = "PropertiesButton";

            var originalSource = e.OriginalSource as Control;

            var filterMenu = (Control)PartFilterMenuPills.FindName(filterMenuMenuControl);
            var newFolderBtn = (Control)PartGridToolBar.FindName(newFolderButton);
            var refreshBtn = (Control)PartGridToolBar.FindName(refreshButton);
            var propBtn = (Control)PartGridToolBar.FindName(propertiesButton);
          
            switch (e.Key)
            {
                case Key.Up:
                    MenuPillsHandleMenuKeyUpEvent(newFolderBtn, refreshBtn, e);
                    break;
                case Key.Right:
                    ToolBarHandleKeyRightEvent(originalSource, propertiesButton, newFolderBtn, refreshBtn, e);
                    break;
                case Key.Left:
                    ToolBarHandleKeyLeftEvent(originalSource, newFolderButton, refreshButton, propBtn, newFolderBtn, e, filterMenu);
                    break;
                case Key.Down:
                    ToolBarHandleKeyDownEvent(originalSource, newFolderButton, refreshButton, filterMenu, e, propertiesButton);
                    break;
                case Key.Tab when (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift:
                    {
                        TryFocusMainFilterMenu(filterMenu, e);

                        break;
                    }
            }
        }

        /// <summary>
        /// Down from any of the three toolbar buttons moves focus to the filter button.
        /// </summary>
        private void ToolBarHandleKeyDownEvent(Control originalSource, string newFolderButton, string refreshButton, Control menu,
            KeyEventArgs e, string propertiesButton)
        {
            if (originalSource?.Name == newFolderButton
                || originalSource?.Name == refreshButton
                || originalSource?.Name == propertiesButton)
            {
                PreviewFilterMenu(menu, e);
            }
        }

        /// <summary>
        /// Focuses FilterButton if the menu's name scope has one. The key is marked handled either
        /// way.
        /// </summary>
        private void PreviewFilterMenu(Control menu, KeyEventArgs e)
        {
            if (menu.FindName("FilterButton") is Button button)
            {
                Keyboard.Focus(button);
            }

            BaseHandlePreviewKeyEvent(e);
        }

        /// <summary>
        /// Left from New Folder, or from Refresh when New Folder is hidden, wraps around to
        /// Properties. Any other Left goes to the filter menu check.
        /// </summary>
        private void ToolBarHandleKeyLeftEvent(Control originalSource, string newFolderButton, string refreshButton, Control propBtn,
            Control newFolderBtn, KeyEventArgs e, Control menu)
        {
            if (originalSource?.Name == newFolderButton || (originalSource?.Name == refreshButton && !newFolderBtn.IsVisible))
            {
                Keyboard.Focus(propBtn);
                BaseHandlePreviewKeyEvent(e);
            }
            else
            {
                TryFocusMainFilterMenu(menu, e);
            }
        }

        /// <summary>
        /// Acts only when the key came from a pill button and the pill container's current item
        /// position is 0, which is the first pill. Focus then goes to the filter button. The
        /// container is hard-cast, so a differently typed element there would throw.
        /// </summary>
        private void TryFocusMainFilterMenu(Control menu, KeyEventArgs e)
        {
            if (e.OriginalSource is Button
                && ((Button)e.OriginalSource).DataContext is FilterMenuPillsViewModel
                && ((lordeTo.Tab.weldaVoNoContentTab)PartFilterMenuPills.FindName("PillsweldaVoNoContentTabContainer")).Items.CurrentPosition == 0)
            {
                PreviewFilterMenu(menu, e);
            }
        }

        /// <summary>
        /// Right from Properties wraps to the first visible toolbar button. New Folder is made
        /// focusable and enabled before focusing, since Keyboard.Focus does not move focus to an
        /// element that is not focusable or not enabled.
        /// </summary>
        private void ToolBarHandleKeyRightEvent(Control originalSource, string propertiesButton, Control newFolderBtn, Control refreshBtn, KeyEventArgs e)
        {
            if (originalSource is null || originalSource.Name != propertiesButton)
            {
                return;
            }

            if (newFolderBtn.IsVisible)
            {
                newFolderBtn.Focusable = true;
                newFolderBtn.IsEnabled = true;
                Keyboard.Focus(newFolderBtn);
            }
            else
            {
                Keyboard.Focus(refreshBtn);
            }

            BaseHandlePreviewKeyEvent(e);
        }

        /// <summary>
        /// Marks the key handled so that the default arrow or Tab navigation does not override the
        /// focus just set, then runs the base preview handling.
        /// </summary>
        private void BaseHandlePreviewKeyEvent(KeyEventArgs e)
        {
            e.Handled = true;
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Up moves focus from the pills container's border into the toolbar, to New Folder when
        /// visible and otherwise to Refresh.
        /// </summary>
        private void MenuPillsHandleMenuKeyUpEvent(Control newFolderBtn, Control refreshBtn, KeyEventArgs e)
        {
            if (!IsMenuPillsSource(e))
            {
                return;
            }

            if (newFolderBtn.IsVisible)
            {
                newFolderBtn.Focusable = true;
                newFolderBtn.IsEnabled = true;
                Keyboard.Focus(newFolderBtn);
            }
            else
            {
                Keyboard.Focus(refreshBtn);
            }

            BaseHandlePreviewKeyEvent(e);
        }

        private static bool IsMenuPillsSource(KeyEventArgs e)
        {
            // A key counts as coming from the pills only when the routed source is the pills
            // control and the original source is a Border.
            return e.Source is IFilePickerFilterMenuPills && e.OriginalSource is Border;
        }

        /// <summary>
        /// Ignores a second open. Capturing the mouse to the window's subtree means a click outside
        /// the window ends the capture, and FilePickerWindow_LostMouseCapture then closes the
        /// popup.
        /// </summary>
        private void OpenSwitchToClassicPopUp()
        {
            if (_switchClassicInterfacePopup is null || _switchClassicInterfacePopup.IsOpen)
            {
                return;
            }

            _switchClassicInterfacePopup.IsOpen = true;
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        /// <summary>
        /// Capture is released only if this window holds it, so capture owned by another element is
        /// left alone.
        /// </summary>
        private void CloseSwitchToClassicPopUp()
        {
            if (_switchClassicInterfacePopup is null)
            {
                return;
            }

            _switchClassicInterfacePopup.IsOpen = false;

            // Prevent captured mouse when closing popup
            if (Mouse.Captured == this)
            {
                Mouse.Capture(null);
            }
        }

        /// <summary>
        /// Decides from where the capture loss came whether the popup closes. If the window already
        /// has capture again, nothing happens. If the loss comes from the window itself with
        /// nothing captured, the click was outside. Losses from inside the popup border or from the
        /// opt-in switch leave the popup open. Anything else closes it.
        /// </summary>
        private void FilePickerWindow_LostMouseCapture(object sender, MouseEventArgs e)
        {
            var window = sender as FilePickerWindow;

            if (window is null)
            {
                return;
            }

            // Do not close if window recaptured lost capture
            if (Mouse.Captured == window)
            {
                return;
            }

            if (e.OriginalSource == window)
            {
                if (Mouse.Captured == null) // Mouse lost focus when clicking outside of window
                {
                    CloseSwitchToClassicPopUp();
                }
            }
            else if (_switchClassicPopupMainBorder is object && (e.OriginalSource as Visual)?.IsDescendantOf(_switchClassicPopupMainBorder) == true)
            {
                // If the original source was this popup item, do not close.
            }
            else if (e.OriginalSource is lordeTo.Switches.weldaVoSwitch switchElement && switchElement.Name == "OptInOutNativeFilePickerSwitch")
            {
                // Avoid automatically closing the confirmation pop up if toggled the switch back on
            }
            else
            {
                CloseSwitchToClassicPopUp();//Try to close the popup in all other cases                
            }            
        }

        private void FilePickerWindow_IsKeyboardFocusWithinChanged(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            // Close Popup when alt tabbing to another window.
            if (_switchClassicInterfacePopup is object && _switchClassicInterfacePopup.IsOpen && !this.IsKeyboardFocusWithin)
            {
                CloseSwitchToClassicPopUp();
            }
        }
    }
}

/*
 * Code-behind for a custom window title bar. It mirrors its title text and icon path onto the
 * hosting Window, and drives minimize, maximize/restore and close from its buttons. On
 * right-click, or left-click on the icon, it shows the native Win32 system menu. Each action
 * raises a bubbling routed event so ancestors can react. The maximize button's current Content
 * glyph is the only record of whether the window is maximized, and every menu or double-click path
 * that toggles the state goes through ToggleMaximizeState. Both dependency-property callbacks and
 * all window operations look the Window up with Window.GetWindow on each use rather than caching
 * it.
 */
using weldaVo.Common.Properties;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace lordeTo.TitleBar
{
    public partial class weldaVoTitleBar : UserControl
    {
        
        /// <summary>
        /// True only while TrackPopupMenu is blocking inside DisplaySystemMenu; the icon's
        /// left-click handler checks it so a click during that time does not open a second menu.
        /// </summary>
        bool _systemMenuOpened;
        
        /// <summary>
        /// Glyph strings compared against the maximize button's Content in ToggleMaximizeState to
        /// decide which way to toggle.
        /// </summary>
        public static readonly string MinimizeIcon = "\xE921";
        public static readonly string MaximizeIcon = "\xE922";
        public static readonly string RestoreIcon = "\xE923";
        public static readonly string CloseIcon = "\xE8BB";
        
        /// <summary>
        /// Localized tooltip texts, read once when the type is initialized.
        /// </summary>
        public static readonly string MinimizeTranslated = LocalizableResources.MANAGE_ATTACHMENTS_WINDOW_MINIMIZE_TOOLTIP;
        public static readonly string MaximizeTranslated = LocalizableResources.MANAGE_ATTACHMENTS_WINDOW_MAXIMIZE_TOOLTIP;
        public static readonly string RestoreTranslated = LocalizableResources.MANAGE_ATTACHMENTS_WINDOW_RESTORE_TOOLTIP;
        public static readonly string CloseTranslated = LocalizableResources.MANAGE_ATTACHMENTS_WINDOW_CLOSE_TOOLTIP;

        //import system libraries for trigger SystemMenu
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        static extern int TrackPopupMenu(IntPtr hMenu, uint uFlags, int x, int y,
            int nReserved, IntPtr hWnd, IntPtr prcRect);
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        //popup menu flags and system command message
        const uint TPM_LEFTALIGN = 0x0000;
        /// <summary>
        /// With TPM_RETURNCMD, TrackPopupMenu returns the chosen command identifier instead of
        /// posting it to the window, and returns 0 when the menu is dismissed.
        /// </summary>
        const uint TPM_RETURNCMD = 0x0100;
        const uint WM_SYSCOMMAND = 0x0112;

        public weldaVoTitleBar()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the named buttons and their ToolTip
            // objects only exist once the XAML is loaded.
            ApplyTranslatedTooltips();
        }

        /// <summary>
        /// Only replaces the content of an existing ToolTip object; a button whose ToolTip is a
        /// plain string or null is left unchanged.
        /// </summary>
        private static void UpdateTooltip(Button titleButton, string toolTipText)
        {
            if (titleButton.ToolTip is ToolTip toolTip)
            {
                toolTip.Content = toolTipText;
            }
        }

        private void ApplyTranslatedTooltips()
        {
            UpdateTooltip(MinimizeButton, MinimizeTranslated);
            UpdateTooltip(MaximizeButton, MaximizeTranslated);
            UpdateTooltip(CloseButton, CloseTranslated);
        }

        public string weldaVoImageSource
        {
            get { return (string)GetValue(weldaVoImageSourceProperty); }
            set { SetValue(weldaVoImageSourceProperty, value); }
        }

        public string weldaVoTitleText
        {
            get { return (string)GetValue(weldaVoTitleTextProperty); }
            set { SetValue(weldaVoTitleTextProperty, value); }
        }

        /// <summary>
        /// Both display properties default to Collapsed.
        /// </summary>
        public Visibility weldaVoDisplayMinimize
        {
            get { return (Visibility)GetValue(weldaVoDisplayMinimizeProperty); }
            set { SetValue(weldaVoDisplayMinimizeProperty, value); }
        }

        public Visibility weldaVoDisplayMaximize
        {
            get { return (Visibility)GetValue(weldaVoDisplayMaximizeProperty); }
            set { SetValue(weldaVoDisplayMaximizeProperty, value); }
        }

        public static readonly DependencyProperty weldaVoImageSourceProperty =
            DependencyProperty.Register("weldaVoImageSource", typeof(string), typeof(weldaVoTitleBar),
                new PropertyMetadata(string.Empty, OnImageSourceChanged));

        public static readonly DependencyProperty weldaVoTitleTextProperty =
            DependencyProperty.Register("weldaVoTitleText", typeof(string), typeof(weldaVoTitleBar),
                new PropertyMetadata(string.Empty, OnTitleTextChanged));

        public static readonly DependencyProperty weldaVoDisplayMinimizeProperty =
            DependencyProperty.Register("weldaVoDisplayMinimize", typeof(Visibility), typeof(weldaVoTitleBar),
                new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty weldaVoDisplayMaximizeProperty =
            DependencyProperty.Register("weldaVoDisplayMaximize", typeof(Visibility), typeof(weldaVoTitleBar),
                new PropertyMetadata(Visibility.Collapsed));

        public event RoutedEventHandler weldaVoImageChanged
        {
            add { AddHandler(weldaVoImageChangedEvent, value); }
            remove { RemoveHandler(weldaVoImageChangedEvent, value); }
        }

        public event RoutedEventHandler weldaVoTitleChanged
        {
            add { AddHandler(weldaVoTitleChangedEvent, value); }
            remove { RemoveHandler(weldaVoTitleChangedEvent, value); }
        }

        public event RoutedEventHandler weldaVoMinimizeClick
        {
            add { AddHandler(weldaVoMinimizeClickEvent, value); }
            remove { RemoveHandler(weldaVoMinimizeClickEvent, value); }
        }

        public event RoutedEventHandler weldaVoMaximizeClick
        {
            add { AddHandler(weldaVoMaximizeClickEvent, value); }
            remove { RemoveHandler(weldaVoMaximizeClickEvent, value); }
        }

        public event RoutedEventHandler weldaVoCloseClick
        {
            add { AddHandler(weldaVoCloseClickEvent, value); }
            remove { RemoveHandler(weldaVoCloseClickEvent, value); }
        }

        public static readonly RoutedEvent weldaVoImageChangedEvent =
            EventManager.RegisterRoutedEvent("weldaVoImageChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(weldaVoTitleBar));

        public static readonly RoutedEvent weldaVoTitleChangedEvent =
            EventManager.RegisterRoutedEvent("weldaVoTitleChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(weldaVoTitleBar));

        public static readonly RoutedEvent weldaVoMinimizeClickEvent =
            EventManager.RegisterRoutedEvent("weldaVoMinimizeClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(weldaVoTitleBar));

        public static readonly RoutedEvent weldaVoMaximizeClickEvent =
            EventManager.RegisterRoutedEvent("weldaVoMaximizeClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(weldaVoTitleBar));

        public static readonly RoutedEvent weldaVoCloseClickEvent =
            EventManager.RegisterRoutedEvent("weldaVoCloseClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(weldaVoTitleBar));
        
        private static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is weldaVoTitleBar titleBar)
            {
                var window = Window.GetWindow(titleBar);
                if (window != null)
                {
                    var imagePath = titleBar.weldaVoImageSource;
                    if (imagePath.StartsWith("/"))
                    {
                        var uri = new Uri("pack://application:,,," + imagePath, UriKind.Absolute);
                        window.Icon = new BitmapImage(uri);
                    }
                }
                titleBar.RaiseEvent(new RoutedEventArgs(weldaVoImageChangedEvent));
            }
        }

        /// <summary>
        /// When the control is not yet hosted in a Window, the title is not copied, and a later
        /// hosting does not copy it either unless the value changes again.
        /// </summary>
        private static void OnTitleTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is weldaVoTitleBar titleBar)
            {
                var window = Window.GetWindow(titleBar);
                if (window != null)
                {
                    window.Title = e.NewValue?.ToString();
                }
                titleBar.RaiseEvent(new RoutedEventArgs(weldaVoTitleChangedEvent));
            }
        }

        private void TriggerMinimizeState(Button minimizeButton)
        {
            Window.GetWindow(minimizeButton).WindowState = WindowState.Minimized;
            // Raised from the button, so it bubbles through the title bar to its ancestors after
            // the window is already minimized.
            minimizeButton.RaiseEvent(new RoutedEventArgs(weldaVoMinimizeClickEvent));
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button minimizeButton)
            {
                TriggerMinimizeState(minimizeButton);
            }
        }

        /// <summary>
        /// The current Content glyph picks the direction. For example, Content equal to
        /// MaximizeIcon becomes RestoreIcon, the window is maximized, and the tooltip becomes the
        /// restore text. A hidden or collapsed button returns early without raising the click
        /// event. Content matching neither glyph changes nothing but still raises the event.
        /// </summary>
        private static void ToggleMaximizeState(Button maximizeButton)
        {
            if (maximizeButton.Visibility != Visibility.Visible)
                return;

            Window window = Window.GetWindow(maximizeButton);
            string toggleState = maximizeButton.Content.ToString();

	            if (toggleState == MaximizeIcon)
	            {
	                maximizeButton.Content = RestoreIcon;
	                window.WindowState = WindowState.Maximized;
	                UpdateTooltip(maximizeButton, RestoreTranslated);
	            }
	            else if (toggleState == RestoreIcon)
	            {
	                maximizeButton.Content = MaximizeIcon;
	                window.WindowState = WindowState.Normal;
	                UpdateTooltip(maximizeButton, MaximizeTranslated);
	            }

            maximizeButton.RaiseEvent(new RoutedEventArgs(weldaVoMaximizeClickEvent));
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button maximizeButton)
            {
                ToggleMaximizeState(maximizeButton);
            }
        }

        private static void ProcessWindowClose(Button closeButton)
        {
            // The event is raised before Close, so handlers run while the window is still open.
            closeButton.RaiseEvent(new RoutedEventArgs(weldaVoCloseClickEvent));
            Window.GetWindow(closeButton).Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button closeButton)
            {
                ProcessWindowClose(closeButton);
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the title text toggles maximize/restore; sender is checked so only
            // a TextBlock source counts.
            if (e.ClickCount >= 2 && sender is TextBlock && MaximizeButton != null)
            {
                ToggleMaximizeState(MaximizeButton);
            }

            // Dragging starts only on a single press and only in the Normal state, so a maximized
            // or minimized window is not dragged. DragMove throws InvalidOperationException if the
            // left button is no longer down, which is why that exception alone is caught.
            if (e.ClickCount == 1 && e.LeftButton == MouseButtonState.Pressed)
            {
                var window = Window.GetWindow(this);
                if (window != null && window.WindowState == WindowState.Normal)
                {
                    try
                    {
                        window.DragMove();
                    }
                    catch (InvalidOperationException)
                    {
                        // Ignore if the mouse-button is not down/pressed anymore etc
                    }                    
                }
            }
        }

        /// <summary>
        /// Sends the menu option's numeric value as the wParam of WM_SYSCOMMAND, letting Windows
        /// run its own move or size loop for the window.
        /// </summary>
        private void EnterSystemLoop(SystemMenuOptions menuOption)
        {
            IntPtr windowHandle = new WindowInteropHelper(Window.GetWindow(this)).Handle;
            IntPtr menuItemId = new IntPtr((int)menuOption);
            SendMessage(windowHandle, WM_SYSCOMMAND, menuItemId, IntPtr.Zero);
        }

        /// <summary>
        /// SC_MAXIMIZE and SC_RESTORE both call the same toggle, so the direction comes from the
        /// button's current glyph, not from which command was picked. Identifiers not listed here
        /// are ignored.
        /// </summary>
        private void ProcessSystemMenu(int itemSelected)
        {
            //set focus to main window and trigger identified system command for selected menu item
            switch (itemSelected)
            {
                case (int)SystemMenuOptions.SC_MOVE:
                    EnterSystemLoop(SystemMenuOptions.SC_MOVE);
                    break;

                case (int)SystemMenuOptions.SC_SIZE:
                    EnterSystemLoop(SystemMenuOptions.SC_SIZE);
                    break;

                case (int)SystemMenuOptions.SC_MAXIMIZE:
                    ToggleMaximizeState(MaximizeButton);
                    break;

                case (int)SystemMenuOptions.SC_RESTORE:
                    ToggleMaximizeState(MaximizeButton);
                    break;

                case (int)SystemMenuOptions.SC_MINIMIZE:
                    TriggerMinimizeState(MinimizeButton);
                    break;

                case (int)SystemMenuOptions.SC_CLOSE:
                    ProcessWindowClose(CloseButton);
                    break;
            }
        }

        private void DisplaySystemMenu(Point windowLocation)
        {
            //get location for system menu
            Point clickedPoint = this.PointToScreen(windowLocation);
            // PointToScreen gives device-pixel screen coordinates, and the casts truncate any
            // fraction before they are passed to Win32.
            int positionX = (int)clickedPoint.X;
            int positionY = (int)clickedPoint.Y;

            IntPtr windowHandle = new WindowInteropHelper(Window.GetWindow(this)).Handle;            
            IntPtr systemMenuHandle = GetSystemMenu(windowHandle, false);

            // TrackPopupMenu blocks until the menu closes, so the flag stays true for the whole
            // time the menu is visible and is reset right after the choice is handled.
            _systemMenuOpened = true;
            //get selected menu option
            int itemSelected = TrackPopupMenu
                (systemMenuHandle, TPM_RETURNCMD, positionX, positionY, 0, windowHandle, IntPtr.Zero);

            // Zero means the menu was dismissed without a selection.
            if (itemSelected > 0)
            {
                ProcessSystemMenu(itemSelected);
            }
            _systemMenuOpened = false;
        }

        private void ImageBorder_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1 && sender is Border)
            {
                // Position is taken relative to the title bar, which is the same reference
                // DisplaySystemMenu converts from, so the menu opens at the cursor.
                Point clickLocation = e.GetPosition(this);
                DisplaySystemMenu(clickLocation);
            }
        }

        private void TextBlock_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1 && sender is TextBlock)
            {
                Point clickLocation = e.GetPosition(this);
                DisplaySystemMenu(clickLocation);
            }
        }

        private void MinimizeButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1 && sender is Button)
            {
                Point clickLocation = e.GetPosition(this);
                DisplaySystemMenu(clickLocation);
            }
        }

        private void MaximizeButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1 && sender is Button)
            {
                Point clickLocation = e.GetPosition(this);
                DisplaySystemMenu(clickLocation);
            }
        }

        //Icon displayed left corner of the Title bar opens the SystemMenu on left button click and closes the window on left button double click.
        private void ImageBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the icon closes the window through the same path as the close
            // button, raising the close event first.
            if (e.ClickCount >= 2 && sender is Border && CloseButton != null)
            {
                ProcessWindowClose(CloseButton);
            }

            if (e.ClickCount == 1 && sender is Border && !_systemMenuOpened)
            {
                // Opens the menu at a fixed point 30 units below the title bar's top-left corner,
                // instead of at the cursor.
                Point iconLocation = new Point(0,30);
                DisplaySystemMenu(iconLocation);
            }
        }
    }
}

namespace weldaVo.iwFilePicker {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Automation;
    using System.Linq;



    /// <summary>
    /// This is a UserControl that contains the left-side menu in the file picker.
    /// </summary>
    public partial class NavigationBar : UserControl, IFilePickerNavigationBarView {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register("Theme", typeof(NavigationBarTheme), typeof(NavigationBar));
        public static readonly DependencyProperty MenuWidthProperty = DependencyProperty.Register("MenuWidth", typeof(double), typeof(NavigationBar));
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(ScrollViewer), typeof(NavigationBar));
        public static readonly DependencyProperty ButtonBackgroundProperty = DependencyProperty.Register("ButtonBackground", typeof(Brush), typeof(NavigationBar));
        public static readonly DependencyProperty ButtonHoverProperty = DependencyProperty.Register("ButtonHover", typeof(Brush), typeof(NavigationBar));

        private readonly SolidColorBrush _inactiveSelectedBrush;
        private readonly SolidColorBrush _buttonHoverBackgroundBrush;
        private readonly SolidColorBrush _backgroundBrush;
        private const int CollapsedMenuWidth = 40;
        #region Constructor
        /// <summary>
        /// InitializeComponent must run first, because the Theme setter reads MenuItemsControl.
        /// </summary>
        public NavigationBar() {
            InitializeComponent();

            _backgroundBrush = new SolidColorBrush() { Color = Color.FromArgb(255, 238, 238, 238) };
            _inactiveSelectedBrush = new SolidColorBrush() { Color = Color.FromArgb(255, 212, 212, 212) };
            _buttonHoverBackgroundBrush = new SolidColorBrush() { Color = Color.FromArgb(255, 228, 240, 255) };

            Theme = NavigationBarTheme.Default;
        }
        #endregion Constructor

        #region IFilePickerNavigationBarView implementation
        /// <summary>
        /// Handles the Loaded event on the NavigationBarUserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnNavigationBarLoaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Handles the SizeChanged event on the NavigationBarUserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnNavigationBarSizeChanged(object sender, SizeChangedEventArgs e) {
        }

        /// <summary>
        /// Gets or sets the Presenter.
        /// </summary>
        /// <value>
        /// The Presenter.
        /// </value>
        public IFilePickerNavigationBar Presenter { get; set; }

        /// <summary>
        ///Gets or sets the background of the ToggleButton button.
        /// </summary>
        /// <value>
        /// The background.
        /// </value>
        public Brush ButtonBackground {
            get { return (Brush)GetValue(ButtonBackgroundProperty); }
            set {
                SetValue(ButtonBackgroundProperty, value);
                // The resource is updated only through this setter; a binding or a direct SetValue
                // changes the dependency property alone.
                Resources["ButtonBackground"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the background of the ToggleButton button when it is hovered over.
        /// </summary>
        /// <value>
        /// The background for hover.
        /// </value>
        public Brush ButtonHover {
            get { return (Brush)GetValue(ButtonHoverProperty); }
            set {
                SetValue(ButtonHoverProperty, value);
                Resources["ButtonHover"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the menu.
        /// </summary>
        /// <value>
        /// The menu.
        /// </value>
        public ScrollViewer Menu {
            get { return (ScrollViewer)this.GetValue(MenuProperty); }
            set { this.SetValue(MenuProperty, value); }
        }

        /// <summary>
        /// Gets the default width of the menu when it is collapsed, which equals the width of the menu button.
        /// </summary>
        /// <value>
        /// The width of the collapsed menu.
        /// </value>
        public int MenuWidth {
            // Reads the stored GridLength value of the first column, or the collapsed width once the
            // column is Auto, not its rendered ActualWidth, so it does not follow layout.
            get {
                var width = this.NavigationGrid.ColumnDefinitions[0].Width;
                return width.IsAuto ? CollapsedMenuWidth : (int)width.Value;
            }
        }

        /// <summary>
        /// Gets or sets the theme.
        /// </summary>
        /// <value>
        /// The theme.
        /// </value>
        public NavigationBarTheme Theme {
            get { return (NavigationBarTheme)GetValue(ThemeProperty); }
            // Every theme except None applies the same fixed brushes; the value only decides
            // whether they are applied. None is ignored and the previous theme stays.
            set {
                if (value == NavigationBarTheme.None) {
                    return;
                }

                SetValue(ThemeProperty, value);

                MenuItemsControl.Background = _backgroundBrush;

                foreach (var itm in MenuItemsControl.Items) {
                    var menuButton = itm as MenuButton;
                    if (menuButton != null) {
                        menuButton.HoverBackground = _buttonHoverBackgroundBrush;
                        var tb = menuButton.Txt;
                        {
                            tb.Background = _backgroundBrush;
                            tb.Foreground = Brushes.Black;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While true, clicks and Enter or Space on menu items select nothing.
        /// </summary>
        public bool IsSearchPopUpOpened { get; set; } = false;
        #endregion IFilePickerNavigationBarView implementation

        #region Methods

        #region Public
        /// <summary>
        /// Rebuilds the list for the given mode; requires Presenter to be set, since it is called
        /// without a null check.
        /// </summary>
        public void AddMenuItems(ConnectionMode connectionMode) {
            // Clearing also drops any highlight; a caller that keeps a selection must call
            // SelectMenu again, as ServerConnectionChanged does.
            MenuItemsControl.Items.Clear();

            IFilePickerNavigationBarItem[] menuItemArray = null;
            switch (connectionMode) {
                case ConnectionMode.Offline:
                    menuItemArray = Presenter.GetNavigationBarOfflineItemArray();
                    break;
                case ConnectionMode.Online:
                    menuItemArray = Presenter.GetNavigationBarItemArray();
                    break;
                default:
                    break;
            }
            // A mode with no case, or a null array, leaves the menu empty.
            if (menuItemArray == null)
                return;

            foreach (var menuItem in menuItemArray) {
                var menuButton = new MenuButton {
                    Uid = menuItem.Id,
                    Height = 32,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Text = menuItem.Text,
                    Margin = new Thickness(0, 0, 0, 0),
                    Padding = new Thickness(0, 0, 0, 0),
                    Image = (System.Windows.Media.Imaging.BitmapImage)this.Resources[menuItem.Id + "Image"],
                };
                // Screen readers keep this name even after Collapse empties the visible text.
                AutomationProperties.SetName(menuButton, menuItem.Text);
                MenuItemsControl.Items.Add(menuButton);
            }
            // Re-applied here because the Theme setter only styles buttons already in Items; the
            // constructor's call ran on an empty list.
            Theme = NavigationBarTheme.Default;
        }

        /// <summary>
        /// Expands the menu to its full width, which maximizes the width of the menu items.
        /// </summary>
        public void Expand() {
            // With GridUnitType.Auto the column sizes to its content, so the restored texts widen
            // it.
            this.NavigationGrid.ColumnDefinitions[0].Width = new GridLength(240, GridUnitType.Auto);
            foreach (var itm in MenuItemsControl.Items) {
                var menuButton = itm as MenuButton;
                if (menuButton != null) {
                    // Texts come from the presenter because Collapse blanks them; requires
                    // Presenter to be set.
                    menuButton.Txt.Text = Presenter.GetMenuText(menuButton.Uid);
                }
            }
        }

        /// <summary>
        /// Collapses the menu to its minimal width, which minimizes the width of and eliminates any display of the menu items.
        /// </summary>
        public void Collapse() {
            this.NavigationGrid.ColumnDefinitions[0].Width = new GridLength(CollapsedMenuWidth, GridUnitType.Auto);
            foreach (var itm in MenuItemsControl.Items) {
                var menuButton = itm as MenuButton;
                if (menuButton != null) {
                    // Blank text lets the Auto column shrink to the icons.
                    menuButton.Txt.Text = "";
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate() {
            // Keeps the bar above overlapping siblings in the parent Panel when it is expanded.
            Panel.SetZIndex(this, int.MaxValue);
        }

        public void GoOffline() {
            AddMenuItems(ConnectionMode.Offline);
        }
        public void GoOnline() {
            AddMenuItems(ConnectionMode.Online);
        }

        public void SelectMenu(string id) {
            // Clears first so that at most one button is highlighted; an id that matches nothing
            // leaves none highlighted.
            UnSelectMenu();
            foreach (var itm in MenuItemsControl.Items) {
                var menuButton = itm as MenuButton;
                if (menuButton != null) {
                    if (menuButton.Uid != id)
                        continue;
                    menuButton.IsMenuButtonSelected = true;
                    menuButton.Txt.Foreground = Brushes.Black;
                    menuButton.Background  = _inactiveSelectedBrush;
                    menuButton.Txt.Background = _inactiveSelectedBrush;
                    // Only the first button with a matching Uid is highlighted.
                    return;
                }
            }
        }

        public void UnSelectMenu() {
            foreach (var itm in MenuItemsControl.Items) {
                var menuButton = itm as MenuButton;
                if (menuButton != null) {
                    // Stops at the first selected button, relying on SelectMenu and SelectMenuItem
                    // keeping at most one selected.
                    if (!menuButton.IsMenuButtonSelected)
                        continue;
                    menuButton.IsMenuButtonSelected = false;
                    menuButton.Background = _backgroundBrush;
                    menuButton.Txt.Foreground = Brushes.Black;
                    menuButton.Txt.Background = _backgroundBrush;
                    return;
                }
            }
        }

        #region EventHandlers
        /// <summary>
        /// Each MenuButton is wrapped in a generated ListBoxItem, so the sender is that ListBoxItem
        /// and the button is its Content.
        /// </summary>
        private void OnMenuButtonMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (!(sender is ListBoxItem item))
                return;
            if (!(item.Content is MenuButton menuButton) || IsSearchPopUpOpened)
                return;
            SelectMenuItem(menuButton);
        }

        private void OnMenuButtonKeyDown(object sender, KeyEventArgs e) {
            // Only care about certain keys
            if (e.Key != Key.Return && e.Key != Key.Space)
                return;

            if (!(sender is ListBoxItem item))
                return;
            if (!(item.Content is MenuButton menuButton) || IsSearchPopUpOpened)
                return;
            SelectMenuItem(menuButton);
        }

        /// <summary>
        /// Highlights the button the same way SelectMenu does, then asks the presenter to open the
        /// matching list. Without a presenter only the highlight changes.
        /// </summary>
        private void SelectMenuItem(MenuButton menuButton) {
            UnSelectMenu();
            menuButton.IsMenuButtonSelected = true;
            menuButton.Txt.Foreground = Brushes.Black;
            menuButton.Background = _inactiveSelectedBrush;
            menuButton.Txt.Background = _inactiveSelectedBrush;
            Presenter?.OnSelectedItem(menuButton.Uid);
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// e.Handled stays false, so the ListBox's own Home/End handling still runs after this.
        /// </summary>
        private void OnMenuItemsControlPreviewKeyDown(object sender, KeyEventArgs e) {
            if (!(sender is ListBox menu))
                return;

            switch (e.Key) {
                case Key.Home:
                    FocusMenuButton(menu, FocusTarget.FirstItem);
                    break;
                case Key.End:
                    FocusMenuButton(menu, FocusTarget.LastItem);
                    break;
            }
        }

        private static void FocusMenuButton(ListBox menuItemsControl, FocusTarget focusTarget) {
            var list = menuItemsControl?.Items.OfType<MenuButton>().ToList();
            // With zero or one button there is nothing to move focus between.
            if (list == null || list.Count <= 1)
                return;

            MenuButton button = null;
            switch (focusTarget) {
                case FocusTarget.FirstItem:
                    button = list[0];
                    break;
                case FocusTarget.LastItem:
                    button = list[list.Count - 1];
                    break;
                case FocusTarget.ActiveItem:
                    // Falls back to the first button when none is selected.
                    button = list.FirstOrDefault(m => m.IsMenuButtonSelected) ?? list[0];
                    break;
            }

            if (button == null)
                return;
            // Focus goes to the generated ListBoxItem container, not to the MenuButton inside it.
            Keyboard.Focus(menuItemsControl.ItemContainerGenerator.ContainerFromItem(button) as FrameworkElement);
        }

        private void OnMenuItemsControlGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
            if (!(sender is ListBox items))
                return;
            // Marked handled so ancestors never see focus entering the list.
            e.Handled = true;
            // Redirects only when focus arrives from a Button. Focusing the container raises this
            // event again with a ListBoxItem as OldFocus, so the redirect happens once.
            if (!(e.OldFocus is Button))
                return;
            FocusMenuButton(items, FocusTarget.ActiveItem);
        }

        private enum FocusTarget {
            FirstItem,
            LastItem,
            ActiveItem,
        }
        #endregion EventHandlers
        #endregion Public

        #endregion Methods
    }
}

namespace lordeTo.Tab
{
    using System;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using lordeTo.Themes;
    using lordeTo.TextBox;

    /// <summary>
    /// No Content Tab Control
    /// </summary>
    public class weldaVoNoContentTab : Selector
    {
        /// <summary>
        /// List box for no content tab
        /// </summary>
        private ListBox _weldaVoNoContentTabListBox;
        /// <summary>
        /// Scroll viewer for no content tab
        /// </summary>
        private ScrollViewer _weldaVoNoContentTabScrollViewer;
        /// <summary>
        /// Button used to scroll the tab items to the right side
        /// </summary>
        private Button _weldaVoNoContentTabRightButton;
        /// <summary>
        /// Button used to scroll the tab items to the left side
        /// </summary>
        private Button _weldaVoNoContentTabLeftButton;
        /// <summary>
        /// Button to add new item
        /// </summary>
        private Button _weldaVoNoContentTabAddItemButton;

        /// <summary>
        /// Button to add new item
        /// </summary>
        private Button _weldaVoNoContentTabAddItemButton2;

        /// <summary>
        /// Button to add new item
        /// </summary>
        private Button _weldaVoNoContentTabAddItemButton3;

        /// <summary>
        /// Button to add new item
        /// </summary>
        private Button _weldaVoNoContentTabAddItemButton4;
        /// <summary>
        /// StackPanel to show no records message
        /// </summary>
        private StackPanel _weldaVoNoContentTabNoRecordsStackPanel;

        #region Dependency properties
        /// <summary>
        /// Background color for selected tab item
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentSelectedTabItemBackgroundColorProperty =
            DependencyProperty.Register("weldaVoNoContentSelectedTabItemBackgroundColor", typeof(Brush), typeof(weldaVoNoContentTab), new PropertyMetadata(new SolidColorBrush(MediaConverter.WindowClient)));
        /// <summary>
        /// Background color for unselected tab item
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentUnSelectedTabItemBackgroundColorProperty =
            DependencyProperty.Register("weldaVoNoContentUnSelectedTabItemBackgroundColor", typeof(Brush), typeof(weldaVoNoContentTab), new PropertyMetadata(new SolidColorBrush(MediaConverter.WindowClient)));

        /// <summary>
        /// Corner radius for the selected tab item content
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabItemSelectedBorderRadiusProperty =
            DependencyProperty.Register("weldaVoNoContentTabItemSelectedBorderRadius", typeof(CornerRadius), typeof(weldaVoNoContentTab), new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Corner radius for the unselected tab item content
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabItemUnSelectedBorderRadiusProperty =
            DependencyProperty.Register("weldaVoNoContentTabItemUnSelectedBorderRadius", typeof(CornerRadius), typeof(weldaVoNoContentTab), new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Corner radius for Control
        /// </summary>
        public static readonly DependencyProperty weldaVoRadiusProperty = DependencyProperty.Register("weldaVoRadius", typeof(CornerRadius), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(Border.CornerRadiusProperty.DefaultMetadata.DefaultValue));

        /// <summary>
        /// Seperator visibility visibility property
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabItemSeparatorVisibilityProperty =
            DependencyProperty.Register("weldaVoNoContentTabItemSeparatorVisibility", typeof(Visibility), typeof(weldaVoNoContentTab), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Visibility property of left button
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabLeftButtonVisibilityProperty =
            DependencyProperty.Register("weldaVoNoContentTabLeftButtonVisibility", typeof(Visibility), typeof(weldaVoNoContentTab), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Visibility property of right button
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabRightButtonVisibilityProperty =
            DependencyProperty.Register("weldaVoNoContentTabRightButtonVisibility", typeof(Visibility), typeof(weldaVoNoContentTab), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Visibility property of add item button
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabAddButtonVisibilityProperty =
            DependencyProperty.Register("weldaVoNoContentTabAddButtonVisibility", typeof(Visibility), typeof(weldaVoNoContentTab), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Left scroll button background color
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabLeftScrollButtonColorProperty =
            DependencyProperty.Register("weldaVoNoContentTabLeftScrollButtonColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ControlFace)));

        /// <summary>
        /// Right scroll button background color
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabRightScrollButtonColorProperty =
            DependencyProperty.Register("weldaVoNoContentTabRightScrollButtonColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ControlFace)));

        /// <summary>
        /// Add button color
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabAddButtonColorProperty =
            DependencyProperty.Register("weldaVoNoContentTabAddButtonColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ControlFace)));

        /// <summary>
        /// Message that shows if tab item do not contains tem
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabNoRecordMessageProperty =
            DependencyProperty.Register("weldaVoNoContentTabNoRecordMessage", typeof(string), typeof(weldaVoNoContentTab), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Border color of selected tab item on mouse hover.
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabSelectedItemHoverBorderColorProperty =
            DependencyProperty.Register("weldaVoNoContentTabSelectedItemHoverBorderColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));

        /// <summary>
        /// Border color of unselected tab item on mouse hover.
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabUnSelectedItemHoverBorderColorProperty =
            DependencyProperty.Register("weldaVoNoContentTabUnSelectedItemHoverBorderColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));

        /// <summary>
        /// Border thickness of selected tab item on mouse hover.
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabSelectedItemHoverBorderThicknessProperty =
            DependencyProperty.Register("weldaVoNoContentTabSelectedItemHoverBorderThickness", typeof(Thickness), typeof(weldaVoNoContentTab), new PropertyMetadata(new Thickness(0, 0, 0, 0)));

        /// <summary>
        /// Border thickness of unselected item
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabUnSelectedItemHoverBorderThicknessProperty =
            DependencyProperty.Register("weldaVoNoContentTabUnSelectedItemHoverBorderThickness", typeof(Thickness), typeof(weldaVoNoContentTab), new PropertyMetadata(new Thickness(0, 0, 0, 0)));

        /// <summary>
        /// Background color of item
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabUnSelectedItemHoverBackgroundColorProperty =
            DependencyProperty.Register("weldaVoNoContentTabUnSelectedItemHoverBackgroundColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));

        /// <summary>
        /// Background color of item
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabSelectedItemHoverBackgroundColorProperty =
            DependencyProperty.Register("weldaVoNoContentTabSelectedItemHoverBackgroundColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));

        /// <summary>
        /// Border color of tab item.
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabItemBorderColorProperty =
                    DependencyProperty.Register("weldaVoNoContentTabItemBorderColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));

        /// <summary>
        /// Border thickness of item
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabItemBorderThicknessProperty =
            DependencyProperty.Register("weldaVoNoContentTabItemBorderThickness", typeof(Thickness), typeof(weldaVoNoContentTab), new PropertyMetadata(new Thickness(0, 0, 0, 0)));

        /// <summary>
        /// Hover color of add button
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabAddButtonHoverColorProperty =
            DependencyProperty.Register("weldaVoNoContentTabAddButtonHoverColor", typeof(Brush), typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));

        /// <summary>
        /// Visibility of the close button separator
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabCloseButtonSeparatorVisibilityProperty =
            DependencyProperty.Register("weldaVoNoContentTabCloseButtonSeparatorVisibility",
                                        typeof(Visibility),
                                        typeof(weldaVoNoContentTab),
                                        new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Corner radius for the hover state
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabAddButtonHoverBorderRadiusProperty =
            DependencyProperty.Register("weldaVoNoContentTabAddButtonHoverBorderRadius", typeof(CornerRadius), typeof(weldaVoNoContentTab), new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Tool tip for Add Button
        /// </summary>
        public static readonly DependencyProperty weldaVoNoContentTabAddButtonToolTipProperty =
            DependencyProperty.Register("weldaVoNoContentTabAddButtonToolTip", typeof(string), typeof(weldaVoNoContentTab), new PropertyMetadata(string.Empty));
        
		/// <summary>
		/// To set the item focusable
		/// </summary>
		public static readonly DependencyProperty weldaVoNoContentTabItemFocusableProperty =
			DependencyProperty.Register("weldaVoNoContentTabItemFocusable", typeof(bool), typeof(weldaVoNoContentTab), new PropertyMetadata(true));

		/// <summary>
		/// To set the isitem tab stop
		/// </summary>
		public static readonly DependencyProperty weldaVoNoContentTabIsItemTabStopProperty =
			DependencyProperty.Register("weldaVoNoContentTabIsItemTabStop", typeof(bool), typeof(weldaVoNoContentTab), new PropertyMetadata(true));
    #endregion

    #region Events
    /// <summary>
    /// This event occurs when selection changed in tab
    /// </summary>
    public static readonly RoutedEvent weldaVoNoContentTabSelectionChangedEvent = EventManager.RegisterRoutedEvent("weldaVoNoContentTabSelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoNoContentTab));

        /// <summary>
        /// This event occurs when user click on close button of tab item.
        /// </summary>
        public static readonly RoutedEvent weldaVoTabItemCloseClickEvent = EventManager.RegisterRoutedEvent("weldaVoTabItemCloseClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoNoContentTab));

        /// <summary>
        /// This event occurs when user click on add new item button.
        /// </summary>
        public static readonly RoutedEvent weldaVoNoContentTabAddItemClickEvent = EventManager.RegisterRoutedEvent("weldaVoNoContentTabAddItemClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoNoContentTab));

        /// <summary>
        /// This event occurs when collection had been changed.
        /// </summary>
        public static readonly RoutedEvent weldaVoNoContentTabCollectionChangedEvent = EventManager.RegisterRoutedEvent("weldaVoNoContentTabCollectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoNoContentTab));

        /// <summary>
        /// This event occurs when the properties of scroll viewer had been changed.
        /// </summary>
        public static readonly RoutedEvent weldaVoNoContentTabScrollChangedEvent = EventManager.RegisterRoutedEvent("weldaVoNoContentTabScrollChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoNoContentTab));

        /// <summary>
        /// This event occurs when selection changed in tab
        /// </summary>
        public event RoutedEventHandler weldaVoNoContentTabSelectionChanged
        {
            add { AddHandler(weldaVoNoContentTabSelectionChangedEvent, value); }
            remove { RemoveHandler(weldaVoNoContentTabSelectionChangedEvent, value); }
        }

        /// <summary>
        /// This event occurs when user click on close button of tab item.
        /// </summary>
        public event RoutedEventHandler weldaVoTabItemCloseClick
        {
            add { AddHandler(weldaVoTabItemCloseClickEvent, value); }
            remove { RemoveHandler(weldaVoTabItemCloseClickEvent, value); }
        }
        /// <summary>
        /// This event occurs when user click on add new item button.
        /// </summary>
        public event RoutedEventHandler weldaVoNoContentTabAddItemClick
        {
            add { AddHandler(weldaVoNoContentTabAddItemClickEvent, value); }
            remove { RemoveHandler(weldaVoNoContentTabAddItemClickEvent, value); }
        }

        /// <summary>
        /// This event occurs when collection had been changed.
        /// </summary>
        public event RoutedEventHandler weldaVoNoContentTabCollectionChanged
        {
            add { AddHandler(weldaVoNoContentTabCollectionChangedEvent, value); }
            remove { RemoveHandler(weldaVoNoContentTabCollectionChangedEvent, value); }
        }

        /// <summary>
        /// Description
        /// This event occurs when the properties of scroll viewer had been changed.
        /// </summary>
        public event RoutedEventHandler weldaVoNoContentTabScrollChanged
        {
            add { AddHandler(weldaVoNoContentTabScrollChangedEvent, value); }
            remove { RemoveHandler(weldaVoNoContentTabScrollChangedEvent, value); }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Description
        /// Background color for selected tab item
        /// </summary>
        public Brush weldaVoNoContentSelectedTabItemBackgroundColor
        {
            get { return (Brush)GetValue(weldaVoNoContentSelectedTabItemBackgroundColorProperty); }
            set { SetValue(weldaVoNoContentSelectedTabItemBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Description
        /// Background color for unselected tab item
        /// </summary>
        public Brush weldaVoNoContentUnSelectedTabItemBackgroundColor
        {
            get { return (Brush)GetValue(weldaVoNoContentUnSelectedTabItemBackgroundColorProperty); }
            set { SetValue(weldaVoNoContentUnSelectedTabItemBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Description
        /// Corner radius for the selected tab item content
        /// </summary>
        public CornerRadius weldaVoNoContentTabItemSelectedBorderRadius
        {
            get { return (CornerRadius)GetValue(weldaVoNoContentTabItemSelectedBorderRadiusProperty); }
            set { SetValue(weldaVoNoContentTabItemSelectedBorderRadiusProperty, value); }
        }

        /// <summary>
        /// Description
        /// Corner radius for the unselected tab item content
        /// </summary>
        public CornerRadius weldaVoNoContentTabItemUnSelectedBorderRadius
        {
            get { return (CornerRadius)GetValue(weldaVoNoContentTabItemUnSelectedBorderRadiusProperty); }
            set { SetValue(weldaVoNoContentTabItemUnSelectedBorderRadiusProperty, value); }
        }

        /// <summary>
        /// Description
        /// Visibility of the tab item separator
        /// </summary>
        public Visibility weldaVoNoContentTabItemSeparatorVisibility
        {
            get { return (Visibility)GetValue(weldaVoNoContentTabItemSeparatorVisibilityProperty); }
            set { SetValue(weldaVoNoContentTabItemSeparatorVisibilityProperty, value); }
        }

        /// <summary>
        /// Description
        /// Visibility of left button
        /// </summary>
        public Visibility weldaVoNoContentTabLeftButtonVisibility
        {
            get { return (Visibility)GetValue(weldaVoNoContentTabLeftButtonVisibilityProperty); }
            set { SetValue(weldaVoNoContentTabLeftButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Description
        /// Visibility of right button
        /// </summary>
        public Visibility weldaVoNoContentTabRightButtonVisibility
        {
            get { return (Visibility)GetValue(weldaVoNoContentTabRightButtonVisibilityProperty); }
            set { SetValue(weldaVoNoContentTabRightButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Description
        /// Visibility of add item button
        /// </summary>
        public Visibility weldaVoNoContentTabAddButtonVisibility
        {
            get { return (Visibility)GetValue(weldaVoNoContentTabAddButtonVisibilityProperty); }
            set { SetValue(weldaVoNoContentTabAddButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Description
        /// Corner radius for Control
        /// </summary>
        public CornerRadius weldaVoRadius
        {
            get { return (CornerRadius)GetValue(weldaVoRadiusProperty); }
            set { SetValue(weldaVoRadiusProperty, value); }
        }

        /// <summary>
        /// Description
        /// Left scroll button background color
        /// </summary>
        public Brush weldaVoNoContentTabLeftScrollButtonColor
        {
            get { return (Brush)GetValue(weldaVoNoContentTabLeftScrollButtonColorProperty); }
            set { SetValue(weldaVoNoContentTabLeftScrollButtonColorProperty, value); }
        }

        /// <summary>
        /// Description
        /// Right scroll button background color
        /// </summary>
        public Brush weldaVoNoContentTabRightScrollButtonColor
        {
            get { return (Brush)GetValue(weldaVoNoContentTabRightScrollButtonColorProperty); }
            set { SetValue(weldaVoNoContentTabRightScrollButtonColorProperty, value); }
        }

        /// <summary>
        /// Description
        /// Add button color
        /// </summary>
        public Brush weldaVoNoContentTabAddButtonColor
        {
            get { return (Brush)GetValue(weldaVoNoContentTabAddButtonColorProperty); }
            set { SetValue(weldaVoNoContentTabAddButtonColorProperty, value); }
        }

        /// <summary>
        /// Description
        /// Message that shows if there are no tab items
        /// </summary>
        public string weldaVoNoContentTabNoRecordMessage
        {
            get { return (string)GetValue(weldaVoNoContentTabNoRecordMessageProperty); }
            set { SetValue(weldaVoNoContentTabNoRecordMessageProperty, value); }
        }

        #region New Properties
        /// <summary>
        /// Description
        /// Left scroll button does not support Opacity dependency property. So opacity calculates
        /// based on left scroll button color alpha value. If user sets Opacity, this function
        /// does not work properly. To avoid this problem handling the Opacity seperately.
        /// </summary>
        public double weldaVoNoContentTabLeftScrollButtonOpacity {get ; set;} = 1.0;

        /// <summary>
        /// Description
        /// Right scroll button does not support Opacity dependency property. So opacity calculates
        /// based on right scroll button color alpha value. If user sets Opacity, this function
        /// does not work properly. To avoid this problem handling the Opacity seperately.
        /// </summary>
        public double weldaVoNoContentTabRightScrollButtonOpacity {get ; set;} = 1.0;

        /// <summary>
        /// Description
        /// Add button does not support Opacity dependency property. So opacity calculates
        /// based on add button color alpha value. If user sets Opacity, this function
        /// does not work properly. To avoid this problem handling the Opacity seperately.
        /// </summary>
        public double weldaVoNoContentTabAddButtonOpacity {get ; set;} = 1.0;

        /// <summary>
        /// Description
        /// To show no records message or not.
        /// </summary>
        public bool weldaVoNoContentTabViewNoRecordsMessage {get ; set;}

        /// <summary>
        /// Description
        /// Font size of no record message. By default its the system message font size
        /// </summary>
        public double weldaVoNoContentTabNoRecordMessageFontSize {get ; set;} = SystemFonts.MessageFontSize;

        /// <summary>
        /// Description
        /// Font weight of no record message. By default its Normal
        /// </summary>
        public FontWeight weldaVoNoContentTabNoRecorMessageFontWeight {get ; set;} = FontWeights.Normal;

        /// <summary>
        /// Description
        /// Cursor for tab item on mouse hover.
        /// </summary>
        public Cursor weldaVoNoContentTabItemHoverCursor { get; set; } = Cursors.Arrow;
        #endregion 

        #region 22.2
        /// <summary>
        /// Description
        /// Options for scrolling tab item into view.
        /// </summary>
        public enum ScrollTabItemIntoViewMode
        {      
            /// <summary>
            /// Default mode.
            /// Do not scroll tab item into view.
            /// </summary>
            None,       
            /// <summary>
            /// Scroll tab item into view when left or right buttons had been clicked.
            /// </summary>
            LeftRightButtonClick,      
            /// <summary>
            /// Scroll tab item into view when SelectedItem had been changed.
            /// </summary>
            SelectedItem
        }

        /// <summary>
        /// Description
        /// Mode for scrolling tab items into view.
        /// </summary>
        public ScrollTabItemIntoViewMode weldaVoNoContentTabScrollIntoViewMode {get ; set;} = ScrollTabItemIntoViewMode.None;

        /// <summary>
        /// Description
        /// Border color for selected item on mouse hover
        /// </summary>
        public Brush weldaVoNoContentTabSelectedItemHoverBorderColor 
        {
            get
            {
                return (Brush)GetValue(weldaVoNoContentTabSelectedItemHoverBorderColorProperty);
            }
            set 
            {
                SetValue(weldaVoNoContentTabSelectedItemHoverBorderColorProperty, value);
            }
        }

        /// <summary>
        /// Description
        /// Border color for unselected items on mouse hover
        /// </summary>
        public Brush weldaVoNoContentTabUnSelectedItemHoverBorderColor 
        {
            get 
            {           
                return (Brush)GetValue(weldaVoNoContentTabUnSelectedItemHoverBorderColorProperty);         
            }
            set 
            {
                SetValue(weldaVoNoContentTabUnSelectedItemHoverBorderColorProperty, value); 
            } 
        }

        /// <summary>
        /// Description
        /// Border thickness for unselected items
        /// </summary>
        public Thickness weldaVoNoContentTabUnSelectedItemHoverBorderThickness 
        {
            get 
            {           
                return  (Thickness)GetValue(weldaVoNoContentTabUnSelectedItemHoverBorderThicknessProperty);           
            }
            set 
            {
                SetValue(weldaVoNoContentTabUnSelectedItemHoverBorderThicknessProperty, value);
            }
        }

        /// <summary>
        /// Description
        /// Border thickness for selected items on highligted
        /// </summary>
        public Thickness weldaVoNoContentTabSelectedItemHoverBorderThickness 
        {
            get 
            {           
                return  (Thickness)GetValue(weldaVoNoContentTabSelectedItemHoverBorderThicknessProperty);           
            }
            set 
            {
                SetValue(weldaVoNoContentTabSelectedItemHoverBorderThicknessProperty, value);
            }
        }

        /// <summary>
        /// Description
        /// Background color for item on mouse hover
        /// </summary>
        public Brush weldaVoNoContentTabUnSelectedItemHoverBackgroundColor 
        {
            get 
            {       
                return (Brush)GetValue(weldaVoNoContentTabUnSelectedItemHoverBackgroundColorProperty);              
            }
            set { SetValue(weldaVoNoContentTabUnSelectedItemHoverBackgroundColorProperty, value); } 
        }

        /// <summary>
        /// Description
        /// Background color for selected item on mouse hover
        /// </summary>
        public Brush weldaVoNoContentTabSelectedItemHoverBackgroundColor 
        {
            get 
            {           
                return (Brush)GetValue(weldaVoNoContentTabSelectedItemHoverBackgroundColorProperty);
            }
            set { SetValue(weldaVoNoContentTabSelectedItemHoverBackgroundColorProperty, value); } 
        }

        /// <summary>
        /// Description
        /// Enable property to apply the border originally on items hover
        /// </summary>
        public bool weldaVoNoContentTabEnableItemHoverStateProperties { get; set; }

        /// <summary>
        /// Description
        /// Border color for item
        /// </summary>
        public Brush weldaVoNoContentTabItemBorderColor 
        {
            get 
            {           
                return (Brush)GetValue(weldaVoNoContentTabItemBorderColorProperty);            
            }
            set 
            {
                SetValue(weldaVoNoContentTabItemBorderColorProperty, value);
            } 
        }

        /// <summary>
        /// Description
        /// Border thickness for item
        /// </summary>
        public Thickness weldaVoNoContentTabItemBorderThickness 
        {
            get 
            {           
                return  (Thickness)GetValue(weldaVoNoContentTabItemBorderThicknessProperty);
            }
            set 
            {
                SetValue(weldaVoNoContentTabItemBorderThicknessProperty, value);
            }
        }

        /// <summary>
        /// Description
        /// Close button separator visibility
        /// </summary>
        public Visibility weldaVoNoContentTabCloseButtonSeparatorVisibility
        {
            get
            {
                return (Visibility)GetValue(weldaVoNoContentTabCloseButtonSeparatorVisibilityProperty);
            }
            set
            {
                SetValue(weldaVoNoContentTabCloseButtonSeparatorVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Description
        /// List of location options where add item button can be placed
        /// </summary>
        public enum AddButtonLocationMode
        {
            /// <summary>
			/// Description
            /// Show add item button next to tab items.
			/// </summary>
            NextToItem,

            /// <summary>
			/// Description
            /// Show add item button next to left scroll button
			/// </summary>
            NextToLeftButton,

            /// <summary>
			/// Description
            /// Show add item button next to right scroll button.
			/// </summary>
            NextToRightButton
        }

        /// <summary>
        /// Description
        /// Property to options where one can place the add button
        /// </summary>
        public AddButtonLocationMode weldaVoNoContentTabAddButtonLocation { get; set; } = AddButtonLocationMode.NextToItem;
        #endregion 22.2

        #region 22.4
            /// <summary>
            /// Description
            /// Updates the background color of add button when user mouse over it
            /// </summary>
            public Brush weldaVoNoContentTabAddButtonHoverColor
            {
                get 
                {           
                    return (Brush)GetValue(weldaVoNoContentTabAddButtonHoverColorProperty); 
                }
                set { SetValue(weldaVoNoContentTabAddButtonHoverColorProperty, value); } 
            }

            /// <summary>
            /// Description
            /// Corner radius for the hover state background
            /// </summary>
            public CornerRadius weldaVoNoContentTabAddButtonHoverBorderRadius
            {
                get
                {
                    return(CornerRadius)GetValue(weldaVoNoContentTabAddButtonHoverBorderRadiusProperty);
                }
                set { SetValue(weldaVoNoContentTabAddButtonHoverBorderRadiusProperty, value); }
            }

            /// <summary>
            /// Description
            /// Tool tip for Add Button
            /// </summary>
            public string weldaVoNoContentTabAddButtonToolTip
            {
                get
                {
                    return (string)GetValue(weldaVoNoContentTabAddButtonToolTipProperty);
                }
                set { SetValue(weldaVoNoContentTabAddButtonToolTipProperty, value); }
            }
            
			/// <summary>
			/// To set the item focusable
			/// </summary>
			public bool weldaVoNoContentTabItemFocusable
			{
				get { return (bool)GetValue(weldaVoNoContentTabItemFocusableProperty); }
				set { SetValue(weldaVoNoContentTabItemFocusableProperty, value); }
			}
			/// <summary>
			/// To set the isitem tab stop
			/// </summary>
			public bool weldaVoNoContentTabIsItemTabStop
			{
				get { return (bool)GetValue(weldaVoNoContentTabIsItemTabStopProperty); }
				set { SetValue(weldaVoNoContentTabIsItemTabStopProperty, value); }
			}

		#endregion
		#endregion

		///<summary>
		/// Initializes the <see cref= "weldaVoNoContentTab" /> class.
		/// </summary>
		static weldaVoNoContentTab()
        {
            // Points the default style lookup at this type, so the theme's style and template for
            // this control are applied, including the PART_ names looked up in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoNoContentTab), new FrameworkPropertyMetadata(typeof(weldaVoNoContentTab)));
        }

        /// <summary>
        /// Description
        /// OnRightButtonClick
        /// 
        /// Scroll the tab items to the right side
        /// 
        /// Cases for Scrolling:
        ///     1. If ScrollIntoViewMode is set to None, scroll right 100 pixel on right button click.
        ///     2. If ScrollIntoViewMode is set to SelectedItem, scroll right 100 pixel on right button click.
        ///     3. If ScrollIntoViewMode is set to LeftRightButtonClick and items count is greater than 1, check if its has any selected item. If no, scroll right 100 pixel.
        ///     4. If ScrollIntoViewMode is set to LeftRightButtonClick and the last item is selected, select the first item and scroll it into view.
        ///     5. If ScrollIntoViewMode is set to LeftRightButtonClick, selected index is valid, shift selection to next item, scroll the item into view and scroll by one item on right.
        /// </summary>
        protected virtual void OnweldaVoNoContentTabRightButtonClick()
        {
            // With no scroll viewer part, none of the branches below act, so a click does nothing.
            if(_weldaVoNoContentTabScrollViewer != null)
            {
                // In None and SelectedItem modes the button only scrolls, by a fixed 100
                // device-independent pixels, and selection is untouched. ScrollViewer clamps the
                // target: at offset 180 of ScrollableWidth 250, one click lands on 250, not 280.
                if(weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.None)
                {
                    _weldaVoNoContentTabScrollViewer.ScrollToHorizontalOffset(_weldaVoNoContentTabScrollViewer.HorizontalOffset + 100);
                    return;
                }
                if(weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.SelectedItem)
                {
                    _weldaVoNoContentTabScrollViewer.ScrollToHorizontalOffset(_weldaVoNoContentTabScrollViewer.HorizontalOffset + 100);
                    return;
                }
            }
            if(_weldaVoNoContentTabScrollViewer != null && _weldaVoNoContentTabListBox != null)
            {
                // Only LeftRightButtonClick mode moves the selection. These branches index the
                // list box Items with this control's SelectedIndex, so the two must list the same
                // items in the same order.
                if(weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.LeftRightButtonClick)
                {
                    // With no selection, the button falls back to plain 100-pixel scrolling. With
                    // zero or one item, none of these branches run, so the click has no effect.
                    if(this.SelectedIndex < 0 && _weldaVoNoContentTabListBox.Items.Count > 1)
                    {
                        _weldaVoNoContentTabScrollViewer.ScrollToHorizontalOffset(_weldaVoNoContentTabScrollViewer.HorizontalOffset + 100);
                        return;
                    }
                    // Selection wraps around: from the last tab, the right button selects the
                    // first. For example, index 4 of 5 items becomes index 0.
                    if(this.SelectedIndex >= 0 && _weldaVoNoContentTabListBox.Items.Count > 1 && this.SelectedIndex == _weldaVoNoContentTabListBox.Items.Count - 1)
                    {                    
                        // The first item is brought into view before the selection change. The
                        // scroll then jumps back to the start.
                        _weldaVoNoContentTabListBox.ScrollIntoView(_weldaVoNoContentTabListBox.Items[0]);
                        this.SelectedIndex = 0;
                        return;
                    }
                    if(this.SelectedIndex >= 0 && _weldaVoNoContentTabListBox.Items.Count > 1)
                    {                        
                        // The selection is advanced only while a next item exists. For example,
                        // index 2 of 5 items becomes 3, and the index never goes past Count - 1.
                        if(this.SelectedIndex + 1 <= _weldaVoNoContentTabListBox.Items.Count - 1)
                        {
                            this.SelectedIndex = this.SelectedIndex + 1;                          
                        }                      
                        _weldaVoNoContentTabListBox.ScrollIntoView(_weldaVoNoContentTabListBox.Items[this.SelectedIndex]);          
                        // After the new tab is scrolled into view, the viewer moves one extra line
                        // to the right. This brings more of the following tabs into sight.
                        _weldaVoNoContentTabScrollViewer.LineRight();
                    }
                }
            }
        }

        /// <summary>
        /// Description
        /// OnLeftButtonClick
        /// 
        /// Scroll the tab items to the left side
        /// 
        /// Cases for Scrolling:
        ///     1. If ScrollIntoViewMode is set to None, scroll left 100 pixel on left button click.
        ///     2. If ScrollIntoViewMode is set to SelectedItem, scroll left 100 pixel on left button click.
        ///     3. If ScrollIntoViewMode is set to LeftRightButtonClick and items count is greater than 1, check if its has any selected item. If no, scroll left 100 pixel.
        ///     4. If ScrollIntoViewMode is set to LeftRightButtonClick, selected index is valid and its equal to zero, shift selection to last item and scroll the item into view.
        ///     5. If ScrollIntoViewMode is set to LeftRightButtonClick, selected index is valid, shift selection to previous item, scroll the item into view and scroll by one item on left.
        /// </summary>
        protected virtual void OnweldaVoNoContentTabLeftButtonClick()
        {
            // With no scroll viewer part, none of the branches below act, so a click does nothing.
            if(_weldaVoNoContentTabScrollViewer != null)
            {
                // This mirrors the right button: in None and SelectedItem modes it scrolls 100
                // pixels left. ScrollViewer clamps the offset at zero, so offset 40 goes to 0, not
                // -60.
                if(weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.None)
                {
                    _weldaVoNoContentTabScrollViewer.ScrollToHorizontalOffset(_weldaVoNoContentTabScrollViewer.HorizontalOffset - 100);
                    return;
                }
                if(weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.SelectedItem)
                {
                    _weldaVoNoContentTabScrollViewer.ScrollToHorizontalOffset(_weldaVoNoContentTabScrollViewer.HorizontalOffset - 100);
                    return;
                }
            }
            if(_weldaVoNoContentTabScrollViewer != null && _weldaVoNoContentTabListBox != null)
            {
                // With no selection and more than one item, the button scrolls by 100 pixels
                // instead of changing selection. With zero or one item, nothing happens.
                if(weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.LeftRightButtonClick && this.SelectedIndex < 0 && _weldaVoNoContentTabListBox.Items.Count > 1)
                {                  
                    _weldaVoNoContentTabScrollViewer.ScrollToHorizontalOffset(_weldaVoNoContentTabScrollViewer.HorizontalOffset - 100);
                    return;
                }
                // Selection wraps around: from the first tab, the left button selects the last.
                // For example, index 0 of 5 items becomes index 4, scrolled into view first.
                if(weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.LeftRightButtonClick && this.SelectedIndex >= 0 && _weldaVoNoContentTabListBox.Items.Count > 1 && this.SelectedIndex == 0)
                {                    
                    _weldaVoNoContentTabListBox.ScrollIntoView(_weldaVoNoContentTabListBox.Items[_weldaVoNoContentTabListBox.Items.Count - 1]);
                    this.SelectedIndex = _weldaVoNoContentTabListBox.Items.Count - 1;                  
                    return;
                }
                // SelectedIndex is strictly greater than zero here, so the decrement never goes
                // below 0. For example, index 3 becomes 2.
                if(weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.LeftRightButtonClick && this.SelectedIndex > 0 && _weldaVoNoContentTabListBox.Items.Count > 1)
                {                   
                    this.SelectedIndex = this.SelectedIndex - 1;                  
                    _weldaVoNoContentTabListBox.ScrollIntoView(_weldaVoNoContentTabListBox.Items[this.SelectedIndex]);                    
                    // The extra line left keeps the tab before the new selection partly visible,
                    // mirroring the right button.
                    _weldaVoNoContentTabScrollViewer.LineLeft();
                    return;
                }
            }
        }

        /// <summary>
        /// Description
        /// OnCloseButtonClick
        /// Occurs when close button is clicked.
        /// </summary>
        protected virtual void OnweldaVoNoContentTabItemCloseButtonClick()
        {
            // The source here is the control itself, so handlers get no item from this path.
            this.RaiseEvent(new RoutedEventArgs(weldaVoTabItemCloseClickEvent, this));
        }

        /// <summary>
        /// Description
        /// OnweldaVoNoContentTabSelectionChanged
        /// Selection changed event
        /// </summary>
        protected virtual void OnweldaVoNoContentTabSelectionChanged()
        {
            // The selected tab is scrolled into view only in SelectedItem mode. In the other modes
            // the scroll position is left alone when selection changes.
            if(_weldaVoNoContentTabScrollViewer != null && _weldaVoNoContentTabListBox != null && weldaVoNoContentTabScrollIntoViewMode == ScrollTabItemIntoViewMode.SelectedItem && _weldaVoNoContentTabListBox.SelectedItem != null)
            {
                _weldaVoNoContentTabListBox.ScrollIntoView(_weldaVoNoContentTabListBox.SelectedItem);
            }
            // The event's source is the list box's selected item, not this control. It is null
            // when nothing is selected or the list box part is absent.
            this.RaiseEvent(new RoutedEventArgs(weldaVoNoContentTabSelectionChangedEvent, _weldaVoNoContentTabListBox?.SelectedItem));
        }

        /// <summary>
        /// Description
        /// OnweldaVoNoContentTabAddItemClick
        /// Fires the custom event
        /// </summary>
        protected virtual void OnweldaVoNoContentTabAddItemClick()
        {
            this.RaiseEvent(new RoutedEventArgs(weldaVoNoContentTabAddItemClickEvent, this));
        }

        /// <summary>
        /// Description
        /// CloseButtonClick
        /// Occurs when close button is clicked.
        /// </summary>
        public void CloseButtonClick(object weldavoNoContentTabItem)
        {
            // Unlike the protected close handler, which uses this control as the source, this
            // method raises the same event with the given item as its source. Handlers can then
            // tell which tab was closed.
            this.RaiseEvent(new RoutedEventArgs(weldaVoTabItemCloseClickEvent, weldavoNoContentTabItem));
        }

        /// <summary>
        /// ScrollViewer scroll changed event to set visibility properites for left, right,and add buttons
        /// </summary>
        /// <param name="sender">The object that triggers the event</param>
        /// <param name="e">Event's information</param>
        private void OnScrollViewerChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null)
            {
                return;
            }

            // The add button state is set before the left/right buttons. Both read the same
            // computed scroll bar visibility from this event, and then the scroll event is raised
            // to listeners.
            SetAddButtonVisibility(scrollViewer.ComputedHorizontalScrollBarVisibility);
            SetLeftRightButtonsVisibility(scrollViewer.ComputedHorizontalScrollBarVisibility, scrollViewer.ScrollableWidth, scrollViewer.HorizontalOffset);
            this.RaiseEvent(new RoutedEventArgs(weldaVoNoContentTabScrollChangedEvent, this));
        }

        /// <summary>
        /// Description
        /// SetLeftRightButtonsVisibility
        /// Set the visibility of left and right button
        /// </summary>
        /// <param name="computedHorizonalScrollBarVisibility">Indicates whether the horizontal ScrollBar is visible.</param>
        /// <param name="scrollableWidth">Gets a System.Double that represents the horizontal size of the area that can be scrolled.</param>
        /// <param name="horizontalOffset">Gets the current horizontal offset.</param>
        private void SetLeftRightButtonsVisibility(Visibility computedHorizonalScrollBarVisibility, double scrollableWidth, double horizontalOffset)
        {
            // The no-records panel takes priority over the scroll state. While it is visible, both
            // scroll buttons stay collapsed, whatever the offset.
            if (_weldaVoNoContentTabNoRecordsStackPanel.Visibility == Visibility.Visible)
            {
                weldaVoNoContentTabLeftButtonVisibility = Visibility.Collapsed;
                weldaVoNoContentTabRightButtonVisibility = Visibility.Collapsed;
                return;
            }

            if(computedHorizonalScrollBarVisibility == Visibility.Visible)
            {
                //When the scroll bar is at 0 offset
                if(horizontalOffset == 0)
                {
                    weldaVoNoContentTabLeftButtonVisibility = Visibility.Collapsed;
                    weldaVoNoContentTabRightButtonVisibility = Visibility.Visible;
                    return;
                }
                //When the scroll bar is at max right
                if(scrollableWidth == horizontalOffset)
                {
                    weldaVoNoContentTabLeftButtonVisibility = Visibility.Visible;
                    weldaVoNoContentTabRightButtonVisibility = Visibility.Collapsed;
                    return;
                }
                // Between the two ends, both buttons are shown so the user can scroll either way.
                weldaVoNoContentTabLeftButtonVisibility = Visibility.Visible;
                weldaVoNoContentTabRightButtonVisibility = Visibility.Visible;
                return;
            }
            // When the horizontal scroll bar is not needed, all tabs fit, so neither scroll button
            // is shown.
            weldaVoNoContentTabLeftButtonVisibility = Visibility.Collapsed;
            weldaVoNoContentTabRightButtonVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Description
        /// SetAddButtonVisibility
        /// Set the visibility of add button
        /// </summary>
        /// <param name="computedHorizonalScrollBarVisibility">Indicates whether the horizontal ScrollBar is visible.</param>
        private void SetAddButtonVisibility(Visibility computedHorizonalScrollBarVisibility)
        {

            // Only the stick-right, next-to-item and stick-left add buttons are managed here. If
            // any of those three parts is missing, the add buttons keep their current visibility.
            if(_weldaVoNoContentTabAddItemButton == null || _weldaVoNoContentTabAddItemButton2 == null || _weldaVoNoContentTabAddItemButton4 == null)
            {
                return;
            }
            // When add buttons are turned off through the property, this method does not change
            // their visibility. The individual buttons keep whatever state they last had.
            if(weldaVoNoContentTabAddButtonVisibility != Visibility.Visible)
            {
                return;
            }

            //Do no show add button if no records present
            if(_weldaVoNoContentTabNoRecordsStackPanel.Visibility == Visibility.Visible)
            {
                _weldaVoNoContentTabAddItemButton.Visibility = Visibility.Collapsed;
                _weldaVoNoContentTabAddItemButton2.Visibility = Visibility.Collapsed;
                _weldaVoNoContentTabAddItemButton4.Visibility = Visibility.Collapsed;
                return;
            }

            // The location mode picks which single add button part is shown. The others are
            // collapsed by the helper for that mode.
            if(weldaVoNoContentTabAddButtonLocation == AddButtonLocationMode.NextToItem)
            {
                SetAddButtonNextToItemVisibility(computedHorizonalScrollBarVisibility);
            }

            if(weldaVoNoContentTabAddButtonLocation == AddButtonLocationMode.NextToRightButton)
            {
                SetAddButtonNextToRightButtonVisibility();
            }
            if(weldaVoNoContentTabAddButtonLocation == AddButtonLocationMode.NextToLeftButton)
            {
                SetAddButtonNextToLeftButtonVisibility();
            }
        }

        /// <summary>
        /// Description
        /// SetAddButtonNextToItemVisibility
        /// Sets the visibility of add button next to item
        /// </summary>
        /// <param name="computedHorizonalScrollBarVisibility">Indicates whether the horizontal ScrollBar is visible.</param>
        private void SetAddButtonNextToItemVisibility(Visibility computedHorizonalScrollBarVisibility)
        {
            // In NextToItem mode the stick-left button is never used.
            _weldaVoNoContentTabAddItemButton4.Visibility = Visibility.Collapsed;
            // When the tabs overflow, the stick-right button replaces the button next to the last
            // item. An item-adjacent button would then be scrolled out of sight.
            if(computedHorizonalScrollBarVisibility == Visibility.Visible && weldaVoNoContentTabAddButtonVisibility == Visibility.Visible)
            {
                _weldaVoNoContentTabAddItemButton2.Visibility = Visibility.Collapsed;
                _weldaVoNoContentTabAddItemButton.Visibility = Visibility.Visible;
                return;
            }
            // When all tabs fit, the button sits directly after the last tab, and the stick-right
            // button is hidden.
            if(weldaVoNoContentTabAddButtonVisibility == Visibility.Visible)
            {
                _weldaVoNoContentTabAddItemButton2.Visibility = Visibility.Visible;
                _weldaVoNoContentTabAddItemButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Description
        /// SetAddButtonNextToRightButtonVisibility
        /// 
        /// Sets the visibility of add button next to right button
        /// </summary>
        private void SetAddButtonNextToRightButtonVisibility()
        {
             // NextToRightButton uses the same stick-right part that NextToItem shows on overflow.
             // In this mode it shows whether or not the scroll bar is visible.
             _weldaVoNoContentTabAddItemButton2.Visibility = Visibility.Collapsed;
            _weldaVoNoContentTabAddItemButton4.Visibility = Visibility.Collapsed;      
            if(weldaVoNoContentTabAddButtonVisibility == Visibility.Visible)
            {
                _weldaVoNoContentTabAddItemButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Description
        /// SetAddButtonNextToLeftButtonVisibility
        /// 
        /// Sets the visibility of add button next to left button
        /// </summary>
        private void SetAddButtonNextToLeftButtonVisibility()
        {
             // NextToLeftButton shows only the stick-left part, regardless of the scroll bar
             // state.
             _weldaVoNoContentTabAddItemButton2.Visibility = Visibility.Collapsed;
            _weldaVoNoContentTabAddItemButton.Visibility = Visibility.Collapsed;
            if(weldaVoNoContentTabAddButtonVisibility == Visibility.Visible)
            {
                _weldaVoNoContentTabAddItemButton4.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Description
        /// OnApplyTemplate
        /// 
        /// Called when expressions for a control's template TargetProperties get updated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _weldaVoNoContentTabListBox = Template.FindName("PART_weldaVoNoContentTabListBox", this) as ListBox;

            // When the template has no list box part, none of the other parts are looked up or
            // wired. The scroll, add and selection handlers then never run.
            if(_weldaVoNoContentTabListBox == null)
            {
                return;
            }
            // Forces the inner list box to build its template now, so that the part lookups below
            // find its named elements. Without it, FindName can return null when this runs before
            // the list box has been laid out.
            _weldaVoNoContentTabListBox.ApplyTemplate();

            // Every part below lives in the list box's template, not in this control's template.
            // Each lookup therefore uses the list box template and passes the list box as the
            // templated parent.
            _weldaVoNoContentTabScrollViewer = _weldaVoNoContentTabListBox.Template.FindName("PART_weldaVoNoContentTabScrollViewer", _weldaVoNoContentTabListBox) as ScrollViewer;
            _weldaVoNoContentTabRightButton = _weldaVoNoContentTabListBox.Template.FindName("PART_weldaVoNoContentTabRightButton", _weldaVoNoContentTabListBox) as Button;
            _weldaVoNoContentTabLeftButton = _weldaVoNoContentTabListBox.Template.FindName("PART_weldaVoNoContentTabLeftButton", _weldaVoNoContentTabListBox) as Button;
            _weldaVoNoContentTabAddItemButton = _weldaVoNoContentTabListBox.Template.FindName("PART_weldaVoNoContentTabStickRightAddItemButton", _weldaVoNoContentTabListBox) as Button;
            _weldaVoNoContentTabAddItemButton2 = _weldaVoNoContentTabListBox.Template.FindName("PART_weldaVoNoContentTabNextToItemAddItemButton", _weldaVoNoContentTabListBox) as Button;
            _weldaVoNoContentTabAddItemButton3 = _weldaVoNoContentTabListBox.Template.FindName("PART_weldaVoNoContentTaNoRecordbAddItemButton", _weldaVoNoContentTabListBox) as Button;
            _weldaVoNoContentTabAddItemButton4 = _weldaVoNoContentTabListBox.Template.FindName("PART_weldaVoNoContentTabStickLeftAddItemButton", _weldaVoNoContentTabListBox) as Button;            
            _weldaVoNoContentTabNoRecordsStackPanel = _weldaVoNoContentTabListBox.Template.FindName("PART_weldaVoNoContentTabNoRecords", _weldaVoNoContentTabListBox) as StackPanel;

            if(_weldaVoNoContentTabScrollViewer != null)
            {
                // The scroll handler drives the visibility of the scroll buttons and add buttons.
                // Without a scroll viewer part, those properties keep their defaults.
                _weldaVoNoContentTabScrollViewer.ScrollChanged += OnScrollViewerChanged;
            }

            if(_weldaVoNoContentTabRightButton != null)
            {
                // Each click goes through the protected virtual method, so subclasses can override
                // the scroll and selection behaviour.
                _weldaVoNoContentTabRightButton.Click += (sender, args) => 
                {
                    OnweldaVoNoContentTabRightButtonClick();
                };
            }

            if(_weldaVoNoContentTabLeftButton != null)
            {
                _weldaVoNoContentTabLeftButton.Click += (sender, args) => 
                {
                    OnweldaVoNoContentTabLeftButtonClick();
                };
            }

            if(_weldaVoNoContentTabAddItemButton!= null)
            {
                // All four add button parts raise the same add-item event. Handlers cannot tell
                // which placement was clicked, because the event source is the control.
                _weldaVoNoContentTabAddItemButton.Click += (sender, args) => 
                {
                    OnweldaVoNoContentTabAddItemClick();
                };
            }

            if(_weldaVoNoContentTabAddItemButton2 != null)
            {
                _weldaVoNoContentTabAddItemButton2.Click += (sender, args) => 
                {
                    OnweldaVoNoContentTabAddItemClick();
                };
            }

            if(_weldaVoNoContentTabAddItemButton3 != null)
            {
                _weldaVoNoContentTabAddItemButton3.Click += (sender, args) => 
                {
                    OnweldaVoNoContentTabAddItemClick();
                };
            }

            if(_weldaVoNoContentTabAddItemButton4 != null)
            {
                _weldaVoNoContentTabAddItemButton4.Click += (sender, args) => 
                {
                    OnweldaVoNoContentTabAddItemClick();
                };
            }

            // Selection is tracked through the inner list box's SelectionChanged, not through the
            // Selector base. The scroll-into-view and bubbling event in
            // OnweldaVoNoContentTabSelectionChanged depend on this hookup.
            _weldaVoNoContentTabListBox.SelectionChanged += (sender, args) => 
            {
                OnweldaVoNoContentTabSelectionChanged();
            };
        }

        /// <summary>
        /// Creates graph control automation peer
        /// </summary>
        /// <returns>Graph control automation peer</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GraphControlAutomationPeer(this);
        }

        /// <summary>
        /// Description
        /// GetContainerForItem
        /// Gets the container to the given item placed inside current panel.
        /// </summary>
        /// <param name="item">Item to be returned.</param>
        /// <returns>DependencyObject</returns>
        public DependencyObject GetContainerForItem(object item)
        {
            // This reads the list box part directly, so call it only after the template has been
            // applied. ContainerFromItem returns null for an item that has no generated container
            // yet.
            return _weldaVoNoContentTabListBox.ItemContainerGenerator.ContainerFromItem(item);
        }

        /// <summary>
        /// Description
        /// GetContainerFromIndex
        /// Gets the container to the given item placed inside current panel.
        /// </summary>
        /// <param name="index">Index of the item to be returned.</param>
        /// <returns>DependencyObject</returns>
        public DependencyObject GetContainerFromIndex(int index)
        {
            // ContainerFromIndex returns null when the index is out of range or the container has
            // not been generated yet.
            return _weldaVoNoContentTabListBox.ItemContainerGenerator.ContainerFromIndex(index);
        }

        /// <summary>
        /// Description
        /// GetContainerListBoxItemForItem
        /// Gets the ListBoxItem to the given item placed inside current panel.
        /// </summary>
        /// <param name="item">Item to be returned</param>
        /// <returns>ListBoxItem</returns>
        public ListBoxItem GetContainerListBoxItemForItem(object item)
        {
            // A null container passes through the cast as null. A container that is not a
            // ListBoxItem makes the cast throw InvalidCastException.
            return (ListBoxItem)_weldaVoNoContentTabListBox.ItemContainerGenerator.ContainerFromItem(item);
        }

        /// <summary>
        /// Description
        /// GetContainerListBoxItemFromIndex
        /// Gets the ListBoxItem to the given item placed inside current panel.
        /// </summary>
        /// <param name="index">Index of the item to be returned</param>
        /// <returns>ListBoxItem</returns>
        public ListBoxItem GetContainerListBoxItemFromIndex(int index)
        {
            // The same cast rule applies: a null result stays null, and a container of another
            // type throws.
            return (ListBoxItem)_weldaVoNoContentTabListBox.ItemContainerGenerator.ContainerFromIndex(index);
        }
    }
}

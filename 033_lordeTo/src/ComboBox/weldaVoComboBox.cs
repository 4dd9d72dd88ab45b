/*
 * Implements a WPF single-selection drop-down built on Selector. Its template supplies an editable
 * text box, a popup, an item scroll viewer, a no-records text block and a toggle button, which
 * OnApplyTemplate finds by name. The Text property and the text box are kept in step with
 * SelectedIndex: new text is matched against each item's display property through reflection to
 * pick an index, and a selection change writes that item's text back. The isUpdatingText and
 * isUpdatingSelectionChange flags stop these two directions from re-entering each other. Opening
 * and closing both go through weldaVoIsDropDownOpen, and keyboard navigation moves a separate
 * highlighted index that Return commits.
 */
using lordeTo.Automation;
using lordeTo.Themes;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace lordeTo.ComboBox
{
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(weldaVoComboBoxItem))]
    public class weldaVoComboBox : Selector
    {
        /// <summary>
        /// Template part "PART_EditableTextBox". It stays null until OnApplyTemplate finds it, and
        /// once set it is never looked up again.
        /// </summary>
        private lordeTo.TextBox.weldaVoTextBox _weldaVoComboBoxTextBox;
        /// <summary>
        /// Template part "PART_weldaVoComboBoxPopUp". OnLoaded hooks its Opened and Closed events
        /// only if it is already non-null by then.
        /// </summary>
        private Popup _weldaVoComboBoxPopup;
        /// <summary>
        /// Property name read through reflection when DisplayMemberPath is empty, so the item's
        /// runtime type must have a public property with this name for the item to have any text.
        /// </summary>
        private const string _contentText = "Content";
        /// <summary>
        /// Holds the item containers. LostMouseCapture ignores capture losses from inside it, so
        /// dragging its scroll bar does not close the list.
        /// </summary>
        private ScrollViewer _itemsContainerScrollViewer = null;
        /// <summary>
        /// Set while TextUpdated or UpdateweldaVoTextBox write Text or the text box. The nested
        /// change callbacks this causes see the flag and return at once, instead of searching the
        /// items again or opening the list.
        /// </summary>
        private bool isUpdatingText = false;
        /// <summary>
        /// Set while SelectedItemUpdated copies the selected item's text into Text. TextUpdated
        /// returns early while it is set, so the write does not start a new search that could
        /// change the selection.
        /// </summary>
        private bool isUpdatingSelectionChange = false;
        /// <summary>
        /// Index the keyboard or mouse hover has moved to in the open list, kept apart from
        /// SelectedIndex. The value -1 means no highlight, and each close resets it to -1. Only
        /// Return and an item mouse-up copy it into SelectedIndex.
        /// </summary>
        private int _highlightedRecordIndex = -1;
        private TextBlock noRecordsTextBlock;
        /// <summary>
        /// Comparison used when typed text is matched against item text. SearchItemComparisonType
        /// returns it only in editable mode.
        /// </summary>
        private StringComparison searchItemComparisonType = StringComparison.Ordinal;
        private ToggleButton _dropDownToggleButton;

        #region WeldaVoComboBox Properties

        /// <summary>
        /// Open state of the list. OnPropertyChanged matches this property by name and passes every
        /// change of it to OnIsDropDownOpenChanged, which captures or releases the mouse and moves
        /// focus.
        /// </summary>
        public static readonly DependencyProperty weldaVoIsDropDownOpenProperty =
            DependencyProperty.Register("weldaVoIsDropDownOpen", typeof(bool),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty weldaVoMaxDropDownHeightProperty =
            DependencyProperty.Register("weldaVoMaxDropDownHeight", typeof(double),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(100.0));

        public static readonly DependencyProperty weldaVoWaterMarkProperty =
            DependencyProperty.Register("weldaVoWaterMark", typeof(string),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Each brush default below is a single instance created from a MediaConverter colour, and
        /// as a dependency property default it is shared by every control that does not set its own
        /// value.
        /// </summary>
        public static readonly DependencyProperty weldaVoSelectedItemBackGroundProperty =
            DependencyProperty.Register("weldaVoSelectedItemBackGround", typeof(Brush),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ActiveBorder)));

        public static readonly DependencyProperty weldaVoItemsBackGroundProperty =
             DependencyProperty.Register("weldaVoItemsBackGround", typeof(Brush),
             typeof(weldaVoComboBox),
             new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ControlFace)));

        public static readonly DependencyProperty weldaVoHoverItemBackGroundProperty =
           DependencyProperty.Register("weldaVoHoverItemBackGround", typeof(Brush),
           typeof(weldaVoComboBox),
           new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ActiveBorder)));

        /// <summary>
        /// Uses the same default value as Border.CornerRadius, so the corners are square unless
        /// set.
        /// </summary>
        public static readonly DependencyProperty weldaVoRadiusProperty =
            DependencyProperty.Register("weldaVoRadius", typeof(CornerRadius),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(Border.CornerRadiusProperty.DefaultMetadata.DefaultValue));

        public static readonly DependencyProperty weldaVoPopupBorderColorProperty =
            DependencyProperty.Register("weldaVoPopupBorderColor", typeof(Brush),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ActiveBorder)));

        public static readonly DependencyProperty weldaVoPopupBorderThicknessProperty =
            DependencyProperty.Register("weldaVoPopupBorderThickness", typeof(Thickness),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(new Thickness(0D)));

        public static readonly DependencyProperty weldaVoPopupRadiusProperty =
            DependencyProperty.Register("weldaVoPopupRadius", typeof(CornerRadius),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(Border.CornerRadiusProperty.DefaultMetadata.DefaultValue));

        public static readonly DependencyProperty weldaVoPopupPlacementProperty =
            DependencyProperty.Register("weldaVoPopupPlacement", typeof(PlacementMode),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(PlacementMode.Bottom));

        public static readonly DependencyProperty weldaVoPopupAnimationProperty =
            DependencyProperty.Register("weldaVoPopupAnimation", typeof(PopupAnimation),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(PopupAnimation.Slide));

        public static readonly DependencyProperty weldaVoNoRecordsMessageProperty =
            DependencyProperty.Register("weldaVoNoRecordsMessage", typeof(string),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Editable mode. Depending on it, SetUpComboBoxEditableTextBox makes the text box
        /// focusable or read-only, TextUpdated keeps or clears unmatched text, typing opens the
        /// list, SearchItemComparisonType applies the chosen comparison, and Tab moves focus.
        /// </summary>
        public static readonly DependencyProperty weldaVoIsEditableTextProperty =
            DependencyProperty.Register("weldaVoIsEditableText", typeof(bool),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty weldaVoToggleButtonContentProperty =
           DependencyProperty.Register("weldaVoToggleButtonContent", typeof(object),
           typeof(weldaVoComboBox), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty weldaVoToggleButtonContentColorProperty =
          DependencyProperty.Register("weldaVoToggleButtonContentColor", typeof(Brush),
          typeof(weldaVoComboBox),
          new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ControlText)));

        public static readonly DependencyProperty weldaVoHasErrorProperty =
           DependencyProperty.Register("weldaVoHasError", typeof(bool),
           typeof(weldaVoComboBox),
           new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty weldaVoErrorTextProperty =
          DependencyProperty.Register("weldaVoErrorText", typeof(string), typeof(weldaVoComboBox),
          new FrameworkPropertyMetadata(string.Empty));

        public static readonly DependencyProperty weldaVoHasErrorColorProperty =
          DependencyProperty.Register("weldaVoHasErrorColor", typeof(Brush),
          typeof(weldaVoComboBox),
          new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.CriticalText)));

        public static readonly DependencyProperty weldaVoHasErrorBackgroundColorProperty =
          DependencyProperty.Register("weldaVoHasErrorBackgroundColor", typeof(Brush),
          typeof(weldaVoComboBox),
          new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));

        /// <summary>
        /// Read by NotifyweldaVoComboBoxItemMouseUp. When false, clicking an item selects it and
        /// leaves the list open.
        /// </summary>
        public static readonly DependencyProperty weldaVoClosePopUpOnSelectedItemProperty =
          DependencyProperty.Register("weldaVoClosePopUpOnSelectedItem", typeof(bool),
          typeof(weldaVoComboBox),
          new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty weldaVoWaterMarkOpacityProperty =
            DependencyProperty.Register("weldaVoWaterMarkOpacity", typeof(double),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(0.5));

        public static readonly DependencyProperty weldaVoTextTrimmingProperty =
          DependencyProperty.Register("weldaVoTextTrimming", typeof(TextTrimming), typeof(weldaVoComboBox),
          new FrameworkPropertyMetadata(TextTrimming.None));

        public static readonly DependencyProperty weldaVoToggleButtonVisibilityProperty =
            DependencyProperty.Register("weldaVoToggleButtonVisibility", typeof(Visibility),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Raised by OnweldaVoTextBox_TextChanged only in editable mode, after the text has been
        /// matched to an item. It bubbles, so containers can listen for it.
        /// </summary>
        public event RoutedEventHandler weldaVoTextChanged
        {
            add { AddHandler(weldaVoTextChangedEvent, value); }
            remove { RemoveHandler(weldaVoTextChangedEvent, value); }
        }

        public static readonly RoutedEvent weldaVoTextChangedEvent = EventManager.RegisterRoutedEvent(
            "weldaVoTextChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(weldaVoComboBox));

        /// <summary>
        /// Raised from the popup's Closed handler, after the popup has actually closed.
        /// </summary>
        public event RoutedEventHandler WeldaVoDropDownClosed
        {
            add { AddHandler(WeldaVoDropDownClosedChangedEvent, value); }
            remove { RemoveHandler(WeldaVoDropDownClosedChangedEvent, value); }
        }

        /// <summary>
        /// This and the three ids below append a fixed suffix to Name, so they only differ between
        /// controls when each control has a distinct Name.
        /// </summary>
        public string AutomationIdToolTip
        {
            get
            {
                return this.Name + "_ToolTip";
            }
        }

        public string AutomationIdOpenCloseDropDownButton
        {
            get
            {
                return this.Name + "_OpenCloseDropDownButton";
            }
        }

        public string AutomationIdEditableTextBox
        {
            get
            {
                return this.Name + "_EditableTextBox";
            }
        }

        public string AutomationIdDropDownListBox
        {
            get
            {
                return this.Name + "_DropDownListBox";
            }
        }

        /// <summary>
        /// Registered under the name "WeldaVoDropDownClosed", which is the name used in XAML, not
        /// the field name.
        /// </summary>
        public static readonly RoutedEvent WeldaVoDropDownClosedChangedEvent = EventManager.RegisterRoutedEvent(
            "WeldaVoDropDownClosed",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(weldaVoComboBox));

        /// <summary>
        /// Binds two-way by default, so a bound source receives both typed and selection-driven
        /// text. Every change, whether from code, a binding or TextUpdated itself, goes through
        /// OnweldaVoTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(string.Empty,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.Journal, OnweldaVoTextChanged)
            );

        public bool weldaVoIsDropDownOpen
        {
            get
            {
                return (bool)GetValue(weldaVoIsDropDownOpenProperty);
            }
            set
            {
                SetValue(weldaVoIsDropDownOpenProperty, value);
            }
        }

        public double weldaVoMaxDropDownHeight
        {
            get
            {
                return (double)GetValue(weldaVoMaxDropDownHeightProperty);
            }
            set
            {
                SetValue(weldaVoMaxDropDownHeightProperty, value);
            }
        }

        public string weldaVoWaterMark
        {
            get
            {
                return (string)GetValue(weldaVoWaterMarkProperty);
            }
            set
            {
                SetValue(weldaVoWaterMarkProperty, value);
            }
        }

        public Brush weldaVoSelectedItemBackGround
        {
            get
            {
                return (Brush)GetValue(weldaVoSelectedItemBackGroundProperty);
            }
            set
            {
                SetValue(weldaVoSelectedItemBackGroundProperty, value);
            }
        }

        public Brush weldaVoItemsBackGround
        {
            get
            {
                return (Brush)GetValue(weldaVoItemsBackGroundProperty);
            }
            set
            {
                SetValue(weldaVoItemsBackGroundProperty, value);
            }
        }

        public Brush weldaVoHoverItemBackGround
        {
            get
            {
                return (Brush)GetValue(weldaVoHoverItemBackGroundProperty);
            }
            set
            {
                SetValue(weldaVoHoverItemBackGroundProperty, value);
            }
        }

        public CornerRadius weldaVoRadius
        {
            get
            {
                return (CornerRadius)GetValue(weldaVoRadiusProperty);
            }
            set
            {
                SetValue(weldaVoRadiusProperty, value);
            }
        }

        public Brush weldaVoPopupBorderColor
        {
            get
            {
                return (Brush)GetValue(weldaVoPopupBorderColorProperty);
            }
            set
            {
                SetValue(weldaVoPopupBorderColorProperty, value);
            }
        }

        public Thickness weldaVoPopupBorderThickness
        {
            get
            {
                return (Thickness)GetValue(weldaVoPopupBorderThicknessProperty);
            }
            set
            {
                SetValue(weldaVoPopupBorderThicknessProperty, value);
            }
        }

        public CornerRadius weldaVoPopupRadius
        {
            get
            {
                return (CornerRadius)GetValue(weldaVoPopupRadiusProperty);
            }
            set
            {
                SetValue(weldaVoPopupRadiusProperty, value);
            }
        }

        public PlacementMode weldaVoPopupPlacement
        {
            get
            {
                return (PlacementMode)GetValue(weldaVoPopupPlacementProperty);
            }
            set
            {
                SetValue(weldaVoPopupPlacementProperty, value);
            }
        }

        public PopupAnimation weldaVoPopupAnimation
        {
            get
            {
                return (PopupAnimation)GetValue(weldaVoPopupAnimationProperty);
            }
            set
            {
                SetValue(weldaVoPopupAnimationProperty, value);
            }
        }

        public string weldaVoNoRecordsMessage
        {
            get
            {
                return (string)GetValue(weldaVoNoRecordsMessageProperty);
            }
            set
            {
                SetValue(weldaVoNoRecordsMessageProperty, value);
            }
        }

        public bool weldaVoIsEditableText
        {
            get
            {
                return (bool)GetValue(weldaVoIsEditableTextProperty);
            }
            set
            {
                SetValue(weldaVoIsEditableTextProperty, value);

                // Only this CLR setter passes the value on to the text box's clear button after
                // the template is applied. XAML and bindings call SetValue directly and skip it.
                // The focusable, read-only and select-on-focus settings are copied only once, in
                // SetUpComboBoxEditableTextBox.
                if (_weldaVoComboBoxTextBox == null)
                {
                    return;
                }

                _weldaVoComboBoxTextBox.weldaVoTextBoxEnableClearButton = value;
            }
        }

        public object weldaVoToggleButtonContent
        {
            get
            {
                return (object)GetValue(weldaVoToggleButtonContentProperty);
            }
            set
            {
                SetValue(weldaVoToggleButtonContentProperty, value);
            }
        }

        public Brush weldaVoToggleButtonContentColor
        {
            get
            {
                return (Brush)GetValue(weldaVoToggleButtonContentColorProperty);
            }
            set
            {
                SetValue(weldaVoToggleButtonContentColorProperty, value);
            }
        }

        public bool weldaVoHasError
        {
            get
            {
                return (bool)GetValue(weldaVoHasErrorProperty);
            }
            set
            {
                SetValue(weldaVoHasErrorProperty, value);
            }
        }

        public Brush weldaVoHasErrorColor
        {
            get
            {
                return (Brush)GetValue(weldaVoHasErrorColorProperty);
            }
            set
            {
                SetValue(weldaVoHasErrorColorProperty, value);
            }
        }

        public Brush weldaVoHasErrorBackgroundColor
        {
            get
            {
                return (Brush)GetValue(weldaVoHasErrorBackgroundColorProperty);
            }
            set
            {
                SetValue(weldaVoHasErrorBackgroundColorProperty, value);
            }
        }

        public string weldaVoErrorText
        {
            get
            {
                return (string)GetValue(weldaVoErrorTextProperty);
            }
            set
            {
                SetValue(weldaVoErrorTextProperty, value);
            }
        }

        public bool weldaVoClosePopUpOnSelectedItem
        {
            get
            {
                return (bool)GetValue(weldaVoClosePopUpOnSelectedItemProperty);
            }
            set
            {
                SetValue(weldaVoClosePopUpOnSelectedItemProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public double weldaVoWaterMarkOpacity
        {
            get
            {
                return (double)GetValue(weldaVoWaterMarkOpacityProperty);
            }
            set
            {
                SetValue(weldaVoWaterMarkOpacityProperty, value);
            }
        }

        public TextTrimming weldaVoTextTrimming
        {
            get
            {
                return (TextTrimming)GetValue(weldaVoTextTrimmingProperty);
            }
            set
            {
                SetValue(weldaVoTextTrimmingProperty, value);
            }
        }

        public Visibility weldaVoToggleButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(weldaVoToggleButtonVisibilityProperty);
            }
            set
            {
                SetValue(weldaVoToggleButtonVisibilityProperty, value);
            }
        }

        /// <summary>
        /// Null until OnApplyTemplate finds the part, and also null when the template lacks it.
        /// </summary>
        public lordeTo.TextBox.weldaVoTextBox EditableweldaVoTextBox
        {
            get
            {
                return _weldaVoComboBoxTextBox;
            }
        }

        /// <summary>
        /// Always returns false. Because it is static, it is not an override of any instance
        /// member.
        /// </summary>
        public static bool CanSelectMultiple
        {
            get { return false; }
        }

        public static readonly DependencyProperty weldaVoPopupSeparatorColorProperty =
            DependencyProperty.Register("weldaVoPopupSeparatorColor", typeof(Brush),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.StrongDefault)));

        public static readonly DependencyProperty weldaVoPopupVerticalOffsetProperty =
            DependencyProperty.Register("weldaVoPopupVerticalOffset", typeof(double),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(2.0));

        public static readonly DependencyProperty weldaVoPopupForegroundProperty =
            DependencyProperty.Register("weldaVoPopupForeground", typeof(Brush),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ControlText)));

        public static readonly DependencyProperty weldaVoPopupBackGroundProperty =
            DependencyProperty.Register("weldaVoPopupBackGround", typeof(Brush),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.WindowClient)));

        public static readonly DependencyProperty weldaVoSelectedAutomationHelpTextProperty =
            DependencyProperty.Register("weldaVoSelectedAutomationHelpText", typeof(string),
            typeof(weldaVoComboBox),
            new FrameworkPropertyMetadata("Selected"));

        public Brush weldaVoPopupSeparatorColor
        {
            get
            {
                return (Brush)GetValue(weldaVoPopupSeparatorColorProperty);
            }
            set
            {
                SetValue(weldaVoPopupSeparatorColorProperty, value);
            }
        }

        public double weldaVoPopupVerticalOffset
        {
            get
            {
                return (double)GetValue(weldaVoPopupVerticalOffsetProperty);
            }
            set
            {
                SetValue(weldaVoPopupVerticalOffsetProperty, value);
            }
        }

        /// <summary>
        /// Null before the template is applied, and also null when the template has no element
        /// named "NoRecords".
        /// </summary>
        public TextBlock NoRecordsTextBlock
        {
            get
            {
                return noRecordsTextBlock;
            }
        }

        public Brush weldaVoPopupForeground
        {
            get
            {
                return (Brush)GetValue(weldaVoPopupForegroundProperty);
            }
            set
            {
                SetValue(weldaVoPopupForegroundProperty, value);
            }
        }

        public Brush weldaVoPopupBackGround
        {
            get
            {
                return (Brush)GetValue(weldaVoPopupBackGroundProperty);
            }
            set
            {
                SetValue(weldaVoPopupBackGroundProperty, value);
            }
        }

        public string weldaVoSelectedAutomationHelpText
        {
            get
            {
                return (string)GetValue(weldaVoSelectedAutomationHelpTextProperty);
            }
            set
            {
                SetValue(weldaVoSelectedAutomationHelpTextProperty, value);
            }
        }

        /// <summary>
        /// In non-editable mode this always returns Ordinal. The setter still stores the value,
        /// which takes effect once editable mode is on. For example, with OrdinalIgnoreCase stored,
        /// typing "apple" matches an item "Apple" only while weldaVoIsEditableText is true.
        /// </summary>
        public StringComparison SearchItemComparisonType
        {
            get
            {
                return weldaVoIsEditableText ? searchItemComparisonType : StringComparison.Ordinal;
            }
            set
            {
                searchItemComparisonType = value;
            }
        }

        public ToggleButton DropDownToggleButton
        {
            get
            {
                return _dropDownToggleButton;
            }
        }

        /// <summary>
        /// True only while the closing branch of OnIsDropDownOpenChanged moves focus and releases
        /// capture. Handlers triggered by those steps can read it to tell a close apart from other
        /// focus or capture changes.
        /// </summary>
        public bool IsDropDownClosing { get; private set; }

        #endregion WeldaVoComboBox Properties

        /// <summary>
        /// static constructor of weldaVoComboBox
        /// </summary>
        static weldaVoComboBox()
        {
            // The default style is looked up under this type's key. Local tab navigation orders
            // the Tab indexes of child elements within this control's own subtree.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoComboBox), new FrameworkPropertyMetadata(typeof(weldaVoComboBox)));
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(weldaVoComboBox), new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
        }

        public weldaVoComboBox()
        {
            // All other input handlers are attached in OnLoaded and removed in OnUnloaded, so each
            // load and unload cycle leaves exactly one subscription to each.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #region Event Handlers

        /// <summary>
        /// Need to suppress mouse wheel if dropdown. otherwise when ever dropdown is opened it will scroll down if mouse wheel if ported
        /// </summary>
        private static void OnweldaVoComboBox_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marks every wheel event handled, whether or not the list is open. Later handlers on
            // the route see the event only if they were registered to receive handled events.
            e.Handled = true;
        }

        /// <summary>
        /// Pupulating the combobox drop down if PreviewMouse is down
        /// </summary>
        private void OnweldaVoComboBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs as a tunnelling preview, so it sees the press before the text box does.
            var comboBox = sender as weldaVoComboBox;
            if (comboBox == null)
            {
                return;
            }

            Visual originalSource = e.OriginalSource as Visual;
            if (originalSource == null)
            {
                return;
            }

            // Only a press inside the text box and outside its clear button reaches the toggle
            // logic below. Presses on the toggle button, the list items or the clear button are
            // left to their own handlers.
            Visual weldaVoEditableTextBox = (Visual)_weldaVoComboBoxTextBox;
            Visual clearButton = _weldaVoComboBoxTextBox?.ClearTextButton;
            if (!(weldaVoEditableTextBox != null && weldaVoEditableTextBox.IsAncestorOf(originalSource)) ||
                clearButton.IsAncestorOf(originalSource))
            {
                return;
            }

            // A press in the text box toggles the list: if it is open, the press closes it;
            // otherwise it focuses the control and opens it.
            if (comboBox.weldaVoIsDropDownOpen)
            {
                CloseDropDown();
                return;
            }

            if (!comboBox.IsKeyboardFocusWithin)
            {
                comboBox.Focus();
            }

            OpenDropDown();

            //Setting this to true only to avoid text box selection
            e.Handled = true;
        }

        /// <summary>
        /// Event Handler for GotFocus event
        /// </summary>
        private void OnweldaVoComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus bubbles, so this runs both when the control itself is focused and when the
            // text box is focused. In non-editable mode it does nothing.
            var comboBox = sender as weldaVoComboBox;
            if (comboBox == null)
            {
                return;
            }

            if (e.Handled || !comboBox.weldaVoIsEditableText || _weldaVoComboBoxTextBox == null)
            {
                return;
            }

            // Focus landing on the control is forwarded into the text box. That raises GotFocus
            // again with the text box as its source, which reaches the SelectAll branch, so
            // tabbing in selects all the text.
            if (e.OriginalSource == comboBox)
            {
                _weldaVoComboBoxTextBox.Focus();
                e.Handled = true;
            }
            else if (e.OriginalSource == _weldaVoComboBoxTextBox)
            {
                _weldaVoComboBoxTextBox.SelectAll();
            }
        }

        /// <summary>
        /// On Closing the dropdown.
        /// </summary>
        private void OnweldaVoComboBox_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // While the list is open, the control holds subtree capture, and capture can pass
            // among its descendants. LostMouseCapture bubbles up from those descendants to here.
            var comboBox = sender as weldaVoComboBox;
            if (comboBox == null)
            {
                return;
            }

            // If the control holds capture again, nothing has been lost for the list as a whole.
            if (Mouse.Captured == comboBox)
            {
                return;
            }

            // If the control itself lost capture, the list closes only when no element holds
            // capture now. When another element took capture, this branch leaves the list open.
            if (e.OriginalSource == comboBox)
            {
                if (Mouse.Captured == null)
                {
                    CloseDropDown();
                }
                return;
            }

            // If capture was lost by something inside the item scroll viewer, such as a scroll bar
            // thumb after a drag, the list stays open.
            if (_itemsContainerScrollViewer != null)
            {
                var originalSource = e.OriginalSource as Visual;
                Visual itemsContainerScrollViewer = _itemsContainerScrollViewer;
                if (originalSource.IsDescendantOf(itemsContainerScrollViewer))
                {
                    return;
                }
            }

            // A capture loss from any other descendant closes the list.
            CloseDropDown();
        }

        /// <summary>
        /// On Mouse down Close the drop down.
        /// </summary>
        private static void OnweldaVoComboBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Under subtree capture, a click outside the control is reported with the control
            // itself as the original source. That combination is the outside click that closes the
            // list here.
            var comboBox = sender as weldaVoComboBox;
            if (comboBox == null)
            {
                return;
            }

            if (!comboBox.IsKeyboardFocusWithin)
            {
                comboBox.Focus();
            }
            // Every bubbling MouseDown that reaches the control is marked handled, whether or not
            // it closes the list.
            e.Handled = true;
            if (Mouse.Captured == comboBox && e.OriginalSource == comboBox)
            {
                comboBox.CloseDropDown();
            }
        }

        /// <summary>
        /// Performs required steps if keyboard focus is lost
        /// </summary>
        private void OnweldaVoComboBox_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Closes the list when focus leaves while it is open. It runs alongside the
            // OnIsKeyboardFocusWithinChanged override, and a second close is harmless because
            // CloseDropDown first checks whether the list is open.
            if (weldaVoIsDropDownOpen && !IsKeyboardFocusWithin)
            {
                CloseDropDown();
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // The base call comes first, so SelectionChanged listeners run before Text is synced
            // from the new item and before the item is scrolled into view.
            base.OnSelectionChanged(e);
            SelectedItemUpdated();
            BringItemContainerToView();

            // The peer is created only when some automation client is listening for selection
            // events.
            if (AutomationPeer.ListenerExists(AutomationEvents.SelectionPatternOnInvalidated)
                || AutomationPeer.ListenerExists(AutomationEvents.SelectionItemPatternOnElementSelected)
                || AutomationPeer.ListenerExists(AutomationEvents.SelectionItemPatternOnElementAddedToSelection)
                || AutomationPeer.ListenerExists(AutomationEvents.SelectionItemPatternOnElementRemovedFromSelection)
                )
            {
                // CreatePeerForElement returns the peer made by OnCreateAutomationPeer, which is
                // the type this cast expects.
                var automationPeer = UIElementAutomationPeer.CreatePeerForElement(this) as WeldavoComboBoxAutomationPeer;
                if (automationPeer != null)
                {
                    automationPeer.RaiseSelectionEvents(e);
                }
            }
        }

        /// <summary>
        /// Selected item updated event handler
        /// </summary>
        private void SelectedItemUpdated()
        {
            try
            {
                isUpdatingSelectionChange = true;
                // Text is copied from the item only when the selection did not come from text
                // matching and an item is selected. When SelectedIndex becomes -1, Text keeps its
                // current value. For example, setting SelectedIndex to 2, where item 2 shows
                // "Pear", sets Text to "Pear"; the resulting TextUpdated call returns at once
                // because isUpdatingSelectionChange is set.
                if (!isUpdatingText && SelectedIndex >= 0)
                {
                    var selectedItem = GetSelectedValueText(SelectedIndex);
                    if (Text != selectedItem)
                    {
                        Text = selectedItem;
                    }
                }
                // Pushes Text into the text box. The flags set here and inside
                // UpdateweldaVoTextBox stop the text box's TextChanged handler from searching
                // again or opening the list.
                UpdateweldaVoTextBox();
            }
            finally
            {
                isUpdatingSelectionChange = false;
            }
        }

        /// <summary>
        /// Text property change event handler
        /// </summary>
        private static void OnweldaVoTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var comboBox = (weldaVoComboBox)d;
            if (e.Property.Name == "Text")
            {
                // FromElement only returns a peer that already exists, so no peer is created just
                // to report the value change.
                var automationPeer = UIElementAutomationPeer.FromElement(comboBox) as WeldavoComboBoxAutomationPeer;
                if (automationPeer != null)
                {
                    automationPeer.RaiseValuePropertyChangedEvent((string)e.OldValue, (string)e.NewValue);
                }
            }

            // The false argument marks the text as coming from the property, not from typing.
            // TextUpdated therefore writes it into the text box instead of writing back into Text.
            comboBox.TextUpdated((string)e.NewValue, false);
        }

        /// <summary>
        /// Editable text box text changed event handler
        /// </summary>
        protected virtual void OnweldaVoTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text box change goes through TextUpdated, including the changes this class
            // makes itself. The guard flags inside TextUpdated discard those self-made changes.
            TextUpdated(_weldaVoComboBoxTextBox.Text, true);

            if (!weldaVoIsEditableText)
            {
                return;
            }
            // Only typing by the user opens the list, because both flags are clear only for
            // changes this class did not make. In editable mode the event below is raised for
            // every change, whichever way it was made.
            if (!isUpdatingText && !isUpdatingSelectionChange && weldaVoIsEditableText)
            {
                OpenDropDown();
            }

            RaiseEvent(new RoutedEventArgs(weldaVoTextChangedEvent, this));
        }

        /// <summary>
        /// DropDown Opened Event handler
        /// </summary>
        private void OnweldaVoComboBoxPopup_Opened(object sender, EventArgs e)
        {
            // Scrolls the selected item, or the first item when nothing is selected, into view.
            // The highlight is anchored to SelectedIndex unless a key handler has already set it
            // before opening.
            BringItemContainerToView();
            if (_highlightedRecordIndex < 0)
            {
                _highlightedRecordIndex = SelectedIndex;
            }
            // Focusing here moves focus to the item once the popup has opened, in addition to the
            // focus calls made by the key handlers.
            FocusDropDownItem(_highlightedRecordIndex);
        }

        /// <summary>
        /// Property change event handler
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Disabling the control while the list is open closes the list.
            if (e.Property == UIElement.IsEnabledProperty && !this.IsEnabled)
            {
                CloseDropDown();
            }
            if (e.Property.Name == "weldaVoIsDropDownOpen")
            {
                OnIsDropDownOpenChanged(e);
            }
        }

        /// <summary>
        /// Overridden event handler for IsKeyboardFocusWithinChanged event
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // The list closes only when the control has no focus inside it, is not focused itself
            // and does not hold mouse capture.
            base.OnIsKeyboardFocusWithinChanged(e);

            if (!IsKeyboardFocusWithin && !IsFocused && !IsMouseCaptured)
            {
                CloseDropDown();
            }
        }

        /// <summary>
        /// Keyboard pressed down event handler
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            //to invoke the keyboard events for keyboard input.
            KeyPressedHandler(e);
            // As a preview handler this runs before the text box receives the key. Keys marked
            // handled here, such as Up, Down, Home, End and Return, therefore never move the caret
            // or reach the text box.
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// weldaVo Combo box Closed event handler
        /// </summary>
        private void OnweldaVoComboBoxPopup_Closed(object sender, EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(WeldaVoDropDownClosedChangedEvent, this));
        }

        #endregion Event Handlers

        /// <summary>
        /// Binds the template to the weldaVoComboBox
        /// </summary>
        public override void OnApplyTemplate()
        {
            // A part missing from the template leaves its field null, and the features that depend
            // on it do nothing.
            base.OnApplyTemplate();
            _itemsContainerScrollViewer = Template.FindName("ItemsContainerScrollViewer", this) as ScrollViewer;
            noRecordsTextBlock = Template.FindName("NoRecords", this) as TextBlock;
            _dropDownToggleButton = Template.FindName("DropDownToggleButton", this) as ToggleButton;
            // Both setup methods return at once when their field is already set, so applying a new
            // template keeps the first text box and popup that were found.
            SetUpComboBoxEditableTextBox();
            SetupComboBoxPopUp();
            // Copies a Text value that was set before the template existed, such as one from XAML,
            // into the new text box.
            UpdateweldaVoTextBox();
        }

        /// <summary>
        /// Sets up the editable text box included inside the template
        /// </summary>
        private void SetUpComboBoxEditableTextBox()
        {
            if (_weldaVoComboBoxTextBox != null)
            {
                return;
            }
            _weldaVoComboBoxTextBox = Template.FindName("PART_EditableTextBox", this) as lordeTo.TextBox.weldaVoTextBox;
            if (_weldaVoComboBoxTextBox == null)
            {
                return;
            }

            // These settings are copied once from the current editable state. In non-editable mode
            // the box is read-only and unfocusable, so it only shows Text, and PreviewMouseDown
            // turns clicks on it into open and close toggles.
            _weldaVoComboBoxTextBox.weldaVoTextBoxEnableClearButton = weldaVoIsEditableText;
            _weldaVoComboBoxTextBox.weldaVoSelectTextOnFocus = weldaVoIsEditableText;
            _weldaVoComboBoxTextBox.Focusable = weldaVoIsEditableText;
            _weldaVoComboBoxTextBox.IsReadOnly = !weldaVoIsEditableText;
            _weldaVoComboBoxTextBox.weldaVoWaterMarkText = weldaVoWaterMark;
        }

        /// <summary>
        /// Sets up the ComboBox PopUp included inside the template
        /// </summary>
        private void SetupComboBoxPopUp()
        {
            if (_weldaVoComboBoxPopup != null)
            {
                return;
            }
            _weldaVoComboBoxPopup = Template.FindName("PART_weldaVoComboBoxPopUp", this) as Popup;
        }

        /// <summary>
        /// Overridden method to return weldaVoComboBoxItem object
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Items are wrapped in weldaVoComboBoxItem so that item mouse and hover notifications
            // reach this control.
            return new weldaVoComboBoxItem();
        }

        /// <summary>
        /// Open of close the drop down based on e.NewValue
        /// </summary>
        private void OnIsDropDownOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            // Reports the expand or collapse change only through a peer that already exists.
            var automationPeer = UIElementAutomationPeer.FromElement(this) as WeldavoComboBoxAutomationPeer;
            if (automationPeer != null)
            {
                automationPeer.RaiseExpandCollapseAutomationEvent((bool)e.OldValue, (bool)e.NewValue);
            }

            if ((bool)e.NewValue)
            {
                // Subtree capture sends mouse input from anywhere on screen to this control while
                // its descendants still receive their own events. This capture is what lets
                // MouseDown detect outside clicks and LostMouseCapture detect a lost capture.
                Mouse.Capture(this, CaptureMode.SubTree);
                // Taking focus makes key presses pass through OnPreviewKeyDown while the list is
                // open.
                Focus();
            }
            else
            {
                IsDropDownClosing = true;
                // Resetting the highlight makes the next open or arrow key start again from
                // SelectedIndex.
                _highlightedRecordIndex = -1;
                // When focus is on an item in the list in editable mode, it is pulled back to the
                // control, and GotFocus then forwards it into the text box.
                if (IsKeyboardFocusWithin && weldaVoIsEditableText && _weldaVoComboBoxTextBox != null && !_weldaVoComboBoxTextBox.IsKeyboardFocusWithin)
                {
                    Focus();
                }

                // Releases capture only if this control holds it. By this point the open flag is
                // already false, so the LostMouseCapture handler's close does nothing.
                if (Mouse.Captured == this)
                {
                    Mouse.Capture(null);
                }

                IsDropDownClosing = false;
            }
        }

        /// <summary>
        /// Updates the text and the selected index for the given text
        /// </summary>
        /// <param name="newText">new text to be updated</param>
        /// <param name="weldavoTextBoxUpdated">true if the text has been updated in editable text box</param>
        private void TextUpdated(string newText, bool weldavoTextBoxUpdated)
        {
            // Returns at once for text written by this class itself, which breaks the Text to text
            // box to Text cycle.
            if (isUpdatingText || isUpdatingSelectionChange)
            {
                return;
            }

            try
            {
                isUpdatingText = true;
                // For example, in editable mode with items "Apple" and "Pear", typing "pear" with
                // Ordinal comparison gives -1 and clears the selection while keeping the text.
                // With OrdinalIgnoreCase it gives 1, and SelectedItemUpdated does not overwrite
                // the typed text, because isUpdatingText is set.
                int index = SearchItem(newText);
                if (index >= 0 & weldavoTextBoxUpdated)
                {
                    _weldaVoComboBoxTextBox.Text = newText;
                }
                if (index != SelectedIndex)
                {
                    SelectedIndex = index;
                }

                // In non-editable mode, text that matches no item is wiped. For example, binding
                // Text to "Plum" with no such item clears the selection and leaves both Text and
                // the text box empty.
                if (!weldaVoIsEditableText && index < 0)
                {
                    Text = string.Empty;
                    newText = string.Empty;
                }

                // Typed text is mirrored into Text and not written back into the box it came from.
                if (weldavoTextBoxUpdated)
                {
                    Text = newText;
                    return;
                }

                // Text that came from the property is pushed into the text box. The TextChanged
                // this raises arrives while isUpdatingText is still set, so it neither searches
                // nor opens the list.
                if (_weldaVoComboBoxTextBox != null)
                {
                    _weldaVoComboBoxTextBox.Text = newText;
                }
            }
            finally
            {
                isUpdatingText = false;
            }
        }

        /// <summary>
        /// Update the text if text changed without the edit
        /// </summary>
        private void UpdateweldaVoTextBox()
        {
            // Returns at once while TextUpdated is running, because TextUpdated writes the text
            // box itself.
            if (isUpdatingText)
            {
                return;
            }
            try
            {
                isUpdatingText = true;
                if (_weldaVoComboBoxTextBox != null && _weldaVoComboBoxTextBox.Text != Text)
                {
                    _weldaVoComboBoxTextBox.Text = Text;
                }
            }
            finally
            {
                isUpdatingText = false;
            }
        }

        /// <summary>
        /// Returns the new selected index based on the search text
        /// </summary>
        private int SearchItem(string searchText)
        {
            int newItemIndex = -1;
            // Empty or null text matches nothing, so clearing the text clears the selection.
            if (Items == null || string.IsNullOrEmpty(searchText))
            {
                return newItemIndex;
            }
            // Linear scan where the first match wins. With items "A", "B", "A", the text "A"
            // selects index 0.
            for (int i = 0; i < Items.Count; i++)
            {
                if (string.Equals(GetSelectedValueText(i), searchText, SearchItemComparisonType))
                {
                    newItemIndex = i;
                    break;
                }
            }
            return newItemIndex;
        }

        internal void NotifyweldaVoComboBoxItemMouseDown(weldaVoComboBoxItem weldavoComboBoxItem)
        {
        }

        internal void NotifyweldaVoComboBoxItemMouseUp(weldaVoComboBoxItem weldavoComboBoxItem)
        {
            // A mouse-up on an item commits it. Unlike hovering, this changes SelectedIndex, and
            // the highlight then follows the new selection.
            if (ItemContainerGenerator.ItemFromContainer(weldavoComboBoxItem) != null)
            {
                SelectedIndex = ItemContainerGenerator.IndexFromContainer(weldavoComboBoxItem);
                _highlightedRecordIndex = SelectedIndex;
            }

            if (weldaVoClosePopUpOnSelectedItem)
            {
                CloseDropDown();
            }
        }

        private void BringItemContainerToView()
        {
            if (ItemContainerGenerator == null)
            {
                return;
            }

            // With no selection, the first item is used. Nothing is scrolled when the container at
            // that index has not been generated.
            int index = SelectedIndex < 0 ? 0 : SelectedIndex;
            var container = ItemContainerGenerator?.ContainerFromIndex(index) as weldaVoComboBoxItem;

            if (container == null)
            {
                return;
            }
            container.BringIntoView();
        }

        private void FocusDropDownItem(int itemIndex)
        {
            // Indices outside the item range are ignored, which covers the -1 meaning no
            // highlight.
            if (Items == null || Items.Count <= 0 || itemIndex < 0 || itemIndex >= Items.Count)
            {
                return;
            }
            var container = ItemContainerGenerator?.ContainerFromIndex(itemIndex) as weldaVoComboBoxItem;
            if (container == null)
            {
                return;
            }
            // Focusing the container moves keyboard focus into the list. This is why the closing
            // branch of OnIsDropDownOpenChanged can pull focus back to the control.
            container.Focus();
        }

        internal void NotifyweldaVoComboBoxItemEnter(weldaVoComboBoxItem weldavoComboBoxItem)
        {
            // Hover tracking runs only while the list is open and this control holds capture. An
            // item that already has focus is skipped so it is not focused again.
            if (!weldaVoIsDropDownOpen || Mouse.Captured != this || weldavoComboBoxItem.IsKeyboardFocusWithin)
            {
                return;
            }

            // Hovering both records the item's index and focuses the item, so pressing Return
            // after hovering commits the hovered item.
            _highlightedRecordIndex = ItemContainerGenerator.IndexFromContainer(weldavoComboBoxItem);
            weldavoComboBoxItem.Focus();
        }

        /// <summary>
        /// Performs required steps for KeyBoard keys
        /// </summary>
        private void KeyPressedHandler(KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                return;
            }

            // Under Alt the real key arrives as Key.System with its value in SystemKey, so
            // Alt+Down is treated the same as Down.
            Key key = keyEventArgs.Key == Key.System ? keyEventArgs.SystemKey : keyEventArgs.Key;
            switch (key)
            {
                case Key.Up:
                    KeyboardPressedUp(keyEventArgs);
                    break;
                case Key.Down:
                    KeyboardPressedDown(keyEventArgs);
                    break;
                case Key.Escape:
                    KeyboardPressedEscape(keyEventArgs);
                    break;
                case Key.Return:
                    KeyboardPressedReturn(keyEventArgs);
                    break;
                case Key.Home:
                    OpenDropDownAndFocusItem(keyEventArgs, index: 0);
                    break;
                case Key.End:
                    // With no items this passes -1, but OpenDropDownAndFocusItem returns on a zero
                    // count before using the index.
                    OpenDropDownAndFocusItem(keyEventArgs, index: Items.Count - 1);
                    break;
                case Key.Tab:
                    KeyboardPressedTab(keyEventArgs);
                    break;
                // Other keys are left unhandled so that typing reaches the text box.
                default:
                    break;
            }
        }

        private void KeyboardPressedEscape(KeyEventArgs keyEventArgs)
        {
            // Escape is marked handled even when the list is already closed.
            keyEventArgs.Handled = true;
            CloseDropDown();
            return;
        }

        private void KeyboardPressedReturn(KeyEventArgs keyEventArgs)
        {
            // Return is always marked handled. When the list is open with no highlight, it stays
            // open and the selection is unchanged.
            keyEventArgs.Handled = true;
            if (!weldaVoIsDropDownOpen)
            {
                return;
            }
            if (_highlightedRecordIndex >= 0)
            {
                SelectedIndex = _highlightedRecordIndex;
                CloseDropDown();
            }
        }

        private void OpenDropDownAndFocusItem(KeyEventArgs keyEventArgs, int index)
        {
            // Home and End open the list and jump straight to the first or last item, replacing
            // any existing highlight.
            keyEventArgs.Handled = true;
            if (Items.Count <= 0)
            {
                _highlightedRecordIndex = -1;
                return;
            }

            _highlightedRecordIndex = index;
            OpenDropDown();
            FocusDropDownItem(_highlightedRecordIndex);
        }

        private void KeyboardPressedUp(KeyEventArgs keyEventArgs)
        {
            keyEventArgs.Handled = true;
            if (Items.Count <= 0)
            {
                _highlightedRecordIndex = -1;
                return;
            }

            // The first Up after an open or close anchors on SelectedIndex without moving. Each
            // later Up moves back one, stopping at 0. For example, with SelectedIndex 3, the first
            // Up highlights 3 and the next highlights 2; with no selection the highlight becomes
            // 0.
            if (_highlightedRecordIndex < 0)
            {
                _highlightedRecordIndex = SelectedIndex;
            }
            else
            {
                _highlightedRecordIndex--;
            }

            if (_highlightedRecordIndex < 0)
            {
                _highlightedRecordIndex = 0;
            }

            OpenDropDown();
            FocusDropDownItem(_highlightedRecordIndex);
        }

        private void KeyboardPressedDown(KeyEventArgs keyEventArgs)
        {
            keyEventArgs.Handled = true;
            if (Items.Count <= 0)
            {
                _highlightedRecordIndex = -1;
                return;
            }

            // Works like Up in the other direction, stopping at the last item. For example, with 5
            // items and the highlight at 4, Down moves it to 5, which is clamped back to 4; with
            // no selection the first Down highlights 0.
            if (_highlightedRecordIndex < 0)
            {
                _highlightedRecordIndex = SelectedIndex;
            }
            else
            {
                _highlightedRecordIndex++;
            }

            if (_highlightedRecordIndex < 0)
            {
                _highlightedRecordIndex = 0;
            }
            else if (_highlightedRecordIndex >= Items.Count)
            {
                _highlightedRecordIndex = Items.Count - 1;
            }

            OpenDropDown();
            FocusDropDownItem(_highlightedRecordIndex);
        }

        private void KeyboardPressedTab(KeyEventArgs keyEventArgs)
        {
            // Tab always closes the list. In non-editable mode the key is left unhandled for
            // normal Tab navigation.
            CloseDropDown();

            if (!weldaVoIsEditableText)
            {
                return;
            }

            bool shiftPressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

            var focusNavigationDirection = shiftPressed ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;
            MoveFocus(new TraversalRequest(focusNavigationDirection));
            // After moving focus itself, Shift+Tab marks the key handled. A plain Tab is left
            // unhandled after the move, so the key continues along its route.
            keyEventArgs.Handled = shiftPressed;
        }

        /// <summary>
        /// Gets the value of the given index of the items.
        /// </summary>
        private string GetSelectedValueText(int selectedIndex)
        {
            // Returns an empty string when the index is out of range, the item is null, the
            // property is missing or its value is null.
            if (selectedIndex < 0 || Items == null || Items.Count == 0 || selectedIndex >= Items.Count)
            {
                return string.Empty;
            }
            // For example, with DisplayMemberPath "Name" and an item whose Name is "Pear", this
            // returns "Pear". Items that lack the property, such as plain strings when
            // DisplayMemberPath is empty, produce an empty string.
            PropertyInfo propertyInfo = GetSelectedValueProperty(Items[selectedIndex]);
            if (propertyInfo == null)
            {
                return string.Empty;
            }
            return propertyInfo.GetValue(Items[selectedIndex])?.ToString() ?? string.Empty;
        }

        private PropertyInfo GetSelectedValueProperty(object selectedValue)
        {
            // The property is looked up on the item's runtime type as a single public property
            // name, so a dotted path such as "Address.City" finds no property.
            return selectedValue?.GetType().GetProperty(string.IsNullOrEmpty(DisplayMemberPath) ? _contentText : DisplayMemberPath);
        }

        /// <summary>
        /// Close the drop down if it is open
        /// </summary>
        public void CloseDropDown()
        {
            // Does nothing when the list is already closed, so the many callers can call it
            // freely.
            if (weldaVoIsDropDownOpen)
            {
                weldaVoIsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Open the drop down if it is closed
        /// </summary>
        private void OpenDropDown()
        {
            if (!weldaVoIsDropDownOpen)
            {
                weldaVoIsDropDownOpen = true;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Each handler added here is removed in OnUnloaded. The text box and popup handlers
            // are attached only if OnApplyTemplate has found those parts by the time Loaded fires.
            GotFocus += OnweldaVoComboBox_GotFocus;
            PreviewMouseDown += OnweldaVoComboBox_PreviewMouseDown;
            LostMouseCapture += OnweldaVoComboBox_LostMouseCapture;
            IsKeyboardFocusWithinChanged += OnweldaVoComboBox_IsKeyboardFocusWithinChanged;
            MouseDown += OnweldaVoComboBox_MouseDown;
            MouseWheel += OnweldaVoComboBox_MouseWheel;

            if (_weldaVoComboBoxTextBox != null)
            {
                _weldaVoComboBoxTextBox.TextChanged += OnweldaVoTextBox_TextChanged;
            }

            if (_weldaVoComboBoxPopup != null)
            {
                _weldaVoComboBoxPopup.Closed += OnweldaVoComboBoxPopup_Closed;
                _weldaVoComboBoxPopup.Opened += OnweldaVoComboBoxPopup_Opened;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            GotFocus -= OnweldaVoComboBox_GotFocus;
            PreviewMouseDown -= OnweldaVoComboBox_PreviewMouseDown;
            LostMouseCapture -= OnweldaVoComboBox_LostMouseCapture;
            IsKeyboardFocusWithinChanged -= OnweldaVoComboBox_IsKeyboardFocusWithinChanged;
            MouseDown -= OnweldaVoComboBox_MouseDown;
            MouseWheel -= OnweldaVoComboBox_MouseWheel;

            if (_weldaVoComboBoxTextBox != null)
            {
                _weldaVoComboBoxTextBox.TextChanged -= OnweldaVoTextBox_TextChanged;
            }

            if (_weldaVoComboBoxPopup != null)
            {
                _weldaVoComboBoxPopup.Closed -= OnweldaVoComboBoxPopup_Closed;
                _weldaVoComboBoxPopup.Opened -= OnweldaVoComboBoxPopup_Opened;
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies the peer type that the selection, value and expand-collapse notifications
            // in this class cast to before raising events.
            return new WeldavoComboBoxAutomationPeer(this);
        }
    }
}

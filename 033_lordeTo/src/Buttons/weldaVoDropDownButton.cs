/*
 * Implements a WPF drop-down selector whose items are shown in a popup taken from the control
 * template. The open or closed state is the weldaVoIsDropDownOpen dependency property; each change
 * to it passes through OnPropertyChanged to OnIsDropDownOpenChanged, which takes or releases
 * subtree mouse capture and moves focus. The mouse, focus and capture handlers decide when to
 * close the list. Item containers (weldaVoComboBoxItem) report clicks and hovers back through the
 * internal Notify methods, which change SelectedItems inside Begin/EndUpdateSelectedItems batches.
 * Keyboard input from OnPreviewKeyDown moves the shared _highlightedRecordIndex, opens the list
 * and focuses the matching container. Template parts are found by name in OnApplyTemplate, and
 * their handlers are detached on Unloaded and attached again on Loaded.
 */
using lordeTo.Automation;
using lordeTo.ComboBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace lordeTo.Buttons
{
    /// <summary>
    /// Drop-down button built on MultiSelector. The item list lives in a popup from the control
    /// template, and selection goes through SelectedItems. Single or multiple selection follows
    /// weldaVoButtonCanSelectMultiple. While the drop-down is open the control holds mouse capture
    /// over its subtree, so a click outside it can be detected and used to close the list.
    /// </summary>
    public class weldaVoDropDownButton : MultiSelector
    {
        #region Data Members

        /// <summary>
        /// Bubbling routed event that OnweldaVoDropDownButtonClicked raises when the template's
        /// main button is clicked; handlers see this control as the source, not the inner Button.
        /// </summary>
        public event RoutedEventHandler weldaVoDropDownButtonClicked
        {
            add
            {
                AddHandler(weldaVoDropDownButtonClickedEvent, value);
            }
            remove
            {
                RemoveHandler(weldaVoDropDownButtonClickedEvent, value);
            }
        }

        /// <summary>
        /// Raised from the template popup's Closed handler, so it fires on every close of that
        /// popup, whatever closed it: keyboard, a mouse press outside, lost focus or a direct
        /// property change.
        /// </summary>
        public event RoutedEventHandler weldaVoDropDownPopupClosed
        {
            add
            {
                AddHandler(weldaVoDropDownPopupClosedEvent, value);
            }
            remove
            {
                RemoveHandler(weldaVoDropDownPopupClosedEvent, value);
            }
        }

        /// <summary>
        /// Holds the list's open state. Every change, from callers, keyboard, focus loss or
        /// IsEnabled turning false, reaches OnIsDropDownOpenChanged, which captures the mouse on
        /// open and releases it on close. The default is false.
        /// </summary>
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

        public CornerRadius weldaVoDropDownButtonBorderRadius
        {
            get
            {
                return (CornerRadius)GetValue(weldaVoDropDownButtonBorderRadiusProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonBorderRadiusProperty, value);
            }
        }

        public string weldaVoDropDownButtonLabel
        {
            get
            {
                return (string)GetValue(weldaVoDropDownButtonLabelProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonLabelProperty, value);
            }
        }

        /// <summary>
        /// Placement of the popup relative to its target; the registered default is
        /// PlacementMode.Bottom.
        /// </summary>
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

        /// <summary>
        /// Popup animation; the registered default is PopupAnimation.Slide.
        /// </summary>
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

        /// <summary>
        /// The default is copied from Border.CornerRadiusProperty's own default metadata, so it
        /// matches a plain Border.
        /// </summary>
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

        public Visibility weldaVoDropDownButtonDropDownSeparatorVisibility
        {
            get
            {
                return (Visibility)GetValue(weldaVoDropDownButtonDropDownSeparatorVisibilityProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonDropDownSeparatorVisibilityProperty, value);
            }
        }

        public Brush weldaVoDropDownButtonDropDownSeparatorColor
        {
            get
            {
                return (Brush)GetValue(weldaVoDropDownButtonDropDownSeparatorColorProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonDropDownSeparatorColorProperty, value);
            }
        }

        public VerticalAlignment weldaVoDropDownButtonMainButtonVerticalContentAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(weldaVoDropDownButtonMainButtonVerticalContentAlignmentProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonMainButtonVerticalContentAlignmentProperty, value);
            }
        }

        public HorizontalAlignment weldaVoDropDownButtonMainButtonHorizontalContentAlignment
        {
            get
            {
                return (HorizontalAlignment)GetValue(weldaVoDropDownButtonMainButtonHorizontalContentAlignmentProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonMainButtonHorizontalContentAlignmentProperty, value);
            }
        }

        public Brush weldaVoDropDownButtonMainButtonBackGround
        {
            get
            {
                return (Brush)GetValue(weldaVoDropDownButtonMainButtonBackGroundProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonMainButtonBackGroundProperty, value);
            }
        }

        public Brush weldaVoDropDownButtonToggleButtonBackGround
        {
            get
            {
                return (Brush)GetValue(weldaVoDropDownButtonToggleButtonBackGroundProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonToggleButtonBackGroundProperty, value);
            }
        }

        /// <summary>
        /// The keyboard handlers for Up, Down, Home and End do nothing unless this is
        /// Visibility.Visible; with Hidden or Collapsed they only reset the highlighted index to
        /// -1.
        /// </summary>
        public Visibility weldaVoDropDownButtonToggleButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(weldaVoDropDownButtonToggleButtonVisibilityProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonToggleButtonVisibilityProperty, value);
            }
        }

        public bool weldaVoMainButtonIsPressed
        {
            get
            {
                return (bool)GetValue(weldaVoMainButtonIsPressedProperty);
            }
            set
            {
                SetValue(weldaVoMainButtonIsPressedProperty, value);
            }
        }

        public bool weldaVoToggleButtonIsPressed
        {
            get
            {
                return (bool)GetValue(weldaVoToggleButtonIsPressedProperty);
            }
            set
            {
                SetValue(weldaVoToggleButtonIsPressedProperty, value);
            }
        }

        public bool weldaVoMainButtonIsMouseOver
        {
            get
            {
                return (bool)GetValue(weldaVoMainButtonIsMouseOverProperty);
            }
            set
            {
                SetValue(weldaVoMainButtonIsMouseOverProperty, value);
            }
        }

        public bool weldaVoToggleButtonIsMouseOver
        {
            get
            {
                return (bool)GetValue(weldaVoToggleButtonIsMouseOverProperty);
            }
            set
            {
                SetValue(weldaVoToggleButtonIsMouseOverProperty, value);
            }
        }

        public object weldaVoToggleButtonContent
        {
            get
            {
                return GetValue(weldaVoToggleButtonContentProperty);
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

        public double weldaVoPopupHorizontalOffset
        {
            get
            {
                return (double)GetValue(weldaVoPopupHorizontalOffsetProperty);
            }
            set
            {
                SetValue(weldaVoPopupHorizontalOffsetProperty, value);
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

        public bool weldaVoPopupIsOpen
        {
            get
            {
                return (bool)GetValue(weldaVoPopupIsOpenProperty);
            }
            set
            {
                SetValue(weldaVoPopupIsOpenProperty, value);
            }
        }

        public UIElement weldaVoPopupPlacementTarget
        {
            get
            {
                return (UIElement)GetValue(weldaVoPopupPlacementTargetProperty);
            }
            set
            {
                SetValue(weldaVoPopupPlacementTargetProperty, value);
            }
        }

        public object weldaVoButtonContent
        {
            get
            {
                return (object)GetValue(weldaVoButtonContentProperty);
            }
            set
            {
                SetValue(weldaVoButtonContentProperty, value);
            }
        }

        /// <summary>
        /// Selection mode read by the mouse-up, Return and select-all paths to choose single or
        /// multi behaviour; the default is false.
        /// </summary>
        public bool weldaVoButtonCanSelectMultiple
        {
            get
            {
                return (bool)GetValue(weldaVoButtonCanSelectMultipleProperty);
            }


            set
            {
                SetValue(weldaVoButtonCanSelectMultipleProperty, value);
                // Copies the value into MultiSelector.CanSelectMultipleItems. XAML and bindings
                // set the dependency property through SetValue without calling this setter, so
                // OnApplyTemplate copies the value again.
                CanSelectMultipleItems = value;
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
            get { return (Brush)GetValue(weldaVoHasErrorColorProperty); }
            set { SetValue(weldaVoHasErrorColorProperty, value); }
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

        /// <summary>
        /// Upper limit for the list height; the registered default is 150.0.
        /// </summary>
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

        /// <summary>
        /// Text for the select-all toggle; the default is an empty string.
        /// </summary>
        public string weldaVoSelectAllText
        {
            get
            {
                return (string)GetValue(weldaVoSelectAllTextProperty);
            }
            set
            {
                SetValue(weldaVoSelectAllTextProperty, value);
            }
        }

        public Brush weldaVoSelectAllForeground
        {
            get
            {
                return (Brush)GetValue(weldaVoSelectAllForegroundProperty);
            }
            set
            {
                SetValue(weldaVoSelectAllForegroundProperty, value);
            }
        }

        public Thickness weldaVoSelectAllMargin
        {
            get
            {
                return (Thickness)GetValue(weldaVoSelectAllMarginProperty);
            }
            set
            {
                SetValue(weldaVoSelectAllMarginProperty, value);
            }
        }

        public Brush weldaVoSelectAllMouseOverForeground
        {
            get
            {
                return (Brush)GetValue(weldaVoSelectAllMouseOverForegroundProperty);
            }
            set
            {
                SetValue(weldaVoSelectAllMouseOverForegroundProperty, value);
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

        /// <summary>
        /// Null until OnApplyTemplate finds a Button part named "weldaVoDropDownMainButton";
        /// PreviewMouseDown, GotFocus, Return handling and the close path all read it.
        /// </summary>
        public Button weldaVoDropDownMainButton
        {
            get
            {
                return _weldaVoDropDownMainButton;
            }
        }

        public Brush weldaVoDropDownButtonMainButtonForeground
        {
            get { return (Brush)GetValue(weldaVoDropDownButtonMainButtonForegroundProperty); }
            set { SetValue(weldaVoDropDownButtonMainButtonForegroundProperty, value); }
        }

        public Brush weldaVoItemBackground
        {
            get
            {
                return (Brush)GetValue(weldaVoItemBackgroundProperty);
            }
            set
            {
                SetValue(weldaVoItemBackgroundProperty, value);
            }
        }
        /// <summary>
        /// The default value registered for this property is "Selected".
        /// </summary>
        public string weldaVoSelectedAutomationHelpText
        {
            get { return (string)GetValue(weldaVoSelectedAutomationHelpTextProperty); }
            set { SetValue(weldaVoSelectedAutomationHelpTextProperty, value); }
        }

        public double weldaVoDropDownButtonMainButtonMinWidth
        {
            get
            {
                return (double)GetValue(weldaVoDropDownButtonMainButtonMinWidthProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonMainButtonMinWidthProperty, value);
            }
        }

        public Thickness weldaVoDropDownButtonMainButtonPadding
        {
            get
            {
                return (Thickness)GetValue(weldaVoDropDownButtonMainButtonPaddingProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonMainButtonPaddingProperty, value);
            }
        }

        /// <summary>
        /// The registered default width is 35.0.
        /// </summary>
        public double weldaVoDropDownButtonToggleButtonWidth
        {
            get
            {
                return (double)GetValue(weldaVoDropDownButtonToggleButtonWidthProperty);
            }
            set
            {
                SetValue(weldaVoDropDownButtonToggleButtonWidthProperty, value);
            }
        }
        /// <summary>
        /// Null until OnApplyTemplate finds a ToggleButton part named
        /// "weldaVoDropDownButtonToggleButton".
        /// </summary>
        public ToggleButton DropDownToggleButton
        {
            get { return _dropDownToggleButton; }
        }
        #endregion

        #region Routed Events
        /// <summary>
        /// Both routed events are registered in the static constructor with Bubble routing.
        /// </summary>
        public static readonly RoutedEvent weldaVoDropDownButtonClickedEvent;
        public static readonly RoutedEvent weldaVoDropDownPopupClosedEvent;
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Every field in this region is assigned exactly once, in the static constructor, with its
        /// default value in the metadata.
        /// </summary>
        public static readonly DependencyProperty weldaVoIsDropDownOpenProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonBorderRadiusProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonLabelProperty;
        public static readonly DependencyProperty weldaVoPopupPlacementProperty;
        public static readonly DependencyProperty weldaVoPopupAnimationProperty;
        public static readonly DependencyProperty weldaVoPopupBorderColorProperty;
        public static readonly DependencyProperty weldaVoPopupBorderThicknessProperty;
        public static readonly DependencyProperty weldaVoPopupRadiusProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonDropDownSeparatorVisibilityProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonDropDownSeparatorColorProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonMainButtonVerticalContentAlignmentProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonMainButtonHorizontalContentAlignmentProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonMainButtonBackGroundProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonToggleButtonBackGroundProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonToggleButtonVisibilityProperty;
        public static readonly DependencyProperty weldaVoMainButtonIsPressedProperty;
        public static readonly DependencyProperty weldaVoMainButtonIsMouseOverProperty;
        public static readonly DependencyProperty weldaVoToggleButtonIsPressedProperty;
        public static readonly DependencyProperty weldaVoToggleButtonIsMouseOverProperty;
        public static readonly DependencyProperty weldaVoToggleButtonContentProperty;
        public static readonly DependencyProperty weldaVoToggleButtonContentColorProperty;
        public static readonly DependencyProperty weldaVoPopupBackGroundProperty;
        public static readonly DependencyProperty weldaVoPopupIsOpenProperty;
        public static readonly DependencyProperty weldaVoPopupPlacementTargetProperty;
        public static readonly DependencyProperty weldaVoPopupHorizontalOffsetProperty;
        public static readonly DependencyProperty weldaVoPopupVerticalOffsetProperty;
        public static readonly DependencyProperty weldaVoButtonContentProperty;
        public static readonly DependencyProperty weldaVoHasErrorProperty;
        public static readonly DependencyProperty weldaVoErrorTextProperty;
        public static readonly DependencyProperty weldaVoHasErrorColorProperty;
        public static readonly DependencyProperty weldaVoHasErrorBackgroundColorProperty;
        public static readonly DependencyProperty weldaVoNoRecordsMessageProperty;
        public static readonly DependencyProperty weldaVoMaxDropDownHeightProperty;
        public static readonly DependencyProperty weldaVoPopupSeparatorColorProperty;
        public static readonly DependencyProperty weldaVoButtonCanSelectMultipleProperty;
        public static readonly DependencyProperty weldaVoSelectAllTextProperty;
        public static readonly DependencyProperty weldaVoSelectAllForegroundProperty;
        public static readonly DependencyProperty weldaVoSelectAllMarginProperty;
        public static readonly DependencyProperty weldaVoSelectAllMouseOverForegroundProperty;
        public static readonly DependencyProperty weldaVoHoverItemBackGroundProperty;
        public static readonly DependencyProperty weldaVoSelectedItemBackGroundProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonMainButtonForegroundProperty;
        public static readonly DependencyProperty weldaVoItemBackgroundProperty;
        public static readonly DependencyProperty weldaVoSelectedAutomationHelpTextProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonMainButtonMinWidthProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonMainButtonPaddingProperty;
        public static readonly DependencyProperty weldaVoDropDownButtonToggleButtonWidthProperty;
        #endregion

        #region Private members
        /// <summary>
        /// Template part. A press inside it while open closes the list, and focus that lands on the
        /// control itself is forwarded to it.
        /// </summary>
        private Button _weldaVoDropDownMainButton;
        /// <summary>
        /// Template part. When capture is lost by an element inside it, such as a scroll bar, the
        /// list is kept open.
        /// </summary>
        private ScrollViewer _itemsContainerScrollViewer;
        /// <summary>
        /// Template part. When capture is lost inside it, the mouse is captured again; in
        /// multi-select mode keyboard Up and Down can also move focus onto it.
        /// </summary>
        private ToggleButton _selectAllToggleButton;
        private ToggleButton _dropDownToggleButton;
        /// <summary>
        /// Template part whose Opened and Closed events drive highlight seeding and the
        /// popup-closed routed event.
        /// </summary>
        private Popup _weldaVoPopup;
        /// <summary>
        /// Index of the item last focused by keyboard or hover, or -1 for none. It is reset to -1
        /// on every close, and the popup's Opened handler seeds it from SelectedIndex when it is
        /// still -1.
        /// </summary>
        private int _highlightedRecordIndex = -1;
        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per type, before any instance exists, so all dependency properties and routed
        /// events are registered before the first use.
        /// </summary>
        static weldaVoDropDownButton()
        {
            weldaVoIsDropDownOpenProperty = DependencyProperty.Register("weldaVoIsDropDownOpen", typeof(bool), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(false));
            weldaVoDropDownButtonBorderRadiusProperty = DependencyProperty.Register("weldaVoDropDownButtonBorderRadius", typeof(CornerRadius), typeof(weldaVoDropDownButton), new PropertyMetadata(new CornerRadius(0.0)));
            weldaVoDropDownButtonLabelProperty = DependencyProperty.Register("weldaVoDropDownButtonLabel", typeof(string), typeof(weldaVoDropDownButton), new PropertyMetadata(string.Empty));
            weldaVoPopupPlacementProperty = DependencyProperty.Register("weldaVoPopupPlacement", typeof(PlacementMode), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(PlacementMode.Bottom));
            weldaVoPopupAnimationProperty = DependencyProperty.Register("weldaVoPopupAnimation", typeof(PopupAnimation), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(PopupAnimation.Slide));
            // Brush defaults created here are single objects held in the metadata, so every
            // instance that keeps the default refers to the same brush.
            weldaVoPopupBorderColorProperty = DependencyProperty.Register("weldaVoPopupBorderColor", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ActiveBorder)));
            weldaVoPopupBorderThicknessProperty = DependencyProperty.Register("weldaVoPopupBorderThickness", typeof(Thickness), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new Thickness(0)));
            weldaVoPopupRadiusProperty = DependencyProperty.Register("weldaVoPopupRadius", typeof(CornerRadius), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(Border.CornerRadiusProperty.DefaultMetadata.DefaultValue));
            weldaVoDropDownButtonDropDownSeparatorVisibilityProperty = DependencyProperty.Register("weldaVoDropDownButtonDropDownSeparatorVisibility", typeof(Visibility), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(Visibility.Visible));
            weldaVoDropDownButtonDropDownSeparatorColorProperty = DependencyProperty.Register("weldaVoDropDownButtonDropDownSeparatorColor", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ActiveBorder)));
            weldaVoDropDownButtonMainButtonVerticalContentAlignmentProperty = DependencyProperty.Register("weldaVoDropDownButtonMainButtonVerticalContentAlignment", typeof(VerticalAlignment), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(VerticalAlignment.Top));
            weldaVoDropDownButtonMainButtonHorizontalContentAlignmentProperty = DependencyProperty.Register("weldaVoDropDownButtonMainButtonHorizontalContentAlignment", typeof(HorizontalAlignment), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(HorizontalAlignment.Left));
            weldaVoDropDownButtonMainButtonBackGroundProperty = DependencyProperty.Register("weldaVoDropDownButtonMainButtonBackGround", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ActiveBorder)));
            weldaVoDropDownButtonToggleButtonBackGroundProperty = DependencyProperty.Register("weldaVoDropDownButtonToggleButtonBackGround", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.Transparent)));
            weldaVoDropDownButtonToggleButtonVisibilityProperty = DependencyProperty.Register("weldaVoDropDownButtonToggleButtonVisibility", typeof(Visibility), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(Visibility.Visible));
            weldaVoMainButtonIsPressedProperty = DependencyProperty.Register("weldaVoMainButtonIsPressed", typeof(bool), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(false));
            weldaVoMainButtonIsMouseOverProperty = DependencyProperty.Register("weldaVoMainButtonIsMouseOver", typeof(bool), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(false));
            weldaVoToggleButtonIsPressedProperty = DependencyProperty.Register("weldaVoToggleButtonIsPressed", typeof(bool), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(false));
            weldaVoToggleButtonIsMouseOverProperty = DependencyProperty.Register("weldaVoToggleButtonIsMouseOver", typeof(bool), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(false));
            weldaVoToggleButtonContentProperty = DependencyProperty.Register("weldaVoToggleButtonContent", typeof(object), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(null));
            weldaVoToggleButtonContentColorProperty = DependencyProperty.Register("weldaVoToggleButtonContentColor", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ControlText)));
            weldaVoPopupBackGroundProperty = DependencyProperty.Register("weldaVoPopupBackGround", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.WindowClient)));
            weldaVoPopupIsOpenProperty = DependencyProperty.Register("weldaVoPopupIsOpen", typeof(bool), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(false));
            weldaVoPopupPlacementTargetProperty = DependencyProperty.Register("weldaVoPopupPlacementTarget", typeof(UIElement), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(null));
            weldaVoPopupHorizontalOffsetProperty = DependencyProperty.Register("weldaVoPopupHorizontalOffset", typeof(double), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(0.0));
            weldaVoPopupVerticalOffsetProperty = DependencyProperty.Register("weldaVoPopupVerticalOffset", typeof(double), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(0.0));
            weldaVoButtonContentProperty = DependencyProperty.Register("weldaVoButtonContent", typeof(object), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(null));
            weldaVoHasErrorProperty = DependencyProperty.Register("weldaVoHasError", typeof(bool), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(false));
            weldaVoErrorTextProperty = DependencyProperty.Register("weldaVoErrorText", typeof(string), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(string.Empty));
            weldaVoHasErrorColorProperty = DependencyProperty.Register("weldaVoHasErrorColor", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.CriticalText)));
            weldaVoHasErrorBackgroundColorProperty = DependencyProperty.Register("weldaVoHasErrorBackgroundColor", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.Transparent)));
            weldaVoNoRecordsMessageProperty = DependencyProperty.Register("weldaVoNoRecordsMessage", typeof(string), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(string.Empty));
            weldaVoMaxDropDownHeightProperty = DependencyProperty.Register("weldaVoMaxDropDownHeight", typeof(double), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(150.0));
            weldaVoPopupSeparatorColorProperty = DependencyProperty.Register("weldaVoPopupSeparatorColor", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.StrongDefault)));
            weldaVoButtonCanSelectMultipleProperty = DependencyProperty.Register("weldaVoButtonCanSelectMultiple", typeof(bool), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(false));
            weldaVoSelectAllTextProperty = DependencyProperty.Register("weldaVoSelectAllText", typeof(string), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(string.Empty));
            weldaVoSelectAllForegroundProperty = DependencyProperty.Register("weldaVoSelectAllForeground", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ControlText)));
            // Margin default of left 5, top 5, right 0 and bottom 0.
            weldaVoSelectAllMarginProperty = DependencyProperty.Register("weldaVoSelectAllMargin", typeof(Thickness), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new Thickness(5, 5, 0, 0)));
            weldaVoSelectAllMouseOverForegroundProperty = DependencyProperty.Register("weldaVoSelectAllMouseOverForeground", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ControlText)));
            weldaVoHoverItemBackGroundProperty = DependencyProperty.Register("weldaVoHoverItemBackGround", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ActiveBorder)));
            weldaVoSelectedItemBackGroundProperty = DependencyProperty.Register("weldaVoSelectedItemBackGround", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ActiveBorder)));
            weldaVoDropDownButtonMainButtonForegroundProperty = DependencyProperty.Register("weldaVoDropDownButtonMainButtonForeground", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.ControlText)));
            weldaVoItemBackgroundProperty = DependencyProperty.Register("weldaVoItemBackground", typeof(Brush), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new SolidColorBrush(Themes.MediaConverter.WindowClient)));
            weldaVoSelectedAutomationHelpTextProperty = DependencyProperty.Register("weldaVoSelectedAutomationHelpText", typeof(string), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata("Selected"));
            weldaVoDropDownButtonMainButtonMinWidthProperty = DependencyProperty.Register("weldaVoDropDownButtonMainButtonMinWidth", typeof(double), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(0.0));
            weldaVoDropDownButtonMainButtonPaddingProperty = DependencyProperty.Register("weldaVoDropDownButtonMainButtonPadding", typeof(Thickness), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(new Thickness(0)));
            // The default is 35.0 device-independent pixels.
            weldaVoDropDownButtonToggleButtonWidthProperty = DependencyProperty.Register("weldaVoDropDownButtonToggleButtonWidth", typeof(double), typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(35.0));

            // Bubble routing lets a parent element handle these events for any
            // weldaVoDropDownButton below it.
            weldaVoDropDownButtonClickedEvent = EventManager.RegisterRoutedEvent("weldaVoDropDownButtonClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoDropDownButton));
            weldaVoDropDownPopupClosedEvent = EventManager.RegisterRoutedEvent("weldaVoDropDownPopupClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoDropDownButton));

            // Tells WPF to look up the default style keyed by this type instead of inheriting
            // MultiSelector's style, so the named template parts come from that style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoDropDownButton), new FrameworkPropertyMetadata(typeof(weldaVoDropDownButton)));
        }

        /// <summary>
        /// Only Loaded and Unloaded are attached here; the input and template-part handlers are
        /// attached in OnApplyTemplate and reattached in OnLoaded.
        /// </summary>
        public weldaVoDropDownButton()
        {
            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Re-raises the inner Button's Click as this control's own routed event, with this control
        /// as the source.
        /// </summary>
        private void OnweldaVoDropDownButtonClicked(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(weldaVoDropDownButtonClickedEvent, this));
        }

        /// <summary>
        /// Marks every wheel event that bubbles up to this control as handled, so ancestors such as
        /// an outer ScrollViewer do not also scroll. Elements below the control still see the event
        /// first.
        /// </summary>
        private void OnweldaVoDropDownButton_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Turns the popup's plain Closed event into a routed event that can bubble to parents.
        /// </summary>
        private void OnweldaVoPopup_Closed(object sender, EventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(weldaVoDropDownPopupClosedEvent, this));
        }

        /// <summary>
        /// Runs in the tunnelling phase, before the main button itself sees the press. A press
        /// inside the main button while the list is open closes it; the event is not marked
        /// handled, so the button still processes the press.
        /// </summary>
        private void OnweldaVoDropDownButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            weldaVoDropDownButton sourceControl = (weldaVoDropDownButton)sender;
            Visual visualHit = e.OriginalSource as Visual;
            Visual source = _weldaVoDropDownMainButton;

            // Only presses whose original source lies within the main button are acted on; presses
            // elsewhere pass through unchanged.
            if (visualHit != null && source.IsAncestorOf(visualHit))
            {
                if (sourceControl.weldaVoIsDropDownOpen)
                {
                    CloseDropDown();
                    return;
                }

                // When the list is closed, a press on the main button gives focus to the control
                // if it does not already have it inside, and GotFocus then forwards that focus to
                // the main button.
                if (!sourceControl.IsKeyboardFocusWithin)
                {
                    sourceControl.Focus();
                }
            }
        }

        /// <summary>
        /// When focus lands on the control itself, for example from Focus() in
        /// OnIsDropDownOpenChanged, it is moved on to the main button. Focus events that bubble up
        /// from children are ignored, because their OriginalSource is the child.
        /// </summary>
        private void OnweldaVoDropDownButton_GotFocus(object sender, RoutedEventArgs e)
        {
            weldaVoDropDownButton weldavoDropDownButton = (weldaVoDropDownButton)sender;

            if (!e.Handled && _weldaVoDropDownMainButton != null && e.OriginalSource == weldavoDropDownButton)
            {
                _weldaVoDropDownMainButton.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Decides, whenever capture is lost anywhere in the subtree, whether the list stays open.
        /// If this control holds capture again by now, nothing happens.
        /// </summary>
        private void OnweldaVoDropDownButton_LostMouseCapture(object sender, MouseEventArgs e)
        {
            weldaVoDropDownButton weldavoDropDownButton = (weldaVoDropDownButton)sender;

            if (Mouse.Captured == weldavoDropDownButton)
            {
                return;
            }

            // The control's own capture was lost. If nothing holds capture now, for example
            // because another window took the mouse, the list closes; if a child took capture, the
            // list stays open.
            if (e.OriginalSource == weldavoDropDownButton)
            {
                if (Mouse.Captured == null)
                {
                    CloseDropDown();
                    return;
                }
            }
            else
            {
                // A child lost capture. Children of the item ScrollViewer, such as a dragged
                // scroll bar thumb, leave the list open.
                if (_itemsContainerScrollViewer != null)
                {
                    Visual visualHit = e.OriginalSource as Visual;
                    Visual source = _itemsContainerScrollViewer;

                    if (visualHit.IsDescendantOf(source))
                    {
                        return;
                    }
                }

                // When the select-all button releases capture after a click, capture is taken back
                // so that a later press outside is still routed to this control and can close the
                // list.
                if (_selectAllToggleButton != null)
                {
                    Visual visualHit = e.OriginalSource as Visual;
                    Visual source = _selectAllToggleButton;

                    if (visualHit.IsDescendantOf(source))
                    {
                        ReMouseCaputre();
                        return;
                    }
                }

                // Capture was lost by any other child, so the list is closed.
                CloseDropDown();
            }
        }

        /// <summary>
        /// Bubbling MouseDown that reached this control. It is always marked handled, so ancestors
        /// do not act on it.
        /// </summary>
        private void OnweldaVoDropDownButton_MouseDown(object sender, MouseButtonEventArgs e)
        {

            weldaVoDropDownButton weldavoDropDownButton = (weldaVoDropDownButton)sender;

            if (!weldavoDropDownButton.IsKeyboardFocusWithin)
            {
                weldavoDropDownButton.Focus();
            }

            e.Handled = true;

            // With subtree capture, a press outside the control's subtree is reported with the
            // capturing control as the original source, so this branch closes the list on a click
            // outside it.
            if (Mouse.Captured == weldavoDropDownButton && e.OriginalSource == weldavoDropDownButton)
            {
                weldavoDropDownButton.CloseDropDown();
            }
        }

        /// <summary>
        /// Fires when this element's own keyboard focus changes. It closes the list once focus is
        /// no longer anywhere within the control, whatever the mouse capture state.
        /// </summary>
        private void OnweldaVoDropDownButton_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (weldaVoIsDropDownOpen && !IsKeyboardFocusWithin)
            {
                CloseDropDown();
            }
        }

        /// <summary>
        /// Runs when focus enters or leaves the subtree. Unlike the handler above, it closes only
        /// when the control also has neither focus itself nor mouse capture, so focus moving
        /// elsewhere while capture is held does not close the list here.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            if (weldaVoIsDropDownOpen && !IsKeyboardFocusWithin && !IsFocused && !IsMouseCaptured)
            {
                weldaVoIsDropDownOpen = false;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Disabling the control while the list is open closes it.
            if (e.Property == UIElement.IsEnabledProperty && !IsEnabled && weldaVoIsDropDownOpen)
            {
                weldaVoIsDropDownOpen = false;
            }

            // The match is by property name rather than by the static field, so renaming the
            // registered name "weldaVoIsDropDownOpen" without changing this string stops the open
            // and close handling.
            if (e.Property.Name == "weldaVoIsDropDownOpen")
            {
                OnIsDropDownOpenChanged(e);
            }
        }

        /// <summary>
        /// Runs in the tunnelling phase before the base class and before the focused item or button
        /// sees the key. Any key marked handled here does not arrive at them as KeyDown.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            KeyPressedHandler(e);
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Scrolls the selected item (or item 0 when nothing is selected) into view and focuses the
        /// highlighted item. Keyboard paths call FocusDropDownItem before the popup is open, when
        /// the container may not yet exist; this second call focuses it once the popup has opened.
        /// </summary>
        private void OnweldaVoPopup_Opened(object sender, EventArgs e)
        {
            BringItemContainerToView();

            // Keeps an index already set by the keyboard, such as End. Otherwise it seeds from the
            // selection: with SelectedIndex 3 the highlight becomes 3 and item 3 is focused; with
            // no selection it stays -1 and no item gets focus.
            if (_highlightedRecordIndex < 0)
            {
                _highlightedRecordIndex = SelectedIndex;
            }

            FocusDropDownItem(_highlightedRecordIndex);
        }

        /// <summary>
        /// A null IsChecked, which a three-state toggle can produce, is treated like unchecked and
        /// clears the selection. MultiSelector.SelectAll requires CanSelectMultipleItems to be
        /// true.
        /// </summary>
        private void OnweldaVoSelectAllToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton toggleButton = (ToggleButton)sender;

            if (toggleButton.IsChecked != null && toggleButton.IsChecked.Value)
            {
                SelectAll();
            }
            else
            {
                UnselectAll();
            }
        }

        /// <summary>
        /// The peer is created only when an automation client listens for one of the four selection
        /// events, so selection changes cost nothing extra when no client is attached.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (AutomationPeer.ListenerExists(AutomationEvents.SelectionPatternOnInvalidated) ||
            AutomationPeer.ListenerExists(AutomationEvents.SelectionItemPatternOnElementSelected) ||
            AutomationPeer.ListenerExists(AutomationEvents.SelectionItemPatternOnElementAddedToSelection) ||
            AutomationPeer.ListenerExists(AutomationEvents.SelectionItemPatternOnElementRemovedFromSelection))
            {
                // CreatePeerForElement returns the peer from OnCreateAutomationPeer, which is a
                // WeldavoDropDownButtonAutomationPeer; the null check covers any other result.
                var peer = UIElementAutomationPeer.CreatePeerForElement(this) as WeldavoDropDownButtonAutomationPeer;
                if (peer != null)
                {
                    peer.RaiseSelectionEvents(e);
                }
            }
        }


        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Copies the mode again because a value set through XAML or a binding bypasses the CLR
            // setter that mirrors it.
            if (CanSelectMultipleItems != weldaVoButtonCanSelectMultiple)
            {
                CanSelectMultipleItems = weldaVoButtonCanSelectMultiple;
            }

            // These handlers are attached on the control itself; OnUnloaded removes the same set
            // and OnLoaded adds it back.
            MouseWheel += OnweldaVoDropDownButton_MouseWheel;
            PreviewMouseDown += OnweldaVoDropDownButton_PreviewMouseDown;
            GotFocus += OnweldaVoDropDownButton_GotFocus;
            LostMouseCapture += OnweldaVoDropDownButton_LostMouseCapture;
            MouseDown += OnweldaVoDropDownButton_MouseDown;
            IsKeyboardFocusedChanged += OnweldaVoDropDownButton_IsKeyboardFocusedChanged;

            // Each FindName returns null when the template lacks a part of that name or type; the
            // handler attachments below check for null first.
            _weldaVoDropDownMainButton = Template.FindName("weldaVoDropDownMainButton", this) as Button;

            _itemsContainerScrollViewer = Template.FindName("ItemsContainerScrollViewer", this) as ScrollViewer;

            _weldaVoPopup = Template.FindName("weldaVoDropDownButtonPopUp", this) as Popup;

            _selectAllToggleButton = Template.FindName("SelectAllToggleButton", this) as ToggleButton;

            _dropDownToggleButton = Template.FindName("weldaVoDropDownButtonToggleButton", this) as ToggleButton;

            if (_weldaVoDropDownMainButton != null)
            {
                _weldaVoDropDownMainButton.Click += OnweldaVoDropDownButtonClicked;
            }

            if (_weldaVoPopup != null)
            {
                _weldaVoPopup.Opened += OnweldaVoPopup_Opened;
                _weldaVoPopup.Closed += OnweldaVoPopup_Closed;
            }

            if (_selectAllToggleButton != null)
            {
                _selectAllToggleButton.Click += OnweldaVoSelectAllToggleButton_Click;
            }
        }

        /// <summary>
        /// Items must be wrapped in weldaVoComboBoxItem; the container casts in FocusDropDownItem,
        /// GetItemContainer and BringItemContainerToView return early for any other type.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container is a weldaVoComboBoxItem, and the Notify methods below are
            // called with such containers.
            return new weldaVoComboBoxItem();
        }

        #endregion

        #region Events

        /// <summary>
        /// Public way to close the list, also used by the mouse, focus and keyboard handlers.
        /// Closing works only through the property, whose change handler releases capture and
        /// resets the highlight.
        /// </summary>
        public void CloseDropDown()
        {
            if (weldaVoIsDropDownOpen)
            {
                weldaVoIsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Opens by setting the property. Capture, focus and the popup's Opened handling follow
        /// from that change.
        /// </summary>
        private void OpenDropDown()
        {
            if (!weldaVoIsDropDownOpen)
            {
                weldaVoIsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Reacts to both directions of the open state. It is reached only through
        /// OnPropertyChanged's name match.
        /// </summary>
        private void OnIsDropDownOpenChanged(DependencyPropertyChangedEventArgs e)
        {
            // FromElement returns only an existing peer and does not create one, so the
            // expand/collapse event is raised only after a peer has been made.
            WeldavoDropDownButtonAutomationPeer automationPeer = UIElementAutomationPeer.FromElement(this) as WeldavoDropDownButtonAutomationPeer;
            if (automationPeer != null)
            {
                automationPeer.RaiseExpandCollapseAutomationEvent((bool)e.OldValue, (bool)e.NewValue);
            }

            // Compares against a boxed true, so any new value other than true, including null,
            // takes the closing branch.
            if (true.Equals(e.NewValue))
            {
                // Subtree capture routes mouse input outside the control to this control, which
                // MouseDown and LostMouseCapture use to detect clicks outside. Focus() then lands
                // on the control and GotFocus forwards it to the main button.
                Mouse.Capture(this, CaptureMode.SubTree);
                Focus();
            }
            else
            {
                // Clearing the highlight makes the next Up or Down start again from SelectedIndex
                // or the select-all button.
                _highlightedRecordIndex = -1;

                // If focus is still on an item inside the closed popup, it is pulled back to the
                // control, and GotFocus forwards it to the main button. Focus already on the main
                // button is left alone.
                if (IsKeyboardFocusWithin && _weldaVoDropDownMainButton != null && !_weldaVoDropDownMainButton.IsKeyboardFocusWithin)
                {
                    Focus();
                }

                // Capture is released only if this control still holds it, so capture taken
                // meanwhile by another element is not cleared.
                if (Mouse.Captured == this)
                {
                    Mouse.Capture(null);
                }
            }
        }

        internal void NotifyweldaVoDropDownButtonItemMouseDown(weldaVoComboBoxItem weldavoComboBoxItem)
        {

        }

        /// <summary>
        /// Called by an item container on mouse up. Single mode replaces the selection and then
        /// always closes; multi mode toggles the clicked item and leaves the list open.
        /// </summary>
        internal void NotifyweldaVoDropDownButtonItemMouseUp(weldaVoComboBoxItem weldavoComboBoxItem)
        {
            object item = ItemContainerGenerator.ItemFromContainer(weldavoComboBoxItem);

            // Skips the change while a SelectedItems batch is already open, because MultiSelector
            // does not allow BeginUpdateSelectedItems to be called while one is in progress.
            if (item != null && !IsUpdatingSelectedItems)
            {
                if (!weldaVoButtonCanSelectMultiple)
                {
                    SetSingleSelectedItem(item);
                }
                else
                {
                    SetMultiSelectedItem(item, weldavoComboBoxItem);
                }
            }

            if (!weldaVoButtonCanSelectMultiple)
            {
                CloseDropDown();
            }
        }

        /// <summary>
        /// The Begin/End pair applies the change as one batch, so SelectionChanged is raised once
        /// when EndUpdateSelectedItems commits. The highlight then follows the resulting
        /// SelectedIndex.
        /// </summary>
        private void SetSingleSelectedItem(object obj)
        {
            BeginUpdateSelectedItems();
            SelectedItems.Add(obj);
            EndUpdateSelectedItems();
            _highlightedRecordIndex = SelectedIndex;

        }

        /// <summary>
        /// Toggles membership by the container's current IsSelected. SelectedIndex is the first
        /// item in the selection, so the highlight can move away from the clicked row: with items 1
        /// then 4 selected, clicking item 1 leaves only 4, and the highlight becomes 4.
        /// </summary>
        private void SetMultiSelectedItem(object obj, weldaVoComboBoxItem weldavoComboBoxItem)
        {
            if (weldavoComboBoxItem == null)
            {
                return;
            }

            BeginUpdateSelectedItems();
            if (weldavoComboBoxItem.IsSelected)
            {
                SelectedItems.Remove(obj);
            }
            else
            {
                SelectedItems.Add(obj);
            }

            EndUpdateSelectedItems();
            _highlightedRecordIndex = SelectedIndex;
        }

        /// <summary>
        /// Hovering an item while the list is open and captured moves keyboard focus and the
        /// highlight to it, so Up, Down and Return continue from the hovered row. Items that
        /// already have focus inside them are skipped.
        /// </summary>
        internal void NotifyweldaVoDropDownButtonItemEnter(weldaVoComboBoxItem weldavoComboBoxItem)
        {
            if (weldaVoIsDropDownOpen && Mouse.Captured == this && !weldavoComboBoxItem.IsKeyboardFocusWithin)
            {
                _highlightedRecordIndex = ItemContainerGenerator.IndexFromContainer(weldavoComboBoxItem);
                weldavoComboBoxItem.Focus();
            }
        }
        #endregion

        #region keyboard
        /// <summary>
        /// Dispatches the keys the control handles; all other keys pass through untouched.
        /// </summary>
        private void KeyPressedHandler(KeyEventArgs keyEventArgs)
        {
            if (keyEventArgs == null)
            {
                return;
            }

            Key key = keyEventArgs.Key;
            // While Alt is held WPF reports Key.System and puts the real key in SystemKey, so
            // Alt+Down is handled the same way as Down.
            if (key == Key.System)
            {
                key = keyEventArgs.SystemKey;
            }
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
                    OpenDropDownAndFocusItem(keyEventArgs, 0);
                    break;

                case Key.End:
                    // With no items this is -1, but OpenDropDownAndFocusItem returns on an empty
                    // list before using it.
                    OpenDropDownAndFocusItem(keyEventArgs, Items.Count - 1);
                    break;

                case Key.Tab:
                    KeyboardPressedTab(keyEventArgs);
                    break;
            }
        }

        /// <summary>
        /// Returns true when the key press was spent on the select-all button. It is false in
        /// single mode or when the template has no select-all part.
        /// </summary>
        private bool SelectAllGetsFocus(Key key)
        {
            if (!weldaVoButtonCanSelectMultiple || _selectAllToggleButton == null)
            {
                return false;
            }

            // Already on select-all: Up stays there, returning true, since it sits above the first
            // item; Down returns false, so the caller moves into the items.
            if (_selectAllToggleButton.IsKeyboardFocusWithin)
            {
                return key == Key.Up;
            }

            // Otherwise the list is opened and select-all takes focus before any item.
            OpenDropDown();
            _selectAllToggleButton.Focus();
            return true;
        }

        /// <summary>
        /// Moves the highlight up by one, opening the list if needed. In single mode the first Up
        /// goes to the current selection rather than the row above it: with SelectedIndex 2 and no
        /// highlight, item 2 is focused.
        /// </summary>
        private void KeyboardPressedUp(KeyEventArgs keyEventArgs)
        {
            keyEventArgs.Handled = true;

            if (Items.Count <= 0 || weldaVoDropDownButtonToggleButtonVisibility != Visibility.Visible)
            {
                _highlightedRecordIndex = -1;
                return;
            }

            // With no highlight, multi mode first sends focus to select-all; when it already has
            // focus, Up stays there.
            if (_highlightedRecordIndex < 0)
            {
                if (SelectAllGetsFocus(keyEventArgs.Key))
                {
                    return;
                }

                _highlightedRecordIndex = SelectedIndex;
            }
            else
            {
                _highlightedRecordIndex--;
            }

            // Moving up past item 0 goes to select-all in multi mode and resets the highlight to
            // -1; in single mode it stays on item 0. Example: highlight 0, Up gives -1, which
            // becomes 0 in single mode.
            if (_highlightedRecordIndex < 0)
            {
                if (SelectAllGetsFocus(keyEventArgs.Key))
                {
                    _highlightedRecordIndex = -1;
                    return;
                }

                _highlightedRecordIndex = 0;
            }

            OpenDropDown();
            FocusDropDownItem(_highlightedRecordIndex);
        }

        /// <summary>
        /// Moves the highlight down by one, clamped to the list. Example with 5 items: highlight 4,
        /// Down gives 5, which is clamped back to 4; no highlight and no selection gives -1, which
        /// becomes 0.
        /// </summary>
        private void KeyboardPressedDown(KeyEventArgs keyEventArgs)
        {
            keyEventArgs.Handled = true;

            if (Items.Count <= 0 || weldaVoDropDownButtonToggleButtonVisibility != Visibility.Visible)
            {
                _highlightedRecordIndex = -1;
                return;
            }

            // In multi mode, the first Down focuses select-all; the next Down, made while
            // select-all has focus, starts from SelectedIndex.
            if (_highlightedRecordIndex < 0)
            {
                if (SelectAllGetsFocus(keyEventArgs.Key))
                {
                    return;
                }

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

        private void KeyboardPressedEscape(KeyEventArgs keyEventArgs)
        {
            keyEventArgs.Handled = true;
            CloseDropDown();
        }

        /// <summary>
        /// Return acts on the highlighted item only while the list is open. When the main button or
        /// select-all has focus instead, the key is left unhandled so that element can react to it.
        /// </summary>
        private void KeyboardPressedReturn(KeyEventArgs keyEventArgs)
        {
            keyEventArgs.Handled = true;

            if (weldaVoIsDropDownOpen && _highlightedRecordIndex >= 0)
            {
                if (!weldaVoButtonCanSelectMultiple)
                {
                    KeyboardPressedReturnSingleSelect();
                }
                else
                {
                    KeyboardPressedReturnMultiSelect();
                }
            }
            else if (_weldaVoDropDownMainButton.IsKeyboardFocusWithin || _selectAllToggleButton.IsKeyboardFocusWithin)
            {
                keyEventArgs.Handled = false;
            }
        }

        /// <summary>
        /// Commits the highlighted row as the single selection and closes, matching a mouse click
        /// in single mode.
        /// </summary>
        private void KeyboardPressedReturnSingleSelect()
        {
            SelectedIndex = _highlightedRecordIndex;
            CloseDropDown();
        }

        /// <summary>
        /// Toggles the highlighted item and keeps the list open. It returns without change when the
        /// container is not generated or a selection batch is already in progress.
        /// </summary>
        private void KeyboardPressedReturnMultiSelect()
        {
            weldaVoComboBoxItem itemHit = GetItemContainer(_highlightedRecordIndex);
            object obj = itemHit == null ? null : ItemContainerGenerator.ItemFromContainer(itemHit);

            if (itemHit == null || obj == null || IsUpdatingSelectedItems)
            {
                return;
            }

            BeginUpdateSelectedItems();
            if (itemHit.IsSelected)
            {
                SelectedItems.Remove(obj);
            }
            else
            {
                SelectedItems.Add(obj);
            }

            EndUpdateSelectedItems();

            // This causes the GotFocus/LostFocus procedure to determine the currently selected item to show. Else it shows the firstitem in the list instead of the highlichted item.
            if (SelectedIndex < 0)
            {
                SelectedIndex = _highlightedRecordIndex;
            }
        }

        /// <summary>
        /// Shared by Home (index 0) and End (last index): it sets the highlight directly, opens the
        /// list and focuses that item.
        /// </summary>
        private void OpenDropDownAndFocusItem(KeyEventArgs keyEventArgs, int index)
        {
            keyEventArgs.Handled = true;

            if (Items.Count <= 0 || weldaVoDropDownButtonToggleButtonVisibility != Visibility.Visible)
            {
                _highlightedRecordIndex = -1;
                return;
            }

            _highlightedRecordIndex = index;
            OpenDropDown();
            FocusDropDownItem(_highlightedRecordIndex);
        }

        /// <summary>
        /// Tab closes the list first and then moves focus itself. Shift+Tab is then marked handled;
        /// plain Tab is left unhandled, so the framework's own Tab processing still runs
        /// afterwards.
        /// </summary>
        private void KeyboardPressedTab(KeyEventArgs keyEventArgs)
        {
            CloseDropDown();

            bool isBackward = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
            FocusNavigationDirection direction = isBackward ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;

            MoveFocus(new TraversalRequest(direction));
            keyEventArgs.Handled = isBackward;
        }

        /// <summary>
        /// Returns silently for an out-of-range index or when no weldaVoComboBoxItem container
        /// exists yet for that index, for example before the popup has opened.
        /// </summary>
        private void FocusDropDownItem(int itemIndex)
        {
            if (Items == null || Items.Count <= 0 || itemIndex < 0 || itemIndex >= Items.Count)
            {
                return;
            }

            if (!(ItemContainerGenerator?.ContainerFromIndex(itemIndex) is weldaVoComboBoxItem itemContainer))
            {
                return;
            }

            itemContainer.Focus();
        }

        #endregion

        #region Utilities
        /// <summary>
        /// Scrolls the selected item, or item 0 when nothing is selected, into view; it does
        /// nothing if that container has not been generated.
        /// </summary>
        private void BringItemContainerToView()
        {
            if (ItemContainerGenerator == null)
            {
                return;
            }

            int selectedIndex = SelectedIndex < 0 ? 0 : SelectedIndex;
            if (!(ItemContainerGenerator?.ContainerFromIndex(selectedIndex) is weldaVoComboBoxItem itemContainer))
            {
                return;
            }

            itemContainer.BringIntoView();
        }

        /// <summary>
        /// Returns the generated container for index, or null when the index is out of range or the
        /// container is missing or of another type.
        /// </summary>
        private weldaVoComboBoxItem GetItemContainer(int index)
        {
            if (ItemContainerGenerator == null || index < 0 || index >= Items.Count)
            {
                return null;
            }

            if (!(ItemContainerGenerator?.ContainerFromIndex(index) is weldaVoComboBoxItem itemHit))
            {
                return null;
            }
            return itemHit;
        }

        /// <summary>
        /// Retakes subtree capture only when no element holds it, so capture owned by another
        /// element is never taken over.
        /// </summary>
        private void ReMouseCaputre()
        {
            if (Mouse.Captured == null)
            {
                Mouse.Capture(this, CaptureMode.SubTree);
            }
        }
        #endregion
        /// <summary>
        /// This undoes the subscriptions from OnApplyTemplate. It also removes itself from
        /// Unloaded, and the constructor and OnLoaded add it.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            MouseWheel -= OnweldaVoDropDownButton_MouseWheel;
            PreviewMouseDown -= OnweldaVoDropDownButton_PreviewMouseDown;
            GotFocus -= OnweldaVoDropDownButton_GotFocus;
            LostMouseCapture -= OnweldaVoDropDownButton_LostMouseCapture;
            MouseDown -= OnweldaVoDropDownButton_MouseDown;
            IsKeyboardFocusedChanged -= OnweldaVoDropDownButton_IsKeyboardFocusedChanged;

            if (_weldaVoDropDownMainButton != null)
            {
                _weldaVoDropDownMainButton.Click -= OnweldaVoDropDownButtonClicked;
            }

            if (_weldaVoPopup != null)
            {
                _weldaVoPopup.Opened -= OnweldaVoPopup_Opened;
                _weldaVoPopup.Closed -= OnweldaVoPopup_Closed;
            }

            if (_selectAllToggleButton != null)
            {
                _selectAllToggleButton.Click -= OnweldaVoSelectAllToggleButton_Click;
            }

            Unloaded -= OnUnloaded;
        }

        /// <summary>
        /// Attaches the handlers again when the control is loaded after being unloaded. Any
        /// existing subscriptions are removed first so each handler is attached once. Before the
        /// template is applied (a control loaded while collapsed), OnApplyTemplate attaches them.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // No visual children means the template has not been applied yet, and OnApplyTemplate
            // will attach the handlers.
            if (VisualTreeHelper.GetChildrenCount(this) == 0)
            {
                return;
            }

            // Detaches everything first, including this Unloaded handler. On the first load after
            // OnApplyTemplate, each handler therefore ends up attached once and not twice.
            OnUnloaded(this, e);

            MouseWheel += OnweldaVoDropDownButton_MouseWheel;
            PreviewMouseDown += OnweldaVoDropDownButton_PreviewMouseDown;
            GotFocus += OnweldaVoDropDownButton_GotFocus;
            LostMouseCapture += OnweldaVoDropDownButton_LostMouseCapture;
            MouseDown += OnweldaVoDropDownButton_MouseDown;
            IsKeyboardFocusedChanged += OnweldaVoDropDownButton_IsKeyboardFocusedChanged;

            if (_weldaVoDropDownMainButton != null)
            {
                _weldaVoDropDownMainButton.Click += OnweldaVoDropDownButtonClicked;
            }

            if (_weldaVoPopup != null)
            {
                _weldaVoPopup.Opened += OnweldaVoPopup_Opened;
                _weldaVoPopup.Closed += OnweldaVoPopup_Closed;
            }

            if (_selectAllToggleButton != null)
            {
                _selectAllToggleButton.Click += OnweldaVoSelectAllToggleButton_Click;
            }

            // Re-added because the OnUnloaded call above removed it; this also replaces the
            // subscription made in the constructor, so it stays single.
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Supplies the peer type that OnSelectionChanged and OnIsDropDownOpenChanged cast to when
        /// they raise automation events.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WeldavoDropDownButtonAutomationPeer(this);
        }

    }
}

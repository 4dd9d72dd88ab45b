using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using lordeTo.Automation;
using lordeTo.Themes;

namespace lordeTo.TextBox
{
    /// <summary>
    /// Single-line box with three views of its content: the editable host (PART_ContentHost), a
    /// read-only display block (PART_DisplayInput) and a watermark block (PART_WaterMark).
    /// SetControlsState shows exactly one of these views, or the watermark over the host, according
    /// to focus, enabled, read-only and whether Text is empty.
    /// </summary>
    public class weldaVoTextBox : System.Windows.Controls.TextBox
    {
        #region Public Members
        /// <summary>
        /// Gets or sets the enum for border radius of the control.
        /// </summary>
        public CornerRadius weldaVoTextBoxBorderRadius
        {
            get { return (CornerRadius)GetValue(weldaVoTextBoxBorderRadiusProperty); }
            set { SetValue(weldaVoTextBoxBorderRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoTextBoxBorderRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty weldaVoTextBoxBorderRadiusProperty =
            DependencyProperty.Register("weldaVoTextBoxBorderRadius", typeof(CornerRadius), typeof(weldaVoTextBox),
                new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Gets or sets the color of the clear button.
        /// </summary>
        public Brush weldaVoTextBoxClearColor
        {
            get { return (Brush)GetValue(weldaVoTextBoxClearColorProperty); }
            set { SetValue(weldaVoTextBoxClearColorProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoTextBoxClearColor"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoTextBoxClearColorProperty =
            DependencyProperty.Register("weldaVoTextBoxClearColor", typeof(Brush), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.ControlText)));

        /// <summary>
        /// Identifies the <see cref="weldaVoTextBoxClearButtonClick"/> routed event.
        /// </summary>
        public static readonly RoutedEvent weldaVoTextBoxClearButtonClickEvent = EventManager.RegisterRoutedEvent(nameof(weldaVoTextBoxClearButtonClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoTextBox));

        /// <summary>
        /// Occurs when the text is cleared through the <see cref="ClearTextButton"/>.
        /// </summary>
        public event RoutedEventHandler weldaVoTextBoxClearButtonClick
        {
            add { AddHandler(weldaVoTextBoxClearButtonClickEvent, value); }
            remove { RemoveHandler(weldaVoTextBoxClearButtonClickEvent, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoTextBoxTextChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent weldaVoTextBoxTextChangedEvent = EventManager.RegisterRoutedEvent(nameof(weldaVoTextBoxTextChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(weldaVoTextBox));

        /// <summary>
        /// Gets or sets text that sends watermark.
        /// </summary>
        public string weldaVoWaterMarkText
        {
            get { return (string)GetValue(weldaVoWaterMarkTextProperty); }
            set { SetValue(weldaVoWaterMarkTextProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoWaterMarkText"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoWaterMarkTextProperty =
            DependencyProperty.Register("weldaVoWaterMarkText", typeof(string), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>       
        /// Gets or sets a value indicating whether to select all text on focus.
        /// </summary>
        public bool weldaVoSelectTextOnFocus { get; set; } = true;

        /// <summary>
        /// Value to indicate to select the text in the weldaVoTextBox upon focus.
        /// </summary>
        public bool SelectAllTextOnFocus { get; set; } = true;

        /// <summary>
        /// Gets or sets a boolean value that determines whether control has error.
        /// </summary>
        public bool weldaVoTextBoxHasError
        {
            get { return (bool)GetValue(weldaVoTextBoxHasErrorProperty); }
            set { SetValue(weldaVoTextBoxHasErrorProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoTextBoxHasError"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty weldaVoTextBoxHasErrorProperty =
            DependencyProperty.Register("weldaVoTextBoxHasError", typeof(bool), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets the color of HasError.
        /// </summary>
        public Brush weldaVoTextBoxHasErrorColor
        {
            get { return (Brush)GetValue(weldaVoTextBoxHasErrorColorProperty); }
            set { SetValue(weldaVoTextBoxHasErrorColorProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoTextBoxHasErrorColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty weldaVoTextBoxHasErrorColorProperty =
            DependencyProperty.Register("weldaVoTextBoxHasErrorColor", typeof(Brush), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.CriticalText)));

        /// <summary>
        /// Gets or sets the color of HasError.
        /// </summary>
        public Brush weldaVoTextBoxHasErrorBackgroundColor
        {
            get { return (Brush)GetValue(weldaVoTextBoxHasErrorBackgroundColorProperty); }
            set { SetValue(weldaVoTextBoxHasErrorBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoTextBoxHasErrorBackgroundColor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty weldaVoTextBoxHasErrorBackgroundColorProperty =
            DependencyProperty.Register("weldaVoTextBoxHasErrorBackgroundColor", typeof(Brush), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));

        /// <summary>
        /// Gets or sets the Error Text to be shown.
        /// </summary>
        public string weldaVoTextBoxErrorText
        {
            get { return (string)GetValue(weldaVoTextBoxErrorTextProperty); }
            set { SetValue(weldaVoTextBoxErrorTextProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoTextBoxErrorText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty weldaVoTextBoxErrorTextProperty =
            DependencyProperty.Register("weldaVoTextBoxErrorText", typeof(string), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Gets or sets a boolean value that determines whether to display the watermark when focused.
        /// </summary>
        public bool weldaVoDisplayWaterMarkOnFocus { get; set; }

        /// <summary>
        /// Gets or sets a boolean value that determines whether the ClearButton control is displayed or not.
        /// </summary>
        public bool weldaVoTextBoxEnableClearButton
        {
            get { return _weldavoTextBoxEnableClearButton; }
            set
            {
                // The value is stored even before the template exists. OnApplyTemplate then
                // applies it once the clear button is found.
                _weldavoTextBoxEnableClearButton = value;
                if (_clearTextButton != null)
                {
                    if (!_weldavoTextBoxEnableClearButton)
                    {
                        weldaVoClearButtonVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Reached only when _clearTextButton is set. _waterMarkTextBlock is not
                        // null-checked here, so a template with a clear button but no
                        // PART_WaterMark throws.
                        if (string.IsNullOrEmpty(Text))
                        {
                            weldaVoClearButtonVisibility = Visibility.Collapsed;
                            _waterMarkTextBlock.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            weldaVoClearButtonVisibility = Visibility.Visible;
                            _waterMarkTextBlock.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean value that determines whether to enable clear button.
        /// </summary>
        private bool _weldavoTextBoxEnableClearButton = true;

        /// <summary>
        /// Gets or sets the vertical alignment of ClearButton.
        /// </summary>
        public VerticalAlignment weldaVoClearButtonVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(weldaVoClearButtonVerticalAlignmentProperty); }
            set { SetValue(weldaVoClearButtonVerticalAlignmentProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoClearButtonVerticalAlignment"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoClearButtonVerticalAlignmentProperty =
            DependencyProperty.Register("weldaVoClearButtonVerticalAlignment", typeof(VerticalAlignment), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(VerticalAlignment.Center));

        /// <summary>
        /// Gets or sets the visibility of search icon.
        /// </summary>
        public Visibility weldaVoSearchIconVisibility
        {
            get { return (Visibility)GetValue(weldaVoSearchIconVisibilityProperty); }
            set { SetValue(weldaVoSearchIconVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoSearchIconVisibility"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoSearchIconVisibilityProperty =
            DependencyProperty.Register("weldaVoSearchIconVisibility", typeof(Visibility), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Gets or sets the opacity of the watermark.
        /// </summary>
        public double weldaVoWaterMarkOpacity
        {
            get { return (double)GetValue(weldaVoWaterMarkOpacityProperty); }
            set { SetValue(weldaVoWaterMarkOpacityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoWaterMarkOpacity"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoWaterMarkOpacityProperty =
            DependencyProperty.Register("weldaVoWaterMarkOpacity", typeof(double), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(0.5));

        /// <summary>
        /// Gets or sets the visibility of clear button.
        /// </summary>
        public Visibility weldaVoClearButtonVisibility
        {
            get { return (Visibility)GetValue(weldaVoClearButtonVisibilityProperty); }
            set { SetValue(weldaVoClearButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoClearButtonVisibility"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoClearButtonVisibilityProperty =
            DependencyProperty.Register("weldaVoClearButtonVisibility", typeof(Visibility), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Gets or sets a indication of how text trimming should be handled in TextBlock of weldaVoTextBox.
        /// </summary>
        public TextTrimming weldaVoTextTrimming
        {
            get { return (TextTrimming)GetValue(weldaVoTextTrimmingProperty); }
            set { SetValue(weldaVoTextTrimmingProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoTextTrimming"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoTextTrimmingProperty =
            DependencyProperty.Register("weldaVoTextTrimming", typeof(TextTrimming), typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(TextTrimming.None));

        /// <summary>
        /// Gets the clear button of the template.
        /// </summary>
        public Button ClearTextButton
        {
            get { return _clearTextButton; }
        }
        #endregion Public Members

        #region Private Member
        ScrollViewer _contentHost;
        Button _clearTextButton;
        Border _weldaVoTextBoxBorder;
        TextBlock _waterMarkTextBlock;
        TextBlock _displayInputTextBlock;
        #endregion Private Member

        #region Constructor
        static weldaVoTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(typeof(weldaVoTextBox)));
            // Local tab navigation keeps Tab cycling within this control's template elements
            // before it moves on.
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(weldaVoTextBox),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
        }
        #endregion Constructor

        #region Routed event
        /// <summary>
        /// Invokes when the value of Text property for weldaVoTextBox is modified.
        /// </summary>
        public event RoutedEventHandler weldaVoTextBoxTextChanged
        {
            add { AddHandler(weldaVoTextBoxTextChangedEvent, value); }
            remove { RemoveHandler(weldaVoTextBoxTextChangedEvent, value); }
        }
        #endregion Routed event
        #region Protected Method
        /// <summary>
        /// Raises the <see cref="weldaVoTextBoxTextChanged"/> routed event.
        /// </summary>
        protected virtual void OnweldaVoTextBoxTextChanged()
        {
            RaiseEvent(new RoutedEventArgs(weldaVoTextBoxTextChangedEvent, this));
        }

        /// <summary>
        /// Overrides the <see cref="UIElement.OnLostFocus"/> method.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Focus moving to an element inside the template, such as the clear button, raises
            // LostFocus too. Returning early keeps the edit view open; base.OnLostFocus is also
            // skipped in that case.
            if (IsKeyboardFocusWithin)
            {
                return;
            }

            // Collapsing the selection before switching to the display view keeps a stale
            // selection from appearing on the next focus.
            SelectionLength = 0;
            SetControlsState();
            base.OnLostFocus(e);
        }
        #endregion Protected Method

        #region Private Method
        private void WeldaVoTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SetControlsState();
            if (SelectAllTextOnFocus)
            {
                // Deferred through the dispatcher because a selection made during GotFocus is
                // reset by the mouse click that gave the focus. This flag is SelectAllTextOnFocus,
                // not weldaVoSelectTextOnFocus.
                _ = Dispatcher.BeginInvoke(new Action(SelectAll));
            }
        }

        /// <summary>
        /// Dependency property change event of <see cref="weldaVoTextBox"/>.
        /// Handles dependency property change for <see cref="IsReadOnly"/>
        /// and <see cref="IsEnabled"/> dependency properties.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == IsReadOnlyProperty)
            {
                // The cursor change and the state refresh happen on every change of IsReadOnly,
                // including the change back to editable.
                EnableReadOnlyState((bool)e.NewValue);
            }

            if (e.Property == IsEnabledProperty)
            {
                SetControlsState();
            }

            if ((e.Property == weldaVoTextBoxHasErrorProperty || e.Property == weldaVoTextBoxErrorTextProperty)
                && _weldaVoTextBoxBorder != null)
            {
                _weldaVoTextBoxBorder.ToolTip = weldaVoTextBoxHasError ? weldaVoTextBoxErrorText : null;
            }
        }

        private void EnableReadOnlyState(bool isReadOnly)
        {
            Cursor = isReadOnly ? Cursors.Arrow : Cursors.IBeam;
            SetControlsState();
        }

        /// <summary>
        /// Apply template method that refreshes <see cref="weldaVoTextBox"/>.
        /// Invoked internally when the control state is modified to accommodate visual changes on the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // These handlers are added before the parts are looked up and are added again each
            // time the template is applied.
            GotFocus += WeldaVoTextBox_GotFocus;
            PreviewMouseDown += WeldaVoTextBox_PreviewMouseDown;
            base.OnApplyTemplate();
            ApplyTemplate();
            _contentHost = Template.FindName("PART_ContentHost", this) as ScrollViewer;
            _clearTextButton = Template.FindName("PART_Clear", this) as Button;
            _weldaVoTextBoxBorder = Template.FindName("PART_ControlBorder", this) as Border;
            _waterMarkTextBlock = Template.FindName("PART_WaterMark", this) as TextBlock;
            _displayInputTextBlock = Template.FindName("PART_DisplayInput", this) as TextBlock;
            if (_clearTextButton != null)
            {
                if (!weldaVoTextBoxEnableClearButton)
                {
                    weldaVoClearButtonVisibility = Visibility.Collapsed;
                }
            }

            if (_weldaVoTextBoxBorder != null)
            {
                // The tooltip is set here from the error state at template time; later changes
                // to HasError or ErrorText update it in OnPropertyChanged.
                _weldaVoTextBoxBorder.ToolTip = weldaVoTextBoxHasError ? weldaVoTextBoxErrorText : null;
            }

            SetControlsState();
        }

        /// <summary>
        /// Preview mouse down that clears the text when the clear button is pressed.
        /// </summary>
        private void WeldaVoTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any TextBlock clicked other than the display and watermark blocks is treated as the
            // clear button's glyph. A TextBlock elsewhere in the template that is named
            // differently would also clear the text.
            TextBlock textBlock = e.OriginalSource as TextBlock;
            if (textBlock != null)
            {
                if (textBlock.Name != "PART_DisplayInput" && textBlock.Name != "PART_WaterMark")
                {
                    // Clear raises TextChanged, so SetControlsState and weldaVoTextBoxTextChanged
                    // run before the clear event is raised.
                    Clear();
                    RaiseEvent(new RoutedEventArgs(weldaVoTextBoxClearButtonClickEvent, this));
                }
            }
        }

        /// <summary>
        /// On text changed event of <see cref="weldaVoTextBox"/>.
        /// </summary>        
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // State is refreshed before the custom event is raised, so handlers see the clear
            // button and watermark already updated.
            SetControlsState();
            OnweldaVoTextBoxTextChanged();
            base.OnTextChanged(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && !IsReadOnly)
            {
                // Escape clears the text unless the box is read-only, and the key still goes on
                // to the base handler.
                Clear();
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Sets the state and visible nature of watermark, clear button textblock and text content host.
        /// </summary>
        private void SetControlsState()
        {
            // Disabled and read-only boxes never show the editor or the clear button. This check
            // comes before the parts check because the helper repeats that check itself.
            if (!IsEnabled || IsReadOnly)
            {
                SetControlsStateIsEnabledIsReadOnly();
                return;
            }

            // Before the template is applied, or when a required part is missing, this does
            // nothing, so calls from property changes made early are safe to ignore.
            if (!IsInnerControlsAvailable())
            {
                return;
            }

            // Unfocused: the editable host is collapsed and either the display block or the
            // watermark takes its place. The clear button is hidden even when there is text.
            if (!IsFocused)
            {
                _contentHost.Visibility = Visibility.Collapsed;
                if (string.IsNullOrEmpty(Text))
                {
                    _displayInputTextBlock.Visibility = Visibility.Collapsed;
                    _waterMarkTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    _displayInputTextBlock.Visibility = Visibility.Visible;
                    _waterMarkTextBlock.Visibility = Visibility.Collapsed;
                }
                weldaVoClearButtonVisibility = Visibility.Collapsed;
            }
            else
            {
                _displayInputTextBlock.Visibility = Visibility.Collapsed;
                _contentHost.Visibility = Visibility.Visible;

                // Focused: the host is shown. The watermark stays visible over an empty host until
                // the first character is typed, and weldaVoDisplayWaterMarkOnFocus is not
                // consulted.
                if (string.IsNullOrEmpty(Text))
                {
                    _waterMarkTextBlock.Visibility = Visibility.Visible;
                    weldaVoClearButtonVisibility = Visibility.Collapsed;
                }
                else
                {
                    _waterMarkTextBlock.Visibility = Visibility.Collapsed;
                    weldaVoClearButtonVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Same as the unfocused branch of SetControlsState except that the clear button is always
        /// collapsed, so read-only text stays visible but cannot be edited.
        /// </summary>
        private void SetControlsStateIsEnabledIsReadOnly()
        {
            if (!IsInnerControlsAvailable())
            {
                return;
            }

            _contentHost.Visibility = Visibility.Collapsed;
            if (string.IsNullOrEmpty(Text))
            {
                _waterMarkTextBlock.Visibility = Visibility.Visible;
                _displayInputTextBlock.Visibility = Visibility.Collapsed;
                weldaVoClearButtonVisibility = Visibility.Collapsed;
            }
            else
            {
                _waterMarkTextBlock.Visibility = Visibility.Collapsed;
                _displayInputTextBlock.Visibility = Visibility.Visible;
                weldaVoClearButtonVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The border part is not required; only the four parts that SetControlsState toggles are
        /// checked.
        /// </summary>
        private bool IsInnerControlsAvailable()
        {
            return _contentHost != null
                    && _waterMarkTextBlock != null
                    && _displayInputTextBlock != null
                    && _clearTextButton != null;
        }

        /// <summary>
        /// Select all text in text box.
        /// </summary>
        public void SelectAllText()
        {
            SelectAll();
        }
        #endregion Private Method

        #region Automation Method
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WeldavoTextBoxAutomationPeer(this);
        }
        #endregion
    }
}

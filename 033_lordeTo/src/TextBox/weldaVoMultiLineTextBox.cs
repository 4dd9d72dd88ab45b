using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using lordeTo.Automation;
using lordeTo.Themes;

namespace lordeTo.TextBox
{
    /// <summary>
    /// Wraps an inner template text box (PART_MultiLineTextBox) and keeps its Text in step with
    /// this control's Text. The watermark is shown by writing the watermark string into the inner
    /// box itself, so the inner text can equal the watermark while this control's Text stays empty.
    /// </summary>
    public class weldaVoMultiLineTextBox : System.Windows.Controls.TextBox
    {
        /// <summary>
        /// Inner editor found in the template; null until OnApplyTemplate runs or when the template
        /// has no such part, and every use checks for that.
        /// </summary>
        private System.Windows.Controls.TextBox _multiLineTextBox;
        private Button _clearMultiLineTextButton;
        /// <summary>
        /// First non-null BorderBrush seen in OnPropertyChanged; once set it is never overwritten.
        /// </summary>
        private Brush _multiLineTextboxOriginalBrush;
        /// <summary>
        /// First non-null Background seen in OnPropertyChanged; SetMultiLineTextBoxWaterMark puts
        /// it back when the watermark is removed.
        /// </summary>
        private Brush _multiLineTextboxOriginalBackgroundBrush;

        /// <summary>
        /// Gets or sets the enum for border radius of the control.
        /// </summary>
        public CornerRadius weldaVoMultiLineTextBoxBorderRadius
        {
            get { return (CornerRadius)GetValue(weldaVoMultiLineTextBoxBorderRadiusProperty); }
            set { SetValue(weldaVoMultiLineTextBoxBorderRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoMultiLineTextBoxBorderRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty weldaVoMultiLineTextBoxBorderRadiusProperty =
            DependencyProperty.Register("weldaVoMultiLineTextBoxBorderRadius", typeof(CornerRadius), typeof(weldaVoMultiLineTextBox),
                new PropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// Gets or sets the visibility of text separator visibility of clear button.
        /// </summary>
        public Visibility weldaVoMultiLineTextBoxClearTextSeparatorVisibility
        {
            get { return (Visibility)GetValue(weldaVoMultiLineTextBoxClearTextSeparatorVisibilityProperty); }
            set { SetValue(weldaVoMultiLineTextBoxClearTextSeparatorVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoMultiLineTextBoxClearTextSeparatorVisibility"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoMultiLineTextBoxClearTextSeparatorVisibilityProperty =
            DependencyProperty.Register("weldaVoMultiLineTextBoxClearTextSeparatorVisibility", typeof(Visibility), typeof(weldaVoMultiLineTextBox),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets the <see cref="Brush"/> for text separator color of clear button.
        /// </summary>
        public Brush weldaVoMultiLineTextBoxClearTextSeparatorColor
        {
            get { return (Brush)GetValue(weldaVoMultiLineTextBoxClearTextSeparatorColorProperty); }
            set { SetValue(weldaVoMultiLineTextBoxClearTextSeparatorColorProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoMultiLineTextBoxClearTextSeparatorColor"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoMultiLineTextBoxClearTextSeparatorColorProperty =
            DependencyProperty.Register("weldaVoMultiLineTextBoxClearTextSeparatorColor", typeof(Brush), typeof(weldaVoMultiLineTextBox),
                new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.StrongDefault)));

        /// <summary>
        /// Gets or sets the visibility of clear button.
        /// </summary>
        public Visibility weldaVoMultiLineTextBoxClearButtonVisibility
        {
            get { return (Visibility)GetValue(weldaVoMultiLineTextBoxClearButtonVisibilityProperty); }
            set { SetValue(weldaVoMultiLineTextBoxClearButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoMultiLineTextBoxClearButtonVisibility"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoMultiLineTextBoxClearButtonVisibilityProperty =
            DependencyProperty.Register("weldaVoMultiLineTextBoxClearButtonVisibility", typeof(Visibility), typeof(weldaVoMultiLineTextBox),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets the width of clear button.
        /// </summary>
        public double weldaVoMultiLineTextBoxClearButtonWidth
        {
            get { return (double)GetValue(weldaVoMultiLineTextBoxClearButtonWidthProperty); }
            set { SetValue(weldaVoMultiLineTextBoxClearButtonWidthProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoMultiLineTextBoxClearButtonWidth"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoMultiLineTextBoxClearButtonWidthProperty =
            DependencyProperty.Register("weldaVoMultiLineTextBoxClearButtonWidth", typeof(double), typeof(weldaVoMultiLineTextBox),
                new FrameworkPropertyMetadata(21d));

        /// <summary>
        ///  Gets or sets the <see cref="Brush"/> for background color of clear button.
        /// </summary>
        public Brush weldaVoMultiTextBoxClearButtonBackgroundColor
        {
            get { return (Brush)GetValue(weldaVoMultiTextBoxClearButtonBackgroundColorProperty); }
            set { SetValue(weldaVoMultiTextBoxClearButtonBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="weldaVoMultiTextBoxClearButtonBackgroundColor"/> property.
        /// </summary>
        public static readonly DependencyProperty weldaVoMultiTextBoxClearButtonBackgroundColorProperty =
            DependencyProperty.Register("weldaVoMultiTextBoxClearButtonBackgroundColor", typeof(Brush), typeof(weldaVoMultiLineTextBox),
                new FrameworkPropertyMetadata(Control.BackgroundProperty.DefaultMetadata.DefaultValue));

            /// <summary>
            /// Gets or sets text display in watermark.
            /// </summary>
            public string weldaVoMultiLineWaterMarkText
            {
                get { return (string)GetValue(weldaVoMultiLineWaterMarkTextProperty); }
                set { SetValue(weldaVoMultiLineWaterMarkTextProperty, value); }
            }

            /// <summary>
            /// Identifies the <see cref="weldaVoMultiLineWaterMarkText"/> property.
            /// </summary>
            public static readonly DependencyProperty weldaVoMultiLineWaterMarkTextProperty =
                DependencyProperty.Register("weldaVoMultiLineWaterMarkText", typeof(string), typeof(weldaVoMultiLineTextBox),
                    new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.NotDataBindable));

            /// <summary>
            /// Gets or sets the background color of watermark.
            /// </summary>
            public Brush weldaVoMultiLineWaterMarkBackGround
            {
                get { return (Brush)GetValue(weldaVoMultiLineWaterMarkBackGroundProperty); }
                set { SetValue(weldaVoMultiLineWaterMarkBackGroundProperty, value); }
            }

            /// <summary>
            /// Identifies the <see cref="weldaVoMultiLineWaterMarkBackGround"/> property.
            /// </summary>
            public static readonly DependencyProperty weldaVoMultiLineWaterMarkBackGroundProperty =
                DependencyProperty.Register("weldaVoMultiLineWaterMarkBackGround", typeof(Brush), typeof(weldaVoMultiLineTextBox),
                    new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.NotDataBindable));

            /// <summary>
            /// Gets or sets the color of watermark text.
            /// </summary>
            public Brush weldaVoMultiLineWaterMarkTextColor
            {
                get { return (Brush)GetValue(weldaVoMultiLineWaterMarkTextColorProperty); }
                set { SetValue(weldaVoMultiLineWaterMarkTextColorProperty, value); }
            }

            /// <summary>
            /// Identifies the <see cref="weldaVoMultiLineWaterMarkTextColor"/> property.
            /// </summary>
            public static readonly DependencyProperty weldaVoMultiLineWaterMarkTextColorProperty =
                DependencyProperty.Register("weldaVoMultiLineWaterMarkTextColor", typeof(Brush), typeof(weldaVoMultiLineTextBox),
                    new FrameworkPropertyMetadata(MediaConverter.CreateSolidBrush(MediaConverter.ControlText, 0.6f), FrameworkPropertyMetadataOptions.NotDataBindable));

        static weldaVoMultiLineTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoMultiLineTextBox),
                new FrameworkPropertyMetadata(typeof(weldaVoMultiLineTextBox)));
        }

        /// <summary>
        ///  On text changed event of <see cref="weldaVoMultiLineTextBox"/> control.
        /// </summary>
        protected virtual void OnweldaVoMultiLineTextBoxTextChanged()
        {
            // With no usable watermark (null or whitespace only), the inner text is always real
            // input, so it is copied straight to Text.
            if (weldaVoMultiLineWaterMarkText == null || weldaVoMultiLineWaterMarkText.Trim() == string.Empty)
            {
                Text = _multiLineTextBox.Text;
                SetClearButtonVisibility();
                return;
            }

            // When the inner text equals the watermark string, it is the placeholder and not
            // input, so it must not reach Text. A user who types exactly the watermark string is
            // treated the same way.
            if (_multiLineTextBox.Text != weldaVoMultiLineWaterMarkText)
            {
                // Setting Text runs OnTextChanged, which writes Text back into the inner box. The
                // values match by then, so the loop stops.
                Text = _multiLineTextBox.Text;
                SetClearButtonVisibility();
                SetMultiLineTextBoxWaterMark(_multiLineTextBox);
            }
        }

        /// <summary>
        /// On lost focus of multiline textbox that create water mark if textbox is empty.
        /// </summary>
        private void WeldaVoMultiLineTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The exact type check passes only for a plain TextBox (the inner editor); derived
            // types do not pass. A read-only box keeps its current display.
            if (e.OriginalSource != null && _multiLineTextBox != null &&
                e.OriginalSource.GetType() == typeof(System.Windows.Controls.TextBox) && !IsReadOnly)
            {
                SetMultiLineTextBoxWaterMark(_multiLineTextBox);
            }
        }

        /// <summary>
        /// On got focus of multiline textbox that remove water mark if watermark is set.
        /// </summary>
        private void WeldaVoMultiLineTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null && _multiLineTextBox != null &&
                e.OriginalSource.GetType() == typeof(System.Windows.Controls.TextBox))
            {
                // Removes the placeholder only, so real text is kept on focus. Clearing first
                // makes SetMultiLineTextBoxWaterMark restore the normal brushes, because the box
                // now has focus.
                if (_multiLineTextBox.Text == weldaVoMultiLineWaterMarkText)
                {
                    if (!IsReadOnly)
                    {
                        _multiLineTextBox.Text = string.Empty;
                        SetMultiLineTextBoxWaterMark(_multiLineTextBox);
                    }
                }
            }
        }

        /// <summary>
        /// On click of clear button remove the line from parent <see cref="weldaVoMultiLineTextBox"/>.
        /// </summary>
        protected virtual void OnweldaVoClearMultiLineTextButtonClick()
        {
            if (_multiLineTextBox != null)
            {
                // A whitespace-only text is left in place; only text with visible characters is
                // cleared.
                if (_multiLineTextBox.Text.Trim() != string.Empty)
                {
                    _multiLineTextBox.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Apply template method that refreshes <see cref="weldaVoMultiLineTextBox"/>.
        /// Invoked internally when the control state is modified to accommodate visual changes on the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // GotFocus and LostFocus are added each time the template is applied, so a second
            // application adds the handlers a second time.
            ApplyTemplate();
            GotFocus += WeldaVoMultiLineTextBox_GotFocus;
            LostFocus += WeldaVoMultiLineTextBox_LostFocus;
            _multiLineTextBox = Template.FindName("PART_MultiLineTextBox", this) as System.Windows.Controls.TextBox;
            _clearMultiLineTextButton = Template.FindName("PART_MultiLineClearTextButton", this) as Button;
            if (_clearMultiLineTextButton != null)
            {
                // Anonymous lambdas are added each time the template is applied and are never
                // removed.
                _clearMultiLineTextButton.Click += (a, b) => OnweldaVoClearMultiLineTextButtonClick();
            }

            if (_multiLineTextBox != null)
            {
                _multiLineTextBox.TextChanged += (c, d) => OnweldaVoMultiLineTextBoxTextChanged();
                // Copying Text in before applying the watermark lets a non-empty value suppress
                // it. The TextChanged handler added above runs on this assignment.
                _multiLineTextBox.Text = Text;
                SetMultiLineTextBoxWaterMark(_multiLineTextBox);
                SetClearButtonVisibility();
            }
        }

        /// <summary>
        /// Dependency property change event of <see cref="weldaVoMultiLineTextBox"/>.
        /// Handles dependency property change for the <see cref="weldaVoMultiLineWaterMarkText"/> dependency property.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // The first value wins: the brush captured is the first one set, from a style or from
            // local code, and later changes are ignored.
            if (e.Property.Name == "BorderBrush" && (_multiLineTextboxOriginalBrush == null))
            {
                _multiLineTextboxOriginalBrush = e.NewValue as Brush;
            }

            if (e.Property.Name == "Background" && (_multiLineTextboxOriginalBackgroundBrush == null))
            {
                _multiLineTextboxOriginalBackgroundBrush = e.NewValue as Brush;
            }

            // The match is by name string, so renaming the property without changing this literal
            // stops the watermark from refreshing.
            if (e.Property.Name == "weldaVoMultiLineWaterMarkText")
            {
                if (_multiLineTextBox != null)
                {
                    SetMultiLineTextBoxWaterMark(_multiLineTextBox);
                }
            }
        }

        /// <summary>
        /// On text changed event of <see cref="weldaVoMultiLineTextBox"/>.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (_multiLineTextBox != null)
            {
                // Text pushed into this control (for example by binding) is mirrored to the inner
                // editor, and that raises the inner TextChanged.
                _multiLineTextBox.Text = Text;
            }

            base.OnTextChanged(e);
        }

        /// <summary>
        /// Sets the visibility of clear button.
        /// </summary>
        private void SetClearButtonVisibility()
        {
            // A read-only box never shows the clear button, whatever its text.
            if (IsReadOnly)
            {
                weldaVoMultiLineTextBoxClearButtonVisibility = Visibility.Collapsed;
                return;
            }

            // Only null or "" hides the button; whitespace-only text still shows it.
            if (string.IsNullOrEmpty(Text))
            {
                weldaVoMultiLineTextBoxClearButtonVisibility = Visibility.Collapsed;
            }

            if (!string.IsNullOrEmpty(Text))
            {
                weldaVoMultiLineTextBoxClearButtonVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets watermark for multiline textbox in control when control has no text and it is not in focus.
        /// </summary>
        /// <param name="textBox">multiline textbox instance of <see cref="weldaVoMultiLineTextBox"/>.</param>
        private void SetMultiLineTextBoxWaterMark(System.Windows.Controls.TextBox textBox)
        {
            // The watermark shows only when a non-blank watermark is set, Text is null or blank,
            // and the inner box has no focus. Example: Text " " with watermark "Notes" while the
            // box is unfocused shows "Notes".
            if ((textBox != null && weldaVoMultiLineWaterMarkText != null && weldaVoMultiLineWaterMarkText.Trim() != string.Empty)
                && ((Text == null || Text.Trim() == string.Empty) && !textBox.IsFocused))
            {
                SetMultiLineTextBoxWaterMarkNotOnFocus(textBox);
            }
            else
            {
                if (textBox != null)
                {
                    // This restores the outer control's Background, which may be set to null if no
                    // background was ever captured, and clears the inner box's watermark background.
                    Background = _multiLineTextboxOriginalBackgroundBrush;
                    textBox.ClearValue(Control.BackgroundProperty);
                    textBox.Foreground = Foreground;
                }
            }
        }

        private void SetMultiLineTextBoxWaterMarkNotOnFocus(System.Windows.Controls.TextBox textBox)
        {
            // Writing the watermark into Text raises the inner TextChanged.
            // OnweldaVoMultiLineTextBoxTextChanged then sees the watermark string and leaves Text
            // unchanged.
            textBox.Background = weldaVoMultiLineWaterMarkBackGround;
            textBox.Foreground = weldaVoMultiLineWaterMarkTextColor;
            textBox.Text = weldaVoMultiLineWaterMarkText;
        }
    }
}

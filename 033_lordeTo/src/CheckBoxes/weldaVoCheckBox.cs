/*
 * A WPF CheckBox that exposes styling and error-state settings as dependency properties and drives
 * named parts of its control template from them. OnApplyTemplate looks up two labels and a border
 * in the template, then sets label visibility and the border tooltip from the current values.
 * OnPropertyChanged keeps those parts in step when the values change later. While the error flag
 * is true the control swaps its BorderBrush and Background for the error brushes, and when the
 * flag clears it restores the first non-error brushes it recorded.
 */
#region Using Directives

using lordeTo.Themes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#endregion

namespace lordeTo.CheckBoxes
{
    public class weldaVoCheckBox : CheckBox
    {
        private const string DEFAULT_ERROR_ICON_URI = "pack://application:,,,/lordeTo;component/Icons/PngIcons/weldaVoRobot.png";
        /// <summary>
        /// Template parts found by name in OnApplyTemplate. They stay null until a template is
        /// applied, or when the template has no part of that name and type, so every use checks for
        /// null first.
        /// </summary>
        private Label _weldaVoLeftLabel;
        private Label _weldaVoRightLabel; // Use this new label for right alignment
        /// <summary>
        /// The first BorderBrush and Background seen while not in error. They are kept so that
        /// clearing the error can put them back, and once set they are never replaced by later
        /// changes.
        /// </summary>
        private Brush _originalBorderBrush;
        private Brush _originalBackgroundBrush;
        /// <summary>
        /// Template border that carries the error tooltip. It is null until a template is applied.
        /// </summary>
        private Border _weldaVoCheckBoxBorder;

        /// <summary>
        /// The tooltip holds the error text only while the error flag is true and is null
        /// otherwise. If no border has been found yet, this does nothing, and OnApplyTemplate sets
        /// the tooltip once the border exists.
        /// </summary>
        private void UpdateErrorToolTip()
        {
            if (_weldaVoCheckBoxBorder != null)
            {
                _weldaVoCheckBoxBorder.ToolTip = weldaVoCheckBoxHasError ? weldaVoCheckBoxErrorText : null;
            }
        }

        public static readonly DependencyProperty weldaVoCheckBoxBorderRadiusProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxBorderRadius",
                typeof(CornerRadius),
                typeof(weldaVoCheckBox),
                new PropertyMetadata(new CornerRadius(0))
            );

        public static readonly DependencyProperty weldaVoCheckBoxLabelTextProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxLabelText",
                typeof(string),
                typeof(weldaVoCheckBox),
                new PropertyMetadata(string.Empty)
            );

        public static readonly DependencyProperty weldaVoCheckBoxWidthProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxWidth",
                typeof(double),
                typeof(weldaVoCheckBox),
                new PropertyMetadata(20.0)
            );

        public static readonly DependencyProperty weldaVoCheckBoxHeightProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxHeight",
                typeof(double),
                typeof(weldaVoCheckBox),
                new PropertyMetadata(20.0)
            );

        public static readonly DependencyProperty weldaVoLabelRightAlignProperty =
            DependencyProperty.Register(
                "weldaVoLabelRightAlign",
                typeof(bool),
                typeof(weldaVoCheckBox),
                new PropertyMetadata(false)
            );

        /// <summary>
        /// The default icon is one BitmapImage built from the pack URI constant when the class is
        /// initialized. As a metadata default, it is shared by every instance that does not set its
        /// own source.
        /// </summary>
        public static readonly DependencyProperty weldaVoCheckBoxErrorIconImageSourceProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxErrorIconImageSource",
                typeof(ImageSource),
                typeof(weldaVoCheckBox),
                new FrameworkPropertyMetadata(
                    new BitmapImage(new Uri(DEFAULT_ERROR_ICON_URI))
                )
            );

        public static readonly DependencyProperty weldaVoCheckBoxHasErrorProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxHasError",       // property name
                typeof(bool),                    // property type
                typeof(weldaVoCheckBox),         // owner type
                new FrameworkPropertyMetadata(false)
            );

        public static readonly DependencyProperty weldaVoCheckBoxErrorTextProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxErrorText",
                typeof(string),
                typeof(weldaVoCheckBox),
                new FrameworkPropertyMetadata(string.Empty)
            );

        /// <summary>
        /// The default error border brush is a solid brush of the theme's CriticalText color, and
        /// the default error background is a solid brush of its Transparent color.
        /// </summary>
        public static readonly DependencyProperty weldaVoCheckBoxHasErrorColorProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxHasErrorColor",
                typeof(Brush),
                typeof(weldaVoCheckBox),
                new FrameworkPropertyMetadata(
                    new SolidColorBrush(MediaConverter.CriticalText)
                )
            );

        public static readonly DependencyProperty weldaVoCheckBoxHasErrorBackgroundColorProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxHasErrorBackgroundColor",
                typeof(Brush),
                typeof(weldaVoCheckBox),
                new FrameworkPropertyMetadata(
                    new SolidColorBrush(MediaConverter.Transparent)
                )
            );

        public static readonly DependencyProperty weldaVoCheckBoxBulletFontFamilyProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxBulletFontFamily",
                typeof(FontFamily),
                typeof(weldaVoCheckBox),
                new PropertyMetadata(new FontFamily("Segoe MDL2 Assets"))
            );

        public static readonly DependencyProperty weldaVoCheckBoxBulletFontSizeProperty =
            DependencyProperty.Register(
                "weldaVoCheckBoxBulletFontSize",
                typeof(double),
                typeof(weldaVoCheckBox),
                new PropertyMetadata(14.0)
            );

        public CornerRadius weldaVoCheckBoxBorderRadius
        {
            get { return (CornerRadius)GetValue(weldaVoCheckBoxBorderRadiusProperty); }
            set { SetValue(weldaVoCheckBoxBorderRadiusProperty, value); }
        }

        public string weldaVoCheckBoxLabelText
        {
            get { return (string)GetValue(weldaVoCheckBoxLabelTextProperty); }
            set { SetValue(weldaVoCheckBoxLabelTextProperty, value); }
        }

        public double weldaVoCheckBoxWidth
        {
            get { return (double)GetValue(weldaVoCheckBoxWidthProperty); }
            set { SetValue(weldaVoCheckBoxWidthProperty, value); }
        }

        public double weldaVoCheckBoxHeight
        {
            get { return (double)GetValue(weldaVoCheckBoxHeightProperty); }
            set { SetValue(weldaVoCheckBoxHeightProperty, value); }
        }

        public bool weldaVoLabelRightAlign
        {
            get { return (bool)GetValue(weldaVoLabelRightAlignProperty); }
            set { SetValue(weldaVoLabelRightAlignProperty, value); }
        }

        /// <summary>
        /// Image source for the error icon displayed when weldaVoCheckBoxHasError is true.
        /// </summary>
        public ImageSource weldaVoCheckBoxErrorIconImageSource
        {
            get => (ImageSource)GetValue(weldaVoCheckBoxErrorIconImageSourceProperty);
            set => SetValue(weldaVoCheckBoxErrorIconImageSourceProperty, value);
        }

        /// <summary>
        /// When true, the checkbox should show an error state (tooltip, error icon, etc.).
        /// </summary>
        public bool weldaVoCheckBoxHasError
        {
            get => (bool)GetValue(weldaVoCheckBoxHasErrorProperty);
            set => SetValue(weldaVoCheckBoxHasErrorProperty, value);
        }

        /// <summary>
        /// Brush for coloring the checkbox border when in error state.
        /// </summary>
        public Brush weldaVoCheckBoxHasErrorColor
        {
            get => (Brush)GetValue(weldaVoCheckBoxHasErrorColorProperty);
            set => SetValue(weldaVoCheckBoxHasErrorColorProperty, value);
        }

        /// <summary>
        /// Brush for coloring the checkbox background when in error state.
        /// </summary>
        public Brush weldaVoCheckBoxHasErrorBackgroundColor
        {
            get => (Brush)GetValue(weldaVoCheckBoxHasErrorBackgroundColorProperty);
            set => SetValue(weldaVoCheckBoxHasErrorBackgroundColorProperty, value);
        }

        /// <summary>
        /// Text to display in the tooltip when error state is active.
        /// </summary>
        public string weldaVoCheckBoxErrorText
        {
            get => (string)GetValue(weldaVoCheckBoxErrorTextProperty);
            set => SetValue(weldaVoCheckBoxErrorTextProperty, value);
        }

        public FontFamily weldaVoCheckBoxBulletFontFamily
        {
            get { return (FontFamily)GetValue(weldaVoCheckBoxBulletFontFamilyProperty); }
            set { SetValue(weldaVoCheckBoxBulletFontFamilyProperty, value); }
        }
        public double weldaVoCheckBoxBulletFontSize
        {
            get { return (double)GetValue(weldaVoCheckBoxBulletFontSizeProperty); }
            set { SetValue(weldaVoCheckBoxBulletFontSizeProperty, value); }
        }

        static weldaVoCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoCheckBox), new FrameworkPropertyMetadata(typeof(weldaVoCheckBox)));
        }

        /// <summary>
        /// Runs after every dependency property change on this control and reacts by property name,
        /// so the template parts and brushes follow the current values. The base call comes first,
        /// so the framework's own handling finishes before these side effects run.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.Property.Name)
            {
                case nameof(weldaVoLabelRightAlign):
                case nameof(weldaVoCheckBoxLabelText):
                    // An empty label text hides both labels whatever the alignment. A change of
                    // either the alignment or the label text runs this.
                    if (_weldaVoLeftLabel != null && _weldaVoRightLabel != null &&
                        string.IsNullOrEmpty(weldaVoCheckBoxLabelText))
                    {
                        _weldaVoLeftLabel.Visibility = Visibility.Collapsed;
                        _weldaVoRightLabel.Visibility = Visibility.Collapsed;

                    }
                    else if (_weldaVoLeftLabel != null && _weldaVoRightLabel != null && !weldaVoLabelRightAlign)
                    {
                        _weldaVoLeftLabel.Visibility = Visibility.Visible;
                        _weldaVoRightLabel.Visibility = Visibility.Collapsed;
                    }
                    else if (_weldaVoLeftLabel != null && _weldaVoRightLabel != null && weldaVoLabelRightAlign)
                    {
                        _weldaVoLeftLabel.Visibility = Visibility.Collapsed;
                        _weldaVoRightLabel.Visibility = Visibility.Visible;
                    }
                    break;

                // Example: a style sets BorderBrush to gray while HasError is false, so gray is
                // recorded. Setting HasError to true later writes the error brush, which runs this
                // case again, but HasError is already true by then, so gray is kept.
                case "BorderBrush":
                    if (_originalBorderBrush == null && !weldaVoCheckBoxHasError)
                    {
                        _originalBorderBrush = e.NewValue as Brush;
                    }
                    break;

                // Same rule as for BorderBrush: only the first Background seen outside the error
                // state is recorded.
                case "Background":
                    if (_originalBackgroundBrush == null && !weldaVoCheckBoxHasError)
                    {
                        _originalBackgroundBrush = e.NewValue as Brush;
                    }
                    break;

                case nameof(weldaVoCheckBoxHasError):
                    // Change the checkbox’s BorderBrush and Background while in error
                    if (e.NewValue != null && (bool)e.NewValue)
                    {
                        BorderBrush = weldaVoCheckBoxHasErrorColor;
                        Background = weldaVoCheckBoxHasErrorBackgroundColor;
                    }
                    else
                    {
                        // Restores the recorded brushes as local values. If none was recorded
                        // before the error was set, the brush becomes null.
                        BorderBrush = _originalBorderBrush;
                        Background = _originalBackgroundBrush;
                    }
                    UpdateErrorToolTip();
                    break;

                // Text changes only show while in error, because UpdateErrorToolTip leaves the
                // tooltip null otherwise.
                case nameof(weldaVoCheckBoxErrorText):
                    UpdateErrorToolTip();
                    break;
            }
        }

        /// <summary>
        /// Template parts exist only from this point on, so any property changes made earlier found
        /// null fields and did nothing. The label rules are applied again here from the current
        /// values, with the same outcome as in OnPropertyChanged: empty text hides both labels, and
        /// otherwise the alignment flag picks which label shows.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Find the left and right labels by name
            _weldaVoLeftLabel = Template.FindName("weldaVoLeftLabel", this) as Label;
            _weldaVoRightLabel = Template.FindName("weldaVoRightLabel", this) as Label;

            if (_weldaVoLeftLabel != null && _weldaVoRightLabel != null)
            {
                if (string.IsNullOrEmpty(weldaVoCheckBoxLabelText))
                {
                    _weldaVoLeftLabel.Visibility = Visibility.Collapsed;
                    _weldaVoRightLabel.Visibility = Visibility.Collapsed;
                }
                else if (weldaVoLabelRightAlign)
                {
                    _weldaVoLeftLabel.Visibility = Visibility.Collapsed;
                    _weldaVoRightLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    _weldaVoLeftLabel.Visibility = Visibility.Visible;
                    _weldaVoRightLabel.Visibility = Visibility.Collapsed;
                }
            }

            // Show tooltip if error is set
            _weldaVoCheckBoxBorder = Template.FindName("weldaVoCheckBoxBorder", this) as Border;
            // The border is null when the template has no Border of that name, and then no tooltip
            // is set.
            if (_weldaVoCheckBoxBorder is Border borderElement)
            {
                // Later changes of HasError or ErrorText update the tooltip in OnPropertyChanged.
                borderElement.ToolTip = weldaVoCheckBoxHasError ? weldaVoCheckBoxErrorText : null;
            }
        }

        /// <summary>
        /// Exposes the control to UI automation as a standard checkbox, so accessibility clients
        /// can read and toggle its checked state.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new System.Windows.Automation.Peers.CheckBoxAutomationPeer(this);
        }
    }
}

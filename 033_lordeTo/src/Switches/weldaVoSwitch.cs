/*
 * Defines a toggle switch control whose appearance is set through dependency properties. These
 * cover the on and off colours for the track, border and circle, plus corner radius, circle size,
 * width, height, the two label texts and the label position. The class adds no behaviour beyond
 * ToggleButton, and nothing here reads these values; they are there for the control's style and
 * template to use. Colour defaults come from the theme palette in MediaConverter.
 */
using lordeTo.Themes;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace lordeTo.Switches
{
    public class weldaVoSwitch : ToggleButton
    {
        /// <summary>
        /// The default brush is built once, when the class's static fields initialise, from the
        /// palette colour current at that moment. Every instance that sets no value of its own
        /// shares it, and a later theme change does not alter it.
        /// </summary>
        public static readonly DependencyProperty weldaVoSwitchOnBackgroundColorProperty =
            DependencyProperty.Register("weldaVoSwitchOnBackgroundColor", typeof(Brush),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.StrokeOuter)));
        /// <summary>
        /// The getter casts to SolidColorBrush, so any value stored in this property must be a
        /// solid brush for reads through this wrapper to succeed. The same holds for the other
        /// brush properties below.
        /// </summary>
        public SolidColorBrush weldaVoSwitchOnBackgroundColor
        {
            get => (SolidColorBrush)GetValue(weldaVoSwitchOnBackgroundColorProperty);
            set => SetValue(weldaVoSwitchOnBackgroundColorProperty, value);
        }

        /// <summary>
        /// The defaults pair up. The off track uses StrokeInner and the off circle StrokeOuter,
        /// while the on state reverses them: track StrokeOuter, circle StrokeInner.
        /// </summary>
        public static readonly DependencyProperty weldaVoSwitchOffBackgroundColorProperty =
            DependencyProperty.Register("weldaVoSwitchOffBackgroundColor", typeof(Brush),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.StrokeInner)));
        public SolidColorBrush weldaVoSwitchOffBackgroundColor
        {
            get => (SolidColorBrush)GetValue(weldaVoSwitchOffBackgroundColorProperty);
            set => SetValue(weldaVoSwitchOffBackgroundColorProperty, value);
        }

        /// <summary>
        /// Border colours default to transparent when on and StrokeOuter when off.
        /// </summary>
        public static readonly DependencyProperty weldaVoSwitchOnBorderColorProperty =
            DependencyProperty.Register("weldaVoSwitchOnBorderColor", typeof(Brush),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.Transparent)));
        public SolidColorBrush weldaVoSwitchOnBorderColor
        {
            get => (SolidColorBrush)GetValue(weldaVoSwitchOnBorderColorProperty);
            set => SetValue(weldaVoSwitchOnBorderColorProperty, value);
        }

        public static readonly DependencyProperty weldaVoSwitchOffBorderColorProperty =
            DependencyProperty.Register("weldaVoSwitchOffBorderColor", typeof(Brush),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.StrokeOuter)));
        public SolidColorBrush weldaVoSwitchOffBorderColor
        {
            get => (SolidColorBrush)GetValue(weldaVoSwitchOffBorderColorProperty);
            set => SetValue(weldaVoSwitchOffBorderColorProperty, value);
        }

        public static readonly DependencyProperty weldaVoSwitchBorderRadiusProperty =
            DependencyProperty.Register("weldaVoSwitchBorderRadius", typeof(CornerRadius),
                typeof(weldaVoSwitch), new PropertyMetadata(new CornerRadius(11)));
        public CornerRadius weldaVoSwitchBorderRadius
        {
            get => (CornerRadius)GetValue(weldaVoSwitchBorderRadiusProperty);
            set => SetValue(weldaVoSwitchBorderRadiusProperty, value);
        }

        /// <summary>
        /// The default is cast to double because the property type is double. A plain 17 would box
        /// as an int, and registration would throw.
        /// </summary>
        public static readonly DependencyProperty weldaVoSwitchCircleSizeProperty =
            DependencyProperty.Register("weldaVoSwitchCircleSize", typeof(double),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata((double)17));
        public double weldaVoSwitchCircleSize
        {
            get => (double)GetValue(weldaVoSwitchCircleSizeProperty);
            set => SetValue(weldaVoSwitchCircleSizeProperty, value);
        }

        public static readonly DependencyProperty weldaVoSwitchCircleOnBackgroundColorProperty =
            DependencyProperty.Register("weldaVoSwitchCircleOnBackgroundColor", typeof(Brush),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.StrokeInner)));
        public SolidColorBrush weldaVoSwitchCircleOnBackgroundColor
        {
            get => (SolidColorBrush)GetValue(weldaVoSwitchCircleOnBackgroundColorProperty);
            set => SetValue(weldaVoSwitchCircleOnBackgroundColorProperty, value);
        }

        public static readonly DependencyProperty weldaVoSwitchCircleOffBackgroundColorProperty =
            DependencyProperty.Register("weldaVoSwitchCircleOffBackgroundColor", typeof(Brush),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata(new SolidColorBrush(MediaConverter.StrokeOuter)));
        public SolidColorBrush weldaVoSwitchCircleOffBackgroundColor
        {
            get => (SolidColorBrush)GetValue(weldaVoSwitchCircleOffBackgroundColorProperty);
            set => SetValue(weldaVoSwitchCircleOffBackgroundColorProperty, value);
        }

        public static readonly DependencyProperty weldaVoSwitchOffTextProperty =
            DependencyProperty.Register("weldaVoSwitchOffText", typeof(string),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata("Off"));
        public string? weldaVoSwitchOffText
        {
            get => (string)GetValue(weldaVoSwitchOffTextProperty);
            set => SetValue(weldaVoSwitchOffTextProperty, value);
        }

        public static readonly DependencyProperty weldaVoSwitchOnTextProperty =
            DependencyProperty.Register("weldaVoSwitchOnText", typeof(string),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata("On"));
        public string? weldaVoSwitchOnText
        {
            get => (string)GetValue(weldaVoSwitchOnTextProperty);
            set => SetValue(weldaVoSwitchOnTextProperty, value);
        }

        /// <summary>
        /// NotDataBindable means this property cannot be the target of a data binding; set it as a
        /// plain value in XAML or code.
        /// </summary>
        public static readonly DependencyProperty weldaVoSwitchLabelModeProperty =
            DependencyProperty.Register("weldaVoSwitchLabelMode", typeof(LabelMode),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata(LabelMode.InsideSwitch, FrameworkPropertyMetadataOptions.NotDataBindable));
        public LabelMode weldaVoSwitchLabelMode
        {
            get => (LabelMode)GetValue(weldaVoSwitchLabelModeProperty);
            set => SetValue(weldaVoSwitchLabelModeProperty, value);
        }

        /// <summary>
        /// InsideSwitch, the default, is 0; the explicit numbers keep each member's value fixed if
        /// members are reordered.
        /// </summary>
        public enum LabelMode
        {
            InsideSwitch = 0,
            RightSideOfSwitch = 1,
            LeftSideOfSwitch = 2
        }

        /// <summary>
        /// The default size is 50 wide by 25 high, held apart from the inherited Width and Height.
        /// </summary>
        public static readonly DependencyProperty weldaVoSwitchWidthProperty =
            DependencyProperty.Register("weldaVoSwitchWidth", typeof(double),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata((double)50));
        public double weldaVoSwitchWidth
        {
            get => (double)GetValue(weldaVoSwitchWidthProperty);
            set => SetValue(weldaVoSwitchWidthProperty, value);
        }

        public static readonly DependencyProperty weldaVoSwitchHeightProperty =
            DependencyProperty.Register("weldaVoSwitchHeight", typeof(double),
                typeof(weldaVoSwitch), new FrameworkPropertyMetadata((double)25));
        public double weldaVoSwitchHeight
        {
            get => (double)GetValue(weldaVoSwitchHeightProperty);
            set => SetValue(weldaVoSwitchHeightProperty, value);
        }

        /// <summary>
        /// Points the default style key at this type, so WPF looks up a style keyed by
        /// weldaVoSwitch instead of ToggleButton's. Without such a style in the theme resources,
        /// the control has no template.
        /// </summary>
        static weldaVoSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoSwitch), new FrameworkPropertyMetadata(typeof(weldaVoSwitch)));
        }
    }
}

/*
 * A ToolTip subclass that adds a corner-radius dependency property, defaulting to square corners,
 * and looks up its own default style instead of the base ToolTip style.
 */
using System.Windows;
using System.Windows.Controls;

namespace lordeTo.ToolTips
{
    public class weldaVoToolTip : ToolTip
    {
        public static readonly DependencyProperty weldaVoToolTipBorderCornerRadiusProperty =
            DependencyProperty.Register("weldaVoToolTipBorderCornerRadius", typeof(CornerRadius), typeof(weldaVoToolTip),
                new PropertyMetadata(new CornerRadius(0)));

        public CornerRadius weldaVoToolTipBorderCornerRadius
        {
            get { return (CornerRadius)GetValue(weldaVoToolTipBorderCornerRadiusProperty); }
            set { SetValue(weldaVoToolTipBorderCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Overriding the style key makes WPF look up a theme style keyed by this type, so this
        /// control does not pick up ToolTip's default template.
        /// </summary>
        static weldaVoToolTip()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoToolTip),
                new FrameworkPropertyMetadata(typeof(weldaVoToolTip)));
        }
    }
}

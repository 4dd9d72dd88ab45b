/*
 * A WPF Button that adds a bindable corner radius and an optional toggle state. When toggle mode
 * is on, each click flips the checked flag before the normal click handling runs; otherwise a
 * click clears it. The toggle and checked flags are plain properties over private fields, so
 * changing them raises no dependency property notification.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

#endregion

namespace lordeTo.Buttons
{
    public class weldaVoButton : Button
    {
        private bool _weldaVoButtonIsToggle;
        private bool _weldaVoButtonIsChecked;

        public static readonly DependencyProperty weldaVoButtonBorderRadiusProperty = DependencyProperty.Register(
            "weldaVoButtonBorderRadius", // Property name
            typeof(CornerRadius), // Property type
            typeof(weldaVoButton), // Owner type
            new PropertyMetadata(new CornerRadius(0)) // Default value
        );

        public CornerRadius weldaVoButtonBorderRadius
        {
            get { return (CornerRadius)GetValue(weldaVoButtonBorderRadiusProperty); }
            set { SetValue(weldaVoButtonBorderRadiusProperty, value); }
        }

        public bool weldaVoButtonIsToggle
        {
            get { return _weldaVoButtonIsToggle; }
            set { _weldaVoButtonIsToggle = value; }
        }

        public bool weldaVoButtonIsChecked
        {
            get { return _weldaVoButtonIsChecked; }
            set { _weldaVoButtonIsChecked = value; }
        }

        /// <summary>
        /// The static constructor for the weldaVoButton class.
        /// </summary>
        static weldaVoButton()
        {
            // Makes WPF look up the default style keyed by this type instead of the one for
            // Button.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoButton), new FrameworkPropertyMetadata(typeof(weldaVoButton)));
        }

        /// <summary>
        /// Example: with toggle on and checked false, two clicks give true and then false; with
        /// toggle off, every click leaves checked false. The flag changes before base.OnClick, so
        /// Click handlers already see the new value.
        /// </summary>
        protected override void OnClick()
        {
            if (_weldaVoButtonIsToggle)
            {
                _weldaVoButtonIsChecked = !_weldaVoButtonIsChecked;
            }
            else
            {
                _weldaVoButtonIsChecked = false;
            }
            base.OnClick();
        }
    }
}

/*
 * Defines a tab header control with no content area that raises a bubbling close event when the
 * close button in its template is clicked. OnApplyTemplate finds the button named
 * PART_TabItemCloseButton and wires its Click to OnweldaVoNoContentTabItemClickClose, which raises
 * the event. Handlers on the item or any ancestor then receive it. Each instance also carries its
 * own identifier string and a close-button visibility value for the template.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace lordeTo.Tab
{
    public class weldaVoNoContentTabItem : ContentControl
    {
        public event RoutedEventHandler weldaVoNoContentTabItemClickClose
        {
            add
            {
                AddHandler(weldaVoNoContentTabItemClickCloseEvent, value);
            }
            remove
            {
                RemoveHandler(weldaVoNoContentTabItemClickCloseEvent, value);
            }
        }

        public static readonly DependencyProperty weldaVoTabNoContentItemBorderRadiusProperty =
            DependencyProperty.Register("weldaVoTabNoContentItemBorderRadius", typeof(CornerRadius),
                typeof(weldaVoNoContentTabItem), new PropertyMetadata(new CornerRadius(0)));
        public CornerRadius weldaVoTabNoContentItemBorderRadius
        {
            get => (CornerRadius)GetValue(weldaVoTabNoContentItemBorderRadiusProperty);
            set => SetValue(weldaVoTabNoContentItemBorderRadiusProperty, value);
        }

        public static readonly DependencyProperty weldaVoCloseButtonVisibleProperty =
            DependencyProperty.Register("weldaVoCloseButtonVisible", typeof(Visibility),
                typeof(weldaVoNoContentTabItem), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Bubble routing lets a parent element handle closes for all of its tabs with one handler.
        /// </summary>
        public static readonly RoutedEvent weldaVoNoContentTabItemClickCloseEvent =
            EventManager.RegisterRoutedEvent("weldaVoNoContentTabItemClickClose", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(weldaVoNoContentTabItem));

        /// <summary>
        /// A new GUID string is made for each instance and stays fixed for that instance's
        /// lifetime, so two items with the same header can still be told apart.
        /// </summary>
        readonly string _weldaVoControlId = Guid.NewGuid().ToString();

        Button? _tabItemCloseButton;

        /// <summary>
        ///     Control ID
        /// </summary>
        public string weldaVoControlId => _weldaVoControlId;

        /// <summary>
        ///     Visibility of close button in the header.
        /// </summary>
        public Visibility weldaVoCloseButtonVisible
        {
            get => (Visibility)GetValue(weldaVoCloseButtonVisibleProperty);
            set => SetValue(weldaVoCloseButtonVisibleProperty, value);
        }

        static weldaVoNoContentTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoNoContentTabItem), new FrameworkPropertyMetadata(typeof(weldaVoNoContentTabItem)));
        }

        protected virtual void OnweldaVoNoContentTabItemClickClose()
        {
            // The close button is passed as the source, so handlers see it, not this item, as
            // e.Source.
            RaiseEvent(new RoutedEventArgs(weldaVoNoContentTabItemClickCloseEvent, _tabItemCloseButton));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ApplyTemplate();

            _tabItemCloseButton = Template.FindName("PART_TabItemCloseButton", this) as Button;
            // If the template has no part with that name, the item still displays but never raises
            // the close event.
            if (_tabItemCloseButton != null)
            {
                _tabItemCloseButton.Click += (sender, args) => { OnweldaVoNoContentTabItemClickClose(); };
            }
        }
    }
}

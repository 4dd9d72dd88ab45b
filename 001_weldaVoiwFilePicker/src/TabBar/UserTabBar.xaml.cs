/*
 * Code-behind for a user tab bar control. It exposes the items, the empty-list message and the
 * add-button tooltip as dependency properties. It re-raises the inner tab control's selection, add
 * and close events as its own, with this control as sender. SelectedUserItem translates a user id
 * or a user item into a SelectedIndex on the inner list. Keyboard handling lets End jump to the
 * last tab and Delete close the focused tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace weldaVo.iwFilePicker.TabBar
{
    public partial class UserTabBar : UserControl, IFilePickerUserTabBarView, IFilePickerCtrl
    {
        /// <summary>
        /// Raised from the Loaded handler with the original sender and empty arguments.
        /// </summary>
        public event EventHandler ControlLoaded;
        /// <summary>
        /// Registered without metadata, so its default value is null.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(System.Collections.IEnumerable),
                typeof(UserTabBar));
        public static readonly DependencyProperty NoRecordMessageProperty =
            DependencyProperty.Register("NoRecordMessage", typeof(string), typeof(UserTabBar),
                new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty AddButtonToolTipProperty =
            DependencyProperty.Register("AddButtonToolTip", typeof(string), typeof(UserTabBar),
                new PropertyMetadata(string.Empty));

        public System.Collections.IEnumerable ItemsSource
        {
            get => (System.Collections.IEnumerable) GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string NoRecordMessage
        {
            get => (string) GetValue(NoRecordMessageProperty);
            set => SetValue(NoRecordMessageProperty, value);
        }
        public object SelectedUserItem
        {
            // Null when the UserTab part has not been created yet.
            get => UserTab?.SelectedItem;
            set
            {
                // -1 means no selection, and it stays -1 when nothing matches.
                int updatingSelectedValue = -1;

                if (UserTab == null)
                {
                    return;
                }


                // A null value clears the selection.
                if (value == null)
                {
                    UserTab.SelectedIndex = updatingSelectedValue;
                    return;
                }

                // Every item is cast to TabBarUserItem, so any other item type throws. Ids compare
                // case-insensitively through ToUpper: setting "abc" selects the first item whose
                // UserId is "ABC" and stops there. An empty string, or a value that is neither a
                // string nor exactly a TabBarUserItem (a subclass fails the type check), never
                // matches.
                for (int serverTabIndex = 0; serverTabIndex < UserTab.Items.Count; serverTabIndex++)
                {
                    if (value is string && !string.IsNullOrEmpty(value.ToString()))
                    {
                        if (((TabBarUserItem)UserTab.Items[serverTabIndex]).UserId.ToUpper() == value.ToString().ToUpper())
                        {
                            updatingSelectedValue = serverTabIndex;
                            break;
                        }
                    }
                    else if (value.GetType() == typeof(TabBarUserItem))
                    {
                        if (((TabBarUserItem)UserTab.Items[serverTabIndex]).UserId.ToUpper() == ((TabBarUserItem)value).UserId.ToUpper())
                        {
                            updatingSelectedValue = serverTabIndex;
                            break;
                        }
                    }

                }
                UserTab.SelectedIndex = updatingSelectedValue;
            }
        }
        public string AddButtonToolTip
        {
            get => (string) GetValue(AddButtonToolTipProperty);
            set => SetValue(AddButtonToolTipProperty, value);
        }

        public string AutomationId { get; set; } = "";
        public string AutomationHelpText { get; set; } = "";

        /// <summary>
        /// Explicit implementation mapping the interface's Visibility onto the control's own.
        /// </summary>
        Visibility IFilePickerUserTabBarView.Visibility
        {
            get => Visibility;
            set => Visibility = value;
        }

        /// <summary>
        /// Explicit implementation mapping the interface's DataContext onto the control's own.
        /// </summary>
        object IFilePickerCtrl.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        public UserTabBar()
        {
            InitializeComponent();
        }
        public event RoutedEventHandler UserControlUserTabSelectionChanged;
        private void weldaVoNoContentTab_weldaVoNoContentTabSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Each of these forwarders invokes a local copy of the delegate and passes this
            // control, not the inner tab control, as sender.
            RoutedEventHandler userControlUserTabSelectionChanged = UserControlUserTabSelectionChanged;
            userControlUserTabSelectionChanged?.Invoke(this, e);
        }

        public event RoutedEventHandler UserControlUserTabAddItemClick;
        private void weldaVoNoContentTab_weldaVoNoContentTabAddItemClick(object sender, RoutedEventArgs e)
        {
            RoutedEventHandler userControlUserTabAddItemClick = UserControlUserTabAddItemClick;
            userControlUserTabAddItemClick?.Invoke(this, e);
        }

        public event RoutedEventHandler UserControlUserTabItemCloseClick;
        private void weldaVoNoContentTab_weldaVoTabItemCloseClick(object sender, RoutedEventArgs e)
        {
            RoutedEventHandler userControlUserTabItemCloseClick = UserControlUserTabItemCloseClick;
            userControlUserTabItemCloseClick?.Invoke(this, e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            EventHandler controlLoaded = ControlLoaded;
            controlLoaded?.Invoke(sender, EventArgs.Empty);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only keys pressed on a tab item are handled; keys from other elements pass through
            // untouched.
            if (!(e.OriginalSource is ListBoxItem))
            {
                return;
            }

            // Looked up for every key, although only End uses it; with no items the index passed
            // is -1.
            var lastItem = UserTab.GetContainerListBoxItemFromIndex((UserTab.Items.Count - 1)); 
            switch (e.Key)
            {
                case Key.End:
                    {
                        // Pressing "End" (instead of "Ctrl + End") moves focus to the last item
                        e.Handled = true;
                        Keyboard.Focus(lastItem);
                        break;
                    }
                case Key.Delete:
                    {
                        // Delete raises the same close event as the close button, with the key
                        // event as the argument, but not for a tab whose close button is hidden.
                        // Focus then moves to the item that is selected after handlers have
                        // closed the tab.
                        if (((ListBoxItem)e.OriginalSource).DataContext is TabBarUserItem userItem && userItem.weldaVoCloseButtonVisible != Visibility.Visible)
                        {
                            break;
                        }

                        // The key is not marked Handled, so it keeps routing after the close
                        // handlers run. Unlike the other forwarders, this one passes the handler's
                        // sender rather than this control.
                        UserControlUserTabItemCloseClick?.Invoke(sender, e);
                        // If no tab is selected after closing, SelectedIndex is -1; focus moves
                        // only when the lookup returns a container.
                        var focusedItem = UserTab.GetContainerListBoxItemFromIndex(UserTab.SelectedIndex);
                        if (focusedItem != null)
                        {
                            Keyboard.Focus(focusedItem);
                        }
                        
                        break;
                    }
            }

        }
    }
}

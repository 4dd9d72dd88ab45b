/*
 * A user control that wraps a tab list named SearchTabBarNoContentTab and exposes it for binding
 * and for view interfaces. Dependency properties carry the items, selection and the empty-list
 * message. Tab events from the inner control are raised again as this control's own events, with
 * this control as sender, so listeners need not know the inner control. The load event passes on
 * the original sender instead. A key handler moves focus to the last tab on End.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using lordeTo.Tab;
using weldaVo.iwFilePicker.SearchPanel;

namespace weldaVo.iwFilePicker.TabBar
{
	public partial class SearchTabBar : UserControl, IFilePickerSearchTabBarView
	{
		/// <summary>
		/// Two-way binding is the default, so a plain binding in markup also writes changes back to
		/// the source.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(SearchTabBar), new FrameworkPropertyMetadata((object)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public static readonly DependencyProperty NoRecordMessageProperty = DependencyProperty.Register("NoRecordMessage", typeof(string), typeof(SearchTabBar), new PropertyMetadata((object)string.Empty));
		/// <summary>
		/// Starts at -1, the usual Selector value for no selection.
		/// </summary>
		public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(SearchTabBar), new PropertyMetadata((object)-1));
		public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(SearchTabBar), new PropertyMetadata((PropertyChangedCallback)null));

		public string AutomationId { get; set; } = "";
		public string AutomationHelpText { get; set; } = "";
		public event EventHandler ControlLoaded;

		public event EventHandler UserControlSearchTabSelectionChanged;

		public event RoutedEventHandler UserControlSearchTabAddItemClick;

		public event RoutedEventHandler UserControlSearchTabItemCloseClick;

		public event EventHandler CloseSearchClick;

		public event EventHandler<SearchType> PressButtonOverlayClicked;

		public SearchItem SearchItem { get; set; }

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public string NoRecordMessage
		{
			get => (string)GetValue(NoRecordMessageProperty);
			set => SetValue(NoRecordMessageProperty, value);
		}

		public int SelectedIndex
		{
			get => (int)GetValue(SelectedIndexProperty);
			set => SetValue(SelectedIndexProperty, value);
		}

		public object SelectedValue
		{
			get => GetValue(SelectedValueProperty);
			set => SetValue(SelectedValueProperty, value);
		}

		Visibility IFilePickerSearchTabBarView.Visibility
		{
			get => base.Visibility;
			set => base.Visibility = value;
		}

		/// <summary>
		/// Exceptions raised while assigning DataContext are caught and dropped, so callers never
		/// see them.
		/// </summary>
		public object ViewDataContext
		{
			get => DataContext;
			set
			{
				try
				{
					DataContext = value;
				}
				catch (Exception)
				{
				}
			}
		}

		object IFilePickerSearchTabBarView.FindResource(object ImageKey)
		{
			return FindResource(ImageKey);
		}

		/// <summary>
		/// Returns null and ignores writes until the inner tab control exists, which is only after
		/// InitializeComponent has run.
		/// </summary>
		public object SelectedSearchTabBarItem
		{
			get => SearchTabBarNoContentTab != null ? ((Selector)SearchTabBarNoContentTab).SelectedItem : null;
			set
			{
				if (SearchTabBarNoContentTab != null)
					((Selector)SearchTabBarNoContentTab).SelectedItem = value;
			}
		}

		/// <summary>
		/// The explicit interface version assigns DataContext without the exception handling used
		/// by ViewDataContext.
		/// </summary>
		object IFilePickerCtrl.DataContext
		{
			get => DataContext;
			set => DataContext = value;
		}

		public SearchTabBar()
		{
			InitializeComponent();
		}

		private void weldaVoNoContentTab_weldaVoNoContentTabSelectionChanged(object sender, RoutedEventArgs e)
		{
			UserControlSearchTabSelectionChanged?.Invoke(this, e);
		}

		private void weldaVoNoContentTab_weldaVoNoContentTabAddItemClick(object sender, RoutedEventArgs e)
		{
			UserControlSearchTabAddItemClick?.Invoke(this, e);
		}

		private void weldaVoNoContentTab_weldaVoTabItemCloseClick(object sender, RoutedEventArgs e)
		{
			UserControlSearchTabItemCloseClick?.Invoke(this, e);
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			ControlLoaded?.Invoke(sender, EventArgs.Empty);
		}

		/// <summary>
		/// Handling only End on a list box item marks the event handled, which stops the default
		/// End behaviour, and focuses the container of the item at index Count - 1.
		/// </summary>
		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.OriginalSource is ListBoxItem && e.Key == Key.End)
			{
				e.Handled = true;
				Keyboard.Focus(SearchTabBarNoContentTab.GetContainerListBoxItemFromIndex(((ItemsControl)SearchTabBarNoContentTab).Items.Count - 1));
			}
		}
	}
}

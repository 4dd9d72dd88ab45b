using lordeTo.Themes;

using weldaVo.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace lordeTo.ScrollBars
{
    #region weldaVoScrollBar

    public class weldaVoScrollBar : ScrollBar
    {
        private const double _defaultStep = 16.0;

        private double? _itemHeight;
        private ScrollViewer _scrollViewer;
        private ItemsControl _itemsControl;
        private SolidColorBrush _backgroundBrush;

        static weldaVoScrollBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(weldaVoScrollBar), new FrameworkPropertyMetadata(typeof(weldaVoScrollBar)));
        }

        public weldaVoScrollBar()
        {

            // The brush is created once per instance here and only applied in Loaded, so a
            // Background or BorderBrush set before load is replaced by the theme surface colour.
            MediaConverter.GetOrCreateBrush(ref _backgroundBrush, ThemeManager.FigmaColors.ScrollSurface);
            Loaded += new RoutedEventHandler(weldaVoScrollBar_Loaded);

        }

        /// <summary>
        /// Background and border share one brush, so the track has no visible outline against the
        /// scroll surface.
        /// </summary>
        void weldaVoScrollBar_Loaded(Object sender, RoutedEventArgs e)
        {
            ScrollBar scrollBar = sender as ScrollBar;
            if (scrollBar != null)
            {
                scrollBar.Background = _backgroundBrush;
                scrollBar.BorderBrush = _backgroundBrush;
            }
        }

        // Find the Track and Thumb parts
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (Template.FindName("HorizontalTrack", this) is Track track)
            {
                if (track.Thumb is Thumb thumb)
                {
                    thumb.DragDelta += HorizontalThumb_DragDelta;
                }
            }

            if (Template.FindName("VerticalTrack", this) is Track verticalTrack)
            {
                if (verticalTrack.Thumb is Thumb verticalThumb)
                {
                    verticalThumb.DragDelta += VerticalThumb_DragDelta;
                }
            }

            if (Template.FindName("PART_LineUpButton", this) is RepeatButton lineUpButton)
            {
                lineUpButton.Click += LineUpButton_Click;
            }

            if (Template.FindName("PART_LineDownButton", this) is RepeatButton lineDownButton)
            {
                lineDownButton.Click += LineDownButton_Click;
            }
        }

        // Get the ScrollViewer in a ScrollBar
        public ScrollViewer GetScrollViewer()
        {
            if (_scrollViewer != null)
            {
                return _scrollViewer;
            }

            DependencyObject element = this;
            while (element != null)
            {
                if (element is ScrollViewer scrollViewer)
                {
                    _scrollViewer = scrollViewer;
                    break;
                }
                element = VisualTreeHelper.GetParent(element);
            }
            return _scrollViewer;
        }

        // Get the ItemsControl in a ScrollViewer
        private ItemsControl GetItemsControl(ScrollViewer scrollViewer)
        {
            if (_itemsControl != null)
            {
                return _itemsControl;
            }

            // Content that is not a FrameworkElement (for example a plain data object) yields
            // null, and the callers then do nothing.
            if (!(scrollViewer.Content is FrameworkElement element))
            {
                return null;
            }

            DependencyObject current = element;
            while (current != null)
            {
                if (current is ItemsControl itemsControl)
                {
                    _itemsControl = itemsControl;
                    break;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return _itemsControl;
        }

        // Get the average height of items in an ItemsControl
        private double? GetAverageItemHeight(ItemsControl itemsControl)
        {
            if (_itemHeight.HasValue)
            {
                return _itemHeight.Value;
            }

            // Sampling subset of items
            int actualCount = 0;
            double actualSum = 0;
            // Example: 10 items, 6 realized with heights 20, 20, 20, 30, 30, 30 gives an average
            // of 25.
            int sampleCount = Math.Min(42, itemsControl.Items.Count);
            ItemContainerGenerator generator = itemsControl.ItemContainerGenerator;
            for (int n = 0; n < sampleCount; n++)
            {
                if (generator.ContainerFromIndex(n) is FrameworkElement element)
                {
                    double height = element.ActualHeight;
                    actualSum += height;
                    actualCount++;
                }
            }
            if (actualCount > 0)
            {
                _itemHeight = actualSum / actualCount;
                return _itemHeight;
            }
            return null;
        }

        // Converts a thumb drag into the scroll bar's value units, which match the viewer's offset units.
        private static double GetValueChange(object sender, DragDeltaEventArgs e)
        {
            Track track = (Track)VisualTreeHelper.GetParent((Thumb)sender);
            return track.ValueFromDistance(e.HorizontalChange, e.VerticalChange);
        }

        // A ListBox scrolled by pixels, whose offsets are pixels rather than item counts.
        private static bool IsPixelScrolledListBox(ItemsControl itemsControl)
        {
            return itemsControl is ListBox && VirtualizingPanel.GetScrollUnit(itemsControl) == ScrollUnit.Pixel;
        }

        // Respond to some extra expected functionality

        private void LineUpButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is RepeatButton))
            {
                return;
            }

            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer == null)
            {
                return;
            }

            // With CanContentScroll the viewer scrolls logically. Only a pixel-unit ListBox gets the extra
            // pixel adjustment here; every other ItemsControl is left to the scroll bar's own line
            // handling.
            if (scrollViewer.CanContentScroll)
            {
                ItemsControl itemsControl = GetItemsControl(scrollViewer);
                if (itemsControl == null)
                {
                    return;
                }

                if (IsPixelScrolledListBox(itemsControl))
                {
                    double? step = GetAverageItemHeight(itemsControl);
                    // A missing or non-positive average returns before Handled is touched, so the
                    // click is handled only by the default path.
                    if (!step.HasValue || step.Value <= 0)
                    {
                        return;
                    }
                    // Subtract the item height less the default step
                    double newOffset = step.Value - _defaultStep;
                    double actualOffset = scrollViewer.VerticalOffset - newOffset;
                    // Clamped to 0..ScrollableHeight. A negative step (items shorter than 16)
                    // moves the offset the opposite way.
                    double clippedOffset = Math.Max(0, Math.Min(scrollViewer.ScrollableHeight, actualOffset));
                    scrollViewer.ScrollToVerticalOffset(clippedOffset);

                    // Allow the ScrollBar to respond to the RepeatButton click
                    e.Handled = false;
                    return;
                }

                if (itemsControl is DataGrid)
                {
                    // Allow the ScrollBar to respond to the RepeatButton click
                    e.Handled = false;
                    return;
                }

                // Allow the ScrollBar to respond to the RepeatButton click
                e.Handled = false;
                return;
            }

            // Scroll standard line up
            scrollViewer.LineUp();
            e.Handled = true;
        }

        private void LineDownButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is RepeatButton))
            {
                return;
            }

            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer == null)
            {
                return;
            }

            if (scrollViewer.CanContentScroll)
            {
                ItemsControl itemsControl = GetItemsControl(scrollViewer);
                if (itemsControl == null)
                {
                    return;
                }

                if (IsPixelScrolledListBox(itemsControl))
                {
                    double? step = GetAverageItemHeight(itemsControl);
                    if (!step.HasValue || step.Value <= 0)
                    {
                        return;
                    }
                    // Add the item height less the default step
                    double newOffset = step.Value - _defaultStep;
                    double actualOffset = scrollViewer.VerticalOffset + newOffset;
                    double clippedOffset = Math.Max(0, Math.Min(scrollViewer.ScrollableHeight, actualOffset));
                    scrollViewer.ScrollToVerticalOffset(clippedOffset);

                    // Allow the ScrollBar to respond to the RepeatButton click
                    e.Handled = false;
                    return;
                }

                if (itemsControl is DataGrid)
                {
                    // Allow the ScrollBar to respond to the RepeatButton click
                    e.Handled = false;
                    return;
                }

                // Allow the ScrollBar to respond to the RepeatButton click
                e.Handled = false;
                return;
            }

            // Scroll standard line down
            scrollViewer.LineDown();
            e.Handled = true;
        }

        private void HorizontalThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer == null)
            {

                return;
            }

            // Always update scroll position regardless of CanContentScroll
            double actualOffset = scrollViewer.HorizontalOffset + GetValueChange(sender, e);
            double clippedOffset = Math.Max(0, Math.Min(scrollViewer.ScrollableWidth, actualOffset));
            scrollViewer.ScrollToHorizontalOffset(clippedOffset);

            // Keep this flag to prevent duplicate processing
            e.Handled = true;
        }
        private void VerticalThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer == null)
            {
                return;
            }

            // Under logical scrolling the drag is converted into whole rows.
            // Sub-row movements are dropped and not accumulated, so a slow drag whose every delta
            // rounds to 0 never scrolls.
            if (scrollViewer.CanContentScroll)
            {
                ItemsControl itemsControl = GetItemsControl(scrollViewer);
                if (itemsControl == null)
                {

                    return;
                }

                double? step = GetAverageItemHeight(itemsControl);
                if (!step.HasValue || step.Value <= 0)
                {
                    return;
                }

                bool pixelUnit = IsPixelScrolledListBox(itemsControl);
                double change = GetValueChange(sender, e);
                // Math.Round uses banker's rounding. Example: a drag of 50 with step 20 gives 2.5,
                // which rounds to 2 rows.
                double rows = Math.Round(pixelUnit ? change / step.Value : change);
                if (rows != 0)
                {
                    if (pixelUnit)
                    {
                        // For a pixel-unit ListBox the offset is moved by rows times the average height.
                        // Example: 2 rows times 20 is 40.
                        double actualOffset = scrollViewer.VerticalOffset + (rows * step.Value);
                        double clippedOffset = Math.Max(0, Math.Min(scrollViewer.ScrollableHeight, actualOffset));
                        scrollViewer.ScrollToVerticalOffset(clippedOffset);
                        e.Handled = true;
                        return;
                    }

                    // Other cases add the row count itself, since their logical offset
                    // counts items. Example: 2 rows adds 2.
                    double newOffset = scrollViewer.VerticalOffset + rows;
                    double clippedOffset2 = Math.Max(0, Math.Min(scrollViewer.ScrollableHeight, newOffset));
                    scrollViewer.ScrollToVerticalOffset(clippedOffset2);
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                // Pixel scrolling follows the drag directly, clamped to 0..ScrollableHeight.
                double actualOffset = scrollViewer.VerticalOffset + GetValueChange(sender, e);
                double clippedOffset = Math.Max(0, Math.Min(scrollViewer.ScrollableHeight, actualOffset));
                scrollViewer.ScrollToVerticalOffset(clippedOffset);
                e.Handled = true;
                return;
            }
        }
    }

    #endregion

}

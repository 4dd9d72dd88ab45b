/*
 * A WPF dialog with two column lists, available and displayed, that turns button clicks, double
 * clicks, drag-and-drop and the Escape key into events for a listener that owns the column data.
 * The window keeps no column lists of its own. Moving columns raises paired add and remove events
 * with a snapshot of the ListBox selection. Reordering by drag writes the current and target
 * indexes onto the dragged Column and then raises UpdateListOnDragDrop. Save raises
 * SaveConfiguredChanges and then closes; cancel, close and Escape only close.
 */
using weldaVo.iwFilePicker.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace weldaVo.iwFilePicker.AddRemoveColumn
{
    /// <summary>
    /// Interaction logic for FilePickerAddRemoveColumnDialog.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class FilePickerAddRemoveColumnDialog : Window, IFilePickerAddRemoveColumnDialogView, IFilePickerCtrl
    {
        /// <summary>
        /// Holds the Column being dragged so the popup shown during a drag can present it; the
        /// preview mouse move handler sets it when a drag starts.
        /// </summary>
        public static readonly DependencyProperty DraggedItemProperty =
            DependencyProperty.Register(nameof(DraggedItem), typeof(FilePickerAddRemoveColumnDialogViewModel.Column), typeof(Window));
        public FilePickerAddRemoveColumnDialogViewModel.Column DraggedItem
        {
            get { return (FilePickerAddRemoveColumnDialogViewModel.Column)GetValue(DraggedItemProperty); }
            set { SetValue(DraggedItemProperty, value); }
        }
        /// <summary>
        /// Set to true by the reset button and to false by each move handler, including double
        /// clicks. Drag-drop and save leave it unchanged.
        /// </summary>
        public bool ResetClicked { get; set; }

        #region IFilePickerAddRemoveColumnDialogView implementation.

        /// <summary>
        /// Factory for the view, which by default builds this window; assigning another delegate
        /// makes callers get a different IFilePickerAddRemoveColumnDialogView.
        /// </summary>
        public static Func<IFilePickerAddRemoveColumnDialogView> CreateInstance { get; set; }
        = () => new FilePickerAddRemoveColumnDialog();

        public event EventHandler<List<object>> AddColumnToConfigureList;
        public event EventHandler<List<object>> AddColumnBackToAvailableList;
        public event EventHandler<List<object>> RemoveItemFromConfiguredList;
        public event EventHandler<List<object>> RemoveItemFromAvailableList;
        public event EventHandler MoveUpDisplayedItem;
        public event EventHandler MoveDownDisplayedItem;
        public event EventHandler MoveToTopDisplayedItem;
        public event EventHandler MoveToBottomDisplayedItem;
        public event EventHandler ResetToDefaultConfiguredList;
        public event EventHandler SaveConfiguredChanges;
        public event EventHandler UpdateListOnDragDrop;

        #endregion IFilePickerAddRemoveColumnDialogView implementation.

        public FilePickerAddRemoveColumnDialog()
        {
            InitializeComponent();
        }

        public string AutomationId { get; set; } = "";

        public string AutomationHelpText { get; set; } = "";

        /// <summary>
        /// A Window owner is used directly and a Control is mapped to its hosting window; any other
        /// value, including null, leaves Owner unset before the modal call.
        /// </summary>
        public Nullable<bool> ShowDialog(object owner)
        {
            switch (owner)
            {
                case Window window:
                    Owner = window;
                    break;
                case Control control:
                    Owner = Window.GetWindow(control);
                    break;
            }

            return base.ShowDialog();
        }

        private void OnMoveDownButtonClick(object sender, RoutedEventArgs e)
        {
            ResetClicked = false;
            MoveDownDisplayedItem?.Invoke(sender, e);
        }

        private void OnMoveUpButtonClick(object sender, RoutedEventArgs e)
        {
            ResetClicked = false;
            MoveUpDisplayedItem?.Invoke(sender, e);
        }

        private void OnMoveToTopButtonClick(object sender, RoutedEventArgs e)
        {
            ResetClicked = false;
            MoveToTopDisplayedItem?.Invoke(sender, e);
        }

        private void OnMoveToBottomButtonClick(object sender, RoutedEventArgs e)
        {
            ResetClicked = false;
            MoveToBottomDisplayedItem?.Invoke(sender, e);
        }

        private void OnResetToDefaultButtonClick(object sender, RoutedEventArgs e)
        {
            ResetClicked = true;
            ResetToDefaultConfiguredList?.Invoke(sender, e);
            // Runs after the listener has rebuilt the lists: it clears both selections and scrolls
            // both lists back to the top.
            ResetSelectedItemsAndPositions();
        }

        private void ResetSelectedItemsAndPositions()
        {
            AvailableColumnsListBox.SelectedItems.Clear();
            DisplayedColumnsListBox.SelectedItems.Clear();
            ListBoxHelper.ScrollToTop(AvailableColumnsListBox);
            ListBoxHelper.ScrollToTop(DisplayedColumnsListBox);
        }

        private void OnMoveToDisplayedColumnsButtonClick(object sender, RoutedEventArgs e)
        {
            ResetClicked = false;
            // The selection is copied into a new list so both events receive the same items, even
            // if the first handler changes the bound collections. The add event is raised before
            // the remove event.
            List<object> selectedItems = AvailableColumnsListBox.SelectedItems.Cast<object>().ToList();
            AddColumnToConfigureList?.Invoke(sender, selectedItems);
            RemoveItemFromAvailableList?.Invoke(sender, selectedItems);
        }

        private void OnMoveToAvailableColumnsButtonClick(object sender, RoutedEventArgs e)
        {
            ResetClicked = false;
            List<object> selectedItems = DisplayedColumnsListBox.SelectedItems.Cast<object>().ToList();
            AddColumnBackToAvailableList?.Invoke(sender, selectedItems);
            RemoveItemFromConfiguredList?.Invoke(sender, selectedItems);
        }

        private void OnDisplayedColumnsListBoxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only ListBoxItem senders can start a drag, and only while the left button is held;
            // other mouse moves do nothing.
            if (sender is not ListBoxItem draggedItem)
                return;

            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            // The popup opens before DoDragDrop, which returns only when the drag ends. If nothing
            // accepted the drop, the popup is closed here; otherwise the drop handler closes it.
            DraggedItemPopup.IsOpen = true;
            DraggedItem = draggedItem.DataContext as FilePickerAddRemoveColumnDialogViewModel.Column;

            ListBoxItem listBoxItem = (ListBoxItem)sender;
            // The dragged item becomes selected so the list shows which column is moving.
            listBoxItem.IsSelected = true;

            if (DragDrop.DoDragDrop(draggedItem, draggedItem.DataContext, DragDropEffects.Move) == DragDropEffects.None)
                DraggedItemPopup.IsOpen = false;
        }

        private void OnDisplayedColumnsListBoxDrop(object sender, DragEventArgs e)
        {
            if (sender is ListBoxItem target)
            {
                // The dialog only records positions and the listener performs the move. For
                // example, dragging the item at index 4 onto the item at index 1 sets CurrentIndex
                // 4 and NewIndex 1. If either object is not a Column, the event is still raised
                // with the indexes untouched.
                object dropedItemObject = e.Data.GetData(typeof(FilePickerAddRemoveColumnDialogViewModel.Column));
                object targetItemObject = target.DataContext;

                if (dropedItemObject is FilePickerAddRemoveColumnDialogViewModel.Column droppedItem 
                    && targetItemObject is FilePickerAddRemoveColumnDialogViewModel.Column targetItem)
                {
                    droppedItem.CurrentIndex = DisplayedColumnsListBox.Items.IndexOf(droppedItem);
                    droppedItem.NewIndex = DisplayedColumnsListBox.Items.IndexOf(targetItem);
                }

                UpdateListOnDragDrop?.Invoke(sender, e);
            }

            // Closes the popup whether or not the drop landed on a list item.
            DraggedItemPopup.IsOpen = false;
        }

        /// <summary>
        /// Keeps the popup under the cursor during the drag. The screen mouse position from Windows
        /// Forms is converted to popup coordinates and used as the placement rectangle at the
        /// popup's current size.
        /// </summary>
        private void OnDisplayedColumnsListGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            Size popupSize = new Size(DraggedItemPopup.ActualWidth, DraggedItemPopup.ActualHeight);

            var dragPosition = System.Windows.Forms.Control.MousePosition;
            var dragPoint = new Point(dragPosition.X, dragPosition.Y);
            Point dragPopupPoint = DraggedItemPopup.PointFromScreen(dragPoint);

            DraggedItemPopup.PlacementRectangle = new Rect(new Point(dragPopupPoint.X, dragPopupPoint.Y), popupSize);
        }

        /// <summary>
        /// Pressing and moving the mouse on the border drags the whole window.
        /// </summary>
        private void OnWindowBorderMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            DragMove();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnSaveChangesButtonClick(object sender, RoutedEventArgs e)
        {
            // The event is raised before Close so the listener can read the lists while the window
            // is still open.
            SaveConfiguredChanges?.Invoke(sender, e);
            Close();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnAvailableColumnsListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The move handler is reused with a default (null) RoutedEventArgs. The sender passed
            // on is the ListBox, not a button.
            OnMoveToDisplayedColumnsButtonClick(sender, default);
        }

        private void OnDisplayedColumnsListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OnMoveToAvailableColumnsButtonClick(sender, default);
        }

        /// <summary>
        /// Event handler to handles KeyEventArgs by closing this dialog, when Esc is pressed.
        /// </summary>
        /// <param name="sender">Source object which raised this event.</param>
        /// <param name="e">Event data for the KeyEventArgs class.</param>
        private void AddRemoveColumnDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e is null)
                return;

            // When Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            var key = (e.Key == Key.System) ? e.SystemKey : e.Key;
            if (key == Key.Escape)
            {
                // NOTE: If user is searching with esc key, then avoid closing the picker dialog.
                if (IsClearningText(e.Source))
                    return;

                // Marking the key handled stops it from travelling further once the dialog closes.
                // In the text-box case above, the key is not marked handled, so the event goes on
                // to the text box.
                e.Handled = true;
                Close();
            }
        }

        private static bool IsClearningText(object source)
        {
            // True only for a weldaVoTextBox source that currently holds text; an empty box lets
            // Escape close the dialog.
            return source is lordeTo.TextBox.weldaVoTextBox textBox && !string.IsNullOrEmpty(textBox.Text);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Detaches from the owner window on close so the owner no longer lists this dialog
            // among its owned windows.
            this.Owner = null;
            base.OnClosed(e);
        }
        /// <summary>
        /// Explicit interface member that forwards to the window's own DataContext.
        /// </summary>
        object IFilePickerCtrl.DataContext { get => DataContext; set => DataContext = value; }
    }
}

/*
 * Runs a multi-select dialog over a list box of records. It keeps the view model's SelectedItems
 * list in step with the user's selection, and restores the earlier selection if the dialog is not
 * confirmed. Setting ViewDataContext binds the view model, clears its search text and snapshots
 * the current selection. List-box selection changes then add or remove matching entries, and each
 * Reset of the list's items re-selects rows that match stored entries. Search-text and
 * Contains-option changes are raised as events only after the window has loaded, and Window_Closed
 * keeps or reverts the selection before detaching the data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using weldaVo.iwFilePicker.Spinner;
using lordeTo.Buttons;
using lordeTo.TextBox;

namespace weldaVo.iwFilePicker.AdvancedSearch.Controls
{
    /// <summary>
    /// Interaction logic for AdvancedSearchMultiSelectWndw.xaml
    /// </summary>
    public partial class AdvancedSearchMultiSelectWndw : IAdvancedSearchMultiSelectWndwView
    {
        #region Fields

        /// <summary>
        /// Set only through ViewDataContext; null when the assigned context is some other type.
        /// </summary>
        private AdvancedSearchMultiSelectCtrlViewModel _viewModel;
        /// <summary>
        /// References copied from SelectedItems when the view model is bound; Window_Closed assigns
        /// this list back to SelectedItems on cancel.
        /// </summary>
        private readonly List<IAdvancedSearchMultiSelectWndwRecordModel> _originalSelectedItems;

        /// <summary>
        /// Starts true, so closing by any route other than the OK button counts as a cancel.
        /// </summary>
        private bool _dialogCanceled = true;
        /// <summary>
        /// True until Window_Loaded, so text and radio-button changes made while the XAML
        /// initializes raise no events.
        /// </summary>
        private bool _dialogLoading = true;
        /// <summary>
        /// Set during Window_Closed so that clearing ItemsSource and the selection does not feed
        /// back into SelectedItems.
        /// </summary>
        private bool _dialogClosed;

        #endregion

        #region Properties   

        /// <summary>
        ///     Gets or sets the view's data context
        /// </summary>
        public object ViewDataContext
        {
            get => DataContext;
            set
            {
                DataContext = value;
                _viewModel = null;
                var viewModel = value as AdvancedSearchMultiSelectCtrlViewModel;
                if (viewModel != null)
                {                    
                    // The window's Name comes from the view model's Id.
                    Name = viewModel.Id.ToString();
                    _viewModel = viewModel;
                    _viewModel.SearchText = string.Empty;
                    // Guarantees a non-null list so the insert path can add to it.
                    if (_viewModel.SelectedItems == null)
                    {
                        _viewModel.SelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
                    }

                    // Taken after SelectedItems is known to be non-null; this snapshot is what a
                    // cancel restores.
                    StoreOriginalSelectedItems();
                }
            }
        }

        public IFilePickerSpinner SpinnerView => Spinner;

        public bool DialogCanceled => _dialogCanceled;

        #endregion

        #region Events

        public event EventHandler<string> SearchTextChanged;
        public event EventHandler<bool> ContainsCheckChanged;
        public event EventHandler MultiSelectWindowLoaded;
        public event EventHandler MultiSelectWindowClosed;

        #endregion

        public AdvancedSearchMultiSelectWndw()
        {
            _originalSelectedItems = new List<IAdvancedSearchMultiSelectWndwRecordModel>();
            InitializeComponent();
            ((INotifyCollectionChanged)RecordsListBox.Items).CollectionChanged += RecordsListBoxItems_CollectionChanged;
        }

        /// <summary>
        /// A Reset arrives when the list box's items are replaced as a whole, for example by a new
        /// ItemsSource, and the stored selection is then reapplied to the new rows. Other actions,
        /// and resets during closing, are ignored.
        /// </summary>
        private void RecordsListBoxItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action != NotifyCollectionChangedAction.Reset || _dialogClosed) return; 

            SetUpSelectedItem();
        }

        #region Control Events

        private void RecordsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_dialogClosed) return;

            if (e == null) return;

            // Additions are processed before removals, and both use the id-based matching of
            // GetSelectedItemsRecordIndex rather than object identity.
            this.InsertSelectedItems(e.AddedItems);
            this.DeleteSelectedItems(e.RemovedItems);
        }

        private void InsertSelectedItems(IList selectedItems)
        {
            if (selectedItems == null) return;

            foreach (IAdvancedSearchMultiSelectWndwRecordModel record in selectedItems)
            {
                InsertSelectedItem(record);
            }
        }

        private void InsertSelectedItem(IAdvancedSearchMultiSelectWndwRecordModel record)
        {
            if (record == null) return;

            // The list-box row is flagged even when an equal entry is already stored, so the row
            // still shows as selected.
            record.Selected = true;

            if (GetSelectedItemsRecordIndex(record) < 0)
            {
                // A new record wrapping the same Object is stored instead of the row itself, so
                // SelectedItems holds its own instances whose Id and ParentId are derived from
                // that Object.
                _viewModel.SelectedItems.Add(new AdvancedSearchMultiSelectWndwRecordModel()
                {
                    Object = record.Object,
                    Selected = record.Selected
                });
            }
        }

        private void DeleteSelectedItems(IList selectedItems)
        {
            if (selectedItems == null) return;

            foreach (IAdvancedSearchMultiSelectWndwRecordModel record in selectedItems)
            {
                // Records no longer in the list were dropped by a reset, not deselected by the user.
                if (!RecordsListBox.Items.Contains(record)) continue;
                DeleteSelectedItem(record);
            }
        }

        private void DeleteSelectedItem(IAdvancedSearchMultiSelectWndwRecordModel record)
        {
            if (record == null || !(_viewModel.SelectedItems is List<IAdvancedSearchMultiSelectWndwRecordModel>)) return;

            // The row is unflagged before the lookup, so it is cleared even when no matching entry
            // is stored.
            record.Selected = false;

            var recordIndex = GetSelectedItemsRecordIndex(record);
            if (GetSelectedItemsRecordIndex(record) < 0) return;

            // Removes the stored entry with the same Id (and ParentId for custom attributes),
            // which can be a different instance from the row.
            _viewModel.SelectedItems.RemoveAt(recordIndex);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _dialogLoading = false;
            MultiSelectWindowLoaded?.Invoke(this, e);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Only this path clears the cancel flag before closing.
            _dialogCanceled = false;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ContainsRadioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_dialogLoading) return;

            if (sender is RadioButton)
            {
                // Reports true only when the Contains button is checked; a null IsChecked counts
                // as false.
                ContainsCheckChanged?.Invoke(this, ContainsRadioButton.IsChecked == true);
            }
        }

        private void SearchweldaVoTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_dialogLoading) return;

            if (sender is weldaVoTextBox textBox)
            {
                SearchTextChanged?.Invoke(this, textBox.Text);
            }
        }

        /// <summary>
        /// Order matters. The selection is reverted on cancel before the list box is detached, and
        /// the closed flag stays set while ItemsSource and SelectedItems are cleared, so those
        /// changes skip the selection handlers.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            _dialogClosed = true;
            // With no bound view model the method returns with the closed flag still set.
            if (_viewModel == null)
            {
                return;
            }

            if (_dialogCanceled)
            {
                // Replaces the list instance rather than editing it, so entries added or removed
                // during the dialog are discarded.
                _viewModel.SelectedItems = _originalSelectedItems;
            }

            RecordsListBox.ItemsSource = null;
            RecordsListBox.SelectedItems.Clear();
            // Cleared again after teardown so that later selection and reset events are processed.
            _dialogClosed = false;
            DataContext = null;
            MultiSelectWindowClosed?.Invoke(sender, e);
        }

        #endregion

        /// <summary>
        /// Returns the position of the stored entry that matches record, or -1 when there is none,
        /// record is null, or SelectedItems is not a List of record models. Ids are compared after
        /// trimming, so ' X ' matches 'X'. When both sides wrap a custom attribute, ParentId must
        /// also match, so two attributes named 'X' under different parents stay distinct.
        /// </summary>
        private int GetSelectedItemsRecordIndex(IAdvancedSearchMultiSelectWndwRecordModel record)
        {
            var viewRecordsList = new List<IAdvancedSearchMultiSelectWndwRecordModel>();

            if (record == null || !(_viewModel.SelectedItems is List<IAdvancedSearchMultiSelectWndwRecordModel>)) return -1;

            var selectedItemsList = _viewModel.SelectedItems as List<IAdvancedSearchMultiSelectWndwRecordModel>;
            if (selectedItemsList != null)
            {
                viewRecordsList = selectedItemsList;
            }


            for (var i = 0; i < viewRecordsList.Count; i++)
            {
                var modelRecord = viewRecordsList[i];

                if (modelRecord.Object is IWInterfaces.IWCustomAttribute && record.Object is IWInterfaces.IWCustomAttribute)
                {
                    if (modelRecord.Id.Trim() == record.Id.Trim() &&
                        modelRecord.ParentId.Trim() == record.ParentId.Trim())
                        return i;
                }
                else
                {
                    if (modelRecord.Id.Trim() == record.Id.Trim())
                        return i;
                }
            }

            return -1;
        }

        private void StoreOriginalSelectedItems()
        {
            if(_viewModel == null || _viewModel.SelectedItems == null) return;
            foreach (var item in _viewModel.SelectedItems)
            {
                _originalSelectedItems.Add((IAdvancedSearchMultiSelectWndwRecordModel)item);
            }
        }

        /// <summary>
        /// Called on each Reset of the list box's items: for every stored entry, it selects the
        /// matching rows among the view model's SecondValue records. Each added selection raises
        /// SelectionChanged, whose insert path finds the entry already stored and adds no
        /// duplicate.
        /// </summary>
        public void SetUpSelectedItem()
        {
            if (_viewModel.SelectedItems == null) return;
            foreach (var item in _viewModel.SelectedItems)
            {
                SetUpSelectedItem((IAdvancedSearchMultiSelectWndwRecordModel)item, _viewModel.SecondValue);
            }
        }

        private void SetUpSelectedItem(IAdvancedSearchMultiSelectWndwRecordModel item, object values)
        {
            if (values == null) return;

            // SecondValue is cast to a List of record models. The same Id and ParentId rules as
            // GetSelectedItemsRecordIndex decide a match, and every matching row is selected.
            foreach (IAdvancedSearchMultiSelectWndwRecordModel validItem in (List<IAdvancedSearchMultiSelectWndwRecordModel>) _viewModel.SecondValue)
            {
                if (item.Object is IWInterfaces.IWCustomAttribute && validItem.Object is IWInterfaces.IWCustomAttribute)
                {
                    if (item.Id.Trim() == validItem.Id.Trim() && item.ParentId.Trim() == validItem.ParentId.Trim())
                    {
                        validItem.Selected = true;
                        RecordsListBox.SelectedItems.Add(validItem);
                    }
                }
                else
                {
                    if (item.Id.Trim() == validItem.Id.Trim())
                    {
                        validItem.Selected = true;
                        RecordsListBox.SelectedItems.Add(validItem);
                    }
                }
            }
        }
    }
}

/*
 * Persists the user's column sorting of WPF DataGrids between sessions. Setting PersistSort to
 * true hooks the grid's Loaded, Unloaded, Sorting and ItemsSource changes. A Loaded event, an
 * ItemsSource change or a SettingsKey change reapplies the saved sort, and each user sort is
 * written back after the DataGrid has applied it. Sorts are kept per key (SettingsKey, or the
 * grid's Name when that is blank) in the store that GridSortSettingsHelper reads and writes, and
 * that helper's default rules are used for keys that were never saved. NAME is added as an
 * ascending tie-breaker.
 */
using weldaVo.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace weldaVo.iwFilePicker.DataGrid
{
    /// <summary>
    /// One persisted sort level, made of a sort member path and a direction, serialized to JSON as
    /// is.
    /// </summary>
    public class ColumnSortInfo
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }
    public static class GridSortPersistenceHelper
    {
        // --- AttachedProperty: PersistSort ---
        public static readonly DependencyProperty PersistSortProperty =
            DependencyProperty.RegisterAttached(
                "PersistSort",
                typeof(bool),
                typeof(GridSortPersistenceHelper),
                new PropertyMetadata(false, OnPersistSortChanged));

        // --- AttachedProperty: SettingsKey ---
        public static readonly DependencyProperty SettingsKeyProperty =
            DependencyProperty.RegisterAttached(
                "SettingsKey",
                typeof(string),
                typeof(GridSortPersistenceHelper),
                new PropertyMetadata(null, OnSettingsKeyChanged));

        public static void SetPersistSort(DependencyObject element, bool value)
        {
            element.SetValue(PersistSortProperty, value);
        }
        public static bool GetPersistSort(DependencyObject element)
        {
            return (bool)element.GetValue(PersistSortProperty);
        }
        public static void SetSettingsKey(DependencyObject element, string value)
        {
            element.SetValue(SettingsKeyProperty, value);
        }
        public static string GetSettingsKey(DependencyObject element)
        {
            return (string)element.GetValue(SettingsKeyProperty);
        }

        /// <summary>
        /// Watches DataGrid.ItemsSource, which has no CLR change event; this one static descriptor
        /// serves every grid, and each subscription is tied to the grid instance passed in.
        /// </summary>
        private static readonly DependencyPropertyDescriptor itemsSourcePropertyDescriptor =
            DependencyPropertyDescriptor.FromProperty(
                System.Windows.Controls.ItemsControl.ItemsSourceProperty,
                typeof(System.Windows.Controls.DataGrid));

        private static void OnPersistSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is System.Windows.Controls.DataGrid grid))
                return;

            // The callback runs only when the value actually changes, so true subscribes once and
            // false removes the same four hooks.
            if ((bool)e.NewValue)
            {
                grid.Loaded += OnGridLoaded;
                grid.Unloaded += OnGridUnloaded;
                grid.Sorting += OnGridSorting;
                itemsSourcePropertyDescriptor.AddValueChanged(grid, OnGridItemsSourceChanged);
            }
            else
            {
                grid.Loaded -= OnGridLoaded;
                grid.Unloaded -= OnGridUnloaded;
                grid.Sorting -= OnGridSorting;
                itemsSourcePropertyDescriptor.RemoveValueChanged(grid, OnGridItemsSourceChanged);
            }
        }
        private static void OnSettingsKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is System.Windows.Controls.DataGrid grid))
                return;

            // Clearing the key does not re-sort. A new key reapplies whatever is saved under it,
            // but only if PersistSort is already true, since ApplySavedSort checks that flag.
            if (e.NewValue == null)
                return;

            ApplySavedSort(grid);
        }
        private static void OnGridLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.DataGrid grid))
                return;
            // Removed before it is added, so the Unloaded and Loaded cycle, which drops the
            // watcher, restores exactly one subscription instead of one per load.
            itemsSourcePropertyDescriptor.RemoveValueChanged(grid, OnGridItemsSourceChanged);
            itemsSourcePropertyDescriptor.AddValueChanged(grid, OnGridItemsSourceChanged);
            ApplySavedSort(grid);
        }
        private static void OnGridUnloaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.DataGrid grid))
                return;
            itemsSourcePropertyDescriptor.RemoveValueChanged(grid, OnGridItemsSourceChanged);
        }
        private static void OnGridItemsSourceChanged(object sender, System.EventArgs e)
        {
            if (!(sender is System.Windows.Controls.DataGrid grid))
                return;
            ApplySavedSort(grid);
        }
        private static void ApplySavedSort(System.Windows.Controls.DataGrid grid)
        {
            Log.TraceEnter();
            if (!GetPersistSort(grid))
            {
                Log.TraceExit("PersistSort is not set, skipping sort application.");
                return;
            }
            // With no source or no items there is nothing to sort; a later ItemsSource change or
            // Loaded event tries again.
            if (grid.ItemsSource == null || grid.Items.Count == 0)
            {
                Log.TraceExit("ItemsSource is null or there are no items in grid, skipping sort application.");
                return;
            }
            var key = ResolveKey(grid);
            // The file is read again on every apply, so the latest saved sorts of every grid are
            // used.
            var sort = GridSortSettingsHelper.Load();
            List<ColumnSortInfo> settings;
            // if there are no saved settings, use the default settings if they exist
            if (!sort.TryGetValue(key, out settings))
            {
                // A default rule for the key becomes a one-level sort; with no default, the grid's
                // current sort and header arrows are left untouched.
                settings = new List<ColumnSortInfo>();
                if (GridSortSettingsHelper.DefaultColumnSortingRules.TryGetValue(key, out var defaultColumnSortInfo))
                {
                    settings.Add(defaultColumnSortInfo);
                    Log.Debug($"Default sort settings added for {key} with column {defaultColumnSortInfo.PropertyName} and direction {defaultColumnSortInfo.Direction}.");
                }
                else
                {
                    Log.TraceExit($"No sort settings found for {key}.");
                    return;
                }
            }
            // Clear existing sort descriptions
            grid.Items.SortDescriptions.Clear();
            // add sorting descriptions for each column
            foreach (var sortInfo in settings)
            {
                // Example: a saved [ACTIVITYDATE desc] yields ACTIVITYDATE descending and then
                // NAME ascending, while a saved [NAME asc] yields only NAME ascending.
                grid.Items.SortDescriptions.Add(new SortDescription(sortInfo.PropertyName, sortInfo.Direction));
                // always add sorting by NAME column as a second sort for all columns except for the Name column
                var nameColumn = "NAME";
                if (sortInfo.PropertyName != nameColumn)
                {
                    grid.Items.SortDescriptions.Add(new SortDescription(nameColumn, 
                        System.ComponentModel.ListSortDirection.Ascending));
                }
            }
            // Reset all header icons first
            foreach (var col in grid.Columns)
                col.SortDirection = null;

            // Apply sort icon to columns
            foreach (var sortInfo in settings)
            {
                // Arrows are matched by SortMemberPath, so a sort level whose path no column uses,
                // such as the NAME tie-breaker, shows no arrow.
                var column = grid.Columns
                    .FirstOrDefault(c => c.SortMemberPath == sortInfo.PropertyName);

                if (column != null) 
                    column.SortDirection = sortInfo.Direction;
            }
            Log.TraceExit($"Settings for {key} applied.");
        }
        private static void OnGridSorting(object sender, DataGridSortingEventArgs e)
        {
            if (!(sender is System.Windows.Controls.DataGrid grid)) return;

            var view = CollectionViewSource.GetDefaultView(grid.ItemsSource);
            if (view == null || e.Column == null) return;
            var key = ResolveKey(grid);
            // Handled stays false so the DataGrid performs its own sort. The save is queued on the
            // dispatcher because the view's SortDescriptions show the new sort only after this
            // event returns.
            e.Handled = false;
            // after sorting completes save sorting info
            grid.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // always add sorting by NAME column as a second sort for all columns except for the Name column
                var nameColumn = "NAME";
                // The flag is true when no description uses NAME; NAME ascending is then appended
                // to the live view and saved with the rest.
                bool isNameColumnInSortBy = view.SortDescriptions.All(sd => sd.PropertyName != nameColumn);
                if (isNameColumnInSortBy)
                {
                    view.SortDescriptions.Add(new SortDescription(nameColumn,
                        ListSortDirection.Ascending));
                }
                var sortInfo = view.SortDescriptions
                    .Select(sd => new ColumnSortInfo()
                    {
                        PropertyName = sd.PropertyName,
                        Direction = sd.Direction
                    })
                    .ToList();
                // Load, change one entry, then save, so only this key is replaced and the other
                // grids' saved sorts are kept.
                var all = GridSortSettingsHelper.Load();
                all[key] = sortInfo;
                GridSortSettingsHelper.Save(all);
            }));
        }
        private static string ResolveKey(System.Windows.Controls.DataGrid grid)
        {
            var explicitKey = GetSettingsKey(grid);
            // A blank or whitespace SettingsKey falls back to grid.Name, so grids that share a
            // name or key share one saved sort.
            return string.IsNullOrWhiteSpace(explicitKey) ? grid.Name : explicitKey;
        }
    }
}

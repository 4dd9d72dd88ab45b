/*
 * Keeps at most one list view per sync/check-in kind, together with the items it shows. Update
 * rebinds each kind present in the event: the view is reused or created, emptied and given the
 * current items. It is then returned among the shown views or, when its kind now has no items,
 * dropped from both maps and returned among the empty views. Create wires each new view's clicks
 * to the item links through Start, and "upload all" reads the stored items through Items, so the
 * items map must stay in step with what each view lists. Both maps are guarded by the one lock on
 * _views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// The sync/check-in lists in the panel, one per kind (upload, unlock overdue, open overdue,
    /// close reminder). Opening or uploading an item starts its link; uploading takes the item
    /// off, discarding keeps it off until the copy changes; a list left empty leaves the panel.
    /// </summary>
    public class SyncCheckinViewManager : ISyncCheckinViewManager
    {
        /// <summary>
        /// Replaceable factory for the view; the default builds a UserControlSyncCheckin.
        /// </summary>
        public static Func<IViewUserControlSyncCheckin> CreateView { get; set; } = () => new UserControlSyncCheckin();

        /// <summary>The items a list shows before "view all".</summary>
        public const int DetailsThreshold = 5;

        /// <summary>
        /// One view per kind; a kind's entry is removed when its list comes back empty.
        /// </summary>
        private readonly Dictionary<SyncCheckinPresenterTypes, IViewUserControlSyncCheckin> _views = new Dictionary<SyncCheckinPresenterTypes, IViewUserControlSyncCheckin>();
        /// <summary>
        /// The items each view currently lists, read when "upload all" is clicked.
        /// </summary>
        private readonly Dictionary<IViewUserControlSyncCheckin, DetailItemData[]> _items = new Dictionary<IViewUserControlSyncCheckin, DetailItemData[]>();

        public IViewUserControlSyncCheckin[] Update(WSyncCheckinEventArgs e, out IViewUserControlSyncCheckin[] emptyViews)
        {
            var shown = new List<IViewUserControlSyncCheckin>();
            var empty = new List<IViewUserControlSyncCheckin>();
            // Null details for a kind return early in Bind, leaving that kind's view and items as
            // they are.
            Bind(SyncCheckinPresenterTypes.Upload, e.UploadDetails, shown, empty);
            Bind(SyncCheckinPresenterTypes.UnlockOverdue, e.UnlockOverdueDetails, shown, empty);
            Bind(SyncCheckinPresenterTypes.OpenOverdue, e.OpenOverdueDetails, shown, empty);
            Bind(SyncCheckinPresenterTypes.DocCloseReminder, e.DocCloseReminderDetails, shown, empty);
            emptyViews = empty.ToArray();
            return shown.ToArray();
        }

        /// <summary>
        /// Returns the views so the caller can take them off the panel.
        /// </summary>
        public IViewUserControlSyncCheckin[] Clear()
        {
            lock (_views)
            {
                IViewUserControlSyncCheckin[] views = _views.Values.ToArray();
                _views.Clear();
                _items.Clear();
                return views;
            }
        }

        private void Bind(SyncCheckinPresenterTypes type, WSyncCheckinDetails details, List<IViewUserControlSyncCheckin> shown, List<IViewUserControlSyncCheckin> empty)
        {
            if (details == null)
            {
                return;
            }
            IViewUserControlSyncCheckin view;
            lock (_views)
            {
                if (!_views.TryGetValue(type, out view))
                {
                    // On the first list of this kind the view is made and set up once by Create,
                    // then reused on later updates.
                    view = _views[type] = Create(type);
                }
            }
            // Old rows are removed and the view is enabled again before the new items are added.
            view.ClearView();
            DetailItemData[] items = ItemsOf(details);
            lock (_views)
            {
                // Stored before binding, so "upload all" starts the links of this list and not of
                // the previous one.
                _items[view] = items;
            }
            // DataBinding returns false when the list names no document.
            if (view.DataBinding(details))
            {
                foreach (DetailItemData item in items)
                {
                    view.AddDetailItem(item);
                }
                // Example: 7 items enable "View all" and show the first 5; exactly 5 items show
                // all of them with no link.
                if (items.Length > DetailsThreshold)
                {
                    view.EnableViewAll();
                    view.ShowPartialDetails(DetailsThreshold);
                }
                else
                {
                    view.DisableViewAll();
                    view.ShowAllDetails();
                }
                shown.Add(view);
            }
            else
            {
                lock (_views)
                {
                    // Removed, so the next event with items for this kind creates a fresh view.
                    _views.Remove(type);
                    _items.Remove(view);
                }
                empty.Add(view);
            }
        }

        private IViewUserControlSyncCheckin Create(SyncCheckinPresenterTypes type)
        {
            IViewUserControlSyncCheckin view = CreateView();
            switch (type)
            {
                case SyncCheckinPresenterTypes.Upload:
                    // Upload lists get "Upload all" and unlock-overdue lists "Check in all".
                    // Reminders get snooze and dismiss instead, and open-overdue lists, the
                    // default case, get no button.
                    view.ShowAsUploadAll();
                    break;
                case SyncCheckinPresenterTypes.UnlockOverdue:
                    view.ShowAsUnlockAll();
                    break;
                case SyncCheckinPresenterTypes.DocCloseReminder:
                    view.HideUploadAll();
                    view.ShowReminderControls();
                    break;
                default:
                    view.HideUploadAll();
                    break;
            }
            view.OpenItem += (sender, e) => Start(e.Item.OpenIWL);
            view.UploadItem += (sender, e) =>
            {
                // Starts the item's action link and greys out its row.
                Start(e.Item.ActionIWL);
                view.DisableDetailItem(e.Item);
            };
            view.UploadAllItems += (sender, e) =>
            {
                // Starts the action link of each stored item, with empty links skipped by Start,
                // then disables the whole list.
                foreach (DetailItemData item in Items(view))
                {
                    Start(item.ActionIWL);
                }
                view.DisableView();
            };
            view.DiscardItem += (sender, e) =>
            {
                // Items without a file path are only greyed out.
                if (!string.IsNullOrEmpty(e.Item.FilePath))
                {
                    WSyncCheckinServiceManager.Discard(e.Item.FilePath);
                }
                view.DisableDetailItem(e.Item);
            };
            // Toggle state of this view, captured by its handler.
            bool all = false;
            view.ToggleDetails += (sender, e) =>
            {
                all = !all;
                if (all)
                {
                    view.ShowAllDetails();
                }
                else
                {
                    view.ShowPartialDetails(DetailsThreshold);
                }
            };
            // Snooze and dismiss only disable the view here.
            view.SnoozeReminder += (sender, e) => view.DisableView();
            view.DismissReminder += (sender, e) => view.DisableView();
            return view;
        }

        private IEnumerable<DetailItemData> Items(IViewUserControlSyncCheckin view)
        {
            lock (_views)
            {
                // A view no longer in the map yields no items.
                return _items.TryGetValue(view, out DetailItemData[] items) ? items : new DetailItemData[0];
            }
        }

        /// <summary>The documents a list names, with the links of their actions.</summary>
        public static DetailItemData[] ItemsOf(WSyncCheckinDetails details)
        {
            // Maps each kind's items to rows. Upload items carry UploadIWL and unlock items
            // UnlockIWL as the action link. Open-overdue and reminder items have none, so their
            // rows get no upload link. Null Items gives an empty array, and so does an unknown
            // kind.
            switch (details)
            {
                case WSyncCheckinUploadDetails upload:
                    return (upload.Items ?? new WSyncCheckinUploadDetail[0]).Select(i => new DetailItemData { Text = i.Name, Tooltip = i.FilePath, FilePath = i.FilePath, OpenIWL = i.OpenIWL, ActionIWL = i.UploadIWL }).ToArray();
                case WSyncCheckinUnlockOverdueDetails unlock:
                    return (unlock.Items ?? new WSyncCheckinUnlockOverdueDetail[0]).Select(i => new DetailItemData { Text = i.Name, Tooltip = i.FilePath, FilePath = i.FilePath, OpenIWL = i.OpenIWL, ActionIWL = i.UnlockIWL }).ToArray();
                case WSyncCheckinOpenOverdueDetails open:
                    return (open.Items ?? new WSyncCheckinOpenOverdueDetail[0]).Select(i => new DetailItemData { Text = i.Name, Tooltip = i.FilePath, FilePath = i.FilePath, OpenIWL = i.OpenIWL }).ToArray();
                case WSyncCheckinDocCloseReminderDetails reminder:
                    return (reminder.Items ?? new WSyncCheckinDocCloseReminderDetail[0]).Select(i => new DetailItemData { Text = i.Name, Tooltip = i.FilePath, FilePath = i.FilePath, OpenIWL = i.OpenIWL }).ToArray();
                default:
                    return new DetailItemData[0];
            }
        }

        private static void Start(string link)
        {
            // Empty links are ignored; a failed start is published as a warning and not thrown.
            if (string.IsNullOrEmpty(link))
            {
                return;
            }
            try
            {
                VelveMexProcess.Start(link);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, "open " + link);
            }
        }
    }
}

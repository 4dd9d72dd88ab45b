/*
 * Routes service event args by their type to four view managers and the window view manager. The
 * request, result, message box and sync/check-in managers each keep their own records and return
 * controls, which are handed to ViewManager to display or remove. DisplayMessage sets isFailure
 * for the caller and, in the cases that break out of the switch, asks the window to show itself
 * with that flag. CreateInstance is a replaceable factory.
 */
using System;
using System.Linq;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Puts the services' messages into the panel: a begun activity as a request (counted when
    /// one of its kind is pending), its end as a result that replaces the request (at most
    /// NotificationCountThreshold results of a kind, none older than NotificationAgeThreshold
    /// minutes), questions as message boxes and the sync/check-in lists; then lets the window show
    /// itself as the display option allows (all, attention only, none).
    /// </summary>
    public class WNotificationManager : IWNotificationManager
    {
        public static Func<IWViewManager, IWNotificationManager> CreateInstance { get; set; } = v => new WNotificationManager(v);

        protected IWViewManager ViewManager { get; }
        protected IRequestViewManager Requests { get; } = new RequestViewManager();
        protected IResultViewManager Results { get; } = new ResultViewManager();
        protected IMessageBoxViewManager MessageBoxes { get; } = new MessageBoxViewManager();
        protected ISyncCheckinViewManager SyncCheckins { get; } = new SyncCheckinViewManager();

        public WNotificationManager(IWViewManager viewManager)
        {
            ViewManager = viewManager ?? throw new ArgumentNullException(nameof(viewManager));
            // Message boxes removed by their manager are also taken out of the window.
            MessageBoxes.RemoveNotification += (sender, e) => ViewManager.RemoveNotifications(new[] { e.NotificationControl });
        }

        public void ClearAllNotifications()
        {
            Requests.Clear();
            Results.Clear();
            MessageBoxes.Clear();
            SyncCheckins.Clear();
            // Records are cleared first and the window's controls afterwards, so both end up empty
            // together.
            ViewManager.ClearNotifications();
        }

        public void DisplayMessage(WServiceEventArgs e, out bool isFailure)
        {
            isFailure = false;
            switch (e)
            {
                case WServiceCountingEventArgs counting:
                    // A counting message updates the pending request's count and does not make the
                    // window visible.
                    Requests.Update(counting);
                    return;
                case WServiceRequestEventArgs request:
                    // A repeated request with the same MessageId raises the pending request's
                    // count instead of adding a second control, and the window is not made
                    // visible.
                    if (Requests.Messages.Any(m => m.MessageId == request.MessageId))
                    {
                        Requests.Update(new WServiceCountingEventArgs { ActivityType = request.ActivityType, Message = request.Message, MessageId = request.MessageId });
                        return;
                    }
                    ViewManager.DisplayRequest(Requests.Add(request));
                    break;
                case WServiceResultEventArgs result:
                    // A result removes every pending request with its MessageId before adding its
                    // own control; isFailure follows the result's color code.
                    ViewManager.RemoveNotifications(Requests.RemoveMessages(Requests.Messages.Where(m => m.MessageId == result.MessageId).ToArray()));
                    ViewManager.DisplayResult(Results.Add(result));
                    isFailure = result.ColorCode == WServiceResultColorCode.Failure;
                    RemoveStaleResults(result.MessageId);
                    break;
                case WMessageBoxEventArgs box:
                    ViewManager.DisplayMessageBox(MessageBoxes.Add(box));
                    // A message box sets isFailure in every case.
                    isFailure = true;
                    break;
                case WSyncCheckinEventArgs sync:
                    // Returned views are displayed and emptyViews are removed; when no view is
                    // returned, isFailure stays false and the window is not made visible.
                    IViewUserControlSyncCheckin[] views = SyncCheckins.Update(sync, out IViewUserControlSyncCheckin[] emptyViews);
                    foreach (IViewUserControlSyncCheckin view in views)
                    {
                        ViewManager.DisplaySyncCheckin(view);
                    }
                    ViewManager.RemoveNotifications(emptyViews.Select(v => v.Object).ToArray());
                    isFailure = views.Length > 0;
                    if (!isFailure)
                    {
                        return;
                    }
                    break;
                case WRestartEventArgs _:
                    // A restart goes straight to the window and skips the visibility step.
                    ViewManager.Restart(true);
                    return;
                default:
                    // Unknown types, and a null argument, are logged and ignored.
                    Log.Warn($"no notification for {e?.GetType().Name}");
                    return;
            }
            ViewManager.MakeMessageVisible(isFailure);
        }

        private void RemoveStaleResults(string messageId)
        {
            // The cutoff uses local time: with the default of 1440 minutes, results older than one
            // day are stale.
            DateTime oldest = DateTime.Now.AddMinutes(-WAgentOptions.Instance.NotificationAgeThreshold);
            WServiceResultEventArgs[] results = Results.Messages.OfType<WServiceResultEventArgs>().ToArray();
            // Stale means every result past the newest NotificationCountThreshold results that
            // share this MessageId, plus any result older than the cutoff whatever its ID;
            // Distinct drops results caught by both rules. For example, with a threshold of 10 and
            // 12 results for this ID, the two oldest go.
            WServiceEventArgs[] stale = results.Where(m => m.MessageId == messageId).OrderByDescending(m => m.Timestamp)
                .Skip(WAgentOptions.Instance.NotificationCountThreshold)
                .Concat(results.Where(m => m.Timestamp < oldest)).Distinct().ToArray();
            if (stale.Length > 0)
            {
                // Results drops its records of the stale results and returns their controls for
                // the window to remove.
                ViewManager.RemoveNotifications(Results.RemoveMessages(stale, out int failures));
            }
        }
    }
}

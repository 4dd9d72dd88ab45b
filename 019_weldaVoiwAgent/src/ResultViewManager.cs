/*
 * Makes one view per result event, binds it, shows at most DetailsThreshold details at first and
 * wires its toggle and link clicks, then records the event and view as a pair under a lock.
 * Messages returns a snapshot of the recorded events. RemoveMessages drops the chosen ones and
 * hands back their views together with how many of them were failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// The results in the panel: each shows its first details (all of them on "view all") and
    /// opens a detail's link when clicked.
    /// </summary>
    public class ResultViewManager : IResultViewManager
    {
        /// <summary>The details a result shows before "view all".</summary>
        public const int DetailsThreshold = 3;

        /// <summary>
        /// Replaceable factory for the view; the default builds a UserControlResult.
        /// </summary>
        public static Func<IViewUserControlResult> CreateView { get; set; } = () => new UserControlResult();

        private readonly List<KeyValuePair<WServiceResultEventArgs, IViewUserControlResult>> _entries = new List<KeyValuePair<WServiceResultEventArgs, IViewUserControlResult>>();

        public IViewUserControlResult Add(WServiceResultEventArgs e)
        {
            IViewUserControlResult view = CreateView();
            view.DataBinding(e);
            // Toggle state of this view, captured by its handler; it starts false because the view
            // begins with the partial list, set below.
            bool all = false;
            view.ToggleDetails += (sender, args) =>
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
            view.LinkClicked += (sender, args) =>
            {
                try
                {
                    // A link that cannot be opened is published as a warning instead of being
                    // thrown from the click.
                    VelveMexProcess.Start(args.Url);
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, ex, "open " + args.Url);
                }
            };
            // With 5 details, only the first 3 show until "View all" is clicked.
            view.ShowPartialDetails(DetailsThreshold);
            lock (_entries)
            {
                _entries.Add(new KeyValuePair<WServiceResultEventArgs, IViewUserControlResult>(e, view));
            }
            return view;
        }

        public void Clear()
        {
            lock (_entries)
            {
                _entries.Clear();
            }
        }

        public WServiceEventArgs[] Messages
        {
            get
            {
                lock (_entries)
                {
                    return _entries.Select(x => (WServiceEventArgs)x.Key).ToArray();
                }
            }
        }

        public object[] RemoveMessages(WServiceEventArgs[] messages, out int cFailures)
        {
            lock (_entries)
            {
                // Entries are matched with Contains, so by the equality of the event objects
                // passed in.
                var removed = _entries.Where(x => messages.Contains(x.Key)).ToArray();
                _entries.RemoveAll(x => removed.Contains(x));
                // Example: removing three results of which one has the Failure colour code gives
                // cFailures = 1.
                cFailures = removed.Count(x => x.Key.ColorCode == WServiceResultColorCode.Failure);
                return removed.Select(x => x.Value.Object).ToArray();
            }
        }
    }
}

/*
 * Keeps one entry per pending request, pairing the request event with the view made for it and a
 * count of activities begun. Add creates and fills the view and stores it. Update finds the entry
 * by message id, raises the count and refreshes the view. Messages and RemoveMessages let the
 * caller pick entries and get back the views to take off the panel. Every access to the list goes
 * through a lock on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace weldaVo.iwAgent
{
    /// <summary>The pending requests in the panel, one per kind of activity, each counting the activities begun.</summary>
    public class RequestViewManager : IRequestViewManager
    {
        /// <summary>
        /// Replaceable factory for the view; the default builds a UserControlRequest.
        /// </summary>
        public static Func<IViewUserControlRequest> CreateView { get; set; } = () => new UserControlRequest();

        private readonly List<Entry> _entries = new List<Entry>();

        private class Entry
        {
            public WServiceEventArgs Message;
            public IViewUserControlRequest View;
            public int Count;
        }

        public IViewUserControlRequest Add(WServiceRequestEventArgs e)
        {
            IViewUserControlRequest view = CreateView();
            view.SetMessage(e.Message);
            view.SetImage(e.ActivityType);
            // The counter stays blank for the first activity; Update fills it from the second one
            // on.
            view.SetCounter(string.Empty);
            lock (_entries)
            {
                _entries.Add(new Entry { Message = e, View = view, Count = 1 });
            }
            return view;
        }

        public void Update(WServiceCountingEventArgs e)
        {
            Entry entry;
            lock (_entries)
            {
                entry = _entries.FirstOrDefault(x => x.Message.MessageId == e.MessageId);
                // An id with no entry, for a request removed or never added, is ignored.
                if (entry == null)
                {
                    return;
                }
                // Count starts at 1 in Add, so the first update shows "(2)" and the next "(3)".
                entry.Count++;
            }
            // The view is updated after the lock is released, so view work never runs while other
            // threads wait on the list.
            entry.View.SetCounter(entry.Count.ToString());
            // An empty message keeps the text already shown.
            if (!string.IsNullOrEmpty(e.Message))
            {
                entry.View.SetMessage(e.Message);
            }
        }

        public void Clear()
        {
            // Only the entries are dropped; their views are not touched here.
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
                    return _entries.Select(x => x.Message).ToArray();
                }
            }
        }

        public object[] RemoveMessages(WServiceEventArgs[] messages)
        {
            lock (_entries)
            {
                // Entries are matched with Contains, so by the equality of the event objects
                // passed in; the views' objects are returned for the caller to remove from the
                // panel.
                Entry[] removed = _entries.Where(x => messages.Contains(x.Message)).ToArray();
                _entries.RemoveAll(removed.Contains);
                return removed.Select(x => x.View.Object).ToArray();
            }
        }
    }
}

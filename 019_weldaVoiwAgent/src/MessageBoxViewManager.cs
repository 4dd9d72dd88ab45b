/*
 * Keeps each shown question paired with its view in a locked list. Add builds the view, picks its
 * buttons from the requested MessageBoxButtons value and wires both buttons to Remove, which drops
 * the pair and raises RemoveNotification with the view's control so the host can take it off the
 * panel. Messages and RemoveMessages let the host list or drop questions directly; those removals,
 * like Clear, raise no event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// The questions in the panel: OK opens the question's link (when it has one); either answer
    /// takes the question off the panel.
    /// </summary>
    public class MessageBoxViewManager : IMessageBoxViewManager
    {
        /// <summary>
        /// Factory for the view; assignable, so another implementation can be put in.
        /// </summary>
        public static Func<IViewUserControlMessageBox> CreateView { get; set; } = () => new UserControlMessageBox();

        /// <summary>
        /// Pairs each question's arguments with its view; every reader and writer locks on the list
        /// itself.
        /// </summary>
        private readonly List<KeyValuePair<WMessageBoxEventArgs, IViewUserControlMessageBox>> _entries = new List<KeyValuePair<WMessageBoxEventArgs, IViewUserControlMessageBox>>();

        public event RemoveViewNotificationEventHandler RemoveNotification;

        public IViewUserControlMessageBox Add(WMessageBoxEventArgs e)
        {
            IViewUserControlMessageBox view = CreateView();
            view.SetMessage(e.Message);
            // OKCancel and YesNo both show the Yes/No pair; any value other than these and
            // RetryCancel keeps the view's default buttons.
            if (e.Buttons == (int)MessageBoxButtons.OKCancel || e.Buttons == (int)MessageBoxButtons.YesNo)
            {
                view.ShowYesNoButtons();
            }
            else if (e.Buttons == (int)MessageBoxButtons.RetryCancel)
            {
                view.ShowRetryCancelButtons();
            }
            view.ButtonOKClicked += (sender, args) =>
            {
                // A failure to start the link is logged as a warning, and the question is still
                // removed.
                if (!string.IsNullOrEmpty(e.IWLOnOK))
                {
                    try
                    {
                        VelveMexProcess.Start(e.IWLOnOK);
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Warning, ex, "open " + e.IWLOnOK);
                    }
                }
                Remove(e);
            };
            view.ButtonCancelClicked += (sender, args) => Remove(e);
            lock (_entries)
            {
                _entries.Add(new KeyValuePair<WMessageBoxEventArgs, IViewUserControlMessageBox>(e, view));
            }
            return view;
        }

        private void Remove(WMessageBoxEventArgs e)
        {
            // Goes through RemoveMessages, so a question that is already gone yields no control
            // and raises no event.
            foreach (object control in RemoveMessages(new WServiceEventArgs[] { e }))
            {
                RemoveNotification?.Invoke(this, new RemoveNotificationEventArgs { NotificationControl = control });
            }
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

        public object[] RemoveMessages(WServiceEventArgs[] messages)
        {
            lock (_entries)
            {
                // Collected first because the removed pairs are needed again to return their
                // views' controls.
                var removed = _entries.Where(x => messages.Contains(x.Key)).ToArray();
                _entries.RemoveAll(x => removed.Contains(x));
                return removed.Select(x => x.Value.Object).ToArray();
            }
        }
    }
}

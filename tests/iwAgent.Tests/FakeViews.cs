/*
 * Records what FormAgentPresenter tells the agent window and its notification controls, and lets
 * tests raise the events that the window's buttons, menu and controls would raise. Lists that the
 * presenter fills are locked on write and read, and the getters return copies, so tests can
 * iterate them while notifications keep arriving. Each raise helper uses ?. and does nothing when
 * the presenter hasn't subscribed. FakeSyncView binds only when SyncCheckinViewManager finds items
 * in the details, which decides whether a sync list is shown at all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using weldaVo.iwObjects;

namespace weldaVo.iwAgent.Tests
{
    /// <summary>The agent's window as the presenter sees it: what it was told to show, and its buttons and menu.</summary>
    internal sealed class FakeAgentView : IViewAgentForm
    {
        /// <summary>
        /// Every notification control the presenter displays, in arrival order, whatever its kind.
        /// </summary>
        private readonly List<object> _shown = new List<object>();
        private readonly List<object> _removed = new List<object>();
        /// <summary>
        /// Each UpdateDisplayedBlocks call, in order, so tests can see states that passed as well
        /// as the last one.
        /// </summary>
        private readonly List<EAgentVisibleBlocks> _blocks = new List<EAgentVisibleBlocks>();

        public object Object => this;
        /// <summary>
        /// True after any UpdateDisplayedBlocks call and false after HideView; tests use it to tell
        /// whether the presenter opened the panel.
        /// </summary>
        public bool IsViewVisible { get; set; }
        /// <summary>
        /// Filled by SetDisplayedOption; tests read entries directly and expect the keys to be set
        /// on load.
        /// </summary>
        public Dictionary<EDisplayedOption, object> Options { get; } = new Dictionary<EDisplayedOption, object>();
        public WUpdateChannels Channels { get; private set; }
        public string DownloadFailure { get; private set; }
        public int Cleared { get; private set; }

        /// <summary>
        /// OfType filters by the requested view type, so Shown&lt;FakeResultView&gt;() skips
        /// requests and prompts.
        /// </summary>
        public T[] Shown<T>() { lock (_shown) return _shown.OfType<T>().ToArray(); }
        public object[] Removed { get { lock (_removed) return _removed.ToArray(); } }
        public EAgentVisibleBlocks[] Blocks { get { lock (_blocks) return _blocks.ToArray(); } }
        /// <summary>
        /// With no blocks yet, this returns the enum's default value.
        /// </summary>
        public EAgentVisibleBlocks LastBlocks { get { lock (_blocks) return _blocks.LastOrDefault(); } }

        public void DisplayRequest(IViewUserControlRequest req) { lock (_shown) _shown.Add(req); }
        public void DisplayResult(IViewUserControlResult res) { lock (_shown) _shown.Add(res); }
        public void DisplaySyncCheckin(IViewUserControlSyncCheckin sync) { lock (_shown) _shown.Add(sync); }
        public void DisplayMessageBox(IViewUserControlMessageBox msgbox) { lock (_shown) _shown.Add(msgbox); }
        public void UpdateDisplayedBlocks(EAgentVisibleBlocks blocks) { lock (_blocks) _blocks.Add(blocks); IsViewVisible = true; }
        /// <summary>
        /// Only hides; Blocks isn't touched, so LastBlocks keeps its value.
        /// </summary>
        public void HideView() => IsViewVisible = false;
        public void ClearNotifications() => Cleared++;
        /// <summary>
        /// Appends rather than replaces, so Removed holds every control removed since the view was
        /// created.
        /// </summary>
        public void RemoveNotifications(object[] controls) { lock (_removed) _removed.AddRange(controls); }
        public void EnableViewAutoHide() { }
        public void DisableViewAutoHide() { }
        /// <summary>
        /// Locks the dictionary itself while writing; the tests read it after the option has been
        /// set.
        /// </summary>
        public void SetDisplayedOption(EDisplayedOption option, object value) { lock (Options) Options[option] = value; }
        public void SetUpdateDownloadFailure(string error) => DownloadFailure = error;
        public void SetUpdateChannels(WUpdateChannels channels) => Channels = channels;
        public void SetUpdateInProgressText(string text) { }
        public void HideAutoUpdateMenu() { }
        public void RestartAgent(bool selfOnly) { }
        public void FocusView() { }

        public event EventHandler ViewLoad;
        public event FormClosingEventHandler ViewClosing;
        public event EventHandler HideViewClick;
        public event EventHandler ShowViewClick;
        public event EventHandler ClearAllNotificationsClick;
        public event DisplayedOptionChangedEventHandler DisplayedOptionChanged;
        public event EventHandler UpdateSettingsClick;
        public event EventHandler AboutUpdateClick;
        public event EventHandler ViewNavigateBack;
        public event EventHandler WhatIsNewClick;
        public event EventHandler InstallUpdateClick;
        public event EventHandler CheckUpdatesClick;
        public event EventHandler CancelUpdateClick;
        public event EventHandler RestartMachineClick;
        public event EventHandler<bool> BeforeRestart;
        public event EventHandler DismissClick;

        public void Load() => ViewLoad?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Reports a user close that isn't cancelled, which the presenter treats as the window
        /// closing.
        /// </summary>
        public void Close() => ViewClosing?.Invoke(this, new FormClosingEventArgs(CloseReason.UserClosing, false));
        public void ClearAll() => ClearAllNotificationsClick?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Passes only the option type; the presenter decides what to store for it.
        /// </summary>
        public void Choose(EDisplayedOption option) => DisplayedOptionChanged?.Invoke(this, new DisplayedOptionChangedEventArgs { OptionType = option });
        public void CheckUpdates() => CheckUpdatesClick?.Invoke(this, EventArgs.Empty);
        public void InstallUpdate() => InstallUpdateClick?.Invoke(this, EventArgs.Empty);
    }

    internal sealed class FakeRequestView : IViewUserControlRequest
    {
        public object Object => this;
        /// <summary>
        /// Counter holds the text the presenter sets, e.g. "2" once two activities of one type are
        /// pending.
        /// </summary>
        public string Message, Counter;
        public WIPCActivityType Activity;
        public void SetMessage(string s) => Message = s;
        public void SetCounter(string s) => Counter = s;
        public void SetImage(WIPCActivityType activity) => Activity = activity;
        public event EventHandler ViewLoad;
    }

    internal sealed class FakeResultView : IViewUserControlResult
    {
        public object Object => this;
        public WServiceResultEventArgs Result;
        public void DataBinding(WServiceResultEventArgs result) => Result = result;
        public void SetMessage(string s) { }
        public void ShowAsFailure() { }
        public void ShowAsSucceeded() { }
        public void ShowAsOffline() { }
        public void ShowPartialDetails(int threshold) { }
        public void ShowAllDetails() { }
        public void SetImage(WIPCActivityType activity) { }
        public void AddDetailItem(string url, string altText, string tooltip) { }
        public void EnableViewAll() { }
        public void DisableViewAll() { }
        public event EventHandler ViewLoad;
        public event EventHandler ToggleDetails;
        public event ResultLinkEventHandler LinkClicked;
        public void Click(string url) => LinkClicked?.Invoke(this, new ResultLinkEventArgs { Url = url });
    }

    internal sealed class FakeMessageBoxView : IViewUserControlMessageBox
    {
        public object Object => this;
        public string Message;
        public bool YesNo;
        public void SetMessage(string s) => Message = s;
        public void ShowYesNoButtons() => YesNo = true;
        public void ShowRetryCancelButtons() { }
        public event EventHandler ButtonOKClicked;
        public event EventHandler ButtonCancelClicked;
        public void Ok() => ButtonOKClicked?.Invoke(this, EventArgs.Empty);
    }

    internal sealed class FakeSyncView : IViewUserControlSyncCheckin
    {
        public object Object => this;
        public readonly List<DetailItemData> Items = new List<DetailItemData>();
        public readonly List<object> Disabled = new List<object>();
        /// <summary>
        /// Returning false tells the manager that there is nothing to list.
        /// </summary>
        public bool DataBinding(WSyncCheckinDetails result) => SyncCheckinViewManager.ItemsOf(result).Length > 0;
        public void SetMessage(string s) { }
        public void ShowPartialDetails(int threshold) { }
        public void ShowAllDetails() { }
        /// <summary>
        /// Items is locked because it is written while the test polls its Count.
        /// </summary>
        public void AddDetailItem(DetailItemData data) { lock (Items) Items.Add(data); }
        public void EnableViewAll() { }
        public void DisableViewAll() { }
        /// <summary>
        /// Records the item the presenter disables, e.g. after an upload starts.
        /// </summary>
        public void DisableDetailItem(object item) => Disabled.Add(item);
        public void DisableView() { }
        /// <summary>
        /// Clearing empties the items, so a list that becomes empty fails the Count &gt; 0 check
        /// the tests wait on.
        /// </summary>
        public void ClearView() { lock (Items) Items.Clear(); }
        public void EnableDetailItem(string link) { }
        public void HideUploadAll() { }
        public void ShowAsUploadAll() { }
        public void ShowAsUnlockAll() { }
        public void ShowReminderControls() { }
        public event EventHandler ViewLoad;
        public event EventHandler ToggleDetails;
        public event EventHandler UploadAllItems;
        public event SyncCheckinActionEventHandler OpenItem;
        public event SyncCheckinActionEventHandler UploadItem;
        public event SyncCheckinActionEventHandler DiscardItem;
        public event EventHandler SnoozeReminder;
        public event EventHandler DismissReminder;
        public void Upload(DetailItemData item) => UploadItem?.Invoke(this, new SyncCheckinActionEventArgs { Item = item });
        public void Discard(DetailItemData item) => DiscardItem?.Invoke(this, new SyncCheckinActionEventArgs { Item = item });
    }
}

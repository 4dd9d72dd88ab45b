/*
 * Shows one result. DataBinding sets the message, the short time, the icon and the background by
 * colour code, and adds one link per detail. The links sit in a top-down panel whose order gives
 * each link its index, which ShowPartialDetails compares with the threshold. "View all"/"Show
 * less" only raises ToggleDetails, leaving the choice to the handler, and link clicks raise
 * LinkClicked with the detail's URL.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using weldaVo.iwObjects;

namespace weldaVo.iwAgent
{
    /// <summary>A result in the panel: the message, its time, its colour (succeeded, failed, offline) and the links of its details.</summary>
    public class UserControlResult : NotificationControl, IViewUserControlResult
    {
        private readonly Label _time = NewLabel(string.Empty, 280);
        private readonly FlowLayoutPanel _details = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Margin = new Padding(28, 0, 0, 0) };
        private readonly LinkLabel _viewAll;
        private readonly ToolTip _toolTip = new ToolTip();
        /// <summary>
        /// The last activity set by SetImage, read by ShowAsSucceeded to restore the activity icon.
        /// </summary>
        private WIPCActivityType _activity;

        public UserControlResult()
        {
            _viewAll = NewLink("View all", (sender, e) => ToggleDetails?.Invoke(this, EventArgs.Empty));
            _viewAll.Visible = false;
            _time.ForeColor = Color.Gray;
            Rows.Controls.Add(_time);
            Rows.Controls.Add(_details);
            Rows.Controls.Add(_viewAll);
            Load += (sender, e) => ViewLoad?.Invoke(this, e);
        }

        public event EventHandler ViewLoad;
        public event EventHandler ToggleDetails;
        public event ResultLinkEventHandler LinkClicked;

        public void DataBinding(WServiceResultEventArgs result)
        {
            SetMessage(result.Message);
            // "t" is the short time pattern of the current culture.
            Ui(() => _time.Text = result.Timestamp.ToString("t"));
            // Must run before the colour switch: ShowAsSucceeded reads the activity stored here,
            // while failure and offline replace the icon.
            SetImage(result.ActivityType);
            switch (result.ColorCode)
            {
                case WServiceResultColorCode.Failure:
                    ShowAsFailure();
                    break;
                case WServiceResultColorCode.Offline:
                    ShowAsOffline();
                    break;
                default:
                    ShowAsSucceeded();
                    break;
            }
            foreach (WIPCActivityResultDetail detail in result.Details ?? new WIPCActivityResultDetail[0])
            {
                // A detail without a description shows its URL as text; the URL is also the
                // tooltip and the click target.
                AddDetailItem(detail.Url, string.IsNullOrEmpty(detail.Description) ? detail.Url : detail.Description, detail.Url);
            }
            // Example: 4 details against the threshold of 3 make "View all" visible; 3 or fewer
            // hide it.
            if ((result.Details?.Length ?? 0) > ResultViewManager.DetailsThreshold)
            {
                EnableViewAll();
            }
            else
            {
                DisableViewAll();
            }
        }

        public void SetMessage(string s) => Ui(() => MessageLabel.Text = s);

        public void ShowAsFailure() => Ui(() => { BackColor = Color.FromArgb(253, 231, 233); Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Error); });

        public void ShowAsSucceeded() => Ui(() => { BackColor = Color.White; Icon.Image = LoadedImages.GetImage(_activity); });

        public void ShowAsOffline() => Ui(() => { BackColor = Color.FromArgb(240, 240, 240); Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Offline); });

        public void ShowPartialDetails(int threshold) => Ui(() =>
        {
            foreach (Control link in _details.Controls)
            {
                // A threshold of 3 keeps the links at index 0, 1 and 2 visible.
                link.Visible = _details.Controls.IndexOf(link) < threshold;
            }
            _viewAll.Text = "View all";
        });

        public void ShowAllDetails() => Ui(() =>
        {
            foreach (Control link in _details.Controls)
            {
                link.Visible = true;
            }
            _viewAll.Text = "Show less";
        });

        public void SetImage(WIPCActivityType activity)
        {
            _activity = activity;
            Ui(() => Icon.Image = LoadedImages.GetImage(activity));
        }

        public void AddDetailItem(string url, string altText, string tooltip) => Ui(() =>
        {
            // The url is captured per link, so each click reports its own address.
            LinkLabel link = NewLink(altText, (sender, e) => LinkClicked?.Invoke(this, new ResultLinkEventArgs { Url = url }));
            _toolTip.SetToolTip(link, tooltip);
            _details.Controls.Add(link);
        });

        public void EnableViewAll() => Ui(() => _viewAll.Visible = true);

        public void DisableViewAll() => Ui(() => _viewAll.Visible = false);
    }
}

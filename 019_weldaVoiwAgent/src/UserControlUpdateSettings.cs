/*
 * Shows and edits the update channel and the auto-download choice. SetUpdateChannels fills the
 * combo box and the check box from a WUpdateChannels object while _binding holds back change
 * events. After that, user edits pass through Changed into UpdateChannelSelectionChanged or
 * AutodownloadOptionChanged, carrying the option kind and its new value; the Back link raises
 * ButtonCloseClicked.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace weldaVo.iwAgent
{
    /// <summary>The update settings page: the update channel and whether updates download by themselves.</summary>
    public class UserControlUpdateSettings : NotificationControl
    {
        /// <summary>
        /// DropDownList stops typing, so SelectedItem is either one of the listed descriptions or
        /// null.
        /// </summary>
        private readonly ComboBox _channels = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260, Margin = new Padding(28, 4, 4, 4) };
        private readonly CheckBox _autoDownload = new CheckBox { Text = "Download updates automatically", AutoSize = true, Margin = new Padding(28, 4, 4, 4) };
        /// <summary>
        /// True while SetUpdateChannels writes the controls, so changes made by code are not
        /// reported as user edits.
        /// </summary>
        private bool _binding;

        public UserControlUpdateSettings()
        {
            Icon.Image = LoadedImages.GetImage(LoadedImages.EWorkImages.Configure);
            MessageLabel.Text = "Update settings";
            Rows.Controls.Add(NewLabel("Update channel", 280));
            Rows.Controls.Add(_channels);
            Rows.Controls.Add(_autoDownload);
            Rows.Controls.Add(NewLink("Back", (sender, e) => ButtonCloseClicked?.Invoke(this, EventArgs.Empty)));
            // The event value is the channel's description, not its ID, because the list items are
            // descriptions.
            _channels.SelectedIndexChanged += (sender, e) => Changed(UpdateChannelSelectionChanged, EDisplayedOption.SelectedUpdateChannel, _channels.SelectedItem as string);
            _autoDownload.CheckedChanged += (sender, e) => Changed(AutodownloadOptionChanged, EDisplayedOption.AutoDownloadUpdate, _autoDownload.Checked);
        }

        public event EventHandler ButtonCloseClicked;
        public event DisplayedOptionChangedEventHandler AutodownloadOptionChanged;
        public event DisplayedOptionChangedEventHandler UpdateChannelSelectionChanged;

        /// <summary>Shows the channels (by description) and the choices; raises no change event.</summary>
        public void SetUpdateChannels(WUpdateChannels channels)
        {
            // Reset in finally, so an exception while filling the controls cannot leave events
            // held back.
            _binding = true;
            try
            {
                _channels.Items.Clear();
                // A null channels object, or one without Channels, leaves the list empty.
                _channels.Items.AddRange((channels?.Channels ?? new WUpdateChannel[0]).Select(c => (object)c.Description).ToArray());
                // If the selection is null or matches no description, the combo box ends up with
                // nothing selected.
                _channels.SelectedItem = channels?.SelectedChannel?.Description;
                _channels.Enabled = channels != null && !channels.DisableChannelSelection;
                _autoDownload.Checked = channels?.AutoDownload ?? false;
            }
            finally
            {
                _binding = false;
            }
        }

        private void Changed(DisplayedOptionChangedEventHandler handler, EDisplayedOption option, object value)
        {
            // A null value is dropped; this covers the combo box losing its selection, whereas the
            // check box's bool is never null.
            if (!_binding && value != null)
            {
                handler?.Invoke(this, new DisplayedOptionChangedEventArgs { OptionType = option, OptionValue = value });
            }
        }
    }
}

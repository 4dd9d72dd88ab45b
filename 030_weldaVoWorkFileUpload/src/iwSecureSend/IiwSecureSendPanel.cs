using System;

namespace iwSecureSend
{
    /// <summary>
    /// The secure-send panel as the uploader drives it: one row per attachment (keyed by its id,
    /// the file path) with its progress and state, and the message options the user picks.
    /// </summary>
    public interface IiwSecureSendPanel
    {
        event EventHandler<string> OnAttachmentRemove;
        event EventHandler<string> OnTryAgain;
        event EventHandler<string> OnFileClicked;
        event EventHandler<string> OnCopyLink;

        bool AllowAddWatermark { get; set; }
        /// <summary>
        /// Longest expiry in days from today; zero or less sets no limit.
        /// </summary>
        long MaxShareExpiryTime { get; set; }
        bool EnforceSharingRestricted { get; set; }
        bool AllowSharing { get; set; }
        bool AddWatermark { get; set; }
        DateTime ExpirationDate { get; set; }

        void AddAttachment(string id, string name, long size);
        void RemoveAttachment(string id);
        void UpdateProgress(string id, int percentProgress);
        void Uploaded(string id);
        void Failed(string id);
        void Pending(string id);
    }
}

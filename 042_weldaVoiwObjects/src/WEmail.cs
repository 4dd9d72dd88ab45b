/*
 * Wraps a filed e-mail document, reading its sender, recipients, dates and conversation fields
 * from the profile by key and writing back the settable ones. It also serves as an IWEmailProfile.
 * Through that interface, only the document number, version, creation date, sender, message id and
 * subject come from the document. The filing-request members answer fixed null, zero, false or
 * DateTime.MinValue values.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A filed e-mail message: a document with its sender, recipients and conversation. As a
    /// filed e-mail's profile (a mailbox-sync candidate) it has no filing request's fields.
    /// </summary>
    public class WEmail : WDocument, IWEmail, IWEmailProfile
    {
        public WEmail()
        {
            // Only the parameterless constructor marks the object as an e-mail; the JSON
            // constructor leaves WSType to the base constructor.
            WSType = WSTypes.WST_Email;
        }

        /// <summary>Reads an e-mail from its JSON (or an answer whose "data" holds it).</summary>
        public WEmail(string json, string serverUrl)
            : base(json, serverUrl)
        {
        }

        public string BCC => Profile.Text("bcc");

        public string CC => Profile.Text("cc");

        public long ConversationCount { get => Profile.Number("conversation_count"); set => Profile["conversation_count"] = value; }

        public string ConversationID { get => Profile.Text("conversation_id"); set => Profile["conversation_id"] = value; }

        public string ConversationName { get => Profile.Text("conversation_name"); set => Profile["conversation_name"] = value; }

        /// <summary>
        /// DocType passes through the base document's Type unchanged.
        /// </summary>
        public string DocType => Type;

        public string From => Profile.Text("from");

        public DateTime ReceiveDate => Profile.Date("received_date");

        public DateTime SentDate => Profile.Date("sent_date");

        public string Subject { get => Profile.Text("subject"); set => Profile["subject"] = value; }

        public string To => Profile.Text("to");

        /// <summary>
        /// These explicit members return constants, so a caller reading this object as a filing
        /// profile gets defaults, not server data.
        /// </summary>
        int IWEmailProfile.ClientType => 0;
        long IWEmailProfile.DocumentNumber => DocNum;
        string IWEmailProfile.EmailGuid => null;
        string IWEmailProfile.FolderID => null;
        string IWEmailProfile.FolderPath => null;
        string IWEmailProfile.Locale => null;
        string IWEmailProfile.MailboxID => null;
        string IWEmailProfile.MessageID => null;
        int IWEmailProfile.Options => 0;
        string IWEmailProfile.ProjectID => null;
        int IWEmailProfile.RetryCount => 0;
        bool IWEmailProfile.SharedAccess => false;
        int IWEmailProfile.Status => 0;
        string IWEmailProfile.StatusDescription => null;
        DateTime IWEmailProfile.SubmitDate => DateTime.MinValue;
        int IWEmailProfile.Type => 0;
        string IWEmailProfile.User => null;
        /// <summary>
        /// The interface needs an int, so VersionNumber is cast.
        /// </summary>
        int IWEmailProfile.version => (int)VersionNumber;
        /// <summary>
        /// The raw profile entry is checked first, so a missing create_date yields null rather than
        /// whatever CreateDate gives for an absent value.
        /// </summary>
        DateTime? IWEmailProfile.CreateDate => Profile["create_date"] == null ? (DateTime?)null : CreateDate;
        /// <summary>
        /// The single sender becomes an array: null or "" gives an empty array, "a@b" gives
        /// ["a@b"].
        /// </summary>
        string[] IWEmailProfile.From => string.IsNullOrEmpty(From) ? new string[0] : new[] { From };
        string IWEmailProfile.MsgId => Profile.Text("msg_id");
        /// <summary>
        /// Falls back to Description only when Subject is null; an empty subject is kept.
        /// </summary>
        string IWEmailProfile.Subject => Subject ?? Description;
    }
}

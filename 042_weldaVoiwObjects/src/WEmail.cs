using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>A filed e-mail message: a document with its sender, recipients and conversation.</summary>
    public class WEmail : WDocument, IWEmail
    {
        public WEmail()
        {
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

        public string DocType => Type;

        public string From => Profile.Text("from");

        public DateTime ReceiveDate => Profile.Date("received_date");

        public DateTime SentDate => Profile.Date("sent_date");

        public string Subject { get => Profile.Text("subject"); set => Profile["subject"] = value; }

        public string To => Profile.Text("to");
    }
}

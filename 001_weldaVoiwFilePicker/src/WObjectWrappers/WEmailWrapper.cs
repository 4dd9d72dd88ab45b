/*
 * Extends the document wrapper for e-mail objects, keeping a second, typed reference to the same
 * object so the read-only mail fields (addresses, dates, subject, conversation data) can be
 * forwarded.
 */
using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwFilePicker.WObjectWrappers
{
    public class WEmailWrapper : WDocumentWrapper, IWEmail
    {
        private readonly IWEmail _email;

        public WEmailWrapper(IWEmail email, IWWeldaVoServer server) : base(email, server)
        {
            _email = email ?? throw new ArgumentNullException(nameof(email));
            // A null or empty ServerName on the e-mail is filled with the server's display name at
            // construction, writing into the wrapped object itself.
            if (string.IsNullOrEmpty(_email.ServerName))
            {
                _email.ServerName = Server.Display_name;
            }
        }

        public string BCC => _email.BCC;
        public string CC => _email.CC;
        public long ConversationCount => _email.ConversationCount;
        public string ConversationID => _email.ConversationID;
        public string ConversationName => _email.ConversationName;
        public string DocType => _email.DocType;
        public string From => _email.From;
        public DateTime ReceiveDate => _email.ReceiveDate;
        public DateTime SentDate => _email.SentDate;
        public string Subject => _email.Subject;
        public string To => _email.To;
    }
}

using System;
using System.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Opens a reply to a filed e-mail: a draft to its sender (to all its recipients as well,
    /// for reply-all, the user left out), "RE: " and its subject, with the original's header quoted.
    /// </summary>
    public class WReplyCmd : WDocumentCommand
    {
        protected virtual bool ToAll => false;

        protected override void Run(IWDocument document)
        {
            IWEmail email = document as IWEmail ?? throw new InvalidOperationException($"{document.ID} is not an e-mail");
            WMailDraft draft = WMailDraft.From(Server(document));
            draft.To.Add(email.From);
            if (ToAll)
            {
                Func<string, bool> others = a => !string.Equals(a, draft.Sender, StringComparison.OrdinalIgnoreCase);
                draft.To.AddRange(WMailDraft.Addresses(new[] { email.To }).Where(others));
                draft.Cc.AddRange(WMailDraft.Addresses(new[] { email.CC }).Where(others));
            }
            draft.Subject = "RE: " + email.Subject;
            draft.Body = Quote(email);
            StartFile(draft.Write());
        }

        /// <summary>The header of the original message, as the mail program quotes it below a reply.</summary>
        internal static string Quote(IWEmail email)
        {
            return $"\r\n\r\n-----Original Message-----\r\nFrom: {email.From}\r\n"
                + (email.SentDate == DateTime.MinValue ? string.Empty : $"Sent: {email.SentDate:f}\r\n") + $"To: {email.To}\r\n"
                + (string.IsNullOrEmpty(email.CC) ? string.Empty : $"Cc: {email.CC}\r\n") + $"Subject: {email.Subject}\r\n";
        }
    }
}

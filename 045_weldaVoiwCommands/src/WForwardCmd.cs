using System;
using System.Collections.Generic;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>Opens a forward of a filed e-mail: a draft "FW: " and its subject, with the original message attached.</summary>
    public class WForwardCmd : WDocumentCommand
    {
        protected override void Run(IWDocument document)
        {
            IWEmail email = document as IWEmail ?? throw new InvalidOperationException($"{document.ID} is not an e-mail");
            WMailDraft draft = WMailDraft.From(Server(document));
            draft.Subject = "FW: " + email.Subject;
            draft.Body = WReplyCmd.Quote(email);
            draft.Attachments.Add(new KeyValuePair<string, string>(Download(document), CopyName(document)));
            StartFile(draft.Write());
        }
    }
}

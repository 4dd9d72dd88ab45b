using System.Collections.Generic;
using System.Linq;
using System.Text;
using weldaVo.IWInterfaces;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// The base of the send commands: a new e-mail draft, from the signed-in user, about the
    /// selected documents, with copies of them attached and/or their links in the text; the
    /// draft opens in the mail program.
    /// </summary>
    public abstract class WSendCommand : WDocumentCommand
    {
        protected abstract bool AttachCopies { get; }

        protected abstract bool AddLinks { get; }

        protected override void Run(IList<IWDocument> documents)
        {
            var draft = WMailDraft.From(Server(documents[0]));
            draft.Subject = string.Join(", ", documents.Select(d => d.Description));
            var body = new StringBuilder();
            foreach (IWDocument document in documents)
            {
                if (AttachCopies)
                {
                    draft.Attachments.Add(new KeyValuePair<string, string>(Download(document), CopyName(document)));
                }
                if (AddLinks)
                {
                    body.AppendLine($"{document.Description} ({document.ID})").AppendLine(document.IWL).AppendLine();
                }
            }
            draft.Body = body.ToString();
            StartFile(draft.Write());
        }
    }
}

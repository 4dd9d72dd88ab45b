using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// Files an e-mail saved as a .msg file into a folder (see WDocImportCmd for the context
    /// items). Besides the document profile it takes "weldaVo.Import.MessageID" (the
    /// Message-ID, kept as the document's msg_id), "weldaVo.Import.HasAttachment" and
    /// "weldaVo.ImportEmail.SetEmailDatesOnUpload" (the file dates become the sent date,
    /// Custom21). An e-mail of the same Message-ID already in the folder is not uploaded again:
    /// that document is the one imported.
    /// </summary>
    public class WEmailImportCmd : WDocImportCmd
    {
        private string MessageId => ContextItems.ObjectByName("weldaVo.Import.MessageID") as string;

        protected override IWDocument FindImported(IWWeldaVoServer server, IWFolder folder)
        {
            if (string.IsNullOrEmpty(MessageId))
            {
                return null;
            }
            var filters = new Dictionary<string, object> { ["container_id"] = folder.ID, ["include_tree"] = "false", ["email_only"] = "true" };
            IWDocument[] emails = server.RestAgency.DocumentAgent.SearchDocuments(folder.Database ?? WIDManager.DatabaseOf(folder.ID), filters, 0, out bool _, null);
            return emails?.FirstOrDefault(e => string.Equals(Convert.ToString(e.GetAttributeValueByID(WSProfileAttributeID.WS_Attr_Msg_ID)), MessageId, StringComparison.Ordinal));
        }

        protected override WDocument CreateProfile(IWFolder folder, string file)
        {
            WDocument document = base.CreateProfile(folder, file);
            document.Type = "MIME";
            document.Class = "E-MAIL";
            document.HasAttachment = ContextItems.ObjectByName("weldaVo.Import.HasAttachment") as bool? ?? false;
            if (!string.IsNullOrEmpty(MessageId))
            {
                document.SetAttributeByID(WSProfileAttributeID.WS_Attr_Msg_ID, MessageId);
            }
            if (ContextItems.ObjectByName("weldaVo.Import.Custom21") is DateTime sent && sent.Year > 1970)
            {
                document.SetAttributeByID(WSProfileAttributeID.imProfileEmailSendTime, sent);
                if (ContextItems.ObjectByName("weldaVo.ImportEmail.SetEmailDatesOnUpload") as bool? == true)
                {
                    document.SetAttributeByID(WSProfileAttributeID.imProfileFileCreateDate, sent);
                    document.SetAttributeByID(WSProfileAttributeID.imProfileFileEditDate, sent);
                }
            }
            return document;
        }
    }
}

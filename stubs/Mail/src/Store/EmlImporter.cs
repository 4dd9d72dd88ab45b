// Stand-in seeding: turns a dropped .eml file into a message of the file-backed mailbox (MIME parsing by MimeKit).
using System;
using System.IO;
using System.Linq;
using MimeKit;
using MimeKit.Utils;

namespace Interop.MIVONOR
{
    /// <summary>
    /// Reads an .eml file: subject, Message-ID, sender (Sender, else From) and From (kept as the
    /// sent-representing address, tag 0x5D02001F), To/Cc/Bcc, Date as submit time, the first
    /// Received date as delivery time and the header block as transport headers when Received
    /// headers exist, Thread-Index as conversation index, text body, attachments, Keywords as
    /// categories, and every X- header as a PublicStrings named property of the same name.
    /// </summary>
    internal static class EmlImporter
    {
        internal static MessageRecord Import(string sFile)
        {
            MimeMessage mime = MimeMessage.Load(sFile);
            var message = new MessageRecord
            {
                Subject = mime.Subject,
                MessageId = string.IsNullOrEmpty(mime.MessageId) ? null : "<" + mime.MessageId + ">",
                Body = mime.TextBody ?? mime.HtmlBody,
                ContentType = mime.Body?.ContentType.MimeType
            };

            MailboxAddress from = mime.From.Mailboxes.FirstOrDefault();
            MailboxAddress sender = mime.Sender ?? from;
            if (sender != null)
            {
                message.SenderName = string.IsNullOrEmpty(sender.Name) ? sender.Address : sender.Name;
                message.SenderSMTPAddress = sender.Address;
                message.SenderEmailAddress = sender.Address;
            }
            if (from != null)
            {
                message.Props["0x5D02001F"] = from.Address;
            }

            AddRecipients(message, mime.To, "To");
            AddRecipients(message, mime.Cc, "Cc");
            AddRecipients(message, mime.Bcc, "Bcc");

            if (mime.Date != DateTimeOffset.MinValue)
            {
                message.ClientSubmitTime = mime.Date.UtcDateTime;
            }
            string sReceived = mime.Headers.Where(h => h.Id == HeaderId.Received).Select(h => h.Value).FirstOrDefault();
            if (sReceived != null)
            {
                DateTimeOffset received;
                int nSemicolon = sReceived.LastIndexOf(';');
                message.MessageDeliveryTime = nSemicolon >= 0 && DateUtils.TryParse(sReceived.Substring(nSemicolon + 1), out received)
                    ? received.UtcDateTime
                    : message.ClientSubmitTime;
                message.TransportHeaders = string.Concat(mime.Headers.Select(h => h.Field + ": " + h.Value + "\r\n"));
            }

            string sThreadIndex = mime.Headers["Thread-Index"];
            if (!string.IsNullOrEmpty(sThreadIndex))
            {
                try
                {
                    message.ConversationIndex = BitConverter.ToString(Convert.FromBase64String(sThreadIndex)).Replace("-", "");
                }
                catch (FormatException)
                {
                    message.ConversationIndex = sThreadIndex;
                }
            }

            foreach (Header header in mime.Headers)
            {
                if (header.Field.StartsWith("X-", StringComparison.OrdinalIgnoreCase))
                {
                    message.SetNamed(MessageRecord.PublicStrings, header.Field, header.Value);
                }
                else if (header.Id == HeaderId.Keywords)
                {
                    message.SetNamed(MessageRecord.PublicStrings, "Keywords", header.Value);
                }
            }

            foreach (MimeEntity entity in mime.Attachments)
            {
                var part = entity as MimePart;
                if (part?.Content == null)
                {
                    continue;
                }
                using (var stream = new MemoryStream())
                {
                    part.Content.DecodeTo(stream);
                    message.Attachments.Add(new AttachmentRecord
                    {
                        FileName = part.FileName,
                        ContentType = part.ContentType.MimeType,
                        Inline = part.ContentDisposition?.Disposition == ContentDisposition.Inline,
                        Data = stream.ToArray()
                    });
                }
            }
            return message;
        }

        private static void AddRecipients(MessageRecord message, InternetAddressList list, string sType)
        {
            foreach (MailboxAddress address in list.Mailboxes)
            {
                message.Recipients.Add(new RecipientRecord { Name = string.IsNullOrEmpty(address.Name) ? null : address.Name, SmtpAddress = address.Address, Type = sType });
            }
        }
    }
}

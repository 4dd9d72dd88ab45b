using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwCommands
{
    /// <summary>
    /// A new e-mail message the user finishes and sends in the mail program: written as an
    /// unsent .eml draft ("X-Unsent: 1") in the user's own work folder, which the mail program
    /// opens for editing.
    /// </summary>
    public class WMailDraft
    {
        public string Sender { get; set; }
        public List<string> To { get; } = new List<string>();
        public List<string> Cc { get; } = new List<string>();
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>Files to attach, each with the name the attachment gets.</summary>
        public List<KeyValuePair<string, string>> Attachments { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>A draft from the user signed in to the server.</summary>
        public static WMailDraft From(IWWeldaVoServer server)
        {
            string from = server.LoginUser?.email;
            if (string.IsNullOrEmpty(from))
            {
                throw new InvalidOperationException($"no e-mail address for the user of {server.Display_name}");
            }
            return new WMailDraft { Sender = from };
        }

        /// <summary>Writes the draft and returns the path of its .eml file.</summary>
        public string Write()
        {
            string folder = Path.Combine(SysWorkFolder.Root, "Drafts", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var message = new MailMessage { From = new MailAddress(Sender), Subject = Subject ?? string.Empty, Body = Body ?? string.Empty })
            {
                message.Headers.Add("X-Unsent", "1");
                foreach (string address in Addresses(To))
                {
                    message.To.Add(address);
                }
                foreach (string address in Addresses(Cc))
                {
                    message.CC.Add(address);
                }
                foreach (var file in Attachments)
                {
                    message.Attachments.Add(new Attachment(file.Key) { Name = file.Value });
                }
                using (var writer = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder })
                {
                    writer.Send(message);
                }
                // The attachments hold their files open until disposed (Mono's message does not dispose them).
                message.Attachments.Dispose();
            }
            string written = Directory.GetFiles(folder, "*.eml").Single();
            string path = Path.Combine(folder, "draft.eml");
            File.Move(written, path);
            Log.Info($"wrote e-mail draft {path}");
            return path;
        }

        /// <summary>The addresses of a list that may hold several, separated by ';' or ','.</summary>
        internal static IEnumerable<string> Addresses(IEnumerable<string> lists)
        {
            return lists.Where(l => !string.IsNullOrWhiteSpace(l))
                .SelectMany(l => l.Split(';', ','))
                .Select(a => a.Trim())
                .Where(a => a.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase);
        }
    }
}

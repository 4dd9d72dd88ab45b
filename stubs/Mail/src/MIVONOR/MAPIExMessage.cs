// Stand-in for the MAPI wrapper library's message class, over one message file of the file-backed mailbox or a saved .msg file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Interop.MIVONOR
{
    /// <summary>
    /// A message. Property changes stay in this object until SaveChanges writes the file back.
    /// "new MAPIExMessage()" makes an empty object that LoadFromFile (or setting MAPIOBJECT)
    /// opens. SaveAs writes a .msg file holding the message in the mailbox's JSON message format
    /// (see MessageRecord), which LoadFromFile reads back. Text properties read "" when absent;
    /// GetCustomProp gives null for a missing named property.
    /// </summary>
    public class MAPIExMessage : IMAPIExMessage
    {
        private const uint PR_CLIENT_SUBMIT_TIME = 0x00390040;
        private const uint PR_MESSAGE_DELIVERY_TIME = 0x0E060040;

        private MessageRecord m_record;
        private MAPIExStore m_store;
        private MAPIExFolder m_parent;
        private bool m_bReadOnly;

        public MAPIExMessage()
        {
        }

        internal MAPIExMessage(MessageRecord record, MAPIExStore store)
        {
            m_record = record;
            m_store = store;
        }

        private MessageRecord Record => m_record ?? throw new InvalidOperationException("The message is not open.");

        public string EntryId => Record.EntryId ?? "";

        public string SearchKey => Record.SearchKey ?? "";

        public string MessageClass
        {
            get { return Record.MessageClass ?? ""; }
            set { Record.MessageClass = value; }
        }

        public string Subject
        {
            get { return Record.Subject ?? ""; }
            set { Record.Subject = value; }
        }

        public string MessageId => Record.MessageId ?? "";

        public string ConversationIndex => Record.ConversationIndex ?? "";

        public string SenderName => Record.SenderName ?? "";

        public string SenderEmailAddress => Record.SenderEmailAddress ?? Record.SenderSMTPAddress ?? "";

        public string SenderSMTPAddress
        {
            get { return Record.SenderSMTPAddress ?? ""; }
            set { Record.SenderSMTPAddress = value; }
        }

        public string DisplayTo => Display("To");

        public string DisplayCc => Display("Cc");

        public string DisplayBcc => Display("Bcc");

        /// <summary>UTC; DateTime.MinValue when the message has none.</summary>
        public DateTime ClientSubmitTime => Record.ClientSubmitTime ?? DateTime.MinValue;

        public DateTime MessageDeliveryTime => Record.MessageDeliveryTime ?? DateTime.MinValue;

        public bool Sent => !Record.Unsent;

        public int Sensitivity => Record.Sensitivity;

        public int IconIndex
        {
            get { return Record.IconIndex; }
            set { Record.IconIndex = value; }
        }

        public bool HasAttachments => Record.Attachments.Count > 0;

        /// <summary>True when the message has an attachment that is not shown inline.</summary>
        public bool HasAttachments2 => Record.Attachments.Exists(a => !a.Inline);

        public bool HasReadAllProperties => m_record != null;

        /// <summary>The folder holding the message; setting it changes only what this object reports.</summary>
        public MAPIExFolder Parent
        {
            get
            {
                if (m_parent == null && m_store != null && Record.FilePath != null)
                {
                    string sDir = Path.GetDirectoryName(Record.FilePath);
                    m_parent = Directory.Exists(sDir) ? new MAPIExFolder(MailboxStore.ReadFolder(sDir, null), m_store) : null;
                }
                return m_parent;
            }
            set { m_parent = value; }
        }

        public MAPIExStore Store => m_store;

        public MAPIExSession Session => m_store?.Session;

        /// <summary>The handle of the underlying message; setting another message's handle opens that message here.</summary>
        public object MAPIOBJECT
        {
            get { return this; }
            set
            {
                var source = (MAPIExMessage)value;
                m_record = source.Record;
                m_store = source.m_store;
                m_parent = null;
            }
        }

        public string FilingStatus
        {
            get { return Filing("FilingStatus"); }
            set { Filing("FilingStatus", value); }
        }

        public int FilingStatusCode
        {
            get { return Record.GetInt(MessageRecord.AppFiling, "FilingStatusCode", 0); }
            set { Filing("FilingStatusCode", value); }
        }

        public string FilingLocations
        {
            get { return Filing("FilingLocations"); }
            set { Filing("FilingLocations", value); }
        }

        public string FilingLocation
        {
            get { return Filing("FilingLocation"); }
            set { Filing("FilingLocation", value); }
        }

        public string FilingDocumentID
        {
            get { return Filing("FilingDocumentID"); }
            set { Filing("FilingDocumentID", value); }
        }

        public string FilingFolder
        {
            get { return Filing("FilingFolder"); }
            set { Filing("FilingFolder", value); }
        }

        /// <summary>DateTime.MinValue when the message was never filed.</summary>
        public DateTime FilingDate
        {
            get
            {
                object value = Record.GetNamed(MessageRecord.AppFiling, "FilingDate");
                return value == null ? DateTime.MinValue : Convert.ToDateTime(value);
            }
            set { Filing("FilingDate", value); }
        }

        public string FilingOriginalClass
        {
            get { return Filing("FilingOriginalClass"); }
            set { Filing("FilingOriginalClass", value); }
        }

        /// <summary>-1000 when no original icon was kept.</summary>
        public int FilingOriginalIcon
        {
            get { return Record.GetInt(MessageRecord.AppFiling, "FilingOriginalIcon", -1000); }
            set { Filing("FilingOriginalIcon", value); }
        }

        public string FilingDatabaseGUID
        {
            get { return Filing("FilingDatabaseGUID"); }
            set { Filing("FilingDatabaseGUID", value); }
        }

        public string ProcessInboxFiler
        {
            get { return Filing("ProcessInboxFiler"); }
            set { Filing("ProcessInboxFiler", value); }
        }

        public string ProcessSentFiler
        {
            get { return Filing("ProcessSentFiler"); }
            set { Filing("ProcessSentFiler", value); }
        }

        public bool FileAsPrivate
        {
            get
            {
                object value = Record.GetNamed(MessageRecord.AppFiling, "FileAsPrivate");
                return value is string s ? s == "1" || string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase) : value != null && Convert.ToBoolean(value);
            }
            set { Filing("FileAsPrivate", value); }
        }

        public void GetCustomProp(string sName, PropertySetId nSet, MAPIExDataType nType, ref object vValue)
        {
            object value = Record.GetNamed(MessageRecord.SetName(nSet), sName);
            vValue = value != null && nType == MAPIExDataType.PT_TSTRING ? Convert.ToString(value) : value;
        }

        public void SetCustomProp(string sName, PropertySetId nSet, object vValue)
        {
            Record.SetNamed(MessageRecord.SetName(nSet), sName, vValue);
        }

        /// <summary>A MAPI property by tag (from the message's Props); "" when absent.</summary>
        public string GetStringProp(uint nPropTag)
        {
            object value;
            return Record.Props.TryGetValue(TagKey(nPropTag), out value) ? Convert.ToString(value) : "";
        }

        /// <summary>A time property by tag (submit and delivery time, else from Props); throws when absent.</summary>
        public DateTime GetTimeProp(uint nPropTag)
        {
            object value = null;
            if (nPropTag == PR_CLIENT_SUBMIT_TIME)
            {
                value = Record.ClientSubmitTime;
            }
            else if (nPropTag == PR_MESSAGE_DELIVERY_TIME)
            {
                value = Record.MessageDeliveryTime;
            }
            else
            {
                Record.Props.TryGetValue(TagKey(nPropTag), out value);
            }
            if (value == null)
            {
                throw new KeyNotFoundException("Property " + TagKey(nPropTag) + " is not set.");
            }
            return Convert.ToDateTime(value);
        }

        /// <summary>An object[] of MAPIExRecipient, Bcc included.</summary>
        public object GetRecipients()
        {
            return Record.Recipients.Select(r => (object)new MAPIExRecipient(r.SmtpAddress)).ToArray();
        }

        /// <summary>
        /// The sender and To/Cc addresses other than sCurrentUser, ';'-separated: up to nMaxCount of
        /// them in the ';'-separated sDomains, then up to nMaxCount others.
        /// </summary>
        public string GetActors(int nMaxCount, string sCurrentUser, string sDomains)
        {
            var domains = (sDomains ?? "").Split(';').Select(d => d.Trim()).Where(d => d.Length > 0).ToList();
            var addresses = new[] { Record.SenderSMTPAddress }.Concat(Record.RecipientsOf("To").Concat(Record.RecipientsOf("Cc")).Select(r => r.SmtpAddress))
                .Where(a => !string.IsNullOrEmpty(a) && !string.Equals(a, sCurrentUser, StringComparison.OrdinalIgnoreCase))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            Func<string, bool> internalAddress = a => domains.Exists(d => a.EndsWith("@" + d, StringComparison.OrdinalIgnoreCase) || a.EndsWith("." + d, StringComparison.OrdinalIgnoreCase));
            return string.Join(";", addresses.Where(internalAddress).Take(nMaxCount).Concat(addresses.Where(a => !internalAddress(a)).Take(nMaxCount)));
        }

        public bool IsTransportHeaderExist()
        {
            return !string.IsNullOrEmpty(Record.TransportHeaders);
        }

        /// <summary>True for S/MIME content: multipart/signed or application/(x-)pkcs7-mime.</summary>
        public bool IsContentTypeSMIME()
        {
            string sType = Record.ContentType ?? "";
            return IsSigned() || sType.IndexOf("pkcs7-mime", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public bool IsSigned()
        {
            return string.Equals(Record.ContentType, "multipart/signed", StringComparison.OrdinalIgnoreCase);
        }

        public void RemoveBCC()
        {
            Record.Recipients.RemoveAll(r => string.Equals(r.Type, "Bcc", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Writes the message back to its file (the mailbox file, or the file it was loaded from).</summary>
        public void SaveChanges()
        {
            if (m_bReadOnly)
            {
                throw new UnauthorizedAccessException("The message was loaded read-only.");
            }
            MailboxStore.WriteMessage(Record);
        }

        public void SaveAs(string sFileName)
        {
            lock (MailboxStore.Sync)
            {
                MailboxStore.WriteJson(sFileName, Record);
            }
        }

        public void LoadFromFile(string sFileName, bool bEditable)
        {
            m_record = MailboxStore.ReadMessage(sFileName);
            m_store = null;
            m_parent = null;
            m_bReadOnly = !bEditable;
        }

        /// <summary>Moves the message to Deleted Items, or removes it when bPermanently is set or it is there already; false when it was not stored.</summary>
        public bool Delete(bool bPermanently)
        {
            lock (MailboxStore.Sync)
            {
                if (Record.FilePath == null || !File.Exists(Record.FilePath))
                {
                    return false;
                }
                MAPIExFolder deleted = m_store?.GetDefaultFolder(MAPIExDefaultFolders.DeletedItems);
                string sDir = Path.GetDirectoryName(Record.FilePath);
                if (bPermanently || deleted == null || deleted.Record.Dir == sDir)
                {
                    File.Delete(Record.FilePath);
                }
                else
                {
                    string sTarget = Path.Combine(deleted.Record.Dir, Path.GetFileName(Record.FilePath));
                    File.Move(Record.FilePath, sTarget);
                    Record.FilePath = sTarget;
                    m_parent = null;
                }
                return true;
            }
        }

        public void Detach()
        {
        }

        private string Display(string sType)
        {
            return string.Join("; ", Record.RecipientsOf(sType).Select(r => string.IsNullOrEmpty(r.Name) ? r.SmtpAddress : r.Name));
        }

        private string Filing(string sName)
        {
            return Record.GetString(MessageRecord.AppFiling, sName);
        }

        private void Filing(string sName, object value)
        {
            Record.SetNamed(MessageRecord.AppFiling, sName, value);
        }

        private static string TagKey(uint nPropTag)
        {
            return "0x" + nPropTag.ToString("X8");
        }
    }
}

// Stand-in for the mail client's mail item interface (items are handed in by the mail client's add-in host).
namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>A mail item of the mail client.</summary>
    public interface MailItem
    {
        string EntryID { get; }

        string Subject { get; }

        string MessageClass { get; set; }

        string ConversationIndex { get; }

        bool Sent { get; }

        string SenderEmailAddress { get; }

        string SenderEmailType { get; }

        AddressEntry Sender { get; }

        Account SendUsingAccount { get; }

        Recipients Recipients { get; }

        /// <summary>The underlying MAPI message, as Interop.MIVONOR.MAPIExMessage.MAPIOBJECT takes it.</summary>
        object MAPIOBJECT { get; }

        void Save();
    }
}

// Stand-in for the MAPI wrapper library's message interface.
using System;

namespace Interop.MIVONOR
{
    /// <summary>
    /// A message: its MAPI properties, the filing named properties, recipients, and saving to the
    /// store or to a .msg file.
    /// </summary>
    public interface IMAPIExMessage
    {
        string EntryId { get; }

        string SearchKey { get; }

        string MessageClass { get; set; }

        string Subject { get; set; }

        string MessageId { get; }

        string ConversationIndex { get; }

        string SenderName { get; }

        string SenderEmailAddress { get; }

        string SenderSMTPAddress { get; set; }

        string DisplayTo { get; }

        string DisplayCc { get; }

        string DisplayBcc { get; }

        DateTime ClientSubmitTime { get; }

        DateTime MessageDeliveryTime { get; }

        bool Sent { get; }

        int Sensitivity { get; }

        int IconIndex { get; set; }

        bool HasAttachments { get; }

        bool HasAttachments2 { get; }

        bool HasReadAllProperties { get; }

        MAPIExFolder Parent { get; set; }

        MAPIExStore Store { get; }

        MAPIExSession Session { get; }

        object MAPIOBJECT { get; set; }

        string FilingStatus { get; set; }

        int FilingStatusCode { get; set; }

        string FilingLocations { get; set; }

        string FilingLocation { get; set; }

        string FilingDocumentID { get; set; }

        string FilingFolder { get; set; }

        DateTime FilingDate { get; set; }

        string FilingOriginalClass { get; set; }

        int FilingOriginalIcon { get; set; }

        string FilingDatabaseGUID { get; set; }

        string ProcessInboxFiler { get; set; }

        string ProcessSentFiler { get; set; }

        bool FileAsPrivate { get; set; }

        void GetCustomProp(string sName, PropertySetId nSet, MAPIExDataType nType, ref object vValue);

        void SetCustomProp(string sName, PropertySetId nSet, object vValue);

        string GetStringProp(uint nPropTag);

        DateTime GetTimeProp(uint nPropTag);

        object GetRecipients();

        string GetActors(int nMaxCount, string sCurrentUser, string sDomains);

        bool IsTransportHeaderExist();

        bool IsContentTypeSMIME();

        bool IsSigned();

        void RemoveBCC();

        void SaveChanges();

        void SaveAs(string sFileName);

        void LoadFromFile(string sFileName, bool bEditable);

        bool Delete(bool bPermanently);

        void Detach();
    }
}

// Stand-in for the MAPI wrapper library's folder interface, search folders included.
namespace Interop.MIVONOR
{
    /// <summary>
    /// A mail folder or search folder. Message lists come back as an object[] of MAPIExMessage.
    /// </summary>
    public interface IMAPIExFolder
    {
        string EntryId { get; }

        string Name { get; }

        MAPIExStore Store { get; }

        MAPIExSession Session { get; }

        string FullFolderPath { get; }

        int ContentCountFromOnline { get; }

        bool IsSearchCriteriaEmpty { get; }

        MAPIExFolder GetParentFolder();

        MAPIExFolder CreateFolder(string sName, int nFolderType);

        void DeleteFolder();

        void Detach();

        void ParentMailboxType(bool bPrimaryMailbox);

        MAPIExMessage CreateAssociatedMessage(string sMessageClass);

        MAPIExMessage FindAssociatedMessage(string sMessageClass, bool bCreate);

        object GetAllAssociatedMessages(string sMessageClass);

        void DeleteDuplicateAssociatedMessages(string sMessageClass);

        bool SetInboxFilerSearchCriteria(string sTagPrefix, string sEmailDomains, int nDaysToRegress, string sScopeEntryId, bool bRetainContent, int nTransposeHeader);

        bool SetRetryFilingSearchCriteria(string sScopeEntryId);

        bool SetQueuedMessageSearchCriteria(string sScopeEntryId);

        bool SetQueuedMessageSearchCriteriaWithDbGuid(string sScopeEntryId, string sDatabaseGuid);

        bool SetMailboxSyncSearchCriteria(int nDaysToRegress, string sScopeEntryId);

        object GetItemsFromInboxFilerSearchFolder(int nCount);

        object GetNextItemsFromInboxFilerSearchFolder(int nCount);

        object GetItemsFromMBSSearchFoldBasedOnMSGID(string[] sMessageIds);

        object GetItemsFromMBSSearchFoldBasedOnSubAndSender(string[] sSubjectAndSenders);

        object GetItemsForRetryFiling(int nCount);

        object GetUnfiledItems(string sReserved, string sFolderMoniker, string sFolderPath, string sExcludedMessageClasses, int nCount, ref MAPIExCursor oCursor, bool bReserved, bool bExcludeEEMessages);
    }
}

// Stand-in for the MAPI wrapper library's message store interface.
namespace Interop.MIVONOR
{
    /// <summary>A message store: its identity and owner, its folders and messages.</summary>
    public interface IMAPIExStore
    {
        string EntryId { get; }

        string DisplayName { get; }

        string OwnerSmtpAddress { get; }

        MXStoreTypes StoreType { get; }

        MAPIExFolder GetDefaultFolder(MAPIExDefaultFolders nFolder);

        MAPIExFolder OpenFolder(string sFolderEntryId);

        MAPIExMessage OpenMessage(string sMessageEntryId);

        MAPIExMessage OpenMessageFromOnline(string sMessageEntryId);

        uint CompareEntryIDs(string sEntryId1, string sEntryId2);

        void Detach();
    }
}

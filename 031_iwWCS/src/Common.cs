using weldaVo.IWInterfaces;
using dalveMex;
using seldeRel;
using Interop.MIVONOR;
using System.Collections.Generic;

namespace iwWCS
{

    #region Interface Definitions

    public interface IServiceBroker
    {
        /// <summary>
        /// Perform a work item
        /// </summary>
        /// <returns>true if the work item has finished processing.</returns>
        bool DoWork();
    }

    public interface IMailboxHelper
    {
        /// <summary>
        /// Associate the current process with the shared mailbox
        /// This will check for the Dirty Folder property in the shared mailbox. 
        /// There should only be one process holding a lock on the Dirty Folder of the shared mailbox
        /// Once the service acquires the lock on the dirty folder, it should use the user list (server name is prefixed along with the wsuser id) 
        /// to get all the dirty or mapped folders
        /// </summary>
        bool AcquireUsingMessage(string sStoreID, bool bProcessDirtyFolders,bool bPrimaryMailBox, int nIndex = 1);

        /// <summary>
        /// Release when you're done with the work
        /// </summary>
        bool ReleaseSharedMailbox();

        /// <summary>
        /// Add the current processed time to sent here to avoid processing such mailboxes again and again
        /// </summary>
        bool AddProcessingTime();

        bool IsThisProcessedRecently();
    }

    public interface IMailboxList
    {
        Dictionary<string, string> GetListOfMailBoxes(FILER_TYPE eFilerType, IWWeldaVoServers servers);
        void AddToReprocess(bool bProcessDirtyFolders, string sStoreID);
        bool IsAnyStoreNeedsToReProcess(bool bDirtyFolder);
        ISharedMailboxUsersList GetSharedMailboxUsersList();
    }

    public interface IMarkingRequest
    {
        long RequestId { get; }
        string MessageEntryId { get; }
        string FilingFolder { get; }
        int FilingStatusCode { get; }
        string DocumentId { get; }
        bool DeleteAfterFiling { get; }
        int Status { get; }
        System.DateTime FilingDate { get; }
        int RetryCount { get; }

        ItemFiledInfo ToItemFiledInfo();
    }

    /// <summary>
    /// Disposable, so whoever creates a wrapper is responsible for disposing it.
    /// </summary>
    public interface IMapiMessageWrapper : System.IDisposable
    {
        bool ShouldProcessBasedOnSentTime();

        MAPIExMessage MXMessage { get; set; }
        ItemFilingInfo GetItemFilingInfo();
        void MarkAsError(string sError);
        void MarkAsErrorInsufficientPrivilege();
        void MarkAsLocationNotFound();
        void MarkAsDoNotProcess();

        IRecipients Recipients { get; }
        string Subject { get; }
        string StoreId { get; }
        bool Sent { get; }

        /// <summary>
        /// bNetWorkError is an out parameter, so it is always assigned when Upload returns
        /// normally.
        /// </summary>
        void Upload(List<string> listSubdomains, out bool bNetWorkError);
        MAPIExMessage OpenMessageUsingOnline();

        bool FileAsPrivate { get; }
        IWEnumerableProfile GetCustomProfile();

    }

    public interface IMappedFolderConnector
    {
        IWObjects GetMappedFolders(IWWeldaVoServer oServer, string sWorkUser);
        /// <summary>
        /// oAllDirtyFolders is likewise always assigned on a normal return.
        /// </summary>
        IWObjects GetMappedFoldersForDirtyFolders(IWWeldaVoServer oServer, string sWorkUser, out List<DirtyFolder> oAllDirtyFolders);
        void ReadAllMappedFolders(IWWeldaVoServers servers, Dictionary<string, string> stStoreUsers, IMailboxList oSMBHelper, string sDefaultStoreId);
        IWFilingFolder[] GetMappedFolderListsForStore(string sServerName, string sCurrentStore);
    }

    public interface IMappedFolderMessageRetriever : System.IDisposable
    {
        bool HasMoreItems { get; }
        IMAPICollection<IMAPIExMessage> GetNextSet(int nMaxItemsToReturn);
        string CollectionType { get; }
    }

    public interface IMappedFoldersMailboxDictionary
    {
        void AddToPrimaryStore(Dictionary<string, string> stStoreUsers, string sCurrentStore, IWWeldaVoServer server, string sWorkSiteUserId, IWObjects mappedFolders);
        void AddMappedFoldersToStores(IWWeldaVoServer server, string sWorkSiteUserId, IWObjects mappedFolders);
        void UpdateMappedFoldersForAllStores(Dictionary<string, string> stStoreUsers, IOtherUsersStoreList oOtherUsersStoreList);
        IWFilingFolder[] GetMappedFolderListsForStore(string sServerName, string sCurrentStore);
    }

    public interface IMappedFoldersMailbox
    {
        /// <summary>
        /// Unlike the dictionary variant, this takes the current store explicitly.
        /// </summary>
        void AddToPrimaryStore(Dictionary<string, string> stStoreUsers, string sCurrentStore, IWWeldaVoServer server, string sWorkSiteUserId, IWObjects mappedFolders);
        void AddMappedFoldersToStores(string sCurrentStore, IWWeldaVoServer server, string sWorkSiteUserId, IWObjects mappedFolders);
        void UpdateMappedFoldersForAllStores(Dictionary<string, string> stStoreUsers, IOtherUsersStoreList oOtherUsersStoreList);
        IWFilingFolder[] GetMappedFolderListsForStore(string sServerName, string sCurrentStore);
    }

    public interface IOtherUsersStoreList
    {
        void AddUser(string sUser, IWObjects mappedFolders);
        bool IsThisStoreInOtherUsers(string sStoreID);
    }

    public interface IRecipients
    {
        HashSet<string> FindFolderAddresses(List<string> listSubDomains);

        bool IsEmpty();
        int Count { get;}
    }


    #endregion Interface Definitions

    public static class Constants
    {
        /// <summary>
        /// 60 × 60 × 1000; hour-based settings are multiplied by this.
        /// </summary>
        public const double ONE_HOUR_IN_MILLISECONDS = 3600000.0;
        public const int SEARCH_CRITERIA_VERSION = 1;
    }


}

/*
 * Coordinates which process may work on a mailbox by keeping a text lock in the subject of a
 * hidden associated message of class IPM.Note.imFolderInUse in the store's default folder.
 * AcquireUsingMessage must run first. Its Initialize step picks the folder, builds a unique ID and
 * the owner string. TryToAcquireMailbox then reads the lock, optionally skips mailboxes processed
 * recently, takes over empty, completed or stale locks, and confirms ownership by re-reading.
 * AddProcessingTime renews a held lock with a new start time, and ReleaseSharedMailbox writes a
 * Completed marker. The instance's user, start time and ID fields are shared by every step and
 * compared against the parsed lock.
 */
using System;
using System.Linq;
using System.Threading;
using Interop.MIVONOR;
using weldaVo.Utilities;
using weldaVo.iwObjects;
using seldeRel;
using dalveMex;

namespace iwWCS
{
    /// <summary>
    /// The markers below are concatenated into the lock subject by CreatePropertyValue, so they
    /// must stay in step with how CMailboxPropertyInfo parses that subject.
    /// </summary>
    public class SharedMailboxInfo
    {
        public const string _sMsgClass = "IPM.Note.imFolderInUse";
        public const string _sUserProp = "UserEMail:";
        public const string _sID = "ID:";
        public const string _sStartTime = "****Started:";
        public const string _sCompletedTime = "****Completed:";
        public const string _sSubjectValue = "Mailbox is processed by";
        /// <summary>
        /// TryToAcquireMailboxEx starts counting at 1, so a value of 1 means ownership is checked
        /// once with no two-second re-read; a value of 2 adds one sleep and one re-check.
        /// </summary>
        public const int MAXRETRY_COUNT = 1;
    }

    public class CMailboxHelper : IMailboxHelper
    {
        #region Private Vars

        /// <summary>
        /// Address written into the lock; set by CreatePropertyValue, which falls back to the
        /// session's current user when the mailbox address is empty.
        /// </summary>
        private string _sLoggedInUser;
        private string _sMailbox;
        /// <summary>
        /// Entry ID that GetMutexPropertyInfo uses to reopen the default folder, so confirmation
        /// reads come from a fresh folder object rather than _oHiddenFolder.
        /// </summary>
        private string _sStoreEntryID;

        /// <summary>
        /// UTC ISO 8601 time stamped into the last lock value this instance built; each
        /// CreatePropertyValue call replaces it, so only the latest write can match as owned.
        /// </summary>
        private string _sStartTime;

        /// <summary>
        /// Started-form lock string written whenever this instance claims the lock; stays null if
        /// Initialize finds no store.
        /// </summary>
        protected string _sFolderInUseValue;
        protected string _sUniqueID;
        /// <summary>
        /// Default folder holding the lock message; detached and set to null by
        /// ReleaseSharedMailbox.
        /// </summary>
        private IMAPIExFolder _oHiddenFolder;

        private bool _bProcessDirtyFolders;
        private bool _bPrimaryMailBox;
        private bool _bProcessedRecently;

        /// <summary>
        /// A Started lock whose recorded time is more than this many minutes old is treated as
        /// abandoned and may be overwritten.
        /// </summary>
        private const int MAX_MINUTES = 60;

        #endregion Private Vars

        #region Public Methods

        public CMailboxHelper()
        {
        }
        /// <summary>
        /// Each call returns a fresh helper with no lock state, so every instance needs its own
        /// AcquireUsingMessage call.
        /// </summary>
        public static IMailboxHelper GetInstance() { return new CMailboxHelper(); }

        /// <summary>
        /// Holds the result of the last recency check; TryToAcquireMailbox resets it to false, and
        /// it stays false when that check is skipped or the lock is empty.
        /// </summary>
        public bool IsThisProcessedRecently()
        {
            return _bProcessedRecently;
        }

        /// <summary>
        /// Returns false when no folder was acquired or the write fails; exceptions are logged and
        /// also yield false.
        /// </summary>
        public bool ReleaseSharedMailbox()
        {
            bool bRtn = false;

            try
            {
                if (_oHiddenFolder != null)
                {
                    // Passing false selects the ****Completed: marker, which TryToAcquireMailboxEx
                    // treats as free and overwrites on the next acquisition.
                    string sPropInfo = CreatePropertyValue(_sMailbox, false);
                    bRtn = CreateMutexProperty(_oHiddenFolder, sPropInfo);
                    ExtensionMethods.SafeDetach(_oHiddenFolder);
                    _oHiddenFolder = null;
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }

            return bRtn;
        }

        /**
        * This subroutine acquires the lock and adds more time interval for processing
        *
        * The steps are as listed:
        * 1 - Read Property from the Message    
        * 2 - Create new one, if the lock doesn't exists
        * 3 - If exists, check if this process already has acquired
        * 3 - Try to acquire the lock
        * 4 - If Not, check if this is a valid lock (i.e. does the lock belongs to another thread and expired)
        * 5 - If expired, create a new one
        *
        */
        public bool AddProcessingTime()
        {
            bool bRtn = false;

            try
            {
                // The lock is rewritten with a fresh start time only while this instance still owns
                // it; the acquire pass then confirms ownership. The first result is overwritten.
                CMailboxPropertyInfo oPropInfo = new CMailboxPropertyInfo(_sLoggedInUser, _sStartTime, _sUniqueID);
                // Parsing uses the start time from before the refresh below, so ownership means
                // the stored subject is exactly what this instance last wrote.
                oPropInfo.Parse(GetMutexPropertyInfo());
                if (!(oPropInfo.CurrentID == oPropInfo.ID && oPropInfo.CurrentUser.ToLower() == oPropInfo.UserEmail.ToLower()
                      && oPropInfo.CurrentTime.ToLower() == oPropInfo.RecordedTime.ToLower()))
                    return bRtn;
                _sFolderInUseValue = CreatePropertyValue(_sMailbox);
                bRtn = CreateMutexProperty(_oHiddenFolder, _sFolderInUseValue);
                bRtn = TryToAcquireMailbox(_oHiddenFolder, bAddMoreTime: true);
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return bRtn;
        }

        /// <summary>
        /// Builds a lock string such as "HOST - ID:1-4321-99UserEMail:U****Started:T". As side
        /// effects it stores the user and resets _sStartTime to now.
        /// </summary>
        protected string CreatePropertyValue(string sLoggedInUser, bool bStart = true)
        {
            string sConcat = "";

            try
            {                
                // An empty mailbox address falls back to the session user's SMTP address.
                if (string.IsNullOrEmpty(sLoggedInUser))
                    sLoggedInUser = GetPrimaryMailboxUser();
                _sLoggedInUser = sLoggedInUser;

                string sMachineName = System.Net.Dns.GetHostName() + " - ";
                _sStartTime = DateTime.Now.ToUniversalIso8601();

                if (bStart)
                    sConcat =
                        $"{sMachineName}{SharedMailboxInfo._sID}{_sUniqueID}{SharedMailboxInfo._sUserProp}{_sLoggedInUser}{SharedMailboxInfo._sStartTime}{_sStartTime}";
                else
                    sConcat =
                        $"{sMachineName}{SharedMailboxInfo._sID}{_sUniqueID}{SharedMailboxInfo._sUserProp}{_sLoggedInUser}{SharedMailboxInfo._sCompletedTime}{_sStartTime}";
                Log.Info("User: " + sConcat);
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            // Returns an empty string after an exception; CreateMutexProperty rejects empty
            // values, so nothing is written in that case.
            return sConcat;
        }

        /// <summary>
        /// Order matters here: _bPrimaryMailBox feeds GetDefaultFolder, and _sUniqueID must exist
        /// before CreatePropertyValue embeds it in the lock string.
        /// </summary>
        protected void Initialize(string sStoreID, bool bProcessDirtyFolders, bool bPrimaryMailBox, 
            int nIndex = 1) 
        {
            _bPrimaryMailBox      = bPrimaryMailBox;
            // get default store
            IMAPIExFolder mxDefaultFolder = GetDefaultFolder(sStoreID);
            if (mxDefaultFolder != null)
                _oHiddenFolder = mxDefaultFolder;

            _bProcessDirtyFolders = bProcessDirtyFolders;

            // switch to store based
            long lTicks = DateTime.Now.Ticks;
            // Next excludes its upper bound, giving 1001 to 9998; together with the thread index
            // and tick count, this keeps IDs of concurrent helpers apart.
            int  nRandom = new Random().Next(1001, 9999);

            _sUniqueID = $"{nIndex}-{nRandom}-{lTicks}";

            // get store from session object
            IMAPIExStore mxStore = GetMAPIStore(sStoreID);
            // A store matched by entry ID supplies the owner address; otherwise the default
            // folder's own store is used.
            if (mxStore != null)
            {
                _sStoreEntryID = sStoreID; // store found, that means user will be primary mailbox
                _sMailbox = mxStore.OwnerSmtpAddress;
                _sFolderInUseValue = CreatePropertyValue(_sMailbox);
            }
            else if (_oHiddenFolder != null)
            {
                Log.Debug("Link store not found - Setting values from default store");

                // store not found, that means user will be delegated mailbox                
                _sStoreEntryID = _oHiddenFolder.Store?.EntryId;
                _sMailbox      = _oHiddenFolder.Store?.OwnerSmtpAddress;
                _sFolderInUseValue = CreatePropertyValue(_sMailbox);
            }
            else
                Log.Debug("Link Store and Default store not found - Initialization partially incomplete");
        }

        /// <summary>
        /// Returns true only when the re-read lock carries this instance's ID, user and start time;
        /// any exception is logged and gives false.
        /// </summary>
        public bool AcquireUsingMessage(string sStoreID,
                                        bool bProcessDirtyFolders, bool bPrimaryMailBox, 
                                        int nIndex = 1)
        {
            bool bRtn = false;
            try
            {
                Initialize(sStoreID, bProcessDirtyFolders, bPrimaryMailBox, nIndex);

                bRtn = TryToAcquireMailbox(_oHiddenFolder);
                Log.Debug($"ThreadIndex: {nIndex}, Acquired: {bRtn}");
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return bRtn;
        }

        /// <summary>
        /// Returns null when the session is missing, the lookup finds nothing or an exception
        /// occurs.
        /// </summary>
        protected IMAPIExFolder GetDefaultFolder(string sStoreID)
        {
            try
            {
                IMAPIExSession mxSession = Scheduler.Instance.m_MXSession;
                if (mxSession != null)
                {
                    IMAPIExFolder oFolder = mxSession.SafeGetDefaultFolder(sStoreID, _bPrimaryMailBox);
                    if (oFolder != null)
                        return oFolder;
                    else
                        Log.Info("GetDefaultFolder: failed to get default folder for storeid: " + sStoreID);
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return null;
        }
        
        /// <summary>
        /// With bAddMoreTime set, the recency and staleness checks are bypassed and an existing
        /// lock goes straight to the ownership check.
        /// </summary>
        protected bool TryToAcquireMailbox(IMAPIExFolder mxFolder,
            bool          bAddMoreTime = false)
        {
            bool bRtn = false;
            try
            {
                if (mxFolder == null)
                {
                    Log.Debug("TryToAcquireMailbox - Folder is null.");
                    return bRtn;
                }
                try
                {
                    // If any of the Associated Messages for this folder is a duplicate, i.e. matches 
                    // on Subject and Message-Class, detach a Folder Entry Stream for the message of 
                    // type "Content Type:IPM.Note.imFolderInUse" then call the SaveChanges() method. 
                    mxFolder.DeleteDuplicateAssociatedMessages(SharedMailboxInfo._sMsgClass);
                }
                catch
                {
                    Log.Debug("TryToAcquireMailbox - DeleteDuplicateAssociatedMessages threw exception.");
                }

                // An empty result means there is no lock or the message subject still equals its
                // class name.
                string sPropInfo = ReadMutexProperty(mxFolder);
                Log.Debug("MailboxInfo: " + sPropInfo);

                bool bIsOldLock = false;
                _bProcessedRecently = false;
                // Recency is only enforced on a first acquisition without dirty-folder processing;
                // with either flag set, bIsOldLock stays false.
                if (!bAddMoreTime && !_bProcessDirtyFolders)
                {
                    if (IsThisMailboxProcessedRecently(sPropInfo))
                    {
                        Log.Debug("TryToAcquireMailbox - Mailbox was processed recently.");
                        return bRtn;
                    }
                    else
                    {
                        bIsOldLock = IsThisOldLock(sPropInfo);
                    }
                }

                // An empty or stale lock is overwritten, then re-read through a freshly opened
                // folder so the comparison sees what the store actually holds.
                if(string.IsNullOrEmpty(sPropInfo) || bIsOldLock)
                {
                    Log.Debug("New Mutex - Create a new message...");
                    CreateMutexProperty(mxFolder, _sFolderInUseValue);
                    sPropInfo = GetMutexPropertyInfo();
                    Log.Debug("1: " + sPropInfo);
                }
                if (sPropInfo != null)
                {
                    bRtn = TryToAcquireMailboxEx(mxFolder, sPropInfo, 1);
                    Log.Debug($"Acquired: {bRtn}");
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return bRtn;
        }
        /// <summary>
        /// Trace with MAXRETRY_COUNT 1 and nRetryCount 1: if the lock is ours, bRtn is true, the
        /// sleep is skipped because 2 &gt; 1, nRetryCount becomes 2 and the loop ends; otherwise
        /// TryToAcquireFromOther decides.
        /// </summary>
        protected bool TryToAcquireMailboxEx(IMAPIExFolder mapiFolder, string sPropInfo, int nRetryCount)
        {
            bool bRtn = false;
            try
            {
                Log.Debug("TryToAcquireMailboxEx: " + sPropInfo);
                CMailboxPropertyInfo oPropInfo = new CMailboxPropertyInfo(_sLoggedInUser, _sStartTime, _sUniqueID);
                oPropInfo.Parse(sPropInfo);

                // if the completed time is specified, 
                // means this mailbox is completed and create a new one
                if (oPropInfo.Status == SharedMailboxStatus.Completed)
                {
                    Log.Debug("Mutex Completed: Create a new one...");
                    if (CreateMutexProperty(mapiFolder, _sFolderInUseValue))
                    {
                        string sPropInfo2 = GetMutexPropertyInfo();
                        oPropInfo = new CMailboxPropertyInfo(_sLoggedInUser, _sStartTime, _sUniqueID);
                        oPropInfo.Parse(sPropInfo2);
                        Log.Debug("2: " + sPropInfo2);
                    }
                }
                    while (true)
                    {
                        if ((oPropInfo.CurrentID == oPropInfo.ID && oPropInfo.CurrentUser.ToLower() == oPropInfo.UserEmail.ToLower())
                             && oPropInfo.CurrentTime.ToLower() == oPropInfo.RecordedTime.ToLower())
                        {
                            bRtn = true;
                            // The sleep and re-read give a competing writer time to overwrite the
                            // subject, so a lost race shows up on the next pass.
                            if ((nRetryCount + 1) <= SharedMailboxInfo.MAXRETRY_COUNT)
                            {
                                Thread.Sleep(2000);
                                string sPropInfo2 = GetMutexPropertyInfo();
                                oPropInfo = new CMailboxPropertyInfo(_sLoggedInUser, _sStartTime, _sUniqueID);
                                oPropInfo.Parse(sPropInfo2);
                                Log.Debug("3: " + sPropInfo2);
                            }
                        }
                        else
                        {
                            Log.Debug("TryToAcquireFromOther: ");
                            // Any mismatch, including one found on a re-read, ends the loop with
                            // the takeover result.
                            bRtn = TryToAcquireFromOther(mapiFolder, oPropInfo, nRetryCount);
                            break;
                        }
                        if (bRtn)
                        {
                            nRetryCount++;
                            if (nRetryCount > SharedMailboxInfo.MAXRETRY_COUNT)
                                break;
                        }
                    }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return bRtn;
        }

        /// <summary>
        /// Takes over only a Started lock older than MAX_MINUTES. For example, a lock recorded at
        /// 10:00 becomes claimable after 11:00; a fresh or non-Started foreign lock yields false.
        /// </summary>
        protected bool TryToAcquireFromOther(IMAPIExFolder mapiFolder,
            CMailboxPropertyInfo oPropInfo,
            int nRetryCount)
        {
            bool bRtn = false;
            try
            {
                if (oPropInfo.Status == SharedMailboxStatus.Started)
                {
                    if(oPropInfo._dtCurrentTime > oPropInfo._dtRecordedTime.AddMinutes(MAX_MINUTES))
                    {
                        Log.Debug("TryToAcquireFromOther: Create a new one");
                        if (CreateMutexProperty(mapiFolder, _sFolderInUseValue))
                        {
                            string sMyPropInfo = GetMutexPropertyInfo();
                            Log.Debug("TryToAcquireMailboxEx: " + sMyPropInfo);

                            CMailboxPropertyInfo oMyPropInfo = new CMailboxPropertyInfo(_sLoggedInUser, _sStartTime, _sUniqueID);
                            oMyPropInfo.Parse(sMyPropInfo);

                            // Re-reading and matching ID, user and time confirms that this write
                            // was not overwritten by another process.
                            if ((oMyPropInfo.CurrentID == oMyPropInfo.ID && oMyPropInfo.CurrentUser.ToLower() == oMyPropInfo.UserEmail.ToLower())
                                && oMyPropInfo.CurrentTime.ToLower() == oMyPropInfo.RecordedTime.ToLower())
                            {
                                bRtn = true; 
                            }
                        }
                    }
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return bRtn;
        }
        /// <summary>
        /// Returns an empty string, not null, when reading fails.
        /// </summary>
        protected string GetMutexPropertyInfo()
        {
            string sPropValue = "";
            try
            {
                sPropValue = ReadMutexProperty(GetDefaultFolder(_sStoreEntryID));
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return sPropValue;
        }

        /// <summary>
        /// Reading can create the lock message if it is missing, so even a failed lookup leaves an
        /// empty lock message behind.
        /// </summary>
        protected static string ReadMutexProperty(IMAPIExFolder mxFolder)
        {
            Log.TraceEnter();
            string sPropValue = "";
            try
            {
                MAPIExMessage mxMessage = mxFolder?.FindAssociatedMessage(SharedMailboxInfo._sMsgClass, false);
                if (mxMessage == null)
                    mxMessage = mxFolder?.CreateAssociatedMessage(SharedMailboxInfo._sMsgClass);

                if (mxMessage != null)
                {
                    sPropValue = mxMessage.Subject;
                    // A subject equal to the message class counts as no lock.
                    if (string.Compare(SharedMailboxInfo._sMsgClass, sPropValue) == 0)
                        sPropValue = "";
                    ExtensionMethods.SafeDetach(mxMessage);
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            Log.TraceExit(sPropValue);

            return sPropValue;
        }

        /// <summary>
        /// Finds or creates the single lock message and saves the value as its subject; returns
        /// false for a null folder, an empty value or any exception.
        /// </summary>
        protected static bool CreateMutexProperty(IMAPIExFolder mxFolder,
                                                  string   sFolderInUseValue)
        {
            bool bOK = false;
            try
            {
                if (mxFolder != null && !string.IsNullOrEmpty(sFolderInUseValue))
                {
                    MAPIExMessage mapiMessage = mxFolder.FindAssociatedMessage(SharedMailboxInfo._sMsgClass, false);
                    if (mapiMessage == null)
                        mapiMessage = mxFolder.CreateAssociatedMessage(SharedMailboxInfo._sMsgClass);

                    if (mapiMessage != null)
                    {
                        mapiMessage.Subject = sFolderInUseValue;
                        mapiMessage.SaveChanges();
                        bOK = true;
                        ExtensionMethods.SafeDetach(mapiMessage);
                    }
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }

            return bOK;
        }

        /// <summary>
        /// The window is the configured interval minus ten minutes, with 1 minute used when that is
        /// 10 or less. For example, 30 gives 20 minutes, while 15 gives 5 and so becomes 1.
        /// </summary>
        protected bool IsThisMailboxProcessedRecently(string sPropInfo)
        {
            bool bRtn = false;
            try
            {
                if (!string.IsNullOrEmpty(sPropInfo))
                {
                    CMailboxPropertyInfo oPropInfo = new CMailboxPropertyInfo(_sLoggedInUser, _sStartTime, _sUniqueID);
                    oPropInfo.Parse(sPropInfo);

                    int nMinutes = ConfigFileReader.MappedFolderInterval;

                    nMinutes = nMinutes - 10; // This is default filer interval - keeping allowance of 10 minutes
                    if (nMinutes <= 10)
                    {
                        nMinutes = 1;
                    }

                    if (oPropInfo._dtCurrentTime < oPropInfo._dtRecordedTime.AddMinutes(nMinutes))
                    {
                        bRtn = true; 
                    }

                    // Set only when a lock string exists; an empty lock leaves the earlier reset
                    // value of false.
                    _bProcessedRecently = bRtn;
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return bRtn;
        }
        
        /// <summary>
        /// Unlike TryToAcquireFromOther, this check does not look at Status, only at whether the
        /// recorded time is more than MAX_MINUTES old.
        /// </summary>
        protected bool IsThisOldLock(string sPropInfo)
        {
            bool bRtn = false;
            try
            {
                if (!string.IsNullOrEmpty(sPropInfo))
                {
                    CMailboxPropertyInfo oPropInfo = new CMailboxPropertyInfo(_sLoggedInUser, _sStartTime, _sUniqueID);
                    oPropInfo.Parse(sPropInfo);

                    if (oPropInfo._dtCurrentTime > oPropInfo._dtRecordedTime.AddMinutes(MAX_MINUTES))
                    {
                        bRtn = true; 
                    }
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return bRtn;
        }

        /// <summary>
        /// Does a linear search of the session's stores by exact entry ID; returns null when there
        /// is no session or no store matches.
        /// </summary>
        static protected IMAPIExStore GetMAPIStore(string sEntryID)
        {
            Log.TraceEnter();
            IMAPIExStore mxStore = null;
            try
            {
                if (Scheduler.Instance.m_MXSession != null)
                {
                    var oStores = MAPICollection<MAPIExStore>.Create(Scheduler.Instance.m_MXSession.Stores);
                    if (oStores != null)
                    {
                        foreach (IMAPIExStore oStore in oStores)
                            if (sEntryID == oStore.EntryId)
                            {
                                mxStore = oStore;
                                break;
                            }
                    }
                }
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            Log.TraceExit(mxStore != null ? mxStore.EntryId : null);
            return mxStore;
        }
        
        /// <summary>
        /// Returns an empty string if the lookup throws, and null when the session has no current
        /// user.
        /// </summary>
        static protected string GetPrimaryMailboxUser()
        {
            string currentUser = "";
            try
            {
                currentUser = Scheduler.Instance.m_MXSession.CurrentUser?.SmtpAddress;
            }
            catch (Exception exc) { WProdCloudLog.PublishException(ExceptionType.Unknown, exc, exc.Message); }
            return currentUser;
        }

        #endregion Public Methods
    }
}

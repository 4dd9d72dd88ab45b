/*
 * Uploads mail messages from a MAPI store to one or more document-server locations. It does this
 * either as batched server-side filing requests, or by saving each message to a temporary .msg
 * file and running an import command once per location. Callers fill the settings and the location
 * list, then either signal s_waitFilingBackground for DoWork or call DoWork_WCS, ProcessTask or
 * ProcessTasks. Initialize opens the MAPI session and default store that the message methods
 * share, and UnInitialize releases them. Results go to the suggestion database as task status,
 * processed request IDs and retry counts, and onto the messages as filed, queued or error marks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Interop.MIVONOR;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using System.Drawing;
using dalveMex;
using iManEMMCommonObjects;
using weldaVo.iwObjects;
using weldaVo.iwCommands;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading.Tasks;
using Action = System.Action;
using weldaVo.Work.Tools;
using System.Linq;
using iManTracker;

namespace seldeRel
{
    public class BackgroundFilingThread
    {
        #region Members

        /// <summary>
        /// Raised by UpdateIcons, with null event arguments, after a DoWork pass that ends with
        /// notification enabled.
        /// </summary>
        public EventHandler UpdateIconsEvent { get; set; }

        /// <summary>
        /// Created and logged on by CreateMAPISession. UnInitialize hands it to a background logoff
        /// task but does not clear the field, so a later Initialize builds a new session because
        /// the store field is null by then.
        /// </summary>
        private Interop.MIVONOR.IMAPIExSession m_MXSession;
        /// <summary>
        /// Opened from m_storeid in Initialize and detached in UnInitialize. Every OpenMessage call
        /// in this class goes through it, so message-level methods need Initialize to have
        /// succeeded first.
        /// </summary>
        protected Interop.MIVONOR.IMAPIExStore m_MXDefaultStore;
        /// <summary>
        /// Created on the dispatcher the first time ShowProgressDialog runs and set back to null by
        /// CloseProgressDialog. ProcessMessageEx reads IsClosed on it to let the user abandon a
        /// server-busy wait.
        /// </summary>
        private iwFilingProgress m_oProgressDialog = null;
        /// <summary>
        /// Loaded from disk on the first GetSearchKeyMap call and then reused for the lifetime of
        /// this object.
        /// </summary>
        private SearchKeyMap m_oSearchKeyMap = null;

        /// <summary>
        /// HTTP 429 (Too Many Requests). A message whose upload returns this code gets a countdown
        /// and a retry in ProcessMessageEx, and ShouldIncrementRetryCount does not count it against
        /// the task's retry budget.
        /// </summary>
        public const int SERVER_BUSY_ERROR = 429;

        protected IFilingTask m_oFilingTask;
        /// <summary>
        /// Computed from the first location by GetStoreOwnerAndServerSideFiling. It is left
        /// unchanged when there is no first location, so a value from an earlier pass can carry
        /// over.
        /// </summary>
        private bool m_bServerSideFiling;
        /// <summary>
        /// Bumped once per TryExtractMessage call and never reset, so file names such as 1.msg and
        /// 2.msg stay unique inside the shared temp directory for the life of this object.
        /// </summary>
        private int m_nUniqueMessageCounter;

        /// <summary>
        /// When true, server-side filing is chosen only if the server also reports archive support;
        /// otherwise the client-side path files the messages.
        /// </summary>
        public bool ArchivedMailBox { get; set; } = false;

        /// <summary>
        /// Static, so the flag is shared by every instance. DoWork sets it once the start signal
        /// arrives and clears it after cleanup, just before setting s_waitStopEvent.
        /// </summary>
        public static bool m_bIsThreadRunning { get; private set; }
        /// <summary>
        /// DoWork blocks on this event until another thread sets it. The constructor creates it
        /// unsignalled.
        /// </summary>
        public virtual IfVelveMexAutoResetEvent s_waitFilingBackground { get; set; }
        /// <summary>
        /// Set at the very end of DoWork, after cleanup, so a waiting thread knows the pass has
        /// finished.
        /// </summary>
        public virtual IfVelveMexAutoResetEvent s_waitStopEvent { get; set; }
        /// <summary>
        /// Entry IDs whose icons are still to be reverted. FileMultipleItems seeds it with every
        /// entry. Entries are removed once filed, marked as error, cancelled by a plug-in or given
        /// up after busy retries, and SubmitFilingRequests adds the entries of a batch the server
        /// rejects.
        /// </summary>
        public ArrayList s_arrRevertIconEntryIDs { get; set; } = new ArrayList();
        /// <summary>
        /// Holds ItemFiledInfo records whose MAPI Delete call returned false, left here for a
        /// second delete attempt elsewhere.
        /// </summary>
        public ArrayList s_arrMailItemsDelete { get; set; } = new ArrayList();
        /// <summary>
        /// Holds ItemFilingInfo objects rather than strings; the loops cast each element with
        /// foreach, so any other element type throws InvalidCastException.
        /// </summary>
        public ArrayList m_entryids { get; set; }
        public virtual string m_storeid { get; set; }
        /// <summary>
        /// DoWork and DoWork_WCS take the server-side path only when this is 0 or 1; any other
        /// value falls through to client-side filing.
        /// </summary>
        public int m_storeType { get; set; } = 1;
        /// <summary>
        /// Copied into FolderID on every server-side filing request.
        /// </summary>
        public string m_parentFolderid { get; set; }
        /// <summary>
        /// Used as the owner when marking messages as queued and as the reference window for
        /// placing the progress dialog.
        /// </summary>
        public IntPtr m_hwndParent { get; set; } = System.IntPtr.Zero;
        public ArrayList s_arrMailItemFiledList { get; private set; } = new ArrayList();
        public ArrayList s_arrMailItemErrorList { get; private set; } = new ArrayList();
        /// <summary>
        /// Read from configuration in the constructor. It caps how many request objects go into one
        /// EmailFilingRequest call, and it is divided by the location count to size the message
        /// batches in SubmitFilingRequest.
        /// </summary>
        public int EMAIL_BATCH_FILING_NUMBER { get; set; }

        /// <summary>
        /// The REST client every upload and request uses. DoWork and TryFilingThisTask do nothing
        /// without it, and AddLocation may replace it with a client matched to the location's
        /// server.
        /// </summary>
        public IiClientV2 m_oClient { get; set; }
        /// <summary>
        /// Chooses where request IDs come from: offline uses the single m_nRequestID, online uses
        /// m_listRequestIDs. Online without a list makes ProcessSingleItem and FileMultipleItems
        /// return early.
        /// </summary>
        public bool m_OfflineProcessing { get; set; } = false;
        /// <summary>
        /// Result of the most recent server-side batch submission; each SubmitFilingRequest flush
        /// overwrites it.
        /// </summary>
        public bool m_bFilingSuccess { get; set; }
        public List<int> m_listRequestIDs { get; set; } = null;
        public int m_nRequestID { get; set; } = 0;

        public int m_nLastRequestID { get; set; } = -1;
        public virtual bool m_bWCS { get; set; } = false;
        /// <summary>
        /// Filled by Importcmd_ExecuteFailed from the failing exception's HResult, and set to 0
        /// with the MAPILogonError message when logon or store opening fails.
        /// </summary>
        public int ErrorCode { get; set; } = 0;
        public string ErrorMessage { get; set; } = "";
        /// <summary>
        /// Used as the document author and the request user when set. PrepareDocumentProfile looks
        /// it up lazily when it is still empty.
        /// </summary>
        public string m_sStoreOwnerUserID { get; set; } = string.Empty;
        /// <summary>
        /// Blocks server-side filing, is sent as the SentItem flag in every status update, and
        /// makes FileMultipleItems skip its final processed-ID update.
        /// </summary>
        public bool SentItem { get; set; } = false;
        /// <summary>
        /// Besides hiding the dialog, this turns off the server-busy countdown in ProcessMessageEx,
        /// so a busy response is then not retried.
        /// </summary>
        public bool m_bHideProgressDialog { get; set; }
        public virtual WCSFilingRequest WCSFilingRequest { get; set; } = null;
        /// <summary>
        /// Static, so the sweep of stale temp folders in DeleteTempDir runs at most once per
        /// process after the first successful directory delete.
        /// </summary>
        private static bool m_bDeleteDir { get; set; }

        public string m_sOfflineLocations { get; set; } = "";

        /// <summary>
        /// Local store for filing suggestions, filing tasks, tracker jobs and request status;
        /// Initialize creates it again if it was set to null.
        /// </summary>
        protected iwovEFSWrapper m_oSuggestionDB = new iwovEFSWrapper();
        public virtual bool FileAsPrivate { get; set; }
        public bool DeleteAfterFile { get; set; }
        public virtual bool PrintBeforeFile { get; set; }
        public bool Approve { get; set; }
        public bool Docket { get; set; }
        public bool CreateTask { get; set; }
        public bool Rename { get; set; }
        public bool MultiDatabaseFiling { get; set; }
        public string SingleMessageEntryID { get; set; } = string.Empty;
        public bool SingleMessageFromInspector { get; set; } = false;
        public string CurrentUser { get; set; } = "";
        public bool ProcessPendingTrackerJobs { get; set; } = false;
        public TrackerJobs PendingTrackerJobs { get; set; } = null;
        public List<string> TrackerIdsToRefresh { get; set; } = new List<string>();
        /// <summary>
        /// When this holds tasks, FileMultipleItems uses them instead of querying the database.
        /// CopyFilingTaskInfo fills it with exactly the task being processed.
        /// </summary>
        protected FilingTasks m_oCurrentFilingTasks = new FilingTasks();
        private MarkAsQueuedHandler oQueuedHandler = new MarkAsQueuedHandler();
        public bool IsExchangeOnlineMode { get; set; } = false;
        /// <summary>
        /// Ordered list of targets. The first entry decides the filing folder, the database for the
        /// store-owner lookup and whether server-side filing is used.
        /// </summary>
        protected readonly List<LocationInfo> m_listLocationInfo = new List<LocationInfo>(10);
        /// <summary>
        /// Display path shown in the message's filing-folder text. It is set by CopyLocations, or
        /// taken lazily from the first location by SetFilingLocation.
        /// </summary>
        private string m_sPrimaryLocationPath = "";
        public weldaVo.IWInterfaces.WSFilingTypes FilingType { get; set; } = WSFilingTypes.Unknown;

        public IWEnumerableProfile Profile { get; set; }

        /// <summary>
        /// One cache is passed to every LocationInfo built here, so all locations of this object
        /// share it.
        /// </summary>
        private readonly RESTObjectCache _restObjectCache = new RESTObjectCache();
        #endregion Members

        #region Events

        /// <summary>
        /// Static, so subscribers hear completions from every instance. It is raised with the first
        /// location's folder, which is null when no location was set.
        /// </summary>
        public static event FilingCompletedEvent OnFilingCompleted;
        public delegate void FilingCompletedEvent(object source, IWFolder e);

        #endregion events
        /// <summary>
        /// default constructor
        /// </summary>
        /// 
        public BackgroundFilingThread()
        {
            // The batch number is fixed at construction, so configuration changes after this point
            // do not affect an existing instance.
            EMAIL_BATCH_FILING_NUMBER = ConfigFileReader.NoOfRecordsInBatch;

            // Both events start unsignalled, so DoWork blocks until a caller sets
            // s_waitFilingBackground.
            s_waitFilingBackground = VelveMexAutoResetEvent.CreateInstance(false);
            s_waitStopEvent = VelveMexAutoResetEvent.CreateInstance(false);
        }
        public static BackgroundFilingThread CreateInstance()
        {
            return new BackgroundFilingThread();
        }

        public bool InitializeDB(string sDB)
        {
            return false;
        }

        /// <summary>
        /// Adds every non-null folder in order. Unlike AddLocation, it leaves m_oClient unchanged,
        /// so the caller must already have set a client that can reach these folders.
        /// </summary>
        public virtual void AddLocations(List<IWFolder> oFolders)
        {
            if (oFolders != null && oFolders.Count > 0)
            {
                foreach (IWFolder folder in oFolders)
                {
                    if (folder != null)
                    {
                        var info = new LocationInfo(folder, _restObjectCache);
                        m_listLocationInfo.Add(info);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the folder whatever its access rights. The client is replaced only when SnapConnect
        /// succeeds for the folder's ID; otherwise the current client stays.
        /// </summary>
        public virtual void AddLocation(IWFolder oFolder, string sFolderPath)
        {
            if (oFolder != null) //if the database is null I found when adding a location with invalid display path I would get null exception
            {
                var info = new LocationInfo(oFolder, _restObjectCache, sFolderPath);                
                m_listLocationInfo.Add(info);

                // Set client from folder
                if (FilingGlobals.SnapConnect(oFolder.ID, m_bWCS))
                {
                    m_oClient = FilingGlobals.GetRestClientFromObjectID(oFolder.ID);
                }
            }
        }

        /// <summary>
        /// Resolves a moniker to a folder through the REST client and writes the folder's effective
        /// rights back through accessRights. It returns true whenever the folder resolves, even if
        /// the rights are too low to add it; for example, a folder with read-only rights sets
        /// accessRights and returns true, but the location list is unchanged. Exceptions and
        /// connection failures return false.
        /// </summary>
        public virtual bool AddLocation(string sMoniker, ref WSAccessRights accessRights)
        {
            bool bRetVal = false;
            try
            {
                if (FilingGlobals.SnapConnect(sMoniker, m_bWCS))
                {
                    string sErrorMsg = "";

                    var oWork = FilingGlobals.GetRestClientFromObjectID(sMoniker);
                    if (oWork != null)
                    {
                        // If SnapConnect is slow to make the connection, there may be a 
                        // mismatch between the ServerUrl in GetConnections and the executing
                        // snap's ServerUrl, resulting in a disconnect when GetDMSFolder is
                        // subsequently called. Rely on GetRestClientFromObjectID to make
                        // sure that we have a valid client.
                        m_oClient = oWork;

                        IWFolder oFolder;
                        oWork.GetDmsFolder(new WObject(null, sMoniker), "EMM.020", out oFolder, ref sErrorMsg);
                        ErrorMessage = sErrorMsg;
                        if (oFolder == null)
                        {
                            Log.Debug("AddLocation: " + sErrorMsg);
                        }
                        else
                        {
                            // The rights are written back before the check below, so the caller
                            // sees them even when the folder is not added.
                            accessRights = oFolder.EffectiveRights;

                            // Only full access or read-write folders become filing locations,
                            // because the upload needs write access.
                            if (oFolder.EffectiveRights == WSAccessRights.full_access ||
                                oFolder.EffectiveRights == WSAccessRights.read_write)
                            {
                                var info = new LocationInfo(oFolder, _restObjectCache);
                                m_listLocationInfo.Add(info);
                            }
                            bRetVal = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                bRetVal = false;
                WProdCloudLog.PublishException(ExceptionType.Unknown, Ex, "AddLocation - 3");
            }
            return bRetVal;
        }


        public void ClearLocations()
        {
            m_listLocationInfo.Clear();
        }

        public bool StartFiling()
        {
            return false;
        }

        /// <summary>
        /// A null location means no server-side filing; otherwise the server setting for that
        /// object's moniker decides.
        /// </summary>
        protected static bool IsServerSideFilingEnabled(LocationInfo info)
        {
            return info != null && ServerSettings.GetServerSideFilingFlagFromObjectID(info.Moniker);
        }

        /// <summary>
        /// Server-side filing needs all of these at once: the server flag on, not a sent item, not
        /// the WCS host, client-side filing not forced by configuration, no task creation, and, for
        /// an archived mailbox, archive support on the server. Any single false condition routes
        /// filing to the client-side paths.
        /// </summary>
        protected bool ShouldUseServerSideFiling(LocationInfo info)
        {
            var shouldUseServerSideFiling = IsServerSideFilingEnabled(info) &&
                                            !SentItem &&
                                            !m_bWCS &&
                                            !ConfigFileReader.UseClientSideFiling && 
                                            !CreateTask &&
                                            (!ArchivedMailBox || ServerSettings.IsServerSideFilingArchiveSupportEnabled());

            return shouldUseServerSideFiling;
        }

        /// <summary>
        /// Messages are marked as queued first, because the server picks them up by that mark. Only
        /// if every mark succeeds are the requests submitted; otherwise the icons of the items
        /// already marked are rolled back and nothing is sent.
        /// </summary>
        protected void DoServerSideFiling()
        {
            var isMarkedAsQueued = oQueuedHandler.MarkMessagesAsQueued(m_hwndParent, m_MXSession, m_entryids, m_listLocationInfo);
            if (isMarkedAsQueued)
            {
                SubmitFilingRequest();
            }
            else
            {
                RollbackHandler.RevertMessageIcons(m_MXSession, oQueuedHandler.MarkedItemsList);
            }
        }

        /// <summary>
        /// Returns true at once when a session and store are already open, which lets ProcessTasks
        /// file several tasks on one session. Otherwise it logs on, prepares the suggestion
        /// database for the store owner and opens the store. It returns false on logon failure, on
        /// store-open failure or on any exception, which is logged.
        /// </summary>
        protected bool Initialize()
        {
            try
            {
                if (m_MXSession != null && m_MXDefaultStore != null)
                {
                    Log.Debug("BackgroundFilingThread Session already initialized");
                    return true;
                }

                if (CreateMAPISession())
                {
                    // The store owner is looked up per store ID through the new session; when the
                    // lookup gives nothing, CurrentUser is used instead.
                    var oStoreOwner = StoreOwnerCache.GetUser(m_storeid, m_MXSession);

                    if (String.IsNullOrEmpty(oStoreOwner))
                    {
                        Log.Debug("BackgroundFilingThread StoreOwnerCache.GetUser is null assign from Global " + CurrentUser);
                        oStoreOwner = CurrentUser;
                    }

                    Log.Debug("BackgroundFilingThread StoreID = " + m_storeid);
                    Log.Debug("BackgroundFilingThread Current User " + oStoreOwner);
                    if (m_oSuggestionDB == null)
                        m_oSuggestionDB = new iwovEFSWrapper();
                    m_oSuggestionDB.Initialize(oStoreOwner, m_MXSession);
                    
                    //open default store
                    if (m_storeid != null)
                    {
                        // With a null m_storeid no store is opened and the method still returns
                        // true, leaving m_MXDefaultStore null for the message methods.
                        m_MXDefaultStore = m_MXSession.SafeOpenStore(m_storeid);

                        if (null == m_MXDefaultStore)
                        {
                            ErrorCode = 0;
                            ErrorMessage = "MAPILogonError";
                            return false;
                        }
                    }                    
                    return true;
                }
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Unknown, Ex, "Initialize");
            }
            return false;
        }

        /// <summary>
        /// Runs one background pass. It waits for the start signal, then either replays pending
        /// tracker jobs, or initializes and files by one path. Completion is announced only when
        /// real filing ran. Cleanup, clearing the running flag and setting the stop event happen on
        /// every path, including after an exception.
        /// </summary>
        public void DoWork()
        {
            try
            {
                IWFolder oFolder = null;
                var bNotifyCompleted = true;
                // Blocks this thread until a caller sets s_waitFilingBackground; the auto-reset
                // event lets exactly one waiting pass start per signal.
                if (s_waitFilingBackground.WaitOne())
                {
                    m_bIsThreadRunning = true;
                    // Replaying pending tracker jobs skips filing and Initialize entirely, and
                    // clears the notify flag so no completion event fires for it.
                    if (ProcessPendingTrackerJobs && PendingTrackerJobs != null)
                    {
                        ProcessTrackerJobs(PendingTrackerJobs);
                        bNotifyCompleted = false;
                    }
                    else if (m_oClient != null && Initialize())
                    {
                        Log.Debug("background filing thread: working...");

                        // A configuration value of 1 overrides the caller's choice and files every
                        // email as private.
                        if (ConfigFileReader.AlwaysPrivateForEmails == 1)
                            FileAsPrivate = true;

                        // The completion event later reports this first-location folder, so it is
                        // captured before the filing branches run.
                        oFolder = GetFilingFolder();
                        GetStoreOwnerAndServerSideFiling();
                        // Only one branch runs, in this priority: a single inspector message,
                        // server-side filing for store types 0 or 1, the WCS host without task
                        // creation, and otherwise the client-side multi-item path.
                        if (SingleMessageFromInspector)
                        {
                            ProcessSingleItem(SingleMessageEntryID);
                        }
                        else if (m_bServerSideFiling && (m_storeType == 0 || m_storeType == 1))
                        {
                            DoServerSideFiling();
                        }
                        else if (m_bWCS && !CreateTask)
                        {
                            ProcessWCSItems();
                        }
                        else
                        {
                            ProcessMultipleItems();
                        }

                        // Tracker tasks are created after filing, so the jobs can carry the
                        // document IDs that SetDocumentIdOnTrackerJob stored during upload.
                        if (CreateTask)
                        {
                            ProcessTrackerJobs();
                        }

                        CloseProgressDialog();
                    }
                    else
                    {
                        // Without a client, or when Initialize fails, nothing was filed, so
                        // neither UpdateIcons nor OnFilingCompleted runs.
                        bNotifyCompleted = false;
                    }
                }

                if (bNotifyCompleted)
                {
                    UpdateIcons();

                    OnFilingCompleted?.Invoke(this, oFolder);
                }
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, Ex, Ex.ToString());
            }
            finally
            {
                // UnInitialize catches its own exceptions, so the flag reset and the stop event
                // below still run after it.
                UnInitialize();
            }

            m_bIsThreadRunning = false;
            s_waitStopEvent.Set();

            Log.Debug("Background filing thread: terminating gracefully.");
        }

        /// <summary>
        /// Returns the folder of the first location, or null when the list is empty or its first
        /// entry is null.
        /// </summary>
        protected IWFolder GetFilingFolder()
        {
            if (m_listLocationInfo != null && m_listLocationInfo.Count > 0)
            {
                if (m_listLocationInfo[0] != null)
                    return m_listLocationInfo[0].Folder;
            }
            return null;
        }

        /// <summary>
        /// Reads the first location only. It sets the server-side decision from that location and
        /// looks up the store owner using its database; with no location, the lookup gets an empty
        /// database name and m_bServerSideFiling keeps its earlier value.
        /// </summary>
        protected void GetStoreOwnerAndServerSideFiling()
        {
            LocationInfo info = null;

            if (m_listLocationInfo != null && m_listLocationInfo.Count > 0)
                info = m_listLocationInfo[0];

            string sDatabase = "";
            if (info != null)
            {
                sDatabase = info.Database;
                m_bServerSideFiling = ShouldUseServerSideFiling(info);
            }
            m_sStoreOwnerUserID = StoreOwnerCache.GetStoreOwner(m_storeid, m_oClient, m_MXSession, sDatabase);
        }

        /// <summary>
        /// Entry point for the WCS host. It skips the start signal, Initialize and UnInitialize,
        /// and chooses between server-side filing and ProcessWCSItems with the same store-type rule
        /// as DoWork. Exceptions are logged and not rethrown.
        /// </summary>
        public virtual void DoWork_WCS()
        {
            try
            {
                if (ConfigFileReader.AlwaysPrivateForEmails == 1)
                    FileAsPrivate = true;

                GetStoreOwnerAndServerSideFiling();

                if (m_bServerSideFiling && (m_storeType == 0 || m_storeType == 1))
                {
                    DoServerSideFiling();
                }
                else
                {
                    ProcessWCSItems();
                }
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Unknown, Ex, "DoWork_WCS");
            }
        }

        /// <summary>
        /// The store is detached on this thread, but the session logoff is started on a thread-pool
        /// task and not awaited, so this returns before the logoff completes.
        /// </summary>
        protected void UnInitialize()
        {
            try
            {
                Log.Debug("Background filing thread: cleanup started.");

                if (m_MXDefaultStore != null)
                {
                    Log.Debug("Background filing thread: detaching default store...");
                    m_MXDefaultStore.Detach();
                    m_MXDefaultStore = null;
                    Log.Debug("Background filing thread: default store detached.");
                }

#pragma warning disable 4014
                // ReSharper disable once UnusedVariable
                var cleanUpTask = Task.Run(() => CleanupMAPISession(m_MXSession));
#pragma warning restore 4014
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Unknown, Ex, "UnInitialize");
            }
        }

        /// <summary>
        /// Replaces m_MXSession with a new session even if one already exists. On any logon
        /// exception it records MAPILogonError and returns false.
        /// </summary>
        protected bool CreateMAPISession()
        {
            bool bRetVal = false;
            try
            {
                Log.Debug("BackgroundFilingThread begins mapi login");
                m_MXSession = ObjectsCreator.CreateMAPISession();
                // Logs on with null profile and password and the flag set to true, so the MAPI
                // library chooses the profile.
                m_MXSession.Logon(null, null, true);
                Log.Debug("BackgroundFilingThread ends mapi login");
                bRetVal = true;
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, Ex, Ex.ToString());
                ErrorCode = 0;
                ErrorMessage = "MAPILogonError";
            }
            return bRetVal;
        }

        /// <summary>
        /// Runs on a thread-pool task from UnInitialize. Exceptions from Logoff are logged and
        /// swallowed, because nothing awaits this task.
        /// </summary>
        private static void CleanupMAPISession(Interop.MIVONOR.IMAPIExSession mapiSession)
        {
            try
            {
                if (mapiSession != null)
                {
                    Log.Debug("Background filing thread: logging off MAPI session...");
                    mapiSession.Logoff();
                    mapiSession = null;
                    Log.Debug("Background filing thread: MAPI session logged off.");
                }
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Unknown, Ex, Ex.ToString());
            }
        }

        /// <summary>
        /// Update Outlook icons
        /// </summary>
        protected void UpdateIcons()
        {
            Log.TraceEnter();
            try
            {
                EventArgs e = null;
                if (UpdateIconsEvent != null)
                    UpdateIconsEvent(this, e);
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, Ex, "UpdateIcons");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// The database call signals success by returning 0; any other value makes this return
        /// false.
        /// </summary>
        protected virtual bool MarkEMFilingTaskAsDone(IFilingTask filingTask)
        {
            return m_oSuggestionDB.UpdateEMFilingTaskStatus(filingTask, 1) == 0;
        }

        /// <summary>
        /// Does nothing and returns false unless this run creates tracker tasks.
        /// </summary>
        protected virtual bool SetDocumentIdOnTrackerJob(IFilingTask filingTask, string documentId)
        {
            if (!CreateTask) return false;
			return m_oSuggestionDB.SetDocumentIdOnTrackerJob(filingTask, documentId);
        }

        /// <summary>
        /// Marks one request as processed. When nRequestID is 0 or less, the ID is first looked up
        /// by email and location, and the found ID is written back through the ref parameter. For
        /// example, an ID of 0 with an entry ID and a moniker queries the database; a result of 57
        /// then sends an update for request 57. A lookup result of 0 or less is logged and no
        /// update is sent.
        /// </summary>
        protected bool UpdateFilingRequest(ref int nRequestID,
                                             string sEMail = "", string sLocation = "", bool bServerSide = false)
        {
            bool dataUpdated = false;
            Hashtable ht = new Hashtable();
            try
            {
                if (nRequestID <= 0)
                {
                    ht.Add("EMail", sEMail);
                    ht.Add("Location", sLocation);
                    nRequestID = m_oSuggestionDB.GetRequestID(ht);
                }

                if (nRequestID > 0)
                {
                    ht.Add("TaskStatus", 1);
                    ht.Add("RequestID", nRequestID);
                    ht.Add("SentItem", SentItem ? 1 : 0);
                    if (bServerSide)
                    {
                        ht.Add("ServerSide", 1);
                    }
                    else
                    {
                        ht.Add("ServerSide", 0);
                        // The lookup branch may already have added EMail and Location. These
                        // checks stop Hashtable.Add from throwing on a duplicate key when the
                        // client-side branch adds them again.
                        if (!ht.ContainsKey("EMail"))
                            ht.Add("EMail", sEMail);
                        if (!ht.ContainsKey("Location"))
                            ht.Add("Location", sLocation);
                    }

                    dataUpdated = m_oSuggestionDB.UpdateFilingStatus(ht) == 0;
                }
                else
                {
                    Log.Error("UpdateFilingRequest RequestID is invalid - " + nRequestID);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, ex, "EMailFiling.UpdateFilingRequest");
            }
            return dataUpdated;
        }

        /// <summary>
        /// Server-side variant: sends the processed IDs with the ServerSide flag set to 1.
        /// </summary>
        protected virtual bool UpdateFilingRequest(ref List<int> listProcessedIDs)
        {
            return UpdateFilingRequest(ref listProcessedIDs, true);
        }

        /// <summary>
        /// Sends one status update for every processed request ID at once. A null list returns
        /// false without logging, and an empty list logs an error and returns false. It returns
        /// true only when the database call returns 0.
        /// </summary>
        protected virtual bool UpdateFilingRequest(ref List<int> listProcessedIDs, bool bServerSide)
        {
            bool dataUpdated = false;
            Hashtable ht = new Hashtable();
            try
            {
                if (listProcessedIDs != null)
                {
                    if (listProcessedIDs.Count > 0)
                    {
                        ht.Add("TaskStatus", 1);
                        ht.Add("ProcessedIDs", listProcessedIDs);
                        ht.Add("ServerSide", bServerSide ? 1 : 0);
                        ht.Add("SentItem", SentItem ? 1 : 0);

                        dataUpdated = m_oSuggestionDB.UpdateFilingStatus(ht) == 0;
                    }
                    else
                    {
                        Log.Error("UpdateFilingRequest listRequestIDs is null");
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, ex, "EMailFiling.UpdateFilingRequest");
            }
            return dataUpdated;
        }

        /// <summary>
        /// Sends the failed request IDs so the database raises their retry counts. An empty list
        /// only logs; a null list throws NullReferenceException, which the catch logs before
        /// returning false.
        /// </summary>
        protected bool UpdateRetryCount(ref List<int> listRetryCountIDs, bool bServerSide = true)
        {
            bool dataUpdated = false;
            Hashtable ht = new Hashtable();
            try
            {
                if (listRetryCountIDs.Count > 0)
                {
                    ht.Add("RetryCountIDs", listRetryCountIDs);
                    ht.Add("ServerSide", bServerSide ? 1 : 0);
                    ht.Add("SentItem", SentItem ? 1 : 0);

                    dataUpdated = m_oSuggestionDB.UpdateFilingStatus(ht) == 0;
                }
                else
                {
                    Log.Error("UpdateRetryCount listRetryCountIDs is empty");
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, ex, "EMailFiling.UpdateRetryCount");
            }
            return dataUpdated;
        }

        /// <summary>
        /// Lists the profile attributes that a custom profile may copy onto a new document.
        /// Attributes that identify the document or its location, such as name, number, version and
        /// library, and any value not listed, fall through to false.
        /// </summary>
        private static bool IsCopyableAttribute(WSProfileAttributeID field_ID)
        {
            switch (field_ID)
            {
            case WSProfileAttributeID.docType:                     // 3
            case WSProfileAttributeID.securityClass:                // 4
            case WSProfileAttributeID.planning:                    // 5
            case WSProfileAttributeID.status:                        // 6
            case WSProfileAttributeID.date:                        // 8
            case WSProfileAttributeID.comment:                    // 9
            case WSProfileAttributeID.retainDays:                 // 17
            case WSProfileAttributeID.crOper:                       // 24
            case WSProfileAttributeID.imProfileCustom1:                    // 25
            case WSProfileAttributeID.imProfileCustom2:                    // 26
            case WSProfileAttributeID.imProfileCustom3:                    // 27
            case WSProfileAttributeID.imProfileCustom4:                    // 28
            case WSProfileAttributeID.imProfileCustom5:                    // 29
            case WSProfileAttributeID.imProfileCustom6:                    // 30
            case WSProfileAttributeID.imProfileCustom7:                    // 31
            case WSProfileAttributeID.imProfileCustom8:                    // 32
            case WSProfileAttributeID.imProfileCustom9:                    // 33
            case WSProfileAttributeID.imProfileCustom10:                   // 34
            case WSProfileAttributeID.imProfileCustom11:                   // 35
            case WSProfileAttributeID.imProfileCustom12:                   // 36
            case WSProfileAttributeID.imProfileCustom13:                   // 37
            case WSProfileAttributeID.imProfileCustom14:                   // 38
            case WSProfileAttributeID.imProfileCustom15:                   // 39
            case WSProfileAttributeID.imProfileCustom16:                   // 40
            case WSProfileAttributeID.imProfileCustom17:                   // 41
            case WSProfileAttributeID.imProfileCustom18:                   // 42
            case WSProfileAttributeID.imProfileCustom19:                   // 43
            case WSProfileAttributeID.imProfileCustom20:                   // 44
            case WSProfileAttributeID.imProfileCustom21:                   // 45 //CL-302 Custom21 is not excluded, it was excluded by first base version when obfuscated
            case WSProfileAttributeID.imProfileCustom22:                   // 46
            case WSProfileAttributeID.imProfileCustom23:                   // 47
            case WSProfileAttributeID.imProfileCustom24:                   // 48
            case WSProfileAttributeID.imProfileCustom25:                   // 49
            case WSProfileAttributeID.imProfileCustom26:                   // 50
            case WSProfileAttributeID.imProfileCustom27:                   // 51
            case WSProfileAttributeID.imProfileCustom28:                   // 52
            case WSProfileAttributeID.imProfileCustom29:                   // 53
            case WSProfileAttributeID.imProfileCustom30:                   // 54
            case WSProfileAttributeID.author2:                    // 113
            case WSProfileAttributeID.oper2:                        // 114
                return true;

            default:
            case WSProfileAttributeID.none:
            case WSProfileAttributeID.docName:                    // 7
            case WSProfileAttributeID.author:                        // 10
            case WSProfileAttributeID.typist:                        // 11
            case WSProfileAttributeID.clientMatter:              // 12
            case WSProfileAttributeID.workspaceType:              // 13
            case WSProfileAttributeID.extension:          // 14
            case WSProfileAttributeID.docNumber:                    // 15
            case WSProfileAttributeID.operDBName:               // 16
            case WSProfileAttributeID.operID:                   // 18
            case WSProfileAttributeID.version:                    // 19
            case WSProfileAttributeID.locNumber:                    // 20
            case WSProfileAttributeID.locName:                    // 21
            case WSProfileAttributeID.locStatus:                    // 22
            case WSProfileAttributeID.libName:                    // 23
                return false;
            }
        }

        /// <summary>
        /// Copies only entries whose key is a WSProfileAttributeID, whose value is not null and
        /// that IsCopyableAttribute allows. Other keys and null values are skipped silently, and a
        /// null profile or target copies nothing.
        /// </summary>
        protected void CopyCustomProfile(IWDocument target, IWEnumerableProfile profile)
        {
            if (profile != null && target != null)
            {
                foreach (DictionaryEntry attributeKeyValuePair in profile)
                {
                    var attributeKey = attributeKeyValuePair.Key;
                    if (attributeKey is WSProfileAttributeID attributeID)
                    {
                        if (attributeKeyValuePair.Value != null)
                        {
                            if (IsCopyableAttribute(attributeID))
                            {
                                target.SetAttributeByID(attributeID, attributeKeyValuePair.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one server-side request for every message and location pair and sends them in
        /// chunks. A chunk is sent whenever EMAIL_BATCH_FILING_NUMBER requests have built up, and
        /// again after each message batch to flush the rest. Succeeded chunks update their request
        /// status; the IDs of failed chunks are collected and get their retry counts raised at the
        /// end.
        /// </summary>
        protected void SubmitFilingRequest()
        {
            Log.TraceEnter();
            var oRequestIDs = new List<int>(10);
            try
            {
                if (m_oClient != null)
                {
                    // This is a reference to the shared list, not a copy; SubmitFilingRequests
                    // clears only the separate per-batch list.
                    var filingLocations = m_listLocationInfo;
                    IWObjects requestObjects = new WObjects();
                    var entryIdsInCurrentBatch = new List<string>();
                    var filingLocationsOfBatch = new List<LocationInfo>();

                    // Counts as multi-location when there is more than one target, or when an
                    // earlier pass set MultiDatabaseFiling.
                    var bMultiDatabaseFiling = filingLocations.Count > 1 || MultiDatabaseFiling;

                    int nTotalLocationsCount = filingLocations.Count;
                    int nBatchSize = 0;

                    // Sizes message batches so that one batch of messages times the number of
                    // locations stays within the batch limit. For example, a limit of 10 with 3
                    // locations gives 10 / 3 = 3 messages per batch, or 9 requests; with 12
                    // locations, 12 >= 10 gives 1 message per batch.
                    if (nTotalLocationsCount >= EMAIL_BATCH_FILING_NUMBER)
                        nBatchSize = 1;
                    else
                        nBatchSize = EMAIL_BATCH_FILING_NUMBER / nTotalLocationsCount;

                    int nRequestsCount = 0;
                    int nBatchSizeCount = 0;
                    // Holds the number of messages not yet batched; each flush subtracts the batch
                    // size, so the final short batch still triggers. For example, 7 messages in
                    // batches of 3 flush after 3 (4 left), after 3 more (1 left), then after 1.
                    int nCount = m_entryids.Count;

                    var oEntryList = new ArrayList();

                    foreach (ItemFilingInfo info in m_entryids)
                    {
                        oEntryList.Add(info);
                        ++nBatchSizeCount;
                        if (nBatchSizeCount == nBatchSize ||
                            nBatchSizeCount == nCount)
                        {
                            foreach (ItemFilingInfo itemInfo in oEntryList)
                            {
                                var sEntryId = itemInfo.EntryId;                                
                                // Offline requests need a search key to find the message later, so
                                // a missing key is read from the store now.
                                if (m_OfflineProcessing)
                                {
                                    if (String.IsNullOrEmpty(itemInfo.SearchKey))
                                        itemInfo.SearchKey = GetSearchKey(itemInfo.EntryId);
                                }

                                // With a single location, each message is checked for the queued
                                // message class, and a match sets the MultiDatabaseFiling
                                // property.
                                if (bMultiDatabaseFiling == false)
                                {
                                    SetMultiFilingFlag(itemInfo.EntryId);
                                    bMultiDatabaseFiling = false;
                                }

                                foreach (LocationInfo filingLocation in filingLocations)
                                {
                                    // One request is built per message for each location, so 3
                                    // messages and 2 locations give 6 requests.
                                    var wfilingRequest = new WEMFilingRequest();

                                    var oEmailFilingProfile = wfilingRequest.EmailFilingProfile;
                                    oEmailFilingProfile.MailboxID = m_storeid;
                                    oEmailFilingProfile.FolderID = m_parentFolderid;

                                    wfilingRequest.DocProfile.Database = filingLocation.Folder.Database;
                                    oEmailFilingProfile.ProjectID = ObjectIDFromMoniker(filingLocation.Moniker);
                                    // Options is 2 when the message is to be deleted after filing
                                    // and 1 otherwise; SharedAccess below is 1 for private filing.
                                    oEmailFilingProfile.Options = DeleteAfterFile ? 2 : 1;
                                    oEmailFilingProfile.Type = 1;//Email
                                    oEmailFilingProfile.SharedAccess = FileAsPrivate ? 1 : 0;

                                    oEmailFilingProfile.Status = -1;
                                    oEmailFilingProfile.SubmitDate = DateTime.Now;

                                    if (Profile != null)
                                    {
                                        CopyCustomProfile(wfilingRequest.DocProfile, Profile);
                                    }

                                    var sMyUserID = Regex.Replace(m_oClient.UserID, ".*\\\\(.*)", "$1");
                                    // The store owner becomes the filing user when known, so a
                                    // message from a shared mailbox is filed under its owner while
                                    // the operator stays the signed-in user.
                                    if (String.IsNullOrEmpty(m_sStoreOwnerUserID))
                                        oEmailFilingProfile.User = sMyUserID;
                                    else
                                        oEmailFilingProfile.User = m_sStoreOwnerUserID;

                                    wfilingRequest.OtherProperties.AddItem("PR_OPERATOR" + "=" + sMyUserID);

                                    Log.Debug("BackgroundFilingThread.SubmitFilingRequest--Author: " +
                                                   oEmailFilingProfile.User + " Operator: " + sMyUserID +
                                                   "Store: " + m_sStoreOwnerUserID);

                                    var sEntryID = sEntryId;
                                    var searchKey = "";
                                    if (itemInfo.SearchKey != null)
                                        searchKey = itemInfo.SearchKey;
                                    // A blank or whitespace-only search key is left out instead of
                                    // being sent empty.
                                    if (!String.IsNullOrEmpty(searchKey.Trim()))
                                    {
                                        wfilingRequest.OtherProperties.AddItem("email-searchkey" + "=" + searchKey);
                                    }                                    
                                                                       
                                    if (bMultiDatabaseFiling)
                                    {
                                        wfilingRequest.OtherProperties.AddItem("multi-location-request" + "=" + "true");                                        
                                    }

                                    if (Docket)
                                    {
                                        wfilingRequest.OtherProperties.AddItem("PR_CUSTOM25" + "=" + "true");
                                    }                                    
                                    
                                    // The message's entry ID goes into MessageID, and the server
                                    // uses it to find the message in the mailbox.
                                    oEmailFilingProfile.MessageID = sEntryID;
                                    requestObjects.AddItem(wfilingRequest);

                                    // The distinct entry IDs and locations of the current chunk
                                    // are collected for SubmitFilingRequests, which uses them for
                                    // suggestions and icon reverts and then clears them.
                                    if (!entryIdsInCurrentBatch.Contains(sEntryID))
                                    {
                                        entryIdsInCurrentBatch.Add(sEntryID);
                                    }

                                    if (!filingLocationsOfBatch.Contains(filingLocation))
                                    {
                                        filingLocationsOfBatch.Add(filingLocation);
                                    }

                                    // Sends the chunk as soon as it reaches the batch limit. This
                                    // can happen in the middle of a message's locations; for
                                    // example, 12 locations send 10 requests here and the
                                    // remaining 2 in the flush after the loop.
                                    if (EMAIL_BATCH_FILING_NUMBER == requestObjects.Count)
                                    {
                                        int nRequestID = 0;
                                        // Online, the request ID is chosen by how many chunks were
                                        // already sent, so chunk n uses m_listRequestIDs[n]. Once
                                        // past the end of that list the ID stays 0 and
                                        // UpdateFilingRequest looks it up instead. Offline always
                                        // uses m_nRequestID.
                                        if (m_OfflineProcessing == false)
                                        {
                                                if (m_listRequestIDs != null && nRequestsCount < m_listRequestIDs.Count)
                                                    nRequestID = m_listRequestIDs[nRequestsCount];
                                        }
                                        else
                                        {
                                            nRequestID = m_nRequestID;
                                        }

                                        m_bFilingSuccess = 
                                            SubmitFilingRequests(ref requestObjects, ref filingLocationsOfBatch,
                                                                 ref entryIdsInCurrentBatch);

                                        if (m_bFilingSuccess == true)
                                        {
                                            // The entry ID and moniker passed here are used only
                                            // when nRequestID is 0, as the lookup key for the
                                            // request.
                                            UpdateFilingRequest(ref nRequestID, sEntryID, filingLocation.Moniker, true);
                                        }
                                        else
                                        {
                                            // Failed request IDs are gathered without duplicates
                                            // and get their retry counts raised once, after all
                                            // batches are done.
                                            if (oRequestIDs.Contains(nRequestID) == false)
                                            {
                                                oRequestIDs.Add(nRequestID);
                                            }
                                        }
                                        ++nRequestsCount;
                                    }
                                }
                            }
                            //After the loop sends the filing requests for the remaining messages
                            if (filingLocationsOfBatch.Count > 0 && entryIdsInCurrentBatch.Count > 0)
                            {
                                int nRequestID = 0;
                                if (m_OfflineProcessing == false)
                                {
                                    if (m_listRequestIDs != null && nRequestsCount < m_listRequestIDs.Count)
                                        nRequestID = m_listRequestIDs[nRequestsCount];
                                }
                                else
                                {
                                    nRequestID = m_nRequestID;
                                }
                                m_bFilingSuccess = SubmitFilingRequests(ref requestObjects, ref filingLocationsOfBatch, ref entryIdsInCurrentBatch);

                                if (m_bFilingSuccess == true)
                                {
                                    UpdateFilingRequest(ref nRequestID, info.EntryId, info.FolderId, true);
                                }
                                else
                                {
                                    if (oRequestIDs.Contains(nRequestID) == false)
                                    {
                                        oRequestIDs.Add(nRequestID);
                                    }
                                }
                                ++nRequestsCount;
                            }
                            // Resets the batch counters so that the next message starts a new
                            // batch.
                            oEntryList.Clear();
                            nCount = nCount - nBatchSizeCount;
                            nBatchSizeCount = 0;
                        }                        
                    }
                }
                // Runs even when nothing failed; with an empty list it only logs an error.
                UpdateRetryCount(ref oRequestIDs, true);
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, Ex, Ex.ToString());
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns the text after the first '!'. For example, db!123 gives 123; a moniker with no
        /// '!', or with '!' as its first character, gives an empty string, and a null moniker
        /// throws inside the try, so it also gives an empty string.
        /// </summary>
        internal static string ObjectIDFromMoniker(string sMoniker)
        {
            var result = string.Empty;
            try
            {
                var index = sMoniker.IndexOf('!');
                if (index > 0)
                {
                    result = sMoniker.Substring(index + 1);
                }
            }
            catch
            {

            }

            return result;
        }

        /// <summary>
        /// Returns an empty string when the store is not open, the entry ID is empty, the message
        /// cannot be opened or the read throws.
        /// </summary>
        protected string GetSearchKey(string sEntryID)
        {
            var sSearchKey = "";
            Interop.MIVONOR.MAPIExMessage oMessage = null;
            Log.TraceEnter();
            try
            {
                if (m_MXDefaultStore != null && !string.IsNullOrEmpty(sEntryID))
                {
                    oMessage = m_MXDefaultStore.OpenMessage(sEntryID);
                }
                if (oMessage != null)
                {
                    sSearchKey = oMessage.SearchKey;
                    oMessage.Detach();
                    oMessage = null;
                }
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Unknown, Ex, "GetSearchKey");
            }
            Log.TraceExit();
            return sSearchKey;
        }

        /// <summary>
        /// Sends one batch of requests in a single call and treats only HTTP 200 as success. On
        /// success, every entry in the batch is added to the filing suggestions; on failure, the
        /// entry IDs are queued for icon revert. Whatever the result, the finally block clears all
        /// three lists, which the caller relies on to start its next chunk empty. Any null or empty
        /// argument, or a null client, sends nothing and returns false.
        /// </summary>
        protected bool SubmitFilingRequests(ref IWObjects requestObjects, ref List<LocationInfo> filingLocations, ref List<string> entryIdsInCurrentBatch)
        {
            bool filingRequestSent = false;
            try
            {
                if ((m_oClient != null) && (requestObjects != null) && (requestObjects.Count != 0) && (filingLocations != null) &&
                    (filingLocations.Count != 0) && (entryIdsInCurrentBatch != null) && (entryIdsInCurrentBatch.Count != 0))
                {
                    // Get the database for the response processing
                    var location = filingLocations.FirstOrDefault();
                    var responseDatabase = "";
                    if (location != null)
                    {
                        responseDatabase = location.Database;
                    }

                    string sErrorMsg = string.Empty;
                    m_oClient.EmailFilingRequest(requestObjects, responseDatabase, ref sErrorMsg);

                    if (200 == m_oClient.LastHttpStatusCode)
                    {
                        filingRequestSent = true;
                        if (WOptionsSettings.Accessibility.Enhanced == true)
                        {
                            MiscUtility.SendToastNofication(
                                (weldaVo.Common.Properties.LocalizableResources.IDS_FilingStartToastTitle),
                                string.Format(weldaVo.Common.Properties.LocalizableResources.IDS_SERVER_FILING_REQUEST_MESSAGE,
                                    requestObjects.Count), true);
                        }

                        foreach (string sEntryID in entryIdsInCurrentBatch)
                        {
                            Interop.MIVONOR.MAPIExMessage oMessage = null;
                            // For a message filed from an inspector, every entry opens the same
                            // SingleMessageEntryID instead of the batch entry.
                            if (SingleMessageFromInspector)
                            {
                                oMessage = m_MXDefaultStore.OpenMessage(SingleMessageEntryID);
                            }
                            else
                            {
                                oMessage = m_MXDefaultStore.OpenMessage(sEntryID);
                            }

                            if (oMessage != null)
                            {
                                AddToFilingSuggestionsUsingMapi(filingLocations, oMessage, FileAsPrivate);
                                if (!SingleMessageFromInspector)
                                {
                                    oMessage.Detach();
                                    oMessage = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (WOptionsSettings.Accessibility.Enhanced == true)
                        {
                            MiscUtility.SendToastNofication(
                               (weldaVo.Common.Properties.LocalizableResources.IDS_ERROR_FILING_TITLE),
                               string.Format((
                               weldaVo.Common.Properties.LocalizableResources.IDS_ERROR_FILING_MESSAGE), requestObjects.Count), true);
                        }
                        foreach (string sEntryID in entryIdsInCurrentBatch)
                        {
                            s_arrRevertIconEntryIDs.Add(sEntryID);
                        }
                    }
                }
                return filingRequestSent;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Error, ex, "BackgroundFilingThread.SubmitFilingRequests");
            }
            finally
            {
                requestObjects?.Clear();
                filingLocations?.Clear();
                entryIdsInCurrentBatch?.Clear();
            }

            return filingRequestSent;
        }

        protected virtual void SetFilingLocation(Interop.MIVONOR.MAPIExMessage mxMessage, List<LocationInfo> filingLocations)
        {
            // Writes the filing-folder text straight onto the message, because no ItemFiledInfo is
            // given.
            SetFilingLocation(mxMessage, filingLocations, null);
        }

        protected string GetFilingLocationPrefix()
        {
            return GetFilingLocationPrefix("");
        }

        /// <summary>
        /// Returns the \\ prefix unless configuration turns prefixes off or the path already starts
        /// with \\. For example, Client\Matter gets \\ added, while \\Client\Matter gets an empty
        /// prefix.
        /// </summary>
        protected string GetFilingLocationPrefix(string sPath)
        {
            if (ConfigFileReader.UseFilingLocationPrefix == false || (!String.IsNullOrEmpty(sPath) && sPath.StartsWith("\\\\")))
                return "";
            return @"\\";
        }
        /// <summary>
        /// Builds the text naming where the message is filed. It merges the message's existing text
        /// and its (+N) count of extra locations with the new locations. The result goes onto
        /// itemFiled when one is given; otherwise it is written straight onto the message.
        /// </summary>
        protected virtual void SetFilingLocation(Interop.MIVONOR.MAPIExMessage mxMessage, List<LocationInfo> filingLocations, ItemFiledInfo itemFiled)
        {
            int nAdditionalFilingLocations = -1;
            string sFilingFolder = mxMessage.FilingFolder;
            if (!String.IsNullOrEmpty(sFilingFolder))
            {
                // Finds the last bracket pair; Substring(nStart + 2, ...) skips the opening
                // bracket and the plus sign. For example, \\Client\Matter (+2) parses to 2 and
                // leaves \\Client\Matter as the base. Text such as (abc) fails to parse, stays
                // part of the base and counts as having no suffix.
                int nStart = sFilingFolder.LastIndexOf('(');
                int nEnd = sFilingFolder.LastIndexOf(')');
                if (nStart != -1 && nEnd != -1 && nEnd > nStart)
                {
                    try
                    {
                        if (int.TryParse(sFilingFolder.Substring(nStart + 2, nEnd - nStart - 2), out nAdditionalFilingLocations))
                        {
                            sFilingFolder = sFilingFolder.Substring(0, nStart).TrimEnd();
                        }
                        else
                        {
                            nAdditionalFilingLocations = -1;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            var sPrimaryLocationDisplayPath = string.Empty;
            if (String.IsNullOrEmpty(sFilingFolder))
            {
                // With no existing text, the primary path is used, and the count shows the
                // locations beyond the first. For example, 3 locations give \\Primary\Path (+2),
                // and a single location gives only the prefixed path.
                if (String.IsNullOrEmpty(m_sPrimaryLocationPath) && filingLocations.Count > 0)
                    m_sPrimaryLocationPath = filingLocations[0].Folder.DisplayPath;
                sPrimaryLocationDisplayPath = m_sPrimaryLocationPath;
                if (filingLocations.Count > 1)
                {
                    sFilingFolder = String.Format(GetFilingLocationPrefix() + "{0} (+{1})", sPrimaryLocationDisplayPath, filingLocations.Count - 1);
                }
                else
                {
                    sFilingFolder = GetFilingLocationPrefix() + sPrimaryLocationDisplayPath;
                }
            }
            else if (nAdditionalFilingLocations == -1)
            {
                // With existing text but no count, every new location counts as extra. For
                // example, \\Client\Matter with 2 new locations becomes \\Client\Matter (+2).
                sFilingFolder = String.Format(GetFilingLocationPrefix(sFilingFolder) + "{0} (+{1})", sFilingFolder, filingLocations.Count);
            }
            else if (0 < nAdditionalFilingLocations)
            {
                // Adds the earlier count to the new locations. For example, \\Client\Matter (+2)
                // with 3 new locations becomes \\Client\Matter (+5).
                int nTotalAdditionalLocations = nAdditionalFilingLocations + filingLocations.Count;
                sFilingFolder = String.Format(GetFilingLocationPrefix(sFilingFolder) + "{0} (+{1})", sFilingFolder, nTotalAdditionalLocations);
            }
            else
            {
                // A parsed count of 0 leaves neither branch above, so the text is cleared.
                sFilingFolder = string.Empty;
            }
            if (itemFiled != null)
            {
                itemFiled.FilingFolder = sFilingFolder;
            }
            else
            {
                mxMessage.FilingFolder = sFilingFolder;
            }
        }

        /// <summary>
        /// Files one message opened by entry ID to every location, one import per location, with
        /// the same saved .msg file. The message is marked as filed only when every location
        /// succeeds; otherwise it is marked as error. The finally block reports the processed
        /// request IDs, detaches the message and removes the temp file and directory, even on early
        /// returns.
        /// </summary>
        protected void ProcessSingleItem(string strEntrID)
        {
            Log.TraceEnter();
            string tempFile = "";
            string tempPath = "";
            Interop.MIVONOR.MAPIExMessage mxMessage = null;
            int nCount = 0;
            List<int> m_listProcessedIDs = null;
            try
            {
                var importCmd = ObjectsCreator.CreateImportCmd();
                var wci = ObjectsCreator.CreateWContextItems();
                wci.Add("weldaVo.ImportEmail.SetEmailDatesOnUpload", ConfigFileReader.SetEmailDatesOnUpload);
                importCmd.Initialize(wci);

                // Online filing without a request-ID list returns early; the finally block still
                // runs, and with a null list its status update does nothing.
                if (m_OfflineProcessing == false && m_listRequestIDs != null)
                {
                    m_listProcessedIDs = new List<int>(m_listRequestIDs.Count);
                }
                else if (m_OfflineProcessing == false)
                {
                    return;
                }
                else
                {
                    m_listProcessedIDs = new List<int>(1);
                }

                var info = m_listLocationInfo;
                var successfulFilingLocations = new List<LocationInfo>();
                FilingTasks allFilingTasks = null;


                // Loads all filing tasks for the request IDs once, so each location's task is
                // later found in memory by entry ID and moniker.
                if (m_OfflineProcessing == false)
                    allFilingTasks = m_oSuggestionDB.GetAllFilingTasks(m_listRequestIDs);
                else
                    allFilingTasks = m_oSuggestionDB.GetAllFilingTasks(new List<int>() { m_nRequestID });


                // While subscribed, any import failure writes its error code and message into
                // ErrorCode and ErrorMessage.
                importCmd.ExecuteFailed += Importcmd_ExecuteFailed;

                if (!string.IsNullOrEmpty(strEntrID))
                    mxMessage = m_MXDefaultStore.OpenMessage(strEntrID);

                // A message that cannot be opened raises the retry count of every task for that
                // entry and then skips filing.
                if (mxMessage == null)
                {
                    var filingTasks = allFilingTasks.FindAll(strEntrID);
                    IncrementEMTaskRetryCount(filingTasks);
                    Log.Error("Unable to find a message using id : " + strEntrID);
                }
                else
                {
                    // Whether to mark the message as queued before uploading depends on the
                    // Exchange Online mode.
                    if (MarkAsQueuedHandler.ShouldMarkAsQueuedBeforeFiling(IsExchangeOnlineMode))
                    {
                        oQueuedHandler.MarkMessageAsQueued(mxMessage, m_listLocationInfo);
                    }

                    try
                    {
                        tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + CONSTANTS.LOCAL_EMMTEMP + Guid.NewGuid();
                        Directory.CreateDirectory(tempPath);
                        string count = Convert.ToString(nCount++);
                        tempFile = tempPath + "\\" + count + ".msg";
                        Log.Debug("saving file begins................");
                        mxMessage.SaveAs(tempFile);
                        Log.Debug("file saved: " + tempFile);

                        // The saved copy, not the mailbox message, gets its original message class
                        // back and possibly loses its BCC line, so the uploaded file reflects the
                        // message as it was before filing.
                        UpdateMessageClassAndRemoveBcc(tempFile, mxMessage);

                        wci.Clear();
                        wci.Add("weldaVo.Import.FileName", tempFile);
                        var fileAsPrivate = FileAsPrivate;
                        // A message with any non-zero sensitivity is filed as private when
                        // configuration enforces sensitivity, even if the caller chose otherwise.
                        if (ConfigFileReader.EnforceOutlookSensitivity && mxMessage.Sensitivity != 0)
                        {
                            fileAsPrivate = true;
                        }
                        PrepareDocumentProfile(mxMessage, wci, fileAsPrivate, GetEMailDescription());
                        if (Profile != null)
                        {
                            wci.Add("weldaVo.Import.CustomProfile", Profile);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // If saving or preparing fails, the retry count is raised, the message is
                        // marked as error and it is removed from the revert list, so its error
                        // icon is kept.
                        WProdCloudLog.PublishException(
                        ExceptionType.Unknown, Ex, "ProcessItem-MessageSaveAs");

                        var filingTasks = allFilingTasks.FindAll(strEntrID);
                        IncrementEMTaskRetryCount(filingTasks);

                        MarkAsErrorHandler.MarkMessageAsError(mxMessage, m_listLocationInfo, Ex.Message);
                        s_arrRevertIconEntryIDs.Remove(mxMessage.EntryId);
                        return;
                    }

                    var itemFiled = new ItemFiledInfo();
                    wci.Add("weldaVo.FilingType", FilingType);
                    foreach (var filingLocation in info)
                    {
                        wci.Add("DestinationObject", filingLocation.Folder);
                        // Null when no task exists for this entry and location; the upload still
                        // runs, but no task is marked done or retried.
                        var filingTask = allFilingTasks.Find(strEntrID, filingLocation.Moniker);

                        Log.Debug("begin import command");
                        importCmd.Execute();
                        Log.Debug("end import command");

                        // The import command places the created document in the context under
                        // ImportedDocument; null means this location failed.
                        object uploadedEmail = wci.ObjectByName("ImportedDocument");

                        // Check for API server error responses such as XRateLimitExceed
                        if (uploadedEmail != null)
                        {
                            var wdoc = (IWDocument)uploadedEmail;
                            if (wdoc != null)
                            {
                                if (WOptionsSettings.Accessibility.Enhanced == true)
                                {
                                    MiscUtility.SendToastNofication(
                                        (weldaVo.Common.Properties.LocalizableResources.IDS_FileCompleteToastTitle),
                                        string.Format(
                                            (weldaVo.Common.Properties.LocalizableResources.IDS_FileCompleteToastMessage),
                                            1), true);
                                }
                                itemFiled.DocumentId = wdoc.ID;
                                if (!successfulFilingLocations.Contains(filingLocation))
                                {
                                    successfulFilingLocations.Add(filingLocation);
                                }
                                if (filingTask != null)
                                {
                                    filingTask.FilingDocumentID = wdoc.ID;
                                    //mark the task as done
                                    MarkEMFilingTaskAsDone(filingTask);

                                    SetDocumentIdOnTrackerJob(filingTask, wdoc.ID);

                                    // Records the task's request ID once, so the finally block can
                                    // mark that request processed.
                                    AddToProcessedRequestIDs(filingTask.RequestID, ref m_listProcessedIDs);
                                }

                                if (PrintBeforeFile)
                                {
                                    ReportPrintHistory(wdoc);
                                }
                            }
                        }
                        else if (filingTask != null)
                        {
                            // The failed import leaves its return code and rate-limit value in the
                            // context; both are copied only when both are present.
                            var lastReturnCode = wci.ObjectByName("LastReturnCode");
                            var xRateLimit = wci.ObjectByName("XRateLimit");
                            if (lastReturnCode != null && xRateLimit != null)
                            {
                                itemFiled.LastReturnCode = (int)lastReturnCode;
                                itemFiled.XRateLimit = (int)xRateLimit;
                            }

                            // Busy and network errors do not use up a retry, so a temporary outage
                            // does not exhaust the task.
                            if (ShouldIncrementRetryCount(lastReturnCode))
                            {
                                IncrementEMTaskRetryCount(filingTask);
                            }

                            if (WOptionsSettings.Accessibility.Enhanced == true)
                            {
                                MiscUtility.SendToastNofication(
                                    (weldaVo.Common.Properties.LocalizableResources.IDS_ERROR_FILING_TITLE),
                                    (weldaVo.Common.Properties.LocalizableResources.IDS_ERROR_FILING_MESSAGE1), true);
                            }
                            continue;
                        }
                        else
                        {
                            if (WOptionsSettings.Accessibility.Enhanced == true)
                            {
                                MiscUtility.SendToastNofication(
                                  (weldaVo.Common.Properties.LocalizableResources.IDS_ERROR_FILING_TITLE),
                                  (weldaVo.Common.Properties.LocalizableResources.IDS_ERROR_FILING_MESSAGE1), true);
                            }
                        }
                    }

                    if (!m_bWCS)
                    {
                        if (successfulFilingLocations.Count > 0)
                        {
                            AddToFilingSuggestionsUsingMapi(successfulFilingLocations, mxMessage, FileAsPrivate);
                        }
                    }

                    // Marking as filed needs every location to have succeeded. For example, 2
                    // successes out of 3 locations mark the message as error, even though two
                    // documents now exist.
                    if (successfulFilingLocations.Count == info.Count)
                    {
                        SetFilingLocation(mxMessage, info, itemFiled);
                        SetMessageClass(mxMessage, null, itemFiled);
                        itemFiled.EntryId = strEntrID;
                        itemFiled.StoreId = m_storeid;
                        itemFiled.Delete = DeleteAfterFile;
                        MarkAsFiledHandler.MarkMessageAsFiled(mxMessage, itemFiled, info);

                        // Delete is tried with the configured permanence; when it returns false,
                        // the record is kept in s_arrMailItemsDelete for another attempt.
                        if (itemFiled.Delete &&
                            mxMessage.Delete(ConfigFileReader.DeletePermanently == 1) == false)
                        {
                            s_arrMailItemsDelete.Add(itemFiled);
                        }

                        ResetEntryID();
                        var result = new EmailFilingCheckpointResult();
                        result.FiledEmailCount = 1;
                        result.FilingRequestCount = 1;
                        WGlobals.FeatureCheckpoint.EmitOnComplete
                            (weldaVo.IWInterfaces.EnumCheckpointEnabledFeature.cef_Email, result);
                    }
                    else
                    {
                        var errorMessage = "Failed to file the email to all selected locations. Marking as error.";
                        MarkAsErrorHandler.MarkMessageAsError(mxMessage, info, errorMessage);
                        Log.Error(errorMessage);
                    }

                    importCmd.ExecuteFailed -= Importcmd_ExecuteFailed;
                }
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, Ex, Ex.ToString());
            }
            finally
            {
                // Runs on every exit. Processed request IDs are reported unless task creation is
                // pending, because tracker processing reports them after creating the tasks.
                try
                {
                    if (!CreateTask)
                    {
                        UpdateFilingRequest(ref m_listProcessedIDs, false);
                    }

                    if (mxMessage != null)
                    {
                        mxMessage.Detach();
                        mxMessage = null;
                    }
                    DeleteTempFile(tempFile);
                    DeleteTempDir(tempPath);
                }
                catch
                { }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns the description of the first queued entry, or null when that entry has none. A
        /// null entry list throws inside the try and gives an empty string.
        /// </summary>
        protected string GetEMailDescription()
        {
            string sEmailDescription = "";
            try
            {
                if (m_entryids.Count > 0)
                {
                    var info = m_entryids[0] as ItemFilingInfo;
                    sEmailDescription = info?.Description;
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, ex, "GetEMailDescription");
            }

            return sEmailDescription;
        }

        /// <summary>
        /// Imports a .msg file already on disk to every location. The message is loaded only to
        /// read profile values, and the input file is deleted in the finally block whether or not
        /// the import succeeded.
        /// </summary>
        public void ProcessLocalMessage(string strMsgFile, string sSubjectDescription)
        {
            Log.TraceEnter();
            Interop.MIVONOR.MAPIExMessage mxMessage = null;
            try
            {
                var importCmd = ObjectsCreator.CreateImportCmd();
                var wci = ObjectsCreator.CreateWContextItems();
                wci.Add("weldaVo.ImportEmail.SetEmailDatesOnUpload", ConfigFileReader.SetEmailDatesOnUpload);
                importCmd.Initialize(wci);
                wci.Clear();
                wci.Add("weldaVo.Import.FileName", strMsgFile);

                mxMessage = ObjectsCreator.CreateMAPIExMessage();
                if (mxMessage != null)
                {
                    mxMessage.LoadFromFile(strMsgFile, false);

                    var fileAsPrivate = FileAsPrivate;
                    if (ConfigFileReader.EnforceOutlookSensitivity && mxMessage.Sensitivity != 0)
                    {
                        fileAsPrivate = true;
                    }
                    PrepareDocumentProfile(mxMessage, wci, fileAsPrivate, sSubjectDescription);
                    // The message is released before uploading because only the profile values
                    // were needed; the import reads the file on disk.
                    mxMessage.Detach();
                    mxMessage = null;
                    var info = m_listLocationInfo;
                    importCmd.ExecuteFailed += Importcmd_ExecuteFailed;
                    wci.Add("weldaVo.FilingType", FilingType);
                    foreach (var filingLocation in info)
                    {
                        wci.Add("DestinationObject", filingLocation.Folder);

                        Log.Debug("begin import command");
                        importCmd.Execute();
                        Log.Debug("end import command");
                    }
                    importCmd.ExecuteFailed -= Importcmd_ExecuteFailed;
                }
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, Ex, Ex.ToString());
            }
            finally
            {
                try
                {
                    if (mxMessage != null)
                    {
                        mxMessage.Detach();
                        mxMessage = null;
                    }
                    if (File.Exists(strMsgFile))
                    {
                        File.Delete(strMsgFile);
                    }
                }
                catch
                { }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Copies the failing exception's HResult and message into ErrorCode and ErrorMessage. Each
        /// failure overwrites the previous one, so after several locations only the last error
        /// remains.
        /// </summary>
        private void Importcmd_ExecuteFailed(object sender, WCommandExceptionCallbackEventArgs e)
        {
            Log.TraceEnter();
            try
            {
                ErrorCode = e.Error.HResult;
                ErrorMessage = e.Error.Message;
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, ex, "Importcmd_ExecuteFailed");
            }
            Log.TraceExit();
        }

        #region Others

        /// <summary>
        /// Assigning null is ignored, so the handler used for queuing is never null.
        /// </summary>
        public MarkAsQueuedHandler MarkAsQueuedHandler
        {
            get { return oQueuedHandler; }
            set
            {
                if (value != null)
                    oQueuedHandler = value;
            }
        }

        /// <summary>
        /// Opens the message and sets MultiDatabaseFiling when its class is the queued class. A
        /// closed store, an empty entry ID or an unopenable message leaves the property unchanged.
        /// </summary>
        protected void SetMultiFilingFlag(string sEntryID)
        {
            Interop.MIVONOR.MAPIExMessage oMessage = null;
            Log.TraceEnter();
            try
            {
                if (m_MXDefaultStore != null && !string.IsNullOrEmpty(sEntryID))
                {
                    oMessage = m_MXDefaultStore.OpenMessage(sEntryID);
                }

                if (oMessage != null)
                {
                    if (oMessage.MessageClass == "IPM.Note.WorkSite.Ems.Queued")
                    {
                        MultiDatabaseFiling = true;
                        oMessage.Detach();
                        oMessage = null;
                    }
                }
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, Ex, "SetMultiFilingFlag");
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Files the single message carried by WCSFilingRequest and writes the outcome into its
        /// FilingResult. On failure, the error, return code and rate limit go there; on success,
        /// the date, document ID, message class and folder text are recorded and the message is
        /// marked as filed.
        /// </summary>
        protected bool ProcessWCSItems()
        {
            Log.TraceEnter();
            bool sRetVal = false;
            try
            {
                if (WCSFilingRequest != null)
                {
                    IWCommand importCmd = null;
                    WContextItems ctxItems = null;

                    // The filed and error lists are cleared at the start, so they describe only
                    // this request.
                    s_arrMailItemErrorList.Clear();
                    s_arrMailItemFiledList.Clear();

                    var mxMessage = WCSFilingRequest.MXMessage;
                    if (mxMessage != null)
                    {
                        ErrorCode = 0;
                        ErrorMessage = string.Empty;

                        if (m_listLocationInfo.Count == 0)
                        {
                            Log.Debug("No location to file");
                        }
                        else
                        {
                            IWDocument wdoc = Import(ref mxMessage, ref importCmd, ref ctxItems);
                            if (wdoc == null)
                            {
                                WCSFilingRequest.FilingResult.IsFiled = false;
                                WCSFilingRequest.FilingResult.Error = ErrorMessage;

                                object lastReturnCode = ctxItems.ObjectByName("LastReturnCode");
                                object xRateLimit = ctxItems.ObjectByName("XRateLimit");

                                if (lastReturnCode != null && xRateLimit != null)
                                {
                                    WCSFilingRequest.FilingResult.LastReturnCode = (int)lastReturnCode;
                                    WCSFilingRequest.FilingResult.XRateLimit = (int)xRateLimit;
                                }
                            }
                            else
                            {
                                WCSFilingRequest.FilingResult.IsFiled = true;
                                // The filing date is recorded in UTC, with its kind set
                                // explicitly.
                                WCSFilingRequest.FilingResult.FiledInfo.FilingDate = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
                                WCSFilingRequest.FilingResult.FiledInfo.DocumentId = wdoc.ID;

                                //Only override the filing message class if it matches the one supported
                                //Important make sure to call this before the message is marked as filed
                                WCSFilingRequest.FilingResult.FiledInfo.MessageClass = GetFiledMessageClass(mxMessage);

                                //#02 March 2018 - CL-3131 Clear PR_MSG_STATUS, PR_PRINT_FILTER flag to remove "Print On" doc property. 
                                ExtensionMethods.ClearMessagePrintedFlag(mxMessage);

                                MarkAsFiledHandler.MarkMessageAsFiled(mxMessage,
                                    WCSFilingRequest.FilingResult.FiledInfo, m_listLocationInfo);

                                // Uses the message's own folder text when it has one; otherwise
                                // the display path of the destination left in the context, and
                                // failing that the literal text Unknown path.
                                if (!String.IsNullOrEmpty(mxMessage.FilingFolder))
                                {
                                    WCSFilingRequest.FilingResult.FiledInfo.FilingFolder = mxMessage.FilingFolder;
                                }
                                else
                                {
                                    // try to get the destination folder object name
                                    // see BackgroundFilingThread.SetFilingLocation for how to get the value to set on the tag
                                    // The Import command will also set this
                                    WFolder oFolder = ctxItems.ObjectByName("DestinationObject") as WFolder;
                                    if (oFolder != null)
                                    {
                                        WCSFilingRequest.FilingResult.FiledInfo.FilingFolder = oFolder.DisplayPath;

                                    }
                                    else
                                    {
                                        WCSFilingRequest.FilingResult.FiledInfo.FilingFolder = "Unknown path";
                                    }
                                }
                                if (PrintBeforeFile)
                                {
                                    ReportPrintHistory(wdoc);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.ToString());
                sRetVal = false;
            }

            Log.TraceExit();
            return sRetVal;
        }

        /// <summary>
        /// Saves the message to a temp .msg file, prepares the import context, lets a plug-in host
        /// cancel, then imports to every location. Missing command or context objects are created
        /// and handed back through the ref parameters. The document returned comes from the last
        /// location's result, and temp files are removed on a background task.
        /// </summary>
        protected IWDocument Import(ref Interop.MIVONOR.MAPIExMessage mxMessage,
            ref IWCommand oImportCmd, ref WContextItems oContextItems)
        {
            Log.TraceEnter();
            IWDocument document = null;
            var tempPath = string.Empty;
            var tempFile = string.Empty;
            try
            {
                if (mxMessage != null)
                {
                    if (oImportCmd == null)
                    {
                        oImportCmd = ObjectsCreator.CreateImportCmd();
                        if (oImportCmd == null)
                        {
                            return null;
                        }
                        oImportCmd.ExecuteFailed += Importcmd_ExecuteFailed;
                    }

                    if (oContextItems == null)
                    {
                        oContextItems = ObjectsCreator.CreateWContextItems() as WContextItems;
                        if (oContextItems == null)
                        {
                            return null;
                        }
                    }

                    tempPath =
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + CONSTANTS.LOCAL_EMMTEMP + Guid.NewGuid();
                    Directory.CreateDirectory(tempPath);

                    // The file name comes from the local time down to sub-millisecond digits,
                    // inside a fresh GUID directory, so two saves do not clash.
                    tempFile = Path.Combine(tempPath, DateTime.Now.ToString("ddMMyyyyHHmmssfffffff")) + ".msg";

                    Log.Debug("Saving message file");
                    mxMessage.SaveAs(tempFile);
                    UpdateMessageClassAndRemoveBcc(tempFile, mxMessage);

                    // The command is initialized with the context before it is cleared and
                    // refilled, so it keeps the same context object that the values below go into.
                    oImportCmd.Initialize(oContextItems);

                    oContextItems.Clear();
                    oContextItems.Add("weldaVo.ImportEmail.SetEmailDatesOnUpload", ConfigFileReader.SetEmailDatesOnUpload);
                    oContextItems.Add("weldaVo.Import.FileName", tempFile);

                    //if message sensitivity is non-zero, then client code sets it to true otherwise server returns 'failed to process request' for some account
                    var fileAsPrivate = FileAsPrivate;
                    if (ConfigFileReader.EnforceOutlookSensitivity && mxMessage.Sensitivity != 0)
                    {
                        fileAsPrivate = true;
                    }
                    PrepareDocumentProfile(mxMessage, oContextItems, fileAsPrivate);
                    if (Profile != null)
                    {
                        oContextItems.Add("weldaVo.Import.CustomProfile", Profile);
                    }

                    // A plug-in host may cancel the upload; then no location is imported and null
                    // is returned.
                    bool imCancelUpload = NotifyEMailUploadEvent(tempFile, Path.GetFileName(tempFile));

                    if (!imCancelUpload)
                    {
                        object uploadedEmail = null;

                        oContextItems.Add("weldaVo.FilingType", FilingType);
                        Log.Info(string.Format("The filing location list size is {0}", m_listLocationInfo.Count));

                        foreach (var filingLocation in m_listLocationInfo)
                        {
                            // The author is set again for each destination, because it can depend
                            // on the target folder.
                            SetEmailAuthor(oContextItems, mxMessage, filingLocation.Folder);
                            oContextItems.Add("DestinationObject", filingLocation.Folder);

                            Log.Debug("Calling ImportCmd.Execute - " + filingLocation.Folder.DisplayPath);
                            oImportCmd.Execute();
                            Log.Debug("End ImportCmd.Execute");

                            uploadedEmail = oContextItems.ObjectByName("ImportedDocument");
                            if (uploadedEmail == null)
                            {
                                Log.Debug("Failed to import document");
                            }
                        }

                        // Only the document from the final loop pass is returned, so the caller
                        // sees the last location's result.
                        if (uploadedEmail != null)
                        {
                            document = uploadedEmail as IWDocument;
                        }
                        oImportCmd.ExecuteFailed -= Importcmd_ExecuteFailed;
                    }
                }
            }
            catch (Exception ex)
            {
                document = null;
                Log.Error(ex.ToString());
            }
            finally
            {
                Log.Debug("Import: Delete temp file");
                // Deletion runs on a separate task and is not awaited, so this method does not
                // wait for file locks to clear.
                DeleteTempFileAndDirAsync(tempFile, tempPath);
            }
            Log.TraceExit();
            return document;
        }

        /// <summary>
        /// Starts the cleanup on the default scheduler and returns the task; callers here do not
        /// await it.
        /// </summary>
        protected Task DeleteTempFileAndDirAsync(string sFilePath, string sTempDirectory)
        {
            var deleteTask = new Task(() => DeleteTempFileAndDir(sFilePath, sTempDirectory));

            deleteTask.Start();
            return deleteTask;
        }

        protected void DeleteTempFileAndDir(string sFilePath, string sTempDirectory)
        {
            try
            {
                DeleteTempFile(sFilePath);
                DeleteTempDir(sTempDirectory);
            }
            catch
            {

            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// In Exchange Online mode with queuing method 2, all messages are first marked as queued.
        /// If any mark fails, the marked icons are rolled back and nothing is filed.
        /// </summary>
        protected void ProcessMultipleItems()
        {
            bool shouldMarkAsQueuedBeforeFiling =
                MarkAsQueuedHandler.ShouldMarkAsQueuedBeforeFiling(IsExchangeOnlineMode);

            if (shouldMarkAsQueuedBeforeFiling &&
                ConfigFileReader.QueuingMethod == 2)
            {
                var isMarkedAsQueued = oQueuedHandler.MarkMessagesAsQueued(m_hwndParent, m_MXSession, m_entryids, m_listLocationInfo);
                if (!isMarkedAsQueued)
                {
                    RollbackHandler.RevertMessageIcons(m_MXSession, oQueuedHandler.MarkedItemsList);
                    return;
                }
            }

            FileMultipleItems();
        }

        /// <summary>
        /// Saves the message as the next numbered file in the temp directory, for example
        /// tempdir\3.msg, then rewrites that copy. It returns false and logs when saving or
        /// rewriting throws; the out file name is set either way.
        /// </summary>
        protected bool TryExtractMessage(Interop.MIVONOR.MAPIExMessage mxMessage, string sTempPath, out string filename)
        {
            var extractSucceeded = false;
            m_nUniqueMessageCounter++;
            filename = sTempPath + "\\" + Convert.ToString(m_nUniqueMessageCounter) + ".msg";
            try
            {
                mxMessage.SaveAs(filename);
                Log.Debug("file saved: " + filename);

                UpdateMessageClassAndRemoveBcc(filename, mxMessage);

                extractSucceeded = true;
            }
            catch (Exception Ex)
            {
                string sDebugInfo = "TryExtractMessage error, entryID:" + mxMessage.EntryId + " ";
                WProdCloudLog.PublishException(ExceptionType.Unknown, Ex, sDebugInfo);
            }

            return extractSucceeded;
        }

        /// <summary>
        /// Builds a new import context for one message, with its file name, profile values and any
        /// custom profile. Any exception is swallowed and returns false, and the out context may
        /// then be partly filled.
        /// </summary>
        protected bool TryPrepareContextItems(Interop.MIVONOR.MAPIExMessage mxMessage, string sPath, bool bFileAsPrivate, string sDescription, out IWContextItems oContextItems)
        {
            var prepareSucceeded = false;
            oContextItems = null;
            try
            {
                oContextItems = ObjectsCreator.CreateWContextItems();
                oContextItems.Add("weldaVo.Import.FileName", sPath);
                //if message sensitivity is non-zero, then client code sets it to true else server returns 'failed to process request' for some account
                bFileAsPrivate = bFileAsPrivate || (ConfigFileReader.EnforceOutlookSensitivity && mxMessage.Sensitivity != 0);

                PrepareDocumentProfile(mxMessage, oContextItems, bFileAsPrivate, sDescription);
                if (Profile != null)
                {
                    oContextItems.Add("weldaVo.Import.CustomProfile", Profile);
                }
                prepareSucceeded = true;
            }
            catch
            {
            }

            return prepareSucceeded;
        }

        protected bool TryGetMessage(Interop.MIVONOR.IMAPIExStore oStore, ItemFilingInfo info, out Interop.MIVONOR.MAPIExMessage oMessage)
        {
            // Delegates the lookup, giving the shared search-key map, loaded on first use, so a
            // message can be found after its entry ID changes.
            return MessageRetriever.TryGetMessage(oStore, info, GetSearchKeyMap(), IsExchangeOnlineMode, out oMessage);
        }

        private SearchKeyMap GetSearchKeyMap()
        {
            if (m_oSearchKeyMap == null)
                m_oSearchKeyMap = SearchKeyMap.ReadFromDisk();

            return m_oSearchKeyMap;
        }

        /// <summary>
        /// Each call creates a fresh GUID-named folder under the local application data temp root.
        /// </summary>
        protected string GetUniqueDirectory()
        {
            string TempDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + CONSTANTS.LOCAL_EMMTEMP + Guid.NewGuid();
            Directory.CreateDirectory(TempDirectoryPath);

            return TempDirectoryPath;
        }

        /// <summary>
        /// Offline filing gets a list with capacity 1, and online filing with request IDs gets one
        /// sized to them. Online filing without IDs gets null and false, and the caller stops.
        /// </summary>
        protected bool TryGetListProcessedIDs(bool bOfflineProcessing, List<int> listRequestIds, out List<int> listProcessedIDs)
        {
            if (bOfflineProcessing || listRequestIds != null)
            {
                listProcessedIDs = (bOfflineProcessing) ? new List<int>(1) : new List<int>(listRequestIds.Count);
            }
            else
            {
                listProcessedIDs = null;
            }

            return !(listProcessedIDs == null);
        }

        protected void CopyAllEntryIds(ArrayList sourceItemFilingInfoArrayList, ArrayList destinationStringArrayList)
        {
            foreach (ItemFilingInfo sourceItemFilingInfo in sourceItemFilingInfoArrayList)
            {
                destinationStringArrayList.Add(sourceItemFilingInfo.EntryId);
            }
        }

        /// <summary>
        /// Uploads one message to each location with the same context. Each location's filing task
        /// is marked done, or has its retry count raised, from that location's result. Successful
        /// locations are added to the shared list, and the document ID of the last success is kept.
        /// </summary>
        protected ItemFiledInfo UploadToLocations(string sEntryID, Interop.MIVONOR.MAPIExMessage mxMessage, FilingTasks allFilingTasks,
                List<LocationInfo> filingLocations, List<LocationInfo> successfulFilingLocations, IWContextItems oContextItems, ref List<int> listProcessedIDs)
        {
            var itemFiled = new ItemFiledInfo();
            //save to all locations
            foreach (LocationInfo filingLocation in filingLocations)
            {
                var filingTask = allFilingTasks.Find(sEntryID, filingLocation.Moniker);

                SetEmailAuthor(oContextItems, mxMessage, filingLocation.Folder);

                if (TryMessageUpload(oContextItems, filingLocation, out var uploadedEmail))
                {
                    if (!successfulFilingLocations.Contains(filingLocation))
                    {
                        successfulFilingLocations.Add(filingLocation);
                    }

                    itemFiled.DocumentId = uploadedEmail.ID;
                    itemFiled.UploadedEmail = uploadedEmail;

                    if (filingTask != null)
                    {
                        filingTask.FilingDocumentID = uploadedEmail.ID;
                        //mark the task as done
                        MarkEMFilingTaskAsDone(filingTask);

                        SetDocumentIdOnTrackerJob(filingTask, uploadedEmail.ID);

                        AddToProcessedRequestIDs(filingTask.RequestID, ref listProcessedIDs);
                    }
                }
                else if (filingTask != null)
                {
                    object lastReturnCode = oContextItems.ObjectByName("LastReturnCode");
                    object xRateLimit = oContextItems.ObjectByName("XRateLimit");
                    if (lastReturnCode != null && xRateLimit != null)
                    {
                        itemFiled.LastReturnCode = (int)lastReturnCode;
                        itemFiled.XRateLimit = (int)xRateLimit;
                    }

                    if (ShouldIncrementRetryCount(lastReturnCode))
                    {
                        IncrementEMTaskRetryCount(filingTask);
                    }
                }
            }

            return itemFiled;
        }

        /// <summary>
        /// Decides whether a failed upload uses up a retry. For example, 429 or a network-error
        /// code returns false, 500 returns true, and a null or non-integer code also returns true.
        /// </summary>
        protected bool ShouldIncrementRetryCount(object LastReturnCode)
        {
            if (LastReturnCode != null && LastReturnCode is int)
            {
                var lastReturnCodeValue = (int)LastReturnCode;

                return lastReturnCodeValue != SERVER_BUSY_ERROR && !HttpStatusCodes.IsNetworkError(lastReturnCodeValue);
            }

            return true;
        }

        /// <summary>
        /// Creates a new import command for each upload, so no command state is carried between
        /// locations. Exceptions from Execute are logged, not thrown; success means the context
        /// holds an IWDocument under ImportedDocument.
        /// </summary>
        protected bool TryMessageUpload(IWContextItems oContextItems, LocationInfo filingLocation, out IWDocument newDoc)
        {
            var importCmd = ObjectsCreator.CreateImportCmd();
            oContextItems.Add("weldaVo.ImportEmail.SetEmailDatesOnUpload", ConfigFileReader.SetEmailDatesOnUpload);
            importCmd.Initialize(oContextItems);
            importCmd.ExecuteFailed += Importcmd_ExecuteFailed;

            oContextItems.Add("DestinationObject", filingLocation.Folder);
            oContextItems.Add("weldaVo.FilingType", FilingType);

            // ...and Import!
            Log.Debug("begin import command");
            try
            {
                importCmd.Execute();
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, ex, "ProcessItem-ImportCmd");
            }
            Log.Debug("end import command");

            newDoc = oContextItems.ObjectByName("ImportedDocument") as IWDocument;

            importCmd.ExecuteFailed -= Importcmd_ExecuteFailed;

            return newDoc != null;
        }

        /// <summary>
        /// Asks the active plug-in host whether to upload this file and returns true when the
        /// handler sets Cancel. Hosts of other types, and any exception, leave it false.
        /// </summary>
        protected bool NotifyEMailUploadEvent(string sFilePath, string fileName)
        {
            var cancelUpload = false;
            try
            {
                WEMailUploadNotificationArgs eventArg = CreateEMailUploadEventArgs(sFilePath, fileName);
                // NOTE: WCS and Outlook don't send OnBeforeEMailUpload notice
                // After client side upload, an email could be deleted, etc.
                if (WPlugInHost.ThisHost as WCSPlugInHost is WCSPlugInHost host1)
                {
                    Log.Debug("Notify WCS OnBeforeEMailUpload");
                    host1.OnNotify(WCSPlugInHost.SupportedNotifications.BeforeEMailUpload, eventArg);
                    cancelUpload = eventArg.Cancel;
                    if (cancelUpload)
                    {
                        // Only the WCS host records a cancel reason in ErrorMessage; a cancel from
                        // OutlookPlugInHost leaves it unchanged.
                        ErrorMessage = "WCSPlugin-CancelledByUser";
                    }
                }
                else if (WPlugInHost.ThisHost as OutlookPlugInHost is OutlookPlugInHost host2)
                {
                    Log.Debug("Notify Outlook OnBeforeEMailUpload");
                    host2.OnNotify(OutlookPlugInHost.SupportedNotifications.BeforeEMailUpload, eventArg);
                    cancelUpload = eventArg.Cancel;
                }
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, Ex, "NotifyEMailUploadEvent");
            }

            return cancelUpload;
        }

        private static WEMailUploadNotificationArgs CreateEMailUploadEventArgs(string filePath, string fileName)
        {
            var eventArg = new WEMailUploadNotification2Args(filePath, fileName)
            {
                Cancel = false
            };
            return eventArg;
        }

        /// <summary>
        /// Writes a print entry into the document's audit trail; a null document is ignored and
        /// failures are only logged.
        /// </summary>
        protected void ReportPrintHistory(IWDocument doc)
        {
            if (doc != null)
            {
                try
                {
                    WContextItems oContextItems = new WContextItems();
                    oContextItems.Add("weldaVo.AuditTrailType",
                        weldaVo.IWInterfaces.IWDocumentHistoryType.eHistActivityPrint);
                    oContextItems.Add("weldaVo.SelectedWObject", doc);

                    WDocAuditCmd oDocAuditCmd = new WDocAuditCmd();
                    oDocAuditCmd.ContextItems = oContextItems;
                    oDocAuditCmd.Execute();
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(
                        ExceptionType.Unknown, ex, ex.Message);
                }
            }
        }

        /// <summary>
        /// Completes one message after its uploads. Any success adds suggestions and the print
        /// history. Only when every location succeeds is the message marked as filed and possibly
        /// deleted; otherwise it is marked as error. Either way it leaves the revert list, and the
        /// shared success list is cleared for the next message.
        /// </summary>
        private void FinalizeWork(Interop.MIVONOR.MAPIExMessage mxMessage, ItemFilingInfo item, List<LocationInfo> filingLocations, List<LocationInfo> successfulFilingLocations, ItemFiledInfo itemFiled)
        {
            Log.TraceEnter();

            if (successfulFilingLocations.Count > 0)
            {
                if (!m_bWCS)
                {
                    AddToFilingSuggestionsUsingMapi(successfulFilingLocations, mxMessage, FileAsPrivate);
                }
                if (PrintBeforeFile)
                {
                    ReportPrintHistory(itemFiled.UploadedEmail);
                }
            }

            if (successfulFilingLocations.Count == filingLocations.Count)
            {
                SetFilingLocation(mxMessage, filingLocations, itemFiled);
                SetMessageClass(mxMessage, null, itemFiled);
                itemFiled.EntryId = item.EntryId;
                itemFiled.StoreId = m_storeid;

                // Appointment items are never deleted after filing, whatever DeleteAfterFile says.
                if (!(mxMessage.MessageClass == "IPM.Appointment"))
                {
                    itemFiled.Delete = DeleteAfterFile;
                }

                MarkAsFiledHandler.MarkMessageAsFiled(mxMessage, itemFiled, filingLocations);
                try
                {
                    Log.Debug(
                        $"Item delete flag = {itemFiled.Delete}; DeletePermanently = {ConfigFileReader.DeletePermanently}");
                    if (itemFiled.Delete && mxMessage.Delete(ConfigFileReader.DeletePermanently == 1) == false)
                    {
                        Log.Warn("MAPI delete failed. Use Outlook API");
                        s_arrMailItemsDelete.Add(itemFiled);
                    }
                }
                catch (Exception ex)
                {
                    Log.PublishException(
                        ExceptionType.Unknown, ex, ex.ToString());
                }
                s_arrRevertIconEntryIDs.Remove((object)item.EntryId);

                ResetEntryID();
            }
            else
            {
                s_arrRevertIconEntryIDs.Remove((object)item.EntryId);
                string message = "FinalizeWork. Failed to file the email to all selected locations. Marking as error.";
                MarkAsErrorHandler.MarkMessageAsError(mxMessage, filingLocations, message);
                Log.Error(message + ". EntryId " + item?.EntryId);
            }
            // FileMultipleItems passes this same list to every message, so it has to be emptied
            // here before the next message.
            successfulFilingLocations.Clear();
            Log.TraceExit("saving file ends................");
        }

        /// <summary>
        /// Tries a message up to three times. A busy reply with the dialog shown triggers a
        /// per-second countdown of XRateLimit seconds, then a retry; for example, XRateLimit 5
        /// gives five one-second updates. It returns false when the user closes the dialog or all
        /// three tries are busy, which stops FileMultipleItems.
        /// </summary>
        public virtual bool ProcessMessageEx(ItemFilingInfo entryid, FilingTasks allFilingTasks, string sTempPath,
            List<LocationInfo> filingLocations,
            List<LocationInfo> successfulFilingLocations, ref List<int> listProcessedIDs, out ItemFiledInfo itemFiled)
        {
            itemFiled = null;
            bool bRetVal = false;
            bool bCancelFiling = false;
            int nNoOfTries = 0;
            var dispatcher = VelveMexDispatcher.CurrentDispatcher();
            while (nNoOfTries++ < 3)
            {
                itemFiled = ProcessMessage(entryid, allFilingTasks, sTempPath, filingLocations, successfulFilingLocations, ref listProcessedIDs);
                // With the dialog hidden, a busy reply is not retried and counts as handled, so
                // the method returns true.
                if (m_bHideProgressDialog == false && itemFiled.LastReturnCode == SERVER_BUSY_ERROR)
                {
                    for (int count = itemFiled.XRateLimit; count > 0; count--)
                    {
                        string sText = string.Format(weldaVo.Common.Properties.LocalizableResources.txtFilingProgress_ServerBusy, count);
                        dispatcher.Invoke(() =>
                        {
                            Log.Debug("Dispatcher Invoke call");
                            m_oProgressDialog?.UpdateProgress(sText);
                        });
                        VelveMexThread.Sleep(1000);
                        if (m_oProgressDialog?.IsClosed == true)
                        {
                            bCancelFiling = true;
                            break;
                        }
                    }
                    if (bCancelFiling)
                        break;
                    continue;
                }
                bRetVal = true;
                break;
            }
            // After three busy replies, the entry leaves the revert list so its state stays as
            // ProcessMessage left it.
            if (itemFiled?.LastReturnCode == SERVER_BUSY_ERROR && nNoOfTries >= 3)
            {
                s_arrRevertIconEntryIDs.Remove(entryid.EntryId);
            }
            return bRetVal;
        }

        /// <summary>
        /// Opens, saves and prepares one message, and stops at the first failure of the three
        /// short-circuited steps. Then it notifies plug-ins, uploads and finalizes it. The message
        /// is always detached and its temp file deleted, while the temp directory is kept for the
        /// next message.
        /// </summary>
        protected ItemFiledInfo ProcessMessage(ItemFilingInfo entryid, FilingTasks allFilingTasks, string sTempPath,
            List<LocationInfo> filingLocations, 
            List<LocationInfo> successfulFilingLocations, ref List<int> listProcessedIDs)
        {
            Log.TraceEnter();

            var itemFiled = new ItemFiledInfo();

            Log.Debug("saving file begins................");
            Interop.MIVONOR.MAPIExMessage mxMessage = null;
            var fileName = string.Empty;
            try
            {
                if (TryGetMessage(m_MXDefaultStore, entryid, out mxMessage) &&
                    TryExtractMessage(mxMessage, sTempPath, out fileName) &&
                    TryPrepareContextItems(mxMessage, fileName, FileAsPrivate, entryid.Description, out var context))
                {

                    var cancelUpload = NotifyEMailUploadEvent(fileName, Path.GetFileName(fileName));

                    if (!cancelUpload)
                    {
                        itemFiled = UploadToLocations(entryid.EntryId, mxMessage, allFilingTasks, filingLocations, successfulFilingLocations, context, ref listProcessedIDs);
                        // Finalizing is skipped on a busy reply, so the message stays unmarked and
                        // ProcessMessageEx can retry it.
                        if (itemFiled.LastReturnCode != SERVER_BUSY_ERROR)
                        {
                            FinalizeWork(mxMessage, entryid, filingLocations, successfulFilingLocations, itemFiled);
                            Log.Debug("The file has been uploaded");
                        }
                    }
                    else
                    {
                        s_arrRevertIconEntryIDs.Remove(entryid.EntryId);
                    }
                }
                else
                {
                    // A failure in open, save or prepare raises the retry counts of all this
                    // entry's tasks; when the message did open, it is also marked as error.
                    var filingTasks = allFilingTasks.FindAll(entryid?.EntryId);
                    IncrementEMTaskRetryCount(filingTasks);
                    var errorMessage = "ProcessMessage. Failed to file " + entryid?.EntryId + ", " + entryid?.Description;
                    if (mxMessage != null)
                    {
                        MarkAsErrorHandler.MarkMessageAsError(mxMessage, m_listLocationInfo, errorMessage);
                        if (entryid != null)
                        {
                            s_arrRevertIconEntryIDs.Remove(entryid.EntryId);
                        }
                    }
                    else
                    {
                        Log.Error(errorMessage + ". mxMessage is null");
                    }
                }
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, Ex, Ex.ToString());
            }
            finally
            {
                if (mxMessage != null)
                {
                    mxMessage.Detach();
                }
                DeleteTempFile(fileName);
            }

            Log.TraceExit("filed item document ID: " + itemFiled.DocumentId);
                return itemFiled;
        }

        /// <summary>
        /// Files every queued message in order, through one temp directory and one shared success
        /// list, and updates the progress dialog. It stops early when a message cannot be
        /// completed. Afterwards it emits a completion checkpoint and, unless it is a sent item or
        /// task creation is pending, reports the processed request IDs.
        /// </summary>
        protected void FileMultipleItems()
        {
            Log.TraceEnter();
            List<int> listProcessedIDs = null;
            try
            {
                var tempPath = GetUniqueDirectory();
                var com = 1;

                var nCount = m_entryids.Count;

                if (!TryGetListProcessedIDs(m_OfflineProcessing, m_listRequestIDs, out listProcessedIDs))
                {
                    return;
                }

                if (!SingleMessageFromInspector && !m_bWCS && !m_bHideProgressDialog)
                {
                    ShowProgressDialog(weldaVo.Common.Properties.LocalizableResources.FilingProgressTitle, FilingProgress_Images.FilingProgressCollecting, weldaVo.Common.Properties.LocalizableResources.txtFilingProgressInfo, nCount);
                }

                var info = m_listLocationInfo;
                var successfulFilingLocations = new List<LocationInfo>();
                // Every entry starts in the revert list, and each is removed once it is filed or
                // given up, so what remains at the end still needs its icon restored.
                CopyAllEntryIds(m_entryids, s_arrRevertIconEntryIDs);
                FilingTasks allFilingTasks;
                // Tasks preset by CopyFilingTaskInfo take precedence over a database query.
                if (m_oCurrentFilingTasks.Count > 0)
                {
                    allFilingTasks = m_oCurrentFilingTasks;
                }
                else
                {
                    allFilingTasks = (m_OfflineProcessing == false) ? m_oSuggestionDB.GetAllFilingTasks(m_listRequestIDs) : m_oSuggestionDB.GetAllFilingTasks(new List<int>() { m_nRequestID });
                }

                var uploadedEmailCount = 0;

                foreach (ItemFilingInfo entryid in m_entryids)
                {
                    if(entryid == null)
                        continue;

                    if (!SingleMessageFromInspector && !m_bWCS && !m_bHideProgressDialog)
                        UpdateProgressDialog(com++, nCount);

                    // A false result, from a user cancel or three busy replies, stops filing the
                    // remaining messages.
                    if (!ProcessMessageEx(entryid, allFilingTasks, tempPath, info, successfulFilingLocations, ref listProcessedIDs, out var itemFiled))
                    {
                        break;
                    }
                    // EntryId is set only in FinalizeWork when every location succeeded, so only
                    // fully filed messages are counted.
                    if (!string.IsNullOrEmpty(itemFiled?.EntryId))
                    {
                        uploadedEmailCount += 1;
                    }
                }

                if (WOptionsSettings.Accessibility.Enhanced)
                {
                    MiscUtility.SendToastNofication(
                        weldaVo.Common.Properties.LocalizableResources.IDS_FileCompleteToastTitle,
                        string.Format(weldaVo.Common.Properties.LocalizableResources.IDS_FileCompleteToastMessage, uploadedEmailCount),
                        true);
                }
                
                var result = new EmailFilingCheckpointResult();
                result.FiledEmailCount = uploadedEmailCount;
                result.FilingRequestCount = nCount;
                WGlobals.FeatureCheckpoint.EmitOnComplete
                    (weldaVo.IWInterfaces.EnumCheckpointEnabledFeature.cef_Email, result);
                // The directory is deleted without recursion, so it only goes away if every temp
                // file inside was removed.
                DeleteTempDir(tempPath);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, ex, ex.ToString());
            }
            finally
            {
                // Runs even when filing threw, so requests already processed are recorded.
                if (!SentItem && !CreateTask)
                {
                    UpdateFilingRequest(ref listProcessedIDs, false);
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Loads the tracker jobs for the current request IDs and processes them; an empty or null
        /// result is only logged.
        /// </summary>
        protected virtual void ProcessTrackerJobs()
        {
            Log.TraceEnter();
            try
            {
                TrackerJobs trackerJobs;
                if (!m_OfflineProcessing)
                {
                    trackerJobs = m_oSuggestionDB.GetAllTrackerJobs(m_listRequestIDs);
                }
                else
                {
                    trackerJobs = m_oSuggestionDB.GetAllTrackerJobs(new List<int>() { m_nRequestID });
                }

                if (trackerJobs == null || trackerJobs.Count <= 0)
                {
                    Log.Debug("No tracker jobs to process");
                }
                else
                {
                    ProcessTrackerJobs(trackerJobs);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, ex, ex.ToString());
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Creates one tracker task per job through the tracker service at the server's tracker
        /// URL, using the client's token. Successful jobs are marked done and their request and
        /// tracker IDs recorded; failures raise the job's retry count. Nothing is created without a
        /// URL or token, and the processed request IDs are always reported at the end.
        /// </summary>
        protected void ProcessTrackerJobs(TrackerJobs trackerJobs)
        {
            Log.TraceEnter();
            List<int> listProcessedIDs = null;
            try
            {
                if (trackerJobs == null)
                {
                    Log.Debug("trackerJobs is null");
                }
                else
                {
                    Log.Debug(String.Format("No of jobs to process: {0}", trackerJobs.Count));
                    if (trackerJobs.Count < 1)
                    {
                        // do nothing
                    }
                    else
                    {
                        if (m_OfflineProcessing == false && m_listRequestIDs != null)
                        {
                            Log.Debug(String.Format("Offline: {0}, RequestIds: {1}", m_OfflineProcessing, string.Join(",", m_listRequestIDs)));
                            listProcessedIDs = new List<int>(m_listRequestIDs.Count);
                        }
                        else if (m_OfflineProcessing == false)
                        {
                            // Online work without request IDs stops here; the finally block runs
                            // with a null list, so no status is sent.
                            return;
                        }
                        else
                        {
                            Log.Debug(String.Format("Offline: {0}, RequestIds: {1}", m_OfflineProcessing, m_nRequestID));
                            listProcessedIDs = new List<int>(1);
                        }

                        if (!SingleMessageFromInspector && !m_bHideProgressDialog)
                        {
                            ShowProgressDialog(weldaVo.Common.Properties.LocalizableResources.FilingProgressTitle,
                                FilingProgress_Images.FilingProgressCreatingTasks, weldaVo.Common.Properties.LocalizableResources.txtTrackerJobsProgressInfo, trackerJobs.Count);
                        }

                        var strTrackerURL = TrackerUrls.GetApiUrl(m_oClient.ServerUrl);
                        Log.Debug("API Url: " + strTrackerURL);

                        if (!string.IsNullOrEmpty(strTrackerURL))
                        {
                            var token = m_oClient.Token?.ToString();
                            if (!string.IsNullOrEmpty(token))
                            {
                                int com = 1;
                                int nCount = trackerJobs.Count;
                                var trackerService = iManTracker.Create.NewTrackerService(strTrackerURL, token);

                                foreach (var job in trackerJobs.GetJobs())
                                {
                                    UpdateTrackerJobsProgressDialog(com++, nCount);

                                    if (!TryCreateTask(trackerService, job))
                                    {
                                        IncrementTrackerJobRetryCount(job.JobId);
                                    }
                                    else
                                    {
                                        MarkTrackerJobAsDone(job.JobId);
                                        AddToProcessedRequestIDs(job.RequestId, ref listProcessedIDs);
                                        AddToProcessedTrackerIDs(job.TrackerId);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, ex, ex.ToString());
            }
            finally
            {
                UpdateFilingRequest(ref listProcessedIDs, false);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Creates one task. On a 401 reply the client token is refreshed and the call is made once
        /// more with the new token. Any exception is logged and gives false.
        /// </summary>
        protected virtual bool TryCreateTask(ITrackerService trackerService, ITrackerJob trackerJob)
        {
            Log.TraceEnter();
            var retVal = false;
            try
            {
                if (trackerService != null && trackerJob != null)
                {
                    retVal = trackerService.CreateTask(trackerJob, m_oClient.UserID);
                    if (!retVal)
                    {
                        var returnCode = trackerService.GetLastErrorCode();
                        Log.Debug(String.Format("Got {0} for trackerJobId: {1}", returnCode, trackerJob.JobId));
                        if (401 == returnCode)
                        {
                            m_oClient.RefreshToken();
                            var token = m_oClient.Token?.ToString();
                            if (!string.IsNullOrEmpty(token))
                            {
                                trackerService.AuthToken = token;
                                retVal = trackerService.CreateTask(trackerJob, m_oClient.UserID);
                                Log.Debug(String.Format("Got {0} for trackerJobId: {1} on retry", returnCode, trackerJob.JobId));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, ex, ex.ToString());
            }
            Log.TraceExit();
            return retVal;
        }

        /// <summary>
        /// The last argument is true for every call from this class.
        /// </summary>
        protected virtual void AddToFilingSuggestionsUsingMapi(List<LocationInfo> successfulFilingLocations, Interop.MIVONOR.MAPIExMessage mxMessage, bool fileAsPrivate)
        {
            m_oSuggestionDB.AddToFilingSuggestionsUsingMAPI(successfulFilingLocations, mxMessage, fileAsPrivate, true);
        }

        protected virtual void IncrementEMTaskRetryCount(IFilingTask task)
        {
            m_oSuggestionDB.IncrementEMTaskRetryCount(task);
        }

        protected virtual void IncrementEMTaskRetryCount(FilingTasks filingTasks)
        {
            m_oSuggestionDB.IncrementEMTaskRetryCount(filingTasks);
        }

        protected virtual bool IncrementTrackerJobRetryCount(Int32 jobId)
        {
            return m_oSuggestionDB.IncrementTrackerJobRetryCount(jobId);
        }

        protected virtual bool MarkTrackerJobAsDone(Int32 jobId)
        {
            return m_oSuggestionDB.UpdateTrackerJobStatus(jobId, 1);
        }

        /// <summary>
        /// Runs on the dispatcher thread. It creates the dialog once and then sets its image,
        /// caption and first progress text, formatted with 1 of nCount. It places the dialog 20
        /// pixels in from the bottom-right corner of the parent window; for example, a parent with
        /// right edge 1600 and bottom edge 900 and a 400 by 120 dialog gives a location of (1180,
        /// 760).
        /// </summary>
        protected virtual void ShowProgressDialog(string sCaption, FilingProgress_Images nIconIndex, string sProgressInfo, int nCount)
        {
            var dispatcher = VelveMexDispatcher.CurrentDispatcher();
            dispatcher.Invoke(() =>
                        {
                            Log.Debug("Dispatcher Invoke call");
            RECT rect = new RECT();
            UnManagedMethods.GetWindowRect(m_hwndParent, ref rect);

            if (m_oProgressDialog == null)
            {
                m_oProgressDialog = (iwFilingProgress)iwFilingProgress.CreateInstance();
                m_oProgressDialog.Initialize(new Point(rect.Right, rect.Bottom));
            }
            m_oProgressDialog.SetImage(nIconIndex);
            m_oProgressDialog.Caption = sCaption;
            var sProgressInfoText = string.Format(sProgressInfo, 1, nCount);
            m_oProgressDialog.ProgressInfo = sProgressInfoText;
            m_oProgressDialog.Show();
            m_oProgressDialog.Location = new Point(rect.Right - (m_oProgressDialog.Width + 20), rect.Bottom - (m_oProgressDialog.Height + 20));
                        });
        }

        /// <summary>
        /// Does nothing when no dialog is open. Otherwise the text is formatted with the index and
        /// total, for example 3 of 10.
        /// </summary>
        protected virtual void UpdateProgressDialog(int nIndex, int nCount)
        {
            if (m_oProgressDialog != null)
            {
                var dispatcher = VelveMexDispatcher.CurrentDispatcher();
                dispatcher.Invoke(() =>
                {
                    Log.Debug("Dispatcher Invoke call");
                    var sText = string.Format(weldaVo.Common.Properties.LocalizableResources.txtFilingProgressInfo, nIndex, nCount);
                    m_oProgressDialog.UpdateProgress(sText);
                });
            }
        }

        protected virtual void UpdateTrackerJobsProgressDialog(int nIndex, int nCount)
        {
            if (m_oProgressDialog != null)
            {
                var dispatcher = VelveMexDispatcher.CurrentDispatcher();
                dispatcher.Invoke(() =>
                {
                    Log.Debug("Dispatcher Invoke call");
                    var sText = string.Format(weldaVo.Common.Properties.LocalizableResources.txtTrackerJobsProgressInfo, nIndex, nCount);
                    m_oProgressDialog.UpdateProgress(sText);
                });
            }
        }

        /// <summary>
        /// Shows the completed caption and image, then closes, disposes and clears the dialog, all
        /// on the dispatcher, so the next ShowProgressDialog builds a new one.
        /// </summary>
        protected virtual void CloseProgressDialog()
        {
            if (m_oProgressDialog != null)
            {
                var dispatcher = VelveMexDispatcher.CurrentDispatcher();
                dispatcher.Invoke(() =>
                {
                    Log.Debug("Dispatcher Invoke call");
                    m_oProgressDialog.Caption = weldaVo.Common.Properties.LocalizableResources.txtFilingCompleted;
                    m_oProgressDialog.SetImage(FilingProgress_Images.FilingProgressComplete_White);
                    m_oProgressDialog.CloseForm();
                    m_oProgressDialog.DisposeForm();
                    m_oProgressDialog = null;

                });
            }
        }

        /// <summary>
        /// Adds each request ID once; a null list throws NullReferenceException.
        /// </summary>
        protected virtual void AddToProcessedRequestIDs(int nProcessedRequestId, ref List<int> processedRequestIDs)
        {
            if (!processedRequestIDs.Contains(nProcessedRequestId))
            {
                processedRequestIDs.Add(nProcessedRequestId);
            }
        }

        /// <summary>
        /// Tracker IDs are compared in lower case, so ABC and abc are stored only once, as abc.
        /// </summary>
        protected virtual void AddToProcessedTrackerIDs(string processedTrackerId)
        {
            if (!TrackerIdsToRefresh.Contains(processedTrackerId.ToLowerInvariant()))
            {
                TrackerIdsToRefresh.Add(processedTrackerId.ToLowerInvariant());
            }
        }
        #endregion

        /// <summary>
        /// Tries up to five deletes and yields the thread between failures, for files that are
        /// still briefly locked. A missing file, or a null or empty name, stops at once.
        /// </summary>
        protected virtual void DeleteTempFile(string sFileName)
        {
            try
            {
                Log.Debug("DeleteTempFile File: " + sFileName);
                var com = 0;
                while (com++ < 5)
                {
                    try
                    {
                        if (!File.Exists(sFileName))
                            break;

                        File.Delete(sFileName);
                    }
                    catch (Exception)
                    {
                        System.Threading.Thread.Sleep(0);
                    }
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, ex, "DeleteTempFile");
            }
        }

        /// <summary>
        /// Deletes the given directory, which must be empty. Then, once per process, it sweeps
        /// every folder under the temp root: files older than one hour are deleted, and folders
        /// that end up empty are removed. If the first delete throws, the sweep is skipped and the
        /// flag stays unset, so a later call can still sweep.
        /// </summary>
        protected virtual void DeleteTempDir(string sPathName)
        {
            try
            {
                Log.Debug("DeleteTempDir Path: " + sPathName);
                Directory.Delete(sPathName);
                #region cleanup dirs
                if (!m_bDeleteDir)
                {
                    m_bDeleteDir = true;
                    string[] dirs = Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + CONSTANTS.LOCAL_EMMTEMP);
                    foreach (string dir in dirs)
                    {
                        try
                        {
                            foreach (string file in Directory.GetFiles(dir))
                            {
                                try
                                {
                                    DateTime lastWriteTime = File.GetLastWriteTime(file);
                                    if (DateTime.Now - lastWriteTime > TimeSpan.FromHours(1))
                                    {
                                        File.Delete(file);
                                        Log.Debug("Deleted file: " + file);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warn("Failed to delete file: " + file + ". Exception: " + ex.Message);
                                }
                            }
                            if (Directory.GetFiles(dir).Length == 0 && 
                                Directory.GetDirectories(dir).Length == 0)
                            {
                                Directory.Delete(dir);
                                Log.Debug("Deleted empty directory: " + dir);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                     ExceptionType.Unknown, ex, "DeleteTempDir");
            }
        }

        /// <summary>
        /// Resets a message to its class and icon from before filing. S/MIME messages get the
        /// signed or encrypted S/MIME class instead of the stored class. The icon is written only
        /// when it differs.
        /// </summary>
        protected static void RestoreOriginalMessageClassAndIcon(Interop.MIVONOR.MAPIExMessage oMessage)
        {
            if (oMessage == null)
            {
                return;
            }
            
            //We don't care about changing anything here if we are not going to be filing it
            var originalMessageClass = oMessage?.FilingOriginalClass;
            if (oMessage.IsOriginallySMIME() || oMessage.IsContentTypeSMIME())
            {
                //S/MIME operations will return IPM.Note in original class but we don't want to convert it back to that as it will prompt open as S/MIME in outlook, we actually want it signed or encryted Note
                oMessage.MessageClass = oMessage.IsSigned() ? "IPM.Note.SMIME.MultipartSigned" : "IPM.Note.SMIME"; //restore S/MIME operation
            }
            else if (!String.IsNullOrEmpty(originalMessageClass)) //if we have original message class, we want to use that, this covers all other class types then.
            {
                oMessage.MessageClass = originalMessageClass; //CL-467 - Restore orignal message class
            }
            if (oMessage.IconIndex != oMessage.FilingOriginalIcon) //if we have original icon, also restore it.
            {
                oMessage.IconIndex = oMessage.FilingOriginalIcon; //CL-467 - Restore orignal icon
            }
        }

        /// <summary>
        /// Loads the saved .msg copy, restores its original class and icon and removes BCC when
        /// configured. For a sent message whose sender SMTP address is blank, it copies the address
        /// from the source message, then saves the copy. The source message is only read.
        /// </summary>
        protected virtual void UpdateMessageClassAndRemoveBcc(string sFileName, Interop.MIVONOR.MAPIExMessage sourceMessage)
        {
            Log.TraceEnter();

            Interop.MIVONOR.MAPIExMessage msg = null;
            try
            {
                msg = ObjectsCreator.SafeCreateMAPIExMessage();
                if (msg != null)
                {
                    Log.Info("UpdateMessageClassAndRemoveBCC - " + sFileName);
                    msg.LoadFromFile(sFileName, true);

                    RestoreOriginalMessageClassAndIcon(msg);

                    //#01 Feb 2018 - remove BCC for all locations
                    if (ConfigFileReader.RemoveBCC)
                    {
                        Log.Debug("Removing BCC information");
                        msg.RemoveBCC();
                    }
                    else
                    {
                        Log.Debug("Per configuration, BCC will not be removed");
                    }
                    
                    var senderSmtp = sourceMessage?.SenderSMTPAddress;

                    //Set Sender Name if blank DE41023
                    if (msg.Sent && String.IsNullOrEmpty(msg.SenderSMTPAddress) && !String.IsNullOrEmpty(senderSmtp))
                    {
                        msg.SenderSMTPAddress = senderSmtp;
                    }

                    msg.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Unknown, ex, "BackgroundFilingThread.RemoveBCC");
            }
            finally
            {
                if (msg != null)
                {
                    msg.SafeDetach();
                    msg = null;
                }

            }
            Log.TraceExit();
        }

        protected virtual void PrepareDocumentProfile(Interop.MIVONOR.MAPIExMessage mxMessage, IWContextItems oContextItems, bool fileAsPrivate)
        {
            PrepareDocumentProfile(mxMessage, oContextItems, fileAsPrivate, "");
        }

        /// <summary>
        /// Adds the document profile values to the import context: description, message ID,
        /// recipients, sender, times, attachment flag, private flag and docket flag. It fills in
        /// the store owner on first need and adds the author. Recipients and sender go into custom
        /// fields 13 to 16, with BCC only when configuration keeps it.
        /// </summary>
        protected virtual void PrepareDocumentProfile(Interop.MIVONOR.MAPIExMessage mxMessage, IWContextItems oContextItems, bool fileAsPrivate, string sDescription)
        {
            Log.TraceEnter();

            var emailDescription = EmailProfileUtils.EmailDescription.GetEmailDescription(mxMessage, sDescription);
            if (emailDescription != null)
            {
                oContextItems.Add("weldaVo.Import.DocDescription", emailDescription);
            }
            if (mxMessage.MessageId != null)
            {
                oContextItems.Add("weldaVo.Import.MessageID", mxMessage.MessageId);
            }
            
            if (mxMessage.DisplayTo != null)
            {
                oContextItems.Add("weldaVo.Import.Custom14", mxMessage.DisplayTo);
            }

            if (mxMessage.SenderName != null)
            {
                oContextItems.Add("weldaVo.Import.Custom13", mxMessage.SenderName);
            }
            if (mxMessage.DisplayCc != null)
            {
                oContextItems.Add("weldaVo.Import.Custom15", mxMessage.DisplayCc);
            }
            
            if (mxMessage.DisplayBcc != null && !ConfigFileReader.RemoveBCC)
            {
                oContextItems.Add("weldaVo.Import.Custom16", mxMessage.DisplayBcc);
            }
            var clientSubmitTime = mxMessage.ClientSubmitTime;
            // The submit time is sent as UTC, with the kind set explicitly instead of being
            // converted.
            oContextItems.Add("weldaVo.Import.Custom21", DateTime.SpecifyKind(clientSubmitTime, DateTimeKind.Utc));

            var deliveryTime = mxMessage.MessageDeliveryTime;
            //CL-985 - Removed DateTime.MinValue Or 1/1/0001 Date And Time From Sent Or Received Date And Time Because If Sent Message we don't have valid MessageDeliveryTime
            if (mxMessage.MessageDeliveryTime.Year >= 1971) //custom22 - recieved date/time
            {
                oContextItems.Add("weldaVo.Import.Custom22", DateTime.SpecifyKind(mxMessage.MessageDeliveryTime, DateTimeKind.Utc)); //add delivery recipient time
            }

            oContextItems.Add("weldaVo.Import.HasAttachment", mxMessage.HasAttachments2);

            if (fileAsPrivate)
            {
                oContextItems.Add("weldaVo.FileAsPrivate", fileAsPrivate);
            }

            // The docket flag is added only when no custom profile sets custom field 25, so a
            // value chosen in the profile wins.
            if ((Profile == null) || (Profile != null && ((IWProfile)Profile).GetAttributeValueByID(WSProfileAttributeID.imProfileCustom25) == null))
            {
                oContextItems.Add("weldaVo.Import.Custom25", Docket);
            }

            // The owner is looked up only when still unknown and the first location has a
            // database; the result is cached in m_sStoreOwnerUserID for later messages.
            if (String.IsNullOrEmpty(m_sStoreOwnerUserID))
            {
                Log.Debug("Do not have a store owner. Let's get it");
                var locInfo = m_listLocationInfo.FirstOrDefault();
                if (locInfo != null && !String.IsNullOrEmpty(locInfo.Database))
                {
                    m_sStoreOwnerUserID =  StoreOwnerCache.GetStoreOwner(
                        m_storeid, m_oClient, mxMessage?.Session, locInfo.Database);
                    Log.Debug("Got the store owner: " + m_sStoreOwnerUserID);
                }
            }
            SetEmailAuthor(oContextItems, m_oClient, m_sStoreOwnerUserID);

            Log.TraceExit();
        }

        private static void SetEmailAuthor(IWContextItems oContextItems, IiClientV2 oClient, string sStoreOwnerUserID)
        {
            Log.TraceEnter();
            // Add Doc Author
            if (String.IsNullOrEmpty(sStoreOwnerUserID))
            {
                string sDomainAuthor = string.Empty;
                if (oClient != null)
                {
                    sDomainAuthor = Regex.Replace(oClient.UserID, ".*\\\\(.*)", "$1");
                }
                if (sDomainAuthor.Length > 0)
                {
                    oContextItems.Add("weldaVo.Import.DocAuthor", sDomainAuthor);
                    Log.Debug("domain Author: " + sDomainAuthor);
                }
            }
            else
            {
                oContextItems.Add("weldaVo.Import.DocAuthor", sStoreOwnerUserID);
                Log.Debug("store Author: " + sStoreOwnerUserID);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Adds an author taken from the message and destination folder, and skips it when the
        /// helper returns nothing.
        /// </summary>
        private static void SetEmailAuthor(IWContextItems oContextItems, Interop.MIVONOR.MAPIExMessage mxMessage, IWFolder destinationFolder)
        {
            var emailAuthor = EmailProfileUtils.EmailAuthor.GetEmailAuthor(mxMessage, destinationFolder);
            if (!string.IsNullOrEmpty(emailAuthor))
            {
                oContextItems.Add("weldaVo.Import.DocAuthor", emailAuthor);
            }
        }
        #region Message Class
        /// <summary>
        /// Opens the message by entry ID and applies the class to it directly; the opened message
        /// is not detached here.
        /// </summary>
        protected void SetMessageClass(string entryid, string strMsgClass)
        {
            Log.TraceEnter();
            try
            {
                Interop.MIVONOR.MAPIExMessage oMessage =
                    m_MXDefaultStore.OpenMessage(entryid);
                if (oMessage != null)
                {
                    SetMessageClass(oMessage, strMsgClass);
                }
            }
            catch (Exception Ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, Ex, Ex.ToString());
            }
            Log.TraceExit();
        }

        protected virtual void SetMessageClass(Interop.MIVONOR.MAPIExMessage msg)
        {
            SetMessageClass(msg, null, null);
        }

        protected virtual void SetMessageClass(Interop.MIVONOR.MAPIExMessage msg, string strMsgClass)
        {
            SetMessageClass(msg, strMsgClass, null);
        }

        protected virtual void SetMessageClass(Interop.MIVONOR.MAPIExMessage msg, string strMsgClass, ItemFiledInfo itemFiled)
        {
            // All overloads end in the static SetMessageClass2.
            SetMessageClass2(msg, strMsgClass, itemFiled);
        }

        /// <summary>
        /// Unsupported classes and S/MIME content keep their current class; supported classes get
        /// the filed class chosen from the message's verb. A null message or class gives null.
        /// </summary>
        protected string GetFiledMessageClass(Interop.MIVONOR.MAPIExMessage msg)
        {
            if (msg?.MessageClass != null)
            {
                if (!EMMUtilities.IsMessageClassSupported(msg.MessageClass) || msg.IsContentTypeSMIME())
                    return msg.MessageClass;

                return msg.GetFiledMessageClassFromVerb();
            }
            return null;
        }

        /// <summary>
        /// Works out the filed message class and sets a status code of 2. With an ItemFiledInfo,
        /// both are recorded there and the message is left unsaved. Without one, they are written
        /// onto the message and saved. An explicit class goes onto the message only when its
        /// current class is supported and it is not S/MIME content.
        /// </summary>
        public static void SetMessageClass2(Interop.MIVONOR.MAPIExMessage msg, string strMsgClass = null, ItemFiledInfo itemFiled = null)
        {
            Log.TraceEnter();
            try
            {
                if (msg == null)
                {
                    Log.Debug("SetMessageClass:: Message is null");
                    return;
                }

                if (strMsgClass != null)
                {
                    if (itemFiled != null)
                    {
                        itemFiled.MessageClass = strMsgClass;
                    }
                    else if (EMMUtilities.IsMessageClassSupported(msg.MessageClass) && !msg.IsContentTypeSMIME())
                    {
                        msg.MessageClass = strMsgClass;
                    }
                }
                else if (itemFiled != null)
                {
                    // With no explicit class, the filed class is derived from the original class
                    // so that a message filed again maps from its pre-filing class.
                    string originalMessageClass = msg?.FilingOriginalClass;

                    // CL-467 - in case we couldn't read original message class, fallback on current message class which could be filed message class.
                    if (String.IsNullOrEmpty(originalMessageClass))
                    {
                        originalMessageClass = msg?.MessageClass;
                    }

                    if (msg.IsOriginallySMIME())
                    {
                        itemFiled.MessageClass = msg.IsSigned() ? "IPM.Note.SMIME.MultipartSigned" : "IPM.Note.SMIME"; //restore S/MIME operation
                    }
                    else if ((EMMUtilities.IsMessageClassSupported(originalMessageClass)) && !msg.IsContentTypeSMIME())
                    {
                        itemFiled.MessageClass = msg.GetFiledMessageClassFromVerb();
                    }
                }
                // Check message class 
                else if (EMMUtilities.IsMessageClassSupported(msg.MessageClass) && !msg.IsContentTypeSMIME())
                {
                    msg.MessageClass = msg.GetFiledMessageClassFromVerb();
                }

                if(itemFiled != null)
                    itemFiled.FilingStatusCode = 2;
                else
                {
                    msg.FilingStatusCode = 2;
                    msg.SaveChanges();
                }
                
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, ex, "SetMessageClass2");
            }
            Log.TraceExit();
        }

        #endregion // Message Class

        /// <summary>
        /// Replaces the location list with the selection. The primary path changes only when the
        /// selection has a primary location; otherwise the earlier path stays.
        /// </summary>
        public void CopyLocations(FilingLocations oSelectedLocations)
        {
            try
            {
                int i = 0;
                m_listLocationInfo.Clear();
                if (oSelectedLocations.PrimaryLocation != null)
                    m_sPrimaryLocationPath = oSelectedLocations.PrimaryLocation.Folder.DisplayPath;
                var locInfo = oSelectedLocations.LocationObjects;
                for (i = 0; i < locInfo.Count; i++)
                {
                    m_listLocationInfo.Add(locInfo[i]);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                ExceptionType.Unknown, ex, ex.ToString());
            }
        }

        /// <summary>
        /// Replaces the location list. An empty primary path falls back to the first location's
        /// display path.
        /// </summary>
        public void CopyLocations(string sPrimaryLocationPath, List<LocationInfo> oLocations)
        {
            try
            {
                int i = 0;
                m_listLocationInfo.Clear();

                m_sPrimaryLocationPath = sPrimaryLocationPath;
                if (String.IsNullOrEmpty(m_sPrimaryLocationPath) && oLocations.Count > 0)
                    m_sPrimaryLocationPath = oLocations[0].Folder.DisplayPath;

                for (i = 0; i < oLocations.Count; i++)
                {
                    m_listLocationInfo.Add(oLocations[i]);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(
                    ExceptionType.Unknown, ex, ex.ToString());
            }
        }
        protected List<LocationInfo> GetLocations()
        {
            return m_listLocationInfo;
        }

        protected string GetEMail()
        {
            return "";
        }

        // #01 Feb 2018 - Enhanced Accessibility Public API - Reset entryID as done in WCS.
        protected void ResetEntryID()
        {
            // Posts message 1033 to the notification window when one with this class and title
            // exists; without such a window nothing is sent.
            IntPtr hNotifyWnd = NativeMethods.FindWindow("NP_EMM_Notify_Class", "NP_EMM_Notification_Window");
            if (hNotifyWnd != IntPtr.Zero)
            {
                NativeMethods.PostMessage(hNotifyWnd, 1033, IntPtr.Zero, IntPtr.Zero);
            }
        }
        #region Public Filing

        /// <summary>
        /// Loads one queued filing task into this object. It resets the per-run lists, sets a
        /// one-entry message list, copies the store, folder and option flags, and resolves the
        /// task's location. Online processing with the dialog hidden is forced, so the busy
        /// countdown in ProcessMessageEx is also off.
        /// </summary>
        public void CopyFilingTaskInfo(IFilingTask oFilingTask, IFilingTaskAdditionalInfo oFilingInfo)
        {
            try
            {
                s_arrRevertIconEntryIDs.Clear();
                s_arrMailItemsDelete.Clear();
                s_arrMailItemErrorList.Clear();
                s_arrMailItemFiledList.Clear();
                m_oFilingTask = oFilingTask;
                m_oCurrentFilingTasks.ClearAll();
                m_oCurrentFilingTasks.Add(oFilingTask);
                m_storeid = oFilingTask.StoreID;
                m_entryids = new ArrayList(1);
                var info =
                    new ItemFilingInfo
                        {
                            EntryId = oFilingTask.EMailEntryId,
                            SearchKey = oFilingTask.SearchKey,
                            Description = oFilingTask.Description,
                            FolderId = oFilingTask.FolderID
                        };
                m_entryids.Add(info);

                m_parentFolderid = oFilingTask.FolderID;
                m_storeType = oFilingInfo.StoreType;
                ArchivedMailBox = oFilingInfo.IsArchivedMailbox;
                // Each bit of FilingOptions sets one option. For example, 0x13 sets
                // DeleteAfterFile, FileAsPrivate and Docket and clears the other four.
                DeleteAfterFile = (oFilingTask.FilingOptions & 0x01) > 0 ? true : false;
                FileAsPrivate = (oFilingTask.FilingOptions & 0x02) > 0 ? true : false;
                PrintBeforeFile = (oFilingTask.FilingOptions & 0x04) > 0 ? true : false;
                Approve = (oFilingTask.FilingOptions & 0x08) > 0 ? true : false;
                Docket = (oFilingTask.FilingOptions & 0x10) > 0 ? true : false;
                CreateTask = (oFilingTask.FilingOptions & 0x20) > 0 ? true : false;
                Rename = (oFilingTask.FilingOptions & 0x40) > 0 ? true : false;

                m_hwndParent = oFilingInfo.Handle;
                m_nRequestID = oFilingTask.RequestID;
                m_listRequestIDs = new List<int>(1);
                m_listRequestIDs.Add(m_nRequestID);
                m_OfflineProcessing = false;
                m_bHideProgressDialog = true;
                IsExchangeOnlineMode = oFilingInfo.IsExchangeOnline;
                ErrorCode = 0;
                ErrorMessage = string.Empty;

                WSAccessRights oAccess = 0;
                ClearLocations();
                // The location list is rebuilt from the task's moniker; AddLocation may also
                // replace m_oClient with one matched to that location.
                AddLocation(oFilingTask.LocationMoniker, ref oAccess);
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Unknown, Ex, "CopyFilingTaskInfo");
            }
            return;
        }

        /// <summary>
        /// Files one task on the calling thread: load the task, then, when a client and at least
        /// one location exist and Initialize succeeds, run the client-side multi-item path. The
        /// session is left open for the caller to release.
        /// </summary>
        public void TryFilingThisTask(IFilingTask oFilingTask, IFilingTaskAdditionalInfo oFilingInfo)
        {
            try
            {
                CopyFilingTaskInfo(oFilingTask, oFilingInfo);
                if (m_oClient != null)
                {
                    if (m_listLocationInfo?.Count > 0)
                    {
                        if (Initialize())
                        {
                            ProcessMultipleItems();
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Unknown, Ex, "TryFilingThisTask");
            }

            return;
        }

        public void ProcessTaskAsync(IFilingTask oFilingTask, IFilingTaskAdditionalInfo oFilingInfo)
        {
            // Runs on the default scheduler and is not awaited; TryFilingThisTask catches its own
            // exceptions, so nothing escapes the task.
            var makeRequestTask = new Task(() => TryFilingThisTask(oFilingTask, oFilingInfo));

            makeRequestTask.Start();
        }

        public void ProcessTask(IFilingTask oFilingTask, IFilingTaskAdditionalInfo oFilingInfo)
        {
            try
            {
                TryFilingThisTask(oFilingTask, oFilingInfo);
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Unknown, Ex, "ProcessTask");
            }
            return;
        }

        /// <summary>
        /// Files every task of every group one after another on this object, then releases the
        /// session once. Initialize reuses the open session between tasks, because the store and
        /// session stay set until the final UnInitialize.
        /// </summary>
        public void ProcessTasks(List<IFilingTasks> listTasks, IFilingTaskAdditionalInfo oFilingInfo)
        {
            try
            {
                int nCount = listTasks.Count;
                for (int i = 0; i < nCount; i++)
                {
                    var tasks = listTasks[i].GetTasks();
                    for (int j = 0; j < tasks?.Count; j++)
                    {
                        var task = tasks[j];
                        ProcessTask(task, oFilingInfo);
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.PublishException(ExceptionType.Unknown, Ex, "ProcessTasks");
            }
            UnInitialize();
        }
        #endregion
    }
}

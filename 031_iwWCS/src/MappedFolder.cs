/*
 * Runs one cycle of mapped-folder filing: for each mailbox and each online server it finds the
 * Outlook folders mapped to work folders, uploads their unfiled messages, and marks each message
 * in the mailbox as filed or as an error. Invoke sets up the MAPI session, the filing cache in
 * m_oWCSDB and the server manager, then walks mailboxes and servers, doing either a full pass over
 * all mapped folders or a pass over dirty folders only. For each folder, pending marking requests
 * stored in the cache are applied first, and their message entry ids then keep those messages out
 * of the upload pass that follows. Static state (default store id, primary-mailbox flag, cache
 * wrapper) is set by Invoke and read by the static helpers, so the helpers depend on Invoke having
 * prepared it. FilingProcessManager fetches the work folder lazily for each folder and decides
 * whether to file, mark as error or abort.
 */
using DocumentManagement.Base;
using weldaVo.IWInterfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using IManExServer;
using Newtonsoft.Json.Linq;
using dalveMex;
using weldaVo.Utilities;
using MXExtensionMethods = IManExServer.ExtensionMethods;
using Microsoft.Win32;
using Interop.MIVONOR;
using weldaVo.iwObjects;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using static IManExServer.WorkSiteFilingV2_m;
using static iManEMMCommonObjects.CFolderProcessingHistory_m;

using seldeRelExtensionMethods = seldeRel.ExtensionMethods;
namespace iwWCS
{
    /// <summary>
    /// Holds one cycle's settings and drives every step of it. Most helpers are static and share
    /// the static fields below, so the state of one cycle is visible to every helper while Invoke
    /// runs.
    /// </summary>
    public class MappedFolder
    {
        /// <summary>
        /// Upper bound on batches per retriever in ProcessMessages. It stops the loop when messages
        /// keep coming back because they never leave the folder.
        /// </summary>
        private const int HARD_LIMIT_MAX_ITERATIONS = 1000;
        /// <summary>
        /// Number of rate-limited upload attempts in a row that TryFileEmail allows for one message
        /// before it aborts processing.
        /// </summary>
        private const int MAX_XRATE_ITERATION_COUNT = 20;
        /// <summary>
        /// Ceiling on the filing quota of one FilingProcessManager, whatever the configuration asks
        /// for.
        /// </summary>
        private const int UPPER_LIMIT = 1000;

        /// <summary>
        /// Shared instance of the class. The static fields below are shared by every instance, not
        /// only this one.
        /// </summary>
        public static MappedFolder Instance { get; private set; } = new MappedFolder();
        /// <summary>
        /// Entry id of the user's default store. It is filled once by EstablishOutlookSession and
        /// compared with each mailbox key to decide _PrimaryMailBox.
        /// </summary>
        private static string m_sDefaultStoreId = string.Empty;
        private static string m_sDefaultDomain = string.Empty;
        /// <summary>
        /// User id for the mailbox and server being processed. It is taken from the mailbox entry,
        /// or from the server login when the entry is empty.
        /// </summary>
        private static string m_sWorkSiteUserId = "";
        /// <summary>
        /// Filing cache wrapper, recreated by each Invoke. The marking-request helpers call it
        /// directly, so they rely on Invoke having created and initialized it first.
        /// </summary>
        protected static IEFSWrapper m_oWCSDB { get; set; } = null;
        /// <summary>
        /// Re-entrancy guard for Invoke. Because it is static, it covers every instance.
        /// </summary>
        private static bool IsProcessing { get; set; } = false;
        /// <summary>
        /// Server manager fetched by Invoke. Its AllServers list supplies both the mailbox lookup
        /// and the server loop.
        /// </summary>
        public IWServerMgr m_serverMgr;
        private FILER_TYPE _eFilerType = FILER_TYPE.MAPPED_FOLDER;
        /// <summary>
        /// Chooses between a full pass over every mapped folder (true) and a pass over dirty
        /// folders only (false).
        /// </summary>
        internal bool ProcessAllFolders { get; set; }
        /// <summary>
        /// Shared-mailbox helper used to acquire and release mailboxes and to report processing
        /// time during long loops.
        /// </summary>
        private static IMailboxHelper _oSMBHelper = CMailboxHelper.GetInstance();
        private static IMailboxList _oMailboxList = MailboxList.GetInstance();
        /// <summary>
        /// True while the current mailbox is the user's default store. It is set per mailbox in
        /// Invoke and read by folder opening, mailbox acquisition and ProcessMessages.
        /// </summary>
        private static bool _PrimaryMailBox = true;
        /// <summary>
        /// Returns true only when every mailbox was acquired and every server pass reported
        /// success. It returns false at once if a call is still running, and also on any setup
        /// failure. The argument is kept in _eFilerType and decides which mailboxes
        /// GetListOfMailBoxes returns.
        /// </summary>
        public virtual bool Invoke(FILER_TYPE eFilerType = FILER_TYPE.MAPPED_FOLDER)
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            bool bAbortProcessing = false;
            // A second call while one is running returns false without touching any state.
            if (IsProcessing)
            {
                return false;
            }

            // The flag is cleared after the try block, so an exception caught below still releases
            // it for the next cycle.
            IsProcessing = true;
            _eFilerType = eFilerType;
            try
            {
                // Nothing is attempted once Outlook has signalled shutdown. The same check is
                // repeated inside both loops, so a long cycle stops between mailboxes and between
                // servers.
                if (!Scheduler.Instance.IsOutlookShutdownEventRaised())
                {
                    if (!EstablishOutlookSession())
                    {
                        Log.Warn("Failed to create Outlook session");
                    }
                    else
                    {
                        // The wrapper is stored in the static field because the static
                        // marking-request helpers (GetMarkingRequests, StoreMarkingRequest,
                        // ProcessDeleteRequest and others) call it without a parameter.
                        m_oWCSDB = ObjectsCreator.CreateEFSWrapper();
                        if (m_oWCSDB == null)
                        {
                            Log.Warn("Failed to create filing cache");
                        }
                        else
                        {
                            // Initialize will validate our eFilings install.
                            if (!m_oWCSDB.Initialize())
                            {
                                Log.Warn("Failed to initialize filing cache");
                            }
                            else
                            {
                                // Nothing below runs without a server manager, because the server
                                // list and the mailbox list both come from it.
                                m_serverMgr = ObjectsCreator.GetServerManager();

                                if (m_serverMgr == null)
                                {
                                    Log.Error("Could not get server manager instance");
                                }
                                else
                                {
                                    // This seems minimal friction
                                    MAPISession.ClearCachedOnlineMapiSession();

                                    // Runs the history cleanup before this cycle's folders consult
                                    // MappedFoldersHistory through ShouldProcessFolderOnline or
                                    // write to it.
                                    MappedFoldersHistory.Cleanup();

                                    bool bSuccess = false;

                                    IWWeldaVoServers oListOfServers =
                                        m_serverMgr.AllServers as IWWeldaVoServers;
                                    // Keys are store entry ids and values are user ids, as the
                                    // loop below uses them.
                                    var listMailBoxes = _oMailboxList.GetListOfMailBoxes(_eFilerType, oListOfServers);
                                    // bSuccess starts true here, and each failed mailbox
                                    // acquisition or server pass ANDs it down. A cycle with no
                                    // mailboxes therefore reports success.
                                    bSuccess = true;



                                    IMappedFolderConnector mapConnector = MappedFolderConnector.GetInstance();
                                    // Loads mapped folders for all servers and mailboxes before
                                    // the loops, which then ask the same connector for each server
                                    // and store.
                                    mapConnector.ReadAllMappedFolders(oListOfServers, listMailBoxes, _oMailboxList, m_sDefaultStoreId);

                                    // Each mailbox is handled against every server in turn.
                                    foreach (KeyValuePair<string, string> entry in listMailBoxes)
                                    {
                                        if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                                        {
                                            break;
                                        }
                                        // string.Compare returns 0 only when the key equals
                                        // m_sDefaultStoreId, so only the default store counts as
                                        // primary. Example: with default store id "A", mailbox "A"
                                        // sets true and mailbox "B" sets false.
                                        _PrimaryMailBox = (string.Compare(m_sDefaultStoreId, entry.Key) == 0 ? true : false);
                                        // Only the full pass acquires the whole mailbox here; the
                                        // dirty pass acquires a store for each folder inside
                                        // ProcessDirtyFolders. A mailbox that cannot be acquired
                                        // fails the cycle, but the loop goes on to the next one.
                                        if (ProcessAllFolders)
                                        {
                                            if (!TryToAcquireMailboxUsingMessage(entry.Key))
                                            {
                                                bSuccess = false;
                                                continue;
                                            }
                                        }

                                        // Reset for each mailbox; the server loop may replace an
                                        // empty value with the server's login id.
                                        m_sWorkSiteUserId = entry.Value;

                                        // Servers are visited in the order the server list
                                        // enumerates them.
                                        foreach (IWWeldaVoServer oWServer in oListOfServers)
                                        {
                                            if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                                            {
                                                break;
                                            }
                                            // Offline servers are skipped without changing
                                            // bSuccess.
                                            if (IWEnumConnectionMode.eOnline == oWServer.IsConnected)
                                            {
                                                // An empty user id in the mailbox entry falls back
                                                // to the login of the current server, so the same
                                                // mailbox can use different ids on different
                                                // servers.
                                                if (string.IsNullOrEmpty(entry.Value))
                                                {
                                                    m_sWorkSiteUserId = oWServer.LoginUserID;
                                                }

                                                // This shouldn't happen, but there were a surprising number of instances where this step failed.
                                                if (string.IsNullOrEmpty(m_sWorkSiteUserId))
                                                {
                                                    Log.Warn(String.Format("WorkSite user is empty for server {0}", oWServer.Display_name));
                                                    continue;
                                                }

                                                // Process all mapped filing folders
                                                IWFilingFolder[] mappedFolders = null;
                                                // Only one of these is filled, depending on
                                                // ProcessAllFolders.
                                                IWObjects mappedFoldersToProcess = null;
                                                List<DirtyFolder> dirtyFolders = null;
                                                if (ProcessAllFolders)
                                                {
                                                    // Full pass: every mapped folder the connector holds
                                                    // for this server display name and store.
                                                    mappedFolders = mapConnector.GetMappedFolderListsForStore(oWServer.Display_name, entry.Key);
                                                }
                                                else
                                                {
                                                    // Dirty pass: the connector returns the mapped
                                                    // folders for this user on this server and, through
                                                    // dirtyFolders, the folders flagged as changed.
                                                    mappedFoldersToProcess = mapConnector.GetMappedFoldersForDirtyFolders(oWServer, m_sWorkSiteUserId, out dirtyFolders);

                                                    // With a null list, dirtyFolders?.Count is null and
                                                    // null <= 0 is false, so the loop does not continue
                                                    // here. The null list then reaches
                                                    // ProcessDirtyFolders, which returns true for it.
                                                    if (dirtyFolders?.Count <= 0)
                                                    {
                                                        Log.Info("No dirty folders found for server: " + oWServer.RestHostUrl);
                                                        continue;
                                                    }
                                                }

                                                // A null mappedFoldersToProcess does not match this
                                                // branch and falls through to ProcessDirtyFolders as
                                                // well.
                                                if (!ProcessAllFolders && mappedFoldersToProcess != null && mappedFoldersToProcess.Count <= 0)
                                                {
                                                    Log.Info("No mapped folders found for server: " + oWServer.RestHostUrl);
                                                }
                                                else if (ProcessAllFolders)
                                                {
                                                    // A full pass covers every mapped folder, so the
                                                    // pending dirty-folder set is emptied first instead
                                                    // of being worked through separately.
                                                    DirtyFolders.Instance.Clear();
                                                    bSuccess &= ProcessAllMappedFolders(oWServer, mappedFolders, out bAbortProcessing);
                                                }
                                                else
                                                {
                                                    // Any server whose dirty pass fails turns the cycle
                                                    // result false, but later servers are still
                                                    // processed.
                                                    bSuccess &= ProcessDirtyFolders(oWServer, mappedFoldersToProcess, dirtyFolders, out bAbortProcessing);
                                                }
                                            }
                                        }

                                        // Releases the mailbox acquired above. It is skipped when
                                        // the setting is off, because acquiring then does nothing.
                                        if (ProcessAllFolders && ConfigFileReader.ProcessOtherMailboxLinkedFolders)
                                        {
                                            TryToReleaseMailbox();
                                        }
                                    }

                                    // Reached only after the setup chain succeeded; any earlier
                                    // failure leaves bSucceeded false.
                                    bSucceeded = bSuccess;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception ends the whole cycle with false, and only its text is logged.
                Log.Error(exc.ToString());
            }
            finally
            {
                // The online MAPI session opened for second-pass fetches is cleared here as well
                // as at the start, so it does not outlast the cycle whether the cycle ends
                // normally or by exception.
                MAPISession.ClearCachedOnlineMapiSession();
            }
            IsProcessing = false;
            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// Passes straight through to the mailbox list, which collects stores queued by
        /// TryToAcquireMailboxUsingMessage.
        /// </summary>
        public bool IsAnyStoreNeedsToReProcess(bool bDirtyFolder)
        {
            return _oMailboxList.IsAnyStoreNeedsToReProcess(bDirtyFolder);
        }

        protected static bool TryToReleaseMailbox()
        {
            // Starts true, so an exception thrown by the release is logged and reported as
            // success.
            bool bAcquired = true;
            try
            {
                bAcquired = _oSMBHelper.ReleaseSharedMailbox();
            }
            catch(Exception exc)
            {
                Log.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            return bAcquired;
        }

        /// <summary>
        /// Returns true when the setting that enables other-mailbox processing is off, since no
        /// acquisition is tried then. An exception thrown before the assignment also leaves the
        /// result true.
        /// </summary>
        protected static bool TryToAcquireMailboxUsingMessage(string sStoreID, bool bProcessDirtyFolders = false)
        {
            bool bAcquired = true;
            Log.TraceEnter();
            try
            {
                if (ConfigFileReader.ProcessOtherMailboxLinkedFolders)
                {
                    bAcquired = _oSMBHelper.AcquireUsingMessage(sStoreID, bProcessDirtyFolders, _PrimaryMailBox);
                }
                // A store that could not be acquired, and that the helper reports as processed
                // recently, is queued for reprocessing under the job kind given by
                // bProcessDirtyFolders.
                if (!bAcquired && _oSMBHelper.IsThisProcessedRecently())
                {
                    _oMailboxList.AddToReprocess(bProcessDirtyFolders, sStoreID);
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();
            return bAcquired;
        }

        /// <summary>
        /// Turns the dirty-folder list into matching mapped filing folders and processes them one
        /// at a time, each with its own store acquisition and release. With a null or empty list
        /// the result is true; when nothing could be acquired or processed it is false.
        /// </summary>
        protected static bool ProcessDirtyFolders(IWWeldaVoServer server, IWObjects mappedFolders, List<DirtyFolder> dirtyFolders, out bool bAbortProcessing)
        {
            Log.TraceEnter();
            bool bSuccess = true;
            bAbortProcessing = false;

            try
            {
                if (dirtyFolders != null && dirtyFolders.Count > 0)
                {
                    // When there are dirty folders, the result starts as false and becomes true
                    // only when at least one folder was processed and every processed folder
                    // succeeded.
                    bSuccess = false;
                    bool bAnyFolderFailed = false;

                    DirtyFolder[] dirtyFolderArray = new DirtyFolder[dirtyFolders.Count];
                    dirtyFolders.CopyTo(dirtyFolderArray);

                    //Convert Dirty folders to filing foldrs 
                    IWFilingFolder[] dirtyFilingFolders = ConvertDirtyFoldersToFilingFolders(dirtyFolders.ToArray(), mappedFolders);

                    // Dirty folders with no mapped match produce nothing, so an empty conversion
                    // leaves the result false.
                    if (dirtyFilingFolders != null && dirtyFilingFolders.Length > 0)
                    {
                        //Process dirty folders to filing folders 
                        foreach (IWFilingFolder oFilingFolder in dirtyFilingFolders)
                        {
                            // Each folder acquires its own store, flagged as a dirty-folder job,
                            // so folders from different mailboxes can share one list. A folder
                            // whose store cannot be acquired is skipped and neither sets nor
                            // clears the result.
                            if (TryToAcquireMailboxUsingMessage(oFilingFolder.store_entryid, true))
                            {
                                List<IWFilingFolder> listTmp = new List<IWFilingFolder>();
                                listTmp.Add(oFilingFolder);
                                // bSuccess holds the latest folder's result, and bAnyFolderFailed
                                // keeps any earlier failure so the AND after the loop can apply
                                // it.
                                bSuccess = ProcessMappedFolders(server, listTmp.ToArray(), true, out bAbortProcessing);
                                bAnyFolderFailed |= !bSuccess;
                                // The release runs before the abort check, so breaking out of the
                                // loop does not leave the mailbox held.
                                TryToReleaseMailbox();
                                if (bAbortProcessing)
                                {
                                    break;
                                }
                            }
                        }
                        bSuccess &= !bAnyFolderFailed;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Fatal(exc.ToString());
            }

            Log.TraceExit();
            return bSuccess;
        }

        /// <summary>
        /// Returns every mapped folder whose Outlook folder entry id and work folder id both match
        /// the dirty folder, ignoring case. The result can hold several folders, and is an empty
        /// list, never null, when either input is null or nothing matches.
        /// </summary>
        protected static List<IWFilingFolder> GetFilingFoldersForDirtyFolder(IWObjects mappedFolders, DirtyFolder dirtyFolder)
        {
            Log.TraceEnter();
            List<IWFilingFolder> foundFolders = new List<IWFilingFolder>();
            if (mappedFolders != null && dirtyFolder != null)
            {
                foreach (object o in mappedFolders)
                {
                    if (o is IWFilingFolder && string.Compare(((IWFilingFolder)o).folder_entryid, dirtyFolder.FolderEntryId, StringComparison.InvariantCultureIgnoreCase) == 0 &&
                        string.Compare(((IWFilingFolder)o).folder_id, dirtyFolder.WorkFolderId, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        IWFilingFolder workSiteMappedFolder = o as IWFilingFolder;
                        // The matched folder object is changed in place: it is given the mailbox
                        // owner, and the dirty folder is stored on it so that ProcessMappedFolder
                        // can remove that entry from DirtyFolders afterwards.
                        workSiteMappedFolder.mailbox_owner = dirtyFolder.MailboxOwner;
                        workSiteMappedFolder.dirtyFolderObject = (object)dirtyFolder;
                        foundFolders.Add(workSiteMappedFolder);
                        Log.Debug(string.Format("Dirty folder match found for DB: {0} SID: {1}", workSiteMappedFolder.Database, workSiteMappedFolder.sid));
                    }
                }
            }

            Log.TraceExit();
            return foundFolders;
        }

        /// <summary>
        /// Logs on to MAPI and makes sure the default store and its entry id are known. Success
        /// requires only a non-empty default store id.
        /// </summary>
        private bool EstablishOutlookSession()
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            try
            {
                if (Scheduler.Instance.MAPILogon())
                {
                    try
                    {
                        // The default store is fetched once and kept on the Scheduler. A failure
                        // is swallowed and handled by the null check that follows.
                        if (Scheduler.Instance.m_MXDefaultStore == null)
                        {
                            Scheduler.Instance.m_MXDefaultStore = Scheduler.Instance.m_MXSession.DefaultStore;
                        }
                    }
                    catch 
                    {
                    }

                    if (Scheduler.Instance.m_MXDefaultStore == null)
                    {
                        Log.Warn("Could not get default store");
                    }
                    else
                    {
                        // Sort of a standard getter, but we don't set a property so that we can retry every cycle if we somehow fail (eg COM exception gets
                        // thrown).
                        try 
                        { 
                            if (string.IsNullOrEmpty(m_sDefaultStoreId)) 
                            {
                                m_sDefaultStoreId = Scheduler.Instance.m_MXDefaultStore.EntryId;
                            }
                            if (string.IsNullOrEmpty(m_sDefaultDomain))
                            {
                                m_sDefaultDomain = WCSCommonUtils.GetDefaultDomain(Scheduler.Instance.m_MXDefaultStore.OwnerSmtpAddress);
                            }
                        }
                        catch 
                        { 
                        }

                        // Only the store id decides success; an empty default domain does not fail
                        // the cycle and is tried again on the next one.
                        if (String.IsNullOrEmpty(m_sDefaultStoreId))
                        {
                            Log.Warn("StoreId is empty");
                        }
                        else
                        {
                            bSucceeded = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                bSucceeded = false;
                Log.Error(exc.ToString());
            }
            Log.TraceExit();
            return bSucceeded;
        }


        /// <summary>
        /// Processes a full list of mapped folders for one server and records the server as last
        /// processed when the pass ran to the end. It returns false for a missing server, a missing
        /// REST client, an empty list, an exception or an abort.
        /// </summary>
        protected static bool ProcessAllMappedFolders(IWWeldaVoServer oServer, IWFilingFolder[] mappedFolders, out bool bAbortProcessing)
        {
            Log.TraceEnter();
            bool bSuccess = false;
            bAbortProcessing = false;

            try
            {
                if (oServer == null)
                {
                    Log.Debug("Invalid parameter: server");
                    return bSuccess;
                }

                // Without a REST client the server is skipped with false before any folder is
                // touched.
                IiClientV2 restClient = oServer?.RestService;
                if (restClient == null)
                {
                    Log.Debug("ReST service is null");
                    return bSuccess;
                }

                if (mappedFolders == null || mappedFolders.Length == 0)
                {
                    Log.Debug("_mappedFolders is empty");
                    return bSuccess;
                }

                // false marks this as a full pass, so no dirty-folder entries are removed
                // afterwards.
                bSuccess = ProcessMappedFolders(oServer, mappedFolders, false, out bAbortProcessing);
                Log.Debug(string.Format("End ProcessAllMappedFolders '{0}'; time: {1:G}", oServer.Display_name, DateTime.Now));

                // The server is recorded only for a pass that was neither aborted nor interrupted
                // by shutdown. SetProcessedServer writes it in the form
                // IsServerLastProcessedInlast24Hours reads back.
                if (!Scheduler.Instance.IsOutlookShutdownEventRaised() && bAbortProcessing == false)
                {
                    SetProcessedServer(oServer.Display_name);
                }
            }
            catch (Exception exc)
            {
                Log.Fatal(exc.ToString());
                bSuccess = false;
            }
            Log.TraceExit();

            // An abort turns the result false even when ProcessMappedFolders returned true.
            bSuccess &= !(bAbortProcessing);
            return bSuccess;
        }

        /// <summary>
        /// True when the folder reports any online content (a count other than 0). A null folder or
        /// an exception gives false.
        /// </summary>
        protected static bool HasContentOnline(IMAPIExFolder oFolder)
        {
            bool bHasContent = false;
            try
            {
                if (oFolder != null)
                {
                    bHasContent = oFolder.ContentCountFromOnline != 0;
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            return bHasContent;
        }

        private static void LogSkippedFilingFolder(IWFilingFolder oFilingFolder)
        {
            // Just log stuff, return false, skip this folder

            if (oFilingFolder == null)
            {
                Log.Debug("FilingFolder is null");
                return;
            }

            if (!oFilingFolder.enabled)
            {
                Log.Debug("FilingFolder is not enabled: " + oFilingFolder.folder_name);
            }
        }

        /// <summary>
        /// Processes folders with the default MAPI session and, when it is in cached mode, retries
        /// the deferred folders through the online session. A null array fails, but an empty array
        /// succeeds, so a store with no mapped folders does not fail the cycle.
        /// </summary>
        protected static bool ProcessMappedFolders(IWWeldaVoServer oServer, IWFilingFolder[] oFilingFolders, bool bIsDirtyFolderJob, out bool bAbortProcessing)
        {
            bool bSuccess = false;
            bAbortProcessing = false;
            Log.TraceEnter();
            try
            {
                if (oFilingFolders == null)
                {
                    return bSuccess;
                }

                if (oFilingFolders.Length == 0)
                {
                    bSuccess = true;
                    return bSuccess;
                }

                if (oServer == null || oFilingFolders.Length == 0)
                {
                    return bSuccess;
                }

                IMAPIExSession xMapiSession = Scheduler.Instance.m_MXSession;

                if (xMapiSession != null)
                {
                    // The default connection's cached-mode setting decides whether folders with
                    // online-only content are deferred in the first pass.
                    bool bIsCachedMode = Scheduler.Instance.IsDefaultMapiConnectionUsingCachedExchangeMode;
                    bSuccess = ProcessMappedFoldersUsingMAPISession(xMapiSession, oFilingFolders, oServer, bIsCachedMode, bIsDirtyFolderJob, out List<IWFilingFolder> listToProcessOnline, out bAbortProcessing);

                    // Only when we are using primary MAPI connection, we purposefully
                    // choose to process folders first and then re-attempt folders
                    // that require online exchange fetch, the second time around.
                    // The cache would've magically refreshed by that time.
                    if (!bAbortProcessing && bIsCachedMode && listToProcessOnline != null && listToProcessOnline.Count > 0 
                            && !Scheduler.Instance.IsOutlookShutdownEventRaised())
                    {
                        // Note that we are using MAPISession's exchange-online connection & session.
                        IMAPIExSession xMapiSessionOnline = MAPISession.GetOnlineMapiExSession();
                        // The second pass runs over only the deferred folders with bIsCachedMode
                        // false, so none is deferred again and each gets its history recorded. Its
                        // abort flag replaces the first pass's, which was false to get here.
                        if (xMapiSessionOnline != null)
                        {
                            bSuccess &= ProcessMappedFoldersUsingMAPISession(
                                xMapiSessionOnline, listToProcessOnline.ToArray(), oServer, false, 
                                bIsDirtyFolderJob, out List<IWFilingFolder> _ /* ignored */, 
                                out bAbortProcessing);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            return bSuccess;
        }

        /// <summary>
        /// We intentionally check for online contents, because this flow uses
        /// primary mapi session. So the only chance of success for items to be online
        /// is from a previous cycle whose attempt with the backup connection session
        /// succeeded, at which point the internal cache state would have changed,
        /// leading to changed state (but not attribute) for this folder.
        /// 
        /// Thus, without this question, we would've otherwise never detected that
        /// the cache has changed and we're doing work that would fail unnecessarily
        /// by relying on the cached state.
        /// </summary>
        protected static bool ShouldProcessFolderOnline(IMAPIExFolder oMapiFolder)
        {
            // A null folder gives false from HasContentOnline, so the short-circuit keeps the
            // history lookup from running for it.
            return HasContentOnline(oMapiFolder) && 
                    !MappedFoldersHistory.WasProcessedOnlineToday(oMapiFolder?.EntryId);
        }

        /// <summary>
        /// Example: the first pass with cached mode true gives false; the online pass with false,
        /// while the default connection is cached, gives true.
        /// </summary>
        protected static bool ShouldRecordHistory(bool bIsCurrentModeCached)
        {
            // Only when log and current modes are cached, with attempt to file using online attempt in backup connection.
            // At any other time, we do not prospectively record that online-fetch is not needed, because the next condition
            // may not necessarily use cached mode and we don't want to be saving more cache from exchange online - for now.
            return !bIsCurrentModeCached && Scheduler.Instance.IsDefaultMapiConnectionUsingCachedExchangeMode;
        }

        /// <summary>
        /// Opens the MAPI folder for one filing folder and either files it now or adds it to
        /// listToProcessOnline for the online pass. A deferred, disabled or null folder returns
        /// false, as does a call with a null session, server or list.
        /// </summary>
        protected static bool ProcessSingleMappedFolderUsingMAPISession(IMAPIExSession oMapiSession, IWFilingFolder filingFolder,
                                                IWWeldaVoServer oServer, bool bIsCachedMode, bool bIsDirtyFolderJob, List<IWFilingFolder> listToProcessOnline, out bool bAbortProcessing)
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            bAbortProcessing = false;
            try
            {
                if (oMapiSession != null && oServer != null && listToProcessOnline != null)
                {
                    if (filingFolder != null && filingFolder.enabled)
                    {
                        // SafeGetMapiFolder is given the static _PrimaryMailBox that Invoke set
                        // for the current mailbox.
                        IMAPIExFolder oMapiFolder = oMapiSession.SafeGetMapiFolder(filingFolder, _PrimaryMailBox);
                        if (oMapiFolder != null)
                        {
                            // A deferred folder is only added to the list and bSucceeded stays
                            // false for it, so the first pass reports false whenever any folder
                            // was deferred. ProcessMappedFolders ANDs that result with the online
                            // pass.
                            if (bIsCachedMode && ShouldProcessFolderOnline(oMapiFolder))
                            {
                                listToProcessOnline.Add(filingFolder);
                            }
                            else
                            {
                                bSucceeded = ProcessMappedFolder(oServer, filingFolder, oMapiFolder, bIsDirtyFolderJob, out bAbortProcessing);
                                // The condition holds only during the online pass from
                                // ProcessMappedFolders. The entry id recorded there is what
                                // WasProcessedOnlineToday later consults when deciding whether to
                                // defer this folder again.
                                if (!bIsCachedMode && ShouldRecordHistory(bIsCachedMode))
                                {
                                    MappedFoldersHistory.SetLastProcessTimeUsingExchangeOnline(oMapiFolder.EntryId);
                                }
                            }
                            // The folder is detached after both branches; an exception in
                            // processing skips this detach.
                            oMapiFolder.SafeDetach();
                        }
                    }
                    else
                    {
                        LogSkippedFilingFolder(filingFolder);
                    }
                }
                else
                {
                    Log.Error("ProcessSingleMappedFolderUsingMAPISession - Expected objects are null");
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            bSucceeded &= !bAbortProcessing;
            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// Runs ProcessSingleMappedFolderUsingMAPISession over every folder and ANDs the results.
        /// Deferred folders come back through the always-created listToProcessOnline. Empty or null
        /// input returns false with an empty list.
        /// </summary>
        protected static bool ProcessMappedFoldersUsingMAPISession(
            IMAPIExSession oMapiSession, IWFilingFolder[] oFilingFolders,
            IWWeldaVoServer oServer, bool bIsCachedMode, bool bIsDirtyFolderJob,
            out List<IWFilingFolder> listToProcessOnline, out bool bAbortProcessing)
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            bAbortProcessing = false;
            listToProcessOnline = new List<IWFilingFolder>();
            try
            {
                if (oMapiSession != null && oFilingFolders != null && oServer != null && oFilingFolders.Length > 0)
                {
                    // Deadline set 30 minutes after the loop starts. Once it has passed,
                    // AddProcessingTime is called before every remaining folder, because the
                    // deadline is not moved. Example: a folder reached at minute 31 triggers the
                    // call, and so does each folder after it.
                    DateTime dtSharedProcessingTime = DateTime.Now.AddMinutes(30);
                    bSucceeded = true;

                    foreach (IWFilingFolder oFilingFolder in oFilingFolders)
                    {
                        // Shutdown is the only reason this loop stops early.
                        if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                        {
                            bAbortProcessing = true;
                            break;
                        }

                        if (DateTime.Compare(DateTime.Now, dtSharedProcessingTime) >= 0)
                        {
                            _oSMBHelper.AddProcessingTime();
                        }

                        // Each call overwrites bAbortProcessing, so after the loop it reflects the
                        // shutdown check or the last folder processed, not earlier folders.
                        bSucceeded &= ProcessSingleMappedFolderUsingMAPISession(
                                        oMapiSession, oFilingFolder, oServer,
                                        bIsCachedMode, bIsDirtyFolderJob, listToProcessOnline, out bAbortProcessing);
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            bSucceeded &= !bAbortProcessing;
            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// Returns the Outlook folder's full path, or an empty string when the folder is null or
        /// reading the path throws.
        /// </summary>
        protected string GetFullFolderPath(IWFilingFolder filingFolder, Interop.MIVONOR.MAPIExFolder mxOutlookFolder)
        {
            Log.TraceEnter();
            try
            {
                if (mxOutlookFolder != null)
                {
                    Log.Debug("Outlook folder with entry id: " + filingFolder.folder_entryid);
                    Log.Debug("getting FullFolderPath: " + mxOutlookFolder.FullFolderPath);
                    Log.TraceExit();
                    return mxOutlookFolder.FullFolderPath;
                }
            }
            catch (Exception exc)
            {
                Log.Fatal(exc.ToString());
            }
            Log.TraceExit();
            return "";
        }

        private static void LogCollectionDetails(IMAPICollection<Interop.MIVONOR.IMAPIExMessage> collection, string sCollectionType)
        {
            // A null collection is logged as "null" rather than as a count.
            sCollectionType = sCollectionType ?? "unspecified";
            string sCollectionCountToLog = (collection != null) ? collection.Count.ToString() + " items" : "null";
            Log.Debug($"{sCollectionCountToLog} items returned for collection {sCollectionType}");
        }

        /// <summary>
        /// Collects the matches of each dirty folder in order; a dirty folder with no mapped match
        /// adds nothing. An exception ends the scan, and the matches gathered so far are still
        /// returned.
        /// </summary>
        protected static IWFilingFolder[] ConvertDirtyFoldersToFilingFolders(DirtyFolder[] dirtyFolders,  IWObjects mappedFolders)
        {
            Log.TraceEnter();
            List<IWFilingFolder> workSiteFilingFolders = new List<IWFilingFolder>();

            try
            {
                if (dirtyFolders != null && dirtyFolders.Length > 0)
                {
                    foreach (var dirtyFolder in dirtyFolders)
                    {
                        var foundFolders = GetFilingFoldersForDirtyFolder(mappedFolders, dirtyFolder);
                        if (foundFolders != null)
                        {
                            workSiteFilingFolders.AddRange(foundFolders);
                        }
                        else
                        {
                            Log.Warn(String.Format("Failed to get filing folder for: {0}", dirtyFolder.FolderName));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();
            return workSiteFilingFolders.ToArray();
        }

        /// <summary>
        /// Builds filing requests only for concrete MAPIExMessage items that have an entry id.
        /// Entry ids in the do-not-process list, which ProcessUnmarkedItems fills with messages
        /// that still have marking requests, are skipped so those messages are not filed again in
        /// the same cycle.
        /// </summary>
        protected static List<WCSFilingRequest> ConvertToFilingRequestsAndFilter(IMAPICollection<Interop.MIVONOR.IMAPIExMessage> messages, List<string> listDoNotProcessEntryIds)
        {
            List<WCSFilingRequest> filingRequests = new List<WCSFilingRequest>();

            try
            {
                if (messages != null && messages.Count > 0)
                {

                    foreach (Interop.MIVONOR.IMAPIExMessage oMapiMessage in messages)
                    {
                        if (oMapiMessage != null && !string.IsNullOrEmpty(oMapiMessage.EntryId) &&
                            oMapiMessage is Interop.MIVONOR.MAPIExMessage oMx)
                        {
                            if (listDoNotProcessEntryIds.Contains(oMapiMessage.EntryId) == false)
                            {
                                filingRequests.Add(new WCSFilingRequest(oMx));
                            }
                            else
                            {
                                Log.Debug("Message " + oMapiMessage.Subject + " skipped" +
                                          " = EntryId " + oMapiMessage.EntryId + " is in DoNotProcessList");
                            }
                        }
                        else
                        {
                            Log.Debug("Message skipped - Message or EntryId is null or empty");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }

            Log.Debug("Filtered filing candidates count = " + filingRequests.Count);

            return filingRequests;
        }

        /// <summary>
        /// Marks a whole batch as errors, with a reason taken from the manager's work folder and
        /// the last HTTP status. It returns false for a null manager or an empty list.
        /// </summary>
        protected static bool MarkEmailsAsError(IFilingProcessManager oFilingManager, List<WCSFilingRequest> listFilingRequests)
        {
            var bSucceeded = false;

            if (oFilingManager != null && listFilingRequests != null && listFilingRequests.Count > 0)
            {
                IWFolder oWorkFolder = oFilingManager.WorkData.WorkFolder;
                // Rights are checked before the status code. Example: a null work folder with
                // status 404 gives InsufficientRights, not FolderNotFound.
                bool bIsInsufficientRights = (oWorkFolder == null || !oWorkFolder.HasSufficientRights());
                int nHttpStatusCode = oFilingManager.WorkData.LastHttpStatusCode;
                ErrorReasons errorReason = GetErrorReason(nHttpStatusCode, bIsInsufficientRights);
                bSucceeded = MarkEmailsAsError(listFilingRequests, errorReason, nHttpStatusCode);
            }

            return bSucceeded;
        }

        /// <summary>
        /// Returns false for an empty or null list, or when shutdown stops the loop. A null request
        /// or message is logged and does not change the result. Any message that cannot be marked
        /// turns the result false.
        /// </summary>
        protected static bool MarkEmailsAsError(List<WCSFilingRequest> listFilingRequests, ErrorReasons errorReason, int nHttpStatusCode)
        {
            Log.TraceEnter();

            bool bSucceeded = true;
            try
            {
                if (listFilingRequests != null && listFilingRequests.Count > 0)
                {
                    // The error text is built once for the batch, since every message in it shares
                    // the same reason and status.
                    var errorMessage = GetErrorMessage(errorReason, nHttpStatusCode);

                    foreach (WCSFilingRequest oFilingRequest in listFilingRequests)
                    {
                        if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                        {
                            bSucceeded = false;
                            break;
                        }

                        if (oFilingRequest?.MXMessage != null)
                        {
                            bSucceeded &= MarkEmailAsError(oFilingRequest.MXMessage, errorReason, errorMessage);
                        }
                        else
                        {
                            Log.Error("FilingRequest or MapiMessage is null");
                        }
                    }
                }
                else
                {
                    bSucceeded = false;
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }

            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// A folder files as private when any of its other properties contains the text
        /// profile-shareaccess=private. A null folder or property list gives false.
        /// </summary>
        protected static bool IsFileAsPrivate(IWFilingFolder oFilingFolder)
        {
            bool bIsPrivate = false;
            if (oFilingFolder != null)
            {
                IWStrings otherProperties = oFilingFolder.other_properties;
                if (otherProperties != null)
                {
                    for (int i = 0; i < otherProperties.Count; i++)
                    {
                        if (otherProperties.ItemByIndex(i).Contains("profile-shareaccess=private"))
                        {
                            bIsPrivate = true;
                            break;
                        }
                    }
                }
            }
            return bIsPrivate;
        }

        /// <summary>
        /// Runs the two message retrievers for one folder under a single FilingProcessManager and
        /// ANDs their results. An abort, from shutdown, a pre-filing Abort or a retriever, stops
        /// the loop and turns the result false.
        /// </summary>
        protected static bool ProcessMappedFolderMessages(IWWeldaVoServer oServer, IWFilingFolder oFilingFolder, IMAPIExFolder oMapiFolder, List<string> listDoNotProcessEntryIds, out bool bAbortProcessing)
        {
            Log.TraceEnter();
            bAbortProcessing = false;

            bool bSuccess = true;
            try
            {
                // A new manager for each folder, so the filing quota and the lazily fetched work
                // folder belong to this folder alone.
                IFilingProcessManager oFilingManager = FilingProcessManager.GetInstance(oServer, oFilingFolder);
                bool bDeleteAfterFiling = IsDeleteAfterFiling(oFilingFolder);

                // Unfiled items are handled before items flagged for retry. Both share the
                // manager's quota, so the retry set gets only what the first set leaves.
                IMappedFolderMessageRetriever[] collections = {
                    new UnFiledItemsMessageRetriever(oMapiFolder, oFilingFolder, bDeleteAfterFiling),
                    new RetryFilingItemsRetriever(oMapiFolder)
                };

                foreach (IMappedFolderMessageRetriever oFetcher in collections)
                {
                    Log.Info("Start processing " + oFetcher.CollectionType + " for MapiFolder " + oMapiFolder.SafeGetName());

                    // PreFilingMode makes no REST call; it turns to Abort only after an earlier
                    // work-folder fetch recorded a network-error status.
                    if (bAbortProcessing || Scheduler.Instance.IsOutlookShutdownEventRaised() || oFilingManager.PreFilingMode == FilingProcessManager.FilingModeEnum.Abort)
                    {
                        bAbortProcessing = true;
                        break;
                    }

                    if (oFilingManager.RemainingQuota > 0)
                    {
                        // The retriever is disposed as soon as its loop ends.
                        using (oFetcher)
                        {
                            bSuccess &= ProcessMessages(oFilingManager, oFetcher, listDoNotProcessEntryIds, out bAbortProcessing);
                        }

                    }
                    else
                    {
                        Log.Info("Message processing quota reached, discontinuing processing");
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            bSuccess &= !(bAbortProcessing);
            Log.TraceExit();
            return bSuccess;
        }

        /// <summary>
        /// Pulls batches from one retriever and files them or marks them as error according to the
        /// manager's mode. It stops on abort, when the retriever has no more items, when the quota
        /// is used up, or after 1000 batches.
        /// </summary>
        protected static bool ProcessMessages(IFilingProcessManager oFilingManager, IMappedFolderMessageRetriever oRetriever, List<string> listDoNotProcessEntryIds, out bool bAbortProcessing)
        {
            Log.TraceEnter();
            bAbortProcessing = false;

            bool bSuccess = true;
            int nIteration = 0;
            try
            {
                do
                {
                    if (bAbortProcessing || Scheduler.Instance.IsOutlookShutdownEventRaised() || oFilingManager.PreFilingMode == FilingProcessManager.FilingModeEnum.Abort)
                    {
                        bAbortProcessing = true;
                        break;
                    }

                    // Asks for at most the remaining quota. Example: with a quota of 50, a first
                    // batch that files 20 leaves 30 after DecrementCounter, and the next batch is
                    // requested with 30.
                    var collection = oRetriever.GetNextSet(oFilingManager.RemainingQuota);

                    LogCollectionDetails(collection, oRetriever.CollectionType);

                    // Convert to filing objects
                    List<WCSFilingRequest> filingRequests = ConvertToFilingRequestsAndFilter(collection, listDoNotProcessEntryIds);

                    if (filingRequests != null && filingRequests.Count > 0)
                    {
                        // Reading FilingMode here is what first fetches the work folder, and only
                        // when there is something to file. An Abort result stops this folder.
                        if (oFilingManager.FilingMode == FilingProcessManager.FilingModeEnum.Abort)
                        {
                            bAbortProcessing = true;
                            break;
                        }
                        switch (oFilingManager.FilingMode)
                        {
                            case FilingProcessManager.FilingModeEnum.MarkAsErrorMode:
                                // Mark-as-error is applied only in the primary mailbox; elsewhere
                                // the messages are left as they are. Marked messages do not count
                                // against the quota.
                                if (_PrimaryMailBox)
                                {
                                    MarkEmailsAsError(oFilingManager, filingRequests);
                                }
                                break;
                            case FilingProcessManager.FilingModeEnum.FilingMode:
                                bSuccess &= FileEmails(oFilingManager, filingRequests, out bAbortProcessing, out int nFiledEmailCount);

                                if (nFiledEmailCount > 0)
                                {
                                    // Only filed messages reduce the quota.
                                    oFilingManager.DecrementCounter(nFiledEmailCount);
                                }
                                break;
                        }
                    }
                    else
                    {
                        Log.Debug("No items to process");
                    }
                    // Detach all MAPI messages so we don't run into OOM
                    collection.DetachMessages();
                    // Counts every batch, including empty ones.
                    nIteration++;
                    // There is a possibility that an exception / a filter prevents
                    // items from moving out of the Drafts folder - causing this loop
                    // to be "infinite". Use this defense against that possibility.
                    if (nIteration >= HARD_LIMIT_MAX_ITERATIONS)
                    {
                        // Hitting the limit fails the folder even when each batch succeeded.
                        bSuccess = false;
                        break;
                    }

                } while (oRetriever.HasMoreItems
                            && oFilingManager.RemainingQuota > 0
                            && nIteration < HARD_LIMIT_MAX_ITERATIONS);
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            bSuccess &= !(bAbortProcessing);
            Log.TraceExit();
            return bSuccess;
        }

        /// <summary>
        /// Handles one enabled filing folder: it applies pending marking requests, then files the
        /// folder's messages, then removes the dirty-folder entry if this is a dirty job. It
        /// returns false when a required input is missing, the folder is disabled, or processing
        /// aborts.
        /// </summary>
        protected static bool ProcessMappedFolder(IWWeldaVoServer oServer, IWFilingFolder oFilingFolder, IMAPIExFolder oMapiFolder, bool bIsDirtyFolder, out bool bAbortProcessing)
        {
            bool bSuccess = false;
            bAbortProcessing = false;

            Log.TraceEnter();
            try
            {
                if (oServer != null && oFilingFolder != null && oMapiFolder != null && oFilingFolder.enabled)
                {
                    Log.Info("Processing filing folder with EntryID: " + oFilingFolder.folder_entryid);

                    string sOutlookFolderPath = oMapiFolder.SafeGetFullFolderPath();
                    if (sOutlookFolderPath != null)
                    {
                        Log.Info("Processing Outlook folder " + sOutlookFolderPath);
                    }

                    Log.Info("Begin Processing Unmarked Items for: " + oFilingFolder.folder_name);

                    // Need to pull list of non-processed items
                    List<string> DoNotProcessList;
                    // Pending marking requests run first and produce the list of entry ids that
                    // the message pass must skip.
                    bSuccess = ProcessUnmarkedItems(oMapiFolder.Session, oFilingFolder, oServer.Display_name, out DoNotProcessList, out bAbortProcessing);
                    if (bAbortProcessing == false)
                    {
                        // bSuccess is overwritten here, so when the message pass runs, the
                        // folder's result is that pass's result alone.
                        bSuccess = ProcessMappedFolderMessages(oServer, oFilingFolder, oMapiFolder, DoNotProcessList, out bAbortProcessing);
                    }
                    // The dirty entry is removed whether or not processing succeeded, including
                    // after an abort.
                    if (bIsDirtyFolder)
                    {
                        DirtyFolder df = oFilingFolder.dirtyFolderObject as DirtyFolder;
                        if (df != null)
                        {
                            DirtyFolders.Instance.Remove(df);
                        }
                    }

                }
                else
                {
                    LogConditionsNotMet(oServer, oFilingFolder, oMapiFolder);
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();

            bSuccess &= !(bAbortProcessing);
            return bSuccess;
        }

        /// <summary>
        /// Stores the value as "Server:" plus the name, then "#LstSync:" plus
        /// DateTime.Now.ToString() in the current culture. A registry failure is only logged.
        /// </summary>
        protected static void SetProcessedServer(string OServer)
        {
            try
            {
                RegistryOptions.LastProcessedServer = "Server:" + OServer +
                                                        "#LstSync:" + DateTime.Now.ToString();
            }
            catch (Exception exc)
            {
                Log.Warn("Exception while setting Processed Server: " + exc.Message);
                return;
            }
        }

        //
        // Helper routines
        //
        protected bool IsServerLastProcessedInlast24Hours(IWWeldaVoServer oServer)
        {
            // Returns true when the registry value is empty or cannot be parsed, when it names
            // this server without a LstSync part, or when it names this server with a sync time
            // less than 24 hours ago. It returns false for another server, or for this server
            // synced 24 or more hours ago. Example: this server synced 30 hours ago gives false.
            bool bRet = true;
            try
            {
                int Indexstart = 0;
                string DateTimeString = string.Empty;
                string stringServer = RegistryOptions.LastProcessedServer;

                if (!string.IsNullOrEmpty(stringServer))
                {
                    Indexstart = stringServer.IndexOf("Server:", StringComparison.OrdinalIgnoreCase);
                    // Example: for "Server:Alpha#LstSync:..." Indexstart is 0 and stopIndex is 12,
                    // so the substring from index 7 with length 5 yields Alpha.
                    int stopIndex = stringServer.IndexOf("#", StringComparison.OrdinalIgnoreCase);

                    //Server
                    string strLast24Server = stringServer.Substring(Indexstart + 7, (stopIndex - 7));

                    if (strLast24Server.Equals(oServer.Display_name))
                        bRet = false;

                    //Last sync date
                    if (!bRet)
                    {
                        Indexstart = stringServer.IndexOf("LstSync:", StringComparison.OrdinalIgnoreCase);

                        // A LstSync marker at position 0 or missing counts as no date, and the
                        // result stays true.
                        if (Indexstart > 0)
                        {
                            DateTimeString = stringServer.Substring(Indexstart + 8, (stringServer.Length - (Indexstart + 8)));
                        }
                        else
                        {
                            bRet = true;
                        }
                    }

                    if (!bRet)
                    {
                        // DateTime.Parse uses the current culture, matching the ToString that
                        // SetProcessedServer used to write the value.
                        DateTime lastSet = DateTime.Parse(DateTimeString);
                        if ((DateTime.Now - lastSet).TotalHours >= 24)
                        {
                            bRet = false;
                        }
                        else
                        {
                            bRet = true;
                        }
                    }

                    // A different stored server ends as false, whatever the date steps set.
                    if (!strLast24Server.Equals(oServer.Display_name))
                        bRet = false;
                }
            }
            catch (Exception ex)
            {
                // Any parse failure, including a value without the expected markers, yields true.
                Log.Warn("Exception while reading InboxFilerSearchCriteria: " + ex.Message);
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Returns false only when the MAPI folder is found and reports online content above zero.
        /// A missing folder or any exception leaves it true.
        /// </summary>
        public bool IsCacheMode(IWFilingFolder filingFolder)
        {
            bool bCacheMode = true;

            bool isLoggingNotRequired = true;
            try
            {
                MAPIExFolder mapiMessageStoreFolder = null;
                try
                {
                    mapiMessageStoreFolder = Scheduler.Instance.GetMapiFolder(filingFolder, ref isLoggingNotRequired);
                }
                catch (Exception fnfCatch)
                {
                    Log.Warn("GetMapiFolder didn't find folder object" + fnfCatch.ToString());

                }
                if (mapiMessageStoreFolder != null && mapiMessageStoreFolder.ContentCountFromOnline > 0)
                {
                    bCacheMode = false;
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, "IsCacheMode");
            }
            return bCacheMode;
        }

        /// <summary>
        /// Logs each failed condition of ProcessMappedFolder on its own line, so several problems
        /// show up together.
        /// </summary>
        private static void LogConditionsNotMet(
            IWWeldaVoServer oServer, IWFilingFolder oFilingFolder, IMAPIExFolder oMapiFolder)
        {
            if (oServer == null)
            {
                Log.Error("Server is null");
            }

            if (oFilingFolder == null)
            {
                Log.Error("FilingFolder is null");
            }

            if (oFilingFolder != null && !oFilingFolder.enabled)
            {
                Log.Error("FilingFolder is not enabled for processing");
            }

            if (oMapiFolder == null)
            {
                Log.Error("MapiFolder is null");
            }
        }

        /// <summary>
        /// Logs each failed condition of ProcessUnmarkedItems. It returns after a null folder
        /// because the later checks read the folder's fields.
        /// </summary>
        private static void LogConditionsNotMet(
            IMAPIExSession oMAPISession, IWFilingFolder filingFolder, string sServerDisplayName)
        {
            if (oMAPISession == null)
            {
                Log.Error("MAPIExFolder is null");
            }

            if (string.IsNullOrEmpty(sServerDisplayName))
            {
                Log.Error("Server display name is null or empty");
            }

            if (filingFolder == null)
            {
                Log.Error("FilingFolder is null");
                return;
            }

            if (string.IsNullOrEmpty(filingFolder.store_entryid))
            {
                Log.Error("filingFolder.store_entryid is null or empty");
            }

            if (string.IsNullOrEmpty(filingFolder.folder_entryid))
            {
                Log.Error("filingFolder.folder_entryid is null or empty");
            }
        }

        /// <summary>
        /// Queries the filing cache with the given search values. The result is null when the query
        /// throws, or whatever the cache set on the out list.
        /// </summary>
        protected static List<Hashtable> GetMarkingRequests(Hashtable htSearchParams)
        {
                List<Hashtable> oMarkingRequests = null;
            try
            {
                m_oWCSDB.GetMarkingRequests(htSearchParams, out oMarkingRequests);
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Error, exc, "GetMarkingRequests. " + exc.ToString());
            }
            return oMarkingRequests;
        }

        /// <summary>
        /// Matches requests by store, Outlook folder, server name and database. A null folder gives
        /// an empty list, and a failed cache query can give null.
        /// </summary>
        protected static List<Hashtable> GetMarkingRequests(IWFilingFolder filingFolder, string sServerDisplayName)
        {
            Log.TraceEnter();
            List<Hashtable> oMarkingRequests = new List<Hashtable>();

            try
            {
                if (filingFolder != null)
                {
                    Hashtable htSearchParams = new Hashtable
                    {
                        { "StoreEntryId", filingFolder.store_entryid },
                        { "FolderEntryId", filingFolder.folder_entryid},
                        { "WorkServerName", sServerDisplayName },
                        { "WorkDatabaseName", filingFolder.Database }
                    };

                    oMarkingRequests = GetMarkingRequests(htSearchParams);
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Error, exc, "GetMarkingRequests. " + exc.ToString());
            }

            if (oMarkingRequests == null || 0 >= oMarkingRequests.Count)
            {
                Log.Debug("MarkingRequests is null or Count is zero");
            }

            Log.TraceExit();
            return oMarkingRequests;
        }

        /// <summary>
        /// Deletes the message for a marking request. On success nothing is written here, because
        /// ProcessMarkingRequest deletes the request row afterwards.
        /// </summary>
        protected static bool ProcessDeleteRequest(Interop.MIVONOR.MAPIExMessage mxMessage, IMarkingRequest oMarkingRequest)
        {
            Log.TraceEnter();
            Log.Debug("Deleting: " + mxMessage.SafeGetSubject());

            bool bSucceeded = false;
            try
            {
                if (mxMessage != null && oMarkingRequest != null)
                {
                    bSucceeded = mxMessage.SafeDelete();
                    if (!bSucceeded)
                    {
                        // A failed delete is handled according to the request's status. A filed
                        // request is flagged for deletion. A request already flagged for deletion
                        // only has its retry count bumped, which keeps it in the store so it is
                        // retried until RetryCount is exceeded.
                        if ((int)RequestStatus.ToBeDeleted != oMarkingRequest.Status)
                        {
                            // The row now moves to ToBeDeleted, so a later cycle reaches it
                            // through the ToBeDeleted case of ProcessMarkingRequest.
                            List<long> lstMessageIds = new List<long> { oMarkingRequest.RequestId };
                            m_oWCSDB.MarkItemsToDelete(lstMessageIds);
                        }
                        else
                        {
                            // If I didn't mark items to be deleted, then I'll lose it forever since this item will no longer appear as an unprocessed item.
                            m_oWCSDB.UpdateRetryCount(new List<long> { oMarkingRequest.RequestId });
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// Replays the filed state stored in a marking request onto the message. The filed info is
        /// rebuilt from the request, the message class is set from it with no location, and then
        /// MarkEmailAsFiled writes the folder moniker and filed info. Database and folder_id must
        /// be set because the moniker is built from them.
        /// </summary>
        protected static bool ProcessMarkAsFiledRequest(IMarkingRequest oMarkingRequest, Interop.MIVONOR.MAPIExMessage mxMessage, IWFilingFolder filingFolder)
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            try
            {
                if (oMarkingRequest != null && mxMessage != null && filingFolder != null 
                    && !string.IsNullOrEmpty(filingFolder.Database) && !string.IsNullOrEmpty(filingFolder.folder_id))
                {
                    ItemFiledInfo oFiledInfo = oMarkingRequest.ToItemFiledInfo();
                    if (oFiledInfo != null)
                    {
                        BackgroundFilingThread.SetMessageClass2(mxMessage, /* location */ null, oFiledInfo);
                        bSucceeded = MarkEmailAsFiled(mxMessage, filingFolder.ToFolderMoniker(), oFiledInfo, filingFolder);
                        if (!bSucceeded)
                        {
                            Log.Warn($"Failed to mark as Filed: {mxMessage?.Subject}");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// Requests over the retry limit are left untouched and return false. A filed request with
        /// DeleteAfterFiling succeeds only when both marking and deleting succeed, and any other
        /// status gives false. Only on success is the request row deleted from the cache, so failed
        /// requests stay to be tried on a later cycle.
        /// </summary>
        protected static bool ProcessMarkingRequest(IMarkingRequest oMarkingRequest, Interop.MIVONOR.MAPIExMessage mxMessage,
                                        IWFilingFolder filingFolder)
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            try
            {
                if (oMarkingRequest != null && filingFolder != null && mxMessage != null && !IsRetryCountExceeded(oMarkingRequest))
                {
                    switch (oMarkingRequest.Status)
                    {
                        case (int)RequestStatus.ToBeMarkedAsFiled:
                            bSucceeded = ProcessMarkAsFiledRequest(oMarkingRequest, mxMessage, filingFolder);
                            if (bSucceeded && oMarkingRequest.DeleteAfterFiling)
                            {
                                bSucceeded = ProcessDeleteRequest(mxMessage, oMarkingRequest);
                            }
                            break;
                        case (int)RequestStatus.ToBeDeleted:
                            bSucceeded = ProcessDeleteRequest(mxMessage, oMarkingRequest);
                            break;
                    }

                    if (bSucceeded)
                    {
                        m_oWCSDB.DeleteMarkingRequests(new List<long> { oMarkingRequest.RequestId });
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// True only when the count is strictly greater than the configured limit. Example: with a
        /// limit of 3, a request with 3 retries is still processed and one with 4 is not. A null
        /// request gives false.
        /// </summary>
        protected static bool IsRetryCountExceeded(IMarkingRequest oMarkingRequest)
        {
            return (null != oMarkingRequest ? oMarkingRequest.RetryCount > ConfigFileReader.RetryCount : false);
        }

        /// <summary>
        /// Parses one cached row and applies it to its message. The message's entry id is added to
        /// DoNotProcessList in every parsed case, including over-limit ones, so the upload pass
        /// leaves it alone. It returns false when parsing fails, the message cannot be opened,
        /// processing fails or the limit is exceeded.
        /// </summary>
        protected static bool ProcessHashTableEntry(Hashtable htMarkingRequest, IMAPIExSession oMapiSession,
                            IWFilingFolder filingFolder, List<string> DoNotProcessList)
        {
            bool bSucceeded = false;

            try
            {
                if (htMarkingRequest != null && oMapiSession != null && filingFolder != null 
                    && DoNotProcessList != null
                    && MarkingRequest.TryParse(htMarkingRequest, out IMarkingRequest oMarkingRequest)
                    && !string.IsNullOrEmpty(oMarkingRequest.MessageEntryId))
                {
                    if (!IsRetryCountExceeded(oMarkingRequest))
                    {
                        // The message is opened in the filing folder's store. A message that no
                        // longer opens still has its retry count raised below.
                        if (oMapiSession.SafeOpenMessage(oMarkingRequest.MessageEntryId, filingFolder.store_entryid) is Interop.MIVONOR.MAPIExMessage mxMessage)
                        {
                            if (ProcessMarkingRequest(oMarkingRequest, mxMessage, filingFolder))
                            {
                                bSucceeded = true;
                            }

                            mxMessage.SafeDetach();
                        }
                        // The retry count is raised after every attempt, so a request that keeps
                        // failing eventually passes the limit and is only skipped.
                        m_oWCSDB.UpdateRetryCount(new List<long> { oMarkingRequest.RequestId });
                    }

                    DoNotProcessList.Add(oMarkingRequest.MessageEntryId);
                    Log.Debug($"ProcessUnmarkedItems: Added to DoNotProcessList" +
                            $" retry exceeded EntryId: {oMarkingRequest.MessageEntryId}" +
                            $" Retries: {oMarkingRequest.RetryCount}");
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            return bSucceeded;
        }

        /// <summary>
        /// An empty or null list gives false. A failing entry turns the result false, but later
        /// entries are still tried. Shutdown stops the loop with an abort.
        /// </summary>
        protected static bool ProcessMarkingRequests(IMAPIExSession oMAPISession, IWFilingFolder filingFolder,
                        List<string> DoNotProcessList, List<Hashtable> MarkingRequests, out bool bAbortProcessing)
        {
            Log.TraceEnter();
            bool bSuccess = true;
            bAbortProcessing = false;
            try
            {
                if (MarkingRequests != null && MarkingRequests.Count > 0)
                {
                    foreach (Hashtable htMarkingRequest in MarkingRequests)
                    {
                        if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                        {
                            Log.Debug("ProcessUnmarkedItems: Outlook shutdown raised");
                            bAbortProcessing = true;
                            break;
                        }
                        bSuccess &= ProcessHashTableEntry(htMarkingRequest, oMAPISession, filingFolder, DoNotProcessList);
                    }
                }
                else
                {
                    bSuccess = false;
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            bSuccess &= !(bAbortProcessing);
            Log.TraceExit();
            return bSuccess;
        }

        /// <summary>
        /// DoNotProcessList is always a new list, even when the inputs are invalid, so the caller
        /// can pass it on without a null check. The result is false when there are no marking
        /// requests; ProcessMappedFolder replaces it when the message pass runs.
        /// </summary>
        protected static bool ProcessUnmarkedItems(IMAPIExSession oMAPISession, IWFilingFolder filingFolder,
                                                    string sServerDisplayName,
                                                    out List<string> DoNotProcessList, out bool bAbortProcessing)
        {
            bool bSuccess = false;
            bAbortProcessing = false;

            Log.TraceEnter();
            DoNotProcessList = new List<string>();

            try
            {
                if (oMAPISession == null || filingFolder == null || string.IsNullOrEmpty(sServerDisplayName)
                                            || string.IsNullOrEmpty(filingFolder.store_entryid)
                                            || string.IsNullOrEmpty(filingFolder.folder_entryid))
                {
                    LogConditionsNotMet(oMAPISession, filingFolder, sServerDisplayName);
                }
                else
                {
                    List<Hashtable> MarkingRequests = GetMarkingRequests(filingFolder, sServerDisplayName);
                    if (MarkingRequests != null && MarkingRequests.Count > 0)
                    {
                        bSuccess = ProcessMarkingRequests(oMAPISession, filingFolder, DoNotProcessList, MarkingRequests, out bAbortProcessing);
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();

            bSuccess &= !(bAbortProcessing);
            return bSuccess;
        }

        /// <summary>
        /// Classification of a failed upload used by HandleUploadError; only XRateLimitError makes
        /// TryFileEmail try again.
        /// </summary>
        public enum UploadErrorTypeEnum
        {
            XRateLimitError = 0,
            NetworkError = 1,
            UploadFailure = 2,
            UnknownError = 3

        };

        /// <summary>
        /// The checks run in order. A 429 is XRateLimitError even when an error code is set; a code
        /// that is neither 429 nor a network error but carries an error code is UploadFailure; a
        /// null result or an empty error code is UnknownError.
        /// </summary>
        protected static UploadErrorTypeEnum GetUploadErrorType(WCSFilingResult oFilingResult)
        {
            if (oFilingResult != null)
            {
                int nLastReturnCode = oFilingResult.LastReturnCode;

                if (429 == nLastReturnCode)
                {
                    return UploadErrorTypeEnum.XRateLimitError;
                }

                if (HttpStatusCodes.IsNetworkError(nLastReturnCode))
                {
                    return UploadErrorTypeEnum.NetworkError;
                }

                if (!string.IsNullOrEmpty(oFilingResult.ErrorCode))
                {
                    return UploadErrorTypeEnum.UploadFailure;
                }
            }

            return UploadErrorTypeEnum.UnknownError;
        }

        private static void ThreadSleep(int nMs)
        {
            Thread.Sleep(nMs);
        }

        /// <summary>
        /// Reacts to a failed upload by its type. It sets bIsXRateLimitError only for a 429 and
        /// marks the message as error only for an upload failure. Exceptions are logged and leave
        /// the flag as already set.
        /// </summary>
        protected static void HandleUploadError(WCSFilingRequest oFilingRequest, out bool bIsXRateLimitError)
        {
            bIsXRateLimitError = false;

            try
            {
                WCSFilingResult oFilingResult = (oFilingRequest != null) ? oFilingRequest.FilingResult : null;
                if (oFilingResult != null)
                {
                    Log.Debug("LastReturnCode = " + oFilingResult.LastReturnCode);

                    switch (GetUploadErrorType(oFilingResult))
                    {
                        case UploadErrorTypeEnum.XRateLimitError:
                            bIsXRateLimitError = true;
                            if (oFilingResult.XRateLimit > 0)
                            {
                                Log.Info("Sleeping Mapped Folders for " + oFilingResult.XRateLimit + " seconds.");
                                // XRateLimit is in seconds; a value of 30 becomes a 30000 ms sleep
                                // that blocks this thread, and with it the whole cycle.
                                ThreadSleep(oFilingResult.XRateLimit * 1000);
                            }

                            break;

                        case UploadErrorTypeEnum.NetworkError:
                            Log.Info("Network Error detected, skipping message processing");
                            break;

                        case UploadErrorTypeEnum.UnknownError:
                            Log.Info("FilingResult is null, Unknown error detected, skipping message processing");
                            break;

                        case UploadErrorTypeEnum.UploadFailure:
                            Log.Debug("Upload error detected, marking message as Error");
                            // Only an upload failure marks the message as error. Network and
                            // unknown errors leave the message unchanged.
                            MarkEmailAsError(oFilingRequest.MXMessage, oFilingRequest.FilingResult);
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
        }


        /// <summary>
        /// Uploads one message and, on success, stores and applies its filed state. Rate-limited
        /// attempts are repeated after the server's wait, up to 20 in a row; other failures are not
        /// retried. It returns true only when the upload reported the message as filed.
        /// </summary>
        protected static bool TryFileEmail(IFilingProcessManager oFilingManager, WCSFilingRequest oFilingRequest, out bool bAbortProcessing)
        {
            bool bSucceeded = false;
            int nIterationCount = 0;

            bAbortProcessing = false;
            try
            {
                bool bIsXRateLimitError;
                do
                {
                    bIsXRateLimitError = false;
                    if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                    {
                        bAbortProcessing = true;
                        break;
                    }

                    // Reading WorkData again reuses the folder and path already fetched, so
                    // repeated attempts make no new REST calls for them.
                    if (TryUploadEmail(oFilingManager.FilingFolder, oFilingRequest, oFilingManager.WorkData.WorkFolder, oFilingManager.WorkData.WorkFolderPath))
                    {
                        // Success
                        DoUploadPostProcessing(oFilingRequest.MXMessage, oFilingRequest.FilingResult, 
                            oFilingManager.FilingFolder, oFilingManager.WorkData.WorkFolder.ID, oFilingManager.WorkData.WorkFolderPath);
                        bSucceeded = true;
                    }
                    else
                    {
                        // mark message with filing status of error.
                        HandleUploadError(oFilingRequest, out bIsXRateLimitError);
                        if (bIsXRateLimitError == true)
                        {
                            nIterationCount++;
                        }
                    }
                    // The last status code, or 0 when there is no result, is published on the
                    // Scheduler after every attempt.
                    Scheduler.Instance.LastReturnCode = oFilingRequest.FilingResult?.LastReturnCode ?? 0;
                } while (bIsXRateLimitError == true && nIterationCount < MAX_XRATE_ITERATION_COUNT);

                // Twenty rate-limited attempts in a row abort the rest of the batch. Example: with
                // a 30-second wait each time, that is 20 waits, 600 seconds in total, before the
                // abort.
                if (bIsXRateLimitError == true && nIterationCount >= MAX_XRATE_ITERATION_COUNT)
                {
                    bAbortProcessing = true;
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            return bSucceeded;
        }

        /// <summary>
        /// Null or empty paths and paths that already start with a backslash are returned as they
        /// are; any other path gets two leading backslashes. Example: "Db\Folder" becomes
        /// "\\Db\Folder".
        /// </summary>
        protected static string AddPathPrefix(string sFolderPath)
        {
            if (string.IsNullOrEmpty(sFolderPath) || sFolderPath.StartsWith(@"\"))
            {
                return sFolderPath;
            }

            return @"\\" + sFolderPath;
        }

        /// <summary>
        /// True only for the delete filing option; a null folder gives false.
        /// </summary>
        protected static bool IsDeleteAfterFiling(IWFilingFolder oFilingFolder)
        {
            return oFilingFolder != null && oFilingFolder.filing_option == FilingOption.FILING_OPTION_DELETE;
        }

        /// <summary>
        /// The stored request is flagged for deletion before the message is deleted, so if the
        /// delete fails the ToBeDeleted request lets ProcessMarkingRequest try again on a later
        /// cycle. A request id of -1 means no request was stored, and then only the delete is
        /// attempted.
        /// </summary>
        protected static bool TryDeleteMessage(Interop.MIVONOR.MAPIExMessage oMessage, int nRequestId)
        {
            if (-1 != nRequestId && oMessage != null)
            {
                var lstMessageIds = new List<long> { nRequestId };
                m_oWCSDB.MarkItemsToDelete(lstMessageIds);
            }
            return oMessage.SafeDelete();
        }

        /// <summary>
        /// After a successful upload, records a marking request, marks the message as filed,
        /// deletes it if the folder asks for that, and removes the request once all of this is
        /// done. Any input that is null or empty skips all of it.
        /// </summary>
        protected static void DoUploadPostProcessing(Interop.MIVONOR.MAPIExMessage mxMessage, WCSFilingResult oFilingResult, IWFilingFolder oFilingFolder, string sWorkFolderMoniker, string sWorkFolderPath)
        {
            try
            {
                if (mxMessage != null && oFilingResult != null && oFilingFolder != null 
                        && !string.IsNullOrEmpty(sWorkFolderMoniker) && !string.IsNullOrEmpty(sWorkFolderPath))
                {
                    Log.Info($"Successfully Filed: {mxMessage.SafeGetSubject()}, {sWorkFolderMoniker}, DocNum: {oFilingResult.FiledInfo?.DocumentId ?? "null"}, Private: {IsFileAsPrivate(oFilingFolder)}");

                    //check "Also delete email from mailbox after filing" is enabled or not.
                    bool bDeleteAfterFiling = IsDeleteAfterFiling(oFilingFolder);

                    // The request is stored before the message is touched, so if marking or
                    // deleting fails the cache still holds what must be applied and
                    // ProcessUnmarkedItems can replay it.
                    int nRequestId = StoreMarkingRequest(mxMessage.EntryId, oFilingFolder, oFilingResult.FiledInfo, bDeleteAfterFiling, RequestStatus.ToBeMarkedAsFiled, sWorkFolderPath);
                    if (-1 == nRequestId)
                    {
                        Log.Error("Failed to create marking request in WCS Db");
                    }

                    if (oFilingResult.FiledInfo != null)
                    {
                        // The filed info gets the same path prefix that StoreMarkingRequest
                        // applied to the stored row, so the message and the row agree.
                        oFilingResult.FiledInfo.FilingFolder = AddPathPrefix(oFilingResult.FiledInfo.FilingFolder);
                    }

                    bool bMarked = MarkEmailAsFiled(mxMessage, sWorkFolderMoniker, oFilingResult.FiledInfo, oFilingFolder);

                    if (bMarked)
                    {
                        bool bDeleted = false;
                        if (bDeleteAfterFiling)
                        {
                            // MarkingRequests has contains the pair (MessageEntryId, Status==ToBeMarkedAsFiled)
                            bDeleted = TryDeleteMessage(mxMessage, nRequestId);
                        }
                        // The row is removed only when all its work is done: marked and, if
                        // deletion is wanted, deleted. Example: a message that was marked but
                        // could not be deleted keeps its row, now flagged for deletion by
                        // TryDeleteMessage.
                        if (-1 != nRequestId && (!bDeleteAfterFiling || bDeleted))
                        {
                            m_oWCSDB.DeleteMarkingRequests(new List<long> { nRequestId });
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
        }

        /// <summary>
        /// Configures a BackgroundFilingThread for this work folder and request, then runs
        /// DoWork_WCS. Success is read from the request's FilingResult right after, and a missing
        /// result counts as failure.
        /// </summary>
        protected static bool TryUploadEmail(IWFilingFolder filingFolder, WCSFilingRequest oFilingRequest, IWFolder oWorkFolder, string sWorkFolderPath)
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            try
            {
                if (oFilingRequest?.MXMessage != null && oWorkFolder != null && filingFolder != null && !string.IsNullOrEmpty(sWorkFolderPath))
                {
                    BackgroundFilingThread oFilingThread = BackgroundFilingThread.CreateInstance();

                    if (oFilingThread != null)
                    {
                        bool bIsFileAsPrivate = IsFileAsPrivate(filingFolder);
                        oFilingThread.AddLocation(oWorkFolder, sWorkFolderPath);
                        oFilingThread.m_bWCS = true;
                        oFilingThread.m_storeid = filingFolder.store_entryid;
                        oFilingThread.FileAsPrivate = bIsFileAsPrivate;
                        oFilingThread.WCSFilingRequest = oFilingRequest;
                        oFilingThread.FilingType = WSFilingTypes.ST_FILING_BG;
                        oFilingThread.DoWork_WCS();
                        bSucceeded = oFilingRequest.FilingResult?.IsFiled ?? false;
                    }
                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// Files each request in order and counts the ones filed. It returns true only when at
        /// least one was filed and nothing aborted. Example: 5 requests with none filed give false
        /// even without an abort.
        /// </summary>
        protected static bool FileEmails(IFilingProcessManager oFilingManager, List<WCSFilingRequest> filingRequests, out bool bAbortProcessing, out int nFiledEmailCount)
        {
            Log.TraceEnter();
            nFiledEmailCount = 0;

            if (filingRequests == null || filingRequests.Count == 0)
            {
                Log.Warn("MappedFolder.FileEmails The filingRequests list is either null or empty. Aborting processing.");
                bAbortProcessing = true;
                Log.TraceExit();
                return false;
            }

            bAbortProcessing = false;

            try
            {
                // Reading WorkFolder triggers the lazy REST fetch if FilingMode has not already
                // done it; a missing folder aborts the batch.
                if (oFilingManager.WorkData?.WorkFolder == null)
                {
                    Log.Error("MappedFolder.FileEmails Not able to access the WorkFolder - " + oFilingManager.FilingFolder?.folder_name + " WorkFolder ID:" + oFilingManager.FilingFolder?.folder_id);
                    bAbortProcessing = true;
                    Log.TraceExit();
                    return false;
                }

                foreach (WCSFilingRequest oFilingRequest in filingRequests)
                {
                    if (bAbortProcessing || Scheduler.Instance.IsOutlookShutdownEventRaised() || oFilingManager.FilingMode == FilingProcessManager.FilingModeEnum.Abort)
                    {
                        bAbortProcessing = true;
                        break;
                    }

                    // The abort flag from each attempt is checked at the top of the next
                    // iteration, so a rate-limit abort stops the remaining requests.
                    if (TryFileEmail(oFilingManager, oFilingRequest, out bAbortProcessing))
                    {
                        nFiledEmailCount = nFiledEmailCount + 1;
                    }

                }
            }
            catch (Exception exc)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit();
            return ((nFiledEmailCount > 0) ? !bAbortProcessing : false);
        }

        /// <summary>
        /// Writes the filed state onto the message. The work folder moniker goes into a custom
        /// property and the retry flag is cleared before MarkAsFiledHandler applies the filed info.
        /// Null inputs give false.
        /// </summary>
        protected static bool MarkEmailAsFiled(Interop.MIVONOR.MAPIExMessage mxMessage, string sLocationMoniker, ItemFiledInfo oItemFiledInfo, IWFilingFolder filingFolder)
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            try
            {
                if (mxMessage != null && oItemFiledInfo != null && filingFolder != null)
                {
                    var workSiteFolderMoniker = WCSCommonUtils.GetClassicFolderMoniker(filingFolder.Database, filingFolder.folder_id);
                    // This is to not include the message - even if the Outlook folder is Drafts - in
                    // the next time filing is requested.
                    mxMessage.SetCustomProp("FilingFolderID", Interop.MIVONOR.PropertySetId.AppFiling, workSiteFolderMoniker);
                    mxMessage.ClearRetryFilingMappedFolderProperty();

                    bSucceeded = MarkAsFiledHandler.MarkMessageAsFiled(mxMessage, oItemFiledInfo, sLocationMoniker);
                    Log.Info($"Marked as Filed: {mxMessage.Subject}");
                }
            }
            catch (Exception exc)
            {
                Log.Fatal(exc.ToString());
                bSucceeded = false;
            }
            Log.TraceExit();
            return bSucceeded;
        }

        /// <summary>
        /// Gives the status text shown on an error-marked message. Reasons other than missing
        /// rights or a missing folder use the passed message text as is.
        /// </summary>
        protected static string GetFilingStatus(ErrorReasons nErrorReason, string sErrorMessage)
        {
            string sFilingStatus = string.Empty;

            switch (nErrorReason)
            {
                case ErrorReasons.InsufficientRights:
                    sFilingStatus = "Insufficient Permission";
                    break;

                case ErrorReasons.FolderNotFound:
                    sFilingStatus = "Folder Not Found";
                    break;

                default:
                case ErrorReasons.Unknown:
                    sFilingStatus = sErrorMessage;
                    break;
            }
            return sFilingStatus;
        }

        /// <summary>
        /// Builds the error text for batch marking. Unknown and any other reason carry the status
        /// code. Example: 500 gives "Status Code: 500".
        /// </summary>
        protected static string GetErrorMessage(ErrorReasons errorReason, int nHttpStatusCode)
        {
            switch (errorReason)
            {
                case ErrorReasons.FolderNotFound:
                    return "No record found";

                case ErrorReasons.InsufficientRights:
                    return "Insufficient Rights";

                default:
                case ErrorReasons.Unknown:
                    return "Status Code: " + nHttpStatusCode;
            }
        }

        /// <summary>
        /// Missing rights win over the status code; only a 404 with sufficient rights is
        /// FolderNotFound.
        /// </summary>
        protected static ErrorReasons GetErrorReason(int nHttpStatusCode, bool bHasInsufficientPermission)
        {
            if (bHasInsufficientPermission)
            {
                return ErrorReasons.InsufficientRights;
            }

            if (404 == nHttpStatusCode)
            {
                return ErrorReasons.FolderNotFound;
            }

            return ErrorReasons.Unknown;
        }

        /// <summary>
        /// The checks run in order. Example: 404 or NRC_NO_RECORD gives FolderNotFound; 401, 403 or
        /// NRC_ACCESS_DENIED gives InsufficientRights; anything else is Unknown.
        /// </summary>
        protected static ErrorReasons GetErrorReason(int nLastReturnCode, string sErrorCode)
        {
            if (404 == nLastReturnCode || "NRC_NO_RECORD" == sErrorCode)
            {
                return ErrorReasons.FolderNotFound;
            }

            if (403 == nLastReturnCode || 401 == nLastReturnCode
                || "NRC_ACCESS_DENIED" == sErrorCode)
            {
                return ErrorReasons.InsufficientRights;
            }

            return ErrorReasons.Unknown;
        }

        /// <summary>
        /// Uses the upload result's status code and error code to pick the reason, and its error
        /// message for the status text.
        /// </summary>
        protected static void MarkEmailAsError(Interop.MIVONOR.MAPIExMessage mxMessage, WCSFilingResult oFilingResult)
        {
            if (oFilingResult != null && mxMessage != null)
            {
                ErrorReasons errorReason = GetErrorReason(oFilingResult.LastReturnCode, oFilingResult.ErrorCode);
                MarkEmailAsError(mxMessage, errorReason, oFilingResult.ErrorMessage);
            }
        }

        /// <summary>
        /// The original class and icon are saved on the message before the error class replaces
        /// them, so its former state stays recorded on it. The status code and icon are set to -1
        /// with the error class, and the retry flag is cleared as MarkEmailAsFiled does. It returns
        /// false for a null message or when saving throws.
        /// </summary>
        protected static bool MarkEmailAsError(Interop.MIVONOR.MAPIExMessage mxMessage, ErrorReasons ErrorReason, string ErrorMessage)
        {
            Log.TraceEnter();
            bool bSucceeded = false;
            try
            {
                if (mxMessage != null)
                {
                    string sFilingStatus = GetFilingStatus(ErrorReason, ErrorMessage);

                    mxMessage.FilingOriginalClass = mxMessage.MessageClass;
                    mxMessage.FilingOriginalIcon = mxMessage.IconIndex;
                    mxMessage.FilingStatus = sFilingStatus;
                    mxMessage.FilingStatusCode = -1;
                    mxMessage.SetMessageClass("IPM.Note.WorkSite.Ems.Error");
                    mxMessage.IconIndex = -1;
                    mxMessage.ClearRetryFilingMappedFolderProperty();
                    mxMessage.SaveChanges();
                    bSucceeded = true;
                    WProdCloudLog.Info("Marked as Error", true);
                }
            }
            catch (Exception exc)
            {
                Log.PublishException(ExceptionType.Error, exc, exc.Message);
            }
            Log.TraceExit($"{bSucceeded}");
            return bSucceeded;
        }

        /// <summary>
        /// Adds a marking request row to the filing cache and returns its id. It returns -1 when
        /// any of the message, folder, filed info or folder fields (server name, store, Outlook
        /// folder, database, work folder id) is missing, or when the insert throws.
        /// </summary>
        protected static int StoreMarkingRequest(string sMessageEntryId, IWFilingFolder filingFolder, ItemFiledInfo oFiledInfo, bool bDeleteAfterFiling, RequestStatus requestStatus, string sFilingLocation)
        {
            Log.TraceEnter();
            int nRequestId = -1;

            try
            {
                if (!string.IsNullOrEmpty(sMessageEntryId) && filingFolder != null && oFiledInfo != null)
                {
                    if (!string.IsNullOrEmpty(filingFolder.Server?.Display_name)
                    && !string.IsNullOrEmpty(filingFolder.store_entryid)
                    && !string.IsNullOrEmpty(filingFolder.folder_entryid)
                    && !string.IsNullOrEmpty(filingFolder.Database)
                    && !string.IsNullOrEmpty(filingFolder.folder_id))
                    {
                        Hashtable htMarkingRequest = new Hashtable
                        {
                            { "StoreEntryId", filingFolder.store_entryid },
                            { "FolderEntryId", filingFolder.folder_entryid},
                            { "MessageEntryId", sMessageEntryId},
                            { "WorkServerName", filingFolder.Server.Display_name},
                            { "WorkDatabaseName", filingFolder.Database },
                            { "WorkFolderId", filingFolder.folder_id },
                            { "DocumentId", oFiledInfo.DocumentId},
                            { "FilingDate", oFiledInfo.FilingDate },
                            { "FilingLocation", sFilingLocation},
                            { "FilingFolder", AddPathPrefix(oFiledInfo.FilingFolder) },
                            { "FilingStatus", FilingStatus.Filed() },
                            { "FilingStatusCode", oFiledInfo.FilingStatusCode },
                            { "DeleteAfterFiling", (bDeleteAfterFiling ? 1 : 0)},
                            { "RequestStatus", requestStatus },
                        };
                        nRequestId = m_oWCSDB.AddMarkingRequest(htMarkingRequest);
                    }
                }
            }
            catch (Exception exc)
            {
                nRequestId = -1;
                Log.Fatal(exc.ToString());
            }
            Log.TraceExit();
            return nRequestId;
        }

        /// <summary>
        /// Per-folder filing state used by the processing helpers: the lazily fetched work folder,
        /// the filing mode and the remaining quota.
        /// </summary>
        public interface IFilingProcessManager
        {

            FilingProcessManager.IWWorkDataController WorkData { get; }

            IWFilingFolder FilingFolder { get; }

            void DecrementCounter(int nDecrementByValue);

            FilingProcessManager.FilingModeEnum FilingMode { get; }

            FilingProcessManager.FilingModeEnum PreFilingMode { get; }
            int RemainingQuota { get; }
        }

        /// <summary>
        /// Built once for each filing folder by GetInstance. It fetches the work folder lazily,
        /// decides the filing mode from what that fetch returned, and counts the quota down as
        /// messages are filed.
        /// </summary>
        public class FilingProcessManager : IFilingProcessManager
        {
            /// <summary>
            /// Fetches the work folder and its path at most once each, and keeps the HTTP status of
            /// the fetch for the filing-mode decision.
            /// </summary>
            public class WWorkDataController : IWWorkDataController
            {
                private IWFolder m_oWorkFolder;
                private readonly IWWeldaVoServer m_oServer;
                private readonly IWFilingFolder m_oFilingFolder;
                private string m_sWorkFolderPath;
                /// <summary>
                /// Set after the first attempt whether or not it succeeded, so a failed fetch is
                /// not repeated for this folder.
                /// </summary>
                private bool bCalledGetWorkFolder;
                private bool bCalledGetWorkFolderPath;

                /// <summary>
                /// 0 until a fetch is attempted. It also stays 0 when no request could be made (no
                /// folder agent, no database or an empty moniker), 200 after success, and the
                /// agent's code after a failed request.
                /// </summary>
                public int LastHttpStatusCode { get; private set; }

                public WWorkDataController(IWWeldaVoServer oServer, IWFilingFolder oFilingFolder)
                {
                    m_oServer = oServer;
                    m_oFilingFolder = oFilingFolder;
                }

                /// <summary>
                /// True once either getter has run, even if no REST request was actually made.
                /// </summary>
                public bool HttpCallExecuted
                {
                    get
                    {
                        return this.bCalledGetWorkFolder || bCalledGetWorkFolderPath;
                    }
                }

                public IWFolder WorkFolder
                {
                    get
                    {
                        // Example: a first read that fails with 404 leaves the folder null and the
                        // status 404, and later reads return null at once without another request.
                        if (m_oWorkFolder == null
                            && !bCalledGetWorkFolder)
                        {
                            if (TryGetWorkFolder(m_oServer, m_oFilingFolder, out IWFolder oTemp, out int nHttpStatusCode))
                            {
                                m_oWorkFolder = oTemp;
                            }
                            LastHttpStatusCode = ((m_oWorkFolder != null) ? 200 : nHttpStatusCode);
                            bCalledGetWorkFolder = true;
                        }
                        return m_oWorkFolder;
                    }
                }

                public string WorkFolderPath
                {
                    get
                    {
                        if (m_sWorkFolderPath == null
                            && !bCalledGetWorkFolderPath)
                        {
                            // This reads WorkFolder, so asking for the path first also fetches the
                            // folder. A null folder makes FullPath throw inside
                            // TryGetWorkFolderPath, which catches it and leaves the path null.
                            if (TryGetWorkFolderPath(this.WorkFolder, out string sTemp))
                            {
                                m_sWorkFolderPath = sTemp;
                            }

                            bCalledGetWorkFolderPath = true;
                        }
                        return m_sWorkFolderPath;
                    }
                }

                /// <summary>
                /// Returns the folder's full path with two leading backslashes added when missing.
                /// Example: "Db\Folder" becomes "\\Db\Folder", while "\\Db\Folder" is kept. An
                /// empty path or an exception gives false.
                /// </summary>
                protected static bool TryGetWorkFolderPath(IWFolder oWorkFolder, out string sFolderPath)
                {
                    sFolderPath = null;
                    try
                    {
                        // Used to be $"\\{oWorkFolder.FullPath}" and now appears to double up the slashes
                        // according to a test on 1.17.2024. Need to keep testing and monitoring.
                        sFolderPath = oWorkFolder.FullPath;
                        if (!string.IsNullOrEmpty(sFolderPath))
                        {
                            if (!sFolderPath.StartsWith(@"\\"))
                            {
                                sFolderPath = @"\\" + sFolderPath;
                            }
                            return true;
                        }

                    }
                    catch (Exception exc)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
                    }
                    return false;
                }
                /// <summary>
                /// Calls the REST folder agent for the folder's database and moniker. It returns
                /// true only when a folder came back; httpStatusCode is 200 then, the agent's last
                /// code on failure, and 0 when no call was made.
                /// </summary>
                protected static bool TryGetWorkFolder(IWWeldaVoServer oServer, IWFilingFolder oFilingFolder, out IWFolder oWorkFolder, out int httpStatusCode)
                {
                    Log.TraceEnter();
                    oWorkFolder = null;
                    httpStatusCode = 0;
                    try
                    {
                        IWRestFolderAgent oAgent = oServer?.RestAgency?.FolderAgent;
                        if (oAgent != null && oFilingFolder != null && !string.IsNullOrEmpty(oFilingFolder.Database))
                        {
                            var folderMoniker = oFilingFolder.ToFolderMoniker();
                            if (folderMoniker != null && !string.IsNullOrEmpty(folderMoniker))
                            {
                                oWorkFolder = oAgent.GetFolder(oFilingFolder.Database, folderMoniker);

                                httpStatusCode = (oWorkFolder == null ? oAgent.LastReturnCode : 200);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, exc, exc.Message);
                    }
                    Log.TraceExit();
                    return (oWorkFolder != null);
                }
            }

            // Refactoring to produce the above class to speed up filing of multiple Outlook emails.
            public interface IWWorkDataController
            {
                bool HttpCallExecuted { get; }
                IWFolder WorkFolder { get; }
                string WorkFolderPath { get; }
                int LastHttpStatusCode { get; }
            }
            /// <summary>
            /// Created in the constructor, so the fetches it holds are shared by every read within
            /// this manager.
            /// </summary>
            public IWWorkDataController WorkData { get; protected set; }
            public IWFilingFolder FilingFolder { get; private set; }

            /// <summary>
            /// Null until FilingMode computes a non-null mode. A null result is not stored, so it
            /// is computed again on each read.
            /// </summary>
            private FilingModeEnum? nFilingMode;

            public static IFilingProcessManager GetInstance(IWWeldaVoServer oServer, IWFilingFolder oFilingFolder)
            {
                return new FilingProcessManager(oServer, oFilingFolder);
            }

            /// <summary>
            /// Capped at UPPER_LIMIT. Example: a configured 5000 gives 1000, and 200 gives 200.
            /// Each manager, and so each folder per cycle, starts with this value.
            /// </summary>
            public int RemainingQuota { get; private set; } = Math.Min(ConfigFileReader.MappedFoldersFilingQuota, UPPER_LIMIT);

            protected FilingProcessManager(IWWeldaVoServer oServer, IWFilingFolder oFilingFolder)
            {
                this.WorkData = new WWorkDataController(oServer, oFilingFolder);
                this.FilingFolder = oFilingFolder;
            }

            public void DecrementCounter(int nDecrementByValue)
            {
                // The absolute value is used, so the quota only goes down. Example: 30 less -5
                // gives 25.
                this.RemainingQuota -= Math.Abs(nDecrementByValue);
            }

            /// <summary>
            /// How a folder's messages are handled: marked as error, filed, or not touched because
            /// processing stops.
            /// </summary>
            public enum FilingModeEnum
            {
                MarkAsErrorMode = 0,
                FilingMode = 1,
                Abort = 2
            }
            /// <summary>
            /// The first read can fetch the work folder. Example: a successful fetch gives
            /// FilingMode or MarkAsErrorMode depending on rights and is stored. A 404 fetch returns
            /// null at first, which reads as FilingMode, and the next read sees the recorded 404
            /// and stores MarkAsErrorMode.
            /// </summary>
            public FilingModeEnum FilingMode
            {
                get
                {
                    if (!nFilingMode.HasValue)
                    {
                        nFilingMode = CalculateFilingMode();
                    }
                    return nFilingMode ?? FilingModeEnum.FilingMode;
                }
            }

            /// <summary>
            /// Computed again on each read and never fetches the folder. It differs from FilingMode
            /// only after a failing status has been recorded.
            /// </summary>
            public FilingModeEnum PreFilingMode
            {
                get
                {
                    return CalculateFilingMode(/* isPreliminary */ true) ?? FilingModeEnum.FilingMode;
                }
            }

            /// <summary>
            /// A recorded status that is neither 200 nor 0 decides first: network errors give Abort
            /// and others give MarkAsErrorMode. Otherwise preliminary calls give FilingMode, and
            /// final calls check the folder's rights, or give null when there is no folder.
            /// </summary>
            protected FilingModeEnum? CalculateFilingMode(bool isPreliminary = false)
            {
                int nLastHttpStatusCode = WorkData.LastHttpStatusCode;
                // 0 is excluded because it means no GetFolder request reached the server, so there
                // is no failure status to act on.
                if (WorkData.HttpCallExecuted && nLastHttpStatusCode != 200
                        && nLastHttpStatusCode != 0 /* Work folder path likely never called GetFolder API */)
                {
                    return HttpStatusCodes.IsNetworkError(nLastHttpStatusCode) ?
                                        FilingModeEnum.Abort : FilingModeEnum.MarkAsErrorMode;
                }
                else if (isPreliminary)
                {
                    Log.Debug($"Preliminary filing mode will be set to 'FilingMode'");
                    return FilingModeEnum.FilingMode;
                }
                else if (WorkData.WorkFolder != null)
                {
                    return WorkData.WorkFolder.HasSufficientRights() ? FilingModeEnum.FilingMode : FilingModeEnum.MarkAsErrorMode;
                }
                return null;
            }
        }

    }

}

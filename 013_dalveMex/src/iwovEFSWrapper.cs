/*
 * Records where mails were filed, suggests filing locations for a mail, and queues and tracks
 * batched filing requests, filing tasks, tracker jobs, marking requests, link folders and
 * folder-info rows, all kept in one shared database. Nearly every method gets an agent from the
 * static Database through TryGetAgent and returns false, -1, null or an empty list when no agent
 * of the needed type is there. Database, the lock, the user, domain and MAPI session, and the
 * initialized flag are static, so every instance shares them; the failed-folder list and the last
 * suggestion belong to each instance. One of the Initialize overloads must run first, and the
 * suggestion lookups do nothing until a user with a domain part has been given. A suggestion
 * lookup tries a luggage tag in the subject, then the conversation index, then the mail's actors,
 * and stops at the first that returns rows.
 */
using weldaVo.Common.LocalizableRes;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;
using weldaVo.iwCommands;
using weldaVo.iwObjects;
using iManEMMCommonObjects;
using TORDETOR;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Interop.MIVONOR;
using Newtonsoft.Json;
using weldaVo.iwFilePicker;

namespace dalveMex
{
    /// <summary>
    /// Instances cost little to create. Because all database state is static, two objects from
    /// GetInstance see the same Database, user and initialized flag, but each keeps its own
    /// failed-folder list and last suggestion.
    /// </summary>
    public class iwovEFSWrapper : IEFSWrapper, IWWcsRepository
    {
        /// <summary>
        /// Key that GetFolderPath looks for in each suggestion row to build the folder-path text
        /// returned to callers.
        /// </summary>
        private readonly string FOLDER_PATH = "FolderPath";
        public string DefaultStoreOwnerSmtpAddress { get; set; } = "";
        /// <summary>
        /// Monikers of the form DatabaseName!FolderId that ResolveFolder could not turn into a
        /// valid folder. Later calls on this instance skip them without contacting the server
        /// again.
        /// </summary>
        private readonly List<string> m_listFailedFolders = new List<string>(20);
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER that holds the RefreshSuggestions DWORD. The key
        /// is opened again on each get and set of that property.
        /// </summary>
        const string KEY_BULK_LOADER = @"Software\weldaVo\Work\10.0\BulkLoader\";
        /// <summary>
        /// Shared by all instances. Whichever Initialize overload runs first sets it, so the other
        /// overload reuses that database instead of creating its own type. TryGetAgent reads its
        /// Agent on every call.
        /// </summary>
        protected static Database Database { get; set; } = null;
        /// <summary>
        /// Static, so it serialises database initialisation and the location queries and writes
        /// across all instances, not only within one.
        /// </summary>
        private static readonly object InstanceLock = new object();
        private static string m_strCurrentUserDomain { get; set; } = "";
        /// <summary>
        /// Becomes true only after Initialize(user, session) has been given a user with a domain
        /// part. The suggestion lookups and DatabaseGUID check it first.
        /// </summary>
        private static bool m_bIntialized { get; set; } = false;
        private static string m_sCurrentUser { get; set; } = "";
        /// <summary>
        /// Static list shared by all instances. InitializeEx appends to it, and the actor and
        /// recipient builders in MailData read it.
        /// </summary>
        public static List<string> RegisteredDomains { get; set; } = new List<string>();
        private readonly RESTObjectCache _restObjectCache = new RESTObjectCache();
        /// <summary>
        /// Set through ignore_user_email_for_suggestions and passed to the actor and recipient
        /// builders. It is empty by default.
        /// </summary>
        private string _ignoreEmailAddress = "";
        /// <summary>
        /// Last row that GetFolderPath chose. GetFilingSuggestion returns it again when the same
        /// mail is asked for twice.
        /// </summary>
        private Hashtable m_htLastSuggestion = null;
        /// <summary>
        /// Result set returned together with m_htLastSuggestion on a repeated request.
        /// ResetFullHistory clears both.
        /// </summary>
        private Hashtable[] m_htLastSuggestions = null;

        /// <summary>
        /// Stored by Initialize(user, session) while the flag is still false. MailData uses it when
        /// building actor and recipient lists.
        /// </summary>
        private static IMAPIExSession m_MXSession { get; set; }

        /// <summary>
        /// When true, suggestions are looked up even if DisableDefaultSuggestion is 1 in the
        /// config. Initialize(user, session) resets it to false.
        /// </summary>
        public bool IsForce { get; set; } = false;
        /// <summary>
        /// Cache for DatabaseGUID. Once it holds a non-empty value, no further lookup is made.
        /// </summary>
        private static string m_sDatabaseGUID = null;

        /// <summary>
        /// Reads the GUID lazily, and only when nothing is cached, the shared database is a
        /// SuggestionDatabase, initialisation has finished and a WQueryAgent exists. In every other
        /// case, and after a logged exception, it returns the cached value or an empty string,
        /// never null.
        /// </summary>
        public static string DatabaseGUID
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(m_sDatabaseGUID) && Database is SuggestionDatabase && m_bIntialized && TryGetAgent<WQueryAgent>(out var agent))
                    {
                        m_sDatabaseGUID = agent.DatabaseInfo?.GUID;
                    }
                }
                catch (Exception e)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
                }
                return m_sDatabaseGUID ?? string.Empty;
            }
        }

        /// <summary>
        /// Each call builds a new object. Because the database state is static, every such object
        /// works on the same store.
        /// </summary>
        public static IEFSWrapper GetInstance()
        {
            return new iwovEFSWrapper();
        }

        /// <summary>
        /// Merges the given domains into the static RegisteredDomains and skips any already
        /// present, so repeated calls add no duplicates. List.Contains compares the strings
        /// case-sensitively, and a null list throws.
        /// </summary>
        public void InitializeEx(string sDefaultEMailFolder, List<string> listRegisteredDomains)
        {
            foreach (string s in listRegisteredDomains)
            {
                if (!RegisteredDomains.Contains(s))
                {
                    RegisteredDomains.Add(s);
                }
            }
        }

        /// <summary>
        /// Creates the WCS database if no database exists yet and initializes it under the shared
        /// lock. If Initialize(user, session) already created a suggestion database, that database
        /// is initialized instead. Returns the database's own result.
        /// </summary>
        public bool Initialize()
        {
            bool initResult = false;

            lock (InstanceLock)
            {
                // Making sure EMMutilities uses the same database as the wrapper
                if (Database == null)
                {
                    Database = DatabaseFactory.GetWCSDatabase();
                }

                // Initialize runs on the database on every call, not only when the database was
                // just created.
                initResult = Database.Initialize();
            }

            return initResult;
        }

        /// <summary>
        /// Stores the user and MAPI session once and picks a suggestion database if none exists. It
        /// returns false only for a null or empty user and true otherwise, even when initialisation
        /// did not complete. A user without a domain leaves the flag false, so a later call may try
        /// again with another user.
        /// </summary>
        public bool Initialize(string sUser, IMAPIExSession oMXSession)
        {
            Log.TraceEnter();
            // Set before the null check, so even a rejected call overwrites the owner address used
            // for actor lists.
            DefaultStoreOwnerSmtpAddress = sUser;

            if (sUser == null || sUser.Length == 0)
            {
                Log.TraceExit("false; null or empty user name is passed");
                return false;
            }

            lock (InstanceLock)
            {
                // Only a call that finds the flag false stores the user, session and domain. Once
                // initialized, later calls with a different user change only
                // DefaultStoreOwnerSmtpAddress.
                if (m_bIntialized == false)
                {
                    m_MXSession = oMXSession;
                    m_sCurrentUser = sUser;

                    // An '@' at index 0, or none at all, leaves the domain unset. For an '@' at
                    // index 4 of a 9-character string, Substring(5) keeps the 4 characters after
                    // it.
                    int nDomainIndex = m_sCurrentUser.IndexOf('@');
                    if (nDomainIndex > 0)
                        m_strCurrentUserDomain = m_sCurrentUser.Substring(nDomainIndex + 1);

                    Log.Debug("Initializing");

                    // Making sure EMMutilities uses the same database as the wrapper
                    if (Database == null)
                    {
                        // Reached only when Initialize() has not already created the WCS database.
                        Database = DatabaseFactory.GetSuggestionDatabase();
                    }

                    IsForce = false;
                    // Initialized therefore means that a domain was found.
                    m_bIntialized = !(string.IsNullOrEmpty(m_strCurrentUserDomain));
                }
            }

            Log.TraceExit("true; initialization finished");
            return true;
        }

        /// <summary>
        /// Disposes the static database shared by all instances, if one exists.
        /// </summary>
        public static void Shutdown()
        {
            Database?.Dispose();
        }

        /// <summary>
        /// Adds all requests in one call. It reports success only when the agent says it added
        /// exactly as many rows as were passed. Needs a WCSQueryAgent.
        /// </summary>
        public bool AddMarkingRequests(List<Hashtable> markingRequests)
        {
            if (!TryGetAgent<WCSQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.MarkingRequests.Add(markingRequests) == markingRequests.Count;
        }

        /// <summary>
        /// Returns the agent's result for the single add, or -1 when the database has no
        /// WCSQueryAgent.
        /// </summary>
        public int AddMarkingRequest(Hashtable markingRequest)
        {
            if (!TryGetAgent<WCSQueryAgent>(out var agent))
            {
                return -1;
            }

            return agent.MarkingRequests.Add(markingRequest);
        }

        /// <summary>
        /// Always assigns the out list: the agent's matches, or an empty list when no WCSQueryAgent
        /// is available.
        /// </summary>
        public void GetMarkingRequests(Hashtable searchParams, out List<Hashtable> markingRequests)
        {
            if (TryGetAgent<WCSQueryAgent>(out var agent))
            {
                markingRequests = agent.MarkingRequests.Select(searchParams);
                return;
            }

            markingRequests = new List<Hashtable>();
        }

        public bool DeleteMarkingRequests(List<long> requestIds)
        {
            if (!TryGetAgent<WCSQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.MarkingRequests.Delete(requestIds);
        }

        /// <summary>
        /// Filing requests are reached through WQueryAgent, while the marking-request methods
        /// around it need WCSQueryAgent.
        /// </summary>
        public bool DeleteFilingRequests(List<int> RequestIds)
        {
            if (!TryGetAgent<WQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.FilingRequests.Delete(RequestIds);
        }

        /// <summary>
        /// Returns false without touching anything when no WCSQueryAgent is available.
        /// </summary>
        public bool UpdateRetryCount(List<long> requestIds)
        {
            if (!TryGetAgent<WCSQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.MarkingRequests.UpdateRetryCount(requestIds);
        }

        /// <summary>
        /// Asks the agent to flag the given marking requests for deletion instead of deleting them.
        /// Returns false when no WCSQueryAgent exists.
        /// </summary>
        public bool MarkItemsToDelete(List<long> requestIds)
        {
            if (!TryGetAgent<WCSQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.MarkingRequests.MarkForDeletion(requestIds);
        }

        /// <summary>
        /// Builds one row per filing location with the private flag, conversation index, subject,
        /// actor list and, when given, the filing time. It then stores all rows with a single
        /// Locations.Add under the shared lock. Nothing happens when the list is null or empty or
        /// the mail has no message object. Any exception is logged and no row of this call is
        /// stored, including one from Hashtable.Add on a key that ToHashTable already wrote.
        /// </summary>
        private void _AddToFilingSuggestions(List<LocationInfo> filingLocations, MailData mail, bool bIsPrivate, bool? bFilingTime)
        {
            Log.TraceEnter();

            List<Hashtable> data = new List<Hashtable>();

            if (filingLocations?.Count > 0 && mail.MessageObject != null)
            {
                try
                {
                    foreach (var loc in filingLocations)
                    {
                        // Changes the caller's LocationInfo objects, so the flag stays set on them
                        // after this call.
                        loc.FileAsPrivate = bIsPrivate;
                        // FileAsPrivate is set before ToHashTable runs.
                        Hashtable h = loc.ToHashTable();
                        if (h != null)
                        {
                            h.Add("ConversationThread", mail.ConversationIndex);
                            h.Add("Subject", mail.Subject);
                            // Actors are built again for each location from the session, owner
                            // address, ignore address, registered domains and current user. Every
                            // row of one call gets the same inputs.
                            h.Add("Actors", mail.GetActors(m_MXSession, DefaultStoreOwnerSmtpAddress, _ignoreEmailAddress, RegisteredDomains, m_sCurrentUser));

                            // add hidden args, filing time to influence the suggestion display
                            if (bFilingTime != null)
                            {
                                // bool?.ToString gives "True" or "False", so the row holds text,
                                // not a bool.
                                h.Add("FilingTime", bFilingTime.ToString());
                            }

                            data.Add(h);
                        }
                    }

                    lock (InstanceLock)
                    {
                        // Filed emails don't belong to anyone, so use real agent
                        if (TryGetAgent<WQueryAgent>(out var agent))
                        {
                            // An empty array is still passed when every ToHashTable call returned
                            // null.
                            agent.Locations.Add(data.ToArray());
                        }
                    }
                }
                catch (Exception e)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, e, "iwovEFSWrapper.AddToFilingSuggestions(multiple)");
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The as cast turns an argument that is not a MailItem into null, which MailData then
        /// wraps. No filing time is added to the rows.
        /// </summary>
        public virtual void AddToFilingSuggestions(List<LocationInfo> filingLocations, object OutlookMailitem, bool bIsPrivate)
        {
            var outlookMailItem = OutlookMailitem as MailItem;

            _AddToFilingSuggestions(filingLocations, new MailData(outlookMailItem), bIsPrivate, null);
        }

        /// <summary>
        /// Rows are marked with FilingTime "True" by default. ResolveFolder passes false.
        /// </summary>
        public void AddToFilingSuggestionsUsingMAPI(List<LocationInfo> filingLocations, MAPIExMessage mxMessage, bool bIsPrivate, bool bFilingTime = true)
        {
            _AddToFilingSuggestions(filingLocations, new MailData(mxMessage), bIsPrivate, bFilingTime);
        }

        /// <summary>
        /// Stores a single location row as it is, without the mail fields that
        /// _AddToFilingSuggestions adds. Exceptions are logged and swallowed.
        /// </summary>
        public void AddFilingLocation(LocationInfo filingLocation)
        {
            Log.TraceEnter();

            List<Hashtable> data = new List<Hashtable>();

            try
            {
                Hashtable h = filingLocation.ToHashTable();
                if (h != null)
                {
                    data.Add(h);
                }

                lock (InstanceLock)
                {
                    // Filed emails don't belong to anyone, so use the real agent
                    if (TryGetAgent<WQueryAgent>(out var agent))
                    {
                        agent.Locations.Add(data.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, "iwovEFSWrapper.AddFilingLocation(filingLocation)");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns suggestion rows for an Outlook mail and sets oSuggestion and strFolderPath to
        /// the chosen row and its path. A repeated request for the same entry ID reuses the cached
        /// rows unless RefreshSuggestions is set in the registry. Otherwise it tries the luggage
        /// tag, then the conversation index, then the actors, and takes the first that returns at
        /// least one row. It returns null with oSuggestion null when not initialized, when the
        /// argument is not a MailItem, or when default suggestions are disabled and IsForce is off.
        /// </summary>
        public virtual Hashtable[] GetFilingSuggestion(object OutlookMailItem, ref Hashtable oSuggestion, ref string strFolderPath)
        {
            Log.TraceEnter();

            Hashtable[] htResults = null;
            try
            {
                // Cleared first so that every early exit leaves it null instead of the caller's
                // old value.
                oSuggestion = null;
                if (m_bIntialized == true)
                {
                    MailItem msg = OutlookMailItem as MailItem;

                    if (msg == null)
                    {
                        Log.Debug("Passed MailItem or Suggestion is NULL");
                    }
                    else if (IsForce == false && ConfigFileReader.DisableDefaultSuggestion == 1)
                    {
                        Log.Debug("DefaultSuggestion is disabled.");
                    }
                    else
                    {
                        bool bUsedPrevious = false;

                        // Callers set PrevEntryID, and nothing in this class assigns it. The cache
                        // applies only when it matches this mail's EntryID.
                        if (!String.IsNullOrEmpty(PrevEntryID) &&
                            PrevEntryID == msg.EntryID &&
                            RefreshSuggestions == false)
                        {
                            // Given the branch above, this test fails only when IsForce is true,
                            // DisableDefaultSuggestion is 1 and no result set is cached. In that
                            // case a fresh lookup runs.
                            if (IsForce == false ||
                                ConfigFileReader.DisableDefaultSuggestion != 1 ||
                                m_htLastSuggestions != null)
                            {
                                Log.Debug("Use Previous Suggestion");
                                oSuggestion = m_htLastSuggestion;
                                htResults = m_htLastSuggestions;
                                bUsedPrevious = true;
                            }
                        }

                        if (!bUsedPrevious)
                        {
                            Log.Debug("Previous Suggestion not found");

                            // Writes 0 to the registry value, so the next request for the same
                            // mail can use the cache again.
                            RefreshSuggestions = false;

                            string subject = msg.Subject;
                            bool bTriedToResolve = false;
                            // This call also resets RefreshSuggestions. It may add a resolved
                            // folder to the store before it queries by the tag.
                            htResults = GetFilingSuggestionUsingLuggageTag(msg, ref oSuggestion, ref strFolderPath, ref bTriedToResolve);
                            if (htResults != null && htResults.Any())
                            {
                                Log.Debug("has results from GetFilingSuggestionUsingLuggageTag, break");
                            }
                            else
                            {
                                if (bTriedToResolve == true)
                                {
                                    Log.Debug("TriedToResolve, no break");
                                }

                                // The conversation index is still tried after a parsed and
                                // resolved luggage tag when that tag produced no rows.
                                htResults = GetFilingSuggestionUsingConversation(msg.ConversationIndex, ref oSuggestion, ref strFolderPath);
                                if (htResults != null && htResults.Any())
                                {
                                    Log.Debug("has results from GetFilingSuggestionUsingConversation, break");
                                }
                                else
                                {
                                    htResults = GetFilingSuggestionUsingActors(msg, ref oSuggestion, ref strFolderPath);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, "iWovEFSWrapper.GetFilingSuggestion");
            }

            if (htResults != null)
            {
                foreach (var item in htResults)
                {
                    Log.Debug($"Moniker: {item[CONSTANTS.Moniker]}");
                }
            }
            else
            {
                Log.Debug("returns null");
            }

            Log.TraceExit();
            return htResults;
        }

        /// <summary>
        /// Runs the same cascade as the Outlook overload but takes a MAPIExMessage. It uses EntryId
        /// and the Ex luggage-tag lookup, and on a cache hit returns the cached rows directly from
        /// inside the try. A null message is checked before the initialized flag.
        /// </summary>
        public Hashtable[] GetFilingSuggestion(MAPIExMessage oMsg, ref Hashtable oSuggestion, ref string strFolderPath)
        {
            Log.TraceEnter();

            Hashtable[] htResults = null;

            try
            {
                oSuggestion = null;
                Log.Debug("GetFilingSuggestion begin");
                if (oMsg == null)
                {
                    Log.Debug("Passed MailItem or Suggestion is NULL");
                }
                else if (m_bIntialized)
                {
                    if (IsForce == false && ConfigFileReader.DisableDefaultSuggestion == 1)
                    {
                        Log.Debug("DefaultSuggestion is disabled.");
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(PrevEntryID) &&
                            (PrevEntryID == oMsg.EntryId) &&
                            RefreshSuggestions == false)
                        {
                            if (IsForce == false ||
                                ConfigFileReader.DisableDefaultSuggestion != 1 ||
                                m_htLastSuggestions != null)
                            {
                                Log.Debug("******* Use Previous Suggestion*******************");
                                oSuggestion = m_htLastSuggestion;
                                // This early return skips the closing log lines.
                                return m_htLastSuggestions;
                            }
                        }

                        Log.Debug("******* Previous Suggestion not found ***********");

                        RefreshSuggestions = false;
                        bool bTriedToResolve = false;
                        htResults = GetFilingSuggestionUsingLuggageTagEx(oMsg, ref oSuggestion, ref strFolderPath, ref bTriedToResolve);
                        if (htResults != null && htResults.Any())
                        {
                            Log.Debug("has results from GetFilingSuggestionUsingLuggageTag, break");
                        }
                        else
                        {
                            if (bTriedToResolve == true)
                            {
                                Log.Debug("TriedToResolve, no break");
                            }

                            htResults = GetFilingSuggestionUsingConversation(oMsg.ConversationIndex, ref oSuggestion, ref strFolderPath);
                            if (htResults != null && htResults.Any())
                            {
                                Log.Debug("has results from GetFilingSuggestionUsingConversation, break");
                            }
                            else
                            {
                                htResults = GetFilingSuggestionUsingActors(oMsg, ref oSuggestion, ref strFolderPath);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            Log.Info("GetFilingSuggestion end");
            Log.TraceExit();

            return htResults;
        }

        /// <summary>
        /// Turns the luggage tag into the moniker DatabaseName!FolderId. When that server is
        /// connected and the folder is valid, it records the folder as a filing suggestion for this
        /// mail with FilingTime "False". A moniker that failed once is skipped on later calls by
        /// this instance. A disconnected server is not recorded as a failure, so it is tried again
        /// next time. Errors are logged, not thrown.
        /// </summary>
        public void ResolveFolder(object OutlookMailItem, LuggageTag oLuggageTag)
        {
            try
            {
                // For database name D and folder id 42, the moniker is "D!42".
                string sMoniker = $"{oLuggageTag.DatabaseName}!{oLuggageTag.FolderId}";

                if (m_listFailedFolders.Contains(sMoniker))
                {
                    Log.Info("ResolveFolder: Unable to resolve this Folder last time, FolderID: " + sMoniker);
                }
                else if (ConnectionMgr.IsServerConnected(sMoniker))
                {
                    IWFolder folder = EMMUtilities.GetFolderFromMoniker.Invoke(sMoniker);
                    // The folder is passed by ref, so LocationInfo receives whatever value the
                    // variable holds after the check.
                    if (folder != null && Helper.IsValidFolder(ref folder))
                    {
                        MailItem msg = OutlookMailItem as MailItem;

                        // A FileAsPrivate of 1 means private. Any other value, including 0, means
                        // not private.
                        bool bIsPrivate = oLuggageTag.FileAsPrivate == 1;

                        List<LocationInfo> filingLocations = new List<LocationInfo>
                        {
                            new LocationInfo(folder, _restObjectCache)
                        };

                        // Wraps the Outlook item in a MAPIExMessage that shares its MAPIOBJECT, so
                        // the MAPI-based add path is reused. If the argument is not a MailItem,
                        // msg is null and this line throws; the catch logs it.
                        MAPIExMessage msgMAPI = MyThisAddIn.CreateMAPIExMessage();
                        msgMAPI.MAPIOBJECT = msg.MAPIOBJECT;

                        AddToFilingSuggestionsUsingMAPI(filingLocations, msgMAPI, bIsPrivate, false);
                    }
                    else
                    {
                        if (!m_listFailedFolders.Contains(sMoniker))
                        {
                            m_listFailedFolders.Add(sMoniker);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }
        }

        /// <summary>
        /// MAPI form of the method above. The message is passed straight through without a wrapper.
        /// </summary>
        public void ResolveFolder(MAPIExMessage mxMessage, LuggageTag oLuggageTag)
        {
            try
            {
                string sMoniker = $"{oLuggageTag.DatabaseName}!{oLuggageTag.FolderId}";

                if (m_listFailedFolders.Contains(sMoniker))
                {
                    Log.Info("ResolveFolder: Unable to resolve this Folder last time, FolderID: " + sMoniker);
                }
                else if (ConnectionMgr.IsServerConnected(sMoniker))
                {
                    IWFolder folder = EMMUtilities.GetFolderFromMoniker.Invoke(sMoniker);
                    if (folder != null && Helper.IsValidFolder(ref folder))
                    {
                        var bIsPrivate = oLuggageTag.FileAsPrivate == 1;

                        List<LocationInfo> filingLocations = new List<LocationInfo>()
                        {
                            new LocationInfo(folder, _restObjectCache)
                        };
                        AddToFilingSuggestionsUsingMAPI(filingLocations, mxMessage, bIsPrivate, false);
                    }
                    else
                    {
                        if (!m_listFailedFolders.Contains(sMoniker))
                        {
                            m_listFailedFolders.Add(sMoniker);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }
        }

        /// <summary>
        /// Returns the most recent locations, up to ConfigFileReader.MaxRecentLocations, and keeps
        /// only rows with a non-empty Moniker. Any error gives an empty or partial list and nothing
        /// is logged.
        /// </summary>
        public virtual List<Hashtable> GetRecentLocationsEx()
        {
            List<Hashtable> htSuggestions = new List<Hashtable>();

            try
            {
                if (Database != null)
                {
                    int noOfRecentLocations = ConfigFileReader.MaxRecentLocations;
                    Hashtable[] htSuggestionArray = null;

                    lock (InstanceLock)
                    {
                        // Filed emails don't belong to anyone, so use real agent
                        if (TryGetAgent<WQueryAgent>(out var agent))
                        {
                            htSuggestionArray = agent.Locations.GetRecentLocations(noOfRecentLocations);
                        }
                    }

                    // GetResultsEx needs -1 here to record the first kept row. The index is not
                    // used afterwards.
                    int nIndex = -1;
                    GetResultsEx(htSuggestionArray, htSuggestions, ref nIndex);
                }
            }
            catch (Exception) { }

            return htSuggestions;
        }

        /// <summary>
        /// Appends to listHTResults every row whose Moniker text is non-empty. When nIndex starts
        /// as -1, it sets nIndex to the index of the first such row. For example, rows [null,
        /// Moniker "", Moniker "D!1", Moniker "D!2"] with nIndex -1 append two rows and set nIndex
        /// to 2. A non-null row without a Moniker throws on ToString, and the outer catch then ends
        /// the scan, so later rows are not added.
        /// </summary>
        public void GetResultsEx(Hashtable[] htResults, List<Hashtable> listHTResults, ref int nIndex)
        {
            if (htResults == null) return;

            try
            {
                for (int i = 0; i < htResults.Length; i++)
                {
                    Hashtable ht = htResults[i];

                    if (ht != null)
                    {
                        string wsMoniker = ht[CONSTANTS.Moniker].ToString();

                        try
                        {
                            if (wsMoniker != "")
                            {
                                if (nIndex == -1) nIndex = i;

                                listHTResults.Add(ht);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds Key or overwrites its value, and leaves a null table alone. A key is treated as
        /// absent when its value is null, so a stored null is replaced rather than added twice.
        /// </summary>
        private static void SetInputParam(ref Hashtable InputParams, string Key, string Value)
        {
            if (InputParams != null)
            {
                if (InputParams[Key] == null)
                {
                    InputParams.Add(Key, Value);
                }
                else
                {
                    InputParams[Key] = Value;
                }
            }
        }

        /// <summary>
        /// Stores the address that later actor and recipient lists leave out. It affects only this
        /// instance.
        /// </summary>
        public void ignore_user_email_for_suggestions(string emailAddress)
        {
            _ignoreEmailAddress = emailAddress;
        }

        /// <summary>
        /// Drops this instance's cached suggestion and result set. It then deletes every stored
        /// location through the WQueryAgent under the shared lock, which affects all instances.
        /// </summary>
        public void ResetFullHistory()
        {
            m_htLastSuggestion = null;
            m_htLastSuggestions = null;

            lock (InstanceLock)
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    agent.Locations.DeleteAll();
                }
            }
        }

        /// <summary>
        /// Backed by the RefreshSuggestions DWORD under KEY_BULK_LOADER in the current user's
        /// registry rather than by a field. Get returns true only for the value 1, and a missing
        /// key or value gives false. Set writes 1 or 0 only when the key already exists and never
        /// creates it. Registry errors are logged and read as false.
        /// </summary>
        public bool RefreshSuggestions
        {
            get
            {
                bool bRefreshSuggestions = false;

                try
                {
                    RegistryKey _bulkLoaderKey = Registry.CurrentUser.OpenSubKey(KEY_BULK_LOADER);

                    if (_bulkLoaderKey != null)
                    {
                        object val = _bulkLoaderKey.GetValue("RefreshSuggestions");

                        if (val != null)
                        {
                            // Convert.ToInt32 accepts both DWORD and numeric string values. A
                            // non-numeric string throws, is logged, and gives false.
                            bRefreshSuggestions = Convert.ToInt32(val) == 1;
                        }

                        _bulkLoaderKey.Close();
                    }
                }
                catch (Exception e)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
                }

                return bRefreshSuggestions;
            }

            set
            {
                try
                {
                    RegistryKey _bulkLoaderKey = Registry.CurrentUser.OpenSubKey(KEY_BULK_LOADER, true);

                    if (_bulkLoaderKey != null)
                    {
                        _bulkLoaderKey.SetValue("RefreshSuggestions", value == true ? 1 : 0, RegistryValueKind.DWord);
                        _bulkLoaderKey.Close();
                    }
                }
                catch (Exception e)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
                }
            }
        }

        /// <summary>
        /// Entry ID of the mail whose suggestion is cached. Both GetFilingSuggestion overloads
        /// compare against it.
        /// </summary>
        public string PrevEntryID { get; set; }

        /// <summary>
        /// Returns false for a null folder. Otherwise it passes the folder's fields to the string
        /// overload.
        /// </summary>
        public bool InsertLinkFolder(CLinkFolder folder)
        {
            bool bResult = false;

            if (folder != null)
            {
                bResult = InsertLinkFolder(folder.m_strFolderEntryID, folder.m_strStoreEntryID, folder.m_strFolderName, folder.m_strFolderID, folder.m_strDatabase, folder.m_iServerSid);
            }

            return bResult;
        }

        /// <summary>
        /// Returns false when there is no WQueryAgent, otherwise the agent's result.
        /// </summary>
        public bool InsertLinkFolder(string folder_entryid, string store_entryid, string folder_name, string folder_id, string databaseName, long dbsid)
        {
            if (!TryGetAgent<WQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.LinkFolders.InsertLinkFolder(folder_entryid, store_entryid, folder_name, databaseName, folder_id, dbsid);
        }

        public bool UpdateLinkFolder(string folder_entryid, string store_entryid, string folder_name, string folder_id, string databaseName, long dbsid)
        {
            if (!TryGetAgent<WQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.LinkFolders.UpdateLinkFolder(folder_entryid, store_entryid, folder_name, folder_id, databaseName, dbsid);
        }

        //   Use QueryAgent to pass WCS prefix filtering
        public List<CLinkFolder> GetLinkFolders(string strDatabase)
        {
            List<CLinkFolder> ret = new List<CLinkFolder>();

            if (TryGetAgent<WQueryAgent>(out var agent))
            {
                // Each agent row is converted to the local CLinkFolder type. A null list from the
                // agent gives an empty result.
                agent.LinkFolders.GetLinkFolders(strDatabase)?.ForEach(x => ret.Add(ConvertFrom(x)));
            }

            return ret;
        }

        /// <summary>
        /// Returns false when no WQueryAgent exists.
        /// </summary>
        public bool DeleteLinkFolders(string strDatabase, string strFolderID, string strOutlookFolderID)
        {
            if (!TryGetAgent<WQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.LinkFolders.DeleteLinkFolders(strDatabase, strFolderID, strOutlookFolderID);
        }

        /// <summary>
        /// True means only that the delete call returned without throwing. It does not tell whether
        /// a row for the moniker existed.
        /// </summary>
        public bool RemoveSuggestion(string sMoniker)
        {
            bool bRetVal = false;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    agent.Locations.Delete(sMoniker);
                    bRetVal = true;
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, "RemoveSuggestion");
            }

            return bRetVal;
        }

        /// <summary>
        /// A missing agent or a logged exception also gives false, so false does not prove the
        /// location is absent.
        /// </summary>
        public bool IsLocationExists(string sMoniker)
        {
            bool bRetVal = false;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    bRetVal = agent.Locations.IsLocationExist(sMoniker);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, "IsLocationExists");
            }

            return bRetVal;
        }

        /// <summary>
        /// Splits the locations into batches of at most nDestinationsCount compact locations and
        /// keeps their order. For example, 7 locations with a count of 3 give batches of 3, 3 and
        /// 1. Returns null for a null or empty list, a count of 0 or less, or a logged exception.
        /// </summary>
        protected virtual List<CompactLocations> PrepareDestinations(List<LocationInfo> locationInfoList, int nDestinationsCount)
        {
            Log.TraceEnter();

            List<CompactLocations> batchedDestinations = null;

            try
            {
                if ((locationInfoList != null) && 0 < locationInfoList.Count && 0 < nDestinationsCount)
                {
                    batchedDestinations = new List<CompactLocations>();

                    int nLocationIndex = 0;
                    int nBatchLocationSize = 0;
                    int nLocationsCount = locationInfoList.Count;

                    CompactLocations batchLocationInfo = null;

                    for (; nLocationIndex < nLocationsCount; nLocationIndex++)
                    {
                        if (batchLocationInfo == null)
                        {
                            batchLocationInfo = new CompactLocations(nDestinationsCount);
                        }

                        batchLocationInfo.Add(locationInfoList[nLocationIndex].ToCompactLocation());

                        // A batch is closed when it is full or when the last location has been
                        // added, so the final batch may be shorter.
                        if (((++nBatchLocationSize) == nDestinationsCount) || (nLocationIndex + 1 == nLocationsCount))
                        {
                            batchedDestinations.Add(batchLocationInfo);
                            batchLocationInfo = null;
                            nBatchLocationSize = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            Log.TraceExit();
            return batchedDestinations;
        }

        /// <summary>
        /// Same batching over moniker strings. Each string is wrapped as a CompactLocation with a
        /// null second argument.
        /// </summary>
        protected virtual List<CompactLocations> PrepareDestinations(string[] sLocations, int nDestinationsCount)
        {
            Log.TraceEnter();

            List<CompactLocations> batchedDestinations = null;

            try
            {
                if ((sLocations != null) && 0 < sLocations.Length && 0 < nDestinationsCount)
                {
                    batchedDestinations = new List<CompactLocations>();

                    int nLocationIndex = 0;
                    int nBatchLocationSize = 0;
                    int nLocationsCount = sLocations.Length;

                    CompactLocations batchLocationInfo = null;

                    for (; nLocationIndex < nLocationsCount; nLocationIndex++)
                    {
                        if (batchLocationInfo == null)
                        {
                            batchLocationInfo = new CompactLocations(nDestinationsCount);
                        }

                        batchLocationInfo.Add(new CompactLocation(sLocations[nLocationIndex], null));

                        if (((++nBatchLocationSize) == nDestinationsCount) || (nLocationIndex + 1 == nLocationsCount))
                        {
                            batchedDestinations.Add(batchLocationInfo);
                            batchLocationInfo = null;
                            nBatchLocationSize = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            Log.TraceExit();
            return batchedDestinations;
        }

        /// <summary>
        /// Decides how many destinations go into one request and how many emails each request
        /// carries, with ConfigFileReader.NoOfRecordsInBatch as the budget. With a budget of 10, 12
        /// locations give 10 destinations and 1 email, and 3 locations give 3 destinations and 10 /
        /// 3 = 3 emails. Returns null when the location count or the budget is 0 or less.
        /// </summary>
        protected virtual BatchSizes GetEmailAndLocationSizes(int nLocationCount)
        {
            Log.TraceEnter();

            BatchSizes batchSizes = null;

            try
            {
                if (0 < nLocationCount && 0 < ConfigFileReader.NoOfRecordsInBatch)
                {
                    int nDestinations = 0;
                    int nEmailsToPickPerRequest = 0;

                    if (nLocationCount >= ConfigFileReader.NoOfRecordsInBatch)
                    {
                        nDestinations = ConfigFileReader.NoOfRecordsInBatch;
                        nEmailsToPickPerRequest = 1;
                    }
                    else
                    {
                        nDestinations = nLocationCount;
                        // Integer division rounds down, so destinations times emails never exceeds
                        // the budget. nLocationCount is at least 1 here.
                        nEmailsToPickPerRequest = ConfigFileReader.NoOfRecordsInBatch / nLocationCount;
                    }

                    batchSizes = new BatchSizes()
                    {
                        DestinationsCount = nDestinations,
                        EmailsToPickPerRequest = nEmailsToPickPerRequest
                    };
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            Log.TraceExit();
            return batchSizes;
        }

        /// <summary>
        /// Queues filing requests for offline locations given as one string of monikers. Returns
        /// null when any input is null or empty, when no moniker is left after splitting, or when
        /// sizing fails. Otherwise it returns the request IDs from _AddFilingRequest.
        /// </summary>
        public List<int> AddFilingRequest(Hashtable htParams, ref ArrayList itemFilingInfoList, string offlineLocationsList, IWEnumerableProfile profile)
        {
            Log.TraceEnter();

            List<int> lstAddFilingReqRes = null;

            try
            {
                if ((htParams != null) && 0 < htParams.Keys.Count && (itemFilingInfoList != null) && 0 < itemFilingInfoList.Count &&
                    !string.IsNullOrEmpty(offlineLocationsList))
                {
                    // Both ';' and space separate monikers, and empty pieces are dropped, so "A;
                    // B;;C" gives A, B and C. A moniker that contains a space is split as well.
                    string[] offlineLocations = offlineLocationsList.Split(new[] { ';', ' ' },
                                    StringSplitOptions.RemoveEmptyEntries);
                    int nOfflineLocationsCount = offlineLocations.Length;

                    if (0 != nOfflineLocationsCount)
                    {
                        BatchSizes batchSizes = GetEmailAndLocationSizes(nOfflineLocationsCount);

                        if (null != batchSizes)
                        {
                            int nDestinationsCount = batchSizes.DestinationsCount;
                            int nEmailsToPickPerRequest = batchSizes.EmailsToPickPerRequest;

                            var batchedDestinations = PrepareDestinations(offlineLocations, nDestinationsCount);

                            if (null != batchedDestinations)
                            {
                                lstAddFilingReqRes = _AddFilingRequest(htParams, ref itemFilingInfoList, batchedDestinations, nEmailsToPickPerRequest, profile);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            Log.TraceExit();
            return lstAddFilingReqRes;
        }

        /// <summary>
        /// Same flow with LocationInfo objects. A null location list counts as zero locations and
        /// gives null.
        /// </summary>
        public List<int> AddFilingRequest(Hashtable htParams, ref ArrayList itemFilingInfoList, List<LocationInfo> locationInfoList, IWEnumerableProfile profile)
        {
            Log.TraceEnter();

            List<int> lstAddFilingReqRes = null;

            try
            {
                if ((htParams != null) && 0 < htParams.Keys.Count && (itemFilingInfoList != null) && 0 < itemFilingInfoList.Count)
                {
                    int nLocationsCount = (locationInfoList != null) ? locationInfoList.Count : 0;

                    if (0 != nLocationsCount)
                    {
                        BatchSizes batchSizes = GetEmailAndLocationSizes(nLocationsCount);

                        if (null != batchSizes)
                        {
                            int nDestinationsCount = batchSizes.DestinationsCount;
                            int nEmailsToPickPerRequest = batchSizes.EmailsToPickPerRequest;

                            var batchedDestinations = PrepareDestinations(locationInfoList, nDestinationsCount);

                            if (null != batchedDestinations)
                            {
                                lstAddFilingReqRes = _AddFilingRequest(htParams, ref itemFilingInfoList, batchedDestinations, nEmailsToPickPerRequest, profile);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            Log.TraceExit();
            return lstAddFilingReqRes;
        }

        /// <summary>
        /// Cuts the items into chunks of nEmailsToPickPerRequest and sends each chunk once for
        /// every destination batch. For example, 5 items with 2 per chunk and 2 batches make 3
        /// chunks and 6 agent calls. Only positive IDs returned by the agent are kept. Returns an
        /// empty list when there is no WQueryAgent or any input is empty. An exception is logged
        /// and the IDs gathered so far are returned.
        /// </summary>
        protected virtual List<int> _AddFilingRequest(Hashtable htParams, ref ArrayList itemFilingInfoList, List<CompactLocations> batchedDestinations, int nEmailsToPickPerRequest, IWEnumerableProfile profile)
        {
            Log.TraceEnter();

            List<int> lstAddFilingReqRes = new List<int>();

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent) &&
                    (htParams != null) && 0 < htParams.Keys.Count && (itemFilingInfoList != null) && 0 < itemFilingInfoList.Count &&
                    (batchedDestinations != null) && 0 < batchedDestinations.Count && 0 < nEmailsToPickPerRequest)
                {
                    Hashtable[] arEmailsToPick = null;

                    int nItemsIndex = 0;
                    int nItemsCount = itemFilingInfoList.Count;

                    // Clamped so a chunk array is never longer than the item list. For example, 1
                    // item with 3 per request gives arrays of length 1.
                    nEmailsToPickPerRequest = Math.Min(nEmailsToPickPerRequest, itemFilingInfoList.Count);

                    foreach (object currEntryId in itemFilingInfoList)
                    {
                        string strEntryId = "";
                        string strSearchKey = "";
                        string strDescription = "";
                        ItemFilingInfo itemFilingInfo = currEntryId as ItemFilingInfo;

                        if (itemFilingInfo != null)
                        {
                            strEntryId = itemFilingInfo.EntryId;
                            strSearchKey = itemFilingInfo.SearchKey;
                            strDescription = itemFilingInfo.Description;
                        }
                        else
                        {
                            // Items that are not ItemFilingInfo must be entry-ID strings. Any
                            // other type throws InvalidCastException here, and the outer catch
                            // then ends the whole loop.
                            strEntryId = (string)currEntryId;
                        }

                        if (arEmailsToPick == null)
                        {
                            arEmailsToPick = new Hashtable[nEmailsToPickPerRequest];
                        }

                        Hashtable htTuple = new Hashtable();
                        htTuple.Add(CONSTANTS.EMail, strEntryId);
                        htTuple.Add(CONSTANTS.SearchKey, strSearchKey);
                        htTuple.Add(CONSTANTS.Description, strDescription);

                        arEmailsToPick[nItemsIndex++] = htTuple;

                        // nItemsCount counts the items not yet sent. With 5 items and 2 per chunk
                        // it goes 5, 3, 1. The last chunk is sent at 1 item, and its array of
                        // length 2 keeps a null second slot.
                        if ((nItemsIndex == nEmailsToPickPerRequest) || (nItemsIndex == nItemsCount))
                        {
                            foreach (CompactLocations batch in batchedDestinations)
                            {
                                // htParams is the caller's table. Hashtable.Add throws on an
                                // existing key, so the Destinations entry is removed after each
                                // call, and the table ends without that key, as it came in.
                                htParams.Add(CONSTANTS.Destinations, batch.ToHashTables());

                                int nAddFilingReqRes = agent.FilingRequests.Add(htParams, arEmailsToPick, profile);
                                if (nAddFilingReqRes > 0)
                                {
                                    lstAddFilingReqRes.Add(nAddFilingReqRes);
                                }

                                htParams.Remove(CONSTANTS.Destinations);
                            }

                            nItemsCount -= nEmailsToPickPerRequest;
                            nItemsIndex = 0;
                            arEmailsToPick = null;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            Log.TraceExit();
            return lstAddFilingReqRes;
        }

        /// <summary>
        /// Reads up to nMaxRows filing tasks after nLastRequestID that are not older than
        /// dtNotOlderThan, and passes ConfigFileReader.FilingRetryCount along. Returns null when
        /// there is no agent or an error is logged.
        /// </summary>
        public Dictionary<int, Hashtable> GetFilingTasks(int nLastRequestID, DateTime dtNotOlderThan, int nMaxRows)
        {
            Dictionary<int, Hashtable> lstFilingTasks = null;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    lstFilingTasks = agent.FilingTasks.Select(nLastRequestID, ConfigFileReader.FilingRetryCount, nMaxRows, dtNotOlderThan);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return lstFilingTasks;
        }

        /// <summary>
        /// Returns the agent's dictionary as it comes back, or null when no WQueryAgent exists or
        /// an error is logged.
        /// </summary>
        public Dictionary<int, TrackerJobs> GetPendingTrackerRequestIds()
        {
            Dictionary<int, TrackerJobs> lstFilingTasks = null;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    lstFilingTasks = agent.TrackerJobs.GetPendingTrackerRequestIds(ConfigFileReader.FilingRetryCount);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }
            return lstFilingTasks;
        }

        /// <summary>
        /// Caps the result at 100 rows.
        /// </summary>
        public FilingTasks GetAllFilingTasks(List<int> listRequestIDs)
        {
            return GetAllFilingTasks(listRequestIDs, 100);
        }

        /// <summary>
        /// Returns null when no WQueryAgent exists or an error is logged. FilingRetryCount from the
        /// config is passed to the agent.
        /// </summary>
        public FilingTasks GetAllFilingTasks(List<int> listRequestIDs, int nMaxRows)
        {
            FilingTasks lstFilingTasks = null;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    lstFilingTasks = agent.FilingTasks.SelectAll(listRequestIDs, ConfigFileReader.FilingRetryCount, nMaxRows);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return lstFilingTasks;
        }

        /// <summary>
        /// Also passes ConfigFileReader.FilingRetryCount. Returns null when there is no agent or an
        /// error occurs.
        /// </summary>
        public TrackerJobs GetAllTrackerJobs(List<int> listRequestIDs)
        {
            TrackerJobs lstFilingTasks = null;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    lstFilingTasks = agent.TrackerJobs.GetAllTrackerJobs(listRequestIDs, ConfigFileReader.FilingRetryCount);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return lstFilingTasks;
        }

        /// <summary>
        /// Returns the agent's result, or -1 when no WQueryAgent exists or an error occurs.
        /// filingTask must not be null, because it is read for the log line before the try.
        /// </summary>
        public int UpdateEMFilingTaskStatus(IFilingTask filingTask, int taskStatus)
        {
            int nUpdateFilingTaskStatus = -1;
            Log.Debug($"Updating TaskID: {filingTask.TaskID} to status = {taskStatus} and FilingDocumentID {(filingTask.FilingDocumentID == null ? "null" : filingTask.FilingDocumentID)}");

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    nUpdateFilingTaskStatus = agent.FilingTasks.UpdateStatus(filingTask, taskStatus);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return nUpdateFilingTaskStatus;
        }

        /// <summary>
        /// Sets the document ID on the tracker job whose ID is the task's TaskID. A null task
        /// throws inside the try and gives false.
        /// </summary>
        public bool SetDocumentIdOnTrackerJob(IFilingTask filingTask, string documentID)
        {
            bool retVal = false;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    retVal = agent.TrackerJobs.SetDocumentIdOnTrackerJob(filingTask.TaskID, documentID);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Increments the retry counts for the RequestID of every task in the set with one agent
        /// call. Null input gives false.
        /// </summary>
        public bool IncrementEMTaskRetryCount(FilingTasks filingTasks)
        {
            bool bRetVal = false;

            if (filingTasks != null)
            {
                try
                {
                    if (TryGetAgent<WQueryAgent>(out var agent))
                    {
                        List<int> listRequestIDs = filingTasks.GetTasks().ConvertAll(x => x.RequestID);
                        bRetVal = agent.FilingTasks.IncrementRetryCount(listRequestIDs);
                    }
                }
                catch (Exception e)
                {
                    bRetVal = false;
                    WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Increments the retry count for one task's RequestID. Null input gives false.
        /// </summary>
        public bool IncrementEMTaskRetryCount(IFilingTask task)
        {
            bool bRetVal = false;

            if (task != null)
            {
                try
                {
                    if (TryGetAgent<WQueryAgent>(out var agent))
                    {
                        bRetVal = agent.FilingTasks.IncrementRetryCount(task.RequestID);
                    }
                }
                catch (Exception e)
                {
                    bRetVal = false;
                    WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Returns false when no WQueryAgent exists or an error is logged.
        /// </summary>
        public bool IncrementTrackerJobRetryCount(int jobId)
        {
            bool bRetVal = false;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    bRetVal = agent.TrackerJobs.IncrementTrackerJobRetryCount(jobId);
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return bRetVal;
        }

        /// <summary>
        /// Returns false when no WQueryAgent exists or an error is logged.
        /// </summary>
        public bool UpdateTrackerJobStatus(int jobId, int statusCode)
        {
            bool bRetVal = false;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    bRetVal = agent.TrackerJobs.UpdateTrackerJobStatus(jobId, statusCode);
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return bRetVal;
        }

        /// <summary>
        /// -1 means no agent or a logged error. Any other value comes from the agent.
        /// </summary>
        public int UpdateFilingStatus(Hashtable htParams)
        {
            int nUpdateFilingStatus = -1;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    nUpdateFilingStatus = agent.FilingRequests.UpdateFilingStatuses(htParams);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return nUpdateFilingStatus;
        }

        /// <summary>
        /// Deletes requests older than a grace period in days, taken from NoOfDaysBeforeDelete in
        /// htParams or 180 when that key is absent. The value goes through ToString and
        /// Convert.ToInt32, so "30" and 30 both give 30. Text that is not a number throws, is
        /// logged, and gives -1, and so does a null htParams.
        /// </summary>
        public int DeleteOldFilingRequests(Hashtable htParams)
        {
            int nDeleteOldFilingRes = -1;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    int nTolerableGracePeriod = 180;

                    if (htParams["NoOfDaysBeforeDelete"] != null)
                    {
                        nTolerableGracePeriod = Convert.ToInt32(htParams["NoOfDaysBeforeDelete"].ToString());
                    }

                    nDeleteOldFilingRes = agent.FilingRequests.DeleteOldFilingRequests(nTolerableGracePeriod);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return nDeleteOldFilingRes;
        }

        /// <summary>
        /// Looks up the request for one email and one location. EMail and Location must both be
        /// present and non-empty; otherwise -1 is returned without a query.
        /// </summary>
        public int GetRequestID(Hashtable htParams)
        {
            int nRequestID = -1;

            try
            {
                if (!TryGetAgent<WQueryAgent>(out var agent))
                {
                    return nRequestID;
                }

                String sMoniker = string.Empty, sEntryId = string.Empty;

                if (htParams["EMail"] != null)
                {
                    sEntryId = htParams["EMail"].ToString();
                }

                if (htParams["Location"] != null)
                {
                    sMoniker = htParams["Location"].ToString();
                }

                if (!String.IsNullOrEmpty(sEntryId) && !String.IsNullOrEmpty(sMoniker))
                {
                    nRequestID = agent.FilingRequests.GetRequestID(sEntryId, sMoniker);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return nRequestID;
        }

        /// <summary>
        /// -1 when no WQueryAgent exists or an error is logged.
        /// </summary>
        public int GetLastRequestID()
        {
            int nLastRequesID = -1;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    nLastRequesID = agent.FilingRequests.GetLastRequestID();
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return nLastRequesID;
        }

        //   Use QueryAgent to pass WCS prefix filtering
        public virtual List<CLinkFolder> GetLinkedFolder(string sFolderID)
        {
            List<CLinkFolder> ret = new List<CLinkFolder>();

            if (TryGetAgent<WQueryAgent>(out var agent))
            {
                // The agent's lookup for one folder still returns a list. Each row is converted,
                // and a null list gives an empty one.
                agent.LinkFolders.GetLinkFolder(sFolderID)?.ForEach(x => ret.Add(ConvertFrom(x)));
            }

            return ret;
        }

        /// <summary>
        /// Converts the folder info to the TORDETOR type before inserting it. Returns -1 when no
        /// WQueryAgent exists.
        /// </summary>
        public int InsertFolderInfo(CFolderInfo oFolderInfo)
        {
            if (!TryGetAgent<WQueryAgent>(out var agent))
            {
                return -1;
            }

            return agent.FolderInfo.InsertFolderInfo(ConvertFrom(oFolderInfo));
        }

        /// <summary>
        /// Each agent row is converted back to the local CFolderInfo type. A missing agent or a
        /// null list gives an empty list.
        /// </summary>
        public List<CFolderInfo> GetFoldersRequests(Hashtable htParams)
        {
            List<CFolderInfo> ret = new List<CFolderInfo>();

            if (TryGetAgent<WQueryAgent>(out var agent))
            {
                agent.FolderInfo.GetFoldersRequests(htParams)?.ForEach(x => ret.Add(ConvertFrom(x)));
            }

            return ret;
        }

        /// <summary>
        /// Returns false when no WQueryAgent exists, otherwise the agent's result.
        /// </summary>
        public bool UpdateFolderInfo(Hashtable htParams)
        {
            if (!TryGetAgent<WQueryAgent>(out var agent))
            {
                return false;
            }

            return agent.FolderInfo.UpdateFolderInfo(htParams);
        }

        /// <summary>
        /// Maps the two mailbox sync enum values to the matching WCSQueryAgent properties. Any
        /// other value, or a missing agent, gives null.
        /// </summary>
        public object GetBusinessObject(EFS_BUSINESSOBJECT businessObject)
        {
            if (!TryGetAgent<WCSQueryAgent>(out var agent))
            {
                return null;
            }

            object retVal = null;

            if (businessObject == EFS_BUSINESSOBJECT.EFS_BUSINESSOBJECT_MAILBOX_SYNC_BACKLOG)
            {
                retVal = agent.WMailboxSyncBackLog;
            }
            else if (businessObject == EFS_BUSINESSOBJECT.EFS_BUSINESSOBJECT_MAILBOX_SYNC_CATCHUP)
            {
                retVal = agent.WMailboxSyncCatchup;
            }

            return retVal;
        }

        /// <summary>
        /// Static, so it uses the shared database without an instance. sClient and sMatter keep the
        /// caller's values when no agent exists or an error is logged.
        /// </summary>
        public static void GetClientMatter(string sMoniker, string sFolderPath, ref string sClient, ref string sMatter)
        {
            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    agent.Locations.GetClientMatter(sMoniker, sFolderPath, ref sClient, ref sMatter);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }
        }

        /// <summary>
        /// Returns null when no WQueryAgent exists or an error is logged.
        /// </summary>
        public virtual Hashtable[] GetFolderPathsByMoniker(string[] sMonikers)
        {
            Hashtable[] htResults = null;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    htResults = agent.Locations.GetFolderPathsByMoniker(sMonikers);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return htResults;
        }

        /// <summary>
        /// Returns null when no WQueryAgent exists or an error is logged.
        /// </summary>
        public virtual Hashtable GetLocationByMoniker(string sMoniker)
        {
            Hashtable htResult = null;

            try
            {
                if (TryGetAgent<WQueryAgent>(out var agent))
                {
                    htResult = agent.Locations.GetLocationByMoniker(sMoniker);
                }
            }
            catch (Exception e)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.ToString());
            }

            return htResult;
        }

        /// <summary>
        /// Copies the eight folder-info fields one by one into the TORDETOR type, and a null input
        /// gives null. A field added to either type also has to be copied here and in the reverse
        /// overload below.
        /// </summary>
        private static TORDETOR.CFolderInfo ConvertFrom(CFolderInfo oFolderInfo)
        {
            TORDETOR.CFolderInfo ret = null;

            if (oFolderInfo != null)
            {
                ret = new TORDETOR.CFolderInfo();
                ret.m_bCopy = oFolderInfo.m_bCopy;
                ret.m_nItemsCount = oFolderInfo.m_nItemsCount;
                ret.m_nRequestID = oFolderInfo.m_nRequestID;
                ret.m_nTaskStatus = oFolderInfo.m_nTaskStatus;
                ret.m_sOutlookFolderEntryID = oFolderInfo.m_sOutlookFolderEntryID;
                ret.m_sOutlookFolderName = oFolderInfo.m_sOutlookFolderName;
                ret.m_sStoreEntryID = oFolderInfo.m_sStoreEntryID;
                ret.m_sWorkFolderID = oFolderInfo.m_sWorkFolderID;
            }

            return ret;
        }

        /// <summary>
        /// Copies the same eight fields in the reverse direction, from the TORDETOR type to the
        /// local one.
        /// </summary>
        private static CFolderInfo ConvertFrom(TORDETOR.CFolderInfo oFolderInfo)
        {
            CFolderInfo ret = null;

            if (oFolderInfo != null)
            {
                ret = new CFolderInfo();
                ret.m_bCopy = oFolderInfo.m_bCopy;
                ret.m_nItemsCount = oFolderInfo.m_nItemsCount;
                ret.m_nRequestID = oFolderInfo.m_nRequestID;
                ret.m_nTaskStatus = oFolderInfo.m_nTaskStatus;
                ret.m_sOutlookFolderEntryID = oFolderInfo.m_sOutlookFolderEntryID;
                ret.m_sOutlookFolderName = oFolderInfo.m_sOutlookFolderName;
                ret.m_sStoreEntryID = oFolderInfo.m_sStoreEntryID;
                ret.m_sWorkFolderID = oFolderInfo.m_sWorkFolderID;
            }

            return ret;
        }

        /// <summary>
        /// Copies the six link-folder fields from the TORDETOR type into the local CLinkFolder, and
        /// a null input gives null.
        /// </summary>
        private static CLinkFolder ConvertFrom(TORDETOR.CLinkFolder oLinkFolder)
        {
            CLinkFolder ret = null;

            if (oLinkFolder != null)
            {
                ret = new CLinkFolder();
                ret.m_iServerSid = oLinkFolder.m_iServerSid;
                ret.m_strDatabase = oLinkFolder.m_strDatabase;
                ret.m_strFolderEntryID = oLinkFolder.m_strFolderEntryID;
                ret.m_strFolderID = oLinkFolder.m_strFolderID;
                ret.m_strFolderName = oLinkFolder.m_strFolderName;
                ret.m_strStoreEntryID = oLinkFolder.m_strStoreEntryID;
            }

            return ret;
        }

        /// <summary>
        /// Returns null when no WQueryAgent exists.
        /// </summary>
        public virtual IWEnumerableProfile GetProfileForRequest(int nRequestID)
        {
            if (!TryGetAgent<WQueryAgent>(out var agent))
            {
                return null;
            }

            return agent.FilingRequests.GetProfileForRequest(nRequestID);
        }

        /// <summary>
        /// Parses a luggage tag from the Outlook mail's subject. If one is found, it first asks for
        /// suggestions by that tag. When none come back, it resolves the tag's folder into the
        /// store through ResolveFolder, queries by the tag again and sets bTriedToResolve. The
        /// chosen row and path are then taken from whatever rows htResults finally holds. If
        /// initialized and the argument is not a MailItem, reading the subject throws, the
        /// exception is logged, and null is returned.
        /// </summary>
        public virtual Hashtable[] GetFilingSuggestionUsingLuggageTag(object OutlookMailItem, ref Hashtable oSuggestion, ref string strFolderPath, ref bool bTriedToResolve)
        {
            Log.TraceEnter();

            MailItem msg = OutlookMailItem as MailItem;
            Hashtable htInput = new Hashtable();
            Hashtable[] htResults = null;
            try
            {
                oSuggestion = null;
                if (m_bIntialized)
                {
                    string subject = msg.Subject;
                    // Writes 0 to the registry value on every call.
                    RefreshSuggestions = false;
                    bool bFoundInSubject = false;

                    if (LuggageTag.TryParse(subject, out var luggageTag))
                    {
                        // Try GetFilingSuggestionUsingSubject again as some emails has invalid FolderPath
                        htResults = GetFilingSuggestionUsingSubject(subject, ref oSuggestion, ref strFolderPath);
                        bFoundInSubject = htResults != null && htResults.Any();

                        if (!bFoundInSubject)
                        {
                            Log.Debug("Completed Searching luggage tag in subject.");
                            // The folder is added to the store before the tag query that follows
                            // runs.
                            ResolveFolder(msg, luggageTag);

                            lock (InstanceLock)
                            {
                                SetInputParam(ref htInput, "LuggageTag", luggageTag.NormalizedTag);
                                // Filed emails don't belong to anyone, so use the real agent
                                if (TryGetAgent<WQueryAgent>(out var agent))
                                {
                                    // htInput holds the LuggageTag key at this point, as in the
                                    // MAPI overload.
                                    htResults = agent.Locations.GetSuggestions(htInput);
                                }
                            }

                            bTriedToResolve = true;
                        }
                    }

                    if (!bFoundInSubject)
                    {
                        Log.Debug("Subject does not contain a valid luggage tag.");
                    }
                }

                // Computed again here from the final htResults, even after the subject lookup
                // already set it. With no rows it becomes an empty string and oSuggestion stays
                // null.
                strFolderPath = GetFolderPath(htResults, ref oSuggestion);
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, "iWovEFSWrapper.GetFilingSuggestionUsingLuggageTag");
            }

            Log.TraceExit();
            return htResults;
        }

        /// <summary>
        /// MAPI counterpart of the Outlook method above, with the same steps. ResolveFolder
        /// receives the MAPIExMessage directly.
        /// </summary>
        public virtual Hashtable[] GetFilingSuggestionUsingLuggageTagEx(MAPIExMessage oMsg, ref Hashtable oSuggestion, ref string strFolderPath, ref bool bTriedToResolve)
        {
            Log.TraceEnter();

            Hashtable htInput = new Hashtable();
            Hashtable[] htResults = null;
            try
            {
                oSuggestion = null;
                if (m_bIntialized)
                {
                    string subject = oMsg.Subject;
                    RefreshSuggestions = false;
                    Log.Debug("******* Searching luggage tag in subject...");
                    bool bFoundInSubject = false;

                    if (LuggageTag.TryParse(subject, out var luggageTag))
                    {
                        // Try GetFilingSuggestionUsingSubject again as some emails has invalid FolderPath
                        htResults = GetFilingSuggestionUsingSubject(subject, ref oSuggestion, ref strFolderPath);
                        bFoundInSubject = htResults != null && htResults.Any();

                        if (!bFoundInSubject)
                        {
                            Log.Debug("Completed Searching luggage tag in subject.");
                            ResolveFolder(oMsg, luggageTag);

                            lock (InstanceLock)
                            {
                                SetInputParam(ref htInput, "LuggageTag", luggageTag.NormalizedTag);
                                // Filed emails don't belong to anyone, so use the real agent
                                if (TryGetAgent<WQueryAgent>(out var agent))
                                {
                                    htResults = agent.Locations.GetSuggestions(htInput);
                                }
                            }

                            bTriedToResolve = true;
                        }
                    }

                    if (!bFoundInSubject)
                    {
                        Log.Debug("Subject does not contain a valid luggage tag.");
                    }
                }

                strFolderPath = GetFolderPath(htResults, ref oSuggestion);
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, "iWovEFSWrapper.GetFilingSuggestionUsingLuggageTag");
            }

            Log.TraceExit();
            return htResults;
        }

        /// <summary>
        /// Queries suggestions by the normalized luggage tag parsed from a subject. A subject
        /// without a tag runs no query and returns null with an empty folder path.
        /// </summary>
        public virtual Hashtable[] GetFilingSuggestionUsingSubject(string subject, ref Hashtable oSuggestion, ref string strFolderPath)
        {
            Log.TraceEnter();

            Hashtable htInput = new Hashtable();
            Hashtable[] htResults = null;
            try
            {
                oSuggestion = null;
                if (m_bIntialized)
                {
                    RefreshSuggestions = false;
                    bool bFound = false;

                    if (LuggageTag.TryParse(subject, out var luggageTag))
                    {
                        Log.Debug($"Subject contains a valid luggage tag. Trying to get filing location from luggage tag {luggageTag.NormalizedTag ?? "null"}.");
                        // htInput belongs to this call only, so filling it needs no lock. Only the
                        // agent query is serialised.
                        SetInputParam(ref htInput, "LuggageTag", luggageTag.NormalizedTag);
                        lock (InstanceLock)
                        {
                            // Filed emails don't belong to anyone, so use the real agent
                            if (TryGetAgent<WQueryAgent>(out var agent))
                            {
                                htResults = agent.Locations.GetSuggestions(htInput);
                            }
                        }

                        bFound = htResults != null && htResults.Any();

                        if (!bFound)
                        {
                            Log.Debug("Completed Searching luggage tag in subject.");
                        }
                    }

                    if (!bFound)
                    {
                        Log.Debug("Subject does not contain a valid luggage tag.");
                    }
                }

                strFolderPath = GetFolderPath(htResults, ref oSuggestion);
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, "iWovEFSWrapper.GetFilingSuggestionUsingLuggageTag");
            }

            Log.TraceExit();
            return htResults;
        }

        /// <summary>
        /// Queries suggestions by conversation index. A null or empty index, or not being
        /// initialized, gives null and an empty folder path.
        /// </summary>
        public virtual Hashtable[] GetFilingSuggestionUsingConversation(string strConvIndex, ref Hashtable oSuggestion, ref string strFolderPath)
        {
            Log.TraceEnter();

            Hashtable htInput = new Hashtable();
            Hashtable[] htResults = null;
            try
            {
                Log.Debug("trying to get suggestion using convindex " + (strConvIndex ?? "null"));
                oSuggestion = null;
                if (!m_bIntialized)
                {
                    Log.Warn("not initialized");
                }
                else
                {
                    RefreshSuggestions = false;
                    if (!string.IsNullOrEmpty(strConvIndex))
                    {
                        SetInputParam(ref htInput, "ConversationThread", strConvIndex);
                        lock (InstanceLock)
                        {
                            // Filed emails don't belong to anyone, so use the real agent
                            if (TryGetAgent<WQueryAgent>(out var agent))
                            {
                                htResults = agent.Locations.GetSuggestions(htInput);
                            }
                        }

                        SetInputParam(ref htInput, "ConversationThread", "");
                    }
                }

                strFolderPath = GetFolderPath(htResults, ref oSuggestion);
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, "iWovEFSWrapper.GetFilingSuggestionUsingConversation");
            }

            Log.TraceExit();
            return htResults;
        }

        /// <summary>
        /// Queries suggestions by the mail's actor list. The argument may be an Outlook MailItem, a
        /// MAPIExMessage, or an actor string used as it is. Any other type, or an empty actor list,
        /// runs no query. DisableDefaultSuggestion is honoured unless IsForce is set.
        /// </summary>
        public virtual Hashtable[] GetFilingSuggestionUsingActors(object OutlookMailItem, ref Hashtable oSuggestion, ref string strFolderPath)
        {
            Log.TraceEnter();

            Hashtable htInput = new Hashtable();
            Hashtable[] htResults = null;
            try
            {
                oSuggestion = null;
                if (m_bIntialized)
                {
                    if (IsForce == false && ConfigFileReader.DisableDefaultSuggestion == 1)
                    {
                        Log.Debug("DefaultSuggestion is disabled.");
                    }
                    else
                    {
                        // The query sends an empty ConversationThread together with Actors.
                        SetInputParam(ref htInput, "ConversationThread", "");
                        string sActors = "";

                        if (OutlookMailItem is MailItem)
                        {
                            sActors = GetActors(OutlookMailItem);
                        }
                        else if (OutlookMailItem is MAPIExMessage)
                        {
                            sActors = GetActorsEx(OutlookMailItem as MAPIExMessage);
                        }
                        else if (OutlookMailItem is string)
                        {
                            sActors = (string)OutlookMailItem;
                        }

                        if (!string.IsNullOrEmpty(sActors))
                        {
                            SetInputParam(ref htInput, "Actors", sActors);
                            lock (InstanceLock)
                            {
                                // Filed emails don't belong to anyone, so use the real agent
                                if (TryGetAgent<WQueryAgent>(out var agent))
                                {
                                    htResults = agent.Locations.GetSuggestions(htInput);
                                }
                            }
                        }
                    }
                }

                strFolderPath = GetFolderPath(htResults, ref oSuggestion);
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, "iWovEFSWrapper.GetFilingSuggestion");
            }

            Log.TraceExit();
            return htResults;
        }

        /// <summary>
        /// Picks the first row that has a FolderPath key, stores it in oSuggestion and in the
        /// instance cache m_htLastSuggestion, and returns its path text. Later rows are ignored, so
        /// rows [FolderPath P, FolderPath Q] give P only. With no such row the result is empty and
        /// oSuggestion keeps its value.
        /// </summary>
        private string GetFolderPath(Hashtable[] htResults, ref Hashtable oSuggestion)
        {
            string strLocationsPath = "";

            if (htResults != null && htResults.Any())
            {
                StringBuilder loc = new StringBuilder();

                for (int i = 0; i < htResults.Length; i++)
                {
                    Hashtable ht = htResults[i];

                    if (ht != null)
                    {
                        try
                        {
                            if (ht.Contains(FOLDER_PATH))
                            {
                                if (i > 0)
                                {
                                    loc.Append("; ");
                                }

                                // A null FolderPath value throws on ToString. The catch logs it
                                // and the scan moves on to the next row.
                                loc.Append(ht[FOLDER_PATH].ToString());
                                oSuggestion = ht;
                                m_htLastSuggestion = ht;
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Debug("Exception when reading FolderPath: ");
                            Log.PublishException(ExceptionType.Error, e, e.ToString());
                        }
                    }
                }

                strLocationsPath = loc.ToString();
                Log.Info("Suggestions: " + strLocationsPath);
            }
            else
            {
                Log.Debug("Input htresults is empty");
            }

            return strLocationsPath;
        }

        /// <summary>
        /// Builds the actor list for an Outlook mail. Unsent mail uses the Outlook item with the
        /// session, owner address and ignore address. Sent mail is read through a MAPIExMessage
        /// that shares its MAPIOBJECT, using the registered domains and current user, and is then
        /// detached. Errors are logged and give an empty string.
        /// </summary>
        private string GetActors(object OutlookMailItem)
        {
            string recipients = string.Empty;

            try
            {
                MailItem msg = OutlookMailItem as MailItem;

                if (msg.Sent == false)
                {
                    recipients = MailData.GetRecipientsList(msg, m_MXSession, DefaultStoreOwnerSmtpAddress, _ignoreEmailAddress);
                }
                else
                {
                    MAPIExMessage msgMAPI = MyThisAddIn.CreateMAPIExMessage();
                    msgMAPI.MAPIOBJECT = msg.MAPIOBJECT;
                    recipients = MailData.GetRecipientsList(msgMAPI, RegisteredDomains, m_sCurrentUser);
                    msgMAPI.Detach();
                }
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, "iWovEFSWrapper.GetActors");
            }

            return recipients;
        }

        /// <summary>
        /// Static because it reads only static state: the registered domains and the current user.
        /// Errors are logged and give an empty string.
        /// </summary>
        private static string GetActorsEx(MAPIExMessage msg)
        {
            string recipients = string.Empty;

            try
            {
                // No MAPIExMessage.Detach needed because not used with for loop or called everytime
                recipients = MailData.GetRecipientsList(msg, RegisteredDomains, m_sCurrentUser);
            }
            catch (Exception e)
            {
                Log.PublishException(ExceptionType.Error, e, "iWovEFSWrapper.GetActors");
            }

            return recipients;
        }

        /// <summary>
        /// Returns an empty FilingTasks, not null, when no WQueryAgent exists.
        /// </summary>
        public virtual IFilingTasks SelectTasksByEntryIdOrSearchKey(string sEntryId, string sSearchKey, int nMaxRows)
        {
            if (!TryGetAgent<WQueryAgent>(out var agent))
            {
                return new FilingTasks();
            }

            return agent.FilingTasks.SelectByEntryIdOrSearchKey(sEntryId, sSearchKey, nMaxRows);
        }

        /// <summary>
        /// Gets the agent from the shared database by type. Returns false when Database is null or
        /// its Agent is not a T. Each caller returns its own fallback value when this gives false.
        /// </summary>
        private static bool TryGetAgent<T>(out T agent) where T : class
        {
            agent = Database?.Agent as T;
            return agent != null;
        }
    }
}

/*
 * Finds mail in the default MAPI store that needs filing and uploads it in batches. The mail comes
 * from two search folders created under the store root, one for inbox filing and one for retries.
 * Invoke drives each pass: it runs a helper cleanup process, gathers email domains from every
 * configured server, resolves and caches the store and folder handles on Scheduler.Instance, and
 * re-applies the search criteria when the copy saved in RegistryOptions is stale. It then hands
 * batches to ImportEmails, which checks each message's firm id and sender, uploads it through a
 * message wrapper, and clears or keeps its retry property. Folder handles live on
 * Scheduler.Instance, so they persist between passes until Invoke drops the filer folder after a
 * failed criteria update.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using weldaVo.Utilities;
using weldaVo.IWInterfaces;
using System.Collections.Generic;
using Interop.MIVONOR;
using dalveMex;
using seldeRel;

using Log = weldaVo.Utilities.Log;

namespace iwWCS
{
    public class InboxFiler
    {
        /// <summary>
        /// Single shared instance, created when the class is first used; the private setter stops
        /// callers from replacing it.
        /// </summary>
        static public InboxFiler Instance { get; private set; } = new InboxFiler();
        /// <summary>
        /// Email domains collected by Invoke from server settings. The list is never cleared, so
        /// domains from earlier passes stay, and the Contains check keeps each one once. It feeds
        /// both the search criteria and Upload.
        /// </summary>
        protected List<string> m_listSubdomain = new List<string>();

        /// <summary>
        /// Passed as the folder-type argument to CreateFolder for both search folders.
        /// </summary>
        const int SEARCH_FOLDER = 2;
        /// <summary>
        /// Item count requested per fetch, and also the floor for the per-pass total in
        /// ProcessAllEMails.
        /// </summary>
        const int BATCH_SIZE = 200;

        const string SEARCH_FOLDER_NAME = "imWCSInboxFiler";
        const string RETRY_FILING_SEARCH_FOLDER_NAME = "imWCSRetryFiler";

        /// <summary>
        /// -1 means no override; otherwise it is compared against ECFilerType values in
        /// CreateAndSetSearchCriteria to switch filer modes on regardless of configuration.
        /// </summary>
        private int m_iFilerTypeForUnitTest = -1;

        public static void EnableInboxFilerForUnitTesting()
        {
            // In Unit Test the Outlook is not Outlook is not running when the Inbox Filer starts.
            Scheduler.Instance.SetOutlookLogonForUnitTest(true);
        }

        public void SetFilerTypeForUnitTest(int iFilerType)
        {
            // Negative values are ignored, so once an override is set this method cannot reset it
            // to -1.
            if (iFilerType >= 0)
            {
                m_iFilerTypeForUnitTest = iFilerType;
            }
        }

        /// <summary>
        /// Reports false when the filer search folder has not been created yet or reading it
        /// throws, so callers then rely only on the change check.
        /// </summary>
        protected static bool IsSearchCriteriaEmpty()
        {
            Log.TraceEnter();

            bool bIsEmpty = false;

            try
            {
                if (Scheduler.Instance.m_MXInboxFilerFolder != null)
                {
                    bIsEmpty = Scheduler.Instance.m_MXInboxFilerFolder.IsSearchCriteriaEmpty;
                }

            }
            catch (Exception ex)
            {
                Log.Error("Catched exception: '" + ex.Message + "'");
            }

            Log.TraceExit(String.Format("{0}", bIsEmpty));
            return bIsEmpty;
        }

        /// <summary>
        /// True when the registry still holds criteria version 1, or when the date-stripped
        /// criteria differ or are due for renewal; either way the folder's criteria are set again.
        /// </summary>
        protected static bool IsSearchCriteriaChanged(string sSrchCriteria)
        {
            return IsUpdateSearchCriteria() || IsSearchCriteriaDateChanged(sSrchCriteria);
        }

        protected static bool IsUpdateSearchCriteria()
        {
            // SaveSearchCriteriaInConfig writes 2 here after each successful update, so this is
            // true only until the first update succeeds.
            return RegistryOptions.SearchCriteriaVersion == 1;
        }

        /// <summary>
        /// Compares everything before 'LstSync:' in the new criteria with the saved string, then
        /// ages the saved timestamp. Any exception yields true, for example a missing marker that
        /// makes Substring receive -1, or an unparsable date.
        /// </summary>
        protected static bool IsSearchCriteriaDateChanged(string sSrchCriteria)
        {
            bool bRet = true;

            try
            {
                // Find the index of last search string without Date
                int index = 0;
                string sLastSrtCriteriaWODate = "";
                index = sSrchCriteria.IndexOf("LstSync:");
                // For 'FID:X#...#LstSync:<now>' this keeps 'FID:X#...#', the part that changes
                // only with configuration.
                sLastSrtCriteriaWODate = sSrchCriteria.Substring(0, index);

                string timeAndDateStr = string.Empty;

                // Read the saved search criteria
                string strInSearchCriteria = RegistryOptions.InboxFilerSearchCriteria;

                // An empty or absent saved string leaves bRet true, which forces an update.
                if (!String.IsNullOrEmpty(strInSearchCriteria))
                {
                    bRet = !strInSearchCriteria.Contains(sLastSrtCriteriaWODate);
                }
                if (!bRet)
                {
                    // The saved timestamp follows the 8-character marker 'LstSync:'. A marker at
                    // index 0, or no marker, also forces an update.
                    index = strInSearchCriteria.IndexOf("LstSync:");

                    if (index > 0)
                    {
                        timeAndDateStr = strInSearchCriteria.Substring(index + 8, strInSearchCriteria.Length - (index + 8));
                    }
                    else
                    {
                        bRet = true;
                    }
                }

                // Do not regress the search criteria unless this is a weekend day (Saturday, Sunday).
                // Or more than two weeks have elapsed since the last regression.
                if (!bRet)
                {
                    // Parsed with the current culture, matching the DateTime.Now.ToString() used
                    // when the criteria string was built.
                    DateTime prevDateTime = DateTime.Parse(timeAndDateStr);
                    TimeSpan duration = DateTime.Now - prevDateTime;
                    // Example: a save made 8 days ago gives true on a Saturday but false on a
                    // Wednesday; a save made 15 days ago gives true on any day.
                    if ((duration.TotalDays >= 7 && (DateTime.Now.DayOfWeek == DayOfWeek.Sunday || DateTime.Now.DayOfWeek == DayOfWeek.Saturday)) ||
                        duration.TotalDays >= 14)
                    {
                        bRet = true;
                    }
                    else
                    {
                        bRet = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Exception while reading InboxFilerSearchCriteria: " + ex.Message);
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Stores the full string, including the LstSync timestamp that later ages are measured
        /// from, and marks the criteria as version 2.
        /// </summary>
        protected static void SaveSearchCriteriaInConfig(string sSrchCriteria)
        {
            RegistryOptions.InboxFilerSearchCriteria = sSrchCriteria;
            RegistryOptions.SearchCriteriaVersion = 2;
        }

        /// <summary>
        /// Resolves and caches on Scheduler.Instance the default store, its Inbox, the Inbox's
        /// parent (message root) and that folder's parent (store root). Cached handles are reused,
        /// so only missing links are fetched. Returns true only when the store root is found, and
        /// false if MAPI logon fails or any step yields null or an empty store id.
        /// </summary>
        protected static bool GetRootFolder()
        {
            bool ret = false;

            if (Scheduler.Instance.MAPILogon() == true)
            {
                if (Scheduler.Instance.m_MXDefaultStore == null)
                {
                    Scheduler.Instance.m_MXDefaultStore = Scheduler.Instance.m_MXSession.DefaultStore;
                }

                if (Scheduler.Instance.m_MXDefaultStore == null)
                {
                    Log.Error("Could not open default mailbox");
                }
                else
                {
                    string strDefStoreid = Scheduler.Instance.m_MXDefaultStore.EntryId;

                    if (string.IsNullOrEmpty(strDefStoreid))
                    {
                        Log.Error("StoreId is empty");
                    }
                    else
                    {
                        Log.Info("Default StoreId is " + strDefStoreid);

                        if (Scheduler.Instance.m_foldInbox == null)
                        {
                            Scheduler.Instance.m_foldInbox = Scheduler.Instance.m_MXDefaultStore.GetDefaultFolder(MAPIExDefaultFolders.Inbox);
                        }

                        if (Scheduler.Instance.m_foldInbox == null)
                        {
                            Log.Warn("GetDefaultFolder couldn't find Inbox - " + strDefStoreid.ToString());
                        }

                        if (Scheduler.Instance.m_MsgFolderRoot == null && Scheduler.Instance.m_foldInbox != null)
                        {
                            // Both search folders are scoped to this folder's EntryId.
                            Scheduler.Instance.m_MsgFolderRoot = Scheduler.Instance.m_foldInbox.GetParentFolder();
                        }

                        if (Scheduler.Instance.m_MsgFolderRoot != null)
                        {
                            if (Scheduler.Instance.m_Root == null)
                            {
                                // Both search folders are created under this folder.
                                Scheduler.Instance.m_Root = Scheduler.Instance.m_MsgFolderRoot.GetParentFolder();
                            }

                            if (Scheduler.Instance.m_Root != null)
                            {
                                ret = true;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Creates the inbox filer search folder once; it needs GetRootFolder to have set m_Root
        /// first.
        /// </summary>
        protected static void GetSearchFolder()
        {
            if (Scheduler.Instance.m_MXInboxFilerFolder == null)
            {
                Scheduler.Instance.m_MXInboxFilerFolder = (MAPIExFolder) Scheduler.Instance.m_Root.CreateFolder(SEARCH_FOLDER_NAME, SEARCH_FOLDER);
            }
        }

        protected static void GetSearchFolderForRetryFiling()
        {
            if (Scheduler.Instance.m_MXRetryFilingSearchFolder == null)
            {
                Scheduler.Instance.m_MXRetryFilingSearchFolder = (MAPIExFolder) Scheduler.Instance.m_Root.CreateFolder(RETRY_FILING_SEARCH_FOLDER_NAME, SEARCH_FOLDER);
            }

            if (Scheduler.Instance.m_MXRetryFilingSearchFolder != null)
            {
                bool empty = Scheduler.Instance.m_MXRetryFilingSearchFolder.IsSearchCriteriaEmpty;
                // The retry criteria are set when the registry flag is 1 or the folder has no
                // criteria; && short-circuits, so the set call happens only in those cases. On
                // success the flag is reset to 0, so later passes leave the criteria alone unless
                // the folder loses them.
                if ((RegistryOptions.RetryFilingSearchCriteria == 1 || empty) && Scheduler.Instance.m_MXRetryFilingSearchFolder.SetRetryFilingSearchCriteria(Scheduler.Instance.m_MsgFolderRoot.EntryId))
                {
                    RegistryOptions.RetryFilingSearchCriteria = 0;
                }
            }
        }

        /// <summary>
        /// Does its work only while the filer folder handle is null, meaning the first pass or
        /// after Invoke dropped the handle; with a cached folder it returns true at once. It builds
        /// the criteria string and applies it only when it has changed or the folder's criteria are
        /// empty, saving the string on success. Returns false only when the folder cannot be
        /// created or applying the criteria fails.
        /// </summary>
        private bool CreateAndSetSearchCriteria()
        {
            Log.TraceEnter();

            bool bRet = false;
            if (Scheduler.Instance.m_MXInboxFilerFolder == null)
            {
                GetSearchFolder();
                // The retry folder is set up here too, so it is created or re-checked only when
                // the filer folder is.
                GetSearchFolderForRetryFiling();

                if (Scheduler.Instance.m_MXInboxFilerFolder != null)
                {
                    string sEmailDomains = string.Empty;
                    int tranposeHeader = 0;

                    foreach (string subdomain in m_listSubdomain)
                    {
                        // Each domain is followed by ';', giving for example 'a.com;b.com;'.
                        sEmailDomains += subdomain;
                        sEmailDomains += ";";
                    }

                    if (ConfigFileReader.ClientSideSendAndFile || m_iFilerTypeForUnitTest == (int) ECFilerType.SF)
                    {
                        // tranposeHeader works as flags: 1 for send-and-file, plus 2 for inbox
                        // filing, so both give 3 and neither gives 0.
                        tranposeHeader = 1;
                    }

                    if (ConfigFileReader.EnableInboxFiler || m_iFilerTypeForUnitTest == (int) ECFilerType.IB)
                    {
                        tranposeHeader += 2;
                    }

                    // Every value that should trigger a new search goes before '#LstSync:'.
                    // IsSearchCriteriaDateChanged compares only that prefix and uses the timestamp
                    // after it for the age check.
                    string sSearchCriteria = "FID:" + ConfigFileReader.FirmID + "#SubDm:" + sEmailDomains + "#DaysToRgrss:" + ConfigFileReader.RegressNumOfDaysInboxFiler.ToString() +
                        "#InSts:" + ConfigFileReader.EnableInboxFilerReprocessMode.ToString() +
                        "#ExcludeDrft:YES#TrnspHeader:" + tranposeHeader.ToString() + "#Ver:10.3.0.0" +
                        "#LstSync:" + DateTime.Now.ToString();

                    if (IsSearchCriteriaChanged(sSearchCriteria) || IsSearchCriteriaEmpty())
                    {
                        // Existing search results are kept unless reprocess mode is 'TRUE' in any
                        // letter case.
                        bool retainSearchFolderContent = false;
                        if (ConfigFileReader.EnableInboxFilerReprocessMode.ToUpper() != "TRUE")
                        {
                            retainSearchFolderContent = true;
                        }

                        // Builds '[' + firm id + '-', which is passed as the text to exclude.
                        string sStringToBeExcluded = "[";
                        sStringToBeExcluded += ConfigFileReader.FirmID;
                        sStringToBeExcluded += "-";

                        if (Scheduler.Instance.m_MXInboxFilerFolder.SetInboxFilerSearchCriteria(sStringToBeExcluded, sEmailDomains, ConfigFileReader.RegressNumOfDaysInboxFiler, Scheduler.Instance.m_MsgFolderRoot.EntryId, retainSearchFolderContent, tranposeHeader))
                        {
                            SaveSearchCriteriaInConfig(sSearchCriteria);
                            bRet = true;
                        }
                    }
                    else
                    {
                        // The criteria are unchanged and not empty, so the folder is usable as it
                        // is.
                        bRet = true;
                    }
                }
            }
            else
            {
                bRet = true;
            }

            Log.TraceExit(String.Format("{0}", bRet));
            return bRet;
        }

        /// <summary>
        /// Uploads each message in the fetched batch. Always returns true; per-message problems are
        /// only logged or left for retry. Stops early when the scheduler reports a shutdown event,
        /// leaving the remaining items for a later pass.
        /// </summary>
        protected bool ImportEmails(ref object objLatestItems, string sStoreid)
        {
            Log.TraceEnter();

            if (objLatestItems == null)
            {
                Log.Warn("No latest items");
                Log.TraceExit();
                return true;
            }

            // A result that is not an array is treated like an empty batch.
            System.Array arrMsgs = objLatestItems as System.Array;

            if (arrMsgs == null)
            {
                Log.Debug("Didn't find any emails for Inbox Filer");
                Log.TraceExit();
                return true;
            }

            int iCount = arrMsgs.GetLength(0);

            if (iCount > 0)
            {
                Log.Info(string.Format("Found {0} items for Inbox Filer", iCount));
            }

            for (int ia = 0; ia < iCount; ia++)
            {
                if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                {
                    break;
                }
                MAPIExMessage objMessage = arrMsgs.GetValue(ia) as MAPIExMessage;

                if (objMessage != null)
                {
                    // Before uploading the message to weldaVo, check if it has valid Firm ID in the subject 
                    LuggageTag objLuggageTag;
                    // The firm id comes from the subject's tag first and stays empty when no tag
                    // parses.
                    bool checkIdInSubject = LuggageTag.TryParse(objMessage.Subject, out objLuggageTag);
                    string sFirmId = string.Empty;
                    if (checkIdInSubject && objLuggageTag != null)
                    {
                        sFirmId = objLuggageTag.FirmId;
                        Log.Debug("Subject firm id = '" + sFirmId + "'");
                    }

                    bool validFirmId = InboxFilerLocations.IsValidFirmID(sFirmId);
                    // To check backward compatibility if Firm Id is not present in subject, then find ID from header 
                    if (!validFirmId)
                    {
                        Log.Debug("The subject has invalid firm id; check header value");
                        string firmIdHeader = InboxFilerLocations.GetFirmIDXHeader(objMessage);
                        Log.Debug("Header firm id = '" + firmIdHeader + "'");

                        // Only a non-empty header id that fails validation causes a skip. An empty
                        // header lets the message go on to upload even without a valid subject id.
                        if (!string.IsNullOrEmpty(firmIdHeader) && !InboxFilerLocations.IsValidFirmID(firmIdHeader))
                        {
                            Log.Info("Skipping the email message with firm id '" + firmIdHeader + "' and subject '" + objMessage.Subject + "'");
                            // Setting the flag to FALSE, clearing the retry property and saving
                            // records that the message should not be filed again.
                            objMessage.ProcessInboxFiler = "FALSE";
                            objMessage.ClearRetryFilingProperty();
                            objMessage.SaveChanges();
                            continue;
                        }
                    }

                    // The using block disposes the wrapper on every path out, including each
                    // continue.
                    using (IMapiMessageWrapper wrapper = MapiMessageWrapper.GetInstance(objMessage, sStoreid))
                    {
                        // When only send-and-file is on, messages not sent by this user are marked
                        // not to be sent-filed and skipped.
                        if (!ConfigFileReader.EnableInboxFiler && ConfigFileReader.ClientSideSendAndFile && !IsSentByCurrentUser(objMessage))
                        {
                            objMessage.ProcessSentFiler = "FALSE";
                            objMessage.ClearRetryFilingProperty();
                            objMessage.SaveChanges();
                            // Don't process the message since it is not sent by the current user and inbox filer is not enabled
                            continue;
                        }

                        if (!String.IsNullOrEmpty(ConfigFileReader.SentFilerCustomHeader) && MessageUploader.GetFilingType(wrapper.MXMessage) == WSFilingTypes.SentItem)
                        {
                            var headerValue = wrapper.MXMessage.SafeGetCustomProp(ConfigFileReader.SentFilerCustomHeader);
                            // Sent items without the configured header are skipped without
                            // changing any property, unless the wrapper's sent-time check allows
                            // processing.
                            if (headerValue == null && !wrapper.ShouldProcessBasedOnSentTime())
                            {
                                Log.Debug($"Configured custom header \"{ConfigFileReader.SentFilerCustomHeader}\" Missing - skipping: {wrapper.Subject}");
                                continue;
                            }
                            else
                            {
                                Log.Debug($"Custom header exists: {ConfigFileReader.SentFilerCustomHeader} - {headerValue}");
                            }
                        }

                        bool bUploadFailedTooManyTimes;
                        wrapper.Upload(m_listSubdomain, out bUploadFailedTooManyTimes);
                        // After too many failed uploads the retry property is not cleared, unlike
                        // every other outcome.
                        if (bUploadFailedTooManyTimes)
                        {
                            Log.Warn($"The network error has occured while uploading the email message");
                            continue;
                        }
                        else
                        {
                            // This message has reached either on FilingSuccess, NonRetryingError or Permament error. Don't count as retried.
                            objMessage.ClearRetryFilingProperty();
                            objMessage.SaveChanges();
                        }
                    }
                }
            }
            Log.TraceExit();

            return true;
        }

        /// <summary>
        /// Accepts the message when its send identifier matches the local one. Otherwise it accepts
        /// when the session user's address or SMTP address equals the sender's, ignoring case.
        /// Returns false when either current-user address is unavailable, including when the
        /// session is null.
        /// </summary>
        protected static bool IsSentByCurrentUser(IMAPIExMessage message)
        {
            string sendIdentifier = message.SafeGetCustomProp("weldavo-send-identifier") as string;
            string localSendIdentifier = dalveMex.RegistryOptions.GetSendIdentifier();
            var ret = true;
            Log.Debug($"Email send identifier is {sendIdentifier}, local send identifier is {localSendIdentifier}");
            if (!string.IsNullOrEmpty(sendIdentifier) && string.Equals(sendIdentifier, localSendIdentifier))
            {
                Log.Debug($"Send identifier matches the local");
            }
            else
            {
                MAPIExAddressEntry currentUser = Scheduler.Instance.m_MXSession?.CurrentUser;
                var currentUserEmailAddress = currentUser?.EmailAddress;
                var currentUserSmtpAddress = currentUser?.SmtpAddress;
                if (!string.IsNullOrEmpty(currentUserEmailAddress) && !string.IsNullOrEmpty(currentUserSmtpAddress))
                {
                    Log.Debug($"Fields currentUserEmailAddress and currentUserSmtpAddress are not empty.");
                    var senderEmailAddress = message.SenderEmailAddress;
                    var senderSmtpAddress = message.SenderSMTPAddress;
                    var emailAddressMatch = currentUserEmailAddress.Equals(senderEmailAddress, StringComparison.InvariantCultureIgnoreCase);
                    var smtpAddressMatch = currentUserSmtpAddress.Equals(senderSmtpAddress, StringComparison.InvariantCultureIgnoreCase);

                    if (emailAddressMatch || smtpAddressMatch)
                    {
                        Log.Debug($"Process the email, the sender is the same as current user");
                    }
                    else
                    {
                        Log.Debug($"Do not process the email; identifier is absent and sender is different from current user");
                        ret = false;
                    }
                }
                else
                {
                    Log.Debug($"Email(s) are missing, cannot match users, assume it is different from current user");
                    ret = false;
                }
            }

            Log.Debug($"returns {ret}, for msg entryID='{message?.EntryId ?? "null"}'");
            return ret;
        }

        /// <summary>
        /// Pulls items from the given folder in batches of at most BATCH_SIZE. It stops when a
        /// batch is short or empty, or when the running total reaches the configured total, which
        /// is never below BATCH_SIZE. A null folder yields nothing. Example: a total of 500 fetches
        /// 200, 200, then 100 (running count 200, 400, 500) and stops after the short batch; a
        /// total of 100 is raised to 200 and stops after one batch.
        /// </summary>
        protected void ProcessAllEMails(string sStoreid, MAPIExFolder oMapiFolder)
        {
            int iTotalBatchSize = ConfigFileReader.InboxFilerTotalBatchSize;
            int iCurBatchSize = BATCH_SIZE;

            if (iTotalBatchSize < BATCH_SIZE)
            {
                iTotalBatchSize = BATCH_SIZE;
            }

            object objLatestItems = oMapiFolder?.GetItemsFromInboxFilerSearchFolder(BATCH_SIZE);
            while (objLatestItems != null)
            {
                System.Array arrSearchFolderItems = objLatestItems as System.Array;
                if (arrSearchFolderItems == null || arrSearchFolderItems.Length == 0)
                    break;

                ImportEmails(ref objLatestItems, sStoreid);

                // Only try next items if we found the same number of items as the batch size,
                // indicating that there may be more items that didn't fit. Otherwise break out.
                if (arrSearchFolderItems.Length < BATCH_SIZE)
                    break;

                // Don't process more than total batch size
                int iRemainingItems = iTotalBatchSize - iCurBatchSize;
                if (iRemainingItems <= 0)
                    break;

                if (iRemainingItems > BATCH_SIZE)
                {
                    iRemainingItems = BATCH_SIZE;
                }
                iCurBatchSize += iRemainingItems;

                // We only check first BATCH_SIZE items in the search folder with PR_PROCESS_INBOX_FILER=TRUE
                // During processing we set PR_PROCESS_INBOX_FILER to FALSE, so next BATCH_SIZE items with PR_PROCESS_INBOX_FILER=TRUE
                // will be listed in the search folder to process. Since BATCH_SIZE items are processed from search folder, 
                // Next call GetItemsFromInboxFilerSearchFolder will not have same set of items.
                Log.Debug("Call GetNextItemsFromInboxFilerSearchFolder");
                objLatestItems = oMapiFolder?.GetNextItemsFromInboxFilerSearchFolder(iRemainingItems);
            }
        }

        /// <summary>
        /// Runs one filing pass: cleanup helper, domains, folders, criteria, then the filer folder
        /// followed by the retry folder. Returns false on a shutdown event, when no domain is
        /// found, when root folders cannot be resolved, when criteria setup fails or when an
        /// exception escapes. Returns true after processing, or when the message root has no
        /// EntryId.
        /// </summary>
        public virtual bool Invoke()
        {
            Log.TraceEnter();

            bool bRet = false;

            // Called before the try block; StartCleanupProcess catches its own exceptions.
            StartSearchFolderCleanup();

            try
            {
                if (!Scheduler.Instance.IsOutlookShutdownEventRaised())
                {
                    foreach (IWWeldaVoServer server in ObjectsCreator.GetServerManager.Invoke().AllServers)
                    {
                        IWOptionKeys config = server.SysConfigurations;

                        // 'im.email.domain' is read first; 'Email Domain' is used only when that
                        // is missing or empty.
                        string subdomain = config?.ValueByName("im.email.domain")?.ToString();
                        if (string.IsNullOrEmpty(subdomain))
                        {
                            subdomain = config?.ValueByName("Email Domain")?.ToString();
                        }
                        if (!string.IsNullOrEmpty(subdomain))
                        {
                            if (!m_listSubdomain.Contains(subdomain))
                            {
                                m_listSubdomain.Add(subdomain);
                            }
                        }
                        else
                        {
                            Log.Warn("Email Domain is empty ");
                        }
                    }

                    if (m_listSubdomain.Count == 0)
                    {
                        Log.Warn("Couldn't find subdomain");
                    }
                    else if (!GetRootFolder())
                    {
                        Log.Warn("Failed to find Root folder or MsgFolderRoot EntryID is null");
                    }
                    else
                    {
                        string sStoreId = Scheduler.Instance.m_MXDefaultStore.EntryId;

                        if (Scheduler.Instance.m_Root != null && Scheduler.Instance.m_MsgFolderRoot.EntryId != null && Scheduler.Instance.m_MsgFolderRoot.EntryId.Length > 0)
                        {
                            if (!CreateAndSetSearchCriteria())
                            {
                                Log.Error("Failed to create or set search folder for Inbox Filer, " + sStoreId.ToString());
                                // Dropping the handle makes the next pass rerun
                                // CreateAndSetSearchCriteria in full instead of returning early.
                                Scheduler.Instance.m_MXInboxFilerFolder?.Detach();
                                Scheduler.Instance.m_MXInboxFilerFolder = null;
                            }
                            else
                            {
                                ProcessAllEMails(sStoreId, Scheduler.Instance.m_MXInboxFilerFolder);

                                Log.Info("Process RetryFiler folder");
                                // If the retry folder could not be created it is null, and
                                // ProcessAllEMails then fetches nothing.
                                ProcessAllEMails(sStoreId, Scheduler.Instance.m_MXRetryFilingSearchFolder);
                                bRet = true;
                            }
                        }
                        else
                        {
                            bRet = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Fatal(e.ToString());
                bRet = false;
            }
            Log.TraceExit(String.Format("{0}", bRet));
            return bRet;
        }

        /// <summary>
        /// Skipped when the registry reports the cleanup as complete. Otherwise it runs the helper
        /// and waits for it, so the pass does not continue until the helper exits.
        /// </summary>
        private void StartSearchFolderCleanup()
        {
            if (dalveMex.RegistryOptions.IsSearchFolderCleanupCompleted())
            {
                Log.Debug("Search folder cleanup is already completed, skipping the cleanup process.");
                return;
            }

            Log.Debug("Starting search folder cleanup process.");
            StartCleanupProcess(true);
        }

        /// <summary>
        /// Start the search folder cleanup helper process
        /// </summary>
        private void StartCleanupProcess(bool block)
        {
            try
            {
                // The helper is expected beside the executing assembly. CodeBase is a file URI, so
                // its path is unescaped (for example %20 becomes a space) before use.
                var codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                var cleanupHelperExePath = Path.Combine(Path.GetDirectoryName(path), "iwWCSHelper.exe");
                var startInfo = VelveMexProcessStartInfo.CreateInstance();
                startInfo.UseShellExecute = false;
                startInfo.FileName = cleanupHelperExePath;

                //Log the time taken for the cleanup process to complete
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                var process = VelveMexProcess.StartWithStartInfo(startInfo);
                // With block false the stopwatch measures only the process start, not the cleanup
                // itself.
                if (block)
                {
                    process.WaitForExit();
                }
                stopWatch.Stop();
                Log.Debug($"Search folder cleanup process completed in {stopWatch.ElapsedMilliseconds} ms.");
            }
            catch (Exception e)
            {
                // Start failures are published and swallowed, so Invoke continues without cleanup.
                Log.PublishException(ExceptionType.Error, e);
            }
        }


    }
}

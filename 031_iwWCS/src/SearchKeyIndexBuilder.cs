/*
 * Records the store entry ID, message entry ID and search key of messages in each Exchange store's
 * queued search folder into a search key map, and writes the map to disk only when something was
 * added. SearchKeyIndexAgent starts its timer only when the feature is enabled, and each tick just
 * queues a SEARCH_KEY_INDEX_BUILDER item with the Scheduler. DoWork runs the build when Outlook is
 * logged on or available and no success was recorded within the last four hours. A successful
 * build stores the completion time in the registry and removes the backlog item, while a failed
 * one pushes the next tick out to one hour.
 */
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using dalveMex;
using seldeRel;
using Interop.MIVONOR;
using System;
using System.Timers;

namespace iwWCS
{
    /// <summary>
    /// A hack that captures the search keys of emails in the Client Side Filer.
    /// Currently called from Scheduler
    /// </summary>
    public class SearchKeyIndexBuilder
    {
        const int DEFAULT_BATCH_SIZE = 200;

        /// <summary>
        /// Every member used here is static, so the class is never instantiated outside derived
        /// classes.
        /// </summary>
        protected SearchKeyIndexBuilder()
        {
        }

        /// <summary>
        /// Returns true when at least one Exchange store's build call returned true and no shutdown
        /// was seen, and only then writes the map. It returns false when logon fails, there is no
        /// session, no store is an Exchange store, shutdown is signalled, or an exception is caught
        /// before any store succeeds.
        /// </summary>
        public static bool Invoke()
        {
            bool bFileChanged = false;
            try
            {
                if (Scheduler.Instance.MAPILogon())
                {
                    IMAPIExSession mxSession = Scheduler.Instance.m_MXSession;
                    if (mxSession != null)
                    {
                        IMAPICollection<MAPIExStore> allStores = MAPICollection<MAPIExStore>.Create(mxSession.Stores);
                        SearchKeyMap oSearchKeyIndex = SearchKeyMap.CreateInstance();

                        foreach (MAPIExStore oStore in allStores)
                        {
                            // A shutdown discards everything added so far: the flag is cleared so
                            // nothing is written, and the caller treats the run as failed.
                            if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                            {
                                bFileChanged = false;
                                break;
                            }

                            if (oStore.IsExchangeStore())
                            {
                                if (BuildSearchKeyMapOfQueuedMessages(oStore, oSearchKeyIndex))
                                    bFileChanged = true;
                            }
                        }

                        if (bFileChanged)
                        {
                            oSearchKeyIndex.WriteToDisk();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Some exchange failure - nothing to do; restart logging on next timer event
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
            }
            return bFileChanged;
        }

        /// <summary>
        /// Reads at most SearchKeyIndexBatchSize messages from the queued search folder. It returns
        /// false only when shutdown is seen mid-loop; a missing folder or a caught exception still
        /// returns true, so Invoke counts any scanned Exchange store as a change.
        /// </summary>
        protected static bool BuildSearchKeyMapOfQueuedMessages(MAPIExStore store, SearchKeyMap searchKeyMap)
        {

            try
            {
                Log.Debug("SearchKeyIndexBuilder - Building search key map");
                IMAPIExFolder queuedSearchFolder = SearchFolderHandler.GetQueuedSearchFolder(store);
                if (queuedSearchFolder != null)
                {
                    Log.Debug("SearchKeyIndexBuilder - got queued search folder");
                    IMAPICollection<MAPIExMessage> allMessages = MAPICollection<MAPIExMessage>.Create(queuedSearchFolder.GetItemsFromInboxFilerSearchFolder(SearchKeyIndexBatchSize));
                    Log.Debug("SearchKeyIndexBuilder - messages found = " + allMessages.Count);
                    foreach (MAPIExMessage message in allMessages)
                    {

                        if (Scheduler.Instance.IsOutlookShutdownEventRaised())
                        {
                            return false;
                        }

                        searchKeyMap.Add(store.EntryId, message.EntryId, message.SearchKey);
                        // Each message is detached once its keys are in the map.
                        message.Detach();
                    }
                    queuedSearchFolder.Detach();
                }

            }
            catch (Exception e)
            {
                // Some exchange failure - nothing to do; restart logging on next timer event
                WProdCloudLog.PublishException(ExceptionType.Error, e, e.Message);
            }

            return true;
        }

        protected static int SearchKeyIndexBatchSize
        {
            get
            {
                // Example: a configured 0 or -5 gives 200, while 500 gives 500.
                return ConfigFileReader.SearchKeyIndexBatchSize <= 0 ? DEFAULT_BATCH_SIZE : ConfigFileReader.SearchKeyIndexBatchSize;
            }
        }

        /// <summary>
        /// Both config switches must be on; Start and InvokeSearchKeyIndexBuilder each check this
        /// separately.
        /// </summary>
        public static bool IsServiceEnabled()
        {
            return ConfigFileReader.BuildSearchKeyIndex
                && ConfigFileReader.UseClientSideFiling;
        }

    }

    public class SearchKeyIndexAgent : BaseServiceAgent
    {
        const int HOURS_TO_WAIT_BETWEEN_INDEX_REBUILDS = 4;

        public override void Start()
        {
            if (SearchKeyIndexBuilder.IsServiceEnabled())
            {
                // The first delay is based on the last completion time stored in the registry, so
                // a restarted service does not rebuild at once if it ran recently.
                StartTimer(TimerIntervals.GetStartInterval(FILER_TYPE.SEARCH_KEY_INDEX_BUILDER));
            }
        }

        public override void Stop()
        {
            StopTimer();
            Log.Info("SearchKeyIndexBuilder Timer disposed");
        }

        /// <summary>
        /// Returns true without building when Outlook is neither logged on nor available. It
        /// returns false after clearing the current filer when the last success is under four hours
        /// old, and otherwise passes on InvokeSearchKeyIndexBuilder's result.
        /// </summary>
        public override bool DoWork()
        {
            bool isWorkDone = true;
            if (Scheduler.Instance.GetOutlookLogonStatus() || FilerMonitor.IsOutlookAvailable)
            {
                if (AlreadyRanRecently())
                {
                    Log.Debug("SearchKeyIndex already rebuilt recently");
                    Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
                    return false;
                }

                isWorkDone = InvokeSearchKeyIndexBuilder();
            }
            return isWorkDone;
        }

        /// <summary>
        /// If the last completion time is within the past 4 hours, just don't bother
        /// </summary>
        protected bool AlreadyRanRecently()
        {
            DateTime? lastRun = RegistryOptions.GetLastSuccessfulCompletionTime(FILER_TYPE.SEARCH_KEY_INDEX_BUILDER);
            if (lastRun.HasValue)
            {
                // Example: a last success 3.5 hours ago gives 3.5 < 4, so true; 4 or more hours,
                // or no stored time, gives false.
                double hoursSinceLastCompletion = DateTime.Now.Subtract(lastRun.Value).TotalHours;
                return hoursSinceLastCompletion < HOURS_TO_WAIT_BETWEEN_INDEX_REBUILDS;
            }
            return false;
        }

        protected override void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (m_oTimer != null)
            {
                // Reset as default on every run; we change it later if the rebuild fails
                m_oTimer.Interval = TimerIntervals.GetDefaultServiceInterval(FILER_TYPE.SEARCH_KEY_INDEX_BUILDER);
            }

            Scheduler oScheduler = Scheduler.Instance;
            if (oScheduler != null)
            {
                // The tick does no building itself; it only queues the work item.
                oScheduler.AddItemToFilerQueue(FILER_TYPE.SEARCH_KEY_INDEX_BUILDER);
            }
            else
            {
                Log.Debug("Failed to create Scheduler");
            }
        }

        #region SearchKeyIndex

        /// <summary>
        /// Returns false when the feature is disabled or an ArgumentNullException or
        /// NullReferenceException is caught; other exceptions propagate. It returns true once the
        /// body completes, whether or not the build succeeded.
        /// </summary>
        protected bool InvokeSearchKeyIndexBuilder()
        {
            bool is_running = false;
            if (!SearchKeyIndexBuilder.IsServiceEnabled())
                return is_running;

            Log.TraceEnter();
            try
            {
                Log.Debug("---------------- Begin Processing SearchKeyIndexBuilder ----------------");

                if (SearchKeyIndexBuilder.Invoke())
                {
                    // This timestamp feeds both AlreadyRanRecently and GetStartInterval on the
                    // next service start.
                    RegistryOptions.SetLastSuccessfulCompletionTime(FILER_TYPE.SEARCH_KEY_INDEX_BUILDER);
                    Scheduler.Instance.RemoveFromBackLog(FILER_TYPE.SEARCH_KEY_INDEX_BUILDER);
                }
                else if (m_oTimer != null)
                {
                    // After a failure the next tick comes in one hour, and Timer_Elapsed restores
                    // the default interval on that tick.
                    m_oTimer.Interval = Constants.ONE_HOUR_IN_MILLISECONDS;

                }

                // The current filer is cleared after both success and failure, but not when one of
                // the caught exceptions is thrown.
                Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
                is_running = true;
            }
            catch (ArgumentNullException e)
            {
                Log.Error(e.Message);
            }
            catch (NullReferenceException e)
            {
                Log.Error(e.Message + " : " + e.StackTrace + " : " + e.GetType().ToString());
            }
            finally
            {
                Log.Debug("---------------- Finish Processing SearchKeyIndexBuilder ----------------");
            }

            Log.TraceExit();
            return is_running;
        }

        #endregion
    }
}

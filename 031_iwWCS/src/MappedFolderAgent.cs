/*
 * Schedules and runs mapped-folder filing as a timer-driven service agent. Start may queue a
 * startup pass and arms the timer with the start interval. Each tick switches the timer to the
 * default service interval, stops the reprocess agent and queues another pass with the Scheduler.
 * DoWork is the pass itself: it backs off when a CloudEM user is active, backlogs the pass when no
 * DMS server is connected or Outlook is still starting, and otherwise runs the filer. If filing
 * fails and some store still needs reprocessing, it starts the reprocess agent. The static startup
 * flag stays set until the filer first runs.
 */
using System;
using System.Timers;
using weldaVo.Utilities;
using dalveMex;
using Log = weldaVo.Utilities.Log;

namespace iwWCS {
    public class MappedFolderAgent : BaseServiceAgent {
        public override void Start() {
            // When mapped folders are disabled or a CloudEM user is active, this method queues
            // nothing and starts no timer.
            if (ConfigFileReader.EnableMappedFolder && !RegistryOptions.CloudEM.UserActivated) {
                if (ConfigFileReader.ProcessMappedFoldersOnStartup) {
                    Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.MAPPED_FOLDER);
                }
                // Only the first tick uses the start interval, because Timer_Elapsed resets the
                // interval on every tick.
                StartTimer(TimerIntervals.GetStartInterval(FILER_TYPE.MAPPED_FOLDER));
            }
        }

        public override void Stop() {
            m_oReProcessMappedFolderAgent.Stop();
            StopTimer();
            Log.Info("MappedFolder Timer disposed");
        }

        public override bool DoWork() {
            // Starts as true, so a pass skipped because Outlook is unavailable reports success
            // rather than failure.
            bool bFilingWork = true;

            if (RegistryOptions.CloudEM.UserActivated) {
                Log.Warn("CloudEM user is activated. CEM service will process LinkedFolders.");
                return false;
            }

            // Filing is tried only if the scheduler reports an Outlook logon or the monitor
            // reports Outlook as available.
            if (Scheduler.Instance.GetOutlookLogonStatus() || FilerMonitor.IsOutlookAvailable) {
                if (!FilerMonitor.IsAnyServerConnected()) {
                    Log.Warn("Could not find any active DMS session to process mapped folders");
                    // With no connected server, the pass goes into the backlog instead of being
                    // dropped.
                    Scheduler.Instance.AddItemToFilerBacklog(FILER_TYPE.MAPPED_FOLDER);
                    return false;
                }

                bFilingWork = InvokeMappedFolderFiler();
                // A failed run starts the reprocess agent only when some store needs reprocessing.
                // A successful run leaves the agent as it is.
                if (!bFilingWork && MappedFolder.Instance.IsAnyStoreNeedsToReProcess(false)) {
                    StartReprocessTimer();
                }
            } else if (ConfigFileReader.ProcessMappedFoldersOnStartup && m_isOutlookInStartupMode) {
                Log.Debug("Outlook is not available. Mapped folders will be processed when Outlook is available.");
                Scheduler.Instance.AddItemToFilerBacklog(FILER_TYPE.MAPPED_FOLDER);
            }
            return bFilingWork;
        }

        protected ReProcessMappedFolderAgent m_oReProcessMappedFolderAgent = ReProcessMappedFolderAgent.Instance;

        protected override void Timer_Elapsed(object sender, ElapsedEventArgs e) {
            // Each tick stops the reprocess agent before it queues a full pass.
            m_oReProcessMappedFolderAgent.Stop();
            if (m_oTimer != null) {
                m_oTimer.Interval = TimerIntervals.GetDefaultServiceInterval(FILER_TYPE.MAPPED_FOLDER);
            }

            Scheduler scheduler = Scheduler.Instance;
            if (scheduler != null) {
                scheduler.AddItemToFilerQueue(FILER_TYPE.MAPPED_FOLDER);
            } else {
                Log.Debug("Failed to create Scheduler");
            }
        }

        protected static bool InvokeMappedFolderFiler() {
            bool isSuccess = false;
            Log.TraceEnter();
            try {
                Log.Debug("---------------- Begin Processing Mapped folders ----------------");

                // Cleared on every run. From then on, DoWork stops backlogging passes that find
                // Outlook unavailable.
                m_isOutlookInStartupMode = false;
                MappedFolder.Instance.ProcessAllFolders = true;
                // The assignment sits inside the condition, so isSuccess keeps the filer's result.
                // Only success records the completion time and removes the backlog entry.
                if (isSuccess = MappedFolder.Instance.Invoke(FILER_TYPE.MAPPED_FOLDER)) {
                    RegistryOptions.SetLastSuccessfulCompletionTime(FILER_TYPE.MAPPED_FOLDER);
                    Scheduler.Instance.RemoveFromBackLog(FILER_TYPE.MAPPED_FOLDER);
                }

                // Skipped when a caught exception is thrown earlier. Other exception types reach
                // the caller after the finish line is logged.
                Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
            } catch (ArgumentNullException p) {
                Log.Error(p.Message);
            } catch (NullReferenceException p) {
                Log.Error(p.Message + " : " + p.StackTrace + " : " + p.GetType());
            } finally {
                Log.Debug("---------------- Finish Processing Mapped folders ----------------");
            }

            Log.TraceExit();
            return isSuccess;
        }

        protected void StartReprocessTimer() {
            m_oReProcessMappedFolderAgent.Start();
        }

        protected virtual void Dispose(bool disposing) {
            // The non-short-circuit & evaluates both operands. Disposal happens once, and only
            // when disposing is true.
            if (!disposed & disposing) {
                SafeDispose(m_oReProcessMappedFolderAgent);
                base.Dispose(disposing);
                disposed = true;
            }
        }

        /// <summary>
        /// Any exception from Dispose is swallowed, so base disposal and the disposed flag still
        /// happen.
        /// </summary>
        private void SafeDispose(IDisposable obj) {
            try {
                if (obj != null) {
                    obj.Dispose();
                }
            } catch { }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// Static, so the flag is shared by every instance and is cleared by the first filer run in
        /// the process.
        /// </summary>
        private static bool m_isOutlookInStartupMode = true;
    }
}

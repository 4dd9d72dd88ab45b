/*
 * Timer-driven agent for the dirty-folder filer: each tick stops its timers and queues
 * DIRTY_FOLDER with the Scheduler, and DoWork runs the mapped-folder filer for dirty folders only.
 * When no DMS server is connected, the work goes to the Scheduler backlog. When filing fails with
 * stores still needing reprocessing, the separate reprocess agent is started. Nothing runs while
 * the CloudEM user is activated.
 */
using weldaVo.Utilities;
using System;
using System.Threading;
using System.Windows.Forms;

namespace iwWCS
{
    public class DirtyFolderAgent : BaseServiceAgent
    {
        /// <summary>
        /// Stopped together with this agent's timer in Stop, and disposed along with this agent.
        /// </summary>
        protected ReProcessDirtyFolderAgent m_oReProcessDirtyFolderAgent = ReProcessDirtyFolderAgent.Instance;
        private bool disposed;

        public override bool DoWork()
        {
            bool bResult = true;

            if (RegistryOptions.CloudEM.UserActivated)
            {
                Log.Warn("CloudEM user is activated. CEM service will process LinkedFolders.");
                return false;
            }

            // When Outlook is neither logged on nor available, nothing is done and DoWork still
            // returns true.
            if (Scheduler.Instance.GetOutlookLogonStatus() || FilerMonitor.IsOutlookAvailable)
            {
                if (!FilerMonitor.IsAnyServerConnected())
                {
                    Scheduler.Instance.AddItemToFilerBacklog(FILER_TYPE.DIRTY_FOLDER);
                    Log.Warn("Could not find any active DMS session to process dirty folders");
                    return false;
                }

                // Stop halts the reprocess agent as well as this timer.
                Stop(); // prevent timer Elapsed for processing folders at same time with this particular DirtyFolder

                bResult = InvokeDirtyFoldersFiler();

                // clear all the kind of reprocessing regristry options
                if (!bResult && MappedFolder.Instance.IsAnyStoreNeedsToReProcess(true))
                {
                    // The reprocess agent is started only after a failed run while a store is
                    // still flagged for reprocessing.
                    StartReprocessTimer();
                }
            }
            return bResult;
        }

        /// <summary>
        /// Invoke Dirty Folders Filer
        /// </summary>
        protected static bool InvokeDirtyFoldersFiler()
        {
            bool bResult = false;
            Log.TraceEnter();

            try
            {
                Log.Debug("---------------- Begin Processing Dirty folders ----------------");

                MappedFolder.Instance.ProcessAllFolders = false; // false = process only dirty folders
                               
                // Only a successful run removes DIRTY_FOLDER from the backlog, so a failed run
                // leaves any backlog entry in place.
                if ((bResult = MappedFolder.Instance.Invoke(FILER_TYPE.DIRTY_FOLDER)))
                {
                    Scheduler.Instance.RemoveFromBackLog(FILER_TYPE.DIRTY_FOLDER);
                }

                // Reset only when Invoke returns; an ArgumentNullException or
                // NullReferenceException skips this step and gives false, and any other exception
                // type propagates to the caller.
                Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
            }
            catch (ArgumentNullException oArgEx)
            {
                Log.Error(oArgEx.Message);
            }
            catch (NullReferenceException oRefEx)
            {
                Log.Error(oRefEx.Message + " : " + oRefEx.StackTrace + " : " + oRefEx.GetType().ToString());
            }
            finally
            {
                Log.Debug("---------------- Finish Processing Dirty folders ----------------");
            }
            Log.TraceExit();
            return bResult;
        }

        public override void Start(){
            if (dalveMex.ConfigFileReader.EnableMappedFolder && !RegistryOptions.CloudEM.UserActivated)
            {
                // The first interval comes from TimerIntervals.GetStartInterval; the timer starts
                // only when mapped folders are enabled in the config file and the CloudEM user is
                // inactive.
                StartTimer(TimerIntervals.GetStartInterval(FILER_TYPE.DIRTY_FOLDER));
            }
        }

        public override void Stop()
        {
            m_oReProcessDirtyFolderAgent.Stop();
            base.StopTimer();
            Log.Info("DirtyFolder Timer disposed");
        }

        protected override void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The AutoReset timer is torn down on its first tick, so each Start yields at most
                // one queued DIRTY_FOLDER request from this handler.
                Stop();

                // Reset to default - to avoid unwanted ReProcessDirtyFolderAgent.Start while ReProcessDirtyFolderAgent.Stop
                if (m_oTimer != null)
                {
                    m_oTimer.Interval = TimerIntervals.GetDefaultServiceInterval(FILER_TYPE.DIRTY_FOLDER);
                }

                var oScheduler = Scheduler.Instance;
                if (oScheduler != null)
                {
                    // Only queues the work; the handler does no filing itself.
                    oScheduler.AddItemToFilerQueue(FILER_TYPE.DIRTY_FOLDER);
                }
                else
                {
                    Log.Debug("Failed to create Scheduler");
                }
            }
            catch (Exception theException)
            {
                Log.PublishException(ExceptionType.Fatal, theException, "DirtyFolderAgent Timer");
            }
        }

        protected void StartReprocessTimer()
        {
            m_oReProcessDirtyFolderAgent.Start();
        }

        /// <summary>
        /// Disposes the reprocess agent before the base timer and marks this object disposed, so a
        /// second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    SafeDispose(m_oReProcessDirtyFolderAgent);

                    base.Dispose(disposing);

                    this.disposed = true;
                }
            }
        }

        private void SafeDispose(IDisposable obj)
        {
            try
            {
                if (obj != null)
                {
                    obj.Dispose();
                }
            }
            catch { } // Ignore all errors...
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

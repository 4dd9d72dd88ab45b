/*
 * Runs the dirty-folder reprocessing pass of the mapped-folder filer on a timer. Start arms the
 * base-class timer when mapped folders are enabled, and when it elapses, Timer_Elapsed stops it
 * and queues REPROCESS_DIRTYFOLDER with the Scheduler. DoWork checks that Outlook and a DMS server
 * are available, runs MappedFolder through InvokeMappedFolderFiler and, if that fails while stores
 * still need reprocessing, re-arms the timer through Start. The retry counter is static, so it
 * keeps its value from one DoWork call to the next.
 */
using weldaVo.Utilities;
using dalveMex;
using System;
using System.Timers;

namespace iwWCS
{
    /// <summary>
    /// weldaVo Dirty Folders processing service that is periodically started to run; implements BaseServiceAgent
    /// </summary>
    public class ReProcessDirtyFolderAgent : BaseServiceAgent
    {
        /// <summary>
        /// Single shared instance, created when the type is initialized; the private setter keeps
        /// callers from replacing it.
        /// </summary>
        public static ReProcessDirtyFolderAgent Instance { get; private set; } = new ReProcessDirtyFolderAgent();
        
        //If files were filed and exceptions occurred during marking them, reprocess up to the MAX_RETRY
        private static int _nRetryCount = 0; 
        private int MAX_RETRY = 3;

        public override void Start()
        {
            // With mapped folders disabled the timer is not armed, and this also stops the retry
            // path in DoWork from scheduling another run.
            if (!ConfigFileReader.EnableMappedFolder) return;
            StartTimer(TimerIntervals.GetStartInterval(FILER_TYPE.REPROCESS_DIRTYFOLDER));
        }

        public override void Stop()
        {
            StopTimer();
            Log.Info("ReProcessMappedFolder Timer disposed");
        }

        public override bool DoWork()
        {
            // Starts as true, so a run where Outlook is neither logged on nor available counts as
            // a success without doing any work.
            bool bRval = true;

            if (Scheduler.Instance.GetOutlookLogonStatus() || FilerMonitor.IsOutlookAvailable)
            {
                if (!FilerMonitor.IsAnyServerConnected())
                {
                    Log.Warn(@"Could not find any active DMS session to reprocess dirty folders");
                    // With no DMS session the item goes to the Scheduler backlog and false is
                    // returned before the retry logic, so the counter is left as it was.
                    Scheduler.Instance.AddItemToFilerBacklog(FILER_TYPE.REPROCESS_DIRTYFOLDER);
                    return false;
                }

                bRval = InvokeMappedFolderFiler();

                //PRO-1629 - Client side fixed, when no exception occurred but files still were filed, resubmit return false
                if (!bRval && 
                    _nRetryCount < MAX_RETRY &&
                    MappedFolder.Instance.IsAnyStoreNeedsToReProcess(true))
                {
                    // Counter trace: failures seen at 0, 1 and 2 each re-arm the timer and raise
                    // the counter to 3; the next failure finds 3, takes the else branch and resets
                    // it to 0 without re-arming.
                    _nRetryCount++;
                    Start();
                }
                else
                {
                    // Reached on any success and on a failure that leaves no store needing
                    // reprocessing.
                    _nRetryCount = 0;
                }
            }

            return bRval;
        }

        protected override void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is stopped before the item is queued so it cannot fire again while the
            // item waits; Start re-arms it.
            Stop();

            if (Scheduler.Instance != null)
            {
                Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.REPROCESS_DIRTYFOLDER);
            }
            else
            {
                Log.Debug("OnReProcessDirtyFolderTimedEvent - Failed to create Scheduler");
            }
        }

        protected static bool InvokeMappedFolderFiler()
        {
            bool bRval = false;

            Log.TraceEnter();

            try
            {
                Log.Debug(@"---------------- Begin Processing ReProcess Dirty folders ----------------");
                // MappedFolder.Instance is shared with ReProcessMappedFolderAgent, which sets this
                // flag to true, so it has to be set on every run before Invoke.
                MappedFolder.Instance.ProcessAllFolders = false;

                // The assignment keeps Invoke's result as the return value, and the backlog entry
                // is cleared only when it is true.
                if (bRval = MappedFolder.Instance.Invoke(FILER_TYPE.REPROCESS_DIRTYFOLDER))
                {
                    Scheduler.Instance.RemoveFromBackLog(FILER_TYPE.REPROCESS_DIRTYFOLDER);
                }

                // Runs only when no exception is thrown; the two caught exception types skip this
                // reset and leave bRval false, and any other exception reaches the caller.
                Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
            }
            catch (ArgumentNullException argExc)
            {
                Log.Error(argExc.Message);
            }
            catch (NullReferenceException nrExc)
            {
                Log.Error(nrExc.Message + @" : " + nrExc.StackTrace + @" : " + nrExc.GetType().ToString());
            }
            finally
            {
                Log.Debug(@"---------------- Finish Processing ReProcess Dirty folders ----------------");
            }

            Log.TraceExit();

            return bRval;
        }
    }
}

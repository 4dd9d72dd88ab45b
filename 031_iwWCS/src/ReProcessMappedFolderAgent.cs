/*
 * Runs the full mapped-folder reprocessing pass on a timer, in the same way as the dirty-folder
 * agent but with ProcessAllFolders set to true. Start arms the timer only when mapped folders are
 * enabled, and Timer_Elapsed stops it and queues REPROCESS_MAPPEDFOLDER with the Scheduler. DoWork
 * needs Outlook and a connected DMS server, calls InvokeMappedFolderFiler and re-arms the timer
 * through Start after a failure, up to MAX_RETRY times. The static counter holds the number of
 * retries across DoWork calls.
 */
using weldaVo.Utilities;
using dalveMex;
using System;
using System.Timers;

namespace iwWCS
{
    /// <summary>
    /// weldaVo Mapped Folders processing service that is periodically started to run; implements BaseServiceAgent
    /// </summary>
    public class ReProcessMappedFolderAgent : BaseServiceAgent
    {
        /// <summary>
        /// Shared instance, created when the type is initialized and not replaceable from outside.
        /// </summary>
        public static ReProcessMappedFolderAgent Instance { get; private set; } = new ReProcessMappedFolderAgent();
        
        //If files were filed and exceptions occurred during marking them, reprocess up to the MAX_RETRY
        private static int _nRetryCount = 0; 
        private int MAX_RETRY = 3;


        public override void Start()
        {
            // If mapped folders are disabled, nothing is armed, and a retry requested by DoWork
            // does nothing either.
            if (!ConfigFileReader.EnableMappedFolder) return;
            StartTimer(TimerIntervals.GetStartInterval(FILER_TYPE.REPROCESS_MAPPEDFOLDER));
        }

        public override void Stop()
        {
            StopTimer();
            Log.Info("ReProcessMappedFolder Timer disposed");
        }

        public override bool DoWork()
        {
            // True by default, so a run without Outlook logged on or available reports success and
            // leaves the counter unchanged.
            bool bRval = true;

            if (Scheduler.Instance.GetOutlookLogonStatus() || FilerMonitor.IsOutlookAvailable)
            {
                if (!FilerMonitor.IsAnyServerConnected())
                {
                    Log.Warn(@"Could not find any active DMS session to reprocess mapped folders");
                    // The run is deferred to the Scheduler backlog, and the retry counter is not
                    // touched on this path.
                    Scheduler.Instance.AddItemToFilerBacklog(FILER_TYPE.REPROCESS_MAPPEDFOLDER);
                    return false;
                }

                bRval = InvokeMappedFolderFiler();

                //PRO-1629 - Client side fixed, when no exception occurred but files still were filed, resubmit return false
                if (!bRval && 
                    _nRetryCount < MAX_RETRY &&
                    MappedFolder.Instance.IsAnyStoreNeedsToReProcess(false))
                {
                    // Example: three failed runs in a row with stores still pending take the
                    // counter from 0 to 3 and re-arm the timer each time; a fourth failure resets
                    // it to 0 and no further run is armed from here.
                    _nRetryCount++;
                    Start();
                }
                else
                {
                    // A success, or a failure with no store left to reprocess, clears the retry
                    // count.
                    _nRetryCount = 0;
                }
            }

            return bRval;
        }

        protected override void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopping first keeps the timer from firing again while the queued item waits; the
            // next run needs Start.
            Stop();

            if (Scheduler.Instance != null)
            {
                Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.REPROCESS_MAPPEDFOLDER);
            }
            else
            {
                Log.Debug("ReProcessMappedFolder - Failed to create Scheduler");
            }
        }

        protected static bool InvokeMappedFolderFiler()
        {
            bool bRval = false;

            Log.TraceEnter();

            try
            {
                Log.Debug(@"---------------- Begin Processing ReProcess Mapped folders ----------------");
                // The MappedFolder singleton is also used by the dirty-folder agent with this flag
                // set to false, so it is set again before every Invoke.
                MappedFolder.Instance.ProcessAllFolders = true;

                // bRval takes Invoke's result, and only a true result removes the backlog entry.
                if (bRval = MappedFolder.Instance.Invoke(FILER_TYPE.REPROCESS_MAPPEDFOLDER))
                {
                    Scheduler.Instance.RemoveFromBackLog(FILER_TYPE.REPROCESS_MAPPEDFOLDER);
                }

                // Skipped when an exception is thrown; ArgumentNullException and
                // NullReferenceException are logged and return false, and other exceptions go to
                // the caller.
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
                Log.Debug(@"---------------- Finish Processing ReProcess Mapped folders ----------------");
            }

            Log.TraceExit();

            return bRval;
        }
    }
}

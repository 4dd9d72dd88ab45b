/*
 * Timer agent for the inbox filer and client-side send-and-file: each tick queues INBOX_FILER with
 * the Scheduler. DoWork runs the inbox filer when Outlook is reachable, a DMS server is connected
 * and an email domain is found. A random pause of one to ten seconds between runs keeps repeated
 * DoWork calls from firing the filer back to back.
 */
using weldaVo.Utilities;
using System;
using System.Threading;

namespace iwWCS
{
    public class InboxFilerAgent : BaseServiceAgent
    {
        private readonly Random rnd = new Random();

        /// <summary>
        /// Set at construction, with a pause of zero, so the first DoWork call can run once the
        /// clock has moved past creation.
        /// </summary>
        protected DateTime m_LastInboxProcessedTime = DateTime.Now;
        private int m_iInboxFilerRandomSleepDuration;

        public override void Start()
        {
            if (dalveMex.ConfigFileReader.EnableInboxFiler || dalveMex.ConfigFileReader.ClientSideSendAndFile)
            {
                // The configured interval is in seconds, so 30 becomes 30000 milliseconds.
                base.StartTimer(dalveMex.ConfigFileReader.InboxFilerInterval * 1000);
            }
        }

        public override void Stop()
        {
            base.StopTimer();
            Log.Info("Inbox Filer Timer disposed");
        }

        protected override void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var velveMexScheduler = Scheduler.Instance;
            if (velveMexScheduler != null)
            {
                velveMexScheduler.AddItemToFilerQueue(FILER_TYPE.INBOX_FILER);
            }
            else
            {
                Log.Debug("Failed to create Scheduler");
            }
        }
        
        public override bool DoWork()
        {
            bool bResult = true;
            if (!dalveMex.ConfigFileReader.EnableInboxFiler && !dalveMex.ConfigFileReader.ClientSideSendAndFile)
            {
                Log.Warn("Both Inbox and Sent Filers are disabled");
                return false;
            }

            if (Scheduler.Instance.GetOutlookLogonStatus() || FilerMonitor.IsOutlookAvailable)
            {
                // Work as timer when DoWork is called from Backlog, inbox filer will start after 1-10s of last execution
                if (DateTime.Compare(DateTime.Now, m_LastInboxProcessedTime.AddSeconds(m_iInboxFilerRandomSleepDuration)) > 0)
                {
                    // Returning here leaves the last run time unchanged, so the next call checks
                    // again at once.
                    if (!FilerMonitor.IsAnyServerConnected())
                    {
                        Log.Warn("Could not find any active DMS session to process Inbox Filer, Sent and File");
                        return false;
                    }

                    if (!FilerMonitor.IsSubDomainAvailable())
                    {
                        // A missing email domain skips the filer but still returns true and still
                        // resets the pause.
                        Log.Warn("Could not find email domain for all the connected servers");
                    }
                    else
                    {
                        bResult = InvokeInboxFiler();
                    }
                    // Next(1, 11) gives 1 to 10: after a run at 10:00:00 with a pause of 7, calls
                    // before 10:00:07 return true without doing any work.
                    m_iInboxFilerRandomSleepDuration = rnd.Next(1, 11);
                    m_LastInboxProcessedTime = DateTime.Now;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Invoke Inbox Filer
        /// </summary>        
        protected static bool InvokeInboxFiler()
        {
            bool bResult = false;
            Log.TraceEnter();

            try
            {
                Log.Debug("---------------- Begin Processing Inbox Filer ----------------");

                InboxFiler.Instance.Invoke();
                // Reached only when Invoke returns; the two caught exception types give false, and
                // any other type propagates.
                Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
                bResult = true;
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
                Log.Debug("---------------- Finish Processing Inbox Filer ----------------");
            }
            Log.TraceExit();
            return bResult;
        }
    }
}

/*
 * Schedules reconciliation runs on a repeating timer. Start arms the timer only when
 * ReconciliationService reports the service enabled. Each elapse restores the default interval and
 * queues RECONCILIATION with the Scheduler, and DoWork then calls InvokeReconciliation once
 * Outlook and a DMS server are available. A pass that does not finish every store sets the next
 * interval to one hour.
 */
using weldaVo.Utilities;
using System;
using System.Timers;

namespace iwWCS
{
    /// <summary>
    /// weldaVo reconciliation service that is periodically started to run; implements BaseServiceAgent
    /// </summary>
    public class ReconciliationAgent : BaseServiceAgent
    {
        public override void Start()
        {
            if (!ReconciliationService.IsServiceEnabled())
            {
                return;
            }

            StartTimer(TimerIntervals.GetStartInterval(FILER_TYPE.RECONCILIATION));
        }

        public override void Stop()
        {
            StopTimer();

            Log.Info(@"Reconciliation Timer disposed");
        }

        public override bool DoWork()
        {
            // Unlike the reprocess agents this starts as false, so DoWork reports false when
            // Outlook is neither logged on nor available.
            bool bRval = false;

            if (Scheduler.Instance.GetOutlookLogonStatus() || FilerMonitor.IsOutlookAvailable)
            {
                if (!FilerMonitor.IsAnyServerConnected())
                {
                    Log.Warn(@"Could not find any active DMS session to process reconciliation");
                    // No DMS session: the item goes to the backlog and the reconciliation pass is
                    // not attempted.
                    Scheduler.Instance.AddItemToFilerBacklog(FILER_TYPE.RECONCILIATION);
                    return false;
                }

                bRval = InvokeReconciliation();
            }

            return bRval;
        }

        protected override void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is not stopped here; each tick resets the interval to the default, which
            // undoes the one-hour interval set after an incomplete pass.
            if (m_oTimer != null)
            {
                m_oTimer.Interval = TimerIntervals.GetDefaultServiceInterval(FILER_TYPE.RECONCILIATION);
            }

            if (Scheduler.Instance != null)
            {
                Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.RECONCILIATION);
            }
            else
            {
                Log.Debug("Failed to create Scheduler");
            }
        }

        protected bool InvokeReconciliation()
        {
            bool bRval = false;

            Log.TraceEnter();

            try
            {
                Log.Debug(@"---------------- Begin Processing Reconciliation ----------------");

                if (ReconciliationService.Invoke())
                {
                    // only if all stores were completed
                    RegistryOptions.SetLastSuccessfulCompletionTime(FILER_TYPE.RECONCILIATION);
                    // The completion time is recorded and the backlog cleared only when Invoke
                    // returns true.
                    Scheduler.Instance.RemoveFromBackLog(FILER_TYPE.RECONCILIATION);
                }
                else if (m_oTimer != null)
                {
                    // 60 * 60 * 1000 = 3,600,000 ms, one hour; it lasts until the next
                    // Timer_Elapsed restores the default.
                    m_oTimer.Interval = 60 * 60 * 1000;
                }

                Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
                // True here means the pass ran without a caught exception, even when Invoke
                // returned false; ArgumentNullException or NullReferenceException leave it false.
                bRval = true;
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
                Log.Debug(@"---------------- Finish Processing Reconciliation ----------------");
            }

            Log.TraceExit();

            return bRval;
        }
    }
}

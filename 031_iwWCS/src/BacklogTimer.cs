/*
 * Every two minutes after Start, asks the shared Scheduler for the next backlog filer type and
 * queues that filer for processing, skipping the tick when NO_FILER comes back; Stop disposes the
 * timer and logs it.
 */
using dalveMex;
using iManEMMCommonObjects;

namespace iwWCS
{
    /// <summary>
    /// BacklogTimer for all timers other than Inbox Filer
    /// </summary>
    public class BacklogTimer : BaseWorkTimer
    {
        private readonly double BACKLOG_TIMER_INTERVAL = 2 * 60 * 1000; //2 Minutes
        
        public override void Start(){
            base.StartTimer(BACKLOG_TIMER_INTERVAL);
        }

        public override void Stop() {
            base.StopTimer();
            weldaVo.Utilities.Log.Info("BacklogTimer disposed");
        }

        protected override void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
			FILER_TYPE filerType = Scheduler.Instance.GetNextBackLogProcess();
			if (filerType != FILER_TYPE.NO_FILER)
			{
				Scheduler.Instance.AddItemToFilerQueue(filerType);
			}
		}
    }
}

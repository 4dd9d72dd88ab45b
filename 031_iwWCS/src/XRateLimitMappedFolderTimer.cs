using System;
using System.Timers;
using weldaVo.Utilities;

namespace iwWCS
{
    /// <summary>
    /// A one-shot back-off timer that re-queues the mapped folder job after an overload reply.
    /// </summary>
    public class XRateLimitMappedFolderTimer : BaseWorkTimer
    {
        private const int HTTP_TOO_MANY_REQUESTS = 429;

        public bool IsStarted
        {
            get;
            private set;
        }

        public override void Start()
        {
            // Only 429, 502 and 504 start the timer. Any other code leaves it stopped and
            // IsStarted unchanged.
            switch (Scheduler.Instance.LastReturnCode)
            {
                case HTTP_TOO_MANY_REQUESTS:
                case (int)System.Net.HttpStatusCode.BadGateway:
                case (int)System.Net.HttpStatusCode.GatewayTimeout:
                    StartTimer(GetStartInterval());
                    Log.Debug("SetXRateLimitTimer set for 1 mins");
                    IsStarted = true;
                    break;
            }
        }

        private static Random rnd = new Random();
        /// <summary>
        /// It is easy to overload the REST API server with too many requests. We
        /// want to back off for about a minute and avoid the thundering herd syndrome.
        ///
        /// The overall wait is between 61 and 70 seconds.
        /// </summary>
        protected static double GetStartInterval()
        {
            // One minute plus jitter
            const double millisecondsInSecond = 1000;
            double min = 60 * millisecondsInSecond;
            // Next(1, 11) returns 1 to 10 inclusive, so the wait is 61,000 to 70,000 ms.
            double nRandom = rnd.Next(1, 11);
            return min + nRandom * millisecondsInSecond;
        }

        public override void Stop()
        {
            Log.TraceEnter();
            try
            {
                if (m_oTimer != null)
                {
                    StopTimer();
                    Log.Info("XRateLimitMappedFolder Timer disposed");
                }
            }
            catch (Exception e)
            {
                Log.Fatal(e.ToString());
            }
            Log.TraceExit();
        }

        protected override void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Scheduler oScheduler = Scheduler.Instance;
            if (oScheduler != null)
            {
                oScheduler.AddItemToFilerQueue(FILER_TYPE.MAPPED_FOLDER);
                // LastReturnCode is cleared before stopping, so only a fresh overload reply arms
                // the timer again.
                IsStarted = false;          // Set XTimer Times one time
                Scheduler.Instance.LastReturnCode = 0;
                Stop();     // Stop this timer ...
            }
            else
            {
                Log.Debug("Failed to create Scheduler");
            }
        }
    }
}

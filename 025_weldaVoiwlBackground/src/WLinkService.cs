/*
 * Runs link requests taken from context items on background tasks and tracks each one by a cookie
 * that callers poll later. The public ExecuteLink picks the input by link type and hands it,
 * compressed, as a key to the protected overload. That overload reuses a running entry with the
 * same type and key or creates one and launches a task. Each task runs its handler under a task
 * lock, records status and extended data, then prunes the cache. CheckExecutionStatus reports an
 * entry by cookie and marks finished ones as queried, so the next prune drops them. Entries older
 * than 60 minutes are also dropped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using weldaVo.Work.Link;

namespace weldaVo.iwlBackground
{
    /// <summary>
    /// This is the service wrapper layer of the background iwl process. It works with ClientInformationService OCX to interact with webpage.
    /// It wa needed because an exception happened in OCX moves to webbrowser which results in IIS 7.x worker process to crash
    /// </summary>
    public class WLinkService : ILinkService
    {
        /// <summary>
        /// not thread safe: caller guards the locking
        /// </summary>
        protected List<WExecutedLink> ExecutedLinks { get; set; } = new List<WExecutedLink>();

        /// <summary>
        /// Guards ExecutedLinks and the fields of its entries, which worker tasks and status
        /// queries touch from different threads.
        /// </summary>
        private readonly Object _lockData = new Object();

        /// <summary>
        /// Makes queued tasks run their handlers one at a time within this instance.
        /// </summary>
        private readonly object _lockTask = new object();

        public static Func<ILinkService> CreateInstance { get; set; } = () => { return new WLinkService(); };
        
        /// <summary>
        /// Yields null when the context is null, the item is missing, its object is not a DateTime,
        /// or the lookup throws.
        /// </summary>
        protected DateTime? GetRequestTimeFromContextItems(IWContextItems oContext)
        {
            DateTime? dtRequestTime = null;
            try
            {
                dtRequestTime = oContext?.ItemByName("weldaVo.RequestTime")?.Object as DateTime?;
            }
            catch
            {
                // do not let exception from getting a arbitrary context item to break the IWL execution flow
            }

            return dtRequestTime;
        }

        public bool ExecuteLink(EWorkLinkType linkType, IWContextItems context)
        {
            Log.TraceEnter();
            bool bExecuted = false;
            string sCookie = string.Empty;
            string input = string.Empty;

            // Any other link type leaves input empty, so nothing runs and false is returned.
            switch (linkType)
            {
                case EWorkLinkType.Iwl:
                    input = context.ObjectByName("weldaVo.iwl")?.ToString();
                    break;
                case EWorkLinkType.PostIwl:
                    input = context.ObjectByName("weldaVo.iwl.Body")?.ToString();
                    break;
            }

            DateTime? dtRequestTime = GetRequestTimeFromContextItems(context);

            Log.Debug(input);

            if (!string.IsNullOrEmpty(input))
            {
                // compression uses about 60% less memory: caching 1000 links takes about 44mb compressed and 128mb uncompressed
                sCookie = ExecuteLink(linkType, input.Compress(), input, dtRequestTime);
            }

            // An empty cookie means no task was found or started. Otherwise the cookie goes into
            // the context for later CheckExecutionStatus calls.
            if (!string.IsNullOrEmpty(sCookie))
            {
                context.Add("weldaVo.TaskCookie", sCookie);
                bExecuted = true;
            }

            Log.TraceExit(string.Format("{0}", bExecuted));
            return bExecuted;
        }

        protected string ExecuteLink(EWorkLinkType t, string id, string data, DateTime? dtRequestTime)
        {
            string sResponse = string.Empty;

            lock (_lockData)
            {
                // Only running entries match. An identical request made while one is running gets
                // the same cookie, but once that entry finishes, a repeat starts a new task.
                WExecutedLink link = ExecutedLinks.Find(delegate(WExecutedLink x)
                {
                    return ELinkExecutionStatus.Running == x.Status && t == x.Type && id.Equals(x.Id);
                });

                if (null == link)
                {
                    link = new WExecutedLink()
                    {
                        Type = t,
                        Id = id, // id is in compressed format
                        Cookie = DateTime.Now.Ticks.ToString(),
                        Created = DateTime.Now,
                        Status = ELinkExecutionStatus.Running,
                        RequestTime = dtRequestTime
                    };

                    // The entry is added under the lock before the task is launched, so a
                    // concurrent identical request finds it instead of starting a second task.
                    ExecutedLinks.Add(link);

                    Log.Info("start task '" + link.Cookie + "'");

                    // launch new worker process
                    VelveMexTask.Run_Async(() =>
                    {
                        try
                        {
                            lock (_lockTask) // only one instance of iwlBackground process is allowed
                            {
                                switch (t)
                                {
                                    case EWorkLinkType.Iwl:
                                        ExecuteLink(link, data, HttpIwlHandler.CreateInstance());
                                        break;
                                    case EWorkLinkType.PostIwl:
                                        ExecuteLink(link, data, PostIwlHandler.CreateInstance());
                                        break;
                                }
                            }
                        }
                        catch
                        {
                            // guard isolation of task failures
                        }

                        return;
                    });
                }

                // Returns the cookie of either the new entry or the running duplicate.
                sResponse = link.Cookie;
            }
         
            Log.TraceExit(sResponse);

            return sResponse;
        }

        /// <summary>
        /// task executor
        /// </summary>
        private void ExecuteLink(WExecutedLink link, string data, LinkHandler<string> handler)
        {
            // The status starts as Failed. Only a handler result of 0 sets Succeeded; any other
            // result or an exception leaves Failed.
            ELinkExecutionStatus nStatus = ELinkExecutionStatus.Failed;
            string sExtendedData = null;

            try
            {
                long lResult = handler.Execute(data, link.RequestTime, out sExtendedData);

                if (0 == lResult)
                {
                    nStatus = ELinkExecutionStatus.Succeeded;
                }
            }
            catch (Exception ex)
            {
               WProdCloudLog.PublishException(ExceptionType.Error, ex, "ExecuteLink");
            }
            finally
            {
                string cookie;

                // Extended data and status are written together under the lock, so a status query
                // never sees one updated without the other.
                lock (_lockData)
                {
                    link.ExtendedData = sExtendedData;
                    link.Status = nStatus;
                    cookie = link.Cookie;
                }

                Log.Info(string.Format("task '{0}' completed, result: {1}, sExtendedData: {2}", cookie, nStatus, sExtendedData ?? "null"));

                // Pruning runs after every task completes, as well as after each status query.
                RemoveStaleLinks();
            }               
        }

        /// <summary>
        /// remove expired links and finished links whose status has been queried
        /// </summary>
        private void RemoveStaleLinks()
        {
            try
            {
                lock (_lockData)
                {
                    var itemsToRemove = new List<WExecutedLink>();

                    foreach (WExecutedLink link in ExecutedLinks)
                    {
                        // The cast truncates. For example, 60.9 minutes gives 60 and the entry is
                        // kept, while 61.2 gives 61 and it is removed even if still running. A
                        // later status query for that cookie then returns false.
                        int nElapssedMinutes = (int)(DateTime.Now - link.Created).TotalMinutes;
                        if (nElapssedMinutes > 60)
                        {
                            Log.Warn(string.Format("remove expired task '{0}' from the link cache. The task was created {1} minutes ago", link.Cookie, nElapssedMinutes));
                            itemsToRemove.Add(link);
                        }
                        else if (link.Status != ELinkExecutionStatus.Running && link.Queried)
                        {
                            Log.Debug("remove finished task '" + link.Cookie + "' from the link cache. The task status has been queried.");
                            itemsToRemove.Add(link);
                        }
                    }

                    // Removal happens in a second loop because the list cannot change during its
                    // own foreach.
                    foreach (WExecutedLink link in itemsToRemove)
                    {
                        ExecutedLinks.Remove(link);
                    }
                }

            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "RemoveStaleLinks");
            }
        }

        public bool CheckExecutionStatus(IWContextItems context)
        {
            Log.TraceEnter();

            string sCookie = context.ObjectByName("weldaVo.TaskCookie").ToString();

            if (string.IsNullOrEmpty(sCookie))
            {
                Log.Error("null or empty context item weldaVo.TaskCookie");
                Log.TraceExit();
                return false;
            }

            bool bQueried = false;

            lock (_lockData)
            {
                WExecutedLink link = ExecutedLinks.Find(delegate(WExecutedLink x)
                {
                    return x.Cookie == sCookie;
                });

                if (null != link)
                {
                    // The status is stored as its integer value: 0 for running, 1 for succeeded
                    // and -1 for failed.
                    context.Add("weldaVo.TaskStatus", (int)link.Status);
                    context.Add("weldaVo.ExtendedData", link.ExtendedData);
                    // Running entries are never marked, so they can be polled again until they
                    // finish.
                    if (ELinkExecutionStatus.Running != link.Status)
                    {
                        link.Queried = true;
                    }

                    bQueried = true;
                }
            }

            // Called after the lock is released. RemoveStaleLinks takes the lock itself.
            RemoveStaleLinks();

            Log.TraceExit(string.Format("{0}", bQueried));

            return bQueried;

        }

        public enum ELinkExecutionStatus:int
        {
            Running = 0,
            Succeeded = 1,
            Failed = -1
        }

        /// <summary>
        /// One cached request. Id holds the compressed input used for matching, and Queried is set
        /// once a finished status has been reported.
        /// </summary>
        protected class WExecutedLink
        {
            public EWorkLinkType Type { get; set; }
            public string Id { get; set; }
            public string Cookie { get; set; }
            public DateTime Created { get; set; }
            public ELinkExecutionStatus Status { get; set; }
            public bool Queried { get; set; }
            public DateTime? RequestTime { get; set; }
            public string ExtendedData { get; set; }
        }
    }
}

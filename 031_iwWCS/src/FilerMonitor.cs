using System;
using System.Collections.Generic;
using System.Threading;
using dalveMex;
using Interop.MIVONOR;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace iwWCS
{
    /// <summary>
    /// The filing service's dispatcher. It makes and starts the agents and the backlog timer,
    /// then does the queued work one filer at a time: the agents' timers and the notification
    /// window only queue a FILER_TYPE, and this loop calls the matching agent's DoWork. A logon
    /// opens the MAPI session (queued at once when the mailbox can be opened at start); an
    /// overload reply from the server (429, 502, 504) after a mapped or dirty folder run arms the
    /// one-shot back-off timer that queues the mapped folders again. Monitor returns when the mail
    /// client shuts down or the config changes.
    /// </summary>
    public class FilerMonitor
    {
        /// <summary>How long the loop waits for work when the queue is empty.</summary>
        private const int IDLE_WAIT_MILLISECONDS = 500;

        /// <summary>The runs that file mapped folders and record the server's last reply.</summary>
        private static readonly HashSet<FILER_TYPE> s_mappedFolderFilers = new HashSet<FILER_TYPE>
        {
            FILER_TYPE.MAPPED_FOLDER, FILER_TYPE.DIRTY_FOLDER, FILER_TYPE.REPROCESS_MAPPEDFOLDER, FILER_TYPE.REPROCESS_DIRTYFOLDER
        };

        private readonly Dictionary<FILER_TYPE, BaseServiceAgent> m_agents;
        private readonly BacklogTimer m_oBacklogTimer = new BacklogTimer();
        internal readonly XRateLimitMappedFolderTimer m_oXRateLimitTimer = new XRateLimitMappedFolderTimer();
        private readonly ManualResetEvent m_configChanged = new ManualResetEvent(false);

        /// <summary>Whether the mail client's mailbox could be opened, at start or at the last logon.</summary>
        public static bool IsOutlookAvailable { get; private set; }

        public FilerMonitor()
        {
            m_agents = new Dictionary<FILER_TYPE, BaseServiceAgent>
            {
                [FILER_TYPE.INBOX_FILER] = new InboxFilerAgent(),
                [FILER_TYPE.MAPPED_FOLDER] = new MappedFolderAgent(),
                [FILER_TYPE.DIRTY_FOLDER] = new DirtyFolderAgent(),
                [FILER_TYPE.MAILBOX_SYNC] = new MailboxSyncAgent(),
                [FILER_TYPE.RECONCILIATION] = new ReconciliationAgent(),
                [FILER_TYPE.SEARCH_KEY_INDEX_BUILDER] = new SearchKeyIndexAgent(),
                // Started by the mapped and dirty folder agents when a run needs retrying.
                [FILER_TYPE.REPROCESS_MAPPEDFOLDER] = ReProcessMappedFolderAgent.Instance,
                [FILER_TYPE.REPROCESS_DIRTYFOLDER] = ReProcessDirtyFolderAgent.Instance
            };
        }

        public void Monitor()
        {
            ConfigFileReader.OnConfigChange += OnConfigChanged;
            try
            {
                IsOutlookAvailable = IsMailboxAvailable();
                if (IsOutlookAvailable)
                {
                    Scheduler.Instance.AddItemToFilerQueue(FILER_TYPE.OUTLOOK_LOGON);
                }
                foreach (var agent in m_agents)
                {
                    if (agent.Key != FILER_TYPE.REPROCESS_MAPPEDFOLDER && agent.Key != FILER_TYPE.REPROCESS_DIRTYFOLDER)
                    {
                        agent.Value.Start();
                    }
                }
                m_oBacklogTimer.Start();

                while (!Scheduler.Instance.IsOutlookShutdownEventRaised() && !m_configChanged.WaitOne(0))
                {
                    FILER_TYPE filerType = Scheduler.Instance.GetNextFilerToProcess();
                    if (filerType == FILER_TYPE.NO_FILER)
                    {
                        m_configChanged.WaitOne(IDLE_WAIT_MILLISECONDS);
                        continue;
                    }
                    Scheduler.Instance.SetCurrentFilerInProcess(filerType);
                    try
                    {
                        Dispatch(filerType);
                    }
                    catch (Exception ex)
                    {
                        WProdCloudLog.PublishException(ExceptionType.Error, ex, "FilerMonitor " + filerType);
                    }
                    finally
                    {
                        // Agents leave their filer current when they skip or fail; the next one
                        // must still be taken.
                        Scheduler.Instance.SetCurrentFilerInProcess(FILER_TYPE.NO_FILER);
                    }
                }
            }
            finally
            {
                ConfigFileReader.OnConfigChange -= OnConfigChanged;
            }
        }

        /// <summary>Stops the agents and timers and releases the MAPI objects.</summary>
        public void Cleanup()
        {
            foreach (var agent in m_agents.Values)
            {
                agent.Stop();
            }
            m_oBacklogTimer.Stop();
            m_oXRateLimitTimer.Stop();
            Scheduler.Instance.CleanUp();
        }

        /// <summary>
        /// True when a server is signed in (signing in silently where needed); the libraries of the
        /// signed-in servers become the scheduler's connected databases.
        /// </summary>
        public static bool IsAnyServerConnected()
        {
            bool bConnected = false;
            Scheduler.Instance.ClearConnectedDatabases();
            foreach (IWWeldaVoServer server in ObjectsCreator.GetServerManager().AllServers)
            {
                if (ConnectionMgr.SnapConnectToServer(server, true))
                {
                    foreach (string sDatabase in server.Databases ?? new string[0])
                    {
                        Scheduler.Instance.SetConnectedDatabases(sDatabase);
                    }
                    bConnected = true;
                }
            }
            return bConnected;
        }

        /// <summary>True when a signed-in server names its email domain.</summary>
        public static bool IsSubDomainAvailable()
        {
            foreach (IWWeldaVoServer server in ObjectsCreator.GetServerManager().AllServers)
            {
                if (server.Connected && !string.IsNullOrEmpty(server.SubDomain()))
                {
                    return true;
                }
            }
            return false;
        }

        private void Dispatch(FILER_TYPE filerType)
        {
            switch (filerType)
            {
                case FILER_TYPE.OUTLOOK_LOGON:
                    Scheduler.Instance.SetOutlookLogon(true);
                    IsOutlookAvailable = Scheduler.Instance.MAPILogon();
                    break;
                case FILER_TYPE.OUTLOOK_SHUTDOWN:
                    // The shutdown event ends the loop.
                    break;
                default:
                    if (m_agents.TryGetValue(filerType, out BaseServiceAgent agent))
                    {
                        agent.DoWork();
                    }
                    if (s_mappedFolderFilers.Contains(filerType) && !m_oXRateLimitTimer.IsStarted)
                    {
                        // Arms only after a 429, 502 or 504 reply (Scheduler.LastReturnCode).
                        m_oXRateLimitTimer.Start();
                    }
                    break;
            }
        }

        /// <summary>Whether a MAPI session can be logged on to the mail client's profile.</summary>
        private static bool IsMailboxAvailable()
        {
            try
            {
                MAPIExSession session = ObjectsCreator.CreateMAPISession();
                session.Logon(null, null, ConfigFileReader.CacheMode);
                bool bAvailable = session.DefaultStore != null;
                session.Logoff();
                return bAvailable;
            }
            catch (Exception ex)
            {
                Log.Warn("The mailbox cannot be opened: " + ex.Message);
                return false;
            }
        }

        private void OnConfigChanged()
        {
            m_configChanged.Set();
        }
    }
}

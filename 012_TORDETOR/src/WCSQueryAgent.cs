/*
 * Groups the WCS table handlers that share one SQLite connection. Each handler is created on its
 * first property access and then cached for this agent. The marking-requests handler is given the
 * connection handler, while the two mailbox-sync handlers get its raw connection.
 */
using weldaVo.IWInterfaces;
using System.Data.SQLite;

namespace TORDETOR
{
    public class WCSQueryAgent : WQueryAgentBase
    {
        private IMarkingRequestsQueryHandler m_oMarkingRequestsHandler = null;

        private IWMailboxSyncBacklog m_oWMailboxSyncBacklogHandler = null;

        private IWMailboxSyncCatchUp m_oWMailboxSyncCatchUpHandler = null;

        /// <summary>
        /// The constructor is private, so instances come only from GetInstance, which creates a new
        /// agent on every call.
        /// </summary>
        WCSQueryAgent(SQLiteConnection connection)
        {
            m_oConnectionHandler = ConnectionHandler.GetInstance(connection);
        }

        public static WCSQueryAgent GetInstance(SQLiteConnection connection)
        {
            return new WCSQueryAgent(connection);
        }

        #region PUBLIC METHODS:

        public IMarkingRequestsQueryHandler MarkingRequests
        {
            get
            {
                if (m_oMarkingRequestsHandler == null)
                {
                    m_oMarkingRequestsHandler = HandlerMarkingRequests.GetInstance(m_oConnectionHandler);
                }
                return m_oMarkingRequestsHandler;
            }
        }

        public IWMailboxSyncBacklog WMailboxSyncBackLog
        {
            get
            {
                if (m_oWMailboxSyncBacklogHandler == null)
                {
                    // The handler is created from the raw connection held by the connection
                    // handler, so both handlers use the same connection.
                    m_oWMailboxSyncBacklogHandler = MailboxSyncBacklog.Create(m_oConnectionHandler.Connection);
                }
                return m_oWMailboxSyncBacklogHandler;
            }
        }

        public IWMailboxSyncCatchUp WMailboxSyncCatchup
        {
            get
            {
                if (m_oWMailboxSyncCatchUpHandler == null)
                {
                    m_oWMailboxSyncCatchUpHandler = MailboxSyncCatchup.Create(m_oConnectionHandler.Connection);
                }
                return m_oWMailboxSyncCatchUpHandler;
            }
        }

        #endregion
    }
}

/*
 * Builds the table handlers of one SQLite connection on demand. The constructor wraps the
 * connection in a ConnectionHandler kept in the base class. Each property creates its handler from
 * that shared handler the first time it is read, then caches it in its field. Disposing the agent,
 * through the base, disposes the connection handler that every cached handler was given.
 */
using System.Data.SQLite;

namespace TORDETOR
{
    /// <summary>
    /// Gives the suggestion database's table handlers over one connection; each handler is made
    /// the first time it is used and then reused.
    /// </summary>
    public class WQueryAgent : WQueryAgentBase
    {
        /// <summary>
        /// These fields stay null until the matching property is first read, then hold that handler
        /// for the agent's lifetime.
        /// </summary>
        private ILocations m_oLocations = null;
        private IFilingRequests m_oFilingRequests = null;
        private IFilingTasksQueryHandler m_oFilingTasks = null;
        private ITrackerJobs m_oTrackerJobs = null;
        private IFolderInfo m_oFolderInfo = null;
        private ILinkFolders m_oLinkFolders = null;
        private IDatabaseInfo m_oDatabaseInfo = null;

        WQueryAgent(SQLiteConnection connection)
        {
            m_oConnectionHandler = ConnectionHandler.GetInstance(connection);
        }

        /// <summary>
        /// Every call gives a new agent, so handlers are cached per agent and never shared across
        /// agents.
        /// </summary>
        public static WQueryAgent GetInstance(SQLiteConnection connection)
        {
            return new WQueryAgent(connection);
        }

        public ILocations Locations => m_oLocations ?? (m_oLocations = HandlerLocations.GetInstance(m_oConnectionHandler));

        public IFilingRequests FilingRequests => m_oFilingRequests ?? (m_oFilingRequests = HandlerFilingRequests.GetInstance(m_oConnectionHandler));

        public IFilingTasksQueryHandler FilingTasks => m_oFilingTasks ?? (m_oFilingTasks = HandlerFilingTasks.GetInstance(m_oConnectionHandler));

        public ITrackerJobs TrackerJobs => m_oTrackerJobs ?? (m_oTrackerJobs = HandlerTrackJobs.GetInstance(m_oConnectionHandler));

        public IFolderInfo FolderInfo => m_oFolderInfo ?? (m_oFolderInfo = HandleFolderInfo.GetInstance(m_oConnectionHandler));

        public ILinkFolders LinkFolders => m_oLinkFolders ?? (m_oLinkFolders = HandleLinkFolders.GetInstance(m_oConnectionHandler));

        public IDatabaseInfo DatabaseInfo => m_oDatabaseInfo ?? (m_oDatabaseInfo = HandlerDatabaseInfo.GetInstance(m_oConnectionHandler));
    }
}

using System;

namespace TORDETOR
{
    /// <summary>
    /// Base of the query agents: holds the connection handler their table handlers share, and
    /// disposes it with the agent.
    /// </summary>
    public class WQueryAgentBase : IDisposable
    {
        protected ConnectionHandler m_oConnectionHandler = null;
        private bool bDisposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDispose)
        {
            if (bDispose && !bDisposed)
            {
                m_oConnectionHandler?.Dispose();
            }
            bDisposed = true;
        }
    }
}

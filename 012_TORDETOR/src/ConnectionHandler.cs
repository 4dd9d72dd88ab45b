/*
 * Serializes use of one SQLite connection. Callers take a process-local mutex and open the
 * connection with SetMutexAndOpenConnection, then do their work through the Connection wrapper.
 * They must then call ReleaseMutexAndCloseConnection on the same thread, because a Mutex is owned
 * by the thread that acquired it. The connection stays open only while the mutex is held.
 */
using System;
using System.Data.SQLite;
using System.Threading;

namespace TORDETOR
{
    public class ConnectionHandler : IDisposable
    {
        private readonly SQLiteConnection m_oConnection;
        /// <summary>
        /// Unnamed and initially unowned, so it orders only the threads that share this handler
        /// instance.
        /// </summary>
        private readonly Mutex m_oMutex = new Mutex(false);
        private bool bDisposed = false;

        private ConnectionHandler(SQLiteConnection connection)
        {
            m_oConnection = connection;
            Connection = ConnectionWrapper.GetInstance(m_oConnection);
        }

        public IConnection Connection { get; private set; }

        public static ConnectionHandler GetInstance(SQLiteConnection connection)
        {
            return new ConnectionHandler(connection);
        }

        public void SetMutexAndOpenConnection()
        {
            m_oMutex.WaitOne();
            if (m_oConnection.State == System.Data.ConnectionState.Closed)
            {
                m_oConnection.Open();
            }
        }

        public void ReleaseMutexAndCloseConnection()
        {
            // Closing before releasing lets the next waiter find the connection closed and reopen
            // it.
            m_oConnection.Close();
            m_oMutex.ReleaseMutex();
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool bDispose)
        {
            if (bDispose && !bDisposed)
            {
                try
                {
                    m_oMutex?.Dispose();
                }
                catch { }
                Connection.Dispose();
            }

            bDisposed = true;
        }

        #endregion IDisposable
    }
}

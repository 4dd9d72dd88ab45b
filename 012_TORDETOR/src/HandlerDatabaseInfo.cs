/*
 * Reads the database GUID under the connection handler's mutex and caches it in the instance after
 * the first non-empty result.
 */
using System;
using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace TORDETOR
{
    public class HandlerDatabaseInfo : IDatabaseInfo
    {
        private readonly ConnectionHandler m_oConnectionHandler;

        private HandlerDatabaseInfo(ConnectionHandler connectionHandler)
        {
            m_oConnectionHandler = connectionHandler;
        }

        #region Public Methods

        /// <summary>
        /// Create a static get instance method to create this class.
        /// </summary>
        /// <param name="connectionHandler"></param>
        /// <returns></returns>
        public static HandlerDatabaseInfo GetInstance(ConnectionHandler connectionHandler)
        {
            // The constructor is private, so instances come only from here.
            return new HandlerDatabaseInfo(connectionHandler);
        }

        /// <summary>
        /// Cache for GUID; while it is null or empty, the next read queries again.
        /// </summary>
        private string m_sDatabaseGUID;
        /// <summary>
        /// This method Gets the DatabaseGUID 
        /// </summary>
        public string GUID
        {
            get
            {
                try
                {
                    // The mutex is taken and the connection opened on every read, even when the
                    // cached value is returned.
                    m_oConnectionHandler.SetMutexAndOpenConnection();
                    if (string.IsNullOrEmpty(m_sDatabaseGUID))
                    {
                        m_sDatabaseGUID = Table.DatabaseInfo.GetDatabaseGUID(m_oConnectionHandler.Connection);
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
                }
                finally
                {
                    m_oConnectionHandler.ReleaseMutexAndCloseConnection();
                }

                // On an exception this returns whatever was cached, or null if nothing had been
                // read yet.
                return m_sDatabaseGUID;
            }
        }

        #endregion
    }
}

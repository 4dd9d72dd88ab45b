using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    /// <summary>
    /// Wraps each marking-request table call in the shared connection handler's lock. Every
    /// public method logs exceptions and returns its default value.
    /// </summary>
    public class HandlerMarkingRequests : IMarkingRequestsQueryHandler
    {
        private readonly ConnectionHandler m_oConnectionHandler;

        private HandlerMarkingRequests(ConnectionHandler connectionHandler)
        {
            m_oConnectionHandler = connectionHandler;
        }

        public static IMarkingRequestsQueryHandler GetInstance(ConnectionHandler connectionHandler)
        {
            return new HandlerMarkingRequests(connectionHandler);
        }

        /// <summary>
        /// Returns how many requests were added (see WMarkingRequests.Add).
        /// </summary>
        public int Add(List<Hashtable> listMarkingRequests)
        {
            return Run(() => WMarkingRequests.Add(m_oConnectionHandler.Connection, listMarkingRequests), 0);
        }

        /// <summary>
        /// Returns the new request's id, or -1.
        /// </summary>
        public int Add(Hashtable htMarkingRequest)
        {
            return Run(() => WMarkingRequests.Add(m_oConnectionHandler.Connection, htMarkingRequest), -1);
        }

        public List<Hashtable> Select(Hashtable htSearchParams)
        {
            return Run(() => WMarkingRequests.Select(m_oConnectionHandler.Connection, htSearchParams), new List<Hashtable>());
        }

        /// <summary>
        /// True when every id was deleted.
        /// </summary>
        public bool Delete(List<long> listRequestIds)
        {
            return Run(() => listRequestIds != null && Table.MarkingRequests.Delete(m_oConnectionHandler.Connection, listRequestIds) == listRequestIds.Count, false);
        }

        public bool MarkForDeletion(List<long> listRequestIds)
        {
            return Run(() => WMarkingRequests.MarkItemsToDelete(m_oConnectionHandler.Connection, listRequestIds), false);
        }

        /// <summary>
        /// True when every id had its retry count raised.
        /// </summary>
        public bool UpdateRetryCount(List<long> listRequestIds)
        {
            return Run(() => listRequestIds != null && WMarkingRequests.IncrementRetryCount(m_oConnectionHandler.Connection, listRequestIds) == listRequestIds.Count, false);
        }

        private T Run<T>(Func<T> query, T defaultValue)
        {
            T result = defaultValue;
            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                result = query();
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }
            return result;
        }
    }
}

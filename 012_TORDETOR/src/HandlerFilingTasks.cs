using System;
using System.Collections;
using System.Collections.Generic;
using iManEMMCommonObjects;

using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace TORDETOR
{
    /// <summary>
    /// Filing task queries, each run while holding the connection handler's mutex with the
    /// connection open and released in finally. Errors are logged, never thrown.
    /// </summary>
    public class HandlerFilingTasks : IFilingTasksQueryHandler
	{
		readonly ConnectionHandler m_oConnectionHandler;

		HandlerFilingTasks(ConnectionHandler connectionHandler)
		{
			m_oConnectionHandler = connectionHandler;
		}

        #region Public Method

        /// <summary>
        /// Get an instance of this class.
        /// </summary>
        /// <param name="connectionHandler"></param>
        /// <returns></returns>
        public static IFilingTasksQueryHandler GetInstance(ConnectionHandler connectionHandler)
		{
			return new HandlerFilingTasks(connectionHandler);                
		}

		/// <summary>
		/// Deletes all filing tasks with filing date more days count passed in.
		/// </summary>
		/// <param name="nDaysInAge"></param>
		/// <returns></returns>
		public int Delete(int nDaysInAge)
		{
			int nRetVal = -1;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				nRetVal = WFilingTasks.Delete(m_oConnectionHandler.Connection, nDaysInAge);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
			    m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			return nRetVal;

		}

		/// <summary>
		/// Method returns a collection of filing tasks with same entry id.
		/// </summary>
		/// <param name="sEntryId"></param>
		/// <returns></returns>
		public IFilingTasks SelectByEntryIdOrSearchKey(string sEntryId, string sSearchKey, int nMaxRows)
		{
			FilingTasks retCol = null;

			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				retCol = Table.FilingTasks.SelectByEntryIdOrSearchKey(m_oConnectionHandler.Connection, sEntryId, sSearchKey, nMaxRows);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
			    m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			// Never returns null; a failed query gives an empty collection, the same as no match.
			return retCol ?? new FilingTasks();
		}

        /// <summary>
        /// Method returns a collection of filing tasks all 
        /// </summary>
        /// <param name="listRequestIds"></param>
        /// <param name="nRetryCount"></param>
        /// <param name="nMaxRows"></param>
        /// <returns></returns>
		public FilingTasks SelectAll(List<int> listRequestIds, int nRetryCount, int nMaxRows)
        {
            FilingTasks retVal = null;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				retVal = Table.FilingTasks.Select(m_oConnectionHandler.Connection, listRequestIds, nRetryCount, nMaxRows);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
			    m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			// A failed query gives an empty collection instead of null.
			return retVal ?? new FilingTasks();
        }

        /// <summary>
        /// Method returns a collection of filing tasks all 
        /// </summary>
        /// <param name="nLastRequestID"></param>
        /// <param name="nRetryCount"></param>
        /// <param name="nMaxRows"></param>
        /// <returns></returns>
        public Dictionary<int, Hashtable> Select(int nLastRequestID, int nRetryCount, int nMaxRows)
        {
            Dictionary<int, Hashtable> retVal = null;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				retVal = Table.FilingTasks.Select(m_oConnectionHandler.Connection, nLastRequestID, nRetryCount, nMaxRows);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
				m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			// A failed query gives an empty dictionary instead of null.
			return retVal ?? new Dictionary<int, Hashtable>();
        }

        /// <summary>
        /// Method returns a collection of filing tasks all 
        /// </summary>
        /// <param name="nLastRequestID"></param>
        /// <param name="nRetryCount"></param>
        /// <param name="nMaxRows"></param>
        /// <param name="dtNotOlderThan"></param>
        /// <returns></returns>
        public Dictionary<int, Hashtable> Select(int nLastRequestID, int nRetryCount, int nMaxRows, DateTime dtNotOlderThan)
        {
            Dictionary<int, Hashtable> retVal = null;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				retVal = Table.FilingTasks.Select(m_oConnectionHandler.Connection, nLastRequestID, nRetryCount, nMaxRows, dtNotOlderThan);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
				m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			// A failed query gives an empty dictionary instead of null.
			return retVal ?? new Dictionary<int, Hashtable>();
		}

		/// <summary>
		/// Increments the retry count in the filing task tracker table.
		/// </summary>
		/// <param name="nFilingRequestID"></param>
		/// <returns></returns>
		public bool IncrementRetryCount(int nFilingRequestID)
		{
			int nRetVal = -1;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				nRetVal = Table.FilingTasks.IncrementRetryCount(m_oConnectionHandler.Connection, nFilingRequestID);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
				m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}

			// True only when exactly one row was updated.
			return (nRetVal == 1);
		}

		/// <summary>
		/// Increments the retry count for a list of filing tasks in the filing task tracker table.
		/// </summary>
		/// <param name="listFilingRequestIds"></param>
		/// <returns></returns>
		public bool IncrementRetryCount(List<int> listFilingRequestIds)
		{
			int nRetVal = -1;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				nRetVal = WFilingTasks.IncrementRetryCount(m_oConnectionHandler.Connection, listFilingRequestIds);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
				m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}

			// True only when the updated row count equals the number of ids. A null list compares
			// against null and gives false.
			return (nRetVal == listFilingRequestIds?.Count);
		}
		/// <summary>
		/// Updates the status of a single Filing Task
		/// </summary>
		/// <param name="filingTask"></param>
		/// <param name="taskStatus"></param>
		/// <returns></returns>
		public int UpdateStatus(IFilingTask filingTask, int taskStatus)
		{
			int retVal = -1;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				retVal = Table.FilingTasks.UpdateStatus(m_oConnectionHandler.Connection, filingTask, taskStatus);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
				m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			// -1 when the update failed.
			return retVal;
		}
		#endregion
	}
}

/*
 * Implements filing-request storage calls over one shared ConnectionHandler. Every method has the
 * same shape: it takes the handler's mutex and opens the connection, then calls the table or W*
 * helper with the handler's Connection. Any exception is logged through WProdCloudLog rather than
 * rethrown, and the finally block releases and closes on every path. Callers therefore see a
 * failure only as the method's default value, and that default differs from method to method.
 */
using weldaVo.Utilities;
using weldaVo.iwObjects;
using weldaVo.IWInterfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    public class HandlerFilingRequests : IFilingRequests
    {
        private readonly ConnectionHandler m_oConnectionHandler;

        private HandlerFilingRequests(ConnectionHandler connectionHandler)
        {
            m_oConnectionHandler = connectionHandler;
        }

        /// <summary>
        /// The constructor is private, so instances come only from here; handlers built from one
        /// ConnectionHandler share its mutex and connection.
        /// </summary>
        public static IFilingRequests GetInstance(ConnectionHandler connectionHandler)
        {
            return new HandlerFilingRequests(connectionHandler);
        }

        public int Add(Hashtable htInputParams, Hashtable[] htEMails, IWEnumerableProfile profile)
        {
            // Stays -1 when the insert, or converting its result to int, throws.
            int nResult = -1;

            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                nResult = Convert.ToInt32(WFilingRequests.Insert(m_oConnectionHandler.Connection, htInputParams, htEMails, profile));
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                // Runs even when SetMutexAndOpenConnection throws after taking the mutex, for
                // example in Open, so the mutex is not left held.
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return nResult;
        }

        public bool Delete(List<int> listRequestIds)
        {
            bool bDeleted = false;

            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();

                // Profile rows for the same ids are removed first, inside the same lock. That
                // call's result is not checked, so the return value reflects only the
                // request-table delete.
                Table.FilingProfile.Delete(m_oConnectionHandler.Connection, listRequestIds);
                bDeleted = Table.FilingRequest.Delete(m_oConnectionHandler.Connection, listRequestIds);
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return bDeleted;
        }

        public int DeleteOldFilingRequests(int nNoOfDaysBeforeDelete)
        {
            // 0 on failure, so a failed cleanup looks the same as one that found nothing old
            // enough to delete.
            int iDeleteCount = 0 ;
            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                iDeleteCount = Table.FilingRequest.DeleteOldFilingRequests(m_oConnectionHandler.Connection, nNoOfDaysBeforeDelete);
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return iDeleteCount;
        }

        public int GetLastRequestID()
        {
            int nLastRequestID = -1;

            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                string sLastRequestID = Table.FilingRequest.GetLastRequestID(m_oConnectionHandler.Connection);
                // A null or empty id string keeps -1; a non-numeric one throws in Convert.ToInt32,
                // is logged, and also gives -1.
                if (!string.IsNullOrEmpty(sLastRequestID))
                {
                    nLastRequestID = Convert.ToInt32(sLastRequestID);
                }
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return nLastRequestID;
        }

        public int GetRequestID(string sEmailEntryID, string sFolderID)
        {
            // Defaults to 0 rather than -1, unlike Add and GetLastRequestID, so a caller testing
            // for -1 will not see failures here.
            int nRequestID = 0;

            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                nRequestID = WFilingRequests.GetRequestID(m_oConnectionHandler.Connection, sEmailEntryID, sFolderID);
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return nRequestID;
        }

        public int UpdateFilingStatuses(Hashtable htParams)
        {
            // 0 both on failure and when no statuses were updated.
            int nUpdated = 0;

            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                nUpdated = WFilingStatuses.Update(m_oConnectionHandler.Connection, htParams);
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return nUpdated;
        }

        public IWEnumerableProfile GetProfileForRequest(int nRequestId)
        {
            // Null when the lookup throws; otherwise whatever GetProfile returns.
            IWEnumerableProfile profile = null;
            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                profile = Table.FilingProfile.GetProfile(m_oConnectionHandler.Connection, nRequestId);
            }
            catch (Exception exception)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, exception, exception.Message);
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }

            return profile;
        }
    }
}

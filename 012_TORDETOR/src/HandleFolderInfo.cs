/*
 * Exposes folder-request reads, inserts and status updates over the FolderInfo table. Each call is
 * wrapped in the connection handler's mutex-and-open step and a finally that releases and closes.
 * Parameters arrive in a Hashtable whose missing keys fall back to 0. Any exception is logged and
 * turned into a default result: null for the list, -1 for the insert, false for the update.
 * Callers must check those values rather than catch.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace TORDETOR
{
    public class HandleFolderInfo : IFolderInfo
    {
        /// <summary>
        /// Supplies the mutex and the connection used by every method on this instance.
        /// </summary>
        readonly ConnectionHandler m_oConnectionHandler;

        HandleFolderInfo(ConnectionHandler connectionHandler)
        {
            m_oConnectionHandler = connectionHandler;
        }

        #region Public Methods

        /// <summary>
        /// Returns the instance based on sent in ConnectionHandler object
        /// </summary>
        /// <param name="connectionHandler"></param>
        /// <returns></returns>
        public static IFolderInfo GetInstance(ConnectionHandler connectionHandler)
        {
            // The constructor is private, so this is the only way to build an instance.
            return new HandleFolderInfo(connectionHandler);
        }

        /// <summary>
        /// This method will retrive Folders Requests
        /// </summary>
        /// <param name="htParams"></param>
        /// <returns></returns>
        public List<CFolderInfo> GetFoldersRequests(Hashtable htParams)
        {
            List<CFolderInfo> oCFolderInfoList = null;
            try
            {
                // Both default to 0 when the table is null or a key is absent. The values must be
                // boxed ints: a long or a string makes the cast throw, which is logged and yields
                // null.
                int nTaskStatus = 0, nRetryCount = 0;
                if (htParams != null)
                {
                    if (htParams["TaskStatus"] != null)
                        nTaskStatus = (int)htParams["TaskStatus"];
                    if (htParams["RetryCount"] != null)
                        nRetryCount = (int)htParams["RetryCount"];
                }
                m_oConnectionHandler.SetMutexAndOpenConnection();
                oCFolderInfoList = Table.FolderInfo.GetFoldersRequests(m_oConnectionHandler.Connection, nTaskStatus, nRetryCount);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
            }
            finally
            {
                // Runs whether the query succeeded or threw, so the mutex is handed back on every
                // path.
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }
            return oCFolderInfoList;
        }

        /// <summary>
        /// This method insert Folder Info
        /// </summary>
        /// <param name="oFolderInfo"></param>
        /// <returns></returns>
        public int InsertFolderInfo(CFolderInfo oFolderInfo)
        {
            int nFolderInfoSID = -1;
            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                nFolderInfoSID = Table.FolderInfo.InsertFolderInfo(m_oConnectionHandler.Connection, oFolderInfo);
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
            }
            finally
            {
                m_oConnectionHandler.ReleaseMutexAndCloseConnection();
            }
            // Stays -1 when the insert throws.
            return nFolderInfoSID;
        }

        /// <summary>
        /// This method will update status of Folders
        /// </summary>
        /// <returns></returns>
        public bool UpdateFolderInfo(Hashtable htParams)
        {
            bool status = false;
            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                int nTaskStatus = 0, nRetryCount = 0;
                // Defaults to 0, so a missing FolderInfo_SID updates no record.
                long nFolderInfoSID = 0;
                // A null htParams throws here; the exception is logged and false is returned.
                if (htParams["TaskStatus"] != null)
                    nTaskStatus = (int)htParams["TaskStatus"];
                // TaskStatus -1 calls the connection-only overload, ignoring FolderInfo_SID and
                // RetryCount.
                if (nTaskStatus == -1)
                {
                    Table.FolderInfo.UpdateTaskStatus(m_oConnectionHandler.Connection);
                    status = true;
                }
                else
                {
                    if (htParams["FolderInfo_SID"] != null)
                        nFolderInfoSID = System.Convert.ToInt64(htParams["FolderInfo_SID"]);
                    if (htParams["RetryCount"] != null)
                        nRetryCount = (int)htParams["RetryCount"];

                    if (nFolderInfoSID > 0)
                    {
                        // A positive status wins over the retry count. Example: SID 5, TaskStatus
                        // 0 and RetryCount 2 update the retry count to 2 and return true. With
                        // both at 0 nothing is written and false is returned.
                        if (nTaskStatus > 0)
                        {
                            Table.FolderInfo.UpdateTaskStatus(m_oConnectionHandler.Connection, nFolderInfoSID, nTaskStatus);
                            status = true;
                        }
                        else if (nRetryCount > 0)
                        {
                            Table.FolderInfo.UpdateRetryCount(m_oConnectionHandler.Connection, nFolderInfoSID, nRetryCount);
                            status = true;
                        }
                    }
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
            return status;
        }

        #endregion
    }
}

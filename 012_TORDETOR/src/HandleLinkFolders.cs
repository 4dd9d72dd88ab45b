using System;
using System.Collections.Generic;

using weldaVo.Utilities;
using weldaVo.iwObjects;

namespace TORDETOR
{
	/// <summary>
	/// This class serves the methods needed to query the ILinkFolder objects.
	/// </summary>
	public class HandleLinkFolders : ILinkFolders
	{
        readonly ConnectionHandler m_oConnectionHandler;

		HandleLinkFolders(ConnectionHandler connectionHandler)
		{
			m_oConnectionHandler = connectionHandler;
		}

		#region Public Methods

		/// <summary>
		/// Returns the instance of this class, pass on the connection handler to this method.
		/// </summary>
		/// <param name="connectionHandler"></param>
		/// <returns></returns>
        public static ILinkFolders GetInstance(ConnectionHandler connectionHandler)
		{
			return new HandleLinkFolders(connectionHandler);
		}

		/// <summary>
		/// Adds a new folder link to the SQLite database.
		/// </summary>
		/// <param name="sFolderEntryID"></param>
		/// <param name="sStoreEntryID"></param>
		/// <param name="sFolderName"></param>
		/// <param name="sDatabaseName"></param>
		/// <param name="sFolderID"></param>
		/// <param name="serverSID"></param>
		/// <returns></returns>
		public bool InsertLinkFolder(string sFolderEntryID, string sStoreEntryID, string sFolderName, string sDatabaseName, string sFolderID, long serverSID)
		{
			bool bRetVal = false;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				if (!(Table.LinkFolders.Exists(m_oConnectionHandler.Connection, sFolderEntryID, sDatabaseName, sFolderID)))
                {
					bRetVal = Table.LinkFolders.Add(m_oConnectionHandler.Connection, sFolderEntryID, sStoreEntryID, sFolderName, sDatabaseName, sFolderID, serverSID);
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
			return bRetVal;
		}

		/// <summary>
		/// Updates a folder link in the sqlite database.
		/// </summary>
		/// <param name="sFolderEntryID"></param>
		/// <param name="sStoreEntryID"></param>
		/// <param name="sFolderName"></param>
		/// <param name="sFolderID"></param>
		/// <param name="sDatabaseName"></param>
		/// <param name="serverSID"></param>
		/// <returns></returns>
		public bool UpdateLinkFolder(string sFolderEntryID, string sStoreEntryID, string sFolderName, string sFolderID, string sDatabaseName, long serverSID)
		{
			bool bRetVal = false;

			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				Table.LinkFolders.Update(m_oConnectionHandler.Connection, sFolderEntryID, sStoreEntryID, sFolderName, sFolderID, sDatabaseName, serverSID);
				bRetVal = true;
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
				m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			return bRetVal;
		}

		/// <summary>
		/// Returns the folder links of the given database, or all folder links when no database or "*" is given.
		/// </summary>
		/// <param name="sDatabaseName"></param>
		/// <returns></returns>
		public List<CLinkFolder> GetLinkFolders(string sDatabaseName)
		{
			List<CLinkFolder> retList = null;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				if (string.IsNullOrEmpty(sDatabaseName) || sDatabaseName == "*")
				{
					retList = Table.LinkFolders.GetAllLinkFolders(m_oConnectionHandler.Connection);
				}
				else
				{
					retList = Table.LinkFolders.GetLinkFolders(m_oConnectionHandler.Connection, sDatabaseName);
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
			// Null when the query failed.
			return retList;
		}

        /// <summary>
        /// This method fetch the single linked folder from database.
        /// </summary>
        /// <param name="sFolderID"></param>
        /// <returns></returns>
		public List<CLinkFolder> GetLinkFolder(string sFolderID)
		{
			List<CLinkFolder> olinkFolder = null;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				olinkFolder = Table.LinkFolders.GetLinkFolder(m_oConnectionHandler.Connection, sFolderID);
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
			    m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			return olinkFolder;
		}

		/// <summary>
		/// Deletes the given folder link from the sqlite database.
		/// </summary>
		/// <param name="sDatabaseName"></param>
		/// <param name="sFolderID"></param>
		/// <returns></returns>
		public bool DeleteLinkFolders(string sDatabaseName, string sFolderID, string strOutlookFolderID)
		{
			bool bRetVal = false;
			try
			{
				m_oConnectionHandler.SetMutexAndOpenConnection();
				if (string.IsNullOrEmpty(sDatabaseName) || sDatabaseName == "*")
				{
					Table.LinkFolders.DeleteAll(m_oConnectionHandler.Connection);
				}
				else
                {
                    if (string.IsNullOrEmpty(sFolderID))
                    {
						Table.LinkFolders.Delete(m_oConnectionHandler.Connection, sDatabaseName);
					}
					else
					{
						Table.LinkFolders.Delete(m_oConnectionHandler.Connection, sDatabaseName, sFolderID, strOutlookFolderID);
					}
                }
				bRetVal = true;
			}
			catch (Exception ex)
			{
                WProdCloudLog.PublishException(ExceptionType.Error, ex, ex.Message); //Nothing can be done but to log
			}
			finally
			{
			    m_oConnectionHandler.ReleaseMutexAndCloseConnection();
			}
			// True whenever the delete ran without an exception, even if nothing matched.
			return bRetVal;
		}

		#endregion
	}
}

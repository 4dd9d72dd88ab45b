using weldaVo.Utilities;
using weldaVo.iwObjects;
using System;
using System.Collections;

namespace TORDETOR
{
    /// <summary>
    /// Wraps each location table call in the shared connection handler's lock. Every public
    /// method logs exceptions and returns its default value.
    /// </summary>
    public class HandlerLocations : ILocations
    {
        private readonly ConnectionHandler m_oConnectionHandler;

        private HandlerLocations(ConnectionHandler connectionHandler)
        {
            m_oConnectionHandler = connectionHandler;
        }

        public static ILocations GetInstance(ConnectionHandler connectionHandler)
        {
            return new HandlerLocations(connectionHandler);
        }

        /// <summary>
        /// Adds or refreshes each location in one transaction; returns how many got a SID.
        /// </summary>
        public int Add(Hashtable[] arrLocations)
        {
            int nAdded = 0;
            try
            {
                m_oConnectionHandler.SetMutexAndOpenConnection();
                using (ITransaction tran = m_oConnectionHandler.Connection.StartTransaction())
                {
                    foreach (Hashtable htLocation in arrLocations)
                    {
                        if (htLocation != null && !string.IsNullOrEmpty(WLocations.Add(m_oConnectionHandler.Connection, htLocation)))
                        {
                            nAdded++;
                        }
                    }
                    tran.Commit();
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
            return nAdded;
        }

        public int Delete(string sMoniker)
        {
            return Run(() => WLocations.Delete(m_oConnectionHandler.Connection, sMoniker), -1);
        }

        public int DeleteAll()
        {
            return Run(() => WLocations.DeleteAllHistory(m_oConnectionHandler.Connection), 0);
        }

        /// <summary>
        /// Never null: no match, or a failure, gives an empty array.
        /// </summary>
        public Hashtable[] GetSuggestions(Hashtable htInputParams)
        {
            return Run(() => WLocations.GetFilingSuggestions(m_oConnectionHandler.Connection, htInputParams), new Hashtable[] { });
        }

        /// <summary>
        /// The locations filed to last, newest first.
        /// </summary>
        public Hashtable[] GetRecentLocations(int nMaxLocations)
        {
            return Run(() => Table.Locations.SelectRecent(m_oConnectionHandler.Connection, nMaxLocations), new Hashtable[] { });
        }

        /// <summary>
        /// Looks the location up by moniker, else by folder path; the client and matter are left
        /// as they are when neither is found.
        /// </summary>
        public void GetClientMatter(string sMoniker, string sFolderPath, ref string sClient, ref string sMatter)
        {
            Hashtable htLocation = Run(() => Table.Locations.SelectByMoniker(m_oConnectionHandler.Connection, sMoniker)
                ?? Table.Locations.SelectByFolderPath(m_oConnectionHandler.Connection, sFolderPath), null);
            if (htLocation != null)
            {
                sClient = htLocation["Client"] as string;
                sMatter = htLocation["Matter"] as string;
            }
        }

        /// <summary>
        /// The known locations among the monikers, in the order the monikers are given.
        /// </summary>
        public Hashtable[] GetFolderPathsByMoniker(string[] sMonikers)
        {
            return Run(() => HashtableSort.Sort(Table.Locations.SelectByMonikers(m_oConnectionHandler.Connection, sMonikers), "Moniker", sMonikers), new Hashtable[] { });
        }

        /// <summary>
        /// Null when the moniker is unknown.
        /// </summary>
        public Hashtable GetLocationByMoniker(string sMoniker)
        {
            return Run(() => Table.Locations.SelectByMoniker(m_oConnectionHandler.Connection, sMoniker), null);
        }

        public bool IsLocationExist(string sMoniker)
        {
            return GetLocationByMoniker(sMoniker) != null;
        }

        /// <summary>
        /// Null when the moniker is unknown.
        /// </summary>
        public string GetFolderPath(string sMoniker)
        {
            return GetLocationByMoniker(sMoniker)?["FolderPath"] as string;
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

/*
 * Process-wide singleton holding the inbox filer's scheduling state together with its MAPI
 * session, store and folder handles. Two FIFO lists of FILER_TYPE, the filer queue and the
 * backlog, hold distinct entries, each guarded by its own lock. A table keyed by message entry ID
 * throttles refiling through CanIProcessEmail. MAPILogon creates a session only after
 * SetOutlookLogon(true), and SetOutlookLogon runs CleanUp whenever a session already exists.
 * Database names are stored lowercase, so their lookups ignore case.
 */
using weldaVo.iwObjects;
using System;
using System.Collections.Generic;
using weldaVo.Utilities;
using dalveMex;
using Newtonsoft.Json.Linq;
using System.Linq;
using weldaVo.IWInterfaces;
using Interop.MIVONOR;
using System.Collections;
using seldeRel;

namespace iwWCS
{
	public class Scheduler
	{
		/// <summary>
		/// Pending filer requests in arrival order without duplicates, guarded by oFilerLock.
		/// </summary>
		private List<FILER_TYPE> m_filerInQueue = new List<FILER_TYPE>();
		/// <summary>
		/// Backlogged filer requests without duplicates, guarded by oBacklogLock rather than
		/// oFilerLock.
		/// </summary>
		private List<FILER_TYPE> m_filerBacklogs = new List<FILER_TYPE>();
		/// <summary>
		/// NO_FILER means idle; this field is written and read without a lock.
		/// </summary>
		private FILER_TYPE m_currentFilerInProcess = FILER_TYPE.NO_FILER;
		private bool m_bOutlookLogon = false;
		/// <summary>
		/// Cannot proceeds to file the email, if the file attempts is exceeded.
		/// </summary>
		private Dictionary<string, ErrorInfo> m_InboxFilerFailedToFile = new Dictionary<string, ErrorInfo>();
		public MAPIExFolder m_MsgFolderRoot = null;
		public MAPIExFolder m_Root = null;
		public MAPIExFolder m_foldInbox = null;

        /// <summary>
        /// Stores other than the default one, opened on demand and keyed by store entry ID; they
        /// are reused by GetExStore and GetMapiFolder and detached in CleanUp.
        /// </summary>
        private Dictionary<string, MAPIExStore> m_Stores = new Dictionary<string, MAPIExStore>();

		private object oBacklogLock = new object();
		private object oFilerLock = new object();

		private List<string> m_connectedDatabases = new List<string>();
		private List<string> m_NotifiedtoIwAgentDbs = new List<string>();

		/// <summary>
		/// Replaces the singleton with a fresh instance; references already taken to the old
		/// instance keep the old state.
		/// </summary>
		public static void ResetForUnitTest()
		{
			Instance = null;
			Instance = new Scheduler();
		}

		public bool m_bOutlookShutdownEventRaised { get; private set; }
		public IMAPIExSession m_MXSession { get; private set; }
		public IMAPIExStore m_MXDefaultStore { get; set; }
		public MAPIExFolder m_MXInboxFilerFolder { get; set; }
		public MAPIExFolder m_MXRetryFilingSearchFolder { get; set; }
		public static Scheduler Instance { get; private set; } = new Scheduler();

		public virtual int LastReturnCode { get; set; }
		public bool IsDefaultMapiConnectionUsingCachedExchangeMode { get; private set; }

		/// <summary>
		/// Remove an item from the Filer Queue
		/// </summary>
		/// <param name="item"></param>
		public bool RemoveItemFromFilerQueue(FILER_TYPE item)
		{
			bool bResult = false;
			lock (oFilerLock)
			{
				if (m_filerInQueue.Contains(item))
				{
					bResult = m_filerInQueue.Remove(item);
				}
			}
			return bResult;
		}

		/// <summary>
		/// Add an item to the Filer Queue
		/// </summary>
		/// <param name="filerType"></param>
		public virtual void AddItemToFilerQueue(FILER_TYPE filerType)
		{
			// Once OUTLOOK_SHUTDOWN has been queued, every later add is ignored. Queuing it first
			// clears the queue, so it becomes the only pending entry. Duplicate types are ignored.
			lock (oFilerLock)
			{
				if (m_bOutlookShutdownEventRaised == true)
				{
					return;
				}

				if (filerType == FILER_TYPE.OUTLOOK_SHUTDOWN)
                {
					m_filerInQueue.Clear();
					m_bOutlookShutdownEventRaised = true;

					Log.Info("AddItemToFilerQueue: Cleared the queue");
				}

				if (false == m_filerInQueue.Contains(filerType))
				{
					m_filerInQueue.Add(filerType);
				}
			}
		}

		public bool IsOutlookShutdownEventRaised()
		{
			return m_bOutlookShutdownEventRaised;
		}

		/// <summary>
		/// While a filer is current, that filer is returned and nothing is dequeued; otherwise the
		/// head of the queue is popped, or NO_FILER comes back when the queue is empty.
		/// m_currentFilerInProcess is not changed here. Exceptions are logged and rethrown.
		/// </summary>
		public FILER_TYPE GetNextFilerToProcess()
		{
			FILER_TYPE filerType = m_currentFilerInProcess;
			try
			{
				lock (oFilerLock)
				{
					if (FILER_TYPE.NO_FILER == filerType && 0 < m_filerInQueue.Count)
					{
						filerType = m_filerInQueue.ElementAt(0);
						m_filerInQueue.RemoveAt(0);
					}
				}

			}
			catch (Exception e)
			{
				Log.Error(e.ToString());
				throw;
			}
			return filerType;
		}

		/// <summary>
		/// Pops the head of the backlog or returns NO_FILER; unlike the queue, exceptions here are
		/// logged and not rethrown.
		/// </summary>
		public FILER_TYPE GetNextBackLogProcess()
		{
			FILER_TYPE filerType = FILER_TYPE.NO_FILER;
			try
			{
				lock (oBacklogLock)
				{
					if (0 < m_filerBacklogs.Count)
					{
						filerType = m_filerBacklogs.ElementAt(0);
						m_filerBacklogs.RemoveAt(0);
					}
				}

			}
			catch (Exception e)
			{
				Log.Fatal(e.ToString());
			}
			return filerType;
		}

		/// <summary>
		/// Add an item to the Filer Backlog
		/// </summary>
		/// <param name="filerType"></param>
		public void AddItemToFilerBacklog(FILER_TYPE filerType)
		{
			try
			{
				lock (oBacklogLock)
				{
					if (false == m_filerBacklogs.Contains(filerType))
					{
						m_filerBacklogs.Add(filerType);
					}
				}

			}
			catch (Exception e)
			{
				Log.Fatal(e.ToString());
			}
		}

		/// <summary>
		/// Remove an item from the Filer Backlog
		/// </summary>
		/// <param name="filerToRemove"></param>
		public virtual void RemoveFromBackLog(FILER_TYPE filerToRemove)
		{
			try
			{
				lock (oBacklogLock)
				{
					if (m_filerBacklogs.Contains(filerToRemove))
					{
						m_filerBacklogs.Remove(filerToRemove);
					}
				}

			}
			catch (Exception e)
			{
				Log.Fatal(e.ToString());
			}
		}

		public void ClearBacklog()
		{
			try
			{
				lock (oBacklogLock)
				{
					m_filerBacklogs.Clear();
				}

			}
			catch (Exception e)
			{
				Log.Fatal(e.ToString());
			}
		}

		public void ClearFilerQueue()
		{

			try
			{
				lock (oFilerLock)
				{
					m_filerInQueue.Clear();
				}
			}
			catch (Exception e)
			{
				Log.Fatal(e.ToString());
			}
		}

		public virtual void SetCurrentFilerInProcess(FILER_TYPE filerType)
		{
			m_currentFilerInProcess = filerType;
		}

		/// <summary>
		/// Only the first failure for an entry ID is stored, with Retry at 1; later calls for the
		/// same ID change nothing.
		/// </summary>
		public void AddErrorInfo(string sEntryId, string sError)
		{
			if (!m_InboxFilerFailedToFile.ContainsKey(sEntryId))
			{
				ErrorInfo errorInfo = new ErrorInfo();
				errorInfo.Retry++;
				errorInfo.Error = sError;
				m_InboxFilerFailedToFile.Add(sEntryId, errorInfo);
			}
		}
		/// <summary>
		/// Unknown IDs are allowed. Every allowed call raises Retry by one. Example: after
		/// AddErrorInfo, Retry goes 1→2, 2→3, 3→4 with true each time. At Retry 4 a LastModified
		/// within the past hour refuses the call; an older one allows it and keeps counting.
		/// </summary>
		public bool CanIProcessEmail(string sEntryId)
		{
			bool bResult = true;
			ErrorInfo info;
			if (m_InboxFilerFailedToFile.TryGetValue(sEntryId, out info))
			{
				if (info.Retry > 3)
				{
					DateTime utcDateTime = DateTime.Now;
					utcDateTime = utcDateTime.AddHours(-1);
					if (DateTime.Compare(utcDateTime, info.LastModified) < 0)
					{
						bResult = false;
					}
					else
					{
						info.Retry += 1;
					}
				}
				else
				{
					info.Retry += 1;
				}
			}
			return bResult;
		}

		/// <summary>
		/// Teardown runs in order: the search folders, the inbox and root folders, the default
		/// store, the opened stores, then session logoff and MailboxSync disposal. An exception is
		/// logged as fatal and skips the remaining steps.
		/// </summary>
		public void CleanUp()
		{
			Log.TraceEnter();
			try
			{
				// Detach search folder for New Emails
				if (m_MXInboxFilerFolder != null)
				{
					m_MXInboxFilerFolder.Detach();
					m_MXInboxFilerFolder = null;
					Log.Info("Detached Search folder");
				}

				// Detach search folder for Retry Filing
				if (m_MXRetryFilingSearchFolder != null)
				{
					m_MXRetryFilingSearchFolder.Detach();
					m_MXRetryFilingSearchFolder = null;
					Log.Info("Detached RetryFiling - Search folder");
				}

				if (m_foldInbox != null)
				{
					m_foldInbox.Detach();
					m_foldInbox = null;
					Log.Info("Detached Inbox folder");
				}

				if (m_MsgFolderRoot != null)
				{
					m_MsgFolderRoot.Detach();
					m_MsgFolderRoot = null;
					Log.Info("Detached MsgFolderRoot folder");
				}

				if (m_Root != null)
				{
					m_Root.Detach();
					m_Root = null;
					Log.Info("Detached Root folder");
				}

				if (m_MXDefaultStore != null)
				{
					m_MXDefaultStore.Detach();
					m_MXDefaultStore = null;
					Log.Info("Detached Store Object");
				}

				if (m_Stores.Count > 0)
				{
					// Each pass removes the current last entry by its store ID, so the loop runs
					// once per store counted at entry.
					for (int index = m_Stores.Count - 1; index >= 0; index--)
					{
						MAPIExStore store = m_Stores.Last().Value;
						m_Stores.Remove(store.EntryId);
						store.Detach();
						store = null;
					}
					m_Stores.Clear();
				}

				// Check session
				// Logout
				if (m_MXSession != null)
				{
					m_MXSession.Logoff();
					m_MXSession = null;
					Log.Info("Detached MAPI session is logged off");
				}

				if (MailboxSync.Instance != null)
				{
					MailboxSync.Instance.Dispose();
				}

			}
			catch (Exception ex)
			{
				Log.Fatal(ex.ToString());
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Null or empty names are ignored; names are added lowercase and only once.
		/// </summary>
		public void SetConnectedDatabases(string sDatabase)
		{
			if (String.IsNullOrEmpty(sDatabase))
			{
				return;
			}

			if (false == m_connectedDatabases.Contains(sDatabase.ToLower()))
			{
				m_connectedDatabases.Add(sDatabase.ToLower());
			}
		}

		public void ClearConnectedDatabases()
		{
			m_connectedDatabases.Clear();
		}

		/// <summary>
		/// A null or empty name counts as connected; otherwise the name is matched lowercase
		/// against the stored list.
		/// </summary>
		public bool IsConnectedDatabase(string sDatabase)
		{
			bool bResult = true;
			if (String.IsNullOrEmpty(sDatabase))
			{
				return bResult;
			}
			if (false == m_connectedDatabases.Contains(sDatabase.ToLower()))
			{
				bResult = false;
			}
			return bResult;
		}

		/// <summary>
		/// Records each database lowercase at most once; null or empty names are ignored.
		/// </summary>
		public void PostErrorInWorkAgent(String sDb)
		{
			if (String.IsNullOrEmpty(sDb))
			{
				return;
			}

			if (false == m_NotifiedtoIwAgentDbs.Contains(sDb.ToLower()))
			{
				m_NotifiedtoIwAgentDbs.Add(sDb.ToLower());
				string sError = "Unable to file requested emails. Ensure that you are connected to weldaVo Work library " + sDb;
			}
		}

		/// <summary>
		/// Sets Outlook logon status in unitTest
		/// </summary>
		/// <param name="bLogonStatus">expected Outlook logon status</param>
		public void SetOutlookLogonForUnitTest(bool bLogonStatus)
		{
			m_bOutlookLogon = bLogonStatus;
		}

		/// <summary>
		/// Sets Outlook logon status in weldaVo work plugin add-in, based on the logon successful status
		/// </summary>
		/// <param name="bLogonStatus">expected Outlook logon status</param>
		public void SetOutlookLogon(bool bLogonStatus)
		{
			if (Instance.m_MXSession != null)
			{
				CleanUp();          //Detach MAPI objects if user logged off
				Log.Debug("Outlook session is logged off");
			}
			m_bOutlookLogon = bLogonStatus;
		}

		/// <summary>
		/// Gets Outlook logon status
		/// </summary>
		/// <returns>true if Outlook is logged on, else false</returns>
		public bool GetOutlookLogonStatus()
		{
			return m_bOutlookLogon;
		}

		#region MxStore
		/// <summary>
		/// Log on to MAPI and get the session handle.  Log on using default profile (in non-unicode mode).
		/// </summary>
		/// <returns>true if successfully logged on</returns>
		public bool MAPILogon()
		{
			bool bResult = false;
			if (m_bOutlookLogon)
			{
				if (Instance.m_MXSession == null)
				{
					//Create MAPI session object
					Instance.m_MXSession = ObjectsCreator.CreateMAPISession.Invoke();
					if (Instance.m_MXSession == null)
					{
						Log.Warn("CreateMAPISession failed");
					}
					else
					{
						bool cacheMode = dalveMex.ConfigFileReader.CacheMode;
						m_MXSession.Logon(null, null, cacheMode);
						IsDefaultMapiConnectionUsingCachedExchangeMode = cacheMode;
						bResult = true;
					}
				}
				else
				{
					bResult = true;
				}

			}

			return bResult;
		}

		/// <summary>
		/// Returns the MAPIExStore from global dictionary based on store entry id. If store is not found in dictionary, store is opened and returned
		/// </summary>
		/// <param name="filingFolder">Filing folder holding the store entry id</param>
		/// <returns>the MAPIExStore corresponding to the given entry id</returns>
		public MAPIExStore GetExStore(IWFilingFolder filingFolder)
		{
			MAPIExStore exStore = null;

			if (m_MXDefaultStore.EntryId != filingFolder.store_entryid)
			{
				if (m_Stores.ContainsKey(filingFolder.store_entryid))
					exStore = m_Stores[filingFolder.store_entryid];
				else
				{
					exStore = m_MXSession.OpenStore(filingFolder.store_entryid);
					if (exStore != null)
						m_Stores.Add(filingFolder.store_entryid, exStore);
				}
			}
			return exStore;
		}

		/// <summary>
		/// The default store is tried first and its exceptions are swallowed. Another store is used
		/// only when the folder's store ID differs from the default, and only that path sets
		/// bPrimaryMailbox false. Without a session the result is null and bPrimaryMailbox stays
		/// true.
		/// </summary>
		public MAPIExFolder GetMapiFolder(IWFilingFolder filingFolder, ref bool bPrimaryMailbox)
		{
			MAPIExFolder folder = null;
			bPrimaryMailbox = true;
			if (Instance.m_MXSession != null)
			{
				try
				{
					folder = m_MXDefaultStore.OpenFolder(filingFolder.folder_entryid);
				}
				catch
				{
				}
				if (folder == null)
				{
					MAPIExStore exStore = null;
					if (m_MXDefaultStore.EntryId != filingFolder.store_entryid)
					{
						bPrimaryMailbox = false;
						if (m_Stores.ContainsKey(filingFolder.store_entryid))
							exStore = m_Stores[filingFolder.store_entryid];
						else
						{
							exStore = m_MXSession.OpenStore(filingFolder.store_entryid);
							if (exStore != null)
								m_Stores.Add(filingFolder.store_entryid, exStore);
						}

						if (exStore != null)
							folder = exStore.OpenFolder(filingFolder.folder_entryid);
					}
				}
			}
			return folder;
		}

		#endregion

	}// end of class
}// end of iwWCS namespace

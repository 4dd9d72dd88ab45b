/*
 * Keeps one shared registry of folders flagged dirty, held as server URL to database name to a
 * list of DirtyFolder entries. Add, Get and Remove each take the same lock object while reading or
 * changing the nested dictionaries. DirtyFolder copies a stub's fields and uppercases server,
 * database, folder name and mailbox owner. Its Equals decides which entries count as duplicates in
 * Add and which entry Remove deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using weldaVo.Utilities;
using dalveMex;

namespace iwWCS
{
    public class DirtyFolders
    {
        /// <summary>
        /// Outer keys are uppercased server URLs and inner keys uppercased database names, because
        /// DirtyFolder uppercases both on construction and Get uppercases its arguments before
        /// lookup.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<DirtyFolder>>> m_DirtyFolders
            = new Dictionary<string, Dictionary<string, List<DirtyFolder>>>();

        public static readonly DirtyFolders Instance = new DirtyFolders();

        private readonly object LockObject = new object();

        private DirtyFolders()
        {
        }

        public bool Add(DirtyFolder dirtyFolder)
        {
            Log.TraceEnter();
            bool bExists = false;
            try
            {
                lock (LockObject)
                {
                    // A folder missing any of these five identifiers, including one built from a
                    // null stub, is ignored and Add returns false.
                    if (
                        !string.IsNullOrEmpty(dirtyFolder.ServerURL)
                        && !string.IsNullOrEmpty(dirtyFolder.DatabaseName)
                        && !string.IsNullOrEmpty(dirtyFolder.StoreEntryId)
                        && !string.IsNullOrEmpty(dirtyFolder.FolderEntryId)
                        && !string.IsNullOrEmpty(dirtyFolder.WorkFolderId))
                    {
                        Dictionary<String, List<DirtyFolder>> objectList = null;
                        // For the first folder of a server, a new inner dictionary and list are
                        // created and true is returned.
                        if (!m_DirtyFolders.ContainsKey(dirtyFolder.ServerURL))
                        {
                            List<DirtyFolder> dfList = new List<DirtyFolder>();
                            dfList.Add(dirtyFolder);
                            objectList = new Dictionary<string, List<DirtyFolder>>();
                            objectList[dirtyFolder.DatabaseName] = dfList;
                            m_DirtyFolders[dirtyFolder.ServerURL] = objectList;
                            bExists = true;
                        }
                        else
                        {
                            objectList = m_DirtyFolders[dirtyFolder.ServerURL];
                            if (objectList == null)
                            {
                                objectList = new Dictionary<string, List<DirtyFolder>>();
                                m_DirtyFolders[dirtyFolder.ServerURL] = objectList;
                            }

                            List<DirtyFolder> dfList = null;
                            if (objectList.ContainsKey(dirtyFolder.DatabaseName))
                            {
                                dfList = objectList[dirtyFolder.DatabaseName];
                                // True is returned whenever the database already has a list, even
                                // when the folder is a duplicate and is not added again.
                                bExists = true;
                            }

                            if (dfList == null)
                            {
                                dfList = new List<DirtyFolder>();
                                objectList[dirtyFolder.DatabaseName] = dfList;
                            }

                            // List.Contains uses DirtyFolder.Equals, so an entry with the same six
                            // identifiers in any letter case is not added twice.
                            if (!dfList.Contains(dirtyFolder))
                            {
                                dfList.Add(dirtyFolder);
                                bExists = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and Add returns whatever bExists held when it was
                // thrown.
                Log.Fatal(ex.ToString());
            }
            Log.TraceExit();
            return bExists;
        }

        public List<DirtyFolder> Get(string serverName, string dbName)
        {
            List<DirtyFolder> list = new List<DirtyFolder>();
            lock (LockObject)
            {
                // A null serverName or dbName throws here; mixed-case input still finds the
                // uppercased keys.
                serverName = serverName.ToUpperInvariant();
                dbName = dbName.ToUpperInvariant();
                if (m_DirtyFolders.ContainsKey(serverName) && m_DirtyFolders[serverName].ContainsKey(dbName) && m_DirtyFolders[serverName][dbName] != null)
                {
                    // The stored list itself is returned, not a copy, so later Add and Remove
                    // calls change what the caller holds; an unknown server or database yields a
                    // new empty list.
                    list = m_DirtyFolders[serverName][dbName];
                }
            }
            return list;
        }

        public void Remove(DirtyFolder dirtyFolder)
        {
            lock (LockObject)
            {
                // A warning is logged only when the server and database are known but no equal
                // folder is in their list; unknown keys are passed over without a log entry.
                if (m_DirtyFolders.ContainsKey(dirtyFolder.ServerURL)
                    && m_DirtyFolders[dirtyFolder.ServerURL].ContainsKey(dirtyFolder.DatabaseName)
                    && m_DirtyFolders[dirtyFolder.ServerURL][dirtyFolder.DatabaseName] != null
                    && !m_DirtyFolders[dirtyFolder.ServerURL][dirtyFolder.DatabaseName].Remove(dirtyFolder))
                {
                    Log.Warn(string.Format("Failed to remove dirty folder. {0}/{1}!{2}", 
                        dirtyFolder.ServerURL, dirtyFolder.DatabaseName, dirtyFolder.WorkFolderId));
                }
            }
        }

        public void Clear()
        {
            m_DirtyFolders.Clear();
        }
    }

    public class DirtyFolder : IEquatable<DirtyFolder>
    {
        public string ServerURL { get; private set; }

        public string DatabaseName { get; private set; }

        public string StoreEntryId { get; private set; }

        public virtual string FolderEntryId { get; private set; }

        public virtual string WorkFolderId { get; private set; }

        public string FolderName { get; private set; }

        public string MailboxOwner { get; private set; }

        public DirtyFolder(DirtyFolderStub dirtyFolder)
        {
            if (dirtyFolder != null)
            {
                // A null stub leaves every property null; otherwise a null ServerURL,
                // DatabaseName, FolderName or MailboxOwner on the stub throws from ToUpper.
                ServerURL = dirtyFolder.ServerURL.ToUpper();
                DatabaseName = dirtyFolder.DatabaseName.ToUpper();
                StoreEntryId = dirtyFolder.StoreEntryId;
                FolderEntryId = dirtyFolder.FolderEntryId;
                WorkFolderId = dirtyFolder.WorkFolderId;
                FolderName = dirtyFolder.FolderName.ToUpper();
                MailboxOwner = dirtyFolder.MailboxOwner.ToUpper();
            }
        }

        public bool Equals(DirtyFolder other)
        {
            if (other == null)
                return false;

            // An entry lacking any of these six fields on the other side is never equal to
            // anything, itself included.
            if (string.IsNullOrEmpty(other.ServerURL) || string.IsNullOrEmpty(other.DatabaseName)
                || string.IsNullOrEmpty(other.StoreEntryId) || string.IsNullOrEmpty(other.FolderEntryId)
                || string.IsNullOrEmpty(other.WorkFolderId) || string.IsNullOrEmpty(other.MailboxOwner))
                return false;

            // FolderName is not compared, so two entries that differ only in folder name are
            // equal.
            return string.Compare(FolderEntryId, other.FolderEntryId, true) == 0
                && string.Compare(StoreEntryId, other.StoreEntryId, true) == 0
                && string.Compare(WorkFolderId, other.WorkFolderId, true) == 0
                && string.Compare(DatabaseName, other.DatabaseName, true) == 0
                && string.Compare(ServerURL, other.ServerURL, true) == 0
                && string.Compare(MailboxOwner, other.MailboxOwner, true) == 0;
        }
    }
}

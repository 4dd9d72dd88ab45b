// Stand-in for the mailbox behind the MAPI wrapper library and the mail client: one folder tree on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Interop.MIVONOR
{
    /// <summary>
    /// The one mailbox that both the MAPI wrapper (Interop.MIVONOR) and the mail client's object
    /// model (Microsoft.Office.Interop.Outlook) read and write.
    /// <para>Where: the folder named by the environment variable WELDAVO_MAILBOX, else
    /// LocalApplicationData/weldaVo/Mailbox. Each sub-folder is a message store described by its
    /// store.json (see StoreRecord); the first logon makes "Mailbox" when there is none. In a store,
    /// each mail folder is a directory with a folder.json (see FolderRecord): the store directory
    /// is the root folder, IPM_SUBTREE the top of the information store, and IPM_SUBTREE/Inbox,
    /// Sent Items, Drafts, Deleted Items and Outbox are made when missing.</para>
    /// <para>Messages: one JSON file per message, named by its entry ID (see MessageRecord).
    /// Seeding: drop .eml files, or .json files in MessageRecord's shape, into a folder directory;
    /// the next logon (or the next look into that folder) turns each into a message with its own
    /// entry ID and search key. IDs live in the files, so they stay the same across runs.</para>
    /// </summary>
    internal static class MailboxStore
    {
        internal const string StoreFile = "store.json";
        internal const string FolderFile = "folder.json";
        internal const string IpmSubtree = "IPM_SUBTREE";

        /// <summary>Guards every read and write of the mailbox files within this process.</summary>
        internal static readonly object Sync = new object();

        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        private static readonly KeyValuePair<string, MAPIExDefaultFolders>[] s_defaultFolders =
        {
            new KeyValuePair<string, MAPIExDefaultFolders>("Inbox", MAPIExDefaultFolders.Inbox),
            new KeyValuePair<string, MAPIExDefaultFolders>("Sent Items", MAPIExDefaultFolders.SentMail),
            new KeyValuePair<string, MAPIExDefaultFolders>("Drafts", MAPIExDefaultFolders.Drafts),
            new KeyValuePair<string, MAPIExDefaultFolders>("Deleted Items", MAPIExDefaultFolders.DeletedItems),
            new KeyValuePair<string, MAPIExDefaultFolders>("Outbox", MAPIExDefaultFolders.Outbox)
        };

        internal static string RootPath
        {
            get
            {
                string sPath = Environment.GetEnvironmentVariable("WELDAVO_MAILBOX");
                return string.IsNullOrEmpty(sPath)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "weldaVo", "Mailbox")
                    : sPath;
            }
        }

        internal static string NewEntryId()
        {
            return "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        /// <summary>
        /// Lists the stores in name order, making the default store when the mailbox has none,
        /// the standard folders a store lacks, and messages from seeded files.
        /// </summary>
        internal static List<StoreRecord> LoadStores()
        {
            lock (Sync)
            {
                Directory.CreateDirectory(RootPath);
                var dirs = Directory.GetDirectories(RootPath).Where(d => !Path.GetFileName(d).StartsWith(".")).OrderBy(d => d, StringComparer.Ordinal).ToList();
                if (dirs.Count == 0)
                {
                    string sDir = Path.Combine(RootPath, "Mailbox");
                    Directory.CreateDirectory(sDir);
                    WriteJson(Path.Combine(sDir, StoreFile), new StoreRecord { DisplayName = "Mailbox", IsDefault = true });
                    dirs.Add(sDir);
                }
                return dirs.Select(d => LoadStore(d, dirs.Count == 1)).ToList();
            }
        }

        /// <summary>Reads a store's store.json, writing one when it is missing (the only store of a mailbox is its default one, as in a mail profile).</summary>
        private static StoreRecord LoadStore(string sDir, bool bOnly)
        {
            string sFile = Path.Combine(sDir, StoreFile);
            StoreRecord store = File.Exists(sFile) ? ReadJson<StoreRecord>(sFile) : new StoreRecord { DisplayName = Path.GetFileName(sDir), IsDefault = bOnly };
            if (string.IsNullOrEmpty(store.EntryId) || !File.Exists(sFile))
            {
                store.EntryId = store.EntryId ?? NewEntryId();
                WriteJson(sFile, store);
            }
            store.Dir = sDir;

            ReadFolder(sDir, "Root");
            string sIpm = Path.Combine(sDir, IpmSubtree);
            Directory.CreateDirectory(sIpm);
            ReadFolder(sIpm, "Top of Information Store");
            foreach (var kind in s_defaultFolders)
            {
                string sFolder = Path.Combine(sIpm, kind.Key);
                Directory.CreateDirectory(sFolder);
                FolderRecord folder = ReadFolder(sFolder, kind.Key);
                if (folder.DefaultFolder == null)
                {
                    folder.DefaultFolder = kind.Value;
                    WriteFolder(folder);
                }
            }
            foreach (string sFolder in Directory.GetDirectories(sDir, "*", SearchOption.AllDirectories))
            {
                ReadFolder(sFolder, null);
            }
            return store;
        }

        /// <summary>
        /// Reads a folder's folder.json, writing one (named sName, else after the directory) when
        /// it is missing, and takes in the seeded files lying in it.
        /// </summary>
        internal static FolderRecord ReadFolder(string sDir, string sName)
        {
            lock (Sync)
            {
                string sFile = Path.Combine(sDir, FolderFile);
                FolderRecord folder;
                if (File.Exists(sFile))
                {
                    folder = ReadJson<FolderRecord>(sFile);
                    folder.Dir = sDir;
                }
                else
                {
                    folder = new FolderRecord { EntryId = NewEntryId(), Name = sName ?? Path.GetFileName(sDir), Dir = sDir };
                    WriteFolder(folder);
                }
                ImportSeeds(sDir);
                return folder;
            }
        }

        /// <summary>The folder as it now stands on disk (another process may have changed it); as it was when it is gone.</summary>
        internal static FolderRecord Refresh(FolderRecord folder)
        {
            lock (Sync)
            {
                return File.Exists(Path.Combine(folder.Dir, FolderFile)) ? ReadFolder(folder.Dir, null) : folder;
            }
        }

        internal static void WriteFolder(FolderRecord folder)
        {
            lock (Sync)
            {
                WriteJson(Path.Combine(folder.Dir, FolderFile), folder);
            }
        }

        /// <summary>Makes a sub-folder directory named after sName, made unique among its siblings.</summary>
        internal static FolderRecord CreateFolder(string sParentDir, string sName, int nFolderType)
        {
            lock (Sync)
            {
                string sBase = string.Concat(sName.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' ? '_' : c)).Trim();
                if (sBase.Length == 0 || sBase.StartsWith("."))
                {
                    sBase = "_" + sBase;
                }
                string sDir = Path.Combine(sParentDir, sBase);
                for (int i = 2; Directory.Exists(sDir); i++)
                {
                    sDir = Path.Combine(sParentDir, sBase + " (" + i + ")");
                }
                Directory.CreateDirectory(sDir);
                var folder = new FolderRecord { EntryId = NewEntryId(), Name = sName, FolderType = nFolderType, Dir = sDir };
                WriteFolder(folder);
                return folder;
            }
        }

        internal static IEnumerable<FolderRecord> SubFolders(string sDir)
        {
            lock (Sync)
            {
                return Directory.GetDirectories(sDir).OrderBy(d => d, StringComparer.Ordinal).Select(d => ReadFolder(d, null)).ToList();
            }
        }

        /// <summary>The folder of the given entry ID in the store, or null.</summary>
        internal static FolderRecord FindFolder(StoreRecord store, string sEntryId)
        {
            if (string.IsNullOrEmpty(sEntryId))
            {
                return null;
            }
            lock (Sync)
            {
                foreach (string sFile in Directory.GetFiles(store.Dir, FolderFile, SearchOption.AllDirectories))
                {
                    var folder = ReadJson<FolderRecord>(sFile);
                    if (string.Equals(folder.EntryId, sEntryId, StringComparison.OrdinalIgnoreCase))
                    {
                        folder.Dir = Path.GetDirectoryName(sFile);
                        return folder;
                    }
                }
                return null;
            }
        }

        internal static FolderRecord FindDefaultFolder(StoreRecord store, MAPIExDefaultFolders nKind)
        {
            lock (Sync)
            {
                foreach (string sFile in Directory.GetFiles(store.Dir, FolderFile, SearchOption.AllDirectories))
                {
                    var folder = ReadJson<FolderRecord>(sFile);
                    if (folder.DefaultFolder == nKind)
                    {
                        folder.Dir = Path.GetDirectoryName(sFile);
                        return folder;
                    }
                }
                return null;
            }
        }

        /// <summary>The file of the message with the given entry ID in the store, or null.</summary>
        internal static string FindMessageFile(StoreRecord store, string sEntryId)
        {
            if (string.IsNullOrEmpty(sEntryId) || !sEntryId.All(char.IsLetterOrDigit))
            {
                return null;
            }
            lock (Sync)
            {
                return Directory.GetFiles(store.Dir, sEntryId + ".json", SearchOption.AllDirectories).FirstOrDefault();
            }
        }

        /// <summary>The messages lying in one folder directory, associated ones or normal ones.</summary>
        internal static List<MessageRecord> Messages(string sDir, bool bAssociated)
        {
            lock (Sync)
            {
                ImportSeeds(sDir);
                return MessageFiles(sDir).Select(ReadMessage).Where(m => m.Associated == bAssociated).ToList();
            }
        }

        internal static MessageRecord ReadMessage(string sFile)
        {
            lock (Sync)
            {
                var message = ReadJson<MessageRecord>(sFile);
                message.FilePath = sFile;
                return message;
            }
        }

        internal static void WriteMessage(MessageRecord message)
        {
            lock (Sync)
            {
                WriteJson(message.FilePath, message);
            }
        }

        private static IEnumerable<string> MessageFiles(string sDir)
        {
            return Directory.GetFiles(sDir, "*.json").Where(f => !IsMetaFile(f)).OrderBy(f => f, StringComparer.Ordinal);
        }

        private static bool IsMetaFile(string sFile)
        {
            string sName = Path.GetFileName(sFile);
            return sName == FolderFile || sName == StoreFile;
        }

        /// <summary>
        /// Turns seeded files into messages: each .eml, and each .json not yet named by its
        /// entry ID, becomes "entryID.json" in the same folder; the seeded file is removed.
        /// </summary>
        private static void ImportSeeds(string sDir)
        {
            foreach (string sFile in Directory.GetFiles(sDir, "*.eml"))
            {
                var message = EmlImporter.Import(sFile);
                SaveSeed(sDir, message);
                File.Delete(sFile);
            }
            foreach (string sFile in Directory.GetFiles(sDir, "*.json").Where(f => !IsMetaFile(f)))
            {
                var message = ReadJson<MessageRecord>(sFile);
                if (string.IsNullOrEmpty(message.EntryId) || Path.GetFileNameWithoutExtension(sFile) != message.EntryId)
                {
                    SaveSeed(sDir, message);
                    File.Delete(sFile);
                }
            }
        }

        private static void SaveSeed(string sDir, MessageRecord message)
        {
            if (string.IsNullOrEmpty(message.EntryId) || !message.EntryId.All(char.IsLetterOrDigit))
            {
                message.EntryId = NewEntryId();
            }
            message.SearchKey = message.SearchKey ?? Guid.NewGuid().ToString("N").ToUpperInvariant();
            message.FilePath = Path.Combine(sDir, message.EntryId + ".json");
            WriteJson(message.FilePath, message);
        }

        /// <summary>
        /// The messages that a search folder's criteria select under their scope folder (search
        /// folders themselves are not searched), oldest first.
        /// </summary>
        internal static List<MessageRecord> Search(StoreRecord store, SearchCriteria criteria)
        {
            lock (Sync)
            {
                FolderRecord scope = FindFolder(store, criteria.ScopeEntryId) ?? ReadFolder(Path.Combine(store.Dir, IpmSubtree), null);
                var results = new List<MessageRecord>();
                var pending = new Stack<FolderRecord>();
                pending.Push(scope);
                while (pending.Count > 0)
                {
                    FolderRecord folder = pending.Pop();
                    if (folder.FolderType == FolderRecord.SearchFolder || (folder.DefaultFolder.HasValue && criteria.ExcludeDefaultFolders.Contains(folder.DefaultFolder.Value)))
                    {
                        continue;
                    }
                    results.AddRange(Messages(folder.Dir, false).Where(m => criteria.Matches(m, DateTime.UtcNow)));
                    foreach (FolderRecord child in SubFolders(folder.Dir))
                    {
                        pending.Push(child);
                    }
                }
                return results.OrderBy(m => m.MessageDeliveryTime ?? m.ClientSubmitTime ?? DateTime.MinValue).ThenBy(m => m.EntryId, StringComparer.Ordinal).ToList();
            }
        }

        internal static T ReadJson<T>(string sFile)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(sFile), s_settings);
        }

        /// <summary>
        /// Writes through a temporary file that then takes the record's place in one step (File.Replace,
        /// a rename under Mono), so a reader in another thread or process finds the old record or the
        /// new one, whole, and never none.
        /// </summary>
        internal static void WriteJson(string sFile, object value)
        {
            string sTemp = sFile + ".tmp";
            File.WriteAllText(sTemp, JsonConvert.SerializeObject(value, s_settings));
            if (File.Exists(sFile))
            {
                File.Replace(sTemp, sFile, null);
            }
            else
            {
                File.Move(sTemp, sFile);
            }
        }
    }
}

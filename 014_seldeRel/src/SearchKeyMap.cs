/*
 * Keeps a map from store ID and search key to entry ID. The map is persisted as SearchKeyMap.json
 * under WCS/SearchKeyMap in the system work folder. ReadFromDisk loads the map, or yields an empty
 * one when the file is missing or cannot be read. Add fills the map in memory, WriteToDisk
 * replaces the file with the current contents, and GetEntryIdFromSearchKey looks up an entry.
 */
using System;
using System.IO;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Newtonsoft.Json;

namespace seldeRel
{
    public class SearchKeyMap : ISearchKeyMap
    {
        private const string SEARCHKEYMAP_PATH = @"WCS/SearchKeyMap";
        private const string SEARCHKEYMAP_FILENAME = @"SearchKeyMap.json";
        private readonly CSearchKeyStores m_oStores = new CSearchKeyStores();

        protected SearchKeyMap() { }

        public SearchKeyMap(CSearchKeyStores stores) 
        {
            // A null store collection is replaced by an empty one, so lookups and adds never need
            // a null check.
            m_oStores = stores ?? new CSearchKeyStores();
        }

        public static SearchKeyMap CreateInstance()
        {
            return new SearchKeyMap();
        }

        public virtual void Add(string sStoreId, string sEntryId, string sSearchKey)
        {
            m_oStores.Add(sStoreId, sEntryId, sSearchKey);
        }

        protected string Serialize()
        {
            return JsonConvert.SerializeObject(m_oStores);
        }

        private static string GetSearchKeyMapFilePath()
        {
            return Path.Combine(SysWorkFolder.Root, SEARCHKEYMAP_PATH);
        }

        public static SearchKeyMap ReadFromDisk()
        {
            var sJsonFilePath = Path.Combine(GetSearchKeyMapFilePath(), SEARCHKEYMAP_FILENAME);
            if (File.Exists(sJsonFilePath))
            {
                try
                {
                    var sJson = File.ReadAllText(sJsonFilePath);
                    if (sJson is object)
                    {
                        // Invalid JSON throws here and is logged below. Valid JSON without a
                        // SearchKeyStores array gives an empty map.
                        return Deserialize(sJson);
                    }
                }
                catch (Exception ex)
                {
                    WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
                }
            }

            return new SearchKeyMap();
        }

        protected static SearchKeyMap Deserialize(string sText)
        {
            var stores = CSearchKeyStores.FromJson(sText);
            if (stores is object)
            {
                return new SearchKeyMap(stores);
            }
            return new SearchKeyMap();
        }

        public virtual void WriteToDisk()
        {
            try
            {
                var sSearchKeyMapFilePath = GetSearchKeyMapFilePath();

                // A failed directory creation is ignored here; the write below then throws and is
                // logged.
                EnsureDirectoryExists(sSearchKeyMapFilePath);
                var sJsonFilePath = Path.Combine(sSearchKeyMapFilePath, SEARCHKEYMAP_FILENAME);

                // An existing file is deleted before writing. If it cannot be deleted, nothing is
                // written and the old file stays.
                if ((!File.Exists(sJsonFilePath)) 
                        || TryDeleteFile(sJsonFilePath))
                {
                    var sJson = Serialize();
                    File.WriteAllText(sJsonFilePath, sJson);
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
            }
        }

        private void EnsureDirectoryExists(string sFilePath)
        {
            if (!Directory.Exists(sFilePath))
            {
                try
                {
                    Directory.CreateDirectory(sFilePath);
                }
                catch
                {
                }
            }
        }

        private bool TryDeleteFile(string sFileName)
        {
            try
            {
                File.Delete(sFileName);
            }
            catch
            {
            }
            // Success is judged by whether the file is gone, not by whether Delete threw.
            return (!File.Exists(sFileName));
        }

        public string GetEntryIdFromSearchKey(string sStoreId, string sSearchKey)
        {
            // An unknown store ID or an unknown search key gives null.
            return m_oStores.GetStoreById(sStoreId)?.GetEntryIdFromSearchKey(sSearchKey);
        }
    }
}

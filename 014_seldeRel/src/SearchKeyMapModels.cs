/*
 * Holds the data behind the search key map in three levels. A collection of stores is keyed by
 * store ID. Each store keys its search keys by search key, and each search key carries an entry
 * ID. JsonConvert writes the public property names, giving a SearchKeyStores array whose items
 * hold a StoreId and a SearchKeys array of SearchKey/EntryId pairs. Loading walks that same shape
 * through JToken by hand and skips any item that lacks a required value.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace seldeRel
{
    public class CSearchKey
    {
        public string SearchKey { get; }
        public string EntryId { get; }

        private CSearchKey(string sSearchKey, string sEntryId)
        {
            SearchKey = sSearchKey;
            EntryId = sEntryId;
        }

        /// <summary>
        /// Returning null for an empty key or an empty entry ID lets every caller skip incomplete
        /// pairs with one null check.
        /// </summary>
        public static CSearchKey Create(string sSearchKey, string sEntryId)
        {
            if (string.IsNullOrEmpty(sSearchKey) 
                || string.IsNullOrEmpty(sEntryId))
            {
                return null;
            }
            return new CSearchKey(sSearchKey, sEntryId);
        }

        public static CSearchKey FromJToken(JToken obj)
        {
            if(obj != null)
            {
                // A missing property reads as null, so Create rejects the item.
                string sSearchKey = obj[nameof(SearchKey)]?.ToString();
                string sEntryId = obj[nameof(EntryId)]?.ToString();
                return Create(sSearchKey, sEntryId);
            }
            return null;
        }
    }

    public class CSearchKeyStore
    {
        /// <summary>
        /// Keyed by search key; the first entry ID stored for a key is kept.
        /// </summary>
        private readonly Dictionary<string, CSearchKey> m_oSearchKeys = new Dictionary<string, CSearchKey>();

        public string StoreId { get; }
        public CSearchKey[] SearchKeys
        {
            get
            {
                return m_oSearchKeys.Values.ToArray();
            }
        }

        public CSearchKeyStore(string sStoreId)
        {
            StoreId = sStoreId;
        }

        public void Add(string sSearchKey, string sEntryId)
        {
            try
            {
                // Duplicates are ignored: after Add("k","e1") and then Add("k","e2"), looking up
                // "k" gives "e1". A null search key makes ContainsKey throw, which is logged, and
                // nothing is added.
                if (!m_oSearchKeys.ContainsKey(sSearchKey))
                {
                    CSearchKey searchKey = CSearchKey.Create(sSearchKey, sEntryId);
                    if(searchKey != null)
                    {
                        m_oSearchKeys.Add(sSearchKey, searchKey);
                    }
                }
            }
            catch(System.Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, ex.Message);
            }
        }

        public void Add(CSearchKey key)
        {
            if(key != null 
                && !string.IsNullOrEmpty(key.SearchKey) 
                    && !m_oSearchKeys.ContainsKey(key.SearchKey))
            {
                m_oSearchKeys.Add(key.SearchKey, key);
            }
        }

        public static CSearchKeyStore FromJToken(JToken token)
        {
            CSearchKeyStore searchKeyStore = null;
            if(token != null)
            {
                string sStoreId  = token[nameof(StoreId)]?.ToString();
                // A store item without StoreId is dropped. An empty StoreId passes here and is
                // filtered out by FromJson.
                if(sStoreId != null)
                {
                    searchKeyStore = new CSearchKeyStore(sStoreId);
                    var searchKeysArray = token[nameof(SearchKeys)];
                    if(searchKeysArray != null)
                    {
                        foreach(var jValue in searchKeysArray)
                        {
                            CSearchKey searchKey = CSearchKey.FromJToken(jValue);
                            if (searchKey != null)
                            {
                                // Keys repeated within the JSON keep their first entry ID, through
                                // the same duplicate rule as the other Add.
                                searchKeyStore.Add(searchKey);
                            }
                        }
                    }
                }
            }
            return searchKeyStore;
        }

        public string GetEntryIdFromSearchKey(string sSearchKey)
        {
            // Guarding with ContainsKey means an unknown or empty key gives null instead of
            // throwing.
            if(string.IsNullOrEmpty(sSearchKey) || !m_oSearchKeys.ContainsKey(sSearchKey))
            {
                return null;
            }
            return m_oSearchKeys[sSearchKey]?.EntryId;
        }
    }

    public class CSearchKeyStores
    {
        public CSearchKeyStore[] SearchKeyStores
        {
            get
            {
                return m_oSearchKeyLists.Values.ToArray();
            }
        }

        public void Add(string sStoreId, string sEntryId, string sSearchKey)
        {
            // The store is created before the key is checked, so a rejected key can still leave an
            // empty store that gets serialized.
            GetSearchKeyStore(sStoreId).Add(sSearchKey, sEntryId);
        }

        private CSearchKeyStore GetSearchKeyStore(string sStoreId)
        {
            if (m_oSearchKeyLists.ContainsKey(sStoreId))
            {
                return m_oSearchKeyLists[sStoreId];
            }
            else
            {
                var oList = new CSearchKeyStore(sStoreId);
                m_oSearchKeyLists.Add(sStoreId, oList);
                return oList;
            }
        }

        protected void Add(string sStoreId, CSearchKeyStore store)
        {
            if(!string.IsNullOrEmpty(sStoreId) && store != null)
            {
                // The dictionary is keyed by store.StoreId. A StoreId that repeats makes
                // Dictionary.Add throw, and FromJson does not catch it.
                m_oSearchKeyLists.Add(store.StoreId, store);
            }
        }

        public static CSearchKeyStores FromJson(string sJson)
        {
            // JSON whose top level is not an object, such as an array, a scalar or null, gives
            // null, and so does an object without a SearchKeyStores array.
            if(JsonConvert.DeserializeObject(sJson) is JObject arrayItem)
            {
                var searchKeyStoresArray = (arrayItem[nameof(CSearchKeyStores.SearchKeyStores)] as JArray);
                if(searchKeyStoresArray != null)
                {
                    CSearchKeyStores searchKeyStores = new CSearchKeyStores();
                    foreach (var jValue in searchKeyStoresArray)
                    {
                        CSearchKeyStore searchKeyStore = CSearchKeyStore.FromJToken(jValue);
                        if (searchKeyStore != null && !string.IsNullOrEmpty(searchKeyStore.StoreId))
                        {
                            searchKeyStores.Add(searchKeyStore.StoreId, searchKeyStore);
                        }
                    }
                    return searchKeyStores;
                }
            }
            return null;
        }

        public CSearchKeyStore GetStoreById(string sStoreId)
        {
            if (!m_oSearchKeyLists.ContainsKey(sStoreId))
            {
                return null;
            }
            return m_oSearchKeyLists[sStoreId];
        }

        /// <summary>
        /// Maps store ID to its store; it is filled through GetSearchKeyStore and through the
        /// protected Add.
        /// </summary>
        private readonly Dictionary<string, CSearchKeyStore> m_oSearchKeyLists = new Dictionary<string, CSearchKeyStore>();
    }
}

/*
 * Reorders an array of Hashtables so that the entries matching a list of sort keys come first, in
 * the order of those keys. Every other entry follows in its original order. The static Sort wraps
 * the array in an instance, which indexes the entries by one property's value with case ignored,
 * assembles the new order and returns it as a new array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using weldaVo.Utilities;
using TORVARO.Common;

namespace TORDETOR
{
    public class HashtableSort
    {
        private System.Collections.Generic.List<System.Collections.Hashtable> listHashtables;

        protected HashtableSort(System.Collections.Hashtable[] arrHashtables)
        {
            listHashtables = new System.Collections.Generic.List<System.Collections.Hashtable>((
                System.Collections.Generic.IEnumerable<System.Collections.Hashtable>)arrHashtables);
        }

        /// <summary>
        /// Returns the input array itself when the array is null or empty, the property name is
        /// empty or the keys are null.
        /// </summary>
        public static System.Collections.Hashtable[] Sort(
            System.Collections.Hashtable[] arrHashtables,
            string sPropertyName,
            string[] sSortKeys)
        {
            if (arrHashtables != null
                && !string.IsNullOrEmpty(sPropertyName)
                && sSortKeys != null
                && arrHashtables.Length != 0)
            {
                HashtableSort hashtableSort = new HashtableSort(arrHashtables);
                hashtableSort.Sort(sPropertyName, sSortKeys);
                return hashtableSort.ToArray();
            }
            return arrHashtables;
        }

        /// <summary>
        /// Example: entries with Name "b", "c", "a" and keys {"A", "C", "x"} give a, then c, then
        /// b, because case is ignored and "x" matches nothing.
        /// </summary>
        protected void Sort(string sPropertyName, string[] arrValues)
        {
            if (string.IsNullOrEmpty(sPropertyName)
                || arrValues == null
                || arrValues.Length == 0)
                return;
            System.Collections.Generic.List<System.Collections.Hashtable> oSortedHashtables = new System.Collections.Generic.List<System.Collections.Hashtable>();
            System.Collections.Generic.Dictionary<string, System.Collections.Hashtable> indexOfHashtables = CreateIndexOfHashtables(sPropertyName);
            foreach (string str in arrValues)
            {
                System.Collections.Hashtable oSortedHashtable;
                if (indexOfHashtables.TryGetValue(str.ToLowerInvariant(), out oSortedHashtable))
                    oSortedHashtables.Add(oSortedHashtable);
            }
            foreach (System.Collections.Hashtable listHashtable in this.listHashtables)
            {
                if (!oSortedHashtables.Contains(listHashtable))
                    oSortedHashtables.Add(listHashtable);
            }
            // A key listed twice adds its entry twice, and a Hashtable present twice in the list
            // is added only once. Either way the counts differ, and the original order is kept.
            if (oSortedHashtables.Count != this.listHashtables.Count)
                return;
            this.listHashtables = oSortedHashtables;
        }

        private System.Collections.Generic.Dictionary<string, System.Collections.Hashtable> CreateIndexOfHashtables(
            string sPropertyName)
        {
            System.Collections.Generic.Dictionary<string, System.Collections.Hashtable> dictionary = new System.Collections.Generic.Dictionary<string, System.Collections.Hashtable>();
            foreach (System.Collections.Hashtable listHashtable in this.listHashtables)
            {
                // Entries without the property, or with an empty value, are not indexed. For
                // values that are equal apart from case, only the first entry is kept.
                string key = listHashtable[sPropertyName]?.ToString();
                if (!string.IsNullOrEmpty(key) && !dictionary.ContainsKey(key.ToLowerInvariant()))
                    dictionary.Add(key.ToLowerInvariant(), listHashtable);
            }
            return dictionary;
        }


        protected System.Collections.Hashtable[] ToArray()
        {
            return this.listHashtables.ToArray();
        }
    }
}

/*
 * Wraps a string list so each call locks the list itself and calls from different threads never
 * run on it at once; a check followed by an add spans two locks and is not atomic as a pair.
 */
using System.Collections.Generic;
using System.Linq;

namespace iwZipHttpServer
{
    public class ThreadSafeListString
    {
        private readonly List<string> list = new List<string>();

        public void Clear()
        {
            lock (list)
            {
                list.Clear();
            }
        }

        public void Add(string value)
        {
            lock (list)
            {
                list.Add(value);
            }
        }

        public bool Contains(string value)
        {
            lock (list)
            {
                return list.Contains(value);
            }
        }
        /// <summary>
        /// Uses LINQ's Contains with the given comparer, so Origins can match case-insensitively.
        /// </summary>
        public bool Contains(string value, IEqualityComparer<string> comparer)
        {
            lock (list)
            {
                return list.Contains(value, comparer);
            }
        }

        public long Count
        {
            get
            {
                lock (list)
                {
                    return list.Count;
                }
            }
        }

        /// <summary>
        /// Returns the entries joined with comma and space; Origins logs the list through this.
        /// </summary>
        public override string ToString()
        {
            lock (list)
            {
                return string.Join(", ", list);
            }
        }
    }
}

using System.Collections.Generic;


namespace dalveMex
{
    /// <summary>
    /// String-keyed dictionary, ignoring case, with each operation under a lock. Add never
    /// overwrites: a duplicate key is ignored instead of throwing.
    /// </summary>
    public class ThreadSafeDictionary<TValue>
    {
        private Dictionary<string, TValue> dictionary = new Dictionary<string, TValue>(0, System.StringComparer.OrdinalIgnoreCase);
        
        /// <summary>
        ///     Adds an element with the specified key and value into the dictionary. This is threadsafe method.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, TValue value)
        {
            lock(this.dictionary)
            {
                if(!this.dictionary.ContainsKey(key))
                {
                    this.dictionary.Add(key,  value);
                }
            }
        }

        /// <summary>
        ///     Determines whether the dictionary contains an element with the specified key. This is threadsafe method.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            lock (this.dictionary)
            {
                return dictionary.ContainsKey(key);
            }
        }
        /// <summary>
        ///     Gets the value associated with the specified key. This is threadsafe method.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(string key, out TValue value)
        {
            lock (this.dictionary)
            {
                return this.dictionary.TryGetValue(key, out value);
            }
        }
    }
}

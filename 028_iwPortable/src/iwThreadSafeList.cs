using System.Collections.Generic;

namespace iwPortable
{
    /// <summary>
    /// A list published by one thread and read by others: Set replaces it, GetCopy hands out a copy.
    /// </summary>
    public class iwThreadSafeList<T>
    {
        private readonly object _lock = new object();
        private List<T> _items = new List<T>();

        public void Set(List<T> items)
        {
            lock (_lock)
            {
                _items = new List<T>(items);
            }
        }

        public List<T> GetCopy()
        {
            lock (_lock)
            {
                return new List<T>(_items);
            }
        }
    }
}

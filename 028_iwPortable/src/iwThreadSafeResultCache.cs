using System.Collections.Generic;

namespace iwPortable
{
    /// <summary>
    /// Document lists by key (a filter id or a folder path). The results stay valid while the list
    /// they were computed from keeps its size: InvalidateConditionally drops them all when that
    /// size changes, or when forced.
    /// </summary>
    public class iwThreadSafeResultCache
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, List<iwPortableDocument>> _results = new Dictionary<string, List<iwPortableDocument>>();
        private int _sourceCount = -1;

        public void Add(string key, List<iwPortableDocument> documents)
        {
            lock (_lock)
            {
                _results[key ?? string.Empty] = documents;
            }
        }

        public bool TryGetItem(string key, out List<iwPortableDocument> documents)
        {
            lock (_lock)
            {
                return _results.TryGetValue(key ?? string.Empty, out documents);
            }
        }

        public void InvalidateConditionally(int sourceCount, bool force)
        {
            lock (_lock)
            {
                if (force || sourceCount != _sourceCount)
                {
                    _results.Clear();
                    _sourceCount = sourceCount;
                }
            }
        }
    }
}

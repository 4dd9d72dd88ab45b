/*
 * A query parameter set that enumerates as string key-value pairs. Add takes object values and
 * returns an IWRestQuery, which allows calls to be chained.
 */
using System.Collections.Generic;

namespace weldaVo.IWInterfaces
{
    /// <summary>The parameters of a REST query.</summary>
    public interface IWRestQuery : IEnumerable<KeyValuePair<string, string>>
    {
        IWRestQuery Add(string key, object value);
        bool ContainsKey(string key);
        object GetValue(string key);
        void Remove(string key);
    }
}

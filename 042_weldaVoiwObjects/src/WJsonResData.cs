using Newtonsoft.Json.Linq;

namespace weldaVo.iwObjects
{
    /// <summary>Reads the "data" part of a server answer into a plain class.</summary>
    public static class WJsonResData
    {
        /// <summary>The data as T, or a new empty T when there is none.</summary>
        public static T FromJson<T>(JObject data) where T : new()
        {
            return data == null ? new T() : data.ToObject<T>();
        }
    }
}

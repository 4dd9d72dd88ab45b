using Newtonsoft.Json;

namespace weldaVo.iwObjects
{
    /// <summary>Reads JSON text into the client's data classes.</summary>
    public static class WJsonConvert
    {
        /// <summary>The object the text describes; null for empty text.</summary>
        public static T FromJsonString<T>(string json) => string.IsNullOrWhiteSpace(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);

        /// <summary>As <see cref="FromJsonString{T}"/>, for data contracts read from a request body.</summary>
        public static T FromJsonStringDeserialize<T>(string json) => FromJsonString<T>(json);
    }
}

using System;
using Newtonsoft.Json;

namespace weldaVo.iwObjects
{
    /// <summary>A library of the server, as the libraries list answers it.</summary>
    public class WDatabase
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>The server's type name of the library, e.g. "worksite".</summary>
        [JsonProperty("type")]
        public string TypeName { get; set; }

        [JsonIgnore]
        public IEnumDBType Type => string.Equals(TypeName, "worksite", StringComparison.OrdinalIgnoreCase) ? IEnumDBType.DBType_Standard : IEnumDBType.DBType_Unknown;
    }
}

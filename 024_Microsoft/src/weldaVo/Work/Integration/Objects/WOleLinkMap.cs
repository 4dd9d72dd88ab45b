using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// The document's map of link sources to the repository documents they are copies of
    /// (source path → document id), kept as JSON in a document property.
    /// </summary>
    public class WOleLinkMap : IWOleLinkMap
    {
        public Dictionary<string, string> Links { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>False once changed, until written to the document.</summary>
        public bool Saved { get; set; } = true;

        /// <summary>The map in a property value; an empty map when there is none or it cannot be read.</summary>
        public static WOleLinkMap Parse(string json)
        {
            var map = new WOleLinkMap();
            if (string.IsNullOrEmpty(json))
                return map;
            try
            {
                foreach (var pair in JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>())
                    map.Links[pair.Key] = pair.Value;
            }
            catch (JsonException ex)
            {
                Log.Warn("unreadable OLE link map: " + ex.Message);
            }
            return map;
        }

        public bool Contains(string sourceFullName) => !string.IsNullOrEmpty(sourceFullName) && Links.ContainsKey(sourceFullName);

        public void Set(string sourceFullName, string documentId)
        {
            Links[sourceFullName] = documentId;
            Saved = false;
        }

        public string ToJsonString() => JsonConvert.SerializeObject(Links);
    }
}

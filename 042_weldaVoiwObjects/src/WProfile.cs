using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The attribute values of a profile. Each attribute is kept under the server's field name
    /// for it, so that an attribute id (imProfileDatabase, imProfileEmailCc, …) and the JSON
    /// field ("database", "cc") reach the same value.
    /// A field name is compared without case and without underscores; values read from JSON are
    /// kept as plain values (string, long, double, bool, DateTime).
    /// </summary>
    public class WProfile : IWEnumerableProfile
    {
        /// <summary>Attribute names that differ from the field the server uses for them.</summary>
        private static readonly Dictionary<string, string> Fields = new Dictionary<string, string>
        {
            { "docnum", "documentnumber" }, { "isinuse", "inuse" }, { "checkedout", "ischeckedout" }, { "editprofiletime", "editprofiledate" },
            { "archived", "isarchived" }, { "declared", "isdeclared" }, { "checkoutcomment", "checkoutcomments" }, { "inusebyuid", "inusebydescription" },
            { "emailbcc", "bcc" }, { "emailcc", "cc" }, { "emailfrom", "from" }, { "emailto", "to" }, { "emailreceiveddate", "receiveddate" }, { "emailsendtime", "sentdate" }
        };

        private static readonly string[] Prefixes = { "imProfile", "WS_ATTR_", "eWSProfAttr", "kAttrID" };

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _changed = new HashSet<string>();

        /// <summary>While set, every field written is remembered as changed.</summary>
        public bool TrackChanges { get; set; }

        /// <summary>The value of a server field, or null when it is not set.</summary>
        public object this[string field]
        {
            get => _values.TryGetValue(Key(field), out object value) ? value : null;
            set
            {
                object plain = value is JValue jvalue ? jvalue.Value : value;
                if (TrackChanges)
                {
                    _changed.Add(Key(field));
                }
                if (plain == null)
                {
                    _values.Remove(Key(field));
                }
                else
                {
                    _values[Key(field)] = plain;
                }
            }
        }

        public object GetAttributeValueByID(WSProfileAttributeID Attribute) => this[FieldOf(Attribute)];

        public void SetAttributeByID(WSProfileAttributeID Attribute, object pVal) => this[FieldOf(Attribute)] = pVal;

        public bool IsChanged(WSProfileAttributeID attribute) => _changed.Contains(FieldOf(attribute));

        public void ResetChanges() => _changed.Clear();

        /// <summary>Copies the plain values of a JSON object (nested objects and arrays are skipped).</summary>
        public void Load(JObject json)
        {
            foreach (JProperty property in json.Properties())
            {
                if (property.Value is JValue)
                {
                    this[property.Name] = property.Value;
                }
            }
        }

        /// <summary>Copies every value of another profile over this one.</summary>
        public void CopyFrom(WProfile other)
        {
            foreach (var pair in other._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        public IEnumerator GetEnumerator() => _values.GetEnumerator();

        /// <summary>The server field of an attribute id: "imProfileCreateDate" gives "createdate".</summary>
        public static string FieldOf(WSProfileAttributeID attribute)
        {
            string name = attribute.ToString();
            foreach (string prefix in Prefixes)
            {
                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Substring(prefix.Length);
                    break;
                }
            }
            return Key(name);
        }

        private static string Key(string field)
        {
            string key = field.Replace("_", string.Empty).ToLowerInvariant();
            return Fields.TryGetValue(key, out string mapped) ? mapped : key;
        }

        /// <summary>The value as text, or null.</summary>
        public string Text(string field) => this[field] is object value ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : null;

        public long Number(string field)
        {
            object value = this[field];
            return value == null ? 0 : long.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), out long number) ? number : 0;
        }

        public bool Flag(string field)
        {
            object value = this[field];
            return value is bool b ? b : value is string s && (s == "Y" || bool.TryParse(s, out b) && b);
        }

        public DateTime Date(string field)
        {
            object value = this[field];
            return value is DateTime date ? date : value is string s && DateTime.TryParse(s, out date) ? date : DateTime.MinValue;
        }
    }
}

/*
 * Wraps a server's REST API for the agents that derive from this class. Send builds the URL and
 * query string, sends the session token and an optional JSON body, passes a renewed token from the
 * answer's cookie to the REST client, and retries once after a 401 that a fresh sign-in cures.
 * Each request clears and then sets the status members, and calls made through the server's REST
 * client report through Record instead. The Query helpers turn filters into query parameters,
 * Items and Overflow read the list envelope, and ToObject, ToSecurity and AttributeOf map the
 * answered JSON into the object model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Com.weldaVo.iwCommandUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// The base of the REST agents of a server: requests to its REST API with the session token
    /// its REST client holds (X-Auth-Token; a token the server renews in Set-Cookie is handed
    /// back to the client, a refused one makes the client sign in again once), the answer of the
    /// last request (ResponseAsJson, LastReturnCode, LastRequestException) and the reading of
    /// answered items into the object model. A failed request is logged and gives an empty list
    /// or null.
    /// </summary>
    public abstract class WRestAgent : IWRestAgentStatus
    {
        /// <summary>
        /// Name of both the request header that carries the session token and the cookie in which
        /// the server hands back a renewed one.
        /// </summary>
        private const string TokenName = "X-Auth-Token";
        /// <summary>
        /// Maps a server field name to a profile attribute. It is built on the first AttributeOf
        /// call that needs it and then shared by every agent.
        /// </summary>
        private static Dictionary<string, WSProfileAttributeID> _attributes;

        protected WRestAgent(IWWeldaVoServer server)
        {
            Server = server;
        }

        protected IWWeldaVoServer Server { get; }

        /// <summary>The text of the last answer (the server's envelope, e.g. {"data": […], "total_count": n}).</summary>
        public string ResponseAsJson { get; private set; }

        public int LastReturnCode { get; private set; }

        public Exception LastRequestException { get; private set; }

        public bool Succeeded => LastRequestException == null;

        /// <summary>
        /// The signed-in user's preferred library, else the first library the server lists, else
        /// null.
        /// </summary>
        protected string PreferredDatabase => Server.LoginUser?.preferred_database ?? Server.Databases.FirstOrDefault();

        protected string CustomerUrl => $"{Server.RestUrl}customers/{Server.CustomerID}/";

        /// <summary>The library base, ending in '/'; the user's preferred library when none is given.</summary>
        protected string LibraryUrl(string database) => $"{CustomerUrl}libraries/{Uri.EscapeDataString(string.IsNullOrEmpty(database) ? PreferredDatabase ?? string.Empty : database)}/";

        /// <summary>The library of an object: its own, else the one its id names.</summary>
        protected static string DatabaseOf(IWObject wObject) => string.IsNullOrEmpty(wObject?.Database) ? WIDManager.DatabaseOf(wObject?.ID) : wObject.Database;

        /// <summary>
        /// A null id becomes an empty path segment instead of throwing.
        /// </summary>
        protected static string Escape(string id) => Uri.EscapeDataString(id ?? string.Empty);

        /// <summary>
        /// The name Stamp writes onto objects that lack one, derived from the server's URL.
        /// </summary>
        protected string ServerName => UrlUtil.GetRelativeUrl(Server.Url, true);

        /// <summary>GET; the answer's envelope, or null when the request failed.</summary>
        protected JObject Get(string url, IEnumerable<KeyValuePair<string, string>> query = null) => Send("GET", url, query, null);

        /// <summary>
        /// Sends one request and returns the parsed envelope. On failure it returns null, puts the
        /// reason in LastRequestException and logs a warning. An empty answer body gives an empty
        /// JObject, not null, so callers can tell success from failure by null alone.
        /// </summary>
        protected JObject Send(string verb, string url, IEnumerable<KeyValuePair<string, string>> query, JToken body)
        {
            // Clears the previous call's outcome first. A failure before any answer arrives, such
            // as no token or no connection, then leaves LastReturnCode at 0 and ResponseAsJson
            // null.
            ResponseAsJson = null;
            LastReturnCode = 0;
            LastRequestException = null;
            string target = url + QueryString(query);
            try
            {
                // Runs at most two passes. The second runs only after a 401 on the first that
                // AutoLogin cured; every other outcome returns or throws.
                for (int attempt = 0; ; attempt++)
                {
                    // The token is read again on each pass, so the retry after AutoLogin sends
                    // whatever token the sign-in left on the server.
                    string token = Server.Token?.ToString();
                    if (string.IsNullOrEmpty(token))
                    {
                        // Caught by the outer handler like a failed request: it is logged and
                        // recorded, and null is returned.
                        throw new InvalidOperationException($"not signed in to {Server.Url}");
                    }
                    var request = (HttpWebRequest)WebRequest.Create(target);
                    request.Method = verb;
                    request.Accept = "application/json";
                    request.Headers[TokenName] = token;
                    if (body != null)
                    {
                        // The body is written as compact UTF-8 JSON. A GET passes no body and
                        // sends no content type.
                        byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                        request.ContentType = "application/json";
                        using (Stream stream = request.GetRequestStream())
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    try
                    {
                        using (var response = (HttpWebResponse)request.GetResponse())
                        {
                            // A renewal header such as "X-Auth-Token=abc; Path=/" is captured up
                            // to the first ';', giving "abc", which goes to the REST client.
                            Match renewed = Regex.Match(response.Headers["Set-Cookie"] ?? string.Empty, TokenName + "=([^;]+)");
                            if (renewed.Success)
                            {
                                Server.RestService.Token = renewed.Groups[1].Value;
                            }
                            LastReturnCode = (int)response.StatusCode;
                            ResponseAsJson = Read(response);
                            // JObject.Parse throws a JsonException for a body that is not a JSON
                            // object, and the outer catch turns that into a failure.
                            return string.IsNullOrWhiteSpace(ResponseAsJson) ? new JObject() : JObject.Parse(ResponseAsJson);
                        }
                    }
                    catch (WebException e) when (e.Response is HttpWebResponse failed)
                    {
                        // Only HTTP error answers land here. A WebException with no response, such
                        // as a timeout or a refused connection, goes to the outer catch with
                        // LastReturnCode still 0.
                        LastReturnCode = (int)failed.StatusCode;
                        ResponseAsJson = Read(failed);
                        failed.Close();
                        // A 401 on the first pass triggers one sign-in, and a return of 0 from
                        // AutoLogin sends the request again. A second 401, or a failed sign-in,
                        // falls through to the error.
                        if (LastReturnCode == 401 && attempt == 0 && Server.RestService.AutoLogin(true) == 0)
                        {
                            continue;
                        }
                        // When the body is JSON, the server's {"error": {"message": …}} text
                        // replaces the generic message, and the original exception stays as the
                        // inner one.
                        string message = ResponseAsJson.StartsWith("{") ? (string)JObject.Parse(ResponseAsJson)["error"]?["message"] : null;
                        throw new WebException(message ?? e.Message, e, e.Status, null);
                    }
                }
            }
            catch (Exception e) when (e is WebException || e is InvalidOperationException || e is JsonException || e is IOException)
            {
                // Only these four kinds of exception are turned into a null result; any other
                // propagates to the caller.
                LastRequestException = e;
                // The log line gives the verb, the full URL, the status (0 when no answer arrived)
                // and the message.
                Log.Warn($"{verb} {target}: {LastReturnCode} {e.Message}");
                return null;
            }
        }

        /// <summary>Records the outcome of a call made through the server's REST client.</summary>
        protected void Record(int returnCode, string json, bool succeeded)
        {
            ResponseAsJson = json;
            // The status comes from the REST client's last HTTP status, not from returnCode.
            // returnCode only shapes the fallback message when the client holds no error text.
            LastReturnCode = Server.RestService.LastHttpStatusCode;
            LastRequestException = succeeded ? null : new WebException(Server.RestService.LastError ?? $"request failed ({returnCode})");
        }

        private static string Read(WebResponse response)
        {
            // A response without a stream reads as an empty string.
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>"?k=v&amp;…"; a "query" of "*" asks for every entry, as no query does.</summary>
        private static string QueryString(IEnumerable<KeyValuePair<string, string>> query)
        {
            // Drops pairs with an empty value, and query=*, then percent-escapes keys and values.
            // For example, [("query","*"), ("limit","10"), ("name","a b")] gives
            // "?limit=10&name=a%20b". With nothing left the result is "", and the URL stays bare.
            var pairs = (query ?? Enumerable.Empty<KeyValuePair<string, string>>())
                .Where(p => !string.IsNullOrEmpty(p.Value) && !(p.Key == "query" && p.Value == "*"))
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)).ToList();
            return pairs.Count == 0 ? string.Empty : "?" + string.Join("&", pairs);
        }

        /// <summary>Filters as query parameters: lists joined with ',', flags as true/false, dates as ISO text.</summary>
        protected static WRestQuery Query(IEnumerable<KeyValuePair<string, object>> filters)
        {
            var query = new WRestQuery();
            foreach (var pair in filters ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                // true gives "true", and a DateTime is shifted to UTC in round-trip "o" form.
                // {"A","","B"} gives "A,B". A string is kept whole even though it is also a
                // sequence of chars.
                object value = pair.Value is bool flag ? (flag ? "true" : "false")
                    : pair.Value is DateTime date ? date.ToUniversalTime().ToString("o")
                    : pair.Value is IEnumerable<string> list && !(pair.Value is string) ? string.Join(",", list.Where(v => !string.IsNullOrEmpty(v)))
                    : pair.Value;
                // A null value, such as an unset DateTime? boxed as null, adds no parameter.
                if (value != null)
                {
                    query.Add(pair.Key, value);
                }
            }
            return query;
        }

        /// <summary>
        /// These two overloads only re-type the pairs so they share the conversion above; null
        /// filters give an empty query.
        /// </summary>
        protected static WRestQuery Query(IEnumerable<KeyValuePair<string, string[]>> filters) =>
            Query(filters?.Select(p => new KeyValuePair<string, object>(p.Key, p.Value)));

        protected static WRestQuery Query(IEnumerable<KeyValuePair<string, string>> query) =>
            Query(query?.Select(p => new KeyValuePair<string, object>(p.Key, p.Value)));

        /// <summary>
        /// A limit of 0 or less sends no limit parameter.
        /// </summary>
        protected static WRestQuery Limited(WRestQuery query, int limit) => limit > 0 ? (WRestQuery)query.Add("limit", limit) : query;

        /// <summary>The items of a list answer: data[] or data.results[].</summary>
        protected static List<JObject> Items(JObject answer)
        {
            JToken data = answer?["data"];
            // Accepts both envelope shapes. Anything else, including a null answer, yields an
            // empty list, and array entries that are not objects are skipped.
            return ((data as JArray) ?? (data?["results"] as JArray) ?? new JArray()).Children<JObject>().ToList();
        }

        /// <summary>Whether the server holds more items than it answered.</summary>
        protected static bool Overflow(JObject answer, int limit)
        {
            int count = Items(answer).Count;
            // total_count decides when present: 120 total with 50 items answered is overflow.
            // Without it, a full page counts as overflow: limit 50 with 50 items gives true, and
            // limit 0 gives false.
            long? total = (long?)answer?["total_count"];
            return total.HasValue ? total.Value > count : limit > 0 && count >= limit;
        }

        /// <summary>A folder, workspace, document or e-mail, by the item's wstype, known to come from this server.</summary>
        protected IWObject ToObject(JToken item) => WDocProfileManager.CreateWObjectFromJToken(item, Server.Url);

        /// <summary>
        /// Items that the factory maps to another kind of object, or to null, are dropped, so the
        /// array can be shorter than the answer.
        /// </summary>
        protected T[] ToObjects<T>(JObject answer) where T : class => Items(answer).Select(ToObject).OfType<T>().ToArray();

        /// <summary>
        /// Each user is built from the compact JSON text of its item.
        /// </summary>
        protected IWUser[] ToUsers(JObject answer) => Items(answer).Select(u => (IWUser)new WUser(u.ToString(Formatting.None))).ToArray();

        /// <summary>Marks an object read by the server's REST client as coming from this server.</summary>
        protected T Stamp<T>(T wObject) where T : class
        {
            // A null object, or one that already names a server, passes through untouched.
            if (wObject is WObjectBase known && string.IsNullOrEmpty(known.ServerName))
            {
                known.ServerName = ServerName;
            }
            return wObject;
        }

        /// <summary>The profile attribute a server field shows ("edit_date" gives imProfileEditDate), or null.</summary>
        protected static WSProfileAttributeID? AttributeOf(JToken field)
        {
            if (field == null)
            {
                return null;
            }
            // A numeric field is taken as the enum value itself.
            if (field.Type == JTokenType.Integer)
            {
                return (WSProfileAttributeID)(int)field;
            }
            // Each attribute's server field name becomes a key. When two attributes share a key,
            // an imProfile… member replaces any other; otherwise the first in enum order stays.
            if (_attributes == null)
            {
                var map = new Dictionary<string, WSProfileAttributeID>();
                foreach (WSProfileAttributeID id in Enum.GetValues(typeof(WSProfileAttributeID)))
                {
                    string key = WProfile.FieldOf(id);
                    if (!map.ContainsKey(key) || id.ToString().StartsWith("imProfile") && !map[key].ToString().StartsWith("imProfile"))
                    {
                        map[key] = id;
                    }
                }
                _attributes = map;
            }
            // The name comes from an object's "id" (else its "name") or from a plain string.
            // Underscores are removed and the name is lower-cased, so "edit_date" is looked up as
            // "editdate". An unknown name gives null.
            string name = ((field is JObject entry ? (string)entry["id"] ?? (string)entry["name"] : (string)field) ?? string.Empty).Replace("_", string.Empty).ToLowerInvariant();
            return _attributes.TryGetValue(name, out WSProfileAttributeID attribute) ? attribute : (WSProfileAttributeID?)null;
        }

        /// <summary>
        /// A non-array gives an empty result, and unknown fields are left out.
        /// </summary>
        protected static WSProfileAttributeID[] Attributes(JToken fields) =>
            (fields as JArray ?? new JArray()).Select(AttributeOf).Where(a => a.HasValue).Select(a => a.Value).ToArray();

        /// <summary>data {default_security, acl[]} of a security route.</summary>
        protected IWSecurity ToSecurity(JObject answer)
        {
            // A missing or non-object data means no security, and null is returned.
            if (!(answer?["data"] is JObject data))
            {
                return null;
            }
            // A missing inherited default is read as "inherit". An ACL entry whose access_level
            // does not parse gets no_access, and missing flags default to allowing logon, internal
            // and group enabled.
            return new WDocumentSecurity
            {
                DefaultSecurity = SecurityType((string)data["default_security"]),
                InheritedSecurity = SecurityType((string)data["inherited_default_security"] ?? "inherit"),
                ACLs = (data["acl"] as JArray ?? new JArray()).Children<JObject>().Select(acl => (IWACL)new WACL
                {
                    id = (string)acl["id"],
                    name = (string)acl["name"],
                    type = (string)acl["type"],
                    access_level = (string)acl["access_level"],
                    access = Enum.TryParse((string)acl["access_level"], out WSAccessRights access) ? access : WSAccessRights.no_access,
                    allow_logon = (bool?)acl["allow_logon"] ?? true,
                    is_external = (bool?)acl["is_external"] ?? false,
                    is_group_enabled = (bool?)acl["is_group_enabled"] ?? true
                }).ToArray()
            };
        }

        /// <summary>
        /// Adds the prefix and matches case-insensitively, so "public" gives kWSecurityTypePublic.
        /// A value that matches no member falls back to public.
        /// </summary>
        private static WSecurityType SecurityType(string value) =>
            Enum.TryParse("kWSecurityType" + value, true, out WSecurityType type) ? type : WSecurityType.kWSecurityTypePublic;
    }
}

// Part of the document-server stand-in (stubs/WorkServer): the server's state, kept in memory and in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// Holds the whole state as one JSON tree (<c>state.json</c> in the data folder) and the file
    /// contents as files under <c>files/</c>. A first start with an empty data folder reads the
    /// seed file (same layout, with inline <c>content</c> texts). Keys starting with '_' are
    /// internal and never answered. Folders and workspaces are "containers" with ids
    /// <c>LIB!n</c>; each document version is one record with id <c>LIB!number.version</c>.
    /// Sign-in tokens live in memory only, so a restart makes every client sign in again.
    /// </summary>
    public sealed class Store
    {
        private readonly string _folder;
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly HashSet<string> _rotating = new HashSet<string>();
        private JObject _state;

        private Store(string folder)
        {
            _folder = Path.GetFullPath(folder);
        }

        public object Sync { get; } = new object();

        public string CustomerId => (string)_state["customer_id"] ?? "1";

        public static Store Open(string folder, string seedFile)
        {
            var store = new Store(folder);
            Directory.CreateDirectory(store._folder);
            string statePath = store.StatePath;
            if (File.Exists(statePath))
            {
                store._state = JObject.Parse(File.ReadAllText(statePath));
            }
            else
            {
                store._state = new JObject();
                if (seedFile != null)
                {
                    store.Seed(JObject.Parse(File.ReadAllText(seedFile)));
                }
                store.Save();
            }
            return store;
        }

        private string StatePath => Path.Combine(_folder, "state.json");

        public void Save()
        {
            string temp = StatePath + ".tmp";
            File.WriteAllText(temp, _state.ToString(Formatting.Indented));
            if (File.Exists(StatePath))
            {
                File.Delete(StatePath);
            }
            File.Move(temp, StatePath);
        }

        public JArray Array(string key)
        {
            if (!(_state[key] is JArray array))
            {
                _state[key] = array = new JArray();
            }
            return array;
        }

        public JObject Object(string key)
        {
            if (!(_state[key] is JObject obj))
            {
                _state[key] = obj = new JObject();
            }
            return obj;
        }

        public IEnumerable<JObject> Items(string key)
        {
            return Array(key).Children<JObject>().ToList();
        }

        public string LibraryId(string name)
        {
            return Items("libraries").Select(l => (string)l["id"]).FirstOrDefault(id => string.Equals(id, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The next number of a counter (document numbers, folder numbers, filing-folder ids…).</summary>
        public long Next(string counter)
        {
            JObject counters = Object("counters");
            long next = ((long?)counters[counter] ?? 0) + 1;
            counters[counter] = next;
            return next;
        }

        public static DateTime Now => DateTime.UtcNow;

        #region users and tokens

        public JObject FindUser(string id)
        {
            return Items("users").FirstOrDefault(u => string.Equals((string)u["id"], id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Checks the password against the user record and opens a session; null when refused.</summary>
        public string Login(string userId, string password)
        {
            JObject user = FindUser(userId);
            if (user == null || password == null || (string)user["password"] != password)
            {
                return null;
            }
            return NewToken((string)user["id"]);
        }

        private string NewToken(string userId)
        {
            var bytes = new byte[24];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            string token = string.Concat(bytes.Select(b => b.ToString("x2")));
            _tokens[token] = userId;
            return token;
        }

        /// <summary>Marks every live token to be replaced at its next use; answers how many.</summary>
        public int RotateTokens()
        {
            _rotating.UnionWith(_tokens.Keys);
            return _rotating.Count;
        }

        /// <summary>A marked token is replaced by a new one for the same user (returned); the old one ends. Else null.</summary>
        public string Renew(string token)
        {
            if (token == null || !_rotating.Remove(token) || !_tokens.TryGetValue(token, out string userId))
            {
                return null;
            }
            _tokens.Remove(token);
            return NewToken(userId);
        }

        public JObject UserForToken(string token)
        {
            return token != null && _tokens.TryGetValue(token, out string id) ? FindUser(id) : null;
        }

        public void Logout(string token)
        {
            _tokens.Remove(token);
        }

        public int ExpireTokens()
        {
            int count = _tokens.Count;
            _tokens.Clear();
            _rotating.Clear();
            return count;
        }

        /// <summary>A user as the client reads it (users/me, users/{id}): the record without its password.</summary>
        public JObject UserView(JObject user, string library)
        {
            var view = Public(user);
            view.Remove("password");
            view["user_id"] = user["id"];
            view["database"] = library;
            if (view["preferred_database"] == null)
            {
                view["preferred_database"] = (string)Items("libraries").FirstOrDefault()?["id"];
            }
            return view;
        }

        #endregion

        #region containers

        public JObject TryContainer(string library, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            string full = id.Contains("!") ? id : library + "!" + id;
            return Items("containers").FirstOrDefault(c => string.Equals((string)c["id"], full, StringComparison.OrdinalIgnoreCase));
        }

        public JObject Container(string library, string id, string wstype = null)
        {
            JObject c = TryContainer(library, id);
            if (c == null || (wstype != null && (string)c["wstype"] != wstype))
            {
                throw ApiException.NotFound((wstype ?? "container") + " " + id);
            }
            return c;
        }

        /// <summary>The container's chain from its workspace (or top folder) down to itself.</summary>
        public List<JObject> PathOf(JObject container)
        {
            var path = new List<JObject>();
            for (JObject c = container; c != null && path.Count < 100; c = TryContainer((string)c["database"], (string)c["parent_id"]))
            {
                path.Insert(0, c);
            }
            return path;
        }

        public JObject WorkspaceOf(JObject container)
        {
            return container == null ? null : PathOf(container).FirstOrDefault(c => (string)c["wstype"] == "workspace");
        }

        public IEnumerable<JObject> Children(JObject container)
        {
            return Items("containers").Where(c => string.Equals((string)c["parent_id"], (string)container["id"], StringComparison.OrdinalIgnoreCase));
        }

        public JObject CreateContainer(string library, string wstype, JObject parent, JObject fields, string owner)
        {
            var c = new JObject();
            foreach (var p in fields.Properties().Where(p => p.Name != "id" && p.Name != "database" && !p.Name.StartsWith("_")))
            {
                c[p.Name] = p.Value;
            }
            c["id"] = library + "!" + Next("containers." + library);
            c["database"] = library;
            c["wstype"] = wstype;
            if (parent != null)
            {
                c["parent_id"] = parent["id"];
            }
            c["owner"] = c["owner"] ?? owner;
            c["create_date"] = Now;
            c["edit_date"] = c["edit_date"] ?? Now;
            Array("containers").Add(c);
            return c;
        }

        public JObject ContainerView(JObject c)
        {
            var view = Public(c);
            view["has_subfolders"] = Children(c).Any(x => (string)x["wstype"] == "folder");
            JObject workspace = WorkspaceOf(c);
            if (workspace != null && (string)c["wstype"] != "workspace")
            {
                view["workspace_id"] = workspace["id"];
                view["workspace_name"] = workspace["name"];
            }
            return view;
        }

        #endregion

        #region documents

        /// <summary>Reads "LIB!12.3", "LIB!12" (latest) or "12.3" (with the route's library).</summary>
        public static bool ParseDocumentId(string id, string library, out string lib, out long number, out int version)
        {
            lib = library;
            number = 0;
            version = 0;
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            int bang = id.IndexOf('!');
            if (bang >= 0)
            {
                lib = id.Substring(0, bang);
                id = id.Substring(bang + 1);
            }
            string[] parts = id.Split('.');
            return long.TryParse(parts[0], out number) && (parts.Length == 1 || int.TryParse(parts[1], out version));
        }

        public static string DocumentId(JObject d)
        {
            return $"{d["database"]}!{d["document_number"]}.{d["version"]}";
        }

        public IEnumerable<JObject> Versions(string library, long number)
        {
            return Items("documents").Where(d => string.Equals((string)d["database"], library, StringComparison.OrdinalIgnoreCase) && (long)d["document_number"] == number)
                .OrderBy(d => (int)d["version"]);
        }

        public JObject TryDocument(string library, string id)
        {
            if (!ParseDocumentId(id, library, out string lib, out long number, out int version))
            {
                return null;
            }
            var versions = Versions(lib, number);
            return version == 0 ? versions.LastOrDefault() : versions.FirstOrDefault(d => (int)d["version"] == version);
        }

        public JObject Document(string library, string id)
        {
            return TryDocument(library, id) ?? throw ApiException.NotFound("document " + id);
        }

        /// <summary>The latest versions of all documents (emails included).</summary>
        public IEnumerable<JObject> LatestDocuments()
        {
            return Items("documents").GroupBy(d => $"{d["database"]}!{d["document_number"]}").Select(g => g.OrderBy(d => (int)d["version"]).Last());
        }

        public IEnumerable<string> ParentsOf(JObject d)
        {
            return (d["_parents"] as JArray)?.Select(p => (string)p) ?? Enumerable.Empty<string>();
        }

        public JObject DocumentView(JObject d)
        {
            var view = Public(d);
            view["id"] = DocumentId(d);
            view["wstype"] = d["wstype"] ?? "document";
            view["iwl"] = $"iwl:dms={ServerName}&lib={d["database"]}&num={d["document_number"]}&ver={d["version"]}";
            view["is_checked_out"] = (bool?)d["is_checked_out"] ?? false;
            view["in_use"] = (bool?)d["in_use"] ?? false;
            view["is_in_use"] = view["in_use"];
            string parent = ParentsOf(d).FirstOrDefault();
            if (parent != null)
            {
                view["parent_id"] = parent;
                JObject workspace = WorkspaceOf(TryContainer((string)d["database"], parent));
                if (workspace != null)
                {
                    view["workspace_id"] = workspace["id"];
                    view["workspace_name"] = workspace["name"];
                }
            }
            return view;
        }

        /// <summary>Host and port the server answers on, used in iwl links.</summary>
        public string ServerName { get; set; } = "127.0.0.1";

        public byte[] ReadContent(JObject record)
        {
            string relative = (string)record["_file"];
            string path = relative == null ? null : Path.Combine(_folder, relative);
            if (path == null || !File.Exists(path))
            {
                throw ApiException.NotFound("content of " + (record["id"] ?? DocumentId(record)));
            }
            return File.ReadAllBytes(path);
        }

        public void WriteContent(JObject record, string relative, byte[] content)
        {
            string path = Path.Combine(_folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            record["_file"] = relative.Replace('\\', '/');
            record["size"] = content.LongLength;
        }

        public void DeleteContent(JObject record)
        {
            string relative = (string)record["_file"];
            if (relative != null && File.Exists(Path.Combine(_folder, relative)))
            {
                File.Delete(Path.Combine(_folder, relative));
            }
        }

        public static string DocumentFile(JObject d)
        {
            return $"files/{d["database"]}/{d["document_number"]}.{d["version"]}";
        }

        #endregion

        #region activity

        /// <summary>Records one activity of a user on an object; the recent lists are read from these.</summary>
        public void Touch(JObject user, JObject item, string activity, JObject details = null)
        {
            bool document = item["document_number"] != null;
            var entry = details ?? new JObject();
            entry["user"] = user["id"];
            entry["object_id"] = document ? DocumentId(item) : item["id"];
            entry["database"] = item["database"];
            entry["wstype"] = document ? (item["wstype"] ?? "document") : item["wstype"];
            entry["activity"] = activity;
            entry["date"] = Now;
            Array("history").Add(entry);
            if (!document && (string)item["wstype"] == "folder")
            {
                JObject workspace = WorkspaceOf(item);
                if (workspace != null)
                {
                    Touch(user, workspace, activity);
                }
            }
        }

        /// <summary>The user's history, newest first, optionally within the last sinceDays days.</summary>
        public IEnumerable<JObject> History(JObject user, int sinceDays)
        {
            DateTime from = sinceDays > 0 ? Now.AddDays(-sinceDays) : DateTime.MinValue;
            return Items("history").Where(h => string.Equals((string)h["user"], (string)user["id"], StringComparison.OrdinalIgnoreCase) && (DateTime)h["date"] >= from)
                .Reverse();
        }

        #endregion

        /// <summary>A copy of a record without its internal ('_') keys.</summary>
        public static JObject Public(JObject record)
        {
            var copy = (JObject)record.DeepClone();
            foreach (var p in copy.Properties().Where(p => p.Name.StartsWith("_")).ToList())
            {
                p.Remove();
            }
            return copy;
        }

        /// <summary>Case-insensitive "contains" on a field's text.</summary>
        public static bool Matches(JToken field, string query)
        {
            return field != null && field.ToString().IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Fills an empty state from a seed: customer_id, libraries, users, containers (id LIB!n,
        /// wstype workspace|folder, parent_id), documents (id LIB!n.v, parent_id, content text),
        /// config, config_files {app, filename, extension, type, content}, setting_files {category,
        /// filename, extension, type, content}, customs, captions, forms, favorites, matters.
        /// </summary>
        private void Seed(JObject seed)
        {
            foreach (var p in seed.Properties().Where(p => p.Name != "containers" && p.Name != "documents" && p.Name != "config_files" && p.Name != "setting_files"))
            {
                _state[p.Name] = p.Value.DeepClone();
            }
            foreach (JObject c in seed["containers"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var record = (JObject)c.DeepClone();
                string id = (string)record["id"];
                record["database"] = id.Substring(0, id.IndexOf('!'));
                record["wstype"] = record["wstype"] ?? "folder";
                record["create_date"] = record["create_date"] ?? Now;
                record["edit_date"] = record["edit_date"] ?? Now;
                Array("containers").Add(record);
                Raise("containers." + record["database"], long.Parse(id.Substring(id.IndexOf('!') + 1)));
            }
            foreach (JObject d in seed["documents"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var record = (JObject)d.DeepClone();
                ParseDocumentId((string)record["id"], (string)record["database"], out string lib, out long number, out int version);
                record.Remove("id");
                record["database"] = lib;
                record["document_number"] = number;
                record["version"] = Math.Max(1, version);
                record["wstype"] = record["wstype"] ?? "document";
                record["create_date"] = record["create_date"] ?? Now;
                record["edit_date"] = record["edit_date"] ?? Now;
                if (record["parent_id"] != null)
                {
                    record["_parents"] = new JArray(record["parent_id"]);
                    record.Remove("parent_id");
                }
                string content = (string)record["content"] ?? string.Empty;
                record.Remove("content");
                WriteContent(record, DocumentFile(record), Encoding.UTF8.GetBytes(content));
                Array("documents").Add(record);
                Raise("documents." + lib, number);
            }
            SeedFiles(seed, "config_files", "app", "config");
            SeedFiles(seed, "setting_files", "category", "settings");
        }

        private void SeedFiles(JObject seed, string key, string groupKey, string folder)
        {
            foreach (JObject f in seed[key]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var record = (JObject)f.DeepClone();
                string content = (string)record["content"] ?? string.Empty;
                record.Remove("content");
                record["lastupdated"] = record["lastupdated"] ?? Now;
                WriteContent(record, $"files/{folder}/{record[groupKey]}/{record["filename"]}.{record["extension"]}", Encoding.UTF8.GetBytes(content));
                record.Remove("size");
                Array(key).Add(record);
            }
        }

        private void Raise(string counter, long atLeast)
        {
            JObject counters = Object("counters");
            counters[counter] = Math.Max((long?)counters[counter] ?? 0, atLeast);
        }
    }
}

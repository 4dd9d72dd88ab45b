// Part of the document-server stand-in (stubs/WorkServer): workspace and folder routes.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// Browse, create and search workspaces and folders, their paths, name-value pairs and default
    /// e-mail folder, and the user's recent folders and workspaces, favourites and matters.
    /// </summary>
    public static class FolderRoutes
    {
        /// <summary>The workspace fields a workspace search filters on (besides anywhere).</summary>
        private static readonly string[] WorkspaceSearchKeys =
            new[] { "name", "owner", "description", "author", "operator" }.Concat(Enumerable.Range(1, 30).Select(i => "custom" + i)).ToArray();

        public static void Register(Router router)
        {
            const string L = Router.Library;
            const string C = Router.Customer;
            router.Add("GET", L + "folders/{id}", call => call.Data(WithRights(call, call.Store.Container(call.Library, call["id"]))));
            router.Add("GET", L + "folders/{id}/children", Children);
            router.Add("GET", L + "folders/{id}/path", call =>
                call.Data(new JArray(call.Store.PathOf(call.Store.Container(call.Library, call["id"])).Select(call.Store.ContainerView))));
            router.Add("GET", L + "folders/{id}/name-value-pairs", call =>
                call.Data(call.Store.Container(call.Library, call["id"])["name_value_pairs"] ?? new JObject()));
            router.Add("POST", L + "folders/{id}/subfolders", call => Create(call, call.Store.Container(call.Library, call["id"])));
            router.Add("GET", L + "folders", SearchFolders);
            router.Add("GET", C + "folders", SearchFolders);
            router.Add("GET", L + "workspaces/{id}", call => call.Data(call.Store.ContainerView(Viewed(call, call.Store.Container(call.Library, call["id"], "workspace")))));
            router.Add("GET", L + "workspaces/{id}/children", Children);
            router.Add("GET", L + "workspaces/{id}/default-email-folder", DefaultEmailFolder);
            router.Add("POST", L + "workspaces/{id}/folders", call => Create(call, call.Store.Container(call.Library, call["id"], "workspace")));
            router.Add("GET", L + "workspaces", SearchWorkspaces);
            router.Add("GET", C + "workspaces", SearchWorkspaces);
            router.Add("GET", C + "recent-folders", call => Recent(call, "folder"));
            router.Add("GET", C + "recent-workspaces", call => Recent(call, "workspace"));
            router.Add("GET", L + "my-favorites/children", call => UserList(call, "favorites", call.UserId));
            router.Add("GET", L + "users/{user}/my-matters/children", call => UserList(call, "matters", call["user"]));
        }

        /// <summary>
        /// The folder's view with the caller's rights on it (effective_security): full_access for its
        /// owner, else the user trustee's access level, else after its default security (public:
        /// read_write, view: read, private: no_access).
        /// </summary>
        private static JObject WithRights(Call call, JObject container)
        {
            JObject view = call.Store.ContainerView(Viewed(call, container));
            var trustee = ((container["_user_trustees"] ?? container["user_trustees"]) as JArray)?.Children<JObject>()
                .FirstOrDefault(t => string.Equals((string)t["id"], call.UserId, StringComparison.OrdinalIgnoreCase));
            string security = (string)container["default_security"] ?? "public";
            view["effective_security"] = string.Equals((string)container["owner"], call.UserId, StringComparison.OrdinalIgnoreCase) ? "full_access"
                : (string)(trustee?["access_level"] ?? trustee?["access"]) ?? (security == "public" ? "read_write" : security == "view" ? "read" : "no_access");
            return view;
        }

        private static JObject Viewed(Call call, JObject container)
        {
            call.Store.Touch(call.User, container, "view");
            call.Changed = true;
            return container;
        }

        /// <summary>Sub-folders first, then the latest versions of the documents filed here (unless exclude_docs=true).</summary>
        private static void Children(Call call)
        {
            JObject container = Viewed(call, call.Store.Container(call.Library, call["id"]));
            var items = call.Store.Children(container).Select(call.Store.ContainerView).ToList();
            if (!call.QBool("exclude_docs"))
            {
                items.AddRange(call.Store.LatestDocuments()
                    .Where(d => call.Store.ParentsOf(d).Contains((string)container["id"], StringComparer.OrdinalIgnoreCase))
                    .Select(call.Store.DocumentView));
            }
            call.List(items);
        }

        /// <summary>Body {name, description, owner, default_security, edit_date} → data {id, …}.</summary>
        private static void Create(Call call, JObject parent)
        {
            var fields = (JObject)call.Json;
            if (string.IsNullOrWhiteSpace((string)fields["name"]))
            {
                throw ApiException.BadRequest("a folder needs a name");
            }
            JObject folder = call.Store.CreateContainer(call.Library, "folder", parent, fields, call.UserId);
            call.Store.Touch(call.User, folder, "edit");
            call.Changed = true;
            call.Data(call.Store.ContainerView(folder));
        }

        private static void DefaultEmailFolder(Call call)
        {
            JObject workspace = call.Store.Container(call.Library, call["id"], "workspace");
            JObject folder = call.Store.TryContainer(call.Library, (string)workspace["default_email_folder_id"])
                ?? throw ApiException.NotFound("default e-mail folder of " + workspace["id"]);
            call.Data(call.Store.ContainerView(folder));
        }

        /// <summary>The libraries a call covers: its own, or the "libraries" query, or all.</summary>
        private static Func<JObject, bool> InLibraries(Call call)
        {
            HashSet<string> libraries = call.Library != null ? new HashSet<string>(new[] { call.Library }, StringComparer.OrdinalIgnoreCase) : call.QList("libraries");
            return item => libraries == null || libraries.Contains((string)item["database"]);
        }

        /// <summary>GET folders?name=&amp;anywhere=&amp;email=&amp;subtype=&amp;type=&amp;limit=&amp;offset=&amp;total=&amp;libraries=</summary>
        private static void SearchFolders(Call call)
        {
            var inLibraries = InLibraries(call);
            string name = call.Q("name"), anywhere = call.Q("anywhere"), email = call.Q("email"), subtype = call.Q("subtype"), type = call.Q("type");
            var folders = call.Store.Items("containers").Where(c => (string)c["wstype"] == "folder" && inLibraries(c)
                && (name == null || Store.Matches(c["name"], name))
                && (anywhere == null || Store.Matches(c["name"], anywhere) || Store.Matches(c["description"], anywhere))
                && (email == null || string.Equals((string)c["email"], email, StringComparison.OrdinalIgnoreCase))
                && (subtype == null || string.Equals((string)c["subtype"], subtype, StringComparison.OrdinalIgnoreCase))
                && (type == null || string.Equals((string)c["folder_type"], type, StringComparison.OrdinalIgnoreCase)));
            call.List(folders.Select(call.Store.ContainerView));
        }

        /// <summary>GET workspaces?name=&amp;anywhere=&amp;owner=&amp;custom1=…: every given field must contain its value.</summary>
        private static void SearchWorkspaces(Call call)
        {
            var inLibraries = InLibraries(call);
            string anywhere = call.Q("anywhere");
            var filters = WorkspaceSearchKeys.Where(k => call.Q(k) != null).ToList();
            var workspaces = call.Store.Items("containers").Where(c => (string)c["wstype"] == "workspace" && inLibraries(c)
                && filters.All(k => Store.Matches(c[k], call.Q(k)))
                && (anywhere == null || WorkspaceSearchKeys.Any(k => Store.Matches(c[k], anywhere))));
            call.List(workspaces.Select(call.Store.ContainerView), asResults: true);
        }

        /// <summary>Containers of one wstype from the user's activity, newest first, since since_days.</summary>
        private static void Recent(Call call, string wstype)
        {
            var inLibraries = InLibraries(call);
            var items = call.Store.History(call.User, call.QInt("since_days", 0))
                .Where(h => (string)h["wstype"] == wstype && inLibraries(h))
                .Select(h => (string)h["object_id"]).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(id => call.Store.TryContainer(null, id)).Where(c => c != null);
            call.List(items.Select(call.Store.ContainerView));
        }

        /// <summary>A stored per-user list of ids (favourites, matters) in this library.</summary>
        private static void UserList(Call call, string list, string user)
        {
            var ids = call.Store.Object(list)[call.Store.FindUser(user)?["id"]?.ToString() ?? user] as JArray ?? new JArray();
            var items = ids.Select(id => (string)id).Select(id =>
                call.Store.TryContainer(call.Library, id) is JObject c ? call.Store.ContainerView(c)
                : call.Store.TryDocument(call.Library, id) is JObject d ? call.Store.DocumentView(d) : null)
                .Where(v => v != null && string.Equals((string)v["database"], call.Library, StringComparison.OrdinalIgnoreCase));
            call.List(items);
        }
    }
}

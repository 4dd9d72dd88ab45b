// Part of the document-server stand-in (stubs/WorkServer): route table, token check and dispatch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace WorkServer
{
    /// <summary>
    /// Matches a request path against the registered patterns and runs the route. A pattern is a
    /// path of literal segments and <c>{name}</c> parameters; where several match, the one with the
    /// most literal segments wins, so <c>documents/reserve</c> beats <c>documents/{id}</c>.
    /// <c>{customer}</c> must be the store's customer id and <c>{library}</c> a known library.
    /// Every route except the anonymous ones needs a live X-Auth-Token (cookie or header), else 401;
    /// a token marked for rotation is replaced and the new one sent back in Set-Cookie.
    /// Requests run one at a time against the store, which is saved after each change.
    /// </summary>
    public sealed class Router
    {
        /// <summary>REST base (RestApiBaseUri), relative to the server address.</summary>
        public const string Api = "work/api/v2/";
        /// <summary>Customer base (CustomerRestEndPoint).</summary>
        public const string Customer = Api + "customers/{customer}/";
        /// <summary>Library base (the client's GetV2URL).</summary>
        public const string Library = Customer + "libraries/{library}/";

        private readonly List<Route> _routes = new List<Route>();

        public Router(Store store, string baseUrl)
        {
            Store = store;
            BaseUrl = baseUrl;
            store.ServerName = new Uri(baseUrl).Authority;
        }

        public Store Store { get; }

        /// <summary>The server address, e.g. http://127.0.0.1:8080/.</summary>
        public string BaseUrl { get; }

        public void Add(string verb, string pattern, Action<Call> handler, bool anonymous = false)
        {
            string[] segments = pattern.Trim('/').Split('/');
            _routes.Add(new Route
            {
                Verb = verb,
                Segments = segments,
                Handler = handler,
                Anonymous = anonymous,
                Literals = segments.Count(s => !s.StartsWith("{"))
            });
        }

        public void Handle(HttpListenerContext context)
        {
            var call = new Call(context, this);
            string path = context.Request.Url.AbsolutePath.Trim('/');
            try
            {
                string[] segments = path.Split('/').Select(Uri.UnescapeDataString).ToArray();
                var matches = _routes.Select(r => new { Route = r, Params = r.Match(segments) }).Where(m => m.Params != null).ToList();
                if (matches.Count == 0)
                {
                    throw ApiException.NotFound("route /" + path);
                }
                var best = matches.Where(m => m.Route.Verb == call.Verb).OrderByDescending(m => m.Route.Literals).FirstOrDefault();
                if (best == null)
                {
                    throw new ApiException(405, "method_not_allowed", call.Verb + " is not served on /" + path);
                }
                foreach (var p in best.Params)
                {
                    call.Params[p.Key] = p.Value;
                }
                lock (Store.Sync)
                {
                    if (!best.Route.Anonymous)
                    {
                        call.User = Store.UserForToken(call.Token);
                        if (call.User == null)
                        {
                            throw new ApiException(401, "unauthorized", "missing, unknown or expired X-Auth-Token");
                        }
                        string renewed = Store.Renew(call.Token);
                        if (renewed != null)
                        {
                            call.Header("Set-Cookie", Call.TokenName + "=" + renewed + "; Path=/; HttpOnly");
                        }
                    }
                    CheckScope(call);
                    best.Route.Handler(call);
                    if (call.Changed)
                    {
                        Store.Save();
                    }
                }
            }
            catch (ApiException e)
            {
                call.Error(e.Status, e.Code, e.Message);
            }
            catch (JsonException e)
            {
                call.Error(400, "bad_request", "invalid JSON: " + e.Message);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                call.Error(500, "internal_error", e.Message);
            }
            Console.WriteLine($"{call.Verb} /{path}{context.Request.Url.Query} -> {call.Status} user={call.UserId} op-id={call.OpId}");
        }

        private void CheckScope(Call call)
        {
            if (call.Params.TryGetValue("customer", out string customer) && customer != Store.CustomerId)
            {
                throw ApiException.NotFound("customer " + customer);
            }
            if (call.Params.TryGetValue("library", out string library))
            {
                call.Params["library"] = Store.LibraryId(library) ?? throw ApiException.NotFound("library " + library);
            }
        }

        /// <summary>One registered pattern.</summary>
        private sealed class Route
        {
            public string Verb;
            public string[] Segments;
            public Action<Call> Handler;
            public bool Anonymous;
            public int Literals;

            public Dictionary<string, string> Match(string[] path)
            {
                if (path.Length != Segments.Length)
                {
                    return null;
                }
                var values = new Dictionary<string, string>();
                for (int i = 0; i < path.Length; i++)
                {
                    string s = Segments[i];
                    if (s.StartsWith("{"))
                    {
                        if (path[i].Length == 0)
                        {
                            return null;
                        }
                        values[s.Trim('{', '}')] = path[i];
                    }
                    else if (!string.Equals(s, path[i], StringComparison.OrdinalIgnoreCase))
                    {
                        return null;
                    }
                }
                return values;
            }
        }
    }
}

// Part of the document-server stand-in (stubs/WorkServer): one request and its answer.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WorkServer
{
    /// <summary>
    /// Wraps one HTTP exchange: path parameters, query, body, the session user, and the answer
    /// in the client's envelope <c>{"data": …}</c> (lists with <c>total_count</c> beside it).
    /// </summary>
    public sealed class Call
    {
        public const string TokenName = "X-Auth-Token";

        private readonly HttpListenerContext _context;
        private byte[] _body;
        private bool _answered;

        public Call(HttpListenerContext context, Router router)
        {
            _context = context;
            Router = router;
            Verb = context.Request.HttpMethod.ToUpperInvariant();
            Query = context.Request.QueryString;
            OpId = context.Request.Headers["OP-ID"];
            Token = context.Request.Headers[TokenName] ?? CookieToken(context.Request.Headers["Cookie"]);
        }

        public Router Router { get; }

        public Store Store => Router.Store;

        public string Verb { get; }

        public NameValueCollection Query { get; }

        public Dictionary<string, string> Params { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Token { get; }

        public string OpId { get; }

        /// <summary>The signed-in user's record, set by the router before an authenticated route runs.</summary>
        public JObject User { get; set; }

        public string UserId => (string)User?["id"];

        /// <summary>The library of an L route, as the store spells it.</summary>
        public string Library => Params.TryGetValue("library", out string library) ? library : null;

        /// <summary>Set by a route that changed the store, so the router saves it.</summary>
        public bool Changed { get; set; }

        public int Status { get; private set; }

        public string ContentType => _context.Request.ContentType ?? string.Empty;

        public string RequestHeader(string name) => _context.Request.Headers[name];

        public byte[] Body
        {
            get
            {
                if (_body == null)
                {
                    using (var buffer = new MemoryStream())
                    {
                        _context.Request.InputStream.CopyTo(buffer);
                        _body = buffer.ToArray();
                    }
                }
                return _body;
            }
        }

        /// <summary>The body as JSON; an empty body reads as an empty object.</summary>
        public JToken Json
        {
            get
            {
                string text = Encoding.UTF8.GetString(Body).Trim();
                return text.Length == 0 ? new JObject() : JToken.Parse(text);
            }
        }

        public string this[string name] => Params[name];

        public string Q(string name)
        {
            string value = Query[name];
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public int QInt(string name, int fallback)
        {
            return int.TryParse(Q(name), out int value) ? value : fallback;
        }

        public bool QBool(string name)
        {
            return string.Equals(Q(name), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Comma-separated query values, or null when the key is absent.</summary>
        public HashSet<string> QList(string name)
        {
            string value = Q(name);
            return value == null ? null : new HashSet<string>(value.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The absolute URL of a path under the server address.</summary>
        public string Url(string path)
        {
            return Router.BaseUrl + path;
        }

        /// <summary>The absolute library base of this call, ending in '/'.</summary>
        public string LibraryUrl(string library)
        {
            return Url(Router.Library.Replace("{customer}", Store.CustomerId).Replace("{library}", library));
        }

        public void Data(JToken data)
        {
            Send(200, new JObject { ["data"] = data });
        }

        /// <summary>
        /// Answers a list after offset and limit, as <c>data[]</c> or <c>data.results[]</c>, with the
        /// full count in <c>total_count</c>.
        /// </summary>
        public void List(IEnumerable<JObject> items, bool asResults = false)
        {
            var all = items.ToList();
            int offset = Math.Max(0, QInt("offset", 0));
            int limit = QInt("limit", 0);
            var page = new JArray(all.Skip(offset).Take(limit > 0 ? limit : int.MaxValue));
            Send(200, new JObject
            {
                ["data"] = asResults ? new JObject { ["results"] = page } : (JToken)page,
                ["total_count"] = all.Count
            });
        }

        public void Header(string name, string value)
        {
            _context.Response.AppendHeader(name, value);
        }

        public void Send(int status, JObject body)
        {
            Bytes(Encoding.UTF8.GetBytes(body.ToString(Formatting.None)), "application/json; charset=utf-8", null, status);
        }

        public void Bytes(byte[] content, string contentType, string fileName, int status = 200)
        {
            if (_answered)
            {
                return;
            }
            _answered = true;
            Status = status;
            try
            {
                var response = _context.Response;
                response.StatusCode = status;
                response.ContentType = contentType;
                if (fileName != null)
                {
                    response.AppendHeader("Content-Disposition", "attachment; filename=\"" + fileName + "\"");
                }
                response.ContentLength64 = content.Length;
                response.OutputStream.Write(content, 0, content.Length);
                response.OutputStream.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // The client went away; nothing is left to answer.
            }
        }

        public void Error(int status, string code, string message)
        {
            Send(status, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });
        }

        private static string CookieToken(string cookieHeader)
        {
            foreach (string part in (cookieHeader ?? string.Empty).Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim() == TokenName)
                {
                    return part.Substring(eq + 1).Trim().Trim('"');
                }
            }
            return null;
        }
    }
}

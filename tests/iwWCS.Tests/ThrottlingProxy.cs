/*
 * Listens on localhost at the given port and forwards each request to the target: method, headers
 * and body go out, and status, headers and body come back. A background thread accepts each
 * context and hands it to the thread pool, so requests are served at the same time. The refusal
 * flags are read per request, so a test can flip them while the service runs.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace iwWCS.Tests
{
    /// <summary>
    /// Passes every request on to the document-server stand-in (naming itself where the server's
    /// answers name the server), except that while RefuseUploads is set it answers uploads
    /// (POST …/documents) with 429, as an overloaded server does. Like the in-process server it runs
    /// until the test process ends (closing Mono's listener while it waits can crash the unload).
    /// </summary>
    public sealed class ThrottlingProxy
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _target;
        private readonly string _self;

        public ThrottlingProxy(int port, string target)
        {
            // The target must end with a slash, because each raw URL is appended to it with its
            // leading slash removed.
            _target = target;
            _self = $"http://localhost:{port}/";
            _listener.Prefixes.Add(_self);
            _listener.Start();
            new Thread(() =>
            {
                // GetContext blocks until a request arrives. A listener exception is swallowed,
                // and the loop ends once the listener stops listening.
                while (_listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Forward(context));
                    }
                    catch (HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// volatile, so a value set on the test thread is seen by pool threads at their next
        /// request.
        /// </summary>
        public volatile bool RefuseUploads;

        /// <summary>
        /// Incremented with Interlocked because refusals can happen on several pool threads at
        /// once.
        /// </summary>
        public int RefusedUploads;

        /// <summary>While set, document path lookups (GET …/path) fail with 503.</summary>
        public volatile bool RefusePaths;

        private void Forward(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest incoming = context.Request;
                // Only POSTs whose path ends with /documents are refused. Every other request
                // passes on.
                if (RefuseUploads && incoming.HttpMethod == "POST" && incoming.Url.AbsolutePath.EndsWith("/documents"))
                {
                    Interlocked.Increment(ref RefusedUploads);
                    context.Response.StatusCode = 429;
                    context.Response.Close();
                    return;
                }
                if (RefusePaths && incoming.HttpMethod == "GET" && incoming.Url.AbsolutePath.EndsWith("/path"))
                {
                    context.Response.StatusCode = 503;
                    context.Response.Close();
                    return;
                }
                // For a target base B/ and a raw URL /api/x, the request goes to B/api/x.
                var request = (HttpWebRequest)WebRequest.Create(_target + incoming.RawUrl.TrimStart('/'));
                request.Method = incoming.HttpMethod;
                // Redirects aren't followed, so a redirect status reaches the caller unchanged.
                request.AllowAutoRedirect = false;
                foreach (string name in incoming.Headers)
                {
                    // Content-Type has to be set through its property. Other restricted headers
                    // are left for HttpWebRequest to set itself.
                    if (name == "Content-Type") request.ContentType = incoming.ContentType;
                    else if (!WebHeaderCollection.IsRestricted(name)) request.Headers[name] = incoming.Headers[name];
                }
                if (incoming.HasEntityBody)
                {
                    using (var body = request.GetRequestStream()) incoming.InputStream.CopyTo(body);
                }
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                using (response)
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    foreach (string name in response.Headers)
                    {
                        if (name == "Content-Type") context.Response.ContentType = response.ContentType;
                        else if (!WebHeaderCollection.IsRestricted(name, true)) foreach (string value in response.Headers.GetValues(name)) context.Response.AppendHeader(name, value);
                    }
                    // The whole body is buffered because the rewrite can change its length, and
                    // ContentLength64 must be set before writing.
                    var body = new MemoryStream();
                    using (var stream = response.GetResponseStream()) stream.CopyTo(body);
                    byte[] bytes = body.ToArray();
                    if (response.ContentType?.Contains("json") == true)
                    {
                        // The server names its own address (e.g. the REST base): name this one.
                        bytes = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).Replace(_target, _self));
                    }
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                // Any failure aborts the connection rather than sending a partial answer.
                context.Response.Abort();
            }
        }
    }
}

// Stand-in for Mono.Net.HttpListener, the managed HTTP listener shipped as a library: no package
// serves it, so each call hands on to System.Net.HttpListener, which is that same managed listener
// when the program runs under Mono.
using System;

namespace Mono.Net
{
    /// <summary>
    /// Listens on the added prefixes and hands out one context per request.
    /// </summary>
    public sealed class HttpListener : IDisposable
    {
        private readonly System.Net.HttpListener _listener = new System.Net.HttpListener();

        public System.Net.HttpListenerPrefixCollection Prefixes
        {
            get { return _listener.Prefixes; }
        }

        public bool IsListening
        {
            get { return _listener.IsListening; }
        }

        public void Start()
        {
            _listener.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public void Close()
        {
            _listener.Close();
        }

        public void Abort()
        {
            _listener.Abort();
        }

        public HttpListenerContext GetContext()
        {
            return new HttpListenerContext(_listener.GetContext());
        }

        public IAsyncResult BeginGetContext(AsyncCallback callback, object state)
        {
            return _listener.BeginGetContext(callback, state);
        }

        public HttpListenerContext EndGetContext(IAsyncResult asyncResult)
        {
            return new HttpListenerContext(_listener.EndGetContext(asyncResult));
        }

        void IDisposable.Dispose()
        {
            ((IDisposable)_listener).Dispose();
        }
    }
}

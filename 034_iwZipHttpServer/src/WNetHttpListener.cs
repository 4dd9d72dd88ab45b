/*
 * Adapts a System.Net.HttpListener to IHttpListener and wraps each context from GetContext in a
 * WNetHttpListenerContext; HttpServerFactory uses it for the single-use icon server.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace iwZipHttpServer
{
    [ExcludeFromCodeCoverage]
    public class WNetHttpListener : IHttpListener, IDisposable
    {
        private System.Net.HttpListener _listener;

        /// <summary>
        /// These short timeouts keep stalled connections from holding the listener: queued requests
        /// wait at most 10 seconds, and header, body and idle waits are 3 seconds each.
        /// </summary>
        public WNetHttpListener()
        {
            _listener = new System.Net.HttpListener();
            _listener.TimeoutManager.RequestQueue = new TimeSpan(0, 0, 10);
            _listener.TimeoutManager.HeaderWait = new TimeSpan(0, 0, 3);
            _listener.TimeoutManager.EntityBody = new TimeSpan(0, 0, 3);
            _listener.TimeoutManager.IdleConnection = new TimeSpan(0, 0, 3);
        }

        public void PrefixesAdd(string value)
        {
             _listener.Prefixes.Add(value);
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

        /// <summary>
        /// Only drops the reference. Stop and Close are what act on the underlying listener, and
        /// any member called after this throws NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            _listener = null;
        }

        public IHttpListenerContext GetContext()
        {
            return new WNetHttpListenerContext(_listener.GetContext());
        }

        public bool IsListening
        {
            get
            {
                return _listener.IsListening;
            }
        }
    }
}

/*
 * Adapts a Mono.Net.HttpListener to IHttpListener, passing prefixes, start, stop and close
 * straight through and wrapping each received context in a WMonoHttpListenerContext.
 * HttpServerFactory uses this listener for the IWL server.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using IManUtil = weldaVo.Utilities;

namespace iwZipHttpServer
{
    [ExcludeFromCodeCoverage]
    public class WMonoHttpListener : IHttpListener, IDisposable
    {
        private Mono.Net.HttpListener _listener;

        public WMonoHttpListener()
        {
            _listener = new Mono.Net.HttpListener();
        }

        public void PrefixesAdd(string value)
        {
            _listener.Prefixes.Add(value);
        }

        public void Start()
        {
            IManUtil.Log.TraceEnter();
            _listener.Start();
            IManUtil.Log.TraceExit();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public void Close()
        {
            _listener.Close();
        }

        public IHttpListenerContext GetContext()
        {
            IManUtil.Log.Debug("calling _listener.GetContext()");
            return new WMonoHttpListenerContext(_listener.GetContext());
        }

        public bool IsListening
        {
            get
            {
                return _listener.IsListening;
            }
        }

        /// <summary>
        /// Disposes the listener and clears the field, so any member called afterwards fails with a
        /// NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_listener)?.Dispose();
            _listener = null;
        }
    }
}

using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using weldaVo.Utilities;

namespace iwZipHttpServer
{
    /// <summary>
    /// The loopback HTTP server: listens on address:port from its creation, gives each request to
    /// the first handler that knows its path (404 when none does) and passes the handlers' requests
    /// on to its owner through Request. A single-use server stops after its first request.
    /// </summary>
    public class iwZipHttpServer : IHttpServer, IHttpServerNotify
    {
        private const string DEFAULT_ADDRESS = "http://localhost";
        private const int DEFAULT_PORT = 17871;

        private readonly IResponseHandler[] _handlers;
        private readonly IHttpListener _listener;
        private readonly bool _singleUse;
        /// <summary>
        /// This is volatile because Stop sets it on another thread while Listen reads it.
        /// </summary>
        private volatile bool _stopped;

        public event WHttpServerRequestEventHandler Request;

        /// <summary>
        /// The full server: the iwl and the offline drive handlers.
        /// </summary>
        public iwZipHttpServer()
            : this(new IResponseHandler[] { new iwIWLResponseHandler(), new iwDriveResponseHandler() }, new WNetHttpListener(), DEFAULT_ADDRESS, DEFAULT_PORT, false)
        {
        }

        /// <summary>
        /// Handler events are wired before Start, so no request can arrive before its notifications
        /// have a path to Request.
        /// </summary>
        public iwZipHttpServer(IResponseHandler[] handlers, IHttpListener listener, string address, int port, bool singleUse)
        {
            _handlers = handlers;
            _listener = listener;
            _singleUse = singleUse;

            foreach (IResponseHandler handler in _handlers)
            {
                if (handler is IResponseHandlerNotify notify)
                {
                    notify.Request += Handler_Request;
                }
            }

            // The listener prefix must end in "/", and a trailing "/" on the address is trimmed so
            // it isn't doubled.
            _listener.PrefixesAdd(address.TrimEnd('/') + ":" + port + "/");
            _listener.Start();
            // This is a background thread, so it does not keep the process alive after the owner
            // exits without Stop.
            new Thread(Listen) { IsBackground = true, Name = "iwZipHttpServer:" + port }.Start();
        }

        private void Handler_Request(object sender, WHttpServerRequestEventArgs e)
        {
            Request?.Invoke(this, e);
        }

        private void Listen()
        {
            while (!_stopped)
            {
                IHttpListenerContext context;
                try
                {
                    // This blocks until a request arrives, and throws once the listener is stopped
                    // or closed.
                    context = _listener.GetContext();
                }
                catch (Exception ex)
                {
                    // A failure after Stop ends the loop; any other failure is logged and
                    // listening goes on.
                    if (_stopped || !_listener.IsListening)
                    {
                        break;
                    }
                    Log.Debug("iwZipHttpServer: GetContext failed", ex);
                    continue;
                }

                // A single-use server answers its request on this thread before stopping, so Stop
                // can't cut that request short.
                if (_singleUse)
                {
                    ProcessContext(context);
                    Stop();
                }
                else
                {
                    // Each request runs on the thread pool, so handlers must allow calls at the
                    // same time.
                    Task.Run(() => ProcessContext(context));
                }
            }
        }

        private void ProcessContext(IHttpListenerContext context)
        {
            // Handlers get the path without its leading slash: "/js/app.js" becomes "js/app.js".
            string filename = context.Request.Url.AbsolutePath.TrimStart('/');
            try
            {
                // The first handler that claims the path wins, so handler order matters.
                foreach (IResponseHandler handler in _handlers)
                {
                    if (handler.IsHandledCall(filename))
                    {
                        handler.ProcessRequest(filename, context);
                        // When a handler takes the call, this returns before the close below, so
                        // the handler must finish and close its own response.
                        return;
                    }
                }

                Log.Debug("iwZipHttpServer: no handler for '" + filename + "'");
                context.Response.StatusCode = (int)HttpStatusCode.NotFound;
            }
            catch (Exception ex)
            {
                Log.PublishException(ExceptionType.Warning, ex, "iwZipHttpServer: request '" + filename + "' failed");
                try
                {
                    // This fails when the handler has already sent headers; the status is then
                    // left as it was.
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch
                {
                }
            }

            try
            {
                // Closing sends the 404 or 500 and ends the connection.
                context.Response.OutputStream.Close();
            }
            catch
            {
            }
        }

        public void Stop()
        {
            // The flag is set before the listener stops so that the GetContext failure this causes
            // ends Listen instead of being logged.
            _stopped = true;
            try
            {
                if (_listener.IsListening)
                {
                    _listener.Stop();
                }
                _listener.Close();
            }
            catch (Exception ex)
            {
                Log.Debug("iwZipHttpServer: stop", ex);
            }
        }

        /// <summary>
        /// The handlers are unhooked after the listener stops, so no late request reaches a
        /// detached event.
        /// </summary>
        public void Dispose()
        {
            Stop();
            foreach (IResponseHandler handler in _handlers)
            {
                if (handler is IResponseHandlerNotify notify)
                {
                    notify.Request -= Handler_Request;
                }
                (handler as IDisposable)?.Dispose();
            }
            (_listener as IDisposable)?.Dispose();
        }
    }
}

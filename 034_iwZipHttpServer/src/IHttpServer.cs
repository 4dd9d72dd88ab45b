using System;

namespace iwZipHttpServer
{
    /// <summary>
    /// A running loopback server; it listens from its creation until Stop or Dispose.
    /// </summary>
    public interface IHttpServer : IDisposable
    {
        void Stop();
    }
}

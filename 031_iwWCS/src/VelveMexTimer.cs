/*
 * Disposable contract for something that can be started and stopped.
 */
using System;

namespace iwWCS
{
    public interface VelveMexTimer : IDisposable
    {
        void Start();
        void Stop();
    }
}

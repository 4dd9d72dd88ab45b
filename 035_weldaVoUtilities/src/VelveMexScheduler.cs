using System;

namespace weldaVo.Utilities
{
    /// <summary>A repeating timer that raises Tick every Interval milliseconds while started.</summary>
    public interface VelveMexScheduler : IDisposable
    {
        int Interval { get; set; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }
}

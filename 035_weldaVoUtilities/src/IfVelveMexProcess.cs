using System;

namespace weldaVo.Utilities
{
    /// <summary>A running process, as <see cref="VelveMexProcess"/> wraps it.</summary>
    public interface IfVelveMexProcess : IDisposable
    {
        int Id { get; }
        int SessionId { get; }
        string ProcessName { get; }
        DateTime StartTime { get; }
        void Kill();
        void WaitForExit();
    }
}

using System;
using System.Threading;

namespace weldaVo.Utilities
{
    /// <summary>Settable sleep, so tests can run waiting loops without waiting.</summary>
    public static class VelveMexThread
    {
        public static Action<int> Sleep { get; set; } = milliseconds => Thread.Sleep(milliseconds);
    }
}

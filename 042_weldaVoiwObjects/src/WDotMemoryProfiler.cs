using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// Memory snapshots of the running process through the dotMemory profiler's API. That
    /// profiler is not part of this client, so no profiler can be made and the caller runs
    /// without one.
    /// </summary>
    public static class WDotMemoryProfiler
    {
        /// <summary>The profiler, or null when none is available.</summary>
        public static IWDotMemoryProfiler CreateInstance() => null;
    }
}

namespace weldaVo.IWInterfaces
{
    /// <summary>Takes memory snapshots of the running process.</summary>
    public interface IWDotMemoryProfiler
    {
        void Start();
        void Stop(int timeout);
    }
}

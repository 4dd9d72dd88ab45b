using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>Watches for popup windows while the agent works.</summary>
    public interface IfWPopupMonitor : IDisposable
    {
        void Start();
        void Stop();
    }
}

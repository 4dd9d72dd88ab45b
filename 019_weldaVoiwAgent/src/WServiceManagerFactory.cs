using System;

namespace weldaVo.iwAgent
{
    /// <summary>
    /// Creates the agent's service managers; each creator is settable so that another manager can
    /// take its place.
    /// </summary>
    public static class WServiceManagerFactory
    {
        public static Func<WServiceManager> CreateStatusReportServiceManager { get; set; } = () => new WStatusReportServiceManager();

        public static Func<WServiceManager> CreateAutoupdateServiceManager { get; set; } = () => new WAutoupdateServiceManager();

        public static Func<WServiceManager> CreateSyncCheckinServiceManager { get; set; } = () => new WSyncCheckinServiceManager();
    }
}

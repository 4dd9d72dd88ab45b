namespace weldaVo.iwObjects
{
    /// <summary>
    /// Asks the background agent's download service to fetch a server's downloads (plugins,
    /// configuration files, captions, type mappings, cache files).
    /// </summary>
    public class WIPCDownloadRequest : WIPCMessageBase
    {
        /// <summary>The server's REST host address, e.g. http://127.0.0.1:18930/.</summary>
        public string HostUrl { get; set; }

        /// <summary>The process that asks; the service ignores its own requests.</summary>
        public int SenderProcId { get; set; }

        /// <summary>Download again now, even when the server's downloads are recent.</summary>
        public bool DownloadNow { get; set; }
    }
}

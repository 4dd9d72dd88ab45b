namespace weldaVo.iwAgent
{
    /// <summary>The exit codes by which the desktop installer tells why it failed.</summary>
    public enum WdwInstallerExitCode
    {
        INVALID_OPERATING_SYSTEM = 1,
        INVALID_OFFICE_VERSION = 2,
        INSUFFICIENT_NET_VERSION = 3,
        WEBVIEW2_NOT_INSTALLED = 4,
        OFFICE_BITNESS_MISMATCH = 5
    }
}

namespace weldaVo.iwObjects
{
    public static partial class WOptionsSettings
    {
        /// <summary>E-mail filing options ("Filing"): whether messages are read from the server rather than the cached mailbox (off when missing).</summary>
        public static class Filing
        {
            public static bool OpenMessageFromOnline => WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "Filing", "OpenMessageFromOnline", false);
        }
    }
}

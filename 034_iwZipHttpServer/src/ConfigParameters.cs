/*
 * Holds process-wide origin settings in static state that Origins reads on each check: the
 * configured allowed-origin list and the flag that limits origins to registered servers.
 */
namespace iwZipHttpServer
{
    public static class ConfigParameters
    {
        private static volatile bool m_bRestrictOrigins = false;
        private static ThreadSafeListString _allowedOrigins = new ThreadSafeListString();

        public static ThreadSafeListString AllowedOrigins
        {
            get { return _allowedOrigins; }
            // Null assignments are ignored, so the getter keeps returning a list.
            set
            {
                if (value != null)
                {
                    _allowedOrigins = value;
                }
            }
        }

        public static bool RestrictOriginsToRegisteredServers
        {
            get
            {
                return m_bRestrictOrigins;
            }
            set
            {
                m_bRestrictOrigins = value;
            }
        }
    }
}

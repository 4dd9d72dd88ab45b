using System;
using System.Net;
using System.Reflection;

namespace weldaVo.Utilities
{
    /// <summary>Proxy and user agent for the client's web requests.</summary>
    public static class imWebRequest
    {
        /// <summary>The system proxy, authenticating with the user's own credentials.</summary>
        public static IWebProxy GetSystemWebProxy()
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            return proxy;
        }

        /// <summary>e.g. "weldaVoWork/10.0.1.2 (Microsoft Windows NT 10.0.19045.0; iwlbackground)".</summary>
        public static string GetUserAgentInfo()
        {
            Assembly entry = Assembly.GetEntryAssembly() ?? typeof(imWebRequest).Assembly;
            return string.Format("weldaVoWork/{0} ({1}; {2})", entry.GetName().Version, Environment.OSVersion, entry.GetName().Name);
        }
    }
}

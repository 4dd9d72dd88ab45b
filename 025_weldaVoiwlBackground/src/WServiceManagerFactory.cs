/*
 * Holds a replaceable factory for the web client service manager, creating a new instance by
 * default.
 */
using System;

namespace weldaVo.iwlBackground
{
    public static class WServiceManagerFactory
    {
        public static Func<WServiceManager> CreateWebClientServiceManager { get; set; } = () => { return new WWebClientServiceManager(); };
    }
}

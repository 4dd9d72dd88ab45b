using System;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>
    /// The context of a request that opened a local copy (kept in its profile record until the
    /// host has handled the open): until when it holds, and whether only this version is wanted.
    /// </summary>
    public class WDocumentInteropContext : IWDocumentInteropContext
    {
        public DateTime ContextExpiry { get; set; }

        public bool OpenThisVersion { get; set; }
    }
}

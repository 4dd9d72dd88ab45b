using System;

namespace weldaVo.Utilities
{
    /// <summary>Settable COM type lookup; null when the ProgID is not registered.</summary>
    public static class VelveMexType
    {
        public static Func<string, Type> GetTypeFromProgID { get; set; } = progId => Type.GetTypeFromProgID(progId);
    }
}

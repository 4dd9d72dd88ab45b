using System;
using System.Diagnostics;

namespace weldaVo.Utilities
{
    /// <summary>Makes the start settings handed to <see cref="VelveMexProcess.StartWithStartInfo"/>.</summary>
    public static class VelveMexProcessStartInfo
    {
        public static Func<ProcessStartInfo> CreateInstance { get; set; } = () => new ProcessStartInfo();
    }
}

using System.Security.Principal;

namespace weldaVo.Utilities
{
    /// <summary>
    /// The check the session programs make before they run: they refuse to run as the system
    /// account or elevated. Under Mono, root counts as both.
    /// </summary>
    public static class UnelevatedProcessStarter
    {
        public static bool RunningAsSystemOrAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return identity.IsSystem || new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}

using System.Net;

namespace weldaVo.Utilities
{
    /// <summary>Custom network settings read from the registry.</summary>
    public static class ReadRegCustom
    {
        private const string CommonKey = @"Software\weldaVo\Work\10.0\Common";

        /// <summary>
        /// The TLS protocols to use: the "SecurityProtocol" DWORD (SecurityProtocolType flags) of
        /// the common key in HKEY_CURRENT_USER, else HKEY_LOCAL_MACHINE, else TLS 1.2.
        /// </summary>
        public static SecurityProtocolType GetSecurityProtocolType()
        {
            uint? value = RegistryHandler.GetDWORDValueEx(Microsoft.Win32.Registry.CurrentUser, CommonKey, "SecurityProtocol")
                ?? RegistryHandler.GetDWORDValueEx(Microsoft.Win32.Registry.LocalMachine, CommonKey, "SecurityProtocol");
            return value > 0 ? (SecurityProtocolType)(int)value.Value : SecurityProtocolType.Tls12;
        }
    }
}

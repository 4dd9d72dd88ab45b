/*
 * Reads settings from the registry on every property access, with nothing cached. Both database
 * path properties read the local machine hive and return an empty string when unset, which
 * GetDBDir treats as "use the default folder".
 */
using weldaVo.Utilities;
using Microsoft.Win32;

namespace TORVARO.Common
{
    public static class Preferences
    {
        public static string EmailPrefixes
        {
            get
            {
                return RegistryHandler.GetStringValue(RegistryHive.CurrentUser, RegistryConstants.HKCU_EMM_CONFIG, "EmailPrefix", "re:;fw:").ToLowerInvariant();
            }
        }

        public static string CustomSuggestionDBPath
        {
            get
            {
                return RegistryHandler.GetStringValue(Registry.LocalMachine, RegistryConstants.EFS_REG_HIVE, "DBFilePath", "");
            }


        }

        public static string CustomWCSDBPath
        {
            get
            {
                return RegistryHandler.GetStringValue(Registry.LocalMachine, RegistryConstants.WCSDB_REG_PATH, "WCSDB Path", "");
            }


        }
    }

}

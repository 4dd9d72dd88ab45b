/*
 * Registry subkey paths where Preferences looks up user settings and custom database folders.
 */
namespace TORVARO.Common
{
    public static class RegistryConstants
    {
        public const string HKCU_EMM_CONFIG = "Software\\WeldaVo\\Work\\10.0\\EMM\\Config";
        public const string EFS_REG_HIVE = "Software\\WeldaVo\\Work\\10.0\\TorvaRo";
        public const string WCSDB_REG_PATH = @"Software\WeldaVo\Work\10.0\WCS";

    }
}

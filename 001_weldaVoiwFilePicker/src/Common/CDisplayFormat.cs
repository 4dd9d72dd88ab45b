using weldaVo.Utilities;

namespace weldaVo.iwFilePicker.Common
{
    /// <summary>
    /// The user's display settings for users and lookup values (<see cref="Common.UserFormat"/>,
    /// <see cref="Common.MetadataFormat"/>), read once from the picker's registry key
    /// (values "User Format" and "Metadata Format") and kept until <see cref="Reset"/>.
    /// </summary>
    public class CDisplayFormat : IDisplayFormat
    {
        private const string RegistryKey = "Software\\weldaVo\\Work\\10.0\\NativeFilePicker";

        private static CDisplayFormat _instance;

        public int UserFormat { get; set; }

        public int MetadataFormat { get; set; }

        public static CDisplayFormat CreateInstance()
        {
            return _instance ??= new CDisplayFormat
            {
                UserFormat = RegistryHandler.GetDWORDValue(RegistryKey, "User Format", Common.UserFormat.USER_ID_FULL_NAME),
                MetadataFormat = RegistryHandler.GetDWORDValue(RegistryKey, "Metadata Format", Common.MetadataFormat.ALIAS_DESCRIPTION)
            };
        }

        /// <summary>Drops the kept settings, so the next picker reads them again.</summary>
        public static void Reset()
        {
            _instance = null;
        }
    }
}

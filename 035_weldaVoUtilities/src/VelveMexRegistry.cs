/*
 * Wraps registry keys behind an interface: roots come from the CurrentUser and LocalMachine
 * delegates, each opened or created subkey is wrapped anew, and Dispose closes only wrapped
 * subkeys, never the shared root keys.
 */
using System;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Wraps a RegistryKey; the root keys are settable so tests can point them elsewhere. A
    /// missing subkey opens as null.
    /// </summary>
    public class VelveMexRegistry : IfVelveMexRegistryKey
    {
        private readonly RegistryKey _key;

        private VelveMexRegistry(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>
        /// Each call returns a new wrapper around the same shared root key.
        /// </summary>
        public static Func<IfVelveMexRegistryKey> CurrentUser { get; set; } = () => new VelveMexRegistry(Registry.CurrentUser);
        public static Func<IfVelveMexRegistryKey> LocalMachine { get; set; } = () => new VelveMexRegistry(Registry.LocalMachine);

        public IfVelveMexRegistryKey OpenSubKey(string name, bool writable = false) => Wrap(_key.OpenSubKey(name, writable));
        /// <summary>
        /// Creates the subkey if it is missing or opens it if present.
        /// </summary>
        public IfVelveMexRegistryKey CreateSubKey(string name) => Wrap(_key.CreateSubKey(name));
        public IfVelveMexRegistryKey CreateSubKey(string name, RegistryKeyPermissionCheck permissionCheck) => Wrap(_key.CreateSubKey(name, permissionCheck));
        public object GetValue(string name, object defaultValue = null) => _key.GetValue(name, defaultValue);
        public void SetValue(string name, object value) => _key.SetValue(name, value);
        /// <summary>
        /// With throwOnMissingValue false a missing value is ignored; with true it throws.
        /// </summary>
        public void DeleteValue(string name, bool throwOnMissingValue) => _key.DeleteValue(name, throwOnMissingValue);
        public string[] GetSubKeyNames() => _key.GetSubKeyNames();

        /// <summary>The root keys stay open; subkeys are closed.</summary>
        public void Dispose()
        {
            // Reference comparison with the static roots keeps the shared Registry.CurrentUser and
            // Registry.LocalMachine open for other wrappers.
            if (_key != Registry.CurrentUser && _key != Registry.LocalMachine)
            {
                _key.Dispose();
            }
        }

        private static IfVelveMexRegistryKey Wrap(RegistryKey key) => key == null ? null : new VelveMexRegistry(key);
    }
}

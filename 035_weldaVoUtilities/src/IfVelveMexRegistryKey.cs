/*
 * Registry key operations behind a disposable interface: open or create subkeys as further keys of
 * the same interface, read, write and delete values, and list subkey names.
 */
using System;
using Microsoft.Win32;

namespace weldaVo.Utilities
{
    /// <summary>A registry key, as <see cref="VelveMexRegistry"/> opens it.</summary>
    public interface IfVelveMexRegistryKey : IDisposable
    {
        IfVelveMexRegistryKey OpenSubKey(string name, bool writable = false);
        IfVelveMexRegistryKey CreateSubKey(string name);
        IfVelveMexRegistryKey CreateSubKey(string name, RegistryKeyPermissionCheck permissionCheck);
        object GetValue(string name, object defaultValue = null);
        void SetValue(string name, object value);
        void DeleteValue(string name, bool throwOnMissingValue);
        string[] GetSubKeyNames();
    }
}

/*
 * Reads and writes entries in the INI file named by Path through the native private-profile string
 * functions. Each read uses a fixed 4096-character buffer, so longer values or name lists are cut
 * off. A call that returns zero characters yields an empty string or empty array instead of an
 * error.
 */
using System;
using weldaVo.Utilities;

namespace weldaVo.iwlnrl
{
    public class IniFile
    {
        public string Path { get; set; }

        public virtual bool IniWriteValue(string section, string key, string value)
        {
            return VelveMexNativeMethods.WritePrivateProfileString(section, key, value, Path) != 0;
        }

        public virtual string IniReadValue(string section, string key)
        {
            int capacity = 4096;
            char[] retVal = new char[capacity];
            if (VelveMexNativeMethods.GetPrivateProfileString(section, key, "", retVal, capacity, Path) == 0)
            {
                return string.Empty;
            }
            // The buffer starts zero-filled, so trimming '\0' drops the unused tail after the
            // value.
            return new string(retVal).Trim('\0');
        }

        public virtual string[] IniReadSections()
        {
            int capacity = 4096;
            char[] retVal = new char[capacity];
            // With a null section, the buffer holds NUL-separated section names. The trailing NULs
            // are trimmed before the split so the last name does not leave empty entries behind.
            if (VelveMexNativeMethods.GetPrivateProfileString(null, null, "", retVal, capacity, Path) == 0)
            {
                return new string[0];
            }
            return new string(retVal).Trim('\0').Split('\0');
        }

        public virtual string[] IniReadKeys(string section)
        {
            int capacity = 4096;
            char[] retVal = new char[capacity];
            if (VelveMexNativeMethods.GetPrivateProfileString(section, null, "", retVal, capacity, Path) == 0)
            {
                return new string[0];
            }
            return new string(retVal).Trim('\0').Split('\0');
        }

        /// <summary>
        /// This replaceable factory can supply a derived IniFile, since every member is virtual.
        /// </summary>
        public static Func<IniFile> CreateInstance { get; set; } = () => new IniFile();
    }
}

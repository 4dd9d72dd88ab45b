using System;
using System.Linq;
using Microsoft.Win32;
using weldaVo.IWInterfaces;
using System.Runtime.InteropServices;

namespace Com.weldaVo.iwAddinObjects
{
    /// <summary>
    /// PersistParams class is used to avoid marshalling of save options to all save calls for many Office operation
    /// </summary>
    [Guid("F8AB95B5-1674-45d5-9E36-231CFF4EB64A")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class PersistParams
    {
        /// <summary>
        /// registry path
        /// </summary>
        private const string _exportAsFixedFormatPath = @"Software\weldaVo\Work\10.0\Client\Office\ExportAsFixedFormat";
        /// <summary>
        /// registry subkey for general settings
        /// </summary>
        private const string _generalSubkey = @"General";
        /// <summary>
        /// registry subkey for PDF settings
        /// </summary>
        private const string _PDFSubkey = @"PDF";
        /// <summary>
        /// registry subkey for XPS settings
        /// </summary>
        private const string _XPSSubkey = @"XPS";
        /// <summary>
        /// OpenAfterExport registry value
        /// </summary>
        private const string _valNameOpenAfterExport = "OpenAfterExport";
        /// <summary>
        /// UseISO19005_1 registry value
        /// </summary>
        private const string _valNameUseISO19005_1 = "UseISO19005_1";
        /// <summary>
        /// BitmapMissingFonts registry value
        /// </summary>
        private const string _valNameBitmapMissingFonts = "BitmapMissingFonts";
        /// <summary>
        /// KeepIRM registry value
        /// </summary>
        private const string _valNameKeepIRM = "KeepIRM";
        /// <summary>
        /// registry key we read from/write to
        /// </summary>
        protected RegistryKey m_reg;          

#region Properties

        /// <summary>
        /// OpenAfterExport property
        /// </summary>
        public bool OpenAfterExport { get; set; } = true;
        /// <summary>
        /// the destination of the export or saves. Could be __file__ or __stream__
        /// </summary>
        public object OutputFileName { get; set; }
        /// <summary>
        /// UseISO19005_1 property
        /// </summary>
        public bool UseISO19005_1 { get; set; }
        /// <summary>
        /// KeepIRM property
        /// </summary>
        public bool KeepIRM { get; set; } = true;
        /// <summary>
        /// RelateToFixedFormatDocument property
        /// </summary>
        public bool RelateToFixedFormatDocument { get; set; }
        /// <summary>
        /// BitmapMissingFonts property
        /// </summary>
        public bool BitmapMissingFonts { get; set; } = true;
        /// <summary>
        /// Save mode property
        /// </summary>
        public IWEnumSaveDisposition SaveDisposition { get; set; }
        /// <summary>
        /// Export optimization property
        /// </summary>
        public OptimizeFor ExportOptimizeFor { get; set; }
#endregion
        /// <summary>
        /// constructor
        /// </summary>
        public PersistParams()
        {
            // Overwrite is the default save mode; callers that want another disposition must set
            // it after construction.
            SaveDisposition = IWEnumSaveDisposition.iwOverwrite;
        }

        /// <summary>
        /// Reads setting from the registry
        /// </summary>
        /// <returns></returns>
        public virtual bool Load()
        {
            // Load always reports success, even when the key is missing or reading throws;
            // defaults set on the properties then stand.
            bool ret = true;
            try
            {
                // The key is opened writable and kept in m_reg, so a later Persist finds it
                // non-null and skips creating the subkey tree.
                m_reg = Registry.CurrentUser.OpenSubKey(_exportAsFixedFormatPath, true);
                if(m_reg != null)
                {
                    // read general settings
                    RegistryKey subKey = m_reg.OpenSubKey(_generalSubkey);
                    if(subKey != null)
                    {
                        bool openAfterExport;
                        if (bool.TryParse((string)subKey.GetValue(_valNameOpenAfterExport), out openAfterExport))
                            this.OpenAfterExport = openAfterExport;
                        subKey.Close();
                    }
                    // read PDF presaves
                    subKey = m_reg.OpenSubKey(_PDFSubkey);
                    bool value = false;
                    if(subKey != null)
                    {
                        // Persist writes bools with SetValue, which stores them as strings such as
                        // "True", so TryParse reads them back. A missing value makes the cast
                        // null, TryParse fails and the default remains.
                        if (bool.TryParse((string)subKey.GetValue(_valNameUseISO19005_1), out value))
                            this.UseISO19005_1 = value;

                        // Reset so a failed parse of the first value cannot leak into the second;
                        // the XPS read below relies on TryParse setting value itself.
                        value = false;
                        if (bool.TryParse((string)subKey.GetValue(_valNameBitmapMissingFonts), out value))
                            this.BitmapMissingFonts = value;
                        subKey.Close();
                    }
                    subKey = m_reg.OpenSubKey(_XPSSubkey);
                    if(subKey != null)
                    {
                        if (bool.TryParse((string)subKey.GetValue(_valNameKeepIRM), out value))
                            this.KeepIRM = value;
                        subKey.Close();
                    }
                }
            }
            catch
            {
                // Any registry or cast error is swallowed so option loading never blocks an
                // export; values read before the failure are kept.
                ;
            }
            return ret;
        }

        /// <summary>
        /// persists the setting
        /// </summary>
        /// <returns></returns>
        public virtual bool Persist()
        {
            // Persist always returns false, whatever it writes.
            bool ret = false;
            if (m_reg == null)
            {
                // Runs only when Load was never called or found no key; the whole tree is created
                // and the handle closed, then reopened writable below.
                m_reg = Registry.CurrentUser.CreateSubKey(_exportAsFixedFormatPath);
                m_reg.CreateSubKey(_generalSubkey);
                m_reg.CreateSubKey(_PDFSubkey);
                m_reg.CreateSubKey(_XPSSubkey);
                m_reg.Close();
            }
            // Reopening replaces any handle from Load without closing it.
            m_reg = Registry.CurrentUser.OpenSubKey(_exportAsFixedFormatPath, true);
            if (m_reg != null)
            {
                // persists general settings
                RegistryKey subkey = m_reg.OpenSubKey(_generalSubkey, true);
                if (subkey == null)
                {
                    // Covers a subkey deleted after the parent was created; ReadWriteSubTree makes
                    // the returned handle writable.
                    subkey = m_reg.CreateSubKey(_generalSubkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                if(subkey != null)                    
                {
                    // Stored as the bool's string form, matching what Load expects to parse.
                    subkey.SetValue(_valNameOpenAfterExport, this.OpenAfterExport);
                    subkey.Close();
                }
                // persists PDF checkboxes
                subkey = m_reg.OpenSubKey(_PDFSubkey, true);
                if (subkey == null)
                {
                    subkey = m_reg.CreateSubKey(_PDFSubkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                if (subkey != null)
                {
                    // Both PDF options share one subkey, so they are written under one open
                    // handle.
                    subkey.SetValue(_valNameUseISO19005_1, this.UseISO19005_1);
                    subkey.SetValue(_valNameBitmapMissingFonts, this.BitmapMissingFonts);
                    subkey.Close();
                }
                // persists XPS checkboxes
                subkey = m_reg.OpenSubKey(_XPSSubkey, true);
                if (subkey == null)
                {
                    subkey = m_reg.CreateSubKey(_XPSSubkey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }

                if (subkey != null)
                {
                    // KeepIRM is the only XPS option persisted.
                    subkey.SetValue(_valNameKeepIRM, this.KeepIRM);
                    subkey.Close();
                }
            }
            return ret;
        }
    }
}

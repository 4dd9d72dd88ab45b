/*
 * Static helpers for an Outlook add-in: they set and save a mail item's message class, check
 * whether a selected IWFolder accepts writes, detect and rename Outlook folders carrying an
 * outdated suffix, and convert a System.Drawing image into an OLE picture. The two suffix routines
 * both read ConfigFileReader.FolderSuffix and FolderSuffix_Old. IsFolderSuffixOLD only reports and
 * logs, while ReplaceOldFolderSuffix renames the Outlook folder. IsValidFolder may clear or
 * replace the folder the caller passes by ref, so callers must use that variable after the call.
 * Failures are logged through WProdCloudLog, except in SetMessageClass, where they are ignored.
 */
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO.Compression;
using System.Globalization;
using weldaVo.IWInterfaces;
using weldaVo.Common.Utils;
using System.Net.Http;
using weldaVo.Common;
using System.Drawing;
using weldaVo.iwObjects.Common;

namespace dalveMex
{
    public static class Helper
    {
        public static void SetMessageClass(ref MailItem oMail, string sMessageClass)
        {
            // Save runs right after the assignment so that the new class persists on the stored
            // item. An exception from either step is swallowed, so the caller cannot tell whether
            // the change took effect.
            try
            {
                oMail.MessageClass = sMessageClass;
                oMail.Save();
            }
            catch (System.Exception)
            {
            }
        }

        //checks if selected folder is a valid WSDocument folder, Check for folder only has Add rights
        public static bool IsValidFolder(ref IWFolder oSelectedFolder)
        {
            // Returns true only when the folder, or the target a shortcut resolves to, has
            // read_write or full_access rights. A null folder returns false and is left untouched.
            bool bValid = false;
            try
            {
                if (null != oSelectedFolder)
                {
                    // For these three folder types, failing the rights check clears the caller's
                    // reference to null.
                    if (WSTypes.WSPUBLICFOLDER == oSelectedFolder.WSType ||
                            WSTypes.WSPERSONALFOLDER == oSelectedFolder.WSType ||
                            WSTypes.WSRMCLASS == oSelectedFolder.WSType)
                    {
                        WSAccessRights oRights = oSelectedFolder.EffectiveRights;
                        if (WSAccessRights.read_write != oRights && WSAccessRights.full_access != oRights)
                        {
                            oSelectedFolder = null;
                        }
                        else
                        {
                            bValid = true;
                        }
                    }
                    else if (WSTypes.WST_FOLDER_SHORTCUT == oSelectedFolder.WSType ||
                        0 == string.Compare(oSelectedFolder.Folder_Type, "search", true, CultureInfo.InvariantCulture))
                    {
                        //Check for search folders and shortcut folders
                        IWFolderShortcut oShortcutFolder = oSelectedFolder as IWFolderShortcut;
                        // If the folder is not an IWFolderShortcut, or Resolve does not yield a
                        // WFolderShortcut, oSelectedFolder stays unchanged and false is returned.
                        // This also covers a search folder that is not a shortcut.
                        if (null != oShortcutFolder)
                        {
                            WFolderShortcut oResolvedShortcutFolder = oShortcutFolder.Resolve() as WFolderShortcut;
                            if (null != oResolvedShortcutFolder)
                            {
                                WSAccessRights oRights = oResolvedShortcutFolder.EffectiveRights;
                                if (WSAccessRights.read_write != oRights && WSAccessRights.full_access != oRights)
                                {
                                    oSelectedFolder = null;
                                }
                                else
                                {
                                    // On success the caller's reference is replaced by the
                                    // resolved target, so later code works on that folder rather
                                    // than on the shortcut.
                                    oSelectedFolder = oResolvedShortcutFolder;
                                    bValid = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other folder type is rejected and the reference is cleared.
                        oSelectedFolder = null;
                    }
                }
            }
            catch (System.Exception exc)
            {
                // After an exception bValid is still false, and oSelectedFolder keeps whatever
                // value it held when the exception occurred.
                WProdCloudLog.PublishException(ExceptionType.Error, exc, "Helper.IsValidFolder");
            }

            return bValid;
        }

        public static bool IsFolderSuffixOLD()
        {
            // Both checks below always run, so each can log its own warning. The result is true if
            // either check finds an outdated suffix.
            bool isSuffixOld = false;

            // The config check compares FolderSuffix with FolderSuffix_Old after trimming both and
            // ignoring case. A match means the configured suffix was never changed.
            if (string.Compare(ConfigFileReader.FolderSuffix.Trim(), ConfigFileReader.FolderSuffix_Old.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
            {
                isSuffixOld = true;
                Log.Warn("FolderSuffix - " + ConfigFileReader.FolderSuffix + " is OLD (not updated), Please contact Administrator to update imEMM.config file");
            }

            string emmCacheKey = @"SOFTWARE\Interwoven\WorkSite\8.0\EMM\Cache";
            RegistryKey emmCache = Registry.CurrentUser.OpenSubKey(emmCacheKey);
            // If the key is missing, or the Suffixes value is missing or not an array, only the
            // config check decides the result.
            if (emmCache != null)
            {
                string suffix = ("Suffixes");
                Object _value = emmCache.GetValue(suffix);
                if (_value is Array)
                {
                    string[] suffixs = (string[])_value;
                    foreach (string s in suffixs)
                    {
                        // Each registry entry is trimmed and compared case-sensitively with the
                        // trimmed current suffix, and one mismatch is enough. For example, entries
                        // {A, B} with FolderSuffix A flag B as old.
                        if (string.Compare(s.Trim(), ConfigFileReader.FolderSuffix.Trim()) != 0)
                        {
                            isSuffixOld = true;
                            Log.Warn("FileSite-EMM FolderSuffix - " + s + " is OLD (not updated), Please contact Administrator to update registry and imEMM.config file");
                        }
                    }
                }
            }

            return isSuffixOld;
        }

        public static string ReplaceOldFolderSuffix(object objMAPIFolder, bool bEmpty = false)
        {
            // Returns the folder's name, renamed when it contained the old suffix, or an empty
            // string when objMAPIFolder is not a MAPIFolder.
            string strOutlookFolder = "";
            try
            {
                MAPIFolder folder = objMAPIFolder is MAPIFolder ? (MAPIFolder)objMAPIFolder : null;
                if (folder != null)
                {
                    strOutlookFolder = folder.Name;
                    string oldSuffix = ConfigFileReader.FolderSuffix_Old;
                    bool found = folder.Name.Contains(oldSuffix);
                    // The untrimmed old suffix is tried first and the trimmed form second, so a
                    // configured suffix with surrounding spaces still matches a name where those
                    // spaces are absent.
                    if (found == false)
                    {
                        oldSuffix = (ConfigFileReader.FolderSuffix_Old).Trim();
                        found = folder.Name.Contains(oldSuffix);
                    }
                    if (found == true)
                    {
                        strOutlookFolder = folder.Name;
                        // Everything from the first occurrence of the old suffix to the end of the
                        // name is cut, and the new suffix is appended unless bEmpty is set. For
                        // example, Case_old with old suffix _old and new suffix _new becomes
                        // Case_new, or just Case when bEmpty is true.
                        strOutlookFolder = strOutlookFolder.Remove(strOutlookFolder.IndexOf(oldSuffix));
                        if (false == bEmpty)
                        {
                            strOutlookFolder += ConfigFileReader.FolderSuffix;
                        }
                        // Assigning Name renames the folder in Outlook itself, not only the
                        // returned string.
                        folder.Name = strOutlookFolder;
                    }
                }
            }
            catch (System.Exception exc)
            {
                // After an exception the return value is whatever name had been computed up to
                // that point.
                WProdCloudLog.PublishException(ExceptionType.Error, exc, "ReplaceOldFolderSuffix");
            }
            return strOutlookFolder;
        }
    }

    /// <summary>
    /// GetIPictureDispFromPicture is a protected static member of AxHost, so a subclass is needed
    /// to call it. The private constructor means no instance of this class is created.
    /// </summary>
    public class AxHost2 : AxHost
    {
        private AxHost2() : base((string)null)
        {
        }

        public static stdole.IPictureDisp Convert(Image image)
        {
            // Converts the image into the OLE IPictureDisp form by casting the object that AxHost
            // returns.
            return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
        }
    }
}

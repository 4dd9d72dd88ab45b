using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.weldaVo.iwCommandUtilities;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;

namespace weldaVo.Work.Integration.Objects
{
    /// <summary>
    /// Base of the wrappers of one Office application. The lookups by file name work over the
    /// documents a host wrapper lists (normal and protected view); wrappers whose host has its
    /// own ways override them. Names compare without case.
    /// </summary>
    public abstract class WOfficeApplication : IWOfficeApplication
    {
        /// <summary>The host is busy ("try again later"); callers give up quietly.</summary>
        protected const int RPC_E_SERVERCALL_RETRYLATER = unchecked((int)0x8001010A);

        /// <summary>Set on instances that own the native application and release it on dispose.</summary>
        protected bool ReleaseComObject { get; set; }

        protected abstract string ApplicationName { get; }
        protected abstract string ApplicationExePath { get; }
        public abstract bool Visible { get; }
        public abstract IWOfficeDocument ActiveDocument { get; }
        public abstract bool CanSupportOleLinking();
        protected abstract bool OnOpenDocument(string fullName);
        public abstract IntPtr GetActiveWindowHandle();
        public abstract bool RemoveFromFileMRU(string fileName, bool deleteLocal);

        /// <summary>The open documents (protectedView: those in protected view) as wrappers.</summary>
        protected virtual IEnumerable<IWOfficeDocument> GetDocuments(bool protectedView) => Enumerable.Empty<IWOfficeDocument>();

        private static bool SameName(string a, string b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase) == 0;

        private IWOfficeDocument Find(string fileName, bool protectedView, Func<IWOfficeDocument, bool> match = null)
        {
            foreach (IWOfficeDocument doc in GetDocuments(protectedView))
            {
                if (match?.Invoke(doc) ?? SameName(doc.FullName, fileName))
                    return doc;
                doc.Dispose();
            }
            return null;
        }

        /// <summary>Opens a file unless it is open already; true when it is open afterwards.</summary>
        public bool OpenDocument(string fullName)
        {
            Log.Debug($"{ApplicationName}: open {fullName}");
            return OnOpenDocument(fullName);
        }

        public virtual bool IsFileOpened(string fileName)
        {
            using (IWOfficeDocument doc = Find(fileName, false))
                return doc != null;
        }

        public virtual bool IsFileOpened(string fileName, bool checkProtectedFile, out IWIntegratedDocument integratedDoc)
        {
            integratedDoc = string.IsNullOrEmpty(fileName) ? null : (checkProtectedFile ? Find(fileName, true) : null) ?? Find(fileName, false);
            return integratedDoc != null;
        }

        public virtual bool IsFileOpened(string fileName, out IWIntegratedDocument integratedDoc)
        {
            return IsFileOpened(fileName, true, out integratedDoc);
        }

        /// <summary>Open as one of the drive document's local paths, or as a local copy of the same repository document.</summary>
        public virtual bool IsFileOpenedBySource(IWDriveDocument wSource, bool validateSourceFileOpened, out IWIntegratedDocument integratedDoc)
        {
            integratedDoc = null;
            if (wSource == null || string.IsNullOrEmpty(wSource.DocumentProfile?.ID))
                return false;
            Func<IWOfficeDocument, bool> match = doc =>
                (validateSourceFileOpened && wSource.Paths.Any(p => SameName(p, doc.FullName)))
                || (WDocumentManager.IsWorkSiteDocument(doc.FullName, out IWDocument local) && local.HasSameID(wSource.DocumentProfile));
            integratedDoc = Find(null, true, match) ?? Find(null, false, match);
            return integratedDoc != null;
        }

        public virtual bool IsFileProtected(string fileName)
        {
            using (IWOfficeDocument doc = string.IsNullOrEmpty(fileName) ? null : Find(fileName, true))
                return doc != null;
        }

        /// <summary>The full name of the open file with this name (no folder); a name with a folder comes back as it is.</summary>
        public virtual string GetOpenedFullNameByName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
                return fileName;
            Func<IWOfficeDocument, bool> match = doc => SameName(Path.GetFileName(doc.FullName), fileName);
            using (IWOfficeDocument doc = Find(null, false, match) ?? Find(null, true, match))
                return doc?.FullName ?? string.Empty;
        }

        public virtual IWOfficeDocument GetOfficeDocument(string fileName, bool includeProtectedFile)
        {
            return Find(fileName, false) ?? (includeProtectedFile ? Find(fileName, true) : null);
        }

        public virtual int GetFileCount(bool includeProtectedFile)
        {
            int count = 0;
            try
            {
                foreach (IWOfficeDocument doc in GetDocuments(false).Concat(includeProtectedFile ? GetDocuments(true) : Enumerable.Empty<IWOfficeDocument>()))
                {
                    count++;
                    doc.Dispose();
                }
            }
            catch (Exception ex)
            {
                WProdCloudLog.PublishException(ExceptionType.Warning, ex, nameof(GetFileCount));
            }
            return count;
        }

        /// <summary>Closes the open file, saving its changes; false when it is not open or stays open.</summary>
        public virtual bool CloseFile(string fileName)
        {
            using (IWOfficeDocument doc = GetOfficeDocument(fileName, true))
                return doc != null && doc.Close(false);
        }

        public virtual void EnableFileOpenOrInsert()
        {
        }

        public virtual bool IsOperatingInsideOtherContainer()
        {
            try
            {
                using (IWOfficeDocument doc = GetFileCount(false) > 0 ? ActiveDocument : null)
                    return doc?.IsOperatingInsideOtherContainer() ?? false;
            }
            catch
            {
                return false;
            }
        }

        public virtual bool PrintoutOpenedFile(string fileName) => false;
        public virtual bool DisableUpdateLinksAtOpen() => false;
        public virtual bool RestoreUpdateLinksAtOpen() => false;
        public virtual bool IsFileInUseForCoAuthoring(string fileName) => false;

        /// <summary>The "update links" prompt may be turned off at open unless the options keep it.</summary>
        protected bool AllowBlockUpdateLinkAtOpen()
        {
            return WOptionsManager.GetOptionValueAsBoolean(WServerMgr.Instance.Options, "OleLinking", "BlockUpdateLinksPromptAtOpen", true);
        }

        /// <summary>Two different existing files can be compared.</summary>
        protected bool CanCompareFiles(string filePathOriginal, string filePathRevised)
        {
            bool can = !string.IsNullOrEmpty(filePathOriginal) && !string.IsNullOrEmpty(filePathRevised)
                && !SameName(Path.GetFullPath(filePathOriginal), Path.GetFullPath(filePathRevised))
                && FileUtil.FileExists(filePathOriginal) == 1 && FileUtil.FileExists(filePathRevised) == 1;
            Log.Debug($"{ApplicationName}: compare {filePathOriginal} with {filePathRevised}: {can}");
            return can;
        }

        /// <summary>
        /// Removes a file from the host's recent-file list kept under HKCU\mruPath (one subkey per
        /// signed-in identity, each with "File MRU" values "Item 1".."Item n" ending in "*path"),
        /// moving the later items up.
        /// </summary>
        protected bool BaseRemoveFileMRU(string fileName, string mruPath, int maxRecentDisplay)
        {
            bool removed = false;
            using (IfVelveMexRegistryKey root = VelveMexRegistry.CurrentUser.Invoke().OpenSubKey(mruPath, false))
            {
                foreach (string identity in root?.GetSubKeyNames() ?? new string[0])
                {
                    using (IfVelveMexRegistryKey list = root.OpenSubKey(identity + @"\File MRU", true))
                    {
                        if (list == null)
                            continue;
                        var items = new List<string>();
                        for (int i = 1; i <= maxRecentDisplay; i++)
                        {
                            if (list.GetValue("Item " + i) is string item)
                                items.Add(item);
                        }
                        int count = items.RemoveAll(item => SameName(item.Substring(item.LastIndexOf('*') + 1), fileName));
                        if (count == 0)
                            continue;
                        removed = true;
                        for (int i = 1; i <= maxRecentDisplay; i++)
                        {
                            if (i <= items.Count)
                                list.SetValue("Item " + i, items[i - 1]);
                            else
                                list.DeleteValue("Item " + i, false);
                        }
                    }
                }
            }
            return removed;
        }

        protected void OnCreateComInstance() => Log.Debug($"{ApplicationName}: the wrapper releases the application object on dispose");

        protected static void DisposeComInstance(object o) => ComUtil.ComRelease(o);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

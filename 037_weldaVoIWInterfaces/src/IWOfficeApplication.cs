/*
 * An Office application host. Because it also implements IWIntegratedApplication and IDisposable,
 * holders should dispose of it. It exposes the active document, open-file checks and lookups,
 * closing files, MRU removal, a protection check, and calls that disable or restore updating links
 * at open.
 */
using System;

namespace weldaVo.IWInterfaces
{
    /// <summary>An Office application the add-in works in.</summary>
    public interface IWOfficeApplication : IWIntegratedApplication, IDisposable
    {
        IWOfficeDocument ActiveDocument { get; }
        bool Visible { get; }
        bool CanSupportOleLinking();
        bool CloseFile(string fileName);
        bool DisableUpdateLinksAtOpen();
        void EnableFileOpenOrInsert();
        IntPtr GetActiveWindowHandle();
        /// <summary>
        /// includeProtectedFile decides whether protected files are counted, as it does for
        /// GetOfficeDocument below.
        /// </summary>
        int GetFileCount(bool includeProtectedFile);
        IWOfficeDocument GetOfficeDocument(string fileName, bool includeProtectedFile);
        /// <summary>
        /// This one-argument overload returns only a bool, unlike the inherited overload, which
        /// also gives back the IWIntegratedDocument.
        /// </summary>
        bool IsFileOpened(string fileName);
        bool IsFileProtected(string fileName);
        bool IsOperatingInsideOtherContainer();
        bool RemoveFromFileMRU(string fileName, bool deleteLocal);
        bool RestoreUpdateLinksAtOpen();
    }
}

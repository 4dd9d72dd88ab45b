/*
 * Keeps a case-insensitive map from document full path to its add-in file descriptor and builds
 * descriptors on demand. GetOrAddWAddinFile resolves a path from the active Office document, a
 * given Office object or a given name, and works out the read-only state. It then reuses a cached
 * descriptor or gets a new one from the registered add-in command or from file inspection,
 * re-links any Office COM cache, refreshes the file type and optionally caches the result.
 * WLastActiveAddinFile reads this cache through the commands manager's last-active file name and,
 * on a miss, builds and records a descriptor for the active document. RemoveFromCache clears that
 * last-active record when it removes the matching key.
 */
using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.Work.Integration.Objects;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Com.weldaVo.WorkOfficeAddIn.Patcher;
using FileUtils = weldaVo.Utilities.FileUtil;
using Com.weldaVo.iwAddinObjects;
using weldaVo.Common.Model;
using Com.weldaVo.Work.Integration.Objects;

namespace Com.weldaVo.WorkOfficeAddIn
{
    internal class WCacheFileManager : IDisposable
    {
        /// <summary>
        /// Keys compare ignoring case, so "C:\A.docx" and "c:\a.DOCX" share one entry.
        /// </summary>
        private readonly Dictionary<string, IWAddinFile> _fileDescriptors;
        private readonly CommandsManager _cmdMgr;

        /// <summary>
        /// Keeps construction without a CommandsManager out of reach of other classes.
        /// </summary>
        private WCacheFileManager() { }

        public WCacheFileManager(CommandsManager cmdMgr)
        {
            _cmdMgr = cmdMgr;
            _fileDescriptors = new Dictionary<string, IWAddinFile>(StringComparer.OrdinalIgnoreCase);
        }

        public IWAddinFile WLastActiveAddinFile
        {
            get
            {
                // Returns the cached descriptor only when both the last active object and name are
                // set and the name is in the cache; otherwise it falls through to the active
                // document.
                if (_cmdMgr.LastActiveFile != null && !string.IsNullOrEmpty(_cmdMgr.LastActiveFileName))
                {
                    string fileName = _cmdMgr.LastActiveFileName;
                    if (!string.IsNullOrEmpty(fileName) && _fileDescriptors.TryGetValue(fileName, out var wFileDescriptor))
                    {
                        return wFileDescriptor;
                    }
                }

                Log.Debug("get_WLastActiveAddinFile: Getting new IWAddinFile");

                // A null object and an empty name select Office's active document; the result is
                // cached and becomes the new last-active file, and null is returned when no path
                // can be found.
                var wAddinFile = GetOrAddWAddinFile(null, string.Empty, true);
                if (wAddinFile is not null)
                {
                    _cmdMgr.LastActiveFile = wAddinFile.Object;
                    _cmdMgr.LastActiveFileName = wAddinFile.FullName;
                }
                return wAddinFile;
            }
        }

        public void AddOrUpdateFileInCache(IWAddinFile addinFile)
        {
            // Replaces any existing entry for the same path; entries without a full name are not
            // stored.
            if (addinFile != null)
            {
                string fileName = addinFile.FullName;
                if (!string.IsNullOrEmpty(fileName))
                {
                    this._fileDescriptors[fileName] = addinFile;
                }
            }
        }

        public bool RemoveFromCache(IWAddinFile addinFile)
        {
            if (addinFile == null)
            {
                return false;
            }

            // Falls back to the WDocument's FilePath when the descriptor has no full name; if both
            // are empty, nothing is removed.
            string fileName = addinFile.FullName;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = addinFile.WDocument?.FilePath;            
            }
            return RemoveFromCache(fileName);
        }

        public bool RemoveFromCache(string fileKey)
        {
            if (string.IsNullOrEmpty(fileKey))
            {
                return false;
            }

            bool removed = _fileDescriptors.Remove(fileKey);
            // Compared ignoring case to match the dictionary's key comparison, so the last-active
            // record is cleared even when casing differs.
            if (removed && string.Equals(fileKey, _cmdMgr.LastActiveFileName, StringComparison.OrdinalIgnoreCase))
            {
                _cmdMgr.LastActiveFileName = string.Empty;
                _cmdMgr.LastActiveFile = null;
            }
            return removed;
        }

        public IWAddinFile GetOrAddWAddinFile(object officeObject, string fileName, bool addToCache, bool? cloudReadOnly = null)
        {
            bool createdFromCache = false;
            IWOfficeDocument wOfficeDoc = null;

            // Active document? -> try get active office document and whether this is from cache
            if (string.IsNullOrEmpty(fileName) && officeObject == null)
            {
                wOfficeDoc = _cmdMgr.OfficeApplication.ActiveDocument;
                fileName = wOfficeDoc?.FullName;
                // createdFromCache is true exactly when an active document was found.
                createdFromCache = wOfficeDoc is not null;
            }

            // No file name specified, obtain it from the office object
            else if (string.IsNullOrEmpty(fileName))
            {
                // Only reached with an Office object and no name; the name is read from that
                // object.
                fileName = BaseOfficeAppPatcher.GetDocumentFullName(_cmdMgr.Application, _cmdMgr.WOptions, officeObject);
            }

            // File name is impossible to get -> return null
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // No active office document & no office object -> get office object by file name
            if (wOfficeDoc == null && officeObject == null)
            {
                // Only runs when neither an active document nor an object was given, that is, when
                // the caller passed just a path.
                officeObject = BaseOfficeAppPatcher.GetOfficeObjectByFileName(_cmdMgr.Application, fileName);
            }

            // No active document but we have office object, create new office document
            if (wOfficeDoc == null && officeObject != null)
            {
                wOfficeDoc = createdFromCache ? WOfficeDocumentFactory.CreateComReleaseOfficeDocument(officeObject, _cmdMgr.Application)
                    : WOfficeDocumentFactory.CreateOfficeDocument(officeObject, _cmdMgr.Application);
            }

            _fileDescriptors.TryGetValue(fileName, out var wAddinFile);

            // Read-only precedence: Office's own flag first, then cloudReadOnly when supplied,
            // then the file system attribute, which always wins. Example: Office says read-only,
            // cloudReadOnly is false and the file is writable, giving false; the same with a
            // read-only file on disk gives true.
            bool fileReadOnly = wOfficeDoc is { IsReadOnly: true };

            if (cloudReadOnly == false)
            {
                fileReadOnly = false;
            }

            if (cloudReadOnly == true)
            {
                fileReadOnly = true;
            }

            if (FileUtils.IsReadOnly(fileName))
            {
                fileReadOnly = true;
            }
            
            // A cached descriptor's Ngc file takes the freshly computed read-only state.
            if (wAddinFile != null && wAddinFile.NgcFile != null)
            {
                wAddinFile.NgcFile.ReadOnly = fileReadOnly;
            }

            if (wAddinFile == null)
            {
                // 1) Try get add-in file from command (work)
                if (_cmdMgr.GetCommandByID("weldaVo.GetAddinFile", false) is IWAddinGetAddinFile wAddinGet)
                {
                    wAddinGet.FileName = fileName;
                    wAddinGet.ReadOnly = fileReadOnly;
                    wAddinGet.ActiveFile = null;
                    wAddinGet.IntegratedDocument = wOfficeDoc;
                    wAddinFile = wAddinGet.ActiveFile;
                }
                else // Command GetAddinFile not registered -> work satellite
                {
                    // Without that command the descriptor is built from file inspection, which
                    // also yields the WDocument, Drive document and Ngc file.
                    EnumFileType fileType = OfficeFileInspector.GetFileType(_cmdMgr.Application, officeObject, fileName, out var wDocument, out var wDriveDocument, out var wNgcFile);
                    wAddinFile = new WAddinFile { FullName = fileName, ReadOnly = fileReadOnly, FileType = fileType, WDocument = wDocument, DriveDocument = wDriveDocument, NgcFile = wNgcFile };
                }
            }
            // Read-only is only corrected when an Office object is at hand.
            if (wAddinFile.ReadOnly != fileReadOnly)
            {
                if (officeObject != null)
                {
                    wAddinFile.ReadOnly = fileReadOnly;
                }
            }
            // 2) It's Office COM cache, manage it better including dispose cache without reference from
            // WOfficeDoc within COM reference update
            if (wAddinFile is IWAddinFileCache wAddinFileCache)
            {
                if (wAddinFile.Object == null)
                {
                    Log.Debug("iwAddinFile.Object reference is null");
                }
                else if (wOfficeDoc?.NativeObject == null)
                {
                    Log.Debug("wOfficeDoc?.NativeObject reference is null");
                }
                else if (wAddinFile.Object.GetHashCode() == wOfficeDoc.NativeObject.GetHashCode())
                {
                    Log.Debug("The hash code is same as for cached Office object, skipping dispose");
                    wAddinFileCache.CreatedFromCache = true;
                }
                else
                {
                    Log.Debug("Disposing cached Office object referenced in iwAddinFile instance");
                    wAddinFileCache.CreatedFromCache = false;
                    wAddinFileCache.DisposeCachedOfficeDocument();
                    wAddinFileCache.CreatedFromCache = true;
                }
                wAddinFileCache.CachedOfficeDocument = wOfficeDoc;
            }

            // 3) In any other case verify file type in not set by IWAddinFile instance self and
            // set it as weldaVo Work file type
            if (wAddinFile.FileType == EnumFileType.Drive && wAddinFile.DriveDocument is null)
            {
                wAddinFile.FileType = OfficeFileInspector.GetFileType(_cmdMgr.Application, officeObject, fileName, out _, out var wDriveDocument, out _);
                wAddinFile.DriveDocument = wDriveDocument;
            }
            if (wAddinFile.FileType == EnumFileType.NgcFile && wAddinFile.NgcFile == null)
            {
                wAddinFile.FileType = OfficeFileInspector.GetFileType(_cmdMgr.Application, officeObject, fileName, out _, out _, out var wNgcFile);
                wAddinFile.NgcFile = wNgcFile;
            }
            if (wAddinFile.FileType == EnumFileType.NotInManagedLocation || wAddinFile.FileType == EnumFileType.SingleUserFile)
            {
                wAddinFile.FileType = OfficeFileInspector.GetFileType(_cmdMgr.Application, officeObject, fileName, out _, out var wDriveDocument, out var wNgcFile);
                wAddinFile.DriveDocument = wDriveDocument;
                wAddinFile.NgcFile = wNgcFile;
            }
            // Without addToCache the descriptor is returned but not stored, so a later call builds
            // it again.
            if (addToCache)
            {
                AddOrUpdateFileInCache(wAddinFile);
            }
            return wAddinFile;
        }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Clears the map without disposing the descriptors; repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _fileDescriptors.Clear();
                }

                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

/*
 * Queues Office documents handed over for release and drains them on one worker loop, which closes
 * each through the commands manager once Office no longer holds it. AddFile feeds both the
 * blocking queue and a dictionary keyed by lower-cased name that stops duplicate adds.
 * ProcessAddinFile removes the name and calls AddFile again when the file is still in use or
 * processing threw, so the file is retried. RemoveFile leaves a marker that cancels the next
 * AddFile of that name. After CompleteAdding, retries no longer enter the queue, so
 * MonitorAndReleaseFiles pulls leftovers from the dictionary, and a file found in use twice is
 * force closed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Com.weldaVo.iwCommandUtilities;
using weldaVo.iwObjects;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.Utilities;

using Com.weldaVo.WorkOfficeAddIn.Patcher;

using FileUtil = weldaVo.Utilities.FileUtil;

namespace Com.weldaVo.WorkOfficeAddIn
{
    /// <summary>
    /// Sets the scheduled files as ready to release when they have been closed
    /// If a file is still monitored by Office COM, we put it back on the list to monitor again
    /// </summary>
    public class ToReleaseFiles : IDisposable
    {
        readonly CommandsManager _cmdMgr;
        /// <summary>
        /// Files waiting for the worker loop; once adding is completed no further items enter it,
        /// and retries live only in _hashSet.
        /// </summary>
        private readonly BlockingCollection<IWAddinFile> _queue = [];
        private bool _isRunning = true;
        /// <summary>
        /// Lower-cased names passed to RemoveFile; the next AddFile for such a name consumes the
        /// entry and is ignored, so a retry pending for a removed file is not queued again.
        /// </summary>
        private readonly ConcurrentDictionary<string, IWAddinFile> _nolongerMonitoredFiles;
        /// <summary>
        /// Names found still in use after adding completed; the first sighting is recorded here and
        /// the second one force closes the file (see FoundLockedFile).
        /// </summary>
        private readonly ConcurrentDictionary<string, IWAddinFile> _lockedFile;
        /// <summary>
        /// Every pending file keyed by lower-cased full name: blocks duplicate adds and keeps
        /// MonitorAndReleaseFiles looping after the queue is completed until it is empty.
        /// </summary>
        private readonly ConcurrentDictionary<string, IWAddinFile> _hashSet;
        /// <summary>
        /// Serializes ProcessAddinFile so removal from _hashSet and a possible re-add happen as one
        /// step.
        /// </summary>
        private readonly object _thisLock = new();

        public ToReleaseFiles(CommandsManager cmdMgr)
        {
            _cmdMgr = cmdMgr;
            _lockedFile = [];
            _nolongerMonitoredFiles = [];
            _hashSet = [];
        }
        /// <summary>
        /// COM "server busy, retry later" HRESULT; CanRelease treats it as an ordinary
        /// not-yet-releasable case and does not log it.
        /// </summary>
        const int RPC_E_SERVERCALL_RETRYLATER = -2147417846;
        private bool disposed;

        /// <summary>
        /// Ignores null files, files without a WDocument, and names already pending. Example:
        /// adding "C:\Docs\A.docx" then "c:\docs\a.DOCX" queues only the first, since both fold to
        /// the same key. After CompleteAdding the name still goes into _hashSet but not into the
        /// queue, which is how retries reach the drain phase.
        /// </summary>
        public void AddFile(IWAddinFile wAddinFile)
        {
            try
            {
                if (wAddinFile is not null && wAddinFile.WDocument is not null)
                {
                    var fileName = wAddinFile.FullName.ToLowerInvariant();
                    if (_hashSet.ContainsKey(fileName))
                    {
                        return;
                    }
                    // A pending RemoveFile marker cancels this add once; the marker is removed, so
                    // a later add of the same name goes through.
                    if (!_nolongerMonitoredFiles.TryRemove(fileName, out var _))
                    {
                        _ = _hashSet.TryAdd(fileName, wAddinFile);
                        if (_isRunning && !_queue.IsCompleted)
                        {
                            _ = _queue.TryAdd(wAddinFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ = WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(AddFile));
            }
        }

        /// <summary>
        /// Marks the file as no longer monitored and drops it from the pending set; an entry
        /// already in the queue is still taken and processed, but any retry it triggers is
        /// swallowed by the marker.
        /// </summary>
        public void RemoveFile(IWAddinFile wAddinFile)
        {
            if (wAddinFile is not null && !string.IsNullOrEmpty(wAddinFile.FullName))
            {
                string fileName = wAddinFile.FullName.ToLowerInvariant();
                _ = _nolongerMonitoredFiles.TryAdd(fileName, wAddinFile);
                RemoveFromHashSet(wAddinFile);
            }
        }

        /// <summary>
        /// After this, TryTake stops blocking once the queue is empty, CanRelease skips the Office
        /// lookup, and in-use files become candidates for a forced close.
        /// </summary>
        public void CompleteAdding()
        {
            _queue.CompleteAdding();
        }

        /// <summary>
        /// Runs until adding has completed and every pending path has been processed. TryTake
        /// waits until a file arrives or adding completes.
        /// </summary>
        public void MonitorAndReleaseFiles()
        {
            // Loops while adding is open or any pending name remains, so leftovers re-added after
            // completion keep it running.
            while ((_isRunning && !_queue.IsCompleted) || !_hashSet.IsEmpty)
            {
                IWAddinFile wAddinFile = null;

                try
                {
                    // A failed take means adding has completed, so the loop then depends only on
                    // leftover entries in _hashSet.
                    _ = _queue.TryTake(out wAddinFile, Timeout.Infinite);
                }
                catch (InvalidOperationException) { }
                catch (Exception ex)
                {
                    _ = WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(MonitorAndReleaseFiles));
                }
                // With the queue exhausted, one remaining pending entry is picked from _hashSet
                // instead; ConcurrentDictionary gives no ordering guarantee, so which entry comes
                // out is not defined.
                if (_queue.IsCompleted && wAddinFile is null)
                {
                    wAddinFile = _hashSet.LastOrDefault().Value;
                }

                ProcessAddinFile(wAddinFile);

                (wAddinFile as IWAddinFileCache)?.Dispose();
            }
            Log.Debug("No more items to take.");
        }

        /// <summary>
        /// Outcomes: a missing file is cleaned up and dropped; a failed release while the file is
        /// still in use, or any exception, removes the file and re-adds it for a retry; a failed
        /// release while not in use drops it.
        /// </summary>
        private void ProcessAddinFile(IWAddinFile wAddinFile)
        {
            lock (_thisLock)
            {
                bool addIfFailed = false;
                try
                {
                    if (wAddinFile is null)
                    {
                        return;
                    }
                    if (!TryCleanupDeletedFile(wAddinFile))
                    {
                        addIfFailed = !TryReleaseFile(wAddinFile, out bool inUse) && inUse;
                    }
                }
                catch (Exception ex)
                {
                    _ = WProdCloudLog.PublishException(ExceptionType.Error, ex, nameof(ProcessAddinFile));
                    addIfFailed = true;
                }
                // Must run before AddFile, because AddFile returns early for a name still in
                // _hashSet and the retry would be lost.
                RemoveFromHashSet(wAddinFile);

                if (addIfFailed)
                {
                    AddFile(wAddinFile);
                }
            }
        }

        /// <summary>
        /// Returns true when the file is gone (or the argument is null), so the caller stops
        /// processing it.
        /// </summary>
        private bool TryCleanupDeletedFile(IWAddinFile addinFile)
        {
            if (addinFile == null)
            {
                return true;
            }
            // Only a result of 1 counts as present; any other value is treated as deleted.
            if (FileUtil.FileExists(addinFile?.FullName) != 1)
            {
                Log.Info($"OnHandlingPendingFiles - file no longer exist: {addinFile.FullName}");
                // Deletes the sibling .tmp file: "C:\Docs\Plan.v2.docx" is cut at the last dot to
                // "C:\Docs\Plan.v2", and "C:\Docs\Plan.v2.tmp" is deleted.
                FileUtil.DeleteFile($"{addinFile.FullName[..addinFile.FullName.LastIndexOf(".")]}.tmp");
                return true;
            }
            return false;
        }

        /// <summary>
        /// isInUse starts true, so a file Office still holds is reported as in use and retried.
        /// Outcomes: no server gives success; a server with LastReachableStatus 0 gives failure but
        /// not in use, so the file is dropped; otherwise the close command decides.
        /// </summary>
        private bool TryReleaseFile(IWAddinFile addinFile, out bool isInUse)
        {
            bool success = false;
            isInUse = true;
            if (CanRelease(addinFile))
            {
                isInUse = false;
                if (addinFile.WDocument?.Server == null)
                {
                    Log.Debug($"{addinFile.WDocument.Server} is null. ");
                    success = true;
                    return success;
                }
                else if (addinFile.WDocument.Server.LastReachableStatus == 0)
                {
                    return success;
                }

                Log.Debug("OnHandlingPendingFiles - close " + addinFile.FullName);
                bool userCancelled = false;
                if (WDocProfileManager.GetWDocumentFromPath(addinFile.FullName) is null)
                {
                    Log.Warn($"{addinFile.FullName} don't have weldaVo prf.");
                    addinFile.WDocument?.WriteDocumentProfile(addinFile.FullName);
                }
                // After completion the file may still be open elsewhere; the disk lock is checked,
                // and FoundLockedFile allows a forced close only on the second locked sighting.
                isInUse = FileUtil.IsInUse(addinFile.FullName);
                bool forceClosed = false;
                if (isInUse && _queue.IsCompleted)
                {
                    forceClosed = FoundLockedFile(addinFile);
                    if (!forceClosed)
                    {
                        return success;
                    }
                }
                IWCommandExecuteStatus executeStatus = IWCommandExecuteStatus.None;
                success = _cmdMgr.HandleFileClose(addinFile, ref userCancelled, ref executeStatus, forceClosed);
                // A false result that was neither cancelled by the user nor reported as Failed
                // still counts as released, so the file is not retried.
                if (!success && !userCancelled && executeStatus != IWCommandExecuteStatus.Failed)
                {
                    //The file has been closed. remove from list
                    Log.Debug($"return : {success}, remove: {addinFile.FullName} from TryReleaseFile");
                    success = true;
                }
                //fix for 19651837 & 19263230
                //After edit and save doc, file path is 'xxx.docx.tmp' will conflict with temp files
                //Try delte target file , Wrokspace replace the origin document directlly.
                else if (success && addinFile.WDocument != null && addinFile.WDocument.Server != null && addinFile.WDocument.Server.IsReachable)
                {
                    IWDocument doc = _cmdMgr.GetOnlineDocument(addinFile.FullName);
                    //For weldaVoWork's DeleteAndOpen
                    if (doc.IsLatest == 0 && !string.IsNullOrEmpty(doc.Latest))
                    {
                        if (!doc.IsCheckedOut || !doc.IsDocumentCheckedOutByMe)
                        {
                            FileUtil.DeleteFile(addinFile.FullName);
                            return success;
                        }
                    }
                }
                // Reached for every release that got past the in-use check, including closes that
                // returned false.
                WDocProfileManager.RestoreDocumentProfile(addinFile.FullName, true);
            }
            return success;
        }
        /// <summary>
        /// Before CompleteAdding, a file is releasable only when Office no longer returns an object
        /// for its path; a lookup that throws COMException counts as not releasable. After
        /// completion every non-null file qualifies.
        /// </summary>
        private bool CanRelease(IWAddinFile addinFile)
        {
            if (addinFile == null)
            {
                return false;
            }

            if (_queue.IsCompleted)
            {
                return true;
            }
            try
            {
                if (BaseOfficeAppPatcher.GetOfficeObjectByFileNameNoCatch(_cmdMgr.Application, addinFile.FullName) is null)
                {
                    return true;
                }
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode != RPC_E_SERVERCALL_RETRYLATER)
                {
                    _ = WProdCloudLog.PublishException(ExceptionType.Error, ex, "CanRelease : " + addinFile?.FullName);
                }
            }
            return false;
        }

        /// <summary>
        /// Two-strike check: the first call for a name records it and returns false, and the next
        /// call removes the record and returns true. Example: in use on pass 1, so it is re-added;
        /// in use again on pass 2, so it is force closed.
        /// </summary>
        private bool FoundLockedFile(IWAddinFile addinFile)
        {
            if (addinFile == null || string.IsNullOrEmpty(addinFile.FullName))
            {
                return false;
            }
            string fileName = addinFile.FullName.ToLowerInvariant();
            _ = _lockedFile.TryGetValue(fileName, out IWAddinFile file);
            if (file != null)
            {
                _ = _lockedFile.TryRemove(fileName, out file);
                return true;
            }
            _ = _lockedFile.TryAdd(fileName, addinFile);
            return false;
        }

        /// <summary>
        /// Uses the same lower-case key as AddFile, so removal matches regardless of the path's
        /// casing.
        /// </summary>
        private void RemoveFromHashSet(IWAddinFile wAddinFile)
        {
            if (wAddinFile is null)
            {
                return;
            }
            string fileName = wAddinFile?.FullName?.ToLowerInvariant();
            _ = _hashSet.TryRemove(fileName, out _);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops AddFile from queuing, disposes the queue and clears all name sets; a second call
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _isRunning = false;
                    _queue.Dispose();
                    _lockedFile.Clear();
                    _nolongerMonitoredFiles.Clear();
                    _hashSet.Clear();
                }

                disposed = true;
            }
        }
    }
}

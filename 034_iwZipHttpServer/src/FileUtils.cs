/*
 * Provides static file helpers: a directory check, a test of which file was written later, and a
 * move or copy that puts the new file in place while keeping the old destination as a backup.
 * TryFileMove and TryFileCopy share one routine, which uses the guarded helpers below to retry or
 * restore when the main attempt leaves no destination file. Failures are logged through the shared
 * Log class rather than thrown, so callers learn the outcome only from the returned bool.
 */
using System;
using System.IO;
using IManUtils = weldaVo.Utilities;

namespace iwZipHttpServer
{
    public static class FileUtils
    {
        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders, and the Exists check
        /// makes a second call with the same path do nothing.
        /// </summary>
        public static void EnsureDirectoryExists(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Returns true when the source was written later than the destination, or when only the
        /// source exists; a missing source gives false. Example: a source written at 10:05 and a
        /// destination at 10:00 make Compare positive, so the result is true; equal times give
        /// false.
        /// </summary>
        public static bool IsSourceFileNewer(string sourceFile, string destFile)
        {
            IManUtils.Log.TraceEnter();
            bool bNewer = false;

            if (File.Exists(sourceFile) && File.Exists(destFile))
            {
                IFileInfo source = GetFileInfo(sourceFile);
                IFileInfo dest = GetFileInfo(destFile);

                bNewer = DateTime.Compare(source.LastWriteTime, dest.LastWriteTime) > 0;
            }
            else if (File.Exists(sourceFile))
            {
                bNewer = true;
            }


            IManUtils.Log.TraceExit();
            return bNewer;
        }

        /// <summary>
        /// Wraps the path in a WFileInfo behind IFileInfo; IsSourceFileNewer reads LastWriteTime
        /// through it.
        /// </summary>
        public static IFileInfo GetFileInfo(String path)
        {
            return new WFileInfo(path);
        }

        public static bool TryFileMove(string sourceFile, string destFile)
        {
            return _TryFileMoveOrCopy(sourceFile, destFile, true);
        }

        public static bool TryFileCopy(string sourceFile, string destFile)
        {
            return _TryFileMoveOrCopy(sourceFile, destFile, false);
        }

        /// <summary>
        /// For destination report.zip the backup is report.zip.bak: a stale backup is deleted, the
        /// current destination is renamed to the backup, then the source is moved or copied in.
        /// Renaming first frees the destination name, which File.Move and the non-overwriting
        /// File.Copy both need. A missing source returns false and touches nothing.
        /// </summary>
        private static bool _TryFileMoveOrCopy(string sourceFile, string destFile, bool DoMove)
        {
            IManUtils.Log.TraceEnter();
            bool bSourceFileMoveOrCopied = false;
            string destFileBak = destFile + ".bak";

            if (File.Exists(sourceFile))
            {
                try
                {
                    // remove an old backup when a destination file exists
                    if (File.Exists(destFileBak) && File.Exists(destFile))
                    {
                        // A stale backup is removed only when a destination exists to replace it,
                        // so a lone backup survives for the recovery steps in the finally block.
                        File.Delete(destFileBak);
                    }

                    // move the existing destination file to a new destination file, as backup
                    if (File.Exists(destFile))
                    {
                        File.Move(destFile, destFileBak);
                    }

                    // move or copy the new source file to the destination
                    if (DoMove)
                    {
                        File.Move(sourceFile, destFile);
                    }
                    else
                    {
                        File.Copy(sourceFile, destFile);
                    }

                    bSourceFileMoveOrCopied = true;
                }
                catch (Exception ex)
                {
                    IManUtils.Log.Error("TryCopyFile file error: ", ex);
                }
                finally
                {
                    // Runs after success or failure. A destination file that is present means the
                    // swap finished, so the backup is dropped. Otherwise one more move or copy is
                    // tried, then the backup is renamed back, and only when both fail is the
                    // result forced to false.
                    if (File.Exists(destFile))
                    {
                        // if the new destination file exists, the backup is no longer needed
                        if (File.Exists(destFileBak))
                        {
                            TryFileDelete(destFileBak);
                        }
                    }
                    else if (_SafeFileMoveOrCopy(sourceFile, destFile, DoMove))
                    {
                        // retry moving or copying the source file to the destination
                    }
                    else if (_SafeFileMove(destFileBak, destFile))
                    {
                        // else, restore the backup destination file to the destination
                    }
                    else
                    {
                        IManUtils.Log.Error("Severe Caching error: Unable to recover cache file");
                        bSourceFileMoveOrCopied = false;
                    }
                }
            }

            IManUtils.Log.TraceExit();
            return bSourceFileMoveOrCopied;
        }

        public static void TryFileDelete(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception ex)
            {
                IManUtils.Log.Error("Delete file error: " + file, ex);
            }
        }

        /// <summary>
        /// Picks the guarded copy or move that the finally block uses for its retry.
        /// </summary>
        private static bool _SafeFileMoveOrCopy(string sourceFile, string destFile, bool DoMove)
        {
            bool bFileMoveOrCopied;
            if (!DoMove)
            {
                bFileMoveOrCopied = _SafeFileCopy(sourceFile, destFile);
            }
            else
            {
                bFileMoveOrCopied = _SafeFileMove(sourceFile, destFile);
            }
            return bFileMoveOrCopied;
        }

        /// <summary>
        /// Counts as success only if the destination exists afterwards. Exceptions are logged and
        /// become false, so the caller's finally block can go on to its next recovery step.
        /// </summary>
        private static bool _SafeFileMove(string sourceFile, string destinationFile)
        {
            bool bFileMoved = false;
            try
            {
                File.Move(sourceFile, destinationFile);
                bFileMoved = File.Exists(destinationFile);
            }
            catch (Exception ex)
            {
                IManUtils.Log.Error("Move file error: ", ex);
            }

            return bFileMoved;
        }

        private static bool _SafeFileCopy(string sourceFile, string destinationFile)
        {
            bool bFileCopied = false;
            try
            {
                File.Copy(sourceFile, destinationFile);
                bFileCopied = File.Exists(destinationFile);
            }
            catch (Exception ex)
            {
                IManUtils.Log.Error("Copy file error: ", ex);
            }

            return bFileCopied;
        }
    }
}

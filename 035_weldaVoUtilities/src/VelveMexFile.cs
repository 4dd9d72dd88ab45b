/*
 * Routes file existence, text reading and writing, timestamp, copy and move operations through
 * static delegates defaulting to System.IO.File; each call invokes whichever delegate is assigned
 * at that moment.
 */
using System;
using System.IO;
using System.Text;

namespace weldaVo.Utilities
{
    /// <summary>
    /// Settable static file operations; Exists is false for a null or empty path without
    /// touching the disk.
    /// </summary>
    public static class VelveMexFile
    {
        /// <summary>
        /// The null-or-empty check short-circuits, so File.Exists is never reached with such a
        /// path.
        /// </summary>
        public static Func<string, bool> Exists { get; set; } = path => !string.IsNullOrEmpty(path) && File.Exists(path);
        public static Func<string, string> ReadAllText { get; set; } = path => File.ReadAllText(path);
        public static Func<string, Encoding, string> ReadAllTextWithEncoding { get; set; } = (path, encoding) => File.ReadAllText(path, encoding);
        /// <summary>
        /// The encoding is passed on to File.WriteAllText, which replaces any existing content.
        /// </summary>
        public static Action<string, string, Encoding> WriteAllTextWithEncoding { get; set; } = (path, text, encoding) => File.WriteAllText(path, text, encoding);
        public static Func<string, DateTime> GetLastWriteTimeUtc { get; set; } = path => File.GetLastWriteTimeUtc(path);
        public static Action<string, string, bool> Copy { get; set; } = (source, destination, overwrite) => File.Copy(source, destination, overwrite);
        public static Action<string, string> Move { get; set; } = (source, destination) => File.Move(source, destination);
    }
}

/*
 * Exposes reading and closing of a FileStream through an interface; instances come only from Open,
 * since the constructor is private.
 */
using System;
using System.IO;

namespace weldaVo.Utilities
{
    /// <summary>Wraps an open FileStream; Open is settable so tests can replace it.</summary>
    public class VelveMexFileStream : IfVelveMexFileStream
    {
        private readonly FileStream _stream;

        private VelveMexFileStream(FileStream stream)
        {
            _stream = stream;
        }

        public int Read(byte[] buffer, int offset, int count) => _stream.Read(buffer, offset, count);
        /// <summary>
        /// Close and Dispose both dispose the same stream, so calling either, or both, ends it.
        /// </summary>
        public void Close() => _stream.Dispose();
        public void Dispose() => _stream.Dispose();

        public static Func<string, FileMode, FileAccess, FileShare, IfVelveMexFileStream> Open { get; set; } =
            (path, mode, access, share) => new VelveMexFileStream(File.Open(path, mode, access, share));
    }
}

/*
 * Adapts a .NET Stream to the COM IStream calls. Reads, writes, seeks and size changes go straight
 * to the stream, and counts and positions are written back only through the out pointers that are
 * given. The remaining calls throw NotSupportedException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Com.weldaVo.iwCommandUtilities
{
    /// <summary>A stream of a compound file seen through the COM IStream calls.</summary>
    internal sealed class WCompoundStream : ComTypes.IStream
    {
        private readonly Stream _stream;

        internal WCompoundStream(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>Reads up to cb bytes; the count read goes to pcbRead when it is given.</summary>
        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int total = 0;
            int read;
            // Stream.Read may return fewer bytes than asked, so this loops until cb bytes are in
            // or a read returns 0. A total below cb therefore means the end was reached.
            while (total < cb && (read = _stream.Read(pv, total, cb - total)) > 0)
            {
                total += read;
            }
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, total);
            }
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            // Each write is flushed, and the full cb is reported as written.
            _stream.Flush();
            if (pcbWritten != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbWritten, cb);
            }
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The COM seek origins 0, 1 and 2 (set, current, end) match SeekOrigin's Begin,
            // Current and End, so the value is cast directly.
            long position = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
            {
                Marshal.WriteInt64(plibNewPosition, position);
            }
        }

        public void Stat(out ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            // Type 2 marks a stream; only the type and the size are filled in.
            pstatstg = new ComTypes.STATSTG { type = 2, cbSize = _stream.Length };
        }

        public void SetSize(long libNewSize) => _stream.SetLength(libNewSize);

        public void Commit(int grfCommitFlags) => _stream.Flush();

        public void Clone(out ComTypes.IStream ppstm) => throw new NotSupportedException();

        public void CopyTo(ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();

        public void LockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();

        public void Revert() => throw new NotSupportedException();

        public void UnlockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();
    }
}

using System;

namespace weldaVo.Utilities
{
    /// <summary>An open file stream, as <see cref="VelveMexFileStream"/> opens it.</summary>
    public interface IfVelveMexFileStream : IDisposable
    {
        int Read(byte[] buffer, int offset, int count);
        void Close();
    }
}

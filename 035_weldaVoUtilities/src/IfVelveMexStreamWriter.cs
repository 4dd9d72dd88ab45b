using System;

namespace weldaVo.Utilities
{
    /// <summary>A text writer on a file, as <see cref="VelveMexStreamWriter"/> creates it.</summary>
    public interface IfVelveMexStreamWriter : IDisposable
    {
        void WriteLine(string value);
    }
}

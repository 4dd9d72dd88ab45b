/*
 * Opens a file for writing through a replaceable factory and exposes only line writing and
 * disposal of the wrapped writer.
 */
using System;
using System.IO;
using System.Text;

namespace weldaVo.Utilities
{
    /// <summary>Wraps a StreamWriter on a file; Create is settable so tests can replace it.</summary>
    public class VelveMexStreamWriter : IfVelveMexStreamWriter
    {
        private readonly StreamWriter _writer;

        private VelveMexStreamWriter(StreamWriter writer)
        {
            _writer = writer;
        }

        public void WriteLine(string value) => _writer.WriteLine(value);
        public void Dispose() => _writer.Dispose();

        /// <summary>
        /// The default opens the path write-only in the given mode and encodes with the given
        /// encoding; disposing the result also closes the file stream.
        /// </summary>
        public static Func<string, FileMode, Encoding, IfVelveMexStreamWriter> Create { get; set; } =
            (path, mode, encoding) => new VelveMexStreamWriter(new StreamWriter(new FileStream(path, mode, FileAccess.Write), encoding));
    }
}

using System;
using System.IO;

namespace iwZipHttpServer
{
    /// <summary>
    /// IFileInfo of a file on disk.
    /// </summary>
    public class WFileInfo : IFileInfo
    {
        private readonly FileInfo _info;

        public WFileInfo(string path)
        {
            _info = new FileInfo(path);
        }

        public DateTime LastWriteTime
        {
            get { return _info.LastWriteTime; }
        }
    }
}

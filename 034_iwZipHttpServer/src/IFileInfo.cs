using System;

namespace iwZipHttpServer
{
    /// <summary>
    /// The file facts FileUtils compares.
    /// </summary>
    public interface IFileInfo
    {
        DateTime LastWriteTime { get; }
    }
}

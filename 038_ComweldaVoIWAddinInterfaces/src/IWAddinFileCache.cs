using System;
using weldaVo.IWInterfaces;

namespace Com.weldaVo.IWAddinInterfaces
{
    /// <summary>
    /// The cached host document and profile an add-in file holds between calls.
    /// </summary>
    public interface IWAddinFileCache : IDisposable
    {
        /// <summary>Wrapper of the open host document, or null.</summary>
        IWOfficeDocument CachedOfficeDocument { get; set; }

        /// <summary>True when the cached document is owned by another cache and must not be disposed here.</summary>
        bool CreatedFromCache { get; set; }

        /// <summary>The profile as last read, without checking the file on disk again.</summary>
        IWDocument CachedWDocument { get; }

        /// <summary>Releases the cached host document; true when none is held afterwards.</summary>
        bool DisposeCachedOfficeDocument();
    }
}

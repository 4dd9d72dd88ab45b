using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Com.weldaVo.iwCommandUtilities;
using Com.weldaVo.IWAddinInterfaces;
using weldaVo.IWInterfaces;
using weldaVo.iwObjects;
using weldaVo.Utilities;
using System.Runtime.InteropServices;
namespace Com.weldaVo.iwAddinObjects
{
    /// <summary>
    /// This class provides a generic interface for the File Object in the WAddinFiles collection.
    ///
    /// This class can represent both local (FileType.iwLocalFile) and weldaVo Work DMS
    /// (FileType.iwWorkFile) documents.
    ///
    /// You may also need the IWDocument object for the document object, please use the WDocument property
    /// to access the IWDocument object if valid.  Note, since two classes represent weldaVo Work objects,
    /// the IWObject is valid for both DriveDocument as well as WDocument, and therefore, the metadata should
    /// be able to be read for the document regardless if the document is online or offline.
    /// </summary>
    [Serializable]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Name")]
    [Guid("35394D85-CDFC-42A3-A046-F8CCBBE6AB76")]
    public class WAddinFile : IWAddinFile, IWAddinFileCache, IDisposable
    {
        /// <summary>
        /// Holds the folder with a trailing backslash when set through Path, or the prefix before
        /// Name when set through FullName.
        /// </summary>
        private string _sPath;
        private readonly object _thisLock = new object();
        private IWDocument _wDocument;
        private DateTime _lstWriteUtcTime;
        private DateTime _lstCachedUtcTime;
        /// <summary>
        /// Used when the registry gives no timeout or a value that is not positive.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 60; // 60 seconds
        private int _nTimeout;
        private bool _bInitializedWDocument;
        private object _compatibleObject;
        private bool _bSharedOfficeDocument;

        /// <summary>
        /// constructor
        /// </summary>
        public WAddinFile()
        {
            // Read once per instance, so registry changes apply only to files created afterwards.
            _nTimeout = GetTimeOutValue();
            FileType = EnumFileType.Unknown;
            // Starts the cache clock at creation, so a profile cached later still counts its age
            // from here until GetWDocument refreshes it.
            _lstCachedUtcTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Create an exact deep copy of the IWAddinFile
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IWAddinFile CreateInstance(IWAddinFile source)
        {
            // Checked up front so the initializer never runs on a null source.
            if (source == null)
                throw new ArgumentNullException("source");
            // FullName is set before WDocument, so the setter's flag is in place; the Office
            // document is shared, not cloned.
            return new WAddinFile()
            {
                FullName = source.FullName,
                WDocument = source?.WDocument?.Clone(),
                CachedOfficeDocument = (source as IWAddinFileCache)?.CachedOfficeDocument,
                CreatedFromCache = (source as IWAddinFileCache)?.CachedOfficeDocument != null,
                _bSharedOfficeDocument = (source as IWAddinFileCache)?.CachedOfficeDocument != null
            };
        }

        /// <summary>
        /// Name of the document, excluding of the path
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// default description of the document
        /// </summary>
        public string DefaultDescription { get; set; }

        /// <summary>
        /// Extension of the document
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Full name of the document, including path.
        /// </summary>
        public string FullName
        {
            get
            {
                // With no path, FullName is just the name.
                if (string.IsNullOrEmpty(_sPath))
                    return this.Name;
                return (string.IsNullOrEmpty(this.Name)) ? _sPath : System.IO.Path.Combine(_sPath, this.Name);
            }
            set
            {
                // Null stays null and falls to the reset branch; other input is trimmed first.
                string val = (value != null) ? value.Trim() : value;
                try
                {
                    if (!string.IsNullOrEmpty(val))
                    {
                        // Name
                        this.Name = System.IO.Path.GetFileName(val);

                        // extension
                        this.Extension = System.IO.Path.GetExtension(val);

                        // path - last oaccurance of Name
                        int nInx = val.LastIndexOf(this.Name);
                        // The path is only replaced when the name follows something; for a bare
                        // name like "a.docx" the index is 0 and any earlier path is kept.
                        if (nInx > 0)
                            _sPath = val.Substring(0, nInx);
                    }
                    else
                    {
                        // Empty or null input clears all three parts.
                        _sPath = string.Empty;
                        this.Name = string.Empty;
                        this.Extension = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    // Errors from invalid path characters are logged and the properties keep
                    // whatever was set before the throw.
                    WProdCloudLog.PublishException(ExceptionType.Error, ex, "Set FullName");
                }
            }
        }
        /// <summary>
        /// Path of the document, including the drive letter
        /// </summary>
        public string Path
        {
            get
            {
                return _sPath;
            }

            set
            {

                // Null or whitespace-only input becomes empty and leaves Name untouched.
                _sPath = (!string.IsNullOrEmpty(value)) ? value.Trim() : string.Empty;
                if (!string.IsNullOrEmpty(_sPath))
                {
                    // make sure we have file name set first
                    if (string.IsNullOrEmpty(this.Name))
                    {
                        // With no Name yet the value is taken as a full path: "C:\d\a.doc" gives
                        // Name "a.doc" and path "C:\d".
                        this.Name = System.IO.Path.GetFileName(_sPath);
                        _sPath = System.IO.Path.GetDirectoryName(_sPath);
                        this.Extension = System.IO.Path.GetExtension(this.Name);
                    }
                    else
                    {
                        this.Extension = System.IO.Path.GetExtension(this.Name);
                    }
                    // A trailing backslash is added so FullName can append Name; "C:\d" becomes
                    // "C:\d\".
                    if (_sPath.EndsWith("\\") == false)
                    {
                        _sPath += "\\";
                    }
                }
            }
        }
        /// <summary>
        /// Type of the document, see EnumFileType for supported file types.
        /// </summary>
        public EnumFileType FileType { get; set; }

        /// <summary>
        /// Word object that represents the document, this should be
        /// null if the document type is not a valid Office document
        /// </summary>
        public object Object
        {
            get
            {
                // A live Office document wins over the object set here.
                return CachedOfficeDocument?.NativeObject ?? _compatibleObject;
            }
            set
            {
                _compatibleObject = value;
            }
        }

        public IWOfficeDocument CachedOfficeDocument { get; set; }

        public bool CreatedFromCache { get; set; }

        public string ObjectID { get; set; }

        public string LinkedTarget { get; set; }

        public bool ReadOnly { get; set; }

        /// <summary>
        /// Returns the IWDocument object that represents the document in weldaVo Work DMS.
        ///
        /// If the FileType is not equal to iwWorkFile, this object will return Nothing.
        /// If the FileType is equal to iwWorkFile, but that document is not located within the
        /// DMS, this object will return Nothing
        /// </summary>
        /// <value>The Document directive.</value>
        /// <returns>The weldaVo Work document, this is used to assist with weldaVo Work Directives requiring metadata</returns>
        public IWDocument WDocument
        {
            get
            {
                return GetWDocument();
            }
            set
            {
                // Once set, CachedWDocument returns this value directly, even null, without
                // touching the file.
                _bInitializedWDocument = true;
                _wDocument = value;
                if (_wDocument != null)
                {
                    // MinValue makes GetWDocument return the assigned profile without re-reading
                    // until the file time is recorded.
                    _lstWriteUtcTime = DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Link Display Text
        /// </summary>
        public string LinkDisplayText { get; set; }

        /// <summary>
        /// LastCachedUtcTime - use utc time to eliminate the timezone changes
        /// </summary>
        public DateTime LastCachedUtcTime
        {
            get
            {
                return _lstCachedUtcTime;
            }
        }

        /// <summary>
        /// getter without checking the local file load time
        /// </summary>
        public IWDocument CachedWDocument
        {
            get
            {
                if (_bInitializedWDocument)
                    return _wDocument;
                else
                    return GetWDocument();
            }
        }

        public void WriteDocumentProfile(IWDocument wDocument)
        {
            lock (_thisLock)
            {
                // Null means write the current profile, which may trigger a reload through
                // GetWDocument.
                if (wDocument == null)
                    wDocument = this.WDocument;
                WDocProfileManager.WriteDocumentProfile(wDocument, this.FullName);
            }
        }

        public IWDriveDocument DriveDocument { get; set; }

        public IWNgcFile NgcFile { get; set; }

        private IWDocument GetWDocument()
        {
            try
            {
                // Names without a folder cannot be checked on disk, so the cached profile is
                // returned as is.
                string path = this.FullName;
                if (string.IsNullOrEmpty(path))
                {
                    return _wDocument;
                }
                if (string.IsNullOrEmpty(this.Path))// fullname is just a name
                {
                    return _wDocument;
                }
                // Marks the profile as resolved even if the lookups below fail.
                _bInitializedWDocument = true;
                // A result of 2 returns the cache without reading the file time.
                if (FileUtil.FileExists(path) == 2)
                {
                    return _wDocument;
                }

                // make sure the cached document knows its file path
                if (_wDocument != null && string.IsNullOrEmpty(_wDocument.FilePath))
                {
                    _wDocument.FilePath = path;
                }

                // this is the most commen code path
                if (_wDocument != null)
                {
                    // try to check local file change ASAP
                    if (_lstWriteUtcTime == DateTime.MinValue)
                        return _wDocument;
                    else
                    {
                        // A result of 0 keeps the cache without comparing times.
                        if (FileUtil.FileExists(path) == 0)
                            return _wDocument;
                    }
                }
                FileInfo fileInfo = new FileInfo(path);
                // The cache is reused only when the file is unchanged and younger than the
                // timeout; e.g. with 60 s, a check 61 s after caching reloads it.
                if (_wDocument != null && _lstWriteUtcTime == fileInfo.LastWriteTimeUtc)
                {
                    if ((DateTime.UtcNow - LastCachedUtcTime).TotalSeconds <= _nTimeout)
                    {
                        return _wDocument;
                    }
                }
                // Times are recorded before the lookup, so a failing lookup is not retried until
                // the file changes or the timeout passes.
                _lstWriteUtcTime = fileInfo.LastWriteTimeUtc;
                _lstCachedUtcTime = DateTime.UtcNow;
                string folder = System.IO.Path.GetDirectoryName(path);
                // Files under a folder named nrportbl keep the old profile; the match ignores
                // case.
                if (!string.IsNullOrEmpty(folder) && !folder.ToLowerInvariant().Contains(@"\nrportbl\"))
                {
                    _wDocument = WDocumentManager.GetWObjectFromPath(path);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the last known profile is returned.
                WProdCloudLog.PublishException(ExceptionType.Error, ex, "GetWDocument");
            }
            return _wDocument;
        }

        private int GetTimeOutValue()
        {
            using (IfVelveMexRegistryKey oKey = VelveMexRegistry.CurrentUser.Invoke().OpenSubKey(@"Software\weldaVo\Work\10.0\Client\", false))
            {
                if (oKey != null)
                {
                    // The default is passed as an object so a missing value still parses; a
                    // non-numeric value parses to 0 and falls back.
                    int.TryParse(oKey.GetValue("DocumentCacheTimeout", DEFAULT_TIMEOUT).ToString(), out int nTimeout);
                    if (nTimeout > 0)
                    {
                        return nTimeout;
                    }
                }
            }
            return DEFAULT_TIMEOUT;
        }

        public bool DisposeCachedOfficeDocument()
        {
            // Documents taken from a cache are not owned here and are left alone.
            if (!CreatedFromCache && CachedOfficeDocument != null)
            {
                Log.Debug("dispose CachedOfficeDocument object", LogLevel.INFO);
                ComUtil.Debug(CachedOfficeDocument.NativeObject);
                CachedOfficeDocument.Dispose();
                CachedOfficeDocument = null;
            }
            // True when no document is held afterwards, false when a cached one was kept.
            return CachedOfficeDocument == null;
        }

        #region IDisposable Support

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Cleared so disposal also releases a document that came from the cache,
                    // unless the document is shared with the file this one was copied from.
                    if (!_bSharedOfficeDocument)
                        CreatedFromCache = false;
                    DisposeCachedOfficeDocument();
                }
                disposedValue = true;
            }
        }
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}

using System;
using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// A document open from the cloud co-authoring service by its web address, with its profile
    /// when that is known.
    /// </summary>
    public class WNgcFile : IWNgcFile
    {
        private readonly IWDocument _document;

        public WNgcFile(Uri uri)
            : this(null, uri)
        {
        }

        public WNgcFile(IWDocument document, Uri uri)
        {
            _document = document;
            Uri = uri;
        }

        public Uri Uri { get; }

        public bool ReadOnly { get; set; }

        public IWDocument GetWDocument() => _document;
    }
}

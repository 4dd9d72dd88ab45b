using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using weldaVo.IWInterfaces;

namespace Jaldenex.Worksite.Common.OLELink
{
    /// <summary>
    /// An Office file opened for its link stream. In an OpenXML package (Word, Excel, PowerPoint)
    /// the link string is kept in a custom XML part related from the main document part, which
    /// Office keeps when it saves the file. Files that are not packages (compound files, other
    /// formats) open with OpenXMLPackage false.
    /// </summary>
    public class WSCompoundDocument : IWSLinkStream
    {
        private const string OfficeDocumentRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        private const string CustomXmlRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml";
        private static readonly Uri LinkPartUri = new Uri("/customXml/weldaVo_FileLinks.xml", UriKind.Relative);

        private Package _package;
        private Stream _fileStream;

        public bool OpenXMLPackage => _package != null;

        public FileFormat FileFormat { get; private set; }

        /// <summary>Opens the file, for writing only when writable is true (then no one else may have it open).</summary>
        public void Open(string filePath, bool writable)
        {
            _fileStream = writable ? new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None)
                : new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            try
            {
                Open(_fileStream, writable, FileFormat.Auto);
            }
            catch
            {
                Close();
                throw;
            }
        }

        /// <summary>Opens a file's stream; a format other than Auto is taken as the package's.</summary>
        public void Open(Stream stream, bool writable, FileFormat fileFormat)
        {
            var signature = new byte[4];
            int read = stream.Read(signature, 0, 4);
            stream.Seek(0, SeekOrigin.Begin);
            if (read < 4 || signature[0] != 'P' || signature[1] != 'K' || signature[2] != 3 || signature[3] != 4)
            {
                return;
            }
            _package = Package.Open(stream, FileMode.Open, writable ? FileAccess.ReadWrite : FileAccess.Read);
            FileFormat = fileFormat != FileFormat.Auto ? fileFormat : FormatOf(MainPart()?.ContentType);
        }

        public void Close()
        {
            _package?.Close();
            _package = null;
            _fileStream?.Dispose();
            _fileStream = null;
        }

        /// <summary>The link string kept in the package; null when it has none.</summary>
        string IWSLinkStream.Stream
        {
            get
            {
                if (_package == null || !_package.PartExists(LinkPartUri))
                {
                    return null;
                }
                using (Stream partStream = _package.GetPart(LinkPartUri).GetStream(FileMode.Open, FileAccess.Read))
                {
                    return XElement.Load(partStream).Value;
                }
            }
            set
            {
                PackagePart linkPart;
                if (_package.PartExists(LinkPartUri))
                {
                    linkPart = _package.GetPart(LinkPartUri);
                }
                else
                {
                    linkPart = _package.CreatePart(LinkPartUri, "application/xml");
                    (MainPart() ?? throw new InvalidDataException("package has no main document part"))
                        .CreateRelationship(LinkPartUri, TargetMode.Internal, CustomXmlRelationship);
                }
                using (Stream partStream = linkPart.GetStream(FileMode.Create, FileAccess.Write))
                {
                    new XElement("FileLinks", value ?? string.Empty).Save(partStream);
                }
            }
        }

        private PackagePart MainPart()
        {
            PackageRelationship main = _package.GetRelationshipsByType(OfficeDocumentRelationship).FirstOrDefault();
            return main == null ? null : _package.GetPart(PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), main.TargetUri));
        }

        private static FileFormat FormatOf(string contentType)
        {
            contentType = contentType ?? string.Empty;
            if (contentType.Contains("wordprocessingml") || contentType.Contains("ms-word"))
            {
                return FileFormat.Word;
            }
            if (contentType.Contains("spreadsheetml") || contentType.Contains("ms-excel"))
            {
                return FileFormat.Excel;
            }
            if (contentType.Contains("presentationml") || contentType.Contains("ms-powerpoint"))
            {
                return FileFormat.PPoint;
            }
            return FileFormat.Auto;
        }
    }
}
